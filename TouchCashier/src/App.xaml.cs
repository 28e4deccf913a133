/*
 * Sets up a WPF cashier app that runs as a single instance and sizes its fonts from the screen
 * width. Unhandled exceptions on the UI thread or any other thread are logged, then the app
 * launches AutoUpdateEx.exe and exits. On startup a named mutex is taken first; a second copy
 * exits at once. Font sizes for the main and second windows are then stored as application
 * resources before MainWindow is built, so the window's resource lookups find them.
 */
#pragma warning disable CS0105
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using TouchCashier.WorkUtils.PublicStore;
#pragma warning restore CS0105

namespace TouchCashier
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created in App_Startup and held in this field so the owned mutex stays referenced for
        /// the whole life of the process.
        /// </summary>
        Mutex mutex;
        public App()
        {
            //UI线程的异常处理
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            //子线程的异常处理
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            //Windows注销事件处理
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
            // Startup shows MainWindow itself, so the window is created only after the
            // single-instance check and the font resources are done.
            Startup += App_Startup;
        }

        /// <summary>
        /// Only writes a log line for logoff or shutdown; it does not cancel the session end or
        /// save any state.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            //Windows正在注销或正在关闭。
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionEndReasons.Logoff:
                    LoggerHelper.WriteLogger("Windows正在注销。");
                    break;
                case Microsoft.Win32.SessionEndReasons.SystemShutdown:
                    LoggerHelper.WriteLogger("Windows正在关闭。");
                    break;
            }
        }

        /// <summary>
        /// Marking the exception handled stops WPF's default crash. The app then starts
        /// AutoUpdateEx.exe by relative path and exits. If the start throws, for example because
        /// the file is absent, the catch still exits, so the process never keeps running after an
        /// error.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LoggerHelper.WriteLogger("主线程发生异常，重新启动系统。错误信息：" + e.Exception.Message);
            e.Handled = true;
            try
            {
                Process.Start("AutoUpdateEx.exe");
                Environment.Exit(0);
            }
            catch (Exception)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs for exceptions from any thread. There is no Handled flag here, so the process ends
        /// either way; this handler logs, starts AutoUpdateEx.exe when it can, and exits.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LoggerHelper.WriteLogger("子线程发生异常，重新启动系统。错误信息：" + (e.ExceptionObject as Exception).Message);
            try
            {
                Process.Start("AutoUpdateEx.exe");
                Environment.Exit(0);
            }
            catch (Exception)
            {
                Environment.Exit(0);
            }
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            bool ret = false;
            // ret becomes true only when this call created the mutex. If another process already
            // holds the name "TouchCashier", ret is false.
            mutex = new Mutex(true, "TouchCashier", out ret);
            
            if (!ret)
            {
                Environment.Exit(0);
                return;
            }

            //根据屏幕大小，设置主窗口默认字体
            MainFontSizeChange();

            //根据屏幕大小，设置第二窗口默认字体
            SecondMainFontSizeChange();

            MainWindow main = new MainWindow();
            main.Show();
        }

        /// <summary>
        /// 根据屏幕大小，设置主窗口默认字体
        /// </summary>
        void MainFontSizeChange()
        {
            //根据屏幕大小，设置主窗口默认字体

            //超大字体 窗口宽度 / 6.5 / 3 * 2 / 5
            double superFontSize = System.Windows.SystemParameters.PrimaryScreenWidth / 6.5 / 3 * 2 / 5;
            // The floor matters on small screens. At 1024 px the formula gives about 21.0, which
            // is raised to 28.
            if (superFontSize < 28)
            {
                superFontSize = 28;
            }
            //商品名称，数量，类别，价格，合计
            Application.Current.Resources.Remove("SuperFontSize");
            Application.Current.Resources.Add("SuperFontSize", superFontSize);


            //Title对话框
            //应收金额，人民币
            double titleFontSize = System.Windows.SystemParameters.PrimaryScreenWidth / 10 / 3 * 2 / 5;
            if (titleFontSize < 18)
            {
                titleFontSize = 18;
            }
            Application.Current.Resources.Remove("TitleFontSize");
            Application.Current.Resources.Add("TitleFontSize", titleFontSize);


            //Tab键盘选项
            //数字 字母 其他  Title对话框*0.9
            double tabFontSize = System.Windows.SystemParameters.PrimaryScreenWidth / 10 / 3 * 2 / 5 * 0.9;
            if (tabFontSize < 16)
            {
                tabFontSize = 16;
            }
            Application.Current.Resources.Remove("TabFontSize");
            Application.Current.Resources.Add("TabFontSize", tabFontSize);

            //Grid
            //价格，合计，Title对话框*0.8
            double gridFontSize = System.Windows.SystemParameters.PrimaryScreenWidth / 10 / 3 * 2 / 5 * 0.8;
            if (gridFontSize < 14)
            {
                gridFontSize = 14;
            }
            Application.Current.Resources.Remove("GridFontSize");
            Application.Current.Resources.Add("GridFontSize", gridFontSize);

            //控件设置默认字体大小
            //提示文字 ， Title对话框*0.7
            double controlFontSize = System.Windows.SystemParameters.PrimaryScreenWidth / 10 / 3 * 2 / 5 * 0.7;
            if (controlFontSize < 12)
            {
                controlFontSize = 12;
            }
            Application.Current.Resources.Remove("ControlFontSize");
            Application.Current.Resources.Add("ControlFontSize", controlFontSize);
        }

        /// <summary>
        /// Mirrors MainFontSizeChange for the Second* keys, but the width comes from the second
        /// entry of Screen.AllScreens, or from the primary width when only one screen exists.
        /// </summary>
        void SecondMainFontSizeChange()
        {
            double SecondScreenWeight = System.Windows.SystemParameters.PrimaryScreenWidth;
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                SecondScreenWeight = System.Windows.Forms.Screen.AllScreens[1].Bounds.Width;
            }

            //根据屏幕大小，设置第二窗口默认字体

            //超大字体 窗口宽度 / 6.5 / 3 * 2 / 5
            double superFontSize = SecondScreenWeight / 6.5 / 3 * 2 / 5;
            if (superFontSize < 28)
            {
                superFontSize = 28;
            }
            //商品名称，数量，类别，价格，合计
            Application.Current.Resources.Remove("SecondSuperFontSize");
            Application.Current.Resources.Add("SecondSuperFontSize", superFontSize);


            //Title对话框
            //应收金额，人民币
            double titleFontSize = SecondScreenWeight / 9 / 3 * 2 / 5;
            if (titleFontSize < 20)
            {
                titleFontSize = 20;
            }
            Application.Current.Resources.Remove("SecondTitleFontSize");
            Application.Current.Resources.Add("SecondTitleFontSize", titleFontSize);


            //Tab键盘选项
            //数字 字母 其他
            double tabFontSize = SecondScreenWeight / 10 / 3 * 2 / 5 ;
            if (tabFontSize < 16)
            {
                tabFontSize = 16;
            }
            Application.Current.Resources.Remove("SecondTabFontSize");
            Application.Current.Resources.Add("SecondTabFontSize", tabFontSize);

            //Grid
            //价格，合计，Title对话框*0.8
            double gridFontSize = SecondScreenWeight / 10 / 3 * 2 / 5 * 0.8;
            if (gridFontSize < 14)
            {
                gridFontSize = 14;
            }
            Application.Current.Resources.Remove("SecondGridFontSize");
            Application.Current.Resources.Add("SecondGridFontSize", gridFontSize);

            //控件设置默认字体大小
            //提示文字 ， Title对话框*0.7
            double controlFontSize = SecondScreenWeight / 10 / 3 * 2 / 5 * 0.7;
            if (controlFontSize < 12)
            {
                controlFontSize = 12;
            }
            Application.Current.Resources.Remove("SecondControlFontSize");
            Application.Current.Resources.Add("SecondControlFontSize", controlFontSize);
        }
    }
}
