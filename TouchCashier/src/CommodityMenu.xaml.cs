/*
 * Shows the cashier's system menu and sends each button, or its shortcut key, through Button_Click
 * to the matching action. Some actions open dialogs directly: audit, reports, mobile-pay
 * statement, stock check and scan upload. Checkout and shift change go through SalesCheck, and
 * exit goes through a shutdown/close/restart prompt. Report buttons first check the cashier's
 * rights and, when those fall short, require a CommodityPower login. Count, the number of
 * unfinished transactions supplied by the caller, blocks checkout, shift and exit while nonzero.
 * Short notices fade in on GridMessage, and a 3-second DispatcherTimer calls HideMessage to clear
 * them.
 */
using BreakpointTransmission.Client;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using TouchCashier.ChildWindow.MobilePayQuery;
using TouchCashier.WorkUtils;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.PublicStore;
using System.Windows.Threading;
using System.Diagnostics;
using TouchCashier.ChildWindow.ScanUpload;
using Newtonsoft.Json.Linq;

namespace TouchCashier
{
    /// <summary>
    /// 营业员菜单窗口
    /// </summary>
    public partial class CommodityMenu : Window
    {
        /// <summary>
        /// Fires HideMessage three seconds after GridMessageShow starts it, and HideMessage stops
        /// it again.
        /// </summary>
        private DispatcherTimer MessageTime { get; set; }
        /// <summary>
        /// Unfinished transactions in the caller's sale; any nonzero value blocks exit, checkout
        /// and shift change.
        /// </summary>
        private int Count { get; set; } = 0;
        public CommodityMenu(int count,bool isReport=false)
        {            
            InitializeComponent();
            Count = count;
            // The timer is only created and wired here; GridMessageShow starts it for each notice.
            MessageTime = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };
            MessageTime.Tick += new EventHandler(HideMessage);
            
                    // On non-touch terminals every menu button is restyled with its "Quick"
                    // template from the window resources.
                    if (!LocalConfig.IsTouch)
                    {
                        btn_check.Template = this.Resources["QuickCheck"] as System.Windows.Controls.ControlTemplate;
                        btn_shift.Template = this.Resources["QuickShift"] as System.Windows.Controls.ControlTemplate;
                        btn_product.Template = this.Resources["QuickProduct"] as System.Windows.Controls.ControlTemplate;
                        btn_audit.Template = this.Resources["QuickAudit"] as System.Windows.Controls.ControlTemplate;
                        btn_scan.Template = this.Resources["QuickScan"] as System.Windows.Controls.ControlTemplate;
                        btn_out.Template = this.Resources["QuickOut"] as System.Windows.Controls.ControlTemplate;
                        btn_sreport.Template = this.Resources["QuickSreport"] as System.Windows.Controls.ControlTemplate;
                        btn_type.Template = this.Resources["QuickType"] as System.Windows.Controls.ControlTemplate;
                        btn_prush.Template = this.Resources["QuickPrush"] as System.Windows.Controls.ControlTemplate;
                        btn_invo.Template = this.Resources["QuickInvo"] as System.Windows.Controls.ControlTemplate;
                    }
            
            // Report-only mode disables every action that ends a session or changes data.
            // Button_Click rejects disabled buttons, so their shortcut keys do nothing either.
            if (isReport)
            {
                this.btn_check.IsEnabled = false;
                this.btn_shift.IsEnabled = false;
                this.btn_audit.IsEnabled = false;
                this.btn_out.IsEnabled = false;
                this.btn_invo.IsEnabled = false;
            }
        }
        /// <summary>
        /// 处理菜单按钮
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears any notice still showing from an earlier click before the new action
                // runs.
                HideMessage(null, null);
                Button close = (Button)sender;
                // Shortcut keys call this method directly, so the enabled check is what keeps
                // disabled buttons inert.
                if (!close.IsEnabled)
                    return;
                switch (close.Name)
                {
                    case "btn_check"://结账
                        SalesCheck(true);
                        break;
                    case "btn_shift"://换班
                        SalesCheck(false);
                        break;
                    case "btn_audit"://稽查
                        AuditCheck delwindow = new AuditCheck();
                        delwindow.Owner = this;
                        delwindow.ShowDialog();
                        // The bool? is negated before the comparison, so this holds only when the
                        // audit dialog returned exactly false.
                        if (!delwindow.DialogResult == true)
                        {
                            this.Focus();
                        }
                        break;
                    case "btn_out"://退出
                        // Exit is refused outright while the current sale has unfinished
                        // transactions.
                        if (Count != 0)
                        {
                            MessageWarningMain mw = new MessageWarningMain(false, "当前还有未处理的交易信息,无法退出!");
                            mw.Owner = this;
                            mw.ShowDialog();
                            return;
                        }
                        try
                        {
                            // Any row in T_SELLDATA_BAK for this server part, shop and machine
                            // means held orders exist, and the user must confirm exit. Failures of
                            // this lookup fall into the empty catch, and exit continues.
                            if (SyBaseHelper.QueryOdbc("SELECT 1 FROM T_SELLDATA_BAK " +
                        "WHERE SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + "' AND " +
                        "SHOPCODE = '" + LocalConfig.Code_Shop + "' AND " +
                        "MACHINECODE = '" + LocalConfig.Code_Machine + "'").Tables[0].Rows.Count > 0)
                            {
                                MessageWarningMain mwm = new MessageWarningMain(true, "当前还有未处理的挂单信息,是否确认退出!");
                                mwm.ShowDialog();
                                if (!mwm.DialogResult == true)
                                    return;
                            }
                          
                        }
                        catch { }
                        UploadPrompt cs = new UploadPrompt("", false);
                        cs.Owner = this;
                        cs.ShowDialog();
                        // Logs the enum description of the user's choice before acting on it.
                        LoggerHelper.WriteLogger("用户选择了【" + EnumHelper.GetEnumDesc(cs.Result) + "】");
                        switch (cs.Result)
                        {
                            case MessageResult.ShutDown:
                                try
                                {
                                    // Every exit path resets autologon to "0" first, so the next
                                    // start does not log in automatically.
                                    LocalConfig.UpdateLocalConfig("autologon","0");
                                    // shutdown.exe with -s -f -t 0 forces an immediate power-off.
                                    // If it cannot be started, the user is told to shut down by
                                    // hand and the process exits anyway.
                                    Process.Start("shutdown.exe", "-s -f -t 0");
                                }
                                catch
                                {
                                    LocalConfig.UpdateLocalConfig("autologon", "0");
                                    MessageWarningMain mwm = new MessageWarningMain(false, "关机失败,请手动关机!");
                                    mwm.ShowDialog();
                                    Environment.Exit(0);
                                }
                                break;
                            case MessageResult.Close:
                                LocalConfig.UpdateLocalConfig("autologon", "0");
                                Environment.Exit(0);
                                   break;
                            case MessageResult.Restart:
                                try
                                {
                                    LocalConfig.UpdateLocalConfig("autologon", "0");
                                    // Restart launches the updater executable and then ends this
                                    // process. If launching fails, the process still exits.
                                    Process.Start("AutoUpdateEx.exe");
                                    Environment.Exit(0);
                                }
                                catch { Environment.Exit(0); }
                                break;
                            default:
                                break;
                        }
                        break;
                    case "btn_return"://返回
                        this.Close();
                        break;
                    case "btn_product": //单品查询
                        // A nonzero result means the cashier lacks the right, so a CommodityPower
                        // login is required. The report opens unless that login returns false.
                        if (LocalConfig.SellWorkerAuthority(AuthorityType.单品报表, LocalConfig.CashWorkerInfo.ProwerRight) != 0)
                        {
                            CommodityPower window = new CommodityPower(AuthorityType.单品报表);
                            window.Owner = this;
                            window.ShowDialog();
                            if (!window.DialogResult == true)
                            { GridMessageShow("抱歉,你没有查询单品报表的权限!"); return; }
                        }
                        ProductReport cp = new ProductReport();
                        cp.Owner = this;
                        cp.ShowDialog();
                        break;
                    case "btn_scan"://日结上传
                        // Counts end-of-day records for this machine that have an EndDate and a
                        // transfer state of 0, with null treated as 0.
                        string Sql = "SELECT ENDACCOUNT_ID FROM T_ENDACCOUNT_NEW\r\n                            WHERE SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + "' AND \r\n                                SHOPCODE = '" + LocalConfig.Code_Shop + "' AND MACHINECODE = '" + LocalConfig.Code_Machine + "' AND \r\n                                ISNULL(TRANSFER_STATE,0) = 0 AND ENDDATE IS NOT NULL";
                        DataTable datatable = new DataTable();
                        datatable = SyBaseHelper.QueryOdbc(Sql).Tables[0];
                        LoggerHelper.WriteLogger($"打开扫码上传窗口，本次操作有{datatable.Rows.Count}条日结数据未上传。");
                        // With no pending records the upload window is skipped, except for the two
                        // listed server part codes, which always open it.
                        if (datatable.Rows.Count == 0 && LocalConfig.Code_ServerPart != "348888" && LocalConfig.Code_ServerPart != "899999")
                        {
                            var dialogStay = new MessageWarningMain(false, "数据已上传，无需进行扫码操作！");
                            dialogStay.Owner = this;
                            dialogStay.ShowDialog();
                        }
                        else
                        {
                            var childwindow = new ScanDataUpload();
                            childwindow.Owner = this;
                            childwindow.ShowDialog();
                        }
                        break;
                    case "btn_type":  //类别查询
                        // The category report is gated by the same single-item report right as
                        // btn_product.
                        if (LocalConfig.SellWorkerAuthority(AuthorityType.单品报表, LocalConfig.CashWorkerInfo.ProwerRight) != 0)
                        {
                            CommodityPower window1 = new CommodityPower(AuthorityType.单品报表);
                            window1.Owner = this;
                            window1.ShowDialog();
                            if (!window1.DialogResult == true)
                            { GridMessageShow("抱歉,你没有查询类别报表的权限!"); return; }
                        }
                        CommodityTypeReport ctr = new CommodityTypeReport();
                        ctr.Owner = this;
                        ctr.ShowDialog();
                        break;
                    case "btn_sreport":  //收银报表
                        if (LocalConfig.SellWorkerAuthority(AuthorityType.收银报表, LocalConfig.CashWorkerInfo.ProwerRight) != 0)
                        {
                            CommodityPower window2 = new CommodityPower(AuthorityType.收银报表);
                            window2.Owner = this;
                            window2.ShowDialog();
                            if (!window2.DialogResult == true)
                            { GridMessageShow("抱歉,你没有查询收银报表的权限!"); return; }
                        }
                        PersonReport pr = new PersonReport();
                        pr.Owner = this;
                        pr.ShowDialog();
                        break;
                    case "btn_prush"://扫码付款
                        MobilePayStatement mwindow = new MobilePayStatement();
                        mwindow.Owner = this;
                        mwindow.ShowDialog();
                        break;
                    case "btn_invo":
                        // The stock check is also gated by the single-item report right.
                        if (LocalConfig.SellWorkerAuthority(AuthorityType.单品报表, LocalConfig.CashWorkerInfo.ProwerRight) != 0)
                        {
                            CommodityPower window3 = new CommodityPower(AuthorityType.单品报表);
                            window3.Owner = this;
                            window3.ShowDialog();
                            if (!window3.DialogResult == true)
                            { GridMessageShow("抱歉,你没有盘点抽查权限!"); return; }
                        }
                        CommodityCheck cc = new CommodityCheck();
                        cc.Owner = this;
                        cc.ShowDialog();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("系统菜单操作异常。原因：" + ex.Message);
            }

        }


        /// <summary>
        /// 更新UI线程上的控件UI
        /// </summary>
        /// <param name="_TextBlock">传入要修改的控件</param>
        /// <param name="txt">传入更改的内容</param>
        private void GetValue(TextBlock _TextBlock, string txt, string colortxt)
        {
            // Marshals the update onto the window's dispatcher so it can be called from a worker
            // thread. colortxt must be a string ColorConverter accepts, such as "#ff0000".
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new ThreadStart(delegate
                 {
                     _TextBlock.Text = txt;
                     _TextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
                 }));
        }
        private void GetTxtValue(TextBox _TextBox, string txt, string colortxt)
        {
            // Same dispatcher-marshalled update as GetValue, but for a TextBox.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new ThreadStart(delegate
                 {
                     _TextBox.Text = txt;
                     _TextBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
                 }));
        }

        /// <summary>
        /// Maps keyboard shortcuts onto the menu buttons by passing the button as sender to
        /// Button_Click.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Button_Click(this.btn_return, null);
                    break;
                case Key.F1:
                    Button_Click(this.btn_check, null);
                    break;
                case Key.F2:
                    Button_Click(this.btn_shift, null);
                    break;
                case Key.F3:
                    Button_Click(btn_audit, null);
                    break;
                case Key.F4:
                    Button_Click(this.btn_out, null);
                    break;
                case Key.F5:
                    Button_Click(this.btn_type, null);
                    break;
                case Key.F6:
                    Button_Click(this.btn_sreport, null);
                    break;
                case Key.F7:
                    Button_Click(this.btn_product, null);
                    break;
                case Key.F8:
                    Button_Click(this.btn_scan, null);
                    break;
                case Key.F9:
                    Button_Click(this.btn_prush, null);
                    break;
                case Key.I:
                    Button_Click(this.btn_invo, null);
                    break;
                case Key.U:
                    // U and S are caught here but do nothing.
                    break;
                case Key.S:
                    break;
            }
            // When Alt is held, WPF reports F4 as a SystemKey. Marking it handled stops Alt+F4
            // from closing the menu.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 返回按钮的点击事件
        /// </summary>  
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Routes through Button_Click so the return button closes the window the same way
            // Escape does.
            Button_Click(btn_return, null);
        }

        /// <summary>
        /// 显示提示消息
        /// </summary>
        /// <param name="Text"></param>
        private void GridMessageShow(string Text)
        {
            try
            {
                // The grid is made visible first and then faded from opacity 0 to 1 over 0.2 s.
                // The timer then schedules HideMessage 3 s later.
                this.GridMessage.Visibility = Visibility.Visible;
                this.TxtGridMessage.Text = Text;

                //播放动画、显示提示消息
                DoubleAnimationUsingKeyFrames ShowAndHideMessageAnimation = new DoubleAnimationUsingKeyFrames();
                ShowAndHideMessageAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                ShowAndHideMessageAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(.2))));
                this.GridMessage.BeginAnimation(Grid.OpacityProperty, ShowAndHideMessageAnimation);
                MessageTime.Start();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(ex.Message);
            }
        }

        /// <summary>
        /// 点击隐藏提示消息
        /// </summary>
        private void GridMessage_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Only a fully faded-in notice (opacity 1) is dismissed by a click.
            if (this.GridMessage.Visibility == Visibility.Visible && this.GridMessage.Opacity == 1)
            {

                this.GridMessage.Visibility = Visibility.Collapsed;
                this.GridMessage.Opacity = 0;
            }
        }

        private void HideMessage(object sender, EventArgs e)
        {
            // A notice still fading in (opacity below 1) is left visible; in either case the timer
            // is stopped so the next notice gets a full 3 s.
            if (this.GridMessage.Opacity == 1)
            {
                //隐藏提示消息
                DoubleAnimationUsingKeyFrames ShowAndHideMessageAnimation = new DoubleAnimationUsingKeyFrames();
                ShowAndHideMessageAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                ShowAndHideMessageAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(.2))));
                this.GridMessage.BeginAnimation(Grid.OpacityProperty, ShowAndHideMessageAnimation);

                this.GridMessage.Visibility = Visibility.Collapsed;
            }
            MessageTime.Stop();
        }

        //结账换班方法//
        private void SalesCheck(bool isEndaccount)
        {
            // With unfinished transactions, the warning is shown and the whole menu closes instead
            // of checking out.
            if (Count != 0)
            {
                MessageWarningMain cs = new MessageWarningMain(false, "存在未完成的交易信息\r\n请先处理后再进行结账结账交班！");
                cs.Owner = this;
                cs.ShowDialog();
                this.Close();
                return;
            }
            else
            {
                string sql4 = "SELECT 1 FROM T_SELLDATA_BAK " +
                            "WHERE SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + "' AND " +
                                "SHOPCODE = '" + LocalConfig.Code_Shop + "' AND " +
                                "MACHINECODE = '" + LocalConfig.Code_Machine + "'";
                DataTable datatte = SyBaseHelper.QueryOdbc(sql4).Tables[0];
                // Held orders also block checkout and shift change; the menu closes and reports
                // true to its caller.
                if (datatte.Rows.Count > 0)
                {
                    MessageWarningMain mwmData = new MessageWarningMain(false, "存在未完成的挂单交易\r\n请先处理后再进行结账交班！");
                    mwmData.Owner = this;
                    mwmData.ShowDialog();
                    this.DialogResult = true;
                    this.Close();
                    return;
                }
            }

            // Newest first, so Rows[0] holds the latest completed type-1 end-of-day.
            string sql = "Select A.EndDate From T_EndAccount_New A\r\n                " +
                "Where A.ServerpartCode = '" + LocalConfig.Code_ServerPart + "' And \r\n                    " +
                "A.ShopCode = '" + LocalConfig.Code_Shop + "' And \r\n                    " +
                "A.MachineCode = '" + LocalConfig.Code_Machine + "' And \r\n                    " +
                "A.EndAccount_Type = 1 And A.EndDate Is Not Null\r\n                " +
                "Order By A.EndDate Desc";
            DataTable datatable = SyBaseHelper.QueryOdbc(sql).Tables[0];
            bool isnor = true;
            // The default of 10 skips the recent-checkout warning. Shift changes, and checkouts
            // with no earlier end-of-day, keep this value.
            int index = 10;
            if (datatable.Rows.Count > 0 & isEndaccount)
            {
                // Truncated minutes since the last checkout. For example, a last EndDate 4.7
                // minutes ago gives index 4, which triggers the warning; one 12 minutes ago gives
                // 12 and does not.
                index = (int)(DateTime.Now - (DateTime)datatable.Rows[0]["EndDate"]).TotalMinutes;
            }
            if (index < 10)
            {
                TouchCashier.ChildWindow.UserWindow.EndAccountWarningMain eawm = new TouchCashier.ChildWindow.UserWindow.EndAccountWarningMain();
                eawm.Owner = this;
                eawm.ShowDialog();
                isnor = eawm.DialogResult == true;
            }
            // If the warning is not confirmed, the cashier report opens instead of the
            // checkout/shift window.
            if (!isnor)
            {
                PersonReport pr = new PersonReport();
                pr.Owner = this;
                pr.ShowDialog();
            }
            else
            {
                // isEndaccount true starts a checkout, and false starts a shift change.
                CommodityShift cs = new CommodityShift(isEndaccount, true, false);
                cs.Owner = this;
                cs.ShowDialog();
            }
        }
    }
}
