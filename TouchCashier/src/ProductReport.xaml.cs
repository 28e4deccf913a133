/*
 * Shows per-product sales totals for one settlement period of the current shop and machine. On
 * load, the product-type combo is filled from T_CommodityEx with an extra "全部" row at the top, and
 * both date combos are filled from the same settlement rows, newest first; the newest period is
 * then queried. Choosing an end date makes the start combo follow it and runs the query again.
 * Choosing a type only changes the RowFilter of the rows already loaded. Printing passes the
 * selected settlement code, the displayed dates and the type to ReportPrint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.ReportFrom;

namespace TouchCashier
{
    /// <summary>
    /// 主界面单品报表
    /// </summary>
    public partial class ProductReport : Window
    {
        public ProductReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; null stays
        /// null, and concatenating null yields an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region 商品类型下拉加载
                //加载商品大类下拉框
                string strSql = @"Select A.Commodity_Type 
                    From T_CommodityEx A,T_ShopMessage B
                    Where A.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        A.ServerpartShop_ID = B.ServerpartShop_ID And IsValid = 1 And 
                        B.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        B.ShopCode = '" + LocalConfig.Code_Shop + @"'
                    Group By A.Commodity_Type";
                // Returns one row per distinct Commodity_Type among valid products that are linked
                // to this shop.
                DataTable dtCommodityType = SyBaseHelper.QueryOdbc(strSql).Tables[0];
                DataRow drCommodityType = dtCommodityType.NewRow();
                drCommodityType["Commodity_Type"] = "全部";
                // "全部" is inserted as the first row so that choosing it means no filter; the type
                // handler, the query filter and printing all compare against this literal.
                dtCommodityType.Rows.InsertAt(drCommodityType, 0);
                cbProductType.ItemsSource = dtCommodityType.DefaultView;
                cbProductType.DisplayMemberPath = "Commodity_Type";
                cbProductType.SelectedValuePath = "Commodity_Type";
                cbProductType.SelectedValue = "全部";
                #endregion
                #region 日期下拉加载
                //加载结算日期下拉框
                strSql = @"Select StartDate,EndDate,Endaccount_Code 
                    From T_Endaccount_New 
                    Where EndDate Is Not Null And Endaccount_Type = 1 And 
                        ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                        MachineCode = '" + LocalConfig.Code_Machine + @"' 
                    Order By EndDate Desc";
                DataTable dtEndTime = SyBaseHelper.QueryOdbc(strSql).Tables[0];
                // Both date combos share one DataView keyed by Endaccount_Code, so setting a code
                // in one selects the same settlement row in the other, showing its start and end
                // dates.
                cb_endtime.ItemsSource = dtEndTime.DefaultView;
                cb_endtime.DisplayMemberPath = "EndDate";
                cb_endtime.SelectedValuePath = "Endaccount_Code";
                cb_starttime.ItemsSource = dtEndTime.DefaultView;
                cb_starttime.DisplayMemberPath = "StartDate";
                cb_starttime.SelectedValuePath = "Endaccount_Code";

                // With no settlement rows, nothing is selected and no report is queried, so the
                // grid stays empty.
                if (dtEndTime.Rows.Count > 0)
                {
                    // Row 0 is the newest period because the query orders by EndDate descending.
                    cb_endtime.SelectedValue = dtEndTime.Rows[0]["Endaccount_Code"].ToString();
                    cb_starttime.SelectedValue = cb_endtime.SelectedValue;
                    QueryCommoditySaleReport(dtEndTime.Rows[0]["Endaccount_Code"].ToString());
                }
                #endregion
            }
            catch
            {
                // A failure in either query lands here; only a message is shown and nothing is
                // logged.
                tbMessage.Text = "单品报表加载失败，请重试！";
            }
            // The start combo stays disabled even after a failure; it only mirrors the end combo.
            cb_starttime.IsEnabled = false;
        }

        #region 界面事件
        /// <summary>
        /// Esc closes, Enter or F1 prints, and Up and Down move the single selected grid row and
        /// scroll it into view.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    CloseButton_Click(btn_return, null);
                    break;
                case Key.Return:
                case Key.F1:
                    PrintButton_Click(btn_print, null);
                    break;
                case Key.Down:
                    // With nothing selected, SelectedIndex is -1, so Down selects row 0; with 5
                    // rows and index 4 selected, Down does nothing.
                    if (Grid_Product.SelectedIndex < Grid_Product.Items.Count - 1)
                    {
                        Grid_Product.SelectedItem = Grid_Product.Items[Grid_Product.SelectedIndex + 1];
                        Grid_Product.ScrollIntoView(Grid_Product.Items[Grid_Product.SelectedIndex]);
                    }
                    break;
                case Key.Up:
                    if (Grid_Product.SelectedIndex > 0)
                    {
                        Grid_Product.SelectedItem = Grid_Product.Items[Grid_Product.SelectedIndex - 1];
                        Grid_Product.ScrollIntoView(Grid_Product.Items[Grid_Product.SelectedIndex]);
                    }
                    break;
                default:
                    break;
            }

            // Alt+F4 arrives as a SystemKey; marking it handled stops that shortcut from closing
            // the window.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void EndDateCombBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the start combo on the same settlement row before reloading; a null selection
            // skips the query.
            cb_starttime.SelectedValue = ((ComboBox)sender).SelectedValue;
            if (((System.Windows.Controls.ComboBox)sender).SelectedValue != null)
            {
                string endaccountCode = ((System.Windows.Controls.ComboBox)sender).SelectedValue.ToString();
                QueryCommoditySaleReport(endaccountCode);
            }
        }

        /// <summary>
        /// 下拉GotFocus事件
        /// </summary>
        private void ComboBoxGotFocus(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));
        }

        /// <summary>
        /// 下拉LostFocus事件
        /// </summary>
        private void ComboBoxLostFocus(object sender, RoutedEventArgs e)
        {
            ((ComboBox)sender).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
        }
        #endregion

        #region 查询商品销售数据
        /// <summary>
        /// SQL查询商品销售数据
        /// </summary>
        private void QueryCommoditySaleReport(string endaccountCode)
        {
            //清空列表
            Grid_Product.ItemsSource = null;

            //清空提示消息
            tbMessage.Text = "";
            try
            {
                // Adds up count and amount per product for the one settlement code, sorted by
                // product code.
                string strSql = @"Select A.Commodity_Name,A.Commodity_Code,A.Commodity_Type,
                        Sum(A.Total_Count) As TotalCount,Sum(A.Total_Amount) As TotalSellAmount 
                    From T_CommoditySale_New A 
                    Where A.endaccount_code = '" + EscapeSql(endaccountCode) + @"' 
                    Group By A.Commodity_Name,A.Commodity_Code,A.Commodity_Type
                    Order By A.Commodity_Code";
                DataTable dt = SyBaseHelper.QueryOdbc(strSql).Tables[0];
                // Commodity_ID is filled with sequence numbers 1..n in code order before any
                // filter, so filtered rows keep their original numbers.
                dt.Columns.Add("Commodity_ID");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    dt.Rows[i]["Commodity_ID"] = i + 1;
                }

                // On an empty result the grid source stays null, so a later type change has no
                // DataView to filter.
                if (dt.Rows.Count > 0)
                {
                    //断开数据源关联
                    Grid_Product.AutoGenerateColumns = false;
                    //添加单选
                    Grid_Product.SelectionMode = DataGridSelectionMode.Single;
                    
                    Grid_Product.ItemsSource = dt.DefaultView;
                    // A fresh DataView has no filter, so the type currently chosen is applied
                    // again here.
                    if (cbProductType.SelectedValue != null && cbProductType.SelectedValue.ToString() != "全部")
                    {
                        dt.DefaultView.RowFilter = "Commodity_Type = '" + cbProductType.SelectedValue.ToString().Replace("'", "''") + "'";
                    }
                }
                else
                {
                    tbMessage.Text = "未查询到销售数据!";
                }
            }
            catch (Exception ex)
            {
                // An error shows the same message as an empty result, but its text is also logged.
                LoggerHelper.WriteLogger("单品查询失败：" + ex.Message);
                tbMessage.Text = "未查询到销售数据!";
            }

        }
        #endregion

        /// <summary>
        /// Filters the rows already loaded without querying again; "全部" clears the filter, and
        /// nothing happens before a report has loaded.
        /// </summary>
        private void CommodityTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //查询数据源
            DataView dv = Grid_Product.ItemsSource as DataView;
            if (dv != null)
            {
                if (((System.Windows.Controls.ComboBox)sender).SelectedValue.ToString() != "全部")
                {
                    dv.RowFilter = "Commodity_Type = '" + ((System.Windows.Controls.ComboBox)sender).SelectedValue.ToString().Replace("'", "''") + "'";
                }
                else
                {
                    dv.RowFilter = "";
                }
            }
        }

        #region 界面操作
        /// <summary>
        /// 打印商品销售
        /// </summary>
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing needs both a period and a type to be selected; "全部" is sent as an empty
            // type.
            if (cb_endtime.SelectedValue != null && cbProductType.SelectedValue != null)
            {
                string strCommodityType = cbProductType.SelectedValue.ToString();
                string strEndAccuntCode = cb_endtime.SelectedValue.ToString();
                // The date arguments are the combo texts as displayed, while the period itself is
                // identified by its settlement code.
                ReportPrint.PrintProduct(strEndAccuntCode, cb_starttime.Text, cb_endtime.Text,strCommodityType=="全部"?"":strCommodityType);
                // Set once PrintProduct returns without throwing.
                tbMessage.Text = "打印成功!";
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // false tells the caller of ShowDialog that the window was closed without confirming.
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
