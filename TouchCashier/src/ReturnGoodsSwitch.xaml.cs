/*
 * Presents a modal refund-method choice and hands the pick back through RefundType with
 * DialogResult true, or DialogResult false when the cashier closes it. The constructor picks
 * between the goods panel and the no-goods panel from the item count, and outside touch mode
 * relabels buttons with function-key hints. The stored count later decides which buttons F1 and F2
 * fire. Clicks, keys and the close button all run through Button_Click, so every outcome is set in
 * one place.
 */
using System.Windows;
using System.Windows.Input;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;

namespace TouchCashier
{
    /// <summary>
    /// ReturnGoodsSwitch.xaml 的交互逻辑
    /// </summary>
    public partial class ReturnGoodsSwitch : Window
    {
        /// <summary>
        /// 退款方式
        /// </summary>
        public Enumeration.ReturnType RefundType { get; set; }
        /// <summary>
        /// Kept for Window_KeyDown; a value of zero or less means the no-goods panel is showing.
        /// </summary>
        decimal GoodsCounts;
        public ReturnGoodsSwitch(decimal goodsCount, bool refundOptions = false)
        {
            InitializeComponent();
            if (!LocalConfig.IsTouch)
            {
                TxtCard.Text = "会员退款[F1]";
                TxtCash.Text = "现金退款[F2]";
                TxtMobile.Text = "移动支付退款[F2]";
                TxtOrder.Text = "全额退款[F1]";
            }
            // A count of 0 or less swaps in the no-goods panel.
            if (goodsCount <= 0)
            {
                gridGoods.Visibility = Visibility.Collapsed;
                gridNoGoods.Visibility = Visibility.Visible;
                if (refundOptions)
                {
                    // Button_Click ignores a disabled btn_close, so Escape, the close button and
                    // CloseButton_Click cannot dismiss the dialog and a refund method must be
                    // chosen.
                    btn_close.IsEnabled = false;
                    txtTitle.Text = "移动支付退款方式选择";
                    TxtMobile.Text = "原支付方式退款[F2]";
                    TxtOrder.Text = "现金退款[F1]";
                }
            }
            GoodsCounts = goodsCount;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            // Buttons are matched by their XAML Name, so a renamed button fits no case and its
            // click does nothing.
            switch (button.Name)
            {
                case "btn_card":
                    RefundType = Enumeration.ReturnType.MEMBER;
                    DialogResult = true;
                    Close();
                    break;
                case "btn_cash":
                    RefundType = Enumeration.ReturnType.CASH;
                    DialogResult = true;
                    Close();
                    break;
                case "btnMobile":
                    RefundType = Enumeration.ReturnType.MOBILEPAY;
                    DialogResult = true;
                    Close();
                    break;
                case "btnOrder":
                    RefundType = Enumeration.ReturnType.TICKET;
                    DialogResult = true;
                    Close();
                    break;
                case "btn_close":
                    // Calling this method directly bypasses WPF's disabled state, so this check is
                    // what makes a disabled close button inert for Escape.
                    if (button.IsEnabled)
                    {
                        DialogResult = false;
                        Close();
                    }
                    break;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    Button_Click(btn_close, null);
                    break;
                case Key.F1:
                    // With goods, F1 means member refund; without, it fires btnOrder and reports
                    // TICKET, whatever its label reads.
                    if (GoodsCounts > 0)
                        Button_Click(btn_card, null);
                    else
                        Button_Click(btnOrder, null);
                    break;
                case Key.F2:
                    if (GoodsCounts > 0)
                        Button_Click(btn_cash, null);
                    else
                        Button_Click(btnMobile, null);
                    break;
            }
            // Alt+F4 arrives as SystemKey; marking it handled keeps it from closing the window
            // outside Button_Click.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Button_Click(btn_close, null);//关闭窗口
        }
    }

}
