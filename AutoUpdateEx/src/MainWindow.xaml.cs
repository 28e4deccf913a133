/*
 * Shows update progress: the window binds to its own view model and, once first rendered, runs
 * that model's update on a separate thread so the window keeps drawing.
 */
using System.Threading;
using System.Windows;
using AutoUpdateEx.ViewModels;

namespace AutoUpdateEx
{
    /// <summary>
    /// 更新进度窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel viewModel = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
            // 窗口显示后在后台线程执行更新（含阻塞的WebService调用与文件复制）
            ContentRendered += (s, e) => new Thread(viewModel.UpdateApplication).Start();
        }
    }
}
