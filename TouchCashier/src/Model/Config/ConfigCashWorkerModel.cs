using System;

namespace TouchCashier.Model.Config
{
    /// <summary>
    /// Cashier account as synced from configuration.
    /// </summary>
    public class ConfigCashWorkerModel
    {
        /// <summary>
        /// 员工ID
        /// </summary>
        public decimal SellWorker_ID { get; set; }
        /// <summary>
        /// 服务区编码
        /// </summary>
        public string ServerpartCode { get; set; }
        /// <summary>
        /// 收银点编码
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 收银员工编码
        /// </summary>
        public string SellWorkerCode { get; set; }
        /// <summary>
        /// 收银员工密码
        /// </summary>
        public string SellWorkerPassWord { get; set; }
        /// <summary>
        /// 收银员工姓名
        /// </summary>
        public string SellWorkerName { get; set; }
        /// <summary>
        /// 功能权限
        /// </summary>
        public string ProwerRight { get; set; }
        /// <summary>
        /// 折扣比率
        /// </summary>
        public decimal? Discount_Rate { get; set; }
        /// <summary>
        /// 该基础信息更新日期
        /// </summary>
        public DateTime? DownloadDate { get; set; }
        /// <summary>
        /// 状态（1=启用，0=禁用）
        /// </summary>
        public decimal Valid { get; set; }
    }
}
