/*
 * Holds network test results and settings; both states start false until a test sets them, and the
 * millisecond, count and timeout fields start at zero.
 */
namespace TouchCashier.Model
{
    /// <summary>
    /// 网络测试模型
    /// </summary>
    public class NetworkModel
    {
        public bool InternetState { get; set; } = false ;
        public bool IntranetState { get; set; } = false;
        public decimal InternetMs { get; set; }
        public decimal IntranetMs { get; set; }
        public decimal testCount { get; set; }
        public decimal timeOut { get; set; }
        public decimal NetTestCount { get; set; }
        public decimal NetTimeOut { get; set; }
    }
}
