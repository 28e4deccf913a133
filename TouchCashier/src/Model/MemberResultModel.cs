using System;

namespace TouchCashier.Model
{
    /// <summary>
    /// Container for the nested reply types of the member API. The class is internal to the
    /// assembly.
    /// </summary>
    class MemberResultModel
    {
        /// <summary>
        /// 新会员接口返回模型
        /// </summary>
        public class MemberAPIResult<T>
        {
            /// <summary>
            /// In this envelope the code is an int, while MemberPayResultModel uses a string code.
            /// Keep both as they are, because each must match its own reply.
            /// </summary>
            public int Result_Code { get; set; }
            /// <summary>
            /// Description that goes with Result_Code.
            /// </summary>
            public string Result_Desc { get; set; }
            /// <summary>
            /// Typed payload. It is the default of T when the reply carries no data.
            /// </summary>
            public T Result_Data { get; set; }
        }
        /// <summary>
        /// 结算接口返回信息
        /// </summary>
        public class MemberPayAPIResult
        {
            #region 充值信息
            /// <summary>
            /// 会员ID
            /// </summary>
            public int memberShipId { get; set; }
            /// <summary>
            /// 会员名称
            /// </summary>
            public string memberName { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string ticketCode { get; set; }
            /// <summary>
            /// 平台编号
            /// </summary>
            public string platformCode { get; set; }
            /// <summary>
            /// 优惠券ID
            /// </summary>
            public int? couponId { get; set; }
            /// <summary>
            /// 优惠券名称
            /// </summary>
            public string couponName { get; set; }
            /// <summary>
            /// 应用储值余额
            /// </summary>
            public decimal? usedAmount { get; set; }
            /// <summary>
            /// 应用优惠金额
            /// </summary>
            public decimal? couponAmount { get; set; }
            /// <summary>
            /// 订单实扣金额(usedAmount + couponAmount)
            /// </summary>
            public decimal factAmount { get; set; }
            /// <summary>
            /// 当前消费积分
            /// </summary>
            public decimal currentPoint { get; set; }
            #endregion
            #region 账务信息
            /// <summary>
            /// 交易时间
            /// </summary>
            public DateTime orderDate { get; set; }
            /// <summary>
            /// 服务区
            /// </summary>
            public string serverpartName { get; set; }
            /// <summary>
            /// 服务点(收银点)
            /// </summary>
            public string serverpartShopName { get; set; }
            /// <summary>
            /// 机器码
            /// </summary>
            public string machineCode { get; set; }
            /// <summary>
            /// 操作类型(0=充值1=消费2=撤销)
            /// </summary>
            public int recodeType { get; set; }
            /// <summary>
            /// 充值金额
            /// </summary>
            public decimal recodeAmount { get; set; }
            /// <summary>
            /// 消费积分
            /// </summary>
            public decimal consumePoint { get; set; }
            /// <summary>
            /// 会员积分
            /// </summary>
            public decimal memberPoint { get; set; }
            /// <summary>
            /// 支付状态：N=未支付；Y=已支付
            /// </summary>
            public string payState { get; set; }
            #endregion
        }
        /// <summary>
        /// 会员信息查询接口
        /// </summary>
        public class MemberInfoResult
        {
            /// <summary>
            /// 所属服务区名称
            /// </summary>
            public String Company_Name { get; set; }
            /// <summary>
            /// 服务器操作时间
            /// </summary>
            public DateTime Operate_Date { get; set; }
            /// <summary>
            /// 性别（0：不详，1：男，2：女）
            /// </summary>
            public Int32 Membership_Sex { get; set; }
            /// <summary>
            /// 会员ICCard
            /// </summary>
            public String Membership_Card { get; set; }
            /// <summary>
            /// 会员IC卡状态：空=无卡，0=已解绑，1=已绑定
            /// </summary>
            public int? ICCard_Statue { get; set; }
            /// <summary>
            /// 会员等级
            /// </summary>
            public Int32 Membership_Level { get; set; }
            /// <summary>
            /// 会员卡号
            /// </summary>
            public String Membership_Code { get; set; }
            /// <summary>
            /// 出生日期
            /// </summary>
            public String Membership_Birthday { get; set; }
            /// <summary>
            /// 会员家庭住址
            /// </summary>
            public String Membership_Address { get; set; }
            /// <summary>
            /// 会员ID
            /// </summary>
            public Int32 Membership_Id { get; set; }
            /// <summary>
            /// 会员卡类型（0=记名卡，1=不记名卡）
            /// </summary>
            public Int32 Membership_Type { get; set; }
            /// <summary>
            /// 会员姓名
            /// </summary>
            public String Membership_Name { get; set; }
            /// <summary>
            /// 会员手机
            /// </summary>
            public String Membership_Mobilephone { get; set; }
            /// <summary>
            /// 会员积分
            /// </summary>
            public Decimal? Membership_Point { get; set; }
            /// <summary>
            /// 会员余额
            /// </summary>
            public Decimal Account_Balance { get; set; }
            /// <summary>
            /// 服务区简称
            /// </summary>
            public string Company_ShortName { get; set; }
        }
    }
}
