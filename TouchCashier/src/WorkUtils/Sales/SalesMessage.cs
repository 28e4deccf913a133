/*
 * Runs the cashier screen's recurring notices. The audit-task check, the software-update check and
 * the online-order voice reminder each run on a background thread stored in LocalConfig, start
 * again only after the previous one has ended, and send any dialog or text back to the UI through
 * the Dispatcher of the given window or TextBlock. The day-end reminder and the to-do button
 * rebuild run on the caller's thread. Shared LocalConfig state (IsTransaction, ID_AuditTask,
 * IsUpdateSoft and the held and online order counts) decides both whether prompts appear and which
 * to-do buttons exist, and ShowMessage fades text in and can hide it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TouchCashier.PosUserControl;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Sales
{
    /// <summary>
    /// Holds only static helpers; all shared state, including the worker threads, lives in
    /// LocalConfig.
    /// </summary>
    class SalesMessage
    {

        /// <summary>
        /// 检查智益通知功能：智能稽查
        /// </summary>
        /// <param name="parentWindow"></param>
        public static void CheckIntelligentAudit(Window parentWindow)
        {
            // At most one audit-check thread runs at a time; calls made while it is alive return
            // at once without queuing another check.
            if (LocalConfig.Thread_CheckAudit == null || !LocalConfig.Thread_CheckAudit.IsAlive)
            {
                LocalConfig.Thread_CheckAudit = new Thread(() =>
                {
                    // The check runs off the UI thread. Whether a prompt appears depends on
                    // IsTransaction and ID_AuditTask as they stand when the dispatched action
                    // later runs.
                    AuditCheckHelper.CheckAuditWarning();

                    parentWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // No prompt appears during a sale in progress or when the task ID is 0.
                        if (!LocalConfig.IsTransaction && LocalConfig.ID_AuditTask != 0)
                        {
                            string inLogs = "";
                            List<object> showMessageList = new List<object>();
                            showMessageList.Add(new Run("您有新的指令稽核任务\r\n请清点钱箱内现金并输入缴款金额。"));
                            MessageWarningMain messageWarningMain = new MessageWarningMain(showMessageList, true, 60) { YesContent = "立即处理[F1]", NoContent = "稍后处理[F2]", YesKey = Key.F1, NoKey = Key.F2, Owner = parentWindow };
                            // ShowDialog blocks the UI thread here until the cashier answers.
                            messageWarningMain.ShowDialog();
                            if (messageWarningMain.DialogResult == true)
                            {
                                CommodityAudit commodityAudit = new CommodityAudit("ZN9999") { Owner = parentWindow };
                                commodityAudit.ShowDialog();

                                // The task counts as deferred both when the cashier declines and
                                // when the audit window closes without a true result.
                                if (commodityAudit.DialogResult != true)
                                {
                                    inLogs = "收银员[" + LocalConfig.Name_SellWorker + "]选择了稍后执行指令稽核任务";
                                }
                            }
                            else
                            {
                                inLogs = "收银员[" + LocalConfig.Name_SellWorker + "]选择了稍后执行指令稽核任务";
                            }

                            if (!string.IsNullOrWhiteSpace(inLogs))
                            {
                                LoggerHelper.WriteLogger(inLogs);
                                // The same entry goes to the default log and to a log file named
                                // with today's date.
                                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", inLogs);
                            }
                        }

                    }));
                })
                {
                    // A background thread does not keep the process alive when the main window
                    // closes.
                    IsBackground = true,
                };

                LocalConfig.Thread_CheckAudit.Start();
            }
        }

        /// <summary>
        /// 检查智益通知功能：结账提醒
        /// </summary>
        /// <param name="parentWindow"></param>
        public static void CheckDayEndaccount(Window parentWindow)
        {
            // Hours since midnight as a fraction; for example, 23:36 gives 23.6.
            double todayTotalHours = DateTime.Now.Subtract(DateTime.Today).TotalHours;
            // Checks only from 23:30 onward. The next line pushes the next allowed check 10
            // minutes ahead, so the query and any prompt repeat at most once every 10 minutes.
            if (DateTime.Now > LocalConfig.Date_EndaccountWarning && todayTotalHours >= 23.5)
            {
                LocalConfig.Date_EndaccountWarning = DateTime.Now.AddMinutes(10);

                // Looks for a day-end record (EndAccount_Type 1) for this machine dated between
                // today's midnight and now.
                string strSql = @"Select 1 From T_EndAccount_New 
                    Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                        MachineCode = '" + LocalConfig.Code_Machine + @"' And EndAccount_Type = 1 And
                        EndDate Between DateTime('" + DateTime.Today.ToString("yyyy/MM/dd HH:mm:ss") + @"') And 
                        DateTime('" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "')";

                DataSet dsEndaccount = SyBaseHelper.QueryOdbc(strSql);
                if (dsEndaccount.Tables[0].Rows.Count == 0)
                {
                    // Before 23.8 hours (23:48), only a reminder appears, and only outside a
                    // transaction; later, the shift window opens even during a sale. For example,
                    // 23:40 gives 23.67 and a reminder, while 23:50 gives 23.83 and the shift
                    // window.
                    if (todayTotalHours < 23.8)
                    {
                        if (!LocalConfig.IsTransaction)
                        {
                            List<Run> showMessageList = new List<Run>
                            {
                                new Run("今日尚未结账，请及时进行日结账操作。\r\n操作步骤：右上角【选项】→【系统菜单】→【结账】→输入缴款金额、结账工号完成结账操作")
                            };

                            new MessageWarningMain(showMessageList, false) { Owner = parentWindow }.ShowDialog();
                        }
                    }
                    else
                    {
                        new CommodityShift(true, true, true) { Owner = parentWindow }.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// POS自始更新
        /// </summary>
        /// <param name="parentWindow"></param>
        public static void PosSoftUpdate(Window parentWindow)
        {
            // Same single-thread guard as the audit check, using its own thread field.
            if (LocalConfig.Thread_VersionUpdate == null || !LocalConfig.Thread_VersionUpdate.IsAlive)
            {
                LocalConfig.Thread_VersionUpdate = new Thread(() =>
                {
                    // Once a check returns true, the flag stays set and later runs skip the server
                    // check.
                    if (!LocalConfig.IsUpdateSoft)
                    {
                        LocalConfig.IsUpdateSoft = PosSystemHelper.UpdateCheck();
                    }

                    if (LocalConfig.IsUpdateSoft)
                    {
                        // BeginInvoke queues the prompt without waiting, so this thread goes on to
                        // UpdateApp before the cashier answers.
                        parentWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            List<Object> messageList = new List<Object>();
                            messageList.Add(new Run("服务器有新版本：YSv" + LocalConfig.Version_ServerSoft + "发布\r\n"));
                            if (!string.IsNullOrWhiteSpace(LocalConfig.Version_UpdateContent))
                            {
                                messageList.Add(new Run(LocalConfig.Version_UpdateContent + "\r\n"));
                            }
                            MessageWarningMain messageWarning = new MessageWarningMain(messageList, true, 30)
                            {
                                YesContent = "立即更新[F10]",
                                NoContent = "稍后更新[Esc]",
                                YesKey = Key.F10,
                                Owner = parentWindow
                            };
                            messageWarning.ShowDialog();
                            if (messageWarning.DialogResult == true)
                            {
                                // Turns off auto logon in the local config before starting the
                                // updater and ending this process at once.
                                LocalConfig.UpdateLocalConfig("autologon", "0");
                                Process.Start("AutoUpdateEx.exe");
                                Environment.Exit(0);
                            }
                        }));
                    }

                    // Runs on every pass, whether or not a new version was found.
                    PosSystemHelper.UpdateApp(LocalConfig.UpdateVersion);
                })
                {
                    IsBackground = true
                };
                LocalConfig.Thread_VersionUpdate.Start();
            }
        }

        /// <summary>
        /// 检查待处理系统消息
        /// </summary>
        /// <param name="stackPanel"></param>
        /// <param name="click"></param>
        public static void CheckMessageQueue(StackPanel stackPanel, ToDoButton.ToDoButton_Click click)
        {
            // Counts categories that need attention, from 0 to 4, not individual items.
            int TodoCount = 0;
            if (LocalConfig.Count_TakeOutOrder > 0) TodoCount++;
            if (LocalConfig.Count_OnlineOrder > 0) TodoCount++;
            if (LocalConfig.IsUpdateSoft) TodoCount++;
            if (LocalConfig.ID_AuditTask != 0) TodoCount++;

            // Buttons are rebuilt only when the number of categories changes, so a new count
            // within an existing category, such as held orders rising from 2 to 3, leaves the
            // existing buttons as they are.
            if (stackPanel.Children.Count != TodoCount)
            {
                stackPanel.Children.Clear();
                // Buttons always appear in this order, and all share one click handler; each Name
                // tells the handler which button was clicked.
                if (LocalConfig.Count_TakeOutOrder > 0)
                {
                    ToDoButton ucTakeOutOrder = new ToDoButton("待处理挂单交易", 
                        "/libESImage;Component/Image/TodoList/TakeOut.png", LocalConfig.Count_TakeOutOrder) 
                        { Name = "TakeOut", Margin = new Thickness(5) };
                    ucTakeOutOrder.Click += click;
                    stackPanel.Children.Add(ucTakeOutOrder);
                }

                if (LocalConfig.Count_OnlineOrder > 0)
                {
                    ToDoButton ucTakeOutOrder = new ToDoButton("待处理线上订单", 
                        "/libESImage;Component/Image/TodoList/OnlineOrder.png", LocalConfig.Count_OnlineOrder) 
                        { Name = "OnlineOrder", Margin = new Thickness(5) };
                    ucTakeOutOrder.Click += click;
                    stackPanel.Children.Add(ucTakeOutOrder);
                }

                if (LocalConfig.IsUpdateSoft)
                {
                    ToDoButton ucPosUpdate = new ToDoButton("待更新系统版本", 
                        "/libESImage;Component/Image/TodoList/TakeOut.png", 1) 
                        { Name = "PosUpdate", Margin = new Thickness(5) };
                    ucPosUpdate.Click += click;
                    stackPanel.Children.Add(ucPosUpdate);
                }

                if (LocalConfig.ID_AuditTask != 0)
                {
                    ToDoButton ucAuditTask = new ToDoButton("待处理稽核任务", 
                        "/libESImage;Component/Image/TodoList/AuditTask.png", 1)
                        { Name = "AuditTask", Margin = new Thickness(5) };
                    ucAuditTask.Click += click;
                    stackPanel.Children.Add(ucAuditTask);
                }
            }
        }

        /// <summary>
        /// 智益任务处理：线上预约订单推送提醒
        /// </summary>
        /// <param name="textBlock"></param>
        public static void CheckOnlineOrder(TextBlock textBlock)
        {
            // Same single-thread guard, so the speech and on-screen notice are not doubled.
            if (LocalConfig.Thread_OnlineOrder == null || !LocalConfig.Thread_OnlineOrder.IsAlive)
            {
                LocalConfig.Thread_OnlineOrder = new Thread(() =>
                {
                    if (LocalConfig.Count_OnlineOrder > 0)
                    {
                        // Speaks when the 5-minute timer has run out or a new order was flagged.
                        // The flag is cleared and the timer reset, so speech at 10:00 repeats no
                        // sooner than 10:05 unless another new order arrives first.
                        if (LocalConfig.Date_OnlineOrderSpeech <= DateTime.Now || LocalConfig.IsNewOnlineOrder)
                        {
                            if (LocalConfig.IsNewOnlineOrder)
                            {
                                LocalConfig.IsNewOnlineOrder = false;
                            }
                            LocalConfig.Date_OnlineOrderSpeech = DateTime.Now.AddMinutes(5);

                            // Speech plays on the worker thread, while the text must go through
                            // the TextBlock's Dispatcher because it belongs to the UI thread.
                            LocalConfig.PosSpeechPlay($"您有{LocalConfig.Count_OnlineOrder}条线上预约订单，请及时处理。");

                            textBlock.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                ShowMessage(textBlock, $"您有{LocalConfig.Count_OnlineOrder}条线上预约订单，请及时处理。", true, 30);
                            }));
                        }
                    }
                })
                {
                    IsBackground = true
                };
                LocalConfig.Thread_OnlineOrder.Start();
            }
        }

        /// <summary>
        /// 在TextBlock中显示消息
        /// </summary>
        /// <param name="messageString"></param>
        /// <param name="autoHide">是否在指定时间后隐藏</param>
        /// <param name="autoHideTime">指定隐藏时间</param>
        public static void ShowMessage(TextBlock textBlock, string messageString, 
            bool autoHide = true, int autoHideTime = 5, int fontSize = 24)
        {
            // Wraps the string in a single Run at the requested font size and passes it to the
            // overload below.
            ShowMessage(textBlock, new List<Run> { new Run(messageString) { FontSize = fontSize } }, autoHide, autoHideTime);
        }

        /// <summary>
        /// 在TextBlock中显示消息
        /// </summary>
        /// <param name="messageString"></param>
        /// <param name="autoHide">是否在指定时间后隐藏</param>
        /// <param name="autoHideTime">指定隐藏时间</param>
        public static void ShowMessage(TextBlock textBlock, IEnumerable messageString, 
            bool autoHide = true, int autoHideTime = 5)
        {
            // Replaces whatever message was shown before, instead of adding to it.
            textBlock.Inlines.Clear();
            textBlock.Inlines.AddRange(messageString);
            textBlock.Visibility = Visibility.Visible;


            // Opacity rises from 0 to 1 over the first 0.2 s. With autoHide, it stays at 1 until
            // autoHideTime seconds from the start, so a value of 5 shows the text for 5 s in
            // total; Completed then hides it and resets opacity to 0. Without autoHide, the text
            // stays visible.
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            animation.KeyFrames.Add(new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0)));
            animation.KeyFrames.Add(new SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(0.2)));
            if (autoHide)
            {
                animation.KeyFrames.Add(new SplineDoubleKeyFrame(1, TimeSpan.FromSeconds(autoHideTime)));
                animation.Completed += (s, agrs) =>
                {
                    textBlock.Visibility = Visibility.Hidden;
                    textBlock.Opacity = 0;
                };
            }
            textBlock.BeginAnimation(PosUserControl.UserControlBase.OpacityProperty, animation);
        }

    }
}
