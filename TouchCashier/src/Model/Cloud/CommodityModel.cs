using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Goods record used by the till. Commodity_Type is a string key into the category table even
    /// though CommodityTypeModel.CommodityType_ID is a decimal, so the two must be converted before
    /// they are compared.
    /// </summary>
    public class CommodityModel
    {
        /// <summary>
        /// Backing field for Commodity_Symbol. It is never read directly anywhere else in this
        /// class.
        /// </summary>
        private string commodity_Symbol;

        /// <summary>
        /// 商品ID
        /// </summary>
        public decimal Commodity_ID { get; set; }

        /// <summary>
        /// 分类（类别表主键）
        /// </summary>
        public string Commodity_Type { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string Commodity_Code { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string Commodity_Barcode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string Commodity_Name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string Commodity_Rule { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string Commodity_Unit { get; set; }

        /// <summary>
        /// 英文缩写
        /// </summary>
        public string Commodity_EN { get; set; }

        /// <summary>
        /// 标识（1：称重，2：计数）
        /// </summary>
        public decimal MeteringMethod { get; set; }

        /// <summary>
        /// 改价权限（1：改方案价；2：改标准价；3：改方案价或者标准价）
        /// </summary>
        public decimal CanchangePrice { get; set; }

        /// <summary>
        /// 普通价
        /// </summary>
        public decimal Commodity_RetailPrice { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal Commodity_MemberPrice { get; set; }

        /// <summary>
        /// Numeric business type for the goods. This is a different type from
        /// ShopMessageModel.BusinessType, which is a string.
        /// </summary>
        public decimal Businesstype { get; set; }

        /// <summary>
        /// 商品标志
        /// </summary>
        public string Commodity_Symbol
        {
            // The getter stores "-1" whenever the value is null, empty or whitespace, so callers
            // never see a blank symbol. Because the default is written back into the field, it is
            // also what gets serialized afterwards.
            get
            {
                if (string.IsNullOrWhiteSpace(commodity_Symbol))
                {
                    commodity_Symbol = "-1";
                }
                return commodity_Symbol;
            }
            set => commodity_Symbol = value;
        }

        /// <summary>
        /// 助记码
        /// </summary>
        public string Commodity_Hotkey { get; set; }

        /// <summary>
        /// 自定义类型ID
        /// </summary>
        public decimal? UserdefinedType_ID { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string CommodityType_Code { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public decimal Commodity_State { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }
        

    }
}
