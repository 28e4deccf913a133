/*
 * Appends timestamped text to a per-day log file in the Log folder under the application base
 * directory. Writes are serialised with one shared lock, and any write error is swallowed. The
 * one-argument overload prefixes the time and picks the day's file name, then calls the
 * two-argument overload. That overload also appends a marker line when more than 30 minutes
 * separate this write from the previous one.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace TouchCashier.WorkUtils.PublicStore
{
    public class LoggerHelper
    {
        public static string path = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 上次写日志的时间
        /// </summary>
        public static DateTime LastLogTime { get; set; }

        /// <summary>
        /// Write_Logger
        /// </summary>
        /// <param name="LogData"></param>
        public static void WriteLogger(string LogData)
        {
            LogData = DateTime.Now.ToLongTimeString() + ":" + LogData;
            // Replaces CRLF with the platform newline.
            LogData = LogData.Replace("\r\n", Environment.NewLine);
            var LogFileName = "日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log";
            WriteLogger(LogFileName, LogData);
        }

        private static ReaderWriterLockSlim LogWriteLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Write_Logger
        /// </summary>
        /// <param name="logFileName"></param>
        /// <param name="logData"></param>
        public static void WriteLogger(string logFileName, string logData)
        {
            try
            {
                // LastLogTime is MinValue until the first write, so the first write never gets the
                // marker. After that, any gap over 30 minutes in either direction adds the marker,
                // whether the clock changed or the log was simply idle.
                if (LastLogTime != DateTime.MinValue)
                {
                    var minutes = DateTime.Now.Subtract(LastLogTime).TotalMinutes;
                    if (minutes > 30 || minutes < -30)
                    {
                        logData += "////////-------------------------------发现收银机时间跳转---------------------//////" + Environment.NewLine;
                    }
                }
                LastLogTime = DateTime.Now;
                // The write lock lets only one thread at a time create or append to log files, and
                // the finally block releases it.
                LogWriteLock.EnterWriteLock();
                var logFile = Path.Combine(path, "Log", logFileName);
                if (!Directory.Exists(Path.Combine(path, "Log"))) Directory.CreateDirectory(Path.Combine(path, "Log"));
                if (!File.Exists(logFile))
                {
                    File.Create(logFile).Close();
                }
                using (FileStream fs = new FileStream(logFile, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter SW = new StreamWriter(fs))
                    {
                        SW.WriteLine(logData);
                    }
                    fs.Close();
                }
            }
            catch { }
            finally
            {
                LogWriteLock.ExitWriteLock();
            }
        }
    }
}
