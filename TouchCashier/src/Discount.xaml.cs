/*
 * A modal WPF input dialog collects one value from the cashier. The UserInputType passed to the
 * constructor picks the prompt and the checks: discount rate, amount off, table number, coupon,
 * print copies, scale key, supplementary amount, member code, verification code or practice
 * payment. The constructor fixes the type and limit, sets the title and prompt text, and reads the
 * cashier's lowest allowed discount rate from LocalConfig. On Enter, TextInput_KeyDown checks the
 * text for the current type and writes the result into a public property (DiscountPrice, TableNum,
 * MemberInfo, MembershipID, MembershipName), then closes with DialogResult true. Any failed check
 * shows a red message through GetValue and leaves the dialog open. Escape or the return button
 * closes it with DialogResult false.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Pay;
using System.Speech.Synthesis;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier
{
    /// <summary>
    /// Discount.xaml 的交互逻辑
    /// </summary>
    public partial class Discount : Window
    {
        /// <summary>
        /// 用户输入类型。
        /// </summary>
        private readonly UserInputType UIType;
        /// <summary>
        /// 折扣价格
        /// </summary>
        public decimal DiscountPrice { get; set; }
        /// <summary>
        /// 最大数值
        /// </summary>
        decimal MaxNumber { get; set; }

        /// <summary>
        /// 验证码
        /// </summary>
        string CheckCode { get; set; }

        /// <summary>
        /// 输入桌号
        /// </summary>
        public string TableNum { get; set; }
        /// <summary>
        /// 消费券号
        /// </summary>
        public string CouponNumber { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string MembershipID { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string MembershipName { get; set; }

        /// <summary>
        /// 会员返回信息
        /// </summary>
        public StructMember MemberInfo { get; set; }

        /// <summary>
        /// 重新输入提示一二句话
        /// </summary>
        private bool IsShowMessage { get; set; }
        /// <summary>
        /// 折扣折率
        /// </summary>
        decimal Discount_Rate { get; set; }

        /// <summary>
        /// 输入折扣。
        /// </summary>
        public Discount(UserInputType userInputType = UserInputType.折扣, decimal maxNumber = 0)
        {
            // InitializeComponent must run first so that the named controls (TxtTitle,
            // txtTypeName, TxtDiscount, txtmessage) exist before the lines below assign to them.
            InitializeComponent();

            // UIType is readonly, so the switch in TextInput_KeyDown always checks input against
            // the same type whose prompt was chosen here.
            UIType = userInputType;
            // For 优惠, MaxNumber is the upper bound. With the default 0, no 优惠 entry can pass,
            // since it must be above zero and at most MaxNumber. For 流水补录, the value is only used
            // to prefill the box.
            MaxNumber = maxNumber;

            // The enum member's name serves as both the window title and the field label; several
            // cases below overwrite the label.
            TxtTitle.Text = userInputType.ToString();
            txtTypeName.Text = userInputType.ToString() + ":";//DEFAULT -折扣-输入
            TxtDiscount.Focus();
            TxtDiscount.SelectAll();

            //新增折扣率选择
            Discount_Rate = 0.01m;
            // The lower bound defaults to 0.01 when the cashier has no configured rate; otherwise
            // the configured value replaces it. For example, 0.80 limits accepted rates to
            // 0.80–1.00.
            if (LocalConfig.CashWorkerInfo.Discount_Rate.HasValue)
            {
                Discount_Rate = LocalConfig.CashWorkerInfo.Discount_Rate.Value;
            }

            #region 根据类型，改变输入提示文本

            switch (userInputType)
            {
                case UserInputType.折扣:
                    // "F2" prints two decimals, so a rate of 0.8 shows as 0.80 in the prompt and
                    // in the matching error message.
                    txtmessage.Text = "请输入折扣率，授权的折扣率范围：" + Discount_Rate.ToString("F2") + "-1.00";
                    break;
                case UserInputType.优惠:
                    // The same maximum, formatted the same way, appears in the error messages for
                    // a bad or too large amount.
                    txtmessage.Text = "请输入优惠金额，最大优惠金额：" + MaxNumber.ToString("F2");
                    txtTypeName.Text = "优惠金额:";//专门处理固定折扣-优惠折扣标题
                    break;
                case UserInputType.桌号:
                    txtmessage.Text = "请输入餐桌号";
                    break;
                case UserInputType.消费券:
                    txtmessage.Text = "请输入消费券号!";
                    break;
                case UserInputType.参数配置:
                    txtmessage.Text = "请输入打印份数!";
                    txtTypeName.Text = "打印份数:";
                    break;
                case UserInputType.电子秤:
                    txtmessage.Text = "请输入秤按键编号！【1-999】";
                    txtTypeName.Text = "秤按键号:";
                    break;
                case UserInputType.流水补录:
                    txtmessage.Text = "请输入流水补录金额！";
                    txtTypeName.Text = "补录金额:";
                    // A positive maxNumber prefills the box with that amount, which the select-all
                    // lets the user overwrite; zero or less leaves the box empty.
                    if (maxNumber > 0)
                    {
                        TxtDiscount.Text = maxNumber.ToString();
                    }
                    break;
                case UserInputType.会员卡:
                    txtmessage.Text = "请扫描或输入会员电子码！";
                    txtTypeName.Text = "会员码:";
                    break;
                case UserInputType.验证码:
                    // The code is built once per dialog, shown in the prompt, and compared as this
                    // exact string on Enter, so it stays the same across wrong attempts.
                    CheckCode = string.Concat(LocalConfig.GetRandomNum(4, 0, 10));
                    txtmessage.Text = "您正在使用移动支付订单退款功能\n请输入验证码【" + CheckCode + "】确认操作！";
                    txtTypeName.Text = "操作验证码:";
                    break;
                //练习模式 输入缴款金额
                case UserInputType.练习模式:
                    txtmessage.Text = "请输入缴款金额！";
                    txtTypeName.Text = "缴款金额:";
                    break;
                default:
                    break;
            }
            #endregion
        }

        /// <summary>
        /// WINDOW加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing and selecting all again after load means the first keystroke replaces any
            // prefilled text.
            TxtDiscount.Focus();
            TxtDiscount.SelectAll();
        }

        /// <summary>
        /// TextBox Enter 确认输入。
        /// </summary>
        private void TextInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return submits and F16 clears; every other key types normally.
            if (e.Key == Key.Return)
            {
                switch (UIType)
                {
                    case UserInputType.验证码:
                        // The comparison is exact and untrimmed, so a trailing space counts as a
                        // wrong code; the error repeats the expected code.
                        if (string.IsNullOrWhiteSpace(TxtDiscount.Text) || TxtDiscount.Text != CheckCode)
                        {
                            GetValue(txtmessage, "退款操作验证码错误，请重新输入！\n操作验证码：【" + CheckCode + "】!", "#ff0000");
                            return;
                        }
                        break;
                    case UserInputType.折扣:
                        //输入框为空
                        if (TxtDiscount.Text == "")
                        {
                            GetValue(txtmessage, "输入不能为空!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        //验证输入是否会抛异常
                        try { decimal.Parse(TxtDiscount.Text); }
                        catch
                        {
                            GetValue(txtmessage, "您输入的格式有误请重新输入!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        //输入值超出授权折扣率范围
                        if (decimal.Parse(TxtDiscount.Text) < Discount_Rate ||
                            decimal.Parse(TxtDiscount.Text) > 1)
                        {
                            GetValue(txtmessage, "错误，授权的折扣率范围：" + Discount_Rate.ToString("F2") + " - 1.00!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        // For this type, DiscountPrice carries the rate itself (for example 0.9),
                        // not a money amount.
                        DiscountPrice = decimal.Parse(TxtDiscount.Text);
                        break;
                    case UserInputType.优惠:
                        decimal number;
                        // TryParse leaves number at 0 on failure, but that path returns before
                        // number is used.
                        if (decimal.TryParse(TxtDiscount.Text, out number) == false)
                        {
                            GetValue(txtmessage, "请输入正确的优惠金额！最大优惠金额：" + MaxNumber.ToString("F2"), "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        // Zero and negative amounts are rejected before the maximum check.
                        if (number <= 0)
                        {
                            GetValue(txtmessage, "交易优惠金额需大于零!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        // An amount equal to MaxNumber is allowed: with MaxNumber 50, 50 passes
                        // and 50.01 fails.
                        if (number > MaxNumber)
                        {
                            GetValue(txtmessage, "请输入正确的优惠金额！最大优惠金额：" + MaxNumber.ToString("F2"), "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        DiscountPrice = number;
                        break;
                    case UserInputType.桌号:
                        // The table number is stored exactly as typed, with no checks, so even an
                        // empty box closes the dialog.
                        TableNum = TxtDiscount.Text;
                        break;
                    case UserInputType.参数配置:
                        if (TxtDiscount.Text == "")
                        {
                            GetValue(txtmessage, "请输入小票打印份数!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        //验证输入是否会抛异常
                        try
                        {
                            // Values of 1 or more pass, including fractions such as 2.5, which are
                            // stored unchanged in DiscountPrice below.
                            decimal _s = decimal.Parse(TxtDiscount.Text);
                            if (_s < 1)
                            {
                                GetValue(txtmessage, "小票打印份数最低一份,请重新输入!", "#ff0000");
                                TxtDiscount.Focus();
                                TxtDiscount.SelectAll();
                                return;
                            }
                        }
                        catch
                        {
                            GetValue(txtmessage, "您输入的格式有误请重新输入!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }

                        DiscountPrice = decimal.Parse(TxtDiscount.Text);
                        break;
                    case UserInputType.电子秤:
                        int notHasDot;
                        // int.TryParse rejects any decimal point, so "12.0" fails even though it
                        // is a whole number.
                        if (int.TryParse(TxtDiscount.Text, out notHasDot) == false)
                        {
                            GetValue(txtmessage, "请输入正确的秤按键编号!【1-999】", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        // The range is 1–999 inclusive. TableNum receives the parsed number as
                        // text, so "007" is stored as "7".
                        if (notHasDot < 1 || notHasDot > 999)
                        {
                            GetValue(txtmessage, "请输入正确的秤按键编号!【1-999】", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        TableNum = notHasDot.ToString();
                        break;
                    case UserInputType.流水补录:
                        decimal number_;
                        if (decimal.TryParse(TxtDiscount.Text, out number_) == false)
                        {
                            GetValue(txtmessage, "请输入正确的交易补录金额!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        // Only positive amounts pass; unlike 优惠, there is no upper bound.
                        if (number_ <= 0)
                        {
                            GetValue(txtmessage, "交易补录金额需大于零!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        DiscountPrice = number_;
                        break;
                    //练习模式 只能为非负数
                    case UserInputType.练习模式:
                        // The text is read through sender, the TextBox that raised the event, and
                        // trimmed before matching.
                        string doubleNumber = ((TextBox)sender).Text.Trim();
                        // Only plain digits with an optional fractional part match: "12" and
                        // "12.50" pass; "-1", ".5", "12." and "1e3" fail. Negatives therefore
                        // never reach DiscountPrice.
                        if (!Regex.IsMatch(doubleNumber, @"^[0-9]+(\.[0-9]+)?$"))
                        {
                            ((TextBox)sender).Focus();
                            ((TextBox)sender).SelectAll();
                            GetValue(txtmessage, "输入错误，请重新输入!", "#ff0000");
                            return;
                        }
                        DiscountPrice = decimal.Parse(doubleNumber);
                        break;
                    case UserInputType.会员卡:
                        // Input shorter than 11 characters is rejected. Exactly 11 characters is
                        // treated as a phone number and checked below. Longer input is treated as
                        // an electronic code, with no format check here.
                        if (TxtDiscount.Text.Trim().Length < 11)
                        {
                            GetValue(txtmessage, "请输入正确的会员电子码!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        //手机号 
                        if (TxtDiscount.Text.Trim().Length == 11)
                        {
                            if (!TestMemberShipPhone(TxtDiscount.Text.Trim()))
                            {
                                GetValue(txtmessage, "请输入正确的手机号!", "#ff0000");
                                TxtDiscount.Focus();
                                TxtDiscount.SelectAll();
                                return;
                            }
                        }

                        string Memberecode = TxtDiscount.Text.Trim();
                        try
                        {
                            StructResultModel _StructResult = new StructResultModel();

                            // The raw code and its decoded form are both passed to
                            // QueryMemberInfo; the decoded string goes in the fourth argument.
                            string temp = PayMemberHelper.ECodeToDecode(Memberecode, DecodeType.Owner, 23);
                            _StructResult = PayMemberHelper.QueryMemberInfo(Memberecode, "", "", temp);
                            // LocalConfig.MemberEcode and MemberPoint are updated before the
                            // result is examined, so they change even when the lookup then fails.
                            LocalConfig.MemberEcode = Memberecode;
                            LocalConfig.MemberPoint = false;
                            // A null result or an empty ResultObject is reported as a network
                            // problem; only the first element is ever read.
                            if (_StructResult != null && _StructResult.ResultObject.Count() > 0)
                            {
                                // "100" marks a found member; any other code is treated as an
                                // invalid phone number or code.
                                if (_StructResult.ResultObject[0].ResultCode == "100")
                                {
                                    MemberInfo = new StructMember();
                                    MemberInfo.MemberID = _StructResult.ResultObject[0].FirstParameter;
                                    MemberInfo.MemberName = _StructResult.ResultObject[0].SecondParameter;
                                    int MemberPlus;
                                    // If the third parameter does not parse, MemberPlus stays 0,
                                    // and the branch below sets the member rate to 1, meaning no
                                    // discount.
                                    int.TryParse(_StructResult.ResultObject[0].ThirdParameter, out MemberPlus);
                                    MemberInfo.MemberPlus = MemberPlus;
                                    decimal DiscountRate;
                                    if (MemberPlus == 0)
                                    {
                                        MemberInfo.DiscountRate = 1;
                                    }
                                    else
                                    {
                                        // The fourth parameter becomes a 0–1 multiplier. Values
                                        // strictly between 0 and 1 are kept (0.85 stays 0.85).
                                        // Values from 1 to 10 are divided by ten (8.5 gives 0.85,
                                        // 10 gives 1, 1 gives 0.1). Zero, negatives, unparseable
                                        // text and values above 10 give 1.
                                        decimal.TryParse(_StructResult.ResultObject[0].FourthParameter, out DiscountRate);
                                        //0-10折打
                                        if (DiscountRate < 1)
                                        {
                                            if (DiscountRate > 0)
                                            {
                                                MemberInfo.DiscountRate = DiscountRate;
                                            }
                                            else
                                            {
                                                MemberInfo.DiscountRate = 1;
                                            }
                                        }
                                        else if (DiscountRate > 10)
                                        {
                                            MemberInfo.DiscountRate = 1;
                                        }
                                        else
                                        {
                                            MemberInfo.DiscountRate = DiscountRate / 10;
                                        }
                                    }

                                    // These properties repeat MemberInfo's ID and name for callers
                                    // that read them directly.
                                    MembershipID = _StructResult.ResultObject[0].FirstParameter;
                                    MembershipName = _StructResult.ResultObject[0].SecondParameter;
                                }
                                else
                                {
                                    // The input length picks the wording: 11 characters means a
                                    // phone number was entered.
                                    if (Memberecode.Length == 11)
                                    {
                                        GetValue(txtmessage, "会员手机号无效，请重新输入!", "#ff0000");
                                    }
                                    else
                                    {
                                        GetValue(txtmessage, "会员电子码无效，请重新输入!", "#ff0000");
                                    }
                                    TxtDiscount.Focus();
                                    TxtDiscount.SelectAll();
                                    return;
                                }
                            }
                            else
                            {
                                GetValue(txtmessage, "网络异常，请稍后再试!", "#ff0000");
                                TxtDiscount.Focus();
                                TxtDiscount.SelectAll();
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            GetValue(txtmessage, "网络连接异常，请稍后再试!", "#ff0000");
                            TxtDiscount.Focus();
                            TxtDiscount.SelectAll();
                            return;
                        }
                        break;
                    default:
                        break;
                }
                //返回 为true
                DialogResult = true;
                // Only input that passed its type's checks gets here. Types without a case of
                // their own, such as 消费券, also arrive here and close with true without storing a
                // value.
                Close();
            }
            //IC卡读到数据回车 清空原来数据
            else if (e.Key == Key.F16)
            {
                // Clearing and refocusing the box lets the next card read fill an empty field
                // rather than append to old text.
                TxtDiscount.Text = "";
                TxtDiscount.Focus();
                TxtDiscount.SelectAll();
            }

        }

        /// <summary>
        /// Window返回
        /// </summary>
        private void Return_Click(object sender, RoutedEventArgs e)
        {
            // A false DialogResult tells the caller the input was cancelled, so the result
            // properties should not be read.
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Escape返回，Alt+F4 失效
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the cancel path; Return_Click ignores its arguments, so passing
                // null is harmless.
                Return_Click(null, null);
            }
            // WPF reports F4 in SystemKey while Alt is held. Marking the event handled stops
            // Alt+F4 from closing the window and bypassing the DialogResult set by the buttons.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }

        }

        /// <summary>
        /// 测试手机号
        /// </summary>
        /// <param name="PhoneNumber"></param>
        /// <returns></returns>
        public bool TestMemberShipPhone(string PhoneNumber)
        {
            // The pattern needs one or more leading 1s, then one or more characters from the
            // class, then nine digits, with no end anchor. For example, "13812345678" matches as
            // 1, 3 and then 812345678.
            Regex regex = new Regex("^[1]+[3,4,5,7,8,9]+\\d{9}");
            return regex.IsMatch(PhoneNumber);
        }

        #region 控件赋值
        /// <summary>
        /// 控件赋值方法
        /// </summary>
        private void GetValue(TextBlock textBlock, string txt, string colortxt)
        {
            // BeginInvoke queues the update on the window's dispatcher instead of running it now,
            // so the message appears once the current handler returns.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                textBlock.Text = txt;
                // colortxt is parsed by ColorConverter, so "#ff0000" gives red; each call creates
                // a new brush.
                textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colortxt));
            }));
        }
        #endregion

    }
}
