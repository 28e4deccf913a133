/*
 * Lets the cashier pick one of the previous seven days and print a mobile payment statement ticket
 * for it. On load the combo box is filled with dates; arrow keys move the selection, Enter runs
 * the print handler, and Escape closes with DialogResult true. Printing runs on a background
 * thread kept in LocalConfig.Thread_TicketPrint, which is shared, so a new print starts only when
 * no earlier print thread is alive.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;
using TouchCashier.WorkUtils;

// ReSharper disable InconsistentNaming
namespace TouchCashier.ChildWindow.MobilePayQuery {
    /// <summary>
    /// MobilePayStatement.xaml 的交互逻辑
    /// </summary>
    public partial class MobilePayStatement : Window {

        /// <summary>
        /// 构造函数
        /// </summary>
        public MobilePayStatement() {
            InitializeComponent();
        }

        #region 窗体事件

        /// <summary>
        /// 窗口加载 - 事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            List<object> comboBoxItems = new List<object>();
            // i runs 1 to 7, so today is left out: with today the 10th, the items are the 9th down
            // to the 3rd.
            for (int i = 1; i < 8; i++) {
                DateTime temp = DateTime.Today.AddDays(i * -1);
                comboBoxItems.Add(new {
                    Name = temp.ToString("yyyy年MM月dd日"),
                    Value = temp
                });
            }
            cb_StatementDate.ItemsSource = comboBoxItems;
            cb_StatementDate.DisplayMemberPath = "Name";
            cb_StatementDate.SelectedValuePath = "Value";
            // Yesterday is the first item, so it is preselected by matching its Value through
            // SelectedValuePath.
            cb_StatementDate.SelectedValue = DateTime.Today.AddDays(-1);
        }

        /// <summary>
        /// 按键 - 事件
        /// 处理按下的键盘时触发的业务
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
                case Key.Escape: //返回键
                    DialogResult = true;
                    Close();
                    break;

                case Key.Down: //向下键
                    if (cb_StatementDate.SelectedIndex < cb_StatementDate.Items.Count - 1) {
                        cb_StatementDate.SelectedIndex = cb_StatementDate.SelectedIndex + 1;
                    }
                    break;

                case Key.Up: //向上键
                    if (cb_StatementDate.SelectedIndex > 0) {
                        cb_StatementDate.SelectedIndex = cb_StatementDate.SelectedIndex - 1;
                    }
                    break;

                case Key.Enter: //回车键
                    // The handler does not read its event args, so null is passed.
                    ButtonPrint_Click(btn_Enter, null);
                    break;
            }

            // Alt+F4 arrives as a SystemKey; marking it handled stops that shortcut from closing
            // the window.
            switch (e.SystemKey) {
                case Key.F4:
                    e.Handled = true;
                    break;
            }
        }

        #endregion


        #region 按钮

        /// <summary>
        /// 打印按钮 - 事件
        /// 打印小票
        /// </summary>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e) {
            // While an earlier print thread is alive, the click is ignored.
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive) {
                // The date is read here on the UI thread, because the worker thread must not touch
                // the control.
                DateTime date_StatementDay = (DateTime) cb_StatementDate.SelectedValue;
                LocalConfig.Thread_TicketPrint = new Thread(() => {
                    WorkUtils.Print.PrintDeviceHelper.PrintList(WorkUtils.ReportFrom.ReportPrint.PrintMobilePayAccount(date_StatementDay), 1, 6, false);
                }) { IsBackground = true };
                LocalConfig.Thread_TicketPrint.Start();
            }
        }

        /// <summary>
        /// 关闭按钮 - 事件
        /// 关闭窗口
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
            Close();
        }

        #endregion
    }
}
