/*
 * Runs a stocktaking window for one shop machine. On load it shows the shop name, reads the start
 * of the open accounting period from t_endaccount_new and fills the grid with the check rows
 * recorded since then. Scanning either "barcode,count" or a bare barcode makes CheckExist look up
 * the commodity and sum its sales since the period start. The count for a bare barcode is then
 * asked for in CommodityChoseDetailed. The t_checkcommodity row for that barcode in the period is
 * then updated, or inserted if none exists. CheckExist leaves its results in shared fields that
 * the Return handler reads right after it, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using static TouchCashier.WorkUtils.Other.Enumeration;
using System.Data.Odbc;
using System.Data;

namespace TouchCashier
{
    public partial class CommodityCheck : Window
    {
        public CommodityCheck()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Escape is tested on its own and closes through Button_Click. Up and Down then move the
        /// grid selection by one row and scroll it into view, stopping at either end. Alt+F4
        /// arrives as a SystemKey and is marked handled, so that key combination does not close the
        /// window.
        /// </summary>
        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Button_Click(btn_return, null);
            }
            if (e.Key == Key.Down)
            {
                // With nothing selected (SelectedIndex -1, as after every scan), Down selects row
                // 0 as long as the grid has rows, because -1 is below Count - 1. Up does nothing
                // in that state.
                if (this.Grid_Product.SelectedIndex < this.Grid_Product.Items.Count - 1)
                {
                    this.Grid_Product.SelectedItem = this.Grid_Product.Items[this.Grid_Product.SelectedIndex + 1];
                    this.Grid_Product.ScrollIntoView(this.Grid_Product.Items[this.Grid_Product.SelectedIndex]);
                }
            }
            else if (e.Key == Key.Up)
            {
                if (this.Grid_Product.SelectedIndex > 0)
                {
                    this.Grid_Product.SelectedItem = this.Grid_Product.Items[this.Grid_Product.SelectedIndex - 1];
                    this.Grid_Product.ScrollIntoView(this.Grid_Product.Items[this.Grid_Product.SelectedIndex]);
                }
            }
            else if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.txt_code.Focus();
            this.txt_shopname.Text = TouchCashier.WorkUtils.LocalConfig.ShopInfo.ShopName;
            try
            {
                // The query expects one open period row, the one whose enddate is null. If none
                // exists, Rows[0] throws and the catch only shows the error, so the start time
                // stays empty and the grid is not filled.
                string str = "select startdate from t_endaccount_new where serverpartcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart + 
                             "' and shopcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Shop + 
                             "' and machinecode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Machine + "' and enddate is null";
                DataTable dt = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(str).Tables[0];
                // txt_starttime.Text is the period start that every later check, update and sales
                // query reads. Changing how it is filled changes all of them.
                this.txt_starttime.Text = dt.Rows[0][0].ToString();
                this.GetDate(this.txt_starttime.Text);
            }
            catch
            {
                this.GetValue(this.txt_message, "当前账期时间错误,请重试!", "#ff0000");
            }
        }

        //取消按钮
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// These fields are set by CheckExist for the last looked-up barcode. commoditycount is the
        /// quantity sold in the period as text, and it is spliced into SQL unquoted.
        /// </summary>
        private string commoditycount = "";
        private string commodityname = "";
        private string commoditycode = "";

        //转义SQL字符串中的单引号
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'K
            // becomes O''K. A null stays null and concatenates as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        //回车寻找单品
        private void txt_code_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Input is disabled while one scan is processed. Every early return turns it back
                // on itself, and the other paths reach the re-enable at the end of the handler.
                this.txt_code.IsEnabled = false;
                if (txt_code.Text != "")
                {
                    // "6901234,3" gives barcode "6901234" and count "3", and any parts after the
                    // second are ignored. "6901234," gives an empty count, which makes
                    // decimal.Parse throw inside the outer try, so the scan ends silently.
                    string[] codesingle = txt_code.Text.Split(',');
                    if (codesingle.Length >= 2)
                    {
                        string barcode = codesingle[0].ToString();
                        string count = codesingle[1].ToString();

                        // CheckExist returns -1 when the lookup fails. In that case it has already
                        // shown the message and cleared the input.
                        int n = CheckExist(barcode);
                        if (n != 0)
                        {
                            txt_code.IsEnabled = true;
                            return;
                        }
                        else
                        {
                            try
                            {
                                // Counts this machine's check rows for the barcode dated between
                                // the period start and now. More than zero means update, otherwise
                                // insert, so each period keeps one row per barcode.
                                string sql = "select count(*) from t_checkcommodity where commodity_barcode = '" + EscapeSql(barcode)
                                    + "' and serverpartcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart
                                    + "' and shopcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Shop
                                    + "' and machinecode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Machine
                                    + "' and check_date between DateTime('" + this.txt_starttime.Text + "') and DateTime('" + DateTime.Now.ToString() + "')";
                                DataTable code = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0];

                                if (decimal.Parse(code.Rows[0][0].ToString()) > 0)
                                {
                                    // overplus_count is stored as counted plus sold, e.g. counted
                                    // 3 and sold 2 gives 5. Both values go into the SQL as bare
                                    // numbers, so they must be numeric text.
                                    string upstr = "update t_checkcommodity set check_count=" + count + ",sell_count=" + commoditycount + ",overplus_count=" + (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString()
                                    + ",check_date=DateTime('" + DateTime.Now.ToString() + "') where commodity_barcode = '" + EscapeSql(barcode)
                                    + "' and serverpartcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart
                                    + "' and shopcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Shop
                                    + "' and machinecode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Machine
                                    + "' and check_date between DateTime('" + this.txt_starttime.Text + "') and DateTime('" + DateTime.Now.ToString() + "')";
                                    // The statement is passed to ExecuteSqlTran as a one-item
                                    // list, while the insert branch below passes the string
                                    // directly.
                                    List<string> updatesql = new List<string>();
                                    updatesql.Add(upstr);

                                    try
                                    {
                                        TouchCashier.WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran(updatesql);

                                        this.txt_barcode.Text = barcode;
                                        this.txt_commodityname.Text = commodityname;
                                        this.txt_count.Text = count;
                                        this.txt_sellcount.Text = commoditycount;
                                        // The displayed remainder is formatted with two decimals,
                                        // whereas the SQL uses the unformatted sum.
                                        this.txt_stockcout.Text = (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString("f2");
                                        this.txt_endtime.Text = DateTime.Now.ToString();
                                    }
                                    catch
                                    {
                                        txt_code.IsEnabled = true;
                                        this.GetValue(this.txt_message, "更新数据失败,请重试!", "#ff0000");
                                        return;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // The new row's id comes from CreateNextSequence over the
                                        // checkcommodity_id column of t_checkcommodity.
                                        int checkid = TouchCashier.WorkUtils.LocalConfig.CreateNextSequence("t_checkcommodity", "checkcommodity_id", "1=1");
                                        // The new row carries the shared commodity code and name
                                        // from CheckExist, the current time as check_date, and
                                        // flag 1.
                                        string upstr = "insert into t_checkcommodity (checkcommodity_id,serverpartcode,shopcode,machinecode,commodity_code,\r\n                                            commodity_barcode,commodity_name,check_count,sell_count,overplus_count,check_date,flag) values ('" + checkid.ToString() + "','"
                                               + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart + "','"
                                               + TouchCashier.WorkUtils.LocalConfig.Code_Shop + "','"
                                               + TouchCashier.WorkUtils.LocalConfig.Code_Machine + "','"
                                               + EscapeSql(commoditycode) + "','"
                                               + EscapeSql(barcode) + "','"
                                               + EscapeSql(commodityname) + "'," + count + ","
                                               + commoditycount + ","
                                               + (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString()
                                               + ",DateTime('" + System.DateTime.Now.ToString() + "'),1)";
                                        TouchCashier.WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran(upstr);
                                        this.txt_barcode.Text = barcode;
                                        this.txt_commodityname.Text = commodityname;
                                        this.txt_count.Text = count;
                                        this.txt_sellcount.Text = commoditycount;
                                        this.txt_stockcout.Text = (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString("f2");
                                        this.txt_endtime.Text = DateTime.Now.ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                        txt_code.IsEnabled = true;
                                        this.GetValue(this.txt_message, "保存数据失败,请重试!", "#ff0000");
                                        return;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                txt_code.IsEnabled = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Without a comma the whole text is the barcode, and the count is asked
                        // for in a dialog.
                        string barcode = txt_code.Text;

                        int n = CheckExist(barcode);
                        if (n != 0)
                        {
                            txt_code.IsEnabled = true;
                            return;
                        }
                        else
                        {
                            try
                            {
                                // The dialog gets the stocktaking title, which is what makes it
                                // skip its 1 to 999 range and price checks. Its price is 0 and its
                                // default count is "1". isScale is false, so fractional counts are
                                // rejected. Both price buttons are disabled.
                                CommodityChoseDetailed cchose = new CommodityChoseDetailed(commodityname, "盘点数量", 0, "1", false, false, false);
                                cchose.Owner = this;
                                cchose.btnPriceChange.IsEnabled = false;
                                cchose.btnPriceSale.IsEnabled = false;
                                cchose.ShowDialog();
                                // If the dialog is cancelled nothing is written, and control falls
                                // through to re-enable the input.
                                if (cchose.DialogResult == true)
                                {
                                    // The count is formatted with two decimals, e.g. 3 becomes
                                    // "3.00", before being spliced into SQL.
                                    string count = cchose.Count.ToString("F2");

                                    string str = "select count(*) from t_checkcommodity where commodity_barcode = '" + EscapeSql(barcode)
                                        + "' and serverpartcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart
                                        + "' and shopcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Shop
                                        + "' and machinecode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Machine
                                        + "' and check_date between DateTime('"+this.txt_starttime.Text+"') and DateTime('"+DateTime.Now.ToString()+"')";

                                    DataTable code = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(str).Tables[0];
                                    if (decimal.Parse(code.Rows[0][0].ToString()) > 0)
                                    {
                                        string upstr = "update t_checkcommodity set check_count=" + count + ",sell_count=" + commoditycount + ",overplus_count=" + (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString()
                                        + ",check_date=DateTime('" + DateTime.Now.ToString() + "') where commodity_barcode = '" + EscapeSql(barcode)
                                        + "' and serverpartcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart
                                        + "' and shopcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Shop
                                        + "' and machinecode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Machine
                                        + "' and check_date between DateTime('" + this.txt_starttime.Text + "') and DateTime('" + DateTime.Now.ToString() + "')";
                                        try
                                        {
                                            // The update here is passed as a single string, while
                                            // the insert below uses a one-item list.
                                            TouchCashier.WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran(upstr);
                                            this.txt_barcode.Text = barcode;
                                            this.txt_commodityname.Text = commodityname;
                                            this.txt_count.Text = count;
                                            this.txt_sellcount.Text = commoditycount;
                                            this.txt_stockcout.Text = (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString("f2");
                                            this.txt_endtime.Text = DateTime.Now.ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            txt_code.IsEnabled = true;
                                            this.GetValue(this.txt_message, "更新数据失败,请重试!", "#ff0000");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        int checkid = TouchCashier.WorkUtils.LocalConfig.CreateNextSequence("t_checkcommodity", "checkcommodity_id", "1=1");

                                        string upstr = "insert into t_checkcommodity (checkcommodity_id,serverpartcode,shopcode,machinecode,commodity_code,\r\n                                    commodity_barcode,commodity_name,check_count,sell_count,overplus_count,check_date,flag) values ('" + checkid.ToString() + "','"
                                                                   + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart + "','"
                                                                   + TouchCashier.WorkUtils.LocalConfig.Code_Shop + "','"
                                                                   + TouchCashier.WorkUtils.LocalConfig.Code_Machine + "','"
                                                                   + EscapeSql(commoditycode) + "','"
                                                                   + EscapeSql(barcode) + "','"
                                                                   + EscapeSql(commodityname) + "'," + count + ","
                                                                   + commoditycount + ","
                                                                   + (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString()
                                                                   + ",DateTime('" + System.DateTime.Now.ToString() + "'),1)";
                                        List<string> insertsql = new List<string>();
                                        insertsql.Add(upstr);
                                        try
                                        {
                                            TouchCashier.WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran(insertsql);

                                            this.txt_barcode.Text = barcode;
                                            this.txt_commodityname.Text = commodityname;
                                            this.txt_count.Text = count;
                                            this.txt_sellcount.Text = commoditycount;
                                            this.txt_stockcout.Text = (decimal.Parse(count) + decimal.Parse(commoditycount)).ToString("f2");
                                            this.txt_endtime.Text = DateTime.Now.ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            txt_code.IsEnabled = true;
                                            this.GetValue(this.txt_message, "保存数据失败,请重试!", "#ff0000");
                                            return;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors in this branch that the inner catches do not handle are
                                // only logged, and control continues to re-enable the input.
                                TouchCashier.WorkUtils.PublicStore.LoggerHelper.WriteLogger(ex.ToString());
                            }
                        }
                    }
                }
                // Reached after a successful save, a cancelled dialog or empty input. Focusing the
                // box and selecting all of its text lets the next scan replace it.
                this.txt_code.IsEnabled = true;
                this.txt_code.Focus();
                this.txt_code.SelectAll();
                //刷新时可能当前天数已经变更，为使账期时间正常刷新
                this.GetDate(this.txt_starttime.Text);
                // Clearing the selection after the grid reload makes the SelectionChanged handler
                // do nothing, so the detail boxes keep the values just written.
                this.Grid_Product.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Returns 0 on success and -1 on failure, filling commodityname, commoditycode and
        /// commoditycount as it goes. A barcode with no valid row in t_commodityex makes Rows[0]
        /// throw, which is the not-found path. Any failure of the sales query lands in the same
        /// catch and shows the same message.
        /// </summary>
        private int CheckExist(string barcode)
        {
            try
            {
                string str = "select commodity_code,commodity_name from t_commodityex where commodity_barcode='" + EscapeSql(barcode) + "' and isvalid = 1";
                DataTable code = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(str).Tables[0];
                this.commodityname = code.Rows[0]["commodity_name"].ToString();
                this.commoditycode = code.Rows[0]["commodity_code"].ToString();
                string startDate = this.txt_starttime.Text;
                // Sales are summed over every t_selldetails row with this barcode created between
                // the period start and now. The query filters on barcode and dates only.
                str = "select sum(selldetails_count) from t_selldetails where commodity_barcode='" + EscapeSql(barcode) + "' and create_date between DateTime('"+startDate+"') and DateTime('"+System.DateTime.Now.ToString()+"')";
                DataTable sellcode = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(str).Tables[0];
                // SUM over no rows returns DBNull, whose ToString is empty, so a commodity with no
                // sales gets "0".
                if (sellcode.Rows[0][0].ToString() == "" || sellcode.Rows[0][0] == null)
                {
                    commoditycount = "0";
                }
                else
                {
                    commoditycount = sellcode.Rows[0][0].ToString();
                }
            }
            catch
            {
                this.GetValue(this.txt_message, "不存在该商品条码的商品,请重试!", "#ff0000");
                txt_code.Text = "";
                return -1;
            }
            return 0;
        }

        //label 显示colum
        private void GetValue(TextBlock _TextBlock, string txt, string colortxt)
        {
            // BeginInvoke queues the update on the window's dispatcher, so the message appears
            // after the current handler returns. colortxt must be text that ColorConverter can
            // parse, e.g. "#ff0000" for red.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                _TextBlock.Text = txt;
                _TextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
            }));
        }

        //取得datagrid内容
        private void GetDate(string StartDate)
        {
            // Selects this machine's check rows with check_date strictly after StartDate. The scan
            // queries use an inclusive between instead.
            string str = @"select commodity_name,commodity_barcode,check_count,sell_count,overplus_count,check_date from t_checkcommodity
                where serverpartcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_ServerPart
                + "' and shopcode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Shop
                + "' and machinecode = '" + TouchCashier.WorkUtils.LocalConfig.Code_Machine
                + "' and check_date>DateTime('" + StartDate + "')";
            try
            {
                DataTable Rows = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(str).Tables[0];

                // The grid settings are re-applied on each load, and ItemsSource is replaced with
                // the new table's DefaultView. Any query error is swallowed, so the grid keeps its
                // previous rows.
                if (Rows != null)
                {
                    this.Grid_Product.CanUserAddRows = false;
                    this.Grid_Product.AutoGenerateColumns = false;
                    this.Grid_Product.SelectionMode = DataGridSelectionMode.Single;
                    this.Grid_Product.ItemsSource = Rows.DefaultView;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// SelectedIndex is -1 after a reload or a cleared selection. Otherwise the selected row's
        /// columns, taken by the names from the GetDate query, are copied into the detail boxes.
        /// </summary>
        private void Grid_Product_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (this.Grid_Product.SelectedIndex != -1)
            {
                var temprows = (DataRowView)(this.Grid_Product.Items[this.Grid_Product.SelectedIndex]);
                DataRow dr = temprows.Row;
                this.txt_barcode.Text = dr["commodity_barcode"].ToString();
                this.txt_commodityname.Text = dr["commodity_name"].ToString();
                this.txt_count.Text = dr["check_count"].ToString();
                this.txt_sellcount.Text = dr["sell_count"].ToString();
                this.txt_stockcout.Text = dr["overplus_count"].ToString();
                this.txt_endtime.Text = dr["check_date"].ToString();
            }
        }
    }
}
