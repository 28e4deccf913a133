/*
 * Edits up to four kitchen printer addresses held in LocalConfig. On load the boxes are filled
 * from LocalConfig, and each test button pings whatever address is currently typed in its own box.
 * Save writes all four back, to stored config and to the in-memory properties, then closes with a
 * true result. Escape and Close leave the config unchanged and return false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net.NetworkInformation;
using TouchCashier.WorkUtils;

namespace TouchCashier.ChildWindow.Parameter
{
    /// <summary>
    /// KitchenDeviceConfig.xaml 的交互逻辑
    /// </summary>
    public partial class KitchenDeviceConfig : Window
    {
        public KitchenDeviceConfig()
        {
            InitializeComponent();
        }

        #region 事件处理
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbPrint1.Text = LocalConfig.KitchenPrintIP;
            tbPrint2.Text = LocalConfig.KitchenPrintIP2;
            tbPrint3.Text = LocalConfig.KitchenPrintIP3;
            tbPrint4.Text = LocalConfig.KitchenPrintIP4;
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            // This initial value is always replaced below, and any button name other than btnTest2
            // to btnTest4 falls through to the first box.
            string printIp = LocalConfig.KitchenPrintIP;
            switch ((((Button)sender).Name))
            {
                case "btnTest4":
                    printIp = tbPrint4.Text;
                    break;
                case "btnTest3":
                    printIp = tbPrint3.Text;
                    break;
                case "btnTest2":
                    printIp = tbPrint2.Text;
                    break;
                case "btnTest1":
                default:
                    printIp = tbPrint1.Text;
                    break;
            }
            try
            {
                // Blank or whitespace-only text is not pinged, and the user is asked to set an
                // address first.
                if (!string.IsNullOrWhiteSpace(printIp))
                {
                    Ping pingSender = new Ping();
                    // Waits at most 120 milliseconds for a reply, so a reachable printer that
                    // answers slowly is still reported as a failure.
                    PingReply reply = pingSender.Send(printIp, 120);
                    if (reply.Status == IPStatus.Success)
                    {
                        tbMessage.Text = "厨房打印机地址【" + printIp + "】测试连接成功";
                    }
                    else
                    {
                        tbMessage.Text = "厨房打印机地址【" + printIp + "】测试连接失败";
                    }
                }
                else
                {
                    tbMessage.Text = "请先设置厨房打印机地址";
                }
            }
            catch
            {
                // Exceptions thrown by Ping, for example on address text it cannot use, are
                // reported with the same message as an unanswered ping.
                tbMessage.Text = "厨房打印机地址【" + printIp + "】测试连接失败";
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each address is persisted under its key through UpdateLocalConfig and then copied to
            // the matching static property, so the running program uses it without reloading. The
            // text is saved exactly as typed, with no format check, and blank boxes are saved too.
            LocalConfig.UpdateLocalConfig("KitchenPrintIP", tbPrint1.Text);
            LocalConfig.KitchenPrintIP = tbPrint1.Text;

            LocalConfig.UpdateLocalConfig("KitchenPrintIP2", tbPrint2.Text);
            LocalConfig.KitchenPrintIP2 = tbPrint2.Text;

            LocalConfig.UpdateLocalConfig("KitchenPrintIP3", tbPrint3.Text);
            LocalConfig.KitchenPrintIP3 = tbPrint3.Text;

            LocalConfig.UpdateLocalConfig("KitchenPrintIP4", tbPrint4.Text);
            LocalConfig.KitchenPrintIP4 = tbPrint4.Text;

            this.DialogResult = true;
            this.Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
