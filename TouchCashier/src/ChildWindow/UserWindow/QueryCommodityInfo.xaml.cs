/*
 * Looks up commodities for the current shop and shows them in a grid, optionally filtered by an
 * exact barcode typed or scanned into tbInput. Loading the window, pressing Return in the box and
 * clicking the query button all call LoadCommodity, then refocus and select the input so the next
 * entry replaces it. An empty box lists all valid commodities.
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
    /// QueryCommodityInfo.xaml 的交互逻辑
    /// </summary>
    public partial class QueryCommodityInfo : Window
    {
        public QueryCommodityInfo()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus and select-all come before the first load so a scan can be entered straight
            // away.
            this.tbInput.Focus();
            this.tbInput.SelectAll();

            this.LoadCommodity();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            { this.Close(); }
            // Alt+F4 is swallowed, leaving Escape and the close button as the ways out.
            if (e.SystemKey == Key.F4)
            { e.Handled = true; }
        }

        private void InputTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.LoadCommodity();
                ((TextBox)sender).Focus();
                ((TextBox)sender).SelectAll();
            }
        }

        private void QueryButton_Click(object sender, RoutedEventArgs e)
        {
            this.LoadCommodity();
            this.tbInput.Focus();
            this.tbInput.SelectAll();
        }

        /// <summary>
        /// 加载商品的信息
        /// </summary>
        private void LoadCommodity()
        {
            // Empty or whitespace-only input adds no filter, so every valid commodity of the
            // serverpart and shop is returned; otherwise quotes are doubled and an exact barcode
            // match is required.
            string BarCode = this.tbInput.Text;

            // The left join keeps commodities that have no user-defined type, whose type name then
            // comes back null; IsNull supplies MeteringMethod 1 and type ID 0 when missing, and
            // the name and code are repeated under the CommodityMulti aliases.
            string Sql = string.Format(@"Select 
                    A.Commodity_Barcode,A.Commodity_Code,A.Commodity_Type,A.Commodity_Symbol,
                    A.Commodity_Name,A.Commodity_RetailPrice,A.Commodity_MemberPrice,
                    A.Commodity_Unit,A.Commodity_Rule,IsNull(A.MeteringMethod,1) As MeteringMethod,
                    A.Commodity_Name As CommodityMulti_Name,A.Commodity_Code As CommodityMulti_Code,
                    Convert(Int,IsNull(A.UserDefinedType_ID,0)) As UserDefinedType_ID,
                    B.UserDefinedType_Name,A.Commodity_Hotkey
                From T_CommodityEx A Left Join T_UserDefinedType B 
                    On A.UserDefinedType_ID = B.UserDefinedType_ID 
                Where A.IsValid = 1 And A.ServerpartCode = '{0}' And 
                    A.ServerpartShop_ID = {1} 
                    {2}
                Order By Commodity_Barcode Asc",
                                LocalConfig.Code_ServerPart, LocalConfig.ShopInfo.ServerpartShop_ID,
                                    string.IsNullOrWhiteSpace(BarCode) ? "" : " And Commodity_Barcode = '" + BarCode.Replace("'", "''") + "'");
            DataTable CommodityInfo = PublicStore.SyBaseHelper.QueryOdbc(Sql).Tables[0];

            // Columns are not generated, so only columns declared in XAML appear, and their
            // bindings must use the aliases above.
            this.gridCommodity.AutoGenerateColumns = false;
            this.gridCommodity.SelectionMode = DataGridSelectionMode.Single;
            // Each call replaces the grid's source with a fresh result, dropping the previous
            // selection.
            this.gridCommodity.ItemsSource = CommodityInfo.DefaultView;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
