using System;

namespace TouchCashier.Model.Audit
{
    /// <summary>
    /// Detail row of an audit task. StratTime and EndTime are held as int, while AuditTaskModel
    /// holds them as decimal, so values must be converted when copied between the two. IsValid is
    /// an int status rather than a bool.
    /// </summary>
    public class AuditTasksDetailModel
    {
        /// <summary>
        /// 自动标识（任务详情标识）
        /// </summary>
        public int? AuditTasksDetils_ID { get; set; }

        /// <summary>
        /// 任务ID
        /// </summary>
        public int? AuditTasks_ID { get; set; }
       
        /// <summary>
        /// 盘点开始时间
        /// </summary>
        public int? StratTime { get; set; }

        /// <summary>
        /// 盘点结束时间
        /// </summary>
        public int? EndTime { get; set; }

        /// <summary>
        /// 操作时间(任务时间)
        /// </summary>
        public DateTime? Operate_Date { get; set; }

        /// <summary>
        /// 操作员工
        /// </summary>
        public int? Staff_ID { get; set; }

        /// <summary>
        /// 操作员工名称
        /// </summary>
        public string Staff_Name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string AuditTasks_Desc { get; set; }

        /// <summary>
        /// 负责收银员工号
        /// </summary>
        public string CheckAccount_Code { get; set; }

        /// <summary>
        /// 工作状态
        /// </summary>
        public int? IsValid { get; set; }

    }
}
