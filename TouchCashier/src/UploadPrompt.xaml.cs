/*
 * Shows a message with restart, shut-down and exit choices and leaves the pick in Result as a
 * MessageResult before closing. When isUpLoad is true the cancel button is hidden and disabled, so
 * Escape does nothing and one of the three actions must be taken. Keys F1 to F3 and Escape go
 * through Button_Click just like clicks. The three action choices call LocalConfig.YsPosRunLog
 * before closing, while cancel closes without it.
 */
using System.Windows;
using System.Windows.Input;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;

namespace TouchCashier
{
    /// <summary>
    /// UploadPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class UploadPrompt : Window
    {
        /// <summary>
        /// Set only in Button_Click and read by the caller after the window closes.
        /// </summary>
        public Enumeration.MessageResult Result { get; set; }

        public UploadPrompt(string MessageText, bool isUpLoad = true)
        {
            InitializeComponent();
            if (!LocalConfig.IsTouch)
            {
                TxtRe.Text = "重新登录 [F1]";
                TxtDown.Text = "关机 [F2]";
                TxtOut.Text = "退出系统 [F3]";
            }
            txt_prompt.Text = MessageText;
            if (isUpLoad)
            {
                btn_close.Visibility = Visibility.Collapsed;
                btn_close.IsEnabled = false;
            }
            else
            {
                btn_close.Visibility = Visibility.Visible;
                btn_close.IsEnabled = true;
            }
            // Only an exactly empty string moves these margins; null or whitespace text keeps the
            // XAML layout.
            if (MessageText == "")
            {
                btn_cancel.Margin = new Thickness(20, 50, 20, 63);
                TxtRe.Margin = new Thickness(10, 124, 10, 30);
                btn_sure.Margin = new Thickness(20, 50, 20, 63);
                TxtDown.Margin = new Thickness(10, 124, 10, 30);
            }
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            // F1 maps to Restart, F2 to ShutDown and F3 to Close, matching the key hints set in
            // the constructor.
            if (e.Key == Key.F1)
            {
                Button_Click(btn_cancel, null);
            }
            else if (e.Key == Key.F2)
            {
                Button_Click(btn_sure, null);
            }
            else if (e.Key == Key.F3)
            {
                Button_Click(btn_No, null);
            }
            else if (e.Key == Key.Escape)
            {
                // Checked here because a direct Button_Click call ignores the button's disabled
                // state.
                if (btn_close.IsEnabled)
                {
                    Button_Click(btn_close, null);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            switch (button.Name)
            {
                case "btn_sure":
                    Result = Enumeration.MessageResult.ShutDown;
                    LocalConfig.YsPosRunLog();
                    Close();
                    break;
                case "btn_No":
                    Result = Enumeration.MessageResult.Close;
                    LocalConfig.YsPosRunLog();
                    Close();
                    break;
                case "btn_cancel":
                    Result = Enumeration.MessageResult.Restart;
                    LocalConfig.YsPosRunLog();
                    Close();
                    break;
                case "btn_close":
                    // Cancel skips the run log that the other three choices write.
                    Result = Enumeration.MessageResult.Cancel;
                    Close();
                    break;
                // An unrecognised button leaves Result unchanged and the window open.
                default:
                    break;
            }
        }
    }
}
