namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Running sales figures for the till. Going by the field names, Alipay, Wechat and UnionPay
    /// appear to be parts of MobilePay, so adding all of them to MobilePay would count the same
    /// payments twice.
    /// </summary>
    public class StateCurrentModel
    {
        /// <summary>
        /// 打印小票数量
        /// </summary>
        public decimal TicketCount { get; set; }
        /// <summary>
        /// 销售单数
        /// </summary>
        public decimal SellCount { get; set; }
        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal FactAmount { get; set; }
        /// <summary>
        /// 现金
        /// </summary>
        public decimal CashPay { get; set; }
        /// <summary>
        /// 移动支付
        /// </summary>
        public decimal MobilePay { get; set; }
        /// <summary>
        /// 支付宝
        /// </summary>
        public decimal Alipay { get; set; }
        /// <summary>
        /// 微信
        /// </summary>
        public decimal Wechat { get; set; }
        /// <summary>
        /// 银联
        /// </summary>
        public decimal UnionPay { get; set; }
        /// <summary>
        /// 销售件数
        /// </summary>
        public decimal CommodityCount { get; set; }

    }
}
