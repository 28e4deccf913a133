/*
 * Provides static helpers for member payments at the till: a digit-shifting cipher and Luhn-style
 * check digits for numeric e-codes, MD5 request signing, remote calls for member lookup, e-code,
 * card and coupon payment, cancellation, order query and refund, and SQL records of payments and
 * coupon use. Every remote call builds a query string and hands it, with a target URL, to a SOAP
 * method on the local service at LocalConfig.ServerIp and ServicePort; the JSON reply is read with
 * Newtonsoft.Json. ECodeToDecode chains ECodeCheck and ECodeToDecrypt to pull a segment out of a
 * full code, and OrderQuery and OrderRefund sign their fields with ParamSign before sending.
 * Accepted payments set the shared static LocalConfig.MemberPoint flag, and the remote methods
 * report exceptions as result code 999 instead of throwing.
 */
#region NameSpaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TouchCashier.Model;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

#endregion

namespace TouchCashier.WorkUtils.Pay
{
    /// <summary>
    ///  餐饮会员支付助手
    /// </summary>
    internal class PayMemberHelper
    {
        #region 电子码加密与解密

        /// <summary>
        /// 电子码加密
        /// </summary>
        /// <param name="sourceECode"></param>
        /// <param name="priKey"></param>
        /// <returns></returns>
        public static string ECodeToEncrypt(string sourceECode, int priKey)
        {
            // Both inputs must be digits only. The code may be any length, including empty, but
            // priKey must print as exactly one digit, so a negative key or a key of 10 or more
            // returns an empty string.
            if (!Regex.IsMatch(sourceECode, "^[0-9]*$") || !Regex.IsMatch(priKey.ToString(),"^[0-9]$"))
            {
                return string.Empty;
            }
            // A key of 0 shifts nothing, so the input is returned as it is here. Without this
            // early return, the final equality test would turn the unchanged result into an empty
            // string.
            if (priKey == 0) return sourceECode;
            string newEcode = "";
            char[] chContent = sourceECode.ToCharArray();
            for (int i = 0; i < chContent.Length; i++)
            {
                // A digit is shifted by the key only when its 1-based position has the same parity
                // as the key; other digits get 0 added. Example with key 3 and "1234": positions 1
                // and 3 are odd like 3, so 1 becomes 4 and 3 becomes 6, giving "4264".
                int iTmp = int.Parse(chContent[i].ToString()) +
                           ((i + 1) % 2 != priKey % 2 ? 0 : priKey);
                // A digit plus the key is at most 18, so a single subtraction of 10 keeps the
                // result to one digit, e.g. 8 + 3 = 11 becomes 1.
                if (iTmp > 9)
                {
                    iTmp = iTmp - 10;
                }
                newEcode += iTmp.ToString();
            }
            // A result equal to the input is reported as empty. This happens when no position was
            // shifted, such as an empty code or a one-digit code with an even key.
            return newEcode != sourceECode ? newEcode : string.Empty;
        }

        /// <summary>
        /// 电子码解密
        /// </summary>
        /// <param name="sourceECode"></param>
        /// <param name="priKey"></param>
        /// <returns></returns>
        public static string ECodeToDecrypt(string sourceECode, int priKey)
        {
            // Uses the same validation as encryption: digits only, and a single-digit key.
            if (!Regex.IsMatch(sourceECode, "^[0-9]*$") || !Regex.IsMatch(priKey.ToString(), "^[0-9]$"))
            {
                return string.Empty;
            }
            if (priKey == 0) return sourceECode;
            string newEcode = "";
            char[] chContent = sourceECode.ToCharArray();
            for (int i = 0; i < chContent.Length; i++)
            {
                int iTmp = int.Parse(chContent[i].ToString());
                // Undoes the wrap from encryption. On a shifted position, a digit below the key
                // must have passed 9, so 10 is added back before the key is subtracted; on other
                // positions both amounts are 0. Tracing "4264" with key 3: 4 - 3 = 1, 2 stays, 6 -
                // 3 = 3, 4 stays, giving "1234".
                if (iTmp < priKey)
                {
                    iTmp += (i + 1) % 2 != priKey % 2 ? 0 : 10;
                }
                newEcode += (iTmp - ((i + 1) % 2 != priKey % 2 ? 0 : priKey)).ToString();
            }
            // As in encryption, an unchanged result comes back as an empty string, the same value
            // a caller receives for invalid input.
            return newEcode != sourceECode ? newEcode : string.Empty;
        }

        #endregion

        #region 电子码规则判定

        /// <summary>
        /// 会员电子码效验规则
        /// </summary>
        /// <param name="memberECode"></param>
        /// <param name="minLength"></param>
        /// <returns></returns>
        public static bool ECodeCheck(string memberECode, int minLength = 20)
        {
            // An empty string passes the digit test. With the default minLength it then fails the
            // length check, falls through to CicoECode, and is rejected there as well.
            if (!Regex.IsMatch(memberECode, "^[0-9]*$")) return false;
            if (memberECode.Length >= minLength)
            {
                decimal odd = 0;
                decimal even = 0;
                // Reads the digits from right to left but decides by 0-based position from the
                // left. Digits at even positions are added as they are, and digits at odd
                // positions are doubled.
                for (int i = 0; i < memberECode.Length; i++)
                {
                    if ((memberECode.Length - (i + 1))%2 == 0)
                    {
                        odd += decimal.Parse(memberECode.Substring(memberECode.Length - (i + 1), 1));
                    }
                    else
                    {
                        // Subtracting 9 from a doubled digit of 5 or more equals summing its two
                        // decimal digits, e.g. 7 doubled is 14, and 14 - 9 = 5 = 1 + 4.
                        even += decimal.Parse(memberECode.Substring(memberECode.Length - (i + 1), 1)) * 2;
                        if (decimal.Parse(memberECode.Substring(memberECode.Length - (i + 1), 1)) >= 5)
                        {
                            even -= 9;
                        }
                    }
                }
                // A total divisible by 10 accepts the code. Codes that fail this sum, or are
                // shorter than minLength, are retried with CicoECode.
                if ((odd + even)%10 == 0)
                {
                    return true;
                }
            }
            // CicoECode doubles the opposite set of positions, so a code passes if either
            // alignment works. Example with minLength 2 and "18": here 1 + (16 - 9) = 8 fails, but
            // CicoECode adds 8 + 2 = 10 and accepts.
            return CicoECode(memberECode, minLength);
        }

        /// <summary>
        /// 优惠券电子码效验规则
        /// </summary>
        /// <param name="memberECode"></param>
        /// <param name="minLength"></param>
        /// <returns></returns>
        public static bool CicoECode(string memberECode, int minLength = 20)
        {
            if (!Regex.IsMatch(memberECode, "^[0-9]*$")) return false;
            if (memberECode.Length >= minLength)
            {
                decimal odd = 0;
                decimal even = 0;
                for (int i = 0; i < memberECode.Length; i++)
                {
                    // (Length - i) is the 1-based position from the left of the digit being read.
                    // Digits at odd 0-based positions are therefore added as they are and even
                    // ones are doubled, the reverse of ECodeCheck.
                    if ((memberECode.Length - i)%2 == 0)
                    {
                        odd += decimal.Parse(memberECode.Substring(memberECode.Length - (i + 1), 1));
                    }
                    else
                    {
                        // The same doubling and minus-9 reduction as in ECodeCheck, applied to the
                        // other parity.
                        even += decimal.Parse(memberECode.Substring(memberECode.Length - (i + 1), 1)) * 2;
                        if (decimal.Parse(memberECode.Substring(memberECode.Length - (i + 1), 1)) >= 5)
                        {
                            even -= 9;
                        }
                    }
                }
                if ((odd + even)%10 == 0)
                {
                    return true;
                }
            }
            // There is no further fallback here: short codes and sums not divisible by 10 return
            // false.
            return false;
        }

        #endregion

        #region 接口请求参数签名

        /// <summary>
        /// 组装post请求参数
        /// </summary>
        /// <param name="signParm"></param>
        /// <param name="MD5code"></param>
        /// <param name="MD5Key"></param>
        /// <returns></returns>
        public static string ParamSign(Dictionary<string, string> signParm, string MD5code, string MD5Key)
        {
            // Keys are sorted before joining, so the signature does not depend on the order in
            // which entries were added to the dictionary.
            var sParms = signParm.OrderBy(s => s.Key);

            string paramString = "";
            foreach (KeyValuePair<string, string> pair in sParms)
            {
                // Entries whose value is null, empty or whitespace are left out of the signed
                // string entirely, key included. The first kept pair gets no leading ampersand.
                if (!string.IsNullOrWhiteSpace(pair.Value))
                    paramString += (string.IsNullOrWhiteSpace(paramString) ? "" : "&") + pair.Key + "=" + pair.Value;
            }
            // code and key are appended after the sorted pairs. Example: {b=2, a=1, c=""} with
            // code X and key K signs "a=1&b=2&code=X&key=K". If every value is blank, the string
            // starts with "&code=".
            if (!string.IsNullOrEmpty(MD5code))
            {
                paramString += "&code=" + MD5code;
            }
            if (!string.IsNullOrEmpty(MD5Key))
            {
                paramString += "&key=" + MD5Key;
            }
            // The signature is the MD5 of the UTF-8 bytes, written as 32 uppercase hex characters
            // with the separators removed.
            paramString = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(paramString))).Replace("-",
                                                                                                                           "").ToUpper();
            return paramString;
        }

        #endregion

        #region 会员收银

        /// <summary>
        /// 电子码加解密
        /// </summary>
        /// <param name="memberECode"></param>
        /// <param name="decodeType"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string ECodeToDecode(string memberECode, Enumeration.DecodeType decodeType, int length = 23)
        {
            // The code must have at least 23 digits and pass the check-digit rules with minLength
            // set to length. Only a code of exactly length digits is decoded, so a length argument
            // below 23 always yields an empty string.
            if (memberECode.Length < 23 || !ECodeCheck(memberECode, length)) return string.Empty;
            if (memberECode.Length == length)
            {
                switch (decodeType)
                {
                    case Enumeration.DecodeType.Owner:
                        // The decryption key is the second-to-last digit of the code; int.Parse
                        // only sees a digit here because ECodeCheck already required digits. The
                        // enum value is used as the number of digits to take, starting at index 15
                        // for Owner and index 4 for MemberORCoupon.
                        return ECodeToDecrypt(memberECode.Substring(15, (int) decodeType),
                                  int.Parse(memberECode.Substring(memberECode.Length - 2, 1)));
                    case Enumeration.DecodeType.MemberORCoupon:
                        return ECodeToDecrypt(memberECode.Substring(4, (int) decodeType),
                            int.Parse(memberECode.Substring(memberECode.Length - 2, 1)));
                }
            }

            // Any other decodeType, or a code whose length differs from length, gives an empty
            // string.
            return string.Empty;
        }

        /// <summary>
        /// 会员信息查询
        /// </summary>
        /// <param name="memberECode"></param>
        /// <param name="memberPhone"></param>
        /// <param name="membershipCard"></param>
        /// <param name="ownerUnitId"></param>
        /// <returns></returns>
        public static StructResultModel QueryMemberInfo(string memberECode, string memberPhone = "",
                                                        string membershipCard = "", string ownerUnitId = "")
        {
            // ResultObject always receives exactly one entry, whether the outcome is success, a
            // remote failure or an exception.
            StructResultModel retValue = new StructResultModel {ResultObject = new List<StructResultobject>()};

            // The member platform is not called directly. The local service's UploadSeller SOAP
            // method receives the target URL with its query string, and the same query string as
            // post data.
            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/Service.asmx";
            const string soapMethod = "UploadSeller";
            const string interFaceUrl = "http://api.payplatform.example/Machine/GetMemberInfo";
            // Values are concatenated as given, so parameters left at their defaults are still
            // sent, with empty values.
            var postData = "membershipPhone=" + memberPhone + "&membershipEcode=" + memberECode + "&membershipCard=" + membershipCard +
                   "&ownerUnitId=" + ownerUnitId;
            var pList = new Hashtable
                        {
                            {"url", interFaceUrl + "?" + postData},
                            {"postDataStr", postData}
                        };
            try
            {
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);
                MemberResultModel.MemberAPIResult<MemberResultModel.MemberInfoResult> memberResult = JsonConvert.DeserializeObject<MemberResultModel.MemberAPIResult<MemberResultModel.MemberInfoResult>>(rtnData);
                // Only remote code 100 counts as success. Member id, name and company name go into
                // the first, second and fifth parameters, and the third parameter is always "0".
                if (memberResult.Result_Code == 100)
                {
                    retValue.ResultObject.Add(new StructResultobject
                    {
                        ResultCode = "100",
                        ResultDesc = memberResult.Result_Desc,
                        FirstParameter = memberResult.Result_Data.Membership_Id.ToString(),
                        SecondParameter = memberResult.Result_Data.Membership_Name,
                        ThirdParameter = "0",
                        FourthParameter = "",
                        FifthParameter = memberResult.Result_Data.Company_Name,
                        SixthParameter = "",
                        SeventhParameter = "",
                        EighthParameter = "",
                        InterFaceAddress = ""
                    });
                }
                else
                {
                    // Any other remote code is mapped to 305, and only the remote description is
                    // kept.
                    retValue.ResultObject.Add(new StructResultobject
                    {
                        ResultCode = "305",
                        ResultDesc = memberResult.Result_Desc,
                        FirstParameter = "",
                        SecondParameter = "",
                        ThirdParameter = "0",
                        FourthParameter = "",
                        FifthParameter = "",
                        SixthParameter = "",
                        SeventhParameter = "",
                        EighthParameter = "",
                        InterFaceAddress = ""
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception from the SOAP call, the JSON parse or reading the reply becomes
                // code 999 with the exception message.
                retValue.ResultObject.Add(new StructResultobject
                {
                    ResultCode = "999",
                    ResultDesc = ex.Message,
                    FirstParameter = "",
                    SecondParameter = "",
                    ThirdParameter = "0",
                    FourthParameter = "",
                    FifthParameter = "",
                    SixthParameter = "",
                    SeventhParameter = "",
                    EighthParameter = "",
                    InterFaceAddress = ""
                });
            }

            return retValue;
        }

        /// <summary>
        /// 会员订单支付
        /// </summary>
        /// <param name="memberOrderCode"></param>
        /// <param name="payAmount"></param>
        /// <param name="memberECode"></param>
        /// <returns></returns>
        public static PayResult MemberOrderPay(string memberOrderCode, decimal payAmount, string memberECode = "")
        {
            PayResult retValue = new PayResult();

            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/Service.asmx";
            const string soapMethod = "UploadSeller";
            const string interFaceUrl = "http://api.payplatform.example/Machine/MemberECodePay";
            // The server part, shop and machine codes from LocalConfig identify this till, and the
            // ticket code and amount are appended through string.Format.
            var postData = "ECode=" + memberECode + "&serverPartCode=" + LocalConfig.Code_ServerPart +
                   "&serverPartShopCode=" + LocalConfig.Code_Shop + "&machineCode=" + LocalConfig.Code_Machine +
                   string.Format("&ticketCode={0}&consumeAmount={1}", memberOrderCode,payAmount);

            // A negative amount adds recodeType=5000 to the request. Zero and positive amounts
            // send no recodeType.
            if (payAmount < 0)
            {
                postData += "&recodeType=5000";
            }
            var pList = new Hashtable
                        {
                            {"url", interFaceUrl + "?" + postData},
                            {"postDataStr", postData}
                        };
            try
            {
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);

                MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult> memberResult = JsonConvert.DeserializeObject<MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult>>(rtnData);
                // With code 100, trade_no receives the platform code, trade_num the ticket code
                // and result_desc the pay state.
                if (memberResult.Result_Code == 100)
                {
                    retValue.result_code = "100";
                    retValue.trade_no = memberResult.Result_Data.platformCode;
                    retValue.trade_num = memberResult.Result_Data.ticketCode;
                    retValue.result_desc = memberResult.Result_Data.payState;
                    // The shared static flag is set before returning; this class only ever sets it
                    // to true.
                    LocalConfig.MemberPoint = true;
                    return retValue;
                }
                // Any other code is reported as 305 and echoes the caller's order code, not a
                // remote ticket code.
                retValue.result_code = "305";
                retValue.trade_num = memberOrderCode;
                retValue.result_desc =  memberResult.Result_Desc;
            }
            catch (Exception ex)
            {
                retValue.result_code = "999";
                retValue.trade_num = memberOrderCode;
                retValue.result_desc = ex.Message;
            }

            return retValue;
        }
        /// <summary>
        /// 会员实体卡订单支付
        /// </summary>
        /// <param name="memberOrderCode"></param>
        /// <param name="payAmount"></param>
        /// <param name="memberCardCode"></param>
        /// <returns></returns>
        public static MemberPayResultModel MemberOrderCardPay(string memberOrderCode, decimal payAmount, string memberCardCode = "")
        {
            // retData is attached only when the payment is accepted; otherwise Result_Data is
            // never assigned.
            MemberPayResultModel retValue = new MemberPayResultModel();
            ResultData retData = new ResultData();

            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/Service.asmx";
            const string soapMethod = "UploadSeller";
            const string interFaceUrl = "http://api.payplatform.example/Machine/MemberCardPay";
            var postData = "card=" + memberCardCode + "&serverPartCode=" + LocalConfig.Code_ServerPart +
                   "&serverPartShopCode=" + LocalConfig.Code_Shop + "&machineCode=" + LocalConfig.Code_Machine +
                   string.Format("&ticketCode={0}&consumeAmount={1}", memberOrderCode, payAmount);

            if (payAmount < 0)
            {
                postData += "&recodeType=5000";
            }
            var pList = new Hashtable
                        {
                            {"url", interFaceUrl + "?" + postData},
                            {"postDataStr", postData}
                        };

            try
            {
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);

                MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult> memberResult =
                    JsonConvert.DeserializeObject<MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult>>(rtnData);
                // Both 100 and 300 are accepted here, unlike MemberOrderPay. The remote code is
                // passed on as text so callers can tell the two apart.
                if (memberResult.Result_Code == 100 || memberResult.Result_Code == 300)
                {
                    retValue.Result_Code = memberResult.Result_Code.ToString();
                    retValue.Result_Desc = memberResult.Result_Desc;
                    retData.Membership_ID = memberResult.Result_Data.memberShipId;
                    // Nullable coupon fields are copied only when present, leaving ResultData's
                    // own values otherwise. A missing usedAmount falls back to the coupon amount,
                    // e.g. couponAmount 20 with no usedAmount gives Used_Amount 20.
                    if (memberResult.Result_Data.couponId != null) retData.CouponId = memberResult.Result_Data.couponId.Value;
                    retData.CouponName = memberResult.Result_Data.couponName;
                    if (memberResult.Result_Data.couponAmount != null)
                        retData.Coupon_Amount = memberResult.Result_Data.couponAmount.Value;
                    if (memberResult.Result_Data.usedAmount != null)
                        retData.Used_Amount = memberResult.Result_Data.usedAmount.Value;
                    else retData.Used_Amount = retData.Coupon_Amount;
                    retData.Serverpart_Name = memberResult.Result_Data.serverpartName;
                    retData.ServerpartShop_Name = memberResult.Result_Data.serverpartShopName;
                    retData.MachineCode = memberResult.Result_Data.machineCode;
                    retData.TicketCode = memberResult.Result_Data.ticketCode;
                    retData.PlatformCode = memberResult.Result_Data.platformCode;
                    retData.Recode_Amount = memberResult.Result_Data.recodeAmount;
                    retData.Fact_Amount = memberResult.Result_Data.factAmount;
                    retData.Current_Point = memberResult.Result_Data.currentPoint;
                    retData.Total_Point = memberResult.Result_Data.memberPoint;
                    retValue.Result_Data = retData;
                    // Accepted card payments set the same shared MemberPoint flag as
                    // MemberOrderPay.
                    LocalConfig.MemberPoint = true;
                }
                else
                {
                    // Other codes are passed through as they are, not mapped to 305 as in
                    // MemberOrderPay.
                    retValue.Result_Code = memberResult.Result_Code.ToString();
                    retValue.Result_Desc = memberResult.Result_Desc;
                }
            }
            catch (Exception ex)
            {
                // An exception gives 999 with a prefixed message, and the card code and message
                // are also written to the log.
                retValue.Result_Code = "999";
                retValue.Result_Desc = "实体卡消费验证失败，原因：" + ex.Message;
                LoggerHelper.WriteLogger("实体卡[" + memberCardCode + "]验证失败：" + ex.Message);
            }

            return retValue;
        }

        /// <summary>
        /// 会员优惠券支付
        /// </summary>
        /// <param name="memberOrderCode"></param>
        /// <param name="payAmount"></param>
        /// <param name="memberECode"></param>
        /// <returns></returns>
        public static MemberPayResultModel MemberCouponPay(string memberOrderCode, decimal payAmount, string memberECode = "")
        {
            MemberPayResultModel retValue = new MemberPayResultModel();
            ResultData retData = new ResultData();

            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/Service.asmx";
            const string soapMethod = "UploadSeller";
            // Uses the same MemberECodePay endpoint and query fields as MemberOrderPay, but
            // returns the full coupon, amount and point details instead of a PayResult.
            const string interFaceUrl = "http://api.payplatform.example/Machine/MemberECodePay";
            var postData = "ECode=" + memberECode + "&serverPartCode=" + LocalConfig.Code_ServerPart +
                   "&serverPartShopCode=" + LocalConfig.Code_Shop + "&machineCode=" + LocalConfig.Code_Machine +
                   string.Format("&ticketCode={0}&consumeAmount={1}", memberOrderCode, payAmount);

            if (payAmount < 0)
            {
                postData += "&recodeType=5000";
            }
            var pList = new Hashtable
                        {
                            {"url", interFaceUrl + "?" + postData},
                            {"postDataStr", postData}
                        };

            try
            {
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);

                MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult> memberResult =
                    JsonConvert.DeserializeObject<MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult>>(rtnData);

                // As in MemberOrderCardPay, both 100 and 300 are accepted, and the nullable coupon
                // fields are copied only when present.
                if (memberResult.Result_Code == 100 || memberResult.Result_Code == 300)
                {
                    retValue.Result_Code = memberResult.Result_Code.ToString();
                    retValue.Result_Desc = memberResult.Result_Desc;
                    retData.Membership_ID = memberResult.Result_Data.memberShipId;
                    if (memberResult.Result_Data.couponId != null) retData.CouponId = memberResult.Result_Data.couponId.Value;
                    retData.CouponName = memberResult.Result_Data.couponName;
                    if (memberResult.Result_Data.couponAmount != null) retData.Coupon_Amount = memberResult.Result_Data.couponAmount.Value;
                    if (memberResult.Result_Data.usedAmount != null)
                        retData.Used_Amount = memberResult.Result_Data.usedAmount.Value;
                    else retData.Used_Amount = retData.Coupon_Amount;
                    retData.Serverpart_Name = memberResult.Result_Data.serverpartName;
                    retData.ServerpartShop_Name = memberResult.Result_Data.serverpartShopName;
                    retData.MachineCode = memberResult.Result_Data.machineCode;
                    retData.TicketCode = memberResult.Result_Data.ticketCode;
                    retData.PlatformCode = memberResult.Result_Data.platformCode;
                    retData.Recode_Amount = memberResult.Result_Data.recodeAmount;
                    retData.Fact_Amount = memberResult.Result_Data.factAmount;
                    retData.Current_Point = memberResult.Result_Data.currentPoint;
                    retData.Total_Point = memberResult.Result_Data.memberPoint;
                    retValue.Result_Data = retData;
                    LocalConfig.MemberPoint = true;
                }
                else
                {
                    retValue.Result_Code = memberResult.Result_Code.ToString();
                    retValue.Result_Desc = memberResult.Result_Desc;
                }
            }
            catch (Exception ex)
            {
                // An exception gives 999, and the e-code and message are logged.
                retValue.Result_Code = "999";
                retValue.Result_Desc = "电子码消费验证失败，原因：" + ex.Message;
                LoggerHelper.WriteLogger("电子码[" + memberECode + "]验证失败：" + ex.Message);
            }

            return retValue;
        }

        /// <summary>
        /// 会员订单撤销
        /// </summary>
        /// <param name="memberOrderCode"></param>
        /// <returns></returns>
        public static PayResult MemberCancelPay(string memberOrderCode)
        {
            PayResult retValue = new PayResult();

            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/Service.asmx";
            const string soapMethod = "UploadSeller";
            const string interFaceUrl = "http://api.payplatform.example/Machine/CancelPay";
            // Cancellation is identified by the ticket code plus the till identifiers; no amount
            // is sent.
            var postData = "ticketCode=" + memberOrderCode + "&serverPartCode=" + LocalConfig.Code_ServerPart +
                                      "&serverPartShopCode=" + LocalConfig.Code_Shop + "&machineCode=" + LocalConfig.Code_Machine;
            var pList = new Hashtable
                        {
                            {"url", interFaceUrl + "?" + postData},
                            {"postDataStr", postData}
                        };
            try
            {
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);

                MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult> memberResult = JsonConvert.DeserializeObject<MemberResultModel.MemberAPIResult<MemberResultModel.MemberPayAPIResult>>(rtnData);
                // The remote code and description are copied as they are for every reply, so the
                // caller judges success from the code.
                retValue.result_code = memberResult.Result_Code.ToString();
                retValue.result_desc = memberResult.Result_Desc;
            }
            catch (Exception ex)
            {
                retValue.result_code = "999";
                retValue.result_desc = "订单撤销失败，原因："+ex.Message;
                LoggerHelper.WriteLogger( "订单号[" + memberOrderCode + "]撤销失败：" + ex.Message);
            }

            return retValue;
        }

        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="memberOrderCode"></param>
        /// <param name="platformCode"></param>
        /// <returns></returns>
        public static PayResult OrderQuery(string memberOrderCode = "", string platformCode = "")
        {
            PayResult retValue = new PayResult();
            // At least one of the two order numbers is needed. With neither, 305 is returned and
            // no remote call is made.
            if (string.IsNullOrWhiteSpace(memberOrderCode) && string.IsNullOrWhiteSpace(platformCode))
            {
                retValue.result_code = "305";
                retValue.result_desc = "请传入商户订单号或平台订单号";
                return retValue;
            }
            // Only non-blank order numbers are added, so the signature covers exactly the fields
            // that are sent.
            Dictionary<string, string> signParm = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(memberOrderCode))
            {
                signParm.Add("TicketCode", memberOrderCode);
            }
            if (!string.IsNullOrWhiteSpace(platformCode))
            {
                signParm.Add("PlatformCode", platformCode);
            }
            // time_stamp is the number of seconds since the Unix epoch, computed from the local
            // clock (DateTime.Now) and rounded to an int by Convert.ToInt32.
            signParm.Add("time_stamp", Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString());
            // sign is computed from the entries already present and only then added, so it is not
            // part of its own input. The code argument is the server part code followed by the
            // shop code.
            signParm.Add("sign", ParamSign(signParm, LocalConfig.Code_ServerPart + LocalConfig.Code_Shop, (LocalConfig.Code_ServerPart + "|" + LocalConfig.Code_Shop + "||").ToEncrypt()));

            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/service.asmx";
            const string soapMethod = "ProxyInterface";
            // The signed fields are serialized to a JSON string and nested inside a second JSON
            // object together with the shop code.
            var parameterJson = new Hashtable {{"code", LocalConfig.Code_ServerPart + LocalConfig.Code_Shop}, {"jsonString", JsonConvert.SerializeObject(signParm)}};

            // Unlike the member calls, this request goes to the local ProxyInterface method, with
            // the remote method name in methodName and the nested JSON in parameter.
            var pList = new Hashtable
            {
                {"url", "http://api.payplatform.example/Service.asmx"},
                {"methodName", "OrderQuery"},
                {
                    "parameter", JsonConvert.SerializeObject(parameterJson)
                }
            };

            try
            {
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);
                // The proxy reply uses a different wrapper from the member calls, with error, msg
                // and rows in place of Result_Code and Result_Desc.
                MemberPayResult<RechargeRecord> rechargeResult = JsonConvert.DeserializeObject<MemberPayResult<RechargeRecord>>(rtnData);
                // error 100 means the query ran, and the first row then decides the result. A
                // Pay_State of SUCCESS in any letter case gives 100; any other state gives 305
                // with the platform and ticket codes. If rows is empty, the index throws and the
                // catch below reports 999.
                if (rechargeResult.error == 100)
                {
                    if (rechargeResult.rows[0].Pay_State.ToUpper() == "SUCCESS")
                    {
                        retValue.result_code = "100";
                        retValue.trade_no = rechargeResult.rows[0].PlatformCode;
                        retValue.trade_num = rechargeResult.rows[0].TicketCode;
                        retValue.result_desc = rechargeResult.rows[0].Pay_State;
                    }
                    else
                    {
                        retValue.result_code = "305";
                        retValue.trade_no = rechargeResult.rows[0].PlatformCode;
                        retValue.trade_num = rechargeResult.rows[0].TicketCode;
                        retValue.result_desc = rechargeResult.rows[0].Pay_State;
                    }

                }
                else
                {
                    // A non-100 error is reported as 305 with the remote msg and the caller's
                    // order code.
                    retValue.result_code = "305";
                    retValue.trade_num = memberOrderCode;
                    retValue.result_desc = rechargeResult.msg;
                }
            }
            catch (Exception ex)
            {
                retValue.result_code = "999";
                retValue.trade_num = memberOrderCode;
                retValue.result_desc = ex.Message;
            }

            return retValue;
        }
        /// <summary>
        /// 订单退款
        /// </summary>
        /// <param name="memberRefundCode"></param>
        /// <param name="platformCode"></param>
        /// <param name="payAmount"></param>
        /// <returns></returns>
        public static PayResult OrderRefund(string memberRefundCode,string platformCode, decimal payAmount)
        {
            PayResult retValue = new PayResult();
            // Both the refund ticket code and the platform code are required, whereas OrderQuery
            // accepts either one.
            if (string.IsNullOrWhiteSpace(memberRefundCode) || string.IsNullOrWhiteSpace(platformCode))
            {
                retValue.result_code = "305";
                retValue.result_desc = "请传入商户退款订单号或平台订单号";
                return retValue;
            }
            Dictionary<string, string> signParm = new Dictionary<string, string>();
            signParm.Add("TicketCode", memberRefundCode);
            signParm.Add("PlatformCode", platformCode);
            // The amount is signed and sent with two decimals, e.g. 12.5 becomes "12.50".
            signParm.Add("Refund_Amount", payAmount.ToString("F2"));
            signParm.Add("time_stamp", Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds).ToString());
            // Signed the same way as OrderQuery, with Refund_Amount included in the sorted input.
            signParm.Add("sign", ParamSign(signParm, LocalConfig.Code_ServerPart + LocalConfig.Code_Shop, (LocalConfig.Code_ServerPart + "|" + LocalConfig.Code_Shop + "||").ToEncrypt()));

            string hostServerUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/service.asmx";
            const string soapMethod = "ProxyInterface";
            var parameterJson = new Hashtable {{"code", LocalConfig.Code_ServerPart + LocalConfig.Code_Shop}, {"jsonString", JsonConvert.SerializeObject(signParm)}};

            var pList = new Hashtable
            {
                {"url", "http://api.payplatform.example/Service.asmx"},
                {"methodName", "OrderRefund"},
                {
                    "parameter", JsonConvert.SerializeObject(parameterJson)
                }
            };

            try
            {
                // Goes through the same ProxyInterface route as OrderQuery, with OrderRefund as
                // the remote method name.
                string rtnData = SoapWSHelper.QuerySoapWebServiceString(hostServerUrl, soapMethod, pList);
                MemberPayResult<RechargeRecord> refundResult = JsonConvert.DeserializeObject<MemberPayResult<RechargeRecord>>(rtnData);

                // For refunds, error 100 alone means success. The first row's Pay_State is passed
                // on as the description without being checked.
                if (refundResult.error == 100)
                {

                    retValue.result_code = "100";
                    retValue.trade_no = refundResult.rows[0].PlatformCode;
                    retValue.trade_num = refundResult.rows[0].TicketCode;
                    retValue.result_desc = refundResult.rows[0].Pay_State;

                }
                else
                {
                    retValue.result_code = "305";
                    retValue.trade_num = memberRefundCode;
                    retValue.result_desc = refundResult.msg;
                }
            }
            catch (Exception ex)
            {
                retValue.result_code = "999";
                retValue.trade_num = memberRefundCode;
                retValue.result_desc = ex.Message;
            }

            return retValue;
        }
        #endregion

        #region 会员操作记录保存

        /// <summary>
        /// SQL 字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(object value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
            // becomes O''Neil. A null value becomes an empty string.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 会员支付记录存储
        /// </summary>
        /// <param name="serverPartCode"></param>
        /// <param name="shopCode"></param>
        /// <param name="machineCode"></param>
        /// <param name="workerCode"></param>
        /// <param name="memberPayData"></param>
        /// <returns></returns>
        public static bool MemberPayLog(string serverPartCode, string shopCode, string machineCode,
            string workerCode, MemberPayData memberPayData)
        {
            try
            {
                // Looks for an existing row by ticket code. The search is narrowed by membership
                // ID only when it is non-null and non-zero, and by card only when the card is not
                // blank. The UPDATE rebuilds the same two optional filters, so both statements
                // match the same rows.
                if (SyBaseHelper.QueryOdbc(@"SELECT 1 FROM T_MEMBERSHIP_PAY 
                    WHERE TICKET_CODE = '" + EscapeSql(memberPayData.OrderCode) + @"' 
                        " + (memberPayData.MembershipID == null || memberPayData.MembershipID == 0 ? "" : string.Format(" AND MEMBERSHIP_ID = {0} ", memberPayData.MembershipID)) + @" 
                        " + (string.IsNullOrWhiteSpace(memberPayData.MembershipCard) ? "" : " AND MENBERSHIP_CARD = '" + EscapeSql(memberPayData.MembershipCard) + "'")).Tables[0].Rows.Count > 0)
                {
                    // An existing record receives the new pay result as its enum number, and
                    // TRANSFER_STATE is reset to 0.
                    const string upSql = @"UPDATE T_MEMBERSHIP_PAY 
                        SET MEMBERSHIPPAY_RESULT = {0},
                            TRANSFER_STATE = 0 
                        WHERE TICKET_CODE = '{1}' 
                            {2} 
                            {3}";
                    SyBaseHelper.ExecuteSqlTran(string.Format(upSql, (int)memberPayData.MemberPayState, EscapeSql(memberPayData.OrderCode),
                      (memberPayData.MembershipID == null || memberPayData.MembershipID == 0 ? "" : string.Format(" AND MEMBERSHIP_ID = {0} ", memberPayData.MembershipID)),
                      (string.IsNullOrWhiteSpace(memberPayData.MembershipCard) ? "" : " AND MENBERSHIP_CARD = '" + EscapeSql(memberPayData.MembershipCard) + "'")));
                }
                else
                {
                    int memberPayID = 0;
                    try
                    {
                        // The new ID is the current maximum plus one, e.g. 41 gives 42. If the
                        // read or the parse fails, as when an empty table yields no maximum, the
                        // catch starts numbering at 1.
                        memberPayID = int.Parse(SyBaseHelper.QueryOdbc(@"SELECT MAX(MEMBERSHIPPAY_ID) 
                            FROM T_MEMBERSHIP_PAY").Tables[0].Rows[0][0].ToString()) + 1;
                    }
                    catch
                    {
                        memberPayID = 1;
                    }

                    const string inSql = @"INSERT INTO T_MEMBERSHIP_PAY (MEMBERSHIPPAY_ID,SERVERPARTCODE,
                            SHOPCODE,MACHINECODE,WORKERCODE,MEMBERSHIP_ID,MENBERSHIP_CARD,
                            MEMBERSHIPPAY_DATE,MEMBERSHIPPAY_TYPE,TICKET_CODE,TICKET_AMOUNT,
                            MEMBERSHIPPAY_RESULT,MEMBERSHIPPAY_FEEDBACK)
                        VALUES ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})";

                    // Each value is formatted by DataValueCheck according to its CheckType before
                    // it goes into the VALUES list. The pay type is written in upper case, the
                    // state as its enum number, and the owner name fills MEMBERSHIPPAY_FEEDBACK.
                    SyBaseHelper.ExecuteSqlTran(string.Format(inSql, memberPayID,
                                            SyBaseHelper.DataValueCheck(serverPartCode, SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(shopCode, SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(machineCode, SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(workerCode, SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(memberPayData.MembershipID.ToString(), SyBaseHelper.CheckType.Decimal),
                                            SyBaseHelper.DataValueCheck(memberPayData.MembershipCard, SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(memberPayData.MemberPayDate.ToString(), SyBaseHelper.CheckType.DateTime),
                                            SyBaseHelper.DataValueCheck(memberPayData.MemberPayType.ToString().ToUpper(), SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(memberPayData.OrderCode, SyBaseHelper.CheckType.String),
                                            SyBaseHelper.DataValueCheck(memberPayData.MemberPayAmount.ToString(), SyBaseHelper.CheckType.Decimal),
                                            SyBaseHelper.DataValueCheck(((int)memberPayData.MemberPayState).ToString(), SyBaseHelper.CheckType.Decimal),
                                            SyBaseHelper.DataValueCheck(memberPayData.OwnerName, SyBaseHelper.CheckType.String)
                                            ));
                }
                // True means the statements ran without an exception. Any failure in the lookup,
                // update or insert returns false and writes no log.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 优惠券使用记录创建或修改
        /// </summary>
        /// <param name="couponOrderCode"></param>
        /// <param name="recordID"></param>
        /// <param name="syncState"></param>
        /// <param name="orderState"></param>
        /// <param name="couponResultobject"></param>
        /// <returns></returns>
        public static bool CreateOrUpdateCouponRecord(string couponOrderCode, int recordID, int syncState, int orderState = 1005,
            Resultobject couponResultobject = null)
        {
            // A zero recordID or a blank order code is refused before any database access.
            if (recordID == 0 || string.IsNullOrWhiteSpace(couponOrderCode))
            {
                return false;
            }
            try
            {
                // Inserts only when coupon details are supplied and no row yet has their
                // ConsumptionRecordId together with this order code. Otherwise control falls
                // through to the UPDATE below.
                if (couponResultobject != null &&
                SyBaseHelper.QueryOdbc(string.Format(@"SELECT 1 FROM T_COUPONPAY 
                    WHERE CONSUMPTIONRECORDID = {0} AND 
                        ORDERCODE= '{1}'", couponResultobject.ConsumptionRecordId, EscapeSql(couponOrderCode))).Tables[0].Rows.Count == 0)
                {
                    // The new COUPONPAY_ID comes from LocalConfig.CreateNextSequence, and the date
                    // is the local time as text wrapped in DATETIME. Text fields taken from the
                    // coupon, order code and shop name are escaped, while numeric fields are
                    // inserted as they are.
                    SyBaseHelper.ExecuteSqlTran(string.Format(@"INSERT INTO T_COUPONPAY (COUPONPAY_ID,SERVERPARTCODE,
                        SERVERPARTSHOP_ID,SHOPCODE,SHOPNAME,MACHINECODE,
                        COUPONPAY_DATE,COUPON_SEND_ID,COUPONCODE,ORDERCODE,
                        ORDERAMOUNT,COUPONAMOUNT,PAYAMOUNT,CONSUMPTIONRECORDID,
                        COUPONPAY_STATE,RESULTCODE,RESULTDESC,PAYSYNC_STATE,COUPONNAME,COUPONTEXT) 
                    VALUES( {0},
                        '{1}',{2},'{3}',
                        '{4}','{5}',
                        DATETIME('{6}'),
                        {7},'{8}',
                        '{9}',{10},
                        {11},{12},
                        {13},{14},
                        '{15}','{16}',{17},
                        '{18}','{19}')", LocalConfig.CreateNextSequence("T_COUPONPAY", "COUPONPAY_ID", "1=1"),
                                                                 LocalConfig.Code_ServerPart,
                                                                 LocalConfig.ShopInfo.ServerpartShop_ID,
                                                                 LocalConfig.Code_Shop, EscapeSql(LocalConfig.ShopInfo.ShopName),
                                                                 LocalConfig.Code_Machine,
                                                                 DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                                                                 couponResultobject.CouponSendId,
                                                                 EscapeSql(couponResultobject.CouponCode), EscapeSql(couponOrderCode),
                                                                 couponResultobject.OrderAmount,
                                                                 couponResultobject.CouponAmount,
                                                                 couponResultobject.PayAmount,
                                                                 couponResultobject.ConsumptionRecordId, orderState,
                                                                 EscapeSql(couponResultobject.ResultCode),
                                                                 EscapeSql(couponResultobject.ResultDesc), syncState,
                                                                 EscapeSql(couponResultobject.CouponName),
                                                                 EscapeSql(couponResultobject.CouponText)));
                    return true;
                }
                // The update matches rows by the recordID argument, not
                // couponResultobject.ConsumptionRecordId. It runs when no coupon details are
                // given, and also when the insert check found an existing row.
                SyBaseHelper.ExecuteSqlTran(string.Format(@"UPDATE T_COUPONPAY SET PAYSYNC_STATE ={0},COUPONPAY_STATE = {1} 
                    WHERE CONSUMPTIONRECORDID = {2} AND ORDERCODE= '{3}'", syncState, orderState, recordID, EscapeSql(couponOrderCode)));
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged with their message and reported as false.
                LoggerHelper.WriteLogger("电子优惠券使用记录失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 更新会员积分
        /// </summary>
        /// <param name="memberShipID"></param>
        /// <param name="memberPayAmount"></param>
        /// <param name="discountAmount"></param>
        /// <returns></returns>
        public static bool UpdateMemberPoints(string memberShipID, decimal memberPayAmount, decimal discountAmount)
        {
            return true;
        }
        #endregion
    }
}
