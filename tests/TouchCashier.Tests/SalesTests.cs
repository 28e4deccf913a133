/*
 * Tests the sales-screen line logic against a local database. Each test calls Open to reset the
 * configuration, seed three goods and rebuild the commodity and promotion caches. Some then call
 * Promote to add one promotion, which must come after Open because it rereads the cache Open
 * loaded. Goods are entered through Scan, or through the SalesCommodity and audit calls the
 * screen's buttons make. Line and Total read the results back from the sale table, and Audits or
 * direct queries check the abnormality tables.
 */
using System;
using System.Data;
using System.Linq;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Promotion;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Sales;
using Xunit;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 销售界面的商品行：录入、改数量/价格、折扣、删除、会员价、挂单取单与促销
    /// </summary>
    public class SalesTests
    {
        /// <summary>本店商品（条码、零售价、会员价）从T_CommodityEx读入缓存，促销清空，返回空的销售商品表</summary>
        static DataTable Open(string priceAccuracy = "2")
        {
            // Names every table the tests write or read: goods, promotions, held orders, and the
            // audit header and detail tables.
            Till.Open("T_CommodityEx", "T_Promotion_New", "T_SellData_Bak", "T_YsAbnormality", "T_YsAbnormalityDetail");
            // Matches the BusinessType 1000 written on each seeded commodity row below.
            LocalConfig.ShopInfo.BusinessType = "1000";
            LocalConfig.Price_Accuracy = priceAccuracy;
            // Every optional pricing mode starts off, so each test turns on only the mode it
            // checks.
            LocalConfig.IsOverlayCommodity = LocalConfig.IsMaterial = LocalConfig.IsRepeatDiscount = LocalConfig.IsMemberPrice = false;
            LocalConfig.MemberCode = "";
            var goods = new[] { ("6901", 10m, 9m), ("6902", 6m, 5m), ("6903", 2.35m, 2.2m) };
            // Seeds IDs and Commodity_Code 1..3 in array order. The held-order rows in
            // HeldOrderIsRecalledAndLateRecallIsAudited reuse codes 1 and 2 for 6901 and 6902.
            SyBaseHelper.ExecuteSqlTran(goods.Select((g, i) => $@"Insert Into T_CommodityEx (CommodityEx_ID,ServerpartCode,Commodity_Code,Commodity_Barcode,
                Commodity_Name,Commodity_RetailPrice,Commodity_MemberPrice,MeteringMethod,IsValid,BusinessType,ServerpartShop_ID,DownloadDate)
                Values ({i + 1},'330001','{i + 1}','{g.Item1}','商品{g.Item1}',{g.Item2},{g.Item3},1,1,1000,1,'2024/05/01 08:00:00')").ToList());
            string log = "";
            LocalConfig.List_Commodity = SalesBaseData.GetCommodity(ref log);
            LocalConfig.List_SalesPromote = PromotionSaleHelper.SalesPromotionRead();
            return SalesCommodity.GetCommodityTableStructure();
        }

        /// <summary>有效期内的促销写入T_Promotion_New，并按销售界面的方式重读促销缓存</summary>
        static void Promote(int type, string main, string mainAmount, string auxiliary, string auxiliaryAmount)
        {
            // Uses a fixed ID and a validity span wide enough to be current whenever the test
            // runs. Tests add at most one promotion, so
            // SpendGiftChosenAtCheckoutIsFreeUntilPaymentIsCancelled can take
            // List_SalesPromote[0].
            SyBaseHelper.ExecuteSqlTran($@"Insert Into T_Promotion_New (Promotion_ID,ServerpartCode,ShopCode,Promotion_StartDate,Promotion_EndDate,
                Promotion_Type,Promotion_Name,Commodity_Main,Commodity_MainAmount,Commodity_Auxiliary,Commodity_AuxiliaryAmount,Promotion_Explain,Promotion_State)
                Values (7,'330001','001','2000/01/01 00:00:00','2099/12/31 00:00:00',{type},'促销{type}','{main}','{mainAmount}','{auxiliary}','{auxiliaryAmount}','说明',1)");
            LocalConfig.List_SalesPromote = PromotionSaleHelper.SalesPromotionRead();
        }

        /// <summary>同条码框回车（OrdinaryMode）：按条码取缓存商品录入销售表</summary>
        static DataRow Scan(DataTable sale, string barcode, decimal count = 1)
        {
            // The member-price argument is true only when member pricing is on and a member code
            // is set. In MemberPriceAppliesToScannedAndUndiscountedLines, goods scanned before
            // MemberCode is assigned still go in at retail.
            return SalesCommodity.TouchInputSale(LocalConfig.List_Commodity.Find(p => p.Commodity_Barcode == barcode), sale, LocalConfig.IsOverlayCommodity,
                count, LocalConfig.IsMemberPrice && !string.IsNullOrWhiteSpace(LocalConfig.MemberCode), true);
        }

        /// <summary>
        /// Sums price over every row, including negative coupon and gift-discount rows, so it is
        /// the amount payable.
        /// </summary>
        static decimal Total(DataTable sale) => (decimal)sale.Compute("Sum(price)", "");

        /// <summary>
        /// Fixes the order count, actual unit price, line amount, discount_rate used by all Line
        /// assertions. The asserted values show discount_rate as retail times count minus amount,
        /// e.g. 3×10−25 = 5.
        /// </summary>
        static object[] Line(DataRow row) => new[] { row["count"], row["actualprice"], row["price"], row["discount_rate"] };

        /// <summary>同删除按钮：被清除的商品行记入异常明细</summary>
        static AbnormalCommodityModel Abnormal(DataRow row, int line) => new AbnormalCommodityModel { CommodityBarCode = row["commodity_barcode"].ToString(),
            CommodityCount = (decimal)row["count"], CommodityPrice = (decimal)row["commodity_retailprice"], DiscountPrice = (decimal)row["discount_rate"],
            TotalAmount = (decimal)row["price"], SerialRowNum = line, OperateTime = DateTime.Now };

        /// <summary>
        /// Sorted by type so assertions compare the set of audit kinds written, not their insertion
        /// order.
        /// </summary>
        static decimal[] Audits() => Till.Query("Select Abnormality_Type From T_YsAbnormality Order By Abnormality_Type").AsEnumerable().Select(r => (decimal)r[0]).ToArray();

        [Fact]
        public void ScannedGoodsAreRoundedAndRepeatsMergeIntoOneLine()
        {
            DataTable sale = Open("1");
            // With overlay on, a repeated barcode adds to the existing line instead of opening a
            // new one.
            LocalConfig.IsOverlayCommodity = true;

            Scan(sale, "6903");
            Scan(sale, "6901");
            Scan(sale, "6901", 3);

            Assert.Equal(2, sale.Rows.Count);
            // At accuracy "1", 2.35 becomes 2.4 and discount_rate goes negative, −0.05, because
            // the rounding raised the price.
            Assert.Equal(new object[] { 1m, 2.35m, 2.4m, -0.05m }, Line(sale.Rows[0]));
            // The second and third scans merged: 1 + 3 = 4 units at 10 gives 40.
            Assert.Equal(new object[] { 4m, 10m, 40m, 0m }, Line(sale.Rows[1]));
        }

        [Fact]
        public void ChangedQuantityAndPriceRepriceTheLineAndAreAudited()
        {
            DataTable sale = Open("1");
            DataRow row = Scan(sale, "6901");

            SalesCommodity.ChangeData(3, 8.33m, row, sale, false);
            AuditAbnormalHelper.RevisionPrice(DateTime.Now);

            // 3 × 8.33 = 24.99 rounds to 25 at one decimal, and the reduction is 30 − 25 = 5.
            Assert.Equal(new object[] { 3m, 8.33m, 25m, 5m }, Line(row));
            // A manual price change is recorded as audit type 3020.
            Assert.Equal(new[] { 3020m }, Audits());
        }

        [Theory]
        [InlineData(false, 16)]
        [InlineData(true, 14.4)]
        public void LineRateAndWholeOrderDiscounts(bool repeatDiscount, decimal lineAmount)
        {
            DataTable sale = Open();
            LocalConfig.IsRepeatDiscount = repeatDiscount;
            DataRow row = Scan(sale, "6901");
            // Sets the line to 2 units at 9, an amount of 18 against a retail value of 20.
            SalesCommodity.ChangeData(2, 9m, row, sale, false);

            // 单品打8折；整单优惠5元成为负的“销售优惠”行
            SalesCommodity.TableDisCount(0.8m, row, LocalConfig.IsRepeatDiscount);
            AuditAbnormalHelper.DiscoutRow(DateTime.Now);
            SalesCommodity.CouponAdd(sale, 5m, "销售优惠");
            AuditAbnormalHelper.DiscoutAll(DateTime.Now);

            // Without repeat discounting the 0.8 rate applies to the retail value, 20 × 0.8 = 16.
            // With it, the rate applies to the already reduced 18, giving 14.4.
            Assert.Equal(lineAmount, row["price"]);
            Assert.Equal(20m - lineAmount, row["discount_rate"]);
            // The whole-order discount becomes a separate second row with its own barcode and
            // symbol and a price of −5.
            Assert.Equal(new object[] { "99999995", "T-4", -5m }, new[] { sale.Rows[1]["commodity_barcode"], sale.Rows[1]["commodity_symbol"], sale.Rows[1]["price"] });
            Assert.Equal(lineAmount - 5m, Total(sale));
            // The line discount and the whole-order discount are audited as 3030 and 3040.
            Assert.Equal(new[] { 3030m, 3040m }, Audits());
        }

        [Fact]
        public void DeletedLineRechecksPromotionAndClearedSaleIsAudited()
        {
            DataTable sale = Open();
            Promote(1040, "6901", "2", "", "5");
            Scan(sale, "6901");
            Scan(sale, "6901");
            Scan(sale, "6902");
            // 26 at retail minus 5 while two 6901 units satisfy the promotion's main amount of 2.
            Assert.Equal(21m, Total(sale));

            // 同删除行按钮：记录单行清除后移除该行，促销重新判断
            DataRow deleted = sale.Select("commodity_barcode = '6901'")[1];
            AuditAbnormalHelper.ProdectDeleteRow(Abnormal(deleted, 1));
            SalesCommodity.TableRemove(deleted, sale);
            // With one 6901 left the 5 reduction is withdrawn: 10 + 6 = 16.
            Assert.Equal(16m, Total(sale));
            Assert.Equal(2, sale.Rows.Count);

            // 同清空按钮：整单清除记录带全部商品明细
            AuditAbnormalHelper.ProdectDeleteAll(DateTime.Now, 2, 16, sale.AsEnumerable().Select((r, i) => Abnormal(r, i + 1)).ToList());

            // A single-line clear is type 1010 and a whole-sale clear is type 1020.
            Assert.Equal(new[] { 1010m, 1020m }, Audits());
            // One detail row for the deleted line plus two for the lines in the cleared sale.
            Assert.Equal(3, Till.Query("Select 1 From T_YsAbnormalityDetail").Rows.Count);
        }

        [Fact]
        public void MemberPriceAppliesToScannedAndUndiscountedLines()
        {
            DataTable sale = Open();
            LocalConfig.IsMemberPrice = true;
            DataRow retail = Scan(sale, "6901");
            DataRow discounted = Scan(sale, "6902");
            SalesCommodity.TableDisCount(0.5m, discounted, false);
            SalesCommodity.CouponAdd(sale, 1m);

            // 识别会员后：已录入的原价商品改会员价，已优惠的行与优惠行不变，之后录入的商品直接按会员价
            LocalConfig.MemberCode = "M1";
            // Applies member prices to lines already in the table once MemberCode is set.
            SalesCommodity.MemberChange(sale, null);
            DataRow member = Scan(sale, "6903");

            // 6901 drops from 10 to its member price 9, a reduction of 1.
            Assert.Equal(new object[] { 1m, 9m, 9m, 1m }, Line(retail));
            // The half-price line keeps its 3 instead of taking the member price 5.
            Assert.Equal(3m, discounted["price"]);
            // Scanned after identification, 6903 goes straight in at its member price 2.2, a
            // reduction of 0.15 from 2.35.
            Assert.Equal(new object[] { 1m, 2.2m, 2.2m, 0.15m }, Line(member));
            // 9 + 3 − 1 coupon + 2.2 = 13.2.
            Assert.Equal(13.2m, Total(sale));
        }

        [Theory]
        [InlineData(false, 24)]
        [InlineData(true, 23)]
        public void HeldOrderIsRecalledAndLateRecallIsAudited(bool member, decimal total)
        {
            DataTable sale = Open();
            // Built from whole hours and minutes so it has no seconds, matching the timestamp
            // written to the table. A negative minute offset early in the hour rolls back into the
            // previous hour.
            DateTime held = DateTime.Today.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute - 20);
            // 挂单（TakeInOrder的参数含WPF窗口，Mono下不能调用）按其写入的列：商品、数量、零售价、实售价、金额、会员价
            SyBaseHelper.ExecuteSqlTran(new[] { ("6901", 2, 10, 9, 18, 9), ("6902", 1, 6, 6, 6, 5) }.Select((g, i) => $@"Insert Into T_SellData_Bak (SellData_ID,SellData_Date,
                ServerpartCode,ShopCode,MachineCode,Commodity_Code,SellCount,SellPrice,OffPrice,FactAmount,Commodity_Name,InputCode,LineNum,MeteringMethod,TicketCode,Commodity_MemberPrice)
                Values ({i + 1},'{held:yyyy/MM/dd HH:mm:ss}','330001','001','7','{i + 1}',{g.Item2},{g.Item3},{g.Item4},{g.Item5},'商品{g.Item1}','{g.Item1}',{i + 1},1,'H1',{g.Item6})").ToList());
            // Clearing the cached count makes Count_TakeOutOrder read the held tickets again,
            // finding the single ticket H1.
            LocalConfig.count_TakeOutOrder = null;
            Assert.Equal(1, LocalConfig.Count_TakeOutOrder);
            Assert.Equal(held, LocalConfig.Date_TakeOutOrder);

            // 取单窗口读出该挂单，放回销售表（超过15分钟记为异常交易）
            LocalConfig.Date_LocalDateTime = DateTime.Now;
            // The member flag decides whether recalled lines take their stored member price.
            SalesCommodity.TableRowsAdd(Till.Query("Select * From T_SellData_Bak Order By LineNum"), sale, member);

            // 6901 comes back as stored: 2 units at 9, 18, a reduction of 2 from 20.
            Assert.Equal(new object[] { 2m, 9m, 18m, 2m }, Line(sale.Rows[0]));
            // Without the member flag 18 + 6 = 24. With it, 6902 takes its member price 5: 18 + 5
            // = 23.
            Assert.Equal(total, Total(sale));
            // The late recall is audited as 1040 with 3 units in total and the recalled amount.
            Assert.Equal(new object[] { 1040m, 3m, total }, Till.Query("Select Abnormality_Type,Commotity_Count,TotalAmount From T_YsAbnormality").Rows[0].ItemArray);
            // One detail row per recalled line.
            Assert.Equal(2, Till.Query("Select 1 From T_YsAbnormalityDetail").Rows.Count);
        }

        [Fact]
        public void QuantityChangeAppliesAndWithdrawsSpecialPrice()
        {
            DataTable sale = Open();
            Promote(1000, "6901", "20", "", "8");
            DataRow row = Scan(sale, "6901");
            // One unit does not reach the main amount of 20, so it sells at retail.
            Assert.Equal(10m, row["price"]);

            SalesCommodity.ChangeData(2, 10m, row, sale, false);
            // Two units bring the retail value to 20 and the special price 8 applies: 2 × 8 = 16,
            // a reduction of 4.
            Assert.Equal(new object[] { 2m, 8m, 16m, 4m }, Line(row));

            SalesCommodity.ChangeData(1, 8m, row, sale, false);
            // Dropping back to one unit restores the retail price 10.
            Assert.Equal(new object[] { 1m, 10m, 10m, 0m }, Line(row));
        }

        [Fact]
        public void QuantityChangeOfBundleItemKeepsBundleCount()
        {
            DataTable sale = Open();
            Promote(2041, "6901|6903", "1|1", "6902", "5|1");
            foreach (string barcode in new[] { "6901", "6903", "6901" }) Scan(sale, barcode);
            DataRow row = Scan(sale, "6902");

            // 搭配商品改为2份：只够2组，优惠(6-5)×2
            SalesCommodity.ChangeData(2, 6m, row, sale, false);
            // Undiscounted, 10 + 2.35 + 10 + 6 × 2 = 34.35, minus the 2 noted above, gives 32.35.
            Assert.Equal(32.35m, Total(sale));
        }

        [Fact]
        public void SpendGiftChosenAtCheckoutIsFreeUntilPaymentIsCancelled()
        {
            DataTable sale = Open();
            Promote(2019, "6901", "20", "6902", "1");
            Scan(sale, "6901");
            Scan(sale, "6901");

            // 同结算：赠品选择窗口（SalesPromotionOption）给出的赠品行经促销计算后录入
            DataRow gift = sale.NewRow();
            // Copies every column of the first line, then overwrites only the barcode, prices and
            // promotion link, so the gift enters with no promotion yet applied.
            gift.ItemArray = sale.Rows[0].ItemArray;
            gift["commodity_barcode"] = "6902";
            gift["commodity_retailprice"] = gift["price"] = gift["actualprice"] = 6m;
            gift["promotionid"] = DBNull.Value;
            gift = SalesCommodity.KeyInputSale(PromotionSaleHelper.SalesPromotionCheck(LocalConfig.List_SalesPromote[0], gift, sale, false), sale, false, 1, false, false);
            // The gift keeps its price 6, but a fourth row offsets it, leaving the total at the 20
            // of the two mains.
            Assert.Equal(new object[] { 6m, 20m, 4 }, new object[] { gift["price"], Total(sale), sale.Rows.Count });

            // 取消支付：移除赠品行，赠品优惠行随之撤销
            SalesCommodity.TableRemove(gift, sale);
            // Removing the gift also removes its offsetting row, leaving the two original lines.
            Assert.Equal(new object[] { 20m, 2 }, new object[] { Total(sale), sale.Rows.Count });
        }

        [Theory]
        [InlineData(1010, "6901|6902", "2", "", "0.5", "6903,6902,6901", 15.35)]
        [InlineData(1041, "6901|6902", "15", "", "4", "6901,6902", 12)]
        [InlineData(1050, "6901", "10", "6902", "1", "6901,6902", 11)]
        [InlineData(2010, "6901", "2", "6902", "1", "6901,6901,6902", 20)]
        [InlineData(2011, "6901", "2", "6902", "1", "6902,6901,6901", 20)]
        [InlineData(2012, "6901", "2", "", "1", "6901,6901,6901", 20)]
        [InlineData(2013, "6901|6902", "2", "", "1", "6901,6902,6901", 16)]
        [InlineData(2019, "6901", "20", "6902", "1", "6901,6901,6902,6901", 30)]
        [InlineData(2040, "6901", "1", "6902", "5|1", "6901,6902", 15)]
        [InlineData(2041, "6901|6903", "1|1", "6902", "5|1", "6901,6903,6902,6902", 22.35)]
        public void PromotionTypesPriceTheSale(int type, string main, string mainAmount, string auxiliary, string auxiliaryAmount, string scans, decimal total)
        {
            DataTable sale = Open();
            Promote(type, main, mainAmount, auxiliary, auxiliaryAmount);

            foreach (string barcode in scans.Split(','))
            {
                Scan(sale, barcode);
            }

            // Raw totals are 18.35, 16, 16, 26, 26, 30, 26, 36, 16 and 24.35. The expected values
            // correspond to reductions of 3, 4, 5, 6, 6, 10, 10, 6, 1 and 2.
            Assert.Equal(total, Total(sale));
        }
    }
}
