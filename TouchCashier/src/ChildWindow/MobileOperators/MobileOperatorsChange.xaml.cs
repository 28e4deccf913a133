/*
 * Lets the cashier pick a mobile payment channel and turn mobile payment bookkeeping on or off. On
 * load it draws the switch from LocalConfig.IsMobilePay and decides by the server-part code
 * whether to show the switch. It then enables a button for each channel key found in
 * LocalConfig.MobilePayMerchantList. A click or F1–F9 stores the matching enum in OperatorsName
 * and closes, so the caller reads that property after ShowDialog returns; closing through the
 * return button, Escape or the empty-list warning leaves it unset. The switch writes the shared
 * LocalConfig.IsMobilePay flag directly, so its change holds whether or not a channel is chosen.
 */
using libESPay.PayUtils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.MobileOperators
{
    /// <summary>
    /// MobileOperatorsChange.xaml 的交互逻辑
    /// </summary>
    public partial class MobileOperatorsChange : Window
    {
        /// <summary>
        /// 线上线下支付通道
        /// </summary>
        public MobilePayOperators? OperatorsName { get; set; }
        public MobileOperatorsChange()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 窗体加载后事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The switch is styled before any early close below, so it reflects the current flag
            // from the first frame.
            ShowButtonStyle();

            #region 移动支付代理商参数处理
            //移动支付线上线下参数处理
            MobilePayProxy.Visibility = Visibility.Collapsed;
            // Server-part codes starting with "45", or equal to "348888", keep the mode switch
            // visible and skip the channel-list check. Every other code hides the switch and its
            // boundary and needs at least one configured channel.
            if (!LocalConfig.Code_ServerPart.StartsWith("45") && LocalConfig.Code_ServerPart != "348888")
            {
                MobilePayMode.Visibility = Visibility.Collapsed;
                borBoundary.Visibility = Visibility.Collapsed;

                //判断移动运支付通道参数
                if (LocalConfig.MobilePayMerchantList == null || LocalConfig.MobilePayMerchantList.Count == 0)
                {
                    // The warning is shown modally; the window then closes with OperatorsName
                    // still unset.
                    MessageWarningMain sbList = new MessageWarningMain(false, "移动支付通道参数未配置,请联系管理员!")
                    {
                        Owner = this
                    };
                    sbList.ShowDialog();
                    this.Close();
                    return;
                }
            }
            else
            {
                MobilePayMode.Visibility = Visibility.Visible;
            }
            #endregion

            #region 移动支付通道配置
            // Only channels present as keys get their button enabled; nothing here disables a
            // button, and a key with no matching case is ignored.
            if (LocalConfig.MobilePayMerchantList != null && LocalConfig.MobilePayMerchantList.Count > 0)
            {
                //循环本地通道列表配置
                foreach (KeyValuePair<MobilePayOperators, MobilePayConfig.PayMerchant> item in LocalConfig.MobilePayMerchantList)
                {
                    switch (item.Key)
                    {
                        case MobilePayOperators.LocalThird_GZNX:
                            btnGznx.IsEnabled = true;
                            break;
                        case MobilePayOperators.LocalThird_UPPAY:
                            btnUph.IsEnabled = true;
                            break;
                        case MobilePayOperators.LintPost_FF:
                            btnFf.IsEnabled = true;
                            break;
                        case MobilePayOperators.LintPost_KWY:
                            btnKwy.IsEnabled = true;
                            break;
                        case MobilePayOperators.ALLin_PayMent:
                            btnALLin.IsEnabled = true;
                            break;
                        case MobilePayOperators.UnionPay_RealTime:
                            btnUnionPay.IsEnabled = true;
                            break;
                        case MobilePayOperators.IRICH_PayMent:
                            btnIRichPay.IsEnabled = true;
                            break;
                        case MobilePayOperators.CCBPaymentDirect:
                            btnCCBPay.IsEnabled = true;
                            break;
                        case MobilePayOperators.ICBCPaymentDirect:
                            btnICBCPay.IsEnabled = true;
                            break;
                    }
                }
            }

            #endregion

            // Shows the channel currently in use by its enum description, separate from which
            // buttons were enabled.
            txtPayOperators.Text = WorkUtils.PublicStore.EnumHelper.GetEnumDesc(LocalConfig.MobilePayChannel);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Each function key passes its button as sender, so the same IsEnabled check as a
            // mouse click applies. A key for a channel that is not configured does nothing.
            switch (e.Key)
            {
                case Key.F1:
                    this.Button_Click(btnFf, null);
                    break;
                case Key.F2:
                    this.Button_Click(btnKwy, null);
                    break;
                case Key.F3:
                    this.Button_Click(btnUph, null);
                    break;
                case Key.F4:
                    this.Button_Click(btnGznx, null);
                    break;
                case Key.F5:
                    this.Button_Click(btnALLin, null);
                    break;
                case Key.F6:
                    this.Button_Click(btnUnionPay, null);
                    break;
                case Key.F7:
                    this.Button_Click(btnIRichPay, null);
                    break;
                case Key.F8:
                    this.Button_Click(btnCCBPay, null);
                    break;
                case Key.F9:
                    this.Button_Click(btnICBCPay, null);
                    break;
                case Key.Escape:
                    this.Button_Click(btnReturn, null);
                    break;
                case Key.F11:
                    // F11 flips the switch just as a click would; Grid_MouseDown reads neither
                    // argument, so nulls are passed.
                    Grid_MouseDown(null, null);
                    break;
                // F10 is matched but has no action.
                case Key.F10:
                    break;
            }
        }

        /// <summary>
        /// 单击关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The action is chosen by the button's Name string, so each case must match the name
            // given to that button in the markup. An unmatched name falls to default and does
            // nothing.
            Button btnClicked = sender as Button;
            // Disabled buttons raise no Click, so this check matters mainly for the keyboard path,
            // which calls the handler directly.
            if (btnClicked.IsEnabled)
            {
                string name = btnClicked.Name;
                switch (name)
                {
                    // Both close buttons leave OperatorsName as it was.
                    case "btnReturn":
                    case "btnClose":
                        Close();
                        break;
                    case "btnFf":
                        // The choice is stored before Close, so it is already set when the
                        // caller's ShowDialog returns.
                        OperatorsName = MobilePayOperators.LintPost_FF;
                        Close();
                        break;
                    case "btnKwy":
                        OperatorsName = MobilePayOperators.LintPost_KWY;
                        Close();
                        break;
                    case "btnGznx":
                        OperatorsName = MobilePayOperators.LocalThird_GZNX;
                        Close();
                        break;
                    case "btnUph":
                        OperatorsName = MobilePayOperators.LocalThird_UPPAY;
                        Close();
                        break;
                    case "btnALLin":
                        OperatorsName = MobilePayOperators.ALLin_PayMent;
                        Close();
                        break;
                    case "btnUnionPay":
                        OperatorsName = MobilePayOperators.UnionPay_RealTime;
                        Close();
                        break;
                    case "btnIRichPay":
                        OperatorsName = MobilePayOperators.IRICH_PayMent;
                        Close();
                        break;
                    case "btnCCBPay":
                        OperatorsName = MobilePayOperators.CCBPaymentDirect;
                        Close();
                        break;
                    case "btnICBCPay":
                        OperatorsName = MobilePayOperators.ICBCPaymentDirect;
                        Close();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 单击切换按钮时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region 界面动画切换
            // When the flag is off, the switch animates to the on look and sets the flag true;
            // otherwise it reverses. The flag is read before the change, so each call flips it
            // exactly once.
            if (!LocalConfig.IsMobilePay)
            {
                DoubleAnimationUsingKeyFrames daukf = new DoubleAnimationUsingKeyFrames();
                // The first keyframe starts at the current width, so a second tap during the 0.3 s
                // animation carries on from where the ellipse is rather than jumping.
                daukf.KeyFrames.Add(new SplineDoubleKeyFrame(gridEllipse.Width, TimeSpan.FromSeconds(0)));//动画开始时第一个关键帧的时间为0
                daukf.KeyFrames.Add(new SplineDoubleKeyFrame(45, TimeSpan.FromSeconds(0.3)));//定义第二个关键帧，时间为0.3s
                gridEllipse.BeginAnimation(Grid.WidthProperty, daukf);

                //更改椭圆的填充色
                epsAbroad.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409650"));
                borStrip.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409650"));
                txtOpen.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409650"));
                txtClose.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CECECE"));

                // The flag lives in LocalConfig, so the new state outlasts this window.
                LocalConfig.IsMobilePay = true;
            }
            else
            {
                // Turning off animates the width back to 90, the off position used by
                // ShowButtonStyle.
                DoubleAnimationUsingKeyFrames daukf = new DoubleAnimationUsingKeyFrames();
                daukf.KeyFrames.Add(new SplineDoubleKeyFrame(gridEllipse.Width, TimeSpan.FromSeconds(0)));//动画开始时第一个关键帧的时间为0
                daukf.KeyFrames.Add(new SplineDoubleKeyFrame(90, TimeSpan.FromSeconds(0.3)));//定义第二个关键帧，时间为0.3s
                gridEllipse.BeginAnimation(Grid.WidthProperty, daukf);

                //更改椭圆的填充色
                epsAbroad.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));
                borStrip.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));
                txtOpen.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CECECE"));
                txtClose.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));

                LocalConfig.IsMobilePay = false;
            }
            #endregion

            //日志记录
            LoggerHelper.WriteLogger("用户：" + LocalConfig.CashWorkerInfo.SellWorkerName + "【" + (LocalConfig.IsMobilePay ? "打开" : "关闭") + "】了移动支付记账功能");
        }


        /// <summary>
        /// 初始化加载时根据移动支付记账的开关状态显示不同的样式
        /// </summary>
        private void ShowButtonStyle()
        {
            // Sets the same end widths as Grid_MouseDown (90 off, 45 on) and the same color sets,
            // but assigns them at once without animation, so that the opening state matches the
            // toggle's end states.
            if (!LocalConfig.IsMobilePay)
            {
                //动画样式切换
                gridEllipse.Width = 90;

                //更改椭圆的填充色
                epsAbroad.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));
                borStrip.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));
                txtOpen.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CECECE"));
                txtClose.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f67655"));
            }
            else
            {
                //动画样式切换
                gridEllipse.Width = 45;

                //更改椭圆的填充色
                epsAbroad.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409650"));
                borStrip.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409650"));
                txtOpen.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#409650"));
                txtClose.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CECECE"));
            }
        }
    }
}
