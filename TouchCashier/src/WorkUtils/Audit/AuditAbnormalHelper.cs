/*
 * Records cashier anomalies such as ticket reprints, opening the cash drawer with no sale, count
 * or amount limits being exceeded, refunds, price edits, discounts, and clearing a line or a whole
 * order. Each one becomes a row in T_YsAbnormality, and some also get detail rows in
 * T_YsAbnormalityDetail. Each method builds SQL text from the shop, machine and worker data in
 * LocalConfig and runs it through SyBaseHelper.ExecuteSqlTran. Every method catches its own
 * exceptions and writes either a success line or the failure message to a log file named by
 * today's date, so callers are never interrupted. The clear methods and OutTimeSale share pending
 * state in LocalConfig: a clear stores its time and row code, and a later sale reads that state,
 * may rewrite the stored row, and then resets it. AbnormalSale reads
 * LocalConfig.List_TakeOutOrderDetail and empties it only after the insert succeeds.
 */
using System;
using TouchCashier.Model;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Audit
{
    /// <summary>
    /// 异常监控辅助类
    /// 1000-销售清除类异常；
    /// 2000-钱箱钥匙开启错误异常；
    /// 3000-收银员操作类
    /// 4000-系统辅助软件异常
    /// </summary>
    class AuditAbnormalHelper
    {
        /// <summary>
        /// SQL文本转义：单引号加倍
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Turns the value into text with Convert.ToString and doubles every single quote so
            // the result can sit inside a '...' SQL literal; for example O'Brien becomes O''Brien.
            // Every quoted text column in the statements below goes through this, but numbers,
            // enum casts and formatted times are put into the SQL unquoted.
            return Convert.ToString(value)?.Replace("'", "''");
        }

        #region 打印销售小票及退销售小票产生的异常
        /// <summary>
        /// 小票补打记录
        /// </summary>
        /// <param name="abnormalType"></param>
        /// <param name="rePrintTime"></param>
        /// <param name="sellMasterCode"></param>
        /// <param name="ticketCode"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalAmount"></param>
        public static void ReprintTicket(AbnormalType abnormalType, DateTime rePrintTime, string sellMasterCode, string ticketCode, decimal totalCount, decimal totalAmount)
        {          
            // Starts empty and is replaced in both the success and the catch branch, so the log
            // call after the try always gets one line of text.
            string abnormalDesc = "";
            try
            {               
                // Gives the new row its Abnormality_Code; later rows or updates that refer to this
                // anomaly would need this same value.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Abnormality_Time is written unquoted as a 14-digit yyyyMMddHHmmss number (four
                // year digits followed by two digits each for month, day, hour, minute and
                // second). The enum is cast to int, and totalCount and totalAmount go into the SQL
                // as plain numbers.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,ServerpartShop_ID,
                        ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,SellMaster_Code,Ticket_Code,Commotity_Count,TotalAmount) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{rePrintTime.ToString("yyyyMMddHHmmss")},
                        {(int)abnormalType},'{EscapeSql(sellMasterCode)}','{EscapeSql(ticketCode)}',{totalCount},{totalAmount})";
                
                // Any exception from building or running the SQL jumps to the catch, so a database
                // failure only produces a log line and is never rethrown to the printing code.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // The success line names the reprint time and the order code. The ticket code,
                // count and amount go only to the database.
                abnormalDesc = string.Format("【{0}】小票重打印记录：订单单号:【{1}】\r\n", rePrintTime, sellMasterCode);
            }
            catch (Exception e)
            {
                abnormalDesc = string.Format("【{0}】小票重打印记录失败。原因：{1}\r\n", rePrintTime, e.Message);
            }
            // The log file name comes from DateTime.Today, not from rePrintTime, so an event
            // stamped just before midnight but logged after it lands in the next day's file.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", abnormalDesc);
        }


        /// <summary>
        /// 无销售开钱箱记录:无销售情况打开钱箱，无销售开钱箱前发送打开钱箱指令
        /// </summary>
        /// <param name="openTime"></param>
        public static void NoSaleOpenBox(DateTime openTime)
        {
            // Same pattern as the reprint record: the description is filled by whichever branch
            // runs, then logged once at the end.
            string abnormalDesc = "";
            try
            {
                // A fresh code for each call, so opening the drawer twice produces two separate
                // rows.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Only the base columns are written (shop, machine, worker, time and type). There
                // is no order, ticket, count or amount for a drawer opened with no sale, and the
                // type is fixed to NoSaleOpenBox instead of coming from the caller.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,
                        ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{openTime.ToString("yyyyMMddHHmmss")},
                        {(int)AbnormalType.NoSaleOpenBox})";
                // A failure here leaves no row, and only the catch's log line shows it happened.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // openTime appears twice because the format string has both a leading timestamp
                // slot and an explicit open-time slot.
                abnormalDesc = string.Format("【{0}】无销售开钱箱记录：开钱箱时间：【{1}】\r\n", openTime, openTime);
            }
            catch (Exception e)
            {
                // The failure line keeps openTime as its timestamp so it can be matched to the
                // drawer event it was meant to record.
                abnormalDesc = string.Format("【{0}】无销售开钱箱记录失败。原因：{1}\r\n", openTime, e.Message);
            }
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", abnormalDesc);
        }


        /// <summary>
        /// 单品数量超限记录
        /// </summary>
        /// <param name="abnormalType"></param>
        /// <param name="sellMasterCode"></param>
        /// <param name="ticketCode"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalAmount"></param>
        public static void OutSaleCount(AbnormalType abnormalType, DateTime sellMasterDate, string sellMasterCode, string ticketCode, decimal totalCount, decimal totalAmount)
        {
            // The description is always set by one branch before the shared log call at the end.
            string abnormalDesc = "";
            try
            {               
                // Each over-limit event gets its own row code.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Apart from the log wording, the SQL is the same as ReprintTicket. The sale time
                // sellMasterDate is stored as the anomaly time, and the type comes from the
                // caller.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,ServerpartShop_ID,
                        ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,SellMaster_Code,Ticket_Code,Commotity_Count,TotalAmount) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{sellMasterDate.ToString("yyyyMMddHHmmss")},
                        {(int)abnormalType},'{EscapeSql(sellMasterCode)}','{EscapeSql(ticketCode)}',{totalCount},{totalAmount})";
                
                // The caller cannot tell a failed insert from a successful one, because the
                // outcome only goes to the log.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // The success line names the sale time and order code. The count and amount limits
                // are not recorded in the log.
                abnormalDesc = string.Format("【{0}】单品数量超限记录：订单单号:【{1}】\r\n", sellMasterDate, sellMasterCode);
            }
            catch (Exception e)
            {
                // The failure line carries the exception message so the missing row can be traced.
                abnormalDesc = string.Format("【{0}】单品数量超限记录失败。原因：{1}\r\n", sellMasterDate, e.Message);
            }
            // Written to the same daily log file as every other method here.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", abnormalDesc);
        }


        /// <summary>
        /// 销售金额超限记录
        /// </summary>
        public static void OutSaleAmount(AbnormalType abnormalType, DateTime sellMasterDate, string sellMasterCode, string ticketCode, decimal totalCount, decimal totalAmount)
        {
            // OutSaleAmount runs the same insert as OutSaleCount. Which limit was broken shows up
            // in the database only through the abnormalType the caller passes.
            string abnormalDesc = "";
            try
            {
                // Each amount-limit event gets its own row code.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Count and amount are written together even though only the amount limit is
                // involved, so the row keeps the full sale totals.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,ServerpartShop_ID,
                        ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,SellMaster_Code,Ticket_Code,Commotity_Count,TotalAmount) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{sellMasterDate.ToString("yyyyMMddHHmmss")},
                        {(int)abnormalType},'{EscapeSql(sellMasterCode)}','{EscapeSql(ticketCode)}',{totalCount},{totalAmount})";
                
                // Errors are caught below, and the caller goes on as if the record had been
                // written.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // Only the log text separates this record from the count-limit one.
                abnormalDesc = string.Format("【{0}】销售金额超限记录：订单单号:【{1}】\r\n", sellMasterDate, sellMasterCode);
            }
            catch (Exception e)
            {
                // The failure line keeps the sale time so it can be matched to the sale.
                abnormalDesc = string.Format("【{0}】销售金额超限记录失败。原因：{1}\r\n", sellMasterDate, e.Message);
            }
            // Logged whatever the outcome.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", abnormalDesc);
        }
        #endregion

        /// <summary>
        /// 销售退货记录
        /// </summary>
        /// <param name="sellMasterDate"></param>
        /// <param name="sellMasterCode"></param>
        /// <param name="ticketCode"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalAmount"></param>
        public static void RefundSale(DateTime sellMasterDate, string sellMasterCode, string ticketCode, decimal totalCount, decimal totalAmount,string abnormalDesc="")
        {
            // The log text goes in its own local, because the parameter named abnormalDesc is the
            // caller's description that gets stored in the database.
            string LogDesc = "";
            try
            {
                // Each refund gets its own row code.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Unlike the other records, this insert fills the Abnormality_Desc column with the
                // caller's optional text (empty by default). The type is fixed to RefundSale.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,
                        ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,
                        SellMaster_Code,Ticket_Code,Commotity_Count,TotalAmount,Abnormality_Desc) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{sellMasterDate.ToString("yyyyMMddHHmmss")},
                        {(int)AbnormalType.RefundSale},'{EscapeSql(sellMasterCode)}','{EscapeSql(ticketCode)}',{totalCount},{totalAmount},'{EscapeSql(abnormalDesc)}')";
                
                // Runs the single insert. An exception skips the success log line.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // The success line ends with the caller's description, so that text shows up in
                // both the database and the log.
                LogDesc = $"【{sellMasterDate.ToString()}】销售退货记录：订单单号:【{sellMasterCode}】{abnormalDesc}\r\n";
            }
            catch (Exception e)
            {
                // On failure the caller's description is left out of the log, and only the
                // exception message is kept.
                LogDesc = $"【{sellMasterDate}】销售退货记录失败。原因：{e.Message}\r\n";
            }
            // Written to the daily log like every other record.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
        }

        /// <summary>
        /// 商品单价修改记录
        /// </summary>
        /// <param name="revisionDate"></param>
        public static void RevisionPrice(DateTime revisionDate)
        {
            // Filled by one of the two branches and logged at the end.
            string LogDesc = "";
            try
            {
                // Each price edit gets its own row code.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Only who, where and when are stored. The item and the old and new prices are not
                // part of this record, and the type is fixed to RevisionPrice.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,
                        ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{revisionDate.ToString("yyyyMMddHHmmss")},
                        {(int)AbnormalType.RevisionPrice})";
                
                // Database errors are caught below and only logged.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // revisionDate fills both the timestamp and the operation-time slots.
                LogDesc = $"【{revisionDate.ToString()}】单价修改记录：操作时间：【{revisionDate.ToString()}】\r\n";
            }
            catch (Exception e)
            {
                // The failure line keeps the edit time and the exception message.
                LogDesc = $"【{revisionDate}】单价修改记录失败。原因：{e.Message}\r\n";
            }
            // Always logged, whether the insert succeeded or not.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
        }

        /// <summary>
        /// 单项折扣记录
        /// </summary>
        /// <param name="discountDate"></param>
        public static void DiscoutRow(DateTime discountDate)
        {
            // Filled by one of the two branches and logged at the end.
            string LogDesc = "";
            try
            {
                // Each line discount gets its own row code.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Same base columns as the price edit record. Only the fixed type DiscountRow
                // differs, and no item or discount amount is stored.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,
                        ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{discountDate.ToString("yyyyMMddHHmmss")},
                        {(int)AbnormalType.DiscountRow})";
                
                // An exception skips the success text and goes to the catch.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // discountDate fills both slots of the log line.
                LogDesc = $"【{discountDate.ToString()}】单项折扣记录：操作时间：【{discountDate.ToString()}】\r\n";
            }
            catch (Exception e)
            {
                // The failure line keeps the discount time and the exception message.
                LogDesc = $"【{discountDate}】单项折扣记录失败。原因：{e.Message}\r\n";
            }
            // Always logged.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
        }

        /// <summary>
        /// 整单折扣记录
        /// </summary>
        /// <param name="discountAllDate"></param>
        public static void DiscoutAll(DateTime discountAllDate)
        {
            // Filled by one of the two branches and logged at the end.
            string LogDesc = "";
            try
            {
                // Each whole-order discount gets its own row code.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // Same base columns, with the fixed type DiscountAll. The order and the discount
                // amount are not stored.
                string strSql = $@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,
                        ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',
                        {discountAllDate.ToString("yyyyMMddHHmmss")},{(int)AbnormalType.DiscountAll})";
               
                // Database errors are caught below and only logged.
                SyBaseHelper.ExecuteSqlTran(strSql);
                // discountAllDate fills both slots of the log line.
                LogDesc = $"【{discountAllDate.ToString()}】整单折扣记录：操作时间：【{discountAllDate.ToString()}】\r\n";
            }
            catch (Exception e)
            {
                // The failure line keeps the discount time and the exception message.
                LogDesc = $"【{discountAllDate}】整单折扣记录失败。原因：{e.Message}\r\n";
            }
            // Always logged.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
        }

        /// <summary>
        /// 2020-单行清除记录
        /// </summary>
        public static void ProdectDeleteRow(AbnormalCommodityModel abnormalCommodity)
        {
            string LogDesc = "";
            try
            {
                // Collects a header insert and a detail insert, then hands both to the list
                // overload of ExecuteSqlTran in one call.
                System.Collections.Generic.List<string> sql = new System.Collections.Generic.List<string>();

                // This code is both the header row's key and the link the detail row uses to point
                // at the header.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // The header sets Transfer_State to 0, and OutTimeSale may later change it. The
                // worker name here comes from LocalConfig.Name_SellWorker, while the other records
                // use CashWorkerInfo.SellWorkerName.
                sql.Add($@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,ServerpartShop_ID,
                        ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,Commotity_Count,TotalAmount,Transfer_State) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.Name_SellWorker)}',
                        {abnormalCommodity.OperateTime.ToString("yyyyMMddHHmmss")},{(int)AbnormalType.ProdectDeleteRow},
                        {abnormalCommodity.CommodityCount},{abnormalCommodity.TotalAmount},0)");

                // The detail row gets its own code, and its Abnormality_Code column holds
                // uniqueCode from the header.
                string details = LocalConfig.CreateUniqueCode();
                // Stores the cleared item's barcode, name, count, price, discount, amount and row
                // number, stamped with the same operation time as the header.
                sql.Add($@"Insert Into T_YsAbnormalityDetail (AbnormalityDetil_Code,Abnormality_Code,Commodity_Barcode,
                        Commodity_Name,Commodity_Count,Commodity_Price,TotalDiscount,TotalAmount,Linenum,OperateDate) 
                    Values('{details}','{uniqueCode}','{EscapeSql(abnormalCommodity.CommodityBarCode)}',
                        '{EscapeSql(abnormalCommodity.CommodityName)}',{abnormalCommodity.CommodityCount},{abnormalCommodity.CommodityPrice},
                        {abnormalCommodity.DiscountPrice},{abnormalCommodity.TotalAmount},{abnormalCommodity.SerialRowNum},
                        {abnormalCommodity.OperateTime.ToString("yyyyMMddHHmmss")})");
                // Runs both statements. If this throws, the pending-clear state below is not
                // touched.
                SyBaseHelper.ExecuteSqlTran(sql);

                // Written only after the database call returns without an exception.
                LogDesc = $"【{abnormalCommodity.OperateTime}】单行清除记录：操作时间：【{abnormalCommodity.OperateTime}】\r\n";

                //2020-11-26新增逻辑：销售超时交易时
                //操作时间尚未记录，监控时间尚未记录，则赋值
                //计数累加
                if (LocalConfig.Date_ProductDelete == DateTime.MinValue)
                {
                    // Only the first clear since the last reset stores its time and row code.
                    // Later clears keep these values, so OutTimeSale measures from the earliest
                    // clear and rewrites that clear's row.
                    LocalConfig.Date_ProductDelete = abnormalCommodity.OperateTime;
                    LocalConfig.String_DeleteAbnormalityCode = uniqueCode;
                }
                // Counts every successful clear, including the first. OutTimeSale sets the count
                // back to zero.
                LocalConfig.Count_ProductDelete += Decimal.One;
            }
            catch (Exception e)
            {
                // On failure the shared pending-clear fields stay as they were.
                LogDesc = $"【{abnormalCommodity.OperateTime}】单行清除记录失败。原因：{e.Message}\r\n";
            }
            // Logged whatever the outcome.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
        }

        /// <summary>
        /// 2020-整单清除记录
        /// </summary>
        public static void ProdectDeleteAll(DateTime OperateDate, decimal totalCount, decimal totalAmount, System.Collections.Generic.List<AbnormalCommodityModel> abnormalCommodities)
        {
            // Filled by one of the two branches and logged at the end.
            string LogDesc = "";
            try
            {
                // Holds one header insert plus one detail insert per cleared item, all run in a
                // single call.
                System.Collections.Generic.List<string> sql = new System.Collections.Generic.List<string>();

                // Header key, shared by every detail row below.
                string uniqueCode = LocalConfig.CreateUniqueCode();
                // The header takes the order totals from the caller rather than summing the items,
                // and starts with Transfer_State 0 like the single-line clear.
                sql.Add($@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,ServerpartShop_ID,
                        ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,Commotity_Count,TotalAmount,Transfer_State) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',{OperateDate.ToString("yyyyMMddHHmmss")},
                        {(int)AbnormalType.ProdectDeleteAll},{totalCount},{totalAmount},0)");

                // One detail row per item. An empty list still writes the header with no details,
                // while a null list throws and is caught below.
                foreach (AbnormalCommodityModel item in abnormalCommodities)
                {
                    // Each detail row gets its own code.
                    string details = LocalConfig.CreateUniqueCode();
                    // Every detail row is stamped with the order's OperateDate, not the item's own
                    // OperateTime.
                    sql.Add($@"Insert Into T_YsAbnormalityDetail (AbnormalityDetil_Code,Abnormality_Code,Commodity_Barcode,
                        Commodity_Name,Commodity_Count,Commodity_Price,TotalDiscount,TotalAmount,Linenum,OperateDate) 
                    Values('{details}','{uniqueCode}','{EscapeSql(item.CommodityBarCode)}',
                        '{EscapeSql(item.CommodityName)}',{item.CommodityCount},{item.CommodityPrice},
                        {item.DiscountPrice},{item.TotalAmount},{item.SerialRowNum},
                        {OperateDate.ToString("yyyyMMddHHmmss")})");
                }
                // Runs the header and all detail inserts in one call.
                SyBaseHelper.ExecuteSqlTran(sql);
                // Written only after the database call returns without an exception.
                LogDesc = $"【{OperateDate}】整单清除记录：操作时间：【{OperateDate}】\r\n";

                //2020-11-26新增逻辑：销售超时交易时
                //操作时间尚未记录，监控时间尚未记录，则赋值
                //计数累加
                if (LocalConfig.Date_ProductDelete == DateTime.MinValue)
                {
                    // As with the single-line clear, only the first clear since the last reset
                    // records the time and row code that OutTimeSale checks.
                    LocalConfig.Date_ProductDelete = OperateDate;
                    LocalConfig.String_DeleteAbnormalityCode = uniqueCode;
                }
                // Counted once for the whole order, not once per item.
                LocalConfig.Count_ProductDelete += Decimal.One;
            }
            catch (Exception e)
            {
                // On failure no row is written and the pending state is unchanged.
                LogDesc = $"【{OperateDate}】整单清除记录失败。原因：{e.Message}\r\n";
            }
            // Logged whatever the outcome.
            LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
        }

        /// <summary>
        /// 2020-每单必打异常
        /// </summary>
        /// <param name="sellMasterDate"></param>
        /// <param name="SellMasterCode"></param>
        public static void OutTimeSale(DateTime sellMasterDate, string SellMasterCode)
        {
            // Does nothing, not even logging, unless a clear is still pending since the last
            // reset.
            if (LocalConfig.Date_ProductDelete != DateTime.MinValue)
            {
                string LogDesc = "";
                // Minutes from the first pending clear to this sale. For example, a clear at
                // 10:00:00 and a sale at 10:03:30 give 3.5, which passes the check below; a sale
                // at exactly 10:03:00 gives 3 and does not.
                decimal total_Minutes = (decimal)sellMasterDate.Subtract(LocalConfig.Date_ProductDelete).TotalMinutes;
                if (total_Minutes > 3)
                {
                    try
                    {
                        // Rewrites the stored clear's header row instead of inserting a new one.
                        // It sets Transfer_State to -1, attaches the sale's order code, changes
                        // the type to SaleOutTimeTransation, and puts the sale time into the
                        // description.
                        string updateSql = $@"Update T_YsAbnormality 
                            Set Transfer_State = -1,SellMaster_Code = '{EscapeSql(SellMasterCode)}',
                                Abnormality_Type = {(int)AbnormalType.SaleOutTimeTransation},
                                Abnormality_Desc = '商品销售时间:{sellMasterDate.ToString("yyyy/MM/dd HH:mm:ss")}'
                            Where Abnormality_Code = '{LocalConfig.String_DeleteAbnormalityCode}'";

                        // Only the row whose code was stored by the first clear is changed. Any
                        // later clears in the same stretch keep their original type.
                        SyBaseHelper.ExecuteSqlTran(updateSql);
                        // The log line shows both the sale time and the stored clear time.
                        LogDesc = $"【{sellMasterDate}】每单必打记录：商品清除时间：【{LocalConfig.Date_ProductDelete}】\r\n";
                    }
                    catch (Exception e)
                    {
                        // The failure message is logged, and the pending state is still reset
                        // below.
                        LogDesc = $"【{sellMasterDate}】每单必打记录失败。原因：{e.Message}\r\n";
                    }
                }
                else
                {
                    // A sale within three minutes of the clear leaves the clear row unchanged and
                    // only writes this line.
                    LogDesc = $"【{sellMasterDate}】每单必打记录：本次交易未触发每单必打异常\r\n";
                }

                // Resets in every branch, including after a failed update, so each pending clear
                // is judged against exactly one later sale.
                LocalConfig.Date_ProductDelete = DateTime.MinValue;
                LocalConfig.Count_ProductDelete = Decimal.Zero;
                // Clearing the stored code means a later update cannot reach the old row once a
                // new clear starts a new cycle.
                LocalConfig.String_DeleteAbnormalityCode = "";
                // Logged after the reset.
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
            }
        }
        /// <summary>
        /// 2020-异常交易
        /// </summary>
        /// <param name="OperateDate"></param>
        /// <param name="totalCount"></param>
        /// <param name="totalAmount"></param>
        public static void AbnormalSale(DateTime OperateDate, decimal totalCount, decimal totalAmount, bool timeOut = false)
        {
            // Runs only when held-order items are waiting in LocalConfig.List_TakeOutOrderDetail.
            if (LocalConfig.List_TakeOutOrderDetail.Count > 0)
            {
                string LogDesc = "";
                try
                {
                    // Collects the detail inserts first and the header insert last, then runs them
                    // all together.
                    System.Collections.Generic.List<string> sql = new System.Collections.Generic.List<string>();

                    // Header key that every detail row refers to.
                    string uniqueCode = LocalConfig.CreateUniqueCode();
                    // Both times start at OperateDate and are overwritten by each item in the
                    // loop, so they end up holding the last item's values.
                    DateTime takeOutTme = OperateDate;//取单时间
                    DateTime hangUpTime = OperateDate;//挂单时间
                    foreach (AbnormalCommodityModel item in LocalConfig.List_TakeOutOrderDetail)
                    {
                        string details = LocalConfig.CreateUniqueCode();
                        // Detail rows are stamped with OperateDate, while each item's own times
                        // only feed the description.
                        sql.Add($@"Insert Into T_YsAbnormalityDetail (AbnormalityDetil_Code,Abnormality_Code,Commodity_Barcode,
                                Commodity_Name,Commodity_Count,Commodity_Price,TotalDiscount,TotalAmount,Linenum,OperateDate) 
                            Values('{details}','{uniqueCode}','{EscapeSql(item.CommodityBarCode)}',
                                '{EscapeSql(item.CommodityName)}',{item.CommodityCount},{item.CommodityPrice},
                                {item.DiscountPrice},{item.TotalAmount},{item.SerialRowNum},
                                {OperateDate.ToString("yyyyMMddHHmmss")})");
                        // After the loop, takeOutTme is the last item's OperateTime and hangUpTime
                        // is the last item's AbnormalityStartTime.
                        takeOutTme = item.OperateTime;
                        hangUpTime = item.AbnormalityStartTime;
                    }

                    // The description always starts with the pick-up time. It then adds the hold
                    // time when timeOut is true, or the clear time (OperateDate) otherwise. Either
                    // way the two parts are separated by a semicolon.
                    string Abnormality_Desc = $"商品取单时间:{takeOutTme.ToString("yyyy/MM/dd HH:mm:ss")};";
                    if (timeOut)
                    {
                        Abnormality_Desc += $"商品挂单时间:{hangUpTime.ToString("yyyy/MM/dd HH:mm:ss")}";
                    }
                    else
                    {
                        Abnormality_Desc += $"商品清除时间:{OperateDate.ToString("yyyy/MM/dd HH:mm:ss")}";
                    }

                    // The type is fixed to AbnormalTransaction, and the totals come from the
                    // caller. The description is built above from formatted times and is put into
                    // the SQL without EscapeSql.
                    sql.Add($@"Insert Into T_YsAbnormality (Abnormality_Code,Serverpart_ID,Serverpart_Name,ServerpartShop_ID,
                        ShopName,MachineCode,SellWork_Name,Abnormality_Time,Abnormality_Type,Commotity_Count,TotalAmount,Abnormality_Desc) 
                    Values('{uniqueCode}',{LocalConfig.ShopInfo.Serverpart_ID},'{EscapeSql(LocalConfig.Name_ServerPart)}',
                        {LocalConfig.ShopInfo.ServerpartShop_ID},'{EscapeSql(LocalConfig.ShopInfo.ShopName)}',
                        '{EscapeSql(LocalConfig.Code_Machine)}','{EscapeSql(LocalConfig.CashWorkerInfo.SellWorkerName)}',
                        {OperateDate.ToString("yyyyMMddHHmmss")},{(int)AbnormalType.AbnormalTransaction},
                        {totalCount},{totalAmount},'{Abnormality_Desc}')");
                    
                    // Runs the detail inserts and the header insert in one call.
                    SyBaseHelper.ExecuteSqlTran(sql);
                    LogDesc = $"【{OperateDate}】异常交易记录：取单操作时间：【{takeOutTme}】\r\n";
                    // The held items are removed only after success. If the insert fails they stay
                    // in the list, and the next call writes them again.
                    LocalConfig.List_TakeOutOrderDetail.Clear();
                }
                catch (Exception e)
                {
                    LogDesc = $"【{OperateDate}】异常交易记录失败。原因：{e.Message}\r\n";
                }
                // Logged only when the list was non-empty, whatever the outcome.
                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", LogDesc);
            }
        }
    }
}
