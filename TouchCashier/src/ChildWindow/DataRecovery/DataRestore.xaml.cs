/*
 * Shows a window that restores data from a DataBackup folder under the application's base
 * directory and reports the progress. The constructor binds the result grid to a DataView over a
 * two-column DataTable. Clicking Start, or pressing F1, runs DataRecoveryHelper.DataRecovery on a
 * background thread. That helper reports back through MessageBeginInvoke, which moves each report
 * onto the UI thread. There, a report either adds a row for a table, updates the status text, or
 * ends the run and re-enables the Start button.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;

using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Other;

namespace TouchCashier.ChildWindow.DataRecovery
{
    /// <summary>
    /// DataRestore.xaml 的交互逻辑
    /// </summary>
    public partial class DataRestore : Window
    {
        /// <summary>
        /// 数据恢复操作线程
        /// </summary>
        Thread DataRecoveryThread;

        public DataRestore()
        {
            InitializeComponent();
            // This table is the grid's only data store, and TableAddRows reaches it again through
            // ItemsSource, so these column names must match the ones used there.
            DataTable dt = new DataTable();
            dt.Columns.Add("TABLENAME");
            dt.Columns.Add("OPERATIONRESULT");

            gridDataResult.AutoGenerateColumns = false;
            gridDataResult.SelectionMode = DataGridSelectionMode.Single;
            gridDataResult.ItemsSource = dt.DefaultView;
            // The bar stays hidden until a restore starts, and MessageBeginInvoke hides it again
            // when the final report arrives.
            downProgress.Visibility = Visibility.Hidden;
            txtMessage.Text = "点击【开始恢复】或按【F1】开始进行营收数据恢复。\n数据恢复将清除数据库已有数据，请谨慎操作！";

            LoggerHelper.WriteLogger("维护人员打开了数据还原操作窗口");
        }

        /// <summary>
        /// 功能键
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1: //开始恢复
                    // The shortcut keys reuse the click handler by passing the button as the
                    // sender. A null event argument works because Button_Click reads only the
                    // sender.
                    Button_Click(btnStart, null);
                    break;
                case Key.Escape:
                    Button_Click(btnReturn, null);
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button TmpBtn = sender as Button;
            // The handler chooses its action by the control's name, so a button whose name matches
            // neither case does nothing.
            switch (TmpBtn.Name)
            {
                case "btnReturn": //返回
                    this.Close();
                    break;
                case "btnStart": //开始恢复
                    try
                    {
                        // A new thread starts only when none exists or the last one has finished,
                        // so pressing F1 again during a restore is ignored.
                        if (DataRecoveryThread == null || !DataRecoveryThread.IsAlive)
                        {
                            LoggerHelper.WriteLogger("维护人员按下了还原数据按钮，开始执行数据还原操作");
                            DataRecoveryThread = new Thread(new ThreadStart(() =>
                            {
                                // The helper runs on the worker thread, so the callback it is
                                // given must not touch controls directly.
                                DataRecoveryHelper.DataRecovery(AppDomain.CurrentDomain.BaseDirectory + "\\DataBackup", MessageBeginInvoke);
                            }))
                            {
                                // A background thread does not keep the process alive after the
                                // window and the application close.
                                IsBackground = true,
                            };
                            DataRecoveryThread.Start();
                            txtMessage.Text = "正在还原数据，请稍候......";
                            downProgress.IsIndeterminate = true;
                            downProgress.Visibility = Visibility.Visible;
                            btnStart.IsEnabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only failures in creating or starting the thread reach this block,
                        // because exceptions inside the restore happen on the worker thread.
                        LoggerHelper.WriteLogger("数据恢复异常：" + ex.Message);
                    }
                    break;
            }
        }

        private void TableAddRows(string TableName, string OperationResult)
        {
            DataView dv = gridDataResult.ItemsSource as DataView;
            if (dv != null)
            {
                DataTable dt = dv.Table;
                DataRow dr = dt.NewRow();
                dr["TABLENAME"] = TableName;
                dr["OPERATIONRESULT"] = OperationResult;
                // Inserting at index 0 puts the newest table result at the top of the grid.
                dt.Rows.InsertAt(dr, 0);
            }
        }

        private void MessageBeginInvoke(DataRecoveryHelper.RecoveryResult recoveryResult)
        {
            // BeginInvoke queues the update on the UI thread without blocking the worker.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (recoveryResult.RecEndState)
                {
                    txtMessage.Text = recoveryResult.RecMessage;
                    downProgress.Visibility = Visibility.Hidden;
                    btnStart.IsEnabled = true;
                    btnStart.Content = "开始恢复[F1]";
                    LoggerHelper.WriteLogger("数据还原操作执行完成。");
                }
                else
                {
                    if (recoveryResult.RecTableState)
                    {
                        // For example, message "M" with counts 3 and 10 produces the row text
                        // "M[3/10]".
                        TableAddRows(recoveryResult.RecTableName, recoveryResult.RecMessage + "[" + recoveryResult.RecEndCount.ToString() + "/" + recoveryResult.RecTotalCount.ToString() + "]");
                    }
                    else
                    {
                        // When RecTotalCount is 0 or less, the counter suffix is left off and only
                        // the message is shown.
                        txtMessage.Text = recoveryResult.RecMessage + (recoveryResult.RecTotalCount > 0 ? "[" + recoveryResult.RecEndCount.ToString() + "/" + recoveryResult.RecTotalCount.ToString() + "]" : "");
                    }
                }
            }));
        }

        /// <summary>
        /// 触摸操作边界反馈
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from being pulled along when a touch
            // scroll reaches its limit.
            e.Handled = true;
        }
    }
}
