/*
 * Runs the till's audit and report paths against the database through the helper classes and
 * checks the rows they leave. Each test begins with Open or Till.Open, because LocalConfig and the
 * test tables are shared. The static helpers follow the order the screens use: Open inserts the
 * shop and two cashiers and logs W01 in, Cash and Till.Sell save sales, Audit creates the audit
 * bill and adds a supplementary sale when cash is over, and DayEnd hands over the shift and closes
 * the day. Results are read back with Till.Query and compared as whole ItemArrays, so the column
 * order and the decimal types in each select must match the expected arrays.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using libESPay.PayUtils;
using Newtonsoft.Json;
using TouchCashier.Model;
using TouchCashier.Model.Audit;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using Xunit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 稽查与报表：现场稽查、稽查记录补录、单品/类别报表数据、日结单补打、移动支付对账单、指令稽核任务
    /// </summary>
    public class AuditReportTests
    {
        /// <summary>门店、收银员W01/W02，W01登录开账期</summary>
        static void Open()
        {
            // Till.Open sets LocalConfig to serverpart 330001, shop 001 and cashier W01, and the
            // rows inserted here use the same codes. Both cashiers get password "1", which Login
            // passes.
            Till.Open("T_ShopMessage", "T_SellWorker", "T_Endaccount_New", "T_PersonSell_New", "T_CommoditySale_New", "T_YsSellMaster",
                "T_YsSellDetails", "T_YsMobilePay", "T_YsAbnormality", "T_AbnormalAudit", "T_AuditTasks", "T_DataFileUpload");
            SyBaseHelper.ExecuteSqlTran(new List<string>
            {
                "Insert Into T_ShopMessage (ShopMessage_ID,ServerpartShop_ID,ServerpartCode,ShopCode,ShopName,Valid) Values (1,1,'330001','001','便利店',1)",
                "Insert Into T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,SellWorkerName,ProwerRight,Valid,SellWorkerPassword) Values (1,'330001','W01','张三','1',1,'1')",
                "Insert Into T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,SellWorkerName,ProwerRight,Valid,SellWorkerPassword) Values (2,'330001','W02','李四','1',1,'1')"
            });
            // W01 logs in last, so the sales and audits that follow run in W01's shift.
            Login("W01");
        }

        static void Login(string worker)
        {
            // Each of the three checks is asserted to return an empty string, in this order. Any
            // other string is shown by xunit as the failure text.
            Assert.Equal("", WorkUtils.Login.PersonLogin(worker, "1"));
            Assert.Equal("", CheckLogin.CheckShopInfo());
            Assert.Equal("", CheckLogin.CheckEndaccount(worker, 0));
        }

        /// <summary>
        /// Sells one unit of goods 1001 at the given price, paid fully in cash. The date defaults
        /// to now. A date before Date_EndAccountStart places the sale outside the current period.
        /// </summary>
        static bool Cash(string code, decimal amount, DateTime? date = null) => Till.Sell(code, Till.Goods(("1001", 1, amount)),
            new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = amount }, date ?? DateTime.Now);

        /// <summary>稽查窗口的做法：生成稽核账单，长款时累加补录金额并为当班收银员补录流水；返回稽核账单号</summary>
        static string Audit(string auditor, decimal counted, DateTime endTime)
        {
            // The unique code is the Endaccount_Code of the audit bill, and the query below finds
            // the bill by this code.
            string code = LocalConfig.CreateUniqueCode();
            Assert.True(AuditReportHelper.CreateAuditReport(code, LocalConfig.Date_EndAccountStart, endTime, auditor, counted));
            // The over amount is the counted cash minus the cash sales of the period. For example,
            // 50 counted against 30 of cash gives 20 over. An exact count or a shortfall gives 0
            // or less, and then nothing is replenished.
            decimal over = (decimal)Till.Query($"Select Contribution_Amount - CashPay From T_Endaccount_New Where Endaccount_Code = '{code}'").Rows[0][0];
            if (over > 0)
            {
                // The replenishment is booked on the audit bill, and a supplementary sale of the
                // same amount is made at endTime in the name of the current cashier. The person
                // who makes it is the auditor.
                Assert.True(AuditReportHelper.AuditReplenishAmount(code, over) &&
                    AuditReportHelper.AuditSellAdd(auditor, LocalConfig.Code_SellWorker, LocalConfig.CashWorkerInfo.SellWorkerName, endTime, over));
            }
            return code;
        }

        /// <summary>
        /// Hands over the shift with the counted amount, then closes the day as the given worker.
        /// It then waits for the ticket-print thread, if one was started, so that printing has
        /// finished before the test goes on.
        /// </summary>
        static void DayEnd(decimal counted, string worker)
        {
            Assert.True(ReportQuery.PersonChange(counted, false) && ReportQuery.EndaccountChange(DateTime.Now, counted, worker));
            LocalConfig.Thread_TicketPrint?.Join();
        }

        [Fact]
        public void SiteAuditWithCashOverRecordsAuditAndAddsSupplementarySale()
        {
            Open();
            // S0 is dated one minute before the period starts, so the audit leaves it out:
            // Ticket_Count is expected to be 2 (S1 and P1), not 3.
            Assert.True(Cash("S0", 9m, LocalConfig.Date_EndAccountStart.AddMinutes(-1)));
            Assert.True(Cash("S1", 30m));
            Assert.True(PayMobileHelper.InsertMobilePay("P1", DateTime.Now, 1000, "WECHAT", 12.5m, MobilePayOperators.千丁银联, null));
            Assert.True(Till.Sell("P1", Till.Goods(("1002", 1, 12.5m)), new PayAmountModel { PaymentType = PaymentType.Wechat, CashAmount = 12.5m }, DateTime.Now));
            DateTime endTime = DateTime.Now;

            string code = Audit("8000", 50m, endTime);

            // Type 5 is the audit bill row. Its totals are 42.5 = 30 cash + 12.5 mobile, and the
            // counted 50 minus 30 cash gives the 20 replenished.
            Assert.Equal(new object[] { "8000", "W01", 2m, 42.5m, 30m, 12.5m, 50m, 20m }, Till.Query($@"Select EndPerson_Code,Cashier_Code,Ticket_Count,
                Total_Amount,CashPay,MobilePay,Contribution_Amount,Replenish_Amount From T_Endaccount_New Where Endaccount_Code = '{code}' And Endaccount_Type = 5").Rows[0].ItemArray);
            // 补录单与稽核账单起止时间相同（稽核记录查询按此对应）
            Assert.Equal(new object[] { "W01", 20m }, Till.Query(@"Select B.Cashier_Code,B.Contribution_Amount From T_Endaccount_New A,T_Endaccount_New B
                Where A.Endaccount_Type = 5 And B.Endaccount_Type = 6 And A.StartDate = B.StartDate And A.EndDate = B.EndDate").Rows[0].ItemArray);
            // The supplementary sale is found by commodity code '00000000'. It is booked under W01
            // with payment type 1000, the same code a cash sale gets in PaymentTests.
            Assert.Equal(new object[] { "W01", 1000m, 20m }, Till.Query(@"Select A.SellWorker_Code,A.Payment_Type,A.Cash_Amount From T_YsSellMaster A,T_YsSellDetails B
                Where A.SellMaster_Code = B.SellMaster_Code And B.Commodity_Code = '00000000'").Rows[0].ItemArray);
            // The cashier report sums S1, P1 and the supplementary sale: 3 tickets, 30 + 12.5 + 20
            // = 62.5 in total, and 30 + 20 = 50 in cash.
            Assert.Equal(new object[] { "W01", "张三", 3m, 62.5m, 50m }, AuditReportHelper.AuditCashWorkerReport(endTime).AsEnumerable().Single().ItemArray);
        }

        [Fact]
        public void SupplementFromAuditRecordsGoesToTheAuditedCashierShift()
        {
            Open();
            Assert.True(Cash("S1", 30m));
            string code = LocalConfig.CreateUniqueCode();
            // The audit is created without the replenish step that the Audit helper performs. The
            // 45 counted against 30 of cash leaves 15 over, which is supplemented later from the
            // saved record.
            Assert.True(AuditReportHelper.CreateAuditReport(code, LocalConfig.Date_EndAccountStart, DateTime.Now, "8000", 45m));
            Assert.True(ReportQuery.PersonChange(45m, false));
            Login("W02");
            // 稽核记录查询：主管8001为长款15元的记录补录流水（记录的收银员与稽核时间）
            DataRow record = Till.Query($"Select Cashier_Code,Cashier_Name,EndDate,Contribution_Amount - CashPay From T_Endaccount_New Where Endaccount_Code = '{code}'").Rows[0];

            // The supplement uses the cashier, name, end date and over amount read from the audit
            // row, not the W02 who is now logged in.
            Assert.True(AuditReportHelper.AuditSellAdd("8001", (string)record[0], (string)record[1], (DateTime)record[2], (decimal)record[3]));

            // SellMaster_Date is stored as a decimal of the form yyyyMMddHHmmss. For example,
            // 2024-05-01 08:30:00 becomes 20240501083000. It must equal the audit end time.
            Assert.Equal(new object[] { "W01", decimal.Parse(((DateTime)record[2]).ToString("yyyyMMddHHmmss")), 15m },
                Till.Query("Select SellWorker_Code,SellMaster_Date,Cash_Amount From T_YsSellMaster Where SellMaster_Code <> 'S1'").Rows[0].ItemArray);
            // The type 6 supplement row is matched to the audit by an EndDate equal to the audit's
            // end time.
            Assert.Equal(new object[] { "8001", "W01", 15m }, Till.Query($@"Select EndPerson_Code,Cashier_Code,Contribution_Amount From T_Endaccount_New 
                Where Endaccount_Type = 6 And EndDate = '{record[2]:yyyy-MM-dd HH:mm:ss}'").Rows[0].ItemArray);
            // 日结前重算已交班的工班：补录计入被稽核收银员的工班
            Assert.True(ReportQuery.UpdatePersonsell(LocalConfig.Code_EndAccount));
            // Shift 1 (W01) is recomputed. Its cash becomes 30 from S1 plus 15 from the
            // supplement, which is 45.
            Assert.Equal(45m, Till.Query("Select CashPay From T_PersonSell_New Where Woker_Number = 1").Rows[0][0]);
        }

        /// <summary>日结时的异常稽查：截止前30分钟内、开始后30分钟内、差异被抹平的稽查入异常记录，正常稽查不入</summary>
        [Theory]
        [InlineData(60, 10, 5, "2,10,0")]
        [InlineData(10, 60, 5, "1,10,0")]
        [InlineData(60, 60, 0, "0,60,1")]
        [InlineData(60, 60, 5, "")]
        public void DayEndFlagsAuditsNearPeriodEdgesOrWithErasedDifference(int auditAfterStart, int endAfterAudit, decimal dayEndDifference, string abnormal)
        {
            // Each data row gives the minutes from the start to the audit, the minutes from the
            // audit to the day end, and the day-end difference; the last column is the abnormal
            // rows expected. With 60 and 10, the audit falls 10 minutes before the end and gives
            // type 2 with interval 10. With 10 and 60, it falls 10 minutes after the start and
            // gives type 1. With a difference of 0 against the 5 over, the result is type 0 with
            // erase flag 1. The last row expects no abnormal record at all.
            Till.Open("T_Endaccount_New", "T_AbnormalAudit", "T_YsSellMaster");
            DateTime start = new DateTime(2024, 5, 1, 8, 0, 0), audit = start.AddMinutes(auditAfterStart);
            // 无交易时缴款5元：稽查长款5元
            Assert.True(AuditReportHelper.CreateAuditReport("A1", start, audit, "8000", 5m));

            // The day end is the audit time plus endAfterAudit. The 0m and dayEndDifference are
            // passed as the third and fourth arguments.
            Assert.True(AuditCheckHelper.AbnormalAudit(start, audit.AddMinutes(endAfterAudit), 0m, dayEndDifference));

            // The format "0.##" prints 10m as "10". The rows are joined with ";", so an empty
            // table gives "" and matches the last data row.
            Assert.Equal(abnormal, string.Join(";", Till.Query("Select AbnormalAudit_Type,Time_Interval,Erase_Type From T_AbnormalAudit").AsEnumerable()
                .Select(r => $"{r[0]:0},{r[1]:0.##},{r[2]:0}")));
        }

        [Fact]
        public void DayEndSlipRePrintedLaterShowsAuditSupplementAndEachCashier()
        {
            Open();
            Assert.True(Cash("S1", 30m));
            Audit("8000", 50m, DateTime.Now);
            Assert.True(ReportQuery.PersonChange(50m, false));
            Login("W02");
            Assert.True(Cash("S2", 12m));
            // The period code is saved first because the later login opens a new period: the
            // assertion on Code_EndAccount below checks that it changed.
            string code = LocalConfig.Code_EndAccount;
            DayEnd(62m, "W02");
            Login("W01");

            // The closed period is reprinted by its saved code, not the current one.
            List<string> slip = ReportPrint.PrintEndaccount(code);

            Assert.NotEqual(code, LocalConfig.Code_EndAccount);
            // Slip lines are matched by label and by the final space-separated token. The day's
            // total of 62 equals the 62 counted at the day end.
            Assert.Contains(slip, line => line.StartsWith("总销售金额：") && line.EndsWith(" 62.00元"));
            Assert.Contains(slip, line => line.StartsWith("　补录金额：") && line.EndsWith(" 20.00元"));
            // Each cashier has one line, in shift order. W01's 50.00 is the 30 in S1 plus the 20
            // supplement.
            Assert.Equal(new[] { "[W01]张三", "[W02]李四" }, slip.Where(line => line.StartsWith("收银人员：")).Select(line => line.Split(' ').Last()));
            Assert.Equal(new[] { "50.00元", "12.00元" }, slip.Where(line => line.StartsWith("销售金额：")).Select(line => line.Split(' ').Last()));
            Assert.Equal(1m, Till.Query($"Select Audit_State From T_Endaccount_New Where Endaccount_Code = '{code}'").Rows[0][0]);
            // Type 2 matches the first data row of the theory above: the audit came just before
            // the day end.
            Assert.Equal(2m, Till.Query("Select AbnormalAudit_Type From T_AbnormalAudit").Rows[0][0]);
        }

        [Fact]
        public void ClosedPeriodGoodsSalesFeedGoodsAndCategoryReports()
        {
            Open();
            DataTable goods = Till.Goods(("1001", 2, 5m), ("2001", 1, 10m));
            // The second line is changed to category 食品 with a discount of 2 and a net price of 8.
            // Till.Sell passes SUM(discount_rate) as the discount total, so the sale totals 10 + 8
            // = 18.
            goods.Rows[1]["commodity_type"] = "食品";
            goods.Rows[1]["discount_rate"] = 2m;
            goods.Rows[1]["price"] = 8m;
            Assert.True(Till.Sell("S1", goods, new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = 18m }, DateTime.Now));
            Assert.True(Cash("S2", 5m));
            string code = LocalConfig.Code_EndAccount;

            DayEnd(23m, "W01");

            DataTable sales = Till.Query($@"Select Commodity_Code,Commodity_Type,Tickte_Count,Total_Count,Total_Amount,Total_OffAmount From T_CommoditySale_New
                Where Endaccount_Code = '{code}' Order By Commodity_Code");
            // Goods 1001 appears in two tickets (S1 and S2) with 2 + 1 = 3 units and 10 + 5 = 15.
            Assert.Equal(new object[] { "1001", "饮料", 2m, 3m, 15m, 0m }, sales.Rows[0].ItemArray);
            // Tickte_Count is the column name as spelled in the table.
            Assert.Equal(new object[] { "2001", "食品", 1m, 1m, 8m, 2m }, sales.Rows[1].ItemArray);
        }

        [Fact]
        public void MobilePayStatementCountsManualConfirmationsOfThatDayOnly()
        {
            Till.Open("T_YsMobilePay");
            DateTime morning = DateTime.Today.AddHours(9);
            // Each tuple is a code, time, channel, amount and final state. M4 is dated the day
            // before.
            foreach (var (code, date, type, amount, state) in new[] { ("M1", morning, "WECHAT", 12.5m, 1), ("M2", morning, "ALIPAY", 7.5m, 0),
                ("M3", morning, "UNIONPAY", 3m, -1), ("M4", morning.AddDays(-1), "WECHAT", 100m, 1) })
            {
                Assert.True(PayMobileHelper.InsertMobilePay(code, date, 1000, type, amount, MobilePayOperators.千丁银联, null));
                // The state is set after the insert, as a finished payment would have it. The 100
                // is the result code.
                PayMobileHelper.UpdateMobilePay(code, state, 100, "", "", "");
            }

            List<string> statement = ReportPrint.PrintMobilePayAccount(DateTime.Today);

            // 总额、支付宝、云闪付、微信、销售金额、人工确认、退款金额
            Assert.Equal(new[] { "20.00元", "7.50元", "0.00元", "12.50元", "20.00元", "7.50元", "0.00元" },
                statement.Where(line => line.EndsWith("元")).Select(line => line.Split(' ').Last()));
        }

        [Fact]
        public void DirectiveAuditTaskIsDownloadedDueAuditedAndReported()
        {
            Open();
            LocalConfig.ShopInfo.BusinessType = "1000";
            var tasks = new[]
            {
                new { AuditTask_ID = 11, AuditTask_StartDate = DateTime.Today.AddDays(-1), AuditTask_EndDate = (DateTime?)DateTime.Today, AuditTask_StartTime = 9, AuditTask_State = 1, Operate_Date = DateTime.Now },
                new { AuditTask_ID = 12, AuditTask_StartDate = DateTime.Today, AuditTask_EndDate = (DateTime?)null, AuditTask_StartTime = 0, AuditTask_State = 1, Operate_Date = DateTime.Now }
            };
            string log = "", code;
            TestCloudServer.Request[] received;
            using (var cloud = new TestCloudServer(r =>
                r.Url.AbsolutePath.EndsWith("IssueAuditTaskInfoToMachine") ? JsonConvert.SerializeObject(new { Result_Code = 100, Result_Data = new { TotalCount = 2, List = tasks } })
                : r.Url.AbsolutePath.EndsWith("GetAuditTasksDetilsDetail") ? JsonConvert.SerializeObject(new { Result_Code = 100, Result_Data = new { AuditTasksDetils_ID = 5, CheckAccount_Code = "OLD" } })
                : r.Url.AbsolutePath.EndsWith(".asmx") ? (r.HttpMethod == "GET" ? "<definitions targetNamespace=\"http://tempuri.org/\"/>"
                    : "<Envelope><Body><UploadTableDataResponse xmlns=\"http://tempuri.org/\"><UploadTableDataResult>{\"error\":\"1\"}</UploadTableDataResult></UploadTableDataResponse></Body></Envelope>")
                : "{\"Result_Code\":100}"))
            {
                // DateTime.MinValue is passed as the first argument. The log is shown as the
                // message on failure.
                Assert.True(CloudTransfer.IssueAuditTaskInfoToMachine(DateTime.MinValue, ref log), log);
                // The rows come back ordered by ID. Task 11's end date is today, and task 12 has
                // no end date, which is stored as DBNull.
                Assert.Equal(new object[] { DateTime.Today, DBNull.Value }, Till.Query("Select AuditTasks_EndDate From T_AuditTasks Order By AuditTasks_ID").AsEnumerable().Select(r => r[0]));
                Assert.True(AuditCheckHelper.CheckAuditWarning());
                // Task 12 starts today at hour 0, so it is already due, and it becomes the current
                // task.
                Assert.Equal(12, LocalConfig.ID_AuditTask);
                // 立即处理：指令稽核，缴款与现金一致；完成后标记任务并上传稽核账单
                Assert.True(Cash("S1", 30m));
                // The counted 30 equals the cash of 30, so Audit books no replenishment.
                code = Audit("ZN9999", 30m, DateTime.Now);
                AuditCheckHelper.UpdateAuditTask(2, code);
                Assert.True(CloudTransfer.EndAccountUploadByNew(ref log), log);
                // Polls up to 100 times at 100 ms, about 10 seconds, until ID_AuditTask returns to
                // 0. The received requests are read inside the using block, before the server is
                // disposed.
                for (int i = 0; i < 100 && LocalConfig.ID_AuditTask != 0; i++) Thread.Sleep(100);
                received = cloud.Received;
            }

            // 当前任务及之前未完成的任务都上报完成，稽核账号追加在云端已有账号前
            Assert.Equal(new[] { "12", "11" }, received.Where(r => r.Http.Url.AbsolutePath.EndsWith("GetAuditTasksDetilsDetail")).Select(r => r.Http.QueryString["AuditTasksDetilsId"]));
            // Each task's account code becomes the new audit code followed by ",OLD".
            Assert.Equal(new[] { code + ",OLD", code + ",OLD" }, received.Where(r => r.Http.Url.AbsolutePath.EndsWith("SynchroAuditTasksDetils"))
                .Select(r => JsonConvert.DeserializeObject<AuditTasksDetailModel>(r.Text).CheckAccount_Code));
            // The socket log is expected to carry the task, the cashier name, 2000, 1 and the
            // audit code, joined by commas.
            Assert.Contains(received, r => r.Http.Url.AbsolutePath.EndsWith("RecordSocketLogger") && r.Text.Contains("12,张三,2000,1," + code));
            // Both tasks are expected to end with valid state 2 and the audit code as their
            // description.
            Assert.Equal(new[] { "2:" + code, "2:" + code }, Till.Query("Select AuditTasks_IsValid,AuditTasks_Desc From T_AuditTasks").AsEnumerable().Select(r => $"{r[0]:0}:{r[1]}"));
            Assert.Equal(1m, Till.Query($"Select Transfer_State From T_Endaccount_New Where Endaccount_Code = '{code}'").Rows[0][0]);
            // No task is due any more once both are closed.
            Assert.False(AuditCheckHelper.CheckAuditWarning());
        }

        /// <summary>前一日的任务即到期（负状态为顺延次数）；当日任务到开始钟点才到期</summary>
        [Theory]
        [InlineData(-1, 23, -2, true)]
        [InlineData(0, 24, 1, false)]
        public void AuditTaskIsDueByDateAndHour(int days, int hour, int state, bool due)
        {
            Till.Open("T_AuditTasks");
            // Both statics are reset so that values left by an earlier test cannot satisfy the
            // expected 0, 0.
            LocalConfig.ID_AuditTask = LocalConfig.Count_AuditNext = 0;
            // The start date is written as yyyy-MM-dd. StratTime is the column name as spelled in
            // the table.
            SyBaseHelper.ExecuteSqlTran($"Insert Into T_AuditTasks (AuditTasks_ID,AuditTasks_StartDate,StratTime,AuditTasks_IsValid) Values (7,'{DateTime.Today.AddDays(days):yyyy-MM-dd}',{hour},{state})");

            Assert.Equal(due, AuditCheckHelper.CheckAuditWarning());
            Assert.Equal(due ? new[] { 7, state } : new[] { 0, 0 }, new[] { LocalConfig.ID_AuditTask, LocalConfig.Count_AuditNext });
        }
    }
}
