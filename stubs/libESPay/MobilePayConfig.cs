// Stand-in for the libESPay payment platform library: merchant data of one channel (from T_MobilePayConfig).
namespace libESPay.PayUtils
{
    public static class MobilePayConfig
    {
        /// <summary>通道商户参数</summary>
        public class PayMerchant
        {
            public string MerchantCode { get; set; }
            public string MerchantKey { get; set; }
            public string MerchantAPPID { get; set; }
            public string MerchantShopCode { get; set; }
            public string MerchantPosCode { get; set; }
            public string MobilePayOperatorURL { get; set; }
        }
    }
}
