using System;
using System.Collections.Generic;

namespace TouchCashier.Model
{
    /// <summary>
    /// 异常单主表模型
    /// </summary>
    public class AbnormalModel
    {
        /// <summary>
        /// 异常单号
        /// </summary>
        public string AbnormalityCode { get; set; }
        /// <summary>
        /// 关联异常单号
        /// </summary>
        public string AbnormalityPCode { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string ManagerCode { get; set; }
        /// <summary>
        /// 关联收银单号
        /// </summary>
        public string SellWorkCode { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OperateTime { get; set; }
        /// <summary>
        /// 异常类型
        /// </summary>
        public int AbnormalType { get; set; }
        /// <summary>
        /// 异常流水号
        /// </summary>
        public string SerialNum { get; set; }
        /// <summary>
        /// 异常单商品总行数
        /// </summary>
        public int CommodityRowNum { get; set; }
        /// <summary>
        /// 异常单商品总件数
        /// </summary>
        public decimal CommodityCount { get; set; }
        /// <summary>
        /// 异常单总金额
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// 异常单实际金额
        /// </summary>
        public decimal ActualAmount { get; set; }
        /// <summary>
        /// 异常起始时间
        /// </summary>
        public DateTime? AbnormalityStartTime { get; set; }
        /// <summary>
        /// 异常单商品具体信息
        /// </summary>
        public List<AbnormalCommodityModel> AbnormalCommodityList { get; set; }

    }

    /// <summary>
    /// 异常单商品信息模型
    /// </summary>
    public class AbnormalCommodityModel
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string CommodityCode { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string CommodityBarCode { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string CommodityType { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string CommodityName { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal CommodityCount { get; set; }
        /// <summary>
        /// 商品售价
        /// </summary>
        public decimal CommodityPrice { get; set; }
        /// <summary>
        /// 商品折扣价
        /// </summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// 商品总金额
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// 流水条目
        /// </summary>
        public int SerialRowNum { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OperateTime { get; set; }
        /// <summary>
        /// 异常起始时间
        /// </summary>
        public DateTime AbnormalityStartTime { get; set; }

    }
}
