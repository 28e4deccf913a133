/*
 * Modal prompt asking whether to settle the account again after a recent settlement, with the time
 * span in the message drawn in red; the answer comes back through DialogResult. The message is
 * rebuilt from three Runs each time the window loads, and each key and button below sets
 * DialogResult and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// EndaccountWarningMain.xaml 的交互逻辑
    /// </summary>
    public partial class EndAccountWarningMain : Window
    {
        #region 初始化
        public EndAccountWarningMain()
        {
            InitializeComponent();
        }
        #endregion

        #region 窗口加载
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first drops any inline content from the markup, so only these three runs
            // show; the line break inside the last run puts the question on its own line.
            this.tb_Message.Inlines.Clear();

            this.tb_Message.Inlines.Add(new Run("您"));
            this.tb_Message.Inlines.Add(new Run("在10分钟内") { Foreground = Brushes.Red });
            this.tb_Message.Inlines.Add(new Run("已经结过账\r\n是否重新结账？"));
        }
        #endregion

        #region 按键事件
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Escape sets DialogResult true and Return sets it false; each case returns right
                // after Close, so no further key handling runs.
                case Key.Escape:
                    {
                        this.DialogResult = true;
                        this.Close();
                        return;
                    }
                case Key.Return:
                    {
                        this.DialogResult = false;
                        this.Close();
                        return;
                    }
            }
        }
        #endregion

        #region 按钮点击事件
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only btn_sure yields true; btn_cancel, btn_ok and btn_close all yield false, and any
            // other name leaves the window open.
            string strBtnName = ((Button)sender).Name;

            switch (strBtnName)
            {
                case "btn_sure":
                    {
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                case "btn_cancel":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                case "btn_ok":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
                case "btn_close":
                    {
                        this.DialogResult = false;
                        this.Close();
                        break;
                    }
            }
        }
        #endregion
    }
}
