/*
 * Menu of four kitchen printers, each of which opens a goods-type assignment dialog. On load,
 * KitchenDeviceHelper.KitchenDetection runs first, and only then is LocalConfig.KitchenList read
 * to enable the button of each printer key it contains. A click on an enabled button, or F1–F4 for
 * printers 1–4, goes through one shared Button_Click. That handler opens GoodsTypeChiose modally
 * for the matching printer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.WorkUtils;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Print;

namespace TouchCashier.ChildWindow.KitchenConfig
{
    /// <summary>
    /// KitchenChange.xaml 的交互逻辑
    /// </summary>
    public partial class KitchenChange : Window
    {
        public KitchenChange()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            // Dispatch is by the control's XAML Name, so renaming a button drops it from this
            // switch and its click does nothing.
            switch (btn.Name)
            {
                case "btnClose":
                case "btnReturn":
                    Close();
                    return;

                case "btnKitPrinter1":
                    // ShowDialog blocks until the goods-type dialog closes, and Owner keeps that
                    // dialog in front of this window.
                    new GoodsTypeChiose(KitchenPrinter.KitchenPrinter1) {Owner = this}.ShowDialog();
                    break;

                case "btnKitPrinter2":
                    new GoodsTypeChiose(KitchenPrinter.KitchenPrinter2) {Owner = this}.ShowDialog();
                    break;

                case "btnKitPrinter3":
                    new GoodsTypeChiose(KitchenPrinter.KitchenPrinter3) {Owner = this}.ShowDialog();
                    break;

                case "btnKitPrinter4":
                    new GoodsTypeChiose(KitchenPrinter.KitchenPrinter4) {Owner = this}.ShowDialog();
                    break;

            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys reuse the click handler by passing the button itself as sender. The IsEnabled
            // check stops a key from opening a printer the load step did not enable. Plain F4
            // lands here, unlike Alt+F4.
            switch (e.Key)
            {
                case Key.F1:
                    if (btnKitPrinter1.IsEnabled)
                    {
                        Button_Click(btnKitPrinter1, null);
                    }
                    break;
                case Key.F2:
                    if (btnKitPrinter2.IsEnabled)
                    {
                        Button_Click(btnKitPrinter2, null);
                    }
                    break;
                case Key.F3:
                    if (btnKitPrinter3.IsEnabled)
                    {
                        Button_Click(btnKitPrinter3, null);
                    }
                    break;
                case Key.F4:
                    if (btnKitPrinter4.IsEnabled)
                    {
                        Button_Click(btnKitPrinter4, null);
                    }
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            KitchenDeviceHelper.KitchenDetection();

            // This loop only ever sets IsEnabled to true, so a button the XAML leaves disabled
            // stays disabled unless its printer is in the list. Keys other than the four printers
            // match no case and are ignored.
            foreach (var kit in LocalConfig.KitchenList)
            {
                switch (kit.Key)
                {
                    case KitchenPrinter.KitchenPrinter1:
                        btnKitPrinter1.IsEnabled = true;
                        break;
                    case KitchenPrinter.KitchenPrinter2:
                        btnKitPrinter2.IsEnabled = true;
                        break;
                    case KitchenPrinter.KitchenPrinter3:
                        btnKitPrinter3.IsEnabled = true;
                        break;
                    case KitchenPrinter.KitchenPrinter4:
                        btnKitPrinter4.IsEnabled = true;
                        break;
                }
            }
        }
    }
}
