/*
 * Modal confirmation that shows three amounts for a card or coupon payment and returns the user's
 * answer through DialogResult. The three decimal properties are copied into text blocks once, on
 * Loaded, so callers set them before showing the window. Enter and btnYes answer true, Escape and
 * btnNo answer false, and Alt+F4 is swallowed, so the window closes only through one of those.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// CouponMessageMain.xaml 的交互逻辑
    /// </summary>
    public partial class CouponMessageMain : Window
    {
        #region 属性定义

        /// <summary>
        /// 本次使用卡券应扣金额 
        /// </summary>
        public Decimal UsedAmounnt { get; set; }

        /// <summary>
        /// 本卡券使用后的总卡券金额
        /// </summary>
        public Decimal CouponAmounnt { get; set; }

        /// <summary>
        /// 本卡券使用后的总剩余金额
        /// </summary>
        public Decimal UnusedAmount { get; set; }

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public CouponMessageMain()
        {
            InitializeComponent();
        }

        #endregion

        #region 加载
        /// <summary>
        /// 加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // F2 rounds to two decimals for display only, so 12.5 shows as 12.50 and 3.456 as
            // 3.46; the properties keep their full precision.
            txtUsedAmount.Text = UsedAmounnt.ToString("F2");
            txtCouponAmount.Text = CouponAmounnt.ToString("F2");
            txtUnusedAmount.Text = UnusedAmount.ToString("F2");
        }
        #endregion

        #region 按钮点击
        /// <summary>
        /// 按钮点击
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only btnYes and btnNo are handled; a click from any other button leaves the window
            // open.
            string strName = ((Button)sender).Name;
            switch (strName)
            {
                case "btnYes":
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                case "btnNo":
                    {
                        this.DialogResult = false;
                          this.Close();
                    }
                    break;
            }
        }
        #endregion

        #region 按键

        /// <summary>
        /// 按键
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                case Key.Escape:
                    {
                        this.DialogResult = false;
                         this.Close();
                    }
                    break;
            }

            // Alt+F4 is reported through SystemKey, and marking it handled keeps the window from
            // closing without an answer.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
