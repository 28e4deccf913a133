/*
 * Displays one upload QR code converted from a GDI bitmap, with a caption of the bracketed type
 * followed by the time, e.g. 【type】time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TouchCashier.ChildWindow.ScanUpload
{
    /// <summary>
    /// 扫码上传二维码：二维码图片及其数据类型、截止时间
    /// </summary>
    public partial class ScanIcon : UserControl
    {
        public ScanIcon(string time, string type, System.Drawing.Bitmap qrCode)
        {
            InitializeComponent();
            imgQrCode.Source = Auxiliary.CreateSourceFromBitmap(qrCode);
            txtInfo.Text = "【" + type + "】" + time;
        }
    }
}
