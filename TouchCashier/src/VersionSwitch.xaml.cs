/*
 * Modal mode picker where Escape, F2 and F3 map to close, keyboard and touch. A mode choice writes
 * IsTouch ("0" or "1") via LocalConfig, mirrors it in LocalConfig.IsTouch, sets Version and
 * returns DialogResult true; closing returns false.
 */
#region

using System.Windows;
using System.Windows.Input;
using TouchCashier.WorkUtils;

#endregion

namespace TouchCashier
{
    public partial class VersionSwitch
    {
        public VersionSwitch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the two mode handlers set this, so it stays null when the dialog ends with false.
        /// </summary>
        public string Version { get; set; }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                CloseButton_Click(null, null);
            else if (e.Key == Key.F2)
                KeyboardButton_Click(null, null);
            else if (e.Key == Key.F3)
                TouchButton_Click(null, null);

            // Alt+F4 arrives as SystemKey, and marking it handled consumes it here.
            if (e.SystemKey == Key.F4)
                e.Handled = true;
        }
        
        private void KeyboardButton_Click(object sender, RoutedEventArgs e)
        {
            Version = "Cashier";
            LocalConfig.UpdateLocalConfig("IsTouch", "0");
            LocalConfig.IsTouch = false;
            DialogResult = true;
            Close();
        }

        private void TouchButton_Click(object sender, RoutedEventArgs e)
        {
            Version = "Other";
            LocalConfig.UpdateLocalConfig("IsTouch", "1");
            LocalConfig.IsTouch = true;
            DialogResult = true;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // False means no mode was chosen and config was not written.
            DialogResult = false;
            Close();
        }

    }
}
