namespace TouchCashier.Model
{
    /// <summary>
    /// 会员模型(会员信息查询、会员验证码发送、会员验证码核对记录返回类)
    /// </summary>
    public class StructMember
    {
        /// <summary>
        /// 会员序号
        /// </summary>
        public string MemberID { get; set; }

        /// <summary>
        /// 会员编号
        /// </summary>
        public string MemberCode { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// 会员手机号
        /// </summary>
        public string MemberPhone { get; set; }

        /// <summary>
        /// 减免金额
        /// </summary>
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// 相加金额
        /// </summary>
        public int MemberPlus { get; set; } = 0;

        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal DiscountRate { get; set; } = 1;
    }

}
