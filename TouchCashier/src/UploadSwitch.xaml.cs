/*
 * Confirmation window that closes with DialogResult true from the confirm button or Enter, and
 * false from the cancel or close buttons or Escape.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace TouchCashier
{
    public partial class UpLoadSwitch : Window
    {
        public UpLoadSwitch()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btns = sender as Button;
            // Chosen by the sender's Name; a button with any other name leaves the window open.
            if (btns.Name == "btnSure")
            {
                this.DialogResult = true;
                this.Close();
            }
            else if (btns.Name == "btnCenle")
            {
                this.DialogResult = false;
                this.Close();
            }
            else if (btns.Name == "btn_close")
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Reuses the click handler with the named button as sender; the null args are
                // never read.
                Button_Click(btnSure, null);
            }
            else if (e.Key == Key.Escape)
            {
                Button_Click(btnCenle, null);
            }
        }
    }
}
