/*
 * Lists the current shift's audit records for the configured service area, shop and machine in a
 * grid. The records are loaded on a background thread and every change to the controls is sent
 * back to the UI thread through the Dispatcher. A load starts when the window loads, when F5 is
 * pressed, and after a successful recheck or sale entry. A new load is skipped while the previous
 * load thread is still alive. In instruction-audit mode only rows with end person code ZN9999 are
 * listed, and confirming a row opens a recheck dialog. Otherwise, confirming may open an amount
 * entry for a missing sale, and F2 or the print button reprints the audit slip on the shared print
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using TouchCashier.Model;
using TouchCashier.Model.Other;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;

namespace TouchCashier.ChildWindow.CashierAudit
{
    /// <summary>
    /// IntelligentAuditCheck.xaml 的交互逻辑
    /// </summary>
    public partial class IntelligentAuditCheck : Window
    {
        /// <summary>
        /// Passed on to the recheck dialog and to AuditReportHelper.AuditSellAdd; the query itself
        /// does not use it.
        /// </summary>
        private string AuditCheckCode { get; set; }
        /// <summary>
        /// Chooses the mode: the title and hint texts, the ZN9999 filter in the query, a visible
        /// button on every row, and whether confirming opens the recheck dialog or the sale entry.
        /// </summary>
        private bool IsIntelligentAudit { get; set; }
        /// <summary>
        /// Holds the most recent load thread, so that a load starts only when no earlier load is
        /// still running; each load replaces the whole item list.
        /// </summary>
        private Thread AuditCheckThread { get; set; }
        public IntelligentAuditCheck(string auditCheckCode, bool isIntelligentAudit = false)
        {
            InitializeComponent();
            AuditCheckCode = auditCheckCode;
            IsIntelligentAudit = isIntelligentAudit;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsIntelligentAudit)
            {
                txt_Title.Text = "指令稽核记录查询";
                txt_Message.Text = "【上下键】选择；【确认键】指令稽核复查；【F5】刷新记录列表";
            }
            else
            {
                txt_Title.Text = "稽核记录查询";
                txt_Message.Text = "【上下键】选择；【F2】补打印稽核单；【F5】刷新记录列表";
            }

            // Loads the rows whose start date equals LocalConfig.Date_EndAccountStart; as a
            // background thread it does not keep the process running once the foreground threads
            // end.
            if (AuditCheckThread == null || !AuditCheckThread.IsAlive)
            {
                AuditCheckThread = new Thread(new ThreadStart(() =>
                {
                    LoadData(LocalConfig.Date_EndAccountStart);
                }))
                { IsBackground = true };
                AuditCheckThread.Start();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // Ignored when nothing is selected (SelectedIndex -1) or while the loading
                    // overlay is shown.
                    if (DG_AuditCheck.SelectedIndex >= 0 && Grid_Load.Visibility != Visibility.Visible)
                    {
                        AuditCheckModel acm_AuditCheckModel = (AuditCheckModel)DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex];
                        // The print thread is held in LocalConfig rather than in this window; a
                        // press while that thread is alive is dropped, not queued.
                        if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
                        {
                            LocalConfig.Thread_TicketPrint = new Thread(new ThreadStart(() =>ReportPrint.PrintAudit(acm_AuditCheckModel.AuditCode, false)))
                            { IsBackground = true };
                            LocalConfig.Thread_TicketPrint.Start();
                        }
                    }
                    break;
                case Key.F5:
                    if (AuditCheckThread == null || !AuditCheckThread.IsAlive)
                    {
                        AuditCheckThread = new Thread(new ThreadStart(() =>
                        {
                            LoadData(LocalConfig.Date_EndAccountStart);
                        }))
                        { IsBackground = true };
                        AuditCheckThread.Start();
                    }
                    break;
                case Key.Down:
                    // With an empty grid SelectedIndex is -1 and Count - 1 is also -1, so nothing
                    // happens; with one or more rows and no selection, Down selects row 0. At the
                    // last row it stops.
                    if (DG_AuditCheck.SelectedIndex < DG_AuditCheck.Items.Count - 1)
                    {
                        DG_AuditCheck.SelectedItem = DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex + 1];
                        DG_AuditCheck.ScrollIntoView(DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex]);
                    }
                    break;
                case Key.Up:
                    // Does nothing at row 0 or when no row is selected.
                    if (DG_AuditCheck.SelectedIndex > 0)
                    {
                        DG_AuditCheck.SelectedItem = DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex - 1];
                        DG_AuditCheck.ScrollIntoView(DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex]);
                    }
                    break;
                case Key.Escape:
                    Close_Click(null, null);
                    break;
                case Key.Return:
                    if (DG_AuditCheck.SelectedIndex >= 0 && Grid_Load.Visibility != Visibility.Visible)
                    {
                        AuditCheckModel acm_AuditCheckModel = (AuditCheckModel)DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex];
                        // Unlike AuditButton_Click, this path does not read IsChecked and does not
                        // reload after the dialog closes.
                        if (IsIntelligentAudit)
                        {
                            AuditSellMasterCheck ascAuditSellCheck = new AuditSellMasterCheck(AuditCheckCode, acm_AuditCheckModel) { Owner = this };
                            ascAuditSellCheck.ShowDialog();
                        }
                        else
                        {
                            //数据计算结果正确 并且实际存款交易比有端差的执行流水补录
                            if (acm_AuditCheckModel.IsCheck == 1)
                            {
                                CreateAuditCheckSell(acm_AuditCheckModel);
                            }
                        }
                    }
                    break;
            }

            //禁止某些系统按键
            if (e.SystemKey == Key.F4) e.Handled = true;
        }
        /// <summary>
        /// 稽核调账
        /// </summary>
        private void AuditButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the grid's selected row, and only when the clicked button is enabled.
            if (((Button)sender).IsEnabled)
            {
                AuditCheckModel acm_AuditCheckModel = (AuditCheckModel)DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex];
                if (IsIntelligentAudit)
                {
                    AuditSellMasterCheck ascAuditSellCheck = new AuditSellMasterCheck(AuditCheckCode, acm_AuditCheckModel) { Owner = this };
                    ascAuditSellCheck.ShowDialog();
                    // The grid is reloaded only when the recheck dialog reports IsChecked, so it
                    // then shows the rechecked record's new state.
                    if (ascAuditSellCheck.IsChecked)
                    {
                        if (AuditCheckThread == null || !AuditCheckThread.IsAlive)
                        {
                            AuditCheckThread = new Thread(new ThreadStart(() =>
                            {
                                LoadData(LocalConfig.Date_EndAccountStart);
                            }))
                            { IsBackground = true };
                            AuditCheckThread.Start();
                        }
                    }
                }
                else
                {
                    //数据计算结果正确 并且实际存款交易比有端差的执行流水补录
                    if (acm_AuditCheckModel.IsCheck == 1)
                    {
                        CreateAuditCheckSell(acm_AuditCheckModel);
                    }
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// 补打印稽核单
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike F2, this reprint does not check the loading overlay or whether a row is
            // selected.
            AuditCheckModel acm_AuditCheckModel = (AuditCheckModel)DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex];
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
            {
                LocalConfig.Thread_TicketPrint = new Thread(new ThreadStart(() => ReportPrint.PrintAudit(acm_AuditCheckModel.AuditCode, false)))
                { IsBackground = true };
                LocalConfig.Thread_TicketPrint.Start();
            }
        }

        /// <summary>
        /// 加载稽核查询数据
        /// </summary>
        private void LoadData(DateTime startDate)
        {
            // LoadData runs on a worker thread, so each access to a control goes through
            // Dispatcher.Invoke, which blocks until the UI thread has applied the change.
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                txt_LoadText.Text = "正在加载稽核记录数据，请稍候......";
                Grid_Load.Visibility = Visibility.Visible;
            }));

            // Stays empty if the query or the conversion throws, so a failure is logged and the
            // grid then shows no rows.
            List<AuditCheckModel> list_AuditCheckData = new List<AuditCheckModel>();
            try
            {
                // Type 5 rows are the records listed here; subquery E sums the type 6 amounts that
                // match on server part, shop, machine and both dates. CheckAmount is contribution
                // minus cash pay. IsCheck is 1 only when there is no E sum and CheckAmount is
                // positive: contribution 500 with cash 480 gives 20 and IsCheck 1. The button is
                // Visible in that case, and on every row in instruction mode. Only records whose
                // end date is after the start of today are listed.
                string sqlHistory = @"Select A.Endaccount_Code As AuditCode,A.EndDate As AuditDate,A.EndPerson_Code As AuditWorkerCode,
                        D.SellWorkerName As AuditWorkerName,A.Cashier_Code As CashierCode,A.Cashier_Name As CashierName,A.Ticket_Count As TicketCount,
                        A.Total_Count As TotalCount,A.Total_Amount As TotalAmount,A.Total_OffAmount As TotalOffAmount,A.CashPay,A.MobilePay,
                        A.Contribution_Amount As ContributionAmount,(A.Contribution_Amount - A.CashPay) As CheckAmount,IsNull(E.Contribution_Amount,0) As AuditCheckAmount,
                        Case When E.Contribution_Amount Is Null And (A.Contribution_Amount - CashPay) > 0 Then 'Visible' Else " + (IsIntelligentAudit ? " 'Visible' " : " 'Collapsed' ") + @" End As IsVisibility,
                        Case When E.Contribution_Amount Is Null And (A.Contribution_Amount - CashPay) > 0 Then 1 Else 0 End As IsCheck
                    From T_Endaccount_New A Left Join (Select ServerpartCode,SellWorkerCode,SellWorkerName 
                            From T_SellWorker Group By ServerpartCode,SellWorkerCode,SellWorkerName) D
                        On A.ServerpartCode = D.ServerpartCode And A.EndPerson_Code = D.SellWorkerCode 
                    Left Join (Select ServerpartCode,ShopCode,MachineCode,StartDate,EndDate,
                            Sum(Contribution_Amount) As Contribution_Amount
                            From T_Endaccount_New Where Endaccount_Type = 6 And EndDate > Today()
                            Group By ServerpartCode,ShopCode,MachineCode,StartDate,EndDate) E 
                        On A.ServerpartCode = E.ServerpartCode And A.ShopCode = E.ShopCode And 
                            A.MachineCode = E.MachineCode And A.StartDate = E.StartDate And A.EndDate = E.EndDate
                    Where A.EndAccount_Type =  5 And A.StartDate = DateTime('" + startDate.ToString("yyyy/MM/dd HH:mm:ss") + @"') And 
                        A.EndDate > Today() And A.ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And 
                        A.ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + "' And A.MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + @"' 
                        " + (IsIntelligentAudit ? " And A.EndPerson_Code = 'ZN9999'" : "") + @" 
                    Order By A.EndDate Desc";

                // The table is round-tripped through JSON so that Newtonsoft can map the column
                // aliases onto AuditCheckModel properties by name; ConvertTableDataType runs on
                // the table first.
                list_AuditCheckData = JsonConvert.DeserializeObject<List<AuditCheckModel>>(
                                      JsonConvert.SerializeObject(
                                      DataTableHelper.ConvertTableDataType(
                                      SyBaseHelper.QueryOdbc(sqlHistory).Tables[0])));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("指令稽核查询加载失败：" + ex.Message);
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                Grid_Load.Visibility = Visibility.Collapsed;

                // Columns come from the XAML rather than being generated; the first row is
                // selected so that the arrow keys, F2 and Enter have a row to act on.
                DG_AuditCheck.AutoGenerateColumns = false;
                DG_AuditCheck.SelectionMode = DataGridSelectionMode.Single;
                DG_AuditCheck.ItemsSource = list_AuditCheckData;
                if (DG_AuditCheck.Items.Count > 0)
                {
                    DG_AuditCheck.SelectedItem = DG_AuditCheck.Items[0];
                }
            }));
        }

        /// <summary>
        /// Doubles each single quote so the value can be placed inside a quoted SQL literal, for
        /// example a'b becomes a''b; null gives an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        private void CreateAuditCheckSell(AuditCheckModel acm_AuditCheckModel)
        {
            // Mirrors the query's IsCheck rule: only a positive CheckAmount with no summed type 6
            // amount goes on. For example, CheckAmount 20 with AuditCheckAmount 0 opens the entry
            // dialog with 20 passed in.
            if (acm_AuditCheckModel.CheckAmount <= 0) return;
            if (acm_AuditCheckModel.AuditCheckAmount != 0) return;
            Discount discountWindow = new Discount(UserInputType.流水补录, acm_AuditCheckModel.CheckAmount) { Owner = this };
            // The amount that is added is the DiscountPrice entered in the dialog, not
            // CheckAmount, and it is added only after a second yes/no confirmation.
            if (discountWindow.ShowDialog() == true)
            {
                MessageWarningMain mw = new MessageWarningMain(true, "确定补录交易金额为" + discountWindow.DiscountPrice.ToString("F2") + "元的流水？") { Owner = this };
                if (mw.ShowDialog() == true)
                {
                    // A false result shows a retry message and leaves the grid as it is; no reload
                    // happens on failure.
                    if (AuditReportHelper.AuditSellAdd(AuditCheckCode, acm_AuditCheckModel.CashierCode, acm_AuditCheckModel.CashierName, acm_AuditCheckModel.AuditDate, discountWindow.DiscountPrice))
                    {
                        MessageWarningMain mwSA = new MessageWarningMain(false, "稽核流水补录成功。") { Owner = this };
                        mwSA.ShowDialog();

                        // Reloads so that the grid reflects the state after the addition; the
                        // reload is skipped if a load is already running.
                        if (AuditCheckThread == null || !AuditCheckThread.IsAlive)
                        {
                            AuditCheckThread = new Thread(new ThreadStart(() =>
                            {
                                LoadData(LocalConfig.Date_EndAccountStart);
                            }))
                            { IsBackground = true };
                            AuditCheckThread.Start();
                        }
                    }
                    else
                    {
                        MessageWarningMain mwSA = new MessageWarningMain(false, "稽核流水补录失败，请重试!") { Owner = this };
                        mwSA.ShowDialog();
                    }
                }
            }
        }
    }
}
