/*
 * Wraps the ProgressAnimation storyboard from the control's resources so callers can show and
 * start it, or hide and stop it, with one call each.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TouchCashier.ChildWindow.MobilePayQuery
{
    /// <summary>
    /// LoadControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadControl : UserControl
    {
        Storyboard sb;

        public LoadControl()
        {
            this.InitializeComponent();
            // Looked up after InitializeComponent, because the XAML resources exist only once that
            // call has run.
            sb = (Storyboard)this.Resources["ProgressAnimation"];
        }

        /// <summary>
        /// 启动动画
        /// </summary>
        public void StartStoryboard()
        {
            this.Visibility = Visibility.Visible;
            sb.Begin();
        }

        /// <summary>
        /// 暂停动画
        /// </summary>
        public void StopStoryboard()
        {
            this.Visibility = Visibility.Collapsed;
            sb.Stop();
        }
    }
}
