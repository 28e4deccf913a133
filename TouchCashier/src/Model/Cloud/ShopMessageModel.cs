using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Shop settings together with the details of its service station and the unit that owns it.
    /// The 0/1 management flags and the upload states are decimals, so they are compared as 0m or
    /// 1m rather than as bools. Serverpart_ID is a string here, while other models carry the
    /// service station ID as a decimal, so values need converting before they are matched across
    /// models. Endaccount_Url and CommoditySale_Url are used only when SoftWare_Name names the MAS
    /// system, and the limits and Record_Discount bound the discounts a cashier may give.
    /// </summary>
    public class ShopMessageModel
    {
        /// <summary>
        /// 主键（门店信息表ID）
        /// </summary>
        public decimal ShopMessage_ID { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string ShopMessage_Name { get; set; }

        /// <summary>
        /// 业态类型
        /// </summary>
        public string BusinessType { get; set; }

        /// <summary>
        /// 店铺简称
        /// </summary>
        public string ShopShortName { get; set; }

        /// <summary>
        /// 店铺状态
        /// </summary>
        public decimal ShopMessage_State { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }


        // 新增服务站信息
        /// <summary>
        /// 服务站ID
        /// </summary>
        public string Serverpart_ID { get; set; }

        /// <summary>
        /// 服务站名称
        /// </summary>
        public string Serverpart_Name { get; set; }

        /// <summary>
        /// 所属单位ID
        /// </summary>
        public decimal? OwnerUnit_ID { get; set; }

        /// <summary>
        /// 所属单位名称（管理公司）
        /// </summary>
        public string OwnerUnit_Name { get; set; }

        /// <summary>
        /// 所属单位GUID（管理公司）
        /// </summary>
        public string OwnerUnit_Guid { get; set; }

        /// <summary>
        /// 进销存管理类型（0不管理；1管理）
        /// </summary>
        public decimal InSales_Type { get; set;}

        /// <summary>
        /// 仓库管理类型（0不管理；1管理）
        /// </summary>
        public decimal StoreHouse_Type { get; set; }

        /// <summary>
        /// 统一管理类型（0不管理；1管理）
        /// </summary>
        public decimal UniformManage_Type { get; set; }

        /// <summary>
        /// 审计数据上传状态（0异常补传；1正常上传）
        /// </summary>
        public decimal Audit_UploadState { get; set; }

        /// <summary>
        /// 营收数据上传状态（0异常补传；1正常上传）
        /// </summary>
        public decimal Revenue_UploadState { get; set; }

        /// <summary>
        /// 单笔商品件数折扣限制
        /// </summary>
        public decimal SaleCount_Limit { get; set; }

        /// <summary>
        /// 单笔商品金额折扣限制
        /// </summary>
        public decimal SaleAmount_Limit { get; set; }

        /// <summary>
        /// 整单折扣
        /// </summary>
        public decimal Record_Discount { get; set; }

        /// <summary>
        /// 是否支持外部支付渠道（微信支付宝现金）
        /// </summary>
        public string Payment_Channel { get; set; }

        /// <summary>
        /// 接入系统名称（MAS系统、统一云后台）
        /// </summary>
        public string SoftWare_Name { get; set; }

        /// <summary>
        /// (MAS系统)上传营收数据API
        /// </summary>
        public string Endaccount_Url { get; set; }

        /// <summary>
        /// (MAS系统)上传商品销售数据API
        /// </summary>
        public string CommoditySale_Url { get; set; }

    }
}
