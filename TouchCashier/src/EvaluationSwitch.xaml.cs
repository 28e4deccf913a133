/*
 * Shows a modal prompt reminding the cashier to ask the customer for a satisfaction rating, and
 * reports the choice through DialogResult. Key presses reuse the button handler by passing the
 * matching button, and Alt+F4 is swallowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchCashier
{
    /// <summary>
    /// 弹出提示窗口
    /// </summary>
    public partial class EvaluationSwitch : Window
    {
        public EvaluationSwitch(string mess)
        {
            InitializeComponent();
            // Set after InitializeComponent because txt_prompt exists only once the XAML is
            // loaded.
            this.txt_prompt.Text = "请提醒顾客对本次服务进行满意度评价。";
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Buttons are told apart by Name; an unmatched name leaves the window open.
            if (btn.Name == "btn_close")
            {
                this.DialogResult = false;
                this.Close();
            }
            else if (btn.Name == "btn_sure")
            {
                // The confirm button is the only path that sets DialogResult to true, so
                // ShowDialog returns true only here.
                this.DialogResult = true;
                this.Close();
            }
            else if (btn.Name == "btn_cancel")
            {
                this.DialogResult = false;
                this.Close();
            }
            else if (btn.Name == "btn_ok")
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A || e.Key == Key.NumPad1)
            {
                // The null event args are safe because Button_Click never reads them.
                Button_Click(btn_sure, null);
            }
            else if (e.Key == Key.B || e.Key == Key.NumPad2)
            {
                Button_Click(btn_close, null);
            }
            else if(e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
    }
}
