/*
 * Shows one receipt in a list: the constructor keeps the given row in _DataRow and displays its
 * Ticket_Code and its SellMaster_Date formatted as yyyy/MM/dd HH:mm:ss.
 */
using System;
using System.Data;
using System.Windows.Controls;

namespace TouchCashier
{
    /// <summary>
    /// 小票列表项（小票重打印窗口）
    /// </summary>
    public partial class CommodityTicketColums : UserControl
    {
        /// <summary>
        /// 小票的流水行（Ticket_Code、SellMaster_Code、SellMaster_Date 等）
        /// </summary>
        public DataRow _DataRow { get; }

        public CommodityTicketColums(DataRow dataRow)
        {
            InitializeComponent();
            _DataRow = dataRow;
            txt_ticket.Text = "小票号：" + dataRow["Ticket_Code"];
            txt_time.Text = Convert.ToDateTime(dataRow["SellMaster_Date"]).ToString("yyyy/MM/dd HH:mm:ss");
        }
    }
}
