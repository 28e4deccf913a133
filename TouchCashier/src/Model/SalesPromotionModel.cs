/*
 * Holds one sales promotion for a serverpart and shop; its dates are nullable, its type and state
 * are decimals, and the main and auxiliary commodities with their amounts are strings whose format
 * nothing here checks.
 */
using System;

namespace TouchCashier.Model
{
    public class SalesPromotionModel
    {
        public decimal Promotion_ID { get; set; }
        public string ServerpartCode { get; set; }
        public string ShopCode { get; set; }
        /// <summary>
        /// Either bound may be null, so code testing whether a promotion is current must handle a
        /// missing start or end.
        /// </summary>
        public DateTime? Promotion_StartDate { get; set; }
        public DateTime? Promotion_EndDate { get; set; }
        public decimal Promotion_Type { get; set; }
        public string Promotion_Name { get; set; }
        public string Ticket_Prefix { get; set; }
        public string Commodity_Main { get; set; }
        public string Commodity_MainAmount { get; set; }
        public string Commodity_Auxiliary { get; set; }
        public string Commodity_AuxiliaryAmount { get; set; }
        public string Promotion_Explain { get; set; }
        public decimal Promotion_State { get; set; }
        public DateTime? Promotion_Date { get; set; }
        public string Promotion_Desc { get; set; }
    }
}
