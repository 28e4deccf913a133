/*
 * Holds the amounts and labels of one payment; two read-only properties are derived from the cash
 * and mobile amounts, and several string fields default to empty rather than null.
 */
using System;
using TouchCashier.WorkUtils.Other;

namespace TouchCashier.Model
{
    public class PayAmountModel
    {
        public int IsPaymentGroup
        {
            get
            {
                // Gives 1 only when both cash and mobile amounts are nonzero, so a payment split
                // across both; for example cash 10 with mobile 5 gives 1, while cash 0 with mobile
                // 5 gives 0.
                return CashAmount == 0 || MobilePayAmount == 0 ? 0 : 1;
            }
        }
        public Enumeration.PaymentType PaymentType { get; set; }

        public decimal CashAmount { get; set; }

        public Enumeration.PaymentType MobilePayType { get; set; }

        public decimal MobilePayAmount { get; set; }

        public string SellMasterDesc {
            get {
                // Empty when there is no mobile amount; otherwise the mobile pay type's enum name
                // in upper case, a colon, and the amount with two decimals, so an amount of 12.5
                // ends in ":12.50".
                return MobilePayAmount == 0 ? "" : MobilePayType.ToString().ToUpper() + ":" + MobilePayAmount.ToString("F2");
            }
        }
        public string SellMasterCode { get; set; } = "";

        public Enumeration.SellMasterType SellMasterType { get; set; } = Enumeration.SellMasterType.普通流水;

        public Enumeration.PaymentType CouponType { get; set; }

        public string CouponName { get; set; } = "";

        public string CouponNum { get; set; } = "";

        public decimal InternalAmount { get; set; } = 0;

        public decimal OnlinePay { get; set; } = 0;

        public decimal SmallChange { get; set; } = 0;

        public decimal ChangePrice { get; set; } = 0;

        public string HoftOrderCode { get; set; }

        public string HoftMerchantCode { get; set; }

        public string PaymentType_Name { get; set; }

        public string PaymentType_Amount { get; set; }

        public int IsPreferential { get; set; }

        public string Preferential_Desc { get; set; }





    }
}
