/*
 * Check tile that flips between checked and unchecked on each press, swapping its state image,
 * check colour and border, then reports the new state through OptionalCallBackClick. Touch presses
 * reuse the mouse handler, so both inputs go through the same toggle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace TouchCashier.ChildWindow.Material.UserControls
{
    /// <summary>
    /// MateralChioseButton.xaml 的交互逻辑
    /// </summary>
    public partial class MateralChioseButton : UserControl
    {
        public delegate void CallBackClick(object sender, bool IsChecked);

        public event CallBackClick OptionalCallBackClick;

        public bool IsChecked = false;

        public MateralChioseButton(string TypeName)
        {
            InitializeComponent();
            this.txtTypeName.Text = TypeName;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The branch reads the old state: a checked tile becomes unchecked and reports false,
            // and an unchecked tile becomes checked and reports true.
            if (IsChecked)
            {
                this.imgState.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Material/未选中.png", UriKind.Relative));
                this.borCheck.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b1b1b1"));
                this.borBack.BorderThickness = new Thickness(0, 0, 0, 0);
                this.IsChecked = false;

                if (OptionalCallBackClick != null)
                    this.OptionalCallBackClick(this, false);
            }
            else
            {
                this.imgState.Source = new BitmapImage(new Uri("/libESImage;Component/Image/Material/选中.png", UriKind.Relative));
                this.borCheck.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1abf98"));
                this.borBack.BorderThickness = new Thickness(0, 1, 1, 1);
                this.IsChecked = true;

                if (OptionalCallBackClick != null)
                    this.OptionalCallBackClick(this, true);
            }
        }

        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the touch handled keeps WPF from promoting it to a mouse press, which would
            // call Grid_MouseDown again and undo the toggle.
            e.Handled = true;
            // Passing nulls works because Grid_MouseDown never reads its arguments.
            this.Grid_MouseDown(null,null);
        }
    }
}
