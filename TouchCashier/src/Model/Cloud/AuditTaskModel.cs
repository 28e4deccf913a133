/*
 * Carries one stocktaking task's identifier, date range, state and operation time as a plain
 * settable data object.
 */
using System;

namespace TouchCashier.Model.Cloud
{
    public class AuditTaskModel
    {
        /// <summary>
        /// 盘点任务标识
        /// </summary>
        public decimal AuditTask_ID { get; set; }


        /// <summary>
        /// 盘点开始日期
        /// </summary>
        public DateTime AuditTask_StartDate { get; set; }
        /// <summary>
        /// 盘点结束日期
        /// </summary>
        public DateTime? AuditTask_EndDate { get; set; }
        /// <summary>
        /// End date and end time are nullable while the start fields are not, so a task can carry a
        /// start with no end.
        /// </summary>
        public decimal AuditTask_StartTime { get; set; }
        public decimal? AuditTask_EndTime { get; set; }
        public decimal AuditTask_State { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime Operate_Date { get; set; }
    }
}
