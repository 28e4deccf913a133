/*
 * Builds a labelled icon button with a count badge and re-raises its inner button's click as its
 * own Click event, passing this control as the sender. After loading, it sizes the badge and its
 * own minimum size from the rendered text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TouchCashier.PosUserControl
{
    /// <summary>
    /// ToDoButton.xaml 的交互逻辑
    /// </summary>
    public partial class ToDoButton : UserControl
    {
        public ToDoButton(string content,string imagePath,int count)
        {
            this.InitializeComponent();
            this.txtContent.Text = content;
            this.txtSuperscript.Text = count.ToString();
            this.imgIcon.Source = new BitmapImage(new Uri(imagePath, UriKind.Relative));
            // A zero count hides the badge entirely, while any other value, including a negative
            // one, is shown.
            if (count == 0)
            {
                this.txtSuperscript.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.txtSuperscript.Visibility = Visibility.Visible;
            }
        }

        public event ToDoButton_Click Click;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, e);
            }
        }

        /// <summary>
        /// The badge is at least 20 wide and tall, with half its size as the corner radius, which
        /// makes it round. The control's minimum size scales with the content font, e.g. FontSize
        /// 16 gives MinHeight 58 and MinWidth 194.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            double min = this.txtSuperscript.ActualHeight;
            if (min < 20)
            {
                min = 20;
            }
            this.borderSuperscript.MinWidth = min;
            this.borderSuperscript.MinHeight = min;
            this.borderSuperscript.CornerRadius = new CornerRadius(min / 2);
            this.MinHeight = this.txtContent.FontSize *3.625;
            this.MinWidth = this.txtContent.FontSize * 12.125;
        }

        public delegate void ToDoButton_Click(object sender, RoutedEventArgs e);
    }
}
