/*
 * Ends running instances of named programs and launches programs from the application's base
 * directory. The array overload of KillExe calls the single-name overload once per name, and
 * StartProc logs a failed launch instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using TouchCashier.WorkUtils.PublicStore;

namespace AutoUpdateEx.Utils
{
    /// <summary>
    /// 进程帮助类
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// 结束指定程序（如 TouchCashier.exe）的全部进程，不含本进程
        /// </summary>
        public static void KillExe(string exeName)
        {
            int selfId = Process.GetCurrentProcess().Id;
            // GetProcessesByName takes the name without its extension, so "TouchCashier.exe" is
            // matched as "TouchCashier".
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                if (process.Id == selfId) continue;
                // Waits at most 3 seconds per process; a process still running after that is left
                // alone without an error.
                try { process.Kill(); process.WaitForExit(3000); }
                catch { /*进程已退出或无权限*/ }
            }
        }

        /// <summary>
        /// 结束多个程序
        /// </summary>
        public static void KillExe(string[] exeNames)
        {
            foreach (string exeName in exeNames) KillExe(exeName);
        }

        /// <summary>
        /// 启动程序目录下的程序，失败时记录日志
        /// </summary>
        public static void StartProc(string exeName)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName))
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                });
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("启动程序" + exeName + "失败：" + ex.Message);
            }
        }
    }
}
