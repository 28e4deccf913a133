/*
 * Holds one cashier settlement record: its code, the station, shop and machine it belongs to, the
 * trading window, ticket and item counts, total and discount amounts, and the split by payment
 * kind, plus type, description, cashier and several state fields. Every field except the ID can be
 * left null, so a partly filled settlement can be carried without forcing zeros.
 */
using System;

namespace TouchCashier.Model.Cloud
{
    internal class EndaccountModel
    {
        /// <summary>
        /// 主键（收银结算单标识）
        /// </summary>
        public decimal ENDACCOUNT_ID { get; set; }
        /// <summary>
        /// 收银结算单编码
        /// </summary>
        public string ENDACCOUNT_CODE { get; set; }
        public string SERVERPARTCODE { get; set; }
        public string SHOPCODE { get; set; }
        /// <summary>
        /// 机器识别码（唯一）
        /// </summary>
        public string MACHINECODE { get; set; }
        public string ENDPERSON_CODE { get; set; }
        /// <summary>
        /// 交易开始时间
        /// </summary>
        public DateTime? STARTDATE { get; set; }
        /// <summary>
        /// 交易结束时间
        /// </summary>
        public DateTime? ENDDATE { get; set; }
        /// <summary>
        /// 全部小票数量
        /// </summary>
        public decimal? TICKET_COUNT { get; set; }
        /// <summary>
        /// 全部商品数量
        /// </summary>
        public decimal? TOTAL_COUNT { get; set; }
        /// <summary>
        /// 应收总金额=收银+会员支付+电子卷+银行卡（排除找零金额）
        /// </summary>
        public decimal? TOTAL_AMOUNT { get; set; }
        /// <summary>
        /// 打折金额
        /// </summary>
        public decimal? TOTAL_OFFAMOUNT { get; set; }
        /// <summary>
        /// 收银（现金）
        /// </summary>
        public decimal? CASHPAY { get; set; }
        /// <summary>
        /// 银行卡（排除找零金额）
        /// </summary>
        public decimal? BANKPAY { get; set; }
        /// <summary>
        /// 会员支付金额
        /// </summary>
        public decimal? MEMBERPAY { get; set; }
        /// <summary>
        /// 电子卷
        /// </summary>
        public decimal? COUPONPAY { get; set; }
        /// <summary>
        /// 移动支付金额
        /// </summary>
        public decimal? MOBILEPAY { get; set; }
        /// <summary>
        /// INTERNALPAY and CONTRIBUTION_AMOUNT sit beside the documented payment kinds, while
        /// PAYMENT_DETAILS is free text whose layout is set by whoever produces it.
        /// </summary>
        public decimal? INTERNALPAY { get; set; }
        public decimal? CONTRIBUTION_AMOUNT { get; set; }
        public string PAYMENT_DETAILS { get; set; }
        /// <summary>
        /// 收银结算单类型（1：误差数据修复，2：交易数据修复，3：系统自动结算，4：平板结算，5：手机结算，6：其他），
        /// </summary>
        public decimal? ENDACCOUNT_TYPE { get; set; }
        public string ENDACCOUNT_DESC { get; set; }
        public decimal? TRANSFER_STATE { get; set; }
        public string CASHIER_CODE { get; set; }
        public string CASHIER_NAME { get; set; }
        /// <summary>
        /// These four state fields are nullable decimals with no defaults, so null stays distinct
        /// from any code value.
        /// </summary>
        public decimal? AUDIT_STATE { get; set; }
        public decimal? CIGARETTE_STATE { get; set; }
        public decimal? PROMOTION_STATE { get; set; }
        public decimal? ONLINEBILL_STATE { get; set; }
    }
}
