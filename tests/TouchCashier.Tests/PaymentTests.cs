/*
 * Sets up a test till and runs the sale and payment paths through the same calls the sales and
 * payment screens make. Till.Open clears the given tables and resets every LocalConfig value the
 * helpers read, so each test calls it first. Goods builds the commodity table, Sell sums it and
 * saves the sale through PayFlowHelper, and Query reads the results back. Mobile payments are
 * answered by the ESPayService stub unless a test sets NextResult. Member payments go to a
 * TestCloudServer made by Proxy, whose address is written into LocalConfig.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using libESPay;
using libESPay.PayUtils;
using TouchCashier.Model;
using TouchCashier.Model.Cloud;
using TouchCashier.Model.Config;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Sales;
using Xunit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 测试收银机：门店、收银员、商品表与流水保存（同销售界面的调用方式）
    /// </summary>
    static class Till
    {
        /// <summary>
        /// The tables are cleared before the static configuration is set. Any state not set here
        /// carries over from earlier tests.
        /// </summary>
        public static void Open(params string[] tables)
        {
            TestDatabase.Clear(tables);
            LocalConfig.Code_ServerPart = "330001";
            LocalConfig.Name_ServerPart = "测试服务区";
            LocalConfig.Code_Shop = "001";
            LocalConfig.Name_Shop = "便利店";
            LocalConfig.Code_Machine = "7";
            LocalConfig.Code_SellWorker = "W01";
            LocalConfig.Name_SellWorker = "张三";
            LocalConfig.Code_EndAccount = "E1";
            // A count limit of 20 and an amount limit of 300 are the thresholds that
            // OverLimitSaleIsAudited crosses.
            LocalConfig.ShopInfo = new ConfigShopInfoModel { ServerpartShop_ID = 1, ShopName = "便利店", SaleCount_Limit = 20, SaleAmount_Limit = 300 };
            LocalConfig.CashWorkerInfo = new ConfigCashWorkerModel { SellWorker_ID = 1, SellWorkerName = "张三" };
            LocalConfig.Cloud_ApiServerUri = null;
            LocalConfig.StateCurrent = new StateCurrentModel();
            LocalConfig.PrintNum_EndAccount = "1";
            LocalConfig.PrintNum_PaperWalk = "0";
        }

        /// <summary>
        /// Each tuple becomes one row with barcode "69" plus the code, category 饮料 and no discount.
        /// Its price is the line total, so ("1001", 2, 6m) gives 12.
        /// </summary>
        public static DataTable Goods(params (string code, decimal count, decimal price)[] lines)
        {
            DataTable goods = SalesCommodity.GetCommodityTableStructure();
            foreach (var line in lines)
            {
                DataRow row = goods.NewRow();
                row["commodity_code"] = line.code;
                row["commodity_barcode"] = "69" + line.code;
                row["commodity_name"] = "商品" + line.code;
                row["commodity_type"] = "饮料";
                row["count"] = line.count;
                row["commodity_retailprice"] = line.price;
                row["discount_rate"] = 0m;
                row["price"] = line.count * line.price;
                goods.Rows.Add(row);
            }
            return goods;
        }

        /// <summary>按销售界面的算法汇总商品表并保存流水</summary>
        public static bool Sell(string code, DataTable goods, PayAmountModel pay, DateTime date, string merchantOrder = "", string refundOrder = "")
        {
            // The total is SUM(price), the discount is SUM(discount_rate) and the count is
            // SUM(count), and the same date serves as both sale date and time. The table needs at
            // least one row: a SUM over no rows gives DBNull, which the decimal cast rejects.
            return PayFlowHelper.GetCashierData(goods, LocalConfig.GetTicketCode(), (decimal)goods.Compute("SUM(price)", ""), pay, date,
                (decimal)goods.Compute("SUM(discount_rate)", ""), (decimal)goods.Compute("SUM(count)", ""), code, date, merchantOrder, refundOrder);
        }

        /// <summary>
        /// Only the first table of the result is returned.
        /// </summary>
        public static DataTable Query(string sql) => SyBaseHelper.QueryOdbc(sql).Tables[0];

        public static int FreePort()
        {
            // Port 0 makes the system pick a free loopback port. The listener is stopped right
            // away, so the port is only free as of this moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class PaymentTests
    {
        /// <summary>
        /// Result code 100 with trade number T100. Set as ESPayService.NextResult, it is answered
        /// once, to the next call.
        /// </summary>
        const string Paid = "{\"result_code\":\"100\",\"trade_no\":\"T100\",\"trade_num\":\"N100\",\"result_desc\":\"支付成功\"}";

        static void Open() => Till.Open("T_YsSellMaster", "T_YsSellDetails", "T_YsMobilePay", "T_YsMobilePay_Sell", "T_YsAbnormality", "T_MobilePayConfig", "T_EndAccount_New");

        /// <summary>本店配置千丁银联通道，并按启动时的方式检测可用通道</summary>
        static void Channel()
        {
            // Operator 1005 is 千丁银联 in MobilePayOperators, and state 1 is set on the row.
            // ChannelDetection then reads the configured channels, as the program does at startup.
            SyBaseHelper.ExecuteSqlTran(@"Insert Into T_MobilePayConfig (MobilePayConfig_ID,ServerpartCode,ShopCode,MobilePayOperator,
                MerchantCode,MerchantKey,MobilePayConfig_State) Values (1,'330001','001',1005,'M1','K1',1)");
            PayMobileHelper.ChannelDetection();
        }

        /// <summary>同付款码支付窗口：先记下待支付的移动支付订单及其商品</summary>
        static void Pending(string code, DataTable goods, DateTime date, decimal amount)
        {
            // The mobile payment is recorded as WECHAT with type 1000, and then its goods are
            // stored in T_YsMobilePay_Sell until the payment is settled.
            Assert.True(PayMobileHelper.InsertMobilePay(code, date, 1000, "WECHAT", amount, MobilePayOperators.千丁银联, null));
            Assert.True(PayMobileHelper.InsertMobilePaySell(code, goods));
        }

        [Fact]
        public void CashSaleIsSavedWithDetailsAndPaymentSplit()
        {
            Open();
            var pay = new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = 20m, MobilePayType = PaymentType.Wechat, MobilePayAmount = 12.5m };

            // 2 × 6 + 20.5 = 32.5 over 3 units. The payment is 20 in cash plus 12.5 by WeChat.
            Assert.True(Till.Sell("S1", Till.Goods(("1001", 2, 6m), ("1002", 1, 20.5m)), pay, DateTime.Now.AddSeconds(-1)));

            DataRow master = Till.Query(@"Select SellMaster_Type,Payment_Type,SellMaster_Count,SellMaster_Amount,Cash_Amount,Pay_Amount,
                Payment_Group,SellMaster_Desc,Ticket_Code From T_YsSellMaster Where SellMaster_Code = 'S1'").Rows[0];
            // The mobile part is expected in SellMaster_Desc as "WECHAT:12.50". Ticket_Code 00001
            // is the first ticket.
            Assert.Equal(new object[] { 1000m, 1000m, 3m, 32.5m, 20m, 32.5m, 1m, "WECHAT:12.50", "00001" }, master.ItemArray);
            DataTable details = Till.Query("Select Commodity_Code,LineNum,SellDetails_Amount,Payment_Type From T_YsSellDetails Order By LineNum");
            Assert.Equal(new object[] { "1001", 1m, 12m, 1000m }, details.Rows[0].ItemArray);
            Assert.Equal(new object[] { "1002", 2m, 20.5m, 1000m }, details.Rows[1].ItemArray);
            Assert.Equal(20m, LocalConfig.StateCurrent.CashPay);
            Assert.Equal(12.5m, LocalConfig.StateCurrent.MobilePay);
            Assert.Equal(32.5m, LocalConfig.StateCurrent.FactAmount);
            // 退款按小票号查找：无移动支付的交易按小票退
            LocalConfig.Date_PersonsellStart = DateTime.Today;
            Assert.Equal(ReturnType.TICKET, PayFlowHelper.RefundTypeCheck("00001", out string ticket));
            Assert.Equal("00001", ticket);
        }

        [Fact]
        public void RefusedMobilePaymentIsQueriedBeforeTheNaturalDayIsClosed()
        {
            Open();
            Channel();
            DateTime day = DateTime.Today.AddDays(-1);
            Assert.True(Till.Sell("S1", Till.Goods(("1001", 1, 20m)), new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = 20m }, day.AddHours(9)));
            Pending("P1", Till.Goods(("1001", 1, 12.5m)), day.AddHours(10), 12.5m);
            string log = "";

            // 半小时自检补生成昨日自然日账期：先查询未完成的移动支付，拒付的不计入账期
            Assert.True(ReportQuery.NaturalDayAccount(day, ref log), log);

            // No NextResult is set, so the stub answers the query with 305. P1 is then marked -1
            // and kept out of the period.
            Assert.Equal(new object[] { -1m, 305m }, Till.Query("Select MobilePay_State,Result_Code From T_YsMobilePay").Rows[0].ItemArray);
            // Type 2 is the natural-day period. Only S1 counts: 1 ticket of 20 cash and no mobile
            // payment.
            Assert.Equal(new object[] { 1m, 20m, 20m, 0m }, Till.Query("Select Ticket_Count,Total_Amount,CashPay,MobilePay From T_EndAccount_New Where EndAccount_Type = 2").Rows[0].ItemArray);
        }

        [Fact]
        public void NaturalDayZipHoldsEveryMobilePaymentOnce()
        {
            Till.Open("T_YsSellMaster", "T_YsSellDetails", "T_YsMobilePay", "T_YsMobilePay_Sell", "T_DataFileUpload");
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
            // Zips left over from earlier runs are removed, so only the two made here exist.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            DateTime day = DateTime.Today.AddDays(-2);
            // 前一天只有一笔未完成的移动支付（只在移动支付表）；当天一笔移动支付已保存为流水（两处都有）
            Pending("P1", Till.Goods(("1001", 1, 12.5m)), day.AddHours(9), 12.5m);
            DataTable goods = Till.Goods(("1002", 2, 3m));
            Pending("P2", goods, day.AddDays(1).AddHours(9), 6m);
            Assert.True(Till.Sell("P2", goods, new PayAmountModel { PaymentType = PaymentType.Wechat, CashAmount = 6m }, day.AddDays(1).AddHours(9)));
            string log = "";

            // Each call covers one day, from midnight to one second before the next midnight.
            Assert.True(WorkUtils.ZipFile.ZipFileNaturalDayData.CreateDataZipFile(day, day.AddDays(1).AddSeconds(-1), ref log), log);
            Assert.True(WorkUtils.ZipFile.ZipFileNaturalDayData.CreateDataZipFile(day.AddDays(1), day.AddDays(2).AddSeconds(-1), ref log), log);

            string[] Entries(DateTime end)
            {
                // The file name is 330001 + 001 + 7 from Till.Open followed by the end time, which
                // gives 3300010017yyyyMMddHHmmss.
                using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "ZipFile", "NaturalDay", $"3300010017{end:yyyyMMddHHmmss}.zip")))
                    return zip.Entries.Select(e => e.Name).OrderBy(n => n).ToArray();
            }
            // Each day has exactly one master file and one detail file. The names end in _1_1250
            // and _1_600, matching one record each and the amounts 12.5 and 6 times 100. P2, which
            // is in both tables, appears only once.
            Assert.Equal(new[] { "T_YSSELLDETAILS_1_1250.txt", "T_YSSELLMASTER_1_1250.txt" }, Entries(day.AddDays(1).AddSeconds(-1)));
            Assert.Equal(new[] { "T_YSSELLDETAILS_1_600.txt", "T_YSSELLMASTER_1_600.txt" }, Entries(day.AddDays(2).AddSeconds(-1)));
        }

        [Fact]
        public void MobilePaymentSetPaidIsSavedWithItsPaymentType()
        {
            Open();
            Channel();
            DateTime date = DateTime.Now;
            DataTable goods = Till.Goods(("1001", 1, 12.5m));
            Pending("P1", goods, date, 12.5m);
            ESPayService.NextResult = Paid;
            string log = "";

            // The query window runs from midnight to one minute ahead. The stub returns Paid, so
            // P1 is marked paid (state 1).
            Assert.True(PayMobileHelper.MobilePayQueryCheck(DateTime.Today, DateTime.Now.AddMinutes(1), false, ref log));
            Assert.Equal(1m, Till.Query("Select MobilePay_State From T_YsMobilePay").Rows[0][0]);
            // 销售界面：以支付时间生成的同一单号保存流水，商户订单号为平台流水号，然后完结移动支付记录
            Assert.True(Till.Sell("P1", goods, new PayAmountModel { PaymentType = PaymentType.Wechat, CashAmount = 12.5m }, date, "T100"));
            PayMobileHelper.UpdateMobilePay("P1", 1, 100, "T100", "N100", "支付成功");
            PayMobileHelper.DeleteMobilePaySell("P1");

            // A WeChat sale is stored with Payment_Type 1010, and T100 becomes its merchant order.
            Assert.Equal(new object[] { 1010m, 12.5m, "T100" }, Till.Query("Select Payment_Type,Cash_Amount,Merchant_Order From T_YsSellMaster").Rows[0].ItemArray);
            Assert.Equal(new object[] { 1m, "T100" }, Till.Query("Select MobilePay_State,Result_TradeNo From T_YsMobilePay").Rows[0].ItemArray);
            Assert.Equal(0, Till.Query("Select 1 From T_YsMobilePay_Sell").Rows.Count);
            Assert.Equal(12.5m, LocalConfig.StateCurrent.MobilePay);
            Assert.Equal(0m, LocalConfig.StateCurrent.CashPay);
        }

        [Fact]
        public void MemberECodeIsDecodedPaidThroughProxyAndSaved()
        {
            Open();
            // The checks that follow expect this code to be read as MemberECodeNew and to decode
            // as member 00000012345 and owner 000013.
            const string eCode = "88013030304264830304335";
            Assert.Equal(PaymentCodeType.MemberECodeNew, PayFlowHelper.CheckPayType(eCode));
            Assert.Equal("00000012345", PayMemberHelper.ECodeToDecode(eCode, DecodeType.MemberORCoupon));
            Assert.Equal("000013", PayMemberHelper.ECodeToDecode(eCode, DecodeType.Owner));
            // 校验位不符：不解码
            Assert.Equal("", PayMemberHelper.ECodeToDecode(eCode.Remove(22) + "0", DecodeType.MemberORCoupon));
            MemberPayResultModel result;
            List<string> requests;
            using (var proxy = Proxy("{\"Result_Code\":100,\"Result_Desc\":\"成功\",\"Result_Data\":{\"memberShipId\":12345,\"couponName\":\"满30减5\",\"couponAmount\":5,\"factAmount\":25}}"))
            {
                result = PayMemberHelper.MemberCouponPay("C1", 30m, eCode);
                requests = proxy.Received.Select(r => r.Text).ToList();
            }

            Assert.Equal("100", result.Result_Code);
            Assert.Equal(new object[] { 12345, 5m, 5m, 25m }, new object[] { result.Result_Data.Membership_ID, result.Result_Data.Coupon_Amount, result.Result_Data.Used_Amount, result.Result_Data.Fact_Amount });
            // The form fields travel inside the SOAP body, so each & appears escaped as &amp;.
            Assert.Contains("ECode=" + eCode + "&amp;serverPartCode=330001&amp;serverPartShopCode=001&amp;machineCode=7&amp;ticketCode=C1&amp;consumeAmount=30<", requests.Last());
            // 支付窗口：优惠券冲减商品金额，实付部分记为会员支付
            DataTable goods = Till.Goods(("1001", 1, 30m));
            SalesCommodity.CouponAdd(goods, result.Result_Data.Coupon_Amount, result.Result_Data.CouponName);
            Assert.True(Till.Sell("M1", goods, new PayAmountModel { PaymentType = PaymentType.Memberpay, CashAmount = result.Result_Data.Fact_Amount }, DateTime.Now));
            // A member payment is stored with Payment_Type 1050, with 25 as both the amount and
            // the cash.
            Assert.Equal(new object[] { 1050m, 25m, 25m }, Till.Query("Select Payment_Type,SellMaster_Amount,Cash_Amount From T_YsSellMaster").Rows[0].ItemArray);
            Assert.Equal(-5m, Till.Query("Select SellDetails_Amount From T_YsSellDetails Where LineNum = 2").Rows[0][0]);
        }

        [Fact]
        public void MobileRefundIsSavedAsNegativeSaleAndShownOnDailyStatement()
        {
            Open();
            DateTime date = DateTime.Now;
            Assert.True(PayMobileHelper.InsertMobilePay("P1", date, 1000, "WECHAT", 30m, MobilePayOperators.千丁银联, null));
            PayMobileHelper.UpdateMobilePay("P1", 1, 100, "T100", "", "");
            Assert.True(Till.Sell("P1", Till.Goods(("1001", 2, 15m)), new PayAmountModel { PaymentType = PaymentType.Wechat, CashAmount = 30m }, date, "T100"));
            // 退款窗口：原渠道退款成功后，退货商品取负，按原支付方式退回
            Assert.True(PayMobileHelper.InsertMobilePay("R1", date, 3000, "WECHAT", -30m, MobilePayOperators.千丁银联, null));
            PayMobileHelper.UpdateMobilePay("R1", 1, 100, "RT1", "", "");
            var refund = new PayAmountModel { SellMasterType = SellMasterType.销售退货, PaymentType = PaymentType.Wechat, CashAmount = -30m };
            Assert.True(Till.Sell("R1", Till.Goods(("1001", -2, 15m)), refund, date, "RT1", "T100"));
            // 00002 is the ticket of the refund sale, the second saved. The refund is expected to
            // leave one abnormal record of type 3010.
            AuditAbnormalHelper.RefundSale(date, "R1", "00002", -2m, -30m, "原交易单号：T100");

            Assert.Equal(new object[] { 1050m, -30m, -2m, "T100" }, Till.Query("Select SellMaster_Type,SellMaster_Amount,SellMaster_Count,Refund_Order From T_YsSellMaster Where SellMaster_Code = 'R1'").Rows[0].ItemArray);
            Assert.Equal(3010m, Till.Query("Select Abnormality_Type From T_YsAbnormality").Rows[0][0]);
            // The sale of 30 and the refund of -30 cancel to 0.
            Assert.Equal(0m, LocalConfig.StateCurrent.FactAmount);
            List<string> statement = ReportPrint.PrintMobilePayAccount(DateTime.Today);
            Assert.Contains(statement, line => line.StartsWith("移动支付总额:") && line.EndsWith(" 0.00元"));
            Assert.Contains(statement, line => line.StartsWith("　销售金额:") && line.EndsWith(" 30.00元"));
            Assert.Contains(statement, line => line.StartsWith("　退款金额:") && line.EndsWith(" -30.00元"));
        }

        [Fact]
        public void FailedSaveStoresNothing()
        {
            Open();
            // 第二行商品编码超长，明细写入失败时主表也不能留下
            DataTable goods = Till.Goods(("1001", 1, 10m), ("10020030040", 1, 3m));

            Assert.False(Till.Sell("S1", goods, new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = 13m }, DateTime.Now));

            Assert.Equal(0, Till.Query("Select 1 From T_YsSellMaster").Rows.Count);
            Assert.Equal(0, Till.Query("Select 1 From T_YsSellDetails").Rows.Count);
            // FactAmount stays 0, so the failed save adds nothing to the shift totals.
            Assert.Equal(0m, LocalConfig.StateCurrent.FactAmount);
        }

        /// <summary>
        /// The limits are a count of 20 and an amount of 300. Goods 1001 at 21 × 1 exceeds the
        /// count and gives 3070. Code 99999999 with the same figures is expected to give nothing. 1
        /// × 301 exceeds the amount and gives 3080. 21 × 20 = 420 exceeds both, yet only 3070 is
        /// expected.
        /// </summary>
        [Theory]
        [InlineData("1001", 21, 1, 3070)]
        [InlineData("99999999", 21, 1, 0)]
        [InlineData("1001", 1, 301, 3080)]
        [InlineData("1001", 21, 20, 3070)]
        public void OverLimitSaleIsAudited(string code, int count, int price, int abnormalType)
        {
            Open();

            Assert.True(Till.Sell("S1", Till.Goods((code, count, price)), new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = count * price }, DateTime.Now));

            // Every abnormal row is compared, so an extra record fails the test. Type 0 stands for
            // none.
            Assert.Equal(abnormalType == 0 ? new object[0] : new object[] { (decimal)abnormalType },
                Till.Query("Select Abnormality_Type From T_YsAbnormality").AsEnumerable().Select(r => r[0]).ToArray());
        }

        /// <summary>本地代理服务（Service.asmx）替身：WSDL给出命名空间，UploadSeller返回测试给定的应答</summary>
        static TestCloudServer Proxy(string answer)
        {
            // A GET returns the WSDL naming the namespace. Any other request gets an UploadSeller
            // envelope, whose JSON is XML-escaped with SecurityElement.Escape.
            var proxy = new TestCloudServer(r => r.HttpMethod == "GET" ? "<definitions targetNamespace=\"http://tempuri.org/\"/>"
                : "<Envelope><Body><UploadSellerResponse xmlns=\"http://tempuri.org/\"><UploadSellerResult>" + SecurityElement.Escape(answer)
                    + "</UploadSellerResult></UploadSellerResponse></Body></Envelope>");
            // ServerIp and ServicePort point member-pay requests at this server. The caller
            // disposes the returned server with using.
            LocalConfig.ServerIp = "127.0.0.1";
            LocalConfig.ServicePort = new Uri(proxy.Uri).Port.ToString();
            return proxy;
        }
    }
}
