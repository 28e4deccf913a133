namespace TouchCashier.Model.Pay
{
    /// <summary>
    /// Box order amounts, as sent and as returned, kept side by side so the two can be compared.
    /// </summary>
    public class HoftWzTellevioModel
    {
        /// <summary>
        /// 盒子订单编号
        /// </summary>
        public string HoftOrderCode { get; set; }
        /// <summary>
        /// 盒子返回订单编号
        /// </summary>
        public string HoftMerchantCode { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal HoftOrderAmount { get; set; }
        /// <summary>
        /// 盒子返回支付金额
        /// </summary>
        public decimal HoftMerchantAmount { get; set; }
    }
}
