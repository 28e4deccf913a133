/*
 * Runs a modal dialog for entering a quantity, and sometimes a unit price, for one commodity. The
 * caller reads Count, Price, RetailPrice and AuthorityUser after ShowDialog returns true. The
 * constructor decides whether the price box or the count box starts editable. Enter validates the
 * input and closes with true; Escape or the close button closes with false. The price-change and
 * discount buttons switch between price and quantity modes. When SellWorkerAuthority returns
 * nonzero they first ask for authorisation through CommodityPower and record who gave it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchCashier
{
    /// <summary>
    /// CommodityChoseDetailed.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityChoseDetailed : Window
    {
        /// <summary>
        /// strTitle also decides validation: the stocktaking title turns off the count range check
        /// and all price checks. Number is the initial text of the count box.
        /// </summary>
        private string strName;
        private string strTitle;
        private string Number;
        /// <summary>
        /// 修改数量
        /// </summary>
        public Decimal Count{ get; set; }
        /// <summary>
        /// 修改价格
        /// </summary>
        public Decimal Price { get; set; }
        /// <summary>
        /// 现价
        /// </summary>
        public Decimal RetailPrice { get; set; }
        /// <summary>
        /// 改价界面
        /// </summary>
        private bool IsPrice { get; set; } = false;
        /// <summary>
        /// 是否为称重商品
        /// </summary>
        private bool IsScale { get; set; } = false;
        /// <summary>
        /// 授权员工
        /// </summary>
        public string AuthorityUser { get; set; } = TouchCashier.WorkUtils.LocalConfig.Code_SellWorker;
        /// <param name="name">商品名称</param>
        /// <param name="title">标题</param>
        /// <param name="retailPrice">售价</param>
        /// <param name="number">数量</param>
        public CommodityChoseDetailed(string name, string title, Decimal retailPrice, string number = "1", bool isScale = false, bool isPrice = false, bool isKeyboard = false)
        {
            // isKeyboard disables both price buttons. isPrice puts the dialog in price mode with
            // the count locked; otherwise the count box is focused and fully selected so typing
            // replaces it.
            InitializeComponent();
            this.strName = name;
            this.strTitle = title;
            this.RetailPrice = retailPrice;
            this.Number = number;
            this.IsPrice = isPrice;
            this.IsScale = isScale;
            this.TxtTitle.Text = this.strTitle;
            this.TxtName.Text = this.strName;
            this.TxtRePrice.Text = retailPrice.ToString("F2");
            this.TxtCount.Text = this.Number;
            if (isKeyboard)
            {
                this.btnPriceChange.IsEnabled = false;
                this.btnPriceSale.IsEnabled = false;
            }
            if (isPrice)
            {
                this.TxtCount.IsEnabled = false;
                this.TxtRePrice.IsEnabled = true;
                this.TxtRePrice.Focus();
                this.TxtRePrice.SelectAll();
            }
            else
            {
                this.TxtRePrice.IsEnabled = false;
                this.TxtCount.IsEnabled = true;
                this.TxtCount.Focus();
                this.TxtCount.SelectAll();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    Decimal temp;
                    if (Decimal.TryParse(this.TxtCount.Text, out temp))
                    {
                        // The range check applies only when the title is not the stocktaking title
                        // that CommodityCheck passes. For that title, counts of 0, negative counts
                        // or counts above 999 are accepted.
                        if (this.strTitle != "盘点数量" && (temp <= 0||temp>999))
                        {
                            this.txtmessage.Text = "数量输入范围：1~999";
                            this.TxtCount.Focus();
                            this.TxtCount.SelectAll();
                            return;
                        }
                        // For non-scale commodities 2.5 is rejected, because 2.5 % 1 is 0.5.
                        // "2.00" passes, because 2.00 % 1 is 0.
                        if (!this.IsScale && temp % 1 != 0)
                        {
                            this.txtmessage.Text = "计件商品，请输入整数";
                            this.TxtCount.Focus();
                            this.TxtCount.SelectAll();
                            return;
                        }
                    }
                    else
                    {
                        this.txtmessage.Text = "请输入正确的数量!";
                        this.TxtCount.Focus();
                        this.TxtCount.SelectAll();
                        return;
                    }
                    Decimal price = 0;
                    // The price is validated only outside stocktaking. For stocktaking, price
                    // stays 0.
                    if (this.strTitle != "盘点数量")
                    {
                        if (Decimal.TryParse(this.TxtRePrice.Text, out price))
                        {
                            if (price <= 0)
                            {
                                this.txtmessage.Text = "请输入大于零的售价!";
                                this.TxtRePrice.Focus();
                                this.TxtRePrice.SelectAll();
                                return;
                            }
                        }
                        else
                        {
                            this.txtmessage.Text = "请输入正确的售价!";
                            this.TxtRePrice.Focus();
                            this.TxtRePrice.SelectAll();
                            return;
                        }
                    }
                    // This parse runs in every mode, so TxtRePrice must hold numeric text. In
                    // stocktaking it still holds the "0.00" the constructor wrote.
                    this.Price = Decimal.Parse(this.TxtRePrice.Text);
                    this.Count = Decimal.Parse(this.TxtCount.Text);
                    // RetailPrice is overwritten with the validated price, which is 0 in
                    // stocktaking mode. Outside stocktaking it equals Price.
                    this.RetailPrice = price;
                    this.DialogResult = true;
                    this.Close();
                    break;
                case Key.Escape:
                    this.DialogResult = false;
                    this.Close();
                    break;
            }
            // Alt+F4 comes through as a SystemKey. Marking it handled keeps the dialog from
            // closing without a result.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 输入框按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtCount_KeyDown(object sender, KeyEventArgs e)
        {
            // F16 clears whichever text box raised the event.
            if (e.Key == Key.F16)
            {
                (sender as TextBox).Text = "";
            }
        }
        private void TxtCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            // More than two parts after splitting on '.' means a second dot was typed. The last
            // character is then dropped, e.g. "1.2." becomes "1.2".
            if (box.Text.Split('.').Length > 2)
            {
                box.Text = box.Text.Substring(0, box.Text.Length - 1);
                //光标移动到最后
                box.Select(box.Text.Length, 0);
                this.txtmessage.Text = "错误，只能出现一个小数点！";
            }
        }

        /// <summary>
        /// 点击改价Btn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // A nonzero result means the signed-in cashier lacks the price-change right. The
            // CommodityPower dialog must then succeed, and the user it returns becomes
            // AuthorityUser. With a zero result AuthorityUser keeps its default of
            // Code_SellWorker.
            if (TouchCashier.WorkUtils.LocalConfig.SellWorkerAuthority(TouchCashier.WorkUtils.Other.Enumeration.AuthorityType.变价, TouchCashier.WorkUtils.LocalConfig.CashWorkerInfo.ProwerRight) != 0)
            {
                CommodityPower commodity = new CommodityPower(TouchCashier.WorkUtils.Other.Enumeration.AuthorityType.变价);
                commodity.Owner = this;
                commodity.ShowDialog();
                if (commodity.DialogResult != true)
                {
                    this.txtmessage.Text = "您没有商品改价的权限!";
                    return;
                }
                this.AuthorityUser = commodity.UserName;
            }
            //价格状态
            if (!this.TxtRePrice.IsEnabled)
            {
                // In price mode the button offers the way back to quantity, and the discount
                // button is disabled.
                this.btnPriceChange.Content = "数量修改";
                this.btnPriceSale.IsEnabled = false;
                this.TxtRePrice.IsEnabled = true;
                this.TxtCount.IsEnabled = false;
                this.TxtTitle.Text = "售价修改";
                this.TxtRePrice.Focus();
                this.TxtRePrice.SelectAll();
            }
            //数量状态
            else
            {
                this.btnPriceChange.Content = "单品改价";
                this.btnPriceSale.IsEnabled = true;
                this.TxtRePrice.IsEnabled = false;
                this.TxtCount.IsEnabled = true;
                this.TxtTitle.Text = "数量修改";
                this.TxtCount.Focus();
                this.TxtCount.SelectAll();
            }
        }

        /// <summary>
        /// 点击商品折扣Btn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PriceSaleButton_Click(object sender, RoutedEventArgs e)
        {
            // Authorisation works as for price changes, but for the discount right.
            if (TouchCashier.WorkUtils.LocalConfig.SellWorkerAuthority(TouchCashier.WorkUtils.Other.Enumeration.AuthorityType.优惠,TouchCashier.WorkUtils.LocalConfig.CashWorkerInfo.ProwerRight) != 0)
            {
                CommodityPower commodity = new CommodityPower(TouchCashier.WorkUtils.Other.Enumeration.AuthorityType.优惠);
                commodity.Owner = this;
                commodity.ShowDialog();
                if (commodity.DialogResult != true)
                {
                    this.txtmessage.Text = "您没有商品打折的权限!";
                    return;
                }
                this.AuthorityUser = commodity.UserName;
            }
            Discount discount = new Discount(TouchCashier.WorkUtils.Other.Enumeration.UserInputType.折扣, 0);
            discount.Owner = this;
            discount.ShowDialog();
            // The new price is RetailPrice times the Discount dialog's DiscountPrice, e.g. 10.00 ×
            // 0.8 gives "8.00". RetailPrice is the constructor's price, because it is only
            // reassigned on Enter.
            if (discount.DialogResult == true)
            {
                //从现价计算 
                this.TxtRePrice.Text = (this.RetailPrice * discount.DiscountPrice).ToString("F2");

                //价格状态
                if (!this.TxtRePrice.IsEnabled)
                {
                    this.btnPriceChange.Content = "数量修改";
                    this.btnPriceSale.IsEnabled = false;
                    this.TxtRePrice.IsEnabled = true;
                    this.TxtCount.IsEnabled = false;
                    this.TxtTitle.Text = "售价修改";
                    this.TxtRePrice.Focus();
                    this.TxtRePrice.SelectAll();
                }
                //数量状态
                else
                {
                    this.btnPriceChange.Content = "单品改价";
                    this.btnPriceSale.IsEnabled = true;
                    this.TxtRePrice.IsEnabled = false;
                    this.TxtCount.IsEnabled = true;
                    this.TxtTitle.Text = "数量修改";
                    this.TxtCount.Focus();
                    this.TxtCount.SelectAll();
                }
            }
        }

        /// <summary>
        /// Closing here gives the same false result as Escape.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
