using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using iAnywhere.Data.SQLAnywhere;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 本地SQL Anywhere数据库(hydb)访问帮助类，每次调用使用独立的连接
    /// </summary>
    public static class SyBaseHelper
    {
        /// <summary>
        /// SQL值类型
        /// </summary>
        public enum CheckType { String, Decimal, DateTime }

        /// <summary>
        /// 连接字符串：取配置项ConnectionString，{HostName}替换为本机主机名(dbsrv12 的 -n 写在库文件之后，即库名；服务取首个库名)
        /// </summary>
        private static readonly string ConnectionString =
            (ConfigurationManager.AppSettings["ConnectionString"] ?? "ENG={HostName};DBN={HostName};UID=dba;PWD=sql")
            .Replace("{HostName}", System.Net.Dns.GetHostName());

        /// <summary>
        /// 测试数据库能否连接，失败返回false
        /// </summary>
        public static bool TestConnect()
        {
            try
            {
                using (var conn = new SAConnection(ConnectionString))
                {
                    conn.Open();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 执行SQL并返回结果集；非查询语句返回不含表的DataSet。parameters依次对应SQL中的?
        /// </summary>
        public static DataSet QueryOdbc(string sql, params object[] parameters)
        {
            using (var conn = new SAConnection(ConnectionString))
            {
                var dataSet = new DataSet();
                var adapter = new SADataAdapter(sql, conn);
                AddParameters(adapter.SelectCommand, parameters);
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        /// <summary>
        /// 执行单条SQL，返回影响的行数（空语句不执行，返回0）。parameters依次对应SQL中的?
        /// </summary>
        public static int ExecuteSqlTran(string sql, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(sql)) return 0;
            using (var conn = new SAConnection(ConnectionString))
            {
                conn.Open();
                return AddParameters(new SACommand(sql, conn), parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在同一事务中执行多条SQL：全部成功则提交，任一失败则回滚并抛出异常
        /// </summary>
        public static int ExecuteSqlTran(List<string> sqlList) => ExecuteTran(sqlList.Select(sql => (sql, new object[0])));

        /// <summary>
        /// 在同一事务中按每组参数执行一次SQL：全部成功则提交，任一失败则回滚并抛出异常
        /// </summary>
        public static int ExecuteSqlTran(string sql, List<object[]> parameterList) => ExecuteTran(parameterList.Select(parameters => (sql, parameters)));

        private static int ExecuteTran(IEnumerable<(string sql, object[] parameters)> commands)
        {
            using (var conn = new SAConnection(ConnectionString))
            {
                conn.Open();
                SATransaction tran = conn.BeginTransaction();
                try
                {
                    int rows = 0;
                    foreach (var (sql, parameters) in commands)
                    {
                        rows += AddParameters(new SACommand(sql, conn, tran), parameters).ExecuteNonQuery();
                    }
                    tran.Commit();
                    return rows;
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 依次添加SQL中?的参数：null与空白字符串按NULL传入（同DataValueCheck）
        /// </summary>
        private static SACommand AddParameters(SACommand command, object[] parameters)
        {
            foreach (object value in parameters)
            {
                command.Parameters.AddWithValue("", value == null || value is string text && string.IsNullOrWhiteSpace(text) ? DBNull.Value : value);
            }
            return command;
        }

        /// <summary>
        /// 把值转为可直接拼入SQL的常量：字符串加引号，数值校验后原样，日期转为'yyyy-MM-dd HH:mm:ss'；空值或无效值返回NULL
        /// </summary>
        public static string DataValueCheck(string value, CheckType checkType)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "NULL";
            }
            switch (checkType)
            {
                case CheckType.Decimal:
                    return decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal number) ||
                        decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number)
                        ? number.ToString(CultureInfo.InvariantCulture) : "NULL";
                case CheckType.DateTime:
                    return DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date) ||
                        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                        ? "'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : "NULL";
                default:
                    return "'" + value.Replace("'", "''") + "'";
            }
        }
    }
}
