/*
 * Talks to the HGHOFT_WZ points platform in two steps: a pre-order that charges a customer's
 * payment code, and a report of the final payment result. Both methods read the merchant settings
 * from LocalConfig.MobilePayMerchantList. Each builds an inner resource JSON, encrypts it with
 * AESHelper using MerchantShopCode, and wraps it in an outer body. They then sign method, uri,
 * timestamp, nonce and body with GenerateSignature using MerchantKey, and post through
 * SendToWebByHttpClient. A non-success HTTP reply throws with the response body as its message,
 * and IntegralOrderPreOrder reads that body back for an error text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using libESPay.PayUtils;
using TouchCashier.Model.Pay;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Pay
{
    /// <summary>
    /// 货车驿佳积分对接辅助类
    /// </summary>
    class PayTellevioHoftHelper
    {
        /// <summary>
        /// Scheme name at the start of every Authorization header built below.
        /// </summary>
        private static readonly string AuthorizationType = "HOFT-HMAC-SHA256";

        /// <summary>
        /// 积分消费上报结果
        /// </summary>
        /// <param name="merchantCode">商户积分订单号</param>
        /// <param name="payResult">积分兑换结果 0成功 1失败 2排队中</param>
        /// <param name="payTime">支付时间</param>
        /// <returns></returns>
        public static bool IntegralOrderResult(string merchantCode, int payResult, DateTime payTime)
        {
            // Without HGHOFT_WZ settings this report returns false, while IntegralOrderPreOrder
            // throws in the same case.
            if (!LocalConfig.MobilePayMerchantList.ContainsKey(MobilePayOperators.HGHOFT_WZ))
                return false;

            var merchantInfo = LocalConfig.MobilePayMerchantList[MobilePayOperators.HGHOFT_WZ];
            var method = "POST";
            var uri = "/hoft/v1/integralorder/result";
            JObject resource = new JObject
            {
                ["serviceAreaId"] = merchantInfo.MerchantAPPID,
                ["merchantId"] = merchantInfo.MerchantCode,
                ["orderNo"] = merchantCode,
                ["payResult"] = payResult
            };
            // payTime goes in the outer, unencrypted body as a 14-digit local time string; the
            // order number and result travel encrypted in resource.
            JObject bodyParam = new JObject
            {
                ["payTime"] = payTime.ToString("yyyyMMddHHmmss"),
                ["resourceType"] = "ENCRYPT",
                ["resource"] = AESHelper.AESEncrypt(JsonConvert.SerializeObject(resource), merchantInfo.MerchantShopCode, "", false)
            };
            // The same body string is both signed and sent, so the signed content matches the
            // posted bytes exactly. The timestamp below is whole Unix seconds: local now minus the
            // epoch converted to local time.
            var body = JsonConvert.SerializeObject(bodyParam);
            //秒级时间戳
            var timeStamp = Convert.ToInt32((DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalSeconds).ToString();
            // A fresh 32-hex-digit nonce is made for each request and used in both the signed
            // content and the header.
            var nonce = Guid.NewGuid().ToString("N");
            //拼接内容
            var content = $"{method}\n{uri}\n{timeStamp}\n{nonce}\n{body}\n";
            //签名过程
            var sign = GenerateSignature(content, merchantInfo.MerchantKey);
            // The header repeats the nonce and timestamp that were signed, and takes chnlid from
            // MerchantPosCode.
            var authorization = $"{AuthorizationType} chnlid={merchantInfo.MerchantPosCode},nonce_str={nonce},signature={sign},timestamp={timeStamp}";
            try
            {
                // With IsProxyMobilePay set, calls go to the local server on port 18081 instead of
                // the operator URL; uri is appended either way.
                var url = LocalConfig.IsProxyMobilePay ? $"http://{LocalConfig.ServerIp}:18081/hoft-platform" : merchantInfo.MobilePayOperatorURL;
                var result = SendToWebByHttpClient(url + uri, authorization, body);
                LoggerHelper.WriteLogger($"货车驿佳积分消费上报成功结果：{result}");
                // True only means the platform gave a success status; the reply body is logged,
                // not parsed.
                return true;
            }
            catch (Exception ex)
            {
                // Network errors and non-success replies both land here and give false.
                LoggerHelper.WriteLogger($"货车驿佳积分消费上报失败结果：{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 积分消费预下单（用户扫码并确认支付）
        /// </summary>
        /// <param name="paymentCode">用户付款码</param>
        /// <param name="payAmount">支付金额</param>
        /// <returns></returns>
        public static HoftWzTellevioModel IntegralOrderPreOrder(string paymentCode, decimal payAmount)
        {
            if (!LocalConfig.MobilePayMerchantList.ContainsKey(MobilePayOperators.HGHOFT_WZ))
                throw new Exception("门店未接入货车驿佳积分系统");

            var merchantInfo = LocalConfig.MobilePayMerchantList[MobilePayOperators.HGHOFT_WZ];
            // Local order number: server part + shop + machine code left-padded to four digits + a
            // 14-digit time, so machine "7" becomes "0007".
            var merchantCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') + System.DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            var method = "POST";
            var uri = "/hoft/v1/integralorder/preorder";
            JObject resource = new JObject
            {
                ["serviceAreaId"] = merchantInfo.MerchantAPPID,
                ["merchantId"] = merchantInfo.MerchantCode,
                ["outTradeNo"] = merchantCode,
                ["paymentCode"] = paymentCode
            };
            // fee is in cents: payAmount × 100, rounded by the "F0" format, so 8.5 becomes 850.
            JObject bodyParam = new JObject
            {
                ["fee"] = Convert.ToInt64((payAmount * 100).ToString("F0")),
                ["resourceType"] = "ENCRYPT",
                ["resource"] = AESHelper.AESEncrypt(JsonConvert.SerializeObject(resource), merchantInfo.MerchantShopCode, "", false)
            };
            var body = JsonConvert.SerializeObject(bodyParam);
            //秒级时间戳
            var timeStamp = Convert.ToInt32((DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalSeconds).ToString();
            var nonce = Guid.NewGuid().ToString("N");
            //拼接内容
            var content = $"{method}\n{uri}\n{timeStamp}\n{nonce}\n{body}\n";
            //签名过程
            var sign = GenerateSignature(content, merchantInfo.MerchantKey);
            var authorization = $"{AuthorizationType} chnlid={merchantInfo.MerchantPosCode},nonce_str={nonce},signature={sign},timestamp={timeStamp}";
            //结果
            try
            {
                // The local order number and requested amount are set first; the object is
                // returned only if every parse below succeeds.
                HoftWzTellevioModel result = new HoftWzTellevioModel()
                {
                    HoftOrderCode = merchantCode,
                    HoftOrderAmount = payAmount
                };
                var url = LocalConfig.IsProxyMobilePay ? $"http://{LocalConfig.ServerIp}:18081/hoft-platform" : merchantInfo.MobilePayOperatorURL;
                var hoftResult = SendToWebByHttpClient(url + uri, authorization, body);
                LoggerHelper.WriteLogger($"货车驿佳积分消费预下单成功结果：{hoftResult}");
                JObject jObjResult = JsonConvert.DeserializeObject<JObject>(hoftResult);
                // integralFee comes from the outer reply in cents and is divided back, so 850
                // becomes 8.5.
                result.HoftMerchantAmount = Convert.ToDecimal(jObjResult["integralFee"].ToString()) / 100;
                // The reply's resource is decrypted with the same shop code and parsed again to
                // get the platform's orderNo.
                hoftResult = AESHelper.AESDecrypt(jObjResult["resource"].ToString(), merchantInfo.MerchantShopCode, "", false);
                jObjResult = JsonConvert.DeserializeObject<JObject>(hoftResult);
                result.HoftMerchantCode = jObjResult["orderNo"].ToString();
                return result;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger($"货车驿佳积分消费预下单失败结果：{ex.Message}");
                JObject jObjResult = null;
                // A non-success reply puts the response body in ex.Message. A parse failure here
                // is ignored and leads to the generic message.
                try { jObjResult = JsonConvert.DeserializeObject<JObject>(ex.Message); }
                catch (Exception) { }
                // If the body is JSON with a message field, that text is rethrown for the cashier.
                if (jObjResult != null && jObjResult["message"] != null)
                    throw new Exception(jObjResult["message"].ToString());
                throw new Exception("货车驿佳积分系统错误，请稍后重试。");
            }
        }

        /// <summary>
        /// HMAC SHA256 算法获取签名sign实现
        /// </summary>
        /// <param name="secret">加密字符串</param>
        /// <param name="signKey">签名密钥</param>
        /// <returns></returns>
        private static string GenerateSignature(string secret, string signKey)
        {
            // Returns the HMAC-SHA256 of the UTF-8 content, keyed with the UTF-8 signKey, as 64
            // lowercase hex characters.
            string signRet = string.Empty;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(signKey)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(secret));
                // BitConverter gives "AB-CD-…"; lowercasing and removing hyphens turns this into
                // "abcd…".
                signRet = BitConverter.ToString(hash).ToLower().Replace("-", "");
            }
            return signRet;
        }

        /// <summary>
        /// 使用HTTP Client向其服务器发送信息
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="authorization"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SendToWebByHttpClient(string requestUri, string authorization, string value)
        {
            // A new handler and cookie container are made for each call, so no cookies carry over
            // between requests.
            HttpClientHandler handler = new HttpClientHandler
            {
                AllowAutoRedirect = true,
                UseCookies = true,
                CookieContainer = new CookieContainer(),
                ClientCertificateOptions = ClientCertificateOption.Automatic
            };

            // Disposing the HttpClient here also disposes the handler made above.
            using (HttpClient http = new HttpClient(handler))
            {
                http.DefaultRequestHeaders.Add("Authorization", authorization);
                //数据封包，打包方式
                HttpContent httpContent = new StringContent(value) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } };

                //发送过去
                HttpResponseMessage response = http.PostAsync(requestUri, httpContent).Result;

                //返回结果
                if (response.IsSuccessStatusCode)
                {
                    // .Result blocks the calling thread until the whole reply body is read.
                    return response.Content.ReadAsStringAsync().Result;
                }
                else
                {
                    // The raw reply body becomes the exception message; IntegralOrderPreOrder
                    // tries to parse it as JSON.
                    throw new Exception(response.Content.ReadAsStringAsync().Result);
                }
            }
        }
    }
}
