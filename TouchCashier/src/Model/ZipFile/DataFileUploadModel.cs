using System;

namespace TouchCashier.Model.ZipFile
{
    /// <summary>
    /// 数据文件上传表
    /// </summary>
    public class DataFileUploadModel
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public string DataFileUpload_Guid { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string DataFileUpload_Name { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime DataFileUpload_Date { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public decimal DataFileUpload_State { get; set; }

    }
}
