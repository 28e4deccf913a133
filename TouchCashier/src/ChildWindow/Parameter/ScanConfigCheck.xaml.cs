/*
 * Lets an operator move this POS terminal to another shop by scanning a configuration QR code, or
 * set up a fresh device first. Window_Loaded shows the current LocalConfig values and picks either
 * device-initialization mode or scan mode. ScanButton_Click refuses while an end-account period is
 * still open; otherwise it opens the scan dialog, snapshots the old settings into MachineChangeLog
 * and keeps the scanned settings in QRCodeConfigInfo. EnterButton_Click must come after a
 * successful scan: it checks the confirm code, QRConfigCheckSave writes the new settings, and
 * CloseTimer counts down, logs the change and restarts. InitDeviceButton_Click tests camera,
 * printer and cash box, saves the serial number, shows a QR code with the results and uploads
 * device info in the background.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Documents;

using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing;
using WPFMediaKit.DirectShow.Controls;
using DirectShowLib;
using libESPay.PayUtils;
using System.Drawing;
using System.Web;
using System.Net;
using System.Threading.Tasks;
using System.Linq;

using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.Print;
using TouchCashier.Model;
using TouchCashier.Model.Other;
using TouchCashier.Model.Cloud;
using ConfigurationModel = TouchCashier.Model.ConfigurationModel;

namespace TouchCashier.ChildWindow.Parameter
{
    /// <summary>
    /// ScanConfigCheck.xaml 的交互逻辑
    /// </summary>
    public partial class ScanConfigCheck : Window
    {
        /// <summary>
        /// 扫码配置对象
        /// </summary>
        public ConfigurationModel QRCodeConfigInfo { get; set; }
        /// <summary>
        /// 门店变更记录
        /// </summary>
        public MachineChangeLogModel MachineChangeLog { get; set; }
        /// <summary>
        /// 操作日志
        /// </summary>
        private string MessageLog { get; set; }
        /// <summary>
        /// 关闭计时器
        /// </summary>
        private DispatcherTimer CloseTimer { get; set; }
        /// <summary>
        /// 倒计时
        /// </summary>
        private int CountDown = 5;
        /// <summary>
        /// 是否重置计算机名称
        /// </summary>
        private bool IsResetComputerName { get; set; }
        #region 构造函数、资源释放
        /// <summary>
        /// 构造函数
        /// </summary>
        public ScanConfigCheck()
        {
            InitializeComponent();

            // The timer is created here but not started; only EnterButton_Click starts it after a
            // matching confirm code, and each one-second tick runs the countdown in
            // CloseTimer_Tick.
            CloseTimer = new DispatcherTimer();
            CloseTimer.Tick += new EventHandler(CloseTimer_Tick);
            CloseTimer.Interval = TimeSpan.FromSeconds(1);
        }
        #endregion

        #region 事件
        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger("用户选择了一键扫码配置操作!");

            txt_ServerpartName.Inlines.Clear();
            // The shop name is added as a separate bold run in brackets after the service area
            // name, the same layout ScanButton_Click uses for the old and new names.
            txt_ServerpartName.Inlines.Add(new Run(LocalConfig.Name_ServerPart) { FontWeight = FontWeights.Normal });
            txt_ServerpartName.Inlines.Add(new Run("【" + LocalConfig.Name_Shop + "】") { FontWeight = FontWeights.Bold });
            txt_ServerpartCode.Text = LocalConfig.Code_ServerPart;
            txt_ShopCode.Text = LocalConfig.Code_Shop;
            txt_MachineCode.Text = LocalConfig.Code_Machine;
            txt_ExpiryDate.Text = LocalConfig.GetLocalConfig("ExpiryDate", "");
            txt_ServerIP.Text = LocalConfig.ServerIp;
            txt_MacAddress.Text = LocalConfig.MacAddress;
            string str_MobilePayOperators;
            MobilePayOperators MobilePayOperators;
            // If the stored operator string names a MobilePayOperators member, its description is
            // shown; otherwise, e.g. an empty or unknown value, the raw stored string is shown
            // unchanged.
            if (Enum.TryParse(LocalConfig.MobilePayOperators, out MobilePayOperators))
            {
                str_MobilePayOperators = EnumHelper.GetEnumDesc(MobilePayOperators);
            }
            else
            {
                str_MobilePayOperators = LocalConfig.MobilePayOperators;
            }
            txt_MobilePayOperators.Text = str_MobilePayOperators;
            txt_MobilePayService.Text = LocalConfig.ServicePort;
            txt_DeviceSerialNo.Text = LocalConfig.SerialNo;

            // Initialization mode needs a blank SerialNo and also a blank serverpart or shop code,
            // or a blank machine code. Example: SerialNo empty with all three codes set gives scan
            // mode. Any non-blank SerialNo gives scan mode whatever the codes are.
            if (string.IsNullOrWhiteSpace(LocalConfig.SerialNo) &&
                (!(!string.IsNullOrWhiteSpace(LocalConfig.Code_ServerPart) && !string.IsNullOrWhiteSpace(LocalConfig.Code_Shop)) || string.IsNullOrWhiteSpace(LocalConfig.Code_Machine)))
            {
                btn_InitDevice.Visibility = Visibility.Visible;
                txt_Message.Text = "请点击【设备初始化】填写设备序列号";
            }
            else
            {
                // In scan mode the confirm-code grid stays hidden until a scan succeeds in
                // ScanButton_Click.
                grid_CheckCode.Visibility = Visibility.Collapsed;
                btn_Scan.Visibility = Visibility.Visible;
                TouchCashier.WorkUtils.Other.Enumeration.OwnerUnitName OwnerUnit;
                // The TryParse result is not checked; on failure OwnerUnit holds the enum's
                // default value, and the comparison below is made against that.
                Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnit);
                if (OwnerUnit == TouchCashier.WorkUtils.Other.Enumeration.OwnerUnitName.lorsanix)
                {
                    btn_ScanInvoice.Visibility = Visibility.Visible;
                }
                txt_Message.Text = "请点击【扫码修改配置】扫码配置使用门店";
            }
        }
        /// <summary>
        /// 窗体键盘监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window, which runs Window_Closed and stops any camera preview.
            switch (e.Key)
            {
                case Key.Escape: this.Close(); break;

            }
            // Alt+F4 is reported as SystemKey, so the check is on SystemKey rather than Key;
            // marking it handled stops the event from going any further.
            if (e.SystemKey == Key.F4) { e.Handled = true; }
        }
        /// <summary>
        /// 扫码配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;

            #region 判断是否可以扫码修改
            // Looks for an end-account period of type 1 with no EndDate for the current
            // serverpart, shop and machine. Each value passes through SqlValue, which doubles
            // single quotes before they are placed between quotes.
            string sql = @"Select EndAccount_Code,StartDate From T_EndAccount_New
                        Where ServerpartCode = '" + SqlValue(LocalConfig.Code_ServerPart) + @"' And 
                            ShopCode = '" + SqlValue(LocalConfig.Code_Shop) + @"' And 
                            MachineCode = '" + SqlValue(LocalConfig.Code_Machine) + @"' And 
                            EndDate Is Null And EndAccount_Type = 1";
            // Tables[0] is the first result set; any row means an open period, and the scan is
            // refused.
            DataTable dt_Account = SyBaseHelper.QueryOdbc(sql).Tables[0];
            if (dt_Account.Rows.Count > 0)
            {
                LoggerHelper.WriteLogger("原门店存在未日结账期，等待完成日结操作");
                // Only the first open period's EndAccount_Code is used to find a cashier session
                // that also has no EndDate.
                sql = string.Format(@"Select SellWorker_Code,StartDate From T_PersonSell_New
                    Where EndAccount_Code = '{0}' And EndDate Is Null", SqlValue(Convert.ToString(dt_Account.Rows[0]["EndAccount_Code"])));
                DataTable dt_CashWorker = SyBaseHelper.QueryOdbc(sql).Tables[0];

                string str_Text = "";
                if (dt_CashWorker.Rows.Count > 0)
                {
                    // The text joins the cashier code, the name returned by
                    // LocalConfig.QueryCashWorker for that code, and the session's login time.
                    str_Text = string.Format("收银员[{0}]", dt_CashWorker.Rows[0]["SellWorker_Code"]) + LocalConfig.QueryCashWorker(dt_CashWorker.Rows[0]["SellWorker_Code"].ToString()).SellWorkerName + "\r\n" + string.Format("在{0}登录后未结账\r\n请登录结账后再扫码修改配置", dt_CashWorker.Rows[0]["StartDate"]);
                }
                else
                {
                    // With no open cashier session, the period's own StartDate is shown instead.
                    str_Text = string.Format("收银员在{0}登录后未结账\r\n请登录结账后再扫码修改配置", dt_Account.Rows[0]["StartDate"]);
                }

                // After this modal warning nothing has changed, and the button is enabled again at
                // the end of the method.
                MessageWarningMain MessageWarningMain = new MessageWarningMain(false, str_Text) { Owner = this };
                MessageWarningMain.ShowDialog();
            }
            else
            {
                #region 显示扫码配置
                // The scan dialog is modal. Only DialogResult true continues; a cancelled scan
                // leaves the display and all stored values as they were.
                ScanConfigQrCode ScanConfigQrCode = new ScanConfigQrCode() { Owner = this };
                ScanConfigQrCode.ShowDialog();
                // Old values are copied from LocalConfig before anything is saved, so
                // CloseTimer_Tick can later compare them with the reloaded configuration and write
                // both old and new values to the change log.
                if (ScanConfigQrCode.DialogResult == true)
                {
                    //设置门店变更日志信息
                    MachineChangeLog = new MachineChangeLogModel
                    {
                        MachineChangeLog_Guid = Guid.NewGuid().ToString("N"),
                        MachineChangeLog_Mac = LocalConfig.MacAddress,
                        MachineCode_Old = LocalConfig.Code_Machine,
                        ServerpartCode_Old = LocalConfig.Code_ServerPart,
                        ServerpartName_Old = LocalConfig.Name_ServerPart,
                        ShopCode_Old = LocalConfig.Code_Shop,
                        ShopName_Old = LocalConfig.Name_Shop,
                        ServerIP_Old = LocalConfig.ServerIp,
                        ServicePort_Old = LocalConfig.ServicePort,
                        MobilePayOperators_Old = LocalConfig.MobilePayOperators,
                        ExpiryDate_Old = LocalConfig.GetLocalConfig("ExpiryDate", "")
                    };
                    //保存门店配置信息
                    QRCodeConfigInfo = ScanConfigQrCode.QRCodeConfigInfo;
                    //界面状态设置
                    txt_ServerpartName.Inlines.Clear();
                    // Names are URL-decoded for display; the old names read from LocalConfig go
                    // through the same decoding.
                    txt_ServerpartName.Inlines.Add(new Run(HttpUtility.UrlDecode(MachineChangeLog.ServerpartName_Old)) { FontWeight = FontWeights.Normal });
                    txt_ServerpartName.Inlines.Add(new Run("【" + HttpUtility.UrlDecode(MachineChangeLog.ShopName_Old) + "】") { FontWeight = FontWeights.Bold });
                    txt_ServerpartName.Inlines.Add(new Run("  →  ") { FontWeight = FontWeights.Normal });
                    txt_ServerpartName.Inlines.Add(new Run(HttpUtility.UrlDecode(QRCodeConfigInfo.ServerpartName)) { FontWeight = FontWeights.Normal });
                    txt_ServerpartName.Inlines.Add(new Run("【" + HttpUtility.UrlDecode(QRCodeConfigInfo.ShopName) + "】") { FontWeight = FontWeights.Bold });
                    // Each row shows the change as old → new, e.g. "001 → 002" for the serverpart
                    // code.
                    txt_ServerpartCode.Text = MachineChangeLog.ServerpartCode_Old + " → " + QRCodeConfigInfo.ServerpartCode;
                    txt_ShopCode.Text = MachineChangeLog.ShopCode_Old + " → " + QRCodeConfigInfo.ShopCode;
                    txt_MachineCode.Text = MachineChangeLog.MachineCode_Old + " → " + QRCodeConfigInfo.MachineCode;
                    txt_ExpiryDate.Text = MachineChangeLog.ExpiryDate_Old + " → " + QRCodeConfigInfo.ExpiryDate;
                    txt_ServerIP.Text = MachineChangeLog.ServerIP_Old + " → " + QRCodeConfigInfo.ServerIP;
                    string str_MobilePayOperators_Old, str_MachineCode_New;
                    // MachineCode_New and str_MachineCode_New hold the new mobile pay operator,
                    // not a machine code; it gets the same enum-or-raw display rule as the old
                    // value.
                    MobilePayOperators MobilePayOperators_Old, MachineCode_New;
                    if (Enum.TryParse(MachineChangeLog.MobilePayOperators_Old, out MobilePayOperators_Old))
                    {
                        str_MobilePayOperators_Old = EnumHelper.GetEnumDesc(MobilePayOperators_Old);
                    }
                    else
                    {
                        str_MobilePayOperators_Old = MachineChangeLog.MobilePayOperators_Old;
                    }
                    if (Enum.TryParse(QRCodeConfigInfo.MobilePayOperators, out MachineCode_New))
                    {
                        str_MachineCode_New = EnumHelper.GetEnumDesc(MachineCode_New);
                    }
                    else
                    {
                        str_MachineCode_New = QRCodeConfigInfo.MobilePayOperators;
                    }
                    txt_MobilePayOperators.Text = str_MobilePayOperators_Old + " → " + str_MachineCode_New;
                    txt_MobilePayService.Text = MachineChangeLog.ServicePort_Old + " → " + QRCodeConfigInfo.ServicePort;
                    // The window now switches to the confirm step: the code grid is shown and the
                    // QR image, camera preview, invoice button and scan button are hidden, so no
                    // second scan can start from this window.
                    txt_Message.Text = "请输入配置确认码完成扫码配置。";
                    grid_CheckCode.Visibility = Visibility.Visible;
                    imgQrCode.Visibility = Visibility.Collapsed;
                    mediaCapVideo.Visibility = Visibility.Collapsed;
                    btn_ScanInvoice.Visibility = Visibility.Collapsed;
                    (sender as Button).Visibility = Visibility.Collapsed;
                    // The box is cleared and focused so the code can be typed straight away; Enter
                    // in it goes through TextBox_KeyDown.
                    txt_CheckCode.Text = "";
                    txt_CheckCode.Focus();
                }
                #endregion
            }
            #endregion
            (sender as Button).IsEnabled = true;
        }
        /// <summary>
        /// 确认扫码配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the box does the same check and save as the confirm button, including
                // building the natural-day account for the old shop first.
                EnterButton_Click(btn_Enter, null);
            }
        }
        /// <summary>
        /// 确认扫码配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            // The confirm runs only while the sending button is visible; TextBox_KeyDown passes
            // btn_Enter, so Enter in the box does nothing while that button is hidden.
            if ((sender as Button).Visibility == System.Windows.Visibility.Visible)
            {
                // An exact, case-sensitive string comparison. QRCodeConfigInfo must already have
                // been set by a successful scan in ScanButton_Click.
                if (txt_CheckCode.Text == QRCodeConfigInfo.CheckCode)
                {
                    // The natural-day account for today is built only when the old shop has all
                    // three codes. errorMsg starts with a header line, is passed by ref, and
                    // whatever ReportQuery.NaturalDayAccount leaves in it is logged.
                    if (!string.IsNullOrWhiteSpace(LocalConfig.Code_ServerPart) &&
                        !string.IsNullOrWhiteSpace(LocalConfig.Code_Shop) &&
                        !string.IsNullOrWhiteSpace(LocalConfig.Code_Machine))
                    {
                        string errorMsg = "开始生成原门店当天自然日对账数据\r\n";
                        ReportQuery.NaturalDayAccount(DateTime.Today, ref errorMsg);
                        LoggerHelper.WriteLogger(errorMsg);
                    }
                    // QRConfigCheckSave catches its own exceptions, so the countdown starts
                    // whether or not every setting was written.
                    QRConfigCheckSave();
                    CloseTimer.Start();
                }
                else
                {
                    // On a wrong code, the box is refocused and its text selected, so the next
                    // input replaces it.
                    txt_Message.Text = "扫码配置确认码错误，请重新输入。";
                    txt_CheckCode.Focus();
                    txt_CheckCode.SelectAll();
                }
            }
        }
        /// <summary>
        /// 保存扫码配置信息
        /// </summary>
        private void QRConfigCheckSave()
        {
            #region 一.修改扫码配置
            // Each setting is written only when the scanned value is not blank; a blank field
            // keeps the current local value. Example: an empty ServicePort leaves service_port
            // untouched.
            try
            {
                txt_Message.Text = "正在保存配置信息，请稍侯...";

                LoggerHelper.WriteLogger("开始保存新的配置信息到本地");
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.ServerIP))
                {
                    LocalConfig.UpdateLocalConfig("server_ip", QRCodeConfigInfo.ServerIP);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.ServicePort))
                {
                    LocalConfig.UpdateLocalConfig("service_port", QRCodeConfigInfo.ServicePort);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.DataServicePort))
                {
                    LocalConfig.UpdateLocalConfig("DataServicePort", QRCodeConfigInfo.DataServicePort);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.ServerpartCode))
                {
                    LocalConfig.UpdateLocalConfig("serverpartcode", QRCodeConfigInfo.ServerpartCode);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.ServerpartName))
                {
                    // The serverpart name is stored URL-decoded, while QRCodeConfigInfo keeps the
                    // encoded form.
                    LocalConfig.UpdateLocalConfig("serverpartname", HttpUtility.UrlDecode(QRCodeConfigInfo.ServerpartName));
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.ShopCode))
                {
                    LocalConfig.UpdateLocalConfig("shopcode", QRCodeConfigInfo.ShopCode);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.MachineCode))
                {
                    LocalConfig.UpdateLocalConfig("machinecode", QRCodeConfigInfo.MachineCode);
                    // The target computer name is "POS" plus the machine code, e.g. machine code
                    // 0123 gives POS0123. The rename is attempted only when the host name differs.
                    // Its result decides in CloseTimer_Tick whether to reboot; otherwise
                    // IsResetComputerName stays false.
                    if (Dns.GetHostName() != "POS" + QRCodeConfigInfo.MachineCode)
                        IsResetComputerName = PCDeviceHelper.SetComputerName("POS" + QRCodeConfigInfo.MachineCode);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.ExpiryDate))
                {
                    LocalConfig.UpdateLocalConfig("expirydate", QRCodeConfigInfo.ExpiryDate);
                }
                if (!string.IsNullOrWhiteSpace(QRCodeConfigInfo.MobilePayOperators))
                {
                    LocalConfig.UpdateLocalConfig("MobilePayOperators", QRCodeConfigInfo.MobilePayOperators);
                }
                #endregion
                // The 5 seconds in this text matches the starting value of CountDown.
                txt_Message.Text = "扫码配置成功,系统将在5秒后重启!";
            }
            catch (Exception error)
            {
                // An exception stops the remaining writes, but settings already written before it
                // stay changed.
                txt_Message.Text = "扫码配置失败，请重试!";
                LoggerHelper.WriteLogger("扫码配置失败：" + error.Message);
            }
        }
        /// <summary>
        /// 关闭计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CloseTimer_Tick(object sender, EventArgs e)
        {
            // The first tick lowers 5 to 4, so the message counts 4, 3, 2, 1, 0; zero comes on the
            // fifth tick. The timer is never stopped, because Environment.Exit ends the process.
            CountDown--;
            txt_Message.Text = "扫码配置成功,系统将在" + CountDown + "秒后重启!";

            if (CountDown == 0)
            {
                try
                {
                    // The configuration is reloaded so the Code_* and ServerIp values compared
                    // below are the newly saved ones. Only a change of machine code, serverpart
                    // code, shop code or server IP is logged; a change of only the port, operator
                    // or expiry date is not. MachineChangeLog is null if no scan completed.
                    LocalConfig.LocalConfiguration();
                    //记录变更日志
                    if (MachineChangeLog != null && 
                        (MachineChangeLog.MachineCode_Old != LocalConfig.Code_Machine || 
                        MachineChangeLog.ServerpartCode_Old != LocalConfig.Code_ServerPart || 
                        MachineChangeLog.ShopCode_Old != LocalConfig.Code_Shop || 
                        MachineChangeLog.ServerIP_Old != LocalConfig.ServerIp))
                    {
                        LoggerHelper.WriteLogger("保存门店变更记录信息至数据库");
                        #region 记录机器变更日志表
                        // The GUID goes in without SqlValue; the "N" format is plain hex digits.
                        // The operation time is formatted as yyyy/MM/dd HH:mm:ss inside
                        // DATETIME(...).
                        string strSql = @"Insert Into T_MachineChangelog (MachineChangeLog_Guid,
                            MachineChangeLog_Mac,MachineCode_Old,MachineCode_New,
                            ServerpartCode_Old,ServerpartCode_New,ShopCode_Old,ShopCode_New,
                            ServerIP_Old,ServerIP_New,ExpiryDate_Old,ExpiryDate_New,Operate_Date) 
                        VALUES ('" + MachineChangeLog.MachineChangeLog_Guid + @"',
                            '" + SqlValue(MachineChangeLog.MachineChangeLog_Mac) + @"',
                            '" + SqlValue(MachineChangeLog.MachineCode_Old) + @"','" + SqlValue(LocalConfig.Code_Machine) + @"',
                            '" + SqlValue(MachineChangeLog.ServerpartCode_Old) + @"','" + SqlValue(LocalConfig.Code_ServerPart) + @"',
                            '" + SqlValue(MachineChangeLog.ShopCode_Old) + @"','" + SqlValue(LocalConfig.Code_Shop) + @"',
                            '" + SqlValue(MachineChangeLog.ServerIP_Old) + @"','" + SqlValue(LocalConfig.ServerIp) + @"',
                            '" + SqlValue(MachineChangeLog.ExpiryDate_Old) + @"','" + SqlValue(LocalConfig.GetLocalConfig("ExpiryDate", "")) + @"',
                            DATETIME('" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + @"'))";
                        // The insert runs through SyBaseHelper.ExecuteSqlTran; a failure here
                        // skips the cloud notice below.
                        SyBaseHelper.ExecuteSqlTran(strSql);
                        #endregion
                        // Old names come from MachineChangeLog as stored, without decoding; new
                        // names are decoded from QRCodeConfigInfo.
                        string MsgData = "原门店：[" + MachineChangeLog.ServerpartCode_Old + "]" + MachineChangeLog.ServerpartName_Old + "[" + MachineChangeLog.ShopCode_Old + "]" + MachineChangeLog.ShopName_Old + "，变更为：[" + LocalConfig.Code_ServerPart + "]" + HttpUtility.UrlDecode(QRCodeConfigInfo.ServerpartName) + "[" + LocalConfig.Code_Shop + "]" + HttpUtility.UrlDecode(QRCodeConfigInfo.ShopName);
                        // The change is also sent as a cloud log event of type 更换业态, with
                        // NotifyUploadState set to true.
                        CloudLogger.SocketLoggerNotifyEvent(null, new NotifyEventArgs
                        {
                            NotifyLoggerMessage = MsgData,
                            NotifyLoggerTime = DateTime.Now,
                            NotifyLoggerType = TouchCashier.WorkUtils.Other.Enumeration.LoggerType.更换业态,
                            NotifyUploadState = true
                        });
                    }
                }
                catch (Exception error)
                {
                    // Any failure in reloading, inserting or notifying is only logged; the restart
                    // below still runs.
                    LoggerHelper.WriteLogger("记录变更机器配置日志失败：" + error.Message);
                }
                // After a successful rename, shutdown.exe is started with -r (restart), -f (force
                // running programs closed) and -t 0 (no delay); otherwise AutoUpdateEx.exe is
                // launched. A failure to start either process is ignored.
                if (IsResetComputerName)
                {
                    try
                    {
                        //重启计算机(并忽略是否正在运行程序)
                        System.Diagnostics.Process.Start("shutdown.exe", "-r -f -t 0");
                    }
                    catch
                    { }
                }
                else
                {
                    try
                    {
                        System.Diagnostics.Process.Start("AutoUpdateEx.exe");
                    }
                    catch
                    { }
                }
                // The process always exits here after the reboot or update launch has been
                // attempted.
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// 开始设备初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InitDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            string str_BaseInfoDesc = "";
            // Each flag becomes 1 or 0 in the QR URL, and str_BaseInfoDesc collects a
            // comma-separated result text for the upload.
            int isCameraOk = 0, isPrintOk = 0, isCashboxOk = 0;
            // Only DialogResult true from the serial-number dialog starts the checks; otherwise
            // the button is just enabled again.
            DeviceInitConfig DeviceInitConfig = new DeviceInitConfig() { Owner = this };
            DeviceInitConfig.ShowDialog();
            if (DeviceInitConfig.DialogResult == true)
            {
                LoggerHelper.WriteLogger("开始进行设备初始化操作");
                // The serial number is set in memory now but written to the local config only
                // after all three checks.
                LocalConfig.SerialNo = DeviceInitConfig.DeviceSerialNo;
                LoggerHelper.WriteLogger("填写了序列号：" + LocalConfig.SerialNo);
                //摄像头
                if (MultimediaUtil.VideoInputDevices.Any())
                {
                    // The first video input device is played in the preview, and a found camera
                    // counts as working without asking the operator.
                    mediaCapVideo.VideoCaptureDevice = MultimediaUtil.VideoInputDevices[0];
                    mediaCapVideo.Play();
                    mediaCapVideo.Visibility = Visibility.Visible;
                    isCameraOk = 1;
                    LoggerHelper.WriteLogger("检测到摄像头已正确安装。");
                    // A comma is added only when text already exists, e.g. "摄像头正常,打印机正常,钱箱不正常"
                    // after three checks.
                    str_BaseInfoDesc += (string.IsNullOrWhiteSpace(str_BaseInfoDesc) ? "" : ",") + "摄像头正常";
                }
                else
                {
                    // With no camera found, the operator's answer decides the flag: only "可以使用"
                    // (DialogResult true) sets it to 1.
                    List<Run> messages = new List<Run> { new Run("未检测到摄像头，请检查摄像头是否可以正常使用。") };
                    MessageWarningMain MessageWarningMain = new MessageWarningMain(messages, true, 0) { YesContent = "可以使用", NoContent = "不能使用", Owner = this };
                    MessageWarningMain.ShowDialog(); isCameraOk = MessageWarningMain.DialogResult == true ? 1 : 0;
                    LoggerHelper.WriteLogger("未检测到摄像头，测试人员人工检查摄像头[" + (MessageWarningMain.DialogResult == true ? "已" : "未") + "正确安装]。");
                    str_BaseInfoDesc += (string.IsNullOrWhiteSpace(str_BaseInfoDesc) ? "" : ",") + "摄像头" + (MessageWarningMain.DialogResult == true ? "正常" : "不正常");
                }
                //打印机
                Task.Factory.StartNew(() =>
                {
                    // The test ticket prints on a worker thread while the dialog waits; the
                    // operator's answer, not the print call, sets isPrintOk.
                    ReportPrint.PrintPracticeRePrintTicket(DateTime.Now);
                });
                List<Run> messages1 = new List<Run> { new Run("请检查小票打印机是否已打印出测试小票。") };
                MessageWarningMain MessageWarningMain1 = new MessageWarningMain(messages1, true, 0) { YesContent = "已打印", NoContent = "未打印", Owner = this };
                MessageWarningMain1.ShowDialog(); isPrintOk = MessageWarningMain1.DialogResult == true ? 1 : 0;
                LoggerHelper.WriteLogger("测试人员人工检查小票打印机[" + (MessageWarningMain1.DialogResult == true ? "已" : "未") + "正常打印]。");
                str_BaseInfoDesc += (string.IsNullOrWhiteSpace(str_BaseInfoDesc) ? "" : ",") + "打印机" + (MessageWarningMain1.DialogResult == true ? "正常" : "不正常");
                //钱箱
                Task.Factory.StartNew(() =>
                {
                    // The cash box is opened on a worker thread the same way, and the operator
                    // confirms the result.
                    PrintDeviceHelper.LptOpenBox();
                });
                List<Run> messages2 = new List<Run> { new Run("请检查钱箱是否已正常打开。") };
                MessageWarningMain MessageWarningMain2 = new MessageWarningMain(messages2, true, 0) { YesContent = "已打开", NoContent = "未打开", Owner = this };
                MessageWarningMain2.ShowDialog(); isCashboxOk = MessageWarningMain2.DialogResult == true ? 1 : 0;
                LoggerHelper.WriteLogger("测试人员人工检查钱箱[" + (MessageWarningMain2.DialogResult == true ? "已" : "未") + "正常打开]。");
                str_BaseInfoDesc += (string.IsNullOrWhiteSpace(str_BaseInfoDesc) ? "" : ",") + "钱箱" + (MessageWarningMain2.DialogResult == true ? "正常" : "不正常");

                //保存序列号
                LocalConfig.UpdateLocalConfig("SerialNo", LocalConfig.SerialNo);
                txt_DeviceSerialNo.Text = LocalConfig.SerialNo;
                // After initialization the scan button is shown, so moving the device to a shop
                // can follow in the same window.
                txt_Message.Text = "设备初始化成功，请扫描二维码上传设备信息。";
                btn_Scan.Visibility = Visibility.Visible;
                //生成上传设备信息二维码
                var barcode = new ZXing.BarcodeWriter() { Format = ZXing.BarcodeFormat.QR_CODE, Options = new QrCodeEncodingOptions { DisableECI = true, CharacterSet = "UTF-8", ErrorCorrection = ErrorCorrectionLevel.L, Width = (int)imgQrCode.Height - 5, Height = (int)imgQrCode.Height - 5 } };
                // The MAC address and serial number are URL-encoded; the three check flags are
                // added as 0 or 1 values.
                string scanUrl = "http://device-scan.example/Scan/device.html?mac=" + HttpUtility.UrlEncode(LocalConfig.MacAddress) +
                    "&sn=" + HttpUtility.UrlEncode(LocalConfig.SerialNo) + string.Format("&camera={0}&print={1}&cashbox={2}", isCameraOk, isPrintOk, isCashboxOk);
                // The bitmap is sized from imgQrCode.Height minus 5 and turned into a WPF image
                // source for display.
                Bitmap bitmap = barcode.Write(scanUrl);
                imgQrCode.Source = Auxiliary.CreateSourceFromBitmap(bitmap);
                imgQrCode.Visibility = Visibility.Visible;
                (sender as Button).Visibility = Visibility.Collapsed;

                //上传设备信息
                new Task(() =>
                {
                    // The upload runs on a background task, so the window stays usable.
                    // str_BaseInfoDesc is captured by the closure after all checks have filled it.
                    try
                    {
                        object objparam = new
                        {
                            Machine_MacAddress = LocalConfig.MacAddress
                        };
                        // Device info is uploaded only when the cloud has no record for this MAC
                        // address, so initializing a known device again uploads nothing.
                        List<MachineBaseInfoModel> LibMachineBaseInfo = CloudTransfer.GetMachineBaseInfoList<object>(1, objparam);
                        if (LibMachineBaseInfo.Count == 0)
                        {
                            MachineBaseInfoModel MachineBaseInfo = new MachineBaseInfoModel
                            {
                                Machine_MacAddress = LocalConfig.MacAddress,
                                Machine_SerNo = LocalConfig.SerialNo,
                                Operate_Date = DateTime.Now,
                                MachineBaseInfo_Desc = str_BaseInfoDesc
                            };
                            CloudTransfer.SynchroMachineBaseInfo<MachineBaseInfoModel>(MachineBaseInfo);
                        }
                    }
                    catch (Exception error)
                    {
                        // Upload failures are only logged; the window shows no message.
                        LoggerHelper.WriteLogger("设备初始化上传失败：" + error.Message);
                    }
                }).Start();
            }
            (sender as Button).IsEnabled = true;
        }
        /// <summary>
        /// 扫发票配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScanInvoiceButton_Click(object sender, RoutedEventArgs e)
        {
            // The invoice scan dialog is modal, and its result is not used here.
            ScavengConfig ScavengConfig = new ScavengConfig() { Owner = this };
            ScavengConfig.ShowDialog();
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closed, which releases the camera if it is playing.
            this.Close();
        }
        /// <summary>
        /// 扫码界面关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Only a playing preview is stopped; the camera is started only by
            // InitDeviceButton_Click.
            if (mediaCapVideo.IsPlaying)
            {
                mediaCapVideo.Stop();

                //释放摄像头资源
                if (mediaCapVideo.VideoCaptureDevice != null && mediaCapVideo.VideoCaptureDevice != null)
                {
                    // Disposing the capture device frees the camera for other windows after the
                    // preview stops.
                    mediaCapVideo.VideoCaptureDevice.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlValue(string value)
        {
            // Doubles each single quote, e.g. O'Neil becomes O''Neil; null stays null, and in
            // string concatenation null adds nothing, giving '' in the SQL.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
