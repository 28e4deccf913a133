/*
 * Shows the result of a cashier audit check and lists the cash-paid sales recorded since the audit
 * time, each with a running cash total. After the window loads, a background thread runs LoadData,
 * which queries the sales table and then sets the text and grid on the UI thread through the
 * Dispatcher. While Grid_Load is visible, a load is in progress and the F5 or button top-up is
 * ignored. A top-up is only offered while AuditCheckData.IsCheck is 1. A successful top-up sets
 * IsCheck to 0, sets IsChecked for the caller and reloads the list.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using TouchCashier.WorkUtils;
using TouchCashier.Model;
using TouchCashier.WorkUtils.Audit;
using System.Windows.Threading;
using System.Data;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.CashierAudit
{
    /// <summary>
    /// AuditSellMasterCheck
    /// </summary>
    public partial class AuditSellMasterCheck : Window
    {
        #region 成员变量

        /// <summary>
        /// 稽核复核数据
        /// </summary>
        private AuditCheckModel AuditCheckData { get; set; }

        /// <summary>
        /// 稽核复核单号
        /// </summary>
        private string AuditCheckCode { get; set; }

        /// <summary>
        /// 稽核线程
        /// </summary>
        private Thread AuditCheckThread { get; set; }

        /// <summary>
        /// 是否稽核成功
        /// </summary>
        public bool IsChecked { get; set; }

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="auditCheckCode">稽核复核单号</param>
        /// <param name="auditCheckModel">稽核复核数据</param>
        public AuditSellMasterCheck(string auditCheckCode, AuditCheckModel auditCheckModel)
        {
            InitializeComponent();
            AuditCheckData = auditCheckModel;
            AuditCheckCode = auditCheckCode;
        }

        #endregion

        #region 界面加载

        /// <summary>
        /// The prompt text and top-up button depend on IsCheck. The data load is started only when
        /// no earlier load thread is still running, so loads never overlap.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (AuditCheckData.IsCheck != 1)
            {
                btn_Difference.Visibility = Visibility.Collapsed;
                txt_Message.Text = "【上下键】查看信息；【确认键】打印稽核单据";
            }
            else
            {
                btn_Difference.Visibility = Visibility.Visible;
                txt_Message.Text = "【上下键】查看信息；【F5】稽核流水补录；【确认键】打印稽核单据";
            }
            if (AuditCheckThread == null || !AuditCheckThread.IsAlive)
            {
                AuditCheckThread = new Thread(() =>
                {
                    LoadData(LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                        AuditCheckData);
                })
                { IsBackground = true };
                AuditCheckThread.Start();
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote, so "a'b" becomes "a''b" inside the quoted SQL literal. A
            // null input returns null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void LoadData(string serverpartCode, string shopCode, string machineCode, AuditCheckModel auditCheckModel)
        {
            // Invoke is synchronous, so the loading overlay is visible before the query starts.
            // This overlay is what blocks the top-up keys.
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                Grid_Load.Visibility = Visibility.Visible;
            }));
            #region 获取交易流水总金额

            var dim_AuditSellMasterList = new List<DataInfoModel>();
            decimal dec_AfterSellAmount = 0;
            try
            {
                // SellMaster_Date is stored as yyyyMMddHHmmss. It is split into date and hh:mm:ss
                // parts to build a DateTime, and it is compared unquoted against AuditDate and the
                // current time in the same format. Only rows with Payment_Type 1000 for this
                // service area, shop and machine are returned.
                DataTable dt_SellMaster =
                    PublicStore.SyBaseHelper.QueryOdbc(
                        $@"Select Convert(DateTime,Left(A.SellMaster_Date, 8) + 
                        ' ' + SubString(A.SellMaster_Date, 9, 2) + ':' + SubString(A.SellMaster_Date, 11, 2) + 
                        ':' + SubString(A.SellMaster_Date, 13, 2)) As SellMaster_Date,A.SellMaster_Amount,A.Cash_Amount
                    From T_YsSellMaster A
                    Where A.ServerpartCode = '{SqlText(serverpartCode)}' And A.ShopCode = '{SqlText(shopCode)}' And 
                        A.MachineCode = '{SqlText(machineCode)}' And A.Payment_Type = 1000 And
                        A.SellMaster_Date >= {auditCheckModel.AuditDate:yyyyMMddHHmmss} And 
                        A.SellMaster_Date <= {DateTime.Now:yyyyMMddHHmmss}
                    Order By SellMaster_Date").Tables[0];
                // Rows arrive in date order, so the accumulated Cash_Amount forms a running total.
                // For example, with CashPay 100.00 and rows of 20.00 and 30.00, the messages show
                // 120.00 and then 150.00.
                foreach (DataRow dtr in dt_SellMaster.Rows)
                {
                    dec_AfterSellAmount += (decimal)dtr["Cash_Amount"];
                    dim_AuditSellMasterList.Add(new DataInfoModel
                    {
                        DataDate = (DateTime)dtr["SellMaster_Date"],
                        DataMessage =
                            "交易流水金额：" + ((decimal)dtr["SellMaster_Amount"]).ToString("F2") +
                            "元，现金销售累计：" + (AuditCheckData.CashPay + dec_AfterSellAmount).ToString("F2") + "元"
                    });
                }
            }
            catch (Exception err)
            {
                // On failure the error is only logged. Rows added before the exception stay in the
                // list, and the UI is still updated with them.
                PublicStore.LoggerHelper.WriteLogger("指令稽核复核流水加载失败：" + err.Message);
            }
            #endregion
            // This is the same final value as the last running total, or just CashPay when no rows
            // were found.
            decimal dec_SellAmount = AuditCheckData.CashPay + dec_AfterSellAmount;
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                txt_AmountTitle.Text = "目前[" + DateTime.Now.ToString("HH:mm:ss") + "]现金总交易金额：";
                txt_CashAmount.Text = dec_SellAmount.ToString("F2");
                txt_AuditInfo.Text = "指令稽核信息[" + AuditCheckData.AuditDate.ToString("HH:mm:ss") +
                                     "]：现金交易金额：" + AuditCheckData.CashPay.ToString("F2") +
                                     "元；稽核金额：" + AuditCheckData.ContributionAmount.ToString("F2") +
                                     "元；长短款：" + AuditCheckData.CheckAmount.ToString("F2") + "元";

                // Setting ItemsSource replaces any list from an earlier load, for example the
                // reload after a top-up.
                DG_AuditCheck.AutoGenerateColumns = false;
                DG_AuditCheck.SelectionMode = DataGridSelectionMode.Single; //设置集合行元素为单选模式
                DG_AuditCheck.ItemsSource = dim_AuditSellMasterList;
                // Selecting the first row gives the Up and Down keys a starting index. With no
                // rows, SelectedIndex stays -1.
                if (DG_AuditCheck.Items.Count > 0)
                {
                    DG_AuditCheck.SelectedItem = DG_AuditCheck.Items[0];
                }
                Grid_Load.Visibility = Visibility.Collapsed;
            }));
        }

        #endregion

        #region 键盘事件

        /// <summary>
        /// Keyboard equivalents of the menu buttons and grid navigation. F5 follows the same guards
        /// as the top-up button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F5:
                    if (Grid_Load.Visibility != Visibility.Visible)
                    {
                        if (AuditCheckData.IsCheck == 1)
                        {
                            CreateAuditCheckSell(AuditCheckData);
                        }
                    }
                    break;
                // The bounds check keeps the index inside the item list. If nothing is selected
                // (-1), Down selects row 0.
                case Key.Down:
                    if (DG_AuditCheck.SelectedIndex < DG_AuditCheck.Items.Count - 1)
                    {
                        DG_AuditCheck.SelectedItem = DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex + 1];
                        DG_AuditCheck.ScrollIntoView(DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex]);
                    }
                    break;
                case Key.Up:
                    if (DG_AuditCheck.SelectedIndex > 0)
                    {
                        DG_AuditCheck.SelectedItem = DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex - 1];
                        DG_AuditCheck.ScrollIntoView(DG_AuditCheck.Items[DG_AuditCheck.SelectedIndex]);
                    }
                    break;
                case Key.Enter:
                    // The print thread is shared through LocalConfig. A new print job starts only
                    // when no other ticket print is running; otherwise the key press is dropped.
                    if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
                    {
                        LocalConfig.Thread_TicketPrint = new Thread(() => WorkUtils.ReportFrom.ReportPrint.PrintAudit(this.AuditCheckData.AuditCode, false)) { IsBackground = true };
                        LocalConfig.Thread_TicketPrint.Start();
                    }
                    break;
                case Key.Escape:
                    // Closes with DialogResult false, the same as the close button.
                    Close_Click(null, null);
                    break;
                default:
                    break;
            }
            //禁用ALT+F4功能
            if (e.SystemKey == Key.F4)
            {
                // Marking the system key as handled stops the window from closing on Alt+F4, so
                // Escape or the close button is the only way out.
                e.Handled = true;
            }
        }

        #endregion

        #region 操作事件

        /// <summary>
        /// 退出
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed when the window was opened with ShowDialog.
            // Callers should read IsChecked rather than the result, because the result is always
            // false here.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 稽核补录
        /// </summary>
        private void CreateAuditCheckSell(AuditCheckModel acm_AuditCheckModel)
        {
            // A top-up is only allowed when CheckAmount is positive, meaning the cashier holds
            // more cash than recorded.
            if (acm_AuditCheckModel.CheckAmount <= 0)
            {
                return;//收银长款才能补录
            }
            // A non-zero AuditCheckAmount stops a second top-up for the same audit.
            if (acm_AuditCheckModel.AuditCheckAmount != 0)
            {
                return;
            }
            // The input dialog is given CheckAmount for the amount entry. The entered value comes
            // back in DiscountPrice.
            Discount dct_DiscountInput = new Discount(WorkUtils.Other.Enumeration.UserInputType.流水补录, acm_AuditCheckModel.CheckAmount)
            { Owner = this };
            if (dct_DiscountInput.ShowDialog() == true)
            {
                MessageWarningMain msg_Secondary = new MessageWarningMain(true,
                    "确定补录交易金额为" + dct_DiscountInput.DiscountPrice.ToString("F2") + "元的流水？")
                { Owner = this };
                if (msg_Secondary.ShowDialog() == true)
                {
                    // The entered amount is stored against the audit check code, cashier and audit
                    // time. Nothing is changed locally unless this returns true.
                    if (AuditReportHelper.AuditSellAdd(AuditCheckCode, acm_AuditCheckModel.CashierCode,
                        acm_AuditCheckModel.CashierName, acm_AuditCheckModel.AuditDate, dct_DiscountInput.DiscountPrice))
                    {
                        // Clearing IsCheck disables the F5 key and the button path for the rest of
                        // this window's life.
                        AuditCheckData.IsCheck = 0;
                        IsChecked = true;//修改成稽核后影响收入审核下面积分审核稽核数值
                        btn_Difference.Visibility = Visibility.Collapsed;
                        txt_Message.Text = "【上下键】查看信息；【确认键】打印稽核单据";
                        new MessageWarningMain(false, "稽核流水补录成功。") { Owner = this }.ShowDialog();
                        // Reloads the list so the new sale appears. The reload is skipped if a
                        // load thread is still running.
                        if (AuditCheckThread == null || !AuditCheckThread.IsAlive)
                        {
                            AuditCheckThread = new Thread(() =>
                           {
                               LoadData(LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                                   acm_AuditCheckModel);
                           })
                            { IsBackground = true };
                            AuditCheckThread.Start();
                        }
                    }
                    else
                    {
                        new MessageWarningMain(false, "稽核流水补录失败，请重试!") { Owner = this }.ShowDialog();
                    }
                }
            }
        }
        #endregion

        #region 菜单选项
        /// <summary>
        /// 菜单按钮
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the button's XAML Name, so renaming a button in markup breaks this
            // switch silently.
            switch (((Button)sender).Name)
            {
                case "btn_Print"://打印
                    if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
                    {
                        LocalConfig.Thread_TicketPrint = new Thread(() => WorkUtils.ReportFrom.ReportPrint.PrintAudit(this.AuditCheckData.AuditCode, false)) { IsBackground = true };
                        LocalConfig.Thread_TicketPrint.Start();
                    }
                    break;
                // Uses the same guards as F5: no load in progress, and IsCheck still 1.
                case "btn_Difference"://补录
                    if (Grid_Load.Visibility != Visibility.Visible)
                    {
                        if (AuditCheckData.IsCheck == 1)
                        {
                            CreateAuditCheckSell(AuditCheckData);
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
