using System;

namespace TouchCashier.Model
{
    /// <summary>
    /// Local record of one member payment. The nullable fields stay null until the payment data is
    /// filled in.
    /// </summary>
    public class MemberPayData
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public int? MembershipID { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string MembershipCard { get; set; }
        /// <summary>
        /// 支付时间
        /// </summary>
        public DateTime? MemberPayDate { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? MemberPayAmount { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public TouchCashier.WorkUtils.Other.Enumeration.MemberPayTpye MemberPayType { get; set; }
        /// <summary>
        /// 支付单号
        /// </summary>
        public string OrderCode { get; set; }
        /// <summary>
        /// 支付状态
        /// </summary>
        public TouchCashier.WorkUtils.Other.Enumeration.PayState MemberPayState { get; set; }
        /// <summary>
        /// 支付结果返回
        /// </summary>
        public string MemberPayResult { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string OwnerName { get; set; }
        /// <summary>
        /// 会员账户余额
        /// </summary>
        public decimal MemberBalance { get; set; }
    }
}
