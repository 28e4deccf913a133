using System.Data;
using Newtonsoft.Json;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// Json转换帮助类
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Json转DataSet：对象形式（{"表名":[...]}）按表名转换，数组形式（[...]）转为单表
        /// </summary>
        public static DataSet JsonToDataSet(string json)
        {
            json = json.Trim();
            if (!json.StartsWith("[")) return JsonConvert.DeserializeObject<DataSet>(json);
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(JsonConvert.DeserializeObject<DataTable>(json));
            return dataSet;
        }
    }
}
