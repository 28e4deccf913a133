/*
 * Polls the local database connection once a second on a background thread until
 * SyBaseHelper.TestConnect succeeds, showing an attempt counter, then closes itself with
 * DialogResult true.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.CommodityManage
{
    /// <summary>
    /// 本地数据库连接检测：启动数据库服务后等待其可以连接
    /// </summary>
    public partial class ConnDetection : Window
    {
        public ConnDetection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 后台线程每秒测试一次连接，连接成功后关闭窗口（DialogResult 为 true）
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                int count = 0;
                while (!SyBaseHelper.TestConnect())
                {
                    count++;
                    Dispatcher.BeginInvoke(new Action(() => txt_Message.Text = $"正在启动本地数据库，请稍候...[{count}]"));
                    Thread.Sleep(1000);
                }
                // count holds the failed tries, so success on the first try logs 1 check and three
                // failures before success log 4.
                LoggerHelper.WriteLogger($"本地数据库连接成功，共检测{count + 1}次。");
                // Marshalled to the UI thread; setting DialogResult closes a window that was
                // opened with ShowDialog.
                Dispatcher.BeginInvoke(new Action(() => DialogResult = true));
            })
            { IsBackground = true }.Start();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            //禁用ALT + F4
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
    }
}
