/*
 * Exercises cashier login and its refusals against the local test database. Till resets the
 * tables, fixes the machine identity and writes an expiry date relative to today, and then seeds
 * cashiers 1001 and 1002 and shop 101. The tests call the CheckLogin and Login steps in
 * MainWindow's order and inspect the period and shift rows they create, using Count for row
 * totals. Each step returns an empty string on success and a message on refusal.
 */
using System;
using System.Collections.Generic;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.PublicStore;
using Xunit;

namespace TouchCashier.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// 本机348888/101/01；收银员1001（密码123，有销售权限）、1002（密码456，无销售权限）
        /// </summary>
        static void Till(int expiryDays, int shopValid = 1)
        {
            TestDatabase.Clear("T_Configuration", "T_SellWorker", "T_ShopMessage", "T_Endaccount_New", "T_Personsell_New");
            LocalConfig.Code_ServerPart = "348888";
            LocalConfig.Code_Shop = "101";
            LocalConfig.Code_Machine = "01";
            LocalConfig.Cloud_ApiServerUri = "";
            LocalConfig.UpdateLocalConfig("expirydate", DateTime.Today.AddDays(expiryDays).ToString("yyyy-MM-dd"));
            SyBaseHelper.ExecuteSqlTran(new List<string>
            {
                "INSERT INTO T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,SellWorkerName,ProwerRight,Valid,SellWorkerPassword) VALUES (1,'348888','1001','张三','1111',1,'123')",
                "INSERT INTO T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,SellWorkerName,ProwerRight,Valid,SellWorkerPassword) VALUES (2,'348888','1002','李四','0111',1,'456')",
                "INSERT INTO T_ShopMessage (ShopMessage_ID,ServerpartShop_ID,ServerpartCode,ShopCode,ShopName,Valid) VALUES (1,11,'348888','101','便利店'," + shopValid + ")"
            });
        }

        static int Count(string table)
        {
            // Returns the row count of the table.
            return Convert.ToInt32(SyBaseHelper.QueryOdbc("SELECT COUNT(*) FROM " + table).Tables[0].Rows[0][0]);
        }

        [Fact]
        public void CashierLogsInAndOpensPeriodAndShift()
        {
            Till(60);
            // 按MainWindow登录顺序
            Assert.Equal("", CheckLogin.CheckLocalTime());
            Assert.Equal("", Login.PersonLogin("1001", "123"));
            Assert.Equal("1001", LocalConfig.Code_SellWorker);
            Assert.Equal("", CheckLogin.CkeckOutEndaccount());
            // Passes because no other cashier has an open shift yet.
            Assert.Equal("", CheckLogin.CheckPersonsell("1001", out _));
            // The 100 passed in is stored as the new period's PettyCash, as the check below
            // confirms.
            Assert.Equal("", Login.SystemLogin("1001", 100));

            // An open period is one with no EndDate and Endaccount_Type 1.
            var period = SyBaseHelper.QueryOdbc("SELECT Endaccount_Code,PettyCash FROM T_Endaccount_New WHERE EndDate IS NULL AND Endaccount_Type = 1").Tables[0];
            Assert.Equal(LocalConfig.Code_EndAccount, period.Rows[0]["Endaccount_Code"].ToString());
            Assert.Equal(100m, Convert.ToDecimal(period.Rows[0]["PettyCash"]));
            var shift = SyBaseHelper.QueryOdbc("SELECT Endaccount_Code,SellWorker_Code FROM T_Personsell_New WHERE EndDate IS NULL").Tables[0];
            Assert.Equal(LocalConfig.Code_EndAccount, shift.Rows[0]["Endaccount_Code"].ToString().Trim());
            Assert.Equal("1001", shift.Rows[0]["SellWorker_Code"].ToString().Trim());

            // 再次登录沿用已开账期和班次
            Assert.Equal("", Login.SystemLogin("1001", 0));
            // A second SystemLogin leaves exactly one period and one shift.
            Assert.Equal(1, Count("T_Endaccount_New"));
            Assert.Equal(1, Count("T_Personsell_New"));

            // 1001未交班，其他收银员不能登录
            Assert.NotEqual("", CheckLogin.CheckPersonsell("1002", out string onShift));
            Assert.Equal("1001", onShift);
        }

        /// <summary>
        /// 1001 gives the wrong password; 1002 gives the right one, but its ProwerRight is '0111'
        /// instead of '1111', and the message shows it has no sale right.
        /// </summary>
        [Theory]
        [InlineData("1001", "999", "账号或密码错误，请核对后重新输入！")]
        [InlineData("1002", "456", "你没有销售权限！！")]
        public void PersonLoginRefuses(string worker, string password, string message)
        {
            Till(60);
            Assert.Equal(message, Login.PersonLogin(worker, password));
        }

        [Theory]
        [InlineData(-1, 1, "您购买的设备软件版本已到期,请及时续费！")]
        [InlineData(60, 0, "该门店已停业,请联系管理员。")]
        public void SystemLoginRefusesAndOpensNoPeriod(int expiryDays, int shopValid, string message)
        {
            Till(expiryDays, shopValid);
            Assert.Equal(message, Login.SystemLogin("1001", 0));
            // After a refusal, no period row exists.
            Assert.Equal(0, Count("T_Endaccount_New"));
        }

        [Theory]
        [InlineData(2, false, true)]    // 账期起始时间在未来：本机时间被回拨
        [InlineData(-72, true, false)]  // 账期已开3天未结账
        public void OpenPeriodTimeChecks(int startHours, bool clockOk, bool dayEndOk)
        {
            Till(60);
            // Inserts an open period that started startHours from now: +2 means it starts in the
            // future, and -72 means three days ago.
            SyBaseHelper.ExecuteSqlTran(string.Format("INSERT INTO T_Endaccount_New (Endaccount_ID,ServerpartCode,ShopCode,MachineCode,StartDate,Endaccount_Code,Endaccount_Type) VALUES (1,'348888','101','01','{0:yyyy-MM-dd HH:mm:ss}','1',1)",
                DateTime.Now.AddHours(startHours)));
            Assert.Equal(clockOk, CheckLogin.CheckLocalTime() == "");
            Assert.Equal(dayEndOk, CheckLogin.CkeckOutEndaccount() == "");
        }
    }
}
