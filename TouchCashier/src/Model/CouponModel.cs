using Newtonsoft.Json;

namespace TouchCashier.Model
{
    /// <summary>
    /// Wrapper for a coupon reply from the back end. The results come as an array under
    /// ResultObject.
    /// </summary>
    public class CouponModel
    {
        /// <summary>
        /// One entry per coupon result. Check for null or an empty array before reading the first
        /// element.
        /// </summary>
        public Resultobject[] ResultObject { get; set; }
    }

    /// <summary>
    /// One coupon or consumption result. The amount fields are decimals and the IDs are ints.
    /// </summary>
    public class Resultobject
    {
        /// <summary>
        /// 消费记录ID（后台返回）
        /// </summary>
        public int ConsumptionRecordId { get; set; }
        /// <summary>
        /// 请求结果（后台返回）
        /// </summary>
        public string ResultCode { get; set; }
        /// <summary>
        /// 请求描述（后台返回）
        /// </summary>
        public string ResultDesc { get; set; }
        /// <summary>
        /// 优惠券名称（后台返回）
        /// </summary>
        public string CouponName { get; set; }
        /// <summary>
        /// 优惠券文字（后台返回）
        /// </summary>
        public string CouponText { get; set; }
        /// <summary>
        /// 优惠券规则ID（后台返回）
        /// </summary>
        public int CouponId { get; set; }
        /// <summary>
        /// 优惠券会员ID(发送优惠券ID)（后台返回）
        /// </summary>
        public int CouponSendId { get; set; }
        /// <summary>
        /// 优惠券编号（后台返回）
        /// </summary>
        public string CouponCode { get; set; }
        /// <summary>
        /// 订单金额（后台返回）
        /// </summary>
        public decimal OrderAmount { get; set; }
        /// <summary>
        /// 优惠券金额（后台返回）
        /// </summary>
        public decimal CouponAmount { get; set; }
        /// <summary>
        /// 消费金额（后台返回）
        /// </summary>
        public decimal PayAmount { get; set; }
        /// <summary>
        /// 实收金额(PayAmount-UsedAmount)（后台返回）
        /// </summary>
        public decimal FactAmount { get; set; }
        /// <summary>
        /// 当前积分（后台返回）
        /// </summary>
        public decimal CurrentPoint { get; set; }
        /// <summary>
        /// 应用储值余额（后台返回）
        /// </summary>
        public decimal UsedAmount { get; set; }
    }

}
