/*
 * Shows a sales report grouped by commodity type for one closing-account period of the current
 * service area, shop and machine. On load it fills the type list and the period lists from the
 * database, selects the newest period and runs the first query. Changing the period or the type
 * runs QueryCommodityTypeReport again, and that method rebinds Grid_Product to the result.
 * Printing sends the table currently bound to the grid, along with the selected period code, to
 * ReportPrint. Keyboard shortcuts mirror the buttons and move the grid selection.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils;
using System.Windows.Media;
using TouchCashier.WorkUtils.ReportFrom;

namespace TouchCashier
{
    public partial class CommodityTypeReport : Window
    {
        public CommodityTypeReport()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // Distinct valid types for this service area. A sentinel row "全部" goes in at index
                // 0 and is selected, and QueryCommodityTypeReport takes that value to mean no type
                // filter.
                string commodityType = @"Select Commodity_Type From T_Commodityex 
                    Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And IsValid = 1 
                    Group By Commodity_Type";
                DataTable commoditeTypeDataTable = SyBaseHelper.QueryOdbc(commodityType).Tables[0];

                DataRow dr = commoditeTypeDataTable.NewRow();
                dr["Commodity_Type"] = "全部";
                commoditeTypeDataTable.Rows.InsertAt(dr, 0);
                cb_name.ItemsSource = commoditeTypeDataTable.DefaultView;
                cb_name.DisplayMemberPath = "Commodity_Type";
                cb_name.SelectedValuePath = "Commodity_Type";
                cb_name.SelectedValue = "全部";

                // Lists closed periods (type 1 with an end date) for this machine, newest first,
                // so Rows[0] is the latest closing.
                string endDate = @"Select DateTime(StartDate) As StartDate,
                        DateTime(EndDate) As EndDate,Endaccount_Code 
                    From T_Endaccount_New 
                    Where Endaccount_Type = 1 And EndDate Is Not Null And 
                        ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                        MachineCode = '" + LocalConfig.Code_Machine + @"' 
                    Order By EndDate Desc";
                DataTable endaccountCodeDataTable = SyBaseHelper.QueryOdbc(endDate).Tables[0];
                cb_endtime.ItemsSource = endaccountCodeDataTable.DefaultView;
                cb_endtime.DisplayMemberPath = "EndDate";
                cb_endtime.SelectedValuePath = "Endaccount_Code";
                // Both period boxes share one view and use Endaccount_Code as their value. The
                // start box shows the same row's StartDate and only follows the end box, which is
                // why it is disabled below.
                cb_starttime.ItemsSource = endaccountCodeDataTable.DefaultView;
                cb_starttime.DisplayMemberPath = "StartDate";
                cb_starttime.SelectedValuePath = "Endaccount_Code";

                // With no closed periods nothing is selected or queried, and the grid stays empty.
                if (endaccountCodeDataTable.Rows.Count > 0)
                {
                    cb_endtime.SelectedValue = endaccountCodeDataTable.Rows[0]["Endaccount_Code"].ToString();
                    cb_starttime.SelectedValue = cb_endtime.SelectedValue;
                    //加载数据
                    QueryCommodityTypeReport(endaccountCodeDataTable.Rows[0]["Endaccount_Code"].ToString(), "全部");
                }
                cb_starttime.IsEnabled = false;


            }
            catch (Exception ex)
            {
                // Any load failure is logged, reported in a modal warning owned by this window,
                // and then the window closes.
                LoggerHelper.WriteLogger("类别报表加载失败。原因：" + ex.Message);
                MessageWarningMain warningDialog = new MessageWarningMain(false, "类别报表加载失败,请重试") { Owner = this };
                warningDialog.ShowDialog();
                this.Close();
            }
        }


        /// <summary>
        /// Escape and Return/F1 go through the same handlers as the return and print buttons.
        /// </summary>
        private void Window_KeyDow(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    CloseButton_Click(this.btn_return, null);
                    break;
                case Key.Return:
                case Key.F1:
                    PrintButton_Click(this.btn_print, null);
                    break;
                case Key.Down:
                    // Moves one row down unless the last row is selected. When nothing is selected
                    // (index -1), row 0 is chosen. With 3 rows and index 2, nothing moves.
                    if (this.Grid_Product.SelectedIndex < this.Grid_Product.Items.Count - 1)
                    {
                        this.Grid_Product.SelectedItem = this.Grid_Product.Items[this.Grid_Product.SelectedIndex + 1];
                        this.Grid_Product.ScrollIntoView(this.Grid_Product.Items[this.Grid_Product.SelectedIndex]);
                    }
                    break;
                case Key.Up:
                    if (this.Grid_Product.SelectedIndex > 0)
                    {
                        this.Grid_Product.SelectedItem = this.Grid_Product.Items[this.Grid_Product.SelectedIndex - 1];
                        this.Grid_Product.ScrollIntoView(this.Grid_Product.Items[this.Grid_Product.SelectedIndex]);
                    }
                    break;
            }
            // Alt+F4 arrives as a system key and is marked handled here, so the key press goes no
            // further.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void ComboBoxGotFocus(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));

        }

        private void ComboBoxLostFocus(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
        }


        /// <summary>
        /// Keeps the start box on the same period row, then reloads with the current type. A query
        /// only runs once both selections are set.
        /// </summary>
        private void EndDateCombBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.cb_starttime.SelectedValue = ((ComboBox)sender).SelectedValue;
            if (((ComboBox)sender).SelectedValue != null && this.cb_name.SelectedValue != null)
            {
                string endaccount = ((ComboBox)sender).SelectedValue.ToString();
                string commodityType = this.cb_name.SelectedValue.ToString();
                //加载数据
                QueryCommodityTypeReport(endaccount, commodityType);
            }
        }

        /// <summary>
        /// Repeats the selection-changed logic when the dropdown closes, so picking the
        /// already-selected period still refreshes the report.
        /// </summary>
        private void EndDateCombBox_DropDownClosed(object sender, EventArgs e)
        {
            this.cb_starttime.SelectedValue = ((ComboBox)sender).SelectedValue;

            if (((ComboBox)sender).SelectedValue != null && this.cb_name.SelectedValue != null)
            {
                string endaccount = ((ComboBox)sender).SelectedValue.ToString();
                string commodityType = this.cb_name.SelectedValue.ToString();
                //加载数据
                QueryCommodityTypeReport(endaccount, commodityType);
            }
        }

        /// <summary>
        /// Reloads for the chosen type within the period currently selected in the end box.
        /// </summary>
        private void CommodityTypeComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (this.cb_endtime.SelectedValue != null && ((ComboBox)sender).SelectedValue != null)
            {
                string endaccount = this.cb_endtime.SelectedValue.ToString();
                string commodityType = ((ComboBox)sender).SelectedValue.ToString();
                //加载数据
                QueryCommodityTypeReport(endaccount, commodityType);
            }
        }

        /// <summary>
        /// Sums tickets, quantities, amounts and discounts per type for one period. Only the ticket
        /// count is wrapped in IsNull, so it becomes 0 when its sum is null. Any type other than
        /// "全部" adds an equality filter. An empty result and any exception both clear the grid and
        /// show the same no-data message.
        /// </summary>
        private void QueryCommodityTypeReport(string endaccountCode, string commodityType)
        {
            this.txtmessage.Text = "";
            try
            {
                string queryStr = @"Select Commodity_Type,IsNull(Sum(Tickte_Count),0) As Tickte_Count,
                        Sum(Total_Count) As Total_Count,Sum(Total_Amount) As Total_Amount,
                        Sum(Total_OffAmount) As Total_OffAmount From T_CommoditySale_New 
                    Where Endaccount_Code = '" + SqlText(endaccountCode) + @"' 
                        " + (commodityType != "全部" ? " And Commodity_Type = '" + SqlText(commodityType) + "' " : "") + @"
                    Group By Commodity_Type";
                DataTable dDataTable = SyBaseHelper.QueryOdbc(queryStr).Tables[0];
                if (dDataTable.Rows.Count > 0)
                {
                    // Grid options are set before the DataView is bound. Columns come from the
                    // XAML, because auto-generation is off.
                    this.Grid_Product.CanUserAddRows = false;
                    this.Grid_Product.AutoGenerateColumns = false;
                    this.Grid_Product.SelectionMode = DataGridSelectionMode.Single;
                    this.Grid_Product.ItemsSource = dDataTable.DefaultView;
                }
                else
                {
                    this.Grid_Product.ItemsSource = null;
                    this.txtmessage.Text = "未查询到相关数据!";
                }
            }
            catch
            {
                this.Grid_Product.ItemsSource = null;
                this.txtmessage.Text = "未查询到相关数据!";
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its SQL literal. For example, O'Neil
        /// becomes O''Neil. A null input returns null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing only happens when the grid holds a DataView, meaning a successful query has
            // bound rows. Otherwise a data error message is shown and the grid is cleared.
            DataView dataView = this.Grid_Product.ItemsSource as DataView;
            if (dataView != null)
            {

                ReportPrint.PrintTypeReport(dataView.Table, this.cb_endtime.SelectedValue.ToString());

                this.txtmessage.Text = "打印成功!";
            }
            else
            {
                this.txtmessage.Text = "数据错误,请重试!";
                this.Grid_Product.ItemsSource = null;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false marks a cancelled result for a caller that opened the
            // window with ShowDialog.
            this.DialogResult = false;
            this.Close();
        }
    }

}
