/*
 * Shows a QR code built from a fixed JSON invoice configuration, and applies a configuration
 * scanned into txtConfig to the local settings. On Enter, the text is handed to a background
 * thread, and a new thread starts only when no earlier one is still running. That thread
 * deserializes a ScanConfigModel, writes every key/value pair through
 * LocalConfig.UpdateLocalConfig, and stores an encrypted invoiceAuthorization entry when both an
 * invoice key and an invoice operator were supplied. UI updates are marshalled back with
 * Dispatcher.BeginInvoke. On success, a one-second DispatcherTimer counts down from 5, then
 * launches AutoUpdateEx.exe and ends the process.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZXing.QrCode;
using ZXing;
using System.Drawing;
using System.Windows.Media.Imaging;
using TouchCashier.WorkUtils.PublicStore;
using System.Windows.Threading;
using System;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using System.Diagnostics;
using TouchCashier.WorkUtils.Peripheral;

namespace TouchCashier.ChildWindow.Parameter
{
    /// <summary>
    /// ScavengConfig.xaml 的交互逻辑
    /// </summary>
    public partial class ScavengConfig : Window
    {
        DispatcherTimer CloseTimer { get; set; }
        int CountDown = 5;

        private Thread ConfigThread { get; set; }
        /// <summary>
        /// 原机器配置信息日志
        /// </summary>
        private MachineChangeLogModel MachineChangeLog { get; set; }


        /// <summary>
        /// 日志消息
        /// </summary>
        private string MessageLog { get; set; }


        public ScavengConfig()
        {
            InitializeComponent();
            txtConfig.Focus();
            // The timer is created on the UI thread, so its Tick runs there and can set txtMessage
            // directly.
            CloseTimer = new DispatcherTimer();
            CloseTimer.Tick += CloseTimer_Tick;
            CloseTimer.Interval = TimeSpan.FromSeconds(1);
        }
        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Matches the shape QRConfigSave reads back: a Configuration list whose items each
            // have k and v.
            var _Parameter = new
            {
                Configuration = new List<object>()
                {
                    new { k = "invoice", v = "1" },
                    new { k = "InvoiceOperators", v = "1002" },
                    new { k = "invoiceKey", v = "YOUR_INVOICE_KEY" },
                    new { k = "InvoiceTaxNumber", v = "000000000000000000" }
                }
            };
            // ECI is disabled and the character set is UTF-8, so the serialized JSON is encoded as
            // plain UTF-8 text.
            QrCodeEncodingOptions options = new QrCodeEncodingOptions { DisableECI = true, CharacterSet = "UTF-8", Width = (int)picQRCode.Height, Height = (int)picQRCode.Width };
            BarcodeWriter writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = options };
            Bitmap _Bitmap = writer.Write(Newtonsoft.Json.JsonConvert.SerializeObject(_Parameter));
            picQRCode.Source = BitmapToBitmapImage(_Bitmap);
        }

        private BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            BitmapImage bitmapImage = new BitmapImage();
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                bitmapImage.BeginInit();

                bitmapImage.StreamSource = ms;

                // OnLoad makes EndInit read the whole stream, so the image stays valid after the
                // MemoryStream is disposed at the end of the using block.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;

                bitmapImage.EndInit();

                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                bitmapImage.Freeze();

            }
            return bitmapImage;
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // CountDown is decremented before it is shown, so the first tick displays 4 and the
            // fifth tick, about five seconds after Start, reaches 0.
            CountDown--;
            txtMessage.Text = "扫码配置成功,系统将在" + CountDown + "秒后重启!";
            if (CountDown == 0)
            {
                Process.Start("AutoUpdateEx.exe");
                // Exits the process immediately after launching the updater, without the normal
                // window-closing sequence.
                Environment.Exit(0);
            }
        }


        private void QRConfigSave(string configData)
        {
            try
            {
                // A null or malformed payload makes either this call or the loop below throw, and
                // the catch clears the input for another scan.
                ScanConfigModel QRCodeConfigInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ScanConfigModel>(configData);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    txtMessage.Text = "识别成功正在保存配置信息,请稍侯...";
                }));
                LoggerHelper.WriteLogger("配置二维码信息识别成功，正在保存配置信息");
                string _Key = "";
                string _Ope = "";
                // Keys are matched case-insensitively by lowering them, but each pair is saved
                // under its key as given. If a key appears twice, the later value wins for _Key
                // and _Ope.
                foreach (var item in QRCodeConfigInfo.Configuration)
                {
                    if (item.k.ToLower() == "invoicekey")
                        _Key = item.v;
                    if (item.k.ToLower() == "invoiceoperators")
                        _Ope = item.v;
                    LocalConfig.UpdateLocalConfig(item.k, item.v);
                }

                // Joins the server-part code, shop code, operator and key with '|', for example
                // "S|P|1002|K", before passing the result to RealEstate_Extend.ToEncrypt. The
                // entry is written only when both the key and the operator are non-blank.
                if (!string.IsNullOrWhiteSpace(_Key) && !string.IsNullOrWhiteSpace(_Ope))
                    LocalConfig.UpdateLocalConfig("invoiceAuthorization", RealEstate_Extend.ToEncrypt(LocalConfig.Code_ServerPart + "|" + LocalConfig.Code_Shop + "|" + _Ope + "|" + _Key));

                LoggerHelper.WriteLogger("扫码配置成功，自动重启软件");
                // Starts the countdown from the UI thread, alongside the message it begins
                // counting down from.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    txtMessage.Text = "扫码配置成功,系统将在5秒后重启!";
                    CloseTimer.Start();
                    txtConfig.IsEnabled = true;
                }));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("扫码配置失败：" + ex.Message);
                // On failure the input is cleared and refocused so the user can simply scan again.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    txtMessage.Text = "扫码配置失败,请重试!";
                    txtConfig.Text = "";
                    txtConfig.Focus();
                    txtConfig.IsEnabled = true;
                }));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox txtSender = (TextBox)sender;
                if (txtSender.Text == "") return;
                txtMessage.Text = "正在识别二维码,请稍后...";
                string _SetJson = txtSender.Text;
                LoggerHelper.WriteLogger("正在识别配置二维码，输入的配置信息长度：" + _SetJson.Length);
                // Only one save thread runs at a time; an Enter pressed while one is still alive
                // is ignored, although the status message still changes.
                if (ConfigThread == null || !ConfigThread.IsAlive)
                {
                    // _SetJson is captured so the thread works on the text exactly as it was when
                    // Enter was pressed.
                    ConfigThread = new Thread(() => QRConfigSave(_SetJson)) { IsBackground = true };
                    ConfigThread.Start();
                }
            }
            else if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
