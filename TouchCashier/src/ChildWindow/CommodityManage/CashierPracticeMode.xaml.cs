/*
 * Runs a practice checkout: items are entered by code, totalled, paid in cash and added to the
 * practice totals held in LocalConfig, with shortcut keys routed to the same button handler. The
 * constructor switches practice mode on and starts a fresh practice period; checkout prints a
 * practice report and starts another; leaving clears the flag and opens MainWindow.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.Model.Endaccount;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Sales;

namespace TouchCashier.ChildWindow.CommodityManage
{
    /// <summary>
    /// 收银练习模式：练习交易只累计到 LocalConfig.PracticeEndaccount，不写入营业数据
    /// </summary>
    public partial class CashierPracticeMode : Window
    {
        /// <summary>
        /// 当前练习交易的商品表
        /// </summary>
        private DataTable GoodsTable { get; } = SalesCommodity.GetCommodityTableStructure();

        public CashierPracticeMode()
        {
            InitializeComponent();
            // Stays true until the btn_out branch sets it back to false.
            LocalConfig.IsPracticeMode = true;
            LocalConfig.PracticeStartDate = DateTime.Now;
            LocalConfig.PracticeEndaccount = new EndaccountPaymentModel();
            Grid_Commodity.ItemsSource = GoodsTable.DefaultView;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtInput.Focus();
        }

        /// <summary>
        /// 回车录入商品
        /// </summary>
        private void TxtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // F16 clears the input box; the Return check below then ignores that key press.
            if (e.Key == Key.F16)
            {
                TxtInput.Text = "";
            }
            if (e.Key != Key.Return || TxtInput.Text.Trim() == "")
                return;
            string message = "";
            // message is filled by reference with the lookup text, which is shown whether or not a
            // commodity was found.
            var commodity = SalesCommodity.GetCommodityByInput(this, TxtInput.Text.Trim(), ref message);
            // Only commodities with IsValid == 1 are added; any other result just leaves the
            // message.
            if (commodity != null && commodity.IsValid == 1)
            {
                SalesCommodity.TouchInputSale(commodity, GoodsTable, LocalConfig.IsOverlayCommodity, 1, false, false);
            }
            TxtMessage.Text = message;
            TxtInput.Text = "";
            // Total is the sum of the price column, e.g. rows of 3.50 and 2.00 give "合计：5.50".
            TxtTotal.Text = "合计：" + GoodsTable.AsEnumerable().Sum(p => p.Field<decimal>("price")).ToString("F2");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    // Shortcuts reuse Button_Click with the button as sender and null event args;
                    // Button_Click only reads the sender's Name.
                    Button_Click(btn_pay, null);
                    break;
                case Key.F2:
                    Button_Click(btn_ticket, null);
                    break;
                case Key.F3:
                    Button_Click(btn_audit, null);
                    break;
                case Key.F4:
                    Button_Click(btn_check, null);
                    break;
                case Key.F5:
                    Button_Click(btn_clear, null);
                    break;
                case Key.Escape:
                    Button_Click(btn_out, null);
                    break;
            }
            //禁用ALT + F4
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Discount input;
            // Branches on the button's Name, so renaming a button in XAML silently disables its
            // branch.
            switch (((Button)sender).Name)
            {
                case "btn_pay": //现金收款，累计到练习账期
                    if (GoodsTable.Rows.Count == 0)
                        return;
                    decimal amount = GoodsTable.AsEnumerable().Sum(p => p.Field<decimal>("price"));
                    PaymentCash cash = new PaymentCash(0, Enumeration.PaymentType.Cash, amount) { Owner = this };
                    cash.ShowDialog();
                    // Totals change only when the dialog returns true and reports the whole amount
                    // paid; otherwise the items stay for another try.
                    if (cash.DialogResult != true || !cash.IsTotalPay)
                        return;
                    EndaccountPaymentModel practice = LocalConfig.PracticeEndaccount;
                    practice.TicketCount++;
                    // Adds this ticket to the period, e.g. two rows of count 1 and price 4.00 add
                    // 2 to TotalCount and 8.00 to TotalSellAmount and CashPay; discount_rate is
                    // summed as the off amount.
                    practice.TotalCount += GoodsTable.AsEnumerable().Sum(p => p.Field<decimal>("count"));
                    practice.TotalSellAmount += amount;
                    practice.TotalOffAmount += GoodsTable.AsEnumerable().Sum(p => p.Field<decimal>("discount_rate"));
                    practice.CashPay += amount;
                    TxtMessage.Text = "练习交易完成，找零：" + cash.ChangeAmount.ToString("F2") + "元";
                    // The total text is reset by hand because it is not bound to the table.
                    GoodsTable.Clear();
                    TxtTotal.Text = "合计：0.00";
                    break;
                case "btn_ticket": //小票重打（练习小票）
                    new CommodityTicket { Owner = this }.ShowDialog();
                    break;
                case "btn_audit": //现场稽查：输入稽查金额，打印练习稽查单
                    input = new Discount(Enumeration.UserInputType.练习模式) { Owner = this };
                    if (input.ShowDialog() == true)
                        ReportPrint.PrintPracticeAudit(input.DiscountPrice);
                    break;
                case "btn_check": //结账：输入缴款金额，打印练习结账单后开始新的练习账期
                    // Checkout is refused while a ticket is open, so a period is never closed with
                    // items still on screen.
                    if (GoodsTable.Rows.Count > 0)
                    {
                        TxtMessage.Text = "存在未完成的练习交易，请先收款或清空！";
                        return;
                    }
                    input = new Discount(Enumeration.UserInputType.练习模式) { Owner = this };
                    if (input.ShowDialog() != true)
                        return;
                    // The entered amount is stored on the current period before printing, and the
                    // period is replaced only after PrintPracticeEndaccount returns.
                    LocalConfig.PracticeEndaccount.ContributionAmount = input.DiscountPrice;
                    ReportPrint.PrintPracticeEndaccount();
                    LocalConfig.PracticeStartDate = DateTime.Now;
                    LocalConfig.PracticeEndaccount = new EndaccountPaymentModel();
                    break;
                case "btn_clear":
                    GoodsTable.Clear();
                    TxtTotal.Text = "合计：0.00";
                    break;
                case "btn_out": //退出练习，回到登录界面
                    // Practice mode is switched off and a new MainWindow shown before this window
                    // closes.
                    LocalConfig.IsPracticeMode = false;
                    LoggerHelper.WriteLogger("收银员退出了练习模式。");
                    new MainWindow().Show();
                    Close();
                    break;
            }
            // Every branch that doesn't return puts focus back in the input box for the next scan.
            TxtInput.Focus();
        }
    }
}
