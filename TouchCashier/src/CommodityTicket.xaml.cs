/*
 * Lists the receipts that this till's current worker made since the open shift began, shows the
 * lines of the selected receipt and reprints it. Window_Loaded fills GridTicket, either from the
 * database or with one made-up row in practice mode, and then selects the first entry.
 * WrapPanel_PreviewMouseDown is shared by mouse clicks, the arrow keys and loading. It colours the
 * chosen entry, stores its row in DataRow and loads that receipt's lines. ReprintButton_Click
 * reads DataRow, applies the interval and overdue rules, then prints through RePrint or the
 * practice printer and records the reprint time in LocalConfig.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// 小票重打印
    /// </summary>
    public partial class CommodityTicket : Window
    {
        /// <summary>
        /// 当前列的数据
        /// </summary>
        private DataRow DataRow { get; set; }

        public string AuthUser { get; set; }

        public CommodityTicket()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, as in
            // O'Brien becoming O''Brien; every value this class puts into its queries goes through
            // here.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region 加载当前交易的交易单
            if (LocalConfig.IsPracticeMode)
            {
                // Practice mode builds a one-row table in memory with only code, number and date
                // columns. The practice print path reads only the date, so no count or amount
                // columns are needed.
                DataTable dtbTrillig = new DataTable();
                dtbTrillig.Columns.Add("TICKET_CODE", typeof(string));
                dtbTrillig.Columns.Add("SELLMASTER_CODE", typeof(string));
                dtbTrillig.Columns.Add("SELLMASTER_DATE", typeof(DateTime));
                DataRow dr = dtbTrillig.NewRow();
                dr["TICKET_CODE"] = "00001";
                dr["SELLMASTER_CODE"] = LocalConfig.CreateUniqueCode();
                dr["SELLMASTER_DATE"] = DateTime.Now;
                GridTicket.Items.Add(new CommodityTicketColums(dr) { Width = 265, Height = 100, Margin = new Thickness(0, 0, 0, 0) });
            }
            else
            {
                try
                {
                    //接班登录时间
                    DataTable dt = SyBaseHelper.QueryOdbc(
                    @"SELECT STARTDATE FROM T_PERSONSELL_NEW 
                        WHERE SERVERPARTCODE='" + SqlText(LocalConfig.Code_ServerPart) + @"' AND 
                            SHOPCODE='" + SqlText(LocalConfig.Code_Shop) + @"' AND 
                            MACHINECODE='" + SqlText(LocalConfig.Code_Machine) + @"' AND 
                            ENDDATE IS NULL").Tables[0];
                    // Only a shift record with no ENDDATE counts as open. When there is none, the
                    // list stays empty.
                    if (dt.Rows.Count > 0)
                    {
                        // SellMaster_Date is held as yyyyMMddHHmmss digits: characters 1 to 8 give
                        // the day, 9 to 10 the hour, 11 to 12 the minute and 13 to 14 the second,
                        // and they are rebuilt into a DateTime for display. The range filter
                        // compares the raw digits with the shift start and now in the same format,
                        // and the newest receipts come first.
                        string sql = @"Select Convert(DateTime,Left(A.SellMaster_Date, 8) + 
                                ' ' + SubString(A.SellMaster_Date, 9, 2) + ':' + SubString(A.SellMaster_Date, 11, 2) + 
                                ':' + SubString(A.SellMaster_Date, 13, 2)) As SellMaster_Date,A.SellMaster_Code,
                                A.Ticket_Code,A.SellMaster_Count,A.SellMaster_Amount From T_YsSellMaster A
                            Where A.ServerpartCode='" + SqlText(LocalConfig.Code_ServerPart) + @"' And 
                                ShopCode='" + SqlText(LocalConfig.Code_Shop) + @"' And 
                                MachineCode='" + SqlText(LocalConfig.Code_Machine) + @"' And 
                                Upper(SellWorker_Code) = Upper('" + SqlText(LocalConfig.Code_SellWorker) + @"') And 
                                A.SellMaster_Date >= " + ((DateTime)dt.Rows[0]["StartDate"]).ToString("yyyyMMddHHmmss") + @" And 
                                A.SellMaster_Date <= " + DateTime.Now.ToString("yyyyMMddHHmmss") + @"
                            Order By A.SellMaster_Date Desc";
                        DataTable table = SyBaseHelper.QueryOdbc(sql).Tables[0];

                        #region 加载小票
                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            GridTicket.Items.Add(new CommodityTicketColums(table.Rows[i]) { Width = 265, Height = 100, Margin = new Thickness(0, 0, 0, 0) });
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // A failed load is only logged, so the window opens with an empty or partial
                    // list.
                    LoggerHelper.WriteLogger("工班交易流水加载失败。原因：" + ex.Message);
                }
            }
            #endregion

            // Passing the item itself, rather than a ListBoxItem, makes the handler highlight it
            // and load its lines. GridTicket.SelectedIndex is left at -1 here.
            if (GridTicket.Items.Count > 0)
            {
                this.WrapPanel_PreviewMouseDown(GridTicket.Items[0], null);
            }
        }

        /// <summary>
        /// 窗体键盘事件
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        Close();
                        break;
                    }
                case Key.Down:
                    {
                        // From SelectedIndex -1 after loading, the first Down press selects index
                        // 0, which is already highlighted. Each later press moves one entry and
                        // re-runs the highlight and detail load.
                        if (GridTicket.SelectedIndex + 1 < GridTicket.Items.Count)
                        {
                            GridTicket.SelectedItem = GridTicket.Items[GridTicket.SelectedIndex + 1];
                            GridTicket.ScrollIntoView(GridTicket.Items[GridTicket.SelectedIndex]);
                            CommodityTicketColums item = GridTicket.SelectedItem as CommodityTicketColums;
                            this.WrapPanel_PreviewMouseDown(item, null);
                        }
                        break;
                    }
                case Key.Up:
                    {
                        // Up stops at index 0. With nothing selected (-1), it does nothing.
                        if (GridTicket.SelectedIndex > 0)
                        {
                            GridTicket.SelectedItem = GridTicket.Items[GridTicket.SelectedIndex - 1];
                            GridTicket.ScrollIntoView(GridTicket.Items[GridTicket.SelectedIndex]);
                            CommodityTicketColums item = GridTicket.SelectedItem as CommodityTicketColums;
                            this.WrapPanel_PreviewMouseDown(item, null);
                        }
                        break;
                    }
                case Key.Enter:
                    {
                        // Enter reprints whatever DataRow holds, the same as pressing the button.
                        ReprintButton_Click(null, null);
                        break;
                    }
            }

            // SystemKey reports F4 while Alt is held, so marking it handled keeps Alt+F4 from
            // closing the window.
            if (e.SystemKey == Key.F4)
                e.Handled = true;
        }

        /// <summary>
        /// 重打小票按钮事件
        /// </summary>
        private void ReprintButton_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while dialogs and printing run, and every exit path below
            // turns it back on.
            btn_sure.IsEnabled = false;
            DataRow sellMasterRow = DataRow;
            if (sellMasterRow == null)
            {
                btn_sure.IsEnabled = true;
                return;
            }
            // If the date cannot be parsed, dtSellMasterDate stays DateTime.MinValue. That counts
            // as older than both the 10 and 30 minute limits, so the receipt is treated as
            // overdue.
            DateTime.TryParse(sellMasterRow["sellmaster_date"].ToString(), out DateTime dtSellMasterDate);

            Enumeration.AbnormalType abnormalType = Enumeration.AbnormalType.小票重打;

            DateTime rePrintTime = LocalConfig.Date_RePrintTime;
            double rePrintTimeBetween = 5;
            // A reprint is refused when the last reprint was under 5 minutes ago and the receipt
            // is older than 10 minutes; receipts under 10 minutes old skip this wait. Example:
            // last reprint at 10:00, now 10:02, receipt from 9:40. Then 10:05 > 10:02 and 9:50 <
            // 10:02, so it is blocked, with about 3 minutes left.
            if (LocalConfig.Date_RePrintTime.AddMinutes(rePrintTimeBetween) > DateTime.Now && dtSellMasterDate.AddMinutes(10) < DateTime.Now)
            {
                btn_sure.IsEnabled = true;
                TimeSpan ti = LocalConfig.Date_RePrintTime.AddMinutes(rePrintTimeBetween) - DateTime.Now;
                // Rounding up shows, for example, 2.1 remaining minutes as 3.
                MessageWarningMain message = new MessageWarningMain(false, "小票重打印间隔时间未到，还需等待" + Math.Ceiling(ti.TotalMinutes).ToString("F0") + "分钟")
                {
                    Owner = this
                };
                message.ShowDialog();
                return;
            }
            // Receipts older than 30 minutes need a successful authority dialog, and they are then
            // audited as an overdue reprint instead of a normal one.
            if (dtSellMasterDate.AddMinutes(30) < DateTime.Now)
            {
                CommodityPower cp = new CommodityPower(Enumeration.AuthorityType.超时小票重打) { Owner = this };
                cp.ShowDialog();
                if (cp.DialogResult != true)
                {
                    btn_sure.IsEnabled = true;
                    return;
                }
                abnormalType = Enumeration.AbnormalType.超时重打小票;
            }

            if (LocalConfig.IsPracticeMode)
            {
                ReportPrint.PrintPracticeRePrintTicket(dtSellMasterDate);
            }
            else
            {
                if (!RePrint(abnormalType, sellMasterRow))
                {
                    btn_sure.IsEnabled = true;
                    MessageWarningMain message = new MessageWarningMain(false, "小票重打印失败，请重试！") { Owner = this };
                    message.ShowDialog();
                    return;
                }
            }

            // The interval clock is reset only after a print succeeds, in practice mode or real
            // mode, so a failed or cancelled attempt does not start a new wait.
            LocalConfig.Date_RePrintTime = DateTime.Now;
            btn_sure.IsEnabled = true;
        }

        /// <summary>
        /// 重打印
        /// </summary>
        /// <param name="abnormalType">异常类型</param>
        /// <param name="sellMasterRow">行</param>
        private bool RePrint(Enumeration.AbnormalType abnormalType, DataRow sellMasterRow)
        {
            try
            {
                string sellmaster_code = sellMasterRow["SellMaster_Code"].ToString();
                string ticket_code = sellMasterRow["Ticket_Code"].ToString();
                // These casts need decimal column values. A DBNull or another type throws, which
                // is logged below and reported as a failed reprint.
                decimal sellmaster_count = (decimal)sellMasterRow["SellMaster_Count"];
                decimal sellmaster_amount = (decimal)sellMasterRow["SellMaster_Amount"];

                if (ReportPrint.PrintTicke(sellmaster_code, 1, true))
                {
                    // The audit record is written only when the receipt printed and
                    // LocalConfig.IsPrintTicket is set, and it is stamped with the current time.
                    if (LocalConfig.IsPrintTicket)
                    {
                        DateTime pt = DateTime.Now;
                        //写小票重打印记录
                        AuditAbnormalHelper.ReprintTicket(abnormalType, pt, sellmaster_code, ticket_code, sellmaster_count, sellmaster_amount);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("小票重打印失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 交易说明鼠标点击事件
        /// </summary>
        private void WrapPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is either a ListBoxItem from a click, whose DataContext holds the entry,
            // or the entry control itself when it comes from loading or the arrow keys.
            ListBoxItem item = sender as ListBoxItem;
            CommodityTicketColums ds;
            if (item != null)
            {
                ds = item.DataContext as CommodityTicketColums;
            }
            else
            {
                ds = sender as CommodityTicketColums;
            }

            #region 将所有的设置为灰色
            // Every entry is reset to the plain background first, so only the chosen one ends up
            // highlighted.
            for (int i = 0; i < GridTicket.Items.Count; i++)
            {
                CommodityTicketColums it = GridTicket.Items[i] as CommodityTicketColums;
                it.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e8e8e8"));
            }
            #endregion

            #region 变色
            if (ds != null)
            {
                ds.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1abf9a"));
                DataRow row = ds._DataRow;
                // This row is what ReprintButton_Click and RePrint will use.
                DataRow = row;
                string sql = "";
                // Only commodity_name comes from the table. Count, price, discount and amount come
                // back as a fixed masked text for each line.
                sql = @"Select commodity_name,'*****' As selldetails_count,'*****' As selldetails_price,
                        '*****' As selldetails_offprice,'*****' As selldetails_amount From T_YsSellDetails 
                        Where SellMaster_Code = '" + SqlText(row["sellmaster_code"]) + @"'";
                
                #endregion

                try
                {
                    DataTable dt = SyBaseHelper.QueryOdbc(sql).Tables[0];

                    // The detail grid is kept read-only in shape, with one row selectable, columns
                    // defined in markup and no blank entry row.
                    Grid_TicketDetail.CanUserAddRows = false;
                    Grid_TicketDetail.AutoGenerateColumns = false;
                    Grid_TicketDetail.SelectionMode = DataGridSelectionMode.Single;
                    Grid_TicketDetail.ItemsSource = dt.DefaultView;
                }
                catch(Exception ex)
                {
                    // On failure the previous rows stay in the grid, while DataRow already points
                    // at the new receipt.
                    LoggerHelper.WriteLogger("小票详情加载失败。原因：" + ex.Message);
                    MessageWarningMain message = new MessageWarningMain(false, "小票详情加载失败,请重试!") { Owner = this };
                    message.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 触摸屏上下滚动时不出现回弹效果
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from bouncing when a touch scroll hits
            // the end of the list.
            e.Handled = true;
        }

        #region 标题栏按钮事件
        /// <summary>
        /// 关闭
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
