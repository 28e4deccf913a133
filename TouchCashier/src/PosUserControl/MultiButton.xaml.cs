/*
 * Shows one variant of a commodity, namely its Commodity_Rule and retail price, and reports the
 * stored model through OptionalCallBackClick when pressed by mouse or touch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;


namespace TouchCashier.PosUserControl
{
    /// <summary>
    /// MultiButton.xaml 的交互逻辑
    /// </summary>
    public partial class MultiButton : UserControl
    {
        public CommodityModel CommodityModel;

        public MultiButton(CommodityModel commodityModel)
        {
            this.InitializeComponent();
            this.CommodityModel = commodityModel;
            this.txtTypeName.Text = commodityModel.Commodity_Rule;
            this.txtPrice.Text = "￥" + commodityModel.Commodity_RetailPrice.ToString("F2");
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OptionalCallBackClick?.Invoke(CommodityModel);
        }

        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the touch as handled stops WPF from promoting it to a mouse event, so one
            // tap raises the callback once instead of through both handlers. The null arguments
            // are not read.
            e.Handled = true;
            Grid_MouseDown(null, null);
        }

        /// <summary>
        /// 选项卡点击回调函数
        /// </summary>
        /// <param name="commodityModel"></param>
        public delegate void CallBackClick(CommodityModel commodityModel);
        public event CallBackClick OptionalCallBackClick;
    }
}
