// Stand-in for SQL Anywhere's ADO.NET provider (iAnywhere.Data.SQLAnywhere), only the members SyBaseHelper calls.
// It hands every statement on to PostgreSQL through System.Data.Odbc (unixODBC + psqlodbc "PostgreSQL Unicode").
// Target: the connection string itself when it already is an ODBC "Driver=..." string, else the environment
// variable SA_ODBC_CONNECTION. compat.sql beside this file gives PostgreSQL the SQL Anywhere functions, operators
// and catalog views; here the few constructs no database object can take are rewritten, and result columns are
// named as SQL Anywhere names them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace iAnywhere.Data.SQLAnywhere
{
    public sealed class SAConnection : IDisposable
    {
        internal readonly OdbcConnection Odbc;

        public SAConnection(string connectionString)
        {
            Odbc = new OdbcConnection(connectionString.TrimStart().StartsWith("Driver=", StringComparison.OrdinalIgnoreCase)
                ? connectionString
                : Environment.GetEnvironmentVariable("SA_ODBC_CONNECTION")
                  ?? throw new InvalidOperationException("SA_ODBC_CONNECTION is not set"));
        }

        public void Open() => Odbc.Open();

        public SATransaction BeginTransaction() => new SATransaction(Odbc.BeginTransaction());

        public void Dispose() => Odbc.Dispose();
    }

    public sealed class SATransaction
    {
        internal readonly OdbcTransaction Odbc;

        internal SATransaction(OdbcTransaction odbc) => Odbc = odbc;

        public void Commit() => Odbc.Commit();

        public void Rollback() => Odbc.Rollback();
    }

    public sealed class SACommand
    {
        internal readonly OdbcCommand Odbc;

        // Outside string literals: Convert(DateTime|Int|Decimal(p,s), x), DateAdd(part, n, t),
        // " ASC)" (PRIMARY KEY (c ASC)) and CHAR(n), which PostgreSQL blank-pads where SQL Anywhere does not.
        private static readonly Regex Dialect = new Regex(@"'(?:[^']|'')*'|\bConvert\s*\(\s*(?:(?<dt>DateTime)|(?<int>Int(?:eger)?)" +
            @"|Decimal\s*\(\s*(?<p>\d+)\s*,\s*(?<s>\d+)\s*\))\s*,|\bDateAdd\s*\(\s*(?<part>\w+)\s*,|(?<asc>\s+ASC(?=\s*\)))|(?<chr>\bCHAR\s*\()",
            RegexOptions.IgnoreCase);

        public SACommand(string commandText, SAConnection connection, SATransaction transaction = null)
        {
            Odbc = new OdbcCommand(Dialect.Replace(commandText, m =>
                m.Groups["dt"].Success ? "datetime(" :
                m.Groups["int"].Success ? "sa_convert_int(" :
                m.Groups["p"].Success ? $"sa_convert_decimal({m.Groups["p"]},{m.Groups["s"]}," :
                m.Groups["part"].Success ? $"sa_dateadd('{m.Groups["part"]}'," :
                m.Groups["asc"].Success ? "" :
                m.Groups["chr"].Success ? "VARCHAR(" : m.Value), connection.Odbc, transaction?.Odbc);
        }

        public SAParameterCollection Parameters => new SAParameterCollection(Odbc.Parameters);

        public int ExecuteNonQuery() => Odbc.ExecuteNonQuery();
    }

    // Values of the "?" markers, bound by position.
    public sealed class SAParameterCollection
    {
        private readonly OdbcParameterCollection odbc;

        internal SAParameterCollection(OdbcParameterCollection odbc) => this.odbc = odbc;

        public void AddWithValue(string parameterName, object value) => odbc.AddWithValue(parameterName, value);
    }

    public sealed class SADataAdapter
    {
        private readonly string selectText;
        public SACommand SelectCommand { get; }

        private static readonly Regex Literal = new Regex(@"'(?:[^']|'')*'");
        private static readonly Regex Select = new Regex(@"\bSELECT\s+(?:DISTINCT\s+)?", RegexOptions.IgnoreCase);
        private static readonly Regex From = new Regex(@"\G(?<![\w.])FROM\b", RegexOptions.IgnoreCase);
        private static readonly Regex LastName = new Regex(@"(\w+)\s*$");

        public SADataAdapter(string selectCommandText, SAConnection selectConnection)
        {
            selectText = selectCommandText;
            SelectCommand = new SACommand(selectCommandText, selectConnection);
        }

        // PostgreSQL lower-cases result column names; SQL Anywhere keeps the spelling of the select list
        // (alias, or the name after the last "."). Columns not named there (SELECT *) become upper case.
        public int Fill(DataSet dataSet)
        {
            int rows = new OdbcDataAdapter(SelectCommand.Odbc).Fill(dataSet);
            Dictionary<string, string> names = SelectListNames(selectText);
            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    column.ColumnName = names.TryGetValue(column.ColumnName, out string name) ? name : column.ColumnName.ToUpperInvariant();
                }
            }
            return rows;
        }

        private static Dictionary<string, string> SelectListNames(string sql)
        {
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string text = Literal.Replace(sql, m => new string(' ', m.Length));
            Match select = Select.Match(text);
            if (!select.Success)
            {
                return names;
            }
            int depth = 0, start = select.Index + select.Length;
            for (int i = start; i <= text.Length; i++)
            {
                bool end = i == text.Length || (depth == 0 && From.IsMatch(text, i));
                if (!end && text[i] == '(') depth++;
                else if (!end && text[i] == ')' && --depth < 0) end = true;
                if (end || (depth == 0 && text[i] == ','))
                {
                    Match name = LastName.Match(text.Substring(start, i - start));
                    if (name.Success) names[name.Groups[1].Value] = name.Groups[1].Value;
                    start = i + 1;
                }
                if (end) break;
            }
            return names;
        }
    }
}
