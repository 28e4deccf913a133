/*
 * Holds the enums whose numbers are the codes stored in the tables or exchanged with the cloud,
 * and whose names in several cases double as text (table and folder names, window titles, stored
 * strings). CouponType, MobilePayType and PaymentnType are built by casting PaymentType members,
 * so their values always equal PaymentType's. Description attributes carry the Chinese display
 * labels. Changing any value changes what is read from or written to those columns.
 */
using System.ComponentModel;

namespace TouchCashier.WorkUtils.Other
{
    /// <summary>
    /// 枚举集合
    /// </summary>
    public static class Enumeration
    {
        /// <summary>
        /// 异常类型（T_YsAbnormality.Abnormality_Type）：1000销售清除类，2000钱箱类，3000收银员操作类
        /// </summary>
        public enum AbnormalType
        {
            /// <summary>
            /// Values are explicit because the number is what gets stored in the abnormality
            /// record; renumbering a member changes the meaning of rows already saved.
            /// </summary>
            ProdectDeleteRow = 1010,
            ProdectDeleteAll = 1020,
            SaleOutTimeTransation = 1030,
            AbnormalTransaction = 1040,
            NoSaleOpenBox = 2010,
            RefundSale = 3010,
            RevisionPrice = 3020,
            DiscountRow = 3030,
            DiscountAll = 3040,
            小票重打 = 3050,
            超时重打小票 = 3060,
            单品数量超限 = 3070,
            单笔金额超限 = 3080
        }

        /// <summary>
        /// 收银员权限，值为权限串ProwerRight中的字符位置
        /// </summary>
        public enum AuthorityType
        {
            /// <summary>
            /// Members take the implicit values 0 to 14, which are the character indices into the
            /// right string: 销售 reads index 0 and 稽查报表 reads index 14. Inserting a member shifts
            /// every later index.
            /// </summary>
            销售, 退货, 变价, 优惠, 改数量, 行清, 总清, 挂解单, 钱箱, 钱箱密码,
            小票重打, 超时小票重打, 收银报表, 单品报表, 稽查报表
        }

        /// <summary>
        /// 销售端分类类型
        /// </summary>
        public enum CategoryType { 类别 }

        /// <summary>
        /// 云端商品状态
        /// </summary>
        public enum Commodity_State { 无效 = 0, 有效 = 1 }

        /// <summary>
        /// 券类型（T_YsSellMaster.Coupon_Type），与PaymentType的券类编码一致
        /// </summary>
        public enum CouponType
        {
            /// <summary>
            /// These come out as 2010 to 2040. The audit report query treats Coupon_Type 2010 as
            /// internal purchase and every other coupon type as coupon pay.
            /// </summary>
            InternalConsumption = (int)PaymentType.CouponInternal,
            EleCoupon = (int)PaymentType.CouponVip,
            BusCoupon = (int)PaymentType.CouponBus,
            GroupMeal = (int)PaymentType.CouponGroup
        }

        /// <summary>
        /// 客显指示灯（ESC s n）：0全灭，2总计
        /// </summary>
        public enum CustomerDispiayType { Clear = 0, Total = 2 }

        /// <summary>
        /// 备份数据类型，名称即表名及备份目录名
        /// </summary>
        public enum DataBackupType
        {
            /// <summary>
            /// ToString of a member gives the folder name. For example, PayMobileHelper deletes
            /// from DataBackup\&lt;period code&gt;\T_YSMOBILEPAY_SELL\&lt;pay code&gt;, so renaming
            /// a member moves its backups.
            /// </summary>
            T_ENDACCOUNT_NEW, T_PERSONSELL_NEW, T_COMMODITYSALE_NEW, T_YSSELLMASTER, T_YSSELLDETAILS,
            T_YSMOBILEPAY, T_YSMOBILEPAY_SELL
        }

        /// <summary>
        /// 电子码解码类型，值为23位电子码中该段的长度
        /// </summary>
        public enum DecodeType { MemberORCoupon = 11, Owner = 6 }

        /// <summary>
        /// 结账类型
        /// </summary>
        public enum EndaccountType { CheckAmount, AuditAccount, WorkAccount, PersonAccount }

        /// <summary>
        /// 厨房打印机，值为商品的厨打序号（1000为未配置厨打的商品，归厨打1）
        /// </summary>
        public enum KitchenPrinter
        {
            [Description("厨打1")] KitchenPrinter1 = 1000,
            [Description("厨打2")] KitchenPrinter2 = 2000,
            [Description("厨打3")] KitchenPrinter3 = 3000,
            [Description("厨打4")] KitchenPrinter4 = 4000
        }

        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LoggerType
        {
            公共通知, 自定义类, 收银工号, 指令稽核, 促销活动, 机器配置, 移动支付参数配置, 日结统计差异,
            更换业态, 登录通知, 上传现场稽查, 租金到期提醒
        }

        /// <summary>
        /// 会员支付方式，名称大写后存入库
        /// </summary>
        public enum MemberPayTpye { Benefits }

        /// <summary>
        /// 退出提示选择结果
        /// </summary>
        public enum MessageResult
        {
            [Description("取消")] Cancel,
            [Description("关机")] ShutDown,
            [Description("退出系统")] Close,
            [Description("重新登录")] Restart
        }

        /// <summary>
        /// 业主单位，值为云端业主单位ID（OwnerUnit_ID）
        /// </summary>
        public enum OwnerUnitName
        {
            /// <summary>
            /// Only ahyd is set explicitly; the rest count up from it, so gsyw is 2 and eltara is
            /// 11. Any other ID is undefined, and OwnerLogoHelper then falls back to folder 0.
            /// </summary>
            ahyd = 1, gsyw, stig, gzhd, gshy, qhzy, zjwzgs, garvevex, melvitor, lorsanix, eltara
        }

        /// <summary>
        /// 支付状态（MobilePay_State）：0人工确认，1支付成功
        /// </summary>
        public enum PayState { 人工确认 = 0, 支付成功 = 1 }

        /// <summary>
        /// 付款码类型，名称小写后为客屏样式
        /// </summary>
        public enum PaymentCodeType { ErrorCode, MemberCoupon, MemberECodeNew, MemberECodeOld, Wechat, Alipay, UnionPay }

        /// <summary>
        /// 支付方式（T_YsSellMaster.Payment_Type / Coupon_Type），名称大写后为移动支付类型
        /// </summary>
        public enum PaymentType
        {
            /// <summary>
            /// The audit queries compare Payment_Type with 1000, 1040 and 1050 for cash, bank card
            /// and member pay. The upper-cased names WECHAT, ALIPAY and UNIONPAY match the
            /// MobilePay_PaymentType strings those queries test.
            /// </summary>
            [Description("无")] Unknown = 0,
            [Description("现金")] Cash = 1000,
            Wechat = 1010,
            Alipay = 1020,
            Unionpay = 1030,
            [Description("银行卡")] Bank = 1040,
            Memberpay = 1050,
            MobilePay = 1060,
            [Description("企业会员")] CouponInternal = 2010,
            [Description("电子优惠券")] CouponVip = 2020,
            [Description("大巴券")] CouponBus = 2030,
            [Description("团购餐")] CouponGroup = 2040
        }

        /// <summary>
        /// 退款方式
        /// </summary>
        public enum ReturnType { MOBILEPAY, MEMBER, CASH, TICKET }

        /// <summary>
        /// 满意度（T_UserSatisfaction.IsSatisfied）
        /// </summary>
        public enum Satisfaction { 不满意 = 0, 满意 = 1 }

        /// <summary>
        /// 流水类型（T_YsSellMaster.SellMaster_Type）
        /// </summary>
        public enum SellMasterType { 普通流水 = 1000, 促销活动 = 1010, 在线订单 = 1030, 销售退货 = 1050 }

        /// <summary>
        /// 云端指令数据类型，值为与云端往来的指令编码
        /// </summary>
        public enum TableDataType
        {
            /// <summary>
            /// The 10xx codes are data issued to the machine, the 20xx codes are uploads from it,
            /// and 3000 is SQL for the machine to run.
            /// </summary>
            [Description("门店资料")] IssueShopInfoToMachine = 1000,
            [Description("商品类型")] IssueCommodityTypeToMachine = 1010,
            [Description("商品资料")] IssueCommodityInfoToMachine = 1020,
            [Description("收银员信息")] IssueSellWorkerInfoToMachine = 1030,
            [Description("审批信息")] IssueAuditTaskInfoToMachine = 1040,
            [Description("促销活动")] IssuePromotionToMachine = 1050,
            [Description("移动支付配置")] IssueMobileConfigToMachine = 1060,
            [Description("配置信息")] IssueConfigurationToMachine = 1070,
            [Description("线上订单")] IssueOnlineBillToMachine = 1080,
            [Description("日结数据")] UploadEndaccount = 2000,
            [Description("数据文件")] UploadZipFile = 2010,
            [Description("重建数据文件")] RebuildZipFile = 2020,
            [Description("收银机系统日志")] UploadSystemLog = 2030,
            [Description("收银机SQL语句")] ExecutionSQL = 3000
        }

        /// <summary>
        /// 用户输入类型，名称作为输入窗口标题
        /// </summary>
        public enum UserInputType { 折扣, 优惠, 会员卡, 桌号, 消费券, 流水补录, 参数配置, 电子秤, 验证码, 练习模式 }

        /// <summary>
        /// 在线订单状态（T_SaleBill.SaleBill_State）：1已支付，10待出单，60交易成功
        /// </summary>
        public enum EnumOrderState { Confirm = 1, Accept = 10, FinishOnline = 60 }

        /// <summary>
        /// 电子发票服务商（配置InvoiceOperators）
        /// </summary>
        public enum InvoiceOperators { nnfp = 1001, hxfp = 1002 }

        /// <summary>
        /// 移动支付方式，与PaymentType编码一致
        /// </summary>
        public enum MobilePayType
        {
            /// <summary>
            /// The values are 1010, 1020 and 1030. WeChat is cased differently from
            /// PaymentType.Wechat, but both upper-case to WECHAT.
            /// </summary>
            WeChat = (int)PaymentType.Wechat,
            Alipay = (int)PaymentType.Alipay,
            Unionpay = (int)PaymentType.Unionpay
        }

        /// <summary>
        /// 其他支付方式，与PaymentType编码一致
        /// </summary>
        public enum PaymentnType { BankCard = (int)PaymentType.Bank, Member = (int)PaymentType.Memberpay }
    }
}
