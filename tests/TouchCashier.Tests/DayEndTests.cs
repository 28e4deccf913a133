/*
 * Runs cashier workflows end to end against the test database: logging in, handing over a shift,
 * closing the accounting period, and checking that the stored totals and printed slips match the
 * sales made. Each test first seeds a shop and cashiers through Open and signs in through Login.
 * It then sells through Cash or Till.Sell and closes shifts with ReportQuery.PersonChange before
 * EndaccountChange. The last tests accept online orders from T_SaleBill into sales and check that
 * a repeated acceptance or a batch of orders yields exactly one sale per order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using libESPay.PayUtils;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.Sales;
using Xunit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.Tests
{
    public class DayEndTests
    {
        /// <summary>门店资料、两名收银员</summary>
        static void Open()
        {
            Till.Open("T_ShopMessage", "T_SellWorker", "T_Endaccount_New", "T_PersonSell_New", "T_CommoditySale_New",
                "T_YsSellMaster", "T_YsSellDetails", "T_YsMobilePay", "T_DataFileUpload", "T_SaleBill", "T_SaleDetail");
            // Seeds shop 330001/001 and cashiers W01 and W02, both with password "1", which is the
            // password Login passes.
            SyBaseHelper.ExecuteSqlTran(new List<string>
            {
                "Insert Into T_ShopMessage (ShopMessage_ID,ServerpartShop_ID,ServerpartCode,ShopCode,ShopName,Valid) Values (1,1,'330001','001','便利店',1)",
                "Insert Into T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,SellWorkerName,ProwerRight,Valid,SellWorkerPassword) Values (1,'330001','W01','张三','1',1,'1')",
                "Insert Into T_SellWorker (SellWorker_ID,ServerpartCode,SellWorkerCode,SellWorkerName,ProwerRight,Valid,SellWorkerPassword) Values (2,'330001','W02','李四','1',1,'1')"
            });
        }

        /// <summary>登录：工号密码验证，有效期检查（含WPF提示框，Mono下不能运行）之后的门店检查、开账期和工班</summary>
        static void Login(string worker)
        {
            // Each check returns an empty string on success, and they run in login order:
            // credentials, then the shop record, then the period and shift for this cashier.
            Assert.Equal("", WorkUtils.Login.PersonLogin(worker, "1"));
            Assert.Equal("", CheckLogin.CheckShopInfo());
            Assert.Equal("", CheckLogin.CheckEndaccount(worker, 0));
        }

        /// <summary>
        /// Sells one unit of goods 1001 at the given price, paid in full in cash and dated date,
        /// and returns the success flag from Till.Sell.
        /// </summary>
        static bool Cash(string code, decimal amount, DateTime date) =>
            Till.Sell(code, Till.Goods(("1001", 1, amount)), new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = amount }, date);

        [Fact]
        public void ShiftChangeClosesTheShiftAndNextCashierOpensAnother()
        {
            Open();
            Login("W01");
            Assert.True(Cash("S1", 30m, DateTime.Now));

            // Closes W01's shift with 50 handed in; the next login then has to start a new shift
            // for W02.
            Assert.True(ReportQuery.PersonChange(50m));
            Login("W02");

            DataTable shifts = Till.Query(@"Select Trim(SellWorker_Code),Woker_Number,Total_Amount,CashPay,Contribution_Amount,Transfer_State,
                Case When EndDate Is Null Then 0 Else 1 End From T_PersonSell_New Order By PersonSell_ID");
            // W01's closed shift is number 1, with total 30, cash 30, contribution 50,
            // Transfer_State 1 and an end date set.
            Assert.Equal(new object[] { "W01", 1m, 30m, 30m, 50m, 1m, 1 }, shifts.Rows[0].ItemArray);
            // W02's shift is number 2 and still open: it has no totals, Transfer_State 0 and no
            // end date.
            Assert.Equal(new object[] { "W02", 2m, DBNull.Value, DBNull.Value, DBNull.Value, 0m, 0 }, shifts.Rows[1].ItemArray);
            // Waits for any slip printing thread started by the shift change, so printing finishes
            // before the test ends.
            LocalConfig.Thread_TicketPrint?.Join();
        }

        [Fact]
        public void DayEndClosesThePeriodWithTotalsAndPrintsThem()
        {
            Open();
            Login("W01");
            DateTime date = DateTime.Now;
            Assert.True(Cash("S1", 30m, date));
            // Records mobile payment P1 of 12.5, so the WeChat sale below has a matching payment
            // row.
            Assert.True(PayMobileHelper.InsertMobilePay("P1", date, 1000, "WECHAT", 12.5m, MobilePayOperators.千丁银联, null));
            Assert.True(Till.Sell("P1", Till.Goods(("1002", 1, 12.5m)), new PayAmountModel { PaymentType = PaymentType.Wechat, CashAmount = 12.5m }, date));

            // 日结账窗口：先关当前工班（不打交班单），再结账期
            Assert.True(ReportQuery.PersonChange(100m, false) && ReportQuery.EndaccountChange(DateTime.Now, 100m, "W01"));
            LocalConfig.Thread_TicketPrint?.Join();

            // Two tickets total 30 + 12.5 = 42.5, split into cash 30 and mobile 12.5; the 100
            // handed over is stored and the period has an end date.
            Assert.Equal(new object[] { 2m, 42.5m, 30m, 12.5m, 100m, 1 }, Till.Query(@"Select Ticket_Count,Total_Amount,CashPay,MobilePay,Contribution_Amount,
                Case When EndDate Is Null Then 0 Else 1 End From T_Endaccount_New").Rows[0].ItemArray);
            // Goods codes 1001 and 1002 appear here under barcodes 691001 and 691002, each summed
            // over the period.
            Assert.Equal(new[] { "691001:30", "691002:12.5" }, Till.Query("Select Commodity_Barcode,Total_Amount From T_CommoditySale_New Order By Commodity_Barcode")
                .AsEnumerable().Select(r => r[0] + ":" + ((decimal)r[1]).ToString("0.##")));
            List<string> slip = ReportPrint.PrintEndaccount(LocalConfig.Code_EndAccount);
            Assert.Contains(slip, line => line.StartsWith("总销售金额：") && line.EndsWith(" 42.50元"));
            // The cash difference is the 100 handed over minus the 30 taken in cash, which gives
            // 70.
            Assert.Contains(slip, line => line.StartsWith("现金差额：") && line.EndsWith(" 70.00元"));
            Assert.Contains(slip, line => line.StartsWith("　微信支付：") && line.EndsWith(" 12.50元"));
        }

        [Fact]
        public void DayEndRecountsClosedShiftsAndSplitsHandedOverCash()
        {
            Open();
            Login("W01");
            // Keeps the start of W01's shift, so S3 can later be dated inside that shift.
            DateTime w01Start = LocalConfig.Date_PersonsellStart;
            Assert.True(Cash("S1", 30m, DateTime.Now));
            Assert.True(ReportQuery.PersonChange(50m, false));
            Login("W02");
            Assert.True(Cash("S2", 12m, DateTime.Now));
            // 交班后才入账的W01班内交易（如迟到的移动支付结果）
            LocalConfig.Code_SellWorker = "W01";
            Assert.True(Cash("S3", 8m, w01Start));
            LocalConfig.Code_SellWorker = "W02";

            // Closes W02's shift and then the period, with 120 handed in for the whole day.
            Assert.True(ReportQuery.PersonChange(120m, false) && ReportQuery.EndaccountChange(DateTime.Now, 120m, "W02"));
            LocalConfig.Thread_TicketPrint?.Join();

            DataTable shifts = Till.Query("Select Total_Amount,Contribution_Amount From T_PersonSell_New Order By PersonSell_ID");
            // W01's shift is recounted to 30 + 8 = 38, while its 50 handed in stays unchanged.
            Assert.Equal(new object[] { 38m, 50m }, shifts.Rows[0].ItemArray);
            // W02 gets its own 12 and the rest of the handed-over cash: 120 − 50 = 70.
            Assert.Equal(new object[] { 12m, 70m }, shifts.Rows[1].ItemArray);
            // The period total is 38 + 12 = 50, which includes the late S3.
            Assert.Equal(50m, Till.Query("Select Total_Amount From T_Endaccount_New").Rows[0][0]);
        }

        [Fact]
        public void ManuallyConfirmedMobileSaleIsPrintedAsManualOnStatement()
        {
            // Only mobile-pay and sale tables are prepared; no shop or cashier data is needed for
            // the statement.
            Till.Open("T_YsSellMaster", "T_YsSellDetails", "T_YsMobilePay", "T_YsMobilePay_Sell", "T_SellData_Pay");
            DateTime date = DateTime.Now;
            // Two units at 6 make 12, matching the amount recorded for P1.
            DataTable goods = Till.Goods(("1001", 2, 6m));
            // 付款码支付窗口：记下订单及商品，平台超时未给出结果
            Assert.True(PayMobileHelper.InsertMobilePay("P1", date, 1000, "WECHAT", 12m, MobilePayOperators.千丁银联, null)
                && PayMobileHelper.InsertMobilePaySell("P1", goods) && PayMobileHelper.InsertSellDataPay("P1", date, goods));
            PayMobileHelper.UpdateMobilePay("P1", -1, -1, "", "", "未支付");
            // 收银员在MobilePayWarningMain中确认后，销售界面保存流水并记为人工确认
            Assert.True(Till.Sell("P1", goods, new PayAmountModel { PaymentType = PaymentType.Wechat, CashAmount = 12m }, date));
            // The state changes to manual confirmation only after the sale is saved.
            PayMobileHelper.UpdateMobilePay("P1", (int)PayState.人工确认, 305, "", "", "未支付");

            // The goods written by InsertSellDataPay keep their name and a count of 2.
            Assert.Equal(new object[] { "商品1001", 2m }, Till.Query("Select Commodity_Name,SellCount From T_SellData_Pay Where OrderCode = 'P1'").Rows[0].ItemArray);
            List<string> statement = ReportPrint.PrintMobilePayAccount(DateTime.Today);
            // The 12 appears on the statement's manual-confirmation line.
            Assert.Contains(statement, line => line.StartsWith("　　人工确认:") && line.EndsWith(" 12.00元"));
        }

        [Fact]
        public void ConfirmedOnlineOrderIsAcceptedOnceIntoASale()
        {
            Open();
            // Seeds order WX001, created five minutes ago, for 30: coffee 2 × 10 plus cake 1 × 10,
            // a coupon of 5 and 25 paid, with state 1.
            SyBaseHelper.ExecuteSqlTran(new List<string>
            {
                $@"Insert Into T_SaleBill (SaleBill_ID,SaleBill_Code,SaleBill_Type,Serverpart_Code,ShopCode,Order_Date,Total_Count,Order_Amount,
                    SaleBill_State,Coupon_Amount,Pay_Amount,Coupon_Send_ID,Channel_Type) 
                    Values (1,'WX001',6000,'330001','001','{DateTime.Now.AddMinutes(-5):yyyy-MM-dd HH:mm:ss}',3,30,1,5,25,88,2)",
                @"Insert Into T_SaleDetail (SaleDetail_ID,SaleBill_ID,Commodity_Code,Commodity_Name,Commodity_Barcode,Order_Count,Average_Price,Discount_Amount,Order_Amount) 
                    Values (1,1,'1001','咖啡','691001',2,10,0,20)",
                @"Insert Into T_SaleDetail (SaleDetail_ID,SaleBill_ID,Commodity_Code,Commodity_Name,Commodity_Barcode,Order_Count,Average_Price,Discount_Amount,Order_Amount) 
                    Values (2,1,'1002','蛋糕','691002',1,10,0,10)"
            });
            // Collects every progress value the order check reports.
            var progress = new List<double>();
            // 服务端状态通知发往无人监听的本机端口，失败被吞掉
            string port = Till.FreePort().ToString();

            // The window runs from yesterday to one minute ahead, so it covers the order.
            Assert.True(OrderOnline.OnlineOrderCheck("127.0.0.1", port, "330001", "001", "7", "330000", DateTime.Today.AddDays(-1), DateTime.Now.AddMinutes(1), progress.Add));
            // 本地状态未能更新时再次接单：已有流水的订单只标记完成，不再生成流水
            SyBaseHelper.ExecuteSqlTran("Update T_SaleBill Set SaleBill_State = 1");
            Assert.True(OrderOnline.OnlineOrderCheck("127.0.0.1", port, "330001", "001", "7", "330000", DateTime.Today.AddDays(-1), DateTime.Now.AddMinutes(1), progress.Add));

            // Each of the two calls reports progress 100 exactly once.
            Assert.Equal(new double[] { 100, 100 }, progress);
            // Exactly one sale exists even after two calls; its amount 30 is the 25 cash plus the
            // 5 coupon, and it carries WX001 as the merchant order.
            Assert.Equal(new object[] { 1030m, 1020m, 3m, 30m, 25m, 5m, 2020m, "WX001" }, Till.Query(@"Select SellMaster_Type,Payment_Type,SellMaster_Count,
                SellMaster_Amount,Cash_Amount,Internal_Amount,Coupon_Type,Merchant_Order From T_YsSellMaster").AsEnumerable().Single().ItemArray);
            Assert.Equal(new[] { "691001", "691002" }, Till.Query("Select Commodity_Barcode From T_YsSellDetails Order By LineNum").AsEnumerable().Select(r => r[0]));
            // The order's state moves from 1 to 60.
            Assert.Equal(60m, Till.Query("Select SaleBill_State From T_SaleBill").Rows[0][0]);
        }

        [Fact]
        public void OnlineOrdersAcceptedTogetherBecomeSeparateSales()
        {
            Open();
            var sqls = new List<string>();
            // Seeds two orders, WX001 and WX002, each one coffee for 10 with no coupon.
            for (int i = 1; i <= 2; i++)
            {
                sqls.Add($@"Insert Into T_SaleBill (SaleBill_ID,SaleBill_Code,SaleBill_Type,Serverpart_Code,ShopCode,Order_Date,Total_Count,Order_Amount,
                    SaleBill_State,Coupon_Amount,Pay_Amount,Coupon_Send_ID,Channel_Type) 
                    Values ({i},'WX00{i}',6000,'330001','001','{DateTime.Now.AddMinutes(-5):yyyy-MM-dd HH:mm:ss}',1,10,1,0,10,0,1)");
                sqls.Add($@"Insert Into T_SaleDetail (SaleDetail_ID,SaleBill_ID,Commodity_Code,Commodity_Name,Commodity_Barcode,Order_Count,Average_Price,Discount_Amount,Order_Amount) 
                    Values ({i},{i},'1001','咖啡','691001',1,10,0,10)");
            }
            SyBaseHelper.ExecuteSqlTran(sqls);

            // The progress callback discards its values; only the result matters here.
            Assert.True(OrderOnline.OnlineOrderCheck("127.0.0.1", Till.FreePort().ToString(), "330001", "001", "7", "330000", DateTime.Today.AddDays(-1), DateTime.Now.AddMinutes(1), p => { }));

            // Both orders accepted in one call become two sales, one per merchant order.
            Assert.Equal(new[] { "WX001", "WX002" }, Till.Query("Select Merchant_Order From T_YsSellMaster Order By Merchant_Order").AsEnumerable().Select(r => r[0]));
        }
    }
}
