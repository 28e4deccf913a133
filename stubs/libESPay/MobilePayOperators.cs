// Stand-in for the libESPay payment platform library: the payment channels (operator codes as stored in
// T_MobilePayConfig.MobilePayOperator / T_YsMobilePay.MobilePay_Operators and the MobilePayOperators setting).
using System.ComponentModel;

namespace libESPay.PayUtils
{
    /// <summary>移动支付通道（数值为通道编码）</summary>
    public enum MobilePayOperators
    {
        中国移动支付 = 1001,
        恒生云盒开发的中国移动支付 = 1002,
        华智波中国移动支付 = 1003,
        使用收银宝中国移动支付 = 1004,
        千丁银联 = 1005,
        建行手掌柜云盒上银中国移动支付 = 1006,
        中国移动支付联动优势 = 1007,
        克吉支付 = 1008,
        华为云盒中国移动支付 = 1009,
        杉德支付 = 1010,
        银盛银联支付 = 1011,
        云南农信支付 = 1012,
        工行生活缴费项目 = 1013,
        剑标二维码 = 1014,
        [Description("GZNX")] LocalThird_GZNX = 1015,
        [Description("UPPAY")] LocalThird_UPPAY = 1016,
        [Description("FF")] LintPost_FF = 1017,
        [Description("KWY")] LintPost_KWY = 1018,
        [Description("通联支付")] ALLin_PayMent = 1019,
        [Description("银联")] UnionPay_RealTime = 1020,
        [Description("IRICH")] IRICH_PayMent = 1021,
        [Description("建行直连")] CCBPaymentDirect = 1022,
        [Description("工行直连")] ICBCPaymentDirect = 1023,
        [Description("货车驿佳积分")] HGHOFT_WZ = 1024
    }
}
