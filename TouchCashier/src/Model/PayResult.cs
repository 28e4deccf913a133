using System;
using System.Collections.Generic;

namespace TouchCashier.Model
{
    /// <summary>
    /// Reply of a box payment. Every field is a string, so callers parse numbers such as
    /// trade_score themselves.
    /// </summary>
    public class PayResult
    {
        /// <summary>
        /// 盒子支付流水号
        /// </summary>
        public String trade_no { get; set; }
        /// <summary>
        /// 盒子支付订单
        /// </summary>
        public String trade_num { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>
        public String result_code { get; set; }
        /// <summary>
        /// 返回描述
        /// </summary>
        public String result_desc { get; set; }
        /// <summary>
        /// 交易积分
        /// </summary>
        public String trade_score { get; set; }
        /// <summary>
        /// 交易集合
        /// </summary>
        public List<string> result_data { get; set; }
    }

    /// <summary>
    /// Generic list reply made of an error value, a message and rows of T.
    /// </summary>
    public class MemberPayResult<T>
    {
        /// <summary>
        /// Error indicator held as an int.
        /// </summary>
        public int error { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Rows of the reply. This can be null or empty when nothing is returned.
        /// </summary>
        public List<T> rows { get; set; }
    }
    
}
