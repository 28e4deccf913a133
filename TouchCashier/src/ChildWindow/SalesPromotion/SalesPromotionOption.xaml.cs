/*
 * Shows a promotion picker that offers goods as a gift when the order total reaches a promotion's
 * threshold, and hands back the chosen item as a filled row. On load it scans promotions of type
 * 2019. It closes with false if the goods table already holds the row for one of them, or if no
 * threshold is met. Otherwise it lists the valid commodities whose barcodes are among the
 * qualifying promotions' gift barcodes. The caller reads GoodsRows only after DialogResult is
 * true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.Model;
using TouchCashier.WorkUtils;

namespace TouchCashier.ChildWindow.SalesPromotion
{
    /// <summary>
    /// SalesPromotionOption.xaml 的交互逻辑
    /// </summary>
    public partial class SalesPromotionOption : Window
    {
        /// <summary>
        /// Created from goodsTable's schema in the constructor and filled by AddButton_Click, so it
        /// carries every column the cart table has.
        /// </summary>
        public DataRow GoodsRows { get; set; }
        private decimal totalAmount { get; set; }
        private DataTable goodsTable { get; set; }

        public SalesPromotionOption(decimal totalAmount, DataTable goodsTable)
        {
            InitializeComponent();

            this.totalAmount = totalAmount;

            this.goodsTable = goodsTable;

            // NewRow gives the row the table's columns without adding it to the table, so the
            // chosen item enters the cart only if the caller adds it.
            GoodsRows = goodsTable.NewRow();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only promotions whose Promotion_Type is 2019 take part; the others are ignored
                // here.
                var listProm = LocalConfig.List_SalesPromote.FindAll(p => p.Promotion_Type == 2019);

                // Collects qualifying gift barcodes as a quoted, comma-separated list across all
                // matching promotions.
                string str_CommodityAuxiliary = "";
                foreach (var item in listProm)
                {
                    // The barcode is "9999" followed by the promotion id with no decimals,
                    // left-padded to nine digits, e.g. id 12 gives "9999000000012"; a matching row
                    // in the goods table ends the dialog.
                    var drs = goodsTable.Select($"promotionid = '{item.Promotion_ID}' and " +
                        $" commodity_barcode = '9999{item.Promotion_ID.ToString("F0").PadLeft(9, '0')}'");
                    if (drs.Length > 0)
                    {
                        this.DialogResult = false;
                        this.Close();
                        return;
                    }

                    // Only the first '|' segment is the threshold, e.g. "100|200" gives 100; a
                    // total of exactly 100 qualifies because the test is >=.
                    var main_amount = decimal.Parse(item.Commodity_MainAmount.Split('|')[0]);
                    if (totalAmount >= main_amount)
                    {
                        var com_auxiliary = item.Commodity_Auxiliary.Split('|');
                        for (int i = 0; i < com_auxiliary.Length; i++)
                        {
                            // For "A|B" this builds "'A','B'", and a second qualifying promotion's
                            // barcodes are appended after another comma.
                            str_CommodityAuxiliary += (str_CommodityAuxiliary == "" ? "'" : ",'") + com_auxiliary[i] + "'";
                        }
                    }
                }
                // No promotion met its threshold, so there is nothing to offer.
                if (string.IsNullOrWhiteSpace(str_CommodityAuxiliary))
                {
                    this.DialogResult = false;
                    this.Close();
                    return;
                }

                // Matching on the quoted form stops partial hits, e.g. barcode "12" does not match
                // inside "'123'"; only commodities with IsValid equal to 1 are listed.
                var list = LocalConfig.List_Commodity.FindAll(p => p.IsValid == 1 && str_CommodityAuxiliary.Contains("'" + p.Commodity_Barcode + "'"));
                Grid_Commmodity.AutoGenerateColumns = false;
                Grid_Commmodity.SelectionMode = DataGridSelectionMode.Single;
                Grid_Commmodity.ItemsSource = list;
                if (Grid_Commmodity.Items.Count > 0)
                {
                    // Preselecting the first row lets Enter add it without the user clicking.
                    Grid_Commmodity.SelectedItem = Grid_Commmodity.Items[0];
                }
            }
            catch
            {
                // Any exception, such as a threshold that is not a number, clears the grid and
                // closes the dialog as cancelled.
                Grid_Commmodity.ItemsSource = null;
                this.DialogResult = false;
                this.Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // With an empty grid the click does nothing and the dialog stays open.
            if (Grid_Commmodity.Items.Count > 0)
            {
                var model = Grid_Commmodity.SelectedItem as CommodityModel;

                Grid_Commmodity.IsEnabled = false;
                GoodsRows["commodity_barcode"] = model.Commodity_Barcode;
                GoodsRows["commodity_name"] = model.Commodity_Name;
                GoodsRows["PrintGoodsName"] = model.Commodity_Name;
                GoodsRows["commodity_retailprice"] = model.Commodity_RetailPrice;
                GoodsRows["commodity_code"] = model.Commodity_Code;
                // The gift starts with no discount and a count of 1, and price and actualprice
                // both equal the retail price.
                GoodsRows["discount_rate"] = 0;
                GoodsRows["price"] = model.Commodity_RetailPrice;
                GoodsRows["actualprice"] = model.Commodity_RetailPrice;
                GoodsRows["count"] = 1;
                GoodsRows["memberprice"] = model.Commodity_MemberPrice;
                GoodsRows["foreground"] = "#575757";
                GoodsRows["background"] = "#91DAC9";
                GoodsRows["kitchenindex"] = model.KitchenConfig_Index;
                GoodsRows["commodity_type"] = model.Commodity_Type;
                GoodsRows["commodity_symbol"] = model.Commodity_Symbol;
                GoodsRows["meteringmethod"] = model.MeteringMethod;
                GoodsRows["kitchenconfig_index"] = model.KitchenConfig_Index;
                GoodsRows["commodity_memberprice"] = model.Commodity_MemberPrice;
                Grid_Commmodity.IsEnabled = true;

                this.DialogResult = true;
                this.Close();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                    {
                        // Stops at the last row, so Down on the final item leaves the selection
                        // unchanged.
                        if (Grid_Commmodity.SelectedIndex < Grid_Commmodity.Items.Count - 1)
                        {
                            Grid_Commmodity.SelectedItem = Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex + 1];
                            Grid_Commmodity.ScrollIntoView(Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex]);
                        }
                        break;
                    }
                case Key.Up:
                    {
                        // Stops at the first row, so Up on index 0 does nothing.
                        if (Grid_Commmodity.SelectedIndex > 0)
                        {
                            Grid_Commmodity.SelectedItem = Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex - 1];
                            Grid_Commmodity.ScrollIntoView(Grid_Commmodity.Items[Grid_Commmodity.SelectedIndex]);
                        }
                        break;
                    }
                case Key.Escape:
                    {
                        Button_Click(btn_return, null);
                        break;
                    }
                case Key.Enter:
                    {
                        // Marked handled so the Enter key does not also trigger a focused
                        // control's own action.
                        AddButton_Click(null, null);
                        e.Handled = true;
                        break;
                    }

            }
            //关闭alt+F4
            if (e.SystemKey == Key.F4)
            {
                // Handling the system key F4 blocks Alt+F4 from closing the window, so it closes
                // only through the dialog's own paths.
                e.Handled = true;
            }
        }
    }
}
