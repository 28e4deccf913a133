/*
 * Accepts a six-digit code only when it equals the current local date in MMddyy form, and reports
 * the outcome to its caller through DialogResult. On Enter, an empty or wrong code shows a red
 * message, and a wrong code also clears the box. A match closes the window with true, while Escape
 * or the return button close it with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

namespace TouchCashier
{
    /// <summary>
    /// ParameterPower.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterPower : Window
    {
        public ParameterPower()
        {
            InitializeComponent();
            this.PasswordCode.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (this.PasswordCode.Password == "")
                    {
                        GetValue(this.txt_Message, "权限码不能为空!", "#ff0000");
                        break;
                    }
                    // The expected code is rebuilt from DateTime.Now on every check, so it changes
                    // at local midnight.
                    if (this.PasswordCode.Password == DateTime.Now.ToString("MMddyy"))
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        GetValue(this.txt_Message, "权限码错误,请重新输入!", "#ff0000");
                        this.PasswordCode.Password = "";
                    }
                    break;
                case Key.Escape:
                    this.DialogResult = false;
                    this.Close();
                    break;
            }

            // This check sits outside the switch because Alt+F4 arrives as Key.System with F4 in
            // SystemKey, so no case above matches it.
            if (e.SystemKey == Key.F4)
            {//禁用ALT + F4 退出
                e.Handled = true;
            }
        }

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // F16 clears the code.
            if (e.Key == Key.F16)
            {
                this.PasswordCode.Password = "";
            }
        }

        private void Return_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void GetValue(TextBlock textBlock, string txtMsg, string colortxt)
        {
            // BeginInvoke queues the update, so the message appears only after the key handler
            // finishes.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                textBlock.Text = txtMsg;
                textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
            }));
        }
    }
}
