using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 外部配置文件（.config/.xml）appSettings读写
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 读取appSettings中key的值，文件或键不存在时返回null
        /// </summary>
        public static string GetAppConfig(string filePath, string key)
        {
            if (!File.Exists(filePath)) return null;
            XmlDocument document = new XmlDocument();
            document.Load(filePath);
            return FindSetting(document, key)?.GetAttribute("value");
        }

        /// <summary>
        /// 写入appSettings：已有的键改值，没有的键新增；文件不存在时新建
        /// </summary>
        public static void UpdateAppConfig(string filePath, Dictionary<string, string> settings)
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(filePath)) document.Load(filePath);
            else document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration />");
            XmlNode appSettings = document.DocumentElement.SelectSingleNode("appSettings") ??
                document.DocumentElement.AppendChild(document.CreateElement("appSettings"));
            foreach (KeyValuePair<string, string> setting in settings)
            {
                XmlElement add = FindSetting(document, setting.Key);
                if (add == null)
                {
                    add = (XmlElement)appSettings.AppendChild(document.CreateElement("add"));
                    add.SetAttribute("key", setting.Key);
                }
                add.SetAttribute("value", setting.Value);
            }
            document.Save(filePath);
        }

        private static XmlElement FindSetting(XmlDocument document, string key)
        {
            foreach (XmlElement add in document.SelectNodes("/configuration/appSettings/add"))
            {
                if (add.GetAttribute("key") == key) return add;
            }
            return null;
        }
    }
}
