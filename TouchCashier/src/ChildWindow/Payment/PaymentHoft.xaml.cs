/*
 * Takes a scanned code in a WPF dialog and submits a pre-order through
 * PayTellevioHoftHelper.IntegralOrderPreOrder for the amount still unpaid. The constructor works
 * out and shows that amount. Pressing Enter in the text box sends the request. Success stores the
 * result in HoftWzTellevioResult and closes the dialog with DialogResult true. Escape or the close
 * button logs a cancellation and closes with false.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.ChildWindow.MobilePayQuery;
using TouchCashier.Model.Pay;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Pay;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.Payment
{
    /// <summary>
    /// PaymentHoft.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentHoft : Window
    {
        /// <summary>获取移动支付的处理线程对象</summary>
        private Thread MobilePayThread { get; set; }

        /// <summary>确认已支付的金额</summary>
        public decimal PayAmount { get; set; }

        /// <summary>待支付金额</summary>
        private decimal UnPayAmount { get; set; }

        private Stopwatch Paywatch { get; set; }

        /// <summary>
        /// Set only when the pre-order call returns without throwing, just before the dialog closes
        /// with DialogResult true.
        /// </summary>
        public HoftWzTellevioModel HoftWzTellevioResult { get; set; }

        /// <summary>
        /// The amount owed is total minus already paid, e.g. total 100 and paid 30 give 70, shown
        /// as "70.00". This same UnPayAmount is the amount sent in the pre-order.
        /// </summary>
        public PaymentHoft(decimal payAmount, decimal totalAmount)
        {
            InitializeComponent();

            //显示待支付的金额
            UnPayAmount = totalAmount - payAmount;
            txt_price.Text = UnPayAmount.ToString("F2");
            //显示应收金额
            Txtreceivable.Text = totalAmount.ToString("F2");
            //显示已支付金额
            Txtdiscount.Text = payAmount.ToString("F2");
        }
        #region Event

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Paywatch = new Stopwatch();
            LocalConfig.Watch_MobilePay = new Stopwatch();
            ShowMessage(State, "请扫描货车驿佳积分码", "#FF0000");
            // Focus goes to TxtPay so the scanner's input and its trailing Enter arrive in that
            // box.
            TxtPay.Focus();
        }

        private void TxtPay_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The box is disabled before the blocking call, so a second Enter during a pending
                // request is rejected by this check.
                if (!((TextBox)sender).IsEnabled)
                    return;
                ((TextBox)sender).IsEnabled = false;

                var barcode = ((TextBox)sender).Text.Trim();
                try
                {
                    // The call runs on the UI thread, so the window does not respond until it
                    // returns or throws.
                    HoftWzTellevioResult = PayTellevioHoftHelper.IntegralOrderPreOrder(barcode, UnPayAmount);
                    DialogResult = true;
                    Close();
                }
                catch (Exception exception)
                {
                    // After a failure the box is re-enabled, cleared and refocused so the cashier
                    // can scan again.
                    ShowMessage(State, exception.Message, "#FF0000");

                    ((TextBox)sender).IsEnabled = true;
                    ((TextBox)sender).Text = "";
                    ((TextBox)sender).Focus();
                }
            }
            // 清除删除扫描内容
            else if (e.Key == Key.F16)
            {
                ((TextBox)sender).Text = "";
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape cancels only while the return button is enabled, and it writes the same
                // daily log entry as the close button.
                if (btnReturn.IsEnabled)
                {
                    PublicStore.LoggerHelper.WriteLogger(
                        "移动支付日志_" + string.Format("{0:yyyy-MM-dd}", DateTime.Today) + ".log",
                        "收银员人工取消了货车驿佳积分支付操作。");
                    DialogResult = false;
                    Close();
                }
            }
            // Alt+F4 reports F4 as SystemKey; marking it handled keeps the window from closing
            // through that shortcut.
            if (e.SystemKey == Key.F4)
                e.Handled = true;
        }

        private void ShowMessage(TextBlock textBlock, string message, string colortxt)
        {
            // BeginInvoke queues the update, so the text changes after the current handler
            // finishes. The colour string, e.g. "#FF0000", is parsed by ColorConverter inside the
            // queued delegate.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                textBlock.Text = message;
                // 设置文字颜色
                textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
            }));
        }

        #endregion

        #region CancelButtonClick

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The log file name includes today's date, so each day's cancellations go to a
            // separate file.
            PublicStore.LoggerHelper.WriteLogger(
                "移动支付日志_" + string.Format("{0:yyyy-MM-dd}", DateTime.Today) + ".log",
                "收银员人工取消了货车驿佳积分支付操作。");
            DialogResult = false;
            Close();
        }

        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
