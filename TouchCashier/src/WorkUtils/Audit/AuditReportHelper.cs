/*
 * Writes audit records for this machine. CreateAuditReport sums sales from T_YsSellMaster
 * (left-joined to T_YsMobilePay) over a time window and stores a type 5 statement. AuditSellAdd
 * first saves a cash sale through PayFlowHelper and then stores a type 6 statement covering the
 * period start to the audit time. AuditReplenishAmount adds to an existing statement, and
 * AuditCashWorkerReport groups sales by cashier. Both statement types go through InsertEndaccount,
 * which inserts the row and writes a backup line. Every query compares dates as yyyyMMddHHmmss
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using TouchCashier.Model;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Audit
{
    /// <summary>
    /// 稽核报表：稽核账单（T_Endaccount_New类型5）、稽核补录单（类型6）及补录流水
    /// </summary>
    class AuditReportHelper
    {
        /// <summary>
        /// 生成稽核账单：统计本机[startDate,endDate]的交易，连同稽核人员、稽核（缴款）金额与当班收银员存为类型5
        /// </summary>
        public static bool CreateAuditReport(string endAccountCode, DateTime startDate, DateTime endDate, string auditCode, decimal auditMoney)
        {
            // Failures in the query, the cast or the insert are all logged and turned into false,
            // so the caller only learns success or failure.
            try
            {
                // 前10列依次对应账单的笔数、数量、金额、优惠、现金、银行卡、会员、券类、移动支付、内采
                DataRow total = SyBaseHelper.QueryOdbc(@"Select Count(A.SellMaster_Code) As Ticket_Count,
                        IsNull(Sum(A.SellMaster_Count),0) As Total_Count,
                        IsNull(Sum(A.SellMaster_Amount),0) As Total_Amount,
                        IsNull(Sum(A.SellMaster_OffPrice),0) As Total_OffAmount,
                        IsNull(Sum(Case When A.Payment_Type = 1000 Then A.Cash_Amount Else 0 End),0) As CashPay,
                        IsNull(Sum(Case When A.Payment_Type = 1040 Then A.Cash_Amount Else 0 End),0) As BankPay,
                        IsNull(Sum(Case When A.Payment_Type = 1050 Then A.Cash_Amount Else 0 End),0) As MemberPay,
                        IsNull(Sum(Case When A.Coupon_Type <> 2010 Then A.Internal_Amount Else 0 End),0) As CouponPay,
                        IsNull(Sum(Case When IsNull(B.MobilePay_PaymentType,'') <> '' Then B.MobilePay_Amount Else 0 End),0) As MobilePay,
                        IsNull(Sum(Case When A.Coupon_Type = 2010 Then A.Internal_Amount Else 0 End),0) As InternalPay,
                        IsNull(Sum(Case When B.MobilePay_PaymentType = 'WECHAT' Then B.MobilePay_Amount Else 0 End),0) As Wechat,
                        IsNull(Sum(Case When B.MobilePay_PaymentType = 'ALIPAY' Then B.MobilePay_Amount Else 0 End),0) As Alipay,
                        IsNull(Sum(Case When B.MobilePay_PaymentType = 'UNIONPAY' Then B.MobilePay_Amount Else 0 End),0) As Unionpay,
                        IsNull(Sum(Case When A.SellMaster_Type = 1030 Then A.SellMaster_Amount Else 0 End),0) As OnlinePay
                    From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                    Where A.ServerpartCode = ? And A.ShopCode = ? And A.MachineCode = ? And A.SellMaster_Date >= ? And A.SellMaster_Date <= ?",
                    LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, long.Parse(startDate.ToString("yyyyMMddHHmmss")),
                    long.Parse(endDate.ToString("yyyyMMddHHmmss"))).Tables[0].ConvertTableDataType().Rows[0];
                // Only the four columns after the first ten end up here, in default decimal text,
                // e.g. "WECHATPAY:12.00,ALIPAY:0.00,UNIONPAY:0.00,ONLINEPAY:0.00".
                string paymentDetails = string.Format("WECHATPAY:{0},ALIPAY:{1},UNIONPAY:{2},ONLINEPAY:{3}", total["Wechat"], total["Alipay"], total["Unionpay"], total["OnlinePay"]);
                // Take(10) keeps Ticket_Count through InternalPay in SELECT order, which is the
                // order InsertEndaccount expects, so reordering the SELECT shifts every stored
                // amount. Cast<decimal> unboxes, so it throws InvalidCastException unless
                // ConvertTableDataType has turned each of those values into a decimal.
                return InsertEndaccount(endAccountCode, startDate, endDate, auditCode, 5, auditMoney, paymentDetails,
                    LocalConfig.Code_SellWorker, LocalConfig.Name_SellWorker, total.ItemArray.Take(10).Cast<decimal>().ToArray());
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("稽核账单生成失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 稽核账单累加补录金额
        /// </summary>
        public static bool AuditReplenishAmount(string endAccountCode, decimal replenishAmount)
        {
            try
            {
                // IsNull makes the first top-up start from zero: null plus 50 gives 50, and a
                // later 20 gives 70. An unknown code updates no row and yields false rather than
                // an exception.
                return SyBaseHelper.ExecuteSqlTran(@"Update T_Endaccount_New Set Replenish_Amount = IsNull(Replenish_Amount,0) + ? 
                    Where Endaccount_Code = ?", replenishAmount, endAccountCode) > 0;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("稽核补录金额保存失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 稽核流水补录：以稽核时间为收银员补一笔现金交易（补录商品00000000），并存稽核补录单（类型6，与稽核账单同起止时间）
        /// </summary>
        public static bool AuditSellAdd(string auditCode, string cashierCode, string cashierName, DateTime auditDate, decimal amount)
        {
            try
            {
                // The table copies the cart columns that PayFlowHelper reads (the same names
                // InsertMobilePaySell reads). It has one row with count 1, retail price and price
                // both set to amount, and discount 0.
                DataTable goods = new DataTable();
                foreach (string column in new[] { "commodity_code", "commodity_barcode", "commodity_name", "commodity_symbol", "commodity_type" }) goods.Columns.Add(column);
                foreach (string column in new[] { "count", "commodity_retailprice", "discount_rate", "price" }) goods.Columns.Add(column, typeof(decimal));
                goods.Rows.Add("00000000", "00000000", "稽核补录", "", "稽核补录", 1m, amount, 0m, amount);
                DateTime createDate = DateTime.Now;
                // Machine code is padded to four digits, so machine "7" becomes "0007", followed
                // by the current time to the second. The sale date passed on is auditDate, while
                // createDate goes into the code.
                string sellMasterCode = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine.PadLeft(4, '0') +
                    createDate.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
                PayAmountModel payment = new PayAmountModel { PaymentType = Enumeration.PaymentType.Cash, CashAmount = amount };
                // The && means the type 6 statement is written only after the sale saves. It gets
                // a fresh unique code and ten amounts: one ticket, count 1, total amount, no
                // discount, cash amount, and zeros for the rest. If the statement insert fails,
                // the sale stays saved.
                return PayFlowHelper.GetCashierData(goods, LocalConfig.GetTicketCode(), amount, payment, auditDate, 0m, 1m,
                        sellMasterCode, createDate, cashierCode, cashierName, "") &&
                    InsertEndaccount(LocalConfig.CreateUniqueCode(), LocalConfig.Date_EndAccountStart, auditDate, auditCode, 6, amount, "",
                        cashierCode, cashierName, 1m, 1m, amount, 0m, amount, 0m, 0m, 0m, 0m, 0m);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("稽核流水补录失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 稽核汇总：本账期开始至稽核时间各收银员的交易笔数、销售金额与现金交易
        /// </summary>
        public static DataTable AuditCashWorkerReport(DateTime endTime)
        {
            // Both bounds are inclusive. Max picks one name per cashier code, so the rows follow
            // the codes rather than names. There is no try here, so query errors reach the caller.
            return SyBaseHelper.QueryOdbc(@"Select SellWorker_Code,Max(SellWorker_Name) As SellWorker_Name,
                    Count(SellMaster_Code) As Ticket_Count,IsNull(Sum(SellMaster_Amount),0) As Total_Amount,
                    IsNull(Sum(Case When Payment_Type = 1000 Then Cash_Amount Else 0 End),0) As CashPay
                From T_YsSellMaster
                Where ServerpartCode = ? And ShopCode = ? And MachineCode = ? And SellMaster_Date >= ? And SellMaster_Date <= ?
                Group By SellWorker_Code Order By SellWorker_Code", LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                long.Parse(LocalConfig.Date_EndAccountStart.ToString("yyyyMMddHHmmss")), long.Parse(endTime.ToString("yyyyMMddHHmmss"))).Tables[0].ConvertTableDataType();
        }

        /// <summary>
        /// 新增账单记录并备份；amounts依次为笔数、数量、金额、优惠、现金、银行卡、会员、券类、移动支付、内采
        /// </summary>
        private static bool InsertEndaccount(string endAccountCode, DateTime startDate, DateTime endDate, string endPersonCode, int endAccountType,
            decimal contributionAmount, string paymentDetails, string cashierCode, string cashierName, params decimal[] amounts)
        {
            int endAccountId = LocalConfig.CreateNextSequence("T_Endaccount_New", "Endaccount_ID");
            // 起止时间精确到秒（同备份）
            object[] values = new object[] { endAccountId, endAccountCode, startDate.AddTicks(-startDate.Ticks % TimeSpan.TicksPerSecond),
                endDate.AddTicks(-endDate.Ticks % TimeSpan.TicksPerSecond), LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, endPersonCode }
                .Concat(amounts.Cast<object>()).Concat(new object[] { contributionAmount, paymentDetails, endAccountType, cashierCode, cashierName }).ToArray();
            // The statement has 23 placeholders: 8 leading values, the amounts, then 5 trailing
            // values, so every caller must pass exactly ten amounts. Transfer_State starts at 0.
            int rows = SyBaseHelper.ExecuteSqlTran(@"Insert Into T_Endaccount_New (Endaccount_ID,Endaccount_Code,StartDate,EndDate,
                    ServerpartCode,ShopCode,MachineCode,EndPerson_Code,Ticket_Count,Total_Count,Total_Amount,Total_OffAmount,
                    CashPay,BankPay,MemberPay,CouponPay,MobilePay,InternalPay,Contribution_Amount,Payment_Details,
                    Endaccount_Type,Cashier_Code,Cashier_Name,Transfer_State)
                Values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,0)", values);
            // 备份行与日结备份同格式（23列）
            DataRecoveryHelper.DataBackup(LocalConfig.Code_EndAccount, endAccountCode, new List<string>
            {
                string.Join("|", endAccountId, endAccountCode, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, endPersonCode,
                    startDate.ToString("yyyy/MM/dd HH:mm:ss"), endDate.ToString("yyyy/MM/dd HH:mm:ss"), string.Join("|", amounts.Select(a => a.ToString("F3"))),
                    contributionAmount.ToString("F3"), paymentDetails, endAccountType, "", 0)
            }, Enumeration.DataBackupType.T_ENDACCOUNT_NEW);
            // The backup above is written before the row count is checked, and exceptions from
            // either step go to the caller's catch. Amounts are backed up in F3 form, so 12.5 is
            // written as 12.500.
            return rows > 0;
        }
    }
}
