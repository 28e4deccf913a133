using System;

namespace TouchCashier.Model.Config
{
    /// <summary>
    /// Mobile payment settings for one service area and shop, for each operator.
    /// </summary>
    public class ConfigMobilePayModel
    {
        /// <summary>
        /// Record ID, held as a decimal.
        /// </summary>
        public decimal MobilePayConfig_ID { get; set; }
            /// <summary>
        /// 服务区编码
        /// </summary>
        public string ServerpartCode { get; set; }
            /// <summary>
        /// 收银点编码
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 手机支付运营商
        /// </summary>
        public decimal MobilePayOperator { get; set; }
            /// <summary>
        /// 商户号
        /// </summary>
        public string MerchantCode { get; set; }
            /// <summary>
        /// 公众帐号ID
        /// </summary>
        public string MerchantAPPID { get; set; }
            /// <summary>
        /// 商户密钥
        /// </summary>
        public string MerchantKey { get; set; }
            /// <summary>
        /// 商户门店号
        /// </summary>
        public string MerchantShopCode { get; set; }
            /// <summary>
        /// 商户POS机号
        /// </summary>
        public string MerchantPosCode { get; set; }
            /// <summary>
        /// 商户操作员
        /// </summary>
        public string MerchantUserCode { get; set; }
            /// <summary>
        /// 自动退款证书文件密码(微信)
        /// </summary>
        public string CertPassword { get; set; }
            /// <summary>
        /// 用户名
        /// </summary>
        public string UserID { get; set; }
            /// <summary>
        /// 用户密码
        /// </summary>
        public string UserPassword { get; set; }
        /// <summary>
        /// 运营商URL
        /// </summary>
        public string MobilePayOperatorURL { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public decimal MobilePayConfig_State { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string MobilePayConfig_Desc { get; set; }
    }
}
