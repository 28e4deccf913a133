/*
 * Lets the operator pick an owner unit from the Enumeration.OwnerUnitName values and saves the
 * choice to local configuration. On load the combo box is filled with name/value pairs and
 * preselected from LocalConfig.ShopInfo.OwnerUnit_ID. Arrow keys move the selection. Escape and
 * Return are routed into Button_Click by button name, so the keyboard and the mouse share one
 * path. Confirming writes the owner unit ID and two URL settings, then closes the window;
 * returning closes it without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

//程序添加
using System.Data;
using System.Web;
using System.Web.Hosting;
using System.Management;
using System.Web.Configuration;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO.Ports;

using TouchCashier.WorkUtils;
using TouchCashier.Model.Other;
using TouchCashier.WorkUtils.Other;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.ScanUpload
{
    /// <summary>
    /// OwnerSetting.xaml 的交互逻辑
    /// </summary>
    public partial class OwnerSetting : Window
    {
        public OwnerSetting()
        {
            InitializeComponent();
        }

        #region 控件事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<EnumEntity> enumEntity = PublicStore.EnumHelper.EnumToList<Enumeration.OwnerUnitName>();

            // Each enum entry becomes an anonymous Name/Value pair, sorted by enum value, so the
            // list follows the numbers rather than declaration order.
            List<object> cbo_ownerunitid = new List<object>();
            foreach (var item in enumEntity.OrderBy(p => p.EnumValue).ToList())
            {
                cbo_ownerunitid.Add(
                    new
                    {
                        Name = item.Desction,
                        Value = item.EnumValue
                    });
            }
            this.cb_OwnerUnit.ItemsSource = cbo_ownerunitid;
            // DisplayMemberPath and SelectedValuePath name the anonymous type's properties, so
            // SelectedValue holds the numeric value rather than the whole item.
            this.cb_OwnerUnit.DisplayMemberPath = "Name";
            this.cb_OwnerUnit.SelectedValuePath = "Value";

            // The stored ID is formatted with no decimals (3 becomes "3"), parsed as the enum and
            // cast back to int to match a Value; if no item carries that value, nothing is
            // selected.
            this.cb_OwnerUnit.SelectedValue = (int)Enum.Parse(typeof(Enumeration.OwnerUnitName), LocalConfig.ShopInfo.OwnerUnit_ID.ToString("F0"));
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        // Passes the button itself as sender; Button_Click reads only the sender's
                        // Name, so the null event args are never touched.
                        this.Button_Click(this.btn_Return, null);
                        break;
                    }
                case Key.Down://向下
                    {
                        // Stops at the last item so the index never passes Items.Count - 1; the Up
                        // branch stops at 0 the same way.
                        if (this.cb_OwnerUnit.SelectedIndex < this.cb_OwnerUnit.Items.Count - 1)
                        { this.cb_OwnerUnit.SelectedIndex = this.cb_OwnerUnit.SelectedIndex + 1; }

                        break;
                    }
                case Key.Up://向上
                    {
                        if (this.cb_OwnerUnit.SelectedIndex > 0)
                        { this.cb_OwnerUnit.SelectedIndex = this.cb_OwnerUnit.SelectedIndex - 1; }

                        break;
                    }
                case Key.Return:
                    {
                        this.Button_Click(this.btn_Enter, null);
                        break;
                    }
            }
            // Marking Alt+F4 as handled keeps the system shortcut from closing the window, so it
            // closes only through Escape, Return or the buttons.
            if (e.SystemKey == Key.F4)//alt+f4
            { e.Handled = true; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Dispatch is by the sender's Name, so a button whose XAML name differs falls into the
            // default branch and does nothing.
            Button btn = (Button)sender;
            string name = btn.Name;
            switch (name)
            {
                case "btn_Enter":
                    {
                        // With nothing selected the window stays open and nothing is saved.
                        if (cb_OwnerUnit.SelectedValue == null)
                        { break; }
                        // Sets both the in-memory value and the stored OwnerUnit_ID key to the
                        // selected enum value.
                        LocalConfig.OwnerUnit_ID = cb_OwnerUnit.SelectedValue.ToString();
                        LocalConfig.UpdateLocalConfig("OwnerUnit_ID", cb_OwnerUnit.SelectedValue.ToString());

                        // Both URL settings are overwritten with the same fixed address whenever
                        // an owner unit is confirmed, whichever unit was chosen.
                        LocalConfig.UpdateLocalConfig("EndAccountURL", "http://scanportal.example/Scan/judge.html");
                        LocalConfig.UpdateLocalConfig("CommoditySaleURL", "http://scanportal.example/Scan/judge.html");

                        // Both branches return true, so the caller cannot tell a save from a
                        // return by DialogResult alone; setting DialogResult requires the window
                        // to have been opened with ShowDialog.
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                case "btn_Return":
                    {
                        this.DialogResult = true;
                        this.Close();
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion
    }
}
