/*
 * Shows the sales held in T_SellData_Bak for this server part, shop and machine, one tile per sale
 * timestamp with its summed FactAmount, and lets the cashier take one back. Loading builds the
 * tiles and selects the first. Selecting a tile by click or arrow key highlights it, stores its
 * timestamp in SelldataDate and fills the detail grid with that sale's lines. Enter hands the
 * grid's table to the caller through CommodityTables, deletes those rows and closes with
 * DialogResult true. Enter therefore depends on a selection having run first.
 */
using TouchCashier.WorkUtils;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// CommodityTakeBill.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityTakeBill : Window
    {
        /// <summary>
        /// Assigned only by EnterButton_Click, from the table behind the detail grid, so the caller
        /// should read it after ShowDialog returns true.
        /// </summary>
        public DataTable CommodityTables { get; set; }

        /// <summary>
        /// Holds the default DateTime until a tile is selected; both the detail query and the
        /// delete filter on it.
        /// </summary>
        private DateTime SelldataDate = new DateTime();

        public CommodityTakeBill()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null yields an empty string.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Grouping by SellData_Date makes each held sale one row, its line amounts summed into
            // FactAmount.
            string sql = @"Select SellData_Date,Sum(FactAmount) As FactAmount From T_SellData_Bak 
                    Where ServerpartCode = '" + SqlLiteral(LocalConfig.Code_ServerPart) + @"' And 
                        ShopCode = '" + SqlLiteral(LocalConfig.Code_Shop) + @"' And 
                        MachineCode = '" + SqlLiteral(LocalConfig.Code_Machine) + @"' 
                    Group By SellData_Date";
            DataTable dt = PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The tile shows the row, and its txt_time text is later parsed back into
                    // SelldataDate.
                    UserTypeColums uc = new UserTypeColums(dr);
                    uc.Width = 265;
                    uc.Height = 100;
                    uc.Margin = new Thickness(0, 0, 0, 0);
                    Grid_Type.Items.Add(uc);
                }
                // Selecting the first tile in code loads its details and sets SelldataDate, so
                // Enter works without a click; the handler never reads its event args, so null is
                // fine.
                WrapPanel_PreviewMouseDown((UserTypeColums)Grid_Type.Items[0], null);
            }
            Grid_Type.SelectedIndex = 0;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    CloseButton_Click(sender, null);
                    break;
                case Key.Enter:
                    EnterButton_Click(sender, null);
                    break;
                // Down and Up move the selection only while a neighbouring tile exists, scroll it
                // into view and reload details as a click would.
                case Key.Down:
                    if (Grid_Type.SelectedIndex + 1 < Grid_Type.Items.Count)
                    {
                        Grid_Type.SelectedItem = Grid_Type.Items[Grid_Type.SelectedIndex + 1];
                        Grid_Type.ScrollIntoView(Grid_Type.Items[Grid_Type.SelectedIndex]);
                        UserTypeColums downUC = Grid_Type.SelectedItem as UserTypeColums;
                        WrapPanel_PreviewMouseDown(downUC, null);
                    }
                    break;
                case Key.Up:
                    if (Grid_Type.SelectedIndex > 0)
                    {
                        Grid_Type.SelectedItem = Grid_Type.Items[Grid_Type.SelectedIndex - 1];
                        Grid_Type.ScrollIntoView(Grid_Type.Items[Grid_Type.SelectedIndex]);
                        UserTypeColums upUC = Grid_Type.SelectedItem as UserTypeColums;
                        WrapPanel_PreviewMouseDown(upUC, null);
                    }
                    break;
            }
            // Alt+F4 arrives as Key.System with SystemKey F4; marking it handled keeps that
            // shortcut from closing the window.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Takes either a clicked ListBoxItem, whose DataContext is the tile, or a tile passed
        /// directly by the code above.
        /// </summary>
        private void WrapPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UserTypeColums ts;
            ListBoxItem item = sender as ListBoxItem;
            if (item != null)
            {
                ts = item.DataContext as UserTypeColums;
            }
            else
            {
                ts = sender as UserTypeColums;
            }
            // Every tile is reset to grey first, so only the chosen one keeps the highlight
            // colour.
            for (int i = 0; i < Grid_Type.Items.Count; i++)
            {
                UserTypeColums uc = Grid_Type.Items[i] as UserTypeColums;
                uc.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e8e8e8"));
            }
            if (ts != null)
            {
                try
                {
                    ts.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1abf9a"));
                    // If the text does not parse, the exception is logged below; SelldataDate and
                    // the grid keep their earlier values.
                    SelldataDate = DateTime.Parse(ts.txt_time.Text);
                    // The date is put into the text with its default string form and turned back
                    // by DATETIME; lines come in LINENUM order and a missing KITCHENCONFIG_INDEX
                    // reads as 1000.
                    string sql = string.Format(@"SELECT A.SELLDATA_DATE,A.COMMODITY_CODE,A.SELLCOUNT,A.SELLPRICE,
                            A.OFFPRICE,A.FACTAMOUNT,A.COMMODITY_NAME,A.COMMODITY_TYPE,A.COMMODITY_SYMBOL,
                            A.INPUTCODE,A.METERINGMETHOD,A.TICKETCODE,A.COMMODITY_MEMBERPRICE,
                            ISNULL(A.KITCHENCONFIG_INDEX,1000) AS KITCHENCONFIG_INDEX
                        FROM T_SELLDATA_BAK A
                        WHERE A.SERVERPARTCODE = '{0}' AND 
                            A.SHOPCODE = '{1}' AND 
                            A.MACHINECODE = '{2}' AND 
                            A.SELLDATA_DATE = DATETIME('{3}') 
                        ORDER BY A.LINENUM ASC", SqlLiteral(LocalConfig.Code_ServerPart),
                            SqlLiteral(LocalConfig.Code_Shop), SqlLiteral(LocalConfig.Code_Machine), SelldataDate);
                    DataTable dt = PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0];
                    Grid_TicketDetail.CanUserAddRows = false;
                    Grid_TicketDetail.AutoGenerateColumns = false;
                    Grid_TicketDetail.SelectionMode = DataGridSelectionMode.Single;
                    Grid_TicketDetail.ItemsSource = dt.DefaultView;
                }
                catch (Exception ex)
                {
                    PublicStore.LoggerHelper.WriteLogger("挂单详情加载失败。原因：" + ex.Message);
                }
            }
        }

        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            // Null when no details were ever loaded, e.g. with no held sales, so Enter then does
            // nothing.
            DataView dv = Grid_TicketDetail.ItemsSource as DataView;
            if (dv == null)
            {
                return;
            }
            CommodityTables = dv.Table;
            try
            {
                // The suspended sale is found by its timestamp for this server part, shop and
                // machine. If the delete throws, DialogResult stays unset and the window stays
                // open, but CommodityTables has already been assigned.
                PublicStore.SyBaseHelper.ExecuteSqlTran(string.Format("Delete From T_SellData_Bak Where ServerpartCode = '{0}' And ShopCode = '{1}' And MachineCode = '{2}' And SellData_Date = DateTime('{3}')",
                    SqlLiteral(LocalConfig.Code_ServerPart), SqlLiteral(LocalConfig.Code_Shop), SqlLiteral(LocalConfig.Code_Machine), SelldataDate));
            }
            catch
            { return; }
            // Setting DialogResult on a modal window already ends ShowDialog with true for the
            // caller.
            this.DialogResult = true;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Escape also comes here, so the caller sees false and CommodityTables stays unset.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Handling the feedback keeps the whole window from shifting when a touch scroll hits the
        /// end of its list.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
