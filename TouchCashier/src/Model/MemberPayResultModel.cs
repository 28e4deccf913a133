namespace TouchCashier.Model
{
    /// <summary>
    /// Reply envelope of a member payment call. The payload is in Result_Data.
    /// </summary>
    public class MemberPayResultModel
    {
        /// <summary>
        /// Result code kept as a string. The meaning of each code is set by the back end.
        /// </summary>
        public string Result_Code { get; set; }
        public string Result_Desc { get; set; }
        /// <summary>
        /// May be absent when the call fails, so check it for null before reading.
        /// </summary>
        public ResultData Result_Data { get; set; }
    }

    /// <summary>
    /// Payload of a member payment. The amounts are decimals and the IDs are ints, as sent by the
    /// back end.
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// 会员ID(后台返回)
        /// </summary>
        public int Membership_ID { get; set; }
        /// <summary>
        /// 会员卡号(后台返回)
        /// </summary>
        public string Membership_Card { get; set; }
        /// <summary>
        /// 会员名称(后台返回)
        /// </summary>
        public string Membership_Name { get; set; }
        /// <summary>
        /// 所属服务区名称(后台返回)
        /// </summary>
        public string Serverpart_Name { get; set; }
        /// <summary>
        /// 所属服务点(收银点)名称(后台返回)
        /// </summary>
        public string ServerpartShop_Name { get; set; }
        /// <summary>
        /// 机器编码
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 票据号(后台返回)
        /// </summary>
        public string TicketCode { get; set; }
        /// <summary>
        /// 平台编号(后台返回)
        /// </summary>
        public string PlatformCode { get; set; }
        /// <summary>
        /// 充值金额(后台返回)
        /// </summary>
        public decimal Recode_Amount { get; set; }
        /// <summary>
        /// 应用储值余额(后台返回)
        /// </summary>
        public decimal Used_Amount { get; set; }
        /// <summary>
        /// 应用优惠金额(后台返回)
        /// </summary>
        public decimal Coupon_Amount { get; set; }
        /// <summary>
        /// 订单实扣金额(后台返回)
        /// </summary>
        public decimal Fact_Amount { get; set; }
        /// <summary>
        /// 会员余额(后台返回)
        /// </summary>
        public decimal Remain_Amount { get; set; }
        /// <summary>
        /// 当前消费积分(后台返回)
        /// </summary>
        public decimal Current_Point { get; set; }
        /// <summary>
        /// 当前会员积分(后台返回)
        /// </summary>
        public decimal Total_Point { get; set; }
        /// <summary>
        /// 优惠券ID(后台返回)
        /// </summary>
        public int CouponId { get; set; }
        /// <summary>
        /// 会员发券ID(后台返回)
        /// </summary>
        public int CouponSendId { get; set; }
        /// <summary>
        /// 优惠券编号(后台返回)
        /// </summary>
        public string CouponCode { get; set; }
        /// <summary>
        /// 优惠券名称(后台返回)
        /// </summary>
        public string CouponName { get; set; }
        /// <summary>
        /// 优惠描述(后台返回)
        /// </summary>
        public string CouponText { get; set; }
        /// <summary>
        /// 消费记录ID(后台返回)
        /// </summary>
        public int ConsumptionRecord_ID { get; set; }
    }
}
