/*
 * Drives a second, customer-facing screen for a cash register: it shows the goods list and totals,
 * rotating advertisement images and a looping video playlist, payment and evaluation prompts, a
 * payment QR code, and a camera panel that estimates the shopper's age and gender. Window_Loaded
 * picks an asset resolution from the second monitor, reads the playlist text from T_ADVERTISING,
 * builds the player playlist through GetWMPPlayList, and activates and initializes the face
 * engine. The host window then calls the public methods to switch panels. TimerCloseMsg hides
 * message panels after four seconds and returns to advertising through LoadPlayer, which advances
 * the rotating ad image on every sixteenth call. FaceTimer snapshots the capture control every two
 * seconds and hands the PNG to ArcFace on a background thread, which stops the timer and fills
 * FaceDetection once a face is measured.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Threading;
using System.Drawing.Imaging;
using Forms = System.Windows.Forms;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using System.Data;
using AxWMPLib;
using WMPLib;
using System.Drawing;
using System.Net;
using Newtonsoft.Json;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using TouchCashier.Model;
using ArcFaceAPI.Model;
using DirectShowLib;
using WPFMediaKit.DirectShow.Controls;
using TouchCashier.WorkUtils.PublicStore;
using System.Linq;
using System.IO;
using ArcFaceAPI;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils;

/// <summary>
/// Auxiliary.xaml 的交互逻辑
/// </summary>
namespace TouchCashier
{
    public partial class Auxiliary : Window
    {
        #region 人脸识别计时器
        /// <summary>
        /// WinForms timer created in the constructor with a 2000 ms interval, so its Tick runs on
        /// the UI thread. FaceTimerStart starts it. It is stopped by FaceTimerStop, by
        /// FaceTimer_Tick when there is no camera or a result already exists, and by ArcFace after
        /// a successful estimate.
        /// </summary>
        private System.Windows.Forms.Timer FaceTimer;
        #endregion

        /// <summary>
        /// 视频播放地址对应的缩略图
        /// </summary>
        public System.Collections.Generic.Dictionary<string, BitmapSource> DicPlayList;

        /// <summary>
        /// 人脸识别线程
        /// </summary>
        private Thread ArcFaceThread;

        /// <summary>
        ///人脸识别初始化参数
        /// </summary>
        ArcFaceAPI.FaceEngine imageEngine = new ArcFaceAPI.FaceEngine();
        /// <summary>
        /// Size in bytes of each of the three unmanaged blocks allocated around activation in
        /// Window_Loaded: 40 × 1024 × 1024 = 41,943,040 bytes, so about 120 MiB is held only until
        /// the finally block frees it.
        /// </summary>
        int ArcFaceSDKSize = 40 * 1024 * 1024;
        /// <summary>
        /// The limits, together with maxHeight, are passed to CheckImageWidthAndHeight in ArcFace,
        /// which may replace the snapshot image or null it out before detection.
        /// </summary>
        int maxWidth = 1536;
        int maxHeight = 1536;
        int nScale = 16;
        int nMaxFaceNum = 1;
        IntPtr ArcFaceFDEngine = IntPtr.Zero;

        /// <summary>
        /// 人脸识别返回学员信息
        /// </summary>
        public ArcStudentModel FaceDetection { get; set; }
        /// <summary>
        /// The PNG snapshot behind the last successful estimate. ArcFace sets it only after
        /// detection, gender and age all return 0, and FaceTimerStop clears it.
        /// </summary>
        public MemoryStream FaceMemoryStream { get; set; }

        /// <summary>
        /// Supplied by the caller. MemberShipVisibility reads only its Phone prefix, and
        /// FaceTimerStop resets it to null.
        /// </summary>
        public StudentModel MemberStudentModel { get; set; }

        /// <summary>
        /// 订单优惠总金额
        /// </summary>
        private decimal DiscountAmount { get; set; }

        /// <summary>
        /// 广告小图
        /// </summary>
        private BitmapImage ADImgage { get; set; }

        /// <summary>
        /// 副屏幕的宽度
        /// </summary>
        private int ScreenWidth { get; set; }

        /// <summary>
        /// 副屏幕的高度
        /// </summary>
        private int ScreenHeight { get; set; }
        /// <summary>
        /// Set once in Window_Loaded from whether libESAdvert.dll exists relative to the current
        /// directory. When false, the unit-specific ad images are never used, and both the load and
        /// rotation paths fall back to the ESPay images.
        /// </summary>
        private bool IsExistsESAdvert { get; set; }

        /// <summary>
        /// Latched by FaceTimerStart only when no recognition worker is alive, so a worker already
        /// running finishes under the mode it started with. ArcFace reads it on the UI thread to
        /// decide whether to fill the name, gender and age panel.
        /// </summary>
        private bool IsMemberShip { get; set; } = false;

        //广告素材文件夹中视频的数量
        private int VideoCount = 0;
        //轮播广告切换计数的临时变量
        private int PalyImage { get; set; } = 0;

        //统计播放次数的临时变量
        private int PalyInterval { get; set; } = 0;

        /// <summary>
        /// Sets up the logos and both timers but starts neither timer. Screen, playlist and
        /// face-engine setup wait for Window_Loaded, because they need the laid-out controls.
        /// </summary>
        public Auxiliary()
        {
            InitializeComponent();
            // If OwnerUnit_ID does not parse as an OwnerUnitName, sBill is left at the enum's
            // default value, and the logo helper receives that value.
            Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName sBill);
            string sLogoName = OwnerLogoHelper.LogoNameByAuxiliary(sBill);
            imgTopLogo.Source = new BitmapImage(new Uri(sLogoName, UriKind.Relative));
            imgFaceLogo.Source = new BitmapImage(new Uri(sLogoName, UriKind.Relative));
            txtFaceName.Text = "";
            txtFaceAge.Text = "";
            txtFaceGender.Text = "";
            // Interval 2000 ms: each tick can start at most one background recognition, so a new
            // frame is captured roughly every two seconds until a face is found.
            FaceTimer = new System.Windows.Forms.Timer();
            FaceTimer.Interval = 2000; //设置计时器事件间隔执行时间为：2000毫秒
            FaceTimer.Tick += new EventHandler(FaceTimer_Tick);

            //优惠信息提示消息界面关闭倒计时
            TimerCloseMsg = new DispatcherTimer();
            // Started by Evaluation and GetMemberPayStyle. Its Tick stops it again, so each Start
            // yields a single close four seconds later.
            TimerCloseMsg.Interval = TimeSpan.FromSeconds(4);
            TimerCloseMsg.Tick += new EventHandler(TimerCloseMsg_Tick);
        }
        /// <summary>
        /// Runs once the window is shown. In order, it chooses the advertising resolution, sets the
        /// background image, loads and resets the video playlist, then activates the face engine.
        /// The early returns in the engine part only skip engine setup, because everything visual
        /// is already done by then.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger("进入窗口加载事件");
            IsExistsESAdvert = File.Exists("libESAdvert.dll");

            // Screen index 1 is treated as the customer display. WorkingArea excludes the taskbar,
            // so a 1920×1080 monitor with a visible taskbar reports a smaller height and falls
            // back to 1024×768 below.
            if (Forms.Screen.AllScreens.Length > 1)
            {
                ScreenWidth = Forms.Screen.AllScreens[1].WorkingArea.Width;
                ScreenHeight = Forms.Screen.AllScreens[1].WorkingArea.Height;
            }
            else
            {
                ScreenWidth = 1024;
                ScreenHeight = 768;
            }
            //广告素材仅提供以下尺寸,其余尺寸按1024*768显示
            if (!((ScreenWidth == 1024 && ScreenHeight == 768) || (ScreenWidth == 1366 && ScreenHeight == 768) || (ScreenWidth == 1920 && ScreenHeight == 1080)))
            {
                // Any other size is forced to 1024×768. For example, a 1280×1024 panel gets the
                // 1024 × 768 image folders that the gzhd and qhzy paths build from ScreenWidth and
                // ScreenHeight.
                ScreenWidth = 1024;
                ScreenHeight = 768;
            }

            borFace.Visibility = Visibility.Collapsed;

            // When goods are already bound, and OwnerUnit_ID is neither 13 nor 249, the fixed
            // red-packet image is shown instead of an ad, and the random ad starting index below
            // is not set.
            if (Grid_Commodity.Items.Count > 0 && LocalConfig.OwnerUnit_ID != "13" && LocalConfig.OwnerUnit_ID != "249")
            {
                ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESImage;Component/Image/红包.png", System.UriKind.Relative));
            }
            else
            {
                if (IsExistsESAdvert == true)
                {
                    Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName sBill);
                    switch (sBill)
                    {
                        case OwnerUnitName.ahyd:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/ahyd/0.png", System.UriKind.Relative));
                            break;
                        case OwnerUnitName.gsyw:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/gsyw/0.png", System.UriKind.Relative));
                            break;
                        case OwnerUnitName.stig:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/scsy/0.png", System.UriKind.Relative));
                            break;
                        case OwnerUnitName.gzhd:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/gzhd/" + ScreenWidth + "_" + ScreenHeight + "/0.png", System.UriKind.Relative));
                            break;
                        case OwnerUnitName.gshy:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/gsyj/0.png", System.UriKind.Relative));
                            break;
                        case OwnerUnitName.qhzy:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/qhzy/" + ScreenWidth + "_" + ScreenHeight + "/0.png", System.UriKind.Relative));
                            break;
                        case OwnerUnitName.zjwzgs:
                        default:
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESImage;Component/Image/ESPay/1.png", System.UriKind.Relative));
                            break;
                    }
                }
                else
                {
                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESImage;Component/Image/ESPay/1.png", System.UriKind.Relative));
                }
                // Random.Next(4) returns 0 to 3. This matches the wrap-around in DisposePlayer, so
                // the ESPay rotation starts at a random one of its four images.
                PalyImage = new Random().Next(4);
            }
            // A negative bottom margin of borBack's height plus 10 pulls GridADImage down over the
            // space borBack would take. For example, an ActualHeight of 90 gives a bottom margin
            // of -100. FaceTimerStart sets it back to 0 in member mode.
            GridADImage.Margin = new Thickness(10, 0, 10, (borBack.ActualHeight + 10) * -1);
            FormsMobile.Visibility = Visibility.Collapsed;
            borBack.Visibility = Visibility.Hidden;
            gridFaceMain.Visibility = Visibility.Hidden;

            picMobilePay.Image = Properties.Resources.移动支付;

            string sPlayList = "";
            try
            {
                // Single quotes in the two codes are doubled before formatting. Of the rows that
                // are valid and whose date range covers the current time, only the most recently
                // operated one is used. A null code formats as an empty string.
                string sql = string.Format(@"SELECT ADVERTISING_LIST FROM T_ADVERTISING 
                    WHERE SERVERPARTCODE = '{0}' AND 
                        SHOPCODE = '{1}' AND NOW() BETWEEN STARTDATE AND 
                        ENDDATE AND ISVALID = 1 ORDER BY OPERATE_DATE DESC", LocalConfig.Code_ServerPart?.Replace("'", "''"), LocalConfig.Code_Shop?.Replace("'", "''"));
                // Any query failure is swallowed and leaves the playlist text empty, so
                // GetWMPPlayList returns an empty playlist.
                DataTable dt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    sPlayList = dt.Rows[0]["ADVERTISING_LIST"].ToString();
                }
                else
                {
                    sPlayList = "";
                }
            }
            catch
            {
                sPlayList = "";
            }

            // The player is configured to loop, stay silent on right-click and not start by
            // itself. Video only plays when other code starts it, because DisposePlayer pauses it.
            WMPlay.uiMode = "None"; // 全屏模式下隐藏控制面板
            WMPlay.settings.setMode("loop", true); // 是否循环
            WMPlay.enableContextMenu = false; //禁用右键菜单
            WMPlay.settings.autoStart = false; //是否自动播放
            WMPlay.settings.volume = 5; //默认音量

            //创建播放列表
            try
            {
                // If GetWMPPlayList throws, for example on a duplicate video path in DicPlayList,
                // the player keeps its previous playlist and the error is only logged.
                WMPlay.currentPlaylist = GetWMPPlayList(sPlayList);
            }
            catch (Exception ex) { LoggerHelper.WriteLogger("创建播放列表失败:" + ex.Message); }
            //删除播放列表
            try
            {
                // Removes the Playlists folder under the user's Music folder, passing true to
                // FileHelper.DeleteDir. The path is logged only when the server-part code is
                // 888888.
                string sTemListFiles = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "Playlists");
                if (LocalConfig.Code_ServerPart == "888888")
                {
                    LoggerHelper.WriteLogger($"播放列表路径:{sTemListFiles}");
                }

                if (Directory.Exists(sTemListFiles))
                {
                    FileHelper.DeleteDir(sTemListFiles, true);
                }
            }
            catch (Exception ex) { LoggerHelper.WriteLogger("删除播放列表文件失败:" + ex.Message); }
            //人脸识别引擎初始化
            IntPtr pMem = Marshal.AllocHGlobal(ArcFaceSDKSize);
            // The finally block frees all three blocks on every exit, including the early returns
            // for a missing key, a failed activation and a failed init, so they never outlive this
            // method.
            IntPtr pWorkMem = Marshal.AllocHGlobal(ArcFaceSDKSize);
            IntPtr pWorkMemVideo = Marshal.AllocHGlobal(ArcFaceSDKSize);
            try
            {
                //提前申请内存,否则在arcsoft处可能会出现无法申请到足够的新内存，后续申请引擎也会出现无法调用到申请的引擎内存，最终会导致激活失败
                bool _is64CPU = Environment.Is64BitProcess;
                // The key is chosen by process bitness. When it is blank, activation is skipped
                // and the engine stays uninitialized, so FaceTimer_Tick's GetEngineStatus check
                // keeps recognition from running.
                if (string.IsNullOrWhiteSpace(_is64CPU ? ArcFaceAPI.Common.ArcFaceActivation.ArcFDKey64 : ArcFaceAPI.Common.ArcFaceActivation.ArcFDKey32))
                {
                    LoggerHelper.WriteLogger("请在App.config配置文件中先配置APP_ID和SDKKEY{0}!", _is64CPU ? "64" : "32");
                    return;
                }
                //激活引擎    如果之前有激活过，可以跳过激活（人脸这块离线激活获取是加密设备信息的）
                int retCode = 0;
                // The same key choice is passed to online activation. Any code other than 0 and
                // 90114 aborts engine setup for this run.
                retCode = imageEngine.ASFOnlineActivation(ArcFaceAPI.Common.ArcFaceActivation.ArcAPP_ID, (_is64CPU ? ArcFaceAPI.Common.ArcFaceActivation.ArcFDKey64 : ArcFaceAPI.Common.ArcFaceActivation.ArcFDKey32));
                if (retCode != 0 && retCode != 90114)//90114表示已激活
                {
                    LoggerHelper.WriteLogger(string.Format("激活SDK失败,错误码:{0},APPID:{1}", retCode, ArcFaceAPI.Common.ArcFaceActivation.ArcAPP_ID));
                    return;
                }
                LoggerHelper.WriteLogger("激活SDK成功！");

                //初始化引擎
                retCode = imageEngine.ASFInitEngine
                    (ArcFaceAPI.Common.ArcFaceActivation.DetectMode,
                    ArcFaceAPI.Common.ArcFaceActivation.ImageDetectFaceOrientPriority,
                    ArcFaceAPI.Common.ArcFaceActivation.DetectFaceScaleVal,
                    ArcFaceAPI.Common.ArcFaceActivation.DetectFaceMaxNum,
                    ArcFaceAPI.Common.ArcFaceActivation.CombinedMask);
                // A non-zero init result leaves the engine unusable, and from then on every
                // FaceTimer tick returns without capturing.
                if (retCode != 0)
                {
                    LoggerHelper.WriteLogger("image模式人脸检测引擎激活失败！");
                    return;
                }
            }
            catch (Exception ex)
            {
                // The two failure kinds are told apart only by the exception message text, so a
                // message in another language falls into the generic log line.
                if (ex.Message.Contains("无法加载 DLL"))
                {
                    LoggerHelper.WriteLogger("无法加载 DLL,请将SDK相关DLL放入bin对应的x86或x64下的文件夹中!");
                }
                else
                {
                    LoggerHelper.WriteLogger("激活SDK失败,请先检查依赖环境及SDK的平台、版本是否正确!");
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pMem);
                Marshal.FreeHGlobal(pWorkMem);
                Marshal.FreeHGlobal(pWorkMemVideo);
            }

        LoggerHelper.WriteLogger("image模式人脸检测引擎激活成功！");
        }

        #region 优惠信息展示事件
        /// <summary>
        /// One-shot close timer shared by Evaluation and GetMemberPayStyle. A Start while it is
        /// already running does not queue a second close.
        /// </summary>
        private DispatcherTimer TimerCloseMsg;

        #endregion
        /// <summary>
        /// 关闭信息显示定时器
        /// </summary>
        private void TimerCloseMsg_Tick(object sender, EventArgs e)
        {
            // Hides every message panel that can auto-close, returns to advertising through
            // LoadPlayer, which also advances the rotation counter, and then stops itself so that
            // the close happens once.
            GridMemberPay.Visibility = Visibility.Collapsed;
            GridSatisfaction.Visibility = Visibility.Collapsed;
            GridCouponPay.Visibility = Visibility.Collapsed;
            LoadPlayer();
            TimerCloseMsg.Stop();
        }

        #region 菜品和促销信息展示

        /// <summary>
        /// 媒体卸载时停止播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
            (sender as MediaElement).Stop();
        }
        #endregion
        /// <summary>
        /// 绑定商品列表
        /// </summary>
        /// <param name="goodsTable"></param>
        public void GetDataGrid(System.Data.DataTable goodsTable)
        {
            // Called on every change to the goods table. It hides the QR, member-pay and coupon
            // panels, so any payment display is cleared when the basket changes.
            GridQrCode.Visibility = Visibility.Collapsed;
            GridMemberPay.Visibility = Visibility.Collapsed;
            GridCouponPay.Visibility = Visibility.Collapsed;
            // A null or empty table takes the else branch, which zeroes the totals and the
            // DiscountAmount used later by the coupon display.
            if (goodsTable != null && goodsTable.Rows.Count > 0)
            {
                try
                {
                    Grid_Commodity.AutoGenerateColumns = false;
                    Grid_Commodity.SelectionMode = DataGridSelectionMode.Single;
                    Grid_Commodity.ItemsSource = goodsTable.DefaultView;
                    // Scrolls to the last row so the most recently added item is visible on the
                    // customer screen.
                    Grid_Commodity.ScrollIntoView(Grid_Commodity.Items[Grid_Commodity.Items.Count - 1]);
                    // The direct decimal cast requires the price and count columns to hold
                    // decimals. Any exception in this block lands in the empty catch and leaves
                    // the previously shown totals on screen.
                    decimal sum_price = (decimal)goodsTable.Compute("Sum(price)", "");
                    decimal sum_count = (decimal)goodsTable.Compute("Sum(count)", "");
                    System.Data.DataTable dtw = goodsTable.Copy();
                    System.Data.DataView dvv = dtw.DefaultView;
                    // The filter runs on a copy's view, so the bound goodsTable.DefaultView keeps
                    // all rows. When no row matches, Compute returns DBNull, whose text fails
                    // TryParse, so the discount becomes 0.
                    dvv.RowFilter = "discount_rate > 0";
                    dtw = dvv.ToTable();
                    decimal disAmount;
                    decimal.TryParse(dtw.Compute("Sum(discount_rate)", "").ToString(), out disAmount);
                    // Kept as the basket's own discount so that the coupon case of
                    // GetMemberPayStyle can add a coupon to it. For example, rows with
                    // discount_rate 2.50 and 1.00 give 3.50.
                    DiscountAmount = disAmount;
                    txt_price.Text = sum_price.ToString("F2");
                    txt_count.Text = sum_count.ToString("F2");
                    txt_discount.Text = disAmount.ToString("F2");
                    txtPoint.Text = "0.00";
                }
                catch
                {
                }
            }
            else
            {
                DiscountAmount = 0;
                txt_price.Text = "0.00";
                txt_count.Text = "0";
                txt_discount.Text = "0.00";
                txtPoint.Text = "0.00";
                Grid_Commodity.ItemsSource = null;
            }
        }

        /// <summary>
        /// 根据URL从服务器获取对应的图片信息
        /// </summary>
        /// <param name="url"></param>
        private void GetImg(string url, string ControlName, string ControlType)
        {
            // Downloads an image synchronously on the calling thread, copies it pixel by pixel
            // into an opaque bitmap, encodes it as BMP, and posts the assignment to the named WPF
            // control onto the dispatcher.
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url); //向服务器请求数据  
                WebResponse webResponse = httpWebRequest.GetResponse();//一次请求响应过程  

                Bitmap myLoadBmp;
                using (webResponse)
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(webResponse.GetResponseStream()))//获取响应正文，WebReques，返回Stream流的数据  
                {
                    myLoadBmp = new Bitmap(image);
                }
                Bitmap myCopyBmp = new Bitmap(myLoadBmp.Width, myLoadBmp.Height);
                // In this loop y walks the x axis, bounded by Width, and w walks the y axis,
                // bounded by Height, which matches GetPixel(x, y).
                for (int y = 0; y < myLoadBmp.Width; y++) //复制像素
                {
                    for (int w = 0; w < myLoadBmp.Height; w++)
                    {
                        System.Drawing.Color colorPix = myLoadBmp.GetPixel(y, w);
                        // FromArgb with three components sets alpha to 255, so any transparency in
                        // the downloaded image becomes opaque in the copy.
                        System.Drawing.Color colorNew = System.Drawing.Color.FromArgb(colorPix.R, colorPix.G, colorPix.B);
                        myCopyBmp.SetPixel(y, w, colorNew);
                    }
                }
                MemoryStream memoryStream = new MemoryStream();
                myCopyBmp.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);

                // BeginInvoke returns at once, so the outer catch does not cover this delegate. A
                // missing control name or a wrong ControlType surfaces later on the dispatcher,
                // not in the log line below.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    BitmapImage bis = new BitmapImage();
                    bis.BeginInit();
                    // ToArray gives the BitmapImage its own stream over a snapshot of the encoded
                    // bytes, independent of memoryStream's position.
                    bis.StreamSource = new MemoryStream(memoryStream.ToArray());
                    bis.EndInit();
                    switch (ControlType)
                    {
                        case ("ImageBrush"):
                            {
                                var control = this.FindName(ControlName) as ImageBrush;
                                control.ImageSource = bis;
                                break;
                            }
                        case ("Image"):
                            {
                                var control = this.FindName(ControlName) as System.Windows.Controls.Image;
                                control.Source = bis;
                                break;
                            }
                    }
                }));
            }
            catch (Exception e)
            {
                LoggerHelper.WriteLogger("图片文件绑定显示失败。原因：" + e.Message);
            }
        }
        /// <summary>
        /// 显示/隐藏满意度评价
        /// </summary>
        /// <param name="satisfaction"></param>
        /// <param name="isAutoClose"></param>
        /// <param name="couponAmount"></param>
        public void Evaluation(string satisfaction, bool isAutoClose = true, decimal couponAmount = 0, decimal payAmount = 0)
        {
            // Switches the satisfaction panel by code: "a" and "b" show a thank-you line, "open"
            // shows the rating buttons, "close" hides it, and "memberecode" and "member" show scan
            // prompts. Any other value changes nothing.
            switch (satisfaction)
            {
                case ("a"):
                    GridAdvert.Visibility = Visibility.Hidden;
                    ImgBack.Visibility = Visibility.Visible;
                    TxtSatisfaction.Text = "您对本次服务的评价：满意\n谢谢。";
                    GridSatis.Visibility = Visibility.Collapsed;
                    GridSatisfaction.Visibility = Visibility.Visible;
                    // With isAutoClose, TimerCloseMsg hides the panel after four seconds and
                    // reloads the advertising. Without it, the panel stays until a "close" call.
                    if (isAutoClose)
                    {
                        TimerCloseMsg.Start();
                    }
                    break;
                case ("b"):
                    GridAdvert.Visibility = Visibility.Hidden;
                    ImgBack.Visibility = Visibility.Visible;
                    TxtSatisfaction.Text = "您对本次服务的评价：不满意\n谢谢。";
                    GridSatis.Visibility = Visibility.Collapsed;
                    GridSatisfaction.Visibility = Visibility.Visible;
                    if (isAutoClose)
                    {
                        TimerCloseMsg.Start();
                    }
                    break;
                case ("open"):
                    GridAdvert.Visibility = Visibility.Hidden;
                    ImgBack.Visibility = Visibility.Visible;
                    TxtSatisfaction.Text = "请您对本次服务进行评价。";
                    GridSatis.Visibility = Visibility.Visible;
                    GridSatisfaction.Visibility = Visibility.Visible;
                    break;
                // The ads are reloaded here only when isAutoClose is false. With the default of
                // true, this call only hides the panel.
                case ("close"):
                    GridSatisfaction.Visibility = Visibility.Collapsed;
                    if (!isAutoClose)
                    {
                        LoadPlayer();
                    }
                    break;
                case ("memberecode"):
                    GridAdvert.Visibility = Visibility.Hidden;
                    ImgBack.Visibility = Visibility.Visible;
                    TxtSatisfaction.Text = "请扫描会员电子码!";
                    GridSatis.Visibility = Visibility.Collapsed;
                    GridSatisfaction.Visibility = Visibility.Visible;
                    break;
                case ("member"):
                    GridAdvert.Visibility = Visibility.Hidden;
                    ImgBack.Visibility = Visibility.Visible;
                    TxtSatisfaction.Text = "请扫描支付码或刷会员卡!";
                    GridSatis.Visibility = Visibility.Collapsed;
                    GridSatisfaction.Visibility = Visibility.Visible;
                    break;

            }
        }
        public void FaceInfo(string Mess, Bitmap bitmap)
        {
            // Replaces the background with the given bitmap through a copied BitmapSource, so the
            // caller keeps ownership of the bitmap.
            ImgBack.Source = CreateSourceFromBitmap(bitmap);
        }

        /// <summary>
        /// Used to release the GDI bitmap handle that GetHbitmap creates, because that handle is
        /// not freed by the garbage collector.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies a GDI+ bitmap into a WPF BitmapSource. The returned source belongs to the calling
        /// thread, so ArcFace calls this only inside its dispatcher delegate.
        /// </summary>
        internal static BitmapSource CreateSourceFromBitmap(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The finally block deletes the handle after the copy, whether or not the
                // conversion throws. The BitmapSource no longer needs it.
                DeleteObject(hBitmap);
            }
        }
        /// <summary>
        /// 轮播广告释放
        /// </summary>
        public void DisposePlayer(bool isMemberShip = false)
        {
            // In member mode, both the red-packet image and the rotation are skipped, and only the
            // shared steps after this block run: hiding the video and advert grid, pausing the
            // player and setting the small ad.
            if (!isMemberShip)
            {
                // During a transaction, except for OwnerUnit_ID 13 and 249, the fixed red-packet
                // image is shown and the rotation counter is left untouched.
                if (LocalConfig.IsTransaction == true && LocalConfig.OwnerUnit_ID != "13" && LocalConfig.OwnerUnit_ID != "249")
                {
                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESImage;Component/Image/红包.png", System.UriKind.Relative));
                    GridADImage.Margin = new Thickness(10, 0, 10, (borBack.ActualHeight + 10) * -1);
                    borBack.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Rotation happens only on every sixteenth call. Starting from 0, calls 1 to
                    // 15 raise PalyInterval to 15, and call 16 resets it to 0 and shows the next
                    // image.
                    if (PalyInterval == 15)
                    {
                        PalyInterval = 0;
                        if (IsExistsESAdvert == true)
                        {
                            Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName sBill);
                            switch (sBill)
                            {
                                case OwnerUnitName.ahyd:
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/ahyd/0.png", System.UriKind.Relative));
                                    break;
                                case OwnerUnitName.gsyw:
                                    // PalyImage % 2 alternates between the 0 and 1 images. For
                                    // example, PalyImage 3 selects 1.png.
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri($"/libESAdvert;Component/AdImage/gsyw/{PalyImage % 2}.png", System.UriKind.Relative));
                                    break;
                                case OwnerUnitName.stig:
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/scsy/0.png", System.UriKind.Relative));
                                    break;
                                case OwnerUnitName.gzhd:
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/gzhd/" + ScreenWidth + "_" + ScreenHeight + "/0.png", System.UriKind.Relative));
                                    break;
                                case OwnerUnitName.gshy:
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri($"/libESAdvert;Component/AdImage/gsyj/{PalyImage % 2}.png", System.UriKind.Relative));
                                    break;
                                case OwnerUnitName.qhzy:
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESAdvert;Component/AdImage/qhzy/" + ScreenWidth + "_" + ScreenHeight + "/0.png", System.UriKind.Relative));
                                    break;
                                case OwnerUnitName.zjwzgs:
                                default:
                                    // PalyImage runs from 0 to 3 here, so the fallback rotates
                                    // through four ESPay images.
                                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri($"/libESImage;Component/Image/ESPay/{PalyImage}.png", System.UriKind.Relative));
                                    break;
                            }
                        }
                        else
                        {
                            ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri($"/libESImage;Component/Image/ESPay/{PalyImage}.png", System.UriKind.Relative));
                        }
                        GridADImage.Margin = new Thickness(10, 0, 10, (borBack.ActualHeight + 10) * -1);
                        borBack.Visibility = Visibility.Hidden;
                        // Wraps 3 back to 0, so the index cycles 0, 1, 2, 3, 0 and stays within
                        // the four images used above.
                        if (PalyImage == 3)
                        {
                            PalyImage = 0;
                        }
                        else
                        {
                            PalyImage++;
                        }
                    }
                    else
                    {
                        PalyInterval++;
                    }
                }
            }
            FormsMobile.Visibility = Visibility.Collapsed;
            GridAdvert.Visibility = Visibility.Collapsed;
            // The video is paused on every call, member mode included, so the looping playlist
            // never plays while this image view is up.
            WMPlay.Ctlcontrols.pause();
            ImgBack.Visibility = Visibility.Visible;
            // The small ad image is loaded once and cached in ADImgage, then reused on later
            // calls.
            if (ADImgage == null)
            {
                ADImgage = new BitmapImage(new Uri($"pack://application:,,,/libESImage;Component/Image/浙江/广告小图.png", UriKind.RelativeOrAbsolute));
            }
            ADImg.ImageSource = ADImgage;


        }

        /// <summary>
        /// 轮播广告加载
        /// </summary>
        public void LoadPlayer()
        {
            // Returning to advertising is the same as DisposePlayer(false), so each call also
            // counts toward the every-sixteenth-call rotation.
            DisposePlayer(false);
        }

        /// <summary>
        /// 会员电子码
        /// </summary>
        /// <param name="visibilityMember"></param>
        /// <param name="mess"></param>
        public void MemberShipVisibility(Visibility visibilityMember, string mess)
        {
            // Visible fills the member-code panel with the current total and a masked phone
            // number. Hidden or Collapsed clears the phone parts. In every case, GridMemberShip
            // then takes the given visibility.
            switch (visibilityMember)
            {
                case Visibility.Visible:
                    GridAdvert.Visibility = Visibility.Hidden;
                    ImgBack.Visibility = Visibility.Visible;
                    TxtMemberSale.Text = "本次消费：" + txt_price.Text;
                    if (MemberStudentModel != null)
                    {
                        // Only phones longer than three characters show a prefix. For example,
                        // "12345678901" shows "123", while a three-character phone leaves whatever
                        // txtPhoneTop held before.
                        if (MemberStudentModel.Phone.Length > 3)
                        {
                            txtPhoneTop.Text = MemberStudentModel.Phone.Substring(0, 3);
                        }
                    }
                    txtPhoneCenter.Text = "****";
                    TxtGridMessage.Text = mess;
                    break;
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    txtPhoneTop.Text = "";
                    txtPhoneCenter.Text = "****";
                    txtPhoneEnd.Text = "";
                    break;
            }
            GridMemberShip.Visibility = visibilityMember;
        }

        /// <summary>
        /// 会员电子码输入验证码
        /// </summary>
        /// <param name="memberPhone"></param>
        public void MemberShipInput(string memberPhone)
        {
            // Fills only the trailing part of the masked phone. The first three digits come from
            // MemberShipVisibility, and the centre stays "****".
            txtPhoneEnd.Text = memberPhone;
        }

        #region 人脸识别计时器事件
        /// <summary>
        /// Resets the face panel and starts camera and timer according to the mode. isMemberShip
        /// shows the large ad with the face panel opaque. Otherwise the panel is transparent, and
        /// for one server-part and shop combination the camera is stopped instead of started.
        /// </summary>
        public void FaceTimerStart(bool isMemberShip = false)
        {
            // The mode changes only when no worker is running. A start during recognition still
            // resets the UI and the camera, but ArcFace keeps reading the old mode.
            if (ArcFaceThread == null || !ArcFaceThread.IsAlive)
            {
                IsMemberShip = isMemberShip;
            }
            txtFaceName.Text = "";
            txtFaceAge.Text = "";
            txtFaceGender.Text = "";
            imgCapFace.Source = null;
            imgCapFace.Visibility = Visibility.Hidden;
            // Shows the loading animation and the live video until ArcFace hides them for a
            // recognized member.
            picLoad.Image = Properties.Resources.timg;
            gridFaceLoad.Visibility = Visibility.Visible;
            gridVideo.Visibility = Visibility.Visible;
            if (isMemberShip == true)
            {
                // Always uses the first video input device. Without any device, the timer still
                // starts, but its first tick stops it again.
                if (MultimediaUtil.VideoInputDevices.Any())
                {
                    mediaCapVideo.VideoCaptureDevice = MultimediaUtil.VideoInputDevices[0];
                    mediaCapVideo.Play();
                }
                // Called with true, so the rotation and red-packet logic is skipped and only the
                // video pause and the panel switches happen before the large ad is set.
                DisposePlayer(isMemberShip);
                ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESImage;Component/Image/浙江/广告大图.png", System.UriKind.Relative));
                GridADImage.Margin = new Thickness(10, 0, 10, 0);
                borBack.Visibility = Visibility.Collapsed;
                gridFaceMain.Visibility = Visibility.Visible;
                borFace.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dedede"));
                borFace.Visibility = Visibility.Visible;
                FaceTimer.Start();
            }
            else
            {
                // For server-part codes starting with 33 or 34, the current background is kept
                // instead of the red-packet image.
                if (!(LocalConfig.Code_ServerPart.StartsWith("33") || LocalConfig.Code_ServerPart.StartsWith("34")))
                {
                    ImgBack.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/libESImage;Component/Image/红包.png", System.UriKind.Relative));
                }
                GridADImage.Margin = new Thickness(10, 0, 10, (borBack.ActualHeight + 10) * -1);
                FormsMobile.Visibility = Visibility.Collapsed;
                borBack.Visibility = Visibility.Hidden;
                gridFaceMain.Visibility = Visibility.Hidden;
                borFace.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                // Only for server part 330005 with shop 021002 is the camera not started. There, a
                // running capture is stopped and its device disposed, and FaceTimer is not
                // started.
                if (!((LocalConfig.Code_ServerPart == "330005") && (LocalConfig.Code_Shop == "021002")))
                {
                    if (MultimediaUtil.VideoInputDevices.Any())
                    {
                        mediaCapVideo.VideoCaptureDevice = MultimediaUtil.VideoInputDevices[0];
                        mediaCapVideo.Play();
                    }

                    borFace.Visibility = Visibility.Visible;
                    FaceTimer.Start();
                }
                else
                {
                    if (mediaCapVideo.IsPlaying)
                    {
                        mediaCapVideo.Stop();
                        if (mediaCapVideo.VideoCaptureDevice != null)
                        {
                            mediaCapVideo.VideoCaptureDevice.Dispose();
                        }
                    }
                }
            }
        }
        public void FaceTimerStop()
        {
            // Clears every piece of face and member state. With FaceDetection back to null, the
            // next FaceTimerStart can recognize again, because FaceTimer_Tick stops immediately
            // while a result exists.
            gridFaceMain.Visibility = Visibility.Hidden;
            borFace.Visibility = Visibility.Hidden;
            GridMemberShip.Visibility = Visibility.Hidden;
            txtPhoneTop.Text = "";
            txtPhoneCenter.Text = "****";
            txtPhoneEnd.Text = "";
            MemberStudentModel = null;
            FaceDetection = null;
            FaceMemoryStream = null;
            FormsMobile.Visibility = Visibility.Collapsed;
            // Stopping the timer does not abort a worker that is already running. That worker can
            // still set FaceDetection after this reset.
            FaceTimer.Stop();
            if (mediaCapVideo.IsPlaying)
            {
                mediaCapVideo.Stop();
                if (mediaCapVideo.VideoCaptureDevice != null)
                {
                    mediaCapVideo.VideoCaptureDevice.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// 二维码展示支付
        /// </summary>
        /// <param name="bitmapImage"></param>
        public void QrCodePay(System.Drawing.Bitmap bitmapImage, Visibility visibility)
        {
            if (bitmapImage != null)
            {
                // The bitmap is copied through CreateSourceFromBitmap, so the caller may dispose
                // it afterwards. Null clears the image. The panel takes the given visibility
                // either way.
                QrCodeImage.Source = CreateSourceFromBitmap(bitmapImage);
            }
            else
            {
                QrCodeImage.Source = null;
            }
            GridQrCode.Visibility = visibility;
        }

        private void FaceTimer_Tick(object sender, EventArgs e)
        {
            // Does nothing while the engine is not initialized, and in that case the timer keeps
            // ticking.
            if (imageEngine.GetEngineStatus())
            {
                LoggerHelper.WriteLogger("人脸识别计时器事件启动！！！！");
                // The timer stops itself once there is no camera or a face has already been
                // measured. FaceDetection being non-null is how a finished ArcFace run ends the
                // ticking.
                if (MultimediaUtil.VideoInputDevices.Any() && FaceDetection == null)
                {
                    try
                    {
                        // While a worker is still alive, the tick skips capturing, so frames are
                        // not queued up behind a slow detection.
                        if (ArcFaceThread == null || !ArcFaceThread.IsAlive)
                        {
                            // Renders the capture control at its on-screen size and 96 DPI. A zero
                            // ActualWidth or ActualHeight, as before layout, throws inside this
                            // try, and the empty catch lets the next tick retry.
                            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)mediaCapVideo.ActualWidth, (int)mediaCapVideo.ActualHeight, 96d, 96d, PixelFormats.Default);
                            renderTargetBitmap.Render(mediaCapVideo);

                            BitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                            //以PNG格式保存到内存流
                            MemoryStream memoryStream = new MemoryStream();
                            // The stream is left positioned at its end after saving. ArcFace
                            // builds a Bitmap and an image from this same stream.
                            encoder.Save(memoryStream);

                            // IsBackground keeps the worker from holding the process open when the
                            // window closes mid-detection.
                            ArcFaceThread = new Thread(() => { ArcFace(memoryStream); })
                            {
                                IsBackground = true
                            };
                            ArcFaceThread.Start();
                        }
                    }
                    catch
                    {

                    }
                }
                else
                {
                    FaceTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It decodes the snapshot, normalizes its size, then runs face
        /// detection, gender and age in that order. Any non-zero code or exception returns after
        /// disposing bm. Only a full success publishes FaceMemoryStream and FaceDetection and
        /// updates the UI.
        /// </summary>
        private void ArcFace(MemoryStream memoryStream)
        {
            #region 人脸识别
            LoggerHelper.WriteLogger("-------------进入人脸识别------------------------------");
            // A second decode of the same stream is kept as bm for the UI thumbnail. It is
            // disposed on every exit path.
            Bitmap bm = new Bitmap(memoryStream);
            //从内存流读取图片
            System.Drawing.Image image = ArcFaceAPI.Utils.ArcFaceImgHelper.ReadImage(memoryStream);
            if (image == null)
            {
                //关闭图片
                bm.Dispose();
                return;
            }
            // The helper takes the image by ref and may replace it with a resized one or set it to
            // null, hence the second null check.
            ArcFaceAPI.Utils.ArcFaceImgHelper.CheckImageWidthAndHeight(maxWidth, maxHeight, ref image);
            if (image == null)
            {
                //关闭图片
                bm.Dispose();
                return;

            }
            //图片宽度必须是四字节对齐
            if (image.Width % 4 != 0)
            {
                // Trims the width down to a multiple of four. For example, a 642-pixel-wide
                // snapshot is scaled to 640 × height.
                image = ArcFaceAPI.Utils.ImageUtil.ScaleImage(image, image.Width - image.Width % 4, image.Height);
            }
            ArcFaceAPI.Entity.GenderInfo genderInfo = new ArcFaceAPI.Entity.GenderInfo();
            ArcFaceAPI.Entity.AgeInfo ageInfo = new ArcFaceAPI.Entity.AgeInfo();
            try
            {
                int retCode = 0;
                //抓取人脸    图像处理---人脸检测
                ArcFaceAPI.Entity.MultiFaceInfo multiFaceInfoDetect;
                retCode = imageEngine.ASFDetectFacesEx(image, out multiFaceInfoDetect);
                if (retCode != 0)
                {
                    LoggerHelper.WriteLogger(string.Format("人脸检测失败，错误代码：{0}", retCode));
                    //关闭图片
                    bm.Dispose();
                    return;
                }
                LoggerHelper.WriteLogger("进入人脸识别");
                if (multiFaceInfoDetect.faceNum < 1)
                {
                    LoggerHelper.WriteLogger("未检测出人脸");
                    //关闭图片
                    bm.Dispose();
                    return;
                }
                LoggerHelper.WriteLogger(string.Format("检测到的人脸个数：{0}", multiFaceInfoDetect.faceNum));
                // Starts at -1 so that a helper which never writes the code still counts as a
                // failure. Only 0 continues.
                int genderCode = -1;
                genderInfo = ArcFaceAPI.Utils.FaceUtil.GenderEstimation(imageEngine, image, multiFaceInfoDetect, ref genderCode);
                if (genderCode != 0)
                {
                    LoggerHelper.WriteLogger(string.Format("性别检测失败，错误代码：{0}", genderCode));
                    //关闭图片
                    bm.Dispose();
                    return;
                }
                LoggerHelper.WriteLogger("检测到的性别数据：" + JsonConvert.SerializeObject(genderInfo));
                int ageCode = -1;
                ageInfo = ArcFaceAPI.Utils.FaceUtil.AgeEstimation(imageEngine, image, multiFaceInfoDetect, ref ageCode);
                if (ageCode != 0)
                {
                    LoggerHelper.WriteLogger(string.Format("年龄检测失败，错误代码：{0}", ageCode));
                    //关闭图片
                    bm.Dispose();
                    return;
                }
                LoggerHelper.WriteLogger("检测到的年龄数据：" + JsonConvert.SerializeObject(ageInfo));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("人脸识别失败：" + ex.Message);
                //关闭图片
                bm.Dispose();
                return;
            }
            // This is reached only after a normal finish.
            // It is not reached on the early returns or after a caught exception, so the timer keeps running and the next tick
            // tries again with a new frame.
            FaceTimer.Stop();
            // Published before the UI update. FaceDetection follows after the dispatcher call
            // returns.
            FaceMemoryStream = memoryStream;
            StudentModel student = new StudentModel();
            #endregion
            // Invoke is synchronous, so bm is still alive while CreateSourceFromBitmap reads it,
            // and it is disposed only after this delegate has finished.
            gridVideo.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    string sGender = "";
                    // Only the first face's gender code is used. A code of 0 maps to the first
                    // label, and anything else maps to the second.
                    if (genderInfo.genderArray[0] == 0)
                    {
                        sGender = "男";
                    }
                    else
                    {
                        sGender = "女";
                    }
                    // The name, age and gender panel and the captured thumbnail are filled only in
                    // member mode when the student has a name. Otherwise, the live video and
                    // loading view stay as they are.
                    if (IsMemberShip && student != null && student.Name != null)
                    {
                        txtPhoneTop.Text = "";
                        txtPhoneCenter.Text = "****";
                        txtPhoneEnd.Text = "";
                        txtFaceName.Text = student.Name ?? "游客";
                        txtFaceGender.Text = sGender;
                        txtFaceAge.Text = ageInfo.ageArray[0].ToString();
                        imgCapFace.Source = CreateSourceFromBitmap(bm);
                        gridFaceMess.Visibility = Visibility.Visible;
                        imgCapFace.Visibility = Visibility.Visible;
                        gridVideo.Visibility = Visibility.Hidden;
                        gridFaceLoad.Visibility = Visibility.Collapsed;
                    }
                }
                catch
                {

                }
            }));
            // The first face's age is used directly. Gender code 0 becomes 1, and every other code
            // becomes 2. Once this is non-null, the next FaceTimer_Tick stops the timer.
            FaceDetection = new ArcStudentModel()
            {
                Age = ageInfo.ageArray[0],
                Gender = genderInfo.genderArray[0] == 0 ? 1 : 2,
                RaceType = "yellow"
            };
            bm.Dispose();

            LoggerHelper.WriteLogger("人脸识别处理成功,FaceDetection:" + JsonConvert.SerializeObject(FaceDetection));
        }
        //关闭窗口，停止人脸识别
        public void CloseWindows()
        {
            // Stops the timer, the camera and the video before closing. Window_Closing then also
            // removes the playlist.
            FaceTimer.Stop();
            mediaCapVideo.Stop();
            WMPlay.Ctlcontrols.stop();
            this.Close();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WMPlay.Ctlcontrols.stop();
            // Removes the playlist that GetWMPPlayList added to the player's collection, so it is
            // not left behind in the collection after the window closes.
            WMPlay.playlistCollection.remove(WMPlay.currentPlaylist);
            // The engine handle is released only when it is non-zero.
            if (ArcFaceFDEngine != IntPtr.Zero)
            {
                ArcFaceAPI.ArcFunction.ASFFunctions.ASFUninitEngine(ArcFaceFDEngine);
            }
        }

        #region 媒体播放控件
        private void WMPlay_PlayStateChange(object sender, _WMPOCXEvents_PlayStateChangeEvent e)
        {
            //3 表示播放已经开始
            if (WMPlay.playState == WMPLib.WMPPlayState.wmppsPlaying)
            {
                string path = WMPlay.currentMedia.sourceURL;
                if (!string.IsNullOrWhiteSpace(path) && DicPlayList.Count > 0)
                {
                }
            }

        }
        #endregion
        /// <summary>
        /// 创建播放列表
        /// </summary>
        /// <param name="PayList"></param>
        public IWMPPlaylist GetWMPPlayList(string PayList)
        {
            //创建播放列表
            WMPLib.IWMPPlaylist pl = WMPlay.playlistCollection.newPlaylist("ad");

            //播放地址和缩略图地址
            DicPlayList = new Dictionary<string, BitmapSource>();
            // The text is a comma-separated list. Each item has the form "video|md5" optionally
            // followed by "-thumb|md5". For example, "a.mp4|h1-a.png|h2" adds Advert\Video\a.mp4
            // when its MD5 equals h1, with Advert\Image\a.png as its thumbnail when that file's
            // MD5 equals h2.
            if (string.IsNullOrWhiteSpace(PayList) == false)
            {
                //添加新媒体
                IWMPMedia media;
                string[] playList = PayList.Split(',');
                // Counts every item in the text, including ones rejected below for a missing file
                // or a mismatched MD5.
                VideoCount = playList.Length;
                for (int i = 0; i < playList.Length; i++)
                {
                    //播放
                    string[] adItemLisr = playList[i].Split('-');
                    //播放地址
                    string[] playItem = adItemLisr[0].Split('|');
                    //播放地址地址
                    string videoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Advert", "Video", playItem[0]);

                    // A video is added only when a hash is given, the file exists under the
                    // application's Advert\Video folder, and its MD5 matches. Missing or altered
                    // files are silently skipped.
                    if (playItem.Length > 1 && File.Exists(videoPath) &&
                        FileHelper.GetMD5ByHashAlgorithm(videoPath) == playItem[1])
                    {
                        media = WMPlay.newMedia(videoPath);
                        pl.appendItem(media);
                        //缩略地址
                        if (adItemLisr.Length > 1)
                        {
                            string[] overView = adItemLisr[1].Split('|');
                            //缩略图地址
                            string overViewPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Advert", "Image", overView[0]);

                            if (overView.Length > 1 && File.Exists(overViewPath) &&
                                FileHelper.GetMD5ByHashAlgorithm(overViewPath) == overView[1])
                            {
                                // The whole file is read into memory and the bitmap is decoded
                                // from that copy, so the thumbnail file is closed again before the
                                // bitmap is converted.
                                using (FileStream fs = new FileStream(overViewPath, FileMode.Open))
                                {
                                    byte[] buffer = new byte[fs.Length];
                                    fs.Read(buffer, 0, buffer.Length);
                                    fs.Close();
                                    MemoryStream portraitirmemo = new MemoryStream(buffer);
                                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(portraitirmemo);
                                    // Dictionary.Add throws on a repeated key. The same video
                                    // listed twice with thumbnail segments therefore aborts the
                                    // whole build, and the caller's catch in Window_Loaded keeps
                                    // the old playlist.
                                    DicPlayList.Add(videoPath, CreateSourceFromBitmap(bitmap));
                                }
                            }
                            else
                            {
                                // When the thumbnail segment is present but fails its hash or
                                // existence check, the shared small ad image is used as the
                                // video's thumbnail.
                                DicPlayList.Add(videoPath, new BitmapImage(new Uri($"pack://application:,,,/libESImage;Component/Image/浙江/广告小图.png", UriKind.RelativeOrAbsolute)));
                            }
                        }
                    }
                }
            }
            // Returned even when nothing was appended, so the player gets an empty playlist rather
            // than none.
            return pl;
        }

        /// <summary>
        /// 会员支付状态
        /// </summary>
        /// <param name="payState">等待(wait)、失败(fail)、成功(success)、关闭(close)、现金(cashpay)、会员支付(memberpay)、支付宝(alipay)、微信(wechat)、优惠券(coupon)</param>
        /// <param name="message">提示信息</param>
        /// <param name="isReturn">是否判断是退款</param>
        /// <param name="isAutoClose">是否自动关闭</param>
        /// <param name="memberPoint">获得积分</param>
        /// <param name="couponName">优惠券名称</param>
        /// <param name="couponAmount">优惠券金额</param>
        public void GetMemberPayStyle(string payState, string message, bool isReturn = false, bool isAutoClose = true, decimal memberPoint = 0, string couponName = "", decimal couponAmount = 0)
        {
            try
            {
                // The state is matched case-insensitively. A null payState throws here and is only
                // logged, and an unknown state changes nothing.
                switch (payState.ToLower())
                {
                    case ("wait"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Visible;
                        imgTips.Visibility = Visibility.Collapsed;
                        // isReturn only switches the wording between refund and payment. The panel
                        // and spinner are the same either way.
                        txtTips.Text = isReturn ? "退款中,请稍后..." : "支付中,请稍后...";
                        txtPointMsg.Text = "";
                        break;
                    case ("fail"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Collapsed;
                        imgTips.Visibility = Visibility.Visible;
                        imgTips.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Auxiliary/失败.png", UriKind.Relative));
                        txtTips.Text = message;
                        txtPointMsg.Text = "";
                        break;
                    case ("success"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Collapsed;
                        imgTips.Visibility = Visibility.Visible;
                        imgTips.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Auxiliary/支付成功.png", UriKind.Relative));
                        txtTips.Text = isReturn ? "退款成功!" : "支付成功!";

                        if (memberPoint > 0)
                        {
                            // F0 rounds the points to a whole number. For example, 12.6 points
                            // shows as 13.
                            txtPointMsg.Text = "恭喜获得" + memberPoint.ToString("F0") + "积分";
                            txtPointMsg.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f58256"));
                        }
                        else
                        {
                            txtPointMsg.Text = "谢谢光临！";
                            txtPointMsg.Foreground = new SolidColorBrush(Colors.Black);
                        }
                        // Only the success and coupon states start the four-second auto-close. The
                        // other states stay up until a "close" call or a later state replaces
                        // them.
                        if (isAutoClose)
                        {
                            TimerCloseMsg.Start();
                        }
                        break;
                    case ("close"):
                        GridMemberPay.Visibility = Visibility.Collapsed;
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        break;
                    #region 现金
                    case ("cashpay"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Collapsed;
                        imgTips.Visibility = Visibility.Visible;
                        imgTips.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Auxiliary/支付成功.png", UriKind.Relative));
                        txtTips.Text = message;
                        // Unlike the success state, cashpay, alipay, the WeChat and UnionPay
                        // states and coupon also write the points total to txtPoint.
                        txtPoint.Text = memberPoint.ToString("F2");
                        if (memberPoint > 0)
                        {
                            txtPointMsg.Text = "恭喜获得" + memberPoint.ToString("F0") + "积分";
                            txtPointMsg.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f58256"));
                        }
                        else
                        {
                            txtPointMsg.Text = "谢谢光临！";
                            txtPointMsg.Foreground = new SolidColorBrush(Colors.Black);
                        }
                        break;
                    #endregion
                    case ("memberpay"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Collapsed;
                        imgTips.Visibility = Visibility.Visible;
                        imgTips.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Auxiliary/会员.png", UriKind.Relative));
                        txtTips.Text = message;
                        break;
                    case ("alipay"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Collapsed;
                        imgTips.Visibility = Visibility.Visible;
                        imgTips.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Auxiliary/支付宝.png", UriKind.Relative));
                        txtTips.Text = message;
                        txtPoint.Text = memberPoint.ToString("F2");
                        if (memberPoint > 0)
                        {
                            txtPointMsg.Text = "恭喜获得" + memberPoint.ToString("F0") + "积分";
                            txtPointMsg.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f58256"));
                        }
                        else
                        {
                            txtPointMsg.Text = "谢谢光临！";
                            txtPointMsg.Foreground = new SolidColorBrush(Colors.Black);
                        }
                        break;
                    case ("wechat"):
                    // All three codes share the same icon and message handling.
                    case ("wechatpay"):
                    case ("unionpay"):
                        GridCouponPay.Visibility = Visibility.Collapsed;
                        GridMemberPay.Visibility = Visibility.Visible;
                        imgTipsSpin.Visibility = Visibility.Collapsed;
                        imgTips.Visibility = Visibility.Visible;
                        imgTips.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Auxiliary/微信支付.png", UriKind.Relative));
                        txtTips.Text = message;
                        txtPoint.Text = memberPoint.ToString("F2");
                        if (memberPoint > 0)
                        {
                            txtPointMsg.Text = "恭喜获得" + memberPoint.ToString("F0") + "积分";
                            txtPointMsg.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f58256"));
                        }
                        else
                        {
                            txtPointMsg.Text = "谢谢光临！";
                            txtPointMsg.Foreground = new SolidColorBrush(Colors.Black);
                        }
                        break;
                    case ("coupon"):
                        GridMemberPay.Visibility = Visibility.Collapsed;
                        GridCouponPay.Visibility = Visibility.Visible;
                        txtCouponMsg.Text = message;
                        txtCouponName.Text = couponName;
                        txtCouponAmount.Text = couponAmount.ToString("F2");
                        // The coupon is added to the basket discount only for display, without
                        // changing DiscountAmount. Two coupon calls therefore do not accumulate:
                        // 3.50 plus a 5.00 coupon shows 8.50 each time.
                        txt_discount.Text = (DiscountAmount + couponAmount).ToString("F2");
                        txtPoint.Text = memberPoint.ToString("F2");
                        if (isAutoClose)
                        {
                            TimerCloseMsg.Start();
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                LoggerHelper.WriteLogger("支付结果展示异常。原因：" + e.Message);
            }
        }
    }
}
