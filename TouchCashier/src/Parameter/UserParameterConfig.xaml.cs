/*
 * Shows the cashier's local POS options as on/off switches and value buttons, and writes each
 * change through LocalConfig.UpdateLocalConfig as well as to the matching static LocalConfig
 * property. Window_Loaded copies the current LocalConfig values into the controls, choosing the
 * open or closed switch template for each and disabling the options that cannot be changed from
 * this window. Mouse clicks and the keys handled in Window_KeyDown both end in Button_Click, which
 * dispatches on the lowercase button name, flips the template, stores "1" or "0" and, for most
 * switches, sets the matching flag. The scale and kitchen-printer settings open their own dialogs
 * and then reconnect the scale or call the kitchen detection helper, and problems are reported
 * through a fading message overlay that a mouse click dismisses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.ChildWindow.Parameter;

namespace TouchCashier.Parameter
{
    /// <summary>
    /// POS 用户配置参数
    /// </summary>
    public partial class UserParameterConfig : Window
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public UserParameterConfig()
        {
            InitializeComponent();
        }
        #endregion

        #region 窗体事件
        #region 窗体已加载事件
        /// <summary>
        /// 窗体已加载事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 1.初始化值
            this.btnTicketCout.Uid = LocalConfig.PrintNum_Ticket + " 份";
            // The Uid strings hold the values the buttons display: the two print counts get " 份"
            // appended, while the scale port and the kitchen printer address are shown exactly as
            // they are stored.
            this.btnEndCout.Uid = LocalConfig.PrintNum_EndAccount + " 份";
            this.btnScaleSet.Uid = LocalConfig.Com_Scale;
            this.btnKitchenSet.Uid = LocalConfig.KitchenPrintIP;
            // A switch's on/off state lives only in which template it carries. Button_Click reads
            // the state back by comparing Template with the objects fetched from Resources under
            // the same two keys, so the keys SwitchOpenTemplate and SwitchCloseTemplate must stay
            // identical in both places.
            if (LocalConfig.IsKitchenPrintRow == true)
            {
                this.btnKitchenPrint.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnKitchenPrint.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // The in-memory flag is cleared before it is tested, so the else branch always runs
            // and this switch always opens as closed; the stored value is not rewritten here.
            LocalConfig.IsPrintRefundQRCode = false;
            if (LocalConfig.IsPrintRefundQRCode == true)
            {
                this.btnPrintRefundQRCode.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnPrintRefundQRCode.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // Disabling the button means Button_Click's guard answers any attempt with the
            // permission message, and no key in Window_KeyDown targets this switch.
            this.btnPrintRefundQRCode.IsEnabled = false;
            // Mixed payment is always drawn closed and disabled, whatever was stored; pressing R
            // routes to Button_Click, which stops at the permission guard.
            this.btnMixedPayment.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            this.btnMixedPayment.IsEnabled = false;
            if (LocalConfig.IsScanInput == true)
            {
                this.btnScanInput.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnScanInput.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsPrintTicket == true)
            {
                this.btnPrintSwitch.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnPrintSwitch.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsOverlayTicket == true)
            {
                this.btnTicketOverlay.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnTicketOverlay.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsKeyInputMode == true)
            {
                this.btnInputModel.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnInputModel.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsOverlayCommodity == true)
            {
                this.btnGoodsOverlay.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnGoodsOverlay.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsQuickSale == true)
            {
                this.btnQuickSale.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnQuickSale.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsCouponPay == true)
            {
                this.btnCoupon.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnCoupon.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsInvoicePrint == true)
            {
                this.btnInvoice.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnInvoice.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // OwnerUnit is assigned by TryParse whatever the outcome; when
            // LocalConfig.OwnerUnit_ID is null or does not match a member name, it is left at the
            // enum's default value of zero.
            Enumeration.OwnerUnitName OwnerUnit;
            // Enum.TryParse also accepts a numeric string, so an ID such as "2" selects whichever
            // member has that value.
            Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnit);
            // The caption depends on the owner unit, and both captions keep the [L] marker that
            // matches the L key in Window_KeyDown.
            if (OwnerUnit == Enumeration.OwnerUnitName.garvevex)
            {
                this.btnEnterPriseVip.Content = "货车之家积分[L]";
            }
            else
            {
                this.btnEnterPriseVip.Content = "企业会员支付[L]";
            }
            if (LocalConfig.IsEnterpriseVip == true)
            {
                this.btnEnterPriseVip.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnEnterPriseVip.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // The enterprise member switch is enabled only for the stig or garvevex owner units or
            // for that one service-area code. Everywhere else it stays disabled, and clicks show
            // the permission message.
            if (OwnerUnit == Enumeration.OwnerUnitName.stig || OwnerUnit == Enumeration.OwnerUnitName.garvevex || LocalConfig.Code_ServerPart == "348888")
            {
                this.btnEnterPriseVip.IsEnabled = true;
            }
            else
            {
                this.btnEnterPriseVip.IsEnabled = false;
            }
            if (LocalConfig.IsPrintTableNum == true)
            {
                this.btnTableSwitch.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnTableSwitch.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsPrintLabel == true)
            {
                this.btnLabelPrint.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnLabelPrint.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            if (LocalConfig.IsMaterial == true)
            {
                this.btnIsMaterial.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnIsMaterial.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // Only the stored IsScale flag decides how this switch is drawn; no serial port is
            // opened or checked while the window loads.
            if (LocalConfig.IsScale == true)
            {
                this.btnScaleState.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnScaleState.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // The bank-card button is always disabled, so the P key leads only to the permission
            // message, and its case in Button_Click has no body.
            this.btnBankCard.IsEnabled = false;
            if (LocalConfig.IsTurnover == true)
            {
                this.btnIsTurnover.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnIsTurnover.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // As with the refund QR code, the RFID plate flag is cleared in memory first, so the
            // switch always opens as closed.
            LocalConfig.IsRFIDServicePlate = false;
            if (LocalConfig.IsRFIDServicePlate == true)
            {
                this.btnRFIDServicePlate.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnRFIDServicePlate.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
            // This switch stays disabled and has no key, so its enabling branch in Button_Click
            // cannot be reached while the button is in this state.
            this.btnRFIDServicePlate.IsEnabled = false;
            if (LocalConfig.IsMemberPrice == true)
            {
                this.btnMemberPrice.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
            }
            else
            {
                this.btnMemberPrice.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
            }
        }
        #endregion

        #region 窗体 - 键盘按下
        /// <summary>
        /// 窗体 - 键盘按下
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with SystemKey set to F4; the event is marked handled
            // so the shortcut is consumed by this handler.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
            // Each key calls the same handler a click would, passing null event arguments, which
            // none of these handlers read. Letters A to T each map to one button, matching the
            // letter markers in the button captions. The refund QR code and RFID plate switches
            // have no key.
            switch (e.Key)
            {
                // Escape is the only key that closes the window.
                case Key.Escape:
                    this.Close();
                    break;
                // F1 and F2 open the numeric input dialogs for the receipt count and the
                // end-of-shift count.
                case Key.F1:
                    Button_Click(this.btnTicketCout, null);
                    break;
                case Key.F2:
                    Button_Click(this.btnEndCout, null);
                    break;
                case Key.A:
                    Button_Click(this.btnGoodsOverlay, null);
                    break;
                case Key.B:
                    Button_Click(this.btnInputModel, null);
                    break;
                case Key.C:
                    Button_Click(this.btnTicketOverlay, null);
                    break;
                // D opens the scale device settings dialog rather than toggling a switch; the
                // scale on/off switch is on O.
                case Key.D:
                    ScaleSetButton_Click(this.btnScaleSet, null);
                    break;
                case Key.E:
                    Button_Click(this.btnQuickSale, null);
                    break;
                case Key.F:
                    Button_Click(this.btnPrintSwitch, null);
                    break;
                case Key.G:
                    Button_Click(this.btnTableSwitch, null);
                    break;
                case Key.H:
                    Button_Click(this.btnInvoice, null);
                    break;
                case Key.I:
                    Button_Click(this.btnKitchenPrint, null);
                    break;
                case Key.J:
                    Button_Click(this.btnCoupon, null);
                    break;
                case Key.K:
                    Button_Click(this.btnScanInput, null);
                    break;
                case Key.L:
                    Button_Click(this.btnEnterPriseVip, null);
                    break;
                case Key.M:
                    Button_Click(this.btnIsMaterial, null);
                    break;
                case Key.N:
                    Button_Click(this.btnLabelPrint, null);
                    break;
                case Key.O:
                    Button_Click(this.btnScaleState, null);
                    break;
                // The bank-card and mixed-payment buttons are disabled on load, so P and R show
                // the permission message.
                case Key.P:
                    Button_Click(this.btnBankCard, null);
                    break;
                case Key.Q:
                    Button_Click(this.btnIsTurnover, null);
                    break;
                case Key.R:
                    Button_Click(this.btnMixedPayment, null);
                    break;
                // S opens the kitchen printer settings dialog; the kitchen row-print switch itself
                // is on I.
                case Key.S:
                    KitchenSetButton_Click(this.btnKitchenSet, null);
                    break;
                case Key.T:
                    Button_Click(this.btnMemberPrice, null);
                    break;
            }
        }
        #endregion

        #region 窗体 - 按钮点击
        /// <summary>
        /// 窗体 - 按钮点击
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender is either the clicked button or the button passed in by Window_KeyDown,
            // so both paths share this dispatch.
            Button btn = sender as Button;

            // WPF does not raise Click for a disabled button, so in practice this message appears
            // when a key targets a disabled button.
            if (!btn.IsEnabled)
            {
                GridMessageShow("很抱歉，您没有更改此项设置的权限。", true, 5);
                return;
            }

            // The dialog variable is shared by the two print-count cases, which are the only ones
            // that use it.
            Discount win;
            // The case labels are the lowercase forms of the buttons' names, so renaming a button
            // in XAML means changing its label here too.
            switch (btn.Name.ToLower())
            {
                // The return and exit buttons both just close the window; nothing else needs
                // saving, because every change is written as soon as it is made.
                case "btn_return":
                    {
                        this.Close();
                    }
                    break;
                case "btn_exit":
                    {
                        this.Close();
                    }
                    break;
                case "btnticketcout":
                    {
                        // The Discount dialog is reused as a numeric input in
                        // parameter-configuration mode, starting from 0. Its result is read only
                        // when DialogResult is true, so cancelling leaves the count unchanged.
                        win = new Discount(Enumeration.UserInputType.参数配置, 0);
                        win.ShowDialog();
                        if (win.DialogResult == true)
                        {
                            // F0 rounds to a whole number with no decimals, so an entry of 1.6
                            // gives "2", and the label shows "2份".
                            btnTicketCout.Uid = win.DiscountPrice.ToString("F0") + "份";
                            // The value is stored under xpprint_num first and then copied into
                            // PrintNum_Ticket, so the setting used by the running program matches
                            // the stored one.
                            LocalConfig.UpdateLocalConfig("xpprint_num", win.DiscountPrice.ToString("F0"));
                            LocalConfig.PrintNum_Ticket = win.DiscountPrice.ToString("F0");
                        }
                    }
                    break;
                case "btnendcout":
                    {
                        win = new Discount(Enumeration.UserInputType.参数配置, 0);
                        win.ShowDialog();
                        if (win.DialogResult == true)
                        {
                            btnEndCout.Uid = win.DiscountPrice.ToString("F0") + "份";
                            // The end-of-shift count follows the receipt-count pattern, using the
                            // jbprint_num key and PrintNum_EndAccount.
                            LocalConfig.UpdateLocalConfig("jbprint_num", win.DiscountPrice.ToString("F0"));
                            LocalConfig.PrintNum_EndAccount = win.DiscountPrice.ToString("F0");
                        }
                    }
                    break;
                case "btngoodsoverlay":
                    {
                        // Every toggle follows this shape: an open template means the option is
                        // on, so it switches to the closed template, stores "0" under its key and
                        // clears the flag; otherwise it does the reverse with "1".
                        if (btnGoodsOverlay.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnGoodsOverlay.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("commodity_overlay", "0");
                            LocalConfig.IsOverlayCommodity = false;
                        }
                        else
                        {
                            btnGoodsOverlay.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("commodity_overlay", "1");
                            LocalConfig.IsOverlayCommodity = true;
                        }
                    }
                    break;
                case "btnticketoverlay":
                    {
                        if (btnTicketOverlay.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnTicketOverlay.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            // The key for the receipt overlay switch is bill_overlap, while the
                            // goods overlay switch above uses commodity_overlay.
                            LocalConfig.UpdateLocalConfig("bill_overlap", "0");
                            LocalConfig.IsOverlayTicket = false;
                        }
                        else
                        {
                            btnTicketOverlay.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("bill_overlap", "1");
                            LocalConfig.IsOverlayTicket = true;
                        }
                    }
                    break;
                case "btninputmodel":
                    {
                        if (btnInputModel.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnInputModel.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("input_mode", "0");
                            LocalConfig.IsKeyInputMode = false;
                        }
                        else
                        {
                            btnInputModel.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("input_mode", "1");
                            LocalConfig.IsKeyInputMode = true;
                        }
                    }
                    break;
                case "btncoupon":
                    {
                        if (btnCoupon.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnCoupon.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("Coupon", "0");
                            LocalConfig.IsCouponPay = false;
                        }
                        else
                        {
                            btnCoupon.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("Coupon", "1");
                            LocalConfig.IsCouponPay = true;
                        }
                    }
                    break;
                case "btnprintswitch":
                    {
                        if (btnPrintSwitch.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnPrintSwitch.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("paper_print", "0");
                            LocalConfig.IsPrintTicket = false;
                        }
                        else
                        {
                            btnPrintSwitch.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("paper_print", "1");
                            LocalConfig.IsPrintTicket = true;
                        }
                    }
                    break;
                case "btnquicksale":
                    {
                        if (btnQuickSale.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnQuickSale.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("quick_sale", "0");
                            LocalConfig.IsQuickSale = false;
                        }
                        else
                        {
                            btnQuickSale.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("quick_sale", "1");
                            LocalConfig.IsQuickSale = true;
                        }
                    }
                    break;
                case "btntableswitch":
                    {
                        if (btnTableSwitch.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnTableSwitch.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            // The table-number switch stores its value under the key
                            // "kitchenprint", which is separate from KitchenPrintRow, the key used
                            // by the kitchen row-print switch below.
                            LocalConfig.UpdateLocalConfig("kitchenprint", "0");
                            LocalConfig.IsPrintTableNum = false;
                        }
                        else
                        {
                            btnTableSwitch.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("kitchenprint", "1");
                            LocalConfig.IsPrintTableNum = true;
                        }
                    }
                    break;
                case "btninvoice":
                    {
                        // The invoice switch can be changed in either direction only when an
                        // invoice authorization string is configured and matches this site.
                        if (!string.IsNullOrWhiteSpace(LocalConfig.InvoiceAuthorization))
                        {
                            // The authorization is decrypted with the ToDecrypt extension and
                            // split on '|' into its fields.
                            string[] arryInvoice = LocalConfig.InvoiceAuthorization.ToDecrypt().Split('|');
                            // Exactly four fields are required, and the first two must equal this
                            // install's Code_ServerPart and Code_Shop. For example, with
                            // Code_ServerPart "A" and Code_Shop "B", a decrypted value "A|B|x|y"
                            // passes, while "A|B|x" or "A|C|x|y" fails.
                            if (arryInvoice.Length == 4 && arryInvoice[0] == LocalConfig.Code_ServerPart && arryInvoice[1] == LocalConfig.Code_Shop)
                            {
                                if (btnInvoice.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                                {
                                    btnInvoice.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                                    LocalConfig.UpdateLocalConfig("invoice", "0");
                                    LocalConfig.IsInvoicePrint = false;
                                }
                                else
                                {
                                    btnInvoice.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                                    LocalConfig.UpdateLocalConfig("invoice", "1");
                                    LocalConfig.IsInvoicePrint = true;
                                }
                                // Returning here skips the message below, which only runs when the
                                // authorization is missing, malformed or belongs to another site.
                                return;
                            }
                        }
                        // In that case the switch, the stored invoice key and IsInvoicePrint all
                        // stay as they were.
                        GridMessageShow("开票信息未配置，不能使用电子发票！", true, 5);
                    }
                    break;
                case "btnkitchenprint":
                    {
                        if (btnKitchenPrint.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnKitchenPrint.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("KitchenPrintRow", "0");
                            LocalConfig.IsKitchenPrintRow = false;
                        }
                        else
                        {
                            btnKitchenPrint.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("KitchenPrintRow", "1");
                            LocalConfig.IsKitchenPrintRow = true;
                        }
                    }
                    break;
                case "btnprintrefundqrcode":
                    {
                        if (btnPrintRefundQRCode.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnPrintRefundQRCode.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("PrintRefundQRCode", "0");
                            LocalConfig.IsPrintRefundQRCode = false;
                        }
                        else
                        {
                            btnPrintRefundQRCode.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("PrintRefundQRCode", "1");
                            LocalConfig.IsPrintRefundQRCode = true;
                        }
                    }
                    break;
                case "btnenterprisevip":
                    {
                        if (btn.IsEnabled)
                        {
                            if (btnEnterPriseVip.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                            {
                                btnEnterPriseVip.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                                LocalConfig.UpdateLocalConfig("enterprisevip", "0");
                                LocalConfig.IsEnterpriseVip = false;
                            }
                            else
                            {
                                btnEnterPriseVip.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                                LocalConfig.UpdateLocalConfig("enterprisevip", "1");
                                LocalConfig.IsEnterpriseVip = true;
                            }
                        }
                    }
                    break;
                case "btnscaninput":
                    {
                        if (btnScanInput.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnScanInput.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            // The stored key is scaveng_switch, spelled exactly as it is here; it
                            // must match the key that is read when the configuration loads.
                            LocalConfig.UpdateLocalConfig("scaveng_switch", "0");
                            LocalConfig.IsScanInput = false;
                        }
                        else
                        {
                            btnScanInput.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("scaveng_switch", "1");
                            LocalConfig.IsScanInput = true;
                        }
                    }
                    break;
                case "btnismaterial":
                    {
                        if (btnIsMaterial.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnIsMaterial.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("IsMaterial", "0");
                            LocalConfig.IsMaterial = false;
                        }
                        else
                        {
                            btnIsMaterial.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("IsMaterial", "1");
                            LocalConfig.IsMaterial = true;
                        }
                    }
                    break;
                case "btnlabelprint":
                    {
                        if (this.btnLabelPrint.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            this.btnLabelPrint.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("LabelPrint", "0");
                            LocalConfig.IsPrintLabel = false;
                        }
                        else
                        {
                            this.btnLabelPrint.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("LabelPrint", "1");
                            LocalConfig.IsPrintLabel = true;
                        }
                    }
                    break;
                case "btnscalestate":
                    {
                        if (btnScaleState.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            // Turning the scale off stores "0" and clears IsScale before the port
                            // is closed, so the setting is off even if closing the port fails.
                            btnScaleState.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("ScaleState", "0");
                            LocalConfig.IsScale = false;
                            #region 断开电子秤连接
                            // Any exception from ClosePort is swallowed, so the switch still ends
                            // up off.
                            try
                            {
                                if (LocalConfig.ScaleSerialClass != null)
                                {
                                    LocalConfig.ScaleSerialClass.ClosePort();
                                    // Dropping the reference marks the scale as disconnected, and
                                    // ScaleSetButton_Click skips closing a port that is already
                                    // gone.
                                    LocalConfig.ScaleSerialClass = null;
                                }
                            }
                            catch
                            {
                            }
                            #endregion
                        }
                        else
                        {
                            // The scale has to connect before anything is stored; if it fails, the
                            // method returns with the template, the key and IsScale unchanged, so
                            // the switch stays off.
                            if (LocalConfig.ScaleInitialize() == false)
                            {
                                GridMessageShow("电子秤初始化连接失败!", true, 5);
                                return;
                            }
                            btnScaleState.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("ScaleState", "1");
                            LocalConfig.IsScale = true;
                        }
                    }
                    break;
                case "btnbankcard":
                    {
                    }
                    break;
                // The turnover switch follows the standard toggle pattern, using the IsTurnover
                // key and flag.
                case "btnisturnover":
                    {
                        if (this.btnIsTurnover.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            this.btnIsTurnover.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("IsTurnover", "0");
                            LocalConfig.IsTurnover = false;
                        }
                        else
                        {
                            this.btnIsTurnover.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("IsTurnover", "1");
                            LocalConfig.IsTurnover = true;
                        }
                    }
                    break;
                case "btnmixedpayment":
                    {
                        if (btnMixedPayment.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            btnMixedPayment.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            // This case writes only the stored MixedPayment key and sets no
                            // LocalConfig flag.
                            LocalConfig.UpdateLocalConfig("MixedPayment", "0");
                        }
                        else
                        {
                            btnMixedPayment.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("MixedPayment", "1");
                        }
                    }
                    break;
                case "btnmemberprice":
                    {
                        if (this.btnMemberPrice.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            this.btnMemberPrice.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            // The member-price switch follows the same pattern, using the
                            // IsMemberPrice key and flag.
                            LocalConfig.UpdateLocalConfig("IsMemberPrice", "0");
                            LocalConfig.IsMemberPrice = false;
                        }
                        else
                        {
                            this.btnMemberPrice.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("IsMemberPrice", "1");
                            LocalConfig.IsMemberPrice = true;
                        }
                    }
                    break;
                case "btnrfidserviceplate":
                    {
                        // Turning the RFID plate off only stores "0" and clears the flag; the
                        // helper in RFIDServicePlateCommod is kept.
                        if (this.btnRFIDServicePlate.Template == this.Resources["SwitchOpenTemplate"] as ControlTemplate)
                        {
                            this.btnRFIDServicePlate.Template = this.Resources["SwitchCloseTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("RFIDServicePlate", "0");
                            LocalConfig.IsRFIDServicePlate = false;
                        }
                        else
                        {
                            #region RFID智慧餐盘
                            // A helper that already exists and is connected is reused; otherwise a
                            // new connection is attempted before the switch can turn on.
                            if (LocalConfig.RFIDServicePlateCommod == null || LocalConfig.RFIDServicePlateCommod.IsRFIDConn == false)
                            {
                                try
                                {
                                    // The helper is built on LocalConfig.RFIDServicePlatePort,
                                    // with the rate "38400" and the framing "8E1" passed as
                                    // strings.
                                    LocalConfig.RFIDServicePlateCommod = new RFIDPlateHelper(2, "", "", LocalConfig.RFIDServicePlatePort, "38400", "8E1");
                                    // If the helper is created but not connected, it stays in
                                    // LocalConfig. Its IsRFIDConn is false, so the next attempt
                                    // builds a fresh one.
                                    if (LocalConfig.RFIDServicePlateCommod.IsRFIDConn == false)
                                    {
                                        GridMessageShow("智慧餐盘设备初始化连接失败!", true, 5);
                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // After an exception the reference is cleared, so the next
                                    // attempt starts again from a new helper.
                                    LocalConfig.RFIDServicePlateCommod = null;
                                    GridMessageShow("智慧餐盘设备初始化连接错误!\r\n错误信息：" + ex.Message, true, 5);
                                    return;
                                }
                            }
                            #endregion

                            // The switch, the stored key and the flag change only once a connected
                            // helper exists.
                            this.btnRFIDServicePlate.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                            LocalConfig.UpdateLocalConfig("RFIDServicePlate", "1");
                            LocalConfig.IsRFIDServicePlate = true;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region 窗口关闭前
        /// <summary>
        /// 窗口关闭前
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        #endregion
        #endregion

        #region 页面方法
        #region 弹出异常提示窗体
        /// <summary>
        /// 弹出异常提示窗体
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="IsHide"></param>
        /// <param name="HideTime"></param>
        private void GridMessageShow(string Text, bool IsHide = true, double HideTime = 5)
        {
            // The overlay is made visible before the fade starts, so the animation is visible on
            // screen.
            GridMessage.Visibility = Visibility.Visible;
            this.TxtGridMessage.Text = Text;
            // Two key frames fade opacity from 0 at 0 seconds to 1 at 0.2 seconds. Because the
            // first frame sits at time zero, each call restarts the fade from 0 whatever the
            // opacity was before.
            DoubleAnimationUsingKeyFrames myDoubleAnimation = new DoubleAnimationUsingKeyFrames();
            DoubleKeyFrameCollection myDoubleKeyFrameCollection = myDoubleAnimation.KeyFrames;
            myDoubleKeyFrameCollection.Add(new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0)));
            myDoubleKeyFrameCollection.Add(new SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.2)));
            // BeginAnimation replaces any animation already running on Opacity, and with the
            // default HoldEnd fill behavior the overlay stays at exactly 1 once the fade ends.
            GridMessage.BeginAnimation(OpacityProperty, myDoubleAnimation);
        }
        #endregion

        #region 关闭弹出异常提示框
        /// <summary>
        /// 关闭弹出异常提示框
        /// </summary>
        private void GridMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The overlay only closes once the fade-in has finished; during the 0.2-second fade
            // its opacity is below 1, so the click is ignored.
            if (GridMessage.Visibility == Visibility.Visible && GridMessage.Opacity == 1)
            {
                GridMessage.Visibility = Visibility.Collapsed;
                // Opacity is set back to 0 together with collapsing the overlay, and the next
                // GridMessageShow call starts a new fade anyway.
                GridMessage.Opacity = 0;
            }
        }
        #endregion
        #endregion

        #region 左下角参数配置
        /// <summary>
        /// 电子秤设置
        /// </summary>
        private void ScaleSetButton_Click(object sender, RoutedEventArgs e)
        {
            #region 断开电子秤连接
            // The port is closed before the settings dialog opens and is reopened when the
            // dialog returns true, or when it is cancelled while IsScale is on, using the earlier
            // settings. Unlike the toggle, an exception from ClosePort here is not caught.
            if (LocalConfig.ScaleSerialClass != null)
            {
                LocalConfig.ScaleSerialClass.ClosePort();
                LocalConfig.ScaleSerialClass = null;
            }
            #endregion
            // The dialog is owned by this window and shown modally, so this method waits until it
            // closes.
            ScaleDeviceConfig win = new ScaleDeviceConfig();
            win.Owner = this;
            win.ShowDialog();
            // DialogResult is a nullable bool, so closing the dialog without setting a result
            // counts as a cancel, just like false.
            if (win.DialogResult == true)
            {
                ((Button)sender).Uid = LocalConfig.Com_Scale;
                // The label reads LocalConfig.Com_Scale after the dialog has closed. If connecting
                // then fails, only the message appears, and the switch, the stored key and IsScale
                // keep their earlier values.
                if (LocalConfig.ScaleInitialize() == false)
                {
                    GridMessageShow("电子秤初始化连接失败!", true, 5);
                }
                else
                {
                    // A successful connection after saving turns the scale switch on, stores "1"
                    // and sets IsScale, even if the scale was off before.
                    this.btnScaleState.Template = this.Resources["SwitchOpenTemplate"] as ControlTemplate;
                    LocalConfig.UpdateLocalConfig("ScaleState", "1");
                    LocalConfig.IsScale = true;
                }
            }
            else if (LocalConfig.IsScale == true)
            {
                // This reconnect attempt uses whatever settings LocalConfig still holds, and on
                // failure it only shows the message.
                if (LocalConfig.ScaleInitialize() == false)
                {
                    GridMessageShow("电子秤初始化连接失败!", true, 5);
                }
            }
        }

        /// <summary>
        /// 厨打设置
        /// </summary>
        private void KitchenSetButton_Click(object sender, RoutedEventArgs e)
        {
            // The kitchen printer dialog is shown modally and owned by this window; cancelling it
            // changes nothing here.
            KitchenDeviceConfig win = new KitchenDeviceConfig();
            win.Owner = this;
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                ((Button)sender).Uid = LocalConfig.KitchenPrintIP;
                // After a confirmed change, the label shows LocalConfig.KitchenPrintIP and
                // KitchenDeviceHelper.KitchenDetection is called, so the new settings take effect
                // straight away.
                KitchenDeviceHelper.KitchenDetection();
            }
        }
        #endregion
    }
}
