/*
 * Checks four after-sale actions against the rows they write: satisfaction ratings, customer
 * features from a face result, an audited ticket reprint, and an audited no-sale drawer opening.
 * Each test passes Till.Open the tables it reads, calls the program's helper, and then reads the
 * table back with Till.Query. The chosen columns are compared in order as object arrays. Stored
 * times are checked by bracketing them between stamps taken before and after the call.
 */
using System;
using System.Data;
using System.Linq;
using ArcFaceAPI.Model;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.ReportFrom;
using Xunit;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 结算后的满意度评价与客群特征、小票重打、无销售开钱箱
    /// </summary>
    public class TicketAndDrawerTests
    {
        /// <summary>
        /// Turns a time into the yyyyMMddHHmmss number the tables keep. Because precision is one
        /// second, a row written in the same second as the before stamp still falls inside the
        /// InRange bracket.
        /// </summary>
        static decimal Stamp(DateTime time) => decimal.Parse(time.ToString("yyyyMMddHHmmss"));

        [Fact]
        public void RatingsAreSavedPerSale()
        {
            Till.Open("T_UserSatisfaction");
            // A fixed time with whole seconds lets the stored Acquisition_Time be compared for
            // exact equality.
            DateTime time = DateTime.Today.AddHours(9).AddSeconds(5);

            // 超时或任意键为满意，B键为不满意
            PayFlowHelper.SatisfactionSave("S1", 32.5m, Satisfaction.满意, time);
            PayFlowHelper.SatisfactionSave("S2", 8m, Satisfaction.不满意, time);

            DataTable rows = Till.Query(@"Select UserSatisfaction_ID,SellMaster_Code,Acquisition_Time,ServerpartCode,ShopCode,SellMaster_Amount,
                IsSatisfied,Transfer_State From T_UserSatisfaction Order By UserSatisfaction_ID");
            // The rows are numbered 1 and 2 in save order. Satisfied maps to IsSatisfied 1 and
            // dissatisfied to 0, and both rows start with Transfer_State 0.
            Assert.Equal(new object[] { 1m, "S1", time, "330001", "001", 32.5m, 1m, 0m }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2m, "S2", time, "330001", "001", 8m, 0m, 0m }, rows.Rows[1].ItemArray);
        }

        [Fact]
        public void CustomerFeaturesNeedAFaceResult()
        {
            Till.Open("T_CustomerFeatures");
            decimal before = Stamp(DateTime.Now);

            // 人脸引擎未激活时辅助屏没有识别结果：不留记录
            Assert.False(PayCustomerHelper.SaveCustomerInfo("S1", 30m, 1, null));
            // The face result supplies age 35 and gender 2; the expected race of 1 is not set by
            // this model.
            Assert.True(PayCustomerHelper.SaveCustomerInfo("S2", 30m, 1, new ArcStudentModel { Age = 35, Gender = 2 }));

            DataRow row = Assert.Single(Till.Query(@"Select CustomerFeatures_ID,SellMaster_Code,MachineCode,SellMaster_Amount,SellMaster_Discount,
                CustomerFeatures_Age,CustomerFeatures_Gender,CustomerFeatures_Race,CustomerFeatures_Time From T_CustomerFeatures").AsEnumerable());
            // Only the first eight columns are compared exactly, and the stored time in column 8
            // is checked by range below.
            Assert.Equal(new object[] { 1m, "S2", "7", 30m, 1m, 35m, 2m, 1m }, row.ItemArray.Take(8));
            Assert.InRange((decimal)row[8], before, Stamp(DateTime.Now));
        }

        [Fact]
        public void ReprintIsAudited()
        {
            Till.Open("T_YsSellMaster", "T_YsSellDetails", "T_YsMobilePay", "T_YsAbnormality");
            LocalConfig.NVR_IP = "";
            LocalConfig.PrintNum_Ticket = "1";
            LocalConfig.IsPracticeMode = false;
            LocalConfig.IsPrintTicket = true;
            // Two items of goods 1001 at 6 each make a 12 cash sale, dated five minutes back so it
            // is told apart from the reprint time.
            Assert.True(Till.Sell("R-T8", Till.Goods(("1001", 2, 6m)), new PayAmountModel { PaymentType = PaymentType.Cash, CashAmount = 12m }, DateTime.Now.AddMinutes(-5)));
            DataRow sale = Till.Query("Select SellMaster_Code,Ticket_Code,SellMaster_Count,SellMaster_Amount From T_YsSellMaster").Rows[0];
            decimal before = Stamp(DateTime.Now);

            // 同重打窗口：打印成功后记录重打异常（打印机不在时LPT1写入失败，小票仍算已发出）
            Assert.True(ReportPrint.PrintTicke("R-T8", 1, true));
            // The ticket code, count and amount are taken from the sale row that was just read, so
            // the audit repeats the sale's own figures.
            AuditAbnormalHelper.ReprintTicket(AbnormalType.小票重打, DateTime.Now, "R-T8", (string)sale[1], (decimal)sale[2], (decimal)sale[3]);

            DataRow audit = Till.Query(@"Select Abnormality_Type,SellMaster_Code,Ticket_Code,Commotity_Count,TotalAmount,SellWork_Name,
                Abnormality_Time From T_YsAbnormality").Rows[0];
            // The expected count of 2 and total of 12 follow from the sale: 2 × 6 = 12.
            Assert.Equal(new object[] { (decimal)AbnormalType.小票重打, "R-T8", "00001", 2m, 12m, "张三" }, audit.ItemArray.Take(6));
            Assert.InRange((decimal)audit[6], before, Stamp(DateTime.Now));
        }

        [Fact]
        public void NoSaleDrawerOpeningIsAuditedWithoutPrinter()
        {
            Till.Open("T_YsAbnormality");
            decimal before = Stamp(DateTime.Now);

            // 同无销售开钱箱：发开钱箱指令，并记录异常
            PrintDeviceHelper.LptOpenBox();
            // The drawer command is sent before the audit call, matching the order the comment
            // above gives.
            AuditAbnormalHelper.NoSaleOpenBox(DateTime.Now);

            DataRow audit = Assert.Single(Till.Query(@"Select Abnormality_Type,ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,SellMaster_Code,
                Abnormality_Time From T_YsAbnormality").AsEnumerable());
            // No sale is tied to this opening, so SellMaster_Code is expected to be DBNull.
            Assert.Equal(new object[] { 2010m, 1m, "便利店", "7", "张三", DBNull.Value }, audit.ItemArray.Take(6));
            Assert.InRange((decimal)audit[6], before, Stamp(DateTime.Now));
        }
    }
}
