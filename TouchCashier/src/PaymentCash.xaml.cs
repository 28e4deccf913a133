/*
 * Takes one payment toward an order total for a chosen payment type and reports the outcome
 * through DialogResult and the public PayAmount, ChangeAmount and IsTotalPay properties. The
 * constructor derives the unpaid amount from the total and the amount already paid, pre-fills the
 * entry box with it and starts a log entry. On Enter, the entry box checks the amount against
 * type-specific rules for paying too much or too little. It then adds to the log, writes the log
 * to a daily file and closes. The close button and Escape log a cancellation and close with false.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CL.IO.Zip;
using BreakpointTransmission.Client;
using Newtonsoft.Json;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    /// <summary>
    /// PaymentCash.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentCash : System.Windows.Window
    {
        public PaymentCash(decimal payAmount, TouchCashier.WorkUtils.Other.Enumeration.PaymentType paymentType, decimal totalAmount, bool IsQuick = false)
        {
            InitializeComponent();
            tbTotalAmount.Text = totalAmount.ToString("F2");
            this.TotalAmount = totalAmount;
            this.txt_money.Text = payAmount.ToString();
            this.PayAmount = payAmount;
            // Example: totalAmount 50 and payAmount 20 give UnPayAmount 30, shown as 30.00 in both
            // txt_receipts and txt_price.
            this.UnPayAmount = totalAmount - payAmount;
            this.txt_receipts.Text = this.UnPayAmount.ToString("F2");
            this.txt_price.Text = this.UnPayAmount.ToString("F2");
            // Focus plus SelectAll lets the first typed digit replace the suggested amount.
            this.txt_price.Focus();
            this.txt_price.SelectAll();
            // Only these five types set a title; any other value leaves txtTitle unchanged, and
            // that text still goes into the log header.
            switch (paymentType)
            {
                case TouchCashier.WorkUtils.Other.Enumeration.PaymentType.Bank:
                    txtTitle.Text = "移动支付(记账)";
                    break;
                case TouchCashier.WorkUtils.Other.Enumeration.PaymentType.Cash:
                    txtTitle.Text = "现金支付";
                    break;
                case TouchCashier.WorkUtils.Other.Enumeration.PaymentType.CouponBus:
                    txtTitle.Text = "大巴券支付";
                    break;
                case TouchCashier.WorkUtils.Other.Enumeration.PaymentType.CouponGroup:
                    txtTitle.Text = "团购餐支付";
                    break;
                case TouchCashier.WorkUtils.Other.Enumeration.PaymentType.CouponInternal:
                    txtTitle.Text = "企业会员支付";
                    break;
            }
            this.PayaymentType = paymentType;
            this.PayCancel = "0";
            this.IsQuickSale = IsQuick;
            // Starts the log with the title and unpaid amount. Later steps append to it, and it is
            // written only when the dialog ends through Enter, the close button or Escape.
            MobilePayLog += string.Format("//------【{0}】{1}订单开始付款，交易金额：{2}元。------//\r\n", DateTime.Now.ToString("HH: mm:ss: fff"), txtTitle.Text, UnPayAmount);
        }
        public string PayCancel { get; set; }
        /// <summary>
        /// 记录总金额
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// 记录支付金额
        /// </summary>
        public decimal PayAmount { get; set; }
        /// <summary>
        /// 记录未支付金额
        /// </summary>
        private decimal UnPayAmount { get; set; }
        /// <summary>
        /// 如果是现金支付，判断顾客是否已全部支付（移动支付和优惠券不支持找零）
        /// </summary>
        public bool IsTotalPay { get; set; }
        /// <summary>
        /// 现金找零金额
        /// </summary>
        public decimal ChangeAmount { get; set; }
        /// <summary>
        /// 是否快速收银界面传输进来的弹窗实例
        /// </summary>
        private bool IsQuickSale { get; set; } = false;
        /// <summary>
        /// 支付类型
        /// </summary>
        private TouchCashier.WorkUtils.Other.Enumeration.PaymentType PayaymentType { get; set; }
        /// <summary>
        /// 移动支付(或工作人员卡)记录日志
        /// </summary>
        private string MobilePayLog { get; set; }

        /// <summary>
        /// textbox按键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Checks run in order: number format, above zero, under 100 over, then a branch on
            // overpayment, exact payment or underpayment. Each rejection refocuses the box,
            // selects its text and shows a red message without closing.
            if (e.Key == Key.Return)
            {
                //回车判断是否符合输入格式，如果不符合则给文本框加上光标 IsFocused="True"
                var val = ((System.Windows.Controls.TextBox)sender).Text.Trim();
                // Accepts digits with an optional dot followed by digits, so 30 and 30.5 pass
                // while -1, .5, 30. and 1,000 fail.
                bool result = Regex.IsMatch(val, @"^[0-9]+(\.[0-9]+)?$");
                if (!result)
                {
                    //输入格式不正确
                    ((System.Windows.Controls.TextBox)sender).Focus();
                    ((System.Windows.Controls.TextBox)sender).SelectAll();
                    GetValue(this.txt_message, "输入错误，请重新输入!", "#ff0000");
                    return;
                }
                decimal valDec = new decimal();
                // The regex already excludes signs and separators, so TryParse fails only on
                // values too large for decimal; valDec then stays 0 and is reported as zero.
                decimal.TryParse(val, out valDec);
                // Example with UnPayAmount 30: 0 is rejected as zero, 130 is rejected as 100 or
                // more over, and 129.99 goes on to the branches below.
                if (valDec <= 0)
                {
                    ((System.Windows.Controls.TextBox)sender).Focus();
                    ((System.Windows.Controls.TextBox)sender).SelectAll();
                    GetValue(this.txt_message, "支付金额不能为0!", "#ff0000");
                    return;
                }
                else if ((valDec - UnPayAmount >= 100))
                {
                    ((System.Windows.Controls.TextBox)sender).Focus();
                    ((System.Windows.Controls.TextBox)sender).SelectAll();
                    GetValue(this.txt_message, "支付金额超过应收金额100!", "#ff0000");
                    return;
                }
                else
                {
                    // Overpayment is kept only for cash, which records the unpaid amount as paid
                    // and the excess as change. Example: UnPayAmount 30 with 50 entered gives
                    // PayAmount 30 and ChangeAmount 20. Every other type is refused.
                    if (valDec > UnPayAmount)
                    {
                        //现金才能找零
                        if (this.PayaymentType == TouchCashier.WorkUtils.Other.Enumeration.PaymentType.Cash)
                        {
                            this.PayAmount = UnPayAmount;
                            ChangeAmount = valDec - UnPayAmount;
                            this.IsTotalPay = true;
                        }
                        else//其余的不能找零，继续支付
                        {
                            ((System.Windows.Controls.TextBox)sender).Focus();
                            ((System.Windows.Controls.TextBox)sender).SelectAll();
                            GetValue(this.txt_message, "移动支付和优惠券不支持找零!", "#ff0000");
                            return;
                        }


                    }
                    else if (valDec == UnPayAmount)
                    {
                        this.PayAmount = UnPayAmount;
                        this.IsTotalPay = true;
                    }
                    else//valDec < UnPayAmount
                    {
                        //如果是企业会员卡，仍然相应支付成功，否则继续支付
                        if (this.PayaymentType == TouchCashier.WorkUtils.Other.Enumeration.PaymentType.CouponInternal)
                        {
                            // An internal-member payment below the unpaid amount still counts as
                            // settled, and PayAmount is set to the entered value at the end of
                            // this branch.
                            this.IsTotalPay = true;

                        }
                        else //不是企业会员的，如果是Cash则添加弹窗，提示剩余待支付，如果不是返回报错，如果用户确认，进入正常流程
                        {
                            // Bank payments must cover the whole unpaid amount. CouponBus and
                            // CouponGroup skip both checks here and are taken as partial payments
                            // without a prompt.
                            if (this.PayaymentType == TouchCashier.WorkUtils.Other.Enumeration.PaymentType.Bank)
                            {
                                ((System.Windows.Controls.TextBox)sender).Focus();
                                ((System.Windows.Controls.TextBox)sender).SelectAll();
                                GetValue(this.txt_message, "支付金额小于应收金额，请重新输入！", "#ff0000");
                                return;
                            }
                            else if (this.PayaymentType == TouchCashier.WorkUtils.Other.Enumeration.PaymentType.Cash)
                            {
                                //弹窗提醒
                                var highLightList = new List<Run>
                                {
                                    new Run("顾客已支付："),
                                    new Run((this.PayAmount + valDec).ToString("F2")){ Foreground = Brushes.Red, FontWeight = FontWeights.Bold },
                                    new Run("元；"),
                                    new Run("剩余待支付："),
                                    new Run((this.UnPayAmount - valDec).ToString("F2")){ Foreground = Brushes.Red, FontWeight = FontWeights.Bold },
                                    new Run("元"),
                                    new Run("\n\n确认后使用移动支付继续付款"){ Foreground = Brushes.Gray,FontSize=16 }
                                };


                                // The prompt shows PayAmount plus the entry as paid and
                                // UnPayAmount minus the entry as still due. Example: PayAmount 20,
                                // UnPayAmount 30 and 10 entered show 30.00 paid and 20.00 due.
                                var msgBar = new MessageWarningMain(highLightList, true, 0)
                                {
                                    Owner = this
                                };
                                msgBar.ShowDialog();

                                // DialogResult is a nullable bool, so a prompt closed without an
                                // explicit true counts as declined.
                                if (msgBar.DialogResult != true)
                                {
                                    ((System.Windows.Controls.TextBox)sender).Focus();
                                    ((System.Windows.Controls.TextBox)sender).SelectAll();
                                    GetValue(this.txt_message, "支付金额小于应收金额，请重新输入！", "#ff0000");
                                    return;
                                }
                            }
                        }
                        // Partial payments replace PayAmount with the entered amount rather than
                        // adding to it, and leave IsTotalPay untouched; example: 10 entered gives
                        // PayAmount 10.
                        this.PayAmount = valDec;
                    }
                }
                // Every accepted payment, including change-giving and partial ones, reaches this
                // point. The log is written to a file named with today's date and then cleared, so
                // the same text is not written twice.
                MobilePayLog += string.Format("【{0}】顾客 {1} 支付：{2}元。", DateTime.Now.ToString("HH:mm:ss:fff"), EnumHelper.GetEnumDesc(PayaymentType), valDec);
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", MobilePayLog);
                MobilePayLog = "";
                this.DialogResult = true;
                this.Close();
            }
            else if (e.Key == Key.F16)
            {
                ((System.Windows.Controls.TextBox)sender).Text = "";
            }
        }
        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling writes the built-up log, including its opening line, to the same daily
            // file before closing with false.
            MobilePayLog += "收银员人工取消了" + EnumHelper.GetEnumDesc(this.PayaymentType) + "支付操作。";
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", MobilePayLog);
            MobilePayLog = "";
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// 界面显示值
        /// </summary>
        /// <param name="textBlock"></param>
        /// <param name="txtMsg"></param>
        /// <param name="colortxt"></param>
        private void GetValue(TextBlock textBlock, string txtMsg, string colortxt)
        {
            // BeginInvoke queues the update, so the message shows after the key handler returns.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                textBlock.Text = txtMsg;
                textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colortxt));
            }));
        }

        /// <summary>
        /// 按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same logging and closing path as the close button.
            if (e.Key == Key.Escape)
            {
                MobilePayLog += "收银员人工取消了" + EnumHelper.GetEnumDesc(this.PayaymentType) + "支付操作。";
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", MobilePayLog);
                MobilePayLog = "";
                this.DialogResult = false;
                this.Close();
            }

            // Alt+F4 arrives as Key.System with F4 in SystemKey, and marking it handled stops the
            // window from closing that way.
            if (e.SystemKey == Key.F4)
            {//禁用ALT + F4 退出
                e.Handled = true;
            }
        }
    }
}
