/*
 * Modal dialog that asks the cashier to choose a receipt type. F1 or the restaurant button stores
 * 1 (catering) in InvoiceProductName, and F2 or the guest-room button stores 2 (guest room); each
 * of these then closes the window with DialogResult true. Escape or the plain button closes it
 * with false and leaves the property as it was, so the stored value only reflects a choice when
 * ShowDialog returned true.
 */
using System.Windows;
using System.Windows.Input;

namespace TouchCashier.ChildWindow.Invoice 
{

    /// <summary>
    /// InvoiceChoice.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceChoice: Window 
    {
        /// <summary>
        /// 小票类型 1:餐饮 2:客房
        /// </summary>
        public int  InvoiceProductName { get; set; }


        public InvoiceChoice()
        {         
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
            else if (e.Key == System.Windows.Input.Key.F1)// -- 餐饮小票
            {
                InvoiceProductName = 1;
                DialogResult = true;
                this.Close();
            }
            else if (e.Key == System.Windows.Input.Key.F2)// -- 客房小票
            {
                InvoiceProductName = 2;
                DialogResult = true;
                this.Close();
            }
            // Alt+F4 arrives as Key.System with F4 in SystemKey, so none of the branches above
            // match it; marking it handled stops WPF from closing the window without any
            // DialogResult.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
                return;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RestaurantButton_Click(object sender, RoutedEventArgs e)// -- 餐饮小票
        {
            InvoiceProductName =1;
            DialogResult = true;
            this.Close();
        }

        private void GuestRoomButton_Click(object sender, RoutedEventArgs e)// -- 客房小票
        {
            InvoiceProductName =2;
            DialogResult = true;
            this.Close();
        }
    }
}
