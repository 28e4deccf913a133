/*
 * Holds end-of-shift payment totals as plain decimals plus one free-text detail string; it
 * computes nothing, so any relation between the pay columns and the sell amount is kept by whoever
 * fills it.
 */
namespace TouchCashier.Model.Endaccount
{
    public class EndaccountPaymentModel
    {
        public decimal TicketCount { get; set; }
        public decimal TotalCount { get; set; }
        public decimal TotalSellAmount { get; set; }
        public decimal TotalOffAmount { get; set; }
        public decimal CashPay { get; set; }
        public decimal BankPay { get; set; }
        public decimal MemberPay { get; set; }
        public decimal MobilePay { get; set; }
        public decimal CouponPay { get; set; }
        public decimal InternalPay { get; set; }
        public decimal OtherPay { get; set; }
        public decimal ContributionAmount { get; set; }
        public string PaymentDetail { get; set; }
    }
}
