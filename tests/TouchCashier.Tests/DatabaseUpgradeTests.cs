/*
 * Checks that the POS database upgrade recreates a dropped table and a dropped column and reports
 * each in the log it fills. It then checks that a second run on the upgraded schema reports zero
 * new tables, no added columns and no failures.
 */
using System.Collections.Generic;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;
using Xunit;

namespace TouchCashier.Tests
{
    public class DatabaseUpgradeTests
    {
        [Fact]
        public void UpgradeRestoresMissingTableAndColumnThenChangesNothing()
        {
            TestDatabase.Ready();
            // Removes exactly one table and one column, so the first upgrade has precisely these
            // two things to restore.
            SyBaseHelper.ExecuteSqlTran(new List<string> { "DROP TABLE DBA.T_YsAbnormality", "ALTER TABLE DBA.T_Endaccount_New DROP PettyCash" });
            string log = "";
            DataBaseUpdate.PosDataBaseUpdate(ref log);
            Assert.Contains("表【T_YsAbnormality】创建成功", log);
            Assert.Contains("新创建1张表", log);
            Assert.Contains("新增表字段【PettyCash】成功", log);
            Assert.DoesNotContain("失败", log);

            // 第二次升级：表和字段都已存在，不再改动
            log = "";
            DataBaseUpdate.PosDataBaseUpdate(ref log);
            Assert.Contains("新创建0张表", log);
            Assert.DoesNotContain("新增表字段", log);
            Assert.DoesNotContain("失败", log);
        }
    }
}
