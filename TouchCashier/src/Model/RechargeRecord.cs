/*
 * Holds one recharge record in which every field, amounts, points, type, state and date included,
 * is a string, so values are kept as given and any arithmetic or date comparison needs parsing
 * first.
 */
namespace TouchCashier.Model
{
    public class RechargeRecord
    {
        public string Serverpart_Name { get; set; }
        public string ShopName { get; set; }
        public string MachineCode { get; set; }
        public string TicketCode { get; set; }
        public string PlatformCode { get; set; }
        public string OriginCode { get; set; }
        public string Recode_Type { get; set; }
        public string Recode_Amount { get; set; }
        public string Fact_Amount { get; set; }
        public string Consume_Point { get; set; }
        public string Coupon_Amount { get; set; }
        public string Current_Point { get; set; }
        public string Total_Point { get; set; }
        public string Recode_Date { get; set; }
        public string Pay_State { get; set; }
    }
}
