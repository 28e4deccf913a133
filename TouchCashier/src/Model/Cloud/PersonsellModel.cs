using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Staff sales record linked to its shift settlement by ENDACCOUNT_CODE, which holds the
    /// settlement code rather than the numeric settlement ID. Going by their summaries,
    /// TRANSFER_STATE 0 means not handed over and 1 means handed over but not yet saved at the back
    /// office.
    /// </summary>
    internal class PersonsellModel
    {
        /// <summary>
        /// 主键（人员销售表标识）
        /// </summary>
        public decimal PERSONSELL_ID { get; set; }

        /// <summary>
        /// 收银结算单标识（关联收银结算单标识）
        /// </summary>
        public string ENDACCOUNT_CODE { get; set; }

        /// <summary>
        /// 服务站编码
        /// </summary>
        public string SERVERPARTCODE { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string SHOPCODE { get; set; }

        /// <summary>
        /// 机器识别码（唯一）
        /// </summary>
        public string MACHINECODE { get; set; }

        /// <summary>
        /// 销售开始时间
        /// </summary>
        public DateTime? STARTDATE { get; set; }

        /// <summary>
        /// 销售结束时间
        /// </summary>
        public DateTime? ENDDATE { get; set; }

        /// <summary>
        /// 导购员编码
        /// </summary>
        public string SELLWORKER_CODE { get; set; }

        /// <summary>
        /// 小票数量
        /// </summary>
        public decimal? TICKET_COUNT { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal? TOTAL_COUNT { get; set; }

        /// <summary>
        /// 销售总额
        /// </summary>
        public decimal? TOTAL_AMOUNT { get; set; }

        /// <summary>
        /// 折扣总额
        /// </summary>
        public decimal? TOTAL_OFFAMOUNT { get; set; }

        /// <summary>
        /// 现金
        /// </summary>
        public decimal? CASHPAY { get; set; }

        /// <summary>
        /// 银行卡
        /// </summary>
        public decimal? BANKPAY { get; set; }

        /// <summary>
        /// 会员支付
        /// </summary>
        public decimal? MEMBERPAY { get; set; }

        /// <summary>
        /// 电子券
        /// </summary>
        public decimal? COUPONPAY { get; set; }

        /// <summary>
        ///移动支付
        /// </summary>
        public decimal? MOBILEPAY { get; set; }

        /// <summary>
        /// These fields, OTHERPAY, the contribution amount and PAYMENT_DETAILS have no summary, so
        /// what they hold is not defined in this model.
        /// </summary>
        public decimal? INTERNALPAY { get; set; }

        public decimal? OTHERPAY { get; set; }

        public decimal? CONTRIBUTION_AMOUNT { get; set; }

        public string PAYMENT_DETAILS { get; set; }

        /// <summary>
        /// 导购员数量
        /// </summary>
        public decimal? WOKER_NUMBER { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string PERSONSELL_DESC { get; set; }

        /// <summary>
        /// 交接班状态（0-未交接，1-已交接-未落地）
        /// </summary>
        public decimal? TRANSFER_STATE { get; set; }
    }
}
