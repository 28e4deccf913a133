/*
 * Holds process-wide static state: a last upload time and whether to prompt refreshing the product
 * library.
 */
using System;

namespace TouchCashier.Common
{
    public class PosControl
    {
        /// <summary>
        /// 上次上传时间
        /// </summary>
        public static DateTime ProductAdditionTime { get; set; }
        /// <summary>
        /// 是否提示刷新库
        /// </summary>
        public static bool IsProductOutTime { get; set; }
        
    }
}
