/*
 * Runs the cashier's startup work. GetConfig opens the network device, calibrates the clock and
 * starts two background tasks. It then syncs update.xml, pulls configuration from the cloud and
 * loads shop info and commodities into LocalConfig, returning one accumulated status text.
 * CalibrateTime and CheckUpdateConfig are called from GetConfig, while CalibrateMyData is separate
 * and cleans the local database and backup folder. SQL is built by string concatenation, with
 * SqlValue doubling single quotes in each embedded value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Sales;

namespace TouchCashier.WorkUtils
{
    /// <summary>
    /// 程序启动预加载工具类
    /// </summary>
    public class Loading
    {
        /// <summary>
        /// 收银软件启动，从云端取配置。
        /// </summary>
        public static string GetConfig()
        {
            // Status text grows step by step, and the cloud calls append to it by ref, so the
            // report follows the order of the steps below.
            string message = "";

            // 开启PC终端设备
            PCDeviceHelper.OpenNetWork();

            // 收银软件启动，服务器时间校准
            message += CalibrateTime();

            // 清理本机DB中过期的客群识别数据
            new Task(() =>
            {
                // The task is started but never awaited, so it runs alongside the rest of
                // GetConfig and any exception in it does not reach GetConfig's caller.
                DataBaseUpdate.ClearCustomerInfo(7);
            }).Start();

            // 上传机器信息，下发控制参数配置
            new Task(() =>
            {
                string messageLog = "异步任务上传机器信息数据至云端：";
                CloudTransfer.UploadMachineInfo(ref messageLog);
                LoggerHelper.WriteLogger(messageLog);

                // Assigned from the background thread whenever the cloud call returns, so code
                // reading List_ControlLogTrans right after startup may still see its earlier
                // value.
                LocalConfig.List_ControlLogTrans = CloudTransfer.GetCloudControlSet();
            }).Start();

            // 写入LOG
            LocalConfig.YsPosRunLog();

            // 检测启动文件版本
            CheckUpdateConfig();

            #region 数据同步
            // 云端下发收银配置
            message += "---云端接口获取收银配置：";
            // Each Issue call appends its own result to message by ref, right after the label
            // added just above it.
            CloudTransfer.IssueConfigurationToMachine(ref message);

            // 云端下发门店信息
            message += "---云端接口获取门店信息：";
            CloudTransfer.IssueShopInfoToMachine(ref message);

            // 云端下发收银员信息
            message += "---云端接口获取收银员：";
            CloudTransfer.IssueSellWorkerInfoToMachine(DateTime.Now, ref message);

            // 云端下发移动支付配置信息
            message += "---云端接口获取移动支付信息：";
            CloudTransfer.IssueMobileConfigToMachine(ref message);

            // 移动支付通道配置表
            PayMobileHelper.ChannelDetection();
            #endregion

            #region 本地数据加载
            // 获取门店信息
            LocalConfig.ShopInfo = LocalConfig.QueryShopMessage();
            // ShopName is read straight off the returned object, and GetConfig has no catch, so
            // QueryShopMessage must return an instance here.
            LocalConfig.Name_Shop = LocalConfig.ShopInfo.ShopName;

            // 加载本地商品数据到缓存
            message += "---加载本地商品数据到缓存：";
            // Commodities load after all the cloud download calls above have run, and the loader
            // appends its own status to message.
            LocalConfig.List_Commodity = SalesBaseData.GetCommodity(ref message);
            #endregion

            // Returns the whole accumulated report; the two background tasks may still be running
            // at this point.
            return message;
        }

        /// <summary>
        /// 收银软件启动，与服务器校准时间
        /// </summary>
        public static string CalibrateTime()
        {
            try
            {
                DateTime localTime = DateTime.Now;
                // The current local time is passed along with the service URI, and the result is
                // then compared with it by exact equality.
                DateTime serverTime = HttpHelper.GetBeijingTime(LocalConfig.Cloud_WebServiceUri, localTime);
                // A server time equal to the local time, or not later than the fixed cutoff date,
                // skips setting the clock and is reported as matching.
                if (serverTime != localTime && serverTime > new DateTime(2021, 6, 1))
                {
                    // The sync time is recorded only when setting the clock succeeded;
                    // DateTime.Now is read again, so the stored value comes from the corrected
                    // clock.
                    if (LocalTimeHelper.SetLocalDateTime(serverTime))
                    {
                        LocalConfig.UpdateLocalConfig("syncdtime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                        string message = string.Format("与服务器校准时间成功。校准前本地收银机时间【{0}】；获取到的云服务器时间【{1}】\r\n", localTime, serverTime);
                        // Drift is local minus server: local 10:00 and server 10:45 give -45
                        // minutes, which is outside the ±30 window, so the jump marker line is
                        // appended.
                        double minutes = localTime.Subtract(serverTime).TotalMinutes;
                        if (minutes > 30 || minutes < -30)
                        { message += "////////-------------------------------发现收银机时间跳转---------------------//////" + Environment.NewLine; }
                        return message;
                    }
                    return string.Format("与服务器校准时间失败。校准前本地收银机时间【{0}】；获取到的云服务器时间【{1}】\r\n", localTime, serverTime);
                }
                return string.Format("与服务器时间一致。校准前本地收银机时间【{0}】；获取到的云服务器时间【{1}】\r\n", localTime, serverTime);
            }
            catch (Exception ex)
            {
                // Any failure, including the time request itself, is returned as text, so
                // CalibrateTime never throws into GetConfig.
                return "收银软件启动，与服务器校准时间失败。原因：" + ex.Message + "\r\n";
            }
        }

        /// <summary>
        /// 清理本机历史数据
        /// </summary>
        public static string CalibrateMyData()
        {
            try
            {
                // Looks up this shop's id and business type by server-part and shop code; with no
                // matching row the per-shop clear is skipped, but the deletes below still run.
                DataTable dtShop = SyBaseHelper.QueryOdbc(@"Select ServerpartShop_ID,BusinessType From T_ShopMessage 
                    Where ServerpartCode = '" + SqlValue(LocalConfig.Code_ServerPart) + @"' And 
                        ShopCode = '" + SqlValue(LocalConfig.Code_Shop) + "'").Tables[0];
                if (dtShop.Rows.Count > 0)
                {
                    string serverpartShopId = dtShop.Rows[0]["ServerpartShop_ID"].ToString();
                    string businessType = dtShop.Rows[0]["BusinessType"].ToString();
                    // Effective_Day must parse as an int; otherwise the exception lands in the
                    // outer catch and the two deletes and the backup cleanup are skipped.
                    DataBaseUpdate.ClearData(LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, serverpartShopId, businessType, int.Parse(LocalConfig.Effective_Day));
                }
                // Removes cashier rows whose rights data is shorter than 255 bytes, then commodity
                // rows with no barcode.
                SyBaseHelper.ExecuteSqlTran("DELETE FROM T_SELLWORKER WHERE DATALENGTH(PROWERRIGHT) < 255");
                SyBaseHelper.ExecuteSqlTran("DELETE FROM T_COMMODITYEX WHERE COMMODITY_BARCODE IS NULL");
                try
                {
                    // Backup cleanup has its own catch so its failure stays local; outer failures
                    // are swallowed too, so the same completion text is returned in every case.
                    DataBaseUpdate.ClearDataBackup(AppDomain.CurrentDomain.BaseDirectory + "\\DataBackup", int.Parse(LocalConfig.Effective_Day), true);
                }
                catch
                { }
            }
            catch
            { }
            return "历史数据清理完成\r\n";
        }

        /// <summary>
        /// 检测启动文件个数
        /// </summary>
        public static void CheckUpdateConfig()
        {
            try
            {
                // NewSystem is set in the local config before update.xml is read, so it is stored
                // even if reading the file fails.
                LocalConfig.UpdateLocalConfig("NewSystem", "1");
                // Collects only the keys whose value in update.xml differs from the wanted one, so
                // the file is rewritten in one call and only when something changed.
                Dictionary<string, string> mdArr = new Dictionary<string, string>();

                string filePath = AppDomain.CurrentDomain.BaseDirectory + "update.xml";
                // IP
                string ip = ConfigHelper.GetAppConfig(filePath, "IP");
                // IP, ServerPartCode and ShopCode are written only when the local value is
                // non-blank, so an unset local value never clears the file's entry.
                if (ip != LocalConfig.ServerIp && !string.IsNullOrWhiteSpace(LocalConfig.ServerIp))
                { mdArr.Add("IP", LocalConfig.ServerIp); }
                // Kill
                string kill = "TouchCashier.exe|cashier.exe|Stardb.exe|dbsyc.exe|GetMembership.exe|DataUpdate.exe|InvoicingTool.exe|ConnectPoint.exe";
                string killApp = ConfigHelper.GetAppConfig(filePath, "KillApp");
                if (killApp != kill)
                { mdArr.Add("KillApp", kill); }
                // Start
                string start = "TouchCashier.exe";
                // For these three server-part codes the start list becomes
                // "TouchCashier.exe|GetMembership.exe"; every other code keeps TouchCashier.exe
                // alone.
                if (LocalConfig.Code_ServerPart == "520030" || LocalConfig.Code_ServerPart == "520040" || LocalConfig.Code_ServerPart == "520200")
                { start += "|GetMembership.exe"; }
                string startApp = ConfigHelper.GetAppConfig(filePath, "StartApp");
                if (startApp != start)
                { mdArr.Add("StartApp", start); }
                // ServerPartCode
                string serverpartCode = ConfigHelper.GetAppConfig(filePath, "ServerPartCode");
                if (serverpartCode != LocalConfig.Code_ServerPart && !string.IsNullOrWhiteSpace(LocalConfig.Code_ServerPart))
                { mdArr.Add("ServerPartCode", LocalConfig.Code_ServerPart); }
                // ShopCode
                string shopCode = ConfigHelper.GetAppConfig(filePath, "ShopCode");
                if (shopCode != LocalConfig.Code_Shop && !string.IsNullOrWhiteSpace(LocalConfig.Code_Shop))
                { mdArr.Add("ShopCode", LocalConfig.Code_Shop); }
                //NewSystem
                string newSys = ConfigHelper.GetAppConfig(filePath, "NewSystem");
                if (newSys != "1")
                {
                    mdArr.Add("NewSystem", "1");
                } 
                // 更新
                if (mdArr.Count > 0)
                { ConfigHelper.UpdateAppConfig(filePath, mdArr); }
            }
            catch (Exception ex)
            { LoggerHelper.WriteLogger("启动文件校验失败:" + ex.Message); }
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string SqlValue(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal: a'b becomes
            // a''b, and null passes through and concatenates as empty.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
