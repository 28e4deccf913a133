using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.ReportFrom;
using Xunit;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 外设：厨房打印机（127.0.0.1:9100 上的测试监听）、电子秤串口数据、销售小票文字（经 NVR 叠加口收取）
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Expected printer text is encoded with GBK so it can be matched byte for byte against the
        /// captured data.
        /// </summary>
        static readonly Encoding Gbk = Encoding.GetEncoding("gbk");

        /// <summary>在 127.0.0.1 上监听（port 为 0 时取空闲端口），send 以端口发送后返回收到的全部字节</summary>
        static byte[] Receive(int port, Action<int> send)
        {
            // The listener starts before send runs, so the client always finds an open port; with
            // port 0 the system picks a free one.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                // CopyTo reads until the client closes the connection, so the result holds the
                // whole transmission.
                Task<byte[]> received = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var data = new MemoryStream())
                    {
                        client.GetStream().CopyTo(data);
                        return data.ToArray();
                    }
                });
                // The listener's actual port is passed to send, which matters when 0 was
                // requested.
                send(((IPEndPoint)listener.LocalEndpoint).Port);
                // The test fails after 10 seconds instead of hanging if no connection arrives or
                // the connection never closes.
                Assert.True(received.Wait(10000));
                return received.Result;
            }
            finally { listener.Stop(); }
        }

        /// <summary>
        /// Counts occurrences of part, overlapping ones included; for example, data {1,1,1} with
        /// part {1,1} gives 2.
        /// </summary>
        static int Count(byte[] data, byte[] part)
        {
            int n = 0;
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                if (data.Skip(i).Take(part.Length).SequenceEqual(part)) n++;
            }
            return n;
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 3)]
        public void KitchenTicketForSaleReachesPrinter(bool rowPrint, int tickets)
        {
            LocalConfig.KitchenPrintIP = "127.0.0.1";
            LocalConfig.IsKitchenPrintRow = rowPrint;
            byte[] bytes = Receive(9100, port =>
            {
                DataTable sale = Till.Goods(("1001", 2, 5), ("1002", 1, 5.5m));
                // Copies each goods name into PrintGoodsName, which is the column the kitchen
                // ticket prints.
                foreach (DataRow row in sale.Rows) row["PrintGoodsName"] = row["commodity_name"];
                // The sale totals 2 × 5 + 1 × 5.5 = 15.50, matching the amount passed in.
                byte[] ticket = KitchenDeviceHelper.TicketPrint("S001", "15.50", DateTime.Now, sale, 1000, LocalConfig.IsKitchenPrintRow);
                Assert.True(KitchenDeviceHelper.SendKitchenPrinter(LocalConfig.KitchenPrintIP, port, 1, ticket));
            });
            // The four-byte sequence appears once on a plain ticket and three times in row mode,
            // one more than the two goods rows.
            Assert.Equal(tickets, Count(bytes, new byte[] { 0x1D, 0x56, 0x42, 0 }));
            Assert.Equal(1, Count(bytes, Gbk.GetBytes("制作单总单")));
            // The line for goods 1001 appears once on the total ticket, and once more on its own
            // ticket when printing by row.
            Assert.Equal(rowPrint ? 2 : 1, Count(bytes, Gbk.GetBytes(KitchenDeviceHelper.GetLine("商品1001", "*2.00", 48))));
            Assert.Equal(1, Count(bytes, Gbk.GetBytes(KitchenDeviceHelper.GetLine("合计:", "15.50元", 20))));
        }

        [Fact]
        public void OfflineKitchenPrinterFailsWithoutHanging()
        {
            var started = DateTime.Now;
            Assert.False(KitchenDeviceHelper.SendKitchenPrinter("127.0.0.1", 9100, 1, new byte[] { 0x1B, 0x40 }));
            Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void KitchenDetectionListsEachReachableAddressOnce()
        {
            // KitchenList is cleared so detection rebuilds it; IP and IP2 share one address, while
            // IP3 and IP4 are left empty.
            LocalConfig.KitchenList = null;
            LocalConfig.KitchenPrintIP = LocalConfig.KitchenPrintIP2 = "127.0.0.1";
            LocalConfig.KitchenPrintIP3 = LocalConfig.KitchenPrintIP4 = "";
            KitchenDeviceHelper.KitchenDetection();
            ((Thread)typeof(KitchenDeviceHelper).GetProperty("Thread_KitchenDetection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Join(5000);
            // The shared address is listed only once, under printer 1.
            Assert.Equal("127.0.0.1", Assert.Single(LocalConfig.KitchenList, p => p.Key == Enumeration.KitchenPrinter.KitchenPrinter1).Value);
            Assert.Single(LocalConfig.KitchenList);
        }

        [Fact]
        public void ScaleWeightParsedFromSerialBytes()
        {
            LocalConfig.Com_Scale = "COM_T4";
            // Initialization on port COM_T4 returns false and leaves Count_Scale at -2.
            Assert.False(LocalConfig.ScaleInitialize());
            Assert.Equal(-2m, LocalConfig.Count_Scale);
            // Fetches the private DataReceived handler by reflection, so frames can be fed in
            // without a serial port.
            var handler = (SerialPortDataReceivedEventHandler)typeof(SerialPortHelper)
                .GetField("DataReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(LocalConfig.ScaleSerialClass);
            // STX + 0 1 2 3 4 + ETX：第 3~7 字节的个位组成克数
            handler(LocalConfig.ScaleSerialClass, null, new byte[] { 0x02, 0x2B, 0x30, 0x31, 0x32, 0x33, 0x34, 0x03 });
            // The digit bytes 0 1 2 3 4 give 01234 grams, which reads as 1.234.
            Assert.Equal(1.234m, LocalConfig.Count_Scale);
            // A three-byte frame leaves the previous weight unchanged.
            handler(LocalConfig.ScaleSerialClass, null, new byte[] { 0x02, 0x2B, 0x30 });
            Assert.Equal(1.234m, LocalConfig.Count_Scale);
            // A seven-byte frame with 0x2D in a digit position and no closing byte sets the weight
            // to -1.
            handler(LocalConfig.ScaleSerialClass, null, new byte[] { 0x02, 0x2B, 0x30, 0x2D, 0x32, 0x33, 0x34 });
            Assert.Equal(-1m, LocalConfig.Count_Scale);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReceiptTextForSale(bool overlay)
        {
            Till.Open("T_YsSellMaster", "T_YsSellDetails", "T_YsMobilePay", "T_YsAbnormality");
            LocalConfig.PrintNum_Ticket = "1";
            LocalConfig.IsPracticeMode = LocalConfig.IsInvoicePrint = false;
            LocalConfig.IsOverlayTicket = overlay;
            // Goods 1001 appears in two rows of 2 × 5, plus one row of 1 × 5.5, for a total of
            // 25.5.
            DataTable sale = Till.Goods(("1001", 2, 5), ("1002", 1, 5.5m), ("1001", 2, 5));
            Assert.True(Till.Sell("M-T4", sale, new PayAmountModel { PaymentType = Enumeration.PaymentType.Cash, CashAmount = 25.5m, ChangePrice = 4.5m }, DateTime.Now));
            string ticket = Till.Query("Select Ticket_Code From T_YsSellMaster").Rows[0][0].ToString();
            // PrintTicke sends the ticket text to NVR_IP on NVR_Port, which is set to the
            // listener's port inside Receive.
            LocalConfig.NVR_IP = "127.0.0.1";
            try
            {
                byte[] text = Receive(0, port =>
                {
                    LocalConfig.NVR_Port = port.ToString();
                    Assert.True(ReportPrint.PrintTicke("M-T4"));
                });
                List<string> lines = Encoding.Default.GetString(text).Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
                List<string> trimmed = lines.Select(l => l.Trim()).ToList();
                // The ticket number is right-aligned to 24 characters, so this line is compared
                // untrimmed.
                Assert.Contains("小票号：" + ticket.PadLeft(24), lines);
                Assert.Contains(trimmed, l => l.StartsWith("收银员：") && l.EndsWith("[W01]张三"));
                // With overlay on, the two 1001 rows merge into one line showing 4 × 5.00 = 20.00;
                // with it off, each row prints as 2 × 5.00 = 10.00.
                Assert.Equal(overlay ? 1 : 2, trimmed.Count(l => l == "商品1001"));
                Assert.Contains(overlay ? "4.00/5.00/20.00" : "2.00/5.00/10.00", trimmed);
                Assert.Contains("现金：25.50", trimmed);
                // The 25.50 cash plus the 4.50 change print as 30.00 paid.
                Assert.Contains("实付：30.00     找零：4.50", trimmed);
            }
            finally { LocalConfig.NVR_IP = ""; LocalConfig.IsOverlayTicket = true; }
        }
    }
}
