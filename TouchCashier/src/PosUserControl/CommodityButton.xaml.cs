/*
 * Shows a group of commodity models as one tappable button and passes the whole group back when it
 * is clicked. The constructor labels it with the first model's MultiName and a price, then keeps
 * the list, and Button_Click hands that same list to any Click subscriber.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TouchCashier.Model;

namespace TouchCashier.PosUserControl
{
    /// <summary>
    /// CommodityButton.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityButton : UserControl
    {
        public List<CommodityModel> CommodityModels { get; set; }

        public CommodityButton(List<CommodityModel> commodityModels)
        {
            InitializeComponent();
            // When there are several models, the lowest retail price is shown with a "起" suffix,
            // e.g. prices 12.5 and 9 give "￥9.00 起". An empty list fails on index 0 in either
            // branch.
            if (commodityModels.Count > 1)
            {
                txtName.Text = commodityModels[0].MultiName;
                txtPrice.Text = "￥" + commodityModels.Min(p => p.Commodity_RetailPrice).ToString("F2")+" 起";
            }
            else
            {
                txtName.Text = commodityModels[0].MultiName;
                txtPrice.Text = "￥" + commodityModels[0].Commodity_RetailPrice.ToString("F2");
            }
            this.CommodityModels = commodityModels;
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this.CommodityModels);
            }
        }

        public event CommodityButton_Click Click;

        /// <summary>
        /// 商品选择回调函数
        /// </summary>
        /// <param name="commodityModels"></param>
        public delegate void CommodityButton_Click(List<CommodityModel> commodityModels);
    }
}
