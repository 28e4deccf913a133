/*
 * Loads the promotions active now for this shop, reprices an in-memory cart DataTable whenever an
 * item is added or a line's count changes, and saves one record per promotion used in a sale.
 * SalesPromotionCheck routes each call to one handler per Promotion_Type. The handlers split the
 * promotion's "|"-separated barcode and amount lists and sum the cart rows already tagged with the
 * same promotionid. They then either rewrite the prices of item rows or keep one negative discount
 * line per promotion, whose barcode is "9999" plus the id padded to nine digits. A newly added
 * goodsRow is not yet in goodsTable, so handlers fold its count or price in themselves unless
 * isChangeCount is true. Every handler stamps promotionid and promotionname onto goodsRow, and
 * later Compute and Select filters and SavePromotionRecord depend on those tags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using TouchCashier.Model;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Promotion
{
    /// <summary>
    /// Holds no fields and every method is static. The only state is the cart DataTable the caller
    /// passes in, the database reached through SyBaseHelper, and LocalConfig, which supplies shop
    /// codes, id sequences, the loaded promotion list and the overlay flag.
    /// </summary>
    class PromotionSaleHelper
    {
        /// <summary>
        /// 返回查询促销活动的数据
        /// </summary>
        /// <returns>促销活动列表</returns>
        public static List<SalesPromotionModel> SalesPromotionRead()
        {
            // The WHERE clause keeps promotions with state 1 whose start and end dates enclose the
            // database's current time, for the service area and shop codes held in LocalConfig. A
            // promotion that starts later therefore appears only after this method is called
            // again.
            try
            {
                // Rows are passed through a JSON round trip so the DataTable columns map onto
                // SalesPromotionModel properties by name.
                List<SalesPromotionModel> promotionList = JsonConvert.DeserializeObject<List<SalesPromotionModel>>(JsonConvert.SerializeObject(SyBaseHelper.QueryOdbc(
                            @"SELECT A.PROMOTION_ID,A.SERVERPARTCODE,A.SHOPCODE,A.PROMOTION_STARTDATE,
                                A.PROMOTION_ENDDATE,A.PROMOTION_TYPE,A.PROMOTION_NAME,A.TICKET_PREFIX,
                                A.COMMODITY_MAIN,A.COMMODITY_MAINAMOUNT,A.COMMODITY_AUXILIARY,
                                A.COMMODITY_AUXILIARYAMOUNT,A.PROMOTION_EXPLAIN,A.PROMOTION_STATE
			                FROM T_PROMOTION_NEW A
			                WHERE  A.SERVERPARTCODE ='" + LocalConfig.Code_ServerPart + @"' AND 
                                A.SHOPCODE ='" + LocalConfig.Code_Shop + @"' AND A.PROMOTION_STATE = 1 AND 
                                A.PROMOTION_STARTDATE <= NOW() AND A.PROMOTION_ENDDATE >= NOW()").Tables[0]));
                // When no promotion matches, the table serializes to an empty JSON array and the
                // caller gets an empty list. That result is distinct from the null returned on
                // failure.
                return promotionList;
            }
            catch (Exception ex)
            {
                // Database, ODBC and JSON mapping errors all end up here. Only the exception
                // message is logged, not the stack trace.
                LoggerHelper.WriteLogger("获取促销活动失败。原因：" + ex.Message);
                // Null, not an empty list, signals a load failure. Callers must check for it.
                return null;
            }
        }

        /// <summary>
        /// 保存会员促销活动流水信息,包含事物和流水号
        /// </summary>
        /// <param name="promotionRecordDate">操作日期</param>
        /// <param name="promotionRecordData">促销信息记录</param>
        /// <returns>返回保存成功与否</returns>
        public static bool SavePromotionRecord(DateTime promotionRecordDate, DataTable promotionRecordData)
        {
            // Any exception raised while grouping, reserving the sequence, creating codes or
            // running the transaction is logged and turned into false, so callers only ever see
            // true or false.
            try
            {
                List<string> InsertSQLList = new List<string>();
                // The synthetic discount lines carry a promotionid too, so they join their
                // promotion's group. Their negative price lowers Promotion_Amount and their
                // discount_rate adds to Promotion_OffAmount. Example: two items at price 10.00
                // with discount 0, plus a discount line with price -4.00 and discount 4, give an
                // amount of 16 and an off-amount of 4. Field<decimal> throws on DBNull or on a
                // non-decimal column, which aborts the whole save.
                var queryGroupList = from t in promotionRecordData.Select("promotionid is not null").AsEnumerable()
                                     group t by new { promotionid = t.Field<decimal>("promotionid"), promotionname = t.Field<string>("promotionname") } into m
                                     select new { Promotion_ID = m.Key.promotionid, Promotion_Name = m.Key.promotionname, Promotion_Amount = m.Sum(n => n.Field<decimal>("price")), Promotion_OffAmount = m.Sum(n => n.Field<decimal>("discount_rate")) };

                // The query is deferred, so each ToList call runs the grouping again over the
                // table's current rows. The table is only read inside this method, so every run
                // gives the same groups.
                if (queryGroupList != null && queryGroupList.ToList().Count() > 0)
                {
                    // One sequence value is reserved and then incremented locally, so all inserts
                    // of this sale get consecutive ids.
                    int int_PromotionRecordID = LocalConfig.CreateNextSequence("T_PromotionRecord", "PromotionRecord_ID", "1=1");
                    // Each group yields at most one insert statement. The statements are only
                    // collected here and are executed together after the loop.
                    queryGroupList.ToList().ForEach(p =>
                    {
                        // The row filter quotes the id as a string. promotionid is compared as
                        // text by DataTable.Select.
                        DataRow[] promotionRows = promotionRecordData.Select(string.Format("promotionid='{0}'", p.Promotion_ID));
                        // promotionRows holds the promotion's item rows and also its discount
                        // line, if one exists.
                        if (promotionRows != null && promotionRows.Length > 0)
                        {
                            // Built up below as the readable list of items that the promotion
                            // covered in this sale.
                            string str_PromotionRecordCommodity = string.Empty;
                            // Stays 0 when no row of the promotion is priced below retail, for
                            // example when the whole benefit sits on a discount line and the item
                            // rows keep their retail price.
                            decimal promotionMainCount = 0;
                            // The count reported is the number of units actually sold below
                            // retail, not all units in the promotion.
                            if (promotionRecordData.Select(string.Format("promotionid='{0}' and actualprice < commodity_retailprice", p.Promotion_ID)).Length > 0)
                            {
                                // The promotion's discount line also passes this filter, because
                                // its negative actualprice is below its retail price of 0. It has
                                // count 0, though, and adds nothing. Compute yields DBNull only if
                                // every matched count is null.
                                object tempCount = promotionRecordData.Compute("sum(count)", string.Format("promotionid='{0}' and actualprice < commodity_retailprice", p.Promotion_ID));
                                if (tempCount != null && tempCount != DBNull.Value)
                                {
                                    // The unboxing cast requires the count column to be decimal.
                                    // Sum over a decimal column returns a boxed decimal, which
                                    // satisfies it.
                                    promotionMainCount = (decimal)tempCount;
                                }
                            }
                            // Grouping by barcode and name merges several rows of the same item
                            // into one entry with their counts added. The discount line forms an
                            // entry of its own with count 0.
                            var queryCommodityList = from t in promotionRows.AsEnumerable()
                                                     group t by new { commodity_barcode = t.Field<string>("commodity_barcode"), commodity_name = t.Field<string>("commodity_name") } into m
                                                     select new { Commodity_Barcode = m.Key.commodity_barcode, Commodity_Name = m.Key.commodity_name, Commodity_Count = m.Sum(n => n.Field<decimal>("count")) };
                            if (queryCommodityList.ToList().Count > 0)
                            {
                                // Entries are appended in group order. GroupBy keeps the order in
                                // which each barcode first appears in promotionRows.
                                queryCommodityList.ToList().ForEach(q =>
                                {
                                    // The format is name[barcode]*count with entries separated by
                                    // "|". Example: Tea[123]*2|Cake[456]*1.
                                    str_PromotionRecordCommodity = str_PromotionRecordCommodity + (string.IsNullOrWhiteSpace(str_PromotionRecordCommodity) ? "" : "|") + q.Commodity_Name + "[" + q.Commodity_Barcode + "]*" + q.Commodity_Count.ToString();
                                });
                            }
                            // A group whose text stays blank is skipped and does not use up a
                            // record id.
                            if (!string.IsNullOrWhiteSpace(str_PromotionRecordCommodity))
                            {
                                // Each record gets its own code from LocalConfig, separate from
                                // the numeric id taken from the sequence.
                                string str_PromotionRecordCode = LocalConfig.CreateUniqueCode();
                                // Single quotes in the promotion name and the commodity text are
                                // doubled so these values stay inside their SQL string literals.
                                // The date and the decimals are formatted by string.Format under
                                // the current culture. The database's DATETIME function must
                                // accept the resulting date text.
                                InsertSQLList.Add(string.Format(@"INSERT INTO T_PROMOTIONRECORD 
                                        (PROMOTIONRECORD_ID,PROMOTIONRECORD_CODE,PROMOTION_ID,PROMOTION_NAME,
                                        SERVERPARTCODE,SHOPCODE,MACHINECODE,PROMOTIONRECORD_DATE,PROMOTIONRECORD_COMMODITY,
                                        PROMOTIONRECORD_COUNT,PROMOTIONRECORD_AMOUNT,PROMOTIONRECORD_OFFAMOUNT)
                                    VALUES 
                                        ({0},'{1}',{2},'{3}',
                                        '{4}','{5}','{6}',
                                        DATETIME('{7}'),'{8}',
                                        {9},{10},{11} )",
                                      int_PromotionRecordID, str_PromotionRecordCode, p.Promotion_ID, (p.Promotion_Name ?? "").Replace("'", "''"),
                                      LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                                      promotionRecordDate, str_PromotionRecordCommodity.Replace("'", "''"),
                                      promotionMainCount, p.Promotion_Amount, p.Promotion_OffAmount
                                    ));
                                // The id advances only after a statement has been added, so
                                // skipped groups leave no gaps in the ids used.
                                int_PromotionRecordID++;
                            }
                        }
                    });
                }
                if (InsertSQLList.Count > 0)
                {
                    // All records of one sale are written in a single transaction, so either all
                    // of them are saved or none are.
                    SyBaseHelper.ExecuteSqlTran(InsertSQLList);
                }
                // This returns true also when there is nothing to save.
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("促销流水[T_PromotionRecord]保存失败：" + ex.Message);
                // False tells the caller only that saving failed. The reason is written only to
                // the log.
                return false;
            }
        }

        /// <summary>
        /// 判断当前商品是否满足促销条件
        /// 以便加上促销价
        /// </summary>
        /// <param name="goodsRow">要购买的商品信息(促销商品信息也可以，但是调用时要注意防止修改到所有的促销商品)</param>
        /// <param name="goodsTable">购物车商品信息</param>
        /// <returns>返回商品信息</returns>
        public static DataRow SalesPromotionCheck(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount = false)
        {
            // Each handler mutates goodsRow and may add or remove the promotion's discount line in
            // goodsTable. Unknown types leave the row unchanged.
            switch (salesPromotion.Promotion_Type)
            {
                // Types 1000, 1050, 2012 and 2013 change the prices of item rows directly. The
                // other listed types leave item prices alone and express the benefit as one
                // negative discount line per promotion.
                case 1000: PromotionPrice1000(salesPromotion, goodsRow, goodsTable, isChangeCount);//指定商品，特价
                    break;
                case 1010: PromotionDiscount1010(salesPromotion, goodsRow, goodsTable, isChangeCount);//折扣
                    break;
                case 1040: PromotionReducePrice1040(salesPromotion, goodsRow, goodsTable, isChangeCount);//按主商品满500减50
                    break;
                case 1041: PromotionReducePrice1041(salesPromotion, goodsRow, goodsTable, isChangeCount);//按加菜品满500减100,按实际消费金额消费满减
                    break;
                case 1050: PromotionMarkupPrice1050(salesPromotion, goodsRow, goodsTable, isChangeCount);//第2份0元，第二份第二道菜折扣价
                    break;
                case 2010: PromotionGive2010(salesPromotion, goodsRow, goodsTable, isChangeCount);//买多少，送多少1，主商品在条件一，优惠价涉及到区间商品
                    break;
                case 2011: PromotionGive2011(salesPromotion, goodsRow, goodsTable, isChangeCount);//买多少，送多少2，主商品在条件二，优惠价涉及到区间商品
                    break;
                case 2012: PromotionMultiGive2012(salesPromotion, goodsRow, goodsTable, isChangeCount);//满赠1，主商品在条件一
                    break;
                case 2013: PromotionMultiGive2013(salesPromotion, goodsRow, goodsTable, isChangeCount);//满赠2，主商品在条件二
                    break;
                case 2019: PromotionGive2019(salesPromotion, goodsRow, goodsTable, isChangeCount);//满消费赠送菜品
                    break;
                case 2040: PromotionMarkupPrice2040(salesPromotion, goodsRow, goodsTable, isChangeCount);//买x份减y金额
                    break;
                case 2041: PromotionMarkupPrice2041(salesPromotion, goodsRow, goodsTable, isChangeCount);//钜惠活动2041，不能按份，只能满金额
                    break;

                default:
                    break;
            }
            // The same goodsRow instance is returned after it has been modified in place.
            return goodsRow;
        }

        /// <summary>
        /// 指定商品特价促销
        /// </summary>
        public static void PromotionPrice1000(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // The incoming row's retail price is used for the whole barcode group. It is parsed
            // from the cell's text, so an empty or DBNull value throws FormatException, and this
            // handler has no catch to stop it.
            decimal commodity_RetailPrice = decimal.Parse(goodsRow["commodity_retailprice"].ToString());
            decimal commodity_Count = 0;
            // Counts the units of this barcode already tagged with this promotion. When nothing
            // matches, Compute returns DBNull, whose text is empty, so TryParse fails and the
            // count stays 0. Every handler's TryParse-over-Compute sums fall back to 0 the same
            // way.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "commodity_barcode = '" + goodsRow["commodity_barcode"].ToString() + "' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'").ToString(), out commodity_Count);
            // Commodity_Main is a "|"-separated barcode list, and both amount lists are read at
            // the same index as it.
            string[] promoteMainArr = salesPromotion.Commodity_Main.Split('|');
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            // Slot 0 of Commodity_MainAmount is the default threshold. It is compared below with
            // quantity times retail price, so it is a money amount.
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // Slot 0 of Commodity_AuxiliaryAmount is the default special unit price.
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                // If a barcode appears more than once in the list, the last match decides the
                // amounts.
                if (promoteMainArr[i] == goodsRow["commodity_barcode"].ToString())
                {
                    // The per-barcode price applies only when the amount list has an entry at the
                    // same index. Otherwise slot 0 is used for both amounts.
                    if (promoteMainAmountArr.Length >= (i + 1))
                    {
                        // Only the main amount list's length is checked before both lists are
                        // indexed, so Commodity_AuxiliaryAmount needs at least as many entries as
                        // Commodity_MainAmount for a matched index.
                        promoteMainAmount = decimal.Parse(promoteMainAmountArr[i]);
                        promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[i]);
                    }
                }
            }
            // These are the earlier lines of this barcode. A goodsRow that is being added is not
            // among them yet and is repriced separately after the loop.
            DataRow[] discountRows = goodsTable.Select("commodity_barcode = '" + goodsRow["commodity_barcode"] + "' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' ");
            // The whole group of this barcode qualifies once its quantity (plus the new unit)
            // times retail reaches the threshold. Below it, every existing row reverts to retail.
            if ((commodity_Count + (isChangeCount ? 0 : 1)) * commodity_RetailPrice >= promoteMainAmount)
            {
                // Example: threshold 30, retail 12, two units in the cart and one being added
                // gives (2+1)×12 = 36. That qualifies, so every undiscounted row of the barcode
                // gets the special price.
                for (int i = 0; i < discountRows.Length; i++)
                {
                    // Rows already carrying a discount are left untouched so their earlier values
                    // are not overwritten.
                    if ((decimal)discountRows[i]["discount_rate"] == 0)
                    {
                        decimal goodsCount = 0;
                        decimal.TryParse(discountRows[i]["count"].ToString(), out goodsCount);
                        // Prices are written as "F2" text and rely on the columns' types to
                        // convert them. Each row's total is its own count times the special unit
                        // price.
                        discountRows[i]["price"] = (goodsCount * promoteAuxiliaryAmount).ToString("F2");
                        // Example: retail 12, special 9, count 2 gives price 18.00 and discount
                        // 6.00.
                        discountRows[i]["discount_rate"] = ((commodity_RetailPrice - promoteAuxiliaryAmount) * goodsCount).ToString("F2");
                        discountRows[i]["actualprice"] = promoteAuxiliaryAmount.ToString("F2");
                        discountRows[i]["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    }
                }
                // goodsRow is repriced unconditionally. After a count change its price and
                // discount follow the new count, even though the loop skipped the row because it
                // already had a discount.
                decimal goodsRowCount = decimal.Parse(goodsRow["count"].ToString());
                goodsRow["price"] = (goodsRowCount * promoteAuxiliaryAmount).ToString("F2");
                goodsRow["discount_rate"] = ((commodity_RetailPrice - promoteAuxiliaryAmount) * goodsRowCount).ToString("F2");
                goodsRow["actualprice"] = promoteAuxiliaryAmount.ToString("F2");
                goodsRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
            }
            else
            {
                // Below the threshold every row of the barcode in the table returns to retail with
                // no ticket prefix. A goodsRow that is not yet in the table keeps the prices the
                // caller gave it.
                for (int i = 0; i < discountRows.Length; i++)
                {
                    decimal goodsCount = 0;
                    decimal.TryParse(discountRows[i]["count"].ToString(), out goodsCount);
                    discountRows[i]["price"] = (goodsCount * commodity_RetailPrice).ToString("F2");
                    discountRows[i]["discount_rate"] = 0;
                    discountRows[i]["actualprice"] = commodity_RetailPrice.ToString("F2");
                    discountRows[i]["ticketprefix"] = "";
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            // Tags the row with its own barcode in ConditionPromotion. This handler's own sums
            // filter on commodity_barcode instead.
            goodsRow["ConditionPromotion"] = goodsRow["commodity_barcode"].ToString();
            // Setting promotionid is what makes this row count in the next call's Sum(count) for
            // the same barcode.
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 按主商品满XX个，优惠XX金额，多笔优惠合并为同一笔
        /// </summary>
        public static void PromotionDiscount1010(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // This is the synthetic barcode for the promotion's single discount line, padded to 9
            // digits. Example: promotion 12 gives 9999000000012. The line is excluded from the
            // totals and updated in place rather than duplicated.
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            // Written to commodity_symbol on the discount line. Every handler that keeps a
            // discount line uses this same symbol.
            string str_Symbol = "T-3";
            // Slot 0 of Commodity_MainAmount is the number of items that make up one set.
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            decimal promoteMainAmount2 = promoteMainAmountArr.Length > 1 ? decimal.Parse(promoteMainAmountArr[1]) : 0;
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // Slot 0 of Commodity_AuxiliaryAmount is the fraction of the price still paid. One
            // minus it is taken off the cheapest qualifying retail price for each full set.
            decimal promoteDiscount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            decimal commodity_MainCount = 0;
            // Counts every item row of this promotion whatever its barcode, leaving out only this
            // promotion's own discount line.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode <> '" + str_Barcode + "'").ToString(), out commodity_MainCount);
            decimal commodity_MainPrice = 0;
            // The discount line's negative price would lower this spend total, which is why its
            // barcode is excluded here as well.
            decimal.TryParse(goodsTable.Compute("Sum(price)", "promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode <> '" + str_Barcode + "'").ToString(), out commodity_MainPrice);
            decimal commodity_reatilPrice = decimal.Parse(goodsRow["commodity_retailprice"].ToString());
            decimal commodity_MainMinPrice = 0;
            try
            {
                // Min throws on an empty sequence when the cart has no rows for this promotion
                // yet. The catch falls back to the incoming row's price.
                commodity_MainMinPrice = goodsTable.AsEnumerable().Where(t => t.Field<decimal?>("promotionid") == salesPromotion.Promotion_ID && t.Field<string>("commodity_barcode") != str_Barcode)
                    .Min(p => p.Field<decimal>("commodity_retailprice"));
            }
            catch
            {
                commodity_MainMinPrice = commodity_reatilPrice;
            }
            // The incoming row may be cheaper than anything already in the cart, so the discount
            // base drops to its price.
            if (commodity_MainMinPrice > commodity_reatilPrice)
            {
                commodity_MainMinPrice = commodity_reatilPrice;
            }

            // Both a minimum count and an optional minimum spend (slot 1 of the main amounts,
            // default 0) must be met, counting the incoming row unless this is a quantity change.
            if ((commodity_MainCount + (isChangeCount ? 0 : 1)) >= promoteMainAmount && (commodity_MainPrice + (isChangeCount ? 0 : commodity_reatilPrice)) >= promoteMainAmount2)
            {
                // A count threshold of 0 passes the test above and then makes this division throw
                // DivideByZeroException, which reaches the caller.
                decimal promoteCount = Math.Floor((commodity_MainCount + (isChangeCount ? 0 : 1)) / promoteMainAmount);
                // Only the first matching discount line is updated, so one line per promotion is
                // kept.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                // The discount is a rate applied to the cheapest qualifying retail price once per
                // full set. Example: rate 0.8, cheapest item 10, 5 items with 2 per set gives
                // 0.2×10×2 = 4.
                decimal discountPice = (1 - promoteDiscount) * commodity_MainMinPrice * promoteCount;
                if (discountRows.Length > 0)
                {
                    // discount_rate keeps the positive amount while price, actualprice and
                    // memberprice carry it negated. Summing price over the cart therefore
                    // subtracts the discount.
                    discountRows[0]["discount_rate"] = discountPice;
                    discountRows[0]["price"] = (discountPice * -1).ToString("F2");
                    discountRows[0]["actualprice"] = (discountPice * -1);
                    discountRows[0]["memberprice"] = (discountPice * -1);
                }
                else
                {
                    // Built only when no discount line exists yet. Later calls find this row by
                    // its barcode and update it instead of adding another.
                    DataRow discountRow = goodsTable.NewRow();
                    // Must match str_Barcode, because every later Select locates the line by this
                    // barcode.
                    discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                    discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                    // Count and retail price 0 keep the line out of Sum(count) thresholds and out
                    // of the record count saved later.
                    discountRow["count"] = 0;
                    discountRow["commodity_retailprice"] = 0;
                    discountRow["discount_rate"] = discountPice;
                    discountRow["price"] = (discountPice * -1).ToString("F2");
                    discountRow["actualprice"] = (discountPice * -1);
                    discountRow["memberprice"] = (discountPice * -1);
                    // The commodity code is "CX" plus the id without decimals, for example CX12
                    // for promotion 12.
                    discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                    discountRow["foreground"] = "#575757";
                    discountRow["background"] = "#91DAC9";
                    discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                    discountRow["kitchenindex"] = "1000";
                    discountRow["commodity_type"] = "优惠";
                    discountRow["commodity_symbol"] = str_Symbol;
                    discountRow["promotionname"] = salesPromotion.Promotion_Name;
                    discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                    discountRow["promotionid"] = salesPromotion.Promotion_ID;
                    discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    goodsTable.Rows.Add(discountRow);
                }
            }
            else
            {
                // When the condition fails, the discount line is removed rather than set to 0.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        // Removal iterates the array returned by Select, not goodsTable.Rows, so
                        // deleting rows does not disturb the loop.
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            // The row is tagged even when the condition fails, so it counts toward the threshold
            // on the next call.
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 按主商品个数，优惠指定金额，按数量计算
        /// </summary>
        public static void PromotionReducePrice1040(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // Uses the same synthetic barcode scheme as the other discount-line handlers, so each
            // promotion has a single discount line whatever its type.
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // Here slot 0 of Commodity_AuxiliaryAmount is a fixed money amount for each reached
            // threshold, not a ratio.
            decimal promoteDiscount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            decimal commodity_MainCount = 0;
            // Only quantity matters for this type. The prices of the items are never read.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode <> '" + str_Barcode + "'").ToString(), out commodity_MainCount);
            // Example: threshold 3, two items tagged and a third being added gives 2+1 = 3, which
            // qualifies. On a count change the extra 1 is dropped because the row is already in
            // the sum.
            if ((commodity_MainCount + (isChangeCount ? 0 : 1)) >= promoteMainAmount)
            {
                // One fixed amount is given per whole multiple of the count threshold. Example:
                // threshold 3, amount 5, 7 items gives floor(7/3)×5 = 10.
                decimal promoteCount = Math.Floor((commodity_MainCount + (isChangeCount ? 0 : 1)) / promoteMainAmount);
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    // The value is replaced, not increased, because promoteCount is recomputed
                    // from the whole cart on each call.
                    discountRows[0]["discount_rate"] = promoteDiscount * promoteCount;
                    discountRows[0]["price"] = (promoteDiscount * promoteCount * -1).ToString("F2");
                    discountRows[0]["actualprice"] = (promoteDiscount * promoteCount * -1);
                    discountRows[0]["memberprice"] = (promoteDiscount * promoteCount * -1);
                }
                else
                {
                    // The new line gets the same columns as every other handler's discount line,
                    // so saving and later lookups treat all of them alike.
                    DataRow discountRow = goodsTable.NewRow();
                    discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                    discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                    discountRow["count"] = 0;
                    discountRow["commodity_retailprice"] = 0;
                    discountRow["discount_rate"] = promoteDiscount * promoteCount;
                    discountRow["price"] = (promoteDiscount * promoteCount * -1).ToString("F2");
                    discountRow["actualprice"] = (promoteDiscount * promoteCount * -1);
                    discountRow["memberprice"] = (promoteDiscount * promoteCount * -1);
                    discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                    discountRow["foreground"] = "#575757";
                    discountRow["background"] = "#91DAC9";
                    discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                    discountRow["kitchenindex"] = "1000";
                    discountRow["commodity_type"] = "优惠";
                    discountRow["commodity_symbol"] = str_Symbol;
                    discountRow["promotionname"] = salesPromotion.Promotion_Name;
                    discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                    discountRow["promotionid"] = salesPromotion.Promotion_ID;
                    discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    goodsTable.Rows.Add(discountRow);
                }
            }
            else
            {
                // Falling below the threshold, for example by lowering a count, removes the line
                // entirely.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 加菜品满XX金额，优惠XX金额，多笔优惠合并按实际消费计算
        /// </summary>
        /// <param name="salesPromotion"></param>
        /// <param name="goodsRow"></param>
        /// <param name="goodsTable"></param>
        /// <param name="isChangeCount"></param>
        public static void PromotionReducePrice1041(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            // Slot 0 of Commodity_MainAmount is a spend threshold in money, not a count.
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // A fixed amount taken off for each reached threshold.
            decimal promoteDiscount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            decimal commodity_MainPrice = 0;
            // Spend is the sum of the line totals already tagged, excluding the discount line
            // because its price is negative.
            decimal.TryParse(goodsTable.Compute("Sum(price)", "promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode <> '" + str_Barcode + "'").ToString(), out commodity_MainPrice);
            // This uses the incoming row's line total (price), not its unit retail price, so a
            // multi-unit addition counts in full.
            decimal commodity_Price = decimal.Parse(goodsRow["price"].ToString());
            // A threshold of 0 passes this test and then makes the division below throw
            // DivideByZeroException.
            if ((commodity_MainPrice + (isChangeCount ? 0 : commodity_Price)) >= promoteMainAmount)
            {
                // Example: threshold 500, reduction 50, spend 1230 gives floor(1230/500)=2, so the
                // discount is 100.
                decimal promoteCount = Math.Floor((commodity_MainPrice + (isChangeCount ? 0 : commodity_Price)) / promoteMainAmount);
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    // Replaced on each call. With the worked spend example this gives
                    // discount_rate 100 and a price of -100.00.
                    discountRows[0]["discount_rate"] = promoteDiscount * promoteCount;
                    discountRows[0]["price"] = (promoteDiscount * promoteCount * -1).ToString("F2");
                    discountRows[0]["actualprice"] = (promoteDiscount * promoteCount * -1);
                    discountRows[0]["memberprice"] = (promoteDiscount * promoteCount * -1);
                }
                else
                {
                    DataRow discountRow = goodsTable.NewRow();
                    discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                    discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                    discountRow["count"] = 0;
                    discountRow["commodity_retailprice"] = 0;
                    discountRow["discount_rate"] = promoteDiscount * promoteCount;
                    discountRow["price"] = (promoteDiscount * promoteCount * -1).ToString("F2");
                    discountRow["actualprice"] = (promoteDiscount * promoteCount * -1);
                    discountRow["memberprice"] = (promoteDiscount * promoteCount * -1);
                    discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                    discountRow["foreground"] = "#575757";
                    discountRow["background"] = "#91DAC9";
                    discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                    discountRow["kitchenindex"] = "1000";
                    discountRow["commodity_type"] = "优惠";
                    discountRow["commodity_symbol"] = str_Symbol;
                    discountRow["promotionname"] = salesPromotion.Promotion_Name;
                    discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                    discountRow["promotionid"] = salesPromotion.Promotion_ID;
                    discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    goodsTable.Rows.Add(discountRow);
                }
            }
            else
            {
                // Spend below the threshold removes the discount line.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        ///第2份0元，第二份第二道菜折扣价，每个商品判断
        /// </summary>
        public static void PromotionMarkupPrice1050(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // Retail price of the incoming row. It is added to the spend only when the incoming
            // row is a main item.
            decimal commodity_RetailPrice = decimal.Parse(goodsRow["commodity_retailprice"].ToString());
            decimal commodity_Count = 0;
            // Despite the name, commodity_Count is the summed price of rows whose
            // ConditionPromotion contains the auxiliary list. It is compared against a spend
            // threshold.
            decimal.TryParse(goodsTable.Compute("Sum(price)", "ConditionPromotion like '%" + salesPromotion.Commodity_Auxiliary + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'").ToString(), out commodity_Count);
            // Slot 0 of Commodity_MainAmount is the spend needed for each grant.
            string[] promoteMainArr = salesPromotion.Commodity_MainAmount.Split('|');
            decimal promoteMainAmount = decimal.Parse(promoteMainArr[0]);
            // Commodity_Auxiliary lists the barcodes that can be sold at a promo price. Their
            // prices sit at the same index in Commodity_AuxiliaryAmount.
            string[] promoteAuxiliaryArr = salesPromotion.Commodity_Auxiliary.Split('|');
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // Starts as slot 0 and is replaced below if the incoming barcode has its own price
            // entry.
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            // Collects the auxiliary barcodes as a quoted list for IN filters, for example
            // 'A','B'.
            string commodity_InSQL = "";
            for (int i = 0; i < promoteAuxiliaryArr.Length; i++)
            {
                // A barcode without a price entry still joins the IN list but keeps the default
                // price.
                if (promoteAuxiliaryAmountArr.Length > i)
                {
                    if (promoteAuxiliaryArr[i] == goodsRow["commodity_barcode"].ToString())
                    {
                        promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[i]);
                    }
                }
                commodity_InSQL += (commodity_InSQL == "" ? "'" : ",'") + promoteAuxiliaryArr[i] + "'";
            }
            // A main item that pushes the group's spend past the threshold grants promoteCount
            // discounted auxiliary units, one per whole multiple of the threshold.
            if (goodsRow["commodity_barcode"].ToString() == salesPromotion.Commodity_Main || salesPromotion.Commodity_Main.Split('|').Contains(goodsRow["commodity_barcode"].ToString()))
            {
                // Example: threshold 100, tagged spend 80 and a main item at 30 being added gives
                // 110, which grants one discounted auxiliary unit.
                if (commodity_Count + (isChangeCount ? 0 : commodity_RetailPrice) >= promoteMainAmount)//条件
                {
                    // A spend threshold of 0 passes the test and then makes this division throw
                    // DivideByZeroException.
                    decimal promoteCount = Math.Floor((commodity_Count + (isChangeCount ? 0 : commodity_RetailPrice)) / promoteMainAmount);
                    // Without overlay, each grant discounts one whole auxiliary row. Rows already
                    // discounted count toward the grants, and only the shortfall is applied to
                    // rows still priced above the promo price.
                    if (!LocalConfig.IsOverlayCommodity)
                    {
                        // Counts rows, not units, of this promotion that are already sold below
                        // retail.
                        DataRow[] goodsRows = goodsTable.Select("commodity_barcode IN (" + commodity_InSQL + ") and actualprice < commodity_retailprice and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                        if (goodsRows.Length < promoteCount)
                        {
                            // Example: 3 grants with 1 row already discounted leaves 2 rows to
                            // discount.
                            decimal promoteCurrent = promoteCount - goodsRows.Length;
                            // The promo price used in this filter is the one chosen for the
                            // incoming barcode, or slot 0 if it is not an auxiliary item. The loop
                            // below re-reads each row's own price.
                            goodsRows = goodsTable.Select("commodity_barcode IN (" + commodity_InSQL + ") and actualprice > " + promoteAuxiliaryAmount.ToString() + " and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                            // Candidate rows come in table order, so the earliest auxiliary rows
                            // above the promo price are discounted first.
                            for (int i = 0; i < goodsRows.Length; i++)
                            {
                                // Looks up each row's own promo price. A barcode without an entry
                                // keeps the price found for the row before it.
                                for (int j = 0; j < promoteAuxiliaryArr.Length; j++)
                                {
                                    if (promoteAuxiliaryAmountArr.Length > j)
                                    {
                                        if (promoteAuxiliaryArr[j] == goodsRows[i]["commodity_barcode"].ToString())
                                        {
                                            promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[j]);
                                            break;
                                        }
                                    }
                                }
                                // Rows beyond promoteCurrent keep their prices.
                                if (i < promoteCurrent)
                                {
                                    goodsRows[i]["discount_rate"] = decimal.Parse(goodsRows[i]["commodity_retailprice"].ToString()) - promoteAuxiliaryAmount;
                                    // DataColumnCollection falls back to a case-insensitive lookup
                                    // when there is no exact match, so "Price" reaches the same
                                    // price column written elsewhere as "price".
                                    goodsRows[i]["Price"] = promoteAuxiliaryAmount;
                                    goodsRows[i]["actualprice"] = promoteAuxiliaryAmount;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Selects every auxiliary row of the promotion, but only the first one is
                        // repriced.
                        DataRow[] goodsRows = goodsTable.Select("commodity_barcode IN (" + commodity_InSQL + ")  and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                        if (goodsRows.Length > 0)
                        {
                            // The first row's own promo price replaces the one chosen for the
                            // incoming barcode.
                            for (int j = 0; j < promoteAuxiliaryArr.Length; j++)
                            {
                                if (promoteAuxiliaryAmountArr.Length > j)
                                {
                                    if (promoteAuxiliaryArr[j] == goodsRows[0]["commodity_barcode"].ToString())
                                    {
                                        promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[j]);
                                        break;
                                    }
                                }
                            }

                            decimal goodsRowCountDecimal = 0;
                            decimal.TryParse(goodsRows[0]["count"].ToString(), out goodsRowCountDecimal);
                            // With overlay, a single auxiliary row is split. Example: count 3, 1
                            // grant, retail 20, promo 5 gives price 5 + 2×20 = 45, actualprice 15
                            // and discount 15.
                            if (goodsRowCountDecimal > promoteCount)
                            {
                                goodsRows[0]["discount_rate"] = promoteCount * (decimal.Parse(goodsRows[0]["commodity_retailprice"].ToString()) - promoteAuxiliaryAmount);
                                goodsRows[0]["Price"] = promoteCount * promoteAuxiliaryAmount + (goodsRowCountDecimal - promoteCount) * decimal.Parse(goodsRows[0]["commodity_retailprice"].ToString());
                                // The count here exceeds promoteCount, which is at least 1 once
                                // the threshold is met, so this division is never by zero.
                                goodsRows[0]["actualprice"] = decimal.Parse(goodsRows[0]["Price"].ToString()) / goodsRowCountDecimal;
                            }
                            else
                            {
                                // Otherwise every unit of the row gets the promo price.
                                goodsRows[0]["discount_rate"] = goodsRowCountDecimal * (decimal.Parse(goodsRows[0]["commodity_retailprice"].ToString()) - promoteAuxiliaryAmount);
                                goodsRows[0]["Price"] = goodsRowCountDecimal * promoteAuxiliaryAmount;
                                goodsRows[0]["actualprice"] = promoteAuxiliaryAmount;
                            }
                        }
                    }
                }
                else
                {
                    // Below the threshold, a quantity change restores full retail on every
                    // auxiliary row. Adding a new item leaves them unchanged.
                    if (isChangeCount)
                    {
                        // Every auxiliary row of the promotion is reset, whether or not it was
                        // discounted.
                        DataRow[] goodsRows = goodsTable.Select("commodity_barcode IN (" + commodity_InSQL + ") and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                        for (int j = 0; j < goodsRows.Length; j++)
                        {
                            decimal goodsRowCountDecimal = 0;
                            decimal.TryParse(goodsRows[j]["count"].ToString(), out goodsRowCountDecimal);
                            goodsRows[j]["discount_rate"] = 0;
                            // Price becomes count times retail, so a row that was split under
                            // overlay returns to its full total.
                            goodsRows[j]["Price"] = goodsRowCountDecimal * decimal.Parse(goodsRows[j]["commodity_retailprice"].ToString());
                            goodsRows[j]["actualprice"] = goodsRows[j]["commodity_retailprice"];
                        }
                    }
                }
            }
            else
            {
                // An auxiliary item being added gets the promo price only if fewer rows are
                // discounted than the spend allows.
                if (commodity_Count >= promoteMainAmount)
                {
                    // Uses only the tagged main-item spend. The auxiliary item being added is not
                    // part of it.
                    decimal promoteCount = Math.Floor(commodity_Count / promoteMainAmount);
                    if (!isChangeCount)
                    {
                        DataRow[] goodsRows = goodsTable.Select("commodity_barcode IN (" + commodity_InSQL + ") and actualprice < commodity_retailprice and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                        // Example: spend 250 with threshold 100 grants 2, so the incoming item is
                        // discounted only if at most one auxiliary row already is.
                        if (goodsRows.Length < promoteCount)
                        {
                            // Price is set to the unit promo price and discount_rate to the unit
                            // difference from retail.
                            goodsRow["discount_rate"] = decimal.Parse(goodsRow["commodity_retailprice"].ToString()) - promoteAuxiliaryAmount;
                            goodsRow["Price"] = promoteAuxiliaryAmount;
                            goodsRow["actualprice"] = promoteAuxiliaryAmount;
                            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
                        }
                    }
                }
            }
            // Only non-auxiliary rows are tagged with the auxiliary list, so that only main-item
            // spend feeds the threshold sum above. The Contains call is a substring test on the
            // raw list.
            if (goodsRow["commodity_barcode"].ToString() != salesPromotion.Commodity_Auxiliary && !salesPromotion.Commodity_Auxiliary.Contains(goodsRow["commodity_barcode"].ToString()))
            {
                goodsRow["ConditionPromotion"] = salesPromotion.Commodity_Auxiliary;
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            // Unlike the other handlers, this one sets ticketprefix on goodsRow even when no
            // discount applies.
            goodsRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        ///买多少，送多少1，主商品在条件一，优惠价涉及到区间商品
        /// </summary>
        public static void PromotionGive2010(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            // Maps each main barcode to its quantity. Dictionary.Add throws ArgumentException on a
            // repeated barcode, and Commodity_MainAmount needs an entry for every main barcode.
            Dictionary<string, decimal> conditionDictionary = new Dictionary<string, decimal>();
            // Quoted main barcodes for the IN filter below.
            string strCommodityInSql = "";
            string[] promoteMainArr = salesPromotion.Commodity_Main.Split('|');
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                conditionDictionary.Add(promoteMainArr[i], decimal.Parse(promoteMainAmountArr[i]));
            }
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                strCommodityInSql += (strCommodityInSql == "" ? "'" : ",'") + promoteMainArr[i] + "'";
            }
            // Slot 0 is the number of main units per set, shared by every main barcode.
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            string commodity_InSQL = "";
            // Gift candidates. Their free units are valued at their own retail prices.
            string[] promoteAuxiliaryArr = salesPromotion.Commodity_Auxiliary.Split('|');
            for (int i = 0; i < promoteAuxiliaryArr.Length; i++)
            {
                commodity_InSQL += (commodity_InSQL == "" ? "'" : ",'") + promoteAuxiliaryArr[i] + "'";
            }
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);//原优惠价
            decimal commodity_MainCount = 0;
            // Sums the units of all main barcodes together, so different main items count toward
            // the same sets.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "commodity_barcode in (" + strCommodityInSql + ") and " + string.Format(" promotionid = '{0}'", salesPromotion.Promotion_ID)).ToString(), out commodity_MainCount);
            // The incoming row counts only when it is a main item being added, and then with its
            // full count, not 1.
            if ((commodity_MainCount + ((promoteMainArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount) ? (decimal)goodsRow["count"] : 0)) >= promoteMainAmount)//条件，主商品数量大于促销起售数量
            {
                // promoteCount is the number of free units: whole multiples of the main quantity
                // times the gift quantity. Example: main 3, gift 1, with 7 main items in the cart
                // gives floor(7/3)×1 = 2 free units.
                decimal promoteCount = Math.Floor((commodity_MainCount + ((promoteMainArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount) ? (decimal)goodsRow["count"] : 0)) / promoteMainAmount) * promoteAuxiliaryAmount;
                decimal discountAmount = 0;//满意优惠价下，原应该优惠价的金额
                // The incoming row is consumed first when it is a gift item, because it is not yet
                // in goodsTable and the loop below would miss it.
                if (promoteAuxiliaryArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount)
                {
                    // Example: 2 free units and an incoming gift row of 3 charges 2 of its units
                    // and leaves none for the table rows.
                    if ((decimal)goodsRow["count"] <= promoteCount)
                    {
                        discountAmount += (decimal)goodsRow["count"] * (decimal)goodsRow["commodity_retailprice"];
                        promoteCount -= (decimal)goodsRow["count"];
                    }
                    else
                    {
                        discountAmount += promoteCount * (decimal)goodsRow["commodity_retailprice"];
                        promoteCount = 0;
                    }
                }
                // On a count change the changed row is found here, since it is already in the
                // table, rather than in the branch above.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode in (" + commodity_InSQL + ")");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        // Free units are taken from auxiliary rows in table order, and each row
                        // contributes up to its count at its own retail price. Once promoteCount
                        // reaches 0, later rows add 0.
                        if ((decimal)discountRows[i]["count"] < promoteCount)
                        {
                            discountAmount += (decimal)discountRows[i]["count"] * (decimal)discountRows[i]["commodity_retailprice"];
                            promoteCount -= (decimal)discountRows[i]["count"];
                        }
                        else
                        {
                            discountAmount += promoteCount * (decimal)discountRows[i]["commodity_retailprice"];
                            promoteCount = 0;
                        }
                    }
                }
                // A zero amount means no gift item is in the cart even though the main condition
                // holds. Any stale discount line for this promotion is then dropped.
                if (discountAmount > 0)
                {
                    DataRow[] discountRows2 = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                    if (discountRows2.Length > 0)
                    {
                        // The total is recomputed from scratch on every call, so it replaces the
                        // previous value.
                        discountRows2[0]["discount_rate"] = discountAmount;
                        discountRows2[0]["price"] = (discountAmount * -1).ToString("F2");
                        discountRows2[0]["actualprice"] = (discountAmount * -1);
                        discountRows2[0]["memberprice"] = (discountAmount * -1);
                    }
                    else
                    {
                        DataRow discountRow = goodsTable.NewRow();
                        discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                        discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                        discountRow["count"] = 0;
                        discountRow["commodity_retailprice"] = 0;
                        discountRow["discount_rate"] = discountAmount;
                        discountRow["price"] = (discountAmount * -1).ToString("F2");
                        discountRow["actualprice"] = (discountAmount * -1);
                        discountRow["memberprice"] = (discountAmount * -1);
                        discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                        discountRow["foreground"] = "#575757";
                        discountRow["background"] = "#91DAC9";
                        discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                        discountRow["kitchenindex"] = "1000";
                        discountRow["commodity_type"] = "优惠";
                        discountRow["commodity_symbol"] = str_Symbol;
                        discountRow["promotionname"] = salesPromotion.Promotion_Name;
                        discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                        discountRow["promotionid"] = salesPromotion.Promotion_ID;
                        discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        goodsTable.Rows.Add(discountRow);
                    }
                }
                else
                {
                    // A met main condition with no gift item in the cart leaves no discount line.
                    DataRow[] discountRows2 = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                    if (discountRows2.Length > 0)
                    {
                        for (int i = 0; i < discountRows2.Length; i++)
                        {
                            goodsTable.Rows.Remove(discountRows2[i]);
                        }
                    }
                }
            }
            else
            {
                // A main count below one full set removes any discount line.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        ///买多少，送多少2，主商品在条件二，优惠价涉及到区间商品
        /// </summary>
        public static void PromotionGive2011(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // Barcode of this promotion's discount line, built the same way as in the other
            // handlers.
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            string strCommodityInSql = "";
            string[] promoteMainArr = salesPromotion.Commodity_Main.Split('|');
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                strCommodityInSql += (strCommodityInSql == "" ? "'" : ",'") + promoteMainArr[i] + "'";
            }
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            // Slot 0 is the main quantity per set. Further entries of Commodity_MainAmount are not
            // read here.
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            string commodity_InSQL = "";
            string[] promoteAuxiliaryArr = salesPromotion.Commodity_Auxiliary.Split('|');
            for (int i = 0; i < promoteAuxiliaryArr.Length; i++)
            {
                commodity_InSQL += (commodity_InSQL == "" ? "'" : ",'") + promoteAuxiliaryArr[i] + "'";
            }
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // Slot 0 is the gift quantity per completed set.
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            decimal commodity_MainCount = 0;
            // Sums the counts of all main barcodes tagged with this promotion. An empty result
            // leaves 0.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "commodity_barcode in (" + strCommodityInSql + ") and " + string.Format(" promotionid = '{0}'", salesPromotion.Promotion_ID)).ToString(), out commodity_MainCount);
            // A count change relies on the row already being in the table, so nothing extra is
            // added for it.
            if ((commodity_MainCount + ((promoteMainArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount) ? (decimal)goodsRow["count"] : 0)) >= promoteMainAmount)//条件，主商品数量大于促销起售数量
            {
                // Same calculation as type 2010. Example: main 2, gift 1, with 5 main items gives
                // 2 free units, charged against auxiliary rows in table order.
                decimal promoteCount = Math.Floor((commodity_MainCount + ((promoteMainArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount) ? (decimal)goodsRow["count"] : 0)) / promoteMainAmount) * promoteAuxiliaryAmount;
                decimal discountAmount = 0;
                // A gift item being added is charged first, up to the free units available.
                if (promoteAuxiliaryArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount)
                {
                    if ((decimal)goodsRow["count"] <= promoteCount)
                    {
                        discountAmount += (decimal)goodsRow["count"] * (decimal)goodsRow["commodity_retailprice"];
                        promoteCount -= (decimal)goodsRow["count"];
                    }
                    else
                    {
                        discountAmount += promoteCount * (decimal)goodsRow["commodity_retailprice"];
                        promoteCount = 0;
                    }
                }
                // Gift rows already in the table, taken in table order.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode in (" + commodity_InSQL + ")");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        // A row larger than the remaining free units is charged only for those
                        // units.
                        if ((decimal)discountRows[i]["count"] < promoteCount)
                        {
                            discountAmount += (decimal)discountRows[i]["count"] * (decimal)discountRows[i]["commodity_retailprice"];
                            promoteCount -= (decimal)discountRows[i]["count"];
                        }
                        else
                        {
                            discountAmount += promoteCount * (decimal)discountRows[i]["commodity_retailprice"];
                            promoteCount = 0;
                        }
                    }
                }
                // Zero means no gift unit was found, either in the table or as the incoming row.
                if (discountAmount > 0)
                {
                    DataRow[] discountRows2 = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                    if (discountRows2.Length > 0)
                    {
                        // Replaced with the recomputed total on each call.
                        discountRows2[0]["discount_rate"] = discountAmount;
                        discountRows2[0]["price"] = (discountAmount * -1).ToString("F2");
                        discountRows2[0]["actualprice"] = (discountAmount * -1);
                        discountRows2[0]["memberprice"] = (discountAmount * -1);
                    }
                    else
                    {
                        DataRow discountRow = goodsTable.NewRow();
                        discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                        discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                        discountRow["count"] = 0;
                        discountRow["commodity_retailprice"] = 0;
                        discountRow["discount_rate"] = discountAmount;
                        discountRow["price"] = (discountAmount * -1).ToString("F2");
                        discountRow["actualprice"] = (discountAmount * -1);
                        discountRow["memberprice"] = (discountAmount * -1);
                        discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                        discountRow["foreground"] = "#575757";
                        discountRow["background"] = "#91DAC9";
                        discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                        discountRow["kitchenindex"] = "1000";
                        discountRow["commodity_type"] = "优惠";
                        discountRow["commodity_symbol"] = str_Symbol;
                        discountRow["promotionname"] = salesPromotion.Promotion_Name;
                        discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                        discountRow["promotionid"] = salesPromotion.Promotion_ID;
                        discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        goodsTable.Rows.Add(discountRow);
                    }
                }
                else
                {
                    DataRow[] discountRows2 = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                    if (discountRows2.Length > 0)
                    {
                        for (int i = 0; i < discountRows2.Length; i++)
                        {
                            goodsTable.Rows.Remove(discountRows2[i]);
                        }
                    }
                }
            }
            else
            {
                // A failed main condition removes the line whatever the gift rows hold.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            // Tagging the incoming row lets its count join the main or gift sums on the next call.
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 满赠1，主商品在条件一
        /// </summary>
        public static void PromotionMultiGive2012(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // The incoming row's retail price is used for every linked row repriced below.
            decimal commodity_RetailPrice = decimal.Parse(goodsRow["commodity_retailprice"].ToString());
            decimal commodity_Count = 0;
            // LIKE with % on both sides is a substring match, so rows tagged with a longer barcode
            // that contains this one are linked too. A row being added is not yet in the table, so
            // the sum is the count before it.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "ConditionPromotion like '%" + goodsRow["commodity_barcode"].ToString() + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'").ToString(), out commodity_Count);
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            // Slot 1, when present, is the second-tier quantity. Without it, both tiers use slot
            // 0.
            decimal promoteMainAmount2 = promoteMainAmountArr.Length > 1 ? decimal.Parse(promoteMainAmountArr[1]) : promoteMainAmount;
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            // The gift quantities follow the same rule: slot 1 is the second tier, defaulting to
            // slot 0.
            decimal promoteAuxiliaryAmount2 = promoteAuxiliaryAmountArr.Length > 1 ? decimal.Parse(promoteAuxiliaryAmountArr[1]) : promoteAuxiliaryAmount;
            // New rows are judged one at a time and are either made free or left at retail. Count
            // changes instead spread the gift over all linked rows.
            if (!isChangeCount)//改变选中行数量时，不再享受赠送优惠(废止优惠会自动添加)
            {
                // Above the second tier, the incoming row is given free only while the number
                // already given is 0 or not a multiple of the second-tier gift quantity. This
                // stops an extra gift once a full set has been handed out.
                if (commodity_Count > promoteMainAmount2)
                {
                    decimal filterAmount = 0;
                    // filterAmount sums the linked units already below retail, that is, the units
                    // given free so far.
                    decimal.TryParse(goodsTable.Compute("Sum(count)", "ConditionPromotion like '%" + goodsRow["commodity_barcode"].ToString() + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_retailprice > actualprice").ToString(), out filterAmount);
                    // If the second-tier gift quantity is 0, the modulo throws a
                    // DivideByZeroException, so the configured amount must be non-zero.
                    if (filterAmount == 0 || (filterAmount % promoteAuxiliaryAmount2 > 0))//得满足倍数，且商品未赠送过
                    {
                        decimal goodsRowCount = decimal.Parse(goodsRow["count"].ToString());
                        goodsRow["price"] = 0;
                        goodsRow["actualprice"] = 0;
                        // The whole row becomes free, and its discount is its count times retail.
                        goodsRow["discount_rate"] = goodsRowCount * commodity_RetailPrice;
                        goodsRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    }
                }
                else
                {
                    // Below the second tier, every (main+1)th unit is free. Example: main 2 means
                    // the 3rd, 6th and so on are free, because commodity_Count % 3 == 2 when the
                    // new unit is the third.
                    if ((commodity_Count % (promoteMainAmount + 1)) == promoteMainAmount)
                    {
                        decimal goodsRowCount = decimal.Parse(goodsRow["count"].ToString());
                        goodsRow["price"] = 0;
                        goodsRow["actualprice"] = 0;
                        goodsRow["discount_rate"] = goodsRowCount * commodity_RetailPrice;
                        goodsRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    }
                }
            }
            else
            {
                // On a count change the changed row is already in the table, so it is among the
                // linked rows.
                DataRow[] discountRows = goodsTable.Select("ConditionPromotion like '%" + goodsRow["commodity_barcode"].ToString() + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                // First tier: at most promoteMainAmount2 linked units.
                if (commodity_Count <= promoteMainAmount2)
                {
                    if (commodity_Count > promoteMainAmount)
                    {
                        // When a count is changed, the gift is spread as an average price over all
                        // linked rows instead of zeroing one row. Example: main 2, 7 units at
                        // retail 10 gives floor(7/3)=2 free units and a unit price of 5×10/7 ≈
                        // 7.14.
                        decimal promoteCount = Math.Floor(commodity_Count / (promoteMainAmount + 1));
                        // commodity_Count is greater than promoteMainAmount here, and so non-zero,
                        // which keeps this division safe.
                        decimal price = (commodity_Count - promoteCount) * commodity_RetailPrice / commodity_Count;
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            var discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = price * discountRowCount;
                            discountRows[i]["actualprice"] = price;
                            discountRows[i]["discount_rate"] = discountRowCount * (commodity_RetailPrice - price);
                            discountRows[i]["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        }
                    }
                    else
                    {
                        // At or below the first threshold no unit is free, and every linked row
                        // returns to retail.
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            var discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = commodity_RetailPrice * discountRowCount;
                            discountRows[i]["actualprice"] = commodity_RetailPrice;
                            discountRows[i]["discount_rate"] = 0;
                            discountRows[i]["ticketprefix"] = "";
                        }
                    }
                }
                else
                {
                    // Above the second-tier quantity.
                    if (commodity_Count > promoteMainAmount)
                    {
                        decimal promoteCount = 0;
                        // In the second tier, free units are capped at the second-tier gift
                        // quantity. Example: main 2, gift cap 1, 6 units gives min(6-2, 1) = 1
                        // free unit.
                        if (commodity_Count - promoteMainAmount > promoteAuxiliaryAmount2)
                        {
                            promoteCount = promoteAuxiliaryAmount2;
                        }
                        else
                        {
                            promoteCount = commodity_Count - promoteMainAmount;
                        }
                        // Example: 6 units at retail 10 with 1 free gives 5×10/6 ≈ 8.33 per unit.
                        decimal price = (commodity_Count - promoteCount) * commodity_RetailPrice / commodity_Count;
                        
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            var discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = price * discountRowCount;
                            discountRows[i]["actualprice"] = price;
                            discountRows[i]["discount_rate"] = discountRowCount * (commodity_RetailPrice - price);
                            discountRows[i]["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        }
                    }
                    else
                    {
                        // With too few units for any gift, every linked row returns to retail.
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            var discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = commodity_RetailPrice * discountRowCount;
                            discountRows[i]["actualprice"] = commodity_RetailPrice;
                            discountRows[i]["discount_rate"] = 0;
                            discountRows[i]["ticketprefix"] = "";
                        }
                    }
                }
            }
            // Stays empty unless one of the hints below applies.
            string str_PromotionExplain = "";
            decimal noPromoCommodity_Count = 0;
            // This counts linked units still sold at full retail, including the incoming row when
            // it is not discounted. The result drives the "buy N more, get M free" hint.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "ConditionPromotion like '%" + goodsRow["commodity_barcode"].ToString() + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_retailprice = actualprice").ToString(), out noPromoCommodity_Count);
            if ((decimal)goodsRow["commodity_retailprice"] == (decimal)goodsRow["actualprice"])
            {
                noPromoCommodity_Count += (decimal)goodsRow["count"];
            }
            // Example: main 3 with 1 full-price unit gives a hint to buy 2 more units for the
            // first-tier gift.
            if (noPromoCommodity_Count < promoteMainAmount)
            {
                // The hint text reads as "buy X more <unit>, get Y <unit> free". It is empty once
                // the full-price count has reached the second tier.
                str_PromotionExplain = salesPromotion.Promotion_Explain + "\r\n再买" + (promoteMainAmount - noPromoCommodity_Count).ToString() + goodsRow["commodity_unit"].ToString()
                    + "，可以送" + promoteAuxiliaryAmount.ToString() + goodsRow["commodity_unit"].ToString();
            }
            else
            {
                // Between the tiers, the hint points at the second tier and its gift quantity.
                if (noPromoCommodity_Count < promoteMainAmount2)
                {
                    str_PromotionExplain = salesPromotion.Promotion_Explain + "\r\n再买" + (promoteMainAmount2 - noPromoCommodity_Count).ToString() + goodsRow["commodity_unit"].ToString()
                        + "，可以送" + promoteAuxiliaryAmount2.ToString() + goodsRow["commodity_unit"].ToString();
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            // The explain column shows the hint, which begins with the promotion's own text,
            // rather than that text alone.
            goodsRow["promotionexplain"] = str_PromotionExplain;
            // The row is tagged with its own barcode so that the LIKE filters above group later
            // rows of the same item under this promotion.
            goodsRow["ConditionPromotion"] = goodsRow["commodity_barcode"].ToString();
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 满赠2，主商品在条件二
        /// </summary>
        public static void PromotionMultiGive2013(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            // The incoming row's retail price is used to reprice every linked row.
            decimal commodity_RetailPrice = decimal.Parse(goodsRow["commodity_retailprice"].ToString());
            decimal commodity_Count = 0;
            // Matching uses a substring LIKE on the whole Commodity_Main string, so a row is
            // linked only if its ConditionPromotion contains that full string.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "ConditionPromotion like '%" + salesPromotion.Commodity_Main + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'").ToString(), out commodity_Count);
            // The tier layout matches type 2012, with the second tier defaulting to the first.
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            decimal promoteMainAmount2 = promoteMainAmountArr.Length > 1 ? decimal.Parse(promoteMainAmountArr[1]) : promoteMainAmount;
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            decimal promoteAuxiliaryAmount2 = promoteAuxiliaryAmountArr.Length > 1 ? decimal.Parse(promoteAuxiliaryAmountArr[1]) : promoteAuxiliaryAmount;
            // A new row is made free or left at full price, while a count change averages the gift
            // over all linked rows.
            if (!isChangeCount)//改变选中行数量时，不再享受赠送优惠(废止优惠会自动添加)
            {
                // commodity_Count leaves out a row being added, since the row is tagged only at
                // the end of this method.
                if (commodity_Count > promoteMainAmount2)
                {
                    // Units already given free among rows linked to this promotion's main list.
                    decimal filterAmount = 0;
                    decimal.TryParse(goodsTable.Compute("Sum(count)", "ConditionPromotion like '%" + salesPromotion.Commodity_Main + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_retailprice > actualprice").ToString(), out filterAmount);
                    if (filterAmount == 0 || (filterAmount % promoteAuxiliaryAmount2 > 0))
                    {
                        decimal goodsRowCount = decimal.Parse(goodsRow["count"].ToString());
                        goodsRow["price"] = 0;
                        goodsRow["actualprice"] = 0;
                        goodsRow["discount_rate"] = goodsRowCount * commodity_RetailPrice;
                        goodsRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    }
                }
                else
                {
                    // Example: within the first tier, main 2 with 5 linked units gives 5 % 3 = 2,
                    // so the sixth unit, the one being added, is free.
                    if ((commodity_Count % (promoteMainAmount + 1)) == promoteMainAmount)
                    {
                        decimal goodsRowCount = decimal.Parse(goodsRow["count"].ToString());
                        goodsRow["price"] = 0;
                        goodsRow["actualprice"] = 0;
                        goodsRow["discount_rate"] = goodsRowCount * commodity_RetailPrice;
                        goodsRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    }
                }
            }
            else
            {
                // Linked rows share the Commodity_Main tag, so repricing covers every main barcode
                // of the promotion together.
                DataRow[] discountRows = goodsTable.Select("ConditionPromotion like '%" + salesPromotion.Commodity_Main + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "'");
                if (commodity_Count <= promoteMainAmount2)
                {
                    if (commodity_Count > promoteMainAmount)
                    {
                        decimal promoteCount = Math.Floor(commodity_Count / (promoteMainAmount + 1));
                        // commodity_Count exceeds promoteMainAmount here, so it is positive and
                        // the division is defined.
                        decimal price = (commodity_Count - promoteCount) * commodity_RetailPrice / commodity_Count;
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            decimal discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = price * discountRowCount;
                            discountRows[i]["actualprice"] = price;
                            discountRows[i]["discount_rate"] = discountRowCount * (commodity_RetailPrice - price);
                            discountRows[i]["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        }
                    }
                    else
                    {
                        // At or below the first threshold every linked row is reset to retail.
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            decimal discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = commodity_RetailPrice * discountRowCount;
                            discountRows[i]["actualprice"] = commodity_RetailPrice;
                            discountRows[i]["discount_rate"] = 0;
                            discountRows[i]["ticketprefix"] = "";
                        }
                    }
                }
                else
                {
                    if (commodity_Count > promoteMainAmount)
                    {
                        decimal promoteCount = 0;
                        // Example: main 2, second tier 3, cap 3 and 4 units gives 4-2 = 2 free
                        // units, below the cap.
                        if (commodity_Count - promoteMainAmount > promoteAuxiliaryAmount2)
                        {
                            promoteCount = promoteAuxiliaryAmount2;
                        }
                        else
                        {
                            promoteCount = commodity_Count - promoteMainAmount;
                        }
                        decimal price = (commodity_Count - promoteCount) * commodity_RetailPrice / commodity_Count;
                        
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            decimal discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = price * discountRowCount;
                            discountRows[i]["actualprice"] = price;
                            discountRows[i]["discount_rate"] = discountRowCount * (commodity_RetailPrice - price);
                            discountRows[i]["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < discountRows.Length; i++)
                        {
                            decimal discountRowCount = decimal.Parse(discountRows[i]["count"].ToString());
                            discountRows[i]["price"] = commodity_RetailPrice * discountRowCount;
                            discountRows[i]["actualprice"] = commodity_RetailPrice;
                            discountRows[i]["discount_rate"] = 0;
                            discountRows[i]["ticketprefix"] = "";
                        }
                    }
                }
            }
            string str_PromotionExplain = "";
            decimal noPromoCommodity_Count = 0;
            decimal.TryParse(goodsTable.Compute("Sum(count)", "ConditionPromotion like '%" + salesPromotion.Commodity_Main + "%' and promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_retailprice = actualprice").ToString(), out noPromoCommodity_Count);
            // The incoming row counts as full price only while its actual price still equals
            // retail.
            if ((decimal)goodsRow["commodity_retailprice"] == (decimal)goodsRow["actualprice"])
            {
                noPromoCommodity_Count += (decimal)goodsRow["count"];
            }
            // Example: main 3 with 2 full-price units gives a hint to buy 1 more unit.
            if (noPromoCommodity_Count < promoteMainAmount)
            {
                str_PromotionExplain = salesPromotion.Promotion_Explain + "\r\n再买" + (promoteMainAmount - noPromoCommodity_Count).ToString() + goodsRow["commodity_unit"].ToString()
                    + "，可以送" + promoteAuxiliaryAmount.ToString() + goodsRow["commodity_unit"].ToString();
            }
            else
            {
                if (noPromoCommodity_Count < promoteMainAmount2)
                {
                    str_PromotionExplain = salesPromotion.Promotion_Explain + "\r\n再买" + (promoteMainAmount2 - noPromoCommodity_Count).ToString() + goodsRow["commodity_unit"].ToString()
                        + "，可以送" + promoteAuxiliaryAmount2.ToString() + goodsRow["commodity_unit"].ToString();
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = str_PromotionExplain;
            // All rows are tagged with Commodity_Main, so every main item in this promotion shares
            // one counting group.
            goodsRow["ConditionPromotion"] = salesPromotion.Commodity_Main;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 满消费赠送菜品，主商品条件
        /// </summary>
        public static void PromotionGive2019(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            // Quoted main barcodes for the count filter.
            string strCommodityInSql = "";
            string[] promoteMainArr = salesPromotion.Commodity_Main.Split('|');
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                strCommodityInSql += (strCommodityInSql == "" ? "'" : ",'") + promoteMainArr[i] + "'";
            }
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            // Here slot 0 is a spend threshold on the whole cart.
            decimal promoteMainAmount = decimal.Parse(promoteMainAmountArr[0]);
            string commodity_InSQL = "";
            string[] promoteAuxiliaryArr = salesPromotion.Commodity_Auxiliary.Split('|');
            for (int i = 0; i < promoteAuxiliaryArr.Length; i++)
            {
                commodity_InSQL += (commodity_InSQL == "" ? "'" : ",'") + promoteAuxiliaryArr[i] + "'";
            }
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            // Slot 0 of Commodity_AuxiliaryAmount is the minimum number of main units.
            decimal promoteAuxiliaryAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            decimal commodity_MainCount = 0;
            // Counts the main units tagged with this promotion.
            decimal.TryParse(goodsTable.Compute("Sum(count)", "commodity_barcode in (" + strCommodityInSql + ") and " + string.Format(" promotionid = '{0}'", salesPromotion.Promotion_ID)).ToString(), out commodity_MainCount);
            decimal discountAmount = 0;//满意优惠价下，原应该优惠价的金额
            // Despite its name, this holds a money total: the sum of every row's price.
            decimal allDetailGoodsSaleTotalCount = 0;
            // The threshold uses the sum of price over every row in the cart, including other
            // promotions' negative discount lines. The row being added is not counted.
            decimal.TryParse(goodsTable.Compute("Sum(price)", "").ToString(), out allDetailGoodsSaleTotalCount);
            // Example: threshold 200 with rows summing to 230 passes. Any discount lines in the
            // cart are already part of that 230.
            if (allDetailGoodsSaleTotalCount >= promoteMainAmount)
            {
                // promoteAuxiliaryAmount serves here as the minimum main-item count. The gift
                // value is the retail price of the row being processed, so whichever qualifying
                // item arrives first sets the discount.
                if (commodity_MainCount + ((promoteMainArr.Contains(goodsRow["commodity_barcode"].ToString()) && !isChangeCount) ? (decimal)goodsRow["count"] : 0) >= promoteAuxiliaryAmount)//条件，主商品数量大于促销起售数量
                {
                    // Stored as a positive amount. The discount line carries it as a negative
                    // price and actualprice.
                    discountAmount = (decimal)goodsRow["commodity_retailprice"];//优惠金额，显示的正值 先进先得
                }
            }
            // Zero when either the spend test or the main-count test failed.
            if (discountAmount > 0)
            {
                // Cleared if any other type-2019 promotion already has its discount line in the
                // cart.
                bool promoOne = true;
                // Only one type-2019 gift may be active per cart. If another 2019 promotion
                // already has its discount line, this promotion adds none.
                List<SalesPromotionModel> list_Promo = LocalConfig.List_SalesPromote.FindAll(p => p.Promotion_Type == 2019 && p.Promotion_ID != salesPromotion.Promotion_ID);
                // Other promotions are found through LocalConfig.List_SalesPromote, and their
                // lines through the same barcode scheme.
                foreach (SalesPromotionModel item in list_Promo)
                {
                    DataRow[] discountRows = goodsTable.Select(string.Format("promotionid = '{0}' and ", item.Promotion_ID) + " commodity_barcode = '" + @"9999" + item.Promotion_ID.ToString("F0").PadLeft(9, '0') + "'");
                    if (discountRows.Length > 0)
                    {
                        promoOne = false;
                    }
                }
                // When another gift is already active, this promotion's own line is neither added
                // nor removed.
                if (promoOne)
                {
                    DataRow[] discountRows2 = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                    if (discountRows2.Length > 0)
                    {
                        discountAmount = (decimal)discountRows2[0]["discount_rate"];//已有赠送优惠行时保持先到商品的优惠金额
                        // The same amount is written back, so an existing line keeps the value of
                        // the item that created it.
                        discountRows2[0]["discount_rate"] = discountAmount;
                        discountRows2[0]["price"] = (discountAmount * -1).ToString("F2");
                        discountRows2[0]["actualprice"] = (discountAmount * -1);
                        discountRows2[0]["memberprice"] = (discountAmount * -1);
                    }
                    else
                    {
                        // The new line is valued at the incoming row's retail price.
                        DataRow discountRow = goodsTable.NewRow();
                        discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                        discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                        discountRow["count"] = 0;
                        discountRow["commodity_retailprice"] = 0;
                        discountRow["discount_rate"] = discountAmount;
                        discountRow["price"] = (discountAmount * -1).ToString("F2");
                        discountRow["actualprice"] = (discountAmount * -1);
                        discountRow["memberprice"] = (discountAmount * -1);
                        discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                        discountRow["foreground"] = "#575757";
                        discountRow["background"] = "#91DAC9";
                        discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                        discountRow["kitchenindex"] = "1000";
                        discountRow["commodity_type"] = "优惠";
                        discountRow["commodity_symbol"] = str_Symbol;
                        discountRow["promotionname"] = salesPromotion.Promotion_Name;
                        discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                        discountRow["promotionid"] = salesPromotion.Promotion_ID;
                        discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                        goodsTable.Rows.Add(discountRow);
                    }
                }
            }
            else
            {
                // Failing either test removes this promotion's line.
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 买x份减y，适用菜品组合在一起
        /// </summary>
        public static void PromotionMarkupPrice2040(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            string[] promoteMainArr = salesPromotion.Commodity_Main.Split('|');
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            // Maps each main barcode to its units per bundle. Add throws on a repeated barcode,
            // and the amount list needs an entry for every main barcode.
            Dictionary<string, decimal> mainPromoDictionary = new Dictionary<string, decimal>();
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                mainPromoDictionary.Add(promoteMainArr[i], decimal.Parse(promoteMainAmountArr[i]));
            }
            string[] promoteAuxiliaryArr = salesPromotion.Commodity_Auxiliary.Split('|');
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            Dictionary<string, decimal> auxPromoDictionary = new Dictionary<string, decimal>();
            for (int i = 0; i < promoteAuxiliaryArr.Length; i++)
            {
                // Each auxiliary barcode takes its quantity from the amount list shifted by one,
                // because slot 0 of Commodity_AuxiliaryAmount holds the bundle price. Example:
                // auxiliary "A|B" with amounts "30|1|2" gives A→1 and B→2, with a bundle price of
                // 30. The amount list must therefore have exactly one more entry than the
                // auxiliary list, or the parse runs past the end of the array.
                auxPromoDictionary.Add(promoteAuxiliaryArr[i], decimal.Parse(promoteAuxiliaryAmountArr[i + 1]));
            }
            // The bundle price paid for the auxiliary items of one bundle.
            decimal promoteMainAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            // Holds one bundle limit per main barcode.
            List<decimal> list_Promote = new List<decimal>();
            foreach (var mainItem in mainPromoDictionary)
            {
                decimal promoCommodityCounts = mainItem.Value;//每种商品的促销数量
                decimal commodity_Count = 0;
                // Units of this main barcode tagged with the promotion.
                decimal.TryParse(goodsTable.Compute("Sum(count)", "commodity_barcode = '" + mainItem.Key + "' and " + string.Format(" promotionid = '{0}'", salesPromotion.Promotion_ID)).ToString(), out commodity_Count);
                // A main row being added is folded in with its full count.
                commodity_Count += (mainItem.Key == goodsRow["commodity_barcode"].ToString() && !isChangeCount) ? (decimal)goodsRow["count"] : 0;
                if (auxPromoDictionary.ContainsKey(mainItem.Key))
                {
                    // When a barcode is both a required main item and a discounted auxiliary item,
                    // one bundle consumes both quantities. Example: main quantity 2 and auxiliary
                    // quantity 1 for the same dish means 3 pieces are needed per bundle.
                    promoCommodityCounts = mainItem.Value + auxPromoDictionary[mainItem.Key];

                }
                // Each main barcode gives the number of whole bundles its own quantity can fill.
                // The smallest of these limits the bundle count, so a single missing ingredient
                // yields 0 bundles.
                list_Promote.Add(Math.Floor(commodity_Count / promoCommodityCounts));
            }
            // If Commodity_Main has no entries, list_Promote is empty and Min throws. The
            // promotion needs at least one main barcode.
            decimal promoteCount = list_Promote.Min();
            decimal discountAmount = 0;
            // With no complete bundle, no auxiliary value is summed.
            if (promoteCount > 0)
            {
                foreach (var auxItem in auxPromoDictionary)
                {
                    // The incoming row's retail price is used for its barcode, whether the row is
                    // new or changed.
                    if (auxItem.Key == goodsRow["commodity_barcode"].ToString())
                    {
                        // Value of the auxiliary units in all bundles: retail × quantity per
                        // bundle × bundles.
                        discountAmount += ((decimal)goodsRow["commodity_retailprice"] * auxItem.Value * promoteCount);
                    }
                    else
                    {
                        // Retail price comes from the first row of the barcode. An auxiliary item
                        // absent from the cart adds 0, yet the bundle price is still subtracted
                        // below.
                        DataRow[] goodsRows = goodsTable.Select(string.Format("promotionid = '{0}' and commodity_barcode = '{1}'", salesPromotion.Promotion_ID, auxItem.Key));
                        if (goodsRows.Length > 0)
                        {
                            discountAmount += ((decimal)goodsRows[0]["commodity_retailprice"] * auxItem.Value * promoteCount);
                        }
                    }
                }
            }
            // This runs even when promoteCount is 0, so discountAmount stays 0 and the existing
            // discount line is removed below. Example: auxiliary retail 20×1 + 15×1 over 2 bundles
            // gives 70, minus a bundle price of 30×2, for a discount of 10.
            discountAmount -= promoteMainAmount * promoteCount;
            // A bundle price at or above the auxiliary value gives no discount and removes the
            // line.
            if (discountAmount > 0)
            {
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    // Replaced with the recomputed amount on each call.
                    discountRows[0]["discount_rate"] = discountAmount;
                    discountRows[0]["price"] = (discountAmount * -1).ToString("F2");
                    discountRows[0]["actualprice"] = (discountAmount * -1);
                    discountRows[0]["memberprice"] = (discountAmount * -1);
                }
                else
                {
                    DataRow discountRow = goodsTable.NewRow();
                    discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                    discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                    discountRow["count"] = 0;
                    discountRow["commodity_retailprice"] = 0;
                    discountRow["discount_rate"] = discountAmount;
                    discountRow["price"] = (discountAmount * -1).ToString("F2");
                    discountRow["actualprice"] = (discountAmount * -1);
                    discountRow["memberprice"] = (discountAmount * -1);
                    discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                    discountRow["foreground"] = "#575757";
                    discountRow["background"] = "#91DAC9";
                    discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                    discountRow["kitchenindex"] = "1000";
                    discountRow["commodity_type"] = "优惠";
                    discountRow["commodity_symbol"] = str_Symbol;
                    discountRow["promotionname"] = salesPromotion.Promotion_Name;
                    discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                    discountRow["promotionid"] = salesPromotion.Promotion_ID;
                    discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    goodsTable.Rows.Add(discountRow);
                }
            }
            else
            {
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

        /// <summary>
        /// 钜惠活动2041，不能按份，只能满金额
        /// </summary>
        public static void PromotionMarkupPrice2041(SalesPromotionModel salesPromotion, DataRow goodsRow, DataTable goodsTable, bool isChangeCount)
        {
            string str_Barcode = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
            string str_Symbol = "T-3";
            string[] promoteMainArr = salesPromotion.Commodity_Main.Split('|');
            string[] promoteMainAmountArr = salesPromotion.Commodity_MainAmount.Split('|');
            // Maps each main barcode to its units per bundle, with one amount per barcode, as in
            // type 2040.
            Dictionary<string, decimal> mainPromoDictionary = new Dictionary<string, decimal>();
            for (int i = 0; i < promoteMainArr.Length; i++)
            {
                mainPromoDictionary.Add(promoteMainArr[i], decimal.Parse(promoteMainAmountArr[i]));
            }
            string[] promoteAuxiliaryArr = salesPromotion.Commodity_Auxiliary.Split('|');
            string[] promoteAuxiliaryAmountArr = salesPromotion.Commodity_AuxiliaryAmount.Split('|');
            Dictionary<string, decimal> auxPromoDictionary = new Dictionary<string, decimal>();
            for (int i = 0; i < promoteAuxiliaryArr.Length; i++)
            {
                // Same layout as type 2040: slot 0 of the auxiliary amounts is the bundle price
                // and slot i+1 is the quantity for auxiliary barcode i. Example: "B|C" with
                // "25|1|1" means B×1 plus C×1 for 25.
                auxPromoDictionary.Add(promoteAuxiliaryArr[i], decimal.Parse(promoteAuxiliaryAmountArr[i + 1]));
            }
            // Accumulated as a sum over the main barcodes.
            decimal promoteCount = 0;
            // The bundle price from slot 0.
            decimal promoteMainAmount = decimal.Parse(promoteAuxiliaryAmountArr[0]);
            foreach (var mainItem in mainPromoDictionary)
            {
                decimal promoCommodityCounts = mainItem.Value;//每种商品的促销数量
                decimal commodity_Count = 0;
                // Units of the main barcode tagged with this promotion. The incoming row is added
                // next when it is a new main item.
                decimal.TryParse(goodsTable.Compute("Sum(count)", "commodity_barcode = '" + mainItem.Key + "' and " + string.Format(" promotionid = '{0}'", salesPromotion.Promotion_ID)).ToString(), out commodity_Count);
                commodity_Count += (mainItem.Key == goodsRow["commodity_barcode"].ToString() && !isChangeCount) ? (decimal)goodsRow["count"] : 0;
                // A barcode that is also auxiliary needs both quantities for each bundle.
                if (auxPromoDictionary.ContainsKey(mainItem.Key))
                {
                    promoCommodityCounts = mainItem.Value + auxPromoDictionary[mainItem.Key];
                }
                // Unlike type 2040, bundle counts are summed across main barcodes rather than
                // taking the minimum. The auxiliary stock check below then caps the total.
                promoteCount += Math.Floor(commodity_Count / promoCommodityCounts);
            }
            decimal discountAmount = 0;
            // Collects one retail price per auxiliary barcode.
            decimal sumAmount = 0;
            if (promoteCount > 0)
            {
                // The number of complete auxiliary sets each barcode can supply.
                List<decimal> list_Count = new List<decimal>();
                foreach (var auxItem in auxPromoDictionary)
                {
                    // Stays 0 for an auxiliary barcode absent from the cart. Its set count is then
                    // 0, which caps the bundles at 0.
                    decimal commodity_RetailPrice = 0;
                    decimal commodity_Count = 0;
                    DataRow[] goodsRows = goodsTable.Select(string.Format("promotionid = '{0}' and commodity_barcode = '{1}'", salesPromotion.Promotion_ID, auxItem.Key));
                    if (goodsRows.Length > 0)
                    {
                        // The price comes from the first row of the barcode, while the count is
                        // summed over all its rows.
                        commodity_RetailPrice = (decimal)goodsRows[0]["commodity_retailprice"];
                        // "Count" resolves to the count column through the case-insensitive
                        // fallback. A DBNull count throws.
                        commodity_Count = goodsRows.Sum(p => p.Field<decimal>("Count"));
                    }
                    // The row being added is not yet in goodsTable, so its price and count are
                    // folded in here explicitly. A changed or removed row is already counted (or
                    // gone) in goodsTable, so its count is not added again.
                    if (auxItem.Key == goodsRow["commodity_barcode"].ToString())
                    {
                        commodity_RetailPrice = (decimal)goodsRow["commodity_retailprice"];
                        commodity_Count += !isChangeCount ? (decimal)goodsRow["Count"] : 0;
                    }
                    // sumAmount adds one retail price per auxiliary barcode, not price × quantity.
                    // Example: B at 12 and C at 8 give 20 per bundle whatever the configured
                    // quantities are.
                    sumAmount += commodity_RetailPrice;
                    // An auxiliary quantity of 0 makes this division throw DivideByZeroException.
                    list_Count.Add(Math.Floor(commodity_Count / auxItem.Value));
                }
                // The bundle count cannot exceed the number of complete auxiliary sets actually in
                // the cart. Example: 3 qualifying main sets but only 2 of auxiliary B at quantity
                // 1 means 2 bundles.
                if (promoteCount > list_Count.Min())
                {
                    promoteCount = list_Count.Min();
                }
                // Example: sumAmount 20 with 2 bundles gives 40. Subtracting a bundle price of
                // 15×2 below leaves a discount of 10.
                discountAmount = sumAmount * promoteCount;
            }
            // With no bundle, both terms are 0 and the line is removed below.
            discountAmount -= promoteMainAmount * promoteCount;
            if (discountAmount > 0)
            {
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    // Replaced with the recomputed amount on each call.
                    discountRows[0]["discount_rate"] = discountAmount;
                    discountRows[0]["price"] = (discountAmount * -1).ToString("F2");
                    discountRows[0]["actualprice"] = (discountAmount * -1);
                    discountRows[0]["memberprice"] = (discountAmount * -1);
                }
                else
                {
                    DataRow discountRow = goodsTable.NewRow();
                    discountRow["commodity_barcode"] = @"9999" + salesPromotion.Promotion_ID.ToString("F0").PadLeft(9, '0');
                    discountRow["commodity_name"] = salesPromotion.Promotion_Explain;
                    discountRow["count"] = 0;
                    discountRow["commodity_retailprice"] = 0;
                    discountRow["discount_rate"] = discountAmount;
                    discountRow["price"] = (discountAmount * -1).ToString("F2");
                    discountRow["actualprice"] = (discountAmount * -1);
                    discountRow["memberprice"] = (discountAmount * -1);
                    discountRow["commodity_code"] = "CX" + salesPromotion.Promotion_ID.ToString("F0");
                    discountRow["foreground"] = "#575757";
                    discountRow["background"] = "#91DAC9";
                    discountRow["PrintGoodsName"] = salesPromotion.Promotion_Explain + "优惠";
                    discountRow["kitchenindex"] = "1000";
                    discountRow["commodity_type"] = "优惠";
                    discountRow["commodity_symbol"] = str_Symbol;
                    discountRow["promotionname"] = salesPromotion.Promotion_Name;
                    discountRow["promotionexplain"] = salesPromotion.Promotion_Explain;
                    discountRow["promotionid"] = salesPromotion.Promotion_ID;
                    discountRow["ticketprefix"] = salesPromotion.Ticket_Prefix;
                    goodsTable.Rows.Add(discountRow);
                }
            }
            else
            {
                DataRow[] discountRows = goodsTable.Select("promotionid = '" + salesPromotion.Promotion_ID.ToString() + "' and commodity_barcode = '" + str_Barcode + "'");
                if (discountRows.Length > 0)
                {
                    for (int i = 0; i < discountRows.Length; i++)
                    {
                        goodsTable.Rows.Remove(discountRows[i]);
                    }
                }
            }
            goodsRow["promotionname"] = salesPromotion.Promotion_Name;
            goodsRow["promotionexplain"] = salesPromotion.Promotion_Explain;
            goodsRow["promotionid"] = salesPromotion.Promotion_ID;
        }

    }
}
