using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Promotion rule. The main and auxiliary goods are carried twice, once as XML in
    /// Commodity_Main/Commodity_Auxiliary and once as comma separated barcode-and-quantity strings
    /// in the *Amount fields. Code that edits one form must keep the other in step, because readers
    /// may use either. Both dates are non-nullable, so a missing date becomes DateTime.MinValue.
    /// </summary>
    public class PromotionModel
    {
        /// <summary>
        /// 主键（促销策略表标识）
        /// </summary>
        public decimal Promotion_ID { get; set; }

        /// <summary>
        /// 促销类型
        /// </summary>
        public decimal Promotion_Type { get; set; }

        /// <summary>
        /// 促销标题
        /// </summary>
        public string Promotion_Name { get; set; }

        /// <summary>
        /// 小票前缀
        /// </summary>
        public string Ticket_Prefix { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        public DateTime Promotion_StartDate { get; set; }
            
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime Promotion_EndDate { get; set; }

        /// <summary>
        /// 主品（XML数据）
        /// </summary>
        public string Commodity_Main { get; set; }

        /// <summary>
        /// 辅品（XML数据）
        /// </summary>
        public string Commodity_Auxiliary { get; set; }

        /// <summary>
        /// 主品（字符串数据,商品条码与数量拼接；多个商品用英文逗号隔开）
        /// </summary>
        public string Commodity_MainAmount { get; set; }

        /// <summary>
        /// 辅品（字符串数据,商品条码与数量拼接；多个商品用英文逗号隔开）
        /// </summary>
        public string Commodity_AuxiliaryAmount { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public decimal Promotion_State { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime Operate_Date { get; set; }

        /// <summary>
        /// 促销说明
        /// </summary>
        public string Promotion_Explain { get; set; }
    }
}
