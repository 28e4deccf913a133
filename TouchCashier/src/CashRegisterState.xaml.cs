/*
 * Runs a whole-order refund at the till. The cashier scans or types a refund code or ticket
 * number, and the original sale is looked up in the ODBC database for the current shift. Sales
 * that already have a refund are rejected, and the goods are confirmed in a ReturnGoods dialog.
 * The mobile-payment part can then be sent back through its original channel. The outcome reaches
 * the caller through the public properties and the PayAmountModel passed to the constructor, which
 * are read once DialogResult is true. Each step appends a timestamped line to MessageLog, which is
 * written to the daily mobile-pay log when the window closes.
 */
using System;
using System.Data;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using libESPay;
using libESPay.PayUtils;
using Newtonsoft.Json.Linq;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.Other;
using TouchCashier.ChildWindow.MobilePayQuery;
using TouchCashier.WorkUtils.PublicStore;
using System.Threading;
using System.Threading.Tasks;
using PaymentType = TouchCashier.WorkUtils.Other.Enumeration.PaymentType;
using ReturnType = TouchCashier.WorkUtils.Other.Enumeration.ReturnType;

namespace TouchCashier
{
    /// <summary>
    /// CashRegisterState.xaml 的交互逻辑
    /// </summary>
    public partial class CashRegisterState : Window
    {
        /// <summary>
        /// Goods rows chosen in the ReturnGoods dialog; set only after that dialog returns true,
        /// and stored with the refund order when a mobile refund is sent.
        /// </summary>
        public DataTable TableRefundCommodity
        {
            get;
            set;
        }

        decimal _RefundTotalAmount = 0;
        /// <summary>
        /// Negated SellMaster_Amount of the original sale, so a 58.50 sale gives -58.50; stays 0
        /// until a sale passes the duplicate check.
        /// </summary>
        public decimal RefundTotalAmount
        { 
            get { return this._RefundTotalAmount; }
            set { this._RefundTotalAmount = value; }
        }

        /// <summary>
        /// The same object the caller passed in; the negative cash, mobile-pay and internal amounts
        /// written to it are how the refund split reaches the caller.
        /// </summary>
        private PayAmountModel RefundAmountInfo
        {
            get;
            set;
        }

        /// <summary>
        /// trade_no returned by the payment service; set only when the mobile refund ends with
        /// result code "100".
        /// </summary>
        public string ResultTradeNo
        {
            get;
            set;
        }

        /// <summary>
        /// Code of the new refund sale: server part, shop, machine code left-padded with zeros to 4
        /// digits, then MobilePayDate as yyyyMMddHHmmss; machine "7" becomes "0007".
        /// </summary>
        public string RefundSellMasterCode
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as the entered code, but becomes the original Merchant_Order when the sale has a
        /// mobile-pay amount; this value is matched against Refund_Order and sent as the original
        /// order to the payment service.
        /// </summary>
        public string SerialNum
        {
            get;
            set;
        }

        /// <summary>
        /// Taken once, after the goods are confirmed, and used both in RefundSellMasterCode and as
        /// the time of the refund record.
        /// </summary>
        public DateTime MobilePayDate
        {
            get;
            set;
        }

        /// <summary>
        /// Grows throughout the refund and is flushed to the log file only in Window_Closed.
        /// </summary>
        public string MessageLog
        {
            get;
            set;
        }

        /// <summary>
        /// mobileReturnModel is kept by reference and filled in during the refund; focus goes to
        /// txt_num so scanner input lands there at once.
        /// </summary>
        public CashRegisterState(PayAmountModel mobileReturnModel)
        {
            this.InitializeComponent();

            this.txt_num.Focus();
            this.TxtTitle.Text = "整单退款";
            this.DisplayMessage(this.txt_message, "请扫描手机退款码或输入小票号（只可退当日账期内的交易！）", "#ff0000");

            this.RefundAmountInfo = mobileReturnModel;

            // The first log entry records the cashier code and name from LocalConfig.
            this.MessageLog = "//------【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "收银员[" + LocalConfig.Code_SellWorker + "]" + LocalConfig.Name_SellWorker + "开始进行退款操作。" + "------//\r\n";
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// On Enter the box is disabled while the lookup and refund run, so a second scan cannot
        /// start another refund. On any failure it is re-enabled and its text selected for
        /// retyping; on success DialogResult is set to true, which closes the window. F16 only
        /// clears the box.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //按键为回车键
            if (e.Key == Key.Return)
            {
                ((System.Windows.Controls.TextBox)sender).IsEnabled = false;
                string inputText = ((System.Windows.Controls.TextBox)sender).Text;
                // Blank input, or input shorter than 5 characters, is rejected before any query is
                // made; the check uses the untrimmed text.
                if (string.IsNullOrWhiteSpace(inputText) || inputText.Length < 5)
                {
                    this.DisplayMessage(this.txt_message, "请输入正确的手机退款码或小票号！", "#ff0000");
                    ((System.Windows.Controls.TextBox)sender).IsEnabled = true;
                    ((System.Windows.Controls.TextBox)sender).Focus();
                    ((System.Windows.Controls.TextBox)sender).SelectAll();
                }
                else
                {
                    this.DisplayMessage(txt_message, "正在进行退款操作,请稍等!", "#ff0000");
                    this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "输入了销售小票号：" + inputText + "，系统开始退款处理。" + "\r\n";

                    //查询销售记录
                    if (YsSellMasterRefund(inputText.Trim()))
                    {
                        this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "小票号：" + inputText + "，退款成功。" + "\r\n";
                        this.DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "小票号：" + inputText + "，退款失败，等待收银员重新输入。" + "\r\n";
                        ((System.Windows.Controls.TextBox)sender).IsEnabled = true;
                        ((System.Windows.Controls.TextBox)sender).Focus();
                        ((System.Windows.Controls.TextBox)sender).SelectAll();
                    }
                }
            }
            else if (e.Key == Key.F16)
            {
                ((System.Windows.Controls.TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// Returns false when no sale matches, when a refund already exists, when the goods check
        /// is cancelled, or when the mobile refund fails. It returns true only after
        /// RefundTotalAmount, TableRefundCommodity, RefundSellMasterCode and RefundAmountInfo are
        /// filled. Only the first matching row is used.
        /// </summary>
        private bool YsSellMasterRefund(string orderCode)
        {
            this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "开始对原交易流水进行有效性验证。" + "\r\n";
            //退款期限为[收银当班]内有效
            DateTime dtStartTime = LocalConfig.Date_PersonsellStart;
            // The search window starts at shift start but never before midnight today; a shift
            // begun yesterday at 22:00 gives today 00:00 as the start.
            if (dtStartTime < DateTime.Today)
            {
                dtStartTime = DateTime.Today;
            }
            // Quotes are doubled so a quote in the entered code stays inside the SQL string
            // literal built below.
            string safeOrderCode = orderCode.Replace("'", "''");
            //移动支付退款只能限定在当班时段内，否则会因为账户余额不足导致退款失败
            string strSql = @"Select A.SellMaster_Code,A.Ticket_Code,A.Merchant_Order,
                    A.SellMaster_Amount,A.Cash_Amount,A.Internal_Amount,A.Payment_Type,A.Coupon_Type,
                    B.MobilePay_PaymentType,IsNull(B.MobilePay_Amount,0) As MobilePay_Amount,B.MobilePay_Operators 
                From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code 
                Where A.SellMaster_Date >= " + dtStartTime.ToString("yyyyMMddHHmmss") + @" And 
                    A.SellMaster_Date < " + System.DateTime.Now.ToString("yyyyMMddHHmmss") + @" And A.SellMaster_Type <> 1050 And 
                    (A.Ticket_Code = '" + safeOrderCode + "' Or A.Ticket_Code Like '%)" + safeOrderCode + "' Or A.Merchant_Order = '" + safeOrderCode + "')";

            // The query matches a Ticket_Code equal to the code, a Ticket_Code ending in ")"
            // followed by the code, or a Merchant_Order equal to the code. It excludes
            // SellMaster_Type 1050 and compares SellMaster_Date with yyyyMMddHHmmss numbers from
            // the window start up to now.
            DataTable tempResultTable = SyBaseHelper.QueryOdbc(strSql).Tables[0];

            if (tempResultTable.Rows.Count == 0)
            {
                this.DisplayMessage(this.txt_message, orderCode + "流水号不符合规则\r\n只能退款当日的工班交易流水！", "#ff0000");
                this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "销售交易流水号" + orderCode + "不符合退款规则。" + "\r\n";
                return false;
            }

            // With no matching T_YsMobilePay row the left join yields DBNull, so the type is an
            // empty string and IsNull in the query makes MobilePay_Amount 0.
            string str_MobilePayType = tempResultTable.Rows[0]["MobilePay_PaymentType"].ToString().ToUpper();
            this.SerialNum = orderCode;
            decimal dec_RefundMobilePay = (decimal)tempResultTable.Rows[0]["MobilePay_Amount"];
            // Only sales with a positive mobile-pay amount switch SerialNum to Merchant_Order;
            // cash-only sales keep the entered code.
            if (dec_RefundMobilePay > 0)
            {
                this.SerialNum = tempResultTable.Rows[0]["Merchant_Order"].ToString();
            }
            //重新进行销售记录查询，是为了检查同一订单是否多次发起退款请求
            strSql = @"Select SellMaster_Code,SellMaster_Date From T_YsSellMaster 
                    Where SellMaster_Date >= " + dtStartTime.ToString("yyyyMMddHHmmss") + @" And 
                        SellMaster_Date < " + System.DateTime.Now.ToString("yyyyMMddHHmmss") + @" And 
                        Refund_Order = '" + this.SerialNum.Replace("'", "''") + "'";
            // Any sale in the same window whose Refund_Order equals SerialNum counts as an earlier
            // refund of this order.
            DataTable resultOrderCode = SyBaseHelper.QueryOdbc(strSql).Tables[0];
            if (resultOrderCode.Rows.Count > 0)
            {
                this.DisplayMessage(this.txt_message, "小票号[" + orderCode + "]已退款,请勿重复退款!", "#ff0000");
                this.MessageLog += string.Format("【{0}】小票号[{1}]已存在退款记录，退款时间：{2}。\r\n", System.DateTime.Now.ToString("HH:mm:ss:fff"), orderCode, resultOrderCode.Rows[0]["SellMaster_Date"]);
                return false;
            }
            else
            {
                this.RefundTotalAmount = (decimal)tempResultTable.Rows[0]["SellMaster_Amount"] * -1;
                string temp_OldSellMasterCode = tempResultTable.Rows[0]["SellMaster_Code"].ToString();
                // Payment_Type is parsed from its text and cast to PaymentType; a non-numeric
                // value throws here.
                PaymentType oldPaymentType = (PaymentType)int.Parse(tempResultTable.Rows[0]["Payment_Type"].ToString());
                decimal oldCashAmount = (decimal)tempResultTable.Rows[0]["Cash_Amount"];
                // When the sale's own payment type is a mobile channel, cash starts at 0. The cash
                // side of the refund is then only what is added after the mobile amount has been
                // returned.
                if (oldPaymentType == PaymentType.Wechat || oldPaymentType == PaymentType.Alipay || oldPaymentType == PaymentType.Unionpay)
                {
                    oldCashAmount = 0;
                }
                // The dialog is modal and owned by this window; it receives the original sale code
                // and the cash and mobile amounts to show.
                ReturnGoods commodityReturnWindow = new ReturnGoods(temp_OldSellMasterCode, oldCashAmount, dec_RefundMobilePay);
                commodityReturnWindow.Owner = this;
                commodityReturnWindow.ShowDialog();

                if (commodityReturnWindow.DialogResult == true)
                {
                    this.TableRefundCommodity = commodityReturnWindow.CommodityTable;
                    this.MobilePayDate = System.DateTime.Now;
                    // The refund code is fixed here, before any mobile request, because the same
                    // code names both the refund record and the payment-service order.
                    this.RefundSellMasterCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') + this.MobilePayDate.ToString("yyyyMMddHHmmss");
                    if (dec_RefundMobilePay > 0)
                    {
                        ReturnType returnType = ReturnType.MOBILEPAY;
                        // If the cashier does not confirm the choice dialog, the default of
                        // refunding through the original mobile channel stays in force.
                        ReturnGoodsSwitch _selectReturnType = new ReturnGoodsSwitch(0, true);
                        _selectReturnType.Owner = this;
                        _selectReturnType.ShowDialog();
                        if (_selectReturnType.DialogResult == true)
                        {
                            returnType = _selectReturnType.RefundType;
                        }

                        this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "收银员选择了通过【" + (returnType == ReturnType.MOBILEPAY ? "原支付渠道" : "现金方式") + "】退回移动支付付款金额。" + "\r\n";

                        if (returnType == ReturnType.MOBILEPAY)
                        {
                            // The operator stored with the original payment is used when it parses
                            // as MobilePayOperators; otherwise the configured
                            // LocalConfig.MobilePayChannel is used.
                            if (!Enum.TryParse<MobilePayOperators>(tempResultTable.Rows[0]["MobilePay_Operators"].ToString(), out MobilePayOperators temp_mobilePayOperators))
                            {
                                temp_mobilePayOperators = LocalConfig.MobilePayChannel;
                            }
                            bool b_MobilePayRefundResult = false;
                            // MobilePayRefund runs on a pool thread and Wait blocks until it
                            // finishes; the captured flag carries its result back. Its screen
                            // updates reach the window through Dispatcher.BeginInvoke.
                            Task task = Task.Factory.StartNew(() =>
                            {
                                b_MobilePayRefundResult = this.MobilePayRefund(SerialNum, temp_mobilePayOperators, str_MobilePayType, dec_RefundMobilePay, this.MobilePayDate, this.RefundSellMasterCode);
                            });
                            task.Wait();
                            // A failed mobile refund ends the whole refund here, and nothing
                            // further is written to RefundAmountInfo.
                            if (!b_MobilePayRefundResult) { return false; }

                            // For a mobile-only sale the returned amount is reported as the cash
                            // side with the original payment type. For a mixed sale it is reported
                            // separately: cash 20 plus WeChat 30 gives CashAmount -20 and
                            // MobilePayAmount -30.
                            if (oldPaymentType == PaymentType.Wechat || oldPaymentType == PaymentType.Alipay || oldPaymentType == PaymentType.Unionpay)
                            {
                                oldCashAmount += dec_RefundMobilePay;
                            }
                            else
                            {
                                // Any type other than ALIPAY or UNIONPAY, including an empty one,
                                // is mapped to Wechat.
                                switch (str_MobilePayType.ToUpper())
                                {
                                    case "ALIPAY": this.RefundAmountInfo.MobilePayType = PaymentType.Alipay; break;
                                    case "UNIONPAY": this.RefundAmountInfo.MobilePayType = PaymentType.Unionpay; break;
                                    default: this.RefundAmountInfo.MobilePayType = PaymentType.Wechat; break;
                                }
                                this.RefundAmountInfo.MobilePayAmount = dec_RefundMobilePay * -1;
                            }
                        }
                        else
                        {
                            // Returning the mobile amount as cash changes the payment type to Cash
                            // and merges the amounts: 30 mobile plus 20 cash gives a CashAmount of
                            // -50.
                            oldPaymentType = PaymentType.Cash;
                            oldCashAmount += dec_RefundMobilePay;
                        }
                    }

                    // PaymentType and CashAmount are written only when there is cash to return;
                    // otherwise they keep the values the caller set.
                    if (oldCashAmount > 0)
                    {
                        this.RefundAmountInfo.PaymentType = oldPaymentType;
                        this.RefundAmountInfo.CashAmount = oldCashAmount * -1;
                    }

                    // Coupon_Type is applied as a PaymentType only when the internal (coupon or
                    // member) amount is positive, and that amount is stored negated.
                    int oldCouponType = int.Parse(tempResultTable.Rows[0]["Coupon_Type"].ToString());
                    decimal oldIneternalAmount = (decimal)tempResultTable.Rows[0]["Internal_Amount"];
                    if (oldIneternalAmount > 0)
                    {
                        this.RefundAmountInfo.CouponType = (PaymentType)oldCouponType;
                        this.RefundAmountInfo.InternalAmount = oldIneternalAmount * -1;
                    }

                    // For a combined-payment order the split is also written straight to the daily
                    // mobile-pay log, apart from MessageLog.
                    if (this.RefundAmountInfo.IsPaymentGroup == 1)
                    {
                        LoggerHelper.WriteLogger("移动支付日志_" + System.DateTime.Today.ToString("yyyy-MM-dd") + ".log", "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "组合支付订单【" + this.RefundSellMasterCode + "】退款成功，" + string.Format("现金金额：{0}元，移动支付金额：{1}元，", this.RefundAmountInfo.CashAmount, this.RefundAmountInfo.MobilePayAmount) + string.Format("{0}金额：{1}元。", EnumHelper.GetEnumDesc(this.RefundAmountInfo.CouponType), this.RefundAmountInfo.InternalAmount));
                    }

                    // The cash figure here is oldCashAmount, which may already include a mobile
                    // amount returned as cash.
                    this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "交易退款处理完成，" + string.Format("本次退款总金额：{0}元，其中现金：{1}元，", Math.Abs(this.RefundTotalAmount), oldCashAmount) + string.Format("移动支付：{0}元，其他（企业会员等优惠券类）：{1}元。" + "\r\n", dec_RefundMobilePay, oldIneternalAmount);

                    return true;
                }
                else
                {
                    // Cancelling the goods check leaves the properties unchanged, and the prompt
                    // is reset for a new ticket number.
                    this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "收银员在核对原交易流水明细时，取消了本次退款操作。" + "\r\n";
                    this.DisplayMessage(this.txt_message, "请输入小票号（只可退当日账期内的交易！）", "#ff0000");
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. It first stores the refund order (negative amount) and its
        /// goods, then sends the refund request and parses the JSON reply. If the code is not
        /// "100", it waits one second and queries the result once. Code "100" marks the record with
        /// status 1 and stores the trade number; any other code marks it -1, zeroes the cash and
        /// mobile amounts on RefundAmountInfo and returns false.
        /// </summary>
        bool MobilePayRefund(string mobilePayOrderCode, MobilePayOperators mobilePayOperators, string mobilePayType, decimal refundAmount, DateTime refundTime, string refundOrderCode)
        {
            this.MessageLog += string.Format("//------【{0}】移动支付退款订单[{1}]，退款金额：{2}元。------//\r\n", System.DateTime.Now.ToString("HH:mm:ss:fff"), refundOrderCode, refundAmount);
            this.WaitMesg("正在退款，请稍候...", Visibility.Visible);
            //开始进行退款操作
            //1.生成退款订单
            PayMobileHelper.InsertMobilePay(refundOrderCode, refundTime, 3000, mobilePayType, refundAmount * -1, mobilePayOperators, null);
            // The goods come from TableRefundCommodity, so that property must be set before this
            // method is called.
            PayMobileHelper.InsertMobilePaySell(refundOrderCode, this.TableRefundCommodity);

            //2.发起退款请求
            string returnMsg = ESPayService.ESTPayRefund(mobilePayOperators, LocalConfig.MobilePayMerchantList[mobilePayOperators], refundOrderCode, mobilePayOrderCode.ToUpper(), refundAmount.ToString(), LocalConfig.IsProxyMobilePay);
            // The reply is read as a JSON object with result_code, trade_no, trade_num and
            // result_desc fields.
            JObject result = JObject.Parse(returnMsg);

            string result_code = result["result_code"].ToString();
            string resultTradeNo = result["trade_no"].ToString();
            string resultTradeNum = result["trade_num"].ToString();
            string result_desc = result["result_desc"].ToString();
            this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "发起退款返回值：退款状态：[" + result_code + "]；退款说明：[" + result_desc + "]" + "\r\n";

            if (result_code != "100")
            {
                //获取退款结果
                this.WaitMesg("正在确认退款结果，请稍候...", Visibility.Visible);
                // There is only one follow-up query, after a fixed one-second pause; its reply
                // replaces all four fields.
                Thread.Sleep(1000);
                JObject resultData = JObject.Parse(ESPayService.ESTPayRefundQuery(mobilePayOperators, LocalConfig.MobilePayMerchantList[mobilePayOperators], refundOrderCode, mobilePayOrderCode.ToUpper(), refundAmount.ToString(), LocalConfig.IsProxyMobilePay));
                result_code = resultData["result_code"].ToString();
                resultTradeNo = resultData["trade_no"].ToString();
                resultTradeNum = resultData["trade_num"].ToString();
                result_desc = resultData["result_desc"].ToString();
                this.MessageLog += "【" + System.DateTime.Now.ToString("HH:mm:ss:fff") + "】" + "退款查询返回值：退款状态：[" + result_code + "]；退款说明：[" + result_desc + "]" + "\r\n";
            }

            //3.退款成功后进行退款处理
            if (result_code == "100")
            {
                //退款成功
                PayMobileHelper.UpdateMobilePay(refundOrderCode, 1, int.Parse(result_code), resultTradeNo, resultTradeNum, result_desc);
                this.ResultTradeNo = resultTradeNo;
                //退款成功后将记录的Seller_cardcode改回原流水号，与原交易保持一致
                this.RefundSellMasterCode = refundOrderCode;
                this.SerialNum = mobilePayOrderCode;
                this.WaitMesg("退款成功！", Visibility.Collapsed);
                return true;
            }
            else
            {
                //退款失败
                PayMobileHelper.UpdateMobilePay(refundOrderCode, -1, int.Parse(result_code), resultTradeNo, resultTradeNum, result_desc);
                // Both amounts are zeroed so that the caller's model holds no cash or mobile
                // refund for this order.
                this.RefundAmountInfo.CashAmount = 0;
                this.RefundAmountInfo.MobilePayAmount = 0;
                this.WaitMesg("退款失败！", Visibility.Collapsed);
                this.DisplayMessage(this.txt_message, "退款失败，请重试！\r\n原因：" + result_desc, "#ff0000");
                return false;
            }
        }

        /// <summary>
        /// Escape cancels with DialogResult false. Alt+F4 arrives as SystemKey F4, and marking it
        /// handled keeps the window from closing that way.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }

            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // The log is written once per window, whether the refund succeeded, failed or was
            // cancelled.
            LoggerHelper.WriteLogger("移动支付日志_" + System.DateTime.Today.ToString("yyyy-MM-dd") + ".log", this.MessageLog);
        }

        /// <summary>
        /// 显示提示信息
        /// </summary>
        private void DisplayMessage(System.Windows.Controls.TextBlock textBlock, string txt, string colortxt)
        {
            // BeginInvoke queues the update, so this can be called from the refund worker thread.
            // colortxt is parsed by ColorConverter, so "#ff0000" gives red.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                textBlock.Text = txt;
                textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colortxt));
            }));
        }

        /// <summary>
        /// Posted at Send priority. The grid's visibility follows the argument, while the loading
        /// animation follows the window's own visibility: it starts while the window is visible,
        /// and otherwise stops and clears the text.
        /// </summary>
        private void WaitMesg(string mesg, Visibility visibility = Visibility.Collapsed)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Threading.ThreadStart(delegate
            {
                this.gridWaitMesg.Visibility = visibility;
                this.txtMesg.Text = mesg;
                //显示等待消息
                if (this.Visibility == Visibility.Visible)
                {
                    this.LoadControl.StartStoryboard();
                }
                else
                {
                    this.LoadControl.StopStoryboard();
                    this.txtMesg.Text = "";
                }
            }));
        }
    }
}
