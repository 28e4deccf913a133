/*
 * Admin settings window that opens one modal settings window per button and maps function keys
 * onto those buttons. Window_KeyDown forwards F1 to F6 and Escape to Button_Click, passing the
 * matching button as sender. Button_Click chooses the window by the button's Name. A button whose
 * Name matches no case closes this window instead of opening anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.ChildWindow.DataRecovery;
using TouchCashier.ChildWindow.KitchenConfig;
using TouchCashier.ChildWindow.Material;
using TouchCashier.ChildWindow.ScanUpload;
using TouchCashier.ChildWindow.UserWindow;

namespace TouchCashier.Parameter
{
    /// <summary>
    /// 管理员参数设置（登录界面F4，权限码验证后打开）
    /// </summary>
    public partial class ParConfigtion : Window
    {
        public ParConfigtion()
        {
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports the key as Key.System and puts the real key in SystemKey,
            // so Alt+F4 matches no case here while plain F4 still opens the kitchen setting.
            switch (e.Key)
            {
                case Key.F1:
                    Button_Click(btnUserParameter, null);
                    break;
                case Key.F2:
                    Button_Click(btnOwnerSetting, null);
                    break;
                case Key.F3:
                    Button_Click(btnCommodityIndex, null);
                    break;
                case Key.F4:
                    Button_Click(btnKitchenType, null);
                    break;
                case Key.F5:
                    Button_Click(btnMaterial, null);
                    break;
                case Key.F6:
                    Button_Click(btnDataRestore, null);
                    break;
                case Key.Escape:
                    Button_Click(btn_return, null);
                    break;
            }
            //禁用ALT + F4
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 按按钮名称打开对应的设置窗口
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Window window;
            // The sender must be a Button because of this cast; e is never read, which is why the
            // key handler can pass null.
            switch (((Button)sender).Name)
            {
                case "btnUserParameter":
                    window = new UserParameterConfig();
                    break;
                case "btnOwnerSetting":
                    window = new OwnerSetting();
                    break;
                case "btnCommodityIndex":
                    window = new CommodityIndexSetting();
                    break;
                case "btnKitchenType":
                    window = new KitchenChange();
                    break;
                case "btnMaterial":
                    window = new CommodityTypeChiose();
                    break;
                case "btnDataRestore":
                    window = new DataRestore();
                    break;
                default:
                    // Every name not listed above, including btn_return (which Escape triggers),
                    // ends up here and closes this window.
                    Close();
                    return;
            }
            // Setting Owner keeps the child window above this one, and ShowDialog blocks here
            // until the child closes, so only one child window is open at a time.
            window.Owner = this;
            window.ShowDialog();
        }
    }
}
