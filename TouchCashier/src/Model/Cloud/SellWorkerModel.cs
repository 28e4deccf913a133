using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Sales staff record sent down from the back office. SellWorker_Password and PowerRight are
    /// plain strings here, so any check against them depends entirely on how the calling code
    /// compares them.
    /// </summary>
    public class SellWorkerModel
    {
        /// <summary>
        /// 主键（导购员ID）
        /// </summary>
        public decimal SellWorker_ID { get; set; }
        /// <summary>
        /// 导购员工号
        /// </summary>
        public string SellWorker_Code { get; set; }
        /// <summary>
        /// 导购员姓名
        /// </summary>
        public string SellWorker_Name { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string SellWorker_Password { get; set; }
        /// <summary>
        /// 权限
        /// </summary>
        public string PowerRight { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public decimal SellWorker_State { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }
    }
}
