/*
 * Builds one held-order list item from a data row, showing SellData_Date to the second and
 * FactAmount with two decimals; either column holding DBNull makes Convert throw.
 */
using System;
using System.Data;
using System.Windows.Controls;

namespace TouchCashier
{
    /// <summary>
    /// 挂单列表项（取单窗口）
    /// </summary>
    public partial class UserTypeColums : UserControl
    {
        /// <summary>
        /// txt_time 保存挂单时间，取单窗口按它读取挂单明细
        /// </summary>
        public UserTypeColums(DataRow dataRow)
        {
            InitializeComponent();
            txt_time.Text = Convert.ToDateTime(dataRow["SellData_Date"]).ToString("yyyy/MM/dd HH:mm:ss");
            txt_amount.Text = "挂单金额：" + Convert.ToDecimal(dataRow["FactAmount"]).ToString("F2") + "元";
        }
    }
}
