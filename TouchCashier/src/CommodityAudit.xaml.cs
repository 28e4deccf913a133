/*
 * A cashier window for auditing a shift's payment: the auditor enters a payment amount, and the
 * window checks it against the cash and sales totals it sums for this machine since the last
 * settlement start. It then builds an audit report on a background thread. UI updates from that
 * thread go through the Dispatcher, either via GetValue or inline BeginInvoke blocks. The audit
 * code recorded by Audit is what the print and "流水补录" buttons work on later, so those actions only
 * make sense after a successful audit. The code "ZN9999" takes a separate unattended path that
 * prints, uploads and closes the window with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TouchCashier.ChildWindow.UserWindow;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Cloud;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;

namespace TouchCashier
{
    //稽核数据
    public partial class CommodityAudit : Window
    {
        /// <summary>
        /// Set when Audit starts and stays DateTime.MinValue until then, which is why the replenish
        /// paths fall back to DateTime.Now when it is still the minimum.
        /// </summary>
        private DateTime EndTime { get; set; }
        /// <summary>
        /// Holds the running audit so a second search cannot start another audit while one is still
        /// alive.
        /// </summary>
        private Thread AuditThread { get; set; }
        /// <summary>
        /// Assigned only after CreateAuditReport succeeds; printing, the print-state update and
        /// replenishment all key on it.
        /// </summary>
        private string AuditEndAccountCode { get; set; }
        /// <summary>
        /// The overage amount found after an audit, used as the preset value for the manual
        /// replenish dialog; it stays 0 if no overage was found.
        /// </summary>
        private decimal ReplenishAmount { get; set; }
        /// <summary>
        /// One-shot flag so the cash-mismatch warning in CheckMoney appears at most once per
        /// window, whatever the user answered.
        /// </summary>
        private bool IsShowMessage { get; set; }

        public CommodityAudit(string txtUserNum)
        {
            InitializeComponent();
            txtprice.Focus();
            TxtMessage.Visibility = Visibility.Visible;//消息提示文本框
            TxtMessage.Text = "请输入缴款金额,并按Enter键确认查询!";
            btnDifference.Visibility = Visibility.Hidden;
            btnDifference.IsEnabled = false;
            btn_print.Visibility = Visibility.Hidden;//打印
            btn_print.IsEnabled = false;
            btn_print.Content = "打印单据\n[F4]";
            btnDifference.Content = "流水补录\n[F5]";
            // The user number comes from the caller and is locked, so only the payment amount is
            // editable.
            txtnumber.Text = txtUserNum;
            txtnumber.IsEnabled = false;
            IsShowMessage = false;
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the shared print thread slot only when it is free, so opening the cash box
            // never overlaps a print job already running.
            if (LocalConfig.Thread_TicketPrint == null || LocalConfig.Thread_TicketPrint.IsAlive == false)
            {
                LocalConfig.Thread_TicketPrint = new Thread(() => PrintDeviceHelper.LptOpenBox()) { IsBackground = true };
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.Start();
            }
        }

        /// <summary>
        /// 按钮统一事件
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // Keyboard shortcuts call this handler directly with a null event argument, so this
            // check is what blocks F4/F5 while the related button is disabled.
            if (!btn.IsEnabled) return;
            switch (btn.Name)
            {
                case "btn_search"://搜索
                    if (txtnumber.Text.Trim() != "")
                    {
                        // Disabled up front so repeated Enter presses cannot queue several
                        // searches; every rejection path below re-enables it.
                        btn_search.IsEnabled = false;
                        decimal _AuditMoney;
                        if (decimal.TryParse(txtprice.Text, out _AuditMoney) == true)
                        {
                            txtprice.IsEnabled = false;
                            // The audit code is upper-cased here so the comparison with "ZN9999"
                            // in Audit is case-insensitive.
                            string _AuditCode = txtnumber.Text.ToUpper();
                            // CheckMoney may show modal warnings; the audit thread starts only if
                            // all checks pass or the user confirmed them.
                            if (CheckMoney())   //添加校验方法
                            {
                                if (AuditThread == null || AuditThread.IsAlive == false)
                                {
                                    AuditThread = new Thread(() => Audit(_AuditMoney, _AuditCode)) { IsBackground = true };
                                    AuditThread.Start();
                                }
                            }
                            else
                            {
                                txtprice.IsEnabled = true;
                                txtprice.Focus();
                                txtprice.SelectAll();
                                btn_search.IsEnabled = true;
                            }
                        }
                        else
                        {
                            GetValue(TxtMessage, "请输入正确的缴款金额!", "#ff0000");
                            txtprice.Focus();
                            txtprice.SelectAll();
                            btn_search.IsEnabled = true;
                        }
                    }
                    else
                    {
                        GetValue(TxtMessage, "请输入正确的稽查工号!", "#ff0000");
                        txtnumber.Focus();
                        txtnumber.SelectAll();
                        btn_search.IsEnabled = true;
                    }
                    break;
                case "btn_up":  //向上
                    // Moves the selection up one page of three rows, clamping at the first row;
                    // for example index 5 becomes 2, and index 1 becomes 0.
                    if (Grid_Audit.SelectedIndex < 3)
                    {
                        Grid_Audit.ScrollIntoView(Grid_Audit.Items[0]);
                        Grid_Audit.SelectedIndex = 0;
                    }
                    else
                    {
                        Grid_Audit.ScrollIntoView(Grid_Audit.Items[Grid_Audit.SelectedIndex - 3]);
                        Grid_Audit.SelectedIndex = Grid_Audit.SelectedIndex - 3;
                    }
                    break;
                case "btn_down": //向下
                    // From no selection or the first row, the index is first set to 3 and then
                    // advanced again, so with 10 rows the selection lands on 6; with 5 rows it
                    // lands on the last row, 4.
                    if (Grid_Audit.SelectedIndex == -1 || Grid_Audit.SelectedIndex == 0)
                    {
                        Grid_Audit.SelectedIndex = 3;
                        if (Grid_Audit.Items.Count > Grid_Audit.SelectedIndex + 3)
                        {
                            Grid_Audit.ScrollIntoView(Grid_Audit.Items[Grid_Audit.SelectedIndex + 2]);
                            Grid_Audit.SelectedIndex = Grid_Audit.SelectedIndex + 3;
                        }
                        else
                        {
                            Grid_Audit.ScrollIntoView(Grid_Audit.Items[Grid_Audit.Items.Count - 1]);
                            Grid_Audit.SelectedIndex = Grid_Audit.Items.Count - 1;
                        }
                    }
                    else
                    {
                        // Otherwise it advances three rows, scrolling to the row before the
                        // target; near the end it selects the last row instead, e.g. index 8 of 10
                        // rows goes to 9.
                        if (Grid_Audit.Items.Count > Grid_Audit.SelectedIndex + 3)
                        {
                            Grid_Audit.ScrollIntoView(Grid_Audit.Items[Grid_Audit.SelectedIndex + 2]);
                            Grid_Audit.SelectedIndex = Grid_Audit.SelectedIndex + 3;
                        }
                        else
                        {
                            Grid_Audit.ScrollIntoView(Grid_Audit.Items[Grid_Audit.Items.Count - 1]);
                            Grid_Audit.SelectedIndex = Grid_Audit.Items.Count - 1;
                        }
                    }
                    break;
                case "btn_print":   //打印
                    if (btn_print.IsEnabled == true)
                    {
                        btn_print.IsEnabled = false;
                        // In practice mode a practice receipt is printed with the entered amount
                        // first; the normal audit print below still runs in either mode.
                        if (LocalConfig.IsPracticeMode)
                        {
                            decimal EndContributionAmount;
                            decimal.TryParse(txtprice.Text, out EndContributionAmount);
                            ReportPrint.PrintPracticeAudit(EndContributionAmount);
                        }
                        // Printing is synchronous on the UI thread here; on failure the button is
                        // re-enabled for a retry, while on success it stays disabled.
                        bool IsSuccess = ReportPrint.PrintAudit(AuditEndAccountCode, false);
                        if (IsSuccess == false)
                        {
                            MessageWarningMain _Main1 = new MessageWarningMain(false, "打印失败,请重试!") { Owner = this };
                            _Main1.ShowDialog();
                            btn_print.IsEnabled = true;
                        }
                        else
                        {
                            //打印成功，更新打印状态，修改查询附属功能查询的为已打印
                            SyBaseHelper.ExecuteSqlTran($@"Update T_EndAccount_New Set PrintBill_State = 1 Where EndAccount_Code = '{AuditEndAccountCode}'");
                        }
                    }
                    break;
                case "btnDifference":   //流水补录
                    if (btnDifference.IsEnabled == true)
                    {
                        // The dialog opens pre-filled with any overage found by Audit, and the
                        // user may change the amount before confirming.
                        Discount endaccount = new Discount(UserInputType.流水补录, ReplenishAmount) { Owner = this };
                        if (endaccount.ShowDialog() == true)
                        {
                            MessageWarningMain endaccount_Main = new MessageWarningMain(true, $@"确定补录交易金额为{endaccount.DiscountPrice.ToString("F2")}元的流水？")
                            { Owner = this };
                            if (endaccount_Main.ShowDialog() == true)
                            {
                                // The sales entry is added only if the amount was first recorded
                                // against the audit report; a failure there skips it and reports
                                // failure.
                                bool IsAudit = AuditReportHelper.AuditReplenishAmount(AuditEndAccountCode, endaccount.DiscountPrice);
                                if (IsAudit)
                                {
                                    string _AuditCode = txtnumber.Text.ToUpper();
                                    string AuditWorkerCode = LocalConfig.Code_SellWorker;
                                    string AuditWorkerName = LocalConfig.CashWorkerInfo.SellWorkerName;
                                    // Uses the audit end time so the added sales row falls inside
                                    // the audited period; before any audit it falls back to now.
                                    DateTime AuditTime = (EndTime == DateTime.MinValue) ? DateTime.Now : EndTime;
                                    IsAudit = AuditReportHelper.AuditSellAdd(_AuditCode, AuditWorkerCode, AuditWorkerName, AuditTime, endaccount.DiscountPrice);
                                }
                                else
                                {
                                    IsAudit = false;
                                }
                                if (IsAudit)
                                {
                                    MessageWarningMain _Main = new MessageWarningMain(false, $@"稽核流水补录成功。") { Owner = this };
                                    _Main.ShowDialog();
                                }
                                else
                                {
                                    MessageWarningMain _Main = new MessageWarningMain(false, $@"稽核流水补录失败，请重试!") { Owner = this };
                                    _Main.ShowDialog();
                                }
                            }
                        }
                    }
                    break;
                case "btn_return":  //返回
                    Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 文本框KEY按键
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            // F16 clears the focused box.
            if (e.Key == Key.F16)
            {
                txtBox.Text = "";
            }
            else if (e.Key == Key.Return)
            {
                // Enter on the user number moves to the amount; Enter on the amount runs the same
                // search as the button.
                if (txtBox.Name == "txtnumber")
                {
                    txtprice.Focus();
                    txtprice.SelectAll();
                }
                else if (txtBox.Name == "txtprice")
                {
                    Button_Click(btn_search, null);
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            // F4 and F5 reach Button_Click with the buttons themselves as sender, so the IsEnabled
            // guard there still applies.
            if (e.Key == Key.F4)
            {
                Button_Click(btn_print, null);
            }
            else if (e.Key == Key.F5)
            {
                Button_Click(btnDifference, null);
            }
            // Alt+F4 arrives as a system key, so F4 is checked on SystemKey and marked handled to
            // stop the window from closing.
            if (e.SystemKey == Key.F4)
            {//禁用Alt+F4关闭窗口
                e.Handled = true;
            }
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 缴款金额校验
        /// </summary>
        private bool CheckMoney()
        {
            // Returns true only when the data query succeeds and every warning is passed or
            // confirmed; it may show up to two modal dialogs.
            decimal MobileAmount = 0;    //采集的移动支付金额
            decimal CashAmount = 0;     //采集的现金金额
            decimal AuditMoney = 0; //本次稽核的缴款金额
            try
            {
                //按小组计算销售总金额、现金金额、移动支付
                string sqlStr = $@"Select A.SellMaster_Type,A.SellMaster_Count,
                    A.SellMaster_OffPrice,A.SellMaster_Amount,A.Cash_Amount,
                    A.Internal_Amount,A.Payment_Type,A.Coupon_Type,A.Payment_Group,
                    A.SellMaster_Desc,B.MobilePay_PaymentType,B.MobilePay_Operators,B.MobilePay_Amount
                From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                Where A.ServerpartCode = '{LocalConfig.Code_ServerPart}' And 
                    A.ShopCode = '{LocalConfig.Code_Shop}' And 
                    A.MachineCode = '{LocalConfig.Code_Machine}' And 
                    A.SellMaster_Date >= {LocalConfig.Date_EndAccountStart.ToString("yyyyMMddHHmmss")} And 
                    A.SellMaster_Date <= {DateTime.Now.ToString("yyyyMMddHHmmss")}";
                // Rows cover this serverpart, shop and machine from the settlement start time up
                // to now; the dates are compared as yyyyMMddHHmmss numbers.
                DataTable dt = SyBaseHelper.QueryOdbc(sqlStr).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    // DataTable.Compute returns DBNull when there is nothing to sum, and its empty
                    // ToString keeps the total at 0.
                    object objSum = dt.Compute("Sum(SellMaster_Amount)", "");
                    if (objSum != null && !string.IsNullOrWhiteSpace(objSum.ToString())) AuditMoney = (decimal)objSum;
                    // Only rows with Payment_Type 1000 count toward the cash total compared below.
                    object objSum1 = dt.Compute("Sum(Cash_Amount)", "Payment_Type = 1000");
                    if (objSum1 != null && !string.IsNullOrWhiteSpace(objSum1.ToString())) CashAmount = (decimal)objSum1;
                }
            }
            catch
            {
                return false;
            }
            // Parsing succeeds in the search path because the caller already checked it with
            // TryParse.
            decimal txtMoney = decimal.Parse(txtprice.Text);    //缴款金额
            //1.金额发放异常
            if (txtMoney != CashAmount && IsShowMessage == false)
            {
                PaymentWarningMain _midpayment = new PaymentWarningMain() { Owner = this, WarningType = EndaccountType.CheckAmount };
                _midpayment.ShowDialog();
                IsShowMessage = true;
                if (_midpayment.DialogResult != true)
                {
                    return false;
                }
            }
            //2.是否超过限额
            if (txtMoney > 100000)
            {
                GetValue(TxtMessage, "缴款金额异常,请重新输入!", "#FF0000");
                return false;
            }
            else if (txtMoney > AuditMoney * 2)
            {
                PaymentWarningMain _midpayment = new PaymentWarningMain() { Owner = this, WarningType = EndaccountType.AuditAccount };
                _midpayment.ShowDialog();
                if (_midpayment.DialogResult != true)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 执行稽查操作
        /// </summary>
        /// <param name="auditMoney"></param>
        /// <param name="auditCode"></param>
        private void Audit(decimal auditMoney, string auditCode)
        {
            // Runs on the background AuditThread, so all control access below goes through the
            // Dispatcher. The report covers the period from the settlement start to this moment.
            EndTime = DateTime.Now;
            string str_EndAccountCode = LocalConfig.CreateUniqueCode();
            bool IsSuccess = AuditReportHelper.CreateAuditReport(
                    str_EndAccountCode, LocalConfig.Date_EndAccountStart, EndTime, auditCode, auditMoney);
            if (IsSuccess)
            {
                // Stored before the dispatched block runs, so the overage query and printing read
                // the new code.
                AuditEndAccountCode = str_EndAccountCode;
                GetValue(TxtMessage, $"稽查成功!数据已存入!", "#ff0000");

                // Everything after a successful report is queued to the UI thread, because it
                // touches controls and shows modal dialogs.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    #region 长短款处理

                    try
                    {
                        //检验长短款
                        DataTable endmasterTable = SyBaseHelper.QueryOdbc(
                            $@"Select IsNull(Contribution_Amount - CashPay,0) As CheckAmount 
                                From T_Endaccount_New Where Endaccount_Code = '{AuditEndAccountCode}'").Tables[0];
                        if (endmasterTable.Rows.Count > 0)
                        {
                            decimal CheckAmount;
                            if (decimal.TryParse(endmasterTable.Rows[0]["CheckAmount"].ToString(), out CheckAmount) && CheckAmount > 0)
                            {
                                ReplenishAmount = CheckAmount;
                                // An overage is recorded automatically and mirrored as a sales
                                // entry, the same two steps as the manual "流水补录" button.
                                AuditReportHelper.AuditReplenishAmount(AuditEndAccountCode, ReplenishAmount);
                                //补录长款流水明细到营售
                                AuditReportHelper.AuditSellAdd(txtnumber.Text.ToUpper(), LocalConfig.Code_SellWorker, LocalConfig.CashWorkerInfo.SellWorkerName,
                                    (EndTime == DateTime.MinValue) ? DateTime.Now : EndTime, ReplenishAmount);

                                TxtMessage.Foreground = Brushes.Red;
                                TxtMessage.Text = $@"当前稽核出现长款，系统已自动补录流水。";
                                LoggerHelper.WriteLogger($@"移动支付日志_{DateTime.Today.ToString("yyyy-MM-dd")}.log",
                                    $@"[{EndTime.ToString("HH:mm:ss.fff")}]{ (auditCode == "ZN9999" ? "智能" : "现场")}稽核长款：{ReplenishAmount}元，系统已自动补录流水。");
                                List<Run> listrun = new List<Run>
                                {
                                    new Run($@"本次稽核长款：{ReplenishAmount}元，系统已为您自动补齐流水{'\r'}{'\n'}"),
                                    new Run($@"如无差异，可在综管平台对补录数据进行调整冲正")
                                };
                                MessageWarningMain _Main = new MessageWarningMain(listrun, false, 0) { Owner = this };
                                _Main.ShowDialog();
                            }
                        }
                    }
                    catch { }

                    #endregion

                    // The "ZN9999" path is unattended: it queues the result print, marks the audit
                    // task with state 2, resets the failed-attempt count, uploads settlement data
                    // and closes the window.
                    if (auditCode == "ZN9999")
                    {
                        if (LocalConfig.Thread_TicketPrint == null || LocalConfig.Thread_TicketPrint.IsAlive == false)
                        {
                            // The print starts only if the shared print thread is free; otherwise
                            // this receipt is not printed here.
                            LocalConfig.Thread_TicketPrint = new Thread(() => ReportPrint.PrintAuditResult(auditCode, str_EndAccountCode)) { IsBackground = true };
                            LocalConfig.Thread_TicketPrint.Start();
                        }
                        AuditCheckHelper.UpdateAuditTask(2, str_EndAccountCode);
                        LocalConfig.Count_AuditNext = 0;    //重置失败次数
                        string strError = "";
                        // The upload reports errors through the ref string, which is logged
                        // whether or not it is empty.
                        CloudTransfer.EndAccountUploadByNew(ref strError);
                        LoggerHelper.WriteLogger(strError);
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        //稽核汇总
                        DataTable AuditWorkerList = AuditReportHelper.AuditCashWorkerReport(EndTime);
                        Grid_Audit.AutoGenerateColumns = false;
                        Grid_Audit.SelectionMode = DataGridSelectionMode.Single;
                        Grid_Audit.ItemsSource = AuditWorkerList.DefaultView;

                        // The paging buttons appear only when there are more than three rows,
                        // matching the three-row steps in btn_up and btn_down.
                        if (Grid_Audit.Items.Count > 3)
                        {
                            btn_up.Visibility = Visibility.Visible;
                            btn_down.Visibility = Visibility.Visible;
                        }

                        #region 打印数据

                        // An automatic print is attempted once, only when the shared print thread
                        // is idle; the print button below allows reprinting.
                        if (LocalConfig.Thread_TicketPrint == null || LocalConfig.Thread_TicketPrint.IsAlive == false)
                        {
                            LocalConfig.Thread_TicketPrint = new Thread(() => { ReportPrint.PrintAudit(AuditEndAccountCode, false); }) { IsBackground = true };
                            LocalConfig.Thread_TicketPrint.Start();
                        }

                        #endregion

                        btn_print.Visibility = Visibility.Visible;
                        btn_print.IsEnabled = true;
                        // Amount and search stay locked, so each window produces at most one
                        // successful manual audit.
                        txtprice.IsEnabled = false;
                        btn_search.IsEnabled = false;
                    }
                }));
            }
            else
            {
                // On failure, only search is re-enabled; the amount box stays as it was when the
                // search started.
                GetValue(TxtMessage, "稽查失败,请重试!", "#ff0000");
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    btn_search.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// 窗口线程委托传值
        /// </summary>
        /// <param name="textBlock"></param>
        /// <param name="txt"></param>
        /// <param name="colortxt"></param>
        private void GetValue(TextBlock textBlock, string txt, string colortxt)
        {
            // Safe to call from any thread because it queues the update to the UI thread. The
            // color string is parsed by ColorConverter, e.g. "#ff0000" gives red.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                textBlock.Text = txt;
                textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
            }));
        }
    }
}
