/*
 * Runs the checks a cashier login goes through against the local database, with every query scoped
 * to this machine's service-area, shop and machine codes from LocalConfig. Most checks return an
 * empty string on success or a message to show; IsExistsAccount returns a bool instead. The open
 * business period is the T_Endaccount_New row with a null EndDate and Endaccount_Type 1.
 * CheckEndaccount is the only method that writes: it creates the open period and the operator's
 * shift row when they are missing, backs up each new row through DataRecoveryHelper, and publishes
 * the period code and start times into LocalConfig. The static IsWarnDayUpload flag lets
 * CheckSoftExpiryDate send at most one expiry notice to the cloud logger for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ZipFile;
using System.Data;

namespace TouchCashier.WorkUtils.Check
{
    /// <summary>
    /// 操作员登录时的验证方法
    /// </summary>
    public class CheckLogin
    {
        /// <summary>
        /// 是否已经提示上传警告信息
        /// </summary>
        private static bool IsWarnDayUpload { get; set; }

        /// <summary>
        /// 检查本地时间异常（数据会向未来时间偏移）
        /// </summary>
        public static string CheckLocalTime()
        {
            // A period start later than the local clock means the clock now reads earlier than
            // when the open period was opened. For example, a period opened at 10:00 with the
            // clock now at 09:30 returns a message holding that start. No open period, or a start
            // that is not in the future, returns an empty string.
            string strEndaccountSQL = @"Select StartDate From T_Endaccount_New 
                Where ServerPartCode='" + LocalConfig.Code_ServerPart + @"' And ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                    MachineCode = '" + LocalConfig.Code_Machine + @"' And EndDate Is Null And Endaccount_Type = 1";
            DataTable dtbEndaccount = SyBaseHelper.QueryOdbc(strEndaccountSQL).Tables[0];
            if (dtbEndaccount.Rows.Count > 0)
            {
                // Only the first returned row is read, and this query has no ORDER BY.
                DateTime dateAccountStart = (DateTime)dtbEndaccount.Rows[0]["StartDate"];
                if (dateAccountStart > DateTime.Now)
                {
                    LoggerHelper.WriteLogger(string.Format("【收银机本地时间校验不通过】当前时间：{0}，最近账期时间：{1}。",
                        DateTime.Now, dateAccountStart));
                    return string.Format("上一账期起始时间：【{0}】", dateAccountStart);
                }
            }
            return "";
        }

        /// <summary>
        /// 检查账期存在情况
        /// </summary>
        /// <returns></returns>
        public static bool IsExistsAccount()
        {
            string strSQL = @"Select Endaccount_ID,Endaccount_Code,StartDate From T_Endaccount_New 
                Where EndDate Is Null And Endaccount_Type = 1 And ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    ShopCode='" + LocalConfig.Code_Shop + @"' And MachineCode = '" + LocalConfig.Code_Machine + @"' Order By Endaccount_ID Desc";
            DataTable dtbEndaccount = SyBaseHelper.QueryOdbc(strSQL).Tables[0];
            // The result is true when no open business period exists for this machine, and false
            // when one does.
            return (dtbEndaccount.Rows.Count == 0);
        }

        /// <summary>
        /// 登录水吧界面时，检查账期情况,然后生成账期和销售员绩效数据
        /// </summary>
        /// <returns></returns>
        public static string CheckEndaccount(string userWorkerCode, decimal pettyCash)
        {
            string errorMsg = "";
            string endaccountCode;
            //业务数据账期
            DateTime endaccountStartDate = DateTime.Now;
            // Sorting by descending ID puts the newest open period first, and only that row is
            // used below.
            string strSQL = @"Select Endaccount_ID,Endaccount_Code,StartDate From T_Endaccount_New 
                Where EndDate Is Null And Endaccount_Type = 1 And ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    ShopCode='" + LocalConfig.Code_Shop + @"' And MachineCode = '" + LocalConfig.Code_Machine + @"' Order By Endaccount_ID Desc";
            DataTable dtbEndaccount = SyBaseHelper.QueryOdbc(strSQL).Tables[0];

            //自然日账期
            DateTime dateTimeNaturalDayStart;

            // With no open period, a new one is created. Its ID comes from a sequence over the
            // whole table (condition "1=1"), and it gets a fresh unique code. Its start is the
            // current time, and it carries the given petty cash with Transfer_State 0.
            if (dtbEndaccount.Rows.Count == 0)
            {
                //1.判断账期是否存在并生成新账期,账期表赋值
                int endaccountId = LocalConfig.CreateNextSequence("T_EndAccount_New", "EndAccount_ID", "1=1");
                endaccountCode = LocalConfig.CreateUniqueCode();

                string strEndaccountInsert = string.Format(@"Insert Into T_Endaccount_New (Endaccount_ID,ServerpartCode,
                        ShopCode,MachineCode,StartDate,Endaccount_Code,Endaccount_Type,Transfer_State,PettyCash) 
                    Values ({0},'{1}','{2}',
                        '{3}',DateTime('{4}'),'{5}',1,0,{6})",
                    endaccountId, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                    endaccountStartDate.ToString(), endaccountCode, pettyCash);
                //执行插入数据账期表
                SyBaseHelper.ExecuteSqlTran(strEndaccountInsert);
                //账期业务表插入备份
                string strEndaccountData = string.Format("{0}|{1}|", endaccountId, endaccountCode) +
                    LocalConfig.Code_ServerPart + "|" + LocalConfig.Code_Shop + "|" + LocalConfig.Code_Machine +
                    "||" + endaccountStartDate.ToString("yyyy/MM/dd HH:mm:ss") +
                    "||||||||||||||1||0";
                // The backup record is pipe-separated, with empty fields between pipes where
                // columns are not set. It is filed under the period code and the start time
                // formatted as yyyyMMddHHmmss.
                DataRecoveryHelper.DataBackup(endaccountCode, endaccountStartDate.ToString("yyyyMMddHHmmss"),
                    new List<string> {strEndaccountData}, Enumeration.DataBackupType.T_ENDACCOUNT_NEW);
            }
            else
            {
                // An existing open period is reused as it is. The upper-case column names still
                // match because DataRow name lookup ignores case.
                endaccountCode = dtbEndaccount.Rows[0]["ENDACCOUNT_CODE"].ToString();
                endaccountStartDate = (DateTime)dtbEndaccount.Rows[0]["STARTDATE"];
            }

            // The shift start defaults to now. If an open shift is found below, it is replaced by
            // that shift's own start.
            dateTimeNaturalDayStart = DateTime.Now;

            #region 操作员账期

            // The shift lookup is limited to the period chosen above, whether it was just created
            // or already existed.
            strSQL = @"Select Personsell_ID,SellWorker_Code,StartDate From T_Personsell_New 
                Where EndDate Is Null And ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    ShopCode='" + LocalConfig.Code_Shop + @"' And MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    Endaccount_Code = '" + endaccountCode + @"' Order By Personsell_ID Desc";

            DataTable dtbPersonsell = SyBaseHelper.QueryOdbc(strSQL).Tables[0];
            if (dtbPersonsell.Rows.Count == 0)
            {
                //账期有，操作员账期无情形：
                //1.新增操作员账期
                //2.新增表数据插入备份
                int wokerCashDrawerId = LocalConfig.CreateNextSequence("T_PERSONSELL_NEW", "PERSONSELL_ID", "1=1");
                // Woker_Number comes from a sequence restricted to rows of this period, so it
                // numbers shifts within the period rather than across the table.
                int wokerNumberId = LocalConfig.CreateNextSequence("T_PERSONSELL_NEW", "WOKER_NUMBER", "ENDACCOUNT_CODE='" + endaccountCode + "'");

                // The worker code has single quotes doubled inside the SQL literal, and a null
                // code becomes an empty string. The backup record below uses userWorkerCode as
                // given.
                string strPersonsellData = string.Format(@"Insert Into T_Personsell_New (Personsell_ID,ServerpartCode,ShopCode,
                        MachineCode,StartDate,SellWorker_Code,Endaccount_Code,Woker_Number,Transfer_State) 
                    Values({0},'{1}','{2}','{3}',
                        DateTime('{4}'),'{5}','{6}',{7},0)",
                    wokerCashDrawerId, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                    dateTimeNaturalDayStart, (userWorkerCode ?? "").Replace("'", "''"), endaccountCode, wokerNumberId);
                SyBaseHelper.ExecuteSqlTran(strPersonsellData);

                //备份
                string strPersonsellRecord = string.Format("{0}|{1}|{2}|", wokerCashDrawerId, endaccountCode, LocalConfig.Code_ServerPart) +
                                             LocalConfig.Code_Shop + "|" + LocalConfig.Code_Machine + "|" +
                                             dateTimeNaturalDayStart.ToString("yyyy/MM/dd HH:mm:ss") + "||" +
                                             string.Format("{0}||||||||||||||{1}||0", userWorkerCode, wokerNumberId);
                DataRecoveryHelper.DataBackup(endaccountCode, dateTimeNaturalDayStart.ToString("yyyyMMddHHmmss"),
                    new List<string> {strPersonsellRecord}, Enumeration.DataBackupType.T_PERSONSELL_NEW);
            }
            else
            {
                // With an open shift already present, only its start time is taken. This method
                // does not compare that shift's worker with userWorkerCode.
                dateTimeNaturalDayStart = (DateTime)dtbPersonsell.Rows[0]["StartDate"];
            }
            #endregion

            #region 设置成全局静态变量
            // These globals feed later work. For example, TenMinTick uses Date_EndAccountStart as
            // the start of its zip window.
            LocalConfig.Code_EndAccount = endaccountCode;
            LocalConfig.Date_EndAccountStart = endaccountStartDate;
            LocalConfig.Date_PersonsellStart = dateTimeNaturalDayStart;
            #endregion

            return errorMsg;
        }

        /// <summary>
        /// 24小时未结账检查
        /// </summary>
        /// <returns></returns>
        public static string CkeckOutEndaccount()
        {
            string errorMsg = "";
            string strEndaccountSQL = @"Select StartDate From T_Endaccount_New 
                Where ServerPartCode='" + LocalConfig.Code_ServerPart + @"' And ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                    MachineCode = '" + LocalConfig.Code_Machine + @"' And EndDate Is Null And Endaccount_Type = 1";
            DataTable dtbEndaccount = SyBaseHelper.QueryOdbc(strEndaccountSQL).Tables[0];
            if (dtbEndaccount.Rows.Count > 0)
            {
                // Login is blocked only when the open period started more than 24 hours ago and
                // also before the start of yesterday. For example, at 10:00 today a period started
                // yesterday at 08:00 passes the first test but not the second, so it is allowed.
                // One started at 23:00 the day before yesterday fails both tests and is blocked.
                if (((DateTime)dtbEndaccount.Rows[0]["StartDate"]).AddDays(1) < DateTime.Now
                    && (DateTime)dtbEndaccount.Rows[0]["StartDate"] < DateTime.Today.AddDays(-1))
                {
                    errorMsg = "24小时未结账验证，请先结账后登陆!";
                }
            }
            return errorMsg;
        }

        /// <summary>
        /// 操作员登录时，检查操作员情况
        /// </summary>
        /// <param name="userWorkerCode">当前操作员工号</param>
        /// <param name="personWorkerCode">当前操作员账期上的工号</param>
        /// <returns></returns>
        public static string CheckPersonsell(string userWorkerCode, out string personWorkerCode)
        {
            string errorInfo = "";

            //定义操作员登录变量
            string userCode = "";
            string workerName = "";
            //检查上一操作员是否交班
            string strSQL = @"Select A.SellWorker_Code,B.SellWorkerName 
                From T_Personsell_New A Left Join T_SellWorker B 
                    On Upper(A.SellWorker_Code) = Upper(B.SellWorkerCode) And 
                        B.ServerPartCode = '" + LocalConfig.Code_ServerPart + @"' 
                Where A.EndDate Is Null And A.StartDate Is Not Null And 
                    A.ServerPartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    A.ShopCode='" + LocalConfig.Code_Shop + @"' And 
                    A.MachineCode = '" + LocalConfig.Code_Machine + "'";
            // This finds any open, started shift on this machine in any period. The worker name is
            // joined case-insensitively from this service area's T_SellWorker.
            DataTable dtbPersonSell = SyBaseHelper.QueryOdbc(strSQL).Tables[0];
            if (dtbPersonSell.Rows.Count > 0)
            {
                // Only the first open shift is used. Its code is upper-cased so it can be compared
                // with the trimmed, upper-cased input.
                userCode = dtbPersonSell.Rows[0]["SellWorker_Code"].ToString().ToUpper();
                workerName = dtbPersonSell.Rows[0]["SellWorkerName"].ToString();
            }

            //工号不一致，且操作员账期终止时间不为空，上一个收银员工号还未交班不允许更换
            if (userWorkerCode.Trim().ToUpper() != userCode && !string.IsNullOrWhiteSpace(userCode))
            {
                // The error arises only when an open shift belongs to a different worker. No open
                // shift, or the same worker in any letter case, passes.
                errorInfo = "收银员[" + workerName + "]工号已登录，请先进行交班再登录其他收银员工号！";
            }

            // The out value is the open shift's upper-cased worker code, or an empty string when
            // there is none.
            personWorkerCode = userCode;

            return errorInfo;
        }

        /// <summary>
        /// 检查软件到期
        /// </summary>
        /// <returns></returns>
        public static string CheckSoftExpiryDate()
        {
            string errorInfo = "";

            // The value "2000" selects the leased-device wording in the messages; any other value,
            // including the default "1000", uses the purchased-software wording.
            string usingType = LocalConfig.GetLocalConfig("using_type", "1000");

            DateTime expirydate;
            // A missing or unparseable expiry date becomes DateTime.MinValue, which skips every
            // expiry check below. For the three owner units listed, a single "not set" notice is
            // sent to the cloud logger.
            if (!DateTime.TryParse(LocalConfig.GetLocalConfig("expirydate", ""), out expirydate))
            {
                expirydate = DateTime.MinValue;
                Enumeration.OwnerUnitName OwnerUnit;
                // The parse result is ignored. If parsing fails, OwnerUnit keeps the enum's
                // default value.
                Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnit);
                if (!IsWarnDayUpload && (OwnerUnit == Enumeration.OwnerUnitName.garvevex
                    || OwnerUnit == Enumeration.OwnerUnitName.eltara || OwnerUnit == Enumeration.OwnerUnitName.lorsanix))
                {
                    IsWarnDayUpload = true;
                    CloudLogger.CloudLoggerSocket(Enumeration.LoggerType.租金到期提醒, "未设置软件到期时间！");
                }
            }

            if (expirydate != DateTime.MinValue)
            {
                // An expiry parsed as a plain date is midnight of that day, so the expiry day
                // itself still passes and the error starts the day after.
                if(DateTime.Today > expirydate)
                {
                    errorInfo = (usingType == "2000" ? "您租赁的设备已到期" : "您购买的设备软件版本已到期") + ",请及时续费！";
                    if (!IsWarnDayUpload)
                    {
                        IsWarnDayUpload = true;
                        CloudLogger.CloudLoggerSocket(Enumeration.LoggerType.租金到期提醒, errorInfo);
                    }
                }
                else
                {
                    int expiryDay;
                    // A failed parse leaves 0, so both a missing value and a value of 0 fall back
                    // to 15 days.
                    int.TryParse(LocalConfig.GetLocalConfig("expiry_day", "15"), out expiryDay);
                    if (expiryDay == 0)
                    {
                        expiryDay = 15;
                    }
                    // The cast truncates to whole days. An expiry three days from today gives 3,
                    // and expiry day itself gives 0.
                    int expiry = (int)expirydate.Subtract(DateTime.Today).TotalDays;
                    if (expiry <= expiryDay)
                    {
                        string upToWarmInfo = (usingType == "2000" ? "您租赁的设备剩余【" : "您购买的设备软件版本剩余【") + string.Format("{0}】天过期，请及时续费！", expiry);
                        // The message box appears whenever the remaining days are within
                        // expiryDay. The cloud notice is sent only when 5 or fewer days remain,
                        // and only if no notice has been sent yet.
                        if (expiry <= 5)
                        {
                            if (!IsWarnDayUpload)
                            {
                                IsWarnDayUpload = true;
                                CloudLogger.CloudLoggerSocket(Enumeration.LoggerType.租金到期提醒, upToWarmInfo);
                            }
                        }
                        // Show is modal, so the login check returns only after the user dismisses
                        // the box.
                        MessageBoxResult result = System.Windows.MessageBox.Show(upToWarmInfo, "系统提示", 
                            MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, 
                            System.Windows.MessageBoxOptions.ServiceNotification);
                    }
                }
            }

            return errorInfo;
        }

        /// <summary>
        /// 检查门店信息
        /// </summary>
        /// <returns></returns>
        public static string CheckShopInfo()
        {
            string errorInfo = "";

            // Shop information is reloaded on every call and stored in LocalConfig.ShopInfo for
            // the rest of the program.
            LocalConfig.ShopInfo = LocalConfig.QueryShopMessage();
            if (LocalConfig.ShopInfo == null || LocalConfig.ShopInfo.ServerpartShop_ID == 0)
            {
                errorInfo = "门店信息未下载，请点击下载按钮更新门店信息!";
            }

            // When shop information exists with a state other than 1, the stopped-shop message
            // replaces the missing-information message. A null ShopInfo yields only the
            // missing-information message.
            if (LocalConfig.ShopInfo != null && LocalConfig.ShopInfo.ServerpartShop_State != 1)
            {
                errorInfo = "该门店已停业,请联系管理员。";
            }
            return errorInfo;
        }
    }
}
