using BreakpointTransmission.Client;
using System.Collections.Generic;

namespace TouchCashier.WorkUtils.ZipFile
{
    /// <summary>
    /// Http上传文件请求头
    /// </summary>
    public class CreateRequestHeadersHandler : ICreateRequestHeaders
    {
        /// <summary>
        /// 存放Http Head头的集合
        /// </summary>
        List<KeyValuePair<string, string>> m_Headers = null;

        /// <summary>
        /// 初始化
        /// </summary>
        public CreateRequestHeadersHandler()
        {
            // 组装头部信息
            m_Headers = new List<KeyValuePair<string, string>>
            {
                Header.M_Headers
            };
        }

        /// <summary>
        /// 接口Http上传文件请求头
        /// </summary>
        /// <param name="filePath">文件地址</param>
        /// <param name="uploadUrl">上传服务器地址</param>
        /// <returns>List<KeyValuePair<string, string>>集合</returns>
        public List<KeyValuePair<string, string>> CreateRequestHeaders(string filePath, string uploadUrl)
        {
            // Returns the same list instance on every call, holding the Header.M_Headers value
            // taken when this handler was constructed.
            return m_Headers;
        }
    }
}
