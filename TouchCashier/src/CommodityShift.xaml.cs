/*
 * Runs either the day-end settlement or the shift handover, chosen by the constructor flags. On
 * load it finds the open accounting period in T_Endaccount_New and totals the sales made since it
 * began, keeping the sales amount in TotalAmount. On confirm it checks the cashier code and the
 * payment amount, then runs the ReportQuery calls on a background thread and hands the result to
 * ShiftFinish on the UI thread. IsForce hides Return and blocks Esc; it is cleared when no period
 * is open or when the run fails, so the window can still be left.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.ChildWindow.UserWindow;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.ZipFile;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier
{
    /// <summary>
    /// 日结账/工班交接窗口
    /// </summary>
    public partial class CommodityShift : Window
    {
        /// <summary>
        /// true：日结账；false：交班
        /// </summary>
        private bool IsEndaccount { get; set; }
        /// <summary>
        /// 从销售界面打开：完成后结束本次销售会话（重新登录/关机/退出）；登录界面打开时返回登录流程
        /// </summary>
        private bool IsSaleWindow { get; set; }
        /// <summary>
        /// 强制结账（24小时未结账、日结时间已到）：不能取消
        /// </summary>
        private bool IsForce { get; set; }
        /// <summary>
        /// 本账期销售金额，用于缴款金额过大提醒
        /// </summary>
        private decimal TotalAmount { get; set; }

        public CommodityShift(bool isEndaccount, bool isSaleWindow, bool isForce)
        {
            InitializeComponent();
            IsEndaccount = isEndaccount;
            IsSaleWindow = isSaleWindow;
            IsForce = isForce;
            TxtTitle.Text = isEndaccount ? "日结账" : "交班";
            // A forced run starts with no visible Return button, so the window can only be left by
            // finishing or through the reset paths that show the button again.
            if (isForce) btn_return.Visibility = Visibility.Collapsed;
            // The cashier-code row is shown only for day-end, and SureButton_Click checks that
            // code only when IsEndaccount is true.
            if (!isEndaccount) stp_person.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 显示当前账期、当班收银员及账期销售汇总
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Pre-fills the settlement cashier with the logged-in cashier code; the user can
            // overwrite it.
            TxtEndPerson.Text = LocalConfig.Code_SellWorker;
            // The three ? placeholders are filled in order by the server-part, shop and machine
            // codes passed to each query below.
            const string where = "ServerpartCode = ? And ShopCode = ? And MachineCode = ?";
            try
            {
                // An open period is a type-1 row with no EndDate; only the first such row is read.
                DataTable dtEndaccount = SyBaseHelper.QueryOdbc($@"Select StartDate From T_Endaccount_New 
                    Where {where} And Endaccount_Type = 1 And EndDate Is Null", LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine).Tables[0];
                // With no open period there is nothing to settle: Confirm is disabled, Return is
                // shown and IsForce is cleared so Esc works again.
                if (dtEndaccount.Rows.Count == 0)
                {
                    TxtMessage.Text = "当前没有未结账的账期。";
                    btn_sure.IsEnabled = false;
                    btn_return.Visibility = Visibility.Visible;
                    IsForce = false;
                    return;
                }
                DateTime startDate = (DateTime)dtEndaccount.Rows[0]["StartDate"];
                // Counts tickets and sums sale amounts since the period start; the CashPay column
                // adds Cash_Amount only for Payment_Type 1000. IsNull turns empty sums into 0. The
                // start time is passed as a yyyyMMddHHmmss number, so a numeric >= keeps time
                // order.
                DataRow sale = SyBaseHelper.QueryOdbc($@"Select Count(*) As Ticket_Count,
                        IsNull(Sum(SellMaster_Amount),0) As Total_Amount,
                        IsNull(Sum(Case When Payment_Type = 1000 Then Cash_Amount Else 0 End),0) As CashPay
                    From T_YsSellMaster Where {where} And SellMaster_Date >= ?", LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                    long.Parse(startDate.ToString("yyyyMMddHHmmss"))).Tables[0].Rows[0];
                TotalAmount = Convert.ToDecimal(sale["Total_Amount"]);
                // Called with an empty code, it returns the current shift cashier through
                // personCode, which is then used to look up the name.
                CheckLogin.CheckPersonsell("", out string personCode);
                TxtSummary.Text = $"账期开始：{startDate:yyyy/MM/dd HH:mm:ss}\n" +
                    $"当班收银员：[{personCode}]{LocalConfig.QueryCashWorker(personCode).SellWorkerName}\n" +
                    $"销售笔数：{sale["Ticket_Count"]}\n销售金额：{TotalAmount:F2}\n现金收款：{Convert.ToDecimal(sale["CashPay"]):F2}";
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("结账数据加载失败：" + ex.Message);
                // If loading fails, TotalAmount stays 0, so any positive payment will later open
                // the over-amount warning.
                TxtMessage.Text = "结账数据加载失败，请重试！";
            }
            TxtAmount.Focus();
        }

        /// <summary>
        /// 快捷键：Esc返回（强制结账时无效），屏蔽Alt+F4
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // btn_return is disabled while a run is in progress, so Esc cannot close the window
            // mid-run.
            if (e.Key == Key.Escape && !IsForce && btn_return.IsEnabled)
            {
                CloseButton_Click(btn_return, null);
            }
            // With Alt held, F4 arrives as SystemKey; marking it handled stops Alt+F4 from closing
            // the window.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 输入框：Enter下一步/确认，F16(屏幕键盘清空)清空
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // F16 clears whichever box raised the event.
            if (e.Key == Key.F16)
            {
                textBox.Text = "";
            }
            else if (e.Key == Key.Return)
            {
                // Enter in the cashier box only moves focus to the amount; Enter in the amount box
                // submits.
                if (textBox == TxtEndPerson)
                {
                    TxtAmount.Focus();
                    TxtAmount.SelectAll();
                }
                else
                {
                    SureButton_Click(btn_sure, null);
                }
            }
        }

        /// <summary>
        /// 校验工号与缴款金额后执行结账/交班
        /// </summary>
        private void SureButton_Click(object sender, RoutedEventArgs e)
        {
            // Enter also reaches this method, so the IsEnabled check keeps repeated Enter presses
            // from starting a second run.
            if (!btn_sure.IsEnabled) return;
            string endPersonCode = TxtEndPerson.Text.Trim().ToUpper();
            // A SellWorker_ID of 0 is treated as an unknown code.
            if (IsEndaccount && LocalConfig.QueryCashWorker(endPersonCode).SellWorker_ID == 0)
            {
                TxtMessage.Text = "结账工号不存在，请重新输入！";
                TxtEndPerson.Focus();
                TxtEndPerson.SelectAll();
                return;
            }
            string input = TxtAmount.Text.Trim();
            // Only plain digits with an optional fraction are accepted, up to 100000. For example
            // "12.5" passes, while ".5", "12." and "-3" fail the pattern, and "100000.01" fails
            // the range check.
            if (!Regex.IsMatch(input, @"^[0-9]+(\.[0-9]+)?$") || !decimal.TryParse(input, out decimal amount) || amount > 100000)
            {
                TxtMessage.Text = "缴款金额错误，请重新输入！";
                TxtAmount.Focus();
                TxtAmount.SelectAll();
                return;
            }
            // 缴款金额超过账期销售额两倍时确认
            if (amount > TotalAmount * 2)
            {
                PaymentWarningMain warning = new PaymentWarningMain
                {
                    Owner = this,
                    WarningType = IsEndaccount ? EndaccountType.WorkAccount : EndaccountType.PersonAccount
                };
                warning.ShowDialog();
                // Any result other than true, including closing the dialog, cancels the submit and
                // keeps the form open for editing.
                if (warning.DialogResult != true)
                {
                    TxtAmount.Focus();
                    TxtAmount.SelectAll();
                    return;
                }
            }
            // Both buttons stay disabled until ShiftFinish re-enables them or the window closes.
            btn_sure.IsEnabled = false;
            btn_return.IsEnabled = false;
            // The title is read here on the UI thread because the worker thread cannot touch
            // TxtTitle.
            string title = TxtTitle.Text;
            TxtMessage.Text = "正在" + title + "，请稍候...";
            new Thread(() =>
            {
                bool isSuccess;
                // For day-end, && short-circuits: EndaccountChange runs only if PersonChange
                // returned true.
                try
                {
                    // 日结账先关闭当前工班（交班单不单独打印），再结账期；打印、压缩包由ReportQuery完成
                    isSuccess = IsEndaccount
                        ? ReportQuery.PersonChange(amount, false) && ReportQuery.EndaccountChange(DateTime.Now, amount, endPersonCode)
                        : ReportQuery.PersonChange(amount);
                    if (isSuccess && IsSaleWindow)
                    {
                        string messageLog = "";
                        // messageLog gathers the output of the zip upload and the cloud upload
                        // through ref, and is logged once.
                        ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref messageLog);
                        if (IsEndaccount) CloudTransfer.EndAccountUploadByNew(ref messageLog);
                        else CloudTransfer.PersellUploadByNew(ref messageLog);
                        LoggerHelper.WriteLogger(messageLog);
                    }
                }
                catch (Exception ex)
                {
                    isSuccess = false;
                    LoggerHelper.WriteLogger(title + "失败：" + ex.Message);
                }
                // The worker ends by posting the result back to the UI thread, because ShiftFinish
                // updates controls.
                Dispatcher.BeginInvoke(new Action(() => ShiftFinish(isSuccess)));
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 结账完成：登录界面返回true；销售界面选择重新登录、关机或退出
        /// </summary>
        private void ShiftFinish(bool isSuccess)
        {
            if (!isSuccess)
            {
                // 失败后允许返回，避免强制结账时无法退出
                TxtMessage.Text = TxtTitle.Text + "失败，请重试！";
                btn_sure.IsEnabled = true;
                btn_return.IsEnabled = true;
                btn_return.Visibility = Visibility.Visible;
                IsForce = false;
                return;
            }
            if (IsSaleWindow)
            {
                LocalConfig.UpdateLocalConfig("autologon", "0");
                UploadPrompt prompt = new UploadPrompt(TxtTitle.Text + "完成，请选择后续操作。", true) { Owner = this };
                prompt.ShowDialog();
                // 等结账单/交班单打印完再退出
                LocalConfig.Thread_TicketPrint?.Join(TimeSpan.FromSeconds(30));
                try
                {
                    // ShutDown starts an immediate forced shutdown, Restart launches
                    // AutoUpdateEx.exe, and any other choice just exits.
                    if (prompt.Result == MessageResult.ShutDown) System.Diagnostics.Process.Start("shutdown.exe", "-s -f -t 0");
                    else if (prompt.Result == MessageResult.Restart) System.Diagnostics.Process.Start("AutoUpdateEx.exe");
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteLogger("启动失败：" + ex.Message);
                }
                // Ends the process, so the DialogResult lines below run only when the window was
                // opened from the login flow.
                Environment.Exit(0);
            }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
