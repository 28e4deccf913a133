/*
 * Shows a three-option audit menu. Each option first opens a CommodityPower dialog for the 稽查报表
 * authority, and only if that dialog returns true does it open the matching audit window with the
 * user name it reports. The menu closes itself after each option, whether or not access was
 * granted. F1 to F3 and Escape mirror the buttons, and Alt+F4 is blocked.
 */
using System.Windows;
using System.Windows.Input;
using TouchCashier.ChildWindow.CashierAudit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier
{
    public partial class AuditCheck : Window
    {
        public AuditCheck()
        {
            InitializeComponent();
        }

        private void AuditSiteButton_Click(object sender, RoutedEventArgs e)
        {
            CommodityPower power = new CommodityPower(AuthorityType.稽查报表) { Owner = this };
            power.ShowDialog();
            // ShowDialog has returned by now, so any result other than true skips the audit
            // window.
            if (power.DialogResult == true)
            {
                new CommodityAudit(power.UserName) { Owner = this }.ShowDialog();
            }
            Close();
        }

        private void AuditQueryButton_Click(object sender, RoutedEventArgs e)
        {
            CommodityPower power = new CommodityPower(AuthorityType.稽查报表) { Owner = this };
            power.ShowDialog();
            if (power.DialogResult == true)
            {
                // Passing false opens IntelligentAuditCheck in a different mode from the true
                // passed by AuditCheckButton_Click.
                new IntelligentAuditCheck(power.UserName, false) { Owner = this }.ShowDialog();
            }
            Close();
        }

        private void AuditCheckButton_Click(object sender, RoutedEventArgs e)
        {
            CommodityPower power = new CommodityPower(AuthorityType.稽查报表) { Owner = this };
            power.ShowDialog();
            if (power.DialogResult == true)
            {
                new IntelligentAuditCheck(power.UserName, true) { Owner = this }.ShowDialog();
            }
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the close path sets DialogResult explicitly.
            DialogResult = false;
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    // These handlers never read their event args, so null is passed.
                    AuditSiteButton_Click(sender, null);
                    break;
                case Key.F2:
                    AuditQueryButton_Click(sender, null);
                    break;
                case Key.F3:
                    AuditCheckButton_Click(sender, null);
                    break;
                case Key.Escape:
                    this.CloseButton_Click(sender, null);
                    break;
            }
            // While Alt is held, F4 arrives as SystemKey. Marking it handled keeps Alt+F4 from
            // closing the window.
            if (e.SystemKey == Key.F4)//屏蔽alt+f4关闭窗体
            {
                e.Handled = true;
            }
        }
    }
}
