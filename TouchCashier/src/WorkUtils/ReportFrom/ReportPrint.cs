/*
 * Builds the text of 32-column printouts for the cashier: shift handover slips, end-of-account
 * bills, natural-day mobile payment statements, audit slips, per-item and per-category sales
 * reports, sales tickets with an optional e-invoice QR code, and fixed practice-mode versions. The
 * report methods read figures from LocalConfig or from ODBC queries run through
 * SyBaseHelper.QueryOdbc. They lay out each line with PrintDeviceHelper's centre, side, left and
 * right helpers and append it to a List<string> in print order. Some methods return that list for
 * the caller to print. Others pass it to PrintDeviceHelper.PrintList themselves, and the practice
 * methods do so on a background thread held in LocalConfig.Thread_TicketPrint. Query text is built
 * by concatenation, with code values passed through EscapeSql, and most failures are logged
 * through LoggerHelper rather than thrown.
 */
namespace TouchCashier.WorkUtils.ReportFrom {
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Security.Cryptography;
    using System.Threading;
    using TouchCashier.WorkUtils.Other;
    using static TouchCashier.WorkUtils.Other.Enumeration;
    using TouchCashier.WorkUtils.Print;
    using TouchCashier.WorkUtils.PublicStore;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using ZXing.QrCode;

    /// <summary>
    /// 打印报表与单据
    /// </summary>
    class ReportPrint {
        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string EscapeSql(string value) {
            // Doubles every single quote so the value can sit between the '...' quotes of the
            // concatenated SQL below; for example a'b becomes a''b. A null input gives null back
            // through the ?. operator, and concatenating null into the query adds nothing, so the
            // literal becomes ''.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 打印收班单
        /// </summary>
        public static List<string> PrintPerson(decimal money, decimal contributionAmount, DateTime personStartDate, DateTime personEndDate) {
            // Returns the handover slip as a list of lines for the caller to print; nothing is
            // sent to the printer here. If any step throws, the exception is logged and the lines
            // built so far are still returned, so a caller can receive a partial slip.
            List<string> buffer = new List<string>();
            try {
                buffer.Add(PrintDeviceHelper.CreateCenterLine("收银员交班单",' ',32));
                // The cashier code and name come from LocalConfig, not from the parameters, so the
                // slip names the cashier held in LocalConfig when it is built.
                buffer.Add(PrintDeviceHelper.CreateSideLine("当班收银员:", "[" + LocalConfig.Code_SellWorker + "]",' ',32));
                buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.Name_SellWorker,' ', 32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("门店编号:", "[" + LocalConfig.Code_Shop + "]",' ', 32));
                buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName,' ', 32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("收银机号:", LocalConfig.Code_Machine,' ', 32));
                buffer.Add("当班开始时间:");
                // Both shift times print in yyyy/MM/dd HH:mm:ss form, each right-aligned on its
                // own line under its label.
                buffer.Add(PrintDeviceHelper.CreateRightLine(personStartDate.ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
                buffer.Add("当班结束时间:");
                buffer.Add(PrintDeviceHelper.CreateRightLine(personEndDate.ToString("yyyy/MM/dd HH:mm:ss"), ' ', 32));
                // "-".PadLeft(32, '-') yields a rule of 32 dashes, matching the width of 32 passed
                // to every layout helper in this class.
                buffer.Add("-".PadLeft(32, '-'));
                buffer.Add(PrintDeviceHelper.CreateSideLine("交班现金总额:", money.ToString("F2") + "元",' ', 32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("　　接班金额:", contributionAmount.ToString("F2") + "元", ' ', 32));
                // The three amounts relate as 当班 = money − contributionAmount. With money 1500 and
                // contributionAmount 500, the slip shows 1500.00元, 500.00元 and 1000.00元. The two
                // lower labels start with full-width spaces so they end under the first label.
                buffer.Add(PrintDeviceHelper.CreateSideLine("　　当班金额:", (money - contributionAmount).ToString("F2") + "元", ' ', 32));
                buffer.Add("双方交接确认无误后请在下面签字");
                buffer.Add(" ");
                // '_' is passed as the pad character, so each signature label is followed by an
                // underline-style blank; the " " lines before them leave empty lines between the
                // signatures.
                buffer.Add(PrintDeviceHelper.CreateLeftLine("当班人：", '_',32));
                buffer.Add(" ");
                buffer.Add(PrintDeviceHelper.CreateLeftLine("接班人：", '_', 32));
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("交班单生成失败。原因：" + ex.Message);
            }
            return buffer;
        }

        /// <summary>
        /// 打印结账单
        /// </summary>
        public static List<string> PrintEndaccount(string endaccountCode) {
            // Builds the end-of-account bill for one endaccountCode and returns the lines to the
            // caller. The header and totals come from the T_Endaccount_New row. Each later section
            // runs its own query and is skipped when it has nothing to show. If the account row is
            // missing, the list comes back empty.
            List<string> buffer = new List<string>();
            try {
                // IsNull(...,0) turns missing totals into 0 inside the query, so the TryParse
                // calls below see numbers. PayMent_Details is returned as stored and may be null.
                string sql = @"Select EndPerson_Code,StartDate,EndDate,PayMent_Details,
                        IsNull(Ticket_Count,0) As Ticket_Count,IsNull(Total_Count,0) As Total_Count,
                        IsNull(Total_OffAmount,0) As Total_OffAmount,IsNull(Total_Amount,0) As Total_Amount,
                        IsNull(CashPay,0) As CashPay,IsNull(BankPay,0) As BankPay,
                        IsNull(MemberPay,0) As MemberPay,IsNull(CouponPay,0) As CouponPay,
                        IsNull(MobilePay,0) As MobilePay,IsNull(InternalPay,0) AS InternalPay,
                        IsNull(Contribution_Amount,0) As Contribution_Amount 
                    From T_Endaccount_New 
                    Where Endaccount_Code = '" + EscapeSql(endaccountCode) + "'";
                // Tables[0] is the first result set of the DataSet returned by QueryOdbc; every
                // query in this class reads its result the same way.
                DataTable dt = SyBaseHelper.QueryOdbc(sql).Tables[0];

                // With no matching row nothing is added, and the return at the end hands back an
                // empty list.
                if (dt.Rows.Count > 0) {
                    buffer.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart, ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateCenterLine("收银结账单",' ',32));
                    // Columns are read in upper case although the query spells them in mixed case.
                    // DataRow lookup by name falls back to a case-insensitive match, so both
                    // spellings reach the same column.
                    string endPerson = dt.Rows[0]["ENDPERSON_CODE"].ToString();
                    buffer.Add(PrintDeviceHelper.CreateSideLine("结账人员：", "[" + endPerson + "]",' ',32));
                    // The closing person's display name is looked up by code through
                    // LocalConfig.QueryCashWorker rather than read from the account row.
                    string endCashWorkName = LocalConfig.QueryCashWorker(endPerson).SellWorkerName;
                    buffer.Add(PrintDeviceHelper.CreateRightLine(endCashWorkName,' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("结账门店：", "[" + LocalConfig.Code_Shop + "]",' ',32));
                    buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName,' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("收银机号：", LocalConfig.Code_Machine,' ',32));
                    buffer.Add("账期开始时间:");
                    // If the value cannot be parsed, TryParse leaves DateTime.MinValue, which
                    // prints as 0001/01/01 00:00:00. startTime and endTime also bound the coupon,
                    // member discount, e-coupon, cigarette, room and online order queries below,
                    // so they set the period for those sections.
                    DateTime.TryParse(dt.Rows[0]["STARTDATE"].ToString(), out DateTime startTime);
                    buffer.Add(PrintDeviceHelper.CreateRightLine(startTime.ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
                    buffer.Add("账期结束时间:");
                    DateTime.TryParse(dt.Rows[0]["ENDDATE"].ToString(), out DateTime endTime);
                    buffer.Add(PrintDeviceHelper.CreateRightLine(endTime.ToString("yyyy/MM/dd HH:mm:ss"), ' ', 32));

                    // Each TryParse yields 0 when parsing fails. These locals are overwritten
                    // later inside the per-cashier loop, so the account totals must be printed
                    // before that loop runs.
                    decimal.TryParse(dt.Rows[0]["CASHPAY"].ToString(), out decimal cashPay);//现金
                    decimal.TryParse(dt.Rows[0]["COUPONPAY"].ToString(), out decimal couponPay);//优惠券
                    decimal.TryParse(dt.Rows[0]["BANKPAY"].ToString(), out decimal bankPay);//银行卡
                    decimal.TryParse(dt.Rows[0]["MOBILEPAY"].ToString(), out decimal mobilePay);//移动
                    decimal.TryParse(dt.Rows[0]["MEMBERPAY"].ToString(), out decimal memberPay);//会员
                    decimal.TryParse(dt.Rows[0]["INTERNALPAY"].ToString(), out decimal internalPay);//内部
                    decimal.TryParse(dt.Rows[0]["TICKET_COUNT"].ToString(), out decimal count_ticket);
                    decimal.TryParse(dt.Rows[0]["TOTAL_OFFAMOUNT"].ToString(), out decimal offAount);
                    decimal.TryParse(dt.Rows[0]["TOTAL_AMOUNT"].ToString(), out decimal totalAmount);
                    decimal.TryParse(dt.Rows[0]["TOTAL_COUNT"].ToString(), out decimal count);
                    decimal.TryParse(dt.Rows[0]["CONTRIBUTION_AMOUNT"].ToString(), out decimal contributionAmount);//稽核缴款金额

                    // Counts use F2 like money, so 12 tickets print as 12.00.
                    buffer.Add(PrintDeviceHelper.CreateSideLine("总客单数量：", count_ticket.ToString("F2"),' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("总销售数量：", count.ToString("F2"),' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("总销售金额：", totalAmount.ToString("F2") + "元",' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("总优惠金额：", offAount.ToString("F2") + "元",' ',32));
                    buffer.Add(" ");
                    // The cash difference is contribution minus cash sales. Contribution 980
                    // against cash 1000 prints -20.00元, and a positive result means more was
                    // handed in than was taken in cash.
                    buffer.Add(PrintDeviceHelper.CreateSideLine("现金差额：", (contributionAmount - cashPay).ToString("F2") + "元",' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("　缴款金额：", contributionAmount.ToString("F2") + "元",' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("　现金交易：", cashPay.ToString("F2") + "元",' ',32));

                    #region 补录金额打印
                    decimal mmNum;
                    decimal mmAmount;

                    // Supplementary entries are this account's sale lines with Commodity_Code
                    // 00000000, summed for ticket count and amount. The block has its own try, so
                    // a failure is logged and the later sections still print. Nothing is shown
                    // when the summed amount is 0.
                    try {
                        sql = @"Select IsNull(Sum(Tickte_Count),0) As Total_Count,
                                IsNull(Sum(Total_Amount),0) As Total_Amount From T_CommoditySale_New 
                            Where Commodity_Code = '00000000' And Endaccount_Code = '" + EscapeSql(endaccountCode) + "'";
                        DataTable kjmm = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        if (kjmm.Rows.Count > 0) {
                            // decimal.Parse throws on an unparsable value; the surrounding try
                            // catches it and only this section is lost.
                            mmNum = decimal.Parse(kjmm.Rows[0]["Total_Count"].ToString());
                            mmAmount = decimal.Parse(kjmm.Rows[0]["Total_Amount"].ToString());
                            if (mmAmount != 0) {
                                buffer.Add("-".PadLeft(32, '-'));
                                buffer.Add("稽核补录总计:");
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　补录次数：", mmNum.ToString("F2"), ' ', 32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　补录金额：", mmAmount.ToString("F2") + "元", ' ', 32));
                            }
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("稽核补录打印异常：" + ex.Message);
                    }
                    #endregion 补录金额打印

                    #region 支付方式明细
                    // Cash is always listed; each other tender appears only when its total is
                    // nonzero.
                    buffer.Add("-".PadLeft(32, '-'));
                    buffer.Add("支付方式明细：");
                    buffer.Add(PrintDeviceHelper.CreateSideLine("　现金金额：", cashPay.ToString("F2") + "元",' ',32));
                    if (bankPay != 0) {
                        buffer.Add(PrintDeviceHelper.CreateSideLine("　银 行 卡：", bankPay.ToString("F2") + "元",' ',32));
                    }
                    if (internalPay != 0) {
                        OwnerUnitName ownerUnitNmae4;
                        // If OwnerUnit_ID does not name an OwnerUnitName member, TryParse leaves
                        // the enum's default value. The garvevex owner gets the 货车驿佳 label and any
                        // other owner gets 企业会员, but either label applies only when
                        // IsEnterpriseVip is set; otherwise the line reads 内部消费.
                        Enum.TryParse(LocalConfig.OwnerUnit_ID, out ownerUnitNmae4);
                        string ownerUnit4 = ownerUnitNmae4 == OwnerUnitName.garvevex ? "  货车驿佳：" : "  企业会员：";
                        buffer.Add(PrintDeviceHelper.CreateSideLine(LocalConfig.IsEnterpriseVip ? ownerUnit4 : "  内部消费：", internalPay.ToString("F2") + "元",' ',32));
                    }
                    if (memberPay != 0) {
                        buffer.Add(PrintDeviceHelper.CreateSideLine("　会员支付：", memberPay.ToString("F2") + "元",' ',32));
                    }
                    if (mobilePay != 0) {
                        buffer.Add(PrintDeviceHelper.CreateSideLine("　移动支付：", mobilePay.ToString("F2") + "元",' ',32));
                    }
                    if (couponPay != 0) {
                        // Splits the coupon total by Coupon_Type using T_YsSellMaster rows of this
                        // service area, shop and machine inside the period. startTime and endTime
                        // are written as unquoted yyyyMMddHHmmss text, so SellMaster_Date is
                        // compared as a 14-digit number. Types other than the three cases print
                        // nothing, and any exception is dropped by the empty catch without a log
                        // entry.
                        try{
                            sql = @"Select Coupon_Type,Sum(Internal_Amount) As CouponPay From T_YsSellMaster 
                                Where ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + @"' And 
                                    MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + @"' And SellMaster_Date >= " + startTime.ToString("yyyyMMddHHmmss") + @" And 
                                    SellMaster_Date <= " + endTime.ToString("yyyyMMddHHmmss") + " Group By Coupon_Type";
                            DataTable couponDt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                            if (couponDt.Rows.Count > 0) {
                                for (int i = 0; i < couponDt.Rows.Count; i++) {
                                    // int.Parse of Coupon_Type throws on a null or non-numeric
                                    // value, which ends the loop through the empty catch.
                                    switch (int.Parse(couponDt.Rows[i]["Coupon_Type"].ToString())) {
                                        case (int)CouponType.EleCoupon:
                                            buffer.Add(PrintDeviceHelper.CreateSideLine("　电子优惠券：", decimal.Parse(couponDt.Rows[i]["CouponPay"].ToString()).ToString("F2") + "元",' ',32));
                                            break;
                                        case (int)CouponType.BusCoupon:
                                            buffer.Add(PrintDeviceHelper.CreateSideLine("　大 巴 券：", decimal.Parse(couponDt.Rows[i]["CouponPay"].ToString()).ToString("F2") + "元",' ',32));
                                            break;
                                        case (int)CouponType.GroupMeal:
                                            buffer.Add(PrintDeviceHelper.CreateSideLine("　团 购 餐：", decimal.Parse(couponDt.Rows[i]["CouponPay"].ToString()).ToString("F2") + "元",' ',32));
                                            break;
                                    }
                                }
                            }
                        }
                        catch {
                        }
                    }
                    // PAYMENT_DETAILS holds comma-separated name:amount pairs. For example,
                    // WECHATPAY:30.5,ALIPAY:12 prints 微信支付 30.50元 and 支付宝 12.00元. Names are
                    // matched after ToUpper, and entries without a colon or with an unknown name
                    // are skipped. A non-numeric amount makes decimal.Parse throw, and the outer
                    // catch logs it and returns the lines built so far.
                    if (mobilePay != 0 && !string.IsNullOrWhiteSpace(dt.Rows[0]["PAYMENT_DETAILS"].ToString())) {
                        buffer.Add("-".PadLeft(32, '-'));
                        buffer.Add("移动支付明细：");
                        // Trim removes whitespace only from the ends of the whole string before it
                        // is split on commas.
                        string[] mobileDetails = dt.Rows[0]["PAYMENT_DETAILS"].ToString().Trim().Split(',');
                        for (int i = 0; i < mobileDetails.Count(); i++) {
                            string[] amountDetails = mobileDetails[i].Split(':');
                            if (amountDetails.Count() > 1) {
                                switch (amountDetails[0].ToUpper()) {
                                    case "WECHATPAY":
                                        buffer.Add(PrintDeviceHelper.CreateSideLine("　微信支付：", decimal.Parse(amountDetails[1]).ToString("F2") + "元", ' ', 32));
                                        break;
                                    case "ALIPAY":
                                        buffer.Add(PrintDeviceHelper.CreateSideLine("　支 付 宝：", decimal.Parse(amountDetails[1]).ToString("F2") + "元", ' ', 32));
                                        break;
                                    case "UNIONPAY":
                                        buffer.Add(PrintDeviceHelper.CreateSideLine("　云 闪 付：", decimal.Parse(amountDetails[1]).ToString("F2") + "元", ' ', 32));
                                        break;
                                }
                            }
                        }
                    }
                    #endregion 支付方式明细


                    #region 会员折扣汇总
                    // Member discount totals come from T_Membership_Pay rows whose type is
                    // 'Benefits' in any letter case, for this machine, between startTime and
                    // endTime. The bounds are passed as DateTime.ToString() text, which follows
                    // the current culture, wrapped in DateTime('...'). The filter allows one type
                    // and the query groups by it, so at most one row returns and only row 0 is
                    // read.
                    try {
                        sql = @"Select MembershipPay_Type,Count(1) As TicketCount,
                                IsNull(Sum(Ticket_Amount),0) As TotalAmount From T_Membership_Pay
                            Where Upper(MembershipPay_Type) = Upper('Benefits') And 
                                ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And 
                                ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + @"' And 
                                MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + @"' And 
                                MembershipPay_Date Between DateTime('" + startTime.ToString() + "') And DateTime('" + endTime.ToString() + @"')
                            Group By MembershipPay_Type";
                        DataTable hyzkdt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        if (hyzkdt.Rows.Count > 0) {
                            buffer.Add("-".PadLeft(32, '-'));
                            buffer.Add("会员折扣明细：");
                            buffer.Add(PrintDeviceHelper.CreateSideLine("　优惠客单数：", decimal.Parse(hyzkdt.Rows[0]["TicketCount"].ToString()).ToString("F2"), ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("　优惠总金额：", decimal.Parse(hyzkdt.Rows[0]["TotalAmount"].ToString()).ToString("F2") + "元", ' ', 32));
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("会员折扣打印异常：" + ex.Message);
                    }
                    #endregion 会员折扣汇总

                    #region 不计营收优惠合计

                    // Discounts not counted as revenue come from two queries on this account's
                    // sale lines. The first lists the discount items themselves: codes 99999995 to
                    // 99999999 or any code starting with CX, with Total_Amount negated so that a
                    // negative stored amount prints as positive. The second sums Total_OffAmount
                    // over all other lines that carry a nonzero discount.
                    try {
                        sql = @"Select Commodity_Code,Commodity_Name As CouponName,
                                Sum(Tickte_Count) As TicketCount,
                                Sum(Total_Amount * -1) As TotalCouponAmount 
                            From T_CommoditySale_New 
                            Where (Commodity_Code In ('99999995','99999996','99999997','99999998','99999999') Or 
                                Commodity_Code Like 'CX%' ) And Endaccount_Code = '" + EscapeSql(endaccountCode) + @"'
                            Group By Commodity_Code,Commodity_Name
                            Order By Commodity_Code";

                        DataTable commodityDt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        sql = @"Select IsNull(Sum(Tickte_Count),0) As TicketCount,
                                IsNull(Sum(Total_OffAmount),0) As TotalCouponAmount 
                            From T_CommoditySale_New 
                            Where (Commodity_Code Not In ('99999995','99999996','99999997','99999998','99999999') And  
                                Commodity_Code Not Like 'CX%' ) And Total_OffAmount <> 0 And Endaccount_Code = '" + EscapeSql(endaccountCode) + "' ";
                        DataTable offDt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        // The second query is an aggregate without Group By, so it returns one row
                        // even when no line matches, and the heading prints whenever both queries
                        // succeed. The 合计 printed is offAount from the account row, not the sum of
                        // the details that follow.
                        if (commodityDt.Rows.Count > 0 || offDt.Rows.Count > 0) {
                            buffer.Add("-".PadLeft(32, '-'));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("不计营收优惠合计：", offAount.ToString("F2") + "元",' ',32));
                            buffer.Add("不计营收优惠明细：");
                            if (offDt.Rows.Count > 0) {
                                decimal totalCouponAmount = decimal.Parse(offDt.Rows[0]["TotalCouponAmount"].ToString());
                                // The price-change entry appears only for a positive total, so a
                                // zero or negative discount sum is left out.
                                if (totalCouponAmount > 0) {
                                    buffer.Add("　销售改价优惠：");
                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　　交易数量：", decimal.Parse(offDt.Rows[0]["TicketCount"].ToString()).ToString("F2"),' ',32));
                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　　优惠金额：", totalCouponAmount.ToString("F2") + "元", ' ', 32));
                                }
                            }
                            foreach (DataRow dr in commodityDt.Rows) {
                                // Code 99999995 gets a fixed label; every other discount item is
                                // headed by its own CouponName, which is its Commodity_Name.
                                if (dr["Commodity_Code"].ToString() == "99999995") {
                                    buffer.Add("　销售折扣优惠：");
                                }
                                else {
                                    buffer.Add("　" + dr["CouponName"].ToString() + "：");
                                }
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　　交易数量：", decimal.Parse(dr["TicketCount"].ToString()).ToString("F2"), ' ', 32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　　优惠金额：", decimal.Parse(dr["TotalCouponAmount"].ToString()).ToString("F2") + "元", ' ', 32));
                            }
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("不计营收优惠打印异常：" + ex.Message);
                    }

                    #endregion 不计营收优惠合计

                    #region 电子优惠券打印
                    // E-coupon detail comes from T_CouponPay rows with CouponPay_State 1010 for
                    // this machine in the period, grouped by CouponName and CouponText. CouponText
                    // is grouped on but not printed, so two groups with the same name and
                    // different text print as two entries under the same name.
                    try {
                        sql = @"Select CouponName,CouponText,Count(1) As TicketCount,
                                Sum(CouponAmount) As TotalCouponAmount From T_CouponPay
                            Where ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And 
                                ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + @"' And 
                                MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + @"' And 
                                CouponPay_State = 1010 And 
                                CouponPay_Date Between DateTime('" + startTime.ToString() + "') And DateTime('" + endTime.ToString() + @"') 
                            Group By CouponName,CouponText";
                        DataTable eleCoupondt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        if (eleCoupondt.Rows.Count > 0) {
                            buffer.Add("-".PadLeft(32, '-'));
                            buffer.Add("电子优惠券明细：");
                            foreach (DataRow dr in eleCoupondt.Rows) {
                                buffer.Add("　" + dr["CouponName"].ToString() + "：");
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　　使用数量：", decimal.Parse(dr["TicketCount"].ToString()).ToString("F2"), ' ', 32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　　抵减金额：", decimal.Parse(dr["TotalCouponAmount"].ToString()).ToString("F2") + "元", ' ', 32));
                            }
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("电子优惠券打印异常：" + ex.Message);
                    }
                    #endregion 电子优惠券打印

                    #region 香烟总计
                    // Cigarette totals sum every sale line whose Commodity_Type contains 烟, and
                    // the section appears only when the summed count is nonzero. A follow-up query
                    // sums T_CommoditySale_Extar rows with the same type filter, Flag 5000, and
                    // StartDate and EndDate inside the period. Its TotalSellAmount prints as the
                    // 移动支付 line under the cigarette totals.
                    try {
                        sql = @"Select IsNull(Sum(Total_Count),0) As Total_Count,
                                IsNull(Sum(Total_Amount),0) As Total_Amount From T_CommoditySale_New 
                            Where Commodity_Type Like '%烟%' And Endaccount_Code = '" + EscapeSql(endaccountCode) + "'";
                        DataTable tableXytj = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        if (tableXytj.Rows.Count > 0) {
                            decimal totalCount = decimal.Parse(tableXytj.Rows[0]["Total_Count"].ToString());
                            decimal cigaretteAmount = decimal.Parse(tableXytj.Rows[0]["Total_Amount"].ToString());
                            if (totalCount != 0) {
                                buffer.Add("-".PadLeft(32, '-'));
                                buffer.Add("香烟类总计：");
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　销售数量：", totalCount.ToString("F2"),' ',32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　销售金额：", cigaretteAmount.ToString("F2") + "元",' ',32));
                                sql = @"Select IsNull(Sum(TotalCount),0) As TotalCount,
                                        IsNull(Sum(TotalSellAmount),0) As TotalSellAmount 
                                    From T_CommoditySale_Extar 
                                    Where Commodity_Type Like '%烟%' And Flag = 5000 And 
                                        StartDate >= DateTime('" + startTime.ToString() + @"') And 
                                        EndDate <= DateTime('" + endTime.ToString() + @"') And 
                                        ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And 
                                        ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + @"' And 
                                        MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + @"'";
                                DataTable xytjids = SyBaseHelper.QueryOdbc(sql).Tables[0];
                                if (xytjids.Rows.Count > 0) {
                                    decimal sellAmount = decimal.Parse(xytjids.Rows[0]["TotalSellAmount"].ToString());
                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　移动支付：", sellAmount.ToString("F2") + "元", ' ', 32));
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("香烟打印异常：" + ex.Message);
                    }
                    #endregion 香烟总计

                    #region 客房类业务报表打印
                    // Follows the same two-step pattern as the cigarette block, with 客房 as the
                    // type filter. The follow-up query is built with string.Format, which places
                    // the period bounds and the three escaped codes into {0} to {4}.
                    try {
                        sql = @"Select IsNull(Sum(Total_Count),0) As Total_Count,
                                IsNull(Sum(Total_Amount),0) As Total_Amount From T_CommoditySale_New 
                            Where Commodity_Type Like '%客房%' And Endaccount_Code = '" + EscapeSql(endaccountCode) + "'";
                        DataTable tableKftj = SyBaseHelper.QueryOdbc(sql).Tables[0];
                        if (tableKftj.Rows.Count > 0) {
                            decimal totalCount = decimal.Parse(tableKftj.Rows[0]["Total_Count"].ToString());
                            decimal roomAmount = decimal.Parse(tableKftj.Rows[0]["Total_Amount"].ToString());
                            if (totalCount != 0) {
                                buffer.Add("-".PadLeft(32, '-'));
                                buffer.Add("客房类总计：");
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　销售数量：", totalCount.ToString("F2"),' ',32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　销售金额：", roomAmount.ToString("F2") + "元",' ',32));
                                sql = string.Format(@"SELECT ISNULL(SUM(TOTALCOUNT),0) AS TOTALCOUNT,ISNULL(SUM(TOTALSELLAMOUNT),0) AS TOTALSELLAMOUNT 
                                    FROM T_COMMODITYSALE_EXTAR WHERE COMMODITY_TYPE LIKE '%客房%' AND FLAG = 5000 AND STARTDATE >= DATETIME('{0}') AND 
                                        ENDDATE <= DATETIME('{1}') AND SERVERPARTCODE = '{2}' AND SHOPCODE = '{3}' AND MACHINECODE = '{4}'"
                                    , startTime.ToString(),endTime.ToString(),EscapeSql(LocalConfig.Code_ServerPart),EscapeSql(LocalConfig.Code_Shop),EscapeSql(LocalConfig.Code_Machine));
                                DataTable kftjIds = SyBaseHelper.QueryOdbc(sql).Tables[0];
                                if (kftjIds.Rows.Count > 0) {
                                    decimal sellAmount = decimal.Parse(kftjIds.Rows[0]["TOTALSELLAMOUNT"].ToString());
                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　移动支付：", sellAmount.ToString("F2") + "元",' ',32));
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("客房打印异常：" + ex.Message);
                    }
                    #endregion 客房类业务报表打印

                    #region 在线订单类业务报表打印
                    // Online orders are T_YsSellMaster rows of this machine with SellMaster_Type
                    // 1030 inside the period. Count(SellMaster_Code) gives the order count,
                    // printed with F0 as a whole number; item count and amount use F2. The "\r\n"
                    // joins two verbatim parts of the query text.
                    try {
                        DataTable onlineOrderDt = SyBaseHelper.QueryOdbc(@"Select Count(SellMaster_Code) As TicketCount,
                                IsNull(Sum(SellMaster_Count),0) As SellMaster_Count,
                                IsNull(Sum(SellMaster_OffPrice),0) As SellMaster_OffPrice,
                                IsNull(Sum(SellMaster_Amount),0) As SellMaster_Amount
                            From T_YsSellMaster 
                            Where ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And 
                                ShopCode='" + EscapeSql(LocalConfig.Code_Shop) + @"' And 
                                MachineCode='" + EscapeSql(LocalConfig.Code_Machine) + @"' And 
                                SellMaster_Date >= " + startTime.ToString("yyyyMMddHHmmss") + @" And " + "\r\n" +
                                @"SellMaster_Date <= " + endTime.ToString("yyyyMMddHHmmss") + @" And 
                                SellMaster_Type = 1030").Tables[0];
                        if (onlineOrderDt.Rows.Count > 0) {
                            decimal sellMasterTicketCount = decimal.Parse(onlineOrderDt.Rows[0]["TICKETCOUNT"].ToString());
                            decimal sellMasterCount = decimal.Parse(onlineOrderDt.Rows[0]["SELLMASTER_COUNT"].ToString());
                            decimal sellMasterAmount = decimal.Parse(onlineOrderDt.Rows[0]["SELLMASTER_AMOUNT"].ToString());
                            // The section depends on the summed item count, so orders totalling
                            // zero items print nothing even when the order count is above zero.
                            if (sellMasterCount != 0) {
                                buffer.Add("-".PadLeft(32, '-'));
                                buffer.Add("在线订单总计：");
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　订单笔数：", sellMasterTicketCount.ToString("F0"),' ',32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　销售数量：", sellMasterCount.ToString("F2"),' ',32));
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　销售金额：", sellMasterAmount.ToString("F2") + "元",' ',32));
                            }
                        }
                    }
                    catch (Exception ex) {
                        LoggerHelper.WriteLogger("在线订单打印异常：" + ex.Message);
                    }
                    #endregion 在线订单类业务报表打印

                    #region 收银员明细
                    // The per-cashier breakdown reads T_PersonSell_New for this account and
                    // machine in Woker_Number order. This section has no try of its own, so an
                    // exception here is logged by the outer catch and the bill stops at the point
                    // reached.
                    sql = @"SELECT StartDate,EndDate,SellWorker_Code,Payment_Details,
                            IsNull(Ticket_Count,0) As Ticket_Count,IsNull(Total_Count,0) As Total_Count,
                            IsNull(Total_Amount,0) As Total_Amount,IsNull(Total_OffAmount,0) AS Total_OffAmount,
                            IsNull(CashPay,0) As CashPay,IsNull(BankPay,0) As BankPay,IsNull(MemberPay,0) As MemberPay,
                            IsNull(CouponPay,0) As CouponPay,IsNull(MobilePay,0) As MobilePay,
                            IsNull(InternalPay,0) As InternalPay,IsNull(OtherPay,0) As OtherPay,
                            IsNull(Contribution_Amount,0) As Contribution_Amount
                        From T_PersonSell_New 
                        Where ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + "' And " + @"
                            ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + "' And " + @"
                            MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + "' And " + @"
                            Endaccount_Code = '" + EscapeSql(endaccountCode) + @"' 
                        Order By Woker_Number";
                    DataTable mdt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                    // Prints one block per T_PersonSell_New row; the section heading is omitted
                    // when the account has no rows.
                    if (mdt.Rows.Count > 0) {
                        buffer.Add("-".PadLeft(32, '-'));
                        buffer.Add("收银人员明细:");
                        for (int i = 0; i < mdt.Rows.Count; i++) {
                            string cashierName = LocalConfig.QueryCashWorker(mdt.Rows[i]["SELLWORKER_CODE"].ToString()).SellWorkerName;
                            // Each pass overwrites the totals parsed from the account row with
                            // this cashier's figures. A value that fails to parse becomes 0 rather
                            // than keeping the previous cashier's number.
                            decimal.TryParse(mdt.Rows[i]["CASHPAY"].ToString(), out cashPay);//现金
                            decimal.TryParse(mdt.Rows[i]["COUPONPAY"].ToString(), out couponPay);//优惠券
                            decimal.TryParse(mdt.Rows[i]["BANKPAY"].ToString(), out bankPay);//银行卡
                            decimal.TryParse(mdt.Rows[i]["MOBILEPAY"].ToString(), out mobilePay);//移动
                            decimal.TryParse(mdt.Rows[i]["MEMBERPAY"].ToString(), out memberPay);//会员
                            decimal.TryParse(mdt.Rows[i]["INTERNALPAY"].ToString(), out internalPay);//内部
                            decimal.TryParse(mdt.Rows[i]["TICKET_COUNT"].ToString(), out count_ticket);
                            decimal.TryParse(mdt.Rows[i]["TOTAL_OFFAMOUNT"].ToString(), out offAount);
                            decimal.TryParse(mdt.Rows[i]["TOTAL_AMOUNT"].ToString(), out totalAmount);
                            decimal.TryParse(mdt.Rows[i]["TOTAL_COUNT"].ToString(), out count);
                            decimal.TryParse(mdt.Rows[i]["CONTRIBUTION_AMOUNT"].ToString(), out contributionAmount);//稽核缴款金额
                            buffer.Add("-".PadLeft(32, '-'));
                            // The cashier's code in brackets is followed directly by the name from
                            // QueryCashWorker on one side line.
                            buffer.Add(PrintDeviceHelper.CreateSideLine("收银人员：", "[" + mdt.Rows[i]["SELLWORKER_CODE"]?.ToString()+ "]"+ cashierName, ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("客单数量：", count_ticket.ToString("F2"), ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("销售数量：", count.ToString("F2"), ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("销售金额：", totalAmount.ToString("F2") + "元", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("优惠金额：", offAount.ToString("F2") + "元", ' ', 32));
                            buffer.Add(" ");
                            buffer.Add(PrintDeviceHelper.CreateSideLine("现金差额：", (contributionAmount - cashPay).ToString("F2") + "元", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("　缴款金额：", contributionAmount.ToString("F2") + "元", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("　现金交易：", cashPay.ToString("F2") + "元", ' ', 32));
                            buffer.Add("-".PadLeft(32, '-'));
                            buffer.Add("支付方式明细:");
                            buffer.Add(PrintDeviceHelper.CreateSideLine("　现金金额：", cashPay.ToString("F2") + "元", ' ', 32));
                            if (bankPay != 0) {
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　银 行 卡：", bankPay.ToString("F2") + "元",' ',32));
                            }
                            if (internalPay != 0) {
                                OwnerUnitName ownerUnitNmae4;
                                Enum.TryParse(LocalConfig.OwnerUnit_ID, out ownerUnitNmae4);
                                string ownerUnit4 = ownerUnitNmae4 == OwnerUnitName.garvevex ? "　货车驿佳：" : "　企业会员：";
                                buffer.Add(PrintDeviceHelper.CreateSideLine(LocalConfig.IsEnterpriseVip ? ownerUnit4 : "　内部消费：", internalPay.ToString("F2") + "元",' ',32));
                            }
                            if (memberPay != 0) {
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　会员支付：", memberPay.ToString("F2") + "元",' ',32));
                            }
                            if (mobilePay != 0) {
                                buffer.Add(PrintDeviceHelper.CreateSideLine("　移动支付：", mobilePay.ToString("F2") + "元",' ',32));
                            }

                            if (couponPay != 0) {
                                // Splits this cashier's coupons over that cashier's own STARTDATE
                                // and ENDDATE instead of the account period. The direct casts
                                // require both columns to hold DateTime values.
                                sql = @"Select Coupon_Type,Sum(Internal_Amount) As CouponPay 
                                    From T_YsSellMaster Where ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + "' And " + @"
                                        ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + "' And MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + "' And " +
                                        @"SellMaster_Date >= " + ((DateTime)mdt.Rows[i]["STARTDATE"]).ToString("yyyyMMddHHmmss") + @" And 
                                        SellMaster_Date <= " + ((DateTime)mdt.Rows[i]["ENDDATE"]).ToString("yyyyMMddHHmmss") + @" 
                                    Group By Coupon_Type";
                                try {
                                    DataTable couponDt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                                    if (couponDt.Rows.Count > 0) {
                                        for (int k = 0; k < couponDt.Rows.Count; k++) {
                                            switch (int.Parse(couponDt.Rows[k]["COUPON_TYPE"].ToString())) {
                                                case (int)CouponType.EleCoupon:
                                                    // Column lookup is case-insensitive, so "couponpay"
                                                    // and "COUPONPAY" both read the CouponPay column
                                                    // named in the query.
                                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　电子优惠券：", decimal.Parse(couponDt.Rows[k]["couponpay"].ToString()).ToString("F2") + "元",' ',32));
                                                    break;
                                                case (int)CouponType.BusCoupon:
                                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　大 巴 券：", decimal.Parse(couponDt.Rows[k]["COUPONPAY"].ToString()).ToString("F2") + "元",' ',32));
                                                    break;
                                                case (int)CouponType.GroupMeal:
                                                    buffer.Add(PrintDeviceHelper.CreateSideLine("　团 队 餐：", decimal.Parse(couponDt.Rows[k]["COUPONPAY"].ToString()).ToString("F2") + "元",' ',32));
                                                    break;
                                            }
                                        }
                                    }
                                }
                                catch {
                                }
                            }
                            // Uses the same name:amount parsing as the account-level block, and
                            // each entry is trimmed before it is split on ':'.
                            if (mobilePay != 0 && !string.IsNullOrWhiteSpace(mdt.Rows[i]["PAYMENT_DETAILS"].ToString())) {
                                buffer.Add("-".PadLeft(32, '-'));
                                buffer.Add("移动支付明细：");
                                string[] mobileDetails = mdt.Rows[i]["PAYMENT_DETAILS"].ToString().Trim().Split(',');
                                for (int j = 0; j < mobileDetails.Count(); j++) {
                                    string[] amountDetails = mobileDetails[j].Trim().Split(':');
                                    if (amountDetails.Count() > 1) {
                                        switch (amountDetails[0].ToUpper()) {
                                            case "WECHATPAY":
                                                buffer.Add(PrintDeviceHelper.CreateSideLine("　微信支付：", decimal.Parse(amountDetails[1]).ToString("F2") + "元", ' ', 32));
                                                break;
                                            case "ALIPAY":
                                                buffer.Add(PrintDeviceHelper.CreateSideLine("　支 付 宝：", decimal.Parse(amountDetails[1]).ToString("F2") + "元", ' ', 32));
                                                break;
                                            case "UNIONPAY":
                                                buffer.Add(PrintDeviceHelper.CreateSideLine("　云 闪 付：", decimal.Parse(amountDetails[1]).ToString("F2") + "元", ' ', 32));
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion 收银员明细
                }
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("日结账单生成失败。原因：" + ex.Message);
            }
            return buffer;
        }

        /// <summary>
        /// 打印自然日移动支付对账单
        /// </summary>
        public static List<string> PrintMobilePayAccount(DateTime queryDate) {
            // Builds a statement of mobile payments for one day starting at queryDate and returns
            // the lines. One aggregate query over T_YsMobilePay rows with MobilePay_State 0 or 1
            // supplies every figure. If that query fails or gives no row, a statement with all
            // amounts at 0.00 is built instead, so the list is never empty.
            List<string> bufferString = new List<string>();
            string sql;
            DataTable dt;

            try {
                // TotalAmount sums all matched rows, including those with MobilePay_Type 3000.
                // PayAmount excludes type 3000, which is reported on its own as RefundAmount.
                // ManualAmount is the part of PayAmount with state 0. The WECHAT, ALIPAY and
                // UNIONPAY columns compare the upper-cased payment type.
                sql = @"Select IsNull(Sum(A.MobilePay_Amount),0) As TotalAmount,
                        IsNull(Sum(Case Upper(A.MobilePay_PaymentType) When 'WECHAT' Then A.MobilePay_Amount Else 0 End),0) As WechatPay,
                        IsNull(Sum(Case Upper(A.MobilePay_PaymentType) When 'ALIPAY' Then A.MobilePay_Amount Else 0 End),0) As Alipay,
                        IsNull(Sum(Case Upper(A.MobilePay_PaymentType) When 'UNIONPAY' Then A.MobilePay_Amount Else 0 End),0) As Unionpay,
                        IsNull(Sum(Case When A.MobilePay_Type <> 3000 Then A.MobilePay_Amount ELSE 0 END ),0) As PayAmount,
                        IsNull(Sum(Case When A.MobilePay_State = 0 And A.MobilePay_Type <> 3000 Then A.MobilePay_Amount Else 0 End ),0) As ManualAmount,
                        IsNull(Sum(Case When A.MobilePay_Type = 3000 Then A.MobilePay_Amount Else 0 End ),0) As RefundAmount
                    From T_YsMobilePay A
                    Where MobilePay_State In (0,1) And ServerpartCode = '" + EscapeSql(LocalConfig.Code_ServerPart) + @"' And 
                        ShopCode = '" + EscapeSql(LocalConfig.Code_Shop) + @"' And MachineCode = '" + EscapeSql(LocalConfig.Code_Machine) + @"' And
                        MobilePay_Date >= " + queryDate.ToString("yyyyMMddHHmmss") + @" And 
                        MobilePay_Date <= " + queryDate.AddDays(1).AddSeconds(-1).ToString("yyyyMMddHHmmss") + @"";
                // The window ends at queryDate plus one day minus one second. For a queryDate at
                // midnight it covers 00:00:00 to 23:59:59 of that day; a queryDate with a time
                // part shifts the whole 24-hour window. Both bounds are unquoted yyyyMMddHHmmss
                // numbers.
                dt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                // An aggregate without Group By yields one row, so this body runs once and the
                // statement is built a single time.
                foreach (DataRow dr in dt.Rows) {
                    decimal totalAmount = decimal.Parse(dr["TotalAmount"].ToString());
                    decimal wechatPay = decimal.Parse(dr["WechatPay"].ToString());
                    decimal alipay = decimal.Parse(dr["Alipay"].ToString());
                    decimal unionPay = decimal.Parse(dr["Unionpay"].ToString());

                    decimal payAmount = decimal.Parse(dr["PayAmount"].ToString());
                    decimal manualAmount = decimal.Parse(dr["ManualAmount"].ToString());
                    decimal refundAmount = decimal.Parse(dr["RefundAmount"].ToString());

                    bufferString.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart, ' ', 32));
                    bufferString.Add(PrintDeviceHelper.CreateCenterLine("自然日移动支付对账单", ' ', 32));
                    bufferString.Add("  ");

                    bufferString.Add(PrintDeviceHelper.CreateSideLine("交易门店:", "[" + LocalConfig.Code_Shop + "]",' ',32));
                    // This header uses LocalConfig.Name_Shop, whereas most other reports here take
                    // the shop name from LocalConfig.ShopInfo.ShopName.
                    bufferString.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.Name_Shop,' ', 32));
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("收银机号:", LocalConfig.Code_Machine,' ', 32));
                    bufferString.Add("起始时间:");
                    bufferString.Add(PrintDeviceHelper.CreateRightLine(queryDate.ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
                    bufferString.Add("截止时间:");
                    bufferString.Add(PrintDeviceHelper.CreateRightLine(queryDate.AddDays(1).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss"), ' ', 32));
                    bufferString.Add("  ");
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("移动支付总额:", totalAmount.ToString("F2") + "元",' ',32));
                    // Sub-lines print in 支付宝, 云闪付, 微信 order regardless of the column order in the
                    // query. Full-width spaces pad each label to six characters, the length of
                    // 移动支付总额.
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("　　　支付宝:", alipay.ToString("F2") + "元", ' ', 32));
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("　　　云闪付:", unionPay.ToString("F2") + "元", ' ', 32));
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("　　微信支付:", wechatPay.ToString("F2") + "元", ' ', 32));
                    bufferString.Add("  ");
                    bufferString.Add("-".PadLeft(32, '-'));
                    bufferString.Add("以下交易明细:");
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("　销售金额:", payAmount.ToString("F2") + "元",' ',32));
                    // The manual confirmation line appears only when nonzero, and the fallback
                    // statement below omits it entirely.
                    if (manualAmount != 0) {
                        bufferString.Add(PrintDeviceHelper.CreateSideLine("　　人工确认:", manualAmount.ToString("F2") + "元",' ',32));
                    }
                    bufferString.Add(PrintDeviceHelper.CreateSideLine("　退款金额:", refundAmount.ToString("F2") + "元",' ',32));
                    bufferString.Add("  ");
                    bufferString.Add(PrintDeviceHelper.CreateCenterLine("此单据仅供对账参考使用",' ',32));
                    bufferString.Add(PrintDeviceHelper.CreateCenterLine("实际金额以后台核销为准",' ',32));
                }
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("自然日移动支付对账单生成失败：" + ex.Message);
            }
            // Runs when the query threw before any line was added or returned no rows. It prints
            // the same layout with fixed 0.00元 amounts, so a statement is still returned.
            if (bufferString.Count == 0) {
                bufferString.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart, ' ', 32));
                bufferString.Add(PrintDeviceHelper.CreateCenterLine("自然日移动支付对账单", ' ', 32));
                bufferString.Add("  ");
                bufferString.Add(PrintDeviceHelper.CreateSideLine("交易门店:", "[" + LocalConfig.Code_Shop + "]",' ',32));
                bufferString.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.Name_Shop,' ',32));
                bufferString.Add(PrintDeviceHelper.CreateSideLine("收银机号:", LocalConfig.Code_Machine,' ',32));
                bufferString.Add("起始时间:");
                bufferString.Add(PrintDeviceHelper.CreateRightLine(queryDate.ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
                bufferString.Add("截止时间:");
                bufferString.Add(PrintDeviceHelper.CreateRightLine(queryDate.AddDays(1).AddSeconds(-1).ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
                bufferString.Add("  ");
                bufferString.Add(PrintDeviceHelper.CreateSideLine("移动支付总额:", "0.00元",' ',32));
                bufferString.Add(PrintDeviceHelper.CreateSideLine("　　　支付宝:", "0.00元",' ',32));
                bufferString.Add(PrintDeviceHelper.CreateSideLine("　　　云闪付:", "0.00元",' ',32));
                bufferString.Add(PrintDeviceHelper.CreateSideLine("　　微信支付:", "0.00元",' ',32));
                bufferString.Add("  ");
                bufferString.Add("-".PadLeft(32, '-'));
                bufferString.Add("以下交易明细:");
                bufferString.Add(PrintDeviceHelper.CreateSideLine("　销售金额:", "0.00元",' ',32));
                bufferString.Add(PrintDeviceHelper.CreateSideLine("　退款金额:", "0.00元",' ',32));
                bufferString.Add("  ");
                bufferString.Add(PrintDeviceHelper.CreateCenterLine("此单据仅供对账参考使用",' ',32));
                bufferString.Add(PrintDeviceHelper.CreateCenterLine("实际金额以后台核销为准",' ',32));
            }

            return bufferString;
        }

        /// <summary>
        /// 打印稽核信息
        /// </summary>
        public static void PrintAuditResult(string endPersonCode,string endaccountCode) {
            // Prints the slip for a saved audit, given the auditor code and the account. Unlike
            // the bill builders, it sends the lines to the printer itself and returns nothing. Any
            // failure, including a non-numeric print setting, is only logged.
            try {
                List<string> buffer = new List<string>();
                buffer.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart + "稽查信息",' ',32));
                // Auditor codes map to an audit type. 8000 to 8002 mean a company audit. The 95xx,
                // 96xx and 97xx codes and the two-letter-prefixed 900x codes map to one of six
                // regions by their last digit or prefix. G9999, Q9999, F9999 and ZN9999 map to the
                // remote and instruction kinds, and any other code to a service-area audit.
                switch (endPersonCode){
                    case "8000":
                    case "8001":
                    case "8002":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "公司稽查", ' ', 32));
                        break;
                    case "9501":
                    case "9601":
                    case "9701":
                    case "zd9001":
                    case "zd9002":
                    case "zd9003":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙东]区域稽查", ' ', 32));
                        break;
                    case "9502":
                    case "9602":
                    case "9702":
                    case "zn9001":
                    case "zn9002":
                    case "zn9003":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙南]区域稽查", ' ', 32));
                        break;
                    case "9503":
                    case "9603":
                    case "9703":
                    case "zx9001":
                    case "zx9002":
                    case "zx9003":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙西]区域稽查", ' ', 32));
                        break;
                    case "9504":
                    case "9604":
                    case "9704":
                    case "zb9001":
                    case "zb9002":
                    case "zb9003":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙北]区域稽查", ' ', 32));
                        break;
                    case "9505":
                    case "9605":
                    case "9705":
                    case "zz9001":
                    case "zz9002":
                    case "zz9003":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙中]区域稽查", ' ', 32));
                        break;
                    case "9506":
                    case "9606":
                    case "9706":
                    case "yh9001":
                    case "yh9002":
                    case "yh9003":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[沿海]区域稽查", ' ', 32));
                        break;
                    case "G9999":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "公司远程稽查", ' ', 32));
                        break;
                    case "Q9999":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "区域远程稽核", ' ', 32));
                        break;
                    case "F9999":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "服务区远程稽查", ' ', 32));
                        break;
                    case "ZN9999":
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "指令稽核", ' ', 32));
                        break;
                    default:
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "服务区稽查", ' ', 32));
                        break;
                }
                buffer.Add(PrintDeviceHelper.CreateSideLine("收银机号:", LocalConfig.Code_Machine,' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("稽查门店:", "[" + LocalConfig.Code_Shop + "]",' ',32));
                buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName,' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("稽查人员", "[" + endPersonCode + "]",' ',32));
                // Remote and instruction codes get a fixed label on the name line; any other code
                // has its name looked up with QueryCashWorker.
                switch (endPersonCode){
                    case "F9999":
                        buffer.Add(PrintDeviceHelper.CreateRightLine("服务区远程稽查",' ',32));
                        break;
                    case "Q9999":
                        buffer.Add(PrintDeviceHelper.CreateRightLine("区域远程稽查",' ',32));
                        break;
                    case "G9999":
                        buffer.Add(PrintDeviceHelper.CreateRightLine("公司远程稽查",' ',32));
                        break;
                    case "ZN9999":
                        buffer.Add(PrintDeviceHelper.CreateRightLine("指令稽核",' ',32));
                        break;
                    default:
                        buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.QueryCashWorker(endPersonCode).SellWorkerName,' ',32));
                        break;
                }
                // Reads the saved account row; whether it exists decides between the 保存成功 and 保存失败
                // results below.
                DataTable dt = SyBaseHelper.QueryOdbc(@"SELECT STARTDATE,ENDDATE,ENDPERSON_CODE,CASHIER_CODE,
                        CASHIER_NAME,ISNULL(CASHPAY,0) AS CASHPAY,
                        ISNULL(CONTRIBUTION_AMOUNT,0) AS CONTRIBUTION_AMOUNT 
                    FROM T_ENDACCOUNT_NEW 
                    WHERE ENDACCOUNT_CODE ='" + EscapeSql(endaccountCode) + "' ").Tables[0];
                if (dt.Rows.Count > 0) {
                    buffer.Add(PrintDeviceHelper.CreateLeftLine("稽查时间:",' ',32));
                    // ENDDATE is printed with the value's own ToString, so its layout follows the
                    // current culture rather than the fixed yyyy/MM/dd pattern used in the bill.
                    buffer.Add(PrintDeviceHelper.CreateRightLine(dt.Rows[0]["ENDDATE"].ToString(),' ',32));
                    decimal.TryParse(dt.Rows[0]["CASHPAY"].ToString(), out decimal cashPay);
                    decimal.TryParse(dt.Rows[0]["CONTRIBUTION_AMOUNT"].ToString(), out decimal contributionAmount);

                    #region 指令稽核复核提示
                    // Only an instruction audit (ZN9999) with a nonzero difference gets the review
                    // instructions. The difference is contribution minus cash: 520 against 500
                    // gives +20, a surplus (长款), and the slip says records were filled in
                    // automatically; −20 is a shortfall (短款). Every other case prints the success
                    // line alone.
                    if (dt.Rows[0]["ENDPERSON_CODE"].ToString() == "ZN9999" && (contributionAmount - cashPay) != 0){
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查结果:", "[稽查信息保存成功]",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateSideLine("当班收银员:", "[" + dt.Rows[0]["CASHIER_CODE"].ToString() + "]",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateRightLine(dt.Rows[0]["CASHIER_NAME"].ToString(),' ',32));
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查金额:", contributionAmount.ToString("F2"),' ',32));
                        if ((contributionAmount - cashPay) > 0){
                            buffer.Add(PrintDeviceHelper.CreateLeftLine("本次稽核有长款；",' ',32));
                            buffer.Add(PrintDeviceHelper.CreateLeftLine("系统已为您自动补齐流水；",' ',32));
                        }
                        else{
                            buffer.Add(PrintDeviceHelper.CreateLeftLine("本次稽查有短款",' ',32));
                        }
                        buffer.Add(PrintDeviceHelper.CreateCenterLine("请等待管理员现场复核",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("管理员复核方式：",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("　　1.打开系统菜单",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("　　2.选择稽核选项",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("　　3.选择指令稽核复核",' ',32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("　　4.根据实际情况选择打印稽核报表",' ',32));
                    }
                    else{
                        buffer.Add(PrintDeviceHelper.CreateSideLine("稽查结果:", "[稽查信息保存成功]",' ',32));
                    }
                    #endregion
                }
                else {
                    buffer.Add(PrintDeviceHelper.CreateSideLine("稽查结果:", "[稽查信息保存失败]",' ',32));
                }

                // PrintNum_Ticket and PrintNum_PaperWalk are parsed with int.Parse on each call. A
                // non-numeric setting throws before printing, and the catch below logs it.
                PrintDeviceHelper.PrintList(buffer, int.Parse(LocalConfig.PrintNum_Ticket), int.Parse(LocalConfig.PrintNum_PaperWalk), false);
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("稽查信息打印失败：" + ex.Message);
            }

        }

        ///<summary> 打印结账稽查结果 </summary>
        public static bool PrintAudit(string EndAccountCode, bool isCheckContribution = false) {
            // Builds and prints the full audit report for one account and returns true only when
            // PrintList reports success. The query is limited to this service area, shop and
            // machine and to ENDACCOUNT_TYPE 5. A failing query returns false at once, without a
            // log entry.
            try {
                DataTable dt = new DataTable();

                #region 获取结账与稽核信息
                try {
                    dt = SyBaseHelper.QueryOdbc(@"SELECT ENDPERSON_CODE,STARTDATE,ENDDATE,ISNULL(TICKET_COUNT,0) AS TICKET_COUNT,
                            ISNULL(TOTAL_COUNT,0) AS TOTAL_COUNT,ISNULL(TOTAL_AMOUNT,0) AS TOTAL_AMOUNT,
                            ISNULL(TOTAL_OFFAMOUNT,0) AS TOTAL_OFFAMOUNT,ISNULL(CASHPAY,0) AS CASHPAY,
                            ISNULL(BANKPAY,0) AS BANKPAY,ISNULL(MEMBERPAY,0) AS MEMBERPAY,
                            ISNULL(COUPONPAY,0) AS COUPONPAY,ISNULL(MOBILEPAY,0) AS MOBILEPAY,
                            ISNULL(INTERNALPAY,0) AS INTERNALPAY,ISNULL(CONTRIBUTION_AMOUNT,0) AS CONTRIBUTION_AMOUNT,
                            PAYMENT_DETAILS,CASHIER_CODE,CASHIER_NAME 
                        FROM T_ENDACCOUNT_NEW WHERE SERVERPARTCODE = '" + EscapeSql(LocalConfig.Code_ServerPart) + "' AND " + @"
                            SHOPCODE = '" + EscapeSql(LocalConfig.Code_Shop) + "' AND MACHINECODE = '" + EscapeSql(LocalConfig.Code_Machine) + "' AND " + @"
                            ENDACCOUNT_TYPE = 5 AND ENDACCOUNT_CODE = '"+ EscapeSql(EndAccountCode) + "'").Tables[0];
                }
                catch (Exception) {
                    return false;
                }
                #endregion

                // With no matching row nothing is printed, and the method falls through to return
                // false.
                if (dt.Rows.Count > 0) {
                    List<string> buffer = new List<string>();
                    buffer.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart + "稽查报表",' ',32));
                    string endPerson = dt.Rows[0]["ENDPERSON_CODE"].ToString();
                    string beforeCashier = dt.Rows[0]["CASHIER_CODE"].ToString();
                    string beforeCashierName = dt.Rows[0]["CASHIER_NAME"].ToString();

                    // Uses the same code-to-type mapping as PrintAuditResult, except that ZN9999
                    // has no case here and falls to the default 服务区稽查 label.
                    switch (endPerson){
                        case "8000":
                        case "8001":
                        case "8002":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "公司稽查", ' ', 32));
                            break;
                        case "9501":
                        case "9601":
                        case "9701":
                        case "zd9001":
                        case "zd9002":
                        case "zd9003":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙东]区域稽查", ' ', 32));
                            break;
                        case "9502":
                        case "9602":
                        case "9702":
                        case "zn9001":
                        case "zn9002":
                        case "zn9003":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙南]区域稽查", ' ', 32));
                            break;
                        case "9503":
                        case "9603":
                        case "9703":
                        case "zx9001":
                        case "zx9002":
                        case "zx9003":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙西]区域稽查", ' ', 32));
                            break;
                        case "9504":
                        case "9604":
                        case "9704":
                        case "zb9001":
                        case "zb9002":
                        case "zb9003":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙北]区域稽查", ' ', 32));
                            break;
                        case "9505":
                        case "9605":
                        case "9705":
                        case "zz9001":
                        case "zz9002":
                        case "zz9003":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[浙中]区域稽查", ' ', 32));
                            break;
                        case "9506":
                        case "9606":
                        case "9706":
                        case "yh9001":
                        case "yh9002":
                        case "yh9003":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "[沿海]区域稽查", ' ', 32));
                            break;
                        case "G9999":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "公司远程稽查", ' ', 32));
                            break;
                        case "Q9999":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "区域远程稽核", ' ', 32));
                            break;
                        case "F9999":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "服务区远程稽查", ' ', 32));
                            break;
                        default:
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "服务区稽查", ' ', 32));
                            break;
                    }
                    buffer.Add(PrintDeviceHelper.CreateSideLine("收银机号:", LocalConfig.Code_Machine, ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("稽查门店:", "[" + LocalConfig.Code_Shop + "]", ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName, ' ', 32));

                    #region 打印稽查人员工号与名字
                    // For the four remote and instruction codes, the name line reads 指令稽核;
                    // otherwise the auditor's name comes from QueryCashWorker. Both branches then
                    // print the on-duty cashier code and name stored on the account row.
                    switch (endPerson){
                        case "G9999":
                        case "Q9999":
                        case "F9999":
                        case "ZN9999":
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查人员:", "[" + endPerson + "]", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateRightLine("指令稽核", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("当班收银员:", "[" + beforeCashier + "]", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateRightLine(beforeCashierName, ' ', 32));
                            break;
                        default:
                            buffer.Add(PrintDeviceHelper.CreateSideLine("稽查人员:", "[" + endPerson + "]", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.QueryCashWorker(endPerson).SellWorkerName, ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateSideLine("当班收银员:", "[" + beforeCashier + "]", ' ', 32));
                            buffer.Add(PrintDeviceHelper.CreateRightLine(beforeCashierName, ' ', 32));
                            break;
                    }
                    #endregion

                    #region 稽查信息打印
                    buffer.Add("稽查开始时间:");
                    // An unparsable date becomes DateTime.MinValue. These times print with
                    // DateTime.ToString(), so their format follows the current culture.
                    DateTime.TryParse(dt.Rows[0]["STARTDATE"].ToString(), out DateTime startTime);
                    buffer.Add(PrintDeviceHelper.CreateRightLine(startTime.ToString(), ' ', 32));
                    buffer.Add("稽查结束时间:");
                    DateTime.TryParse(dt.Rows[0]["ENDDATE"].ToString(), out DateTime endTime);
                    buffer.Add(PrintDeviceHelper.CreateRightLine(endTime.ToString(), ' ', 32));

                    #region 时长总计
                    // Duration() makes the span positive whatever the order of the two times. Only
                    // its Hours and Minutes components are printed, so a span of 1 day, 2 hours
                    // and 5 minutes shows as 2小时5分钟.
                    TimeSpan minutes = endTime.Subtract(startTime).Duration();
                    string workDate = minutes.Hours.ToString() + "小时" + minutes.Minutes.ToString() + "分钟";
                    buffer.Add(PrintDeviceHelper.CreateSideLine("工班总时长:", workDate, ' ', 32));
                    #endregion
                    buffer.Add(" ");
                    #endregion

                    #region 支付方式小记
                    decimal.TryParse(dt.Rows[0]["CASHPAY"].ToString(), out decimal cashPay);
                    decimal.TryParse(dt.Rows[0]["COUPONPAY"].ToString(), out decimal couponPay);
                    decimal.TryParse(dt.Rows[0]["BANKPAY"].ToString(), out decimal bankPay);
                    decimal.TryParse(dt.Rows[0]["MOBILEPAY"].ToString(), out decimal mobilePay);
                    decimal.TryParse(dt.Rows[0]["MEMBERPAY"].ToString(), out decimal memberPay);
                    decimal.TryParse(dt.Rows[0]["INTERNALPAY"].ToString(), out decimal internalPay);
                    decimal.TryParse(dt.Rows[0]["TICKET_COUNT"].ToString(), out decimal ticket_count);
                    decimal.TryParse(dt.Rows[0]["TOTAL_OFFAMOUNT"].ToString(), out decimal total_offamount);
                    decimal.TryParse(dt.Rows[0]["TOTAL_AMOUNT"].ToString(), out decimal total_amount);
                    decimal.TryParse(dt.Rows[0]["TOTAL_COUNT"].ToString(), out decimal total_count);
                    decimal.TryParse(dt.Rows[0]["CONTRIBUTION_AMOUNT"].ToString(), out decimal contributionAmount);
                    buffer.Add(PrintDeviceHelper.CreateSideLine("现金交易合计:", cashPay.ToString("F2") + "元", ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("　　稽查金额:", contributionAmount.ToString("F2") + "元", ' ', 32));
                    // offAddCash = contribution − cash picks the label. 1050 − 1000 = 50 prints
                    // 【稽查长款:】 50.00元, 980 − 1000 = −20 prints 【稽查短款:】 -20.00元, and 0 prints
                    // 【稽查差额:】 0.00元.
                    decimal offAddCash = contributionAmount - cashPay;
                    if (offAddCash > 0) {
                        buffer.Add(PrintDeviceHelper.CreateSideLine("【稽查长款:】", offAddCash.ToString("F2") + "元", ' ', 32));
                    }
                    else if (offAddCash < 0) {
                        buffer.Add(PrintDeviceHelper.CreateSideLine("【稽查短款:】", offAddCash.ToString("F2") + "元", ' ', 32));
                    }
                    else {
                        buffer.Add(PrintDeviceHelper.CreateSideLine("【稽查差额:】", offAddCash.ToString("F2") + "元", ' ', 32));
                    }
                    // When the caller requests a contribution check and any difference exists, a
                    // review notice is printed. Without that request, a surplus instead gets the
                    // automatic-fill note a few lines further down.
                    if (isCheckContribution && offAddCash != 0) {
                        buffer.Add(PrintDeviceHelper.CreateCenterLine("本次稽核有长短款", ' ', 32));
                        buffer.Add(PrintDeviceHelper.CreateCenterLine("请等待管理员现场复核", ' ', 32));
                    }
                    #endregion

                    #region 结账人员
                    // Lists the closed shifts (EndDate set) of the account held in
                    // LocalConfig.Code_EndAccount, rather than the EndAccountCode parameter, in
                    // Woker_Number order.
                    string sql = @"Select StartDate,EndDate,
                                SellWorker_Code,IsNull(CashPay,0) As CashPay,
                                IsNull(Contribution_Amount,0) As Contribution_Amount
                            From T_PersonSell_New 
                            Where EndAccount_Code = '" + EscapeSql(LocalConfig.Code_EndAccount) + @"' And 
                                EndDate Is Not Null
                            Order By Woker_Number";
                    DataTable dtjk = SyBaseHelper.QueryOdbc(sql).Tables[0];
                    // Without a contribution check, a surplus adds a note that records were filled
                    // in and can be adjusted on the management platform. Its amount goes through
                    // string.Format with no fixed number of decimals.
                    if (!isCheckContribution && offAddCash > 0) {
                        buffer.Add("-".PadLeft(32, '-'));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine(string.Format("本次稽核长款{0}；", offAddCash), ' ', 32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("系统已为您自动补齐流水；", ' ', 32));
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("如无差异，可在综管平台对补录数据进行调整冲正。", ' ', 32));
                    }
                    buffer.Add("-".PadLeft(32, '-'));
                    buffer.Add("收银人员明细:");
                    buffer.Add("-".PadLeft(32, '-'));
                    // ljcash and ljct start at the audit totals and lose each closed shift's cash
                    // and contribution, leaving the share of the open shift. For example, audit
                    // cash of 1000 with closed shifts of 400 and 350 leaves 250 for the current
                    // cashier.
                    decimal ljcash = cashPay;
                    decimal ljct = contributionAmount;
                    for (int i = 0; i < dtjk.Rows.Count; i++) {
                        string offcashier = dtjk.Rows[i]["SELLWORKER_CODE"].ToString();
                        string offcashiername = LocalConfig.QueryCashWorker(offcashier).SellWorkerName;
                        // The casts need CASHPAY and CONTRIBUTION_AMOUNT to be decimal columns,
                        // and IsNull in the query keeps them from being DBNull. STARTDATE and
                        // ENDDATE are cast to DateTime, and the EndDate Is Not Null filter keeps
                        // the end date present.
                        decimal decash = (decimal)dtjk.Rows[i]["CASHPAY"];
                        ljcash -= decash;
                        decimal dect = (decimal)dtjk.Rows[i]["CONTRIBUTION_AMOUNT"];
                        ljct -= dect;
                        buffer.Add(PrintDeviceHelper.CreateSideLine("收银员:", "[" + offcashier + "]", ' ', 32));
                        buffer.Add(PrintDeviceHelper.CreateRightLine(offcashiername, ' ', 32));
                        buffer.Add("工班开始时间:");
                        buffer.Add(PrintDeviceHelper.CreateRightLine(((DateTime)dtjk.Rows[i]["STARTDATE"]).ToString(), ' ', 32));
                        buffer.Add("工班结束时间:");
                        buffer.Add(PrintDeviceHelper.CreateRightLine(((DateTime)dtjk.Rows[i]["ENDDATE"]).ToString(), ' ', 32));
                        buffer.Add(PrintDeviceHelper.CreateSideLine("现金交易合计:", decash.ToString("F2") + "元", ' ', 32));
                        buffer.Add(PrintDeviceHelper.CreateSideLine("　　缴款金额:", dect.ToString("F2") + "元", ' ', 32));
                        // Each shift's difference is contribution minus cash, the same sign rule
                        // as the audit total.
                        buffer.Add(PrintDeviceHelper.CreateSideLine("【交班差额】:", (dect - decash).ToString("F2") + "元", ' ', 32));
                        buffer.Add("-".PadLeft(32, '-'));

                    }
                    #endregion

                    #region 结账人员
                    // Fetches the open shift (EndDate null) of the current account. Only row 0 is
                    // read, so an open shift must exist; otherwise the Rows[0] access throws, and
                    // the outer catch logs it and returns false.
                    sql = "SELECT STARTDATE,SELLWORKER_CODE FROM T_PERSONSELL_NEW " +
                        "WHERE ENDACCOUNT_CODE = '" + EscapeSql(LocalConfig.Code_EndAccount) + "' AND ENDDATE IS NULL";
                    dtjk = SyBaseHelper.QueryOdbc(sql).Tables[0];

                    // The open shift is shown under the on-duty cashier from the account row, from
                    // its own start time to the audit end, with the remainders computed above. Its
                    // difference is ljct − ljcash.
                    buffer.Add(PrintDeviceHelper.CreateSideLine("收银员:", "[" + beforeCashier + "]", ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateRightLine(beforeCashierName, ' ', 32));
                    buffer.Add("工班开始时间:");
                    buffer.Add(PrintDeviceHelper.CreateRightLine(((DateTime)dtjk.Rows[0]["STARTDATE"]).ToString(), ' ', 32));
                    buffer.Add("稽查结束时间:");
                    buffer.Add(PrintDeviceHelper.CreateRightLine(endTime.ToString(), ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("现金交易合计:", ljcash.ToString("F2") + "元",' ',32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("　　稽查金额:", ljct.ToString("F2") + "元", ' ', 32));
                    buffer.Add(PrintDeviceHelper.CreateSideLine("【稽查差额】:", (ljct - ljcash).ToString("F2") + "元", ' ', 32));
                    #endregion
                    // Passes 1 where the other reports pass LocalConfig.PrintNum_Ticket, and the
                    // method returns true only if PrintList returns true.
                    if (PrintDeviceHelper.PrintList(buffer, 1, int.Parse(LocalConfig.PrintNum_PaperWalk), false)){
                        return true;
                    }
                }
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("稽核单打印失败：" + ex.Message);
            }
            return false;
        }

        /// <summary>
        ///  打印单品销售明细
        /// </summary>
        public static void PrintProduct(string endaccount_code, string startdate, string enddate, string productType = "") {
            // Prints per-item sales for one account, optionally limited to one Commodity_Type; an
            // empty productType adds no filter. startdate and enddate appear only on the header
            // and do not restrict the query.
            try {
                // The query also groups by Woker_Number, so an item sold under two Woker_Number
                // values prints as two entries.
                DataTable dt = SyBaseHelper.QueryOdbc(@"Select Woker_Number,Commodity_Name,Commodity_Code,
                        Sum(Total_Count) As TotalCount,Sum(Total_Amount) As TotalSellAmount 
                    From T_CommoditySale_New Where Endaccount_Code = '" + EscapeSql(endaccount_code) + @"' 
                        " + (productType == "" ? "" : " And Commodity_Type = '" + EscapeSql(productType) + "' ") + @" 
                    Group By Commodity_Name,Commodity_Code,Woker_Number").Tables[0];
                List<string> buffer = new List<string>();
                buffer.Add(PrintDeviceHelper.CreateCenterLine("单品销售明细",' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("服务区名:", LocalConfig.Name_ServerPart,' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("门店名称:", LocalConfig.ShopInfo.ShopName,' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("开始时间:", startdate,' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("结束时间:", enddate, ' ', 32));
                buffer.Add("-".PadLeft(32, '-'));
                buffer.Add(PrintDeviceHelper.CreateSideLine("商品名称", "数量/销售金额",' ',32));
                decimal cprice = 0;
                decimal tcount = 0;
                for (int i = 0; i < dt.Rows.Count; i++) {
                    // Code 00000000, which PrintEndaccount sums as supplementary entries, is
                    // marked with *** around its name.
                    if (dt.Rows[i]["Commodity_Code"].ToString() == "00000000") {
                        buffer.Add(PrintDeviceHelper.CreateLeftLine("***" + dt.Rows[i]["COMMODITY_NAME"].ToString() + "***",' ',32));
                    }
                    else {
                        buffer.Add(PrintDeviceHelper.CreateLeftLine(dt.Rows[i]["COMMODITY_NAME"].ToString(),' ', 32));
                    }
                    // The count/amount line is wrapped between SetPrintCharacter(2) and
                    // SetPrintCharacter(0) inside one string, so the setting chosen by 2 covers
                    // this line and 0 is chosen again at its end.
                    buffer.Add(PrintDeviceHelper.SetPrintCharacter(2) + PrintDeviceHelper.CreateRightLine(
                        decimal.Parse(dt.Rows[i]["TOTALCOUNT"].ToString()).ToString("F2") + "/" +
                        decimal.Parse(dt.Rows[i]["TOTALSELLAMOUNT"].ToString()).ToString("F2"), ' ', 32) + PrintDeviceHelper.SetPrintCharacter(0));
                    // These sums feed the footer. An item with count 3.00 and amount 45.00 plus
                    // one with 2.00 and 10.00 gives 合计数量 5.00 and 合计金额 55.00.
                    if (dt.Rows[i]["TOTALSELLAMOUNT"].ToString() != "") {
                        cprice = cprice + decimal.Parse(dt.Rows[i]["TOTALSELLAMOUNT"].ToString());
                    }
                    if (dt.Rows[i]["TOTALCOUNT"].ToString() != "") {
                        tcount = tcount + decimal.Parse(dt.Rows[i]["TOTALCOUNT"].ToString());
                    }
                }
                buffer.Add(" ");
                buffer.Add(PrintDeviceHelper.CreateSideLine("合计数量:", tcount.ToString("F2"),' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("合计金额:", cprice.ToString("F2") + "元",' ',32));
                // The report is printed here, and a failed query or a non-numeric print setting is
                // only logged.
                PrintDeviceHelper.PrintList(buffer, int.Parse(LocalConfig.PrintNum_Ticket), int.Parse(LocalConfig.PrintNum_PaperWalk), false);
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("单品报表打印失败：" + ex.Message);
            }
        }

        ///<summary> 类别报表打印 </summary>
        public static void PrintTypeReport(DataTable dt, string code) {
            // Prints a category sales report from rows the caller has already aggregated in dt,
            // which must contain the columns commodity_type, tickte_count, total_count,
            // total_amount and total_offamount. This method queries only the account row, to print
            // its start and end dates.
            try {
                DataTable tb = new DataTable();
                string sql = "";
                List<string> buffer = new List<string>();
                buffer.Add(PrintDeviceHelper.CreateCenterLine("类别销售报表",' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("门店编号:", "[" + LocalConfig.Code_Shop + "]",' ',32));
                buffer.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName,' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("收银机号:", "[" + LocalConfig.Code_Machine + "]",' ',32));
                sql = "select * from t_endaccount_new where endaccount_code='" + EscapeSql(code) + "'";
                tb = SyBaseHelper.QueryOdbc(sql).Tables[0];
                // Rows[0] requires the account to exist; if it does not, the exception is logged
                // and nothing prints.
                buffer.Add(PrintDeviceHelper.CreateSideLine("账期开始时间:", tb.Rows[0]["startdate"].ToString(),' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("账期结束时间:",  tb.Rows[0]["enddate"].ToString(),' ',32));
                buffer.Add("-".PadLeft(32,'-'));
                buffer.Add(PrintDeviceHelper.CreateSideLine("类别名称", "数量/销售金额/优惠金额", ' ', 32));
                decimal totalyh = 0;
                for (int i = 0; i < dt.Rows.Count; i++) {
                    decimal.TryParse(dt.Rows[i]["tickte_count"].ToString(), out decimal m_tickte_count);
                    decimal.TryParse(dt.Rows[i]["total_count"].ToString(), out decimal m_total_count);
                    decimal.TryParse(dt.Rows[i]["total_amount"].ToString(), out decimal m_total_amount);
                    decimal.TryParse(dt.Rows[i]["total_offamount"].ToString(), out decimal m_total_offamount);
                    // Only positive discounts enter totalyh. Discounts of 5, −2 and 3 give 8.00,
                    // while each category line still shows its own value, negative ones included.
                    if (m_total_offamount > 0) {
                        totalyh = totalyh + m_total_offamount;
                    }
                    string jjg = m_total_count.ToString("f2") + "/" + m_total_amount.ToString("f2") + "/" + m_total_offamount.ToString("f2");
                    buffer.Add(dt.Rows[i]["commodity_type"].ToString());
                    buffer.Add(PrintDeviceHelper.CreateRightLine(jjg, ' ', 32));

                }
                // DataTable.Compute sums each column over all rows of dt. If the result's text
                // cannot be parsed, TryParse leaves 0 for that total.
                decimal.TryParse(dt.Compute("Sum(tickte_count)", "").ToString(), out decimal count_dj);
                decimal.TryParse(dt.Compute("Sum(total_count)", "").ToString(), out decimal count_sl);
                decimal.TryParse(dt.Compute("Sum(total_amount)", "").ToString(), out decimal count_amount);
                buffer.Add("-".PadLeft(32, '-'));
                buffer.Add(PrintDeviceHelper.CreateSideLine("单据合计:", count_dj.ToString("f2"),' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("数量合计:", count_sl.ToString("f2"),' ',32));
                buffer.Add(PrintDeviceHelper.CreateSideLine("金额合计:", count_amount.ToString("f2"),' ',32));
                // Unlike the three Compute totals, the discount total counts only positive values.
                buffer.Add(PrintDeviceHelper.CreateSideLine("优惠合计:", totalyh.ToString("f2"),' ',32));
                PrintDeviceHelper.PrintList(buffer, int.Parse(LocalConfig.PrintNum_Ticket), int.Parse(LocalConfig.PrintNum_PaperWalk), false);
            }
            catch (Exception ex) {
                LoggerHelper.WriteLogger("类别报表打印失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 打印销售清单
        /// </summary>
        public static bool PrintTicke(string sellMasterCode, int invoiceProductName = 1, bool rePrint = false, DataRow onlineOrderRow = null, bool isOnlineOrder = false) {
            // Prints a sales ticket for sellMasterCode. It returns false when any exception occurs
            // and true otherwise, without inspecting the printer call's result. It reads the
            // master row with any matching mobile payment, adds online-order details when
            // isOnlineOrder is set, then lists the items, tenders and footer. It forwards the
            // lines to an NVR when one is configured, and on a first print it may add an e-invoice
            // QR code.
            try {
                // SellMaster_Date is stored as yyyyMMddHHmmss text. The query rebuilds it as
                // yyyyMMdd HH:mm:ss and converts it to DateTime so it can be cast later. The left
                // join keeps the sale when no T_YsMobilePay row exists, and IsNull sets
                // MobilePay_Amount to 0.
                string sql = @"Select Convert(DateTime,Left(A.SellMaster_Date, 8) + 
                        ' ' + SubString(A.SellMaster_Date, 9, 2) + ':' + SubString(A.SellMaster_Date, 11, 2) + 
                        ':' + SubString(A.SellMaster_Date, 13, 2)) As SellMaster_Date,A.SellMaster_Code,
                        A.Ticket_Code,A.Merchant_Order,A.SellMaster_Count,A.SellMaster_OffPrice,A.SellMaster_Amount,A.Cash_Amount,
                        A.Internal_Amount,A.Pay_Amount,A.Payment_Type,A.Coupon_Type,B.MobilePay_Operators,
                        B.MobilePay_PaymentType,IsNull(B.MobilePay_Amount,0) As MobilePay_Amount 
                    From T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code 
                    Where A.SellMaster_Code = '" + EscapeSql(sellMasterCode) + "'";
                // dt.Rows[0] is read below without a row check, so an unknown code throws and the
                // method returns false.
                DataTable dt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                List<string> list_PrintData = new List<string>();
                string sellerName;
                string line = "-".PadLeft(32, '-');
                // isBankOrMember is passed as the last argument of PrintList. It is set for bank
                // card, the default cash tender, internal consumption, bus coupons and group
                // meals. It stays false for the three mobile types, member payment and e-coupons.
                bool isBankOrMember = false;
                list_PrintData.Add(PrintDeviceHelper.SetPrintFontSize(0,false) + PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart,' ', 32));
                list_PrintData.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.ShopInfo.ShopName,' ',32));
                list_PrintData.Add(line);

                #region 因外卖预约定单打印
                if (isOnlineOrder){
                    // onlineOrderRow must be supplied whenever isOnlineOrder is true. TAKE_TYPE
                    // 2000 shows 预约 and any other value 堂食; PACK_TYPE 2000 shows 打包.
                    list_PrintData.Add(PrintDeviceHelper.CreateSideLine("餐桌号:", onlineOrderRow["TABLE_NUMBER"].ToString() + "[" + (onlineOrderRow["TAKE_TYPE"].ToString() == "2000" ? "预约" : "堂食") + "]",' ',32));
                    list_PrintData.Add(PrintDeviceHelper.CreateSideLine("联系人:", onlineOrderRow["ORDER_PERSON"].ToString(),' ',32));
                    list_PrintData.Add(PrintDeviceHelper.CreateRightLine(onlineOrderRow["ORDER_PERSONTEL"].ToString(),' ',32));
                    // An unparsable or past reservation date prints 现在取餐, because TryParse leaves
                    // DateTime.MinValue, which is never later than now.
                    DateTime.TryParse(onlineOrderRow["RESERVATION_DATE"].ToString(), out DateTime orderDate);
                    list_PrintData.Add(PrintDeviceHelper.CreateSideLine("取餐时间:", orderDate <= DateTime.Now ? "现在取餐" : orderDate.ToString(),' ',32));
                    list_PrintData.Add(PrintDeviceHelper.CreateSideLine("取餐方式", onlineOrderRow["PACK_TYPE"].ToString() == "2000" ? "打包" : "堂食",' ',32));
                    // CHANNEL_TYPE 1 or 2 prints the online-paid note, 3 prints the member-balance
                    // note, and any other value adds nothing. decimal.Parse throws if the column
                    // is empty.
                    switch (decimal.Parse(onlineOrderRow["CHANNEL_TYPE"].ToString())) {
                        case 1:
                        case 2:
                            list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("订单已在线支付",' ',32));
                            break;
                        case 3:
                            list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("订单已使用会员余额支付",' ',32));
                            break;
                    }
                }
                #endregion

                #region 打印头部
                string ticketCode = dt.Rows[0]["Ticket_Code"].ToString();
                list_PrintData.Add(PrintDeviceHelper.CreateSideLine("小票号：", ticketCode,' ',32));
                list_PrintData.Add(PrintDeviceHelper.CreateSideLine("收银机：", LocalConfig.Code_Machine,' ',32));
                // Practice mode replaces the cashier with the fixed [0000]练习模式 label.
                sellerName = "[" + LocalConfig.Code_SellWorker + "]" + LocalConfig.Name_SellWorker;
                if (LocalConfig.IsPracticeMode) {
                    sellerName = "[0000]练习模式";
                }
                list_PrintData.Add(PrintDeviceHelper.CreateSideLine("收银员：", sellerName,' ',32));
                list_PrintData.Add(PrintDeviceHelper.CreateSideLine("销售时间：", dt.Rows[0]["SellMaster_Date"].ToString(),' ',32));
                list_PrintData.Add(PrintDeviceHelper.CreateSideLine("商品名称", "数量/售价/金额",' ',32));
                list_PrintData.Add(line);
                #endregion

                #region 商品明细
                sql = @"Select A.Commodity_Code,A.Commodity_Barcode,A.Commodity_Name,
                        A.SellDetails_Count,A.SellDetails_Price,A.SellDetails_OffPrice,A.SellDetails_Amount
                    From T_YsSellDetails A,T_YsSellMaster B 
                    Where A.SellMaster_Code = B.SellMaster_Code And B.SellMaster_Code = '" + EscapeSql(sellMasterCode) + @"' 
                    Order By A.LineNum";
                DataTable detailDt = SyBaseHelper.QueryOdbc(sql).Tables[0];

                #region 合并小票
                // With IsOverlayTicket set, lines sharing code, name and unit price are merged and
                // sorted by code. Two lines of 2 × 3.00 and 1 × 3.00 print once as 3.00/3.00/9.00.
                // Field<string> and Field<decimal> need those column types, and Field<decimal>
                // throws on a null price, count or amount.
                if (LocalConfig.IsOverlayTicket) {
                    var detailDtToList = detailDt.AsEnumerable().GroupBy(t => new { t1 = t.Field<string>("Commodity_Code"), t2 = t.Field<string>("Commodity_Name"), t3 = t.Field<decimal>("SellDetails_Price") }).Select(m => new { code = m.Key.t1, goodsname = m.Key.t2, retailprice = m.Key.t3, count = m.Sum(n => n.Field<decimal>("SellDetails_Count")), price = m.Sum(n => n.Field<decimal>("SellDetails_Amount")) });
                    // ToList runs the grouping once for the count check, and OrderBy runs it again
                    // for printing. An empty detail table prints no item lines.
                    if (detailDtToList.ToList().Count > 0) {
                        detailDtToList.OrderBy(p => p.code).ToList().ForEach(q => {
                            list_PrintData.Add(q.goodsname);
                            string wzyh = q.count.ToString("F2") + "/" + q.retailprice.ToString("F2") + "/" + q.price.ToString("F2");
                            list_PrintData.Add(PrintDeviceHelper.CreateRightLine(wzyh,' ',32));
                        });
                    }
                }
                else {
                    #region 未合并小票
                    // Without merging, each detail line prints in LineNum order; the direct casts
                    // need decimal columns without nulls.
                    for (int j = 0; j < detailDt.Rows.Count; j++) {
                        list_PrintData.Add(detailDt.Rows[j]["Commodity_Name"].ToString());
                        decimal count = (decimal)detailDt.Rows[j]["SellDetails_Count"];
                        decimal price = (decimal)detailDt.Rows[j]["SellDetails_Price"];
                        decimal amount = (decimal)detailDt.Rows[j]["SellDetails_Amount"];
                        list_PrintData.Add(PrintDeviceHelper.CreateRightLine(count.ToString("F2") + "/" + price.ToString("F2") + "/" + amount.ToString("F2"),' ',32));
                    }
                    #endregion
                }
                #endregion

                #endregion
                #region 尾部合计
                // The direct decimal casts need non-null master values; a null raises
                // InvalidCastException and the method returns false.
                decimal count_ticket = (decimal)dt.Rows[0]["SellMaster_Count"];
                decimal sellMasterAmount = (decimal)dt.Rows[0]["SellMaster_Amount"];
                decimal payAmount = (decimal)dt.Rows[0]["Pay_Amount"];
                decimal offAmount = (decimal)dt.Rows[0]["SellMaster_OffPrice"];
                int payType = int.Parse(dt.Rows[0]["Payment_Type"].ToString());
                decimal cash = (decimal)dt.Rows[0]["Cash_Amount"];
                string mobilePayType = dt.Rows[0]["MobilePay_PaymentType"].ToString();
                decimal mobilePayAmount = (decimal)dt.Rows[0]["MobilePay_Amount"];
                decimal change = 0;
                list_PrintData.Add(line);
                // 应收 and 优惠 share one printed row as two 16-wide halves, and so do 实付 and 找零
                // further down.
                string printRow = PrintDeviceHelper.CreateLeftLine("应收：" + sellMasterAmount.ToString("F2"),' ',16);
                printRow += PrintDeviceHelper.CreateLeftLine("优惠：" + offAmount.ToString("F2"),' ',16);
                list_PrintData.Add(printRow);
                // Payment_Type picks the label printed with Cash_Amount. MobilePayType and
                // PaymentnType values are matched against the same integer, and C# rejects
                // duplicate constant case labels, so those enum values are known to differ.
                switch (payType){
                    case (int)MobilePayType.WeChat:
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("微信支付：" + cash.ToString("F2"),' ',32));
                        break;
                    case (int)MobilePayType.Alipay:
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("支付宝：" + cash.ToString("F2"),' ',32));
                        break;
                    case (int)MobilePayType.Unionpay:
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("云闪付：" + cash.ToString("F2"),' ',32));
                        break;
                    case (int)PaymentnType.BankCard:
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("银行卡：" + cash.ToString("F2"),' ',32));
                        isBankOrMember = true;
                        break;
                    case (int)PaymentnType.Member:
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("会员支付：" + cash.ToString("F2"),' ',32));
                        break;
                    // Any other type prints as cash plus the mobile part, if any, named by an
                    // exact match on MobilePay_PaymentType. Only this branch computes change:
                    // Pay_Amount 100.00, Cash_Amount 80.00 and MobilePay_Amount 0 give 找零 20.00.
                    // The other branches print 0.00.
                    default:
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("现金：" + cash.ToString("F2"),' ',32));
                        isBankOrMember = true;
                        if (mobilePayType == "WECHAT") {
                            list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("微信支付：" + mobilePayAmount.ToString("F2"),' ',32));
                        }
                        else if (mobilePayType == "ALIPAY") {
                            list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("支付宝：" + mobilePayAmount.ToString("F2"),' ',32));
                        }
                        else if (mobilePayType == "UNIONPAY") {
                            list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("云闪付：" + mobilePayAmount.ToString("F2"),' ',32));
                        }
                        change = ((payAmount - cash) - mobilePayAmount);
                        break;
                }
                // A positive Internal_Amount adds one line named by Coupon_Type, and a type
                // matching none of the four cases adds nothing. The local int called CouponType
                // hides the enum of the same name, so the enum is reached by its full name.
                decimal offAmountInternal = (decimal)dt.Rows[0]["Internal_Amount"];
                if (offAmountInternal > 0) {
                    int CouponType = int.Parse(dt.Rows[0]["Coupon_Type"].ToString());
                    if (CouponType == (int)TouchCashier.WorkUtils.Other.Enumeration.CouponType.InternalConsumption) {
                        // Makes the same owner-unit choice as PrintEndaccount, without the leading
                        // spaces.
                        Enum.TryParse(LocalConfig.OwnerUnit_ID, out OwnerUnitName ownerUnitNmae);
                        string ownerUnit1 = ownerUnitNmae == OwnerUnitName.garvevex ? "货车驿佳：" : "企业会员：";
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine((LocalConfig.IsEnterpriseVip ? ownerUnit1 : "内部消费：") + offAmountInternal.ToString("F2"),' ',32));
                        isBankOrMember = true;
                    }
                    else if (CouponType == (int)TouchCashier.WorkUtils.Other.Enumeration.CouponType.EleCoupon) {
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("电子优惠券：" + offAmountInternal.ToString("F2"),' ',32));
                    }
                    else if (CouponType == (int)TouchCashier.WorkUtils.Other.Enumeration.CouponType.BusCoupon) {
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("大巴券：" + offAmountInternal.ToString("F2"),' ',32));
                        isBankOrMember = true;
                    }
                    else if (CouponType == (int)TouchCashier.WorkUtils.Other.Enumeration.CouponType.GroupMeal) {
                        list_PrintData.Add(PrintDeviceHelper.CreateLeftLine("团购餐：" + offAmountInternal.ToString("F2"), ' ', 32));
                        isBankOrMember = true;
                    }
                }
                string printRow2 = PrintDeviceHelper.CreateLeftLine("实付：" + payAmount.ToString("F2"),' ',16);
                printRow2 += PrintDeviceHelper.CreateLeftLine("找零：" + change.ToString("F2"),' ',16);
                list_PrintData.Add(printRow2);
                #endregion 

                #region 备注
                // Each <br/> in SALEBILL_DESC is replaced by a newline, so a multi-line remark
                // stays in one list entry.
                if (isOnlineOrder) {
                    list_PrintData.Add(line);
                    list_PrintData.Add("备注：");
                    list_PrintData.Add("　　" + onlineOrderRow["SALEBILL_DESC"].ToString().Replace("<br/>","\n"));
                    list_PrintData.Add("　　");
                }
                #endregion 备注

                #region 打印NVR
                // The lines are sent before the footer is added, so the NVR gets the ticket body
                // without the reprint or thank-you lines. NVR_Port is parsed with int.Parse, and a
                // non-numeric value ends the method with false.
                if (!string.IsNullOrWhiteSpace(LocalConfig.NVR_IP)) {
                    int port = int.Parse(LocalConfig.NVR_Port);
                    DHNVRDeviceHelper.SendSocket(LocalConfig.NVR_IP, port, 120, list_PrintData);
                }
                #endregion

                #region 打印尾部
                // A reprint carries the 重打印 banner, prints with the configured settings and never
                // adds the invoice QR code.
                if (rePrint) {
                    list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("重打印!重打印!重打印!",' ',32));
                    if (isOnlineOrder) {
                        list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("网络订单",' ',32));
                    }
                    if (LocalConfig.IsPracticeMode) {
                        list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("练习模式，仅供参考",' ',32));
                    }
                    PrintDeviceHelper.PrintList(list_PrintData, int.Parse(LocalConfig.PrintNum_Ticket), int.Parse(LocalConfig.PrintNum_PaperWalk), false);
                }
                else {
                    // These three ServerPart codes add a seven-day return line to first prints.
                    switch (LocalConfig.Code_ServerPart){
                        case "348888":
                        case "899999":
                        case "340310":
                            list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("七日无理由退换货",' ',32));
                            break;
                    }
                    list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("请妥善保存您的小票,谢谢光临!",' ',32));
                    if (isOnlineOrder) {
                        list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("网络订单",' ',32));
                    }
                    if (LocalConfig.IsPracticeMode) {
                        list_PrintData.Add(PrintDeviceHelper.CreateCenterLine("练习模式，仅供参考", ' ', 32));
                    }
                    #region 打印二维码
                    // The QR path needs a positive receivable, both invoice and ticket printing
                    // enabled, a sale code and a stored InvoiceAuthorization; otherwise the ticket
                    // prints normally in the else branch.
                    if (sellMasterAmount > 0 && LocalConfig.IsInvoicePrint && LocalConfig.IsPrintTicket && !string.IsNullOrWhiteSpace(sellMasterCode) && !string.IsNullOrWhiteSpace(LocalConfig.InvoiceAuthorization)) {
                        // The QR image is 400 × 400 pixels, with UTF-8 text and ECI disabled. The
                        // writer uses these settings for both operators.
                        QrCodeEncodingOptions qrCodeEncodingOptions = new QrCodeEncodingOptions {
                            DisableECI = true,
                            CharacterSet = "UTF-8",
                            Width = 400,
                            Height = 400
                        };
                        ZXing.BarcodeWriter barcodeWriter = new ZXing.BarcodeWriter();
                        barcodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;
                        barcodeWriter.Options = qrCodeEncodingOptions;
                        // The authorization is decrypted and split on '|'. It must have four parts
                        // whose first two equal this service area and shop codes, and
                        // InvoiceOperators must parse; any mismatch falls to the plain print.
                        string[] strArray = System.RealEstate_Extend.ToDecrypt(LocalConfig.InvoiceAuthorization).Split('|');
                        List<string> list_string = new List<string>();
                        if (strArray.Length == 4 && strArray[0] == LocalConfig.Code_ServerPart && strArray[1] == LocalConfig.Code_Shop && Enum.TryParse(LocalConfig.InvoiceOperators, out InvoiceOperators invoiceOperators)) {
                            #region 打印销货小票
                            // The ticket prints first, with 1 in place of the paper walk setting.
                            // The invoice notice and the QR image follow as separate print jobs,
                            // with 300 ms pauses between them.
                            PrintDeviceHelper.PrintList(list_PrintData, int.Parse(LocalConfig.PrintNum_Ticket),1,isBankOrMember);
                            #endregion
                            DateTime sellMasterDate = (DateTime)dt.Rows[0]["SellMaster_Date"];
                            // expiretime is the sale time plus 30 days, converted to UTC, minus
                            // the Unix epoch in ticks. Passing those ticks through TimeSpan gives
                            // milliseconds since the epoch; for example, 10,000,000 ticks become
                            // 1000.
                            long expiretime = sellMasterDate.AddDays(30).ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0).Ticks;
                            long ticks = (long)new TimeSpan(expiretime).TotalMilliseconds;
                            // ss stays empty if invoiceOperators is neither handled value. In that
                            // case no invoice block prints and nothing is logged, though the
                            // ticket has already printed.
                            string ss = "";
                            switch (invoiceOperators){
                                case InvoiceOperators.nnfp:
                                    list_string.Add("　");
                                    list_string.Add("　");
                                    list_string.Add(line);
                                    list_string.Add(PrintDeviceHelper.CreateCenterLine("电子发票",' ',32));
                                    list_string.Add("您可以选择使用支付宝或微信");
                                    list_string.Add("扫描以下二维码");
                                    list_string.Add("二维码有效期为一个月");
                                    list_string.Add("如您需要当日的电子发票");
                                    list_string.Add("请务必在消费当日申请。");
                                    list_string.Add("收银小票是您获取电子发票的唯一凭证，请妥善保管。");
                                    list_string.Add(PrintDeviceHelper.CreateSideLine("本次开票金额：", sellMasterAmount.ToString("F2"), ' ', 32));
                                    list_string.Add(line);
                                    System.Threading.Thread.Sleep(300);
                                    PrintDeviceHelper.PrintList(list_string, 1, 1, false);
                                    // For nnfp, the content carries strArray[3], expiretime and an
                                    // order number made of the sale code, '-' and the amount in
                                    // cents. An amount of 12.50 becomes 1250, so the order number
                                    // reads <code>-1250.
                                    ss = string.Format("https://nnfp.jss.com.cn/invoice/scan/k.action?jskpCode={0}&orderno={1}&expiretime={2}", strArray[3], (sellMasterCode + "-" + (sellMasterAmount * 100.0m).ToString("F0")), ticks);
                                    Bitmap bitmap = barcodeWriter.Write(ss);
                                    System.Threading.Thread.Sleep(300);
                                    PrintDeviceHelper.PrintQRCode(bitmap);
                                    break;
                                case InvoiceOperators.hxfp:
                                    list_string.Add("　");
                                    list_string.Add("　");
                                    list_string.Add(line);
                                    list_string.Add(PrintDeviceHelper.CreateCenterLine("特别提示",' ',32));
                                    list_string.Add(("收银小票是您获取电子发票的唯一凭证，请妥善保管。"));
                                    list_string.Add(PrintDeviceHelper.CreateSideLine("本次开票金额：", sellMasterAmount.ToString("F2"), ' ', 32));
                                    list_string.Add(("您可以选择使用支付宝或微信"));
                                    list_string.Add(("扫描以下二维码"));
                                    list_string.Add(("二维码有效期为一个月"));
                                    list_string.Add(("如您需要当日的电子发票"));
                                    list_string.Add(("请务必在消费当日申请。"));
                                    list_string.Add(line);
                                    System.Threading.Thread.Sleep(300);
                                    PrintDeviceHelper.PrintList(list_string, 1, 1, false);
                                    // For hxfp, the content joins with '|' the service area, shop,
                                    // machine, sale time as yyyyMMddHHmmss, amount with two
                                    // decimals and invoiceProductName.
                                    ss = "http://invoice.example/invoice?content=" + LocalConfig.Code_ServerPart + "|" + LocalConfig.Code_Shop + "|" + LocalConfig.Code_Machine + "|" + string.Format("{0}|{1}|{2}", sellMasterDate.ToString("yyyyMMddHHmmss"), sellMasterAmount.ToString("F2"), invoiceProductName);
                                    bitmap = barcodeWriter.Write(ss);
                                    System.Threading.Thread.Sleep(300);
                                    PrintDeviceHelper.PrintQRCode(bitmap);
                                    break;
                            }
                            if (!string.IsNullOrWhiteSpace(ss)) {
                                // Writes the invoice content, with the sale time and ticket
                                // number, to a log named after today's date.
                                LoggerHelper.WriteLogger("移动支付日志_" + DateTime.Today.ToString("yyyy-MM-dd") + ".log", string.Format("【{0}】小票号：{1}；开票信息：", sellMasterDate, ticketCode) + ss);
                            }
                        }
                        else {
                            PrintDeviceHelper.PrintList(list_PrintData, int.Parse(LocalConfig.PrintNum_Ticket), int.Parse(LocalConfig.PrintNum_PaperWalk), isBankOrMember);
                        }
                    }
                    else {
                        PrintDeviceHelper.PrintList(list_PrintData, int.Parse(LocalConfig.PrintNum_Ticket), int.Parse(LocalConfig.PrintNum_PaperWalk), isBankOrMember);
                    }
                    #endregion
                }
                // Logs the ticket lines as JSON, footer included; the invoice notice lines held in
                // list_string are not part of it.
                LoggerHelper.WriteLogger("打印内容json:" + JsonConvert.SerializeObject(list_PrintData));
                #endregion
                return true;
            }
            catch (Exception) {
                return  false;
            }
        }

        /// <summary> 开票二维码 </summary>
        public static string CreateInvoiceInfo(string taxNumber, string orderCode, DateTime orderDate, decimal orderAmount, string serverpartCode, string goodsName, string invoiceDesc, string desKey) {
            // Joins the fields with ';', puts ",," between goodsName and the amount, and formats
            // the date as yyyyMMddHHmmss and the amount with two decimals. The text is encrypted
            // with DESHelper.Encrypt3Des in ECB mode using desKey and the fixed last argument.
            // '/', '+' and '=' are then replaced with _a, _b and _c, so the result contains none
            // of those characters.
            string content = taxNumber + ";" + orderCode + ";" + orderDate.ToString("yyyyMMddHHmmss") + ";" + serverpartCode + ";" + goodsName + ",," + orderAmount.ToString("F2") + ";" + invoiceDesc;
            return DESHelper.Encrypt3Des(content, desKey, CipherMode.ECB, "12345678").Replace("/", "_a").Replace("+", "_b").Replace("=", "_c");
        }

        /// <summary>
        /// 练习模式——打印稽核单
        /// </summary>
        public static bool PrintPracticeAudit(decimal contributionAmoount) {
            // Builds a practice-mode audit from fixed values, with nothing read from the database.
            // Cash is always 100, so a contribution of 120 prints a difference of 20.00元 and 90
            // prints -10.00元.
            List<string> list_PrintString = new List<string>();
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart + "稽查报表",' ',32));
            string cashier = "0000";
            string cashierName = "练习模式";
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("稽查类型:", "服务区稽查",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("收银机号:", LocalConfig.Code_Machine,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("稽查门店:", "[" + LocalConfig.Code_Shop + "]",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("稽查人员:", "[0000]",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine("练习模式",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("当班收银员:", "[" + cashier + "]",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(cashierName,' ',32));
            list_PrintString.Add("稽查开始时间:");
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.PracticeStartDate.ToString(),' ',32));
            list_PrintString.Add("稽查结束时间:");
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(DateTime.Now.ToString(),' ',32));
            // As in PrintAudit, only the hours and minutes of the span since PracticeStartDate are
            // shown.
            TimeSpan minutes = DateTime.Now.Subtract(LocalConfig.PracticeStartDate).Duration();
            string workDate = minutes.Hours.ToString() + "小时" + minutes.Minutes.ToString() + "分钟";
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("工班总时长:", workDate,' ',32));
            list_PrintString.Add(" ");
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("现金交易合计:", (100).ToString("F2") + "元",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　　稽查金额:", contributionAmoount.ToString("F2") + "元",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("【稽查差额:】", (contributionAmoount - (100)).ToString("F2") + "元",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine("练习模式，仅供参考",' ',32));
            // The three practice printers share LocalConfig.Thread_TicketPrint. A new background
            // thread starts only when none exists or the previous one has finished. While one is
            // still running, this printout is dropped, yet the method still returns true.
            // Date_PrintTime records when the thread was started.
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive) {
                LocalConfig.Thread_TicketPrint = new Thread(() => PrintDeviceHelper.PrintList(list_PrintString,1,6,false)) {
                    IsBackground = true
                };
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.Start();
                // Holds the caller for 100 ms after the print thread is started.
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// 练习模式——补打销售清单
        /// </summary>
        public static bool PrintPracticeRePrintTicket(DateTime sellMasterDate) {
            // Prints a fixed demonstration ticket marked as a reprint. Only the sale time and the
            // service area, shop and machine values come from outside; every item and payment
            // figure is a constant.
            List<string> list_PrintString = new List<string>();
            string line = "-".PadLeft(32, '-');
            string sellerName = "[0000]练习模式";
            list_PrintString.Add(PrintDeviceHelper.SetPrintFontSize(0,false) + PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_Shop,' ',32));
            list_PrintString.Add(line);
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("小票号：", "00001",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("收银机：", LocalConfig.Code_Machine,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("收银员：", sellerName,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("销售时间：", sellMasterDate.ToString(),' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("商品名称", "数量/售价/金额",' ',32));
            list_PrintString.Add("练习模式演示商品" );
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine("5.00/3.00/13.00",' ',32));
            string printRow = "";
            // The constants print as given: 应收 13.00, 优惠 2.00, 现金 10.00, 微信支付 3.00, 实付 15.00 and
            // 找零 2.00.
            printRow = PrintDeviceHelper.CreateLeftLine("应收：" + (13).ToString("F2"),' ',16);
            printRow += PrintDeviceHelper.CreateLeftLine("优惠：" + (2).ToString("F2"),' ',16);
            list_PrintString.Add(printRow);
            list_PrintString.Add(PrintDeviceHelper.CreateLeftLine("现金：" + (10).ToString("F2"),' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateLeftLine("微信支付：" + (3).ToString("F2"),' ',32));
            string printRow2 = PrintDeviceHelper.CreateLeftLine("实付：" + (15).ToString("F2"),' ',16);
            printRow2 += PrintDeviceHelper.CreateLeftLine("找零：" + (2).ToString("F2"),' ',16);
            list_PrintString.Add(printRow2);
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine("重打印!重打印!重打印!",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine("练习模式，仅供参考",' ',32));
            // Uses the same thread guard as the practice audit, so the ticket is skipped while an
            // earlier practice print thread is alive.
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive) {
                LocalConfig.Thread_TicketPrint = new Thread(() => PrintDeviceHelper.PrintList(list_PrintString,1,6,false)) {
                    IsBackground = true
                };
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.Start();
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// 练习模式——打印日结单
        /// </summary>
        public static bool PrintPracticeEndaccount() {
            // Builds a practice end-of-account bill from LocalConfig.PracticeEndaccount, with the
            // practice start time and now as the period. Unlike PrintEndaccount, it runs no
            // queries, has no coupon or detail sections, and picks the internal label from
            // IsEnterpriseVip alone.
            List<string> list_PrintString = new List<string>();
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine(LocalConfig.Name_ServerPart,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine("收银结账单",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("结账人员：", "[0000]",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine("练习模式",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("结账门店：", "[" + LocalConfig.Code_Shop + "]",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.ShopInfo.ShopName,' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("收银机号：", LocalConfig.Code_Machine,' ',32));
            list_PrintString.Add("账期开始时间:");
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(LocalConfig.PracticeStartDate.ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
            list_PrintString.Add("账期结束时间:");
            list_PrintString.Add(PrintDeviceHelper.CreateRightLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("总客单数量：", LocalConfig.PracticeEndaccount.TicketCount.ToString("F2"),' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("总销售数量：", LocalConfig.PracticeEndaccount.TotalCount.ToString("F2"),' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("总销售金额：", LocalConfig.PracticeEndaccount.TotalSellAmount.ToString("F2") + "元",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("总优惠金额：", LocalConfig.PracticeEndaccount.TotalOffAmount.ToString("F2") + "元",' ',32));
            list_PrintString.Add(" ");
            // The difference is ContributionAmount − CashPay, the same sign rule as the live bill.
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("现金差额：", (LocalConfig.PracticeEndaccount.ContributionAmount - LocalConfig.PracticeEndaccount.CashPay).ToString("F2") + "元",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　缴款金额：", LocalConfig.PracticeEndaccount.ContributionAmount.ToString("F2") + "元",' ',32));
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　现金交易：", LocalConfig.PracticeEndaccount.CashPay.ToString("F2") + "元",' ',32));
            list_PrintString.Add("-".PadLeft(32, '-'));
            list_PrintString.Add("支付方式明细：");
            list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　现金金额：", LocalConfig.PracticeEndaccount.CashPay.ToString("F2") + "元",' ',32));
            if (LocalConfig.PracticeEndaccount.BankPay != 0) {
                list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　银 行 卡：", LocalConfig.PracticeEndaccount.BankPay.ToString("F2") + "元",' ',32));
            }
            if (LocalConfig.PracticeEndaccount.InternalPay != 0) {
                list_PrintString.Add(PrintDeviceHelper.CreateSideLine(LocalConfig.IsEnterpriseVip ? "  企业会员：" : "  内部消费：", LocalConfig.PracticeEndaccount.InternalPay.ToString("F2") + "元",' ',32));
            }
            if (LocalConfig.PracticeEndaccount.MemberPay != 0) {
                list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　会员支付：", LocalConfig.PracticeEndaccount.MemberPay.ToString("F2") + "元",' ',32));
            }
            if (LocalConfig.PracticeEndaccount.MobilePay != 0) {
                list_PrintString.Add(PrintDeviceHelper.CreateSideLine("　移动支付：", LocalConfig.PracticeEndaccount.MobilePay.ToString("F2") + "元",' ',32));
            }
            list_PrintString.Add(PrintDeviceHelper.CreateCenterLine("练习模式，仅供参考",' ',32));
            // Uses the same single-thread guard, so a print still running makes this one skip
            // silently while the method returns true.
            if (LocalConfig.Thread_TicketPrint == null || !LocalConfig.Thread_TicketPrint.IsAlive) {
                LocalConfig.Thread_TicketPrint = new Thread(() => PrintDeviceHelper.PrintList(list_PrintString,1,6,false)) {
                    IsBackground = true
                };
                LocalConfig.Date_PrintTime = DateTime.Now;
                LocalConfig.Thread_TicketPrint.Start();
                Thread.Sleep(100);
            }
            return true;
        }

    }
}
