namespace TouchCashier.Model.MobilePay
{
    /// <summary>
    /// Result of a mobile pay check, giving failed amounts for each channel. The class is internal
    /// to the assembly.
    /// </summary>
    class MobilePayCheckModel
    {
        /// <summary>
        /// 是否核验
        /// </summary>
        public bool IsChecked { get; set; }
        /// <summary>
        /// 微信支付失败金额
        /// </summary>
        public decimal WechatFailAmount { get; set; }
        /// <summary>
        /// 支付宝支付失败金额
        /// </summary>
        public decimal AlipayFailAmount { get; set; }
    }
}
