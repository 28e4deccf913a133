using System;

namespace TouchCashier.Model.Audit
{
    /// <summary>
    /// Audit record for a settlement that did not match. Endaccount_Date and the Check dates are
    /// nullable decimals rather than DateTime, so they hold dates encoded as numbers. Time_Interval
    /// is a span in hours. Going by the field names, Different_Price is the gap between the cash
    /// the auditor collected and the system cash figure. For example, collecting 480 against 500
    /// gives a gap of 20 in absolute terms, and Replenish_Amount is the sum paid in to cover it.
    /// Download_Date is not nullable, so a missing value becomes DateTime.MinValue.
    /// </summary>
    internal class AbnormalAuditModel
    {
        /// <summary>
        /// 主键（结算异常审计表标识）
        /// </summary>
        public decimal AbnormalAudit_ID { get; set; }
        /// <summary>
        /// 结算异常审计GUID
        /// </summary>
        public string AbnormalAudit_Guid { get; set; }
        /// <summary>
        /// 收银结算账ID
        /// </summary>
        public decimal? EndAccount_ID { get; set; }
        /// <summary>
        /// 省份编码
        /// </summary>
        public decimal? Province_Code { get; set; }
        /// <summary>
        /// 服务站ID
        /// </summary>
        public decimal? Serverpart_ID { get; set; }
        /// <summary>
        /// 服务站编码
        /// </summary>
        public string ServerpartCode { get; set; }
        /// <summary>
        /// 服务站名称
        /// </summary>
        public string Serverpart_Name { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public decimal? ServerpartShop_ID { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string ShopName { get; set; }
        /// <summary>
        /// 机器名称
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 收银日期
        /// </summary>
        public decimal? Endaccount_Date { get; set; }
        /// <summary>
        /// 审计结束时间
        /// </summary>
        public decimal? Check_EndDate { get; set; }
        /// <summary>
        /// 审计开始时间
        /// </summary>
        public decimal? Check_StartDate { get; set; }
        /// <summary>
        ///审计时段(单位：小时)
        /// </summary>
        public decimal? Time_Interval { get; set; }
        /// <summary>
        /// 异常类型
        /// </summary>
        public decimal AbnormalAudit_Type { get; set; }
        /// <summary>
        /// 异常处理类型
        /// </summary>
        public decimal Erase_Type { get; set; }
        /// <summary>
        /// 系统销售金额
        /// </summary>
        public decimal TotalSellAmount { get; set; }
        /// <summary>
        /// 现金支付金额
        /// </summary>
        public decimal Cash_Payment { get; set; }
        /// <summary>
        /// 审计人员收款金额
        /// </summary>
        public decimal Check_CashPay { get; set; }
        /// <summary>
        /// 营收差异金额
        /// </summary>
        public decimal Different_Price { get; set; }
        /// <summary>
        /// 补款金额
        /// </summary>
        public decimal Replenish_Amount { get; set; }
        /// <summary>
        /// 结算总收款
        /// </summary>
        public decimal Endaccount_Revenue { get; set; }
        /// <summary>
        /// 审计类型
        /// </summary>
        public string Check_Type { get; set; }
        /// <summary>
        /// 打印小票状态
        /// </summary>
        public decimal PrintBill_State { get; set; }
        /// <summary>
        /// 推送状态
        /// </summary>
        public decimal Push_State { get; set; }
        /// <summary>
        /// 审计人员名称
        /// </summary>
        public string Worker_Name { get; set; }
        /// <summary>
        /// 收银员名称
        /// </summary>
        public string Cashier_Name { get; set; }
        /// <summary>
        /// 下载时间
        /// </summary>
        public DateTime Download_Date { get; set; }
        /// <summary>
        /// 是否有效
        /// </summary>
        public decimal AbnormalAudit_Valid { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string AbnormalAudit_Desc { get; set; }
    }
}
