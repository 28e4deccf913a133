/*
 * Collects one payment for the unpaid part of a sale, either from a scanned customer payment code
 * or from a member/coupon code, and exposes the outcome through public properties for the caller
 * to read after the dialog closes. A scan is checked on the UI thread, then StartPayment runs the
 * chosen payment function on a worker thread and comes back to PayFinish through the dispatcher.
 * Mobile payments write local records first and then poll the platform; IsUndecided and the
 * volatile IsCancelWait flag coordinate manual confirmation and cancelling between the two
 * threads. With the QR option on, payment starts as soon as the window loads.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using libESPay;
using libESPay.PayUtils;
using Newtonsoft.Json.Linq;
using TouchCashier.ChildWindow.UserWindow;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.ChildWindow.Payment
{
    /// <summary>
    /// PaymentElectronic.xaml 的交互逻辑：扫付款码移动支付 / 扫会员码电子优惠券支付
    /// </summary>
    public partial class PaymentElectronic : Window
    {
        #region   对象实体

        /// <summary>
        /// File name is computed on every access, so logging moves to a new file each calendar day.
        /// </summary>
        private static string LogFile => "移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log";

        /// <summary>待支付金额</summary>
        private decimal UnPayAmount { get; }

        /// <summary>支付类别：MobilePay移动支付，CouponVip电子优惠券</summary>
        private PaymentType PaymentKind { get; }

        /// <summary>商品详情</summary>
        private DataTable CommodityTable { get; }

        /// <summary>辅助服务（副屏）</summary>
        private Auxiliary PayAuxiliary { get; }

        /// <summary>收银员在等待支付结果时取消</summary>
        private volatile bool IsCancelWait;

        /// <summary>移动支付记录已生成，但平台未给出结果（可人工确认）</summary>
        private bool IsUndecided;

        /// <summary>支付方式（微信/支付宝/云闪付；离线二维码为MobilePay）</summary>
        public PaymentType PayType { get; set; }

        /// <summary>本次支付金额</summary>
        public decimal PayAmount { get; set; }

        /// <summary>付款码类型</summary>
        public PaymentCodeType PaymentCodeType { get; set; }

        /// <summary>移动支付交易码</summary>
        public string MobilePayCode { get; set; }

        /// <summary>移动支付交易日期</summary>
        public DateTime MobilePayDate { get; set; }

        /// <summary>支付状态</summary>
        public PayState MobilePayState { get; set; }

        /// <summary>
        /// Set on the worker thread by MobilePayment or CouponPayment and read by the caller after
        /// the dialog returns.
        /// </summary>
        public string ResultCode { get; set; }
        public string ResultTradeNo { get; set; }
        public string ResultTradeNum { get; set; }
        public string ResultDesc { get; set; }

        /// <summary>会员（电子优惠券）支付结果</summary>
        public Resultobject MemberResultobject { get; set; }

        /// <summary>会员订单已生成，取消收银时须撤销</summary>
        public bool IsCancelPay { get; set; }

        /// <summary>电子优惠券下单码</summary>
        public string CouponOrderCode { get; set; }

        /// <summary>
        /// Filled only by a successful coupon payment.
        /// </summary>
        public string MemberCard { get; set; }
        public string MemberId { get; set; }
        #endregion

        /// <param name="payAmount">已支付金额</param>
        /// <param name="totalAmount">应付款</param>
        /// <param name="paymentType">MobilePay或CouponVip</param>
        public PaymentElectronic(decimal payAmount, decimal totalAmount, PaymentType paymentType, DataTable commodityTable, PayAmountModel paymentDetail, Auxiliary payAuxiliary)
        {
            InitializeComponent();
            // Parameters are the amount already paid and the total, so a 50.00 total with 20.00
            // paid leaves 30.00 to collect here.
            UnPayAmount = totalAmount - payAmount;
            PaymentKind = paymentType;
            CommodityTable = commodityTable;
            PayAuxiliary = payAuxiliary;
            txtTitle.Text = paymentType == PaymentType.CouponVip ? "电子优惠券" : "移动支付";
            Txtreceivable.Text = totalAmount.ToString("F2");
            Txtdiscount.Text = payAmount.ToString("F2");
            txt_price.Text = UnPayAmount.ToString("F2");
        }

        #region   页面事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A new stopwatch in LocalConfig.Watch_MobilePay starts timing when the window
            // appears.
            LocalConfig.Watch_MobilePay = Stopwatch.StartNew();
            ShowMessage(PaymentKind == PaymentType.CouponVip ? "请扫描会员码或电子优惠券码" : "请扫描顾客付款码", "#FF0000");
            // When the QR branch below runs, StartPayment disables this input box right after the
            // focus call.
            TxtPay.Focus();
            // 离线二维码支付（销售界面F8开启）：副屏显示本单收款码
            if (PaymentKind == PaymentType.MobilePay && LocalConfig.IsQRCodePay && PayAuxiliary != null &&
                LocalConfig.MobilePayMerchantList != null && LocalConfig.MobilePayMerchantList.ContainsKey(MobilePayOperators.剑标二维码))
                StartPayment("请顾客扫描副屏二维码付款...", QrCodePayment);
        }

        private void TxtPay_KeyDown(object sender, KeyEventArgs e)
        {
            // A disabled input box means a payment is running, so Enter is ignored until PayFinish
            // re-enables it.
            if (e.Key != Key.Return || !TxtPay.IsEnabled)
                return;
            string payCode = TxtPay.Text.Trim();
            PaymentCodeType = PayFlowHelper.CheckPayType(payCode);
            bool isMember = PaymentCodeType == PaymentCodeType.MemberCoupon || PaymentCodeType == PaymentCodeType.MemberECodeNew || PaymentCodeType == PaymentCodeType.MemberECodeOld;
            // 移动支付只收微信/支付宝/云闪付付款码，电子优惠券只收会员码
            if (PaymentCodeType == PaymentCodeType.ErrorCode || isMember != (PaymentKind == PaymentType.CouponVip))
            {
                // Refuses error codes and codes of the wrong kind: in MobilePay mode a member code
                // gives isMember true against false, and in CouponVip mode a payment code
                // mismatches the same way.
                ShowMessage("无效的" + (PaymentKind == PaymentType.CouponVip ? "会员码" : "付款码") + "，请重新扫描", "#FF0000");
                TxtPay.Text = "";
                return;
            }
            PayAuxiliary?.GetMemberPayStyle("wait", "");
            // The lambda captures payCode and isMember so the worker thread runs the matching
            // payment.
            StartPayment("正在支付，请稍候...", () => isMember ? CouponPayment(payCode) : BarcodePayment(payCode));
        }

        /// <summary>
        /// 在工作线程中支付，结束后回到界面线程
        /// </summary>
        private void StartPayment(string message, Func<bool> payment)
        {
            // The disabled input box doubles as the "payment running" flag read by
            // CloseButton_Click and TxtPay_KeyDown; both thread flags are reset before each
            // attempt.
            TxtPay.IsEnabled = false;
            IsCancelWait = false;
            IsUndecided = false;
            WaitMesg(message, Visibility.Visible);
            new Thread(() =>
            {
                bool paid = false;
                try
                {
                    // An exception counts as not paid; its message becomes ResultDesc, which
                    // PayFinish shows.
                    paid = payment();
                }
                catch (Exception ex)
                {
                    ResultDesc = ex.Message;
                    LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】支付异常。原因：{ex.Message}");
                }
                // Invoke is synchronous, so the worker thread waits until PayFinish has run on the
                // UI thread.
                Dispatcher.Invoke(() => PayFinish(paid));
            }) { IsBackground = true }.Start();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                CloseButton_Click(btnReturn, null);
            if (e.SystemKey == Key.F4)
                e.Handled = true;
        }

        /// <summary>
        /// 取消：支付进行中只标记取消，待支付线程结束后关闭
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (!TxtPay.IsEnabled)
            {
                // During a payment this only sets the flag; the mobile-pay polling loop checks it,
                // and PayFinish closes the window once the worker ends.
                IsCancelWait = true;
                txtMesg.Text = "正在取消，请稍候...";
                return;
            }
            LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】收银员人工取消了{txtTitle.Text}操作。");
            DialogResult = false;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close without a successful payment tells PayAuxiliary to close its payment view.
            if (DialogResult != true)
                PayAuxiliary?.GetMemberPayStyle("close", "");
        }
        #endregion

        #region   支付方法
        /// <summary>
        /// 付款码支付（工作线程）
        /// </summary>
        private bool BarcodePayment(string authCode)
        {
            MobilePayOperators operators = LocalConfig.MobilePayChannel;
            // Wechat and Alipay codes map directly; any other accepted non-member code is treated
            // as Unionpay.
            PayType = PaymentCodeType == PaymentCodeType.Wechat ? PaymentType.Wechat : PaymentCodeType == PaymentCodeType.Alipay ? PaymentType.Alipay : PaymentType.Unionpay;
            // The lambda reads MobilePayCode only when MobilePayment calls it, after the order
            // code has been generated, so it always uses this order's code.
            return MobilePayment(operators, merchant =>
                ESPayService.ESTPayBarcode(operators, merchant, MobilePayCode, authCode, UnPayAmount.ToString("F2"), LocalConfig.IsProxyMobilePay));
        }

        /// <summary>
        /// 离线二维码支付（工作线程）：副屏显示剑标二维码通道的本单收款码，顾客扫码付款（付款方式由顾客选择）
        /// </summary>
        private bool QrCodePayment()
        {
            PayType = PaymentType.MobilePay;
            return MobilePayment(MobilePayOperators.剑标二维码, merchant =>
            {
                // The channel returns the text to encode; it is drawn as a 300x300 UTF-8 QR bitmap
                // and handed to PayAuxiliary on the UI thread.
                string qrCode = ESPayService.ESTPayQRCode(MobilePayOperators.剑标二维码, merchant, MobilePayCode, UnPayAmount.ToString("F2"), LocalConfig.IsProxyMobilePay);
                var writer = new ZXing.BarcodeWriter
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = new ZXing.QrCode.QrCodeEncodingOptions { DisableECI = true, CharacterSet = "UTF-8", Width = 300, Height = 300 }
                };
                System.Drawing.Bitmap bitmap = writer.Write(qrCode);
                Dispatcher.Invoke(() => PayAuxiliary.QrCodePay(bitmap, Visibility.Visible));
                // The first query response is returned as the pay result, and MobilePayment keeps
                // polling from there until code 100.
                return ESPayService.ESTPayQuery(MobilePayOperators.剑标二维码, merchant, MobilePayCode, LocalConfig.IsProxyMobilePay);
            });
        }

        /// <summary>
        /// 移动支付（工作线程）：先生成移动支付记录及订单商品，平台未确认时轮询结果，失败则记为未完成
        /// </summary>
        private bool MobilePayment(MobilePayOperators operators, Func<MobilePayConfig.PayMerchant, string> pay)
        {
            MobilePayDate = DateTime.Now;
            // Server part, shop, machine code padded to four digits, then the timestamp; machine
            // "7" becomes "0007" before the yyyyMMddHHmmss part.
            MobilePayCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') + MobilePayDate.ToString("yyyyMMddHHmmss");
            LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】移动支付订单【{MobilePayCode}】发起{PayType}付款，金额：{UnPayAmount:F2}元。");
            JObject result;
            try
            {
                // Local payment and sales records are written before the platform is contacted; if
                // any insert fails, control reaches the catch with IsUndecided still false, so no
                // manual confirmation is offered.
                if (!PayMobileHelper.InsertMobilePay(MobilePayCode, MobilePayDate, 1000, PayType.ToString().ToUpper(), UnPayAmount, operators, null) ||
                    !PayMobileHelper.InsertMobilePaySell(MobilePayCode, CommodityTable) ||
                    !PayMobileHelper.InsertSellDataPay(MobilePayCode, MobilePayDate, CommodityTable))
                    throw new Exception("移动支付记录保存失败");
                MobilePayConfig.PayMerchant merchant = LocalConfig.MobilePayMerchantList[operators];
                // From here on the platform may have taken the money, so a failed result lets
                // PayFinish offer manual confirmation.
                IsUndecided = true;
                result = JObject.Parse(pay(merchant));
                // 顾客输入密码期间平台未确认，每3秒查询一次，最多1分钟，收银员可取消
                for (int i = 20; result["result_code"].ToString() != "100" && i > 0 && !IsCancelWait; i--)
                {
                    string waitText = $"等待顾客付款 {i * 3} 秒";
                    Dispatcher.BeginInvoke(new Action(() => txtTime.Text = waitText));
                    Thread.Sleep(3000);
                    result = JObject.Parse(ESPayService.ESTPayQuery(operators, merchant, MobilePayCode, LocalConfig.IsProxyMobilePay));
                }
            }
            catch (Exception ex)
            {
                // 未得到平台应答：结果码-1，待核对时重新查询
                result = new JObject { ["result_code"] = "-1", ["trade_no"] = "", ["trade_num"] = "", ["result_desc"] = ex.Message };
            }
            ResultCode = result["result_code"].ToString();
            // A missing token casts to null and is stored as an empty string.
            ResultTradeNo = (string)result["trade_no"] ?? "";
            ResultTradeNum = (string)result["trade_num"] ?? "";
            ResultDesc = (string)result["result_desc"] ?? "";
            LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】移动支付订单【{MobilePayCode}】返回值：状态[{ResultCode}]，说明[{ResultDesc}]。");
            if (ResultCode == "100")
            {
                PayAmount = UnPayAmount;
                MobilePayState = PayState.支付成功;
                return true;
            }
            // 取消或超时时结果未定：结果码保留-1，由定时核对重新查询（超时可人工确认）
            PayMobileHelper.UpdateMobilePay(MobilePayCode, -1, -1, ResultTradeNo, ResultTradeNum, ResultDesc);
            return false;
        }

        /// <summary>
        /// 会员码 / 电子优惠券支付（工作线程）：100为优惠券+会员支付，300为仅使用优惠券
        /// </summary>
        private bool CouponPayment(string memberCode)
        {
            // Same code layout as the mobile pay order, built from the current time.
            CouponOrderCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') + DateTime.Now.ToString("yyyyMMddHHmmss");
            MemberPayResultModel result = PayMemberHelper.MemberCouponPay(CouponOrderCode, UnPayAmount, memberCode);
            ResultCode = result.Result_Code;
            ResultDesc = result.Result_Desc;
            LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】电子优惠券订单【{CouponOrderCode}】返回值：状态[{ResultCode}]，说明[{ResultDesc}]。");
            // Only 100 (coupon plus member payment) and 300 (coupon only) with result data count
            // as paid.
            if ((ResultCode != "100" && ResultCode != "300") || result.Result_Data == null)
                return false;
            ResultData data = result.Result_Data;
            // PayAmount takes Fact_Amount only for code 100 and is 0 for 300; CouponCode falls
            // back to the coupon id text when the platform sends none.
            MemberResultobject = new Resultobject
            {
                ResultCode = ResultCode,
                ResultDesc = ResultDesc,
                ConsumptionRecordId = data.ConsumptionRecord_ID,
                CouponId = data.CouponId,
                CouponSendId = data.CouponSendId,
                CouponCode = data.CouponCode ?? data.CouponId.ToString(),
                CouponName = data.CouponName,
                CouponText = data.CouponText,
                OrderAmount = UnPayAmount,
                CouponAmount = data.Coupon_Amount,
                UsedAmount = data.Used_Amount,
                PayAmount = ResultCode == "100" ? data.Fact_Amount : 0,
                FactAmount = data.Fact_Amount,
                CurrentPoint = data.Current_Point
            };
            MemberId = data.Membership_ID.ToString();
            // The scanned code is used when the platform returns no card number.
            MemberCard = data.Membership_Card ?? memberCode;
            IsCancelPay = true;
            return true;
        }

        /// <summary>
        /// 支付线程结束（界面线程）
        /// </summary>
        private void PayFinish(bool paid)
        {
            // The wait panel and any QR image on PayAuxiliary are hidden before the outcome is
            // handled.
            WaitMesg("", Visibility.Collapsed);
            PayAuxiliary?.QrCodePay(null, Visibility.Collapsed);
            // 平台未给出结果：收银员核实顾客已付款后人工确认
            if (!paid && IsUndecided && !IsCancelWait)
            {
                // Offered only when records were saved, the payment did not succeed and the
                // cashier did not cancel; confirming sets 人工确认 for the full unpaid amount.
                var warning = new MobilePayWarningMain { Owner = this, OrderCode = MobilePayCode, MobilePayTime = MobilePayDate, MobilePayAmount = UnPayAmount };
                if (warning.ShowDialog() == true)
                {
                    PayAmount = UnPayAmount;
                    MobilePayState = PayState.人工确认;
                    paid = true;
                    LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】移动支付订单【{MobilePayCode}】收银员人工确认付款，金额：{UnPayAmount:F2}元。");
                }
            }
            if (paid)
            {
                DialogResult = true;
                Close();
                return;
            }
            // The failure is shown on PayAuxiliary both for a cancel and for a retry.
            PayAuxiliary?.GetMemberPayStyle("fail", "支付失败");
            if (IsCancelWait)
            {
                LoggerHelper.WriteLogger(LogFile, $"【{DateTime.Now:HH:mm:ss:fff}】收银员在等待支付结果时取消了{txtTitle.Text}操作。");
                // A cancel closes the dialog with false; any other failure keeps it open with the
                // input re-enabled for another scan.
                DialogResult = false;
                Close();
                return;
            }
            ShowMessage("支付失败：" + ResultDesc + "\n请重新扫描", "#FF0000");
            TxtPay.Text = "";
            TxtPay.IsEnabled = true;
            TxtPay.Focus();
        }

        private void WaitMesg(string message, Visibility visibility)
        {
            txtMesg.Text = message;
            txtTime.Text = "";
            gridWaitMesg.Visibility = visibility;
            // The loading animation runs only while the wait panel is visible.
            if (visibility == Visibility.Visible)
                LoadControl.StartStoryboard();
            else
                LoadControl.StopStoryboard();
        }

        private void ShowMessage(string message, string colortxt)
        {
            State.Text = message;
            // The colour is parsed from a hex string such as "#FF0000".
            State.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
        }
        #endregion
    }
}
