/*
 * Shows summed per-cashier sales for one end-of-day settlement, lets the user filter by cashier,
 * and reprints that settlement's slip. On load it fills the cashier and settlement combo boxes
 * from ODBC queries, selects the newest settlement and runs the first query. After that, each
 * change of settlement or cashier calls QueryEndaccountReport again with the selected settlement
 * code and cashier code. The start-date combo shares the end-date combo's data, follows its
 * selection and is disabled. Printing runs on one background thread kept in
 * LocalConfig.Thread_TicketPrint, and text values put into SQL pass through SqlValue.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.ReportFrom;
using PublicStore = TouchCashier.WorkUtils.PublicStore;
namespace TouchCashier
{
    /// <summary>
    /// PersonReport.xaml 的交互逻辑
    /// </summary>
    public partial class PersonReport : Window
    {
        /// <summary>
        /// 构造
        /// </summary>
        public PersonReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            try
            {
                // Lists each cashier code found in the sales records; the left join keeps codes
                // with no valid worker in this service area, and such rows get a null name.
                string sqlSellWoker = $@"Select B.SellWorkerName,A.SellWorker_Code 
                    From T_PersonSell_New A Left Join T_SellWorker B 
                        On A.SellWorker_Code = B.SellWorkerCode And B.Valid = 1 And 
                            B.ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' 
                    Group By B.SellWorkerName,A.SellWorker_Code";
                DataTable dtSellWoker = PublicStore.SyBaseHelper.QueryOdbc(sqlSellWoker).Tables[0];
                // Adds a first row with code "-1" that stands for all cashiers;
                // QueryEndaccountReport drops the cashier condition when it receives "-1".
                DataRow dr = dtSellWoker.NewRow();
                dr["SellWorkerName"] = "全部";
                dr["SellWorker_Code"] = "-1";
                dtSellWoker.Rows.InsertAt(dr,0);
                cb_name.ItemsSource = dtSellWoker.DefaultView;
                cb_name.DisplayMemberPath = "SellWorkerName";
                cb_name.SelectedValuePath = "SellWorker_Code";
                cb_name.SelectedValue = "-1";

                // Only type 1 settlements with an EndDate for this service area, shop and machine
                // are listed, newest first, so row 0 is the latest settlement.
                string sqlEndTime = $@"Select StartDate,EndDate,Endaccount_Code From T_Endaccount_New 
                    Where Endaccount_Type = 1 And EndDate Is Not Null And ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' And 
                        ShopCode = '{SqlValue(LocalConfig.Code_Shop)}' And MachineCode = '{SqlValue(LocalConfig.Code_Machine)}' 
                    Order By EndDate Desc";
                DataTable dtTime = PublicStore.SyBaseHelper.QueryOdbc(sqlEndTime).Tables[0];
                cb_endtime.ItemsSource = dtTime.DefaultView;
                cb_endtime.DisplayMemberPath = "EndDate";
                cb_endtime.SelectedValuePath = "Endaccount_Code";
                // The start combo binds to the same DataView, so selecting the same
                // Endaccount_Code in both combos shows the start and end dates of one settlement.
                cb_starttime.ItemsSource = dtTime.DefaultView;
                cb_starttime.DisplayMemberPath = "StartDate";
                cb_starttime.SelectedValuePath = "Endaccount_Code";
                // When there are no settlements nothing is selected and the grid stays empty, and
                // printing then does nothing because cb_endtime has no value.
                if (dtTime.Rows.Count > 0)
                {
                    cb_endtime.SelectedValue = dtTime.Rows[0]["Endaccount_Code"].ToString();
                    cb_starttime.SelectedValue = cb_endtime.SelectedValue;
                    // The first query uses "-1", which matches the default selected in cb_name.
                    QueryEndaccountReport(dtTime.Rows[0]["Endaccount_Code"].ToString(),"-1");
                }
                // The start combo is for display only; the event handlers keep its selection in
                // step with cb_endtime.
                cb_starttime.IsEnabled = false;
            }
            catch(Exception ex)
            {
                // If loading fails, the error is logged, a warning owned by this window is shown,
                // and the window closes once the warning is dismissed.
                PublicStore.LoggerHelper.WriteLogger($@"日结报表加载失败:{ex.Message}");
                MessageWarningMain mwm = new MessageWarningMain(false,$@"日结报表加载失败,请重试") { Owner = this };
                mwm.ShowDialog();
                Close();
            }
        }

        /// <summary>
        /// 快捷键事件
        /// </summary>
        private void Window_KeyDown(object sender,KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // The handlers ignore their event arguments, so passing null is enough here.
                    CloseButton_Click(btn_return,null);//关闭窗口
                    break;
                case Key.F4:
                    PrintButton_Click(btn_print,null);//补打日结报表
                    break;
                case Key.Down:
                    // Moves the selection one row down within bounds; with nothing selected the
                    // index is -1, so Down selects row 0.
                    if (Grid_Product.SelectedIndex < Grid_Product.Items.Count - 1)
                    {
                        Grid_Product.SelectedItem = Grid_Product.Items[Grid_Product.SelectedIndex + 1];
                        Grid_Product.ScrollIntoView(Grid_Product.Items[Grid_Product.SelectedIndex]);//下滚动
                    }
                    break;
                case Key.Up:
                    if (Grid_Product.SelectedIndex > 0)
                    {
                        Grid_Product.SelectedItem = Grid_Product.Items[Grid_Product.SelectedIndex - 1];
                        Grid_Product.ScrollIntoView(Grid_Product.Items[Grid_Product.SelectedIndex]);//上滚动
                    }
                    break;
            }
            // Alt+F4 is reported as a SystemKey, and marking it handled stops that key from
            // closing the window, which leaves Escape and the return button as the ways out.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 下拉框选中事件
        /// </summary>
        private void EndDateCombBox_SelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            // SelectionChanged and DropDownClosed both run the same query, so one pick from the
            // list can query twice.
            cb_starttime.SelectedValue = (sender as ComboBox).SelectedValue;
            if ((sender as ComboBox).SelectedValue != null && cb_name.SelectedValue != null)
            {
                string sEndCode = (sender as ComboBox).SelectedValue.ToString();
                string sSellWorkerCode = cb_name.SelectedValue.ToString();
                QueryEndaccountReport(sEndCode,sSellWorkerCode);
            }
        }

        /// <summary>
        /// 结账日期下拉框关闭事件
        /// </summary>
        private void EndDateCombBox_DropDownClosed(object sender,EventArgs e)
        {
            cb_starttime.SelectedValue = (sender as ComboBox).SelectedValue;
            if ((sender as ComboBox).SelectedValue != null && cb_name.SelectedValue != null)
            {
                string sEndCode = (sender as ComboBox).SelectedValue.ToString();
                string sSellWorkerCode = cb_name.SelectedValue.ToString();
                QueryEndaccountReport(sEndCode,sSellWorkerCode);
            }
        }

        /// <summary>
        /// 收银员下拉框关闭事件
        /// </summary>
        private void SellWorkerComboBox_DropDownClosed(object sender,EventArgs e)
        {
            // Re-syncs the start combo and queries the current settlement again with the newly
            // chosen cashier.
            if (cb_endtime.SelectedValue != null && (sender as ComboBox).SelectedValue != null)
            {
                cb_starttime.SelectedValue = cb_endtime.SelectedValue;
                string sEndCode = cb_endtime.SelectedValue.ToString();
                string sSellWorkerCode = ((ComboBox)sender).SelectedValue.ToString();
                QueryEndaccountReport(sEndCode,sSellWorkerCode);
            }
        }

        /// <summary>
        /// 下拉框获得焦点时设置字体颜色
        /// </summary>
        private void ComboBoxGotFocus(object sender,RoutedEventArgs e)
        {
            (sender as ComboBox).Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#FF0000"));
        }

        /// <summary>
        /// 下拉框失去焦点时设置字体颜色
        /// </summary>
        private void ComboBoxLostFocus(object sender,RoutedEventArgs e)
        {
            (sender as ComboBox).Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#000000"));
        }

        /// <summary>
        /// 查询日结报表
        /// </summary>
        private void QueryEndaccountReport(string endaccountCode,string sellWorkerCode)
        {
            // The grid and message are cleared first so that an old result is not shown after an
            // empty or failed query.
            Grid_Product.ItemsSource = null;
            txtmessage.Text = "";
            try
            {
                // Sums each amount column per cashier and uses IsNull to turn a null sum into 0.
                // For example, sellWorkerCode "007" adds the condition A.SellWorker_Code = '007',
                // while "-1" adds nothing.
                string sql = $@"Select IsNull(Sum(A.Ticket_Count),0) As Ticket_Count,IsNull(Sum(A.Total_Count),0) As Total_Count,
                        IsNull(Sum(A.Total_Amount),0) As Total_Amount,IsNull(Sum(A.Total_OffAmount),0) As Total_OffAmount,
                        IsNull(Sum(A.CashPay),0) As CashPay,IsNull(Sum(A.BankPay),0) As BankPay,IsNull(Sum(A.MemberPay),0) As MemberPay,
                        IsNull(Sum(A.InternalPay),0) As InternalPay,IsNull(Sum(A.MobilePay),0) As MobilePay,IsNull(Sum(A.CouponPay),0) As CouponPay, 
                        IsNull(Sum(A.Contribution_Amount),0) As Contribution_Amount,B.SellworkerName,A.SellWorker_Code
                    From T_PersonSell_New A Left Join T_SellWorker B 
                        On A.SellWorker_Code = B.SellWorkerCode And B.ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' 
                    Where A.Endaccount_Code = '{SqlValue(endaccountCode)}' {(sellWorkerCode != "-1" ? $@" And A.SellWorker_Code = '{SqlValue(sellWorkerCode)}'" : $@"")}
                    Group By B.SellWorkerName,A.SellWorker_Code";
                DataTable dtReport = PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0];
                if (dtReport.Rows.Count > 0)
                {
                    // The grid settings are applied again before every binding.
                    Grid_Product.CanUserAddRows = false;
                    Grid_Product.AutoGenerateColumns = false;
                    Grid_Product.SelectionMode = DataGridSelectionMode.Single;
                    Grid_Product.ItemsSource = dtReport.DefaultView;
                }
                else
                {
                    txtmessage.Text = "未查询到相关数据!";
                }
            }
            catch
            {
                // Any query error is reported only through the message text and is not logged.
                txtmessage.Text = "数据异常,请重试!";
            }
        }

        /// <summary>
        /// 补打日结报表
        /// </summary>
        private void PrintButton_Click(object sender,RoutedEventArgs e)
        {

            // Reprinting needs a selected settlement; the cashier filter does not affect what is
            // printed.
            if (cb_endtime.SelectedValue != null)
            {
                string str_EndaccountCode = cb_endtime.SelectedValue.ToString();
                // A new print thread starts only when none exists or the previous one has
                // finished, so pressing print while printing is ignored.
                if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
                {
                    LocalConfig.Thread_TicketPrint = new System.Threading.Thread(() =>
                    {
                        // The settlement code is copied into a local first, so the thread does not
                        // read the combo box from outside the UI thread.
                        PrintDeviceHelper.PrintList(ReportPrint.PrintEndaccount(str_EndaccountCode),1,int.Parse(LocalConfig.PrintNum_PaperWalk),false);
                    })
                    {
                        // As a background thread it does not keep the process alive after the
                        // application exits.
                        IsBackground = true
                    };
                    // Records when this print started in the shared configuration.
                    LocalConfig.Date_PrintTime = DateTime.Now;
                    LocalConfig.Thread_TicketPrint.Start();
                }
            }
        }

        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        private void CloseButton_Click(object sender,RoutedEventArgs e)
        {
            // A false DialogResult tells a ShowDialog caller that the window closed without a
            // result.
            DialogResult = false;//返回
            Close();
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string SqlValue(string value)
        {
            // Turns null into an empty string and doubles each single quote, so a'b becomes a''b
            // and stays inside the SQL string literal.
            return (value ?? "").Replace("'","''");
        }
    }
}
