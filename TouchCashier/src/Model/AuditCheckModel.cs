using System;

namespace TouchCashier.Model
{
    /// <summary>
    /// 审计单检查模型
    /// </summary>
    public class AuditCheckModel
    {
        /// <summary>
        /// 审计单号
        /// </summary>
        public string AuditCode { get; set; }
        /// <summary>
        /// 化验日期
        /// </summary>
        public DateTime AuditDate { get; set; }
        /// <summary>
        /// 审计员编号
        /// </summary>
        public string AuditWorkerCode { get; set; }
        /// <summary>
        /// 审计员姓名
        /// </summary>
        public string AuditWorkerName { get; set; }
        /// <summary>
        /// 收银员编号
        /// </summary>
        public string CashierCode { get; set; }
        /// <summary>
        /// 收银员姓名
        /// </summary>
        public string CashierName { get; set; }
        /// <summary>
        /// 单据条数
        /// </summary>
        public decimal TicketCount { get; set; }
        /// <summary>
        /// 商品总数
        /// </summary>
        public decimal TotalCount { get; set; }
        /// <summary>
        /// 商品总金额
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// 商品折价
        /// </summary>
        public decimal TotalOffAmount { get; set; }
        /// <summary>
        /// 现金支付
        /// </summary>
        public decimal CashPay { get; set; }
        /// <summary>
        /// 手机支付
        /// </summary>
        public decimal MobilePay { get; set; }
        /// <summary>
        /// 微信
        /// </summary>
        public decimal Wechat { get; set; }
        /// <summary>
        /// 支付宝
        /// </summary>
        public decimal Alipay { get; set; }
        /// <summary>
        /// 银联
        /// </summary>
        public decimal Unionpay { get; set; }
        /// <summary>
        /// 贡献金额
        /// </summary>
        public decimal ContributionAmount { get; set; }
        /// <summary>
        /// 上缴金额
        /// </summary>
        public decimal CheckAmount { get; set; }
        /// <summary>
        /// 核验金额
        /// </summary>
        public decimal AuditCheckAmount { get; set; }
        /// <summary>
        /// 是否核验
        /// </summary>
        public decimal IsCheck { get; set; }
        /// <summary>
        /// 化验标记
        /// </summary>
        public string IsVisibility { get; set; }

    }
}
