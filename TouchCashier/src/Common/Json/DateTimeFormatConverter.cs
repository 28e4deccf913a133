/*
 * Makes Newtonsoft.Json write dates as yyyy/MM/dd, with no time part.
 */
using Newtonsoft.Json.Converters;

namespace TouchCashier.Common.Json
{
    /// <summary>
    /// 日期格式转换（yyyy/MM/dd）
    /// </summary>
    public class DateTimeFormatConverter : IsoDateTimeConverter
    {
        public DateTimeFormatConverter()
        {
            DateTimeFormat = "yyyy/MM/dd";
        }
    }
}
