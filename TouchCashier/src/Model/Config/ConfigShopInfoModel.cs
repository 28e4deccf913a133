namespace TouchCashier.Model.Config
{
    /// <summary>
    /// Shop configuration. The IDs are decimals and the codes are strings, so do not mix the two
    /// when matching.
    /// </summary>
    public class ConfigShopInfoModel
    {
        /// <summary>
        /// 服务点编号
        /// </summary>
        public decimal ServerpartShop_ID { get; set; }
        /// <summary>
        /// 服务区编号ID 
        /// </summary>
        public decimal Serverpart_ID { get; set; }
        /// <summary>
        /// 服务区编号
        /// </summary>
        public string ServerpartCode { get; set; }
        /// <summary>
        /// 服务区名称
        /// </summary>
        public string Serverpart_Name { get; set; }
        /// <summary>
        /// 收银点编码
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 收银点名称
        /// </summary>
        public string ShopName { get; set; }
        /// <summary>
        /// 收银货品类型(餐饮,便利店)
        /// </summary>
        public string BusinessType { get; set; }
        /// <summary>
        /// 服务点状态
        /// </summary>
        public decimal ServerpartShop_State { get; set; }
        /// <summary>
        /// 统管方式
        /// </summary>
        public decimal UniformManage_Type { get; set; }
        /// <summary>
        /// 在售方式
        /// </summary>
        public decimal InSales_Type { get; set; }
        /// <summary>
        /// 库存方式
        /// </summary>
        public decimal StoreHouse_Type { get; set; }
        /// <summary>
        /// 收银点归属单位ID
        /// </summary>
        public decimal OwnerUnit_ID { get; set; }
        /// <summary>
        /// 收银点归属单位名称
        /// </summary>
        public string OwnerUnit_Name { get; set; }
        /// <summary>
        /// 禁止销售数量限制
        /// </summary>
        public decimal SaleCount_Limit { get; set; }
        /// <summary>
        /// 禁止销售金额限制
        /// </summary>
        public decimal SaleAmount_Limit { get; set; }

    }
}
