/*
 * Checks on-site cash audits against the local database and sends the results to the cloud API.
 * AbnormalAudit reads the type-5 end-account records for one period start, classifies each by
 * timing and cash difference, inserts the abnormal ones into T_AbnormalAudit and logs every one.
 * SynchroAbnormalAudit later uploads rows whose Transfer_State is still 0 and flags accepted ones
 * as 1. CheckAuditWarning picks a pending audit task and stores its ID and deferral count in
 * LocalConfig. UpdateAuditTask then reads that ID to update the task and older pending ones,
 * upload the outcome through SynchroAuditTasksLogger and reset the ID to 0. Every cloud call
 * treats Result_Code 100 as success.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using TouchCashier.Model.Audit;
using TouchCashier.Model.Cloud;
using TouchCashier.Model.Other;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Audit
{
    /// <summary>
    /// 稽查检测
    /// </summary>
    internal class AuditCheckHelper
    {
        /// <summary>
        /// 异常稽查
        /// </summary>
        /// <param name="startDate">稽查账期起始时间</param>
        /// <param name="endDate">稽查账期截止时间</param>
        /// <param name="totalAmount">稽查时当前收益</param>
        /// <param name="differentAmount">差异值</param>
        /// <returns></returns>
        public static Boolean AbnormalAudit(DateTime startDate, DateTime endDate, Decimal totalAmount, Decimal differentAmount)
        {
            #region 获取账期稽查记录
            // Matches this service area, shop and machine by the period start only, so endDate is
            // not part of the filter. IsNull turns null state and replenish columns into 0, so the
            // later (Decimal) casts on those columns never read DBNull.
            string checkSql = string.Format(@"Select EndAccount_ID,EndPerson_Code,StartDate,
                    EndDate,Total_Amount,CashPay,Contribution_Amount,EndAccount_Type,
                    Cashier_Name,IsNull(PrintBill_State,0) As PrintBill_State,
                    IsNull(Transfer_State,0) As Transfer_State,
                    IsNull(Replenish_Amount,0) As Replenish_Amount
                From T_EndAccount_New 
                Where ServerpartCode = '{0}' And 
                    ShopCode = '{1}' And 
                    MachineCode = '{2}' And 
                    StartDate = DateTime('{3}') And EndAccount_Type = 5",
                LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                startDate.ToString());

            DataTable checkLogger = SyBaseHelper.QueryOdbc(checkSql).Tables[0];

            #endregion

            #region 写入异常稽查 & 记录稽查日志
            if (checkLogger.Rows.Count > 0)
            {
                for (int i = 0; i < checkLogger.Rows.Count; i++)
                {
                    string dicription = "";
                    String strInsertSQL = "";
                    // StartDate equals startDate because of the filter, while EndDate is the
                    // moment the audit was taken.
                    DateTime checkDate = (DateTime)checkLogger.Rows[i]["StartDate"];
                    DateTime endDate2 = (DateTime)checkLogger.Rows[i]["EndDate"];
                    // checkEndLog is the number of minutes from the audit to the period end, and
                    // endStartLog is the number from the period start to the audit. Formatting
                    // with F2 and parsing back rounds both to two decimals. Example: period
                    // 08:00–18:00 and audit at 17:45 give checkEndLog 15.00 and endStartLog
                    // 585.00.
                    Decimal checkEndLog = decimal.Parse(endDate.Subtract(endDate2).TotalMinutes.ToString("F2"));
                    Decimal endStartLog = decimal.Parse(endDate2.Subtract(checkDate).TotalMinutes.ToString("F2"));
                    // The shortfall is Contribution_Amount minus CashPay, for example 500 − 480 =
                    // 20. isAuditEdit is 0 only when this equals the caller's differentAmount and
                    // 1 otherwise.
                    Decimal lackMoney = (Decimal)checkLogger.Rows[i]["Contribution_Amount"] - (Decimal)checkLogger.Rows[i]["CashPay"];
                    Int32 isAuditEdit = lackMoney == differentAmount ? 0 : 1;

                    //获取生成营业记录时间段的收银员名称
                    String sellWorkerName = LocalConfig.QueryCashWorker(checkLogger.Rows[i]["EndPerson_Code"].ToString()).SellWorkerName;

                    #region 拼接入库语句
                    // The statement is left open after AbnormalAudit_Valid = 1. The branch below
                    // appends Time_Interval, AbnormalAudit_Type and Erase_Type plus the closing
                    // parenthesis. Dates are written as unquoted yyyyMMddHHmmss numbers, apart
                    // from Download_Date, which goes through DateTime().
                    strInsertSQL = string.Format(@"Insert Into T_AbnormalAudit (AbnormalAudit_Guid,ServerpartCode,Serverpart_Name,
                            ServerpartShop_ID,ShopCode,ShopName,MachineCode,Endaccount_Date,Check_EndDate,Check_StartDate,
                            TotalSellAmount,Cash_Payment,Check_CashPay,Different_Price,Replenish_Amount,Endaccount_Revenue,
                            Check_Type,PrintBill_State,Push_State,Worker_Name,Cashier_Name,Download_Date,AbnormalAudit_Valid,
                            Time_Interval,AbnormalAudit_Type,Erase_Type) 
                        Values ('{0}','{1}',
                            '{2}',{3},
                            '{4}','{5}',
                            '{6}',{7},
                            {8},{9},
                            {10},
                            {11},{12},
                            {13},{14},
                            {15},'现场稽查',{16},
                            {17},'{18}',
                            '{19}',DateTime('{20}'),1,",
                        Guid.NewGuid().ToString("N"), LocalConfig.Code_ServerPart, LocalConfig.Name_ServerPart,
                        LocalConfig.ShopInfo.ServerpartShop_ID, LocalConfig.ShopInfo.ShopCode, LocalConfig.ShopInfo.ShopName,
                        LocalConfig.Code_Machine, endDate.ToString("yyyyMMddHHmmss"), endDate2.ToString("yyyyMMddHHmmss"),
                        checkDate.ToString("yyyyMMddHHmmss"),
                        (Decimal)checkLogger.Rows[i]["Total_Amount"],
                        (Decimal)checkLogger.Rows[i]["CashPay"], (Decimal)checkLogger.Rows[i]["Contribution_Amount"],
                        lackMoney, (Decimal)checkLogger.Rows[i]["Replenish_Amount"], totalAmount,
                        (Decimal)checkLogger.Rows[i]["PrintBill_State"], (Decimal)checkLogger.Rows[i]["Transfer_State"],
                        sellWorkerName, checkLogger.Rows[i]["Cashier_Name"].ToString(), DateTime.Now.ToString());

                    #endregion
                    #region 获取稽查类型 & 稽查日志
                    // Branches are tried in order, so an audit near both ends counts as type 2. An
                    // audit within 30 minutes before the period end, including any audit taken
                    // after the end (a negative value), is type 2 with checkEndLog as the
                    // interval. Example: 15.00 appends "15.00,2,0)" when the shortfall matches.
                    if (checkEndLog < 30)
                    {
                        strInsertSQL += string.Format("{0},2,{1})", checkEndLog, isAuditEdit);
                        dicription += string.Format("账期【{0}】截止前【{1}】分钟内进行了稽查,稽核时间【{2}】。\r\n",
                            endDate, checkEndLog, endDate2);

                    }
                    else if (endStartLog < 30)
                    {
                        strInsertSQL += string.Format("{0},1,{1})", endStartLog, isAuditEdit);
                        dicription += string.Format("账期【{0}】开始后【{1}】分钟内进行了稽查,稽核时间【{2}】。\r\n",
                            endDate, endStartLog, endDate2);
                    }
                    else if (isAuditEdit > 0)
                    {
                        strInsertSQL += string.Format("{0},0,{1})", endStartLog, isAuditEdit);
                        dicription += string.Format("账期【{0}】稽查【{1}】差异抹平，稽核时间【{2}】。\r\n",
                            endDate, lackMoney, endDate2);
                    }
                    else
                    {
                        // A normal audit builds no insert text and only produces the log line.
                        strInsertSQL = "";
                        dicription += string.Format("账期内正常稽查记录【{0}】：稽核时间【{1}】无异常，稽查长短款：{2}元。\r\n",
                            endDate, endDate2, lackMoney);
                    }
                    #endregion

                    // The statement runs once per record, and the description goes to a log file
                    // named after today's date.
                    SyBaseHelper.ExecuteSqlTran(strInsertSQL);
                    LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", dicription);
                }
            }
            #endregion

            // Returns true whenever no exception escapes, including when no record matched.
            return true;
        }
        /// <summary>
        /// 同步收银员异常稽查
        /// </summary>
        /// <returns></returns>
        public static Boolean SynchroAbnormalAudit()
        {
            try
            {
                // IsNull makes rows with a null Transfer_State count as not yet uploaded.
                string selectSql = @"Select AbnormalAudit_Guid,EndAccount_ID,Province_Code,Serverpart_ID,
                        ServerpartCode,Serverpart_Name,ServerpartShop_ID,ShopCode,ShopName,MachineCode,
                        Endaccount_Date,Check_EndDate,Check_StartDate,Time_Interval,AbnormalAudit_Type,Erase_Type,
                        TotalSellAmount,Cash_Payment,Check_CashPay,Different_Price,Replenish_Amount,Endaccount_Revenue,
                        Check_Type,PrintBill_State,Push_State,Worker_Name,Cashier_Name,Download_Date,
                        AbnormalAudit_Valid,AbnormalAudit_Desc,Transfer_State 
                    From T_AbnormalAudit Where IsNull(Transfer_State,0) = 0";

                // A JSON round trip turns the DataTable into models by matching column names to
                // property names.
                List<AbnormalAuditModel> listChecks = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AbnormalAuditModel>>(Newtonsoft.Json.JsonConvert.SerializeObject(SyBaseHelper.QueryOdbc(selectSql).Tables[0]));
                if (listChecks.Count > 0)
                {
                    String cmdboxInUrl = LocalConfig.Cloud_ApiServerUri + "/AbnormalAudit/SynchroAbnormalAudit";
                    for (int i = 0; i < listChecks.Count; i++)
                    {
                        String jsonDatas = Newtonsoft.Json.JsonConvert.SerializeObject(listChecks[i]);
                        // Each record is posted on its own, with 0 as the timeout argument. Only a
                        // Result_Code of 100 flags that row as uploaded, so rejected rows are
                        // picked up again on the next call.
                        ResultDataModel<String> responseResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultDataModel<String>>(HttpHelper.HttpPost(jsonDatas, cmdboxInUrl, "application/json", 0));
                        if (responseResult.Result_Code == 100)
                        {
                            SyBaseHelper.ExecuteSqlTran(@"Update T_AbnormalAudit Set Transfer_State = 1 
                            Where AbnormalAudit_Guid = '" + listChecks[i].AbnormalAudit_Guid + "'");
                        }

                        NotifyEventArgs notefyArgs = new NotifyEventArgs
                        {
                            NotifyLoggerType = Other.Enumeration.LoggerType.上传现场稽查,
                            NotifyLoggerTime = DateTime.Now,
                            NotifyLoggerMessage = string.Format("异常稽查数据[{0}]上传结果：{1}",
                            listChecks[i].AbnormalAudit_ID, responseResult.Result_Code == 100 ? "添加成功" : "添加失败。")
                        };
                        // The result line is only written to the log; notefyArgs is not raised as
                        // an event here.
                        LoggerHelper.WriteLogger(notefyArgs.NotifyLoggerMessage);
                    }
                }
                else
                {
                    LoggerHelper.WriteLogger("无未上传的异常稽查记录");
                }
                return true;
            }
            catch
            {
                // Any exception from the query, the post or the parsing returns false. Rows
                // flagged before the exception stay flagged.
                return false;
            }
        }
        /// <summary>
        /// 检查稽查学习台通知
        /// </summary>
        /// <returns></returns>
        public static bool CheckAuditWarning()
        {
            try
            {
                // A null AuditTasks_IsValid counts as 1, so those tasks stay pending. Rows with 0
                // or 2 are excluded, and newest IDs come first.
                DataTable taskTable = SyBaseHelper.QueryOdbc(@"Select AuditTasks_ID,AuditTasks_StartDate,StratTime,AuditTasks_IsValid
                    From T_AuditTasks Where IsNull(AuditTasks_IsValid,1) Not In (0,2)
                    Order By AuditTasks_ID Desc").Tables[0];
                if (taskTable.Rows.Count > 0)
                {
                    for (int i = 0; i < taskTable.Rows.Count; i++)
                    {
                        // The first row, by descending ID, that started before today wins. A row
                        // starting today wins only once the current hour has reached StratTime.
                        // Rows with later dates are skipped.
                        if ((DateTime)taskTable.Rows[i]["AuditTasks_StartDate"] < DateTime.Today)
                        {
                            LocalConfig.ID_AuditTask = int.Parse(taskTable.Rows[i]["AuditTasks_ID"].ToString());
                            // Count_AuditNext keeps IsValid only when it is negative. Example: -3
                            // stays -3, and 1 becomes 0.
                            LocalConfig.Count_AuditNext = int.Parse(taskTable.Rows[i]["AuditTasks_IsValid"].ToString()) < 0 ? int.Parse(taskTable.Rows[i]["AuditTasks_IsValid"].ToString()) : 0;
                            return true;
                        }
                        else if ((DateTime)taskTable.Rows[i]["AuditTasks_StartDate"] == DateTime.Today)
                        {
                            if (int.Parse(taskTable.Rows[i]["StratTime"].ToString()) <= DateTime.Now.Hour)
                            {
                                LocalConfig.ID_AuditTask = int.Parse(taskTable.Rows[i]["AuditTasks_ID"].ToString());
                                LocalConfig.Count_AuditNext = int.Parse(taskTable.Rows[i]["AuditTasks_IsValid"].ToString()) < 0 ? int.Parse(taskTable.Rows[i]["AuditTasks_IsValid"].ToString()) : 0;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the task ID is cleared, so later steps see no task.
                LocalConfig.ID_AuditTask = 0;
                LoggerHelper.WriteLogger("指令稽核提示检测失败：" + ex.Message);
            }
            // Also reached when no row qualifies, leaving LocalConfig.ID_AuditTask unchanged.
            return false;
        }

        /// <summary>
        /// 更新任务状态
        /// </summary>
        /// <param name="nextCount">下次学习台任务顺延</param>
        /// <param name="checkAccountCode">任务稽核的账号</param>
        public static void UpdateAuditTask(int nextCount, string checkAccountCode = null)
        {
            int int_Update = 0;
            try
            {
                // Updates the task held in LocalConfig.ID_AuditTask and skips rows already at 0.
                // Only nextCount 2 also stores the account code in AuditTasks_Desc, with single
                // quotes doubled.
                string str_UpdateSQL = string.Format(@"Update T_AuditTasks 
                    Set AuditTasks_IsValid = {0} {1}
                    Where IsNull(AuditTasks_IsValid,1) <> 0 And AuditTasks_ID = {2}",
                    nextCount, nextCount == 2 ? ",AuditTasks_Desc = '" + (checkAccountCode ?? "").Replace("'", "''") + "'" : "", LocalConfig.ID_AuditTask);

                int_Update = SyBaseHelper.ExecuteSqlTran(str_UpdateSQL);
                LoggerHelper.WriteLogger(string.Format("稽查任务【{0}】：", LocalConfig.ID_AuditTask) +
                    "本地任务状态更新" + (int_Update > 0 ? "成功。" : "失败。"));

                #region 异步上传结果
                // The lambda reads LocalConfig.ID_AuditTask when it runs, not when it is created.
                // The catch below covers only the synchronous part, so work inside the task runs
                // outside it.
                Task taskNotifyLogger = new Task(() =>
                {
                    SynchroAuditTasksLogger(nextCount, checkAccountCode, LocalConfig.ID_AuditTask);

                    // Only a positive nextCount gives older pending tasks the same status; 0 or a
                    // negative count leaves them as they are.
                    if (nextCount > 0)
                    {
                        //以前首页日志开机重复提示超过一次的全部更新为完成
                        string updateAccounts = string.Format(@"Select AuditTasks_ID From T_AuditTasks 
                            Where AuditTasks_ID < {0} And IsNull(AuditTasks_IsValid,1) Not In (0,2)
                            Order By AuditTasks_ID Desc", LocalConfig.ID_AuditTask);
                        DataTable tasksTable = SyBaseHelper.QueryOdbc(updateAccounts).Tables[0];
                        if (tasksTable.Rows.Count > 0)
                        {
                            foreach (DataRow row in tasksTable.Rows)
                            {
                                int taskID = int.Parse(row["AuditTasks_ID"].ToString());

                                str_UpdateSQL = string.Format(@"Update T_AuditTasks 
                                    Set AuditTasks_IsValid = {0} {1}
                                    Where IsNull(AuditTasks_IsValid,1) <> 0 And AuditTasks_ID = {2}",
                                   nextCount, nextCount == 2 ? ",AuditTasks_Desc = '" + (checkAccountCode ?? "").Replace("'", "''") + "'" : "", taskID);

                                int_Update = SyBaseHelper.ExecuteSqlTran(str_UpdateSQL);
                                LoggerHelper.WriteLogger(string.Format("稽查任务【{0}】：", taskID) +
                                    "本地任务状态更新" + (int_Update > 0 ? "成功。" : "失败。"));

                                // Each older task is uploaded separately under its own ID.
                                SynchroAuditTasksLogger(nextCount, checkAccountCode, taskID);
                            }
                        }
                    }

                    // Clearing the ID means CheckAuditWarning must select a task again before the
                    // next update.
                    LocalConfig.ID_AuditTask = 0;
                });
                taskNotifyLogger.Start();
                #endregion
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("指令稽核任务状态更新失败：" + ex.Message);
            }
        }
        /// <summary>
        /// 上传学习结果
        /// </summary>
        /// <param name="nextCount">下次顺延的提示次数</param>
        /// <param name="checkAccountCode">稽查账号</param>
        /// <param name="auditTaskId">任务ID</param>
        private static void SynchroAuditTasksLogger(int nextCount, string checkAccountCode, int auditTaskId)
        {
            //上传学习记录
            NotifyEventArgs notifyArgs = new NotifyEventArgs
            {
                SocketMsgGuid = auditTaskId.ToString(),
                NotifyLoggerType = Other.Enumeration.LoggerType.指令稽核,
                NotifyLoggerTime = DateTime.Now,
                NotifyUploadState = true,
                NotifyLoggerMessage = string.Format("{0},{1},", auditTaskId, LocalConfig.Name_SellWorker) +
                (nextCount < 0 ? string.Format("1000,{0},0", Math.Abs(nextCount)) : "2000,1," + checkAccountCode)
            };
            // The message is "taskId,workerName," followed by "1000,count,0" for a deferral or
            // "2000,1,account" otherwise. Example: task 15 with nextCount -2 gives
            // "15,name,1000,2,0". The sender passed is null.
            PublicStore.CloudLogger.SocketLoggerNotifyEvent(null, notifyArgs);
            //学习完成上传学习学习结果和稽查结果
            if (nextCount >= 0)
            {
                // Details are uploaded only for a non-negative nextCount; deferrals send just the
                // log line.
                SynchroAuditTasksDetils(checkAccountCode, auditTaskId);
            }
        }
        /// <summary>
        /// 上传学习台结果
        /// </summary>
        /// <param name="checkAccountCode"> 当前所选的账号</param>
        /// <param name="auditTaskId"> 任务ID</param>
        public static bool SynchroAuditTasksDetils(string checkAccountCode, int auditTaskId)
        {
            // An ID of 0 means no task is selected, so nothing is fetched.
            if (auditTaskId == 0) return false;

            AuditTasksDetailModel detailsModel = GetAuditTasksDetilsDetail(auditTaskId);
            // Stops when the cloud returned no detail record or one without an ID.
            if (detailsModel == null || !detailsModel.AuditTasksDetils_ID.HasValue) return false;
            //同一任务从不同业务员学习需要追加账号
            string checkEmps = checkAccountCode;
            // Builds the list with the current account first, followed by stored accounts that
            // differ from it. Example: stored "A,B" with "C" gives "C,A,B", and with "A" gives
            // "A,B".
            if (!string.IsNullOrWhiteSpace(detailsModel.CheckAccount_Code))
            {
                string[] listEmps = detailsModel.CheckAccount_Code.Split(',');
                for (int i = 0; i < listEmps.Length; i++)
                {
                    if (listEmps[i] != checkAccountCode)
                    {
                        checkEmps += "," + listEmps[i];
                    }
                }
            }
            detailsModel.CheckAccount_Code = checkEmps;

            String requestUrl = LocalConfig.Cloud_ApiServerUri + @"/Audit/SynchroAuditTasksDetils";
            String jsonDetil = Newtonsoft.Json.JsonConvert.SerializeObject(detailsModel);
            ResultDataModel<string> responseResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultDataModel<String>>(
                HttpHelper.HttpPost(jsonDetil, requestUrl + "?" + jsonDetil, "application/json", 30));
            // Has no catch, so exceptions from the post or from parsing reach the caller. A result
            // of true means only Result_Code 100.
            return responseResult.Result_Code == 100;
        }
        /// <summary>
        /// 获取稽核学习任务的日志
        /// </summary>
        /// <param name="auditTasksID">学习台学习任务ID</param>
        /// <returns></returns>
        private static AuditTasksDetailModel GetAuditTasksDetilsDetail(int auditTasksID)
        {
            try
            {
                String requestUrl = LocalConfig.Cloud_ApiServerUri + @"/Audit/GetAuditTasksDetilsDetail";
                // The task ID is sent as the AuditTasksDetilsId query parameter.
                String jsonDetil = string.Format("AuditTasksDetilsId={0}", auditTasksID);
                ResultDataModel<AuditTasksDetailModel> responseResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultDataModel<AuditTasksDetailModel>>(
                    HttpHelper.HttpGet(jsonDetil, requestUrl + "?" + jsonDetil, "application/x-www-form-urlencoded", 30));
                // Result_Data is returned only on code 100. Any other code, and any exception,
                // gives null, which SynchroAuditTasksDetils treats as nothing to upload.
                if (responseResult.Result_Code == 100)
                {
                    return responseResult.Result_Data;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
