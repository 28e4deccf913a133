/*
 * Touch-screen sales window: category buttons add commodities to SaleTable, the grid lines can be
 * edited or deleted, and the pay button runs the payment dialog, saves the sale, prints the ticket
 * and clears the table. Base data is loaded into LocalConfig when the window loads, and a
 * dispatcher timer runs recurring POS jobs on the UI thread, scheduled by time stamps kept in
 * LocalConfig. Keyboard shortcuts call the same click handlers with null event args. Closing the
 * window resets autologon and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TouchCashier.ChildWindow.Payment;
using TouchCashier.Common;
using TouchCashier.Model;
using TouchCashier.PosUserControl;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.Promotion;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Sales;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier
{
    /// <summary>
    /// 商品销售独立窗口(触屏模式)
    /// </summary>
    public partial class CommoditySaleOther : Window
    {
        /// <summary>
        /// Drives PosTaskTimer_Tick; stopped in Window_Closing.
        /// </summary>
        private DispatcherTimer Timer_PosTask { get; set; } //系统定时任务
        /// <summary>
        /// 销售商品表
        /// </summary>
        private DataTable SaleTable { get; } = SalesCommodity.GetCommodityTableStructure();

        public CommoditySaleOther()
        {
            InitializeComponent();
            TxtSellWorkName.Text = LocalConfig.CashWorkerInfo.SellWorkerName + "[" + LocalConfig.Code_SellWorker + "]";
            TxtTitle.Text = LocalConfig.ShopInfo.ShopName;
            Title = LocalConfig.Name_SoftWare;
            Grid_CommoditySale.ItemsSource = SaleTable.DefaultView;
            // A 0.9 second interval lets the clock text update about every second and the
            // even-second check run about every two seconds, occasionally twice in the same
            // second.
            Timer_PosTask = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.9) };
            Timer_PosTask.Tick += PosTaskTimer_Tick;
            Timer_PosTask.Start();
        }

        /// <summary>
        /// 加载销售基础数据和商品类别
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the state feedback connection only when it isn't already running.
            if (!LocalConfig.StateFeedback.RunState) LocalConfig.StateFeedback.Start();//启动长链接
            // autologon is 1 while this window is open; Window_Closing sets it back to 0.
            LocalConfig.UpdateLocalConfig("autologon", "1");
            string message = "【触屏版】系统登录成功，开始加载商品销售基础数据\r\n";
            // Promotions, materials, categories and commodities are cached in LocalConfig; the
            // category and commodity loaders append notes to message, which is logged once.
            LocalConfig.List_SalesPromote = PromotionSaleHelper.SalesPromotionRead();
            LocalConfig.List_Material = SalesBaseData.GetMaterialList();
            LocalConfig.List_UserDefinedType = SalesBaseData.GetUserDefinedType(ref message);
            LocalConfig.List_Commodity = SalesBaseData.GetCommodity(ref message);
            LoggerHelper.WriteLogger(message);
            LocalConfig.Count_OnlineOrder = OrderOnline.GetSaleBillCount();
            // “全部”放在首位，未归类的商品也能选到
            List<CategoryModel> types = new List<CategoryModel> { new CategoryModel { CategoryName = "全部", CategoryID = -1 } };
            // The "全部" entry with id -1 comes first, so index 0 shows every valid commodity.
            types.AddRange(LocalConfig.List_UserDefinedType);
            lbType.ItemsSource = types;
            // Selecting index 0 raises SelectionChanged, which builds the first set of commodity
            // buttons.
            lbType.SelectedIndex = 0;
        }

        /// <summary>
        /// 系统定时任务（同键盘版）
        /// </summary>
        private void PosTaskTimer_Tick(object sender, EventArgs e)
        {
            txtTime.Text = LocalConfig.Date_LocalDateTime.ToString("HH:mm:ss\nyyyy/MM/dd");
            // Marks a transaction in progress whenever the sale table has rows.
            LocalConfig.IsTransaction = SaleTable.Rows.Count > 0;
            if (DateTime.Now.Second % 2 == 0)
            {
                // On even seconds only, restarts the cloud socket client if it stopped and checks
                // online orders.
                if (!LocalConfig.CloudSuperSocketClient.ClientRuning) LocalConfig.CloudSuperSocketClient.Start();
                SalesMessage.CheckOnlineOrder(tbPromotion);
            }
            if (DateTime.Now > LocalConfig.Date_OneMinutesTask)
            {
                // The next run is scheduled from now, not from the previous due time, so a late
                // tick causes no catch-up runs.
                LocalConfig.Date_OneMinutesTask = DateTime.Now.AddMinutes(1);
                SalesMessage.CheckDayEndaccount(this);
            }
            if (DateTime.Now > LocalConfig.Date_TenMinutesTask)
            {
                LocalConfig.Date_TenMinutesTask = DateTime.Now.AddMinutes(10);
                CheckTimeAuto.TenMinTick();
                SalesMessage.CheckIntelligentAudit(this);
            }
            if (DateTime.Now > LocalConfig.Date_HalfHourTask)
            {
                // This "half hour" job repeats every CheckTimeAutoTick minutes.
                LocalConfig.Date_HalfHourTask = DateTime.Now.AddMinutes(LocalConfig.CheckTimeAutoTick);
                SalesMessage.PosSoftUpdate(this);
                CheckTimeAuto.HalfHourTick();
            }
        }

        /// <summary>
        /// 快捷键：+结算，F2数量，Del删除，F7在线订单，Ctrl+Q切换键盘版，屏蔽Alt+F4
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The else-if chain handles one shortcut per key press; Alt+F4 is blocked separately
            // below.
            if (e.Key == Key.Add) PayButton_Click(btn_payment, null);
            else if (e.Key == Key.F2) CountButton_Click(btn_count, null);
            else if (e.Key == Key.Delete) DeleteRowButton_Click(btn_delete, null);
            else if (e.Key == Key.F7) OnlineOrderButton_Click(btn_order, null);
            else if (e.Key == Key.Q && Keyboard.Modifiers == ModifierKeys.Control) VersionSwitchButton_Click(btn_switch, null);
            if (e.SystemKey == Key.F4) e.Handled = true;
        }

        /// <summary>
        /// 按类别显示商品，同一多规格编码的商品合为一个按钮
        /// </summary>
        private void TypeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Anything other than a CategoryModel, including no selection, leaves the buttons as
            // they are.
            if (!(lbType.SelectedItem is CategoryModel type)) return;
            wpCommodity.Children.Clear();
            // Valid commodities of the chosen category, or all of them for id -1, are grouped by
            // MultiCode with one button per group; e.g. three sizes sharing a MultiCode give one
            // button that opens a three-way choice.
            foreach (var group in LocalConfig.List_Commodity.Where(p => p.IsValid == 1 &&
                (type.CategoryID == -1 || p.UserDefinedType_ID == type.CategoryID)).GroupBy(p => p.MultiCode))
            {
                CommodityButton button = new CommodityButton(group.ToList()) { Width = 160, Height = 100 };
                button.Click += CommodityButton_Click;
                wpCommodity.Children.Add(button);
            }
        }

        /// <summary>
        /// 单规格直接录入，多规格弹出规格选择
        /// </summary>
        private void CommodityButton_Click(List<CommodityModel> commodityModels)
        {
            // A single-item group skips the choice panel.
            if (commodityModels.Count == 1)
            {
                AddCommodity(commodityModels[0]);
                return;
            }
            wpMulti.Children.Clear();
            foreach (CommodityModel model in commodityModels)
            {
                MultiButton button = new MultiButton(model) { Width = 140, Height = 80 };
                // Each choice adds its own commodity; AddCommodity also hides the panel.
                button.OptionalCallBackClick += AddCommodity;
                wpMulti.Children.Add(button);
            }
            borMulti.Visibility = Visibility.Visible;
        }

        private void MultiBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press on the choice border closes it without adding anything.
            borMulti.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 录入商品
        /// </summary>
        private void AddCommodity(CommodityModel commodityModel)
        {
            borMulti.Visibility = Visibility.Collapsed;
            // Set at once rather than waiting for the next timer tick.
            LocalConfig.IsTransaction = true;
            // TouchInputSale returns the row that holds the commodity; its promotion columns
            // decide whether the hint below is shown.
            DataRow row = SalesCommodity.TouchInputSale(commodityModel, SaleTable, LocalConfig.IsOverlayCommodity, 1, false, true);
            if (!string.IsNullOrWhiteSpace(row["promotionname"].ToString()) && !string.IsNullOrWhiteSpace(row["promotionexplain"].ToString()))
            {
                SalesMessage.ShowMessage(tbPromotion, "促销“" + row["promotionname"] + "”提示：\r\n" + row["commodity_name"] + row["promotionexplain"], true, 5);
            }
            Grid_CommoditySale.SelectedIndex = Grid_CommoditySale.Items.Count - 1;
            Grid_CommoditySale.ScrollIntoView(Grid_CommoditySale.SelectedItem);
            RefreshTotal();
        }

        /// <summary>
        /// 修改选中商品数量（改价、打折在数量窗口内授权操作）
        /// </summary>
        private void CountButton_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected line with a nonzero count.
            if (!(Grid_CommoditySale.SelectedItem is DataRowView view) || (decimal)view.Row["count"] == 0) return;
            // Any nonzero authority result requires an authorization dialog; cancelling it leaves
            // the line unchanged.
            if (LocalConfig.SellWorkerAuthority(AuthorityType.改数量, LocalConfig.CashWorkerInfo.ProwerRight) != 0)
            {
                var power = new CommodityPower(AuthorityType.改数量) { Owner = this };
                power.ShowDialog();
                if (power.DialogResult != true)
                {
                    SalesMessage.ShowMessage(tbMessage, "抱歉,你没有修改数量权限!");
                    return;
                }
            }
            DataRow row = view.Row;
            decimal oldPrice = (decimal)row["actualprice"];
            // The last argument is true only when meteringmethod is a decimal 0.
            var detailed = new CommodityChoseDetailed(row["commodity_name"].ToString(), "数量修改", oldPrice,
                row["count"].ToString(), row["meteringmethod"] is decimal method && method == 0) { Owner = this };
            detailed.ShowDialog();
            if (detailed.DialogResult != true) return;
            SalesCommodity.ChangeData(detailed.Count, detailed.RetailPrice, row, SaleTable);
            // A changed unit price is recorded as a price revision for auditing.
            if (oldPrice != detailed.RetailPrice) AuditAbnormalHelper.RevisionPrice(DateTime.Now);
            RefreshTotal();
        }

        /// <summary>
        /// 删除选中商品（行清权限，记录异常）
        /// </summary>
        private void DeleteRowButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(Grid_CommoditySale.SelectedItem is DataRowView view)) return;
            // Unlike the quantity check, only a result of -1 requires authorization here.
            if (LocalConfig.SellWorkerAuthority(AuthorityType.行清, LocalConfig.CashWorkerInfo.ProwerRight) == -1)
            {
                var power = new CommodityPower(AuthorityType.行清) { Owner = this };
                power.ShowDialog();
                if (power.DialogResult != true)
                {
                    SalesMessage.ShowMessage(tbMessage, "您没有单行清除权限，请联系管理员!");
                    return;
                }
            }
            DataRow row = view.Row;
            // When ProductAdditionTime is set and more than 5 minutes old, IsProductOutTime is
            // raised.
            if (PosControl.ProductAdditionTime != DateTime.MinValue && PosControl.ProductAdditionTime.AddMinutes(5) < DateTime.Now)
            {
                PosControl.IsProductOutTime = true;
            }
            // The abnormal record is built and written from the row before TableRemove takes it
            // out of the table.
            AbnormalCommodityModel abnormal = new AbnormalCommodityModel
            {
                CommodityCode = row["commodity_code"].ToString(),
                CommodityBarCode = row["commodity_barcode"].ToString(),
                CommodityName = row["commodity_name"].ToString(),
                CommodityCount = Convert.ToDecimal(row["count"]),
                CommodityPrice = Convert.ToDecimal(row["commodity_retailprice"]),
                DiscountPrice = Convert.ToDecimal(row["discount_rate"]),
                TotalAmount = Convert.ToDecimal(row["price"]),
                SerialRowNum = 1,
                OperateTime = DateTime.Now
            };
            AuditAbnormalHelper.ProdectDeleteRow(abnormal);
            AuditAbnormalHelper.AbnormalSale(abnormal.OperateTime, abnormal.CommodityCount, abnormal.TotalAmount);
            SalesCommodity.TableRemove(row, SaleTable);
            RefreshTotal();
        }

        /// <summary>
        /// 结算：支付窗口收款后保存流水并打印小票（同键盘版）
        /// </summary>
        private void PayButton_Click(object sender, RoutedEventArgs e)
        {
            if (SaleTable.Rows.Count == 0)
            {
                SalesMessage.ShowMessage(tbMessage, "请先添加交易信息!");
                return;
            }
            decimal totalAmount = (decimal)SaleTable.Compute("Sum(price)", "");
            var payment = new NewPaymentWindow(totalAmount, SaleTable, null) { Owner = this };
            payment.ShowDialog();
            if (payment.DialogResult != true)
            {
                SalesMessage.ShowMessage(tbMessage, "已取消本次支付!");
                return;
            }
            PayAmountModel detail = payment.PaymentDetail;
            // A positive SmallChange is added as a coupon line under CouponName, which changes the
            // price sum computed below.
            if (detail.SmallChange > 0)
            {
                SalesCommodity.CouponAdd(SaleTable, detail.SmallChange, detail.CouponName);
            }
            // If OwnerUnit_ID doesn't parse, ownerUnit keeps the enum's default value.
            Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName ownerUnit);
            // 内部券：订单金额与内部券金额的差额记为优惠
            if ((ownerUnit == OwnerUnitName.melvitor || LocalConfig.Code_ServerPart == "348888") && detail.CouponType == PaymentType.CouponInternal)
            {
                // Adds the gap as a discount line, e.g. a 30.00 order paid with a 25.00 internal
                // coupon adds 5.00.
                SalesCommodity.CouponAdd(SaleTable, totalAmount - detail.InternalAmount);
            }
            // A mobile payment's date, when set, also dates the sale and its master code.
            DateTime payDate = payment.MobilePayDate != DateTime.MinValue ? payment.MobilePayDate : DateTime.Now;
            // Recomputed because the coupon lines above may have changed the price sum.
            decimal payAmount = (decimal)SaleTable.Compute("Sum(price)", "");
            // Invariant culture keeps the code's digits fixed whatever the system locale.
            string sellMasterCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') +
                payDate.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            detail.SellMasterCode = sellMasterCode;
            // Any line with a promotionid marks the whole sale as a promotion sale.
            if (SaleTable.Select("promotionid is not null").Length != 0)
            {
                detail.SellMasterType = SellMasterType.促销活动;
            }
            // If saving fails the table is kept so the sale stays on screen, and the mobile-pay
            // and coupon records below are left as they are.
            if (!PayFlowHelper.GetCashierData(SaleTable, LocalConfig.GetTicketCode(), payAmount, detail, payDate,
                (decimal)SaleTable.Compute("Sum(discount_rate)", ""), (decimal)SaleTable.Compute("Sum(count)", ""),
                sellMasterCode, payDate, payment.ResultTradeNo, ""))
            {
                SalesMessage.ShowMessage(tbMessage, "流水插入失败,交易取消!");
                return;
            }
            if (!string.IsNullOrWhiteSpace(payment.MobilePayCode))
            {
                // Manual confirmation is stored as state 0 and other successes as 1; an empty
                // ResultCode becomes -1, and the pending mobile-pay sales lines are then deleted.
                PayMobileHelper.UpdateMobilePay(payment.MobilePayCode, payment.MobilePayState == PayState.人工确认 ? 0 : 1,
                    string.IsNullOrWhiteSpace(payment.ResultCode) ? -1 : int.Parse(payment.ResultCode),
                    payment.ResultTradeNo, payment.ResultTradeNum, payment.ResultDesc);
                PayMobileHelper.DeleteMobilePaySell(payment.MobilePayCode);
            }
            if (payment.CouponResultobject != null && !string.IsNullOrWhiteSpace(payment.CouponOrderCode) && payment.CouponResultobject.ConsumptionRecordId != 0)
            {
                // Only a coupon payment with an order code and a nonzero consumption record id is
                // recorded.
                PayMemberHelper.CreateOrUpdateCouponRecord(payment.CouponOrderCode, payment.CouponResultobject.ConsumptionRecordId, 1, 1010, payment.CouponResultobject);
            }
            // A print thread starts only when none is alive; otherwise no ticket print is started
            // for this sale.
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive)
            {
                LocalConfig.Thread_TicketPrint = new Thread(() => ReportPrint.PrintTicke(sellMasterCode)) { IsBackground = true };
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.Start();
            }
            AuditAbnormalHelper.OutTimeSale(payDate, sellMasterCode);
            SaleTable.Clear();
            RefreshTotal();
            // Amount received is the sale amount plus change, e.g. 28.50 with 1.50 change shows
            // 30.00.
            SalesMessage.ShowMessage(tbMessage, "实收:" + (payAmount + detail.ChangePrice).ToString("F2") +
                "\n找零:" + detail.ChangePrice.ToString("F2") + "\n结算成功!");
        }

        /// <summary>
        /// 在线订单
        /// </summary>
        private void OnlineOrderButton_Click(object sender, RoutedEventArgs e)
        {
            if (LocalConfig.IsOnlineOrder)
            {
                new OnlineOrder { Owner = this }.ShowDialog();
            }
            else
            {
                SalesMessage.ShowMessage(tbMessage, "当前门店未开通在线下单功能\n请联系系统管理员");
            }
        }

        /// <summary>
        /// 切换为键盘版
        /// </summary>
        private void VersionSwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // Switching is refused while any line is in the table.
            if (SaleTable.Rows.Count != 0)
            {
                SalesMessage.ShowMessage(tbMessage, "正在交易，无法切换系统版本！");
                return;
            }
            var versionSwitch = new VersionSwitch { Owner = this };
            versionSwitch.ShowDialog();
            // Only a confirmed choice of "Cashier" opens the keyboard window and closes this one.
            if (versionSwitch.DialogResult == true && versionSwitch.Version == "Cashier")
            {
                new CommoditySaleCashier().Show();
                Close();
            }
        }

        /// <summary>
        /// 刷新数量、金额合计
        /// </summary>
        private void RefreshTotal()
        {
            // On an empty table Compute yields DBNull, whose text fails TryParse and leaves 0.
            decimal.TryParse(SaleTable.Compute("Sum(count)", "").ToString(), out decimal count);
            decimal.TryParse(SaleTable.Compute("Sum(price)", "").ToString(), out decimal amount);
            commoditycount.Text = count.ToString("F2");
            PriceCount.Text = amount.ToString("F2");
        }

        /// <summary>
        /// 触摸滚动到边界时不拖动窗口
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the boundary feedback that would move the window.
            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including the switch to the keyboard window, so autologon
            // returns to 0 and the timer stops.
            LocalConfig.UpdateLocalConfig("autologon", "0");
            Timer_PosTask.Stop();
        }
    }
}
