using System;
using System.Runtime.InteropServices;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 本机时间帮助类
    /// </summary>
    public static class LocalTimeHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME time);

        /// <summary>
        /// 设置本机时间（需管理员权限），成功返回true
        /// </summary>
        public static bool SetLocalDateTime(DateTime dateTime)
        {
            SYSTEMTIME time = new SYSTEMTIME
            {
                wYear = (ushort)dateTime.Year,
                wMonth = (ushort)dateTime.Month,
                wDayOfWeek = (ushort)dateTime.DayOfWeek,
                wDay = (ushort)dateTime.Day,
                wHour = (ushort)dateTime.Hour,
                wMinute = (ushort)dateTime.Minute,
                wSecond = (ushort)dateTime.Second,
                wMilliseconds = (ushort)dateTime.Millisecond
            };
            try
            {
                return SetLocalTime(ref time);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 时间是否在[start,end]时段内；end小于start时时段跨越零点
        /// </summary>
        public static bool LegalTime(DateTime time, TimeSpan start, TimeSpan end)
        {
            TimeSpan timeOfDay = time.TimeOfDay;
            return start <= end ? timeOfDay >= start && timeOfDay <= end : timeOfDay >= start || timeOfDay <= end;
        }

        /// <summary>
        /// 转为Unix时间戳（毫秒）
        /// </summary>
        public static long ConvertDataTimeLong(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }
    }
}
