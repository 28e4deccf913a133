using System;

namespace TouchCashier.Model
{
    /// <summary>
    /// 客户端数据版本
    /// </summary>
    public class DataVersionModel
    {
        /// <summary>
        /// 服务点编码
        /// </summary>
        public string ServerPartCode { get; set; }
        /// <summary>
        /// 收银点编码
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 机器码
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 数据表名称
        /// </summary>
        public string DataTableName { get; set; }
        /// <summary>
        /// 数据版本
        /// </summary>
        public DateTime? DataVersion { get; set; }
        /// <summary>
        /// 传输状态
        /// </summary>
        public decimal? TransState { get; set; }
    }
}
