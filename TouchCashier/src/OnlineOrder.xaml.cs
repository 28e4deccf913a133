/*
 * Handles pending online orders. Refresh syncs order states with the server and then lists orders
 * in the Confirm state from BeginDate on. Accept passes the listed time range to
 * OrderOnline.OnlineOrderCheck, then for each listed order that now has a sales record it prints a
 * ticket and, when the kitchen printer answers a ping, a kitchen slip. Both actions run on
 * background threads and post results back through ShowOrders, and SetWorking disables the buttons
 * in between.
 */
using System;
using System.Data;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Sales;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier
{
    /// <summary>
    /// 线上订单：云端下发到T_SaleBill/T_SaleDetail的待处理订单，接单后生成销售流水并打印
    /// </summary>
    public partial class OnlineOrder : Window
    {
        /// <summary>
        /// 订单查询起始时间：上次日结时间，未取到时为昨日零点（同OrderOnline.GetSaleBillCount）
        /// </summary>
        private DateTime BeginDate => LocalConfig.Date_LastEndAccount == DateTime.MinValue ? DateTime.Today.AddDays(-1) : LocalConfig.Date_LastEndAccount;

        public OnlineOrder()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshButton_Click(btn_refresh, null);
        }

        /// <summary>
        /// 快捷键：Esc返回，F5刷新，Enter接单，屏蔽Alt+F4
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    CloseButton_Click(btn_return, null);
                    break;
                case Key.F5:
                    RefreshButton_Click(btn_refresh, null);
                    break;
                // Enter is marked handled so the key press goes no further after accepting.
                case Key.Return:
                    AcceptButton_Click(btn_accept, null);
                    e.Handled = true;
                    break;
            }
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 同步服务端订单状态后查询待处理订单
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Keyboard shortcuts call this directly, so the IsEnabled check stops a refresh while
            // other work is running.
            if (!btn_refresh.IsEnabled) return;
            SetWorking(true, "正在查询线上订单，请稍候...");
            new Thread(() =>
            {
                // The server state sync finishes before the local query, so the list reflects it.
                OrderOnline.OrderBillStateUpdate(LocalConfig.ServerIp, LocalConfig.ServicePort,
                    LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.ProvinceCode);
                DataTable orders = QueryOrders();
                Dispatcher.BeginInvoke(new Action(() => ShowOrders(orders, "")));
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 全部接单：列表中的订单生成销售流水并通知服务端，然后打印小票和制作单
        /// </summary>
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            // The pattern match both guards against an unbound grid and gives access to the rows;
            // an empty list does nothing.
            if (!btn_accept.IsEnabled || !(Grid_Order.ItemsSource is DataView view) || view.Count == 0) return;
            DataTable orders = view.Table;
            // 截止到列表中最后一笔订单，刷新后新到的订单不在本次处理之列
            DateTime endDate = (DateTime)orders.Compute("Max(ORDER_DATE)", "");
            SetWorking(true, "正在接单，请稍候...");
            pbAccept.Value = 0;
            pbAccept.Visibility = Visibility.Visible;
            new Thread(() =>
            {
                int acceptCount = 0;
                try
                {
                    OrderOnline.OnlineOrderCheck(LocalConfig.ServerIp, LocalConfig.ServicePort, LocalConfig.Code_ServerPart,
                        LocalConfig.Code_Shop, LocalConfig.Code_Machine, LocalConfig.ProvinceCode, BeginDate, endDate,
                        percent => Dispatcher.BeginInvoke(new Action(() => pbAccept.Value = percent)));
                    // Only orders that now have a T_YsSellMaster row whose Merchant_Order matches
                    // SALEBILL_CODE are counted and printed; for example, with 5 orders listed and
                    // 3 matched, the message reads 3.
                    foreach (DataRow row in orders.Rows)
                    {
                        DataTable sale = SyBaseHelper.QueryOdbc("Select SellMaster_Code From T_YsSellMaster Where Merchant_Order = ?",
                            row["SALEBILL_CODE"].ToString()).Tables[0];
                        if (sale.Rows.Count == 0) continue;
                        acceptCount++;
                        ReportPrint.PrintTicke(sale.Rows[0]["SellMaster_Code"].ToString(), 1, false, row, true);
                        try
                        {
                            // Pings the kitchen printer with a 120 ms timeout; the slip goes to
                            // port 9100 only when the ping succeeds. Errors here skip only this
                            // order's slip.
                            if (new Ping().Send(LocalConfig.KitchenPrintIP, 120).Status == IPStatus.Success)
                            {
                                KitchenDeviceHelper.SendKitchenPrinter(LocalConfig.KitchenPrintIP, 9100, 1,
                                    KitchenDeviceHelper.OrderPrint(row, OrderOnline.GetSaleDetail(row["SALEBILL_ID"].ToString())));
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteLogger("线上订单接单失败：" + ex.Message);
                }
                // The list is queried again even after a failure, so it shows what is still
                // pending.
                DataTable leftOrders = QueryOrders();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    pbAccept.Visibility = Visibility.Collapsed;
                    ShowOrders(leftOrders, $"已接单{acceptCount}笔。");
                }));
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 待处理(Confirm)订单
        /// </summary>
        private DataTable QueryOrders()
        {
            // The upper bound is one minute past now, so orders stamped up to a minute ahead are
            // still included.
            return OrderOnline.GetSaleBill(LocalConfig.Code_ServerPart, LocalConfig.Code_Shop,
                (int)EnumOrderState.Confirm, BeginDate, DateTime.Now.AddMinutes(1));
        }

        /// <summary>
        /// 显示订单列表并更新待处理订单数
        /// </summary>
        private void ShowOrders(DataTable orders, string message)
        {
            Grid_Order.ItemsSource = orders?.DefaultView;
            // A null result means the query failed: the grid is cleared and Count_OnlineOrder
            // keeps its last value.
            if (orders != null) LocalConfig.Count_OnlineOrder = orders.Rows.Count;
            SetWorking(false, orders == null ? "订单查询失败，请重试！" : orders.Rows.Count == 0 ? message + "暂无待处理的线上订单。" : message);
            // Selecting the first row raises SelectionChanged, which loads that order's details.
            if (Grid_Order.Items.Count > 0) Grid_Order.SelectedIndex = 0;
        }

        /// <summary>
        /// 选中订单显示明细和备注
        /// </summary>
        private void OrderGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRow row = (Grid_Order.SelectedItem as DataRowView)?.Row;
            // Detail rows are read on the UI thread each time the selection changes; an empty
            // selection clears the grid and the note.
            Grid_Detail.ItemsSource = row == null ? null : OrderOnline.GetSaleDetail(row["SALEBILL_ID"].ToString())?.DefaultView;
            TxtDesc.Text = row == null ? "" : "备注：" + row["SALEBILL_DESC"].ToString().Replace("<br/>", "\n");
        }

        /// <summary>
        /// Both buttons are switched together, and each handler checks IsEnabled, so shortcuts are
        /// blocked while work runs.
        /// </summary>
        private void SetWorking(bool isWorking, string message)
        {
            btn_refresh.IsEnabled = !isWorking;
            btn_accept.IsEnabled = !isWorking;
            TxtMessage.Text = message;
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
