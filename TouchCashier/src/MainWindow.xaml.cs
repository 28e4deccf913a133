/*
 * Drives the cashier login window. On load it requires at least 500 MB free on drive C and makes
 * sure the local database answers, starting its server and showing a connection dialog if it does
 * not. It then hands POS data preparation and configuration loading to a background thread, which
 * posts its UI changes back through the Dispatcher. Button_Click runs the login checks in order
 * (local time, credentials, unsettled accounts, an already signed-in shift) and then starts
 * Login_User on a background thread. On success that thread opens the keyboard or touch sales
 * window, chosen by two mutually exclusive check boxes, and closes this one. Keyboard shortcuts
 * reuse Button_Click by passing the matching button, and the on-screen keyboard's margin doubles
 * as its shown or hidden state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TouchCashier.ChildWindow.CommodityManage;
using TouchCashier.ChildWindow.Parameter;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Background thread that runs Login_User; Button_Click starts a new one only when this is
        /// null or has finished, and only while IsLogin is false.
        /// </summary>
        private System.Threading.Thread LoginThread { get; set; }
        /// <summary>
        /// Set true when a login thread starts and reset only by LoginFail, so a second login
        /// cannot start while one is pending; on success the window closes without resetting it.
        /// </summary>
        bool IsLogin = false;
        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 启动
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // These image controls are filled through an Image property from the project resources
            // before any startup check runs.
            this.imgload.Image = global::TouchCashier.Properties.Resources.登录状态;
            this.imga.Image = global::TouchCashier.Properties.Resources.load;
            this.PictureFigr.Image = global::TouchCashier.Properties.Resources.扫描指纹;
            this.PictureFace.Image = global::TouchCashier.Properties.Resources.人脸识别;
            LoggerHelper.WriteLogger(@"///【------------------------【" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + @"】收银系统开始启动...------------------------】///" + "\r\n");

            //检测系统盘剩余空间
            long freeSpace = PCDeviceHelper.GetHardDiskFreeSpace("C");//剩余空间，单位B
            // Threshold is 1024 × 1024 × 500 = 524,288,000 bytes; with, for example, 400 MB
            // (419,430,400 B) free, the check below fails and startup stops.
            long freeSystemDisk = 1024L * 1024L * 500L;//500M下限
            if (freeSpace < freeSystemDisk)
            {
                LoggerHelper.WriteLogger(@"///【------------------------【" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + @"】收银系统启动失败，C盘空间不足------------------------】///" + "\r\n");

                // The warning is built from Runs so that the middle phrase can be red and bold
                // within one message.
                List<Run> runList = new List<Run>()
                {
                    new Run("系统[C]盘"),
                    new Run("剩余空间不足，"){Foreground=Brushes.Red,FontWeight=FontWeights.Bold},
                    new Run("收银软件启动失败\n"),
                    new Run("请清理后重新启动收银软件！")
                };
                MessageWarningMain message = new MessageWarningMain(runList) { Owner = this };
                message.ShowDialog();
                // Starts explorer.exe before exiting; a failure to launch it is swallowed so the
                // exit still happens.
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe");
                }
                catch
                {
                }
                // Ends the whole process at once, so no later startup step runs after this
                // warning.
                Environment.Exit(0);
            }
            else
            {
                LoggerHelper.WriteLogger("///" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " C盘剩余空间：" + FileHelper.ConvertSize(freeSpace) + "///" + "\r\n");

                //建立本地数据库连接
                if (!SyBaseHelper.TestConnect())
                {
                    // When the local database does not answer, tries to launch dbsrv12.exe from
                    // the program folder against datebase\hydb.db; launch errors are swallowed and
                    // the ConnDetection dialog below is shown either way.
                    try
                    {
                        string str_dbsrv_Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbsrv12.exe");
                        string str_dbsrvdb_Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datebase", "hydb.db");
                        // The option string ends with -n followed by this machine's host name, and
                        // is appended after the quoted database path.
                        string str_arg = " -os 10240k -m -c 8m -q -n " + System.Net.Dns.GetHostName();
                        System.Diagnostics.Process.Start(str_dbsrv_Path, "\"" + str_dbsrvdb_Path + "\"" + str_arg);
                    }
                    catch
                    {
                    }
                    // Modal, so startup waits here until the dialog closes; its result is not
                    // checked before continuing.
                    ConnDetection ss = new ConnDetection();
                    ss.ShowDialog();
                }
                //本地时间开始计量
                TouchCashier.WorkUtils.LocalConfig.Timer_LocalDateTime.Start();
                //获取当前版本号
                TxtVersion.Text = "YSv" + System.Windows.Forms.Application.ProductVersion;
                TxtVersion.Foreground = Brushes.Black;
                //POS数据整理
                new System.Threading.Thread(Loading) { IsBackground = true }.Start();
                // The Loading thread is started before the loading grid is shown; Loading hides
                // the grid again from the Dispatcher once configuration has loaded.
                Grid_Load.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 加载
        /// </summary>
        private void Loading()
        {
            // Runs on the background thread from Window_Loaded, so every control change is posted
            // through Dispatcher.BeginInvoke. str_Result collects log text from the database
            // update and configuration steps and is written as one entry.
            string str_Result = "";
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => { TxtLoad.Text = "正在加载系统设置,请稍候..."; }));
            //POS本地数据库整理
            TouchCashier.WorkUtils.Other.DataBaseUpdate.PosDataBaseUpdate(ref str_Result);
            //加载本地文件配置
            if (!LocalConfig.LocalConfiguration())
            {
                // First start with no usable local configuration: the UI thread shows
                // ScanConfigCheck modally, then starts AutoUpdateEx.exe and exits; the process
                // ends whether or not the updater launches.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
              new System.Threading.ThreadStart(() =>
              {
                  TxtLoad.Text = "首次启动，请配置系统门店参数...";
                  ScanConfigCheck op = new ScanConfigCheck { Owner = this };
                  op.ShowDialog();
                  try
                  {
                      System.Diagnostics.Process.Start("AutoUpdateEx.exe");
                      Environment.Exit(0);
                  }
                  catch (Exception)
                  {
                      Environment.Exit(0);
                  }
              }));
            }
            else
            {
                // GetConfig's text and a completion line are appended, so one log entry holds the
                // database update result, the loaded configuration and the finish time.
                str_Result += TouchCashier.WorkUtils.Loading.GetConfig() + "\r\n";
                str_Result += @"///------------收银系统启动加载完成【" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "】，等待用户登录------------///" + "\r\n";
                LoggerHelper.WriteLogger(str_Result);

                try
                {
                    // The half-hour time check runs only when the service area, shop and machine
                    // codes are all non-blank; any exception is swallowed so a failed check does
                    // not stop startup.
                    if (!string.IsNullOrWhiteSpace(LocalConfig.Code_ServerPart) && !string.IsNullOrWhiteSpace(LocalConfig.Code_Shop) && !string.IsNullOrWhiteSpace(LocalConfig.Code_Machine))
                    {
                        TouchCashier.WorkUtils.Check.CheckTimeAuto.HalfHourTick();
                    }
                }
                catch
                {
                }
                // The rest of startup runs on the UI thread: it launches data calibration as a
                // separate task, starts the state feedback and cloud socket clients, and fills the
                // login screen from configuration.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
              new System.Threading.ThreadStart(() =>
              {
                  //数据清理、压实启动
                  new System.Threading.Tasks.Task(() => TouchCashier.WorkUtils.Loading.CalibrateMyData()).Start();

                  LocalConfig.StateFeedback.Start();
                  LocalConfig.CloudSuperSocketClient.Start();

                  //设置软件版本
                  TxtSoftwareName.Text = LocalConfig.Name_SoftWare;
                  // The two mode boxes are kept opposite; touch mode from configuration checks
                  // cb_Touch and clears cb_Key.
                  cb_Touch.IsChecked = LocalConfig.IsTouch;
                  cb_Key.IsChecked = !cb_Touch.IsChecked;

                  //设置企业Logo
                  Enum.TryParse(LocalConfig.OwnerUnit_ID, out Enumeration.OwnerUnitName ownerName);
                  // When OwnerUnit_ID does not parse, TryParse leaves ownerName at the enum's
                  // default value, and that value then goes to the logo lookup.
                  if (ownerName == Enumeration.OwnerUnitName.stig)//特定业主单位，隐藏Logo
                  {
                      img_logo.Visibility = Visibility.Hidden;
                  }
                  else
                  {
                      // The logo path returned by OwnerLogoHelper is loaded as a relative URI.
                      img_logo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(OwnerLogoHelper.LogoNoNameByLogin(ownerName), UriKind.Relative));
                  }

                  Grid_Load.Visibility = Visibility.Hidden;

                  //自动登录
                  if (LocalConfig.IsAutoLogon)//如果开启了自动登录
                  {
                      // Finds the worker assigned to this service area, shop and machine whose
                      // assignment has no end date, matching worker codes case-insensitively; each
                      // configured code passes through SqlText so an embedded quote is doubled.
                      string str_AutoLogon = "Select A.SellWorkerCode,A.SellWorkerName,A.SellWorkerPassword \r\n" +
                          @"                        From T_SellWorker A,T_PersonSell_New B Where A.ServerPartCode = B.ServerPartCode And 
                            Upper(A.SellWorkerCode) = Upper(B.SellWorker_Code) And 
                            B.ServerPartCode = '" + SqlText(LocalConfig.Code_ServerPart) + @"' And 
                            B.ShopCode = '" + SqlText(LocalConfig.Code_Shop) + @"' And 
                            B.MachineCode = '" + SqlText(LocalConfig.Code_Machine) + @"' And B.EndDate Is Null";
                      System.Data.DataTable dt = SyBaseHelper.QueryOdbc(str_AutoLogon).Tables[0];
                      // Only the first matching row is used: its code and stored password fill the
                      // login fields, and Button_Click runs the same path as a manual login. With
                      // no rows the user logs in by hand.
                      if (dt.Rows.Count > 0)
                      {
                          TxtUserName.Text = dt.Rows[0]["SellWorkerCode"].ToString();
                          TxtPwd.Password = dt.Rows[0]["SellWorkerPassword"].ToString();
                          Grid_User.Visibility = Visibility.Hidden;
                          GridLoad.Visibility = Visibility.Visible;
                          Button_Click(btn_login, null);
                      }
                  }
                  // Focus ends on the user name box whether or not auto login ran.
                  TxtUserName.Focus();
              }));
            }
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string SqlText(string value)
        {
            // Null becomes an empty string, and each single quote is doubled for use inside a SQL
            // string literal, e.g. ab'c becomes ab''c.
            return (value ?? "").Replace("'", "''");
        }

        #region 按键效果
        /// <summary>
        /// 逃逸键退出
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts call Button_Click with the matching button and a null event argument, so
            // they pass through the same IsEnabled check as real clicks.
            switch (e.Key)
            {
                case Key.Escape:
                    Button_Click(btn_close, null);
                    break;
                case Key.F1:
                    Button_Click(btnarport, null);
                    break;
                case Key.F2:
                    // Setting IsChecked in code raises no Click, so CheckBox_Click is called
                    // directly to set the touch box to the opposite state.
                    cb_Key.IsChecked = !cb_Key.IsChecked;
                    CheckBox_Click(cb_Key, null);
                    break;
                case Key.F3:
                    Button_Click(btnScaveng, null);
                    break;
                case Key.F4:
                    Button_Click(btnParameter, null);
                    break;
                case Key.F5:
                    Button_Click(btn_report, null);
                    break;
                case Key.F6:
                    Button_Click(btn_Test, null);
                    break;
                case Key.Down:
                    this.TxtUserName.Focus();
                    // Down arrow focuses the user name and opens the on-screen keyboard only when
                    // it sits at its hidden margin (top 453).
                    if (Grid_keyboard.Margin == new Thickness(240, 453, 240, 0))
                    {
                        GetKeyboard();
                    }
                    break;
                default: break;
            }
            //Alt+F4
            if (e.SystemKey == Key.F4)
            {
                // With Alt held the key arrives as SystemKey; marking Alt+F4 handled stops it from
                // closing the window.
                e.Handled = true;
            }
        }
        /// <summary>
        /// 光标回车控制移动
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter pads the worker code with leading zeros to four characters (12 becomes
                // 0012, while 12345 stays as is), then moves to the password box with its text
                // selected.
                TxtUserName.Text = TxtUserName.Text.PadLeft(4, '0');
                TxtPwd.SelectAll();
                TxtPwd.Focus();
            }
            else if (e.Key == Key.F16)
            {
                TxtUserName.Text = "";
            }
        }
        /// <summary>
        /// 密码登录
        /// </summary>
        private void TxtPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the password box submits through the same path as the login button.
                Button_Click(btn_login, null);
            }
            else if (e.Key == Key.F16)
            {
                TxtPwd.Password = "";
            }
        }
        /// <summary>
        /// 收银模式切换
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The sender's Name tells which box was clicked, and the other box is set to the
            // opposite value so exactly one mode is checked; any box not named cb_Key is treated
            // as cb_Touch.
            if (((CheckBox)sender).Name == "cb_Key")
            {
                cb_Touch.IsChecked = !((CheckBox)sender).IsChecked;
            }
            else
            {
                cb_Key.IsChecked = !((CheckBox)sender).IsChecked;
            }
            // If the on-screen keyboard is fully shown (top 205), switching mode also slides it
            // away.
            if (Grid_keyboard.Margin == new Thickness(240, 205, 240, 0))
            {
                LostKeyboard();
            }
        }
        /// <summary>
        /// Central handler for every button, selected by the control's Name; shortcuts and auto
        /// login call it directly with e null, so the sender must be a Button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button Name = sender as System.Windows.Controls.Button;
            // Because shortcuts bypass the button itself, this check stops a disabled button from
            // acting through its key; login disables btn_login, btn_close and btnParameter while
            // it runs.
            if (!Name.IsEnabled)//如果按钮被设置为灰色状态禁止点击
            {
                return;
            }

            string str_Result;
            string str_Info = "";
            List<Run> run_LogList = new List<Run>();
            switch (Name.Name)
            {
                case "btn_login":
                    // The login button is disabled at once so repeated presses or Enter cannot
                    // re-enter the checks; every early return below re-enables it.
                    Name.IsEnabled = false;
                    TxtMessage.Text = "";

                    if (TxtUserName.Text.Trim() == "")
                    {
                        DisplayMessageToMain(TxtMessage, "用户名不能为空!", "#FF0000");
                        Name.IsEnabled = true;
                        TxtUserName.Focus();
                        return;
                    }
                    if (TxtPwd.Password == "")
                    {
                        DisplayMessageToMain(TxtMessage, "密码不能为空!", "#FF0000");
                        Name.IsEnabled = true;
                        TxtPwd.Focus();
                        return;
                    }

                    //验证本地时间是否正常，时间不能调小
                    str_Result = TouchCashier.WorkUtils.Check.CheckLogin.CheckLocalTime();
                    // CheckLocalTime returns an empty string when the clock is acceptable;
                    // otherwise its text is shown under a fixed message saying the clock is
                    // earlier than the last accounting period, and the login form is restored.
                    if (!string.IsNullOrWhiteSpace(str_Result))
                    {
                        string str_Result2 = "本地时间小于上一账期时间，请调整后再重新登录。";
                        DisplayMessageToMain(TxtMessage, str_Result2, "#FF0000");
                        MessageWarningMain mg = new MessageWarningMain(false, str_Result2 + "\r\n" + str_Result) { Owner = this };
                        mg.ShowDialog();
                        Grid_User.Visibility = Visibility.Visible;
                        GridLoad.Visibility = Visibility.Hidden;
                        Name.IsEnabled = true;
                        TxtUserName.Focus();
                        TxtUserName.SelectAll();
                        return;
                    }
                    str_Info += "【收银机本地时间校验通过】\r\n";

                    //用户名密码检查
                    str_Result = TouchCashier.WorkUtils.Login.PersonLogin(TxtUserName.Text, TxtPwd.Password);
                    // PersonLogin uses the same convention: empty means the code and password
                    // passed, while any text is the error shown to the user.
                    if (!string.IsNullOrWhiteSpace(str_Result))
                    {
                        DisplayMessageToMain(TxtMessage, str_Result, "#FF0000");
                        Name.IsEnabled = true;
                        TxtUserName.Focus();
                        TxtUserName.SelectAll();
                        return;
                    }
                    str_Info += TxtUserName.Text + @",【收银权限验证通过】" + "\r\n";

                    //是否存在未结账
                    str_Result = TouchCashier.WorkUtils.Check.CheckLogin.CkeckOutEndaccount();
                    // A non-empty result means unsettled accounts exist; the CommodityShift dialog
                    // opens and login continues only if it returns true.
                    if (!string.IsNullOrWhiteSpace(str_Result))
                    {
                        CommodityShift ie = new CommodityShift(true, false, true) { Owner = this };
                        ie.ShowDialog();
                        if (ie.DialogResult != true)
                        {
                            DisplayMessageToMain(TxtMessage, str_Result, "#FF0000");
                            Grid_User.Visibility = Visibility.Visible;
                            GridLoad.Visibility = Visibility.Hidden;
                            Name.IsEnabled = true;
                            TxtUserName.Focus();
                            TxtUserName.SelectAll();
                            return;
                        }
                    }
                    str_Info += @"【24小时未结账验证通过】" + "\r\n";

                    //是否已登录工班
                    string result = TouchCashier.WorkUtils.Check.CheckLogin.CheckPersonsell(TxtUserName.Text.Trim(), out string str_LoginName);
                    // A non-empty result means another worker holds the shift, and str_LoginName
                    // gets that worker's code. The user must confirm the switch and then complete
                    // CommodityShift; cancelling either puts the signed-in code back in the name
                    // box and clears the password.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        var MSellWorkerModel = TouchCashier.WorkUtils.LocalConfig.QueryCashWorker(str_LoginName);
                        run_LogList.Clear();
                        run_LogList.Add(new Run("工号 "));
                        run_LogList.Add(new Run("[" + str_LoginName + "]" + MSellWorkerModel.SellWorkerName) { Foreground = Brushes.Red });
                        run_LogList.Add(new Run(" 已登录\n"));
                        run_LogList.Add(new Run("确认更换使用工号[" + TxtUserName.Text.Trim() + "]登录？"));
                        run_LogList.Add(new Run("\n\n确认后请输入工班交接金额。") { Foreground = Brushes.Gray, FontSize = 16 });
                        MessageWarningMain mg = new MessageWarningMain(run_LogList, true) { Owner = this };
                        mg.ShowDialog();
                        if (mg.DialogResult != true)
                        {
                            DisplayMessageToMain(TxtMessage, result, "#FF0000");
                            Name.IsEnabled = true;
                            TxtUserName.Text = str_LoginName;
                            TxtPwd.Password = "";
                            TxtPwd.Focus();
                            TxtPwd.SelectAll();
                            return;
                        }
                        //签到签退
                        CommodityShift ie = new CommodityShift(false, false, false) { Owner = this };
                        ie.ShowDialog();
                        if (ie.DialogResult != true)
                        {
                            DisplayMessageToMain(TxtMessage, result, "#FF0000");
                            Name.IsEnabled = true;
                            TxtUserName.Text = str_LoginName;
                            TxtPwd.Password = "";
                            TxtPwd.Focus();
                            TxtPwd.SelectAll();
                            return;
                        }
                    }
                    str_Info += @"【已登录工班检查通过】" + "\r\n";
                    // Written only after all four checks pass, each of which adds one line to
                    // str_Info.
                    LoggerHelper.WriteLogger(str_Info);

                    // From here the credential fields are hidden, the image panel and Grid_wf are
                    // shown, and the buttons are disabled; LoginFail reverses these changes if
                    // SystemLogin fails.
                    DisplayMessageToMain(TxtLogin, "", "#FF0000");
                    Grid_wf.Visibility = Visibility.Visible;
                    LostKeyboard();
                    stp_title.Visibility = Visibility.Hidden;//界面元素
                    stp_name.Visibility = Visibility.Hidden;
                    stp_pwd.Visibility = Visibility.Hidden;
                    stp_img.Visibility = Visibility.Visible;

                    btn_login.IsEnabled = false;
                    btn_close.IsEnabled = false;//状态设置
                    btnParameter.IsEnabled = false;
                    // Trimmed and upper-cased before being handed to the login thread, e.g. " ab01
                    // " becomes AB01.
                    string str_UserName = TxtUserName.Text.Trim().ToUpper();
                    TxtUserName.IsEnabled = false;
                    TxtPwd.IsEnabled = false;//界面元素
                    decimal dec_PettyCash = 0;//工班交接金额，暂定为0

                    //启动登录线程
                    if (LoginThread == null)
                    {
                        // Both branches start Login_User only when no login thread is running and
                        // IsLogin is false; otherwise the press does nothing and the form stays
                        // locked until the running attempt ends.
                        if (!IsLogin)
                        {
                            IsLogin = true;
                            LoginThread = new System.Threading.Thread(() => Login_User(str_UserName, dec_PettyCash)) { IsBackground = true };
                            LoginThread.Start();
                        }
                    }
                    else if (!LoginThread.IsAlive)
                    {
                        if (!IsLogin)
                        {
                            IsLogin = true;
                            LoginThread = new System.Threading.Thread(() => Login_User(str_UserName, dec_PettyCash)) { IsBackground = true };
                            LoginThread.Start();
                        }
                    }
                    break;
                case "btnParameter":
                    ParameterPower mp = new ParameterPower() { Owner = this };
                    mp.ShowDialog();
                    // Parameter editing opens only after ParameterPower returns true, and
                    // configuration is reloaded after the editor closes so the new values are read
                    // back into LocalConfig.
                    if (mp.DialogResult == true)
                    {
                        TouchCashier.Parameter.ParConfigtion add = new TouchCashier.Parameter.ParConfigtion { Owner = this };
                        add.ShowDialog();

                        TouchCashier.WorkUtils.LocalConfig.LocalConfiguration();
                    }
                    break;
                case "btnScaveng":
                    ScanConfigCheck op = new ScanConfigCheck { Owner = this };
                    op.ShowDialog();
                    break;
                case "btn_close":
                    UpLoadSwitch l = new UpLoadSwitch { Owner = this };
                    // Closing first asks through UpLoadSwitch, and only a true result opens
                    // DataUpload; this handler does not close the window itself.
                    if (l.ShowDialog() == true)
                    {
                        DataUpload ff = new DataUpload(false) { Owner = this };
                        ff.ShowDialog();
                    }
                    break;
                case "btnarport":
                    CashRegisterInf hf = new CashRegisterInf { Owner = this };
                    hf.ShowDialog();
                    break;
                case "btn_user":
                    // btn_user, btn_face and btn_finger switch between the three login panels;
                    // only the user panel brings up the on-screen keyboard, while the other two
                    // slide it away and show a connecting status.
                    Grid_LoginUser.Visibility = Visibility.Visible;
                    Grid_LoginFinger.Visibility = Visibility.Hidden;
                    Grid_LoginFace.Visibility = Visibility.Hidden;
                    gif_face.Visibility = Visibility.Hidden;
                    gif_finger.Visibility = Visibility.Hidden;
                    img_face.Visibility = Visibility.Visible;
                    img_finger.Visibility = Visibility.Visible;
                    TxtUserName.Focus();
                    TxtUserName.SelectAll();
                    if (Grid_keyboard.Margin == new Thickness(240, 453, 240, 0))
                    {
                        GetKeyboard();
                    }
                    break;
                case "btn_face":
                    LostKeyboard();
                    Grid_LoginUser.Visibility = Visibility.Hidden;
                    Grid_LoginFinger.Visibility = Visibility.Hidden;
                    Grid_LoginFace.Visibility = Visibility.Visible;
                    gif_face.Visibility = Visibility.Hidden;
                    gif_finger.Visibility = Visibility.Hidden;
                    img_face.Visibility = Visibility.Visible;
                    img_finger.Visibility = Visibility.Visible;
                    TxtStateFace.Text = "正在连接识别器,请稍候..";
                    break;
                case "btn_finger":
                    LostKeyboard();
                    Grid_LoginUser.Visibility = Visibility.Hidden;
                    Grid_LoginFinger.Visibility = Visibility.Visible;
                    Grid_LoginFace.Visibility = Visibility.Hidden;
                    gif_face.Visibility = Visibility.Hidden;
                    gif_finger.Visibility = Visibility.Hidden;
                    img_face.Visibility = Visibility.Visible;
                    img_finger.Visibility = Visibility.Visible;
                    TxtState.Text = "正在连接识别器,请稍候..";
                    break;
                case "btnDownDate":
                    CashierDataDownload();
                    break;
                case "btn_report":
                    CommodityMenu form2 = new CommodityMenu(0, true) { Owner = this };
                    form2.ShowDialog();
                    break;
                case "btn_Test":
                    run_LogList.Clear();
                    run_LogList.Add(new Run($"即将进入收银练习模式，"));
                    run_LogList.Add(new Run($"该模式仅供收银员练习使用\n"));
                    run_LogList.Add(new Run($"请勿在练习模式下进行真实交易！！！") { Foreground = Brushes.Red, FontWeight = FontWeights.Bold });
                    new MessageWarningMain(run_LogList) { Owner = this }.ShowDialog();
                    LoggerHelper.WriteLogger("收银员进入了练习模式。");
                    // The practice window is shown after the warning dialog and a log entry, and
                    // before this window closes.
                    new CashierPracticeMode().Show();
                    Close();
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region 登录菜单界面
        /// <summary>
        /// 登录系统
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pettyCash"></param>
        private void Login_User(string userName, decimal pettyCash)
        {
            // Runs on LoginThread. SystemLogin returns empty on success; any other text is logged,
            // shown, and the form is restored on the UI thread by LoginFail and GetKeyboard.
            string result = TouchCashier.WorkUtils.Login.SystemLogin(userName, pettyCash);
            LoggerHelper.WriteLogger("【系统登录验证】" + result);
            if (!string.IsNullOrWhiteSpace(result))
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    DisplayMessageToMain(TxtMessage, result, "#FF0000");
                    Grid_User.Visibility = Visibility.Visible;
                    GridLoad.Visibility = Visibility.Hidden;
                    LoginFail();
                    GetKeyboard();
                }));
            }
            else
            {
                // On success a login notice holding the worker code, name and version is built and
                // sent through CloudLogger with a null sender before the sales window opens.
                TouchCashier.Model.Other.NotifyEventArgs e = new TouchCashier.Model.Other.NotifyEventArgs()
                {
                    NotifyLoggerType = Enumeration.LoggerType.登录通知,
                    NotifyLoggerTime = DateTime.Now,
                    NotifyLoggerMessage = @"【登录时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "】工号：[" + TouchCashier.WorkUtils.LocalConfig.Code_SellWorker + "]" + TouchCashier.WorkUtils.LocalConfig.Name_SellWorker + " 登录成功；当前版本：YSv" + System.Windows.Forms.Application.ProductVersion,
                    NotifyUploadState = true,
                };
                TouchCashier.WorkUtils.PublicStore.CloudLogger.SocketLoggerNotifyEvent(null, e);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    // The chosen mode is saved in memory and in the local configuration (IsTouch 0
                    // or 1), which is where Loading reads the check box state from; the matching
                    // sales window then replaces this one.
                    if (cb_Key.IsChecked == true)
                    {
                        TouchCashier.WorkUtils.LocalConfig.IsTouch = false;
                        TouchCashier.WorkUtils.LocalConfig.UpdateLocalConfig("IsTouch", "0");
                        CommoditySaleCashier form2 = new CommoditySaleCashier();
                        form2.Show();
                        this.Close();
                    }
                    else
                    {
                        TouchCashier.WorkUtils.LocalConfig.IsTouch = true;
                        TouchCashier.WorkUtils.LocalConfig.UpdateLocalConfig("IsTouch", "1");
                        CommoditySaleOther form1 = new CommoditySaleOther();
                        form1.Show();
                        this.Close();
                    }
                }));
            }
        }

        //虚拟键盘弹出
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opens the keyboard only from its hidden position, so focusing another box while it
            // is up does not replay the animation.
            if (Grid_keyboard.Margin == new Thickness(240, 453, 240, 0))
            {
                GetKeyboard();
            }
        }
        /// <summary>
        /// 虚拟键盘弹出交互
        /// </summary>
        private void GetKeyboard()
        {
            // Slides Grid_keyboard from top margin 453 to 205 and Grid_User from top 115 to 0 over
            // 0.2 s. Other handlers compare against these exact margins to learn the keyboard's
            // state, so while the animation runs neither check matches.
            Storyboard storyboard = new Storyboard();
            storyboard.Stop();
            storyboard.Children.Clear();
            ThicknessAnimation story1 = new ThicknessAnimation(new Thickness(240, 453, 240, 0), new Thickness(240, 205, 240, 0), new Duration(TimeSpan.FromSeconds(0.2)));
            Storyboard.SetTarget(story1, Grid_keyboard);
            Storyboard.SetTargetProperty(story1, new PropertyPath("Margin"));
            storyboard.Children.Add(story1);

            ThicknessAnimation story2 = new ThicknessAnimation(new Thickness(100, 115, 100, 98), new Thickness(100, 0, 100, 98), new Duration(TimeSpan.FromSeconds(0.2)));
            Storyboard.SetTarget(story2, Grid_User);
            Storyboard.SetTargetProperty(story2, new PropertyPath("Margin"));
            storyboard.Children.Add(story2);
            storyboard.Begin();
        }
        /// <summary>
        /// 虚拟键盘消失交互
        /// </summary>
        private void LostKeyboard()
        {
            // Runs only when the keyboard is fully shown, reversing both of GetKeyboard's
            // animations back to tops 453 and 115.
            if (Grid_keyboard.Margin == new Thickness(240, 205, 240, 0))
            {
                Storyboard storyboard = new Storyboard();
                storyboard.Stop();
                storyboard.Children.Clear();
                ThicknessAnimation story1 = new ThicknessAnimation(new Thickness(240, 205, 240, 0), new Thickness(240, 453, 240, 0), new Duration(TimeSpan.FromSeconds(0.2)));
                Storyboard.SetTarget(story1, Grid_keyboard);
                Storyboard.SetTargetProperty(story1, new PropertyPath("Margin"));
                storyboard.Children.Add(story1);

                ThicknessAnimation story2 = new ThicknessAnimation(new Thickness(100, 0, 100, 98), new Thickness(100, 115, 100, 98), new Duration(TimeSpan.FromSeconds(0.2)));
                Storyboard.SetTarget(story2, Grid_User);
                Storyboard.SetTargetProperty(story2, new PropertyPath("Margin"));
                storyboard.Children.Add(story2);
                storyboard.Begin();
            }
        }
        /// <summary>
        /// 登录失败界面效果
        /// </summary>
        private void LoginFail()
        {
            // Undoes the lock that Button_Click applied before starting the login thread, and
            // clears IsLogin so the next press can start a new thread.
            btn_login.IsEnabled = true;
            btn_close.IsEnabled = true;
            btnParameter.IsEnabled = true;
            TxtUserName.IsEnabled = true;//界面元素
            stp_name.Visibility = Visibility.Visible;
            stp_pwd.Visibility = Visibility.Visible;
            stp_img.Visibility = Visibility.Hidden;
            stp_title.Visibility = Visibility.Visible;//界面元素
            TxtPwd.IsEnabled = true;

            TxtUserName.Focus();
            TxtUserName.SelectAll();

            Grid_wf.Visibility = Visibility.Hidden;
            Grid_User.Visibility = Visibility.Visible;
            GridLoad.Visibility = Visibility.Hidden;
            IsLogin = false;
        }
        #endregion

        /// <summary>
        /// 数据下载界面显示
        /// </summary>
        private void CashierDataDownload()
        {
            // A download starts only when no transfer thread exists or the previous one has ended,
            // so presses during a download are ignored; the shared LocalConfig.Thread_DataTrans
            // acts as the guard.
            if (LocalConfig.Thread_DataTrans == null || !LocalConfig.Thread_DataTrans.IsAlive)
            {
                LocalConfig.Thread_DataTrans = new System.Threading.Thread(() =>
                 {
                     string str_Result = "";
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                     {
                         Grid_Load.Visibility = Visibility.Visible;
                         // The whole window is disabled during the download and re-enabled by the
                         // final Dispatcher call.
                         this.IsEnabled = false;
                         TxtLoad.Text = "正在下载基础数据信息，请稍候......";
                     }));
                     TouchCashier.WorkUtils.Cloud.CloudTransfer.IssueConfigurationToMachine(ref str_Result);
                     // Each of the four steps adds 25 to the progress bar, which reaches 100 after
                     // the last step and is reset to 0 when done; each step appends its own log
                     // text to str_Result by ref.
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => { pbrDown.Value += 25; }));
                     TouchCashier.WorkUtils.Cloud.CloudTransfer.IssueShopInfoToMachine(ref str_Result);
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => { pbrDown.Value += 25; }));
                     TouchCashier.WorkUtils.Cloud.CloudTransfer.IssueSellWorkerInfoToMachine(DateTime.Now, ref str_Result);
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => { pbrDown.Value += 25; }));
                     TouchCashier.WorkUtils.Cloud.CloudTransfer.IssueMobileConfigToMachine(ref str_Result);
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => { pbrDown.Value += 25; }));
                     str_Result += "基础信息下载完成！";
                     this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                     {
                         Grid_Load.Visibility = Visibility.Hidden;
                         pbrDown.Value = 0;
                         DisplayMessageToMain(TxtMessage, "基础信息下载完成!", "#FF0000");
                         this.IsEnabled = true;
                         TxtUserName.Focus();
                         TxtUserName.SelectAll();
                     }));
                     // Written after the completion UI is queued, and holds the text gathered from
                     // all four steps.
                     TouchCashier.WorkUtils.PublicStore.LoggerHelper.WriteLogger(str_Result);
                 })
                { IsBackground = true };
                LocalConfig.Thread_DataTrans.Start();
            }
        }

        /// <summary>
        /// Queues the update on the UI thread, so the login and download threads can call it as
        /// well as UI handlers; colorString is a color text such as #FF0000 (red) that
        /// ColorConverter parses. Called on the UI thread, the change appears after the current
        /// handler returns.
        /// </summary>
        private void DisplayMessageToMain(TextBlock textBlock, string message, string colorString)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                textBlock.Text = message;
                textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorString));
            }));
        }
    }
}
