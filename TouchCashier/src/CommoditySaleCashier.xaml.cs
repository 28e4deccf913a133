/*
 * Runs the keyboard-driven sale window. Scanned or typed barcodes become rows in a DataTable bound
 * to Grid_CommoditySale, and every edit to that table is followed by RefreshTxtDate for the totals
 * and by ChangeAuxaliary for the optional second-screen Auxiliary window. Checkout goes from
 * PayButton_Click through NewPaymentWindow and PayFlowHelper.GetCashierData, then to receipt and
 * kitchen printing and member or coupon updates, and ends with InitializationDisplay, which
 * empties the table and the member state kept on LocalConfig. Price, discount, quantity, refund,
 * clear and cash-drawer actions first ask LocalConfig.SellWorkerAuthority and can fall back to a
 * CommodityPower authorization dialog. A 0.9-second DispatcherTimer drives the clock, badges,
 * customer-display idle clock, satisfaction countdown and the scheduled background tasks.
 * Window_KeyDown maps keys onto the same handlers the buttons use, with a second key map while the
 * function menu is open.
 */
using libESPay;
using libESPay.PayUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using TouchCashier.ChildWindow.MobileOperators;
using TouchCashier.ChildWindow.Payment;
using TouchCashier.ChildWindow.SalesPromotion;
using TouchCashier.ChildWindow.UserWindow;
using TouchCashier.Common;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.Promotion;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Sales;
using Button = System.Windows.Controls.Button;

namespace TouchCashier
{
    /// <summary>
    /// 商品销售独立窗口(普通模式)
    /// </summary>
    public partial class CommoditySaleCashier
    {
        #region 程序集变量
        /// <summary>
        /// Created and started in the constructor and stopped in Window_Closing. Its Tick handler,
        /// PosTaskTimer_Tick, is the only place that advances DisplayTime and counts down the
        /// satisfaction rating.
        /// </summary>
        private DispatcherTimer Timer_PosTask {get;set;}  //系统定时任务
        /// <summary>
        /// Global keyboard hook, attached only while the window is minimized: StartListen installs
        /// it after Ctrl+Down, and Hook_KeyDown removes it again once the window is restored.
        /// </summary>
        KeyboardHook k_hook = new KeyboardHook(); //全局快捷键，恢复窗口
        /// <summary>
        /// Zero until Window_Loaded computes it from the primary screen width, so the limits are
        /// worked out only on the first load. SystemMenuButton_Click also uses GridMenu.MaxWidth,
        /// set from this value, as the width the menu opens to.
        /// </summary>
        private double MenuMaxWidth { get; set; } //右键菜单最宽
        /// <summary>
        /// Keeps the exact delegate added to k_hook so that StopListen can remove that same
        /// instance. Null means the hook is not listening.
        /// </summary>
        private KeyEventHandler _KeyEventHandler = null; //全局快捷键事件
        /// <summary>
        /// Counts timer ticks while the sale list is empty and is reset to 0 on every tick while
        /// rows exist. Once above 10 (11 ticks × 0.9 s ≈ 10 s), the customer display switches to a
        /// clock and the auxiliary player is disposed.
        /// </summary>
        private int DisplayTime = 0; //主顾用显示机10秒待机定时器
        /// <summary>
        /// 客显
        /// </summary>
        private LEDDisplayHelper Display = null;
        /// <summary>
        /// 当前交易是否会员交易
        /// </summary>
        private bool IsMember = false;
        /// <summary>
        ///满意度评级信息（单号）
        /// </summary>
        private string UserSatisfactionCode = "";
        /// <summary>
        ///满意度评级信息（标记）
        /// </summary>
        private int UserSatisfactionTime = 10;
        /// <summary>
        ///满意度评级信息（标记）
        /// </summary>
        private bool UserSatisfactionState = false;
        /// <summary>
        ///满意度评级信息（金额）
        /// </summary>
        private decimal UserSatisfactionAmount = 0;
        /// <summary>
        /// Second-screen window, created in Window_Loaded only when more than one screen exists.
        /// Every use is behind a null check, so on a single-screen machine all auxiliary display,
        /// rating and face-capture work is skipped.
        /// </summary>
        private Auxiliary _Auxiliary = null; //辅助屏
        #endregion

        #region 初始化
        /// <summary>
        /// 构造函数
        /// </summary>
        public CommoditySaleCashier()
        {
            // Must run before the lines below, which write to controls declared in the XAML.
            InitializeComponent();
            // Shows the seller name with the seller code in brackets on a second line.
            TxtSellWorkName.Text = LocalConfig.CashWorkerInfo.SellWorkerName
                + "\n[" + LocalConfig.Code_SellWorker + "]";
            tbVersion.Text = LocalConfig.PosVersion;
            TxtTitle.Text = LocalConfig.ShopInfo.ShopName + "账单";
            // If OwnerUnit_ID doesn't parse, TryParse leaves _OwnerUnit at the enum's default
            // value, and that default then decides which logo branch runs.
            Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName _OwnerUnit);
            // One owner unit gets no logo at all; every other one loads the relative image path
            // chosen by OwnerLogoHelper.LogoNameByMain.
            if (_OwnerUnit == OwnerUnitName.melvitor)
            {
                imgLogo.Visibility = Visibility.Hidden;
            }
            else
            {
                imgLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(OwnerLogoHelper.LogoNameByMain(_OwnerUnit), UriKind.Relative));
            }
            // The F8 menu button's template shows whether offline QR-code payment is on.
            // OfflinePayButton_Click swaps between the same two templates when it toggles the
            // flag.
            if (LocalConfig.IsQRCodePay)
            {
                btnMenuF8.Template = Resources["OpenMenuF8"] as ControlTemplate;
            }
            else
            {
                btnMenuF8.Template = Resources["CloseMenuF8"] as ControlTemplate;
            }
            // Window title comes from the configured software name, not from the XAML.
            Title = LocalConfig.Name_SoftWare;
            //定时任务：用来刷新NewsCount,实时时间等
            Timer_PosTask = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.9) };
            // At 0.9 s per tick, each wall-clock second normally sees at least one tick and some
            // see two. The even-second block and the scheduled-task checks in PosTaskTimer_Tick
            // work from this.
            Timer_PosTask.Tick += new EventHandler(PosTaskTimer_Tick);
            Timer_PosTask.Start();

            // Starting value for the print timestamp. PosTaskTimer_Tick compares against it to
            // warn when a print thread has been alive for more than 10 seconds.
            LocalConfig.Date_PrintTime = DateTime.Now;
        }

        /// <summary>
        /// 系统加载完成，初始化UI，用户信息，系统基础数据等
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">事件</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the StateFeedback connection only when it isn't already running, so loading
            // the window again doesn't start a second one.
            if (!LocalConfig.StateFeedback.RunState) LocalConfig.StateFeedback.Start();//启动长链接
            double _Double = 0;
            // Menu width is screen width / 5.12, clamped to 220–300. For example, 1920 px gives
            // 375, which is cut to 300, and 1024 px gives 200, which is raised to 220. Menu height
            // is screen height / 1.77 with a floor of 435, so 1080 px gives about 610.
            if (MenuMaxWidth == 0)
            {
                MenuMaxWidth = SystemParameters.PrimaryScreenWidth / 5.12;
                if (MenuMaxWidth < 220) MenuMaxWidth = 220;
                if (MenuMaxWidth > 300) MenuMaxWidth = 300;
                GridMenu.MaxWidth = MenuMaxWidth;
                double _Height = SystemParameters.PrimaryScreenHeight / 1.77;
                if (_Height < 435) _Height = 435;
                GridMenu.MaxHeight = _Height;
            }

            #region UI布局
            // The payment button is a square one eighth of the screen height, and at least 96 px.
            // For example, 1080 px gives 135 × 135, and 768 px gives exactly 96.
            _Double = SystemParameters.PrimaryScreenHeight / 8;
            if (_Double < 96) _Double = 96;
            btn_payment.Height = _Double;
            btn_payment.Width = _Double;

            // Each count badge (hung orders, online orders, mobile, news) gets a minimum size
            // equal to its text height, at least 20, and a corner radius of half that. Short
            // counts therefore show as circles: text 26 px high gives a 26 × 26 badge with radius
            // 13. ActualHeight only holds a measured value once layout has run, which it has by
            // Loaded.
            _Double = txtHong.ActualHeight;
            if (_Double < 20) _Double = 20;
            borHong.MinWidth = _Double;
            borHong.MinHeight = _Double;
            borHong.CornerRadius = new CornerRadius(_Double / 2);

            _Double = txtOrdr.ActualHeight;
            if (_Double < 20) _Double = 20;
            borOrdr.MinWidth = _Double;
            borOrdr.MinHeight = _Double;
            borOrdr.CornerRadius = new CornerRadius(_Double / 2);

            _Double = txtMove.ActualHeight;
            if (_Double < 20) _Double = 20;
            borMove.MinWidth = _Double;
            borMove.MinHeight = _Double;
            borMove.CornerRadius = new CornerRadius(_Double / 2);

            _Double = txtNewsCount.ActualHeight;
            if (_Double < 20) _Double = 20;
            borNewsCount.MinWidth = _Double;
            borNewsCount.MinHeight = _Double;
            borNewsCount.CornerRadius = new CornerRadius(_Double / 2);
            #endregion

            #region 根据日结记录客户上次日结时间
            try
            {
                // Queried only while no last day-end date is known (MinValue). The newest matching
                // day-end before now is then cached on LocalConfig.
                if (LocalConfig.Date_LastEndAccount == DateTime.MinValue)
                {
                    // Single quotes are doubled so that codes containing a quote stay inside the
                    // SQL string literals. Rows are sorted by EndDate descending, so Rows[0] is the
                    // latest day-end before now.
                    DataTable _DataTable = SyBaseHelper.QueryOdbc(@"Select EndDate From T_Endaccount_New
                        Where ServerpartCode = '" + (LocalConfig.Code_ServerPart ?? "").Replace("'", "''") + @"' And 
                            SHOPCODE = '" + (LocalConfig.Code_Shop ?? "").Replace("'", "''") + @"' And 
                            MACHINECODE = '" + (LocalConfig.Code_Machine ?? "").Replace("'", "''") + @"' And 
                            EndDate < Now() And Endaccount_Type = 1
                        Order By EndDate Desc").Tables[0];
                    // With no matching row, Date_LastEndAccount stays at MinValue and the query
                    // runs again on the next load. A failing query is swallowed with the same
                    // result.
                    if (_DataTable.Rows.Count > 0)
                    {
                        LocalConfig.Date_LastEndAccount = (DateTime)_DataTable.Rows[0]["EndDate"];
                    }
                }
            }
            catch { }
            #endregion

            //更新本地配置，下次开机自动登录
            LocalConfig.UpdateLocalConfig("autologon", "1");
            // The customer display is opened on "COM" plus the configured port number; for
            // example, Com_LEDDisplay 3 gives COM3.
            Display = new LEDDisplayHelper("COM" + LocalConfig.Com_LEDDisplay, 2400, System.IO.Ports.StopBits.One, 8);

            MessageDisplay(Txtmessge, "请扫描商品条形码!", "#FE7042");
            // Serial shows the ticket code the next sale will use. It is set again each time a
            // sale is cleared or completed.
            MessageDisplay(Serial, LocalConfig.GetTicketCode(), "#000000");
            Txtbarcode.Focus();
            // Columns come from the XAML, not from the table. ItemsSource is the DefaultView of
            // the sale table, and every handler below reaches that table through
            // ((DataView)ItemsSource).Table. Any other kind of ItemsSource would make all those
            // casts fail.
            Grid_CommoditySale.AutoGenerateColumns = false;
            Grid_CommoditySale.SelectionMode = DataGridSelectionMode.Single; //解决Datagrid只能单行选中
            Grid_CommoditySale.ItemsSource = SalesCommodity.GetCommodityTableStructure().DefaultView;

            #region 辅助屏初始化
            // The auxiliary window fills the second screen's working area, starting at its left
            // edge and top 0. With only one screen it isn't created, and the F8 offline QR-code
            // button is disabled, which OfflinePayButton_Click then reports.
            if (Screen.AllScreens.Length > 1)
            {
                _Auxiliary = new Auxiliary
                {
                    ShowInTaskbar = false,
                    Owner = this,
                    WindowState = WindowState.Normal,
                    Top = 0,
                    Left = (int)Screen.AllScreens[1].WorkingArea.Left,
                    Width = (int)Screen.AllScreens[1].WorkingArea.Width,
                    Height = (int)Screen.AllScreens[1].WorkingArea.Height
                };
                // Shown without a dialog, owned by this window, and kept out of the taskbar.
                _Auxiliary.Show();
            }
            else
            {
                btnMenuF8.IsEnabled = false;
            }
            #endregion
            //厨打初始化
            KitchenDeviceHelper.KitchenDetection();

            #region 记录用于初始化日志
            string _Message = "【键盘版】系统登录成功，开始加载商品销售基础数据\r\n";
            // Base data is loaded into LocalConfig in order: promotions, materials, user-defined
            // types, then commodities. The last two append to one log text passed by ref, and that
            // text is written as a single log entry.
            LocalConfig.List_SalesPromote = PromotionSaleHelper.SalesPromotionRead();
            LocalConfig.List_Material = SalesBaseData.GetMaterialList();
            LocalConfig.List_UserDefinedType = SalesBaseData.GetUserDefinedType(ref _Message);
            LocalConfig.List_Commodity = SalesBaseData.GetCommodity(ref _Message);
            LoggerHelper.WriteLogger(_Message);
            #endregion
            if (!string.IsNullOrWhiteSpace(LocalConfig.InvoiceAuthorization))
            {
                // The stored authorization decrypts to '|'-separated text. Invoice printing is
                // switched off, both in the config file and in memory, unless the text has four
                // parts and the first equals the service-area code. It is also switched off
                // whenever the second part differs from the shop code.
                string[] _Array = LocalConfig.InvoiceAuthorization.ToDecrypt().Split('|');
                if (!(_Array.Length == 4 && _Array[0] == LocalConfig.Code_ServerPart) || _Array[1] != LocalConfig.Code_Shop)
                {//授权信息不匹配重置
                    LocalConfig.UpdateLocalConfig("invoice", "0");
                    LocalConfig.IsInvoicePrint = false;
                }
            }
            // Seeds the online-order count that the badge and the news count read on each timer
            // tick.
            LocalConfig.Count_OnlineOrder = OrderOnline.GetSaleBillCount();
            // Brings this window to the foreground once loading finishes, including after the
            // auxiliary window has been shown.
            Activate();
        }
        #endregion
        #region  界面切换消费类1

        /// <summary>
        /// 切换销售版本按钮,跳入其他版本界面
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void VersionSwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // Switching is refused while the sale list has rows, so a window change can't drop an
            // open transaction.
            if (Grid_CommoditySale.Items.Count != 0)
            {
                MessageDisplay(Txtmessge, "正在交易,无法切换系统版本!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "正在交易，无法切换系统版本！");
                return;
            }
            var _VersionSwitch = new VersionSwitch { Owner = this };
            _VersionSwitch.ShowDialog();
            // Only a confirmed choice of "Other" switches. The auxiliary window closes first, then
            // the other sale window opens, then this one closes. Any other result leaves this
            // window as it is.
            if (_VersionSwitch.DialogResult == true && _VersionSwitch.Version == "Other")
            {
                if (_Auxiliary != null) _Auxiliary.CloseWindows();
                new CommoditySaleOther().Show();
                this.Close();
            }
        }

        /// <summary>
        /// 关闭系统按钮：退出系统提示：关闭，重启，关机
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is blocked while the list has rows. Hung orders (Count_TakeOutOrder > 0)
            // only need a confirmation, and declining it stops the close.
            if (Grid_CommoditySale.Items.Count != 0)
            {
                MessageDisplay(Txtmessge, "正在交易,无法关闭系统!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "正在交易,无法关闭系统!");
                return;
            }
            if (LocalConfig.Count_TakeOutOrder > 0)//检查是否有挂单
            {
                var _Message = new MessageWarningMain(true, "当前还有未处理的挂单信息,是否确认退出!")
                {
                    Owner = this
                };
                _Message.ShowDialog();
                if (_Message.DialogResult != true)
                {
                    return;//中止关闭
                }
            }
            // UploadPrompt returns the user's choice, which is logged by its description. Every
            // exit path resets autologon to 0 first, undoing what Window_Loaded set, so the next
            // start won't log in automatically.
            UploadPrompt _Upload = new UploadPrompt("", false)
            {
                Owner = this
            };
            _Upload.ShowDialog();
            LoggerHelper.WriteLogger("用户选择了【" + _Upload.Result.GetEnumDesc() + "】");
            switch (_Upload.Result)
            {
                case MessageResult.ShutDown:    //关机
                    try
                    {
                        LocalConfig.UpdateLocalConfig("autologon", "0");
                        // Asks Windows for a forced, immediate shutdown. If the process can't be
                        // started, the user is told to shut down by hand and the application exits
                        // anyway.
                        System.Diagnostics.Process.Start("shutdown.exe", "-s -f -t 0");
                    }
                    catch
                    {
                        LocalConfig.UpdateLocalConfig("autologon", "0");
                        MessageWarningMain _Main = new MessageWarningMain(false, "关机失败,请手动关机!") { Owner = this };
                        _Main.ShowDialog();
                        Environment.Exit(0);
                    }
                    break;
                case MessageResult.Close:       //退出
                    LocalConfig.UpdateLocalConfig("autologon", "0");
                    // Plain exit ends the process at once; Window_Closing doesn't get a chance to
                    // stop the timer, which is why autologon is reset just above.
                    Environment.Exit(0);
                    break;
                case MessageResult.Restart:     //重启
                    try
                    {
                        LocalConfig.UpdateLocalConfig("autologon", "0");
                        // Restarting means launching AutoUpdateEx.exe and exiting. The application
                        // exits whether or not the launch succeeds.
                        System.Diagnostics.Process.Start("AutoUpdateEx.exe");
                        Environment.Exit(0);
                    }
                    catch { Environment.Exit(0); }
                    break;
                default:                        //取消
                    // Any other result, including cancel, leaves the system running.
                    break;
            }
        }

        /// <summary>
        /// 系统定时任务
        /// </summary>
        /// <param name="sender">定时器</param>
        /// <param name="e">事件</param>
        private void PosTaskTimer_Tick(object sender, EventArgs e)
        {
            // Runs every 0.9 s on the UI thread. The clock text is time on the first line and date
            // on the second, taken from LocalConfig.Date_LocalDateTime rather than DateTime.Now.
            txtTime.Text = LocalConfig.Date_LocalDateTime.ToString("HH:mm:ss\nyyyy/MM/dd");
            // The version block is rebuilt every tick, so a channel change made in
            // MobilePayChangeButton_Click shows within one tick.
            tbVersion.Inlines.Clear();
            tbVersion.Inlines.Add("当前通道：" + LocalConfig.MobilePayChannel.GetEnumDesc() + "\r\n");
            tbVersion.Inlines.Add("系统版本：YSv" + System.Windows.Forms.Application.ProductVersion);

            #region  检查状态
            // Both status icons are set each tick from the same LocalConfig.ImageUri_Internet
            // path.
            imgIocalState.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LocalConfig.ImageUri_Internet, UriKind.Relative));
            imgInterState.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(LocalConfig.ImageUri_Internet, UriKind.Relative));
            #endregion

            #region  消息
            // News count = hung orders + online orders + 1 if a software update is pending + 1 if
            // an audit task ID is set. For example, 3 hung, 8 online, an update and no audit give
            // 12, shown as "10+". The badge collapses at zero.
            int _CountNews = LocalConfig.Count_TakeOutOrder + LocalConfig.Count_OnlineOrder
                            + (LocalConfig.IsUpdateSoft ? 1 : 0)+(LocalConfig.ID_AuditTask== 0 ? 0 : 1);
            borNewsCount.Visibility = _CountNews > 0 ? Visibility.Visible : Visibility.Collapsed;
            txtNewsCount.Text = _CountNews == 0 ? "" : _CountNews > 10 ? "10+" : _CountNews.ToString();
            SalesMessage.CheckMessageQueue(GridNews, new PosUserControl.ToDoButton.ToDoButton_Click(ToDoButton_Click));
            #endregion

            // Pulls keyboard focus back to the barcode box on every tick, so scanner input keeps
            // landing there.
            Txtbarcode.Focus();

            #region 检测交易状态：是否正在交易
            // Any row in the list marks a transaction in progress: the idle counter resets,
            // LocalConfig.IsTransaction is set, and the hang/take button shows its hang template.
            // An empty list shows the take template and lets DisplayTime grow.
            if (Grid_CommoditySale.Items != null && Grid_CommoditySale.Items.Count > 0)
            {
                DisplayTime = 0;
                LocalConfig.IsTransaction = true;
                btn_Hong.Template = Resources["Hang"] as ControlTemplate;
            }
            else
            {
                DisplayTime ++;
                LocalConfig.IsTransaction = false;
                btn_Hong.Template = Resources["Take"] as ControlTemplate;
            }
            #endregion

            #region 辅助屏检查
            if (_Auxiliary != null && (DisplayTime == 0 || DisplayTime > 10))//客显待机10秒，辅助屏视频停止
            {
                // The auxiliary player is disposed while a sale is active (DisplayTime 0) and
                // again on each tick once idle for more than 10 ticks. The argument says whether
                // the face panel is showing. OrdinaryMode calls DisposePlayer(false) when the
                // first item of a new sale is scanned.
                _Auxiliary.DisposePlayer(_Auxiliary.gridFaceMain.Visibility == Visibility.Visible);
            }
            #endregion

            if (DisplayTime>10)//待机时间10秒，客显待机时间显示
            {
                // After more than 10 idle ticks, the customer display shows the time as HH.mm.ss,
                // refreshed every tick.
                Display.DisplayData(LocalConfig.Date_LocalDateTime.ToString("HH.mm.ss"), CustomerDispiayType.Clear);
            }

            #region 满意度评价检测
            // Countdown started by PayButton_Click at 10. Each tick subtracts 1, so with no key
            // press the rating is saved as satisfied after about 9 s (10 × 0.9 s) and the rating
            // view on the second screen is closed. A key press in Window_KeyDown ends it sooner.
            if (UserSatisfactionState)
            {
                UserSatisfactionTime--;
                if (UserSatisfactionTime <= 0)
                {
                    UserSatisfactionState = false;
                    PayFlowHelper.SatisfactionSave(UserSatisfactionCode, UserSatisfactionAmount, Satisfaction.满意, DateTime.Now);
                    if (_Auxiliary != null) _Auxiliary.Evaluation("close", false, 0, 0);
                }
            }
            #endregion

            #region 检查挂单
            // Each badge is hidden first and shown again only while its count is positive. Counts
            // above 10 display as "10+", so 11 hung orders show "10+".
            borHong.Visibility = Visibility.Hidden;
            if (LocalConfig.Count_TakeOutOrder > 0)
            {
                borHong.Visibility = Visibility.Visible;
                txtHong.Text = LocalConfig.Count_TakeOutOrder > 10 ? "10+" : LocalConfig.Count_TakeOutOrder.ToString();
            }
            #endregion

            #region 检查在线下单
            borOrdr.Visibility = Visibility.Hidden;
            if (LocalConfig.Count_OnlineOrder > 0)
            {
                borOrdr.Visibility = Visibility.Visible;
                txtOrdr.Text = LocalConfig.Count_OnlineOrder > 10 ? "10+" : LocalConfig.Count_OnlineOrder.ToString();
            }
            #endregion

            #region 人脸识别数据显示
            // Face data is shown only for one service-area code, and only while the auxiliary
            // window holds a detection. Otherwise every face field is cleared on each tick.
            if (_Auxiliary != null && _Auxiliary.FaceDetection != null && LocalConfig.Code_ServerPart == "348888")//定制的人脸授权用户名
            {
                // Gender 1 shows as male and any other value as female; age is printed without
                // decimals (F0). The summary line itself stays hidden.
                txtFace.Text = "性别:" + (_Auxiliary.FaceDetection.Gender == 1 ? "男" : "女") + "　年龄:" + _Auxiliary.FaceDetection.Age.ToString("F0");
                txtFace.Visibility = Visibility.Hidden;
                // The capture panel is filled once per capture: while gridFace is visible it isn't
                // rebuilt. The bitmap is decoded again only after the else branch below has hidden
                // the panel.
                if (_Auxiliary.FaceMemoryStream != null && gridFace.Visibility != Visibility.Visible)
                {
                    // With no student model, the visitor label is shown instead of a name.
                    txtFaceName.Text = _Auxiliary.MemberStudentModel?.Name ?? "游客";
                    txtFaceGender.Text = _Auxiliary.FaceDetection.Gender == 1 ? "男" : "女";
                    txtFaceAge.Text = _Auxiliary.FaceDetection.Age.ToString("F0");
                    System.Drawing.Bitmap _FBitmap = new System.Drawing.Bitmap(_Auxiliary.FaceMemoryStream);
                    imgCapFace.Source = Auxiliary.CreateSourceFromBitmap(_FBitmap);
                    gridFace.Visibility = Visibility.Visible;
                }
            }
            else
            {//清空数据
                // Hides the panels and blanks every field and the image, so data from an earlier
                // customer doesn't linger.
                gridFace.Visibility = Visibility.Hidden;
                txtFace.Visibility = Visibility.Hidden;

                txtFace.Text = "";
                txtFaceName.Text = "";
                txtFaceGender.Text = "";
                txtFaceAge.Text = "";
                imgCapFace.Source = null;
            }
            #endregion

            #region 偶数秒检查
            // Runs in even seconds, which with a 0.9 s tick means about every 2 s, sometimes twice
            // within one second. It restarts the cloud socket client if it is stopped, checks
            // online orders, warns about a stalled print, and blinks the prompt.
            if (DateTime.Now.Second % 2 == 0)
            {
                if (!LocalConfig.CloudSuperSocketClient.ClientRuning)
                {
                    LocalConfig.CloudSuperSocketClient.Start();
                }
                SalesMessage.CheckOnlineOrder(tbPromotion);
                #region 打印任务检查
                if (LocalConfig.Thread_TicketPrint != null && LocalConfig.Thread_TicketPrint.IsAlive)
                {
                    // A print thread still alive more than 10 s after Date_PrintTime was stamped
                    // is reported as a printer problem. The warning is only displayed; the thread
                    // itself is left alone.
                    if ((DateTime.Now - LocalConfig.Date_PrintTime).TotalSeconds > 10)
                    {
                        MessageDisplay(Txtmessge, "当前打印机状态异常将不会打印小票,请检查打印机状态!", "#FE7042");
                    }
                }
                #endregion
                // Only while there is news. One blink fades 1 → 0 over 0.8 s, holds until 1.2 s,
                // then returns to 1 at 2.0 s, about the gap between even-second checks.
                if (_CountNews > 0)
                {//渐变动画
                    System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                    _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.0)));
                    _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.8)));
                    _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(1.2)));
                    _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(2.0)));
                    GridPrompt.BeginAnimation(OpacityProperty, _DoubleAnimation);
                }
            }
            #endregion

            #region 圆整1分钟任务
            // Each scheduled task re-arms itself to now plus its interval once its time has
            // passed. After a long stall it therefore runs once, not once per missed interval.
            if (DateTime.Now > LocalConfig.Date_OneMinutesTask)
            {
                LocalConfig.Date_OneMinutesTask = DateTime.Now.AddMinutes(1);
                SalesMessage.CheckDayEndaccount(this);
            }
            #endregion

            #region 圆整10分钟任务
            if (DateTime.Now > LocalConfig.Date_TenMinutesTask)
            {
                // The 10-minute slot runs the time check and the intelligent-audit check.
                LocalConfig.Date_TenMinutesTask = DateTime.Now.AddMinutes(10);
                CheckTimeAuto.TenMinTick();
                SalesMessage.CheckIntelligentAudit(this);
            }
            #endregion

            #region 圆整30分钟任务
            if (DateTime.Now > LocalConfig.Date_HalfHourTask)
            {
                // This slot's interval is LocalConfig.CheckTimeAutoTick minutes, not a fixed 30.
                // After the update and time checks, a full garbage collection runs: collect, wait
                // for finalizers, then collect again so objects released by finalizers are
                // reclaimed as well.
                LocalConfig.Date_HalfHourTask = DateTime.Now.AddMinutes(LocalConfig.CheckTimeAutoTick);
                SalesMessage.PosSoftUpdate(this);
                CheckTimeAuto.HalfHourTick();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            #endregion
        }
        #endregion

        #region  界面切换消费类2
        /// <summary>
        /// 数量修改或售价修改
        /// </summary>
        /// <param name="ReviseType"></param>
        private void GoodsRevise(string ReviseType)
        {
            // Price change for the selected row. An authority result of 0 lets the logged-in
            // seller act directly. Any other value needs a CommodityPower dialog, and only
            // DialogResult true continues, taking the authorizing user's name.
            string _AuthUser = LocalConfig.Code_SellWorker;
            if (LocalConfig.SellWorkerAuthority(AuthorityType.变价,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)
            {
                var _Power = new CommodityPower(AuthorityType.变价) { Owner = this };
                _Power.ShowDialog();
                if (_Power.DialogResult != true)
                {
                    MessageDisplay(Txtmessge, "抱歉,你没有改价权限!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "抱歉,你没有改价权限!");
                    return;
                }
                _AuthUser = _Power.UserName;
            }
            // The selected row is read through SelectedIndex, so a selection must exist. The
            // Left-key caller checks SelectedIndex != -1 before calling.
            if (Grid_CommoditySale.Items != null && Grid_CommoditySale.Items.Count > 0)
            {
                DataRow _CommodityRow = ((DataRowView)Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex]).Row; //通过选中单元格获取行
                // Rows whose count is 0 are left unchanged.
                if ((decimal)_CommodityRow["count"] != 0)
                {
                    // An empty METERINGMETHOD gives false; otherwise the flag passed to the dialog
                    // is true when the value is 0.
                    bool _IsNotNumber = false;
                    if (!string.IsNullOrWhiteSpace(_CommodityRow["METERINGMETHOD"].ToString()))
                    {
                        _IsNotNumber = (decimal)_CommodityRow["METERINGMETHOD"] == 0;
                    }
                    var _ChoseDetailed = new CommodityChoseDetailed(
                        _CommodityRow["commodity_name"].ToString(), "售价修改",
                        (decimal)_CommodityRow["actualprice"], _CommodityRow["count"].ToString(), _IsNotNumber, true, true)
                    { Owner = this };
                    // The dialog opens with the row's name, current actual price and count.
                    _ChoseDetailed.ShowDialog();
                    if (_ChoseDetailed.DialogResult == true)
                    {
                        // The old price is read before ChangeData rewrites the row. A change such
                        // as 12.00 to 10.00 is then reported to the audit; a change that keeps the
                        // same price writes no audit entry.
                        decimal _OPrice = decimal.Parse(_CommodityRow["actualprice"].ToString());
                        var _Table = ((DataView)Grid_CommoditySale.ItemsSource).Table;
                        SalesCommodity.ChangeData(_ChoseDetailed.Count, _ChoseDetailed.RetailPrice,
                            _CommodityRow, _Table, false);
                        if (_OPrice != _ChoseDetailed.RetailPrice)
                        {
                            AuditAbnormalHelper.RevisionPrice(DateTime.Now);
                        }
                        // Every edit to the sale table is followed by these two calls, so the
                        // labels, customer display and second screen stay in step with the table.
                        RefreshTxtDate(_Table);
                        ChangeAuxaliary(_Table);
                    }
                }
            }
        }

        /// <summary>
        /// 商品打折
        /// </summary>
        private void CommodityDiscount()
        {
            // Percentage discount on the selected row, reached with the Subtract key.
            // Authorization is checked only when the list has rows.
            string _AuthUser = LocalConfig.Code_SellWorker;
            if ((Grid_CommoditySale.Items != null) && (Grid_CommoditySale.Items.Count > 0))
            {
                if (LocalConfig.SellWorkerAuthority(AuthorityType.优惠,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)//有经理权限不弹出授权
                {
                    var _Power = new CommodityPower(AuthorityType.优惠) { Owner = this };
                    _Power.ShowDialog();
                    if (_Power.DialogResult != true)
                    {
                        MessageDisplay(Txtmessge, "抱歉,你没有打折权限!", "#FE7042");
                        SalesMessage.ShowMessage(tbMessage, "抱歉,你没有打折权限!");
                        return;
                    }
                    _AuthUser = _Power.UserName;
                }
                // The Discount dialog in rate mode returns the rate, which goes straight to
                // TableDisCount together with LocalConfig.IsRepeatDiscount. A row-discount audit
                // entry is then written with the current time.
                var _DiscountDetailed = new Discount(UserInputType.折扣)
                { Owner = this };
                _DiscountDetailed.ShowDialog();
                if (_DiscountDetailed.DialogResult == true)
                {
                    // Acts on the selected row; the Subtract key calls this only when
                    // SelectedIndex != -1.
                    DataRow _DiscountRow = ((DataRowView)Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex]).Row; //通过选中单元格获取行
                    SalesCommodity.TableDisCount(_DiscountDetailed.DiscountPrice, _DiscountRow, LocalConfig.IsRepeatDiscount);
                    AuditAbnormalHelper.DiscoutRow(DateTime.Now);
                    RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);
                    ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                }
            }
        }

        /// <summary>
        /// 商品优惠
        /// </summary>
        private void CommoditySmall()
        {
            // Amount reduction on the selected row, converted into a rate for TableDisCount.
            string _AuthUser = LocalConfig.Code_SellWorker;
            if ((Grid_CommoditySale.Items != null) && (Grid_CommoditySale.Items.Count > 0))
            {
                if (LocalConfig.SellWorkerAuthority(AuthorityType.优惠,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)//有经理权限不弹出授权
                {
                    var _Power = new CommodityPower(AuthorityType.优惠) { Owner = this };
                    _Power.ShowDialog();
                    if (_Power.DialogResult != true)
                    {
                        MessageDisplay(Txtmessge, "抱歉,你没有优惠权限!", "#FE7042");
                        SalesMessage.ShowMessage(tbMessage, "抱歉,你没有优惠权限!");
                        return;
                    }
                    _AuthUser = _Power.UserName;
                }
                DataRow _SellRow = ((DataRowView)Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex]).Row; //通过选中单元格获取行
                // Rows that already carry a promotion name or promotion ID are refused, so this
                // handler never puts a manual reduction on a promoted row.
                if (string.IsNullOrWhiteSpace(_SellRow["promotion"].ToString()) && string.IsNullOrWhiteSpace(_SellRow["promotionid"].ToString()))
                {
                    // The dialog opens with the row's undiscounted value, count × retail price.
                    var _DiscountDetailed = new Discount(UserInputType.优惠, (decimal)_SellRow["count"] * (decimal)_SellRow["commodity_retailprice"])
                    { Owner = this };
                    _DiscountDetailed.ShowDialog();
                    if (_DiscountDetailed.DialogResult == true)
                    {
                        // If the reduction exceeds the row's current price and repeat discounts
                        // are allowed, the rate becomes 0. Otherwise rate = (retail − reduction ÷
                        // count) ÷ retail. For example, retail 10.00, count 2 and reduction 4.00
                        // give (10 − 2) ÷ 10 = 0.8. Count and retail price must be non-zero for
                        // the division.
                        decimal _DDPrice = 1;
                        if (((decimal)_SellRow["price"] - _DiscountDetailed.DiscountPrice) < 0 && LocalConfig.IsRepeatDiscount)
                        {
                            _DDPrice = 0;
                        }
                        else
                        {
                            _DDPrice = ((decimal)_SellRow["commodity_retailprice"] - _DiscountDetailed.DiscountPrice / (decimal)_SellRow["count"])
                                 / (decimal)_SellRow["commodity_retailprice"];
                        }
                        // The computed rate is applied like a typed discount, followed by the same
                        // audit entry and refresh as in CommodityDiscount.
                        SalesCommodity.TableDisCount(_DDPrice, _SellRow, LocalConfig.IsRepeatDiscount);
                        AuditAbnormalHelper.DiscoutRow(DateTime.Now);
                        RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);
                        ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                    }
                }
                else
                {
                    MessageDisplay(Txtmessge, "该商品已参加优惠活动，不可重复优惠!", "#FE7042");
                }
            }
        }

        /// <summary>
        /// 修改商品数量
        /// </summary>
        /// <param name="sender">数据表格</param>
        /// <param name="e">事件</param>
        private void GridRow_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Quantity change, reached by double-clicking a row or pressing the Right key. It
            // passes through the same authorization gate as the other edits; the authorizing user
            // isn't kept here, and no audit entry follows the change.
            if ((Grid_CommoditySale.Items != null) && (Grid_CommoditySale.Items.Count > 0))
            {
                if (LocalConfig.SellWorkerAuthority(AuthorityType.改数量,//有经理权限不弹出授权
                        LocalConfig.CashWorkerInfo.ProwerRight) != 0)
                {
                    var _Power = new CommodityPower(AuthorityType.改数量) { Owner = this };
                    _Power.ShowDialog();
                    if (_Power.DialogResult != true)
                    {
                        MessageDisplay(Txtmessge, "抱歉,你没有修改数量权限!", "#FE7042");
                        SalesMessage.ShowMessage(tbMessage, "抱歉,你没有修改数量权限!");
                        return;
                    }
                }
                DataRow _CommodityRow = ((DataRowView)Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex]).Row; //通过选中单元格获取行
                if ((decimal)_CommodityRow["count"] != 0)
                {
                    // The dialog gets the current count with two decimals (3 shows as 3.00) and
                    // the same metering flag as in GoodsRevise, here computed inline.
                    var _ChoseDetailed = new CommodityChoseDetailed
                        (_CommodityRow["commodity_name"].ToString(), "数量修改"
                        , (decimal)_CommodityRow["actualprice"], ((decimal)_CommodityRow["count"]).ToString("F2")
                        , !string.IsNullOrWhiteSpace(_CommodityRow["METERINGMETHOD"].ToString()) && (decimal)_CommodityRow["METERINGMETHOD"] == 0, false, true)
                    { Owner = this };
                    _ChoseDetailed.ShowDialog();
                    if (_ChoseDetailed.DialogResult == true)
                    {
                        var _Table = ((DataView)Grid_CommoditySale.ItemsSource).Table;
                        // ChangeData receives both the new count and the price returned by the
                        // dialog, then totals and the second screen are refreshed.
                        SalesCommodity.ChangeData(_ChoseDetailed.Count, _ChoseDetailed.RetailPrice,
                            _CommodityRow, _Table, false);
                        RefreshTxtDate(_Table);
                        ChangeAuxaliary(_Table);
                    }
                }
            }
        }

        /// <summary>
        /// 重新打印上一笔小票按钮
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void RePrintButton_Click(object sender, RoutedEventArgs e)
        {
            // The authorizing user, or the logged-in seller when no prompt was needed, is handed
            // to CommodityTicket as AuthUser.
            string _AuthUser = LocalConfig.Code_SellWorker;
            if (LocalConfig.SellWorkerAuthority(AuthorityType.小票重打,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)//有经理权限不弹出授权
            {
                var _Power = new CommodityPower(AuthorityType.小票重打) { Owner = this };
                _Power.ShowDialog();
                if (_Power.DialogResult != true)
                {
                    MessageDisplay(Txtmessge, "抱歉,你没有小票重打印权限!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "抱歉,你没有小票重打印权限!");
                    // Collapses the menu on both the refused and the completed path, since this
                    // action is reached from the open-menu key map.
                    LostMune();
                    return;
                }
                _AuthUser = _Power.UserName;
            }
            var _Ticket = new CommodityTicket { AuthUser = _AuthUser, Owner = this };
            _Ticket.ShowDialog();
            LostMune();
        }

        /// <summary>
        /// 清空商品列表
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the whole list. Only an authority result of -1 brings up the CommodityPower
            // prompt here, while most handlers prompt on any non-zero result.
            if ((Grid_CommoditySale.Items != null) && (Grid_CommoditySale.Items.Count > 0))
            {
                if (LocalConfig.SellWorkerAuthority(AuthorityType.总清,
                    LocalConfig.CashWorkerInfo.ProwerRight) == -1)//总清不可放开（太危险）
                {
                    var _Power = new CommodityPower(AuthorityType.总清) { Owner = this };
                    _Power.ShowDialog();
                    if (_Power.DialogResult != true)
                    {
                        SalesMessage.ShowMessage(tbMessage, "您没有整单清除权限，请联系管理员!");
                        return;
                    }
                }
                // A copy is audited because InitializationDisplay clears the bound table below.
                // Each row becomes an audit record numbered from 1, all sharing one time.
                var _Table = ((DataView)Grid_CommoditySale.ItemsSource).Table.Copy();
                DateTime _Date = DateTime.Now;
                List<AbnormalCommodityModel> _AbnormalCommodities = new List<AbnormalCommodityModel>();
                for (int i = 0; i < _Table.Rows.Count; i++)
                {
                    AbnormalCommodityModel _AbnormalCommodity = new AbnormalCommodityModel
                    {
                        CommodityCode = _Table.Rows[i]["commodity_code"].ToString(),
                        CommodityBarCode = _Table.Rows[i]["commodity_barcode"].ToString(),
                        CommodityName = _Table.Rows[i]["commodity_name"].ToString(),
                        CommodityCount = Convert.ToDecimal(_Table.Rows[i]["count"]),
                        CommodityPrice = Convert.ToDecimal(_Table.Rows[i]["commodity_retailprice"]),
                        DiscountPrice = Convert.ToDecimal(_Table.Rows[i]["discount_rate"]),
                        TotalAmount = Convert.ToDecimal(_Table.Rows[i]["price"]),
                        SerialRowNum = i + 1,
                        OperateTime = _Date
                    };
                    _AbnormalCommodities.Add(_AbnormalCommodity);
                }
                // Totals for the audit are sums over the records. For example, counts 2 and 1
                // priced 10.00 and 5.00 give count 3 and amount 15.00, passed to both audit calls.
                decimal _Count = _AbnormalCommodities.Sum(p => p.CommodityCount);
                decimal _Amount = _AbnormalCommodities.Sum(p => p.TotalAmount);
                AuditAbnormalHelper.ProdectDeleteAll(_Date, _Count, _Amount, _AbnormalCommodities);
                AuditAbnormalHelper.AbnormalSale(_Date, _Count, _Amount);

                // Resets the list, labels and member state. The now-empty table is then sent to
                // the second screen, and 0.00 to the customer display.
                InitializationDisplay();
                MessageDisplay(Txtmessge, "已清空商品列表!", "#FE7042");
                Txtbarcode.Focus();
                Txtbarcode.SelectAll();
                if (_Auxiliary != null)
                {
                    _Auxiliary.FaceTimerStop();
                }
                ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                Display.DisplayData("0.00", CustomerDispiayType.Total);
            }
        }

        /// <summary>
        ///打折
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void DiscountButton_Click(object sender, RoutedEventArgs e)
        {
            // Whole-bill discount (F9), refused while the list is empty.
            if (Grid_CommoditySale.ItemsSource == null||Grid_CommoditySale.Items.Count == 0)
            {
                MessageDisplay(Txtmessge, "请先添加商品再打折!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "请先添加商品再打折!!");
                return;
            }
            string _AuthUser = LocalConfig.Code_SellWorker;
            if (LocalConfig.SellWorkerAuthority(AuthorityType.优惠,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)//有经理权限不弹出授权
            {
                var _Power = new CommodityPower(AuthorityType.优惠) { Owner = this };
                _Power.ShowDialog();
                if (_Power.DialogResult != true)
                {
                    MessageDisplay(Txtmessge, "抱歉,你没有打折权限!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "抱歉,你没有打折权限!");
                    return;
                }
                _AuthUser = _Power.UserName;
            }
            // The choice dialog decides whether the next Discount dialog asks for a rate or an
            // amount. Its DiscountType is read with .Value, so the dialog must set it before it
            // closes.
            var _DiscountDetailed = new TouchCashier.ChildWindow.UserWindow.DiscountTypeChoice { Owner = this };
            _DiscountDetailed.ShowDialog();

            // Bill total is the sum of the price column, taken before the discount is added.
            var _SumAmount = decimal.Parse(((DataView)Grid_CommoditySale.ItemsSource).Table.Compute("Sum(price)", "").ToString());
            var _Discount = new Discount(_DiscountDetailed.DiscountType.Value, _SumAmount)
            { Owner = this };

            _Discount.ShowDialog();
            if (_Discount.DialogResult == true)
            {
                var _Amount = _Discount.DiscountPrice;
                // A rate becomes an amount as (1 − rate) × total; for example, rate 0.9 on 200.00
                // gives 20.00. The amount goes to CouponAdd under a fixed coupon name, and a
                // whole-bill audit entry follows.
                if (_DiscountDetailed.DiscountType.Value == UserInputType.折扣)
                {
                    _Amount = (1 - _Amount) * _SumAmount;
                }
                SalesCommodity.CouponAdd(((DataView)Grid_CommoditySale.ItemsSource).Table, _Amount, "销售优惠");
                AuditAbnormalHelper.DiscoutAll(DateTime.Now);
                RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);
                ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
            }
        }


        /// <summary>
        /// 退单(未退款卡项后台退换)
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void RefundButton_Click(object sender, RoutedEventArgs e)
        {

            // Refund (F2). The refund window supplies the returned rows, total and codes;
            // cancelling it ends here with nothing recorded or reset.
            string _AuthUser = LocalConfig.Code_SellWorker;

            if (LocalConfig.SellWorkerAuthority(AuthorityType.退货,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)//有经理权限不弹出授权
            {
                var _Power = new CommodityPower(AuthorityType.退货) { Owner = this };
                _Power.ShowDialog();
                if (_Power.DialogResult != true)
                {
                    MessageDisplay(Txtmessge, "抱歉,你没有退货权限!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "抱歉,你没有退货权限!");
                    return;
                }
                _AuthUser = _Power.UserName;
            }
            PayAmountModel _PayAmount = new PayAmountModel();
            DataTable _Table = new DataTable();
            decimal _CountTotal = 0, _TotalAmount = 0, _DiscountPrice = 0;
            string _StrMoveOrderCode = "", _StrMoveSerialNum = "", _StrMoveCode = "";
            DateTime _Date = DateTime.Now;
            var _RefundWindow = new CashRegisterState(_PayAmount) { Owner = this };
            _RefundWindow.ShowDialog();
            if (_RefundWindow.DialogResult == true)
            {
                _Table = _RefundWindow.TableRefundCommodity;
                _TotalAmount = _RefundWindow.RefundTotalAmount;
                // Count and discount totals come from the COUNT and DISCOUNT_RATE sums of the
                // refund table. Compute gives DBNull for an empty table, which the decimal cast
                // can't take, so the window must return at least one row.
                _CountTotal = (decimal)_RefundWindow.TableRefundCommodity.Compute("SUM(COUNT)", "");
                _DiscountPrice = (decimal)_RefundWindow.TableRefundCommodity.Compute("SUM(DISCOUNT_RATE)", "");
                _StrMoveOrderCode = _RefundWindow.RefundSellMasterCode;
                _StrMoveSerialNum = _RefundWindow.ResultTradeNo;
                _StrMoveCode = _RefundWindow.SerialNum;
                _Date = _RefundWindow.MobilePayDate;
            }
            else
            {
                MessageDisplay(Txtmessge, "退款已取消!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "退款已取消!");
                return;
            }
            #region 生成销售流水

            // Two codes are made: the ticket code for the receipt, and a sell-master code built as
            // service area + shop + machine code padded to 4 digits + refund time as
            // yyyyMMddHHmmss. Machine "7" becomes "0007".
            string _StrTicketCode = LocalConfig.GetTicketCode();//防重复SellMasterCode
            string _StrSellMasterCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') +
                                           _Date.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            //记录销售主表类型
            _PayAmount.SellMasterType = SellMasterType.销售退货;

            // Saves the refund as a sale record of the refund type. The refund time fills both
            // date parameters, and the window's trade number and serial number fill the two trade
            // fields.
            if (PayFlowHelper.GetCashierData(_Table, _StrTicketCode, _TotalAmount, _PayAmount,
                _Date, _DiscountPrice, _CountTotal, _StrSellMasterCode, _Date, _StrMoveSerialNum, _StrMoveCode))
            {
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", "【" + _StrMoveOrderCode + "】退款流水保存成功。");
                if (!string.IsNullOrWhiteSpace(_StrMoveOrderCode))
                {
                    // Only a refund with a mobile order code updates that mobile-pay record and
                    // removes its pending sale.
                    PayMobileHelper.UpdateMobilePay(_StrMoveOrderCode, 1, 100, _StrMoveSerialNum, "", "");
                    PayMobileHelper.DeleteMobilePaySell(_StrMoveOrderCode);
                }
                string _RealSellMasterCode = _StrTicketCode;
                #region 退款审计
                // Audit remark records the authorizing user's code and name and the original
                // serial number.
                string _Remark = "授权工号：[" + _AuthUser + "]" + LocalConfig.QueryCashWorker(_AuthUser).SellWorkerName
                                + "；原交易单号：" + _StrMoveCode;
                // The audit uses the mobile order code when there is one, else the sell-master
                // code.
                AuditAbnormalHelper.RefundSale(_Date, string.IsNullOrWhiteSpace(_StrMoveOrderCode) ? _StrSellMasterCode : _StrMoveOrderCode, _StrTicketCode, _CountTotal, _TotalAmount, _Remark);
                #endregion

                #region 打印小票
                // Receipt printing shares the single Thread_TicketPrint slot with cash-drawer
                // opening. While that thread is still running, no receipt is printed for this
                // refund. The start time feeds the 10-second stall check in PosTaskTimer_Tick.
                if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
                {
                    var _TempTable = _Table.Copy();
                    LocalConfig.Thread_TicketPrint = new System.Threading.Thread(() => ReportPrint.PrintTicke(_StrSellMasterCode)) { IsBackground = true };
                    LocalConfig.Date_PrintTime = DateTime.Now;
                    LocalConfig.Thread_TicketPrint.Start();
                    System.Threading.Thread.Sleep(100);
                }
                #endregion

                // Member points are adjusted with the refund total when a member code is set.
                if (!string.IsNullOrWhiteSpace(LocalConfig.MemberCode))
                {
                    PayMemberHelper.UpdateMemberPoints(LocalConfig.MemberCode, _TotalAmount, LocalConfig.Member.DiscountAmount);
                }

                MessageDisplay(Txtmessge, "退款成功,谢谢惠顾!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "退款成功,谢谢惠顾!");
            }
            else
            {
                MessageDisplay(Txtmessge, "退款流水插入失败,退款已取消!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "退款流水插入失败,退款已取消!");
            }
            #endregion
            // Runs after success and failure alike, so a failed save still clears the list and the
            // member state.
            InitializationDisplay();
        }

        /// <summary>
        /// 挂单或取单操作
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void TakeOutOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // One button with two meanings, decided by the list. With rows, it hangs the current
            // sale and clears the screen only if the save succeeded. With no rows, it takes a hung
            // sale back into the bound table.
            if (Grid_CommoditySale.Items.Count != 0)
            {
                //挂单
                bool _IsSave = SalesCommodity.TakeInOrder(this, tbMessage,
                    ((DataView)Grid_CommoditySale.ItemsSource).Table);
                if (_IsSave) InitializationDisplay();
            }
            else
            {
                //取单
                bool _IsSave = SalesCommodity.TakeOutOrder(this, tbMessage,
                    ((DataView)Grid_CommoditySale.ItemsSource).Table);
                if (_IsSave)
                {
                    // After taking an order back, totals and the second screen are refreshed and
                    // the last row is scrolled to and selected.
                    RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);
                    ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                    //取单成功，滚动列表
                    Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.Items[Grid_CommoditySale.Items.Count - 1]);
                    Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[Grid_CommoditySale.Items.Count - 1];
                }
            }
            // The menu is collapsed whichever way the action went.
            LostMune();
        }

        /// <summary>
        /// 删除当前选中行
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void DeleteRowButton_Click(object sender, RoutedEventArgs e)
        {
            // Single-row delete, reached with the Delete key. As with clearing the list, only an
            // authority result of -1 asks for authorization.
            LostMune();
            if (LocalConfig.SellWorkerAuthority(AuthorityType.行清,//控制单行清除权限
                    LocalConfig.CashWorkerInfo.ProwerRight) == -1)//行清可放开（没有那么危险）
            {
                var _Power = new CommodityPower(AuthorityType.行清) { Owner = this };
                _Power.ShowDialog();
                if (_Power.DialogResult != true)
                {
                    //没有行清权限
                    SalesMessage.ShowMessage(tbMessage, "您没有单行清除权限，请联系管理员!");
                    return;
                }
            }
            if ((Grid_CommoditySale != null) && Grid_CommoditySale.Items.Count > 0 && Grid_CommoditySale.SelectedIndex > -1)
            {
                // The index is kept so the selection can return to the same position after the row
                // is gone.
                int _IntCorrectRow = Grid_CommoditySale.SelectedIndex;
                DataRowView _DBRV = Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex] as DataRowView;
                DataRow _CommodityRow = _DBRV.Row; //通过选中单元格获取行
                // A delete made more than 5 minutes after PosControl.ProductAdditionTime sets
                // PosControl.IsProductOutTime. MinValue means no time was recorded, and the check
                // is skipped.
                if (PosControl.ProductAdditionTime != DateTime.MinValue && PosControl.ProductAdditionTime.AddMinutes(5) < DateTime.Now)
                { PosControl.IsProductOutTime = true; }

                #region 生成异常商品对象
                // Audit record for the removed row, numbered 1 because a single row is deleted.
                AbnormalCommodityModel _AbnormalCommodity = new AbnormalCommodityModel
                {
                    CommodityCode = _CommodityRow["commodity_code"].ToString(),
                    CommodityBarCode = _CommodityRow["commodity_barcode"].ToString(),
                    CommodityName = _CommodityRow["commodity_name"].ToString(),
                    CommodityCount = Convert.ToDecimal(_CommodityRow["count"]),
                    CommodityPrice = Convert.ToDecimal(_CommodityRow["commodity_retailprice"]),
                    DiscountPrice = Convert.ToDecimal(_CommodityRow["discount_rate"]),
                    TotalAmount = Convert.ToDecimal(_CommodityRow["price"]),
                    SerialRowNum = 1,
                    OperateTime = DateTime.Now
                };
                #endregion
                AuditAbnormalHelper.ProdectDeleteRow(_AbnormalCommodity);  //插入异常表
                AuditAbnormalHelper.AbnormalSale(_AbnormalCommodity.OperateTime, _AbnormalCommodity.CommodityCount, _AbnormalCommodity.TotalAmount);

                // The row is removed from the bound table, so the grid's Items reflect the removal
                // in the checks below.
                SalesCommodity.TableRemove(_CommodityRow, ((DataView)Grid_CommoditySale.ItemsSource).Table);
                // Totals are refreshed only while rows remain: RefreshTxtDate parses the column
                // sums, and an empty table's sum is DBNull. Deleting the last row runs the full
                // reset instead, which also clears member state.
                if (Grid_CommoditySale.Items.Count > 0)
                {
                    RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);
                }
                else
                {
                    InitializationDisplay();
                    Display.DisplayData("0.00", CustomerDispiayType.Total);
                }
                MessageDisplay(Txtmessge, "删除成功!", "#FE7042");
                Txtbarcode.Focus();
                Txtbarcode.SelectAll();
                ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                if (Grid_CommoditySale.Items.Count > 0)
                {
                    // Selection returns to the old index if it still exists, otherwise to the new
                    // last row. For example, deleting index 4 of 5 rows leaves 4 rows, so index 3
                    // is selected.
                    if (Grid_CommoditySale.Items.Count > _IntCorrectRow)
                    {
                        Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[_IntCorrectRow];
                        Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.SelectedItem);
                    }
                    else
                    {
                        Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[Grid_CommoditySale.Items.Count - 1];
                        Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// 开钱箱按钮
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void OpenBoxButton_Click(object sender, RoutedEventArgs e)
        {
            // Opening the cash drawer involves two separate checks. A non-zero drawer authority
            // result asks for authorization, and a drawer-password result of 0 also asks for the
            // drawer password.
            string _AuthUser = LocalConfig.Code_SellWorker;

            if (LocalConfig.SellWorkerAuthority(AuthorityType.钱箱,
                    LocalConfig.CashWorkerInfo.ProwerRight) != 0)//需要授权
            {
                var _Power = new CommodityPower(AuthorityType.钱箱) { Owner = this };
                _Power.ShowDialog();
                if (_Power.DialogResult != true)
                {
                    MessageDisplay(Txtmessge, "抱歉,您没有开钱箱的权限!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "抱歉,您没有开钱箱的权限!");
                    return;
                }
                _AuthUser = _Power.UserName;
            }
            if (LocalConfig.SellWorkerAuthority(AuthorityType.钱箱密码,//使用密码开钱箱
                   LocalConfig.CashWorkerInfo.ProwerRight) == 0)
            {
                // Cancelling the password dialog stops the drawer from opening, and no audit entry
                // is written.
                var _OpenCashbox = new OpenCashbox { Owner = this };
                _OpenCashbox.ShowDialog();
                if (_OpenCashbox.DialogResult != true)
                {
                    return;
                }
            }
            // The drawer is opened on the print-thread slot, so it is skipped while a receipt is
            // still printing. The no-sale drawer audit entry is written either way.
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
            {
                LocalConfig.Thread_TicketPrint = new System.Threading.Thread(() => PrintDeviceHelper.LptOpenBox()) { IsBackground = true };
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.Start();
                System.Threading.Thread.Sleep(100);
            }
            AuditAbnormalHelper.NoSaleOpenBox(DateTime.Now);
        }

        /// <summary>
        ///移动支付查询
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void MobilePayQueryButton_Click(object sender, RoutedEventArgs e)
        {
            // The query window's end date is the later of the personal sales start and today at
            // midnight.
            DateTime _EndDate = LocalConfig.Date_PersonsellStart;
            if (_EndDate < DateTime.Today)
            {
                _EndDate = DateTime.Today;
            }
            var _Move = new MobilePayQuery(_EndDate) { Owner = this };
            _Move.ShowDialog();
        }

        /// <summary>
        ///在线下单查询
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void OnlineOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens only when online ordering is enabled; otherwise a message explains why.
            if (LocalConfig.IsOnlineOrder)
            {
                var _OnlineOrder = new OnlineOrder { Owner = this };
                _OnlineOrder.ShowDialog();
            }
            else
            {
                SalesMessage.ShowMessage(tbMessage, "当前门店未开通在线下单功能\n请联系系统管理员");
            }
        }

        /// <summary>
        ///促销活动查询
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void SalePromotionQueryButton_Click(object sender, RoutedEventArgs e)
        {
            var _Promotion = new SalesPromotionInfo { Owner = this };
            _Promotion.ShowDialog();
        }

        /// <summary>
        /// 进入会员界面按钮
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void MemberButton_Click(object sender, RoutedEventArgs e)
        {
            // A disabled button, also reached by F12, does nothing. A member already set on
            // LocalConfig is reported and kept.
            if (((Button)sender).IsEnabled)
            {
                if (LocalConfig.Member != null && !string.IsNullOrWhiteSpace(LocalConfig.Member.MemberID))
                {
                    //当前存在会员信息
                    SalesMessage.ShowMessage(tbMessage, "已使用会员卡。");
                }
                else
                {
                    var _Member = new Discount(UserInputType.会员卡)
                    { Owner = this };
                    _Member.ShowDialog();
                    if (_Member.DialogResult == true)
                    {
                        // Code, name and member details are stored on LocalConfig.
                        // InitializationDisplay clears them when the sale ends.
                        LocalConfig.MemberCode = _Member.MembershipID;
                        LocalConfig.MemberName = _Member.MembershipName;
                        LocalConfig.Member = _Member.MemberInfo;
                        // With member pricing on, rows already in the list are repriced for the
                        // member. Later scans pick member pricing up through IsMember in
                        // OrdinaryMode.
                        if (LocalConfig.IsMemberPrice && Grid_CommoditySale.Items.Count > 0)
                        {
                            SalesCommodity.MemberChange(((DataView)Grid_CommoditySale.ItemsSource).Table, LocalConfig.Member);
                            RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);
                            ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                        }
                        MessageDisplay(Txtmessge, "会员：" + LocalConfig.MemberName, "#FE7042");
                    }
                }
            }
        }

        /// <summary>
        /// 设置通知栏消息
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            // Toggles the news panel by its opacity. When visible, it fades out over 0.1 s and is
            // hidden.
            if (borGridNews.Opacity != 0)//收起
            {
                System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(borGridNews.Opacity, TimeSpan.FromSeconds(0)));
                _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.1)));
                borGridNews.BeginAnimation(OpacityProperty, _DoubleAnimation);
                borGridNews.Visibility = Visibility.Hidden;
            }
            else
            {//打开
                if (borNewsCount.Visibility == Visibility.Visible)//有消息      
                {
                    if (GridNews.Children.Count > 1)//多条消息
                    {
                        System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                        _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(borGridNews.Opacity, TimeSpan.FromSeconds(0)));
                        _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.1)));
                        borGridNews.Visibility = Visibility.Visible;
                        borGridNews.BeginAnimation(OpacityProperty, _DoubleAnimation);
                    }
                    else if (GridNews.Children.Count == 1)//单条消息
                    {
                        ToDoButton_Click((PosUserControl.ToDoButton)GridNews.Children[0], null);
                    }
                }
            }
        }
        /// <summary>
        /// 快捷消息事件处理
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void ToDoButton_Click(object sender, RoutedEventArgs e)
        {
            // Entries are told apart by control Name; names other than these four are ignored.
            string _Name = ((PosUserControl.ToDoButton)sender).Name;
            switch (_Name)
            {
                case "TakeOut"://取挂单
                    TakeOutOrderButton_Click(btn_Hong, null);
                    break;
                case "OnlineOrder"://在线下单
                    OnlineOrderButton_Click(btn_order, null);
                    break;
                case "PosUpdate"://系统升级
                    SalesMessage.PosSoftUpdate(this);
                    break;
                case "AuditTask"://异常审计
                    SalesMessage.CheckIntelligentAudit(this);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 打开功能菜单
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            Version _CSVersion = System.Windows.Application.ResourceAssembly.GetName().Version;
            Version _SVersion = System.Windows.Application.ResourceAssembly.GetName().Version;
            if (!string.IsNullOrWhiteSpace(LocalConfig.Version_ServerSoft))
            {
                _SVersion = new Version(LocalConfig.Version_ServerSoft);
            }
            if (_CSVersion.Major == _SVersion.Major && _CSVersion.Minor == _SVersion.Minor && _CSVersion.Build == _SVersion.Build)
            {
                CommodityMenu _Menu = new CommodityMenu(Grid_CommoditySale.Items.Count, false) { Owner = this };
                _Menu.ShowDialog();
                // A true result from the menu goes to the hang/take handler with no sender.
                if (_Menu.DialogResult == true)
                {
                    TakeOutOrderButton_Click(null, null);
                }
                Txtbarcode.Focus();
                Txtbarcode.SelectAll();
                LostMune();
            }
            else
            {
                // On a version mismatch the user is told, AutoUpdateEx.exe is started, and the
                // application exits even if starting it fails.
                MessageWarningMain _Main = new MessageWarningMain(false, "服务器有新版本:YSv" + LocalConfig.Version_ServerSoft + "发布\r\n请点击确认进行系统更新后继续操作。") { Owner = this };
                _Main.ShowDialog();
                try
                {
                    System.Diagnostics.Process.Start("AutoUpdateEx.exe");
                    Environment.Exit(0);
                }
                catch (Exception)
                {
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        ///重载总数据按钮
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void DataTransButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one download runs at a time, tracked by LocalConfig.Thread_DataTrans. The work
            // runs on a background thread, so the loading indicator and messages are posted to the
            // UI thread through Dispatcher.BeginInvoke.
            if (LocalConfig.Thread_DataTrans == null || !LocalConfig.Thread_DataTrans.IsAlive)
            {
                LocalConfig.Thread_DataTrans = new System.Threading.Thread(() =>
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                LoadDown.Visibility = Visibility.Visible;
                                TxtDown.Visibility = Visibility.Visible;
                                SalesMessage.ShowMessage(tbMessage, "正在更新商品信息，请稍候......");
                            }));

                    #region 记录日志
                    // Commodities, commodity types and user types are requested with
                    // DateTime.MinValue, and promotions with the current time. An exception skips
                    // the remaining downloads, but the log text gathered so far is still written
                    // and the indicator is still hidden.
                    string _Message = "用户手动下载商品信息。\r\n";
                    try
                    {
                        #region 下载商品、商品分类、商品用户分类、促销活动
                        CloudTransfer.IssueCommodityInfoToMachine(DateTime.MinValue, true, ref _Message);
                        CloudTransfer.IssueCommodityTypeToMachine(DateTime.MinValue, ref _Message);
                        CloudTransfer.IssueCommodityUserTypeToMachine(DateTime.MinValue, ref _Message);
                        CloudTransfer.IssuePromotionToMachine(DateTime.Now, ref _Message);
                        #endregion

                    }
                    catch { }
                    LoggerHelper.WriteLogger(_Message);
                    #endregion
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new System.Threading.ThreadStart(() =>
                            {
                                LoadDown.Visibility = Visibility.Hidden;
                                TxtDown.Visibility = Visibility.Hidden;
                                SalesMessage.ShowMessage(tbMessage, "商品信息更新完成。");
                            }));
                })
                { IsBackground = true };
                LocalConfig.Thread_DataTrans.Start();
            }
        }

        /// <summary>
        ///移动支付通道切换
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void MobilePayChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // OperatorsName is null when nothing was chosen. Only a different channel is applied,
            // and the switch is logged with the old and new channel names.
            if (((Button)sender).IsEnabled)
            {
                MobileOperatorsChange change = new MobileOperatorsChange { Owner = this };
                change.ShowDialog();
                if (change.OperatorsName != null && change.OperatorsName != LocalConfig.MobilePayChannel)
                {
                    LoggerHelper.WriteLogger("用户：" + LocalConfig.CashWorkerInfo.SellWorkerName
                        + "将移动支付通道从【" + LocalConfig.MobilePayChannel.GetEnumDesc() + "】切换到了【" + change.OperatorsName.GetEnumDesc() + " 】");
                    LocalConfig.MobilePayChannel = change.OperatorsName.Value;
                    SalesMessage.ShowMessage(tbMessage, "移动支付通道已切换!\n当前移动支付通道：" + LocalConfig.MobilePayChannel.GetEnumDesc());
                }
            }
            // The menu is collapsed whether or not the channel changed.
            LostMune();
        }

        /// <summary>
        ///离线二维码扫码支付备用按钮
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void OfflinePayButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles offline QR-code payment. Turning it on requires the merchant list to contain
            // that QR operator; otherwise the flag stays off and the refusal is logged.
            if (((Button)sender).IsEnabled)
            {
                if (!LocalConfig.IsQRCodePay)
                {
                    if (LocalConfig.MobilePayMerchantList != null && LocalConfig.MobilePayMerchantList.ContainsKey(MobilePayOperators.剑标二维码))//检查是否配置离线二维码通道
                    {
                        LocalConfig.IsQRCodePay = true;
                        ((Button)sender).Template = Resources["OpenMenuF8"] as ControlTemplate;
                        MessageDisplay(Txtmessge, "二维码扫码支付已开启!", "#FE7042");
                        SalesMessage.ShowMessage(tbMessage, "二维码扫码支付已开启!");
                        // The log text is built after the flag changes, so it records the new
                        // state. It goes to the general log and to the day's mobile-payment log.
                        string _Message = "用户：" + LocalConfig.CashWorkerInfo.SellWorkerName + "【" + (LocalConfig.IsQRCodePay ? "打开" : "关闭") + "】了离线二维码支付功能";
                        LoggerHelper.WriteLogger(_Message);
                        LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", _Message);
                    }
                    else
                    {
                        LocalConfig.IsQRCodePay = false;
                        ((Button)sender).Template = Resources["CloseMenuF8"] as ControlTemplate;
                        MessageDisplay(Txtmessge, "二维码支付授权码未配置,不能使用离线扫码支付!", "#FE7042");
                        SalesMessage.ShowMessage(tbMessage, "二维码支付授权码未配置,\n不能使用离线扫码支付!");
                        string _Message = "用户：" + LocalConfig.CashWorkerInfo.SellWorkerName + "【打开】离线二维码支付功能失败。原因：未配置客无忧通道，不能使用离线扫码支付！";
                        LoggerHelper.WriteLogger(_Message);
                        LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", _Message);
                    }
                }
                else
                {
                    LocalConfig.IsQRCodePay = false;
                    ((Button)sender).Template = Resources["CloseMenuF8"] as ControlTemplate;
                    MessageDisplay(Txtmessge, "二维码扫码支付已关闭!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "二维码扫码支付已关闭!");
                    string _Message = "用户：" + LocalConfig.CashWorkerInfo.SellWorkerName + "【" + (LocalConfig.IsQRCodePay ? "打开" : "关闭") + "】了离线二维码支付功能";
                    LoggerHelper.WriteLogger(_Message);
                    LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", _Message);
                }
            }
            else
            {
                // The button is disabled on single-screen machines, so the F8 menu key lands here
                // and reports that there is no second screen.
                MessageDisplay(Txtmessge, "当前设备无副屏显示，二维码扫码支付不可用!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "当前设备无副屏显示，二维码扫码支付不可用！");
            }
            LostMune();
        }

        /// <summary>
        ///用户配置信息
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void UserConfigButton_Click(object sender, RoutedEventArgs e)
        {
            TouchCashier.Parameter.UserParameterConfig _UserParameterConfig = new Parameter.UserParameterConfig { Owner = this };
            _UserParameterConfig.ShowDialog();
        }

        /// <summary>
        ///展开/收起功能菜单
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void SystemMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens or closes the function menu by animating width and height together over 0.1 s,
            // between 0 and the limits set in Window_Loaded. GridMenu.Height returns the animated
            // value, so a non-zero height means the menu is open.
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleWidth = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleHeight = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
            if (GridMenu.Height != 0)
            {
                _DoubleWidth.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(GridMenu.MaxWidth, TimeSpan.FromSeconds(0.0)));
                _DoubleWidth.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.1)));
                _DoubleHeight.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(GridMenu.MaxHeight, TimeSpan.FromSeconds(0.0)));
                _DoubleHeight.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.1)));
            }
            else
            {
                _DoubleWidth.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.0)));
                _DoubleWidth.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(GridMenu.MaxWidth, TimeSpan.FromSeconds(0.1)));
                _DoubleHeight.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.0)));
                _DoubleHeight.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(GridMenu.MaxHeight, TimeSpan.FromSeconds(0.1)));
            }
            GridMenu.BeginAnimation(WidthProperty, _DoubleWidth);
            GridMenu.BeginAnimation(HeightProperty, _DoubleHeight);
            // Focus returns to the barcode box, so scanning continues while the menu is shown.
            Txtbarcode.Focus();
            Txtbarcode.SelectAll();
        }
        #endregion

        #region  界面公共方法
        /// <summary>
        /// 点击窗体收起菜单
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">事件</param>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LostMune();
        }

        /// <summary>
        /// 收起右键菜单和消息通知栏
        /// </summary>
        private void LostMune()
        {
            // Closes the function menu by animating only its height to 0 over 0.2 s, and fades the
            // news panel out over 0.1 s. Both checks make it harmless to call when nothing is
            // open, as many handlers do when they finish.
            if (GridMenu.Height != 0)//收起
            {
                System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleHeight = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                _DoubleHeight.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(GridMenu.Height, TimeSpan.FromSeconds(0)));
                _DoubleHeight.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.2)));
                GridMenu.BeginAnimation(HeightProperty, _DoubleHeight);
            }

            if (borGridNews.Opacity != 0)//收起
            {
                System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(borGridNews.Opacity, TimeSpan.FromSeconds(0)));
                _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.1)));
                borGridNews.BeginAnimation(OpacityProperty, _DoubleAnimation);
            }
        }

        /// <summary>
        /// 消息显示提示
        /// </summary>
        /// <param name="textBlock">文本控件</param>
        /// <param name="messageString">消息字符</param>
        /// <param name="colorString">颜色</param>
        private void MessageDisplay(System.Windows.Controls.TextBlock textBlock,
                  string messageString, string colorString)
        {
            // The update is queued on the TextBlock's dispatcher, so it can be called from any
            // thread, but it takes effect after the current handler returns. colorString must be
            // text ColorConverter accepts, such as "#FE7042".
            textBlock.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Threading.ThreadStart(() =>
            {
                textBlock.Text = messageString;
                textBlock.Foreground = new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorString));
            }));
        }

        /// <summary>
        /// 点击消息栏隐藏消息提示
        /// </summary>
        /// <param name="sender">窗体界面</param>
        /// <param name="e">事件</param>
        private void GridMessage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A running animation overrides a locally set Opacity, so each message's animation is
            // removed first; only then does setting Opacity to 0 take effect.
            if (tbMessage.Visibility == Visibility.Visible)
            {
                tbMessage.BeginAnimation(OpacityProperty, null);
                tbMessage.Visibility = Visibility.Hidden;
                tbMessage.Opacity = 0;
            }
            if (tbPromotion.Visibility == Visibility.Visible)
            {
                tbPromotion.BeginAnimation(OpacityProperty, null);
                tbPromotion.Visibility = Visibility.Hidden;
                tbPromotion.Opacity = 0;
            }
        }

        /// <summary>
        /// 隐藏/显示 消息提示条
        /// </summary>
        private void MessageOpacity()
        {
            // Queued at ApplicationIdle. With the news panel closed and a news count showing, the
            // prompt blinks 1 → 0 → 1 over one second if visible, or fades in over 0.5 s if at 0.
            GridPrompt.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
            new System.Threading.ThreadStart(() =>
            {
                if (borGridNews.Opacity == 0)
                {
                    if (!string.IsNullOrWhiteSpace(txtNewsCount.Text))//统计图标不为空，循环心跳
                    {
                        if (GridPrompt.Opacity != 0)
                        {
                            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                            _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.0)));
                            _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.5)));
                            _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(1.0)));
                            GridPrompt.BeginAnimation(OpacityProperty, _DoubleAnimation);
                        }
                        else
                        {
                            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                            _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.0)));
                            _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.5)));
                            GridPrompt.BeginAnimation(OpacityProperty, _DoubleAnimation);
                        }
                    }
                    else if (GridPrompt.Opacity == 0)//缺少透明度
                    {
                        System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                        _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.0)));
                        _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.5)));
                        GridPrompt.BeginAnimation(OpacityProperty, _DoubleAnimation);
                    }
                }
                else
                {
                    if (GridPrompt.Opacity != 1)//缺少透明度
                    {
                        System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                        _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.0)));
                        _DoubleAnimation.KeyFrames.Add(new System.Windows.Media.Animation.SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.0)));
                        GridPrompt.BeginAnimation(OpacityProperty, _DoubleAnimation);
                    }
                }
            }));
        }

        /// <summary>
        /// 关闭窗口事件，停止定时任务
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">事件</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears autologon like the exit paths in CloseButton_Click, and stops the timer so no
            // further ticks run after the window closes.
            LocalConfig.UpdateLocalConfig("autologon", "0");
            if (Timer_PosTask != null)
                Timer_PosTask.Stop();
        }
        #endregion

        #region 快捷键事件

        /// <summary>
        /// 窗体快捷键
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">键盘事件</param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // While a rating is pending, the first key press decides it: B or NumPad2 saves
            // dissatisfied, and any other key saves satisfied. The key is then handled as usual
            // below, so it also triggers its normal action.
            if (UserSatisfactionState)//用户满意度评价状态
            {
                if (e.Key == System.Windows.Input.Key.B || e.Key == System.Windows.Input.Key.NumPad2)
                {
                    UserSatisfactionState = false;
                    PayFlowHelper.SatisfactionSave(UserSatisfactionCode, UserSatisfactionAmount, Satisfaction.不满意, DateTime.Now);
                    if (_Auxiliary != null)
                    {
                        _Auxiliary.Evaluation("b", true);
                    }
                }
                else
                {
                    UserSatisfactionState = false;
                    PayFlowHelper.SatisfactionSave(UserSatisfactionCode, UserSatisfactionAmount, Satisfaction.满意, DateTime.Now);
                    if (_Auxiliary != null)
                    {
                        _Auxiliary.Evaluation("a", true);
                    }
                }
            }

            // Alt+F4 arrives through SystemKey and is marked handled here.
            if (e.SystemKey == System.Windows.Input.Key.F4)
            {
                e.Handled = true;
            }
            // Two key maps. With the function menu closed (height 0), function keys run sale
            // actions and arrow keys move or edit rows. With the menu open, function keys run the
            // menu's entries.
            if (GridMenu.Height == 0)//没有右键菜单
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Escape://打开功能菜单
                        SystemMenuButton_Click(null, null);
                        break;
                    case System.Windows.Input.Key.F1://收银信息
                        CashInfoButton_Click(null, null);
                        break;
                    case System.Windows.Input.Key.F2://退单
                        RefundButton_Click(btn_return, null);
                        break;
                    case System.Windows.Input.Key.F3://移动支付查询
                        MobilePayQueryButton_Click(btn_move, null);
                        break;
                    case System.Windows.Input.Key.F4://开钱箱
                        OpenBoxButton_Click(btn_open, null);
                        break;
                    case System.Windows.Input.Key.F5://清空商品
                        DeleteAllButton_Click(btn_empty, null);
                        break;
                    case System.Windows.Input.Key.F6://取挂单
                        TakeOutOrderButton_Click(btn_Hong, null);
                        break;
                    case System.Windows.Input.Key.F7://在线下单
                        OnlineOrderButton_Click(btn_order, null);
                        break;
                    case System.Windows.Input.Key.F8://下载数据
                        DataTransButton_Click(btnUpdate, null);
                        break;
                    case System.Windows.Input.Key.F9://整单打折
                        DiscountButton_Click(btnDiscount, null);
                        break;
                    case System.Windows.Input.Key.F11://促销活动查询
                        SalePromotionQueryButton_Click(btnPromotionInfo, null);
                        break;
                    case System.Windows.Input.Key.F12://会员
                        MemberButton_Click(btnMember, null);
                        break;
                    case System.Windows.Input.Key.Down://向下
                        // Down moves the selection one row and shows that row's barcode and name;
                        // with no selection (-1) it selects the first row. Up stops at the first
                        // row.
                        if (Grid_CommoditySale.SelectedIndex < Grid_CommoditySale.Items.Count - 1)//当前下标索引不为最后一个
                        {
                            DataRow _CommodityRow = ((DataRowView)Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex + 1]).Row;
                            MessageDisplay(Txtmessge, '[' + _CommodityRow["commodity_barcode"].ToString() + ']' + _CommodityRow["commodity_name"].ToString(), "#FE7042");
                            Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex + 1];
                            Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex]);
                        }
                        break;
                    case System.Windows.Input.Key.Up://向上
                        if (Grid_CommoditySale.SelectedIndex > 0)//当前下标索引不为第一个
                        {
                            DataRow _CommodityRow = ((DataRowView)Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex - 1]).Row;
                            MessageDisplay(Txtmessge, '[' + _CommodityRow["commodity_barcode"].ToString() + ']' + _CommodityRow["commodity_name"].ToString(), "#FE7042");
                            Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex - 1];
                            Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex]);
                        }
                        break;
                    case System.Windows.Input.Key.Right://数量修改
                        if (Grid_CommoditySale.SelectedIndex != -1)
                        {
                            // Right opens the quantity dialog and Left the price dialog, each only
                            // when a row is selected, since both read the selected row.
                            GridRow_MouseDoubleClick(null, null);
                        }
                        break;
                    case System.Windows.Input.Key.Left://售价修改
                        if (Grid_CommoditySale.SelectedIndex != -1)
                        {
                            GoodsRevise("Price");
                        }
                        break;
                    case System.Windows.Input.Key.Delete://单笔撤销
                        if (Grid_CommoditySale.SelectedIndex != -1)
                        {
                            // After deleting, the grid's current selection is applied again.
                            DeleteRowButton_Click(null, null);
                            if (Grid_CommoditySale.SelectedIndex != -1)
                            {
                                Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[Grid_CommoditySale.SelectedIndex];
                            }
                        }
                        break;
                    case System.Windows.Input.Key.Add://结算
                        e.Handled = true;
                        PayButton_Click(btn_payment, null);
                        break;
                    case System.Windows.Input.Key.Subtract://商品折扣
                        if (Grid_CommoditySale.SelectedIndex != -1)
                        {
                            CommodityDiscount();
                            e.Handled = true;//主要作用是检测和清除路由事件中的告示，使其不会被路由到父级元素!
                        }
                        break;
                    // Both the keypad divide key and the Oem2 key apply an amount reduction to the
                    // selected row.
                    case System.Windows.Input.Key.Divide:
                    case System.Windows.Input.Key.Oem2://商品优惠
                        if (Grid_CommoditySale.SelectedIndex != -1)
                        {
                            CommoditySmall();
                            e.Handled = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.F1: //菜单
                        MenuButton_Click(btn_menu, null);
                        break;
                    case System.Windows.Input.Key.F2://小票重打
                        RePrintButton_Click(btn_print, null);
                        break;
                    case System.Windows.Input.Key.F3://版本切换
                        VersionSwitchButton_Click(btn_switch, null);
                        break;
                    case System.Windows.Input.Key.F4://配置
                        UserConfigButton_Click(btnConfig, null);
                        break;
                    case System.Windows.Input.Key.F5://商品查询
                        CommodityQueryButton_Click(btnCommodityQuery, null);
                        break;
                    case System.Windows.Input.Key.F7://移动支付切换
                        MobilePayChangeButton_Click(btnMoveSpare, null);
                        break;
                    case System.Windows.Input.Key.F8://离线二维码支付切换
                        OfflinePayButton_Click(btnMenuF8, null);
                        break;
                    case System.Windows.Input.Key.F12://返回
                        CloseButton_Click(btn_back, null);
                        break;
                    case System.Windows.Input.Key.Escape://关闭弹出菜单
                        LostMune();
                        break;
                    // F6, F9, F10 and F11 do nothing while the menu is open.
                    case System.Windows.Input.Key.F6:
                        break;
                    case System.Windows.Input.Key.F9:
                        break;
                    case System.Windows.Input.Key.F10:
                        break;
                    case System.Windows.Input.Key.F11:
                        break;
                    default:
                        break;
                }
            }
            // Ctrl+Down minimizes the window and installs the global hook, so Ctrl with key value
            // 38 can restore it from another application. With the menu closed, the Down case
            // above has already moved the selection one row.
            if (e.Key == System.Windows.Input.Key.Down && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)//最小化窗口
            {
                WindowState = WindowState.Minimized;
                StartListen();//启动热键监控
            }
            // Ctrl+Q opens the version switch, with the same transaction check as
            // VersionSwitchButton_Click.
            if (e.Key == System.Windows.Input.Key.Q && System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                if (Grid_CommoditySale.Items.Count != 0)
                {
                    MessageDisplay(Txtmessge, "正在交易,无法切换系统版本!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "正在交易,无法切换系统版本!");
                    return;
                }
                var _VersionSwitch = new TouchCashier.VersionSwitch { Owner = this };
                _VersionSwitch.ShowDialog();
                if (_VersionSwitch.DialogResult == true && _VersionSwitch.Version == "Other")
                {
                    if (_Auxiliary != null) _Auxiliary.CloseWindows();
                    new CommoditySaleOther().Show();
                    this.Close();
                }
            }
            // Every key press ends by collapsing the menu and the news panel.
            LostMune();
        }

        /// <summary>
        /// 启动监听
        /// </summary>
        public void StartListen()
        {
            // StopListen removes only the handler stored here, so each StartListen should be
            // matched by one StopListen before the next call.
            _KeyEventHandler = new KeyEventHandler(Hook_KeyDown);
            k_hook.KeyDownEvent += _KeyEventHandler;//键按下 
            k_hook.Start();//安装键盘勾子
        }
        /// <summary>
        /// 停止监听
        /// </summary>
        public void StopListen()
        {
            // Does nothing when no handler is stored, so a second stop has no effect.
            if (_KeyEventHandler != null)
            {
                k_hook.KeyDownEvent -= _KeyEventHandler;//键按下            
                _KeyEventHandler = null;
                k_hook.Stop();//卸载键盘勾子
            }
        }

        /// <summary>
        /// 热键监听
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">事件</param>
        private void Hook_KeyDown(object sender, KeyEventArgs e)
        {
            // Restores the window maximized, activates it, refocuses the barcode box and removes
            // the hook. The hook therefore lives only while the window is minimized.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control && e.KeyValue == 38)//恢复界面
            {
                WindowState = WindowState.Maximized;
                Activate();
                Txtbarcode.Focus();
                StopListen();//停止热键监控
            }
        }

        /// <summary>
        /// 文本输入框快捷键
        /// </summary>
        /// <param name="sender">窗体</param>
        /// <param name="e">键盘事件</param>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key in the barcode box dismisses a message that is fully shown.
            if (tbMessage.Visibility == Visibility.Visible && tbMessage.Opacity == 1)
            {
                tbMessage.Opacity = 0;//关闭消息提示
                tbMessage.Visibility = Visibility.Hidden;//关闭消息提示
            }
            // Enter with an empty box goes straight to payment. A non-empty box adds the item and
            // clears the box. Any exception while adding just clears the box and refocuses it.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    string _StrBarcode = Txtbarcode.Text.Trim();
                    if (string.IsNullOrWhiteSpace(_StrBarcode))
                    {
                        //直接结算
                        PayButton_Click(btn_payment, null);
                    }
                    else
                    {
                        OrdinaryMode(_StrBarcode);//非特殊模式普通售价模式
                        Txtbarcode.Text = "";
                        Txtbarcode.Focus();
                        Txtbarcode.SelectAll();
                    }
                }
                catch
                {
                    Txtbarcode.Text = "";
                    Txtbarcode.Focus();
                }
            }
        }

        #region 销售累计计算公共方法
        /// <summary>
        /// 非特殊模式下，手动录入的获取商品方式
        /// </summary>
        /// <param name="inputBarcode">条形码（可带“,数量”）</param>
        private void OrdinaryMode(string inputBarcode)
        {
            // Input may carry a quantity after a comma. "6901234,3" adds 3 of barcode 6901234,
            // "6901234,x" falls back to 1, and parts after the second are ignored.
            decimal _Count = 1;
            string[] _BarcodeInput = inputBarcode.Split(',');
            if (_BarcodeInput.Length > 1)
            {
                inputBarcode = _BarcodeInput[0];
                if (!decimal.TryParse(_BarcodeInput[1], out _Count))
                {
                    _Count = 1;
                }
            }
            string _StrScanberCode = "";
            var _Table = ((DataView)Grid_CommoditySale.ItemsSource).Table;
            // GetCommodityByInput fills _StrScanberCode with the text shown when the lookup fails.
            // Only commodities with IsValid == 1 are added.
            var _Commodity = SalesCommodity.GetCommodityByInput(this, inputBarcode, ref _StrScanberCode);
            if (_Commodity != null && _Commodity.IsValid == 1)
            {
                // The first item of a sale marks the transaction started, and on the second screen
                // calls DisposePlayer(false) and starts the face timer.
                if (_Table.Rows.Count == 0)
                {
                    LocalConfig.IsTransaction = true;
                    if (_Auxiliary != null)
                    {
                        _Auxiliary.DisposePlayer(false);//恢复播放
                        _Auxiliary.FaceTimerStart(false);
                    }
                }
                // Member pricing is worked out again on every scan from LocalConfig.IsMemberPrice
                // and the member code.
                IsMember = LocalConfig.IsMemberPrice && !string.IsNullOrWhiteSpace(LocalConfig.MemberCode);
                // TouchInputSale gets the overlay setting, so depending on
                // LocalConfig.IsOverlayCommodity the result may be a row already in the table
                // rather than a new one.
                var _NewRow = SalesCommodity.TouchInputSale(_Commodity, _Table, LocalConfig.IsOverlayCommodity, _Count, IsMember, true);
                // A promotion tip appears only when the returned row has both a promotion name and
                // an explanation, with the commodity name shown in red.
                if (!string.IsNullOrWhiteSpace(_NewRow["promotionname"].ToString()) && !string.IsNullOrWhiteSpace(_NewRow["promotionexplain"].ToString()))
                {
                    //促销提示
                    List<System.Windows.Documents.Run> _Runs = new List<System.Windows.Documents.Run>
                    {
                        new System.Windows.Documents.Run("促销“"+ _NewRow["promotionname"].ToString() +"”提示：\r\n\r\n"),
                        new System.Windows.Documents.Run( _NewRow["commodity_name"].ToString()){ Foreground = System.Windows.Media.Brushes.Red},
                        new System.Windows.Documents.Run(_NewRow["promotionexplain"].ToString())
                    };
                    SalesMessage.ShowMessage(tbPromotion, _Runs, true, 5);
                }
                // The last row is scrolled to and selected after every scan.
                if (Grid_CommoditySale.Items.Count > 0)
                {
                    Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.Items[Grid_CommoditySale.Items.Count - 1]);
                    Grid_CommoditySale.SelectedItem = Grid_CommoditySale.Items[Grid_CommoditySale.Items.Count - 1];
                }
                RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);//刷新累计金额
                MessageDisplay(Txtmessge, '[' + _Commodity.Commodity_Barcode + ']' + _Commodity.Commodity_Name, "#FE7042");
                ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
            }
            else
            {
                // A failed lookup shows the text the lookup returned.
                MessageDisplay(Txtmessge, _StrScanberCode, "#FE7042");//消息提示
            }
        }
        #endregion

        #region 结算
        /// <summary>
        /// 结算界面逻辑
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to pay with an empty list. Otherwise the steps are: optional gift promotion,
            // payment dialog, coupon rows for change and internal coupons, saving the sale,
            // printing and kitchen tickets, member and coupon updates, then reset.
            if (Grid_CommoditySale.Items.Count == 0)
            {
                MessageDisplay(Txtmessge, "请先添加商品信息!", "#FE7042");
                SalesMessage.ShowMessage(tbMessage, "请先添加交易信息!");
                Txtbarcode.Focus();
                Txtbarcode.SelectAll();
                return;
            }
            decimal _TotalAmount = decimal.Parse(((DataView)Grid_CommoditySale.ItemsSource).Table.Compute("Sum(price)", "").ToString());
            DataRow _RestateRow = null;
            #region 促销检查
            // Runs only when some loaded promotion has type 2019. It picks the first such
            // promotion whose '|'-separated main or auxiliary barcode list contains the barcode of
            // the row chosen in the dialog. The row that PromotionSaleHelper returns is added to
            // the sale table and kept in _RestateRow.
            if (LocalConfig.List_SalesPromote.FindAll(p => p.Promotion_Type == 2019).Count > 0)
            {
                var _SalesPromotion = new SalesPromotionOption(_TotalAmount, ((DataView)Grid_CommoditySale.ItemsSource).Table) { Owner = this };
                _SalesPromotion.ShowDialog();
                if (_SalesPromotion.DialogResult == true)
                {
                    SalesPromotionModel _Model = LocalConfig.List_SalesPromote.Find(p => p.Promotion_Type == 2019 &&
                    ((!string.IsNullOrWhiteSpace(p.Commodity_Main) && p.Commodity_Main.Split('|').Contains(_SalesPromotion.GoodsRows["commodity_barcode"].ToString())) ||
                    (!string.IsNullOrWhiteSpace(p.Commodity_Auxiliary) && p.Commodity_Auxiliary.Split('|').Contains(_SalesPromotion.GoodsRows["commodity_barcode"].ToString()))));
                    _RestateRow = PromotionSaleHelper.SalesPromotionCheck(_Model, _SalesPromotion.GoodsRows, ((DataView)Grid_CommoditySale.ItemsSource).Table, false);
                    _RestateRow = SalesCommodity.KeyInputSale(_RestateRow, ((DataView)Grid_CommoditySale.ItemsSource).Table, false, 1, IsMember, false);
                }
            }
            #endregion
            // The customer display shows the total before the payment dialog opens.
            Display.DisplayData(_TotalAmount.ToString("F2"), CustomerDispiayType.Total);
            DataTable _Table = ((System.Data.DataView)Grid_CommoditySale.ItemsSource).Table;
            // The payment window gets the pre-payment total, the live sale table and the auxiliary
            // window, which may be null.
            var _PaymentWindow = new NewPaymentWindow(_TotalAmount, _Table, _Auxiliary) { Owner = this };
            _PaymentWindow.ShowDialog();
            if (_PaymentWindow.DialogResult == true)
            {
                //支付成功，进行打印及保存流水等操作
                if (_PaymentWindow.PaymentDetail.SmallChange > 0)
                {
                    // Change-type amounts (SmallChange) are added as a coupon row named by the
                    // payment's CouponName, and totals are refreshed.
                    SalesCommodity.CouponAdd(((DataView)Grid_CommoditySale.ItemsSource).Table, _PaymentWindow.PaymentDetail.SmallChange, _PaymentWindow.PaymentDetail.CouponName);
                    RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);//刷新累计金额
                    ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                }
                Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName _OwnerUnit);
                // For one owner unit or one service-area code, an internal coupon covers part of
                // the bill. A coupon row for total minus internal amount is added; for example,
                // total 50.00 with internal amount 30.00 gives a 20.00 row.
                if ((_OwnerUnit == OwnerUnitName.melvitor || LocalConfig.Code_ServerPart == "348888") && _PaymentWindow.PaymentDetail.CouponType == PaymentType.CouponInternal)
                {//内部券
                    SalesCommodity.CouponAdd(((DataView)Grid_CommoditySale.ItemsSource).Table, _TotalAmount - _PaymentWindow.PaymentDetail.InternalAmount);
                    RefreshTxtDate(((DataView)Grid_CommoditySale.ItemsSource).Table);//刷新累计金额
                    ChangeAuxaliary(((DataView)Grid_CommoditySale.ItemsSource).Table);
                }
                var _PayDate = DateTime.Now;
                // A mobile payment's own time, when set, becomes the sale time used for the
                // sell-master code and the records.
                if (_PaymentWindow.MobilePayDate != DateTime.MinValue) _PayDate = _PaymentWindow.MobilePayDate;

                string _TicketCode = LocalConfig.GetTicketCode();
                // Counts and totals are taken again from the table after the coupon rows were
                // added. _TotalAmount still holds the sum from before them.
                decimal _DecCount = (decimal)_Table.Compute("SUM(count)", "");
                decimal _DecDiscountTotal = (decimal)_Table.Compute("SUM(discount_rate)", "");
                decimal _TotalAmountPayPrice = (decimal)_Table.Compute("SUM(price)", "");
                // Sell-master code is service area + shop + machine code left-padded to 4 digits +
                // sale time as yyyyMMddHHmmss. It is also stored on the payment detail.
                var _StrSellMasterCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') +
                            _PayDate.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                _PaymentWindow.PaymentDetail.SellMasterCode = _StrSellMasterCode;//记录销售主表单号
                // Any row with a promotion ID marks the whole sale as a promotion sale.
                if (_Table.Select("promotionid is not null").Length != 0)
                {
                    _PaymentWindow.PaymentDetail.SellMasterType = SellMasterType.促销活动;
                }    //记录销售主表类型

                // If saving fails, the method returns early and the rows stay in the list.
                if (PayFlowHelper.GetCashierData(_Table, _TicketCode,
                _TotalAmountPayPrice, _PaymentWindow.PaymentDetail, _PayDate, _DecDiscountTotal, _DecCount, _StrSellMasterCode, _PayDate, _PaymentWindow.ResultTradeNo, ""))
                {
                    if (!string.IsNullOrWhiteSpace(_PaymentWindow.MobilePayCode))
                    {
                        LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", "【" + _PaymentWindow.MobilePayCode + "】交易流水保存成功。");
                        int _IntResultCode = -1;
                        // ResultCode, when present, must be numeric text for int.Parse, and -1 is
                        // used when it is absent. Manually confirmed payments are recorded with
                        // state 0, and all others with 1.
                        if (!string.IsNullOrWhiteSpace(_PaymentWindow.ResultCode))
                        {
                            _IntResultCode = int.Parse(_PaymentWindow.ResultCode);
                        }
                        PayMobileHelper.UpdateMobilePay(_PaymentWindow.MobilePayCode, _PaymentWindow.MobilePayState == PayState.人工确认 ? 0 : 1, _IntResultCode,
                            _PaymentWindow.ResultTradeNo, _PaymentWindow.ResultTradeNum, _PaymentWindow.ResultDesc);
                        PayMobileHelper.DeleteMobilePaySell(_PaymentWindow.MobilePayCode);
                    }
                    string _RealSellMasterCode = _TicketCode;
                    // With table numbers on, "[table]" is appended to the ticket code, and the
                    // table number alone replaces the code used on kitchen tickets.
                    if (LocalConfig.IsPrintTableNum)
                    {
                        var _PrintTableNum = new Discount(UserInputType.桌号) { Owner = this };
                        _PrintTableNum.ShowDialog();
                        if (_PrintTableNum.DialogResult == true)
                        {
                            _TicketCode = _TicketCode + "[" + _PrintTableNum.TableNum + "]";
                            _RealSellMasterCode = _PrintTableNum.TableNum;
                        }
                    }
                    //发票选择
                    int _InvoiceProductName = 1;
                    // Invoice product selection is asked for only with one invoice operator code;
                    // otherwise 1 is passed to the receipt printer.
                    if (LocalConfig.IsInvoicePrint && LocalConfig.InvoiceOperators == "1002")
                    {
                        var _InvoiceChoice = new TouchCashier.ChildWindow.Invoice.InvoiceChoice { Owner = this };
                        _InvoiceChoice.ShowDialog();
                        if (_InvoiceChoice.DialogResult == true)
                        {
                            _InvoiceProductName = _InvoiceChoice.InvoiceProductName;
                        }
                    }
                    #region 打印小票
                    #region 监视
                    // Logs the seconds from the start of the mobile payment to this point, then
                    // stops the shared stopwatch.
                    if (LocalConfig.Watch_MobilePay != null && LocalConfig.Watch_MobilePay.Elapsed.TotalSeconds > 0 && !string.IsNullOrWhiteSpace(_PaymentWindow.MobilePayCode))
                    {
                        LocalConfig.Watch_MobilePay.Stop();
                        LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", "开始交易到打印小票用时：" + LocalConfig.Watch_MobilePay.Elapsed.TotalSeconds.ToString("F2") + "秒\r\n");
                    }
                    #endregion
                    #region 收款语音
                    // A spoken confirmation with the cash amount plays only for the three mobile
                    // wallet payment types.
                    if (_PaymentWindow.PaymentDetail.PaymentType == PaymentType.Alipay)
                    {
                        LocalConfig.PosSpeechPlay("支付宝成功收款：" + _PaymentWindow.PaymentDetail.CashAmount.ToString("F2") + "元。");
                    }
                    else if (_PaymentWindow.PaymentDetail.PaymentType == PaymentType.Unionpay)
                    {
                        LocalConfig.PosSpeechPlay("云闪付成功收款：" + _PaymentWindow.PaymentDetail.CashAmount.ToString("F2") + "元。");
                    }
                    else if (_PaymentWindow.PaymentDetail.PaymentType == PaymentType.Wechat)
                    {
                        LocalConfig.PosSpeechPlay("微信成功收款：" + _PaymentWindow.PaymentDetail.CashAmount.ToString("F2") + "元。");
                    }
                    #endregion

                    // Receipt printing runs on a background thread in the single
                    // Thread_TicketPrint slot. It is skipped while a previous print or drawer
                    // opening is still running.
                    if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
                    {
                        var _TempTable = _Table.Copy();
                        LocalConfig.Thread_TicketPrint = new System.Threading.Thread(() => ReportPrint.PrintTicke(_StrSellMasterCode, _InvoiceProductName)) { IsBackground = true };
                        LocalConfig.Date_PrintTime = DateTime.Now;
                        LocalConfig.Thread_TicketPrint.Start();
                        System.Threading.Thread.Sleep(100);
                    }
                    #endregion
                    #region 厨打   
                    try
                    {
                        var _PingSender = new System.Net.NetworkInformation.Ping();
                        // With no kitchen map, the whole sale goes to one printer at
                        // KitchenPrintIP, port 9100, after a ping answered within 120 ms.
                        if (LocalConfig.KitchenList == null || LocalConfig.KitchenList.Count == 0)
                        {
                            var _Reply = _PingSender.Send(LocalConfig.KitchenPrintIP, 120);// -t  32位
                            if (_Reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                            {
                                byte[] _KitchenTicketBytes = KitchenDeviceHelper.TicketPrint(_RealSellMasterCode,
                                    _TotalAmountPayPrice.ToString("F2"), DateTime.Now, _Table.Copy(), 1000, LocalConfig.IsKitchenPrintRow);
                                KitchenDeviceHelper.SendKitchenPrinter(LocalConfig.KitchenPrintIP, 9100, 1, _KitchenTicketBytes);
                            }
                        }
                        else
                        {
                            // With a map, each printer that answers the ping gets only rows whose
                            // kitchenindex equals its key as an int. Printers with no matching
                            // rows get nothing, and any exception ends kitchen printing silently.
                            DateTime _Date = DateTime.Now;
                            foreach (var _KeyItem in LocalConfig.KitchenList)
                            {
                                var _Reply = _PingSender.Send(_KeyItem.Value, 120);// -t  32位
                                if (_Reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                                {
                                    var _Rows = _Table.Select("kitchenindex=" + ((int)_KeyItem.Key).ToString());
                                    if (_Rows != null && _Rows.Count() > 0)
                                    {
                                        byte[] _KitchenTicketBytes = KitchenDeviceHelper.TicketPrint(_RealSellMasterCode,
                                            _TotalAmountPayPrice.ToString("F2"), _Date, _Rows.CopyToDataTable(), 1000, LocalConfig.IsKitchenPrintRow);
                                        KitchenDeviceHelper.SendKitchenPrinter(_KeyItem.Value, 9100, 1, _KitchenTicketBytes);
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    #endregion
                    // A member discount produces a member payment log entry tied to the
                    // sell-master code. MemberID must be integer text for int.Parse.
                    if (LocalConfig.Member != null && LocalConfig.Member.DiscountAmount > 0)
                    {
                        MemberPayData _MemberPayData = new MemberPayData()
                        {
                            MembershipID = int.Parse(LocalConfig.Member.MemberID),
                            MemberPayType = MemberPayTpye.Benefits,
                            MemberPayAmount = LocalConfig.Member.DiscountAmount,
                            MemberPayDate = _PayDate,
                            OrderCode = _StrSellMasterCode,
                            MemberPayState = PayState.支付成功
                        };
                        //产生会员流水
                        PayMemberHelper.MemberPayLog(LocalConfig.Code_ServerPart,
                            LocalConfig.Code_Shop, LocalConfig.Code_Machine, LocalConfig.Code_SellWorker, _MemberPayData);
                    }
                    // A coupon result with a consumption record ID updates the coupon record. Only
                    // without one are member points updated, from the final paid total.
                    if (_PaymentWindow.CouponResultobject != null && !string.IsNullOrWhiteSpace(_PaymentWindow.CouponOrderCode) && _PaymentWindow.CouponResultobject.ConsumptionRecordId != 0)
                    {
                        PayMemberHelper.CreateOrUpdateCouponRecord(_PaymentWindow.CouponOrderCode, _PaymentWindow.CouponResultobject.ConsumptionRecordId, 1, 1010, _PaymentWindow.CouponResultobject);
                    }
                    else
                    {
                        //更新会员积分信息
                        if (!string.IsNullOrWhiteSpace(LocalConfig.MemberCode))
                        {
                            PayMemberHelper.UpdateMemberPoints(LocalConfig.MemberCode, _TotalAmountPayPrice, LocalConfig.Member.DiscountAmount);
                        }
                    }
                    if (_Auxiliary != null)
                    {
                        //辅助屏信息保存
                        if (_Auxiliary.FaceDetection != null)
                        {
                            // Customer data from face detection is saved with flag 1 when the sale
                            // had any discount and 0 otherwise. The face timer then stops.
                            PayCustomerHelper.SaveCustomerInfo(_StrSellMasterCode, _TotalAmountPayPrice, (_DecDiscountTotal != 0) ? 1 : 0, _Auxiliary.FaceDetection);
                        }
                        _Auxiliary.FaceTimerStop();
                    }
                }
                else
                {
                    MessageDisplay(Txtmessge, "流水插入失败,交易取消!", "#FE7042");
                    SalesMessage.ShowMessage(tbMessage, "流水插入失败,交易取消!!");
                    return;
                }
                MessageDisplay(Txtmessge, "结算成功!", "#FE7042");
                // The received amount shown is total + change; for example, total 87.50 with
                // change 12.50 shows 100.00. Points earned are added when the coupon result
                // reports any.
                if (_PaymentWindow.CouponResultobject != null && _PaymentWindow.CouponResultobject.CurrentPoint > 0)
                {
                    SalesMessage.ShowMessage(tbMessage, "实收:" + (_TotalAmountPayPrice + _PaymentWindow.PaymentDetail.ChangePrice).ToString("F2") + "\n找零:" + _PaymentWindow.PaymentDetail.ChangePrice.ToString("F2") +
                        "\n恭喜顾客获得" + _PaymentWindow.CouponResultobject.CurrentPoint.ToString("F2") + "积分!");
                }
                else
                {
                    SalesMessage.ShowMessage(tbMessage, "实收:" + (_TotalAmountPayPrice + _PaymentWindow.PaymentDetail.ChangePrice).ToString("F2") + "\n找零:" + _PaymentWindow.PaymentDetail.ChangePrice.ToString("F2") + "\n结算成功!", false);
                }
                if (_Auxiliary != null)
                {
                    // The second screen shows the received and change text only when there is
                    // change.
                    if (_PaymentWindow.PaymentDetail.ChangePrice != 0)
                    {
                        if (_PaymentWindow.CouponResultobject != null && _PaymentWindow.CouponResultobject.CurrentPoint > 0)
                        {
                            _Auxiliary.GetMemberPayStyle("cashpay", "实收:" + (_TotalAmountPayPrice + _PaymentWindow.PaymentDetail.ChangePrice).ToString("F2") + "\n找零:" + _PaymentWindow.PaymentDetail.ChangePrice.ToString("F2"),
                             false, true, _PaymentWindow.CouponResultobject.CurrentPoint, "", 0);
                        }
                        else
                        {
                            _Auxiliary.GetMemberPayStyle("cashpay", "实收:" + (_TotalAmountPayPrice + _PaymentWindow.PaymentDetail.ChangePrice).ToString("F2") + "\n找零:" + _PaymentWindow.PaymentDetail.ChangePrice.ToString("F2"), false, true, 0, "", 0);
                        }

                    }
                }
                // After a saved sale, the details of taken-back orders are cleared, an out-of-time
                // audit check runs with the sale code, and the screen resets.
                LocalConfig.List_TakeOutOrderDetail.Clear();//清空取单明细
                AuditAbnormalHelper.OutTimeSale(_PayDate, _StrSellMasterCode);
                InitializationDisplay();
                MessageDisplay(Serial, LocalConfig.GetTicketCode(), "#000000");
                // Starts the rating countdown of 10 ticks, with the sale code and the total from
                // before coupon rows. The second screen asks for a rating out loud.
                UserSatisfactionCode = _StrSellMasterCode;
                UserSatisfactionState = true;
                UserSatisfactionTime = 10;
                UserSatisfactionAmount = _TotalAmount;
                if (_Auxiliary != null)
                {
                    _Auxiliary.Evaluation("open", true);
                    LocalConfig.PosSpeechPlay("请您对本次服务进行评价.");
                }
            }
            else
            {
                // When payment is cancelled, the promotion row added for this attempt is removed,
                // so a retry doesn't add it twice.
                if (_RestateRow != null)
                {
                    SalesCommodity.TableRemove(_RestateRow, _Table);//移除商品列表
                }
                MessageDisplay(Txtmessge, "已取消本次支付!", "#FE7042");
            }
            // Focus and an empty barcode box are restored after every outcome except a failed
            // save, which returned earlier.
            Txtbarcode.Focus();
            Txtbarcode.SelectAll();
            Txtbarcode.Text = "";
        }
        #endregion

        #region 界面显示逻辑
        /// <summary>
        /// 初始化显示
        /// </summary>
        private void InitializationDisplay()
        {
            //清空列表
            ((System.Data.DataView)Grid_CommoditySale.ItemsSource).Table.Clear();
            //获取新单号
            MessageDisplay(Serial, LocalConfig.GetTicketCode(), "#000000");
            //初始化各值
            MessageDisplay(commoditycount, "0", "#000000");
            // These labels go through MessageDisplay and change after the current handler
            // finishes; the table itself is cleared at once above.
            MessageDisplay(Txtreceivable, "0.00", "#000000");
            MessageDisplay(Txtdiscount, "0.00", "#000000");
            MessageDisplay(PriceCount, "0.00", "#ff774d");
            MessageDisplay(Txtreceipts, "0.00", "#000000");

            //清空会员信息
            IsMember = false;
            // Member state is kept on LocalConfig as well as in IsMember. Clearing all of it means
            // the next sale starts without member pricing.
            txtMember.Visibility = Visibility.Hidden;
            txtMemberId.Visibility = Visibility.Hidden;
            LocalConfig.MemberCode = "";
            LocalConfig.MemberName = "";
            LocalConfig.Member = null;

            //辅助屏信息提示
            if (_Auxiliary != null)
            {
                _Auxiliary.FaceTimerStop();
            }
        }

        /// <summary>
        /// 销售金额显示累计
        /// </summary>
        private void RefreshTxtDate(DataTable commodityTable)
        {
            // The table must have rows, because Sum over an empty table is DBNull, whose text is
            // empty, and decimal.Parse would throw. For that reason, DeleteRowButton_Click calls
            // InitializationDisplay instead for an empty list.
            decimal _CountTotal = decimal.Parse(commodityTable.Compute("Sum(count)", "").ToString());//数量累计
            decimal _TotalAmout = decimal.Parse(commodityTable.Compute("Sum(price)", "").ToString());//金额累计
            // The discount total counts only positive discount_rate values: rows with 2.00, -1.00
            // and 0 give 2.00. A copy is filtered so the bound table's view is left alone, and
            // TryParse leaves 0 when no row passes the filter.
            DataTable _Table = commodityTable.Copy();
            DataView _View = _Table.DefaultView;
            _View.RowFilter = "discount_rate > 0";
            _Table = _View.ToTable();
            decimal.TryParse(_Table.Compute("Sum(discount_rate)", "").ToString(), out decimal _DisCount);//累计金额
            // The count label is set directly, and the total is sent to the customer display as
            // well as to the labels.
            commoditycount.Text = _CountTotal.ToString("F2");
            MessageDisplay(PriceCount, _TotalAmout.ToString("F2"), "#ff774d");
            MessageDisplay(Txtreceivable, _TotalAmout.ToString("F2"), "#000000");
            MessageDisplay(Txtdiscount, _DisCount.ToString("F2"), "#000000");
            Display.DisplayData(_TotalAmout.ToString("F2"), CustomerDispiayType.Total);
        }

        /// <summary>
        /// 更新辅助屏显示数据
        /// </summary>
        /// <param name="commodityTable">商品表数据</param>
        private void ChangeAuxaliary(DataTable commodityTable)
        {
            // Any change to the list closes the rating view and hides the QR code on the second
            // screen. It then receives a copy of the table, a separate DataTable, so later edits
            // here don't alter what it holds.
            if (_Auxiliary != null && commodityTable != null)
            {
                _Auxiliary.Evaluation("close", true);
                _Auxiliary.QrCodePay(null, System.Windows.Visibility.Collapsed);
                _Auxiliary.GetDataGrid(commodityTable.Copy());
            }
        }
        #endregion
        #endregion

        #region 商品销售事件

        /// <summary>
        ///  商品资料查询
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void CommodityQueryButton_Click(object sender, RoutedEventArgs e)
        {
            QueryCommodityInfo _CommodityQuery = new QueryCommodityInfo { Owner = this };
            _CommodityQuery.ShowDialog();
            LostMune();
        }

        /// <summary>
        /// 进入收银信息界面
        /// </summary>
        /// <param name="sender">按钮控件</param>
        /// <param name="e">事件</param>
        private void CashInfoButton_Click(object sender, RoutedEventArgs e)
        {
            LostMune();
            var _CashierWindow = new CashRegisterInf { Owner = this };
            _CashierWindow.ShowDialog();
        }

        /// <summary>
        /// 屏蔽触摸滑动到边界时的窗口反馈
        /// </summary>
        /// <param name="sender">数据表格</param>
        /// <param name="e">事件</param>
        private void SCManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
    }
}
