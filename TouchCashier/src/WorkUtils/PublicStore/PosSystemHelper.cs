using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 收银系统版本更新
    /// </summary>
    public static class PosSystemHelper
    {
        /// <summary>
        /// 同自动更新程序一样，按update.xml（IP/Port/ServerPartCode/ShopCode）向更新服务器查询POSUpdate；
        /// 记录服务器版本号与更新信息，服务器版本高于本程序时返回true
        /// </summary>
        public static bool UpdateCheck()
        {
            try
            {
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.xml");
                string ip = ConfigHelper.GetAppConfig(configPath, "IP");
                if (string.IsNullOrWhiteSpace(ip)) return false;
                string port = ConfigHelper.GetAppConfig(configPath, "Port");
                string requestUrl = "http://" + ip + ":" + (string.IsNullOrWhiteSpace(port) ? "11000" : port) + "/update.asmx";
                Hashtable hsTable = new Hashtable
                {
                    { "UpdateType", "Shop" },
                    { "UpdateValue", ConfigHelper.GetAppConfig(configPath, "ServerPartCode") + "," + ConfigHelper.GetAppConfig(configPath, "ShopCode") }
                };
                string response = SoapWSHelper.QuerySoapWebServiceString(requestUrl, "POSUpdate", hsTable);
                if (string.IsNullOrWhiteSpace(response)) return false;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(response);
                if (!Version.TryParse(xmlDocument.SelectSingleNode("//UpdateInfo//Version")?.Attributes["Num"]?.Value, out Version serverVersion)) return false;
                LocalConfig.Version_ServerSoft = serverVersion.ToString();
                string updateDate = xmlDocument.SelectSingleNode("//UpdateInfo//UpdateTime")?.Attributes["Date"]?.Value;
                LocalConfig.Version_UpdateContent = string.IsNullOrWhiteSpace(updateDate) ? "" : "发布时间：" + updateDate;
                return serverVersion > typeof(PosSystemHelper).Assembly.GetName().Version;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("收银系统更新检测失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 更新程序AutoUpdateEx.exe版本低于version时，用更新目录中已下载的新版替换（更新程序运行时无法替换自身）
        /// </summary>
        public static void UpdateApp(Version version)
        {
            try
            {
                string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdateEx.exe");
                if (File.Exists(updater) && FileVersion(updater) >= version) return;
                string updateDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateFiles");
                if (!Directory.Exists(updateDir)) return;
                foreach (string file in Directory.GetFiles(updateDir, "AutoUpdateEx.exe*", SearchOption.AllDirectories))
                {
                    Version fileVersion = FileVersion(file);
                    if (fileVersion >= version)
                    {
                        File.Copy(file, updater, true);
                        LoggerHelper.WriteLogger("自动更新程序已升级至v" + fileVersion);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("自动更新程序升级失败。原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 文件版本，无版本信息时为null
        /// </summary>
        private static Version FileVersion(string path)
        {
            return Version.TryParse(FileVersionInfo.GetVersionInfo(path).FileVersion, out Version version) ? version : null;
        }
    }
}
