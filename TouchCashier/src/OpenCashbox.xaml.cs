/*
 * Opens the cash drawer only after the signed-in worker confirms their own password. On Enter, the
 * window reads the stored password for the configured worker and server-part codes from the
 * database and compares it with the typed text. A match closes the window with DialogResult true.
 * Escape or the return button close it with false, and Alt+F4 is swallowed, so the window ends
 * only through those paths.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Threading;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// OpenCashbox.xaml 的交互逻辑
    /// </summary>
    public partial class OpenCashbox : Window
    {
        public OpenCashbox()
        {
            InitializeComponent();
            this.txt_num.Focus();
        }
        private void btn_Return_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (txt_num.Password == "")
                {
                    GetValue(txt_message, "工号密码不能为空!", "#ff0000");
                    return;
                }
                // Both codes pass through SqlText, so each single quote is doubled before the code
                // is spliced into the quoted literal.
                string sql = "select sellworkerpassword from t_sellworker where sellworkercode = '" + SqlText(LocalConfig.Code_SellWorker) + "' and serverpartcode = '" + SqlText(LocalConfig.Code_ServerPart) + "'";
                try
                {
                    // A failed query and an empty result both land in the catch and show the
                    // connection-error message, because Rows[0] throws when there is no row.
                    DataTable tab = SyBaseHelper.QueryOdbc(sql).Tables[0];
                    var pwd = tab.Rows[0]["sellworkerpassword"].ToString();
                    if (pwd == txt_num.Password)
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        GetValue(txt_message, "工号密码错误,请重试!", "#ff0000");
                        txt_num.Password = "";
                    }
                }
                catch
                {
                    GetValue(txt_message, "连接错误,请重试!", "#ff0000");
                }
            }
            else if (e.Key == Key.Escape)
            {
                btn_Return_Click_1(null,null);
            }
            else if (e.SystemKey == Key.F4)//禁用ALT + F4 退出
            {
                e.Handled = true;
            }
        }
        private static string SqlText(object value)
        {
            // Convert.ToString turns null into an empty string, and each ' then becomes ''.
            return Convert.ToString(value).Replace("'", "''");
        }
        private void GetValue(TextBlock _TextBlock, string txt, string colortxt)
        {
            // BeginInvoke queues the change, so the message updates after the key handler returns;
            // an unparsable colour string makes the conversion throw.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                 _TextBlock.Text = txt;
                 _TextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
            }));
        }

        private void txt_num_KeyDown_1(object sender, KeyEventArgs e)
        {
            // F16 clears the typed password.
            if (e.Key == Key.F16)
            {
                this.txt_num.Password = "";
            }
        }
    }
}
