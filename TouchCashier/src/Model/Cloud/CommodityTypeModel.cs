using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Goods category node, which points to its parent through CommodityType_PID. Walking up the
    /// tree has to stop at a root, but the parent ID a root uses is not shown here. DataType 5
    /// marks a user-defined category.
    /// </summary>
    public class CommodityTypeModel
    {
        /// <summary>
        /// 主键（类别表ID）
        /// </summary>
        public decimal CommodityType_ID { get; set; }

        /// <summary>
        /// 父节类别（去类别表主键）
        /// </summary>
        public decimal CommodityType_PID { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string CommodityType_Name { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string CommodityType_Code { get; set; }

        /// <summary>
        /// 排序码
        /// </summary>
        public decimal CommodityType_Index { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public decimal CommodityType_State { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }

        /// <summary>
        /// 数据类型(自定义商品类别：5)
        /// </summary>
        public decimal DataType { get; set; }
    }
}
