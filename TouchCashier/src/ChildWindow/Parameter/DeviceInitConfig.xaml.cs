/*
 * Prompts for a device serial number in a text box shown with an on-screen keyboard. Pressing
 * Return on non-empty text hands the text back through DeviceSerialNo and closes with a true
 * dialog result.
 */
using System.Windows;
using System.Windows.Input;

namespace TouchCashier.ChildWindow.Parameter
{
    /// <summary>
    /// DeviceInitConfig.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceInitConfig : Window
    {
        /// <summary>
        /// Set only when Return is pressed on non-empty text, so callers should read it only after
        /// a true dialog result.
        /// </summary>
        public string DeviceSerialNo { get; set; }

        public DeviceInitConfig()
        {
            InitializeComponent();
        }

        #region 事件处理
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtInput.Focus();
            // The grid starts at its maximum width; F14 and F15 in Window_KeyDown switch it
            // between its maximum and minimum widths.
            gridDef.Width = gridDef.MaxWidth;

            kbInput.KeyboardSwitch(true);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) this.Close();
            if (e.Key == Key.F14) { gridDef.Width = gridDef.MaxWidth; }
            if (e.Key == Key.F15) { gridDef.Width = gridDef.MinWidth; }

            // Marking Alt+F4 as handled stops it from closing the window, which leaves Escape and
            // the close button as the ways out.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F16)
            {//屏幕键盘的清空键
                ((System.Windows.Controls.TextBox)sender).Text = "";
            }
            if (e.Key == Key.Return)
            {
                // Empty input keeps the dialog open and refocuses the box instead of returning a
                // blank serial number.
                if (((System.Windows.Controls.TextBox)sender).Text == "")
                {
                    ((System.Windows.Controls.TextBox)sender).Focus();
                    ((System.Windows.Controls.TextBox)sender).SelectAll();
                }
                else
                {
                    DeviceSerialNo = ((System.Windows.Controls.TextBox)sender).Text;
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
