using System;
using System.Collections.Generic;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Online order pushed to the till, with SaleDetailList holding its lines. Going by the field
    /// names, Pay_Amount should equal Order_Amount plus Pack_Amount minus Coupon_Amount, so an
    /// order of 30 with 2 for packing and 5 off gives 27. The amounts are all nullable, though, so
    /// a sum must treat a missing value as 0. SaleBill_State uses the codes in its summary.
    /// Order_Date and Reservation_Date are not nullable, so a missing value becomes
    /// DateTime.MinValue.
    /// </summary>
    public class OnlineBillModel
    {
        /// <summary>
        /// 主键（线上销售单标识）
        /// </summary>
        public decimal? SaleBill_ID { get; set; }
        /// <summary>
        /// 销售单号
        /// </summary>
        public string SaleBill_Code { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public decimal? Membership_ID { get; set; }
        /// <summary>
        /// 付款方式
        /// </summary>
        public decimal? Pay_Method { get; set; }
        /// <summary>
        /// 桌号
        /// </summary>
        public string Table_Number { get; set; }
        /// <summary>
        /// 下单类型
        /// </summary>
        public decimal Take_Type { get; set; }
        /// <summary>
        /// 包配类型
        /// </summary>
        public decimal Pack_Type { get; set; }
        /// <summary>
        /// 机器编码
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 下单人姓名
        /// </summary>
        public string Order_Person { get; set; }
        /// <summary>
        /// 下单人手机
        /// </summary>
        public string Order_PersonTel { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime Order_Date { get; set; }
        /// <summary>
        /// 预约时间
        /// </summary>
        public DateTime Reservation_Date { get; set; }
        /// <summary>
        /// 送达时间
        /// </summary>
        public DateTime? Reservation_EndDate { get; set; }
        /// <summary>
        /// 商品种类
        /// </summary>
        public decimal? Record_Count { get; set; }
        /// <summary>
        /// 商品件数
        /// </summary>
        public decimal? Total_Count { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal? Order_Amount { get; set; }
        /// <summary>
        /// 包配金额
        /// </summary>
        public decimal? Pack_Amount { get; set; }
        /// <summary>
        /// 支付积分
        /// </summary>
        public decimal? Consume_Score { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? Coupon_Amount { get; set; }
        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? Pay_Amount { get; set; }
        /// <summary>
        /// 取货码
        /// </summary>
        public string Take_Number { get; set; }
        /// <summary>
        /// 订单状态 0未支付1已支付10待出单20待送达30待自提40已送达50已签收51已取货60交易成功7交易作废 
        /// </summary>
        public decimal? SaleBill_State { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string SaleBill_Desc { get; set; }
        /// <summary>
        /// 订单明细
        /// </summary>
        public List<OnlineSaleDetailModel> SaleDetailList { get; set; }
        /// <summary>
        /// One line of an online order. Order_Amount is the amount after the line discount, so on
        /// the face of the names it is Order_Count times Average_Price minus Discount_Amount, for
        /// example 3 × 10 − 2 = 28.
        /// </summary>
        public class OnlineSaleDetailModel
        {
            /// <summary>
            /// 主键（线上销售单明细）
            /// </summary>
            public decimal SaleDetail_ID { get; set; }
            /// <summary>
            /// 销售单ID
            /// </summary>
            public decimal SaleBill_ID { get; set; }
            /// <summary>
            /// 商品ID
            /// </summary>
            public decimal Commodity_ID { get; set; }
            /// <summary>
            /// 商品编码
            /// </summary>
            public string Commodity_Code { get; set; }
            /// <summary>
            /// 商品名称
            /// </summary>
            public string Commodity_Name { get; set; }
            /// <summary>
            /// 商品条码
            /// </summary>
            public string Commodity_BarCode { get; set; }
            /// <summary>
            /// 商品单位
            /// </summary>
            public string Commodity_Unit { get; set; }
            /// <summary>
            /// 商品规格
            /// </summary>
            public string Commodity_Rule { get; set; }
            /// <summary>
            /// 下单件数
            /// </summary>
            public decimal Order_Count { get; set; }
            /// <summary>
            /// 销售均价
            /// </summary>
            public decimal Average_Price { get; set; }
            /// <summary>
            /// 商品优惠金额
            /// </summary>
            public decimal Discount_Amount { get; set; }
            /// <summary>
            /// 商品折后金额
            /// </summary>
            public decimal Order_Amount { get; set; }
            /// <summary>
            /// 备注
            /// </summary>
            public string SaleDetail_Desc { get; set; }

        }
    }
}
