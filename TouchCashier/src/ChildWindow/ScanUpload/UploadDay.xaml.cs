/*
 * Asks for how many days to upload, a whole number from 1 to 10 that starts at 3, and returns it
 * in UpLoadDays when DialogResult is true. Return checks the text, Up and Down step the value, F16
 * clears it, and Escape cancels.
 */
using System.Windows;
using System.Windows.Input;
using TouchCashier.WorkUtils;

namespace TouchCashier.ChildWindow.ScanUpload
{
    /// <summary>
    /// UploadDay.xaml 的交互逻辑
    /// </summary>
    public partial class UploadDay : Window
    {
        /// <summary>
        /// Keeps 3 unless Return accepts a valid entry, so a cancelled dialog still reports 3.
        /// </summary>
        public int UpLoadDays { get; set; } = 3;

        public UploadDay()
        {
            InitializeComponent();
            txt_upload.Focus();
            txt_upload.SelectAll();
            txt_upload.Text = "3";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            //关闭alt+F4
            if (e.SystemKey == Key.F4)
            {
                // Handling Alt+F4 does not stop the switch below from running for the same key
                // event.
                e.Handled = true;
            }

            switch (e.Key)
            {
                case Key.Escape:
                    {
                        Button_Click(btn_Return, null); break;
                    }
                case Key.F16:
                    {
                        // F16 clears the box so a new number can be typed.
                        txt_upload.Text = ""; break;
                    }
                case Key.Return:
                    {
                        if (txt_upload.Text != "")
                        {
                            try
                            {
                                // Only checks the format; text such as "abc" or "2.5" shows the
                                // format message and keeps the dialog open.
                                int.Parse(txt_upload.Text);
                            }
                            catch
                            {
                                txtMessage.Text = "请输入正确格式的天数!";
                                txt_upload.SelectAll();
                                txt_upload.Focus();
                                return;
                            }
                            // The range test runs only after the format check, e.g. "0" and "11"
                            // show the range message, while "10" passes.
                            if ((decimal.Zero >= decimal.Parse(txt_upload.Text)) || (decimal.Parse(txt_upload.Text) > 10))
                            {
                                txtMessage.Text = "请输入1～10之间的数字!";
                                txt_upload.SelectAll();
                                txt_upload.Focus();
                                return;
                            }
                            UpLoadDays = int.Parse(txt_upload.Text);
                            this.DialogResult = true;
                            this.Close();
                        }
                        break;
                    }
                case Key.Up:
                    {
                        int days;
                        // Up leaves "10" as it is and ignores text that is not a number; any other
                        // number goes up by one.
                        if (txt_upload.Text != "10" && int.TryParse(this.txt_upload.Text, out days))
                            this.txt_upload.Text = (days + 1).ToString(); break;
                    }
                case Key.Down:
                    {
                        int days;
                        // Down leaves "1" as it is, so keyboard stepping cannot go below 1 from a
                        // valid value.
                        if (txt_upload.Text != "1" && int.TryParse(this.txt_upload.Text, out days))
                            this.txt_upload.Text = (days - 1).ToString(); break;
                    }
            }
        }
    }
}
