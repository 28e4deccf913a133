/*
 * Dialog that lets the cashier confirm or key in a weight. Digit, decimal, backspace and clear
 * keys edit the text in txtScale. Return parses and range-checks that text, stores the value in
 * ScaleCount, sets DialogResult to true and closes the window. The constructor seeds the text from
 * the caller's default weight. Escape and the return button close the window without setting
 * DialogResult, so a ShowDialog caller gets true only for an accepted weight and should read
 * ScaleCount only then.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchCashier.ChildWindow.ElectronicBalance
{
    /// <summary>
    /// ScaleAdjust.xaml 的交互逻辑
    /// </summary>
    public partial class ScaleAdjust : Window
    {
        /// <summary>
        /// 重量
        /// </summary>
        public decimal ScaleCount { get; set; }

        /// <summary>
        /// 电子秤解析调整界面
        /// </summary>
        /// <param name="defaultWeight">默认重量</param>
        public ScaleAdjust(decimal defaultWeight)
        {
            InitializeComponent();
            // A positive default is shown with three decimals, so 1.5 becomes "1.500". Zero or a
            // negative value starts the entry at "0", the placeholder that the digit keys below
            // replace rather than append to.
            if (defaultWeight > 0)
            {
                this.txtScale.Text = defaultWeight.ToString("F3");
                this.txtMesg.Text = "请确认商品重量信息。";
            }
            else
            {
                this.txtScale.Text = "0";
                this.txtMesg.Text = "请输入商品重量。";
            }

        }

        /// <summary>
        /// Works as a keypad editor over the text. A lone "0" stands for empty input, so digit keys
        /// replace it and backspace falls back to it instead of leaving an empty string.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    decimal count;
                    // Text that cannot be parsed, such as a lone ".", resets the entry to "0" and
                    // keeps the window open.
                    if (!decimal.TryParse(this.txtScale.Text, out count))
                    {
                        this.txtScale.Text = "0";
                        this.txtMesg.Text = "请输入正确的商品重量信息。";
                    }
                    else
                    {
                        // Zero and anything above 999 are rejected: "0.000" parses to 0 and
                        // resets, while "12.5" is accepted as 12.5.
                        if (count <= 0 || count > 999)
                        {
                            this.txtScale.Text = "0";
                            this.txtMesg.Text = "请输入商品重量，范围：[0.001-99]kg";
                        }
                        else
                        {
                            ScaleCount = count;
                            // DialogResult true is what tells a ShowDialog caller that the weight
                            // was accepted.
                            this.DialogResult = true;
                            Close();
                        }
                    }
                    break;
                case Key.Escape:
                    this.Close();
                    break;
                case Key.Back:
                    // Removes the last character. With one character left, such as "7", the text
                    // becomes "0" so it never goes empty.
                    if (this.txtScale.Text.Length > 1)
                    {
                        this.txtScale.Text = this.txtScale.Text.Substring(0, this.txtScale.Text.Length - 1);
                    }
                    else
                    {
                        this.txtScale.Text = "0";
                    }
                    break;
                // F16 clears the entry back to "0".
                case Key.F16:
                    this.txtScale.Text = "0";
                    break;
                case Key.Decimal:
                    // Only one decimal point is allowed. From "0" this yields "0.", which keeps
                    // the leading zero.
                    if (!this.txtScale.Text.Contains("."))
                    {
                        this.txtScale.Text = this.txtScale.Text + ".";
                    }
                    break;
                case Key.D0:
                case Key.NumPad0:
                    // A zero is ignored while the text is the "0" placeholder, which prevents
                    // leading zeros such as "00". After "0." it is appended, giving "0.0".
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "0";
                    }
                    break;
                case Key.D1:
                case Key.NumPad1:
                    // Each digit key from 1 to 9 follows this pattern: it replaces the "0"
                    // placeholder, so "0" then 1 gives "1", and otherwise appends, so "1.2" then 1
                    // gives "1.21".
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "1";
                    }
                    else
                    {
                        this.txtScale.Text = "1";
                    }
                    break;
                case Key.D2:
                case Key.NumPad2:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "2";
                    }
                    else
                    {
                        this.txtScale.Text = "2";
                    }
                    break;
                case Key.D3:
                case Key.NumPad3:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "3";
                    }
                    else
                    {
                        this.txtScale.Text = "3";
                    }
                    break;
                case Key.D4:
                case Key.NumPad4:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "4";
                    }
                    else
                    {
                        this.txtScale.Text = "4";
                    }
                    break;
                case Key.D5:
                case Key.NumPad5:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "5";
                    }
                    else
                    {
                        this.txtScale.Text = "5";
                    }
                    break;
                case Key.D6:
                case Key.NumPad6:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "6";
                    }
                    else
                    {
                        this.txtScale.Text = "6";
                    }
                    break;
                case Key.D7:
                case Key.NumPad7:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "7";
                    }
                    else
                    {
                        this.txtScale.Text = "7";
                    }
                    break;
                case Key.D8:
                case Key.NumPad8:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "8";
                    }
                    else
                    {
                        this.txtScale.Text = "8";
                    }
                    break;
                case Key.D9:
                case Key.NumPad9:
                    if (this.txtScale.Text != "0")
                    {
                        this.txtScale.Text = this.txtScale.Text + "9";
                    }
                    else
                    {
                        this.txtScale.Text = "9";
                    }
                    break;
                // Any other key leaves the text unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Routes by the element's Name, and only btnReturn does anything: it closes the window
        /// without setting DialogResult. The sender is cast with as, so it must be a Button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnReturn":
                    this.Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Marking the touch handled keeps WPF from promoting it to mouse input. The click handler
        /// is then called with btnReturn as the sender whatever raised the touch, so any touch
        /// wired here closes the window.
        /// </summary>
        private void Button_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Button_Click(this.btnReturn, null);
        }

    }
}
