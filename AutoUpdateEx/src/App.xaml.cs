/*
 * On startup a new MainWindow is created and shown; no other startup work happens in this class.
 */
using System.Windows;

namespace AutoUpdateEx
{
    /// <summary>
    /// 自动更新程序；进程由更新流程结束时自行退出（Environment.Exit），关闭窗口不结束进程
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
