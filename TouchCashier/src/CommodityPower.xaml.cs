/*
 * Shows a login dialog that checks an entered ID and password against a required AuthorityType
 * through LocalConfig.ManagerAuthority. Enter in the ID box moves to the password, and Enter in
 * the password box runs the check. A result of 0 sets UserName and returns DialogResult true; -1,
 * -2 and -3 show a red message and send the user back to the ID box. Escape or the close button
 * returns false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TouchCashier.WorkUtils;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier
{
    /// <summary>
    /// 报表权限验证窗口
    /// </summary>
    public partial class CommodityPower : Window
    {
        #region 全局变量
        /// <summary>
        /// Set only on successful verification, for the caller to read after ShowDialog.
        /// </summary>
        public string UserName { get; set; }
        private AuthorityType Authority { get; set; }
        #endregion
        /// <summary>
        /// 权限验证窗口
        /// </summary>
        /// <param name="authorityType">需要验证的权限类型</param>
        public CommodityPower(AuthorityType authorityType)
        {
            InitializeComponent();
            this.Authority = authorityType;
            // Starts with focus on the ID box so keyboard or on-screen key input goes there.
            this.TxtUserName.Focus();
        }
        #region 按钮方法
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = false;
            this.Close();
        }
        #endregion
        #region 方法
        private void GetValue(TextBlock textBlock, string txt, string colortxt)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(delegate
                {
                    textBlock.Text = txt;
                    textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
                }));
        }
        #endregion

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F16)
            {//屏幕键盘的清空键
                this.TxtUserName.Text = "";
            }
            if (e.Key == Key.Return)
            {
                // An empty ID keeps focus in the ID box instead of moving to the password.
                if (this.TxtUserName.Text == "")
                {
                    this.TxtUserName.Focus();
                    return;
                }
                this.TxtPwd.Focus();
                this.TxtPwd.SelectAll();
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F16)
            {
                this.TxtPwd.Password = "";
            }
            if (e.Key == Key.Return)
            {
                // Disabled while the check runs so repeated Enter presses do not submit again.
                // Every handled failure branch re-enables it.
                this.TxtPwd.IsEnabled = false;
                if (this.TxtPwd.Password == "")
                {
                    this.TxtPwd.IsEnabled = true;
                    this.TxtPwd.Focus();
                    return;
                }
                int index = LocalConfig.ManagerAuthority(LocalConfig.Code_ServerPart, TxtUserName.Text, TxtPwd.Password, Authority);
                if (index == 0)
                {
                    this.UserName = this.TxtUserName.Text;
                    this.DialogResult = true;
                    this.Close();
                }
                else if (index == -1)
                {
                    // -1 means the credentials are valid but lack the right. The prompt asks for
                    // an audit ID when the authority is 稽查报表, and a manager ID otherwise.
                    GetValue(txt_message, "该工号无权限，请输入有权限的" + ((Authority == AuthorityType.稽查报表) ? "稽查" : "管理") + "工号！!", "#ff0000");
                    TxtUserName.Focus(); TxtUserName.SelectAll(); TxtPwd.IsEnabled = true;
                }
                else if (index == -2)
                {
                    GetValue(txt_message, "输入的工号或密码不正确，请重新输入！", "#ff0000");
                    TxtUserName.Focus(); TxtUserName.SelectAll(); TxtPwd.IsEnabled = true;
                    return;
                }
                else if (index == -3)
                {
                    GetValue(txt_message, "权限验证错误，请重试！", "#ff0000");
                    TxtUserName.Focus(); TxtUserName.SelectAll(); TxtPwd.IsEnabled = true;
                    return;
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
            // F14 and F15 switch gridDef between its maximum and minimum widths.
            if (e.Key == Key.F14)
            {
                this.gridDef.Width = gridDef.MaxWidth;
            }
            if (e.Key == Key.F15)
            {
                this.gridDef.Width = gridDef.MinWidth;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The opening prompt uses the same audit-or-manager wording as the -1 failure message.
            GetValue(txt_message, "请输入有权限的" + ((Authority == AuthorityType.稽查报表) ? "稽查" : "管理") + "工号！!", "#ff0000");
        }

    }
}
