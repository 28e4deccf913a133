/*
 * Prepares the PostgreSQL test database. Ready sets the calling thread's culture to zh-CN on every
 * call, and it runs the program's DataBaseUpdate schema update at most once per process. Clear
 * calls Ready first, then deletes every row of the named tables in a single transaction.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TouchCashier.Tests
{
    /// <summary>
    /// 测试用本地库：.ci/postgres.sh 启动的 PostgreSQL（SA_ODBC_CONNECTION），表由程序自己的 DataBaseUpdate 建立
    /// </summary>
    static class TestDatabase
    {
        /// <summary>
        /// Process-wide flag that keeps the schema update to the first Ready call.
        /// </summary>
        static bool ready;

        /// <summary>
        /// 建表（只做一次），并把线程区域设为程序运行时的中文环境
        /// </summary>
        public static void Ready()
        {
            // Culture belongs to the thread, so it is set on every call rather than only with the
            // first schema update.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("zh-CN");
            if (!ready)
            {
                string log = "";
                // The log text filled in by the update is not checked here.
                DataBaseUpdate.PosDataBaseUpdate(ref log);
                ready = true;
            }
        }

        /// <summary>
        /// 清空表
        /// </summary>
        public static void Clear(params string[] tables)
        {
            Ready();
            var sqls = new List<string>();
            foreach (string table in tables)
            {
                // Table names go straight into the SQL, so only literal table names from tests
                // belong here.
                sqls.Add("DELETE FROM " + table);
            }
            // All the deletes run as one transaction, so a failure leaves every listed table as it
            // was.
            SyBaseHelper.ExecuteSqlTran(sqls);
        }
    }
}
