/*
 * Modal warning that shows BarCode in brackets and returns a yes or no answer through
 * DialogResult. Only btn_sure answers true; Escape and the btn_close, btn_cancel and btn_ok
 * buttons all answer false. Because DialogResult is set, callers open it with ShowDialog, since
 * setting DialogResult on a window shown any other way throws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// CommodityWarningMain.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityWarningMain : Window
    {
        /// <summary>
        /// 商品码
        /// </summary>
        public string BarCode { get; set; }

        public CommodityWarningMain()
        {
            InitializeComponent();
        }

        #region 加载
        /// <summary>
        /// 加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // BarCode is read only here, so it must be set before the window loads; a null value
            // shows as empty brackets.
            tb_MessageCenter.Text = "【" + BarCode + "】";
        }
        #endregion

        #region 按键处理
        /// <summary>
        /// 按键处理
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        this.DialogResult = false;
                        this.Close();
                    }
                    break;
            }
        }
        #endregion

        #region 按钮点击
        /// <summary>
        /// 按钮点击
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by their XAML Name, so a button whose name matches no case
            // closes nothing when clicked.
            string strName = ((Button)sender).Name;
            switch (strName)
            {
                case "btn_close":
                    {
                        this.DialogResult = false;
                        this.Close();
                    }
                    break;
                case "btn_sure":
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                    break;
                case "btn_cancel":
                    {
                        this.DialogResult = false;
                        this.Close();
                    }
                    break;
                case "btn_ok":
                    {
                        this.DialogResult = false;
                        this.Close();
                    }
                    break;

            }
        }
        #endregion

    }
}
