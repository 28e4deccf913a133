using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Key and value setting. Configuration_Values is always a string, so the caller has to parse
    /// any numeric or flag value from it.
    /// </summary>
    public class ConfigurationModel
    {
        /// <summary>
        /// 自动标识
        /// </summary>
        public decimal Configuration_ID { get; set; }
        /// <summary>
        /// 设置项名字
        /// </summary>
        public string Configuration_Name { get; set; }
        /// <summary>
        /// 设置项值
        /// </summary>
        public string Configuration_Values { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }

    }
}
