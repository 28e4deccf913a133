// Stand-in for the libESPay payment platform library: no payment platform is contacted. Every payment, refund and
// query answers "not paid / not refunded" (result_code 305) unless a test sets NextResult for the next call; the
// QR code text is made from the merchant entry, order and amount.
using System;
using System.Threading;
using libESPay.PayUtils;

namespace libESPay
{
    public static class ESPayService
    {
        /// <summary>仅供测试：下一次调用返回的JSON应答（取用后清空）</summary>
        public static string NextResult;

        /// <summary>付款码支付</summary>
        public static string ESTPayBarcode(MobilePayOperators operators, MobilePayConfig.PayMerchant merchant, string orderCode, string authCode, string amount, bool isProxy)
            => Answer("未支付");

        /// <summary>退款</summary>
        public static string ESTPayRefund(MobilePayOperators operators, MobilePayConfig.PayMerchant merchant, string refundCode, string orderCode, string amount, bool isProxy)
            => Answer("未退款");

        /// <summary>退款结果查询</summary>
        public static string ESTPayRefundQuery(MobilePayOperators operators, MobilePayConfig.PayMerchant merchant, string refundCode, string orderCode, string amount, bool isProxy)
            => Answer("未退款");

        /// <summary>支付结果查询</summary>
        public static string ESTPayQuery(MobilePayOperators operators, MobilePayConfig.PayMerchant merchant, string orderCode, bool isProxy)
            => Answer("未支付");

        /// <summary>收款二维码内容：通道地址带商户号、订单号与金额（顾客扫码付款，结果用ESTPayQuery查询）</summary>
        public static string ESTPayQRCode(MobilePayOperators operators, MobilePayConfig.PayMerchant merchant, string orderCode, string amount, bool isProxy)
            => merchant.MobilePayOperatorURL + "?operators=" + (int)operators + "&merchant=" + Uri.EscapeDataString(merchant.MerchantCode ?? "")
                + "&order=" + Uri.EscapeDataString(orderCode) + "&amount=" + amount;

        private static string Answer(string desc)
            => Interlocked.Exchange(ref NextResult, null)
                ?? "{\"result_code\":\"305\",\"trade_no\":\"\",\"trade_num\":\"\",\"result_desc\":\"" + desc + "（支付平台未接入）\"}";
    }
}
