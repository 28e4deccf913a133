/*
 * Runs the exit-time upload on a background thread, then asks the user what to do next and acts on
 * it. The worker gathers every step's text in messageLog, writes it as one log entry and passes a
 * result message to UploadEnd on the UI thread. UploadEnd shows UploadPrompt, then shuts Windows
 * down, exits, restarts through the updater or just closes this window.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ZipFile;

namespace TouchCashier.ChildWindow.CommodityManage
{
    /// <summary>
    /// 退出系统前上传数据：打包日志、上传数据压缩包与账期数据，完成后选择重新登录、关机或退出
    /// </summary>
    public partial class DataUpload : Window
    {
        /// <summary>
        /// 传给 UploadPrompt：true 时必须选择一项操作，不能取消
        /// </summary>
        private bool IsUpLoad { get; set; }

        public DataUpload(bool isUpLoad)
        {
            InitializeComponent();
            IsUpLoad = isUpLoad;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                // Each step appends to this one string through its ref parameter, so a single log
                // entry keeps the whole sequence.
                string messageLog = "//------【" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "】退出系统数据上传------//\r\n";
                bool isSuccess = false;
                try
                {
                    ZipFileIntervalData.CreateLogZipFile(DateTime.Now, ref messageLog);
                    isSuccess = ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref messageLog);
                    // The upload call is placed before && so the end-account upload still runs
                    // when the zip upload failed; isSuccess is true only if both return true.
                    isSuccess = CloudTransfer.EndAccountUploadByNew(ref messageLog) && isSuccess;
                }
                catch (Exception ex)
                {
                    messageLog += "退出系统数据上传异常：" + ex.Message + "\r\n";
                }
                LoggerHelper.WriteLogger(messageLog);
                Dispatcher.BeginInvoke(new Action(() => UploadEnd(isSuccess ? "数据上传完成。" : "数据上传未完成，将在下次启动后继续上传。")));
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// 上传结束：按用户选择关机、退出或重新启动，取消则回到登录界面
        /// </summary>
        private void UploadEnd(string message)
        {
            UploadPrompt prompt = new UploadPrompt(message, IsUpLoad) { Owner = this };
            prompt.ShowDialog();
            LoggerHelper.WriteLogger("用户选择了【" + EnumHelper.GetEnumDesc(prompt.Result) + "】");
            switch (prompt.Result)
            {
                case Enumeration.MessageResult.ShutDown:
                    try
                    {
                        LocalConfig.UpdateLocalConfig("autologon", "0");
                        // shutdown.exe -s -f -t 0 shuts Windows down at once and forces programs
                        // to close; each exit branch sets autologon to 0 first.
                        Process.Start("shutdown.exe", "-s -f -t 0");
                    }
                    catch
                    {
                        new MessageWarningMain(false, "关机失败,请手动关机!") { Owner = this }.ShowDialog();
                        // If the shutdown command can't be started, the user is told to power off
                        // by hand and the program exits anyway.
                        Environment.Exit(0);
                    }
                    break;
                case Enumeration.MessageResult.Close:
                    LocalConfig.UpdateLocalConfig("autologon", "0");
                    Environment.Exit(0);
                    break;
                case Enumeration.MessageResult.Restart:
                    try
                    {
                        LocalConfig.UpdateLocalConfig("autologon", "0");
                        // Launches AutoUpdateEx.exe, then exits whether or not the launch worked.
                        Process.Start("AutoUpdateEx.exe");
                    }
                    catch { }
                    Environment.Exit(0);
                    break;
            }
            // Reached after the shutdown command has started, or for any other prompt result.
            Close();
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
