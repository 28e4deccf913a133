/*
 * Asks the cashier whether a discount is given as a rate or as an amount and hands the choice back
 * in DiscountType, with DialogResult true. Keypad keys 1 and 2 and the buttons btnDisscountRate
 * and btnDiscountAmount map to the same two UserInputType values, 折扣 and 优惠. No key here cancels,
 * and Alt+F4 is swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TouchCashier.WorkUtils.Other;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// DiscountTypeChoice.xaml 的交互逻辑
    /// </summary>
    public partial class DiscountTypeChoice : Window
    {
        #region 属性定义
        /// <summary>
        /// 选择的折扣类型
        /// </summary>
        public Nullable<Enumeration.UserInputType> DiscountType;
        #endregion

        #region 构造函数
        public DiscountTypeChoice()
        {
            InitializeComponent();
        }
        #endregion

        #region 按键处理
        /// <summary>
        /// 按键处理
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                //数字小键盘1
                case Key.NumPad1:
                    {
                        // NumPad1 is the keypad key only; the 1 key on the main row arrives as
                        // Key.D1 and is not handled here.
                        this.DiscountType = Enumeration.UserInputType.折扣;
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                //数字小键盘2
                case Key.NumPad2:
                    {
                        this.DiscountType = Enumeration.UserInputType.优惠;
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
            }

            // Alt+F4 is marked handled so the window stays open; if the window is closed some
            // other way without a choice, DiscountType stays null.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region 按钮点击
        /// <summary>
        /// 按钮点击
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button is identified by its XAML Name, and a name outside these two
            // cases leaves DiscountType unchanged and the window open.
            string strName = ((Button)sender).Name;
            switch (strName)
            {
                case "btnDisscountRate":
                    {
                        this.DiscountType = Enumeration.UserInputType.折扣;
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                case "btnDiscountAmount":
                    {
                        this.DiscountType = Enumeration.UserInputType.优惠;
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
            }
        }
        #endregion
    }
}
