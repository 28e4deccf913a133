/*
 * Describes one business log record: which table and business item it concerns, its content, when
 * it was logged, and its consistency and check status, plus the station, shop and machine it came
 * from and several amount summaries. Every member is a plain auto-property with no logic, so any
 * value rules live in the code that fills it.
 */
namespace TouchCashier.Model.Cloud
{
    internal class BusinessLogModel
    {
        /// <summary>
        /// 主键（业务日志标识）
        /// </summary>
        public decimal BusinessLog_ID { get; set; }
        /// <summary>
        /// 业务类型(1:基础数据2:营收数据,3:盘点数据,4:交易数据，)
        /// </summary>
        public decimal BusinessLog_Type { get; set; }
        /// <summary>
        /// 业务标识GUID
        /// </summary>
        public decimal Business_ID { get; set; }
        /// <summary>
        /// 业务日志对应表名
        /// </summary>
        public string Table_Name { get; set; }
        /// <summary>
        /// 业务日志对应表名中文
        /// </summary>
        public string Owner_Name { get; set; }
        /// <summary>
        /// 业务内容
        /// </summary>
        public string BusinessLog_Content { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public decimal Operate_Date { get; set; }
        /// <summary>
        /// 数据一致性
        /// </summary>
        public decimal Data_Consistency { get; set; }
        /// <summary>
        /// 校验状态(校验,未校验)
        /// </summary>
        public decimal Check_State { get; set; }
        /// <summary>
        /// 重新取回
        /// </summary>
        public bool Reload_Data { get; set; }
        /// <summary>
        /// 业务ID
        /// </summary>
        public string UniqueCode { get; set; }
        public string ServerpartCode { get; set; }
        public string ShopCode { get; set; }
        public string MachineCode { get; set; }
        public decimal? BusinessType { get; set; }
        /// <summary>
        /// The amount fields are nullable, so a log without revenue figures can leave them unset
        /// rather than zero.
        /// </summary>
        public decimal? Sale_Amount { get; set; }
        public decimal? Cashpay_Amount { get; set; }
        public decimal? Daily_Amount { get; set; }
        public decimal? Channel_Amount { get; set; }
        public int? Endaccount_ID { get; set; }
        /// <summary>
        /// Statistics_Date is a long, not a DateTime, so its encoding is set by whoever writes it.
        /// </summary>
        public long Statistics_Date { get; set; }
    }
}
