/*
 * Looks up products in the locally cached commodity list by a fragment of their code, barcode or
 * short code, and lets the cashier pick one. Window_Loaded settles the search at once: no match
 * closes with false, one match closes with true, and several matches fill the grid for arrow-key
 * or button selection. The caller opens the window with ShowDialog and reads Commodity_Selected
 * when it returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// CommodityQuery.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityQuery : Window
    {

        /// <summary>
        /// Created with the passed table's NewRow, so it has that table's columns but is not in its
        /// Rows; this class fills none of its fields.
        /// </summary>
        public DataRow GoodsRows { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        string BarCode { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        string UpType { get; set; }

        /// <summary>
        /// 选中的商品
        /// </summary>
        public CommodityModel Commodity_Selected { get; set; }

        /// <summary>
        /// 输入的模糊查询字符串
        /// </summary>
        string InputString { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public CommodityQuery(string barCode, DataTable dataTable, string upType = "")
        {
            InitializeComponent();

            this.GoodsRows = dataTable.NewRow();

            // Kept trimmed and upper-cased; the lookup in Window_Loaded uses InputString, set from the trimmed barcode.
            this.BarCode = barCode.Trim().ToUpper();

            this.InputString = barCode.Trim();

            this.UpType = upType;
        }


        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="inputString"></param>
        public CommodityQuery(string inputString)
        {
            InitializeComponent();

            // This overload leaves BarCode, UpType and GoodsRows unset, and InputString is used
            // untrimmed, so surrounding spaces become part of the substring search.
            this.InputString = inputString;
        }

        /// <summary>
        /// 窗体初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Matches valid products whose code, barcode or short code contains the input as a
                // substring, case-sensitive. A null InputString makes Contains throw and lands in
                // the catch with an empty grid.
                List<CommodityModel> CommodityList = LocalConfig.List_Commodity.FindAll(p => p.IsValid == 1 && (p.Commodity_Code.Contains(InputString) || p.Commodity_Barcode.Contains(InputString) || p.Commodity_En.Contains(InputString)));

                // DialogResult can only be set on a window opened with ShowDialog; setting it here
                // ends the dialog before the user ever sees the grid.
                if (CommodityList.Count == 0)
                {
                    this.DialogResult = false;
                    this.Close();
                }
                else if(CommodityList.Count==1)
                {
                    // A unique match is returned without asking: input "690123" that matches one
                    // product's barcode goes straight back to the caller.
                    this.Commodity_Selected = CommodityList[0];

                    this.DialogResult = true;

                    this.Close();
                }
                else
                {
                    Grid_Commmodity.AutoGenerateColumns = false;

                    Grid_Commmodity.SelectionMode = DataGridSelectionMode.Single;

                    Grid_Commmodity.ItemsSource = CommodityList;

                    // Selecting the first row up front lets Enter confirm it at once and gives the
                    // arrow keys a starting index.
                    if (Grid_Commmodity.Items.Count > 0)
                    {
                        Grid_Commmodity.SelectedItem = Grid_Commmodity.Items[0];
                    }
                }
            }
            catch (Exception ex)
            {
                // The window stays open with an empty grid; Enter then does nothing, because
                // AddButton_Click needs at least one item.
                Grid_Commmodity.ItemsSource = null;
                PublicStore.LoggerHelper.WriteLogger("商品模糊查询失败。原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 窗体事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    // With 3 rows at index 2, the last row, Down does nothing; with no selection
                    // (index -1), Down selects row 0. ScrollIntoView reads SelectedIndex after the
                    // assignment, so it follows the new row.
                    if (Grid_Commmodity.SelectedIndex < Grid_Commmodity.Items.Count - 1)
                    {
                        Grid_Commmodity.SelectedItem = Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex + 1];
                        Grid_Commmodity.ScrollIntoView(Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex]);
                    }
                    break;
                case Key.Up:
                    // Up stops at row 0 and does nothing when no row is selected.
                    if (Grid_Commmodity.SelectedIndex > 0)
                    {
                        Grid_Commmodity.SelectedItem = Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex - 1];
                        Grid_Commmodity.ScrollIntoView(Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex]);
                    }
                    break;
                case Key.Escape:
                    Button_Click(btn_return, null);
                    break;
                case Key.Enter:
                    AddButton_Click(null, null);
                    e.Handled = true;
                    break;
            }

            // Handling Alt+F4 (reported as SystemKey F4) keeps it from closing the window, so the
            // dialog is left through Enter, Escape or the buttons.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (Grid_Commmodity.Items.Count > 0)
            {
                // If no row is selected the cast yields null, and the dialog still returns true
                // with Commodity_Selected null.
                this.Commodity_Selected = Grid_Commmodity.SelectedItem as CommodityModel;

                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// 返回和关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Shared by the return and close buttons and by Escape; an earlier Commodity_Selected
            // is not cleared.
            this.DialogResult = false;
            this.Close();
        }
    }
}
