/*
 * Records mobile payments in the local database and reconciles them. ChannelDetection fills
 * LocalConfig.MobilePayMerchantList, which MobilePayQueryCheck needs; until it runs, every query
 * is reported as an unconfigured channel. The insert methods write rows plus pipe-joined backup
 * lines. DeleteMobilePaySell removes the goods rows and their backup file after the sale is saved,
 * and UpdateMobilePay stores state and result. The two check methods read one machine's rows in a
 * date window and append to the caller's messageLog. The write methods log failures to a daily
 * file and return false instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using libESPay;
using libESPay.PayUtils;
using Newtonsoft.Json.Linq;
using TouchCashier.Model.Config;
using TouchCashier.Model.MobilePay;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Pay
{
    /// <summary>
    /// 移动支付记录辅助类（T_YsMobilePay：MobilePay_Type 1000支付/3000退款；MobilePay_State -1未完成 0人工确认 1成功）
    /// </summary>
    class PayMobileHelper
    {
        /// <summary>
        /// Recomputed on each access, so writes after midnight go to the new day's file.
        /// </summary>
        private static string LogFile => "移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log";

        /// <summary>
        /// 移动支付通道检测：按T_MobilePayConfig生成本店可用通道列表
        /// </summary>
        public static void ChannelDetection()
        {
            var merchantList = new ConcurrentDictionary<MobilePayOperators, MobilePayConfig.PayMerchant>();
            // A null config list gives an empty map. Two configs with the same operator leave only
            // the later one, and operator values are cast by number between the two enum types.
            foreach (ConfigMobilePayModel config in LocalConfig.QueryMobilePayConfig() ?? new List<ConfigMobilePayModel>())
            {
                merchantList[(MobilePayOperators)(int)config.MobilePayOperator] = new MobilePayConfig.PayMerchant
                {
                    MerchantCode = config.MerchantCode,
                    MerchantKey = config.MerchantKey,
                    MerchantAPPID = config.MerchantAPPID,
                    MerchantShopCode = config.MerchantShopCode,
                    MerchantPosCode = config.MerchantPosCode,
                    MobilePayOperatorURL = config.MobilePayOperatorURL
                };
            }
            // The map is replaced, not merged, so a channel dropped from the configuration stops
            // being queryable.
            LocalConfig.MobilePayMerchantList = merchantList;
            // The log lists the numeric operator codes joined by 、, or 未配置 when none exist.
            LoggerHelper.WriteLogger(LogFile, "移动支付通道检测：" + (merchantList.Count == 0 ? "未配置" : string.Join("、", merchantList.Keys.Select(p => (int)p))));
        }

        /// <summary>
        /// 生成移动支付记录（同时备份）
        /// </summary>
        /// <param name="mobilePayType">1000支付 3000退款</param>
        /// <param name="paymentType">WECHAT/ALIPAY/UNIONPAY</param>
        public static bool InsertMobilePay(string mobilePayCode, DateTime mobilePayDate, int mobilePayType, string paymentType,
            decimal mobilePayAmount, MobilePayOperators mobilePayOperators, string paymentInfo)
        {
            // 字段顺序与DataRecoveryHelper的T_YsMobilePay还原一致
            object[] data = { mobilePayCode, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                LocalConfig.Code_SellWorker, long.Parse(mobilePayDate.ToString("yyyyMMddHHmmss")), mobilePayType, paymentType,
                mobilePayAmount, (int)mobilePayOperators, paymentInfo };
            // The eleven placeholders follow the data array order. The date is stored as a
            // 14-digit number, and paymentType must be upper case (WECHAT, ALIPAY, UNIONPAY) to
            // match the audit and check queries.
            const string inSql = @"Insert Into T_YsMobilePay (MobilePay_Code,ServerpartCode,ShopCode,MachineCode,WorkerCode,
                    MobilePay_Date,MobilePay_Type,MobilePay_PaymentType,MobilePay_Amount,MobilePay_Operators,PaymentInfo) 
                Values (?,?,?,?,?,?,?,?,?,?,?)";
            try
            {
                // Inserting first means a backup line is written only for a row that went in; an
                // insert failure skips the backup.
                SyBaseHelper.ExecuteSqlTran(inSql, data);
                DataRecoveryHelper.DataBackup(LocalConfig.Code_EndAccount, mobilePayCode, new List<string> { string.Join("|", data) }, Enumeration.DataBackupType.T_YSMOBILEPAY);
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(LogFile, "【" + mobilePayCode + "】移动支付记录保存失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 保存移动支付订单的商品（交易流水保存后由DeleteMobilePaySell删除）
        /// </summary>
        public static bool InsertMobilePaySell(string mobilePayCode, DataTable commodityTable)
        {
            const string inSql = @"Insert Into T_YsMobilePay_Sell (MobilePay_Code,Commodity_Code,Commodity_Barcode,
                    Commodity_Type,Commodity_Name,Commodity_Symbol,SellCount,SellPrice,OffPrice,FactAmount) 
                Values (?,?,?,?,?,?,?,?,?,?)";
            try
            {
                List<object[]> dataList = new List<object[]>();
                List<string> backupList = new List<string>();
                // One parameter array per cart row, mapped as retail price to SellPrice,
                // discount_rate to OffPrice and price to FactAmount. A missing column throws,
                // which ends in false.
                foreach (DataRow row in commodityTable.Rows)
                {
                    // 字段顺序与DataRecoveryHelper的T_YsMobilePay_Sell还原一致
                    object[] data = { mobilePayCode, row["commodity_code"], row["commodity_barcode"], row["commodity_type"], row["commodity_name"],
                        row["commodity_symbol"], row["count"], row["commodity_retailprice"], row["discount_rate"], row["price"] };
                    dataList.Add(data);
                    backupList.Add(string.Join("|", data));
                }
                // All rows go in one ExecuteSqlTran call, then the whole list is backed up under
                // the pay code.
                SyBaseHelper.ExecuteSqlTran(inSql, dataList);
                DataRecoveryHelper.DataBackup(LocalConfig.Code_EndAccount, mobilePayCode, backupList, Enumeration.DataBackupType.T_YSMOBILEPAY_SELL);
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(LogFile, "【" + mobilePayCode + "】移动支付商品保存失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 保存移动支付订单的商品名称与数量（人工确认窗口MobilePayWarningMain显示，过期记录由DataBaseUpdate清理）
        /// </summary>
        public static bool InsertSellDataPay(string orderCode, DateTime sellDataDate, DataTable commodityTable)
        {
            try
            {
                // Only the name and count of each row are kept, with no backup line, since this
                // table only feeds the manual-confirm window.
                SyBaseHelper.ExecuteSqlTran("Insert Into T_SellData_Pay (SellData_Date,OrderCode,Commodity_Name,SellCount) Values (?,?,?,?)",
                    commodityTable.Rows.Cast<DataRow>().Select(row => new object[] { sellDataDate, orderCode, row["commodity_name"], row["count"] }).ToList());
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(LogFile, "【" + orderCode + "】移动支付订单商品保存失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 更新移动支付结果
        /// </summary>
        /// <param name="mobilePayState">-1未完成 0人工确认 1成功</param>
        public static bool UpdateMobilePay(string mobilePayCode, int mobilePayState, int resultCode, string resultTradeNo, string resultTradeNum, string resultDesc)
        {
            const string upSql = @"Update T_YsMobilePay Set MobilePay_State = ?,Result_Code = ?,
                    Result_TradeNo = ?,Result_TradeNum = ?,Result_Desc = ? 
                Where MobilePay_Code = ?";
            try
            {
                // The affected-row count is ignored, so an unknown pay code still returns true.
                SyBaseHelper.ExecuteSqlTran(upSql, mobilePayState, resultCode, resultTradeNo, resultTradeNum, resultDesc, mobilePayCode);
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(LogFile, "【" + mobilePayCode + "】移动支付结果更新失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 交易流水保存后删除移动支付订单的商品（及其备份）
        /// </summary>
        public static bool DeleteMobilePaySell(string mobilePayCode)
        {
            try
            {
                SyBaseHelper.ExecuteSqlTran("Delete From T_YsMobilePay_Sell Where MobilePay_Code = ?", mobilePayCode);
                // The path follows the backup layout DataBackup\<period
                // code>\T_YSMOBILEPAY_SELL\<pay code>. The existence check means a missing file is
                // skipped instead of throwing.
                string backupFile = AppDomain.CurrentDomain.BaseDirectory + "\\DataBackup\\" + LocalConfig.Code_EndAccount + "\\" +
                    Enumeration.DataBackupType.T_YSMOBILEPAY_SELL + "\\" + mobilePayCode;
                if (System.IO.File.Exists(backupFile))
                    System.IO.File.Delete(backupFile);
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(LogFile, "【" + mobilePayCode + "】移动支付商品删除失败。原因：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 核对时段内未完成的移动支付：向支付通道查询结果并更新记录
        /// </summary>
        /// <param name="reQuery">是否重新查询已有查询结果的记录（否则只查询从未得到结果的记录）</param>
        /// <returns>是否所有记录都已查询到结果</returns>
        public static bool MobilePayQueryCheck(DateTime startDate, DateTime endDate, bool reQuery, ref string messageLog)
        {
            try
            {
                // Only payments (type 1000) still in state -1 are checked. With reQuery false, the
                // extra Result_Code = -1 filter limits this to rows that never got an answer.
                string sql = string.Format(@"Select MobilePay_Code,MobilePay_Operators From T_YsMobilePay 
                    Where ServerpartCode = ? And ShopCode = ? And MachineCode = ? And 
                        MobilePay_Type = 1000 And MobilePay_State = -1 {0}And 
                        MobilePay_Date >= ? And MobilePay_Date <= ?", reQuery ? "" : "And Result_Code = -1 ");
                DataTable table = SyBaseHelper.QueryOdbc(sql, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                    long.Parse(startDate.ToString("yyyyMMddHHmmss")), long.Parse(endDate.ToString("yyyyMMddHHmmss"))).Tables[0];
                int queryCount = 0;
                foreach (DataRow row in table.Rows)
                {
                    string mobilePayCode = row["MobilePay_Code"].ToString();
                    MobilePayOperators operators = (MobilePayOperators)Convert.ToInt32(row["MobilePay_Operators"]);
                    // A skipped row is never counted in queryCount, so any unconfigured channel
                    // makes the method return false.
                    if (LocalConfig.MobilePayMerchantList == null || !LocalConfig.MobilePayMerchantList.ContainsKey(operators))
                    {
                        messageLog += "移动支付订单[" + mobilePayCode + "]的通道[" + (int)operators + "]未配置，无法查询。\r\n";
                        continue;
                    }
                    // The channel reply must contain result_code, trade_no, trade_num and
                    // result_desc. A missing field throws into the catch, and the rows after it
                    // are left unchecked.
                    JObject result = JObject.Parse(ESPayService.ESTPayQuery(operators, LocalConfig.MobilePayMerchantList[operators], mobilePayCode, LocalConfig.IsProxyMobilePay));
                    string resultCode = result["result_code"].ToString();
                    // Only "100" marks success: "100" gives state 1 and Result_Code 100, while
                    // "200" keeps state -1 but stores 200. A row left at -1 with a code other than
                    // -1 is no longer picked when reQuery is false.
                    UpdateMobilePay(mobilePayCode, resultCode == "100" ? 1 : -1, int.Parse(resultCode), result["trade_no"].ToString(), result["trade_num"].ToString(), result["result_desc"].ToString());
                    queryCount++;
                }
                messageLog += string.Format("【{0:yyyy-MM-dd HH:mm}至{1:yyyy-MM-dd HH:mm}】未完成移动支付{2}笔，已查询{3}笔。\r\n", startDate, endDate, table.Rows.Count, queryCount);
                // Three rows with one unconfigured channel give 2 against 3 and return false. No
                // rows give 0 against 0 and return true.
                return queryCount == table.Rows.Count;
            }
            catch (Exception ex)
            {
                messageLog += "移动支付核对失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 人工确认核对：统计人工确认（挂账）金额，并检查是否还有未得到结果的移动支付
        /// </summary>
        public static MobilePayCheckModel MobilePayPersonCheck(DateTime startDate, DateTime endDate, ref string messageLog)
        {
            MobilePayCheckModel model = new MobilePayCheckModel();
            try
            {
                // Manual-confirm amounts (state 0) are summed for WECHAT and ALIPAY only.
                // UncheckedCount uses the same condition MobilePayQueryCheck uses when reQuery is
                // false.
                const string sql = @"Select 
                        IsNull(Sum(Case When MobilePay_State = 0 And MobilePay_PaymentType = 'WECHAT' Then MobilePay_Amount Else 0 End),0) As WechatFailAmount,
                        IsNull(Sum(Case When MobilePay_State = 0 And MobilePay_PaymentType = 'ALIPAY' Then MobilePay_Amount Else 0 End),0) As AlipayFailAmount,
                        IsNull(Sum(Case When MobilePay_State = -1 And Result_Code = -1 Then 1 Else 0 End),0) As UncheckedCount 
                    From T_YsMobilePay 
                    Where ServerpartCode = ? And ShopCode = ? And MachineCode = ? And MobilePay_Type = 1000 And 
                        MobilePay_Date >= ? And MobilePay_Date <= ?";
                DataRow row = SyBaseHelper.QueryOdbc(sql, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                    long.Parse(startDate.ToString("yyyyMMddHHmmss")), long.Parse(endDate.ToString("yyyyMMddHHmmss"))).Tables[0].Rows[0];
                model.WechatFailAmount = Convert.ToDecimal(row["WechatFailAmount"]);
                model.AlipayFailAmount = Convert.ToDecimal(row["AlipayFailAmount"]);
                int uncheckedCount = Convert.ToInt32(row["UncheckedCount"]);
                // After an exception the model is returned just as constructed, without these
                // values.
                model.IsChecked = uncheckedCount == 0;
                messageLog += string.Format("人工确认金额：微信{0}元，支付宝{1}元；待确认移动支付{2}笔。\r\n", model.WechatFailAmount, model.AlipayFailAmount, uncheckedCount);
            }
            catch (Exception ex)
            {
                messageLog += "移动支付人工确认核对失败。原因：" + ex.Message + "\r\n";
            }
            return model;
        }
    }
}
