using System;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Pay;
using Xunit;

namespace TouchCashier.Tests
{
    public class PaymentRulesTests
    {
        [Fact]
        public void PaymentGroupOnlyWhenCashAndMobileBothPaid()
        {
            Assert.Equal(1, new PayAmountModel { CashAmount = 20, MobilePayAmount = 30 }.IsPaymentGroup);
            Assert.Equal(0, new PayAmountModel { CashAmount = 50 }.IsPaymentGroup);
            Assert.Equal(0, new PayAmountModel { MobilePayAmount = 50 }.IsPaymentGroup);
        }

        [Fact]
        public void MemberECodeDecodesMemberAndOwnerParts()
        {
            // 8001 + 会员号00000012345 + 归属单位000013（按密钥3加密）+ 密钥3 + 校验位
            const string eCode = "80013030304264830304332";
            Assert.Equal("00000012345", PayMemberHelper.ECodeToDecode(eCode, Enumeration.DecodeType.MemberORCoupon, 23));
            Assert.Equal("000013", PayMemberHelper.ECodeToDecode(eCode, Enumeration.DecodeType.Owner, 23));
            Assert.Equal(Enumeration.PaymentCodeType.MemberECodeNew, PayFlowHelper.CheckPayType(eCode));
            Assert.Equal(Enumeration.PaymentCodeType.MemberECodeOld, PayFlowHelper.CheckPayType("80010000001234500014"));
            Assert.Equal("", PayMemberHelper.ECodeToDecode("80013030304264830304330", Enumeration.DecodeType.MemberORCoupon, 23));
        }

        [Fact]
        public void InvoiceAuthorizationOfAnotherShopDoesNotMatch()
        {
            LocalConfig.Code_ServerPart = "348888";
            LocalConfig.Code_Shop = "101";
            string otherShop = "348888|102|1002|k";
            Assert.Equal(otherShop, otherShop.ToEncrypt().ToDecrypt());
            Assert.False(InvoiceAuthorized(otherShop.ToEncrypt()));
            Assert.False(InvoiceAuthorized("未授权"));
        }

        /// <summary>
        /// 小票电子发票二维码前的授权核对（ReportPrint）
        /// </summary>
        static bool InvoiceAuthorized(string authorization)
        {
            string[] fields = RealEstate_Extend.ToDecrypt(authorization).Split('|');
            return fields.Length == 4 && fields[0] == LocalConfig.Code_ServerPart && fields[1] == LocalConfig.Code_Shop;
        }
    }
}
