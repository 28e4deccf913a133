/*
 * Shows a QR code that leads to a real-time payment query page for this till. The constructor
 * starts the loading animation. On Loaded, a background thread collects merchant codes and keys
 * from the local mobile-pay configuration. If any qualifying merchant is found, building the query
 * parameters, encoding them into a URL and rendering the QR image are all posted back to the UI
 * thread, which then hides the spinner and shows the code. Otherwise the UI thread shows a failure
 * image and message. Escape and both close buttons shut the window.
 */
using libESPay.PayUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using TouchCashier.WorkUtils;

namespace TouchCashier.ChildWindow.MobilePayQuery
{
    /// <summary>
    /// MobilePayQueryQrCode.xaml 的交互逻辑
    /// </summary>
    public partial class MobilePayQueryQrCode : Window
    {
        public MobilePayQueryQrCode()
        {
            this.InitializeComponent();
            // Started here so the spinner runs while the background work begun in Window_Loaded is
            // pending; both branches of MobilePayQueryQrcode stop it.
            Loading.StartStoryboard();
        }

        /// <summary>
        /// 实时查询⼆维码(台签)
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A background thread keeps the merchant scan off the UI thread and does not keep the
            // process alive after the application exits.
            System.Threading.Thread _Thread = new System.Threading.Thread(() =>
            {
                try
                {
                    MobilePayQueryQrcode();
                }
                catch { }

            }) { IsBackground = true };
            _Thread.Start();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape: this.Close(); break;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Both close buttons share this handler and are told apart by their names; any other
            // button name does nothing.
            switch (btn.Name)
            {
                case "btnClose":
                case "btnReturn":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// 实时查询⼆维码(台签)
        /// </summary>
        private void MobilePayQueryQrcode()
        {
            string str_Busi_id = "";
            string str_Key = "";
            string str_Operators = "";

            // Only entries whose key casts to 1004 or 1005 contribute. Each one appends "key|code"
            // to the business ids, "key|merchantKey" to the keys and the bare key to the
            // operators, comma-separated. With both present and codes A and B, busi_id becomes
            // "1004|A,1005|B" and operators becomes "1004,1005".
            if (LocalConfig.MobilePayMerchantList != null && LocalConfig.MobilePayMerchantList.Count > 0)
            {
                foreach (var item in LocalConfig.MobilePayMerchantList)
                {
                    switch ((int)item.Key)
                    {
                        case 1004:
                        case 1005:
                            str_Busi_id += (string.IsNullOrWhiteSpace(str_Busi_id) ? "" : ",") + ((int)item.Key).ToString() + "|" + item.Value.MerchantCode;
                            str_Key += (string.IsNullOrWhiteSpace(str_Key) ? "" : ",") + ((int)item.Key).ToString() + "|" + item.Value.MerchantKey;
                            str_Operators += (string.IsNullOrWhiteSpace(str_Operators) ? "" : ",") + ((int)item.Key).ToString();
                            break;
                    }
                }
            }

            // An empty business-id string means no qualifying merchant was found, which selects
            // the failure branch.
            if (!string.IsNullOrWhiteSpace(str_Busi_id))
            {
                ZXing.Common.EncodingOptions options = null;
                ZXing.BarcodeWriter writer = null;
                // The rest runs on the UI thread because it reads imgQrCode's size and sets
                // controls. BeginInvoke returns at once, so the options and writer locals are
                // assigned only inside the callback.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    options = new ZXing.QrCode.QrCodeEncodingOptions
                                    {
                                        DisableECI = true,
                                        CharacterSet = "UTF-8",
                                        Width = (int)imgQrCode.Width,
                                        Height = (int)imgQrCode.Height
                                    };
                    writer = new ZXing.BarcodeWriter
                                    {
                                        Format = ZXing.BarcodeFormat.QR_CODE,
                                        Options = options,
                                    };

                    // machinecode is left-padded with zeros to four characters, so "7" becomes
                    // "0007". The timestamp is derived from DateTime.Today, the current date at
                    // midnight, not the current time.
                    Dictionary<string, string> _Parameter = new Dictionary<string, string>()
                                {
                                    {"serverpartcode",LocalConfig.Code_ServerPart},
                                    {"shopcode",LocalConfig.Code_Shop},
                                    {"serverpartname",LocalConfig.Name_ServerPart },
                                    {"shopname",LocalConfig.ShopInfo.ShopName},
                                    {"machinecode",LocalConfig.Code_Machine.PadLeft(4,'0') },
                                    {"busi_id",str_Busi_id},
                                    {"key",str_Key},
                                    {"operators",str_Operators},
                                    {"timestamp",WorkUtils.PublicStore.LocalTimeHelper.ConvertDataTimeLong(DateTime.Today)+""}
                                };
                    // The dictionary is serialized to JSON, Base64-encoded from its UTF-8 bytes,
                    // then URL-encoded, because Base64 output can contain '+', '/' and '=', which
                    // would otherwise be altered inside a query string.
                    string _ParameterJson = JsonConvert.SerializeObject(_Parameter);
                    string _ParameterEncry = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_ParameterJson));
                    string _GoPayQueryUrl = "http://pay.paygateway.example/?code=" + System.Web.HttpUtility.UrlEncode(_ParameterEncry, System.Text.Encoding.UTF8);
                    System.Drawing.Bitmap _Bitmap = writer.Write(_GoPayQueryUrl);

                    Load.Visibility = Visibility.Collapsed;
                    Loading.StopStoryboard();
                    imgQrCode.Source = Auxiliary.CreateSourceFromBitmap(_Bitmap);
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    Load.Visibility = Visibility.Collapsed;
                    Loading.StopStoryboard();
                    // Relative pack URI into the libESImage assembly's resources. The message
                    // tells the user that the current payment channel does not support real-time
                    // query.
                    imgQrCode.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/libESImage;Component/Image/MobilePayQuery/加载失败.png", UriKind.Relative));
                    txtMessage.Text = "当前支付通道暂不支持实时查询功能!";
                }));
            }
        }
    }
}
