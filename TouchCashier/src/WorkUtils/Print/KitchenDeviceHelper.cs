/*
 * Builds kitchen tickets and label print jobs from order data and sends them to network printers
 * over TCP. The ticket methods assemble a jagged array of pieces: cached command bytes from
 * PrinterCmdUtils, GBK-encoded text, and lines padded by GetLine. They pass that array to
 * byteMerger, and its result is the returned stream, ending with the feedPaperCutPartial command.
 * LabelPrint instead returns one command text block per label for SendLabelPrinter, while ticket
 * streams go through SendKitchenPrinter; both can repeat the data. Separately, KitchenDetection
 * runs a background thread that pings the four configured kitchen printer IPs and records the
 * reachable ones in the shared LocalConfig.KitchenList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TouchCashier.WorkUtils.Print
{
    /// <summary>
    /// 餐厅设备工具类
    /// </summary>
    class KitchenDeviceHelper
    {
        /// <summary>
        /// These command arrays are built once, when the class is first used, and every ticket
        /// built here refers to the same instances. Changing their contents would change every
        /// later ticket.
        /// </summary>
        private static readonly byte[] b_init = PrinterCmdUtils.init_printer();
        private static readonly byte[] b_nextLine = PrinterCmdUtils.nextLine(1);
        private static readonly byte[] b_next2Line = PrinterCmdUtils.nextLine(2);
        private static readonly byte[] b_center = PrinterCmdUtils.alignCenter();
        private static readonly byte[] b_left = PrinterCmdUtils.alignLeft();
        private static readonly byte[] b_breakPartial = PrinterCmdUtils.feedPaperCutPartial();

        /// <summary>
        /// 厨房打印机探测线程
        /// </summary>
        private static Thread Thread_KitchenDetection { get; set; }

        /// <summary>
        /// 厨房打印机探测线程
        /// </summary>
        public static void KitchenDetection()
        {
            // The dictionary must exist before the thread starts, because TestKitchenPrinter reads
            // its Values. A null there would throw inside its empty catch and silently record
            // nothing.
            if (LocalConfig.KitchenList == null)
            {
                // A concurrent dictionary is used because the probe thread writes to it from the
                // background.
                LocalConfig.KitchenList = new System.Collections.Concurrent.ConcurrentDictionary<Other.Enumeration.KitchenPrinter, string>();
            }
            // A new probe starts only if there is no thread yet or the previous one has finished,
            // so calls made while a probe runs do nothing. As a background thread it does not keep
            // the process alive.
            if (Thread_KitchenDetection == null || !Thread_KitchenDetection.IsAlive)
            {
                Thread_KitchenDetection = new Thread(() =>
                {
                    // The four slots are probed one after another, so a slow or failing ping
                    // delays the slots after it.
                    TestKitchenPrinter(LocalConfig.KitchenPrintIP, Other.Enumeration.KitchenPrinter.KitchenPrinter1);
                    TestKitchenPrinter(LocalConfig.KitchenPrintIP2, Other.Enumeration.KitchenPrinter.KitchenPrinter2);
                    TestKitchenPrinter(LocalConfig.KitchenPrintIP3, Other.Enumeration.KitchenPrinter.KitchenPrinter3);
                    TestKitchenPrinter(LocalConfig.KitchenPrintIP4, Other.Enumeration.KitchenPrinter.KitchenPrinter4);
                })
                { IsBackground = true };
                Thread_KitchenDetection.Start();
            }
        }

        /// <summary>
        /// 厨房打印机探测具体方法
        /// </summary>
        private static void TestKitchenPrinter(string kitchenIP, Other.Enumeration.KitchenPrinter kitchenPrinter)
        {
            try
            {
                // Blank IPs are skipped, as is an IP already recorded under any slot, so a found
                // printer is not pinged again. If two slots share one IP, only the first recorded
                // keeps it. This method only adds or updates entries; it never removes one when a
                // printer stops answering.
                if (!string.IsNullOrWhiteSpace(kitchenIP) && !LocalConfig.KitchenList.Values.Contains(kitchenIP))
                {
                    var Ping = new Ping();
                    // Pings with a 120 ms timeout. A host that cannot be resolved, or any other
                    // ping error, throws and is ignored by the empty catch.
                    var PingReply = Ping.Send(kitchenIP, 120);
                    if (PingReply.Status == IPStatus.Success)
                    {
                        // Adds the slot, or replaces the IP already stored for that slot with the
                        // newly reachable one.
                        LocalConfig.KitchenList.AddOrUpdate(kitchenPrinter, kitchenIP, (_kitchenPrinter, _kitchenIP) => kitchenIP);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Socket发送厨房打印机指令
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="times"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool SendKitchenPrinter(string ip, int port, int times, byte[] data)
        {
            try
            {
                byte[] buff;
                // With times above one, the payload is repeated back to back. For example, a
                // 300-byte ticket with times 3 becomes a 900-byte buffer sent in a single Send, so
                // the printer receives three identical copies.
                if (times == 1)
                {
                    buff = new byte[data.Length];
                    Array.Copy(data, 0, buff, 0, data.Length);
                }
                else
                {
                    buff = new byte[data.Length * times];
                    byte[][] datas = new byte[times][];
                    for (int i = 0; i < times; i++)
                    {
                        datas[i] = data;
                    }
                    Array.Copy(PrinterCmdUtils.byteMerger(datas), 0, buff, 0, PrinterCmdUtils.byteMerger(datas).Length);
                }
                // Connect here blocks with no custom timeout, unlike the 1000 ms wait in
                // SendLabelPrinter. An unreachable printer therefore holds the caller until the
                // system connect attempt fails. Any exception, including an IP string that does
                // not parse, returns false.
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ipAddress = IPAddress.Parse(ip);
                IPEndPoint endpoint = new IPEndPoint(ipAddress, port);
                socket.Connect(endpoint);
                socket.Send(buff);
                socket.Close();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends each label command block in dataList over one TCP connection, repeating each block
        /// times times. Returns false on a connect timeout or any exception.
        /// </summary>
        public static bool SendLabelPrinter(string ip, int port, int times, List<byte[]> dataList)
        {
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    IPAddress ipAddress = IPAddress.Parse(ip);
                    IPEndPoint endpoint = new IPEndPoint(ipAddress, port);
                    var result = socket.BeginConnect(endpoint, null, null);
                    // Gives the connection one second; on timeout the method returns false before
                    // any label is sent.
                    var isConnected = result.AsyncWaitHandle.WaitOne(1000);
                    if (!isConnected)
                    {
                        socket.Close();
                        return false;
                    }
                    foreach (var _data in dataList)
                    {
                        byte[] buff;
                        // Repetition is per label: with times 2 and labels A, B the stream is A A
                        // B B, not A B A B.
                        if (times == 1)
                        {
                            buff = new byte[_data.Length];
                            Array.Copy(_data, 0, buff, 0, _data.Length);
                        }
                        else
                        {
                            buff = new byte[_data.Length * times];
                            byte[][] datas = new byte[times][];
                            for (int i = 0; i < times; i++)
                            {
                                datas[i] = _data;
                            }
                            Array.Copy(PrinterCmdUtils.byteMerger(datas), 0, buff, 0, PrinterCmdUtils.byteMerger(datas).Length);
                        }
                        socket.Send(buff);
                    }
                    socket.Close();
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// 标签打印
        /// </summary>
        /// <param name="ticketCode"></param>
        /// <param name="saleDate"></param>
        /// <param name="goodsTable"></param>
        /// <param name="takeType"></param>
        /// <returns></returns>
        public static List<byte[]> LabelPrint(string ticketCode, DateTime saleDate, DataTable goodsTable, int takeType = 1000)
        {
            try
            {
                var data = new byte[0][];
                var ticketDetailsList = new List<byte[]>();
                // The total for the [n/total] counter is the sum of the count column. On an empty
                // table, or one where every count is null, Compute returns DBNull; its empty text
                // makes int.Parse throw, and the exception reaches the caller.
                int total = int.Parse(goodsTable.Compute("sum(count)", "").ToString());
                int nowCount = 0;
                for (int i = 0; i < goodsTable.Rows.Count; i++)
                {
                    // Non-blank material1 to material5 values are joined with '/' and blanks are
                    // skipped. For example, material1 "A" and material3 "B" give "A/B".
                    string materialDesc = "";
                    if (!string.IsNullOrWhiteSpace(goodsTable.Rows[i]["material1"].ToString()))
                    {
                        materialDesc += (string.IsNullOrWhiteSpace(materialDesc) ? "" : "/") + goodsTable.Rows[i]["material1"].ToString();
                    }
                    if (!string.IsNullOrWhiteSpace(goodsTable.Rows[i]["material2"].ToString()))
                    {
                        materialDesc += (string.IsNullOrWhiteSpace(materialDesc) ? "" : "/") + goodsTable.Rows[i]["material2"].ToString();
                    }
                    if (!string.IsNullOrWhiteSpace(goodsTable.Rows[i]["material3"].ToString()))
                    {
                        materialDesc += (string.IsNullOrWhiteSpace(materialDesc) ? "" : "/") + goodsTable.Rows[i]["material3"].ToString();
                    }
                    if (!string.IsNullOrWhiteSpace(goodsTable.Rows[i]["material4"].ToString()))
                    {
                        materialDesc += (string.IsNullOrWhiteSpace(materialDesc) ? "" : "/") + goodsTable.Rows[i]["material4"].ToString();
                    }
                    if (!string.IsNullOrWhiteSpace(goodsTable.Rows[i]["material5"].ToString()))
                    {
                        materialDesc += (string.IsNullOrWhiteSpace(materialDesc) ? "" : "/") + goodsTable.Rows[i]["material5"].ToString();
                    }
                    int num;
                    Int32.TryParse(goodsTable.Rows[i]["count"].ToString(), out num);
                    // A count of zero, or one that fails to parse, still prints one label. Those
                    // rows add nothing to total, so the counter can pass it: counts 2 and 0 give
                    // total 2 but labels [1/2], [2/2], [3/2].
                    if (num == 0)
                    {
                        num = 1;
                    }

                    for (int j = 0; j < num; j++)
                    {
                        nowCount++;
                        // Each label is its own block of label-printer command text (SIZE, GAP,
                        // CLS, five TEXT lines, PRINT), encoded with the system default code page.
                        // The sale time uses the fixed yyyy/MM/dd HH:mm:ss format.
                        byte[] labelData = Encoding.Default.GetBytes(("SIZE 40 mm,30 mm\r\nGAP 3 mm,0 mm\r\nCLS\r\nTEXT 15,5,\"TSS24.BF2\",0,1,2,\"流水号：" + ticketCode + "[" + nowCount.ToString() + "/" + total.ToString() + "]\"\r\nTEXT 15,65,\"TSS24.BF2\",0,1,1,\"------------------------\"\r\nTEXT 15,95,\"TSS24.BF2\",0,1,1,\"" + goodsTable.Rows[i]["commodity_name"].ToString() + "\"\r\nTEXT 15,125,\"TSS24.BF2\",0,1,1,\"" + materialDesc + "\"\r\nTEXT 15,155,\"TSS24.BF2\",0,1,1,\"" + saleDate.ToString("yyyy/MM/dd HH:mm:ss") + "\"\r\nPRINT 1,1\r\n"));
                        ticketDetailsList.Add(labelData);
                    }
                }
                // Returns one block per physical label, in row order, ready to pass to
                // SendLabelPrinter.
                return ticketDetailsList;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 商品打印(各班级微信支付宝点单）
        /// </summary>
        /// <param name="TicketCode">餐桌号</param>
        /// <param name="SaleDate">交易时间</param>
        /// <param name="goodsTable">商品明细</param>
        /// <param name="TakeType">取餐方式</param>
        public static byte[] GoodsPrint(string TicketCode, DateTime SaleDate, DataTable goodsTable, int TakeType = 1000)
        {
            try
            {
                var data = new byte[0][];
                // Each row becomes a complete ticket of its own: header, one goods line, total and
                // cut. The pieces are appended to data and merged once at the end, so a three-row
                // table yields three tickets in one stream.
                for (int i = 0; i < goodsTable.Rows.Count; i++)
                {
                    // TakeType 2000 selects 预约, and the time label then reads 取餐时间 instead of
                    // 交易时间; any other value prints 堂食.
                    var takeString = TakeType == 2000 ? "预约" : "堂食";
                    decimal goodsCount = 0;
                    // An unparsable count or price leaves 0. Count is printed with two decimals,
                    // so 2 prints as *2.00.
                    decimal.TryParse(goodsTable.Rows[i]["count"].ToString(), out goodsCount);
                    decimal goodsPrice = 0;
                    decimal.TryParse(goodsTable.Rows[i]["price"].ToString(), out goodsPrice);
                    // GetLine pads the 餐桌号 line to 20 single-byte columns and the goods line to
                    // 48. The total line shows this row's price column.
                    var data2 = new byte[][]
                    {
                        b_init,b_center,
                        Encoding.GetEncoding("gbk").GetBytes("制作单"),b_nextLine,b_left,
                        PrinterCmdUtils.boldOn(),
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine("餐桌号:"+TicketCode,takeString,20,' ')),b_nextLine,
                        b_left,
                        Encoding.GetEncoding("gbk").GetBytes(takeString=="预约"?"取餐时间:":"交易时间"),b_nextLine,
                        PrinterCmdUtils.alignRight(),
                        Encoding.GetEncoding("gbk").GetBytes(SaleDate.ToString("yyyy/MM/dd HH:mm:ss")),b_nextLine,
                        b_center,
                        PrinterCmdUtils.boldOff(),
                        PrinterCmdUtils.fontSizeSetBig(1),
                        Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_nextLine,
                        b_left,
                        Encoding.GetEncoding("gbk").GetBytes("商品名称                            数量"),b_nextLine,
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine(goodsTable.Rows[i]["commodity_name"].ToString(),"*"+goodsCount.ToString("F2"),48,' ')),b_nextLine,b_nextLine,
                        b_center,
                        PrinterCmdUtils.boldOff(),
                        PrinterCmdUtils.fontSizeSetBig(1),
                        Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_next2Line,
                        b_left,
                        PrinterCmdUtils.boldOn(),
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine("合计:",goodsPrice.ToString("F2")+"元",20,' ')),b_next2Line,
                        b_breakPartial
                    };

                    // Grows the jagged array by copying the pieces already built and appending
                    // this row's pieces after them.
                    var data3 = new byte[data.Length + data2.Length][];
                    Array.Copy(data, data3, data.Length);
                    Array.Copy(data2, 0, data3, data.Length, data2.Length);
                    data = data3;
                }
                // The merged pieces from byteMerger, in array order, form the returned print
                // stream.
                return PrinterCmdUtils.byteMerger(data);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 商品打印(各班级微信支付宝点单）
        /// </summary>
        /// <param name="TicketCode">餐桌号</param>
        /// <param name="SaleDate">交易时间</param>
        /// <param name="goodsRow">商品明细</param>
        /// <param name="TakeType">取餐方式</param>
        public static byte[] GoodsPrint(string TicketCode, DateTime SaleDate, DataRow goodsRow, int TakeType = 1000)
        {
            try
            {
                var takeString = TakeType == 2000 ? "预约" : "堂食";

                // Uses the same ticket layout as the table overload, built for one row in three
                // parts: header data1, goods block dataGoods, and footer data2 holding the total
                // and the cut.
                var data1 = new byte[][]
                {
                        b_init,b_center,
                        Encoding.GetEncoding("gbk").GetBytes("制作单"),b_nextLine,b_left,
                        PrinterCmdUtils.boldOn(),
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine("餐桌号:"+TicketCode,takeString,20,' ')),b_nextLine,
                        b_left,
                        Encoding.GetEncoding("gbk").GetBytes(takeString=="预约"?"取餐时间:":"交易时间"),b_nextLine,
                        PrinterCmdUtils.alignRight(),
                        Encoding.GetEncoding("gbk").GetBytes(SaleDate.ToString("yyyy/MM/dd HH:mm:ss")),b_nextLine,
                        b_center,
                        PrinterCmdUtils.boldOff(),
                        PrinterCmdUtils.fontSizeSetBig(1),
                        Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_nextLine,
                        b_left,
                        Encoding.GetEncoding("gbk").GetBytes("商品名称                            数量"),b_nextLine,
                };

                var goodsList = new List<string>();
                decimal goodsCount = 0;
                decimal.TryParse(goodsRow["count"].ToString(), out goodsCount);
                goodsList.Add(GetLine(goodsRow["commodity_name"].ToString(), "*" + goodsCount.ToString("F2"), 48, ' '));


                // dataGoods holds a size command followed by text/newline pairs, so n lines need
                // 2n+1 slots. Here n is 1, giving size, line and newline at indexes 0, 1 and 2.
                var dataGoods = new byte[goodsList.Count * 2 + 1][];
                dataGoods[0] = PrinterCmdUtils.fontSizeSetBig(2);
                for (int i = 0; i < goodsList.Count * 2; i += 2)
                {
                    dataGoods[i + 1] = Encoding.GetEncoding("gbk").GetBytes(goodsList[i / 2]);
                    dataGoods[i + 2] = b_nextLine;
                }

                decimal goodsPrice = 0;
                decimal.TryParse(goodsRow["price"].ToString(), out goodsPrice);
                // The footer opens with an extra newline, giving the same blank line the table
                // overload prints after its goods line.
                var data2 = new byte[][]
                {
                        b_nextLine,
                        b_center,
                        PrinterCmdUtils.boldOff(),
                        PrinterCmdUtils.fontSizeSetBig(1),
                        Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_next2Line,
                        b_left,
                        PrinterCmdUtils.boldOn(),
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine("合计:",goodsPrice.ToString("F2")+"元",20,' ')),b_next2Line,
                        b_breakPartial
                };

                // Copies header, goods and footer in that order into one array whose length is the
                // sum of the three.
                var dataList = new byte[data1.Length + data2.Length + dataGoods.Length][];
                Array.Copy(data1, dataList, data1.Length);
                Array.Copy(dataGoods, 0, dataList, data1.Length, dataGoods.Length);
                Array.Copy(data2, 0, dataList, data1.Length + dataGoods.Length, data2.Length);

                return PrinterCmdUtils.byteMerger(dataList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 合并打印
        /// </summary>
        /// <param name="TicketCode">餐桌号</param>
        public static byte[] TicketPrint(string TicketCode, string OrderAmount, DateTime SaleDate, DataTable saleDetailTable, int TakeType = 1000, bool isGoodsRowPrint = false)
        {
            try
            {
                // The summary total is the summed price column, not OrderAmount. The direct cast
                // to Decimal needs a decimal price column with at least one non-null value;
                // otherwise the cast throws and the exception is rethrown.
                var totalPrice = (Decimal)saleDetailTable.Compute("SUM(price)", "");
                var takeString = TakeType == 2000 ? "预约" : "堂食";
                // The summary is titled 制作单总单, which sets it apart from the per-row 制作单 tickets
                // that may be appended below.
                var data1 = new byte[][]
                 {
                        b_init,b_center,
                        Encoding.GetEncoding("gbk").GetBytes("制作单总单"),b_nextLine,b_left,
                        PrinterCmdUtils.boldOn(),
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine("餐桌号:"+TicketCode,takeString,20,' ')),b_nextLine,
                        b_left,
                        Encoding.GetEncoding("gbk").GetBytes(takeString=="预约"?"取餐时间:":"交易时间"),b_nextLine,
                        PrinterCmdUtils.alignRight(),
                        Encoding.GetEncoding("gbk").GetBytes(SaleDate.ToString("yyyy/MM/dd HH:mm:ss")),b_nextLine,
                        b_center,
                        PrinterCmdUtils.boldOff(),
                        PrinterCmdUtils.fontSizeSetBig(1),
                        Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_nextLine,
                        b_left,
                        Encoding.GetEncoding("gbk").GetBytes("商品名称                            数量"),b_nextLine,
                 };

                // Lists every row by PrintGoodsName with its count, padded to 48 columns; a count
                // of 1.5 prints *1.50.
                var goodsList = new List<string>();
                for (int i = 0; i < saleDetailTable.Rows.Count; i++)
                {
                    decimal goodsCount = 0;
                    decimal.TryParse(saleDetailTable.Rows[i]["count"].ToString(), out goodsCount);
                    goodsList.Add(GetLine(saleDetailTable.Rows[i]["PrintGoodsName"].ToString(), "*" + goodsCount.ToString("F2"), 48, ' '));
                }

                // For three goods lines dataGoods has 7 slots: the size command, then line/newline
                // pairs at indexes 1-2, 3-4 and 5-6.
                var dataGoods = new byte[goodsList.Count * 2 + 1][];
                dataGoods[0] = PrinterCmdUtils.fontSizeSetBig(2);
                for (int i = 0; i < goodsList.Count * 2; i += 2)
                {
                    dataGoods[i + 1] = Encoding.GetEncoding("gbk").GetBytes(goodsList[i / 2]);
                    dataGoods[i + 2] = b_nextLine;
                }

                decimal totalPrice1 = 0;
                decimal.TryParse(OrderAmount, out totalPrice1);
                var data2 = new byte[][]
                {
                        b_nextLine,b_center,
                        PrinterCmdUtils.boldOff(),
                        PrinterCmdUtils.fontSizeSetBig(1),
                        Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_next2Line,
                        b_left,
                        PrinterCmdUtils.boldOn(),
                        PrinterCmdUtils.fontSizeSetBig(2),
                        Encoding.GetEncoding("gbk").GetBytes(GetLine("合计:",totalPrice.ToString("F2")+"元",20,' ')),b_next2Line,
                        b_breakPartial
                };

                var dataList = new byte[data1.Length + data2.Length + dataGoods.Length][];
                Array.Copy(data1, dataList, data1.Length);
                Array.Copy(dataGoods, 0, dataList, data1.Length, dataGoods.Length);
                Array.Copy(data2, 0, dataList, data1.Length + dataGoods.Length, data2.Length);

                //允许区分明细打印，并且商品不止一个才会区分明细商品打印
                if (isGoodsRowPrint && saleDetailTable.Rows.Count > 1)
                {
                    // With isGoodsRowPrint set and two or more rows, a single-item ticket with its
                    // own cut is appended after the summary for each row. Three rows produce the
                    // summary plus three tickets, four cuts in all. A one-row order prints only
                    // the summary.
                    for (int i = 0; i < saleDetailTable.Rows.Count; i++)
                    {
                        decimal PrintGoodsCount = 0;
                        decimal.TryParse(saleDetailTable.Rows[i]["count"].ToString(), out PrintGoodsCount);
                        decimal rowTotalPrice = totalPrice1;
                        // Each per-row ticket's total is that row's price column; an unparsable
                        // price prints 0.00.
                        decimal.TryParse(saleDetailTable.Rows[i]["price"].ToString(), out rowTotalPrice);

                        // The per-row layout matches the GoodsPrint tickets, except that the name
                        // comes from PrintGoodsName.
                        var dataRows = new byte[][]
                        {
                            b_init,b_center,
                            Encoding.GetEncoding("gbk").GetBytes("制作单"),b_nextLine,b_left,
                            PrinterCmdUtils.boldOn(),
                            PrinterCmdUtils.fontSizeSetBig(2),
                            Encoding.GetEncoding("gbk").GetBytes(GetLine("餐桌号:"+TicketCode,takeString,20,' ')),b_nextLine,
                            b_left,
                            Encoding.GetEncoding("gbk").GetBytes(takeString=="预约"?"取餐时间:":"交易时间"),b_nextLine,
                            PrinterCmdUtils.alignRight(),
                            Encoding.GetEncoding("gbk").GetBytes(SaleDate.ToString("yyyy/MM/dd HH:mm:ss")),b_nextLine,
                            b_center,
                            PrinterCmdUtils.boldOff(),
                            PrinterCmdUtils.fontSizeSetBig(1),
                            Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_nextLine,
                            b_left,
                            Encoding.GetEncoding("gbk").GetBytes("商品名称                            数量"),b_nextLine,
                            PrinterCmdUtils.fontSizeSetBig(2),
                            Encoding.GetEncoding("gbk").GetBytes(GetLine(saleDetailTable.Rows[i]["PrintGoodsName"].ToString(), "*" + PrintGoodsCount.ToString("F2"), 48, ' ')),b_nextLine,
                            b_nextLine,
                            b_center,
                            PrinterCmdUtils.boldOff(),
                            PrinterCmdUtils.fontSizeSetBig(1),
                            Encoding.GetEncoding("gbk").GetBytes("----------------------------------------"),b_next2Line,
                            b_left,
                            PrinterCmdUtils.boldOn(),
                            PrinterCmdUtils.fontSizeSetBig(2),
                            Encoding.GetEncoding("gbk").GetBytes(GetLine("合计:",rowTotalPrice.ToString("F2")+"元",20,' ')),b_next2Line,
                            b_breakPartial
                        };

                        // Each iteration copies into a new, larger array, keeping the summary
                        // first and the row tickets in table order.
                        var dataList1 = new byte[dataList.Length + dataRows.Length][];
                        Array.Copy(dataList, dataList1, dataList.Length);
                        Array.Copy(dataRows, 0, dataList1, dataList.Length, dataRows.Length);
                        dataList = dataList1;
                    }
                }

                return PrinterCmdUtils.byteMerger(dataList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 订单打印(后台下单后）
        /// </summary>
        public static byte[] OrderPrint(DataRow saleBillRow, DataTable saleDetailTable)
        {
            try
            {
                // Bill values are read from the row by column name. TAKE_TYPE 2000 prints 预约 and
                // anything else prints 堂食.
                var TakeType = saleBillRow["TAKE_TYPE"].ToString() == "2000" ? "预约" : "堂食";
                DateTime reservationDate;
                // An empty or unparsable RESERVATION_DATE leaves DateTime.MinValue, which is never
                // later than now, so the ticket prints 现在取餐. Only a future time prints the date,
                // in the current culture's default format.
                DateTime.TryParse(saleBillRow["RESERVATION_DATE"].ToString(), out reservationDate);
                // Unlike the other tickets, this header also shows pack type (PACK_TYPE 2000
                // prints 打包, anything else 堂食), ORDER_DATE as stored, and the contact with the
                // phone in brackets. The remark prints with each <br/> turned into a newline.
                var data1 = new byte[][]
                {
                    b_init,
                    PrinterCmdUtils.fontSizeSetHeight(2),
                    b_center,Encoding.GetEncoding("gbk").GetBytes("制作单"),b_nextLine,
                    b_left,
                    PrinterCmdUtils.boldOn(),
                    PrinterCmdUtils.fontSizeSetBig(2),
                    Encoding.GetEncoding("gbk").GetBytes(GetLine("餐桌号:"+saleBillRow["TABLE_NUMBER"].ToString(),TakeType,20,' ')),b_nextLine,
                    b_left,
                    Encoding.GetEncoding("gbk").GetBytes("取餐方式:"),b_nextLine,
                    PrinterCmdUtils.alignRight(),
                    Encoding.GetEncoding("gbk").GetBytes(saleBillRow["PACK_TYPE"].ToString() == "2000" ? "打包" : "堂食"),b_nextLine,
                    b_left,
                    Encoding.GetEncoding("gbk").GetBytes("取餐时间:"),b_nextLine,
                    PrinterCmdUtils.alignRight(),
                    Encoding.GetEncoding("gbk").GetBytes(reservationDate<=DateTime.Now ? "现在取餐" : reservationDate.ToString()),b_nextLine,
                    b_left,
                    Encoding.GetEncoding("gbk").GetBytes("下单时间:"),b_nextLine,
                    PrinterCmdUtils.alignRight(),
                    Encoding.GetEncoding("gbk").GetBytes(saleBillRow["ORDER_DATE"].ToString()),b_nextLine,
                    b_left,
                    Encoding.GetEncoding("gbk").GetBytes("联系人:"),b_nextLine,
                    PrinterCmdUtils.alignRight(),
                    Encoding.GetEncoding("gbk").GetBytes(saleBillRow["ORDER_PERSON"].ToString()+"["+ saleBillRow["ORDER_PERSONTEL"].ToString()+"]"),b_nextLine,
                    PrinterCmdUtils.alignLeft(),
                    PrinterCmdUtils.fontSizeSetBig(1),
                    PrinterCmdUtils.fontSizeSetHeight(2),
                    Encoding.GetEncoding("gbk").GetBytes("备注："+saleBillRow["SALEBILL_DESC"].ToString().Replace("<br/>","\n")),b_next2Line,
                    b_center,
                    PrinterCmdUtils.boldOff(),
                    PrinterCmdUtils.fontSizeSetBig(1),
                    Encoding.GetEncoding("gbk").GetBytes("-----------------------------------------------"),b_nextLine,
                    b_left,
                    PrinterCmdUtils.fontSizeSetHeight(2),
                    Encoding.GetEncoding("gbk").GetBytes("商品名称                            数量"),b_nextLine,
                };

                // Goods lines use COMMODITY_NAME and ORDER_COUNT from the detail rows, padded and
                // formatted like the other tickets.
                var goodsList = new List<string>();
                for (int i = 0; i < saleDetailTable.Rows.Count; i++)
                {
                    decimal goodsCount = 0;
                    decimal.TryParse(saleDetailTable.Rows[i]["ORDER_COUNT"].ToString(), out goodsCount);
                    goodsList.Add(GetLine(saleDetailTable.Rows[i]["COMMODITY_NAME"].ToString(), "*" + goodsCount.ToString("F2"), 48, ' '));
                }

                // Same size-plus-pairs block as TicketPrint: n detail rows fill 2n+1 slots.
                var dataGoods = new byte[goodsList.Count * 2 + 1][];
                dataGoods[0] = PrinterCmdUtils.fontSizeSetBig(2);
                for (int i = 0; i < goodsList.Count * 2; i += 2)
                {
                    dataGoods[i + 1] = Encoding.GetEncoding("gbk").GetBytes(goodsList[i / 2]);
                    dataGoods[i + 2] = b_nextLine;
                }

                decimal totalPrice = 0;
                // The total comes from the bill's ORDER_AMOUNT, and an unparsable value prints
                // 0.00. The footer ends with the 网络订单 mark before the cut.
                decimal.TryParse(saleBillRow["ORDER_AMOUNT"].ToString(), out totalPrice);
                var data2 = new byte[][]
                {
                    b_nextLine,b_center,
                    PrinterCmdUtils.boldOff(),
                    PrinterCmdUtils.fontSizeSetBig(1),
                    b_nextLine,b_center,
                    Encoding.GetEncoding("gbk").GetBytes("-----------------------------------------------"),b_next2Line,
                    b_left,
                    PrinterCmdUtils.boldOn(),
                    PrinterCmdUtils.fontSizeSetBig(2),
                    Encoding.GetEncoding("gbk").GetBytes(GetLine("合计:",totalPrice.ToString("F2")+"元",20,' ')),b_next2Line,
                    PrinterCmdUtils.boldOff(),
                    PrinterCmdUtils.fontSizeSetBig(1),
                    b_center,
                    PrinterCmdUtils.fontSizeSetHeight(2),
                    Encoding.GetEncoding("gbk").GetBytes("网络订单"),
                    b_next2Line,
                    b_breakPartial
                };

                // Header, goods and footer are joined in that order before merging.
                var dataList = new byte[data1.Length + data2.Length + dataGoods.Length][];
                Array.Copy(data1, dataList, data1.Length);
                Array.Copy(dataGoods, 0, dataList, data1.Length, dataGoods.Length);
                Array.Copy(data2, 0, dataList, data1.Length + dataGoods.Length, data2.Length);

                return PrinterCmdUtils.byteMerger(dataList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 让两个字符串之间隔开
        /// </summary>
        /// <param name="chars1">字符串1</param>
        /// <param name="chars2">字符串2</param>
        /// <param name="length">间隔后的总长度</param>
        /// <param name="paddingChar">间隔符（固定以空格填充）</param>
        /// <returns></returns>
        public static string GetLine(string chars1, string chars2, int length, char paddingChar = '\0')
        {
            // Works out the padded width of chars2 so the whole line spans length display columns,
            // counting wide characters as two. For GetLine("合计:", "12.50元", 20): the widths are 5
            // and 7, chars2.Length is 6, and len = 20-5-7+6 = 14. That puts 8 spaces before
            // chars2, for 5+8+7 = 20 columns.
            int len = length - GetSingleLength(chars1) - GetSingleLength(chars2) + chars2.Length;

            // When the two strings already fill length, len is at most chars2.Length and no spaces
            // are added. A negative len makes PadLeft throw ArgumentOutOfRangeException.
            string ticketLine = chars1 + chars2.PadLeft(len, ' ');

            return ticketLine;
        }

        /// <summary>
        /// 计算单字节长度的个数（宽字符按两个字符长度算）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static int GetSingleLength(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }
            // Each character outside 0x00-0xFF is replaced by two characters, so "餐桌号:12" measures
            // 3×2 + 3 = 9. Null or empty input measures 0.
            return Regex.Replace(input, @"[^\x00-\xff]", "aa").Length;
        }
    }
}
