using System;
using TinyPinyin;

namespace TouchCashier.Model
{
    /// <summary>
    /// 商品模型
    /// </summary>
    public class CommodityModel
    {
        /// <summary>
        /// Cache for the pinyin initials, filled on first read of Commodity_En.
        /// </summary>
        private string commodity_En;
        /// <summary>
        /// 状态
        /// </summary>
        public decimal IsValid { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime DownloadDate { get; set; }
        /// <summary>
        /// 分类ID
        /// </summary>
        public decimal UserDefinedType_ID { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public decimal Commodity_Index { get; set; }
        /// <summary>
        /// 商品货号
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
        /// 商品拼音（根据名称自动带出）
        /// </summary>
        public string Commodity_En
        {
            // There is no setter, so the value always comes from Commodity_Name and cannot be
            // assigned from outside.
            get
            {
                // A null, empty or whitespace cached value counts as not computed yet, so the
                // initials are worked out again on the next read.
                if (string.IsNullOrWhiteSpace(commodity_En))
                {
                    // This keeps only the initials of the name and joins them with no separator.
                    // Once a non-blank value is cached it is kept, so a later change to
                    // Commodity_Name does not refresh it.
                    commodity_En = TinyPinyin.PinyinHelper.GetPinyinInitials(Commodity_Name, "");
                }
                return commodity_En;
            }
        }
        /// <summary>
        /// 商品助记符
        /// </summary>
        public string Commodity_Hotkey { get; set; }
        /// <summary>
        /// 商品打印名称
        /// </summary>
        public string PrintGoodsName { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal Commodity_RetailPrice { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal Commodity_MemberPrice { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string Commodity_Rule { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string Commodity_Unit { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string Commodity_Type { get; set; }
        /// <summary>
        /// 货号标识
        /// </summary>
        public string Commodity_Symbol { get; set; }
        /// <summary>
        /// 计量方式（秤称商品用到）
        /// </summary>
        public decimal MeteringMethod { get; set; }
        /// <summary>
        /// 一品多码码号
        /// </summary>
        public string MultiCode { get; set; }
        /// <summary>
        /// 一品多码名称
        /// </summary>
        public string MultiName { get; set; }
        /// <summary>
        /// 一品多码价格
        /// </summary>
        public decimal MultiPrice { get; set; }
        /// <summary>
        /// 材料（KP方式代码）
        /// </summary>
        public string Material1 { get; set; }
        /// <summary>
        /// 材料1（KP方式名称）-慢单方式名称
        /// </summary>
        public string Material2 { get; set; }
        /// <summary>
        /// 材料3（取单方式代码）
        /// </summary>
        public string Material3 { get; set; }
        /// <summary>
        /// 材料4（取单方式名称）-储物方式名称
        /// </summary>
        public string Material4 { get; set; }
        /// <summary>
        /// 材料5（KP方式ID）-排序
        /// </summary>
        public string Material5 { get; set; }
        /// <summary>
        /// KP打印机编码（自选KP生效）
        /// </summary>
        public decimal KitchenConfig_Index { get; set; } = 1000;

    }
}
