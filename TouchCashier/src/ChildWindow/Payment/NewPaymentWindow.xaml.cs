/*
 * A modal WPF checkout window that settles a sale of TotalAmount through one or more tenders:
 * cash, mobile payment, bank card bookkeeping, e-coupons, bus or group vouchers, and
 * enterprise-member or points deductions. Each handler opens a child dialog (PaymentCash,
 * PaymentElectronic or PaymentHoft), passing the running PayAmount and TotalAmount. It then folds
 * the dialog's result into PayAmount and the shared PaymentDetail. When a tender covers the rest,
 * the window sets DialogResult to true and closes, so the caller can read PaymentDetail and the
 * result fields. Otherwise it shows the remaining balance and waits for another tender. Cancelling
 * offers to return a used e-coupon, and Window_Closing settles any points deduction on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TouchCashier.ChildWindow.UserWindow;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Sales;
using static TouchCashier.WorkUtils.LocalConfig;

namespace TouchCashier.ChildWindow.Payment
{
    /// <summary>
    /// NewPaymentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewPaymentWindow : Window
    {
        #region   对象实体

        /// <summary>
        /// 交易总金额
        /// </summary>
        private decimal TotalAmount { get; set; }

        /// <summary>
        /// 实际支付金额
        /// </summary>
        private decimal PayAmount { get; set; }

        /// <summary>
        /// 商品详情
        /// </summary>
        private DataTable CommodityTable { get; set; }

        /// <summary>
        /// 计时器
        /// </summary>
        private DispatcherTimer Timer_Message { get; set; }

        /// <summary>
        /// 辅助服务
        /// </summary>
        private Auxiliary PayAuxiliary { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string MemberCard { get; set; }

        /// <summary>
        /// 会员编号
        /// </summary>
        public string MemberId { get; set; }

        /// <summary>
        /// 支付枚举
        /// </summary>
        public PayState MobilePayState { get; set; }

        /// <summary>
        /// 支付流水
        /// </summary>
        public String ResultTradeNo { get; set; }

        /// <summary>
        /// 退款流水
        /// </summary>
        public String ResultTradeNum { get; set; }

        /// <summary>
        /// 返回描述
        /// </summary>
        public String ResultDesc { get; set; }

        /// <summary>
        /// 返回代码
        /// </summary>
        public String ResultCode { get; set; }

        /// <summary>
        /// 移动支付交易码
        /// </summary>
        public String MobilePayCode { get; set; }

        /// <summary>
        /// 电子优惠券下单码
        /// </summary>
        public String CouponOrderCode { get; set; }

        /// <summary>
        /// 电子优惠券使用过的返回对象
        /// </summary>
        public Resultobject CouponResultobject { get; set; }

        /// <summary>
        /// 移动支付交易日期
        /// </summary>
        public DateTime MobilePayDate { get; set; }

        /// <summary>
        /// 支付信息对象
        /// </summary>
        public PayAmountModel PaymentDetail { get; set; }

        /// <summary>
        /// 本地时间计时器
        /// </summary>
        private DispatcherTimer LocalTimer { get; set; }

        /// <summary>
        /// Copied from the e-coupon dialog. The coupon branches in VIPCouponButton_Click apply only
        /// when it is true, and both cancel paths call MemberCancelPay for the coupon order only
        /// when it is true.
        /// </summary>
        public bool IsCancelPay { get; set; } = false;
        #endregion

        /// <summary>
        /// 初始化新的支付窗口
        /// </summary>
        /// <param name="totalAmount">应付款</param>
        /// <param name="commodityTable">商品详情</param>
        /// <param name="auxiliary">辅助功能</param>
        public NewPaymentWindow(decimal totalAmount, DataTable commodityTable, Auxiliary auxiliary)
        {
            // Must run before the constructor touches EnterpriseVip, because that control is
            // created from the XAML here.
            InitializeComponent();

            // The auxiliary service may be null, and every use of it in this window is guarded.
            // Its player volume is lowered to 1 while the window is open and set back to 5 in
            // Window_Closing.
            PayAuxiliary = auxiliary;
            if (PayAuxiliary != null)
                PayAuxiliary.WMPlay.settings.volume = 1;

            // Starts empty and collects every tender made in this window. Several handlers add to
            // its amounts instead of replacing them, so it must not be recreated after
            // construction.
            PaymentDetail = new PayAmountModel();
            TotalAmount = totalAmount;
            CommodityTable = commodityTable;
            // The 3-second interval is only the initial value; GridMessageShow resets the interval
            // for each message it shows.
            Timer_Message = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(3)
            };
            Timer_Message.Tick += HideMessage_Tick;
            if (LocalConfig.IsEnterpriseVip)
            {
                // The parse result is ignored. If OwnerUnit_ID does not parse, ownerUnitName keeps
                // the enum's default value, and the generic enterprise-member label is shown
                // unless that default happens to be garvevex.
                Enum.TryParse(OwnerUnit_ID, out OwnerUnitName ownerUnitName);
                if (ownerUnitName == OwnerUnitName.garvevex)
                    EnterpriseVip.Content = "畅途[F7]";
                else
                    EnterpriseVip.Content = "企业会员[F7]";
                EnterpriseVip.Visibility = Visibility.Visible;
                EnterpriseVip.IsEnabled = true;
            }
            else
            {
                // When enterprise membership is off, the button is both hidden and disabled. The
                // NumPad7 shortcut then does nothing, because EnterpriseVipButton_Click checks
                // IsEnabled.
                EnterpriseVip.Visibility = Visibility.Collapsed;
                EnterpriseVip.IsEnabled = false;
            }
        }

        #region    页面加载
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LocalTimer is created here and not in the constructor, and Window_Closing stops it.
            // On each one-second tick it redraws the cursor position and the local clock from
            // values read outside this window.
            LocalTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            LocalTimer.Tick += (s, args) =>
            {
                tb_LocalTime.Inlines.Clear();
                tb_LocalTime.Inlines.Add(new Run("光标位置:"));
                tb_LocalTime.Inlines.Add(new Run($"{Int_PointX}x{Int_PointY}")
                {

                    Foreground = Brushes.Green,
                });
                tb_LocalTime.Inlines.Add(new Run("\n" + Date_LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss")));
            };
            LocalTimer.Start();

            // When built-in mobile payment is off, MobilePayButton_Click does not start a real
            // mobile payment. It records the amount as a Bank entry in bookkeeping mode instead.
            if (!IsMobilePay)
            {
                GridMessageShow($"内置移动支付功能已关闭\n当前移动支付处于记账模式", 3);
            }

            if (LocalConfig.Member != null && LocalConfig.Member.DiscountAmount > decimal.Zero)
            {
                // DiscountRate is multiplied by 10 to give the local "折" notation. For example, a
                // rate of 0.88 is shown as 8.8.
                GridMessageShow($"本次交易已享受会员{(LocalConfig.Member.DiscountRate * 10).ToString("F1")}折优惠", 3);
            }

            LocalConfig.PosSpeechPlay("本次消费：" + TotalAmount.ToString("F2") + "元。");

            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}开始选择付款方式。");
        }
        #endregion

        #region   页面事件


        #region 现金支付
        /// <summary>
        /// 现金支付
        /// </summary>
        private void CashButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择现金支付。");
            CashPayment(PaymentType.Cash);

        }
        #endregion

        #region    移动支付
        /// <summary>
        /// 移动支付
        /// </summary>
        private void MobilePayButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择移动支付。");
            // The checks run in this order: first the merchant parameters for the configured
            // channel, then the time window around midnight, then the IsMobilePay switch. Only the
            // first check that fails shows its message.
            if (MobilePayMerchantList == null || !MobilePayMerchantList.ContainsKey(MobilePayChannel))
            {
                GridMessageShow($"支付通道交易参数未配置,\r\n移动支付功能不可用，请联系管理员。", 3);
            }
            else if (LocalTimeHelper.LegalTime(DateTime.Now,new TimeSpan(23,59,50),new TimeSpan(0,0,10)))
            {
                GridMessageShow($"为避免产生跨天移动支付交易,\r\n系统正在清点记录，请稍后进行支付。", 3);
            }
            else if (IsMobilePay)
            {
                ElectronicPayment(PaymentType.MobilePay);
            }
            else
            {
                // Bookkeeping mode: the cash dialog records the amount as PaymentType.Bank, and
                // isAccount true adds a bookkeeping line to the mobile-payment log.
                CashPayment(PaymentType.Bank, true);
            }
        }

        #endregion

        #region    其他支付方式
        /// <summary>
        /// 其他支付方式
        /// </summary>
        private void MoreOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the extra options panel. The NumPad3–NumPad7 shortcuts in Window_KeyDown
            // only work while this panel is visible.
            if (grid_MoreOptions.Visibility == Visibility.Visible)
            {
                grid_MoreOptions.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid_MoreOptions.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 银行卡记账支付
        /// </summary>
        private void BankPayButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择银行卡记账。");

            // The keyboard path calls this handler directly with the button as sender, so the
            // IsEnabled check keeps the shortcut from working while the button is disabled.
            if (((Button)sender).IsEnabled)
                CashPayment(PaymentType.Bank, false);
        }

        /// <summary>
        /// 电子优惠券
        /// </summary>
        private void VIPCouponButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择电子优惠券支付。");

            // Only one e-coupon is allowed per transaction. The block applies once an earlier
            // coupon result is stored and PaymentDetail already has a coupon number.
            if (CouponResultobject != null && !string.IsNullOrWhiteSpace(PaymentDetail.CouponNum))
            {
                GridMessageShow("单笔交易限用一张电子优惠券!", 3);
                return;
            }

            // The dialog gets the amount already paid, the total, the goods table and the shared
            // PaymentDetail. Its results are read back only when it closes with DialogResult true.
            PaymentElectronic paymentWindow = new PaymentElectronic(PayAmount, TotalAmount, PaymentType.CouponVip, CommodityTable, PaymentDetail, PayAuxiliary) { Owner = this };
            paymentWindow.ShowDialog();

            if (paymentWindow.DialogResult == true)
            {
                Resultobject resultobject = paymentWindow.MemberResultobject;
                IsCancelPay = paymentWindow.IsCancelPay;
                // Result code "100" means a coupon plus a member payment. The coupon amount goes
                // to SmallChange, the member payment goes to CashAmount, and PayAmount grows by
                // both. For example, OrderAmount 50, PayAmount 30 and CouponAmount 10 leave 10 to
                // pay, so the window stays open.
                if (resultobject != null && resultobject.ResultCode == "100" && IsCancelPay)
                {
                    PaymentDetail.SmallChange += resultobject.CouponAmount;
                    PaymentDetail.CouponNum = resultobject.CouponCode;
                    PaymentDetail.CouponName = resultobject.CouponName;
                    CouponResultobject = resultobject;
                    CouponOrderCode = paymentWindow.CouponOrderCode;
                    MemberCard = paymentWindow.MemberCard;
                    MemberId = paymentWindow.MemberId;
                    MobilePayCode = paymentWindow.MobilePayCode;

                    PaymentDetail.CashAmount += resultobject.PayAmount;
                    PaymentDetail.PaymentType = PaymentType.Memberpay;
                    PayAmount = PayAmount + resultobject.PayAmount + resultobject.CouponAmount;
                    if (PayAuxiliary != null && resultobject.CouponAmount > 0)
                    {
                        PayAuxiliary.GetMemberPayStyle("coupon", "优享会员优惠券已使用", false, false, resultobject.CurrentPoint, resultobject.CouponName, resultobject.CouponAmount);
                    }
                    // The remaining amount is computed from the coupon dialog's own OrderAmount,
                    // not from this window's TotalAmount. A value of zero or less finishes the
                    // sale.
                    if (resultobject.OrderAmount - resultobject.PayAmount - resultobject.CouponAmount > 0)
                    {
                        if (resultobject.CouponAmount > 0)
                        {
                            GridMessageShow("本次消费已优惠：" + resultobject.CouponAmount.ToString("F2") + "元\n剩余应付" + (resultobject.OrderAmount - resultobject.PayAmount - resultobject.CouponAmount).ToString("F2") + "元", 3);
                        }
                        else
                        {
                            GridMessageShow("会员识别成功\n顾客应付" + (resultobject.OrderAmount - resultobject.PayAmount - resultobject.CouponAmount).ToString("F2") + "元", 3);
                        }
                    }
                    else
                    {
                        // When the coupon's usable value is larger than what was deducted, the
                        // cashier must confirm losing the rest. For example, UsedAmount 20 and
                        // CouponAmount 15 show 5 unused. Declining returns and leaves the window
                        // open with the coupon already applied.
                        if (resultobject.UsedAmount > resultobject.CouponAmount)
                        {
                            CouponMessageMain message = new CouponMessageMain()
                            {
                                UsedAmounnt = resultobject.UsedAmount,
                                CouponAmounnt = resultobject.CouponAmount,
                                UnusedAmount = resultobject.UsedAmount - resultobject.CouponAmount,
                                Owner = this
                            };
                            message.ShowDialog();
                            if (message.DialogResult != true)
                            {
                                return;
                            }
                        }
                        DialogResult = true;
                        Close();
                    }
                }
                else if (resultobject != null && resultobject.ResultCode == "300" && IsCancelPay)
                {
                    PaymentDetail.SmallChange += resultobject.CouponAmount;
                    PaymentDetail.CouponNum = resultobject.CouponCode;
                    PaymentDetail.CouponName = resultobject.CouponName;
                    CouponResultobject = resultobject;
                    CouponOrderCode = paymentWindow.CouponOrderCode;

                    PayAmount += resultobject.CouponAmount;
                    if (PayAuxiliary != null && resultobject.CouponAmount > 0)
                    {
                        PayAuxiliary.GetMemberPayStyle("coupon", "优享会员优惠券已使用", false, false, resultobject.CurrentPoint, resultobject.CouponName, resultobject.CouponAmount);
                    }
                    if (resultobject.OrderAmount - resultobject.CouponAmount > 0)
                    {
                        if (resultobject.CouponAmount > 0)
                        {
                            GridMessageShow("本次消费已优惠：" + resultobject.CouponAmount.ToString("F2") + "元\n剩余应付" + (resultobject.OrderAmount - resultobject.CouponAmount).ToString("F2") + "元", 3);
                        }
                        else
                        {
                            GridMessageShow("会员识别成功\n顾客应付" + (resultobject.OrderAmount - resultobject.CouponAmount).ToString("F2") + "元", 3);
                        }
                    }
                    else
                    {
                        DialogResult = true;
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// 大巴券支付
        /// </summary>
        private void BusCouponButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择大巴券支付。");

            // CheckCouponPay returns an empty string when a voucher may be used; otherwise it
            // returns the message to show.
            var check = CheckCouponPay();
            if (string.IsNullOrWhiteSpace(check))
                CashPayment(PaymentType.CouponBus);
            else
                GridMessageShow(check, 3);
        }

        /// <summary>
        /// 团购餐券
        /// </summary>
        private void GroupPayButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择团购餐券支付。");

            var check = CheckCouponPay();
            if (string.IsNullOrWhiteSpace(check))
                CashPayment(PaymentType.CouponGroup);
            else
                GridMessageShow(check, 3);
        }

        /// <summary>
        /// 企业会员
        /// </summary>
        private void EnterpriseVipButton_Click(object sender, RoutedEventArgs e)
        {
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择企业会员支付。");
            if (((Button)sender).IsEnabled)
            {
                Enum.TryParse(OwnerUnit_ID, out OwnerUnitName ownerUnitName);
                // The melvitor owner unit, or the service area code 348888, pays with an internal
                // coupon through the cash dialog. The garvevex owner unit instead uses the points
                // dialog.
                if (ownerUnitName == OwnerUnitName.melvitor || Code_ServerPart == "348888")
                {
                    var check = CheckCouponPay();
                    if (string.IsNullOrWhiteSpace(check))
                        CashPayment(PaymentType.CouponInternal);
                    else
                        GridMessageShow(check, 3);
                }
                else if (ownerUnitName == OwnerUnitName.garvevex)
                {
                    // Points can be deducted once per transaction. A non-empty HoftMerchantCode
                    // marks the deduction as used, and Window_Closing reports it back when the
                    // window closes.
                    if (!string.IsNullOrWhiteSpace(PaymentDetail.HoftMerchantCode))
                    {
                        GridMessageShow("本次消费已使用过畅途积分优惠", 3);
                        return;
                    }

                    PaymentHoft itegralWindow = new PaymentHoft(PayAmount, TotalAmount)
                    {
                        Owner = this
                    };
                    itegralWindow.ShowDialog();
                    if (itegralWindow.DialogResult == true)
                    {
                        // The deducted amount counts as paid and as an internal coupon amount. The
                        // remaining amount is HoftOrderAmount minus HoftMerchantAmount; a value of
                        // zero or less finishes the sale.
                        PayAmount += itegralWindow.HoftWzTellevioResult.HoftMerchantAmount;
                        PaymentDetail.CouponName = "畅途积分优惠";
                        PaymentDetail.InternalAmount += itegralWindow.HoftWzTellevioResult.HoftMerchantAmount;
                        PaymentDetail.CouponType = PaymentType.CouponInternal;
                        PaymentDetail.HoftOrderCode = itegralWindow.HoftWzTellevioResult.HoftOrderCode;
                        PaymentDetail.HoftMerchantCode = itegralWindow.HoftWzTellevioResult.HoftMerchantCode;
                        if (itegralWindow.HoftWzTellevioResult.HoftOrderAmount - itegralWindow.HoftWzTellevioResult.HoftMerchantAmount > 0)
                        {
                            GridMessageShow($"本次消费畅途积分已优惠：{itegralWindow.HoftWzTellevioResult.HoftMerchantAmount:F2}元\n" +
                                $"剩余应付{itegralWindow.HoftWzTellevioResult.HoftOrderAmount - itegralWindow.HoftWzTellevioResult.HoftMerchantAmount:F2}元", 3);
                        }
                        else
                        {
                            DialogResult = true;
                            Close();
                        }
                    }
                }
            }
        }
        #endregion

        #region    子方法
        /// <summary>
        /// 电子支付
        /// </summary>
        /// <param name="paymentType">事件类型</param>
        private void ElectronicPayment(PaymentType paymentType)
        {
            // Any exception is only logged, so the payment window stays open and the cashier can
            // choose another tender.
            try
            {
                PaymentElectronic p_Electronic = new PaymentElectronic(PayAmount, TotalAmount,paymentType, CommodityTable, PaymentDetail, PayAuxiliary)
                {
                    Owner = this
                };
                p_Electronic.ShowDialog();

                if (p_Electronic.DialogResult == true)
                {
                    // If no cash has been recorded, the electronic payment becomes the main tender
                    // and replaces PaymentType and CashAmount. Otherwise it is stored as the
                    // mobile part of a combined payment and logged together with the cash amount
                    // and any coupon amount.
                    if (PaymentDetail.CashAmount == 0)
                    {
                        PaymentDetail.PaymentType = p_Electronic.PayType;
                        PaymentDetail.CashAmount = p_Electronic.PayAmount;
                    }
                    else
                    {
                        PaymentDetail.MobilePayType = p_Electronic.PayType;
                        PaymentDetail.MobilePayAmount = p_Electronic.PayAmount;
                        string resultInfo = $"【{DateTime.Now:HH:mm:ss:fff}】组合支付订单【{p_Electronic.MobilePayCode}】付款成功，" +
                            $"现金金额：{PaymentDetail.CashAmount}元，移动支付金额：{PaymentDetail.MobilePayAmount}元";
                        resultInfo += PaymentDetail.CouponType == PaymentType.Unknown ? "。" : $"，{EnumHelper.GetEnumDesc(PaymentDetail.CouponType)}金额：{PaymentDetail.InternalAmount}元。";

                        LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", resultInfo);
                    }
                    if (PayAuxiliary != null)
                    {
                        // The member's current points are passed to the auxiliary display only
                        // when an e-coupon result with positive points exists; otherwise zero is
                        // passed.
                        if (CouponResultobject != null && CouponResultobject.CurrentPoint > 0)
                        {
                            PayAuxiliary.GetMemberPayStyle(p_Electronic.PaymentCodeType.ToString().ToLower(), "支付成功", false, true, CouponResultobject.CurrentPoint, "", 0.00M);
                        }
                        else
                        {
                            PayAuxiliary.GetMemberPayStyle(p_Electronic.PaymentCodeType.ToString().ToLower(), "支付成功", false, true, 0.00M, "", 0.00M);
                        }
                    }
                    // The electronic dialog's result fields are copied onto this window's public
                    // properties before closing, because the caller reads them from here.
                    MobilePayDate = p_Electronic.MobilePayDate;
                    ResultCode = p_Electronic.ResultCode;
                    ResultTradeNo = p_Electronic.ResultTradeNo;
                    ResultTradeNum = p_Electronic.ResultTradeNum;
                    ResultDesc = p_Electronic.ResultDesc;
                    MobilePayState = p_Electronic.MobilePayState;
                    MobilePayCode = p_Electronic.MobilePayCode;
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception e_Error)
            {
                LoggerHelper.WriteLogger("支付异常。原因：" + e_Error.Message);
            }
        }

        /// <summary>
        /// 金钱支付
        /// </summary>
        /// <param name="paymentType">支付方式</param>
        private void CashPayment(PaymentType paymentType, bool isAccount = false)
        {
            try
            {
                // The cash dialog gets the amount already paid and the total, so it can decide
                // whether this tender settles the sale (IsTotalPay).
                PaymentCash p_cashMessage = new PaymentCash(PayAmount, paymentType, TotalAmount, false)
                {
                    Owner = this
                };
                p_cashMessage.ShowDialog();

                if (p_cashMessage.DialogResult == true)
                {
                    if (isAccount)
                    {
                        LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】用户操作产生移动支付记账交易，记账金额：{p_cashMessage.PayAmount}元。");
                    }
                    // A comma is added only after a partial tender, so the final tender leaves no
                    // trailing comma. For example, a partial Bank tender followed by a full Cash
                    // tender gives PaymentType_Name "Bank,Cash".
                    string str_XD = "";
                    if (!p_cashMessage.IsTotalPay)
                        str_XD = ",";
                    switch (paymentType)
                    {
                        case PaymentType.Cash:
                        case PaymentType.Bank:
                            // PaymentType is overwritten on each cash or bank tender, so it holds
                            // the latest one, while the amounts and name lists keep growing.
                            PaymentDetail.PaymentType = paymentType;
                            PaymentDetail.CashAmount += p_cashMessage.PayAmount;
                            PaymentDetail.PaymentType_Name += paymentType.ToString() + str_XD;
                            PaymentDetail.PaymentType_Amount += p_cashMessage.PayAmount.ToString() + str_XD;
                            break;
                        case PaymentType.CouponInternal:
                        case PaymentType.CouponBus:
                        case PaymentType.CouponGroup:
                            // Voucher tenders go to InternalAmount and set IsPreferential to 1.
                            // After that, CheckCouponPay rejects another bus, group or internal
                            // voucher. Each entry is written to Preferential_Desc as
                            // "type|amount".
                            PaymentDetail.CouponType = paymentType;
                            PaymentDetail.InternalAmount += p_cashMessage.PayAmount;
                            PaymentDetail.IsPreferential = 1;
                            PaymentDetail.Preferential_Desc += paymentType.ToString() + "|" + p_cashMessage.PayAmount.ToString() + str_XD;
                            break;
                        default:
                            break;
                    }
                    // On a partial tender, the paid amount grows and the remaining balance is
                    // shown. After a partial cash payment, the mobile payment flow is opened
                    // straight away, going through the same checks as its button.
                    if (!p_cashMessage.IsTotalPay)
                    {
                        //选择其他支付方式
                        PayAmount += p_cashMessage.PayAmount;

                        SalesMessage.ShowMessage(tbMessage, $"顾客付款：{PayAmount:F2}元，剩余：{TotalAmount - PayAmount:F2}元\n 请选择支付方式支付!", true, 5, 24);

                        LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】顾客付款：{PayAmount:F2}元，剩余：{TotalAmount - PayAmount:F2}元\n 选择移动支付方式支付!");
                        //支付方式为现金时，强制弹出移动支付界面
                        if (paymentType == PaymentType.Cash)
                            MobilePayButton_Click(null, null);
                        else
                            GridMessageShow($"顾客付款：{PayAmount.ToString("F2")}元，剩余：{(TotalAmount - PayAmount).ToString("F2")}元\n请选择其他支付方式支付!", 3);

                    }
                    else
                    {
                        // On a full payment, the change given is recorded and the window closes
                        // with success.
                        PaymentDetail.ChangePrice = p_cashMessage.ChangeAmount;

                        DialogResult = true;
                        Close();
                    }

                }
                else
                {
                    // PayCancel "1" means the cash dialog asked to cancel the whole payment. Any
                    // other non-success result just returns the cashier to this window. The
                    // rollback steps match CloseButton_Click.
                    if (p_cashMessage.PayCancel == "1")
                    {
                        if (CouponResultobject != null && !string.IsNullOrWhiteSpace(CouponOrderCode))
                        {
                            MessageWarningMain message = new MessageWarningMain(new List<Run>() { new Run("当前交易已使用电子优惠券抵扣，是否退回已使用的电子券？") }, true, 0)
                            {
                                Owner = this
                            };
                            message.ShowDialog();
                            if (message.DialogResult == true)
                            {
                                // Called only if the cashier agrees to return the coupon; it uses
                                // the same arguments as in CloseButton_Click.
                                PayMemberHelper.CreateOrUpdateCouponRecord(CouponOrderCode, CouponResultobject.ConsumptionRecordId, 1, 9000, CouponResultobject);
                                LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择了退回已使用的电子优惠券。");
                            }
                            // Runs whether or not the cashier agreed to return the coupon, as long
                            // as the coupon dialog set IsCancelPay.
                            if (IsCancelPay)
                            {
                                PayMemberHelper.MemberCancelPay(CouponOrderCode);
                            }
                        }
                        DialogResult = false;
                        Close();
                    }

                    return;
                }
            }
            catch (Exception e)
            {
                LoggerHelper.WriteLogger("支付异常。原因：" + e.Message);
            }
        }
        #endregion

        #region   支付方法
        /// <summary>
        /// 优惠券支付检查
        /// </summary>
        /// <returns></returns>
        private string CheckCouponPay()
        {
            // The checks run one after the other, and the later one overwrites the message. When
            // both apply, the one-voucher-per-transaction message is shown.
            string str_Message = "";
            if (!IsCouponPay)
                str_Message = "当前未开启优惠券支付\n请前往参数页配置!";
            if (PaymentDetail.IsPreferential == 1)
                str_Message = "每笔交易只能使用一次大巴券或团购餐券!";
            return str_Message;
        }
        #endregion

        #region    键盘事件
        /// <summary>
        /// 键盘事件
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Main shortcuts are always active. Handlers are called with their button as sender,
            // so the IsEnabled checks inside them still apply, and the event args are null because
            // no handler reads them.
            switch (e.Key)
            {
                case Key.Escape:
                    CloseButton_Click(Return, null);
                    break;
                case Key.Multiply:
                    MoreOptionsButton_Click(MoreOptions, null);
                    break;
                case Key.NumPad1:
                    CashButton_Click(Cash, null);
                    break;
                case Key.NumPad2:
                    MobilePayButton_Click(MobilePay, null);
                    break;
            }
            // The extra-option shortcuts work only while the options panel is open, which matches
            // what the cashier can see.
            if (grid_MoreOptions.Visibility == Visibility.Visible)
            {
                switch (e.Key)
                {
                    case Key.NumPad3:
                        BankPayButton_Click(Bank, null);
                        break;
                    case Key.NumPad4:
                        VIPCouponButton_Click(VIPCoupon, null);
                        break;
                    case Key.NumPad5:
                        BusCouponButton_Click(BusCoupons, null);
                        break;
                    case Key.NumPad6:
                        GroupPayButton_Click(GroupPay, null);
                        break;
                    case Key.NumPad7:
                        EnterpriseVipButton_Click(EnterpriseVip, null);
                        break;
                }
            }

            // Alt+F4 arrives as a SystemKey. Marking it handled stops the window from closing that
            // way, so cancelling goes through Escape and CloseButton_Click with its coupon
            // rollback.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }

        }

        /// <summary>
        /// 支付界面展示消息
        /// </summary>
        /// <param name="txtString">消息</param>
        /// <param name="showTime">显示时间</param>
        private void GridMessageShow(string txtString, int showTime = 3)
        {
            try
            {
                // Stopping the timer before setting the new interval restarts the countdown, so
                // each new message gets its full display time even if an older message was still
                // showing. Any exception is swallowed.
                tbMessage.Text = txtString;
                tbMessage.Opacity = 1;
                tbMessage.Visibility = Visibility.Visible;
                Timer_Message.Stop();
                Timer_Message.Interval = TimeSpan.FromSeconds(showTime);
                Timer_Message.Start();
            }
            catch
            {

            }
        }
        private void GridMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking hides the message early. The timer keeps running, and HideMessage_Tick
            // later hides it again, which has no further effect.
            if (tbMessage.Visibility == Visibility.Visible)
            {
                tbMessage.Visibility = Visibility.Collapsed;
                tbMessage.Opacity = 0;
            }
        }

        private void HideMessage_Tick(object sender, EventArgs e)
        {
            // The timer stops itself, so each message is hidden once and nothing repeats until
            // GridMessageShow starts the timer again.
            Timer_Message.Stop();
            tbMessage.Visibility = Visibility.Collapsed;
            tbMessage.Opacity = 0;
        }
        #endregion

        /// <summary>
        /// 取消付款
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // If an e-coupon was applied, the cashier is asked whether to return it before the
            // window closes as cancelled.
            if (CouponResultobject != null && !string.IsNullOrWhiteSpace(CouponOrderCode))
            {
                MessageWarningMain message = new MessageWarningMain(new List<Run>() { new Run("当前交易已使用电子优惠券抵扣，是否退回已使用的电子券？") }, true, 0)
                {
                    Owner = this
                };
                message.ShowDialog();
                if (message.DialogResult == true)
                {
                    PayMemberHelper.CreateOrUpdateCouponRecord(CouponOrderCode, CouponResultobject.ConsumptionRecordId, 1, 9000, CouponResultobject);
                    LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}选择了退回已使用的电子优惠券。");
                }
                if (IsCancelPay)
                {
                    PayMemberHelper.MemberCancelPay(CouponOrderCode);
                }
            }
            LoggerHelper.WriteLogger($"移动支付日志_{DateTime.Today:yyyy-MM-dd}.log", $"///-----------【{DateTime.Now:HH:mm:ss:fff}】收银员[{LocalConfig.Code_SellWorker}]{LocalConfig.Name_SellWorker}取消了本次付款操作。-----------///");
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 关闭辅助服务
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Sets the volume back to 5 after the constructor lowered it to 1.
            if (PayAuxiliary != null)
            {
                PayAuxiliary.WMPlay.settings.volume = 5;
            }
            // A non-empty merchant code means points were deducted, so the result must be
            // reported. The state stays 1 on a successful close, and also if the cashier declines
            // to return the points. It becomes 0 only when the payment is not completed and the
            // cashier agrees to return them.
            if (!string.IsNullOrWhiteSpace(PaymentDetail.HoftMerchantCode))
            {
                int int_PayState = 1;
                if (DialogResult != true)
                {
                    MessageWarningMain message = new MessageWarningMain(new List<Run>() { new Run("当前交易已使用畅途积分抵扣，是否退回积分？\r\n") }, true, 0)
                    {
                        Owner = this
                    };
                    message.ShowDialog();
                    if (message.DialogResult == true)
                        int_PayState = 0;
                }
                // The report runs on a background task so closing is not blocked. The timestamp is
                // taken when the task runs, not when the window closes.
                new Task(() =>
                {
                    PayTellevioHoftHelper.IntegralOrderResult(PaymentDetail.HoftMerchantCode, int_PayState, DateTime.Now);
                }).Start();
            }

            // Stops the clock timer started in Window_Loaded, so it does not keep ticking after
            // the window closes.
            LocalTimer.Stop();
        }

        /// <summary>
        /// 窗口活动状态 - 已激活
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // Shows in the status line whether the window currently has focus, in green for active
            // and red for inactive.
            tb_Activated.Inlines.Clear();
            tb_Activated.Inlines.Add(new Run("窗口状态："));
            tb_Activated.Inlines.Add(new Run("已激活")
            {
                Foreground = Brushes.PaleGreen,
            });
        }

        /// <summary>
        /// 窗口活动状态 - 未激活
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            tb_Activated.Inlines.Clear();
            tb_Activated.Inlines.Add(new Run("窗口状态："));
            tb_Activated.Inlines.Add(new Run("未激活")
            {
                Foreground = Brushes.Red,
            });
        }
        #endregion
    }
}
