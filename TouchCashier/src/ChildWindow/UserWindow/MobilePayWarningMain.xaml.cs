/*
 * Shows a confirmation for a mobile payment. The caller sets the pay time, amount and order code,
 * and on load the window lists that order's goods from T_SELLDATA_PAY beside the time and amount.
 * The answer comes back through DialogResult: true for Escape or btn_sure, false for Return and
 * the other buttons.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Data;
using System.Web;
using System.Web.Hosting;
using System.Management;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO.Ports;

using TouchCashier.WorkUtils;

using TouchCashier.WorkUtils.Other;
using System.Windows.Threading;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// MobilePayWarningMain.xaml 的交互逻辑
    /// </summary>
    public partial class MobilePayWarningMain : Window
    {
        /// <summary>
        /// Set by the caller before the window is shown; Window_Loaded reads these once, so later
        /// changes are not displayed.
        /// </summary>
        public DateTime MobilePayTime { get; set; }
        public decimal MobilePayAmount { get; set; }
        public string OrderCode { get; set; }
        public MobilePayWarningMain()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //交易商品信息
            string CommodityList = "";
            // Sums SELLCOUNT per commodity name for this order; a null OrderCode is queried as an
            // empty string, and single quotes are doubled so the value stays inside the SQL
            // literal.
            DataTable OrderInfo = PublicStore.SyBaseHelper.QueryOdbc(@"SELECT A.COMMODITY_NAME,SUM(A.SELLCOUNT) AS COUNT
                FROM T_SELLDATA_PAY A 
                WHERE A.ORDERCODE = '" + (OrderCode ?? "").Replace("'", "''") + @"'
                GROUP BY A.COMMODITY_NAME").Tables[0];
            if (OrderInfo != null)
            {
                for (int i = 0; i < OrderInfo.Rows.Count; i++)
                {
                    // Names longer than 7 characters are cut to their first 7 and followed by
                    // dots, then CreateSideLine receives the name, " * count", a space fill and
                    // width 24.
                    if (OrderInfo.Rows[i]["COMMODITY_NAME"].ToString().Length > 7)
                    {
                        CommodityList += WorkUtils.Print.PrintDeviceHelper.CreateSideLine(OrderInfo.Rows[i]["COMMODITY_NAME"].ToString().Substring(0, 7) + "......", " * " + OrderInfo.Rows[i]["COUNT"].ToString(), ' ', 24);
                    }
                    else
                    {
                        CommodityList += WorkUtils.Print.PrintDeviceHelper.CreateSideLine(OrderInfo.Rows[i]["COMMODITY_NAME"].ToString(), " * " + OrderInfo.Rows[i]["COUNT"].ToString(), ' ', 24);
                    }
                    // Items go two per row: after every second item a line break is added,
                    // otherwise full-width spaces separate it from the next, so three items give
                    // item1, gap, item2, newline, item3, gap.
                    if ((i + 1) % 2 == 0)
                    {
                        CommodityList += "\r\n";
                    }
                    else
                    {
                        CommodityList += "　　　　";
                    }
                }
            }
            this.tb_Commodity.Text = CommodityList;
            this.tb_PayTime.Text = this.MobilePayTime.ToString("yyyy/MM/dd HH:mm:ss");
            // The amount always shows two decimals, so 12.5 becomes ￥12.50.
            this.tb_PayAmount.Text = "￥" + this.MobilePayAmount.ToString("F2");
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        // Escape reports true and Return reports false, matching btn_sure and the
                        // other buttons respectively.
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                case Key.Return:
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                default:
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string name = btn.Name;
            switch (name)
            {
                case "btn_close":
                    {
                        // Only btn_sure reports true; btn_close, btn_cancel and btn_ok all report
                        // false.
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                case "btn_sure":
                    {
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                case "btn_cancel":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                case "btn_ok":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
