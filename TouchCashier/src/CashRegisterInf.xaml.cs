/*
 * Shows the register's local status window: the shop and machine identity, switches and print
 * counts from LocalConfig, the last end-of-day close, data versions held in the local ODBC
 * database, and live network health. The constructor does the one-off database reads, then starts
 * three workers. A one-second DispatcherTimer refreshes the close-time span and the identity
 * fields, and restarts a single BackgroundWorker whenever it is idle. That worker pings the
 * server, updates the failure percentage, and on seconds that are multiples of 5 checks the
 * payment channel and rotates the shown data version. Every update made off the UI thread goes
 * through GetValue, which queues it on the window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using libESPay.PayUtils;

using Newtonsoft.Json;

using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Peripheral;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// 本机配置
    /// </summary>
    public partial class CashRegisterInf : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Time of the latest end-of-day close (ENDACCOUNT_TYPE = 1) for this machine. The
        /// constructor sets it and the timer tick reads it. If no row is found or the value does
        /// not parse, it keeps its default value.
        /// </summary>
        private DateTime EndDate;

        /// <summary>
        /// One-second UI timer that drives both the close-time display and the restarts of
        /// bgWorker. It is stopped by btnReturn and by Escape.
        /// </summary>
        private DispatcherTimer _NetWorkState;

        List<DataVersionModel> DataVersionResult { get; set; }

        /// <summary>
        /// Version rows from LocalDataVersion for this server part, shop and machine.
        /// DataStateThread rebuilds the list and searches it by DataTableName.
        /// </summary>
        List<DataVersionModel> LocalDataVersionResult { get; set; }

        /// <summary>
        /// Built once from ServerIp and ServicePort the first time DataStateThread runs with the
        /// value still blank. Later runs keep it unchanged.
        /// </summary>
        string WebServiceUrl { get; set; }

        /// <summary>
        /// Its parity picks the version that DataStateThread shows: even gives COMMODITYEX, odd
        /// gives SELLWORKER. It is incremented after each display.
        /// </summary>
        int VersionCount { get; set; }

        /// <summary>
        /// 掉线时长
        /// </summary>
        decimal _timeout = 0;

        /// <summary>
        /// 网络数据包数量
        /// </summary>
        decimal _testcount = 0;
        /// <summary>
        /// One reused worker, restarted only when IsBusy is false, so no more than one
        /// ping-and-refresh cycle runs at a time. This is also why the shared counters _timeout and
        /// _testcount are touched by one thread at a time.
        /// </summary>
        BackgroundWorker bgWorker = new BackgroundWorker();

        /// <summary>
        /// Fills the static fields, runs the database reads inside try blocks, then starts the
        /// worker, the timer and the payment-channel thread. A failing query only leaves its own
        /// fields blank.
        /// </summary>
        public CashRegisterInf()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            TxtServerPathName.Text = LocalConfig.Name_ServerPart;
            TxtMachineCode.Text = System.Net.Dns.GetHostName() + "(" + LocalConfig.Code_Machine + ")";
            TxtLocalIP.Text = PCDeviceHelper.GetAddressIP();
            TxtMacAddress.Text = LocalConfig.MacAddress;
            TxtServerIP.Text = LocalConfig.ServerIp;

            TxtVer.Text = LocalConfig.PosVersion;

            // GetValue queues each update through the Dispatcher even here on the UI thread, so
            // these on/off texts appear once the constructor has returned.
            GetValue(txtPrint, LocalConfig.IsPrintTicket ? "开启" : "关闭", "#FF3CB371");

            GetValue(txtInputMode, LocalConfig.IsKeyInputMode ? "开启" : "关闭", "#FF3CB371");

            GetValue(txtInvoice, LocalConfig.IsInvoicePrint ? "开启" : "关闭", "#FF3CB371");

            GetValue(txtGoods, LocalConfig.IsOverlayCommodity ? "开启" : "关闭", "#FF3CB371");
            GetValue(txtTicket, LocalConfig.IsOverlayTicket ? "开启" : "关闭", "#FF3CB371");

            GetValue(txtCoupon, LocalConfig.IsCouponPay ? "开启" : "关闭", "#FF3CB371");
            GetValue(txtQRCodePay, LocalConfig.IsQRCodePay ? "开启" : "关闭", "#FF3CB371");

            txtBillCount.Text = " " + LocalConfig.PrintNum_EndAccount + " 份";
            txtTicketCount.Text = " " + LocalConfig.PrintNum_Ticket + " 份";

            TxtShopName.Text = LocalConfig.ShopInfo.ShopName;

            try
            {
                DataTable dt = new DataTable();
                // Finds the latest type-1 close for this server part, shop and machine, and joins
                // the closing worker's name. The subquery picks the MAX ENDDATE, so several closes
                // sharing that time return several rows and only the first is used below.
                string SelSql = @"SELECT A.ENDACCOUNT_CODE,A.ENDDATE,B.SELLWORKERNAME 
                    FROM T_ENDACCOUNT_NEW A LEFT JOIN T_SELLWORKER B 
                        ON A.ENDPERSON_CODE = B.SELLWORKERCODE AND 
                        A.SERVERPARTCODE = B.SERVERPARTCODE 
                    WHERE A.SERVERPARTCODE = '" + SqlText(LocalConfig.Code_ServerPart) + @"' AND 
                        A.SHOPCODE = '" + SqlText(LocalConfig.Code_Shop) + @"' AND 
                        A.MACHINECODE = '" + SqlText(LocalConfig.Code_Machine) + @"' AND 
                        A.ENDDATE = (SELECT MAX(ENDDATE) FROM T_ENDACCOUNT_NEW 
                        WHERE SERVERPARTCODE = '" + SqlText(LocalConfig.Code_ServerPart) + @"' AND 
                            SHOPCODE = '" + SqlText(LocalConfig.Code_Shop) + @"' AND 
                            MACHINECODE = '" + SqlText(LocalConfig.Code_Machine) + @"' AND 
                            ENDDATE IS NOT NULL AND ENDACCOUNT_TYPE = 1)";

                dt = PublicStore.SyBaseHelper.QueryOdbc(SelSql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    // If ENDDATE is null or does not parse, EndDate keeps its default and none of
                    // the close fields are filled.
                    if (DateTime.TryParse(dt.Rows[0]["ENDDATE"].ToString(), out EndDate))
                    {
                        TimeSpan ts1 = new TimeSpan(EndDate.Ticks);
                        TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
                        // Duration() makes the span absolute, so the order of the subtraction does
                        // not matter. For example, a close 2 days, 3 hours and 10 minutes ago
                        // shows "2天3时10分".
                        TimeSpan ts = ts1.Subtract(ts2).Duration();

                        TxtEndDate.Text = EndDate.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        TxtTime.Text = ts.Days + "天" + ts.Hours + "时" + ts.Minutes + "分";

                        TxtEndPerson.Text = dt.Rows[0]["SELLWORKERNAME"].ToString();

                        // Lists the workers who had sales under that close, matching worker codes
                        // case-insensitively through UPPER on both sides.
                        SelSql = @"SELECT B.SELLWORKERNAME 
                            FROM T_PERSONSELL_NEW A LEFT JOIN T_SELLWORKER B 
                                ON UPPER(A.SELLWORKER_CODE) = UPPER(B.SELLWORKERCODE) AND 
                                A.SERVERPARTCODE = B.SERVERPARTCODE 
                            WHERE A.ENDACCOUNT_CODE = '" + SqlText(dt.Rows[0]["ENDACCOUNT_CODE"].ToString()) + "'";

                        dt = PublicStore.SyBaseHelper.QueryOdbc(SelSql).Tables[0];

                        string cashier = "";
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Joins the names with commas, with no leading comma. For example,
                            // rows "A" and "B" give "A,B". No rows leave the field empty.
                            cashier += (cashier == "" ? "" : ",") + dt.Rows[i]["SELLWORKERNAME"].ToString();

                        }

                        TxtWoker.Text = cashier;
                    }
                }


            }
            catch { }

            try
            {
                DataTable dt = new DataTable();
                // Counts the valid goods for this shop and takes the newest download time. COUNT
                // always yields a row, but MAX is null when nothing matches.
                string selSql = string.Format(@"SELECT COUNT(1) AS COUNT,
                        MAX(DOWNLOADDATE) AS VER  
                    FROM T_COMMODITYEX 
                    WHERE SERVERPARTCODE = '{0}' AND 
                        SERVERPARTSHOP_ID = '{1}' AND ISVALID = 1",
                SqlText(LocalConfig.Code_ServerPart), SqlText(LocalConfig.ShopInfo.ServerpartShop_ID));

                dt = PublicStore.SyBaseHelper.QueryOdbc(selSql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    TxtGoodsCount.Text = dt.Rows[0]["COUNT"].ToString();

                    // A null VER converts to a blank string, so the version text is left unchanged
                    // when the shop has no valid goods.
                    if (dt.Rows[0]["VER"].ToString().Trim() != "")
                    {
                        TB_VersionNumber.Text = DateTime.Parse(dt.Rows[0]["VER"].ToString()).ToString("yyyyMMddHHmmss");
                    }
                }
            }
            catch { }

            // using_type defaults to "1000". Only "2000" selects the lease label; any other value
            // gets the software expiry label.
            string using_type = LocalConfig.GetLocalConfig("using_type", "1000");
            DateTime.TryParse(LocalConfig.GetLocalConfig("expirydate", ""), out DateTime expirydate);
            txtUsingType.Text = using_type == "2000" ? "租赁到期: " : "软件到期: ";
            // A missing or unparsable expiry date leaves DateTime.MinValue from TryParse, and that
            // is shown as blank.
            txtExpiryDate.Text = expirydate == DateTime.MinValue ? "" : expirydate.ToString("yyyy年MM月dd日");


            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;

            // Only DoWork is handled. Results and completion are not observed, and all output goes
            // through GetValue.
            bgWorker.DoWork += DoWork_Handler; // Handler for the DoWork event

            // First run at once, so the network figures appear without waiting for the first timer
            // tick.
            if (!bgWorker.IsBusy)
                bgWorker.RunWorkerAsync();

            _NetWorkState = new DispatcherTimer();
            _NetWorkState.Tick += new EventHandler(NetWorkState_Tick);
            // The interval is one second. Each tick relaunches the worker if it is idle, so pings
            // happen about once per second.
            _NetWorkState.Interval = new TimeSpan(0, 0, 1);
            _NetWorkState.Start();

            // Runs the first channel display and probe off the UI thread, because a ping can block
            // for up to the 120 ms timeout. IsBackground stops this thread from keeping the
            // process alive.
            Thread thread = new Thread(GetMobilePayOperators) { IsBackground = true };
            thread.Start();

        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(object value)
        {
            // Doubles single quotes so a value stays inside its SQL string literal. For example,
            // it's becomes it''s. Null gives an empty string.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the button's Name, so a handler wired to a non-Button would fail at
            // the null reference.
            Button button = sender as Button;
            switch (button.Name)
            {
                case "btnReturn":
                    // Stops the timer first so no tick relaunches the worker after the window
                    // closes.
                    _NetWorkState.Stop();
                    bgWorker.Dispose();
                    Close();
                    break;
                case "btnScaveng":
                    // The same query dialog as F11, modal and owned by this window.
                    ChildWindow.MobilePayQuery.MobilePayQueryQrCode mobilePayQueryQrCode = new ChildWindow.MobilePayQuery.MobilePayQueryQrCode() { Owner = this };
                    mobilePayQueryQrCode.ShowDialog();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 线程操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void DoWork_Handler(object sender, DoWorkEventArgs args)
        {
            // Runs one full probe cycle, including the data-version refresh, on the worker thread.
            NetWorkState();

            // Cancellation is checked only after NetWorkState returns, so a cycle already in
            // progress always finishes.
            if (bgWorker.CancellationPending)
            {
                args.Cancel = true; // We must set Cancel property to true!
            }
        }

        /// <summary>
        /// 网络状态
        /// </summary>
        void NetWorkState()
        {
            // Pings the server once, shows the round trip and a quality label, and updates the
            // failure percentage. Every fifth second it also probes the payment channel, and every
            // run ends with DataStateThread.
            System.Net.NetworkInformation.Ping network = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingOptions ping = new System.Net.NetworkInformation.PingOptions()
            {
                DontFragment = true
            };
            string data = "";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 120;

            try
            {
                // Counted before Send, so _testcount is at least 1 when the rate below divides by
                // it.
                _testcount++;
                // Blocks up to 120 ms. A host that cannot be resolved throws, and the catch counts
                // that as a failure.
                System.Net.NetworkInformation.PingReply reply = network.Send(LocalConfig.ServerIp, timeout, buffer, ping);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    GetValue(TxtLocal, reply.RoundtripTime + "ms", "#000000");

                    // The bands are <10 ms, 10–29, 30–49 and 50 or more ms. For example, 25 ms
                    // fails the first test and passes the second, so it shows (良好).
                    if (reply.RoundtripTime < 10)
                    {
                        GetValue(TxtLocalState, "（畅通）", "#FF3CB371");
                    }
                    else if (reply.RoundtripTime < 30 && !(reply.RoundtripTime < 10))
                    {
                        GetValue(TxtLocalState, "（良好）", "#FF00E1E1");
                    }
                    else if (reply.RoundtripTime < 50 && !(reply.RoundtripTime < 30))
                    {
                        GetValue(TxtLocalState, "（普通）", "#FFFC6E4B");
                    }
                    else
                    {
                        GetValue(TxtLocalState, "（拥堵）", "#FF0000");
                    }
                }
                else if (reply.Status == System.Net.NetworkInformation.IPStatus.TimedOut)
                {
                    // Timeouts and other non-success statuses both count toward _timeout, with
                    // different labels.
                    _timeout++;
                    GetValue(TxtLocal, "网络超时", "#000000");
                    GetValue(TxtLocalState, "（超时）", "#FF0000");
                }
                else
                {
                    _timeout++;
                    GetValue(TxtLocal, "网络中断", "#000000");
                    GetValue(TxtLocalState, "（断网）", "#FF8000FF");
                }

            }
            catch
            {
                // Exceptions from Send, such as resolution failures, count the same as a lost
                // reply.
                _timeout++;
                GetValue(TxtLocal, "网络中断", "#000000");
                GetValue(TxtLocalState, "（断网）", "#FF8000FF");
            }


            // Percentage of failed pings since the window opened, to two decimals. For example, 3
            // failures in 60 pings gives 3 / 60 × 100 = "5.00%".
            GetValue(TxtDropRate, (_timeout / _testcount * 100).ToString("F2") + "%", "#000000");

            // Gated on the wall-clock second, so the channel probe runs only when a worker cycle
            // happens to run during a second divisible by 5.
            if (DateTime.Now.Second % 5 == 0)
            {
                if (LocalConfig.MobilePayChannel != MobilePayOperators.银盛银联支付)
                {
                    MobileInternet(LocalConfig.MobilePayChannel);
                }
                else
                {
                    // The 银盛银联支付 channel has no probe host of its own, so the operator stored as
                    // text in LocalConfig.MobilePayOperators is probed instead, or the channel
                    // itself when that text is not a member name.
                    if (!Enum.TryParse(LocalConfig.MobilePayOperators, out MobilePayOperators payOperators))
                        payOperators = LocalConfig.MobilePayChannel;
                    MobileInternet(payOperators);
                }
            }

            // Runs on every cycle. The method applies its own second-based gating.
            DataStateThread();
        }

        /// <summary>
        /// 更新版本信息
        /// </summary>
        private void DataStateThread()
        {
            // TransState 1 marks the end-of-day data as uploaded in the message below.
            int add = 1;
            DataVersionModel dataVersionModel = new DataVersionModel();
            // The local versions are re-read when either list is still null or on seconds
            // divisible by 3. Otherwise the cached list is reused.
            if (LocalDataVersionResult == null || DataVersionResult == null || DateTime.Now.Second % 3 == 0)
            {
                if (string.IsNullOrWhiteSpace(WebServiceUrl))
                {
                    // The URL is composed from configuration only once and is not rebuilt if
                    // ServerIp changes later.
                    WebServiceUrl = "http://" + LocalConfig.ServerIp + ":" + LocalConfig.ServicePort + "/" + "DataServices/Service.asmx";
                }
                if (DataVersionResult == null)
                {
                    DataVersionResult = new List<DataVersionModel>();
                }
                // LocalDataVersion returns an empty list on any failure, and the null check below
                // also guarantees that Find calls are safe.
                LocalDataVersionResult = LocalDataVersion();

                if (LocalDataVersionResult == null)
                {
                    LocalDataVersionResult = new List<DataVersionModel>();
                }
            }

            // The version display, upload message and promotion hint refresh only on seconds
            // divisible by 5.
            if (DateTime.Now.Second % 5 == 0)
            {
                // Alternates between the goods and worker versions on successive displays. For
                // example, VersionCount 0 shows 商品版本 and 1 shows 工号版本.
                switch (VersionCount % 2)
                {
                    case 0:
                        dataVersionModel = LocalDataVersionResult.Find(p => p.DataTableName == "COMMODITYEX");
                        GetValue(TB_VersionTitle, "商品版本:", "#FF000000");
                        break;
                    case 1:
                        dataVersionModel = LocalDataVersionResult.Find(p => p.DataTableName == "SELLWORKER");
                        GetValue(TB_VersionTitle, "工号版本:", "#FF000000");
                        break;
                    default:
                        break;
                }

                // Incremented after the switch so the next display shows the other table.
                VersionCount++;
                // Find returns null when the table has no row for this shop, and DataVersion is
                // null when its MAX was null.
                if (dataVersionModel != null && dataVersionModel.DataVersion.HasValue)
                {
                    GetValue(TB_VersionNumber, dataVersionModel.DataVersion.Value.ToString("yyyyMMddHHmmss"), "#FF000000");
                    GetValue(TB_VersionState, "", "#FF3CB371");

                }
                else
                {
                    // With no version, DateTime.MinValue formatted this way shows
                    // "00010101000000".
                    GetValue(TB_VersionNumber, DateTime.MinValue.ToString("yyyyMMddHHmmss"), "#FF000000");
                }

                // Rows come only for this machine or with a null MachineCode, and Find takes the
                // first one.
                TouchCashier.Model.DataVersionModel endAccountDataVersion = LocalDataVersionResult.Find(p => p.DataTableName == "ENDACCOUNT");
                if (endAccountDataVersion != null)
                {
                    GetValue(tbUploadMessage, "日结营收数据" + (endAccountDataVersion.TransState == add ? "已" : "未") + "上传。", "#6a6a6a");
                }

                // 促销
                if (LocalConfig.List_SalesPromote != null && LocalConfig.List_SalesPromote.Count > 0)
                {
                    // The hint matches the F3 rule in MachineInfo_KeyDown: it appears only when
                    // the promotion list is non-empty.
                    GetValue(txtSalesPromotion, "当前门店存在促销活动，查看明细[F3]", "#FF3CB371");
                }
                else
                {
                    GetValue(txtSalesPromotion, "", "#FF3CB371");
                }
            }
        }

        #region 操作事件
        /// <summary>
        /// 菜单快捷键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MachineInfo_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window, F3 opens promotions, F4 user settings, F5 channel
            // switching and F11 the payment query. Other keys do nothing.
            TouchCashier.Parameter.UserParameterConfig userParameterConfig;

            switch (e.Key)
            {
                // Stops the timer so it cannot restart the worker, then asks any running cycle to
                // stop.
                case Key.Escape:
                    _NetWorkState.Stop();
                    // Only takes effect because WorkerSupportsCancellation was set, and
                    // DoWork_Handler sees it only after its current cycle ends.
                    bgWorker.CancelAsync();
                    Close();
                    break;
                case Key.F3:
                    // Opens the detail only when promotions exist, the same condition that shows
                    // the [F3] hint.
                    if (LocalConfig.List_SalesPromote != null && LocalConfig.List_SalesPromote.Count > 0)
                    {
                        ChildWindow.SalesPromotion.SalesPromotionInfo salesPromotionInfo = new ChildWindow.SalesPromotion.SalesPromotionInfo { Owner = this };
                        salesPromotionInfo.ShowDialog();
                    }
                    break;
                case Key.F4:
                    userParameterConfig = new Parameter.UserParameterConfig { Owner = this };
                    userParameterConfig.ShowDialog();
                    break;
                case Key.F5:
                    var mobileOperatorsChange = new ChildWindow.MobileOperators.MobileOperatorsChange { Owner = this };
                    mobileOperatorsChange.ShowDialog();

                    // Switches the channel only when the dialog returned one that differs from the
                    // current setting, and logs the old and new descriptions first.
                    if (mobileOperatorsChange.OperatorsName != null && mobileOperatorsChange.OperatorsName != LocalConfig.MobilePayChannel)
                    {
                        PublicStore.LoggerHelper.WriteLogger("用户：" + LocalConfig.CashWorkerInfo.SellWorkerName + "将移动支付通道从【" + LocalConfig.MobilePayChannel.GetEnumDesc() + "】切换到了【" + mobileOperatorsChange.OperatorsName.GetEnumDesc() + " 】");
                        // The cast unwraps the dialog's value, which the null check above has
                        // already shown to be present.
                        LocalConfig.MobilePayChannel = (MobilePayOperators)mobileOperatorsChange.OperatorsName;
                    }

                    break;
                case Key.F11:
                    // The same dialog as the btnScaveng button.
                    ChildWindow.MobilePayQuery.MobilePayQueryQrCode mobilePayQueryQrCode = new ChildWindow.MobilePayQuery.MobilePayQueryQrCode { Owner = this };
                    mobilePayQueryQrCode.ShowDialog();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Sets a TextBlock's text and colour through Dispatcher.BeginInvoke, so worker threads can
        /// call it. The change lands later on the UI thread, in the order queued.
        /// </summary>
        private void GetValue(TextBlock textBlock, string msg, string color)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                textBlock.Text = msg;
                // The colour string is parsed by ColorConverter, for example "#FF3CB371" as ARGB
                // hex.
                textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
            });
        }

        /// <summary>
        /// Runs on the UI thread every second: it refreshes the time since the last close and the
        /// identity fields, then restarts the idle worker.
        /// </summary>
        private void NetWorkState_Tick(object sender, EventArgs e)
        {
            try
            {
                TimeSpan ts1 = new TimeSpan(EndDate.Ticks);
                TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
                TimeSpan ts = ts1.Subtract(ts2).Duration();
                // Updates only for spans under 60 days. With EndDate left at its default the span
                // is hundreds of thousands of days, so the field stays blank.
                if (ts.Days < 60)
                {
                    TxtTime.Text = ts.Days + "天" + ts.Hours + "时" + ts.Minutes + "分";
                }
            }
            catch
            {
                // Clears the time text if the span calculation or its display throws.
                TxtTime.Text = "";
            }

            // Re-read each tick so changes made in the settings dialogs appear without reopening
            // the window.
            TxtServerPathName.Text = LocalConfig.Name_ServerPart;
            TxtShopName.Text = LocalConfig.ShopInfo.ShopName;
            TxtMachineCode.Text = System.Net.Dns.GetHostName() + "(" + LocalConfig.Code_Machine + ")";
            TxtLocalIP.Text = PCDeviceHelper.GetAddressIP();
            TxtMacAddress.Text = LocalConfig.MacAddress;
            TxtServerIP.Text = LocalConfig.ServerIp;


            // This restart keeps the probe cycle going. A cycle longer than a second just skips
            // that tick's restart.
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs once on a background thread: it shows the active channel's description, with an
        /// [F5] hint when merchants are configured, and then probes that channel.
        /// </summary>
        private void GetMobilePayOperators()
        {
            if (LocalConfig.MobilePayChannel != MobilePayOperators.银盛银联支付)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    this.TxtMobilePayOperators.Inlines.Clear();
                    this.TxtMobilePayOperators.Inlines.Add(new Run(LocalConfig.MobilePayChannel.GetEnumDesc()));
                    // The F5 switch hint appears only when at least one merchant entry exists.
                    if (LocalConfig.MobilePayMerchantList.Count > 0)
                    {
                        this.TxtMobilePayOperators.Inlines.Add(new Run("　　切换通道[F5]") { Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF3CB371")) });
                    }

                });
                // Probed straight away, rather than waiting for the worker's fifth-second slot.
                MobileInternet(LocalConfig.MobilePayChannel);
            }
            else
            {
                // The same fallback that NetWorkState uses. It is parsed here, outside the
                // dispatched delegate, so the closure captures the result.
                if (!Enum.TryParse(LocalConfig.MobilePayOperators, out MobilePayOperators payOperators))
                    payOperators = LocalConfig.MobilePayChannel;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    this.TxtMobilePayOperators.Inlines.Clear();
                    this.TxtMobilePayOperators.Inlines.Add(new Run(payOperators.GetEnumDesc()));
                    if (LocalConfig.MobilePayMerchantList.Count > 0)
                    {
                        this.TxtMobilePayOperators.Inlines.Add(new Run("　　切换通道[F5]") { Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF3CB371")) });
                    }

                });
                // Probes the operator that was displayed, not the configured channel.
                MobileInternet(payOperators);
            }
        }

        /// <summary>
        /// Opens the same settings dialog as F4.
        /// </summary>
        private void UserConfigButton_Click(object sender, RoutedEventArgs e)
        {
            TouchCashier.Parameter.UserParameterConfig userParameterConfig;
            userParameterConfig = new TouchCashier.Parameter.UserParameterConfig { Owner = this };
            userParameterConfig.ShowDialog();
        }

        /// <summary>
        /// 取本地数据版本
        /// </summary>
        /// <returns></returns>
        private List<DataVersionModel> LocalDataVersion()
        {
            // Runs each version query, gathers the rows into one list, then keeps only those for
            // this server part and shop, and for this machine or with no machine. An exception in
            // any query returns an empty list and discards the rows already read.
            List<DataVersionModel> dataVersion;
            try
            {
                dataVersion = new List<DataVersionModel>();

                // Each query produces the same six columns, one row per shop and table name.
                // ENDACCOUNT_TYPE 1 is labelled ENDACCOUNT and types 5 and 6 INSPECTION.
                // COMMODITYSALE takes the MIN transfer state, so one row with a lower state lowers
                // the whole group.
                List<string> sqlList = new List<string>()
                {
                    @"SELECT B.SERVERPARTCODE,B.SHOPCODE,
                        NULL AS MachineCode,'COMMODITYEX' AS DataTableName,
                        MAX(A.DOWNLOADDATE) AS DataVersion,0 AS TransState
                    FROM T_COMMODITYEX A,T_SHOPMESSAGE B
                    WHERE A.SERVERPARTCODE = B.SERVERPARTCODE AND 
                        A.SERVERPARTSHOP_ID = B.SERVERPARTSHOP_ID AND B.VALID = 1
                    GROUP BY B.SERVERPARTCODE,B.SHOPCODE",
                 @"SELECT B.SERVERPARTCODE,B.SHOPCODE,
                        NULL AS MachineCode,'SELLWORKER' AS DataTableName,
                        MAX(A.DOWNLOADDATE) AS DataVersion,0 AS TransState
                    FROM T_SELLWORKER A,T_SHOPMESSAGE B
                    WHERE A.SERVERPARTCODE = B.SERVERPARTCODE AND B.VALID = 1
                    GROUP BY B.SERVERPARTCODE,B.SHOPCODE",
                 @"SELECT A.SERVERPARTCODE,A.SHOPCODE,
                        NULL AS MachineCode,'SHOPMESSAGE' AS DataTableName,
                        MAX(A.DOWNLOADDATE) AS DataVersion,0 AS TransState
                    FROM T_SHOPMESSAGE A
                    WHERE A.VALID = 1
                    GROUP BY A.SERVERPARTCODE,A.SHOPCODE",
                 @"SELECT B.SERVERPARTCODE,B.SHOPCODE,
                        NULL AS MachineCode,'SALESPROMOTE' AS DataTableName,
                        MAX(A.PROMOTION_DATE) AS DataVersion,0 AS TransState
                    FROM T_PROMOTION_NEW A,T_SHOPMESSAGE B
                    WHERE A.SERVERPARTCODE = B.SERVERPARTCODE AND 
                        A.SHOPCODE = B.SHOPCODE AND B.VALID = 1
                    GROUP BY B.SERVERPARTCODE,B.SHOPCODE",
                 @"SELECT B.SERVERPARTCODE,B.SHOPCODE,A.MACHINECODE,
                        (CASE WHEN A.ENDACCOUNT_TYPE = 1 
                        THEN 'ENDACCOUNT' ELSE 'INSPECTION' END) AS DataTableName,
                        MAX(A.ENDDATE) AS DataVersion,MAX(A.TRANSFER_STATE) AS TransState
                    FROM T_ENDACCOUNT_NEW A,T_SHOPMESSAGE B
                    WHERE A.SERVERPARTCODE = B.SERVERPARTCODE AND 
                        A.SHOPCODE = B.SHOPCODE AND B.VALID = 1 AND 
                        A.ENDACCOUNT_TYPE IN (1,5,6)
                    GROUP BY B.SERVERPARTCODE,B.SHOPCODE,
                        A.MACHINECODE, (CASE WHEN A.ENDACCOUNT_TYPE = 1 
                        THEN 'ENDACCOUNT' ELSE 'INSPECTION' END)",
                 @"SELECT B.SERVERPARTCODE,B.SHOPCODE,
                        A.MACHINECODE,'PERSONSELL' AS DataTableName,
                        MAX(A.ENDDATE) AS DataVersion,MAX(A.TRANSFER_STATE) AS TransState
                    FROM T_PERSONSELL_NEW A,T_SHOPMESSAGE B
                    WHERE A.SERVERPARTCODE = B.SERVERPARTCODE AND 
                        A.SHOPCODE = B.SHOPCODE AND B.VALID = 1
                    GROUP BY B.SERVERPARTCODE,B.SHOPCODE,A.MACHINECODE",
                 @"SELECT A.SERVERPARTCODE,A.SHOPCODE,
                        A.MACHINECODE,'COMMODITYSALE' AS DataTableName,
                        MAX(A.ENDDATE) AS DataVersion,MIN(C.TRANSFER_STATE) AS TransState
                    FROM T_ENDACCOUNT_NEW A,T_COMMODITYSALE_NEW C,T_SHOPMESSAGE B
                    WHERE A.ENDACCOUNT_CODE = C.ENDACCOUNT_CODE AND 
                        A.SERVERPARTCODE = B.SERVERPARTCODE AND 
                        A.SHOPCODE = B.SHOPCODE AND B.VALID = 1
                    GROUP BY A.SERVERPARTCODE,A.SHOPCODE,A.MACHINECODE",
                @"SELECT B.SERVERPARTCODE,B.SHOPCODE,
                        NULL AS MACHINECODE,'AUDITTASK' AS DataTableName,
                        MAX(A.OPERATE_DATE) AS DataVersion,0 AS TransState
                    FROM T_AUDITTASKS A,T_SHOPMESSAGE B
                    WHERE A.SERVERPARTCODE = B.SERVERPARTCODE AND 
                        A.BUSINESSTYPE = B.BUSINESSTYPE AND B.VALID = 1
                    GROUP BY B.SERVERPARTCODE,B.SHOPCODE"};



                foreach (string sql in sqlList)
                {
                    // Serialises the DataTable and deserialises it with Json.NET, mapping the
                    // result columns onto DataVersionModel properties by name.
                    dataVersion = dataVersion.Concat(JsonConvert.DeserializeObject<List<DataVersionModel>>(JsonConvert.SerializeObject(PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0]))).ToList();
                }

                // Machine-less rows (NULL MachineCode) apply shop-wide, so they pass for every
                // machine.
                dataVersion = dataVersion.FindAll(p => p.ServerPartCode == LocalConfig.Code_ServerPart && p.ShopCode == LocalConfig.Code_Shop && (p.MachineCode == null || p.MachineCode == LocalConfig.Code_Machine));

            }
            catch
            {
                // An empty list lets callers use Find without null checks.
                dataVersion = new List<DataVersionModel>();
            }

            return dataVersion;

        }

        /// <summary>
        /// 检测移动支付通道网络状态
        /// </summary>
        /// <param name="mobilePayOperators"></param>
        private void MobileInternet(MobilePayOperators mobilePayOperators)
        {
            // Maps the channel to a host to ping, or checks the cloud service URL when proxy mode
            // is on, and shows a normal or unstable message. Errors clear the message and are
            // logged.
            try
            {
                string mobilePayOperatorsURL = "";
                // Channels with no case here leave the host blank, and NetworkTest then returns
                // false, so they always show the unstable message.
                switch (mobilePayOperators)
                {
                    case MobilePayOperators.中国移动支付:
                    case MobilePayOperators.恒生云盒开发的中国移动支付:
                    case MobilePayOperators.华智波中国移动支付:
                    case MobilePayOperators.使用收银宝中国移动支付:
                        mobilePayOperatorsURL = "cloud.paycenter.example";
                        break;
                    case MobilePayOperators.建行手掌柜云盒上银中国移动支付:
                        mobilePayOperatorsURL = "ibsbjstar.ccb.com.cn";
                        break;
                    case MobilePayOperators.中国移动支付联动优势:
                        mobilePayOperatorsURL = "trans.ffdzpay.com";
                        break;
                    case MobilePayOperators.克吉支付:
                        mobilePayOperatorsURL = "apisvbak2.ke51.cn";
                        break;
                    case MobilePayOperators.华为云盒中国移动支付:
                        mobilePayOperatorsURL = "qra.95516.com";
                        break;
                    case MobilePayOperators.杉德支付:
                        mobilePayOperatorsURL = "h5.irichpay.com";
                        break;
                    case MobilePayOperators.银盛银联支付:
                        mobilePayOperatorsURL = "";
                        break;
                    case MobilePayOperators.云南农信支付:
                        mobilePayOperatorsURL = "hyyy.gznxqny.com";
                        break;
                    case MobilePayOperators.工行生活缴费项目:
                        mobilePayOperatorsURL = "gw.open.icbc.com.cn";
                        break;
                    default:
                        break;
                }

                // In proxy mode only the cloud service URL's reachability is checked, whatever the
                // channel is.
                if (!LocalConfig.IsProxyMobilePay)
                {

                    if (NetworkTest(mobilePayOperatorsURL))
                    {
                        GetValue(txtMobileInternet, "网络正常,移动支付交易可正常使用", "#FF3CB371");
                    }
                    else
                    {
                        // The offline-payment advice depends on the configured channel, not the
                        // probed one, and needs more than one screen attached.
                        if (System.Windows.Forms.Screen.AllScreens.Length > 1 && LocalConfig.MobilePayChannel == MobilePayOperators.克吉支付)
                        {
                            GetValue(txtMobileInternet, "网络不稳定,建议开启离线支付功能", "#FF8000FF");
                        }
                        else
                        {
                            GetValue(txtMobileInternet, "网络不稳定,移动支付交易将受影响", "#FF8000FF");
                        }
                    }
                }
                else
                {
                    // Reachability here comes from HttpHelper.UrlIsExist against
                    // Cloud_WebServiceUri, not from a ping.
                    if (PublicStore.HttpHelper.UrlIsExist(LocalConfig.Cloud_WebServiceUri))
                    {
                        GetValue(txtMobileInternet, "网络正常,移动支付交易可正常使用", "#FF3CB371");
                    }
                    else
                    {
                        if (System.Windows.Forms.Screen.AllScreens.Length > 1 && LocalConfig.MobilePayChannel == MobilePayOperators.克吉支付)
                        {
                            GetValue(txtMobileInternet, "网络不稳定,建议开启离线支付功能", "#FF8000FF");
                        }
                        else
                        {
                            GetValue(txtMobileInternet, "网络不稳定,移动支付交易将受影响", "#FF8000FF");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the message, and logs the failure for diagnosis.
                GetValue(txtMobileInternet, "", "#FF8000FF");
                PublicStore.LoggerHelper.WriteLogger("移动支付网络检测失败:" + ex.Message);
            }

        }

        /// <summary>
        /// 检测移动支付授权平台网络状态
        /// </summary>
        /// <param name="mobilePayOperatorsURL"></param>
        /// <returns></returns>
        public static bool NetworkTest(string mobilePayOperatorsURL)
        {
            // A blank host returns false without sending a ping.
            if (string.IsNullOrWhiteSpace(mobilePayOperatorsURL))
            {
                return false;
            }
            try
            {
                System.Net.NetworkInformation.Ping network = new System.Net.NetworkInformation.Ping();
                // TTL 128, with fragmentation disallowed.
                System.Net.NetworkInformation.PingOptions ping = new System.Net.NetworkInformation.PingOptions(128, true);
                string data = "";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 120;

                // True only for a Success reply within 120 ms. Timeouts, other statuses and
                // exceptions all give false.
                return network.Send(mobilePayOperatorsURL, timeout, buffer, ping).Status == System.Net.NetworkInformation.IPStatus.Success;

            }
            catch
            {
                return false;
            }
        }
    }
}
