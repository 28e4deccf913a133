using System.Collections.Generic;

namespace TouchCashier.WorkUtils.ZipFile
{
    /// <summary>
    /// 文件上传请求头
    /// </summary>
    public  class Header
    {
        /// <summary>
        ///  Key-value形式的请求头
        /// </summary>
        public static KeyValuePair<string, string> M_Headers { get; set; }
    }
}
