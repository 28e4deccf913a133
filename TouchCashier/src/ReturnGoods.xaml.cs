/*
 * Shows the lines of an earlier sale as a return and reports whether it was confirmed. The caller
 * passes the sale code and its cash and mobile pay amounts. On load, the sale's detail rows are
 * read into the public CommodityTable with counts, discounts and amounts negated, shown in the
 * grid, and summed. Confirming with the button or Enter sets DialogResult true; Esc or the close
 * button set it false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// 退货窗口
    /// </summary>
    public partial class ReturnGoods : Window
    {
        #region 构造函数
        /// <summary>
        /// The stored values are only read in Window_Loaded.
        /// </summary>
        public ReturnGoods(string sellMasterCode, decimal cashPayAmount, decimal mobilePayAmount)
        {
            InitializeComponent();

            this.MobilePayAmount = mobilePayAmount;
            this.SellMasterCode = sellMasterCode;
            this.CashPayAmount = cashPayAmount;
        }
        #endregion

        #region 字段属性
        /// <summary>
        /// Null until Window_Loaded runs; the columns carry the aliases given in the load query.
        /// </summary>
        public DataTable CommodityTable { get; set; }

        private decimal MobilePayAmount { get; set; }

        private decimal CashPayAmount { get; set; }

        private string SellMasterCode { get; set; }
        #endregion

        #region 界面事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Count, off-price and amount are negated so that a line sold as 2 for 10.00 shows -2
            // and -10.00; the unit price keeps its sign, and a null off-price becomes 0.
            string strSql = @"Select Commodity_Code,Commodity_Type,Commodity_Symbol,
                    SellDetails_Count * -1 As Count,SellDetails_Price As Commodity_RetailPrice,
                    IsNull(SellDetails_OffPrice,0) *-1 As Discount_Rate,SellDetails_Amount * -1 As Price,
                    Commodity_Name,Commodity_Barcode,Commodity_Name As PrintGoodsName,
                    Null As TicketPrefix,Null As PromotionID  
                From T_YsSellDetails Where SellMaster_Code= '" + (SellMasterCode == null ? null : SellMasterCode.Replace("'", "''")) + @"' ";
            CommodityTable = SyBaseHelper.QueryOdbc(strSql).Tables[0];

            // The totals are read from the negated columns, so they come out negative, such as
            // -2.00.
            decimal sumCountAmount = (decimal)CommodityTable.Compute("Sum(count)", "");
            decimal sumSellAmount = (decimal)CommodityTable.Compute("Sum(price)", "");

            //断开数据源关联
            dgCommodity.AutoGenerateColumns = false;
            //添加单选
            dgCommodity.SelectionMode = DataGridSelectionMode.Single;

            dgCommodity.ItemsSource = CommodityTable.DefaultView;
            // Scrolls to the last line of the sale.
            dgCommodity.ScrollIntoView(dgCommodity.Items[dgCommodity.Items.Count - 1]);
            txtSumCount.Text = sumCountAmount.ToString("F2");
            txtSumAmount.Text = sumSellAmount.ToString("F2");
            // Pay amounts are shown negated as refunds, so 30 becomes -30.00.
            txtCashPay.Text = (CashPayAmount * -1M).ToString("F2");
            txtMobilePay.Text = (MobilePayAmount * -1M).ToString("F2");
        }

        /// <summary>
        /// 确认点击按钮
        /// </summary>
        private void EnterButton_Click(object sender, RoutedEventArgs e)
        {
            // true tells the caller the return was confirmed.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 窗口快捷键事件
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Esc cancels and Enter confirms, matching the two buttons.
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
            else if (e.Key == Key.Return)
            {
                this.DialogResult = true;
                this.Close();
            }

            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers row headers from 1, so the first line shows 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }
        #endregion
    }
}
