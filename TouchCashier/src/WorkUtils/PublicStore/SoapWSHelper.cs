using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// WebService（SOAP 1.1）调用帮助类
    /// </summary>
    public static class SoapWSHelper
    {
        /// <summary>
        /// 服务地址对应的命名空间（取自WSDL的targetNamespace）
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> Namespaces = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 调用WebService方法，返回[方法名]Result节点的文本，无此节点时返回空字符串
        /// </summary>
        public static string QuerySoapWebServiceString(string url, string methodName, Hashtable pars)
        {
            string ns = Namespaces.GetOrAdd(url, GetNamespace);
            XmlDocument soap = new XmlDocument();
            soap.LoadXml("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body/></soap:Envelope>");
            XmlElement method = soap.CreateElement(methodName, ns);
            foreach (DictionaryEntry par in pars)
            {
                method.AppendChild(soap.CreateElement(par.Key.ToString(), ns)).InnerText = System.Convert.ToString(par.Value);
            }
            soap.DocumentElement.FirstChild.AppendChild(method);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + ns + (ns.EndsWith("/") ? "" : "/") + methodName + "\"");
            byte[] data = Encoding.UTF8.GetBytes(soap.OuterXml);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            XmlDocument result = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            {
                result.Load(response.GetResponseStream());
            }
            XmlNode node = result.GetElementsByTagName(methodName + "Result", ns)[0];
            return node == null ? "" : node.InnerText;
        }

        private static string GetNamespace(string url)
        {
            XmlDocument wsdl = new XmlDocument();
            wsdl.Load(url + "?WSDL");
            return wsdl.DocumentElement.GetAttribute("targetNamespace");
        }
    }
}
