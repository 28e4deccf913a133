using System;
using System.Data;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// DataTable扩展
    /// </summary>
    public static class DataTableHelper
    {
        /// <summary>
        /// 数值列（整数、浮点、decimal）统一转为decimal列，空值转为0；其余列原样复制
        /// </summary>
        public static DataTable ConvertTableDataType(this DataTable table)
        {
            DataTable result = table.Clone();
            foreach (DataColumn column in result.Columns)
            {
                TypeCode typeCode = Type.GetTypeCode(column.DataType);
                if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal) column.DataType = typeof(decimal);
            }
            foreach (DataRow row in table.Rows)
            {
                DataRow newRow = result.NewRow();
                foreach (DataColumn column in result.Columns)
                {
                    object value = row[column.Ordinal];
                    newRow[column.Ordinal] = column.DataType == typeof(decimal) ? (value == DBNull.Value ? 0m : Convert.ToDecimal(value)) : value;
                }
                result.Rows.Add(newRow);
            }
            return result;
        }
    }
}
