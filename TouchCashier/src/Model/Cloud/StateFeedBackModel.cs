using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Status report a till sends to the back office. The Current_ figures are running totals for
    /// the current period. Current_TicketCount is documented as not in use, so it cannot be relied
    /// on to carry a value.
    /// </summary>
    public class StateFeedBackModel
    {
        /// <summary>
        /// 连接状态时间
        /// </summary>
        public DateTime Connect_Date { get; set; }
        /// <summary>
        /// 服务站编码
        /// </summary>
        public string Serverpart_Code { get; set; }
        /// <summary>
        /// 服务站名称
        /// </summary>
        public string Serverpart_Name { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string ServerpartShop_Code { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string ServerpartShop_Name { get; set; }
        /// <summary>
        /// 机器编码
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 机器Mac地址
        /// </summary>
        public string Machine_MacAddress { get; set; }
        /// <summary>
        /// 机器Ip地址
        /// </summary>
        public string Connect_IP { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal Current_SellAmount { get; set; }
        /// <summary>
        /// 销售笔数
        /// </summary>
        public decimal Current_SellCount { get; set; }
        /// <summary>
        /// 暂未使用
        /// </summary>
        public decimal Current_TicketCount { get; set; }
        /// <summary>
        /// 销售商品件数
        /// </summary>
        public decimal Current_GoodsCount { get; set; }
        /// <summary>
        /// 现金支付
        /// </summary>
        public decimal Current_Cash { get; set; }
        /// <summary>
        /// 移动支付
        /// </summary>
        public decimal Current_MobilePayment { get; set; }
        /// <summary>
        /// 导购员名称
        /// </summary>
        public string Current_Person { get; set; }
        /// <summary>
        /// 销售内容
        /// </summary>
        public string Sell_Content { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public string Version_Num { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string UniqueCode { get; set; }



    }
}
