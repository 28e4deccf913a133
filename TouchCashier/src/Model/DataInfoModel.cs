using System;

namespace TouchCashier.Model
{
    /// <summary>
    /// 数据更新信息
    /// </summary>
    public class DataInfoModel
    {
        /// <summary>
    ///  状态时间
    /// </summary>
        public DateTime DataDate { get; set; }
        /// <summary>
        /// 日志
        /// </summary>
        public string DataMessage { get; set; }
      
        
    }
}
