/*
 * Every five minutes, and once right away on Start, a background thread checks whether the cloud
 * web service is reachable, sets the network status image to match, builds a status snapshot of
 * this register and posts it as JSON to the cloud API. The snapshot's sales totals and on-sale
 * commodity count are read from the local database only when the cached sales date differs from
 * today. They are stored in LocalConfig.StateCurrent, and later runs on the same day reuse them. A
 * result code other than 100, or a missing MAC address (reported once), raises NotifyEvent;
 * exceptions go to the logger only at the start of a failure streak.
 */
using System;
using System.Data;
using System.Threading;
using Newtonsoft.Json;
using TouchCashier.Model.Cloud;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Cloud
{
    /// <summary> 状态反馈 </summary>
    public class CloudStateFeedback
    {
        /// <summary>
        /// Holds the worker thread of the latest run, so a new run can be skipped while the
        /// previous one is still alive.
        /// </summary>
        private Thread StateFeedBackThread { get; set; }
        private System.Timers.Timer StateFeedBackTimer { get; set; }
        /// <summary>
        /// Day for which LocalConfig.StateCurrent was last filled; it starts at DateTime.MinValue,
        /// so the first run always queries the database.
        /// </summary>
        private DateTime CurrentSaleDate { get; set; }
        /// <summary>
        /// Counts consecutive failed runs; it is set back to 0 whenever the try block completes.
        /// </summary>
        private int TracertFailCount { get; set; }
        /// <summary>
        /// Nothing here clears this flag once it is set, so an instance raises the missing-MAC
        /// notice at most once.
        /// </summary>
        private bool MacAddressNullLog { get; set; }
        /// <summary>状态反馈服务是否正常运行</summary>
        public bool RunState { get { return StateFeedBackTimer.Enabled; } }
        public CloudStateFeedback()
        {
            // 300000 ms is five minutes between feedback runs.
            StateFeedBackTimer = new System.Timers.Timer() { Interval = 300000 };
            StateFeedBackTimer.Elapsed += StateFeedBackTimer_Elapsed;
        }
        /// <summary>启动状态反馈服务</summary>
        public void Start()
        {
            StateFeedBackTimer.Start();
            // Sends one feedback immediately instead of waiting for the first five-minute tick.
            RecordStateFeedBack();
        }
        /// <summary>计时任务</summary>
        /// <param name="sender">事件源</param>
        private void StateFeedBackTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            RecordStateFeedBack();
        }
        /// <summary>将收银机状态信息上传到云端 </summary>
        private void RecordStateFeedBack()
        {
            // Overlapping runs are dropped, not queued: if a slow HTTP or database call outlasts
            // the interval, that tick does nothing.
            if (StateFeedBackThread == null || !StateFeedBackThread.IsAlive)
            {
                StateFeedBackThread = new Thread(new ThreadStart(() =>
                {
                    bool pingState = HttpHelper.UrlIsExist(LocalConfig.Cloud_WebServiceUri);
                    // The image follows only the reachability check; it does not depend on whether
                    // the upload below succeeds.
                    LocalConfig.ImageUri_Internet = "/libESImage;Component/Image/新样式/" + (pingState ? "连接" : "未连接") + ".png";
                    try
                    {
                        // Returns null only when no MAC address is configured.
                        StateFeedBackModel StateFeedBack = StateFeedBackUpload();
                        if (StateFeedBack != null)
                        {
                            string StateFeedBackUri = LocalConfig.Cloud_ApiServerUri + "/BigData/RecordStateFeedBack";
                            string StateFeedBackJson = JsonConvert.SerializeObject(StateFeedBack);
                            ResultDataModel<string> ResultData = JsonConvert.DeserializeObject<ResultDataModel<string>>(HttpHelper.HttpPost(StateFeedBackJson, StateFeedBackUri));
                            // Only a Result_Code of 100 counts as success; any other code raises a
                            // notice with the sold count, the amount and the server's Result_Desc.
                            bool Result_IsSuss = ResultData.Result_Code == 100;
                            //写入收银状态反馈失败日志
                            if (!Result_IsSuss) NotifyEvent?.Invoke(this, new Model.Other.NotifyEventArgs()
                            {
                                NotifyLoggerType = Other.Enumeration.LoggerType.机器配置,
                                NotifyLoggerTime = DateTime.Now,
                                NotifyLoggerMessage = string.Format("【收银状态反馈数量：{0}件；", StateFeedBack.Current_SellCount) + string.Format("金额：{0}元】上传失败。原因：{1}", StateFeedBack.Current_SellAmount, ResultData.Result_Desc)
                            });
                        }
                        else
                        {
                            if (!MacAddressNullLog)
                            {
                                MacAddressNullLog = true;
                                NotifyEvent?.Invoke(this, new Model.Other.NotifyEventArgs()
                                {
                                    NotifyLoggerType = Other.Enumeration.LoggerType.机器配置,
                                    NotifyLoggerTime = DateTime.Now,
                                    NotifyLoggerMessage = "【收银心跳】获取收银机网卡Mac地址失败",
                                    NotifyUploadState = true
                                });
                            }
                        }
                        // Both the upload path and the missing-MAC path end a failure streak.
                        TracertFailCount = 0;
                    }
                    catch (Exception ex)
                    {
                        // Only the first exception of a streak is logged; later ones only raise
                        // the counter until a run gets through the try block.
                        if (TracertFailCount == 0) LoggerHelper.WriteLogger("状态反馈数据上传失败。原因：" + ex.Message);
                        TracertFailCount++;
                    }
                })) { IsBackground = true };
                StateFeedBackThread.Start();
            }
        }
        /// <summary>状态反馈数据上传</summary>
        private StateFeedBackModel StateFeedBackUpload()
        {
            // Without a MAC address, no query runs and no snapshot is built.
            if (string.IsNullOrWhiteSpace(LocalConfig.MacAddress)) return null;
            StateFeedBackModel FeedBack = null;
            //重新赋值上次统计时间，防止跨天问题
            if (CurrentSaleDate != DateTime.Today)
            {
                // Sums today's sales for this service area, shop and machine, from midnight to the
                // current second, both written as yyyyMMddHHmmss. IsNull turns an empty day into
                // zeros, so the decimal casts below still get values.
                string CurrentSaleSql = @"Select Count(A.SellMaster_Code) As OrderCount,
                        IsNull(Sum(A.SellMaster_Count),0) As SellCount,
                        IsNull(Sum(A.SellMaster_Amount),0) As FactAmount,
                        IsNull(Sum(Case A.Payment_Type When 1000 Then A.Cash_Amount Else 0 End), 0) As CashPay,
                        IsNull(Sum(B.MobilePay_Amount),0) As MobilePay
                    From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                    Where A.SellMaster_Date >= " + DateTime.Today.ToString("yyyyMMddHHmmss") + " And " +
                      "A.SellMaster_Date <= " + DateTime.Now.ToString("yyyyMMddHHmmss") + " And " +
                      "A.ServerpartCode = '" + LocalConfig.Code_ServerPart + "' And " +
                      "A.ShopCode = '" + LocalConfig.Code_Shop + "' And " +
                      "A.MachineCode = '" + LocalConfig.Code_Machine + "'";
                // An aggregate query without Group By returns exactly one row, so only row 0 is
                // read.
                DataTable TodaySellData = SyBaseHelper.QueryOdbc(CurrentSaleSql).Tables[0].ConvertTableDataType();
                //计算在售商品数量
                CurrentSaleSql = @"Select Commodity_Code From T_Commodityex A,T_ShopMessage B 
                    Where A.IsValid = 1 And A.ServerpartShop_ID = B.ServerpartShop_ID And 
                        B.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        B.ShopCode = '" + LocalConfig.Code_Shop + "'";
                DataTable CommodityData = new DataTable();
                // Only the row count of this result is used, as the number of valid commodities
                // for this shop.
                CommodityData = SyBaseHelper.QueryOdbc(CurrentSaleSql).Tables[0];
                // The snapshot is cached in LocalConfig, so later runs on the same day send these
                // figures without querying again.
                LocalConfig.StateCurrent = new StateCurrentModel()
                {
                    TicketCount = (decimal)TodaySellData.Rows[0]["OrderCount"],
                    SellCount = (decimal)TodaySellData.Rows[0]["SellCount"],
                    FactAmount = (decimal)TodaySellData.Rows[0]["FactAmount"],
                    CashPay = (decimal)TodaySellData.Rows[0]["CashPay"],
                    MobilePay = (decimal)TodaySellData.Rows[0]["MobilePay"],
                    CommodityCount = (decimal)CommodityData.Rows.Count
                };
                // This is set only after both queries succeed; if either throws, the date stays
                // old and the next run tries again.
                CurrentSaleDate = DateTime.Today;
            }
            string currentWorker = "未登录工班";
            // Falls back to 未登录工班 when there is no worker info or the worker name is blank.
            if (LocalConfig.CashWorkerInfo != null) currentWorker = string.IsNullOrWhiteSpace(LocalConfig.CashWorkerInfo.SellWorkerName) ? "未登录工班" : LocalConfig.CashWorkerInfo.SellWorkerName;
            // UniqueCode joins the area, shop and machine codes with no separator. Connect_Date is
            // formatted and parsed again, which drops the fractions of a second.
            FeedBack = new StateFeedBackModel()
            {
                UniqueCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine,
                Connect_Date = DateTime.Parse(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")),
                Serverpart_Code = LocalConfig.Code_ServerPart,
                Serverpart_Name = LocalConfig.Name_ServerPart,
                ServerpartShop_Code = LocalConfig.Code_Shop,
                ServerpartShop_Name = LocalConfig.ShopInfo.ShopName,
                MachineCode = LocalConfig.Code_Machine,
                Machine_MacAddress = LocalConfig.MacAddress,
                Connect_IP = LocalConfig.IPAddress,
                Current_SellAmount = LocalConfig.StateCurrent.FactAmount,
                Current_SellCount = LocalConfig.StateCurrent.SellCount,
                Current_TicketCount = LocalConfig.StateCurrent.TicketCount,
                Current_GoodsCount = LocalConfig.StateCurrent.CommodityCount,
                Current_Cash = LocalConfig.StateCurrent.CashPay,
                Current_MobilePayment = LocalConfig.StateCurrent.MobilePay,
                Current_Person = currentWorker,
                Version_Num = LocalConfig.PosVersion
            };
            return FeedBack;
        }
        /// <summary>云端消息通知 </summary>
        public event Other.Notify NotifyEvent;
    }
}
