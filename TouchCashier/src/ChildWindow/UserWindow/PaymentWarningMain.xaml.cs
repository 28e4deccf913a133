/*
 * Warns before a cashier continues an audit, checkout or shift handover, with the wording picked
 * from WarningType, which the caller must set before showing the window. Window_Loaded rebuilds
 * the message inlines and relabels btn_cancel to suit the case. Keys and buttons then close the
 * window and report the choice through DialogResult. Escape and btn_sure give true; Return and the
 * other buttons give false, so btn_cancel's [Enter] label agrees with what the Return key does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Web;
using System.Web.Hosting;
using System.Management;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO.Ports;

using TouchCashier.WorkUtils;

using TouchCashier.WorkUtils.Other;
using System.Windows.Threading;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// PaymentWarningMain.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentWarningMain : Window
    {
        /// <summary>
        /// Read only in Window_Loaded; any value not matched by a case falls to the default branch.
        /// </summary>
        public Enumeration.EndaccountType WarningType { get; set; }
        public PaymentWarningMain()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            switch (WarningType)
            {
                case Enumeration.EndaccountType.CheckAmount:
                    {
                        // Inlines are cleared first so whatever text the XAML defines is replaced
                        // rather than extended.
                        this.tb_Message.Inlines.Clear();
                        // CheckAmount asks only whether the audit amount is correct, with no red
                        // highlight, and its button offers to re-enter the amount.
                        this.tb_Message.Inlines.Add(new Run("请确认稽核金额是否准确？"));
                        this.btn_cancel.Content = "重新输入[Enter]";
                        break;
                    }
                case Enumeration.EndaccountType.WorkAccount:
                    {
                        this.tb_Message.Inlines.Clear();
                        this.tb_Message.Inlines.Add(new Run("缴款"));
                        // The middle run, saying the amount is too large, is drawn in red; the
                        // three runs read as one sentence whose closing question names the step
                        // being continued.
                        this.tb_Message.Inlines.Add(new Run("金额过大，") { Foreground = System.Windows.Media.Brushes.Red });
                        this.tb_Message.Inlines.Add(new Run("是否继续结账？"));
                        this.btn_cancel.Content = "重新结账[Enter]";
                        break;
                    }
                case Enumeration.EndaccountType.PersonAccount:
                    {
                        this.tb_Message.Inlines.Clear();
                        this.tb_Message.Inlines.Add(new Run("缴款"));
                        this.tb_Message.Inlines.Add(new Run("金额过大，") { Foreground = System.Windows.Media.Brushes.Red });
                        // Same message as WorkAccount, except that the question and the button
                        // label refer to handing over the shift.
                        this.tb_Message.Inlines.Add(new Run("是否继续交班？"));
                        this.btn_cancel.Content = "重新交班[Enter]";
                        break;
                    }
                case Enumeration.EndaccountType.AuditAccount:
                    {
                        this.tb_Message.Inlines.Clear();
                        this.tb_Message.Inlines.Add(new Run("缴款"));
                        this.tb_Message.Inlines.Add(new Run("金额过大，") { Foreground = System.Windows.Media.Brushes.Red });
                        this.tb_Message.Inlines.Add(new Run("是否继续稽核？"));
                        this.btn_cancel.Content = "重新稽核[Enter]";
                        break;
                    }
                default:
                    {
                        this.tb_Message.Inlines.Clear();
                        this.tb_Message.Inlines.Add(new Run("缴款"));
                        this.tb_Message.Inlines.Add(new Run("金额过大，") { Foreground = System.Windows.Media.Brushes.Red });
                        this.tb_Message.Inlines.Add(new Run("是否继续稽核？"));
                        this.btn_cancel.Content = "重新稽核[Enter]";
                        break;
                    }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        // Escape gives true like btn_sure; Return gives false like btn_cancel,
                        // whose label advertises [Enter].
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                case Key.Return:
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                default:
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string name = btn.Name;
            switch (name)
            {
                case "btn_close":
                    {
                        // Every button except btn_sure reports false.
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                case "btn_sure":
                    {
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                case "btn_cancel":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                case "btn_ok":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
