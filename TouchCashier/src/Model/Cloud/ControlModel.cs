namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Upload control row that keeps one upload state for each data type.
    /// </summary>
    public class ControlModel
    {
        /// <summary>
        /// Identifier of the control row.
        /// </summary>
        public int Control_ID { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public int DataType_Value { get; set; }

        /// <summary>
        /// 数据类型名称
        /// </summary>
        public string DataType_Name { get; set; }


        /// <summary>
        /// 上传状态
        /// </summary>
        public int Upload_State { get; set; }

    }
}
