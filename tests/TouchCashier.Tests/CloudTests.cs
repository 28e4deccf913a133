/*
 * Tests of data exchange with the cloud: commodity download, commands pushed over the WebSocket
 * channel, the periodic state report and the day-end zip upload. OpenTill resets the given tables
 * and static LocalConfig to one till with one commodity, and each test then runs against a
 * TestCloudServer. Private members (the socket message handler, the report timer and thread, the
 * MAC field) are reached by reflection, so the tests run without a real connection and can wait
 * for background work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using TouchCashier.Model.Cloud;
using TouchCashier.Model.Config;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Sales;
using TouchCashier.WorkUtils.ZipFile;
using WebSocket4Net;
using Xunit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.Tests
{
    public class CloudTests
    {
        /// <summary>
        /// Flags for private instance members of CloudSuperSocketClient and CloudStateFeedback.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// 本机520001/01/03（门店ID 88，业态1000），已有商品1001/690001“可乐”3元
        /// </summary>
        static void OpenTill(params string[] tables)
        {
            TestDatabase.Clear(tables);
            LocalConfig.Code_ServerPart = "520001";
            LocalConfig.Code_Shop = "01";
            LocalConfig.Code_Machine = "03";
            LocalConfig.ShopInfo = new ConfigShopInfoModel { ServerpartShop_ID = 88, BusinessType = "1000", ShopName = "便利店" };
            // T_CommodityEx is cleared here even when it is not in the table list, so every test
            // starts with exactly this one commodity.
            Sql("DELETE FROM T_CommodityEx", "INSERT INTO T_CommodityEx (CommodityEx_ID,ServerpartCode,Commodity_Code,Commodity_Barcode,Commodity_Name,Commodity_RetailPrice,Commodity_MemberPrice,MeteringMethod,IsValid,BusinessType,ServerpartShop_ID,DownloadDate) VALUES (1,'520001','1001','690001','可乐',3,3,1,1,1000,88,'2024/05/01 08:00:00')");
        }

        static void Sql(params string[] sqls) => SyBaseHelper.ExecuteSqlTran(new List<string>(sqls));

        /// <summary>
        /// Reads the first cell of the first table; an empty result throws, so tests use COUNT(*)
        /// where a row may be missing.
        /// </summary>
        static string Value(string sql) => Convert.ToString(SyBaseHelper.QueryOdbc(sql).Tables[0].Rows[0][0]).Trim();

        static string Answer(object data) => JsonConvert.SerializeObject(new { Result_Code = 100, Result_Data = data });

        /// <summary>
        /// Commodity_ID is parsed from the code, so the code must be numeric; a state of 0 marks an
        /// item the download must not store.
        /// </summary>
        static object Goods(string code, string barcode, string name, decimal price, int state) => new
        {
            Commodity_ID = int.Parse(code), Commodity_Type = "101", Commodity_Code = code, Commodity_Barcode = barcode,
            Commodity_Name = name, Commodity_Unit = "瓶", MeteringMethod = 1, Commodity_RetailPrice = price,
            Commodity_MemberPrice = price, Commodity_State = state, Operate_Date = DateTime.Now
        };

        /// <summary>
        /// Downloading three goods updates 690001 to the new name and price 3.5 and adds 690002 for
        /// shop 88. It leaves out the state-0 item and renames 690001 in this period's sold
        /// details. The list is then reloaded to two items.
        /// </summary>
        [Fact]
        public void CommodityDownloadLandsInLocalTables()
        {
            OpenTill("T_YsSellDetails");
            // 本账期已售出的690001随改名一起改写
            Sql("INSERT INTO T_YsSellDetails (SellMaster_Code,Commodity_Code,Commodity_Barcode,Commodity_Name,Create_Date) VALUES ('S1','1001','690001','可乐'," + DateTime.Now.ToString("yyyyMMddHHmmss") + ")");
            LocalConfig.Date_EndAccountStart = DateTime.Today;
            string log = "";
            // Loaded before the download so the count of 2 afterwards shows the list was rebuilt
            // from the new rows.
            LocalConfig.List_Commodity = SalesBaseData.GetCommodity(ref log);
            var goods = new[] { Goods("1001", "690001", "可口可乐", 3.5m, 1), Goods("1002", "690002", "矿泉水", 2, 1), Goods("1003", "690003", "停售品", 1, 0) };
            using (var cloud = new TestCloudServer(path => Answer(new { TotalCount = 3, List = goods })))
            {
                // The log is the failure message, so a false result shows why.
                Assert.True(CloudTransfer.IssueCommodityInfoToMachine(DateTime.MinValue, true, ref log), log);
                var request = cloud.Wait("/webApi_publish/WebSocket/IssueCommodityInfoToMachine").Http.QueryString;
                Assert.Equal("520001", request["ServerPartCode"]);
                Assert.Equal("1000", request["BusinessType"]);
            }
            // Reset because Date_EndAccountStart is static and would leak into other tests.
            LocalConfig.Date_EndAccountStart = DateTime.MinValue;
            Assert.Equal("可口可乐", Value("SELECT Commodity_Name FROM T_CommodityEx WHERE Commodity_Barcode = '690001'"));
            Assert.Equal(3.5m, decimal.Parse(Value("SELECT Commodity_RetailPrice FROM T_CommodityEx WHERE Commodity_Barcode = '690001'")));
            Assert.Equal("矿泉水", Value("SELECT Commodity_Name FROM T_CommodityEx WHERE Commodity_Barcode = '690002' AND ServerpartShop_ID = 88"));
            Assert.Equal("0", Value("SELECT COUNT(*) FROM T_CommodityEx WHERE Commodity_Barcode = '690003'"));
            Assert.Equal("可口可乐", Value("SELECT Commodity_Name FROM T_YsSellDetails"));
            Assert.Equal(2, LocalConfig.List_Commodity.Count);
        }

        /// <summary>
        /// Whether the cloud cannot be reached or answers Result_Code -1, the download returns
        /// false, logs the reason and leaves the existing commodity row as it was.
        /// </summary>
        [Theory]
        [InlineData(false, "接口调用失败")]
        [InlineData(true, "服务区编码无效")]
        public void FailedCommodityDownloadLeavesGoodsUntouched(bool reachable, string reason)
        {
            OpenTill();
            string log = "";
            if (reachable)
            {
                using (new TestCloudServer(path => "{\"Result_Code\":-1,\"Result_Desc\":\"服务区编码无效\"}"))
                    Assert.False(CloudTransfer.IssueCommodityInfoToMachine(DateTime.MinValue, true, ref log));
            }
            else
            {
                // A free port with nothing answering makes the call itself fail.
                TestCloudServer.PointTillAt("http://127.0.0.1:" + Till.FreePort());
                Assert.False(CloudTransfer.IssueCommodityInfoToMachine(DateTime.MinValue, true, ref log));
            }
            Assert.Contains(reason, log);
            Assert.Equal("可乐", Value("SELECT Commodity_Name FROM T_CommodityEx"));
            Assert.Equal("1", Value("SELECT COUNT(*) FROM T_CommodityEx"));
        }

        /// <summary>
        /// 云端经指令通道推送线上订单下载指令（按WebSocket收到消息时的调用）
        /// </summary>
        static void PushBill(string billCode)
        {
            // Built the way the cloud's message is: TableName is the TableDataType number as text
            // and SocketContent is the bill code.
            var message = new SocketMessageModel
            {
                Data = new SocketMessageModel.MessageData
                {
                    SocketMsgGuid = Guid.NewGuid().ToString("N"),
                    TableName = ((int)TableDataType.IssueOnlineBillToMachine).ToString(),
                    SocketContent = billCode,
                    OperateTime = DateTime.Now
                }
            };
            // The handler is invoked directly with the client's private socket as sender, so no
            // connection to this port is made.
            var client = new CloudSuperSocketClient("ws://127.0.0.1:" + Till.FreePort() + "/");
            typeof(CloudSuperSocketClient).GetMethod("PosWebSocketClient_MessageReceived", Hidden).Invoke(client,
                new object[] { typeof(CloudSuperSocketClient).GetProperty("PosWebSocketClient", Hidden).GetValue(client), new MessageReceivedEventArgs(JsonConvert.SerializeObject(message)) });
        }

        /// <summary>
        /// The pushed command downloads bill B0007, stores it as type 6000 under the till's service
        /// area with its detail, and takes it off the pending lists. The unrelated pending entry
        /// must survive.
        /// </summary>
        [Fact]
        public void PushedOnlineBillCommandLandsInLocalTables()
        {
            OpenTill("T_SaleBill", "T_SaleDetail");
            LocalConfig.TableDataTypeList.Clear();
            LocalConfig.TableDataTypeList[TableDataType.IssueMobileConfigToMachine] = DateTime.Now;
            var bill = new
            {
                SaleBill_ID = 7, SaleBill_Code = "B0007", Membership_ID = 0, Take_Type = 1, Pack_Amount = 0, Order_Person = "李先生", Order_Date = DateTime.Now,
                Reservation_Date = DateTime.Now, Record_Count = 1, Total_Count = 2, Order_Amount = 30, SaleBill_State = 1, Pay_Amount = 30,
                SaleDetailList = new[] { new { SaleDetail_ID = 70, SaleBill_ID = 7, Commodity_ID = 1001, Commodity_Code = "1001", Commodity_Name = "牛肉面", Order_Count = 2, Average_Price = 15, Order_Amount = 30 } }
            };
            using (var cloud = new TestCloudServer(path => Answer(bill)))
            {
                PushBill("B0007");
                Assert.Equal("B0007", cloud.Wait("/webApi_publish/WebSocket/IssueOnlineBillToMachine").Http.QueryString["SaleBillCode"]);
            }
            Assert.Equal("6000", Value("SELECT SaleBill_Type FROM T_SaleBill WHERE SaleBill_Code = 'B0007' AND Serverpart_Code = '520001'"));
            Assert.Equal("牛肉面", Value("SELECT Commodity_Name FROM T_SaleDetail WHERE SaleBill_ID = 7"));
            Assert.DoesNotContain("B0007", LocalConfig.List_OnlineOrderDown);
            // 完成的指令不再待补，其他待补指令不受影响
            Assert.False(LocalConfig.TableDataTypeList.ContainsKey(TableDataType.IssueOnlineBillToMachine));
            Assert.True(LocalConfig.TableDataTypeList.ContainsKey(TableDataType.IssueMobileConfigToMachine));
        }

        /// <summary>
        /// An HTML error page is not a usable answer, so no bill is stored, the code stays in
        /// List_OnlineOrderDown and the command stays pending.
        /// </summary>
        [Fact]
        public void PushedCommandWithBadAnswerStaysPending()
        {
            OpenTill("T_SaleBill", "T_SaleDetail");
            LocalConfig.TableDataTypeList.Clear();
            using (new TestCloudServer(path => "<html>502 Bad Gateway</html>"))
                PushBill("B0008");
            Assert.Equal("0", Value("SELECT COUNT(*) FROM T_SaleBill"));
            Assert.Contains("B0008", LocalConfig.List_OnlineOrderDown);
            Assert.True(LocalConfig.TableDataTypeList.ContainsKey(TableDataType.IssueOnlineBillToMachine));
        }

        /// <summary>
        /// Two sales today give 2 tickets, 1+2=3 items, 10+25=35 in takings, 10 cash and 25 mobile.
        /// Result_Code 100 raises no notice; 200 raises one carrying Result_Desc.
        /// </summary>
        [Theory]
        [InlineData(100, null)]
        [InlineData(200, "签名错误")]
        public void HeartbeatPostsTillState(int resultCode, string notified)
        {
            OpenTill("T_ShopMessage", "T_YsSellMaster", "T_YsMobilePay");
            string today = DateTime.Today.ToString("yyyyMMdd");
            Sql("INSERT INTO T_ShopMessage (ShopMessage_ID,ServerpartShop_ID,ServerpartCode,ShopCode,ShopName) VALUES (1,88,'520001','01','便利店')",
                "INSERT INTO T_YsSellMaster (SellMaster_Code,ServerpartCode,ShopCode,MachineCode,SellMaster_Date,SellMaster_Count,SellMaster_Amount,Cash_Amount,Payment_Type) VALUES ('S1','520001','01','03'," + today + "000100,1,10,10,1000)",
                "INSERT INTO T_YsSellMaster (SellMaster_Code,ServerpartCode,ShopCode,MachineCode,SellMaster_Date,SellMaster_Count,SellMaster_Amount,Cash_Amount,Payment_Type) VALUES ('S2','520001','01','03'," + today + "000200,2,25,0,2000)",
                "INSERT INTO T_YsMobilePay (MobilePay_Code,MobilePay_Amount) VALUES ('S2',25)");
            // The private static MAC field is preset so the report carries a known value.
            typeof(LocalConfig).GetField("macAddress", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "00:1A:2B:3C:4D:5E");
            LocalConfig.CashWorkerInfo = new ConfigCashWorkerModel { SellWorker_ID = 1, SellWorkerName = "王五" };
            string message = null;
            using (var cloud = new TestCloudServer(path => "{\"Result_Code\":" + resultCode + ",\"Result_Desc\":\"签名错误\"}"))
            {
                var feedback = new CloudStateFeedback();
                feedback.NotifyEvent += (sender, e) => message = e.NotifyLoggerMessage;
                // Start posts a first report; the test stops the timer right after, so only that
                // report is examined, then joins the report thread before asserting.
                feedback.Start();
                ((System.Timers.Timer)typeof(CloudStateFeedback).GetProperty("StateFeedBackTimer", Hidden).GetValue(feedback)).Stop();
                var state = JsonConvert.DeserializeObject<StateFeedBackModel>(cloud.Wait("/webApi_publish/BigData/RecordStateFeedBack").Text);
                ((Thread)typeof(CloudStateFeedback).GetProperty("StateFeedBackThread", Hidden).GetValue(feedback)).Join(5000);
                // The unique code joins service area, shop and machine codes: 520001 + 01 + 03.
                Assert.Equal("5200010103", state.UniqueCode);
                Assert.Equal("00:1A:2B:3C:4D:5E", state.Machine_MacAddress);
                Assert.Equal(2, state.Current_TicketCount);
                Assert.Equal(3, state.Current_SellCount);
                Assert.Equal(35, state.Current_SellAmount);
                Assert.Equal(10, state.Current_Cash);
                Assert.Equal(25, state.Current_MobilePayment);
                Assert.Equal(1, state.Current_GoodsCount);
                Assert.Equal("王五", state.Current_Person);
            }
            LocalConfig.CashWorkerInfo = null;
            if (notified == null) Assert.Null(message);
            else Assert.Contains(notified, message);
        }

        /// <summary>
        /// CreateEndDataZipFile writes the period's rows of E1 into a zip and a pending upload row;
        /// UploadDataZipFile posts it to /PosDataUpload. The sales entry inside must hold the
        /// commodity.
        /// </summary>
        [Fact]
        public void DayEndZipBuiltFromRowsIsUploaded()
        {
            OpenTill("T_Endaccount_New", "T_CommoditySale_New", "T_DataFileUpload", "T_YsMobilePay", "T_CustomerFeatures", "T_YsSellMaster");
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Sql("INSERT INTO T_Endaccount_New (Endaccount_ID,Endaccount_Code,ServerpartCode,ShopCode,MachineCode,StartDate,EndDate,Total_Amount,MobilePay,Endaccount_Type) VALUES (1,'E1','520001','01','03','2024/05/01 08:00:00','2024/05/01 20:00:00',35,0,1)",
                "INSERT INTO T_CommoditySale_New (CommoditySale_ID,Endaccount_Code,Commodity_Type,Commodity_Code,Commodity_Barcode,Commodity_Name,Tickte_Count,Total_Count,Total_Amount,Total_OffAmount) VALUES (1,'E1','101','1001','690001','可乐',2,3,35,0)");
            string log = "";
            Assert.True(ZipFileEndaccountData.CreateEndDataZipFile("E1", new DateTime(2024, 5, 1, 8, 0, 0), new DateTime(2024, 5, 1, 20, 0, 0), ref log), log);
            using (var cloud = new TestCloudServer(path => ""))
            {
                Assert.True(ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref log), log);
                using (var zip = new ZipArchive(new MemoryStream(cloud.Wait("/PosDataUpload").Body)))
                using (var reader = new StreamReader(zip.GetEntry("T_COMMODITYSALE_1_3500.txt").Open(), Encoding.Default))
                {
                    string sales = reader.ReadToEnd();
                    Assert.Contains("690001", sales);
                    Assert.Contains("可乐", sales);
                }
            }
            // The uploaded file is named from the till codes and the period's end time, and its
            // row is set to state 9.
            Assert.Equal("9", Value("SELECT DataFileUpload_State FROM T_DataFileUpload WHERE DataFileUpload_Name = '520001010320240501200000_EndAccount.zip'"));
        }
    }
}
