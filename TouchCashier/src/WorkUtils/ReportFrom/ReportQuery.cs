/*
 * Builds settlement figures for one cashier machine from its local sales tables and writes them
 * back as period, natural-day or shift rows. The server-part, shop and machine codes come from
 * LocalConfig. Each settlement queries T_YsSellMaster left-joined to T_YsMobilePay over a time
 * window, then sums the joined rows with DataTable.Compute filters into per-payment totals.
 * NaturalDayAccount inserts a day row through CreateDayAccount only after two mobile-pay checks
 * pass, then builds zip files. EndaccountChange first recomputes closed shifts through
 * UpdatePersonsell, then closes the open period, adds per-commodity rows and backup lines, and
 * starts printing and zipping. PersonChange closes the open shift in the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using TouchCashier.Model.Endaccount;
using TouchCashier.Model.MobilePay;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.ReportFrom
{
    /// <summary>
    /// 报表查询
    /// </summary>
    internal class ReportQuery
    {
        #region ==============账期相关

        /// <summary>
        /// 按自然日进行账期统计
        /// </summary>
        /// <param name="naturalDate">自然日日期</param>
        /// <param name="messageLog"></param>
        /// <returns></returns>
        public static bool NaturalDayAccount(DateTime naturalDate, ref string messageLog)
        {
            // Starts true so that the no-sales path and the already-generated path both report
            // success. Only the unchecked-mobile-pay branch and the catch set it to false.
            bool bool_Result = true;

            try
            {
                #region  判定是否已生成账期
                // SellMaster_Date is compared as a 14-digit yyyyMMddHHmmss number. A day that
                // starts at 00:00:00 therefore spans from a value ending 000000 to one ending
                // 235959, inclusive, and AddDays(1).AddSeconds(-1) gives that last second. The
                // window assumes naturalDate is a midnight; a time part would shift the whole
                // window.
                string str_Sql = @"Select SellMaster_Code From T_YsSellMaster 
                Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    ShopCode = '" + LocalConfig.Code_Shop + @"' And MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    SellMaster_Date >= " + naturalDate.ToString("yyyyMMddHHmmss") + @" And 
                    SellMaster_Date <= " + naturalDate.AddDays(1).AddSeconds(-1).ToString("yyyyMMddHHmmss");

                DataTable table_SellMaster = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                // When this machine has no sales rows for the day, nothing is written and true is
                // returned, so a day without trade does not hold back later days.
                if (table_SellMaster.Rows.Count == 0)
                {
                    messageLog += "本机自然日【" + naturalDate.ToString("yyyy年MM月dd日") + "】未产生交易流水，不生成自然日账期数据。\r\n";
                    return bool_Result;
                }
                ///【1.判定是否存在此自然日账期】
                str_Sql = string.Format(@"Select 1 From T_EndAccount_New 
                    Where ServerpartCode = '{0}' And 
                        ShopCode = '{1}' And 
                        MachineCode = '{2}' And 
                        StartDate = DateTime('{3}') And 
                        EndAccount_Type = {4}", LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, naturalDate.ToString("yyyy/MM/dd HH:mm:ss"), 2);

                // Everything down to the zip calls runs only when no such row exists. Once the row
                // is inserted, later calls skip both the settlement and the zipping for that day.
                DataTable table_EndAccount = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                if (table_EndAccount.Rows.Count == 0)
                {
                    //【2.核对当天自然日移动支付记录（半小时检测一次）】
                    bool bool_Check = PayMobileHelper.MobilePayQueryCheck(naturalDate, naturalDate.AddDays(1).AddSeconds(-1), false, ref messageLog);

                    // Both checks run before the test below, so the manual-confirmation check is
                    // made even when the query check fails. The returned model also carries the
                    // Alipay and WeChat fail amounts that CreateDayAccount stores and logs.
                    MobilePayCheckModel model_PayNo = PayMobileHelper.MobilePayPersonCheck(naturalDate, naturalDate.AddDays(1).AddSeconds(-1), ref messageLog);

                    // Settlement proceeds only when every mobile record was queried and the person
                    // check reports IsChecked. Otherwise nothing is written and false is returned,
                    // so the day is retried by a later call.
                    if (bool_Check && model_PayNo.IsChecked) //已查询所有记录 && 已人工确认当天挂账记录 
                    {
                        //【3.执行自然日账期统计】
                        CreateDayAccount(naturalDate, naturalDate.AddDays(1).AddSeconds(-1), model_PayNo, ref messageLog);

                        //【4.生成自然日账期数据压缩包】
                        DateTime dtime_EndTime = naturalDate;

                        // Finds the type 1 periods whose EndDate falls inside this day. The latest
                        // of these dates becomes the split point between the two zip files built
                        // below.
                        str_Sql = @"Select EndDate From T_EndAccount_New 
                            Where ServerpartCode = '{0}' And 
                                ShopCode = '{1}' And 
                                MachineCode = '{2}' And 
                                EndDate >= DateTime('{3}') And 
                                EndDate < DateTime('{4}') And 
                                EndAccount_Type = {5}";
                        str_Sql = string.Format(str_Sql, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, naturalDate.ToString("yyyy/MM/dd HH:mm:ss"), naturalDate.AddDays(1).ToString("yyyy/MM/dd HH:mm:ss"), 1);

                        DataTable table_Account = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];

                        Object obj;
                        // With no such period, dtime_EndTime stays at naturalDate. The first zip
                        // call is then skipped, and the second one covers the whole day.
                        if (table_Account.Rows.Count > 0)
                        {
                            // Max over EndDate is cast straight to DateTime. The string test skips
                            // a DBNull result and leaves naturalDate in place.
                            obj = table_Account.Compute("Max(EndDate)", "");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                dtime_EndTime = (DateTime)obj;
                        }

                        // Example: a period closed at 22:00:00 that day, so one zip covers
                        // 00:00:00 to 22:00:00 and the next covers 22:00:00 to 23:59:59.
                        // bool_Result is overwritten by the second call, so the value returned
                        // reflects that call alone.
                        if (naturalDate != dtime_EndTime)
                        {
                            //【4.1先单独处理账期外数据，再处理正常账期数据】
                            bool_Result = ZipFile.ZipFileNaturalDayData.CreateDataZipFile(naturalDate, dtime_EndTime, ref messageLog, false);
                        }

                        bool_Result = ZipFile.ZipFileNaturalDayData.CreateDataZipFile(dtime_EndTime, naturalDate.AddDays(1).AddSeconds(-1), ref messageLog, false);

                        messageLog += "自然日【" + naturalDate.ToString("yyyy年MM月dd日") + "】结账数据生成" + (bool_Result ? "成功" : "失败") + "。\r\n";
                    }
                    else
                    {
                        // Returning false marks the day as pending. No row was inserted, so the
                        // existence check above stays negative and the next call runs the whole
                        // sequence again.
                        bool_Result = false;
                        messageLog += "存在未校验的移动支付交易记录，半小时后再生成。\r\n";
                    }
                }
                else
                {
                    messageLog += "【" + naturalDate.ToString("yyyy年MM月dd日") + "】自然日报表检测已生成成功。\r\n";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Query, check, settlement and zip errors all end here. An already inserted day
                // row stays stored, and a later call then finds it and does not rebuild the zip
                // files.
                bool_Result = false;
                messageLog += "【" + naturalDate.ToString("yyyy年MM月dd日") + "】自然日报表生成错误。原因：" + ex.Message + "\r\n";
            }

            return bool_Result;
        }

        /// <summary>
        /// 生成账单数据
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <param name="mobilePayCheck"></param>
        /// <param name="messageLog"></param>
        /// <returns></returns>
        public static bool CreateDayAccount(DateTime startTime, DateTime endTime, MobilePayCheckModel mobilePayCheck, ref string messageLog)
        {
            // Inserts a new T_Endaccount_New row instead of updating an open one. Errors are
            // caught, appended to messageLog and reported as false.
            try
            {
                //**********【1.统计账期金额数据】**********//
                EndaccountPaymentModel model_Endaccount = new EndaccountPaymentModel();

                #region 统计账期金额数据

                // The left join keeps sales that have no mobile record, with null MobilePay
                // columns. A sale with several mobile records appears once per record, and every
                // count and sum below works on these joined rows.
                string str_Sql = @"Select A.SellMaster_Type,A.SellMaster_Count,
                    A.SellMaster_OffPrice,A.SellMaster_Amount,A.Cash_Amount,
                    A.Internal_Amount,A.Payment_Type,A.Coupon_Type,A.Payment_Group,
                    A.SellMaster_Desc,B.MobilePay_PaymentType,B.MobilePay_Operators,B.MobilePay_Amount
                From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                Where A.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And A.ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                    A.MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    A.SellMaster_Date >= " + startTime.ToString("yyyyMMddHHmmss") + @" And 
                    A.SellMaster_Date <= " + endTime.ToString("yyyyMMddHHmmss");
                DataTable table_Details = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                //
                decimal decAlipay, decWechaty, decUnionyPay, decOnlinePay;
                // The channel amounts start at 0.00M, so an empty window still inserts a row, with
                // zero totals and a detail text whose values print as 0.00.
                decAlipay = decWechaty = decUnionyPay = decOnlinePay = 0.00M;
                //
                if (table_Details.Rows.Count > 0)
                {
                    // TicketCount is the number of joined rows, not a separate count of distinct
                    // sales.
                    model_Endaccount.TicketCount = table_Details.Rows.Count;//笔数

                    // DataTable.Compute returns DBNull when no row matches, and DBNull's ToString
                    // is empty. The IsNullOrWhiteSpace test therefore skips the assignment and
                    // keeps the zero default. The same guard repeats for every sum that follows.
                    Object obj = table_Details.Compute("Sum(SellMaster_Count)", "");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.TotalCount = (decimal)obj;//总数

                    obj = table_Details.Compute("Sum(SellMaster_Amount)", "");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.TotalSellAmount = (decimal)obj;//总销售额

                    obj = table_Details.Compute("Sum(SellMaster_OffPrice)", "");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.TotalOffAmount = (decimal)obj;//优惠金额

                    // Cash_Amount is split by Payment_Type: rows with 1000, 1040 and 1050 feed
                    // CashPay, BankPay and MemberPay. A row with any other Payment_Type adds to
                    // none of these three.
                    obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1000");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.CashPay = (decimal)obj;//现金支付

                    obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1040");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.BankPay = (decimal)obj;//银行支付

                    obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1050");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.MemberPay = (decimal)obj;//会员支付

                    // IsNull turns the left-join null into an empty string, so only rows that
                    // carry a joined mobile payment type add to MobilePay.
                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "IsNull(MobilePay_PaymentType,'') <> '' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.MobilePay = (decimal)obj;//移动支付

                    // Internal_Amount is split by Coupon_Type: 2010 goes to InternalPay, and any
                    // other Coupon_Type value goes to CouponPay.
                    obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type = 2010");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.InternalPay = (decimal)obj;//内采支付

                    obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type <> 2010");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        model_Endaccount.CouponPay = (decimal)obj;//券类支付

                    // The per-channel mobile sums go only into the PaymentDetail text, not into
                    // columns of their own.
                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'ALIPAY' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decAlipay = (decimal)obj;//移动支付-支付宝

                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'WECHAT' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decWechaty = (decimal)obj;//移动支付-微信支付

                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'UNIONPAY' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decUnionyPay = (decimal)obj;//移动支付-银联支付

                    // ONLINEPAY sums SellMaster_Amount over SellMaster_Type 1030 rows, not a
                    // mobile amount, so it can overlap with the payment sums above.
                    obj = table_Details.Compute("Sum(SellMaster_Amount)", "SellMaster_Type = 1030 ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decOnlinePay = (decimal)obj;//线上支付

                }
                // Example: WeChat 30.5 and Alipay 20 with the rest unset gives
                // "WECHATPAY:30.5,ALIPAY:20,UNIONPAY:0.00,ONLINEPAY:0.00", because decimal text
                // keeps each value's scale.
                model_Endaccount.PaymentDetail = string.Format("WECHATPAY:{0},ALIPAY:{1},UNIONPAY:{2},ONLINEPAY:{3}", decWechaty, decAlipay, decUnionyPay, decOnlinePay);

                // The insert below stores the window, every sum, type 2, the current cashier's
                // code and name, and this fail text. Contribution_Amount receives CashPay and
                // EndPerson_Code the fixed text '9000'. The ID comes from
                // LocalConfig.CreateNextSequence and the code from LocalConfig.CreateUniqueCode.
                string str_FailDetail = "";
                // With no check model, the fail-detail column of the inserted row stays empty.
                if (mobilePayCheck != null)
                {
                    // Example: WeChat fail 5 and Alipay fail 0 gives "WECHATFAIL:5,ALIPAYFAIL:0".
                    str_FailDetail = string.Format("WECHATFAIL:{0},ALIPAYFAIL:{1}", mobilePayCheck.WechatFailAmount, mobilePayCheck.AlipayFailAmount);
                }

                //****** 保存日结账数据 ******//
                SyBaseHelper.ExecuteSqlTran(string.Format(@"Insert Into T_Endaccount_New ( Endaccount_ID,Endaccount_Code,
                        StartDate,EndDate,ServerpartCode,ShopCode,MachineCode,EndPerson_Code,
                        Ticket_Count,Total_Count,Total_Amount,Total_OffAmount,CashPay,BankPay,
                        CouponPay,MemberPay,MobilePay,InternalPay,Contribution_Amount,
                        Endaccount_Type,Payment_Details,Cashier_Code,Cashier_Name,Endaccount_Desc) 
                    Values ({0},
                        '{1}',DateTime('{2}'),
                        DateTime('{3}'),
                        '{4}','{5}','{6}','9000',
                        {7},{8},
                        {9},{10},
                        {11},{12},
                        {13},{14},
                        {15},{16},
                        {17},{18},
                        '{19}','{20}',
                        '{21}','{22}')",
                    LocalConfig.CreateNextSequence("T_Endaccount_New", "Endaccount_ID"), LocalConfig.CreateUniqueCode(),
                    startTime.ToString("yyyy/MM/dd HH:mm:ss"), endTime.ToString("yyyy/MM/dd HH:mm:ss"),
                    LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, (decimal)model_Endaccount.TicketCount,
                        model_Endaccount.TotalCount, model_Endaccount.TotalSellAmount,
                        model_Endaccount.TotalOffAmount, model_Endaccount.CashPay,
                        model_Endaccount.BankPay, model_Endaccount.CouponPay,
                        model_Endaccount.MemberPay, model_Endaccount.MobilePay,
                        model_Endaccount.InternalPay, model_Endaccount.CashPay,
                        2, //账期类型：自然账期
                        model_Endaccount.PaymentDetail, LocalConfig.Code_SellWorker,
                        LocalConfig.Name_SellWorker, str_FailDetail));
                #endregion

                //更新跟踪检查
                decimal decSumPayNo = mobilePayCheck.AlipayFailAmount + mobilePayCheck.WechatFailAmount;//挂账未处理的通道交易金额
                // decAmountVar is the sale total minus every payment category, and zero marks the
                // day as consistent. Example: sales 100, cash 60 and mobile 40 with the rest 0
                // gives 0. The bill amount logged next is MobilePay minus the manually confirmed
                // fail sum, so 40 minus 5 shows 35.
                decimal decAmountVar = model_Endaccount.TotalSellAmount - model_Endaccount.CashPay - model_Endaccount.BankPay - model_Endaccount.CouponPay - model_Endaccount.MemberPay - model_Endaccount.MobilePay - model_Endaccount.InternalPay;

                messageLog += string.Format("自然日[{0}]账单金额：{1}，", startTime.ToString("yyyy年MM月dd日"), model_Endaccount.MobilePay - decSumPayNo)
                       + string.Format("移动支付：{0}元（人工确认：{1}元）；", model_Endaccount.MobilePay, decSumPayNo)
                       + string.Format("销售金额：{0}元，流水数据：{1}元；", model_Endaccount.TotalSellAmount, model_Endaccount.TotalSellAmount)
                       + string.Format("流水笔数：{0}条。流水数据与自然日账单{1}\r\n", model_Endaccount.TicketCount, decAmountVar == 0 ? "一致" : "不一致");

                return true;
            }
            catch (Exception ex)
            {
                // The reason is appended without a line break. The insert may already have run,
                // because the code after it can still throw.
                messageLog += "自然日账单生成失败。原因：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 账期结账，同收银工班结账副本方法；请勿更改此处逻辑，如帐套内容确实需要更改，请复制此主体进行更改。
        /// </summary>
        /// <param name="endDate">本次帐套结束时间</param>
        /// <param name="contributionAmount">上缴金额：清点入抽屉现金</param>
        /// <param name="endPersonCode">结账员工号</param>
        /// <returns>账期结账返回结果</returns>
        public static bool EndaccountChange(DateTime endDate, decimal contributionAmount, string endPersonCode)
        {
            // The period code and start come from LocalConfig when they are set, and the window
            // ends at the caller's endDate.
            string str_EndaccountCode = LocalConfig.Code_EndAccount;//账单Code
            DateTime date_StartDate = LocalConfig.Date_EndAccountStart;// 账单起始时间
            DateTime date_EndDate = endDate;//账单结束时间
            decimal dec_TotalContribution = 0; //已上缴总金额
            string str_Sql = "";
            // With no cached code, the open period of this machine is loaded: type 1 with no
            // EndDate. Rows[0] throws when none exists, and nothing here catches that, so the
            // exception reaches the caller.
            if (string.IsNullOrWhiteSpace(str_EndaccountCode))
            {
                str_Sql = @"Select Endaccount_Code,StartDate
                    From T_Endaccount_New 
                    Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        ShopCode='" + LocalConfig.Code_Shop + @"' And 
                        MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                        Endaccount_Type = 1 And EndDate Is Null";

                DataTable table_Endaccount = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                str_EndaccountCode = table_Endaccount.Rows[0]["Endaccount_Code"].ToString();
                date_StartDate = (DateTime)table_Endaccount.Rows[0]["StartDate"];
            }

            #region 帐期前工班交易额校验
            // Closed shifts are recomputed first, so the shift rows read next carry figures built
            // from the sales rows as they stand now.
            UpdatePersonsell(str_EndaccountCode);
            #endregion 帐期前工班交易额校验

            // Reads this period's shift rows, newest PersonSell_ID first. Only their contribution
            // sum is taken here.
            str_Sql = @"Select StartDate,EndDate,SellWorker_Code,Woker_Number,
                    IsNull(Contribution_Amount,0) As Contribution_Amount
                From T_PersonSell_New 
                Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    ShopCode='" + LocalConfig.Code_Shop + @"' And 
                    MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    Endaccount_Code = '" + str_EndaccountCode + @"'
                Order By PersonSell_ID Desc";

            DataTable table_PersonSell = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];

            Object objectSum = table_PersonSell.Compute("Sum(Contribution_Amount)", "");
            // Compute gives DBNull rather than null for an empty table, so an empty shift list
            // keeps the total at 0.
            if (objectSum != null && objectSum != DBNull.Value) dec_TotalContribution = (decimal)objectSum;

            #region ------------统计账期金额数据
            //获取账期统计SQL
            str_Sql = @"Select A.SellMaster_Type,A.SellMaster_Count,
                    A.SellMaster_OffPrice,A.SellMaster_Amount,A.Cash_Amount,
                    A.Internal_Amount,A.Payment_Type,A.Coupon_Type,A.Payment_Group,
                    A.SellMaster_Desc,B.MobilePay_PaymentType,B.MobilePay_Operators,B.MobilePay_Amount
                From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                Where A.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And A.ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                    A.MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    A.SellMaster_Date >= " + date_StartDate.ToString("yyyyMMddHHmmss") + @" And 
                    A.SellMaster_Date <= " + date_EndDate.ToString("yyyyMMddHHmmss");
            //获取此次账期统计表数据
            DataTable table_Details = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
            //
            decimal decTicketCount, decTotalCount, decTotalAmount, decTotalOffAmount;
            // Same per-payment sums as CreateDayAccount, but over the whole period window and
            // written by update instead of insert.
            decTicketCount = decTotalCount = decTotalAmount = decTotalOffAmount = 0.00M;
            decimal decCashPay, decBankPay, decMemberPay, decCouponPay, decMobilePay;
            decCashPay = decBankPay = decMemberPay = decCouponPay = decMobilePay = 0.00M;
            decimal decAlipay, decWechaty, decUnionyPay, decOnlinePay;
            decAlipay = decWechaty = decUnionyPay = decOnlinePay = 0.00M;
            decimal decInternalPay = 0.00M;
            // These two flags go into OnlineBill_State and Promotion_State. Each becomes 1 when
            // the SellMaster_Type 1030 or 1010 rows, respectively, give a non-empty amount sum,
            // and stays 0 otherwise.
            int intOnlineBillState = 0;//线上订单状态
            int intPreferCount = 0;//优惠数量
            if (table_Details.Rows.Count > 0)
            {
                decTicketCount = table_Details.Rows.Count;//笔数

                Object obj = table_Details.Compute("Sum(SellMaster_Count)", "");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decTotalCount = (decimal)obj;//总数

                obj = table_Details.Compute("Sum(SellMaster_Amount)", "");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decTotalAmount = (decimal)obj;//总销售额

                obj = table_Details.Compute("Sum(SellMaster_OffPrice)", "");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decTotalOffAmount = (decimal)obj;//优惠金额

                obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1000");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decCashPay = (decimal)obj;//现金支付

                obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1040");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decBankPay = (decimal)obj;//银行支付

                obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1050");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decMemberPay = (decimal)obj;//会员支付

                obj = table_Details.Compute("Sum(MobilePay_Amount)", "IsNull(MobilePay_PaymentType,'') <> '' ");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decMobilePay = (decimal)obj;//移动支付

                obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type = 2010");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decInternalPay = (decimal)obj;//内采支付

                obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type <> 2010");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decCouponPay = (decimal)obj;//券类支付

                obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'ALIPAY' ");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decAlipay = (decimal)obj;//移动支付-支付宝

                obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'WECHAT' ");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decWechaty = (decimal)obj;//移动支付-微信支付

                obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'UNIONPAY' ");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                    decUnionyPay = (decimal)obj;//移动支付-银联支付

                obj = table_Details.Compute("Sum(SellMaster_Amount)", "SellMaster_Type = 1030 ");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                {
                    decOnlinePay = (decimal)obj;//线上支付
                    intOnlineBillState = 1;
                }

                // Only the presence of a 1010 sum matters here; the amount itself is not kept.
                obj = table_Details.Compute("Sum(SellMaster_Amount)", "SellMaster_Type = 1010 ");
                if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                {
                    intPreferCount = 1;
                }
            }
            #endregion
            //****** 修改日结账数据 ******
            string str_PaytmentDetail = string.Format("WECHATPAY:{0},ALIPAY:{1},UNIONPAY:{2},ONLINEPAY:{3}", decWechaty, decAlipay, decUnionyPay, decOnlinePay);
            // The period update and the commodity inserts are collected here and executed together
            // in a single ExecuteSqlTran call further down.
            List<string> list_Sql = new List<string>();

            #region 账期内稽查记录检测
            // Both state checks return 0 on their own errors, so a failed check marks the state as
            // 0 and the settlement continues.
            int int_AuditState = EndaccountAuditState(date_StartDate, date_EndDate);
            #endregion

            #region   账期内香烟记录检测
            int int_CigaretteState = EndaccountCigaretteState(date_StartDate, date_EndDate);
            #endregion

            // Closes the period by setting EndDate and all totals on the row that matches its
            // code. Only endPersonCode passes through ToSqlText; the other values are numbers,
            // formatted dates or built text.
            list_Sql.Add(string.Format(@"Update T_Endaccount_New 
                Set EndDate=DateTime('{0}'),
                    EndPerson_Code='{1}',Ticket_Count={2},
                    Total_Count={3},Total_Amount={4},
                    Total_OffAmount={5},CashPay={6},
                    BankPay={7},MemberPay={8},
                    CouponPay={9},MobilePay={10},
                    InternalPay={11}, Payment_Details='{12}',
                    Contribution_Amount={13},
                    Audit_State = {14},Cigarette_State = {15},
                    Promotion_State = {16},OnlineBill_State = {17}
                Where Endaccount_Code='{18}'",
                    date_EndDate.ToString("yyyy/MM/dd HH:mm:ss"), ToSqlText(endPersonCode), decTicketCount, decTotalCount,
                    decTotalAmount, decTotalOffAmount, decCashPay, decBankPay, decMemberPay, decCouponPay,
                    decMobilePay, decInternalPay, str_PaytmentDetail, contributionAmount,
                    int_AuditState, int_CigaretteState, intPreferCount, intOnlineBillState,
                    str_EndaccountCode));
            //
            int int_ID = LocalConfig.CreateNextSequence("T_Endaccount_New", "Endaccount_ID", " Endaccount_Code='" + str_EndaccountCode + "'") - 1;
            // The backup line is pipe-separated: an ID, the codes, the end person, both dates,
            // each amount in F3 form (12.5 becomes 12.500), the contribution, the payment detail
            // and the fixed tail |1||0. The ID is one less than what CreateNextSequence returns
            // when filtered by this period code.
            string str_Endacount = string.Format("{0}|{1}|{2}|{3}", int_ID, str_EndaccountCode, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop) +
                "|" + LocalConfig.Code_Machine + "|" + endPersonCode + "|" + date_StartDate.ToString("yyyy/MM/dd HH:mm:ss") + "|" + date_EndDate.ToString("yyyy/MM/dd HH:mm:ss") +
                "|" + decTicketCount.ToString("F3") + "|" + decTotalCount.ToString("F3") + "|" + decTotalAmount.ToString("F3") + "|" + decTotalOffAmount.ToString("F3") +
                "|" + decCashPay.ToString("F3") + "|" + decBankPay.ToString("F3") + "|" + decMemberPay.ToString("F3") + "|" + decCouponPay.ToString("F3") +
                "|" + decMobilePay.ToString("F3") + "|" + decInternalPay.ToString("F3") + "|" + contributionAmount.ToString("F3") + "|" + str_PaytmentDetail + "|1||0";
            // The backup is written before the database transaction runs, so it exists even when
            // that transaction later fails.
            DataRecoveryHelper.DataBackup(str_EndaccountCode, date_StartDate.ToString("yyyyMMddHHmmss"), new List<string>() { str_Endacount }, DataBackupType.T_ENDACCOUNT_NEW);

            //**统计账期内单品销售明细数据**//
            decimal decCommodityAmount = 0.00M;//账期商品统计金额
            // Returns one insert per barcode and passes their amount sum out through
            // decCommodityAmount. The commodity backup lines are written inside this call, also
            // before the transaction.
            list_Sql.AddRange(CreateYsCommoditySale(str_EndaccountCode, date_StartDate, date_EndDate, out decCommodityAmount));

            //--记录日志比较统计金额差异
            LoggerHelper.WriteLogger(string.Format("///-----------账期统计金额：{0}元，单品统计金额：{1}元；", decTotalAmount, decCommodityAmount)
                               + "账期内单品金额与总销售额" + (decCommodityAmount != decTotalAmount ? "不一致" : "一致") + "-----------///");

            // Example: sales 100 with cash 60, coupon 10 and mobile 30 sums to 100, and nothing is
            // sent. Any gap sends a CloudLogger message with the shop names, end time, machine and
            // both totals. The save still goes ahead either way.
            decimal decAmountTotal = decCashPay + decBankPay + decMemberPay + decCouponPay + decMobilePay + decInternalPay;
            if (decTotalAmount != decAmountTotal)
            {
                string log = LocalConfig.Name_ServerPart + LocalConfig.Name_Shop
                    + $"【{date_EndDate.ToString("yyyy/MM/dd HH:mm:ss")}】{LocalConfig.Code_Machine}，总销售额：{decTotalAmount}，总付款金额：{decAmountTotal}";
                CloudLogger.CloudLoggerSocket(LoggerType.日结统计差异, log);
            }
            //--保存至数据库
            SyBaseHelper.ExecuteSqlTran(list_Sql);
            //异常交易稽查
            Audit.AuditCheckHelper.AbnormalAudit(date_StartDate, date_EndDate, decTotalAmount, contributionAmount - decCashPay);

            // The audit receives the contribution minus the cash sum, so 500 counted against 480
            // cash gives 20. A print thread starts only when none is alive; otherwise this
            // settlement prints nothing.
            if (LocalConfig.Thread_TicketPrint == null || LocalConfig.Thread_TicketPrint.IsAlive == false)
            {
                // The thread captures the period code. It prints the settlement receipt, waits 300
                // ms, then prints the mobile-pay report for the day before today. int.Parse throws
                // inside the thread when either print setting is not an integer.
                LocalConfig.Thread_TicketPrint = new Thread(() =>
                 {
                     int printNum = int.Parse(LocalConfig.PrintNum_EndAccount);
                     int paperWalk = int.Parse(LocalConfig.PrintNum_PaperWalk);
                     PrintDeviceHelper.PrintList(ReportPrint.PrintEndaccount(str_EndaccountCode), printNum, paperWalk, false);
                     Thread.Sleep(300);
                     PrintDeviceHelper.PrintList(ReportPrint.PrintMobilePayAccount(DateTime.Today.AddDays(-1)), printNum, paperWalk, false);
                 });
                // Date_PrintTime is stamped as the thread is created. IsBackground stops the
                // thread from keeping the process alive at exit.
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.IsBackground = true;
                LocalConfig.Thread_TicketPrint.Start();
            }

            #region 生成帐套数据压缩包
            // Zip failures are only logged, so once the database work is done the result is still
            // true.
            try
            {
                string msg;
                msg = "///-----------现在开始生成账期[" + str_EndaccountCode + "]数据压缩包-----------///\r\n";
                ZipFile.ZipFileEndaccountData.CreateEndDataZipFile(str_EndaccountCode, date_StartDate, date_EndDate, ref msg);

                LoggerHelper.WriteLogger(msg);
            }
            catch (Exception exZip)
            {
                LoggerHelper.WriteLogger("账期相关数据文件压缩包打包失败。原因：" + exZip.Message);
            }
            #endregion

            //--记录结账日志
            LoggerHelper.WriteLogger(string.Format("日结账操作成功。销售金额：{0}元；缴款金额：{1}元；结账时间：{2}", decTotalAmount, contributionAmount, date_EndDate));
            // true is the only value returned; failures before this point surface as exceptions.
            return true;
        }

        /// <summary>
        /// 生成每个商品账期数据
        /// </summary>
        private static List<string> CreateYsCommoditySale(string endaccountCode, DateTime startTime, DateTime endTime, out decimal saleAmount)
        {
            // saleAmount starts at zero, so an empty window gives 0, no inserts and an empty
            // backup list.
            saleAmount = 0.00m;

            // Groups sale detail lines by barcode, and the other text columns take Max per group.
            // If one barcode carries different names, the greatest name wins. Ticket_Count counts
            // joined detail lines, not distinct sales.
            string str_Sql = @"Select B.Commodity_Barcode,
                    Max(B.Commodity_Code) As Commodity_Code,
                    Max(B.Commodity_Type) As Commodity_Type,
                    Max(B.Commodity_Name) As Commodity_Name,
                    Max(B.Commodity_Symbol) As Commodity_Symbol,
                    Count(A.SellMaster_Code) As Ticket_Count,
                    IsNull(Sum(B.SellDetails_Count),0) As Total_Count,
                    IsNull(Sum(B.SellDetails_Amount),0) As Total_Amount,
                    IsNull(Sum(B.SellDetails_OffPrice),0) As Total_OffAmount
                From T_YsSellMaster A,T_YsSellDetails B
                Where A.SellMaster_Code = B.SellMaster_Code And 
                    A.ServerpartCode =  '" + LocalConfig.Code_ServerPart + @"' And 
                    A.ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                    A.MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    A.SellMaster_Date >= " + startTime.ToString("yyyyMMddHHmmss") + @" And 
                    A.SellMaster_Date <= " + endTime.ToString("yyyyMMddHHmmss") + @"
                Group By B.Commodity_Barcode";
            DataTable table_Commodity = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
            //
            int int_Worker = LocalConfig.CreateNextSequence("T_PersonSell_New", "Woker_Number", " Endaccount_Code='" + endaccountCode + "'") - 1;
            // Every row gets a Woker_Number one less than the next shift number in this period.
            // IDs start at the next CommoditySale_ID and rise by one per row, so a start of 41
            // gives 41, 42, 43.
            int int_ID = LocalConfig.CreateNextSequence("T_CommoditySale_New", "CommoditySale_ID");
            //
            List<string> list_Sql = new List<string>();
            List<string> list_BackUp = new List<string>();
            // The name gets a trailing space both in the insert ('{5} ') and in the backup line ('
            // |'), so the two copies match.
            for (int i = 0; i < table_Commodity.Rows.Count; i++)
            {
                list_Sql.Add(string.Format(@"Insert Into T_CommoditySale_New (CommoditySale_ID,
                        Endaccount_Code,Commodity_Type,Commodity_Code,Commodity_Barcode,
                        Commodity_Name,Tickte_Count,Total_Count,Total_Amount,Total_OffAmount,
                        Woker_Number,Transfer_State,Create_Date,Commodity_Symbol) 
                    Values ({0},'{1}','{2}',
                        '{3}','{4}',
                        '{5} ',{6},
                        {7},{8},
                        {9},{10},0,
                        DateTime('{11}'),'{12}')",
                         int_ID + i, ToSqlText(endaccountCode), ToSqlText(table_Commodity.Rows[i]["Commodity_Type"].ToString()),
                         ToSqlText(table_Commodity.Rows[i]["Commodity_Code"].ToString()), ToSqlText(table_Commodity.Rows[i]["Commodity_Barcode"].ToString()),
                         ToSqlText(table_Commodity.Rows[i]["Commodity_Name"].ToString()), table_Commodity.Rows[i]["Ticket_Count"].ToString(),
                         table_Commodity.Rows[i]["Total_Count"].ToString(), table_Commodity.Rows[i]["Total_Amount"].ToString(),
                         table_Commodity.Rows[i]["Total_OffAmount"].ToString(), int_Worker,
                         endTime.ToString("yyyy/MM/dd HH:mm:ss"), ToSqlText(table_Commodity.Rows[i]["Commodity_Symbol"].ToString())));

                // Backup fields follow the insert's column order with Transfer_State fixed at 0.
                // They are joined without ToSqlText because they are not SQL.
                list_BackUp.Add((int_ID + i) + "|" + endaccountCode + "|" + table_Commodity.Rows[i]["Commodity_Type"].ToString() +
                    "|" + table_Commodity.Rows[i]["Commodity_Code"].ToString() + "|" + table_Commodity.Rows[i]["Commodity_Barcode"].ToString() +
                    "|" + table_Commodity.Rows[i]["Commodity_Name"].ToString() + " |" + table_Commodity.Rows[i]["Ticket_Count"].ToString() +
                    "|" + table_Commodity.Rows[i]["Total_Count"].ToString() + "|" + table_Commodity.Rows[i]["Total_Amount"].ToString() +
                    "|" + table_Commodity.Rows[i]["Total_OffAmount"].ToString() + "|" + int_Worker + "|0|" + endTime.ToString("yyyy/MM/dd HH:mm:ss") +
                    "|" + table_Commodity.Rows[i]["Commodity_Symbol"].ToString());
                // decimal.Parse reads the text of the grouped sum, which IsNull in the query keeps
                // from being empty.
                saleAmount += decimal.Parse(table_Commodity.Rows[i]["Total_Amount"].ToString());
            }
            // The period code is passed as both of the first two arguments, whereas the period
            // backup passes the start time second.
            DataRecoveryHelper.DataBackup(endaccountCode, endaccountCode, list_BackUp, DataBackupType.T_COMMODITYSALE_NEW);
            return list_Sql;
        }
        #endregion

        #region ==============工班相关


        /// <summary>
        /// 工班结账
        /// </summary>
        /// <param name="contributionAmount">上缴金额</param>
        /// <param name="isPrint">是否打印小票</param>
        /// <returns>账期结账返回结果</returns>
        public static bool PersonChange(decimal contributionAmount, bool isPrint = true)
        {
            // These are defaults from LocalConfig. The open shift row found below replaces the
            // cashier, start time and shift number, and the window ends now.
            string str_PersonCode = LocalConfig.Code_SellWorker;//收银员Code
            string str_EndaccountCode = LocalConfig.Code_EndAccount;//账单Code
            decimal decWokerNumber = 1;//工班Code
            DateTime date_StartDate = LocalConfig.Date_EndAccountStart;// 账单起始时间
            DateTime date_EndDate = DateTime.Now;//账单结束时间
            decimal dec_TotalContribution = 0; //已上缴总金额

            string str_Sql = "";
            // Same open-period lookup as EndaccountChange, and it throws in the same way when no
            // open period exists.
            if (string.IsNullOrWhiteSpace(str_EndaccountCode))
            {
                str_Sql = @"Select Endaccount_Code,StartDate
                    From T_Endaccount_New 
                    Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        ShopCode='" + LocalConfig.Code_Shop + @"' And 
                        MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                        Endaccount_Type = 1 And EndDate Is Null";

                DataTable table_Endaccount = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                str_EndaccountCode = table_Endaccount.Rows[0]["Endaccount_Code"].ToString();
                date_StartDate = (DateTime)table_Endaccount.Rows[0]["StartDate"];
            }

            str_Sql = @"Select PersonSell_ID,StartDate,EndDate,
                    SellWorker_Code,Woker_Number,
                    IsNull(Contribution_Amount,0) As Contribution_Amount
                From T_PersonSell_New 
                Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    ShopCode='" + LocalConfig.Code_Shop + @"' And 
                    MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                    Endaccount_Code = '" + str_EndaccountCode + @"'
                Order By PersonSell_ID Desc";

            DataTable table_PersonSell = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
            // Sums the contributions of every shift row in this period, the open row included,
            // where IsNull in the query counts a missing amount as 0.
            Object objectSum = table_PersonSell.Compute("Sum(Contribution_Amount)", "");
            if (objectSum != null && objectSum != DBNull.Value) dec_TotalContribution = (decimal)objectSum;

            // With no open shift there is nothing to close, and true is returned without writing.
            DataRow[] dataRows = table_PersonSell.Select("EndDate Is Null");
            if (dataRows == null || dataRows.Count() == 0)
            {
                return true;
            }
            else
            {
                // The first open row that Select returns supplies the start, cashier and shift
                // number. Woker_Number is cast to decimal, so that column must come back as a
                // decimal.
                date_StartDate = (DateTime)dataRows[0]["StartDate"];
                str_PersonCode = dataRows[0]["SellWorker_Code"].ToString();
                decWokerNumber = (decimal)dataRows[0]["Woker_Number"];

                string personSellId = dataRows[0]["PersonSell_ID"].ToString();

                #region ------------统计账期金额数据
                //获取账期统计SQL
                str_Sql = @"Select A.SellMaster_Type,A.SellMaster_Count,
                        A.SellMaster_OffPrice,A.SellMaster_Amount,A.Cash_Amount,
                        A.Internal_Amount,A.Payment_Type,A.Coupon_Type,A.Payment_Group,
                        A.SellMaster_Desc,B.MobilePay_PaymentType,B.MobilePay_Operators,B.MobilePay_Amount
                    From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                    Where A.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And A.ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                        A.MachineCode = '" + LocalConfig.Code_Machine + @"' And Upper(A.SellWorker_Code) = Upper('" + ToSqlText(str_PersonCode) + @"') And 
                        A.SellMaster_Date >= " + date_StartDate.ToString("yyyyMMddHHmmss") + @" And 
                        A.SellMaster_Date <= " + date_EndDate.ToString("yyyyMMddHHmmss");
                //获取此次账期统计表数据
                DataTable table_Details = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                //
                decimal decTicketCount, decTotalCount, decTotalAmount, decTotalOffAmount;
                // Sales are limited to this cashier, matched case-insensitively through Upper,
                // from the shift start to now. Unlike the period sums, no online or promotion flag
                // is derived.
                decTicketCount = decTotalCount = decTotalAmount = decTotalOffAmount = 0.00M;
                decimal decCashPay, decBankPay, decMemberPay, decCouponPay, decMobilePay;
                decCashPay = decBankPay = decMemberPay = decCouponPay = decMobilePay = 0.00M;
                decimal decAlipay, decWechaty, decUnionyPay, decOtherPay;
                decAlipay = decWechaty = decUnionyPay = decOtherPay = 0.00M;
                decimal decInternalPay = 0.00M;
                if (table_Details.Rows.Count > 0)
                {
                    decTicketCount = table_Details.Rows.Count;//笔数

                    Object obj = table_Details.Compute("Sum(SellMaster_Count)", "");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decTotalCount = (decimal)obj;//总数

                    obj = table_Details.Compute("Sum(SellMaster_Amount)", "");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decTotalAmount = (decimal)obj;//总销售额

                    obj = table_Details.Compute("Sum(SellMaster_OffPrice)", "");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decTotalOffAmount = (decimal)obj;//优惠金额

                    obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1000");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decCashPay = (decimal)obj;//现金支付

                    obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1040");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decBankPay = (decimal)obj;//银行支付

                    obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1050");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decMemberPay = (decimal)obj;//会员支付

                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "IsNull(MobilePay_PaymentType,'') <> '' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decMobilePay = (decimal)obj;//移动支付

                    obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type = 2010");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decInternalPay = (decimal)obj;//内采支付

                    obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type <> 2010");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decCouponPay = (decimal)obj;//券类支付

                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'ALIPAY' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decAlipay = (decimal)obj;//移动支付-支付宝

                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'WECHAT' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decWechaty = (decimal)obj;//移动支付-微信支付

                    obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'UNIONPAY' ");
                    if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                        decUnionyPay = (decimal)obj;//移动支付-银联支付
                }
                #endregion

                //****** 修改账期统计数据 ******
                string str_Paymentdetail = string.Format("WECHATPAY:{0},ALIPAY:{1},UNIONPAY:{2}", decWechaty, decAlipay, decUnionyPay);
                // The update matches every open shift row of this period and machine, not one
                // PersonSell_ID. Contribution_Amount is the entered total minus what all rows
                // already recorded, so 800 entered with 500 recorded stores 300. OtherPay stays 0
                // because nothing adds to decOtherPay.
                str_Sql = string.Format(@"Update T_PersonSell_New 
                Set EndDate = DateTime('{0}'),Ticket_Count = {1},
                    Total_Count = {2},Total_Amount = {3},
                    Total_OffAmount = {4},CashPay = {5},
                    BankPay = {6},MemberPay = {7},
                    CouponPay = {8},MobilePay = {9},
                    OtherPay = {10},InternalPay = {11},
                    Contribution_Amount = {12},
                    Payment_Details = '{13}',Transfer_State = 1 
                Where ServerpartCode = '{14}' And 
                    ShopCode = '{15}' And 
                    MachineCode = '{16}' And EndDate Is Null And 
                    Endaccount_Code = '{17}'",
                    date_EndDate, decTicketCount,
                    decTotalCount, decTotalAmount,
                    decTotalOffAmount, decCashPay,
                    decBankPay, decMemberPay,
                    decCouponPay, decMobilePay,
                    decOtherPay, decInternalPay,
                    contributionAmount - dec_TotalContribution, str_Paymentdetail,
                    LocalConfig.Code_ServerPart, LocalConfig.Code_Shop,
                    LocalConfig.Code_Machine, str_EndaccountCode);

                // Only a positive result from ExecuteSqlTran allows printing and makes the method
                // return true.
                int i = SyBaseHelper.ExecuteSqlTran(str_Sql);
                // Shift backup line: the ID, codes, window, cashier, amounts in F3 form, this
                // shift's contribution, the payment detail, the shift number and the tail ||0.
                string str_PersonSell = personSellId + "|" + str_EndaccountCode + "|" + LocalConfig.Code_ServerPart + "|" + LocalConfig.Code_Shop + "|" + LocalConfig.Code_Machine +
                    "|" + date_StartDate.ToString("yyyy/MM/dd HH:mm:ss") + "|" + date_EndDate.ToString("yyyy/MM/dd HH:mm:ss") + "|" + str_PersonCode +
                    "|" + decTicketCount.ToString("F3") + "|" + decTotalCount.ToString("F3") + "|" + decTotalAmount.ToString("F3") + "|" + decTotalOffAmount.ToString("F3") +
                    "|" + decCashPay.ToString("F3") + "|" + decBankPay.ToString("F3") + "|" + decMemberPay.ToString("F3") + "|" + decCouponPay.ToString("F3") +
                    "|" + decMobilePay.ToString("F3") + "|" + decOtherPay.ToString("F3") + "|" + decInternalPay.ToString("F3") +
                    "|" + (contributionAmount - dec_TotalContribution).ToString("F3") + string.Format("|{0}|{1}||0", str_Paymentdetail, decWokerNumber);

                DataRecoveryHelper.DataBackup(str_EndaccountCode, date_StartDate.ToString("yyyyMMddHHmmss"), new List<string>() { str_PersonSell }, DataBackupType.T_PERSONSELL_NEW);

                // The single & still combines two bools. The receipt thread starts only when the
                // update reported a positive result, printing was requested and no print thread is
                // alive.
                if (i > 0 & isPrint && (LocalConfig.Thread_TicketPrint == null || LocalConfig.Thread_TicketPrint.IsAlive == false))
                {
                    LocalConfig.Thread_TicketPrint = new Thread(() =>
                     {
                         int printNum = int.Parse(LocalConfig.PrintNum_EndAccount);
                         int paperWalk = int.Parse(LocalConfig.PrintNum_PaperWalk);
                         // The receipt gets the entered total, the earlier contributions and the
                         // shift window, so it can show the same difference the update stored.
                         PrintDeviceHelper.PrintList(ReportPrint.PrintPerson(contributionAmount, dec_TotalContribution, date_StartDate, date_EndDate), printNum, paperWalk, false);
                     });
                    LocalConfig.Date_PrintTime = DateTime.Now;
                    LocalConfig.Thread_TicketPrint.IsBackground = true;
                    LocalConfig.Thread_TicketPrint.Start();
                }
                //操作成功
                return i > 0;
            }
        }
        #endregion
        #region 账期相关公用方法

        /// <summary>
        /// Doubles each backslash and each single quote so the text can sit inside a quoted SQL
        /// literal; null becomes empty. Example: a'b\c becomes a''b\\c.
        /// </summary>
        private static string ToSqlText(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Returns 1 when this machine has a type 5 or 6 row that starts exactly at the window
        /// start and ends within the window, and 0 otherwise. Query errors are logged and also give
        /// 0.
        /// </summary>
        private static int EndaccountAuditState(DateTime startTime, DateTime endTime)
        {
            try
            {
                if (SyBaseHelper.QueryOdbc(@"SELECT 1 FROM T_ENDACCOUNT_NEW 
                    WHERE SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + @"' AND SHOPCODE = '" + LocalConfig.Code_Shop +
                        @"' AND MACHINECODE = '" + LocalConfig.Code_Machine + @"' AND ENDACCOUNT_TYPE IN (5,6) AND 
                        STARTDATE = DATETIME('" + startTime.ToString("yyyy/MM/dd HH:mm:ss") + @"') AND 
                        ENDDATE BETWEEN DATETIME('" + startTime.ToString("yyyy/MM/dd HH:mm:ss") + @"') AND 
                        DATETIME('" + endTime.ToString("yyyy/MM/dd HH:mm:ss") + @"')").Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("账期内稽查记录检测失败：" + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Returns 1 when any sale detail in the window has a Commodity_Type containing 烟, and 0
        /// otherwise. Errors are logged and give 0.
        /// </summary>
        private static int EndaccountCigaretteState(DateTime startTime, DateTime endTime)
        {
            try
            {
                if (SyBaseHelper.QueryOdbc(@"Select 1 From T_YsSellMaster A,T_YsSellDetails B 
                    Where A.SellMaster_Code = B.SellMaster_Code And 
                        A.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And A.ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                        A.MachineCode = '" + LocalConfig.Code_Machine + @"' And B.Commodity_Type Like '%烟%' And 
                        A.SellMaster_Date >= " + startTime.ToString("yyyyMMddHHmmss") + @" And 
                        A.SellMaster_Date <= " + endTime.ToString("yyyyMMddHHmmss")).Tables[0].Rows.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("账期内香烟记录检测失败：" + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 更新账期内工班交易额(用于日结账前收银交易完成后结转更新工班交易额)
        /// </summary>
        /// <returns></returns>
        public static bool UpdatePersonsell(string endaccountCode)
        {
            // Works only on closed shifts of the given period; the open shift is left for
            // PersonChange to close.
            try
            {
                string str_Sql = @"Select PersonSell_ID,Endaccount_Code,ServerpartCode,
                        ShopCode,MachineCode,StartDate,EndDate,SellWorker_Code,
                        Ticket_Count,Total_Count,Total_Amount,Total_OffAmount,
                        CashPay,BankPay,MemberPay,CouponPay,MobilePay,InternalPay,
                        OtherPay,Contribution_Amount,Payment_Details,Woker_Number
                    From T_PersonSell_New
                    Where Endaccount_Code = '" + endaccountCode + @"' And EndDate Is Not Null";
                DataTable table_Endaccount = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];
                //
                if (table_Endaccount != null && table_Endaccount.Rows.Count > 0)
                {
                    foreach (DataRow row in table_Endaccount.Rows)
                    {
                        // Each shift is recomputed over its own stored window and cashier. The
                        // sales filter uses the LocalConfig codes, not the codes read from the
                        // row.
                        DateTime dtime_Start = (DateTime)row["StartDate"];
                        DateTime dtime_End = (DateTime)row["EndDate"];
                        string str_ServerCode = row["ServerpartCode"].ToString();
                        string str_ShopCode = row["ShopCode"].ToString();
                        string str_MachineCode = row["MachineCode"].ToString();
                        string str_WokerCode = row["SellWorker_Code"].ToString();

                        str_Sql = @"Select A.SellMaster_Type,A.SellMaster_Count,
                                A.SellMaster_OffPrice,A.SellMaster_Amount,A.Cash_Amount,
                                A.Internal_Amount,A.Payment_Type,A.Coupon_Type,A.Payment_Group,
                                A.SellMaster_Desc,B.MobilePay_PaymentType,B.MobilePay_Operators,B.MobilePay_Amount
                            From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code
                            Where A.ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And A.ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                                A.MachineCode = '" + LocalConfig.Code_Machine + @"' And Upper(A.SellWorker_Code) = Upper('" + ToSqlText(str_WokerCode) + @"') And 
                                A.SellMaster_Date >= " + dtime_Start.ToString("yyyyMMddHHmmss") + @" And 
                                A.SellMaster_Date <= " + dtime_End.ToString("yyyyMMddHHmmss");
                        //获取此次账期统计表数据
                        DataTable table_Details = SyBaseHelper.QueryOdbc(str_Sql).Tables[0];

                        decimal decTicketCount, decTotalCount, decTotalAmount, decTotalOffAmount;
                        decTicketCount = decTotalCount = decTotalAmount = decTotalOffAmount = 0.00M;
                        decimal decCashPay, decBankPay, decMemberPay, decCouponPay, decMobilePay;
                        decCashPay = decBankPay = decMemberPay = decCouponPay = decMobilePay = 0.00M;
                        decimal decAlipay, decWechaty, decUnionyPay, decOtherPay;
                        decAlipay = decWechaty = decUnionyPay = decOtherPay = 0.00M;
                        decimal decInternalPay = 0.00M;
                        // Same sums as PersonChange, so a closed shift with no sales in its window
                        // gets zero totals written back.
                        if (table_Details.Rows.Count > 0)
                        {
                            decTicketCount = table_Details.Rows.Count;//笔数

                            Object obj = table_Details.Compute("Sum(SellMaster_Count)", "");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decTotalCount = (decimal)obj;//总数

                            obj = table_Details.Compute("Sum(SellMaster_Amount)", "");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decTotalAmount = (decimal)obj;//总销售额

                            obj = table_Details.Compute("Sum(SellMaster_OffPrice)", "");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decTotalOffAmount = (decimal)obj;//优惠金额

                            obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1000");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decCashPay = (decimal)obj;//现金支付

                            obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1040");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decBankPay = (decimal)obj;//银行支付

                            obj = table_Details.Compute("Sum(Cash_Amount)", "Payment_Type = 1050");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decMemberPay = (decimal)obj;//会员支付

                            obj = table_Details.Compute("Sum(MobilePay_Amount)", "IsNull(MobilePay_PaymentType,'') <> '' ");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decMobilePay = (decimal)obj;//移动支付

                            obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type = 2010");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decInternalPay = (decimal)obj;//内采支付

                            obj = table_Details.Compute("Sum(Internal_Amount)", "Coupon_Type <> 2010");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decCouponPay = (decimal)obj;//券类支付

                            obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'ALIPAY' ");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decAlipay = (decimal)obj;//移动支付-支付宝

                            obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'WECHAT' ");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decWechaty = (decimal)obj;//移动支付-微信支付

                            obj = table_Details.Compute("Sum(MobilePay_Amount)", "MobilePay_PaymentType = 'UNIONPAY' ");
                            if (obj != null && !string.IsNullOrWhiteSpace(obj.ToString()))
                                decUnionyPay = (decimal)obj;//移动支付-银联支付
                        }

                        string str_Paymentdetail = string.Format("WECHATPAY:{0},ALIPAY:{1},UNIONPAY:{2}", decWechaty, decAlipay, decUnionyPay);
                        // Each shift is saved by its own ExecuteSqlTran call, matched on period
                        // code and Woker_Number, and Transfer_State is reset to 0. EndDate and
                        // Contribution_Amount stay as they were.
                        SyBaseHelper.ExecuteSqlTran(string.Format(@"Update T_PersonSell_New 
                            Set Ticket_Count = {0},Total_Count = {1},
                                Total_Amount = {2},Total_OffAmount = {3},
                                CashPay = {4},BankPay = {5},MemberPay = {6},
                                CouponPay = {7},MobilePay = {8},OtherPay = {9},
                                InternalPay = {10},Payment_Details = '{11}',
                                Transfer_State = 0
                            Where Endaccount_Code = '{12}' AND 
                                Woker_Number = {13}",
                            decTicketCount, decTotalCount, decTotalAmount, decTotalOffAmount, decCashPay, decBankPay, decMemberPay,
                            decCouponPay, decMobilePay, decOtherPay, decInternalPay, str_Paymentdetail, endaccountCode, row["Woker_Number"].ToString()));
                        LoggerHelper.WriteLogger("工班：" + row["Woker_Number"].ToString() + "数据更新完成");
                    }
                }
                // Also true when the period has no closed shift at all.
                return true;
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so shifts already saved keep their new figures and
                // later ones keep their old ones. The call then returns false.
                LoggerHelper.WriteLogger("账期内工班交易额校验更新失败：" + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
