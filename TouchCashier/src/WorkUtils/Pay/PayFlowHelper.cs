/*
 * Saves a finished sale to the local database and adds it to the shift's running totals. It also
 * stores a customer satisfaction rating, decides whether a refund should go back through mobile
 * payment or by ticket, and classifies a scanned payment code. GetCashierData builds one master
 * insert and one detail insert per commodity row, and runs them in a single ExecuteSqlTran call.
 * It then writes pipe-joined backup copies, logs, raises at most one audit record, and updates
 * LocalConfig.StateCurrent. Quoted string values inside the SQL text pass through SqlText.
 */
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using TouchCashier.Model;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Other;
using System.Windows;
using System.Collections.Generic;
using System;

namespace TouchCashier.WorkUtils.Pay
{
    class PayFlowHelper
    {
        #region 小票打印信息检查及格式化（共用）

        /// <summary>
        /// Fills in the worker code and name from the logged-in worker in LocalConfig, then calls
        /// the full overload.
        /// </summary>
        public static bool GetCashierData(DataTable commodityTable, string ticketCode, decimal masterAmount, PayAmountModel paymentInfo,
            DateTime sellMasterDate, decimal masterOffPrice, decimal sellCount, string sellMasterCode, DateTime createDate, string merchantOrder, string refundOrder = "")
        {
            return GetCashierData(commodityTable, ticketCode, masterAmount, paymentInfo, sellMasterDate,
                masterOffPrice, sellCount, sellMasterCode, createDate, LocalConfig.Code_SellWorker, LocalConfig.Name_SellWorker, merchantOrder, refundOrder);
        }

        /// <summary>
        /// Returns true only if every step in the try block finishes. An exception from any step,
        /// including backup, audit or promotion saving, is logged to the daily mobile-pay log, and
        /// the method returns false.
        /// </summary>
        public static bool GetCashierData(DataTable commodityTable, 
            string ticketCode, decimal masterAmount, PayAmountModel paymentInfo, DateTime sellMasterDate,
            decimal masterOffPrice, decimal sellCount, string sellMasterCode, DateTime createDate,
            string sellWorkerCode, string sellWorkerName, string merchantOrder, string refundOrder = "")
        {

            try
            {
                List<string> sqlstr = new List<string>();
                // Log text starts with the bracketed sale code and is completed once the inserts
                // and backups have run.
                string saleLog = "【" + sellMasterCode + "】";

                // Each limit flag latches: once one row sets it, later rows skip that test.
                bool isOutCountLimit = false;
                bool isOutAmountLimit = false;
                // Rows with these commodity codes are exempt from both limit checks.
                List<string> _SpecialGoods = new List<string> { "99999990", "99999996",
                    "99999997", "99999998", "99999999" };

                // Pay_Amount is CashAmount + MobilePayAmount + ChangePrice. For example, 20 cash,
                // 30 mobile and 0 change store 50. Dates are written as unquoted yyyyMMddHHmmss
                // numbers. The value list must stay in the same order as the column list.
                sqlstr.Add(string.Format(@"Insert Into T_YsSellMaster (SellMaster_Code,ServerpartCode,Serverpart_Name,ShopCode,ShopName,
                        MachineCode,SellWorker_Code,SellWorker_Name,SellMaster_Type,SellMaster_Date,Ticket_Code,SellMaster_Count,
                        SellMaster_OffPrice,SellMaster_Amount,Cash_Amount,Internal_Amount,Payment_Type,Coupon_Type,Pay_Amount,
                        Payment_Group,Merchant_Order,Refund_Order,SellMaster_Desc,HoftOrderCode,HoftMerchantCode,Create_Date) 
                    Values('{0}','{1}','{2}','{3}',
                        '{4}','{5}','{6}','{7}',
                        {8},{9},'{10}',{11},
                        {12},{13},{14},{15},{16},
                        {17},{18},
                        {19},'{20}','{21}','{22}','{23}',
                        '{24}',{25})",
                            SqlText(sellMasterCode), SqlText(LocalConfig.Code_ServerPart), SqlText(LocalConfig.Name_ServerPart), SqlText(LocalConfig.Code_Shop), SqlText(LocalConfig.Name_Shop),
                            SqlText(LocalConfig.Code_Machine), SqlText(sellWorkerCode), SqlText(sellWorkerName),
                            (int)paymentInfo.SellMasterType, sellMasterDate.ToString("yyyyMMddHHmmss"), SqlText(ticketCode), sellCount,
                            masterOffPrice, masterAmount, paymentInfo.CashAmount, paymentInfo.InternalAmount, (int)paymentInfo.PaymentType, (int)paymentInfo.CouponType, paymentInfo.CashAmount + paymentInfo.MobilePayAmount + paymentInfo.ChangePrice,
                            paymentInfo.IsPaymentGroup, SqlText(merchantOrder), SqlText(refundOrder), SqlText(paymentInfo.SellMasterDesc), SqlText(paymentInfo.HoftOrderCode), SqlText(paymentInfo.HoftMerchantCode), createDate.ToString("yyyyMMddHHmmss")));

                // The backup record carries the same fields in the same order as the master
                // insert, joined with '|'. These are raw values, not passed through SqlText.
                string sMSaleData = sellMasterCode + "|" + LocalConfig.Code_ServerPart + "|" + LocalConfig.Name_ServerPart + "|" + LocalConfig.Code_Shop + "|" + LocalConfig.Name_Shop + "|" +
                        LocalConfig.Code_Machine + "|" + sellWorkerCode +
                        string.Format("|{0}|{1}|{2}", sellWorkerName, (int)paymentInfo.SellMasterType, sellMasterDate.ToString("yyyyMMddHHmmss")) +
                        string.Format("|{0}|{1}|{2}|{3}|{4}|{5}", ticketCode, sellCount, masterOffPrice, masterAmount, paymentInfo.CashAmount, paymentInfo.InternalAmount) +
                        string.Format("|{0}|{1}|{2}", (int)paymentInfo.PaymentType, (int)paymentInfo.CouponType, paymentInfo.CashAmount + paymentInfo.MobilePayAmount + paymentInfo.ChangePrice) +
                        string.Format("|{0}|{1}|{2}|{3}|{4}", paymentInfo.IsPaymentGroup, merchantOrder, refundOrder, paymentInfo.SellMasterDesc, paymentInfo.HoftOrderCode) +
                        "|" + paymentInfo.HoftMerchantCode + "|" + createDate.ToString("yyyyMMddHHmmss");

                List<string> sDetailsData = new List<string>();

                //商品信息
                for (int n = 0; n < commodityTable.Rows.Count; n++)
                {
                    sqlstr.Add(string.Format(@"Insert Into T_YsSellDetails (SellMaster_Code,Commodity_Code,Commodity_Barcode,
                            Commodity_Name,Commodity_Symbol,Commodity_Type,SellDetails_Count,SellDetails_Price,
                            SellDetails_OffPrice,SellDetails_Amount,LineNum,Payment_Type,Create_Date) 
                        Values ('{0}','{1}','{2}',
                            '{3}','{4}',
                            '{5}',{6},
                            {7},{8},
                            {9},{10},{11},{12})",
                                SqlText(sellMasterCode), SqlText(commodityTable.Rows[n]["commodity_code"]), SqlText(commodityTable.Rows[n]["commodity_barcode"]),
                                SqlText(commodityTable.Rows[n]["commodity_name"]), SqlText(commodityTable.Rows[n]["commodity_symbol"]), SqlText(commodityTable.Rows[n]["commodity_type"]),
                                commodityTable.Rows[n]["count"], commodityTable.Rows[n]["commodity_retailprice"],
                                commodityTable.Rows[n]["discount_rate"], commodityTable.Rows[n]["price"], n + 1, (int)paymentInfo.PaymentType, sellMasterDate.ToString("yyyyMMddHHmmss")));

                    // Pipe-joined copy of the detail insert, in the same field order.
                    sDetailsData.Add(string.Format("{0}|{1}|{2}", sellMasterCode, commodityTable.Rows[n]["commodity_code"], commodityTable.Rows[n]["commodity_barcode"]) +
                            string.Format("|{0}|{1}|{2}", commodityTable.Rows[n]["commodity_name"], commodityTable.Rows[n]["commodity_symbol"], commodityTable.Rows[n]["commodity_type"]) +
                            string.Format("|{0}|{1}|{2}", commodityTable.Rows[n]["count"], commodityTable.Rows[n]["commodity_retailprice"], commodityTable.Rows[n]["discount_rate"]) +
                            string.Format("|{0}|{1}|{2}|{3}", commodityTable.Rows[n]["price"], n + 1, (int)paymentInfo.PaymentType, sellMasterDate.ToString("yyyyMMddHHmmss")));

                    // The decimal casts throw if count or price is DBNull or another type. The
                    // empty catch then leaves both flags as they were. For example, a count of 12
                    // against a SaleCount_Limit of 10 sets the count flag unless the code is in
                    // the exempt list.
                    try
                    {
                        if (!isOutCountLimit)
                            isOutCountLimit = (decimal)commodityTable.Rows[n]["count"] > LocalConfig.ShopInfo.SaleCount_Limit && !_SpecialGoods.Contains(commodityTable.Rows[n]["commodity_code"].ToString());
                        if (!isOutAmountLimit)
                            isOutAmountLimit = (decimal)commodityTable.Rows[n]["price"] > LocalConfig.ShopInfo.SaleAmount_Limit && !_SpecialGoods.Contains(commodityTable.Rows[n]["commodity_code"].ToString());
                    }
                    catch { }
                }

                // Every master and detail statement goes in one call, and backups are written only
                // after that call returns.
                SyBaseHelper.ExecuteSqlTran(sqlstr);
                DataRecoveryHelper.DataBackup(LocalConfig.Code_EndAccount, sellMasterCode, new List<string> { sMSaleData }, Enumeration.DataBackupType.T_YSSELLMASTER);
                DataRecoveryHelper.DataBackup(LocalConfig.Code_EndAccount, sellMasterCode, sDetailsData, Enumeration.DataBackupType.T_YSSELLDETAILS);

                // The logged cash-type figure adds mobile payments to cash, so 20 cash plus 30
                // mobile logs 50.
                saleLog += string.Format("交易流水新表保存成功。\r\n保存的现金类支付金额：{0}元，优惠类支付金额：{1}元。", paymentInfo.CashAmount + paymentInfo.MobilePayAmount, paymentInfo.InternalAmount);
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", saleLog);

                // Only one audit record is raised, and the count limit takes precedence over the
                // amount limit.
                if (isOutCountLimit)
                {
                    AuditAbnormalHelper.OutSaleCount(Enumeration.AbnormalType.单品数量超限, sellMasterDate, sellMasterCode, ticketCode, sellCount, masterAmount);
                }
                else if (isOutAmountLimit)
                {
                    AuditAbnormalHelper.OutSaleAmount(Enumeration.AbnormalType.单笔金额超限, sellMasterDate, sellMasterCode, ticketCode, sellCount, masterAmount);
                }

                // Only sales dated today change the in-memory shift totals. A sale dated yesterday
                // is still stored but adds nothing here.
                if (sellMasterDate.Date == DateTime.Today)
                {
                    LocalConfig.StateCurrent.TicketCount += 1;
                    LocalConfig.StateCurrent.SellCount += sellCount;
                    LocalConfig.StateCurrent.FactAmount += masterAmount;
                    // CashAmount is credited to the channel named by PaymentType. Alipay, WeChat
                    // and UnionPay also add it to MobilePay. Any other payment type only affects
                    // the ticket, count and amount totals.
                    if (paymentInfo.PaymentType == Enumeration.PaymentType.Cash)
                    {
                        LocalConfig.StateCurrent.CashPay += paymentInfo.CashAmount;
                    }

                    if (paymentInfo.PaymentType == Enumeration.PaymentType.Alipay)
                    {
                        LocalConfig.StateCurrent.Alipay += paymentInfo.CashAmount;
                        LocalConfig.StateCurrent.MobilePay += paymentInfo.CashAmount;
                    }

                    if (paymentInfo.PaymentType == Enumeration.PaymentType.Wechat)
                    {
                        LocalConfig.StateCurrent.Wechat += paymentInfo.CashAmount;
                        LocalConfig.StateCurrent.MobilePay += paymentInfo.CashAmount;
                    }
                    
                    if (paymentInfo.PaymentType == Enumeration.PaymentType.Unionpay)
                    {
                        LocalConfig.StateCurrent.UnionPay += paymentInfo.CashAmount;
                        LocalConfig.StateCurrent.MobilePay += paymentInfo.CashAmount;
                    }

                    // MobilePayAmount, the mobile part of a split payment, is added to the channel
                    // total of its MobilePayType. For example, 5 paid by WeChat after some cash
                    // raises the WeChat total by 5 and MobilePay by 5 as well.
                    if (paymentInfo.MobilePayType == Enumeration.PaymentType.Alipay)
                        LocalConfig.StateCurrent.Alipay += paymentInfo.MobilePayAmount;
                    else if (paymentInfo.MobilePayType == Enumeration.PaymentType.Wechat)
                        LocalConfig.StateCurrent.Wechat += paymentInfo.MobilePayAmount;
                    else if (paymentInfo.MobilePayType == Enumeration.PaymentType.Unionpay)
                        LocalConfig.StateCurrent.UnionPay += paymentInfo.MobilePayAmount;
                    // This runs whatever MobilePayType is, so the mobile amount counts toward
                    // MobilePay even when none of the three channels matched.
                    LocalConfig.StateCurrent.MobilePay += paymentInfo.MobilePayAmount;
                }

                // Promotion records are written only when the commodity table carries a
                // Promotionid column.
                if (commodityTable.Columns.Contains("Promotionid"))
                {
                    Promotion.PromotionSaleHelper.SavePromotionRecord(sellMasterDate, commodityTable);
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", sellMasterCode + "交易流水保存失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Takes the next USERSATISFACTION_ID from CreateNextSequence and inserts with
        /// TRANSFER_STATE 0. sellTime.ToString() uses the current culture's format inside
        /// DATETIME(). A failure is only logged, and callers get no result.
        /// </summary>
        public static void SatisfactionSave(string sellMasterCode, decimal sellMasterPrice, Enumeration.Satisfaction satisfaction, DateTime sellTime)
        {
            try
            {
                int index = LocalConfig.CreateNextSequence("T_USERSATISFACTION", "USERSATISFACTION_ID", "1=1");
                string sql = string.Format(@"INSERT INTO T_USERSATISFACTION (USERSATISFACTION_ID,SELLMASTER_CODE,
                        ACQUISITION_TIME,SERVERPARTCODE,SHOPCODE,SELLMASTER_AMOUNT,ISSATISFIED,TRANSFER_STATE) 
                    VALUES({0},'{1}',DATETIME('{2}'),'{3}',
                        '{4}',{5},{6},{7})",
                    index, SqlText(sellMasterCode), sellTime.ToString(), SqlText(LocalConfig.Code_ServerPart),
                    SqlText(LocalConfig.Code_Shop), sellMasterPrice, (int)satisfaction, 0);
                SyBaseHelper.ExecuteSqlTran(sql);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("满意度评价保存失败。原因：" + ex.Message);
            }
        }

        /// <summary>
        /// orderCode starts as the input code. That value and MOBILEPAY are what come back when the
        /// code is not 5 characters long, when no row matches, or when the query throws.
        /// </summary>
        public static Enumeration.ReturnType RefundTypeCheck(string sellMasterCode, out string orderCode)
        {
            orderCode = sellMasterCode;
            try
            {
                DataTable dt = null;
                if (sellMasterCode.Length == 5)
                {
                    // The search window runs from the later of Date_PersonsellStart and today's
                    // midnight up to now, so earlier days are never searched.
                    DateTime dateStart = LocalConfig.Date_PersonsellStart;
                    if (dateStart < DateTime.Today)
                        dateStart = DateTime.Today;
                    // A row matches on this machine and worker when Ticket_Code equals the code or
                    // ends with ")" followed by it. For example, "00012" matches a ticket ending
                    // in ")00012". MobilePay is 0 when no T_YsMobilePay row shares the sale code.
                    string sql = @"Select SellMaster_Code,Ticket_Code,Merchant_Order,MobilePay_Code,
                            SellMaster_Amount,Cash_Amount,Payment_Type,Payment_Group,SellMaster_Desc,
                            IsNull((Select MobilePay_Amount From T_YsMobilePay Where T_YsMobilePay.MobilePay_Code = T_YsSellMaster.SellMaster_Code),0) As MobilePay 
                        From T_YsSellMaster
                        Where ServerpartCode = '" + SqlText(LocalConfig.Code_ServerPart) + @"' And 
                            ShopCode = '" + SqlText(LocalConfig.Code_Shop) + @"' And 
                            MachineCode = '" + SqlText(LocalConfig.Code_Machine) + @"' And 
                            Upper(SellWorker_Code) = Upper('" + SqlText(LocalConfig.Code_SellWorker) + @"') And 
                            SellMaster_Date >= " + dateStart.ToString("yyyyMMddHHmmss") + @" And 
                            SellMaster_Date < " + DateTime.Now.ToString("yyyyMMddHHmmss") + @" And 
                            (Ticket_Code = '" + SqlText(sellMasterCode) + @"' Or Ticket_Code Like '%)" + SqlText(sellMasterCode) + @"')";
                    dt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first matching row is used. A non-zero mobile amount means the
                    // refund goes through mobile payment.
                    decimal mobileAmount = (decimal)dt.Rows[0]["MOBILEPAY"];
                    if (mobileAmount != decimal.Zero)
                    {
                        orderCode = dt.Rows[0]["MERCHANT_ORDER"].ToString();
                        if (string.IsNullOrWhiteSpace(orderCode) || orderCode.Length < 6)//若为空或商户订单号异常，则取支付宝或微信流水
                        {
                            orderCode = dt.Rows[0]["MOBILEPAY_CODE"].ToString();
                        }
                        return Enumeration.ReturnType.MOBILEPAY;
                    }
                    else
                    {
                        // With no mobile amount, the refund is keyed by the stored full ticket
                        // code rather than the 5-character input.
                        orderCode = dt.Rows[0]["TICKET_CODE"].ToString();
                        return Enumeration.ReturnType.TICKET;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("退款类型检测失败：" + ex.Message);
            }

            return Enumeration.ReturnType.MOBILEPAY;
        }

        /// <summary>
        /// Checks run in a fixed order: length under 2 is an error, length under 13 is a member
        /// coupon, then the electronic-code test, and finally the two-digit prefix. A code that
        /// passes ECodeCheck never reaches the prefix switch. A null paymentCode throws on the
        /// first Length read.
        /// </summary>
        public static Enumeration.PaymentCodeType CheckPayType(string paymentCode)
        {
            if (paymentCode.Length < 2) return Enumeration.PaymentCodeType.ErrorCode;
            if (paymentCode.Length < 13)//会员券
            {
                return Enumeration.PaymentCodeType.MemberCoupon;
            }
            if (PayMemberHelper.ECodeCheck(paymentCode, 20))//电子码
            {
                if (!string.IsNullOrWhiteSpace(PayMemberHelper.ECodeToDecode(paymentCode, Enumeration.DecodeType.MemberORCoupon, 23)))
                {
                    return Enumeration.PaymentCodeType.MemberECodeNew;
                }
                else
                {
                    return Enumeration.PaymentCodeType.MemberECodeOld;
                }
            }

            // For example, an 18-digit code starting "13" gives Wechat. A 17-digit code starting
            // "28" falls within the 16–24 range and gives Alipay. A 19-digit code starting "62"
            // gives UnionPay. A code with an unlisted prefix, such as "20…", is an error.
            string k = paymentCode.Substring(0, 2);
            switch (k)
            {
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                    {
                        if (paymentCode.Length != 18)
                            return Enumeration.PaymentCodeType.ErrorCode;
                        return Enumeration.PaymentCodeType.Wechat;
                    }
                case "25":
                case "26":
                case "27":
                case "28":
                case "29":
                case "30":
                    {
                        if (paymentCode.Length < 16 || paymentCode.Length > 24)
                            return Enumeration.PaymentCodeType.ErrorCode;
                        return Enumeration.PaymentCodeType.Alipay;
                    }
                case "62":
                    {
                        if (paymentCode.Length != 19)
                            return Enumeration.PaymentCodeType.ErrorCode;
                        return Enumeration.PaymentCodeType.UnionPay;
                    }
                default: return Enumeration.PaymentCodeType.ErrorCode;
            }
        }

        /// <summary>
        /// Makes a value fit inside single-quoted SQL text. Null becomes an empty string, and each
        /// quote is doubled, so it's becomes it''s.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
        #endregion
    }
}
