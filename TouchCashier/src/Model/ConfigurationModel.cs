namespace TouchCashier.Model
{
    /// <summary>
    /// 本机本地配置表
    /// </summary>
    public class ConfigurationModel
    {
        /// <summary>
        /// 服务点编号
        /// </summary>
        public string ServerpartCode { get; set; }
        /// <summary>
        /// 服务点名称
        /// </summary>
        public string ServerpartName { get; set; }
        /// <summary>
        /// 收银点编号
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 收银点名称
        /// </summary>
        public string ShopName { get; set; }
        /// <summary>
        /// 机器编号
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 手机支付运营商
        /// </summary>
        public string MobilePayOperators { get; set; }
        /// <summary>
        /// 指令服务器IP
        /// </summary>
        public string ServerIP { get; set; }
        /// <summary>
        /// 指令服务对应端口
        /// </summary>
        public string ServicePort { get; set; }
        /// <summary>
        /// 数据服务端口号
        /// </summary>
        public string DataServicePort { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string ExpiryDate { get; set; }
        /// <summary>
        /// 校验码
        /// </summary>
        public string CheckCode { get; set; }
    }

}
