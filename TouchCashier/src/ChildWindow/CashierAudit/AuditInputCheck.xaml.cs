/*
 * Modal confirmation dialog for the cashier audit: keys and named buttons each set a DialogResult
 * and close the window, and the caller reads that result after ShowDialog returns. Among the
 * buttons, only btn_sure reports true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchCashier.ChildWindow.CashierAudit
{
    /// <summary>
    /// AuditInputCheck.xaml 的交互逻辑
    /// </summary>
    public partial class AuditInputCheck : Window
    {
        public AuditInputCheck()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keys other than Escape and Enter fall through the switch and leave the window open.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.DialogResult = true;
                    this.Close();
                    break;
                case Key.Enter:
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by their XAML Name, and a name not listed here leaves the
            // window open; setting DialogResult requires the window to have been opened with
            // ShowDialog.
            switch ((sender as Button).Name)
            {
                case "btn_close":
                    this.DialogResult = false;
                    this.Close();
                    break;
                case "btn_sure":
                    this.DialogResult = true;
                    this.Close();
                    break;
                case "btn_cancel":
                    this.DialogResult = false;
                    this.Close();
                    break;
                case "btn_ok":
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
        }
    }
}
