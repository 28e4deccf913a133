/*
 * Lists this machine's mobile payment records made since StartDate. LoadMobilePay queries
 * T_YsMobilePay, adds display columns, totals the completed amount, counts unfinished records and
 * binds the grid. The query button runs PayMobileHelper.MobilePayQueryCheck on a background thread
 * and then reloads the list. The visibility of gridWaitMesg acts as the busy flag, blocking both a
 * second query and closing the window. F1 to F3 run the query button and open the two child
 * dialogs.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using TouchCashier.ChildWindow.MobilePayQuery;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// MobilePayQuery.xaml 的交互逻辑：本班次移动支付查询
    /// </summary>
    public partial class MobilePayQuery : Window
    {
        /// <summary>查询起始时间（本班次开始，不早于今天）</summary>
        private DateTime StartDate { get; }

        public MobilePayQuery(DateTime startDate)
        {
            InitializeComponent();
            StartDate = startDate;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadMobilePay("");
        }

        /// <summary>
        /// 查询时段内本机的移动支付记录
        /// </summary>
        private void LoadMobilePay(string message)
        {
            try
            {
                // The start time is passed as a yyyyMMddHHmmss number; rows are newest first.
                DataTable table = SyBaseHelper.QueryOdbc(@"Select MobilePay_Code,MobilePay_Date,MobilePay_Type,
                        MobilePay_PaymentType,MobilePay_Amount,MobilePay_State,Result_Code,Result_Desc 
                    From T_YsMobilePay 
                    Where ServerpartCode = ? And ShopCode = ? And MachineCode = ? And MobilePay_Date >= ? 
                    Order By MobilePay_Date Desc", LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                    long.Parse(StartDate.ToString("yyyyMMddHHmmss"))).Tables[0];
                // PayTime and StateName are text columns filled per row below so the grid can bind
                // to them.
                table.Columns.Add("PayTime");
                table.Columns.Add("StateName");
                int unfinished = 0;
                decimal amount = 0;
                foreach (DataRow row in table.Rows)
                {
                    // MobilePay_Date is stored as a 14-digit number; it is parsed back into a date
                    // and reformatted for display.
                    row["PayTime"] = DateTime.ParseExact(Convert.ToInt64(row["MobilePay_Date"]).ToString(), "yyyyMMddHHmmss", null).ToString("yyyy/MM/dd HH:mm:ss");
                    // Type 3000 is labelled a refund; every other type is labelled a payment.
                    string typeName = Convert.ToInt32(row["MobilePay_Type"]) == 3000 ? "退款" : "支付";
                    switch (Convert.ToInt32(row["MobilePay_State"]))
                    {
                        // States 1 and 0 add MobilePay_Amount, as stored, to the completed total;
                        // every other state counts as unfinished.
                        case 1:
                            row["StateName"] = typeName + "成功";
                            amount += Convert.ToDecimal(row["MobilePay_Amount"]);
                            break;
                        case 0:
                            row["StateName"] = "人工确认";
                            amount += Convert.ToDecimal(row["MobilePay_Amount"]);
                            break;
                        default:
                            // A Result_Code of -1 marks "no response"; any other code marks "not
                            // finished".
                            row["StateName"] = typeName + (Convert.ToInt32(row["Result_Code"]) == -1 ? "无应答" : "未完成");
                            unfinished++;
                            break;
                    }
                }
                Grid_MobilePay.ItemsSource = table.DefaultView;
                // A non-empty message, such as the partial-query notice, is placed before the
                // summary.
                txtMessage.Text = message + $"自{StartDate:yyyy/MM/dd HH:mm}起移动支付{table.Rows.Count}笔，已完成金额{amount:F2}元，未完成{unfinished}笔。";
            }
            catch (Exception ex)
            {
                txtMessage.Text = "移动支付记录查询失败。原因：" + ex.Message;
            }
        }

        /// <summary>
        /// 重新查询：向支付通道查询时段内未完成的移动支付结果
        /// </summary>
        private void QueryButton_Click(object sender, RoutedEventArgs e)
        {
            // While a query is running the wait overlay is visible, so further clicks and F1
            // presses are ignored.
            if (gridWaitMesg.Visibility == Visibility.Visible)
                return;
            gridWaitMesg.Visibility = Visibility.Visible;
            LoadControl.StartStoryboard();
            new Thread(() =>
            {
                string messageLog = "";
                bool isChecked = PayMobileHelper.MobilePayQueryCheck(StartDate, DateTime.Now, true, ref messageLog);
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", "收银员重新查询移动支付结果：" + messageLog);
                // Invoke blocks the worker until the overlay is hidden and the list is reloaded on
                // the UI thread.
                Dispatcher.Invoke(() =>
                {
                    LoadControl.StopStoryboard();
                    gridWaitMesg.Visibility = Visibility.Collapsed;
                    // When MobilePayQueryCheck returns false, the reloaded summary starts with a
                    // notice that some payments could not be queried.
                    LoadMobilePay(isChecked ? "" : "部分移动支付未能查询，");
                });
            }) { IsBackground = true }.Start();
        }

        private void QrCodeButton_Click(object sender, RoutedEventArgs e)
        {
            new MobilePayQueryQrCode { Owner = this }.ShowDialog();
        }

        private void StatementButton_Click(object sender, RoutedEventArgs e)
        {
            new MobilePayStatement { Owner = this }.ShowDialog();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape: CloseButton_Click(btnReturn, null); break;
                case Key.F1: QueryButton_Click(btnQuery, null); break;
                case Key.F2: QrCodeButton_Click(btnQrCode, null); break;
                case Key.F3: StatementButton_Click(btnStatement, null); break;
            }
            // Alt+F4 arrives as SystemKey F4; handling it keeps the window open.
            if (e.SystemKey == Key.F4)
                e.Handled = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // 查询进行中不关闭
            if (gridWaitMesg.Visibility != Visibility.Visible)
                Close();
        }
    }
}
