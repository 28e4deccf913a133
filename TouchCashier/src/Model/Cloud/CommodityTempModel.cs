using System;
using TouchCashier.Common.Json;
using Newtonsoft.Json;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Record the back office holds for a goods qualification entry. Only Qualification_Date,
    /// Qualification_DelayDate and Statistics_Date carry DateTimeFormatConverter, so only those
    /// three are written and read as yyyy/MM/dd with the time of day dropped. Create_Date and
    /// Operate_Date use the serializer's default date handling and keep their time.
    /// Qualification_Date is not nullable, so a missing value deserializes to DateTime.MinValue
    /// rather than null. The Search_, Operate_Start/EndDate and ServerPart_IDS strings are query
    /// parameters sent with this model, not stored fields.
    /// </summary>
    public class CommodityTempModel
    {
        /// <summary>
        /// 商品临时关系ID
        /// </summary>
        public decimal Commodity_Temp_ID { get; set; }
        /// <summary>
        /// 资质类型
        /// </summary>
        public decimal Data_Type { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public decimal? Commodity_ID { get; set; }
        /// <summary>
        /// 业态ID
        /// </summary>
        public decimal? Commodity_Type { get; set; }
        /// <summary>
        /// 业态名称
        /// </summary>
        public string Commodity_TypeName { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string Commodity_Name { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string Commodity_Barcode { get; set; }
        /// <summary>
        /// 店铺ID
        /// </summary>
        public decimal? ServerPart_ID { get; set; }
        /// <summary>
        ///店铺名称
        /// </summary>
        public string ServerPart_Name { get; set; }
        /// <summary>
        /// 临时关系对应正式库的类型
        /// </summary>
        public decimal BusinessType { get; set; }
        /// <summary>
        /// 资质ID
        /// </summary>
        public decimal? Qualification_ID { get; set; }
        /// <summary>
        /// 资质确认日期
        /// </summary>
        [JsonConverter(typeof(DateTimeFormatConverter))]
        public DateTime Qualification_Date { get; set; }
        /// <summary>
        /// 资质延期日期
        /// </summary>
        [JsonConverter(typeof(DateTimeFormatConverter))]
        public DateTime? Qualification_DelayDate { get; set; }
        /// <summary>
        /// 登记日期
        /// </summary>
        [JsonConverter(typeof(DateTimeFormatConverter))]
        public DateTime? Statistics_Date { get; set; }
        /// <summary>
        /// 业务日期
        /// </summary>
        public DateTime? Create_Date { get; set; }
        /// <summary>
        /// 负责人ID
        /// </summary>
        public decimal? Staff_ID { get; set; }
        /// <summary>
        /// 负责人姓名
        /// </summary>
        public string Staff_Name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime? Operate_Date { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public decimal Commodity_Temp_State { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Commodity_Temp_Desc { get; set; }

        /// <summary>
        /// 查询开始时间
        /// </summary>
        public string Search_StartDate { get; set; }

        /// <summary>
        /// 查询结束时间
        /// </summary>
        public string Search_EndDate { get; set; }

        /// <summary>
        /// 开始时间(同步查询参数)
        /// </summary>
        public string Operate_StartDate { get; set; }

        /// <summary>
        /// 结束时间(同步查询参数)
        /// </summary>
        public string Operate_EndDate { get; set; }

        /// <summary>
        /// 多门店Id查询参数
        /// </summary>
        public string ServerPart_IDS { get; set; }

    }
}
