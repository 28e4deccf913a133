using System;

namespace TouchCashier.WorkUtils.ReportFrom
{
    /// <summary>
    /// 合并小票的分组键（商品编码、名称、售价），三项值相等即为同一组
    /// </summary>
    public class w<T1, T2, T3> : Tuple<T1, T2, T3>
    {
        public w(T1 t1, T2 t2, T3 t3) : base(t1, t2, t3) { }
        public T1 t1 => Item1;
        public T2 t2 => Item2;
        public T3 t3 => Item3;
    }

    /// <summary>
    /// 合并小票的商品行：编码、名称、售价、数量合计、金额合计
    /// </summary>
    public class z<T1, T2, T3, T4, T5>
    {
        public z(T1 code, T2 goodsname, T3 retailprice, T4 count, T5 price)
        {
            this.code = code;
            this.goodsname = goodsname;
            this.retailprice = retailprice;
            this.count = count;
            this.price = price;
        }
        public T1 code { get; }
        public T2 goodsname { get; }
        public T3 retailprice { get; }
        public T4 count { get; }
        public T5 price { get; }
    }
}
