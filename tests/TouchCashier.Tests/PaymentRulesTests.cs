using TouchCashier.Model;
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
    }
}
