/*
 * Tile that shows a goods type name and raises OptionalBtnClicked when pressed by mouse or touch;
 * when count is above zero it is drawn with a coloured background and white text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TouchCashier.ChildWindow.Material.UserControls
{
    /// <summary>
    /// CommodityTypeButton.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityTypeButton : UserControl
    {
        public delegate void BtnClickHandle(object sender, EventArgs e);

        public event BtnClickHandle OptionalBtnClicked;

        public CommodityTypeButton(string goodsTypeName, decimal count)
        {
            InitializeComponent();
            this.txtTypeName.Text = goodsTypeName;
            // A zero or negative count keeps the default look set in the XAML.
            if (count > 0)
            {
                this.borBack.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));
                this.txtTypeName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (OptionalBtnClicked != null)
                this.OptionalBtnClicked(sender, new EventArgs());
        }

        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            OptionalBtnClicked?.Invoke(sender, new EventArgs());
            // Handling the touch stops WPF from promoting it to a mouse press, which would raise
            // OptionalBtnClicked a second time.
            e.Handled = true;
        }
    }
}
