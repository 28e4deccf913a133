using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Mobile payment channel settings. Business_Key holds the channel key, so the record should
    /// not be logged or displayed. Business_BranchNo and Business_SpareCode share the same summary,
    /// so neither name nor summary tells them apart.
    /// </summary>
    public class MobilePayConfigModel
    {
        /// <summary>
        /// 主键
        /// </summary>
        public decimal MobileConfig_Id { get; set; }
        /// <summary>
        /// 支付渠道
        /// </summary>
        public decimal Payment_Channel { get; set; }
        /// <summary>
        /// 业务编码
        /// </summary>
        public string Business_Code { get; set; }
        /// <summary>
        /// 秘钥
        /// </summary>
        public string Business_Key { get; set; }
        /// <summary>
        /// 支付账户
        /// </summary>
        public string Business_BranchNo { get; set; }
        /// <summary>
        /// 收银机号
        /// </summary>
        public string Business_CounterNum { get; set; }
        /// <summary>
        /// 商品号
        /// </summary>
        public string Business_AppId { get; set; }
        /// <summary>
        /// 支付账户
        /// </summary>
        public string Business_SpareCode { get; set; }
        /// <summary>
        /// 支付地址
        /// </summary>
        public string Channel_Url { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public decimal MobileConfig_State { get; set; }
    }
}
