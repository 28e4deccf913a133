/*
 * Modal dialog that asks for a non-negative decimal amount and hands it back through
 * PettyCashAmount, setting DialogResult true only on a valid Enter. Escape and the close button
 * end it with DialogResult false, and Alt+F4 is marked handled so it does not close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace TouchCashier.ChildWindow.PosReport
{
    /// <summary>
    /// PettyCashInput.xaml 的交互逻辑
    /// </summary>
    public partial class PettyCashInput : Window
    {
        /// <summary>
        /// Written only after input passes the format check; on cancel it keeps its earlier value,
        /// which is 0 on a new instance.
        /// </summary>
        public decimal PettyCashAmount { get; set; }

        public PettyCashInput()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbMessage.Text = "请输入账期备用金金额";
            tbInput.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
            // SystemKey carries the key when Alt is held, so this matches Alt+F4.
            if(e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }


        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                string strInput = ((TextBox)sender).Text.Trim();

                // Accepts digits with an optional dot followed by more digits: "12" and "12.50"
                // pass, while "", "-5", ".5" and "5." fail. Negative or empty values are rejected
                // here and never reach Convert.ToDecimal.
                if(!Regex.IsMatch(strInput,@"^[0-9]+(\.[0-9]+)?$"))
                {
                    ((TextBox)sender).Focus();
                    ((TextBox)sender).SelectAll();
                    tbMessage.Text = "输入错误，请重新输入!";
                }
                else
                {
                    PettyCashAmount = Convert.ToDecimal(strInput);
                    
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
