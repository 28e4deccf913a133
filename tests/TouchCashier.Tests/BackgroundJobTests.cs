/*
 * Tests of the till's startup loading and timed background jobs. TestCloudServer stands in for the
 * cloud and the update server, and tables are reset through Till.Open. Each test first sets static
 * LocalConfig fields, files under the base directory and table rows. It then calls one entry point
 * (loading, update-file check, data cleanup, a timed tick or the update check). Finally it checks
 * the requests the server received, the XML config written and the rows left behind. Static
 * LocalConfig values and update.xml outlive a test, so tests reset or delete them before or after
 * use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;
using Xunit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 启动同步与校时、历史数据清理、半小时/十分钟定时任务、版本更新检测（云端与更新服务器由TestCloudServer代替）
    /// </summary>
    public class BackgroundJobTests
    {
        /// <summary>启动检测写的update.xml（同Loading.CheckUpdateConfig的拼法；测试宿主的BaseDirectory不以分隔符结尾）</summary>
        static readonly string StartXml = AppDomain.CurrentDomain.BaseDirectory + "update.xml";
        /// <summary>
        /// Path.Combine inserts the separator that StartXml's plain concatenation lacks, so this is
        /// a different file from StartXml; the update-check test writes this one.
        /// </summary>
        static readonly string UpdateXml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.xml");
        static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
        /// <summary>
        /// A full right string of 255 ones; in the cleanup test a worker whose right string is a
        /// single character ('SHORT') is expected to be deleted, while one with this value is kept.
        /// </summary>
        static readonly string Right = new string('1', 255);

        /// <summary>
        /// All statements go to ExecuteSqlTran as one list, so a test's seed rows are written
        /// together or not at all.
        /// </summary>
        static void Sql(params string[] sqls) => SyBaseHelper.ExecuteSqlTran(new List<string>(sqls));

        /// <summary>
        /// Takes the first column of every row as trimmed text, so padded values compare equal to
        /// plain strings; DBNull becomes an empty string through Convert.ToString.
        /// </summary>
        static string[] Column(string sql) => Till.Query(sql).AsEnumerable().Select(r => Convert.ToString(r[0]).Trim()).ToArray();

        /// <summary>
        /// Builds the cloud's success envelope (Result_Code 100) with TotalCount set to the number
        /// of items; List() with no items is the empty answer that Cloud gives for unlisted
        /// interfaces.
        /// </summary>
        static string List(params object[] items) => JsonConvert.SerializeObject(new { Result_Code = 100, Result_Data = new { TotalCount = items.Length, List = items } });

        /// <summary>
        /// Fourteen-digit time such as 20:15:30 written as ...201530, inserted unquoted into the
        /// numeric time columns, unlike T_SellMaster, which takes quoted text.
        /// </summary>
        static string Stamp(DateTime time) => time.ToString("yyyyMMddHHmmss");

        /// <summary>按云端接口名（地址最后一段）应答，其他接口答空列表</summary>
        static TestCloudServer Cloud(Dictionary<string, string> answers) =>
            new TestCloudServer(r => answers.TryGetValue(r.Url.Segments.Last(), out string answer) ? answer : List());

        /// <summary>等后台线程（CheckTimeAuto的私有线程属性）结束</summary>
        static void Join(string thread) => Assert.True(((Thread)typeof(CheckTimeAuto).GetProperty(thread, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Join(60000));

        /// <summary>
        /// GetConfig pulls configuration, shop info, workers and mobile-pay config from the cloud,
        /// uploads machine info and writes the startup update.xml; each answer is matched by the
        /// last segment of the request URL.
        /// </summary>
        [Fact]
        public void StartupLoadSynchronisesFromCloud()
        {
            Till.Open("T_Configuration", "T_ShopMessage", "T_SellWorker", "T_MobilePayConfig");
            LocalConfig.ServerIp = "127.0.0.1";
            // Deleting first makes the assertions read a file that GetConfig itself wrote; the
            // finally block removes it again for later tests.
            File.Delete(StartXml);
            var answers = new Dictionary<string, string>
            {
                ["IssueConfigurationToMachine"] = List(new { Configuration_Name = "xpprint_num", Configuration_Values = "2" }, new { Configuration_Name = "ShopCode", Configuration_Values = "999" }),
                ["IssueShopInfoToMachine"] = JsonConvert.SerializeObject(new { Result_Code = 100, Result_Data = new { ShopMessage_ID = 5, Serverpart_ID = "1", ShopMessage_Name = "云端便利店", BusinessType = "1000", Payment_Channel = "1005|8080", Operate_Date = DateTime.Now } }),
                ["IssueSellWorkerInfoToMachine"] = List(new { SellWorker_ID = 9, SellWorker_Code = "W09", SellWorker_Name = "李四", SellWorker_Password = "9", PowerRight = Right, SellWorker_State = 1, Operate_Date = DateTime.Now }),
                ["IssueMobileConfigToMachine"] = List(new { MobileConfig_Id = 3, Payment_Channel = 1005, Business_Code = "M3", MobileConfig_State = 1, Operate_Date = DateTime.Now }),
                ["UploadMachineInfo"] = "{\"Result_Code\":100}"
            };
            try
            {
                using (var cloud = Cloud(answers))
                {
                    Loading.GetConfig();
                    // Wait blocks until the request arrives; the machine-info upload must carry
                    // the till's service-area code.
                    Assert.Equal("330001", cloud.Wait("/UploadData/UploadMachineInfo").Http.QueryString["ServerPartCode"]);
                    // Waiting for this later request keeps the server alive until the loading has
                    // got that far.
                    cloud.Wait("/Equipment/GetControlList");
                }
                Assert.Equal(new[] { "TouchCashier.exe", "127.0.0.1", "330001", "001", "1" },
                    new[] { "StartApp", "IP", "ServerPartCode", "ShopCode", "NewSystem" }.Select(key => ConfigHelper.GetAppConfig(StartXml, key)));
            }
            finally { File.Delete(StartXml); }
            // Payment_Channel "1005|8080" is split into MobilePayOperators 1005 and service_port
            // 8080; ShopCode stays empty, so the cloud's configuration entry of that name is not
            // stored locally.
            Assert.Equal(new[] { "2", "", "1005", "8080", "1" },
                new[] { "xpprint_num", "ShopCode", "MobilePayOperators", "service_port", "NewSystem" }.Select(key => LocalConfig.GetLocalConfig(key, "")));
            Assert.Equal("云端便利店", LocalConfig.Name_Shop);
            // The downloaded worker is stored under the till's own service-area code.
            Assert.Equal(new[] { "李四" }, Column("SELECT SellWorkerName FROM T_SellWorker WHERE ServerpartCode = '330001' AND SellWorkerCode = 'W09'"));
            Assert.Equal(new[] { "M3" }, Column("SELECT MerchantCode FROM T_MobilePayConfig WHERE ShopCode = '001'"));
        }

        /// <summary>
        /// With no ServerIp set, CheckUpdateConfig keeps the IP and Port already in the file, sets
        /// StartApp to the cashier plus the membership program for service area 520030, and
        /// rewrites KillApp.
        /// </summary>
        [Fact]
        public void UpdateFileKeepsOwnIpWithoutServerIpAndStartsMembershipForItsServiceAreas()
        {
            Till.Open("T_Configuration");
            LocalConfig.Code_ServerPart = "520030";
            // Null here is the case under test: the IP value must then come from the existing
            // file.
            LocalConfig.ServerIp = null;
            File.WriteAllText(StartXml, "<configuration><appSettings><add key=\"IP\" value=\"127.0.0.9\"/><add key=\"Port\" value=\"11001\"/><add key=\"KillApp\" value=\"x.exe\"/></appSettings></configuration>");
            try
            {
                Loading.CheckUpdateConfig();
                Assert.Equal(new[] { "127.0.0.9", "11001", "TouchCashier.exe|GetMembership.exe", "520030" },
                    new[] { "IP", "Port", "StartApp", "ServerPartCode" }.Select(key => ConfigHelper.GetAppConfig(StartXml, key)));
                // The existing KillApp value is not kept as the start of the list; the list begins
                // with the cashier programs.
                Assert.StartsWith("TouchCashier.exe|cashier.exe|", ConfigHelper.GetAppConfig(StartXml, "KillApp"));
            }
            finally { File.Delete(StartXml); }
        }

        /// <summary>
        /// CalibrateMyData with Effective_Day 60 sets the limit at midnight 60 days ago. Rows one
        /// second older than the limit go and rows exactly at it stay. Workers of another service
        /// area or with a short right string also go, as do commodities of another shop or with
        /// IsValid 0.
        /// </summary>
        [Fact]
        public void RetentionCleanupDeletesRowsOlderThanEffectiveDaysAndOfOtherShops()
        {
            Till.Open("T_ShopMessage", "T_SellMaster", "T_CustomerFeatures", "T_SellWorker", "T_CommodityEx");
            LocalConfig.Effective_Day = "60";
            DateTime limit = DateTime.Today.AddDays(-60);
            string commodity = "INSERT INTO T_CommodityEx (CommodityEx_ID,ServerpartCode,Commodity_Code,Commodity_Barcode,Commodity_Name,IsValid,BusinessType,ServerpartShop_ID) VALUES ";
            string worker = "INSERT INTO T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,ProwerRight) VALUES ";
            // T_SellMaster is filled without a column list, so the values follow the table's
            // column order: code, then the date as text.
            Sql("INSERT INTO T_ShopMessage (ShopMessage_ID,ServerpartShop_ID,ServerpartCode,ShopCode,BusinessType) VALUES (1,1,'330001','001','1000')",
                $"INSERT INTO T_SellMaster VALUES ('OLD','{limit.AddSeconds(-1):yyyy/MM/dd HH:mm:ss}'),('KEEP','{limit:yyyy/MM/dd HH:mm:ss}')",
                $"INSERT INTO T_CustomerFeatures (CustomerFeatures_ID,SellMaster_Code,CustomerFeatures_Time) VALUES (1,'OLD',{Stamp(limit.AddSeconds(-1))}),(2,'KEEP',{Stamp(limit)})",
                worker + $"(1,'330001','KEEP','{Right}'),(2,'330002','OTHER','{Right}'),(3,'330001','SHORT','1')",
                commodity + "(1,'330001','1','KEEP','可乐',1,1000,1),(2,'330001','2','OTHER','可乐',1,1000,2),(3,'330001','3','INVALID','可乐',0,1000,1)");
            Loading.CalibrateMyData();
            // Each entry is "column FROM table", so one loop checks all four tables and each must
            // hold only the KEEP row.
            foreach (string table in new[] { "SellMaster_Code FROM T_SellMaster", "SellMaster_Code FROM T_CustomerFeatures", "SellWorkerCode FROM T_SellWorker", "Commodity_Barcode FROM T_CommodityEx" })
                Assert.Equal(new[] { "KEEP" }, Column("SELECT " + table));
        }

        /// <summary>
        /// ClearCustomerInfo(7) removes folders whose last write time is before midnight seven days
        /// ago; a folder stamped exactly at that limit stays.
        /// </summary>
        [Fact]
        public void CustomerInfoFoldersOlderThanSevenDaysAreRemoved()
        {
            // Built by concatenation with a backslash, as the base directory here has no trailing
            // separator.
            string root = AppDomain.CurrentDomain.BaseDirectory + @"\CustomerInfo";
            DateTime limit = DateTime.Today.AddDays(-7);
            foreach (var folder in new[] { ("old", limit.AddSeconds(-1)), ("keep", limit) })
            {
                Directory.CreateDirectory(Path.Combine(root, folder.Item1));
                Directory.SetLastWriteTime(Path.Combine(root, folder.Item1), folder.Item2);
            }
            DataBaseUpdate.ClearCustomerInfo(7);
            Assert.Equal(new[] { "keep" }, Directory.GetDirectories(root).Select(Path.GetFileName));
            // Removes the folder tree so a later run starts empty.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// One HalfHourTick runs several jobs on a background thread. It checks the previous day's
        /// takings, uploads pending zip files, redoes pending cloud commands and syncs the abnormal
        /// audit; all of these are asserted after the thread ends.
        /// </summary>
        [Fact]
        public void HalfHourCheckRunsThroughToPendingCommandsAndAuditSync()
        {
            Till.Open("T_AbnormalAudit", "T_DataFileUpload", "T_SellWorker", "T_EndAccount_New", "T_YsSellMaster");
            LocalConfig.ShopInfo.BusinessType = "1000";
            // MinValue makes the tick treat the previous day as not yet checked.
            LocalConfig.Date_NaturalDay = DateTime.MinValue;
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
            Directory.CreateDirectory(Path.Combine(DataDir, "ZipFile", "EndAccount"));
            // Ten zero bytes stand as the zip waiting for upload; row G1 with state 0 marks it as
            // not yet sent.
            File.WriteAllBytes(Path.Combine(DataDir, "ZipFile", "EndAccount", "pending.zip"), new byte[10]);
            Sql($"INSERT INTO T_DataFileUpload VALUES ('G1','pending.zip','{DateTime.Now:yyyy/MM/dd HH:mm:ss}',0)",
                @"INSERT INTO T_AbnormalAudit (AbnormalAudit_Guid,AbnormalAudit_Type,Erase_Type,TotalSellAmount,Cash_Payment,Check_CashPay,Different_Price,
                    Replenish_Amount,Endaccount_Revenue,PrintBill_State,Push_State,Download_Date,AbnormalAudit_Valid,Transfer_State) VALUES ('A1',2,0,50,40,50,10,0,50,0,0,NOW(),1,0)");
            // Points the command channel at a local free port when no address is configured.
            LocalConfig.Cloud_WebSocketUri = LocalConfig.Cloud_WebSocketUri ?? "ws://127.0.0.1:" + Till.FreePort() + "/";
            // Only one pending command is left, so the final empty list proves the tick redid it
            // and then removed it.
            LocalConfig.TableDataTypeList.Clear();
            LocalConfig.TableDataTypeList[TableDataType.IssueSellWorkerInfoToMachine] = DateTime.MinValue;
            var answers = new Dictionary<string, string>
            {
                ["IssueSellWorkerInfoToMachine"] = List(new { SellWorker_ID = 9, SellWorker_Code = "W09", SellWorker_Name = "李四", PowerRight = Right, SellWorker_State = 1, Operate_Date = DateTime.Now }),
                ["SynchroAbnormalAudit"] = "{\"Result_Code\":100}"
            };
            using (var cloud = Cloud(answers))
            {
                CheckTimeAuto.HalfHourTick();
                // The tick returns before its work ends, so the test joins the private thread for
                // up to 60 seconds and fails if the thread is still running.
                Join("Thread_HalfHourTick");
                // The commodity temp-list request must carry the business type from ShopInfo.
                Assert.Equal("1000", JsonConvert.DeserializeAnonymousType(cloud.Wait("/BaseInfo/GetCommodity_TempList").Text, new { SearchParameter = new { businessType = "" } }).SearchParameter.businessType);
            }
            // 昨日无流水即算已检查；待传压缩包已上传；未完成的云指令已补做；异常稽查已同步
            Assert.Equal(DateTime.Today.AddDays(-1), LocalConfig.Date_NaturalDay);
            // State 9 marks a file row as uploaded.
            Assert.Equal(new[] { "9" }, Column("SELECT DataFileUpload_State FROM T_DataFileUpload WHERE DataFileUpload_Guid = 'G1'"));
            Assert.Equal(new[] { "李四" }, Column("SELECT SellWorkerName FROM T_SellWorker"));
            Assert.Empty(LocalConfig.TableDataTypeList);
            Assert.Equal(new[] { "1" }, Column("SELECT Transfer_State FROM T_AbnormalAudit"));
        }

        /// <summary>
        /// TenMinTick packs abnormality rows with Transfer_State -1 that are at least a minute old
        /// into a zip, posts it, and sets them to 1. Here NEW (five minutes old) goes, NOW (just
        /// written) stays -1, and SENT is already 1.
        /// </summary>
        [Fact]
        public void TenMinuteTickPacksUnsentAbnormalitiesUpToOneMinuteAgoAndUploadsThem()
        {
            Till.Open("T_YsAbnormality", "T_YsAbnormalityDetail", "T_DataFileUpload");
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
            // Set to today so the five-minute-old rows fall inside the current period; restored
            // afterwards because the field is static.
            LocalConfig.Date_EndAccountStart = DateTime.Today;
            string before = Stamp(DateTime.Now.AddMinutes(-5));
            Sql($"INSERT INTO T_YsAbnormality (Abnormality_Code,Abnormality_Time,Transfer_State) VALUES ('NEW',{before},-1),('SENT',{before},1),('NOW',{Stamp(DateTime.Now)},-1)",
                $"INSERT INTO T_YsAbnormalityDetail (AbnormalityDetil_Code,Abnormality_Code,OperateDate,Transfer_State) VALUES ('D1','NEW',{before},-1)");
            // An empty body answers every request, which the upload treats as success here.
            using (var cloud = new TestCloudServer(r => ""))
            {
                CheckTimeAuto.TenMinTick();
                Join("Thread_TenMinTick");
                using (var zip = new ZipArchive(new MemoryStream(cloud.Wait("/PosDataUpload").Body)))
                {
                    // Ordinal ordering makes the check independent of the order of entries in the
                    // archive.
                    Assert.Equal(new[] { "T_YSABNORMALITYDETAIL_1_0.txt", "T_YSABNORMALITY_1_0.txt" }, zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.Contains("\"NEW\"", new StreamReader(zip.GetEntry("T_YSABNORMALITY_1_0.txt").Open(), Encoding.Default).ReadToEnd());
                }
            }
            LocalConfig.Date_EndAccountStart = DateTime.MinValue;
            Assert.Equal(new[] { "NEW:1", "NOW:-1", "SENT:1" }, Column("SELECT Abnormality_Code || ':' || Transfer_State FROM T_YsAbnormality ORDER BY 1"));
            Assert.Equal(new[] { "1" }, Column("SELECT Transfer_State FROM T_YsAbnormalityDetail"));
            Assert.Equal(new[] { "9" }, Column("SELECT DataFileUpload_State FROM T_DataFileUpload"));
        }

        [Theory]
        [InlineData("2.0.4.0", true)]
        [InlineData("2.0.3.1", false)]
        [InlineData(null, false)]
        public void UpdateCheckAsksServerNamedInUpdateFile(string serverVersion, bool newer)
        {
            Till.Open();
            LocalConfig.Version_ServerSoft = null;
            string info = $"<UpdateInfo><Version Num=\"{serverVersion}\"/><UpdateTime Date=\"2024-05-01\"/></UpdateInfo>";
            // GET answers the service description and POST answers the SOAP call;
            // SecurityElement.Escape turns the UpdateInfo XML into text, so it arrives as the
            // string content of POSUpdateResult.
            using (var server = new TestCloudServer(r => r.HttpMethod == "GET" ? "<definitions targetNamespace=\"http://tempuri.org/\"/>"
                : "<Envelope><Body><POSUpdateResponse xmlns=\"http://tempuri.org/\"><POSUpdateResult>" + SecurityElement.Escape(info) + "</POSUpdateResult></POSUpdateResponse></Body></Envelope>"))
            {
                // In the null case the port is a free one, so the update check cannot reach this
                // server.
                string port = serverVersion == null ? Till.FreePort().ToString() : new Uri(server.Uri).Port.ToString();
                ConfigHelper.UpdateAppConfig(UpdateXml, new Dictionary<string, string> { ["IP"] = "127.0.0.1", ["Port"] = port, ["ServerPartCode"] = "330001", ["ShopCode"] = "001" });
                try { Assert.Equal(newer, PosSystemHelper.UpdateCheck()); }
                finally { File.Delete(UpdateXml); }
                if (serverVersion != null)
                    Assert.Contains("<UpdateValue>330001,001</UpdateValue>", server.Received.Single(r => r.Http.HttpMethod == "POST").Text);
            }
            Assert.Equal(serverVersion, LocalConfig.Version_ServerSoft);
        }
    }
}
