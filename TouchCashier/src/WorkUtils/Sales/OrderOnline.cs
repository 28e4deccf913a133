/*
 * Brings confirmed online orders from the local T_SALEBILL table into the cashier's own sale
 * records, and keeps bill states in step with a remote SOAP service. OnlineOrderCheck reads
 * confirmed bills through GetSaleBill, loads each bill's lines through GetSaleDetail, reshapes
 * them with GetGoodsTable and passes them to PayFlowHelper.GetCashierData. A bill that is already
 * in T_YsSellMaster, or that GetCashierData accepts, is then marked FinishOnline both locally
 * (OrderStateChange) and remotely (OnlineOrderStateChange). OrderBillStateUpdate pulls remote bill
 * states for the shop and raises the states of matching local bills. GetSaleBillCount counts
 * confirmed bills since the last end-of-account date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TouchCashier.Model;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Sales
{
    /// <summary>
    /// Holds only static methods and no fields, so each call works from its arguments, LocalConfig
    /// and the databases and service it queries.
    /// </summary>
    public class OrderOnline
    {
        /// <summary>
        /// OnlineOrderCheck calls this once per bill, before that bill is handled, with (i + 1) /
        /// count * 100; with four bills it reports 25, 50, 75 and then 100.
        /// </summary>
        public delegate void ProcessChange(double percent);
        /// <summary>
        /// 在线订单更新检查
        /// </summary>
        /// <param name="serviceIP"></param>
        /// <param name="servicePort"></param>
        /// <param name="serverPartCode"></param>
        /// <param name="shopCode"></param>
        /// <param name="machineCode"></param>
        /// <param name="provinceCode"></param>
        /// <param name="startTime">订单开始时间</param>
        /// <param name="endTime">订单结束时间</param>
        /// <returns></returns>
        public static bool OnlineOrderCheck(string serviceIP, string servicePort, 
            string serverPartCode, string shopCode, string machineCode, string provinceCode,
            DateTime startTime,DateTime endTime,ProcessChange processChange)
        {
            #region 1.待结账账单
            // Only bills in the Confirm state whose ORDER_DATE falls between startTime and endTime
            // are read, oldest first, so bills are entered in the order they were placed.
            DataTable _SaleMaster = OrderOnline.GetSaleBill(serverPartCode, shopCode, (int)EnumOrderState.Confirm,
                startTime, endTime);
            #endregion
            // Starting from DateTime.MinValue means the first bill never matches the previous
            // second and so never waits in the loop below.
            DateTime _LastDate = DateTime.MinValue;
            for (int i = 0; i < _SaleMaster.Rows.Count; i++)
            {
                // processChange is invoked with no null check, so callers must pass a callback
                // whenever there are bills to process.
                processChange((i + 1) / (double)_SaleMaster.Rows.Count * 100);
                #region 待处理账单类型
                #region 查询明细
                // The detail rows belong to the bill's SALEBILL_ID and carry commodity type,
                // symbol and kitchen index joined from the commodity tables.
                DataTable _DataTable = GetSaleDetail(_SaleMaster.Rows[i]["SALEBILL_ID"].ToString());
                #endregion
                #region 处理为Goods
                DataTable _Goods = GetGoodsTable(_DataTable);
                #endregion
                #region 2.创建账单，生成订单
                string _TicketCode = LocalConfig.GetTicketCode();
                string _MerchantOrder = _SaleMaster.Rows[i]["SALEBILL_CODE"].ToString();
                // These unboxing casts need each column to hold a decimal; GetSaleBill wraps the
                // amount and count columns in ISNULL so they are 0 rather than DBNull when empty.
                decimal _CouponAmount = (decimal)_SaleMaster.Rows[i]["COUPON_AMOUNT"];
                decimal _OrderAmount = (decimal)_SaleMaster.Rows[i]["ORDER_AMOUNT"];
                decimal _Quantity = (decimal)_SaleMaster.Rows[i]["TOTAL_COUNT"];
                // GetSaleBill falls back to ORDER_AMOUNT when PAY_AMOUNT is null, so an
                // unpaid-amount gap reads as the full order amount here.
                decimal _PayAmount = (decimal)_SaleMaster.Rows[i]["PAY_AMOUNT"];
                string _CouponSendID = _SaleMaster.Rows[i]["COUPON_SEND_ID"].ToString();
                // The coupon amount becomes the internal amount under the CouponVip type, and the
                // paid amount is set as both the online payment and the cash amount.
                PayAmountModel model = new PayAmountModel()
                {
                    SellMasterType = SellMasterType.在线订单,
                    CouponType = PaymentType.CouponVip,
                    InternalAmount = _CouponAmount,
                    OnlinePay = _PayAmount,
                    CouponNum = _CouponSendID,//原始券号
                    CashAmount = _PayAmount
                };
                // CHANNEL_TYPE defaults to 1 in GetSaleBill, so a null channel maps to Wechat; a
                // value other than 1, 2 or 3 leaves PaymentType as this switch found it.
                switch (int.Parse(_SaleMaster.Rows[i]["CHANNEL_TYPE"].ToString()))
                {
                    case 1: model.PaymentType = PaymentType.Wechat; break;
                    case 2: model.PaymentType = PaymentType.Alipay; break;
                    case 3: model.PaymentType = PaymentType.Memberpay; break;
                }
                DateTime _Date = DateTime.Now;
                #region 订单是否已存在
                // A bill whose merchant order is already in T_YsSellMaster is not entered again.
                // It is only marked FinishOnline locally and remotely, and the loop moves on
                // without touching _LastDate.
                if (SyBaseHelper.QueryOdbc(@"Select 1 From T_YsSellMaster 
                    Where Merchant_Order = '" + EscapeSql(_MerchantOrder) + "'").Tables[0].Rows.Count > 0)
                {
                    OrderStateChange(serviceIP,servicePort, machineCode,
                            _SaleMaster.Rows[i]["SALEBILL_ID"].ToString(),
                            (int)EnumOrderState.FinishOnline, _Date);
                    OnlineOrderStateChange(serviceIP, servicePort,machineCode,
                            _SaleMaster.Rows[i]["SALEBILL_ID"].ToString(),
                            (int)EnumOrderState.FinishOnline, _Date);
                    continue;
                }
                #endregion
                // The sale ID is the server part code, then the shop code, then the machine code
                // left-padded with zeros to 4 characters, then the time to the second. For
                // example, machine "7" becomes "0007", followed by 14 time digits. The invariant
                // format keeps the digits culture-neutral. A bill handled in the same second as the
                // one before waits for the next second, so every sale gets its own ID.
                while (_Date.ToString("yyyyMMddHHmmss") == _LastDate.ToString("yyyyMMddHHmmss"))
                {
                    System.Threading.Thread.Sleep(100);
                    _Date = DateTime.Now;
                }
                // The next bill is compared against this second to decide whether it has to wait.
                _LastDate = _Date;
                string _ScID = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop +
                               LocalConfig.Code_Machine.PadLeft(4, '0') +
                               _Date.ToString("yyyyMMddHHmmss",
                               System.Globalization.DateTimeFormatInfo.InvariantInfo);
                // The states change only when GetCashierData returns true. On false the bill keeps
                // its Confirm state, so a later check selects it again.
                if (PayFlowHelper.GetCashierData(_Goods, _TicketCode, _OrderAmount, model,
                    _Date, decimal.Zero, _Quantity, _ScID, _Date, _MerchantOrder, ""))
                {
                    OrderStateChange(serviceIP,servicePort, machineCode,
                        _SaleMaster.Rows[i]["SALEBILL_ID"].ToString(),
                        (int)EnumOrderState.FinishOnline, _Date);
                    OnlineOrderStateChange(serviceIP, servicePort, machineCode,
                        _SaleMaster.Rows[i]["SALEBILL_ID"].ToString(),
                        (int)EnumOrderState.FinishOnline, _Date);
                }
                #endregion
                #endregion
            }
            // The result is true whenever the loop finishes; the outcome for each bill shows only
            // in the bill states written above.
            return true;
        }

        /// <summary>
        /// 更新账单
        /// </summary>
        /// <param name="serviceIP"></param>
        /// <param name="servicePort"></param>
        /// <param name="serverPartCode"></param>
        /// <param name="shopCode"></param>
        /// <param name="provinceCode"></param>
        public static bool OrderBillStateUpdate(string serviceIP, string servicePort,
            string serverPartCode, string shopCode, string provinceCode)
        {
            string _ReturnString = "";
            // This stays false unless at least one local UPDATE is queued and run.
            bool _Return = false;
            #region 查询更新账单
            try
            {
                // OrderDate is the start of yesterday in yyyyMMddHHmmss form, so its last six
                // digits are 000000; the type and state codes are the ones named in the inline
                // comments.
                Hashtable _Hashtable = new Hashtable()
                {
                    { "ProvinceCode", provinceCode},
                    { "ServerPartShopID", LocalConfig.ShopInfo.ServerpartShop_ID},
                    { "SaleBillType", "6000" },//在线账单
                    { "SaleBillState", "2000,3000"},//已接单，已制单
                    { "OrderDate", DateTime.Today.AddDays(-1).ToString("yyyyMMddHHmmss")}
                };
                // The request goes to service.asmx at the given IP and port, using the
                // GetOnlineOrder method and the parameters above.
                _ReturnString = SoapWSHelper.QuerySoapWebServiceString(
                    "http://" + serviceIP + ":" + servicePort + "/service.asmx"
                    , "GetOnlineOrder", _Hashtable);


                // An empty reply leaves _Return false and changes nothing.
                if (_ReturnString != "")
                {
                    // "&nbsp;" is removed from the reply before it is parsed as JSON.
                    _ReturnString = _ReturnString.Replace("&nbsp;", "");
                    // Only the first table of the parsed JSON is used, and it is disposed when the
                    // block ends.
                    using (DataTable _dataTable = JsonHelper.JsonToDataSet(_ReturnString).Tables[0])
                    {
                        List<string> _SqlList = new List<string>();
                        if (_dataTable.Rows.Count > 0)
                        {
                            int _SaleBillID = 0;
                            try
                            {
                                // The lowest remote SALEBILL_ID bounds the local query. If the
                                // remote IDs are 105, 103 and 110, local bills with IDs of 103 and
                                // above are read. If Compute or the parse throws, 0 is used and
                                // every local bill of the shop is read.
                                _SaleBillID = int.Parse(_dataTable.Compute("MIN(SALEBILL_ID)", "").ToString());
                            }
                            catch
                            {
                                _SaleBillID = 0;
                            }
                            // Shop codes are escaped before being quoted, and the ID is an int, so
                            // the statement's text stays well-formed for any input.
                            DataTable _LocalSaleBill = SyBaseHelper.QueryOdbc(
                                string.Format(@"SELECT SALEBILL_ID,SALEBILL_CODE FROM T_SALEBILL 
                                    WHERE SALEBILL_ID >= {0} AND SERVERPART_CODE = '{1}' AND SHOPCODE = '{2}'",
                                    _SaleBillID, EscapeSql(serverPartCode), EscapeSql(shopCode))).Tables[0];

                            if (_dataTable.Rows.Count > 0)
                            {
                                for (int i = 0; i < _dataTable.Rows.Count; i++)
                                {
                                    long _RowBillID;
                                    long _RowBillState;
                                    // A remote row whose ID or state does not parse as a whole
                                    // number is skipped rather than failing the whole batch.
                                    if (!TryGetInteger(_dataTable.Rows[i]["SALEBILL_ID"], out _RowBillID) ||
                                        !TryGetInteger(_dataTable.Rows[i]["SALEBILL_STATE"], out _RowBillState))
                                    {
                                        continue;
                                    }
                                    // Formatting with the invariant culture keeps the numbers as
                                    // plain digits in the SQL and filter text.
                                    string _RowBillIDText = _RowBillID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    string _RowBillStateText = _RowBillState.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    // A remote bill is applied only when a local row has both the
                                    // same ID and the same SALEBILL_CODE; quotes in the code are
                                    // doubled so the DataTable filter expression stays valid.
                                    if (_LocalSaleBill.Select("SALEBILL_ID = '" + _RowBillIDText +
                                        "' AND SALEBILL_CODE = '" + EscapeSql(_dataTable.Rows[i]["SALEBILL_CODE"].ToString()) + "'").Count() > 0)
                                    {
                                        // The condition SALEBILL_STATE < new state only lets
                                        // states move forward. A local bill at 3000 is left alone
                                        // when the remote side reports 2000.
                                        _SqlList.Add(@"UPDATE T_SALEBILL 
                                            SET SALEBILL_STATE = " + _RowBillStateText + @" 
                                            WHERE SALEBILL_ID = " + _RowBillIDText + " AND " +
                                            @"SALEBILL_STATE < " + _RowBillStateText);
                                    }
                                }
                            }
                        }
                        if (_SqlList.Count > 0)
                        {
                            // All queued updates run together in one ExecuteSqlTran call.
                            SyBaseHelper.ExecuteSqlTran(_SqlList);
                            _Return = true;
                        }
                    }

                }
            }
            catch (Exception exp)
            {
                // Any failure, whether from the service call, the JSON parsing or the SQL, is
                // logged here, and false is returned.
                LoggerHelper.WriteLogger("本地在线订单同步失败："+exp.Message);
            }
            #endregion
            return _Return;
        }
        /// <summary>
        /// 主账单状态变更
        /// </summary>
        /// <param name="serviceIP"></param>
        /// <param name="servicePort"></param>
        /// <param name="machineCode"></param>
        /// <param name="saleBillID"></param>
        /// <param name="orderState">订单状态</param>
        /// <param name="printTime">交班时间</param>
        /// <returns></returns>
        public static bool OrderStateChange(string serviceIP, string servicePort,
            string machineCode, string saleBillID, int orderState, DateTime? printTime)
        {
            try
            {
                // Only the Accept state also stamps MAKE_DATE. When printTime is null or
                // DateTime.MinValue, the current time is used instead.
                if(orderState == (int)EnumOrderState.Accept)
                {
                    DateTime _Now;
                    if (printTime == null || printTime.Value == DateTime.MinValue)
                    {
                         _Now = DateTime.Now;
                    }
                    else
                    {
                        _Now = printTime.Value;
                    }
                    // The time is written as yyyy/MM/dd HH:mm:ss inside DATETIME(); GetSaleBill
                    // passes its bounds to DATETIME() in the same form.
                    SyBaseHelper.ExecuteSqlTran(string.Format(@"UPDATE T_SALEBILL 
                        SET SALEBILL_STATE = {0},
                            MAKE_DATE = DATETIME('{1}') 
                        WHERE SALEBILL_ID = {2} ", orderState, _Now.ToString("yyyy/MM/dd HH:mm:ss")
                    , saleBillID));
                }
                else
                {
                    // Every state other than Accept changes only SALEBILL_STATE and leaves
                    // MAKE_DATE as it is.
                    SyBaseHelper.ExecuteSqlTran(string.Format(@"UPDATE T_SALEBILL 
                        SET SALEBILL_STATE = {0} WHERE SALEBILL_ID = {1} "
                        , orderState, saleBillID));
                }

                return true;
            }
            catch
            {
                // Errors are swallowed without logging; the caller sees only false.
                return false;
            }
        }
        /// <summary>
        /// 在线订单状态变更
        /// </summary>
        /// <param name="serviceIP"></param>
        /// <param name="servicePort"></param>
        /// <param name="machineCode"></param>
        /// <param name="saleBillID"></param>
        /// <param name="orderState"></param>
        /// <param name="printTime"></param>
        /// <returns></returns>
        public static bool OnlineOrderStateChange(string serviceIP, string servicePort,
            string machineCode, string saleBillID, int orderState, DateTime? printTime)
        {
            try
            {
                // PrintDate falls back to the current time just as OrderStateChange does, but it
                // is formatted with the default ToString of the current culture.
                Hashtable _Hashtable = new Hashtable()
                {
                    { "SaleBillID", saleBillID},
                    { "OrderState", orderState },
                    { "MachineCode", machineCode },
                    { "PrintDate", (printTime == null || printTime.Value == DateTime.MinValue) ?
                    DateTime.Now.ToString() : printTime.Value.ToString()}
                };
                string _ReturnString = SoapWSHelper.QuerySoapWebServiceString(
                    "http://" + serviceIP + ":" + servicePort + "/service.asmx"
                    , "UpdateSaleBillState", _Hashtable);
                // The reply text is not examined, so true means only that the call did not throw.
                return true;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("在线订单状态变更失败：" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Null counts and amounts read as 0, PAY_AMOUNT falls back to ORDER_AMOUNT, PACK_TYPE to
        /// 1000 and CHANNEL_TYPE to 1. BETWEEN includes both ends of the time window.
        /// </summary>
        public static DataTable GetSaleBill(string serverPartCode, string shopCode, int orderState, DateTime startTime,DateTime endTime)
        {
            try
            {
                return SyBaseHelper.QueryOdbc(string.Format(@"SELECT A.SALEBILL_ID,A.SALEBILL_CODE,A.MEMBERSHIP_ID,
                        A.SALEBILL_TYPE,A.TABLE_NUMBER,A.TAKE_TYPE,A.PROVINCE_CODE,
                        A.SERVERPART_ID,A.SERVERPART_CODE,A.SERVERPART_NAME,
                        A.SERVERPARTSHOP_ID,A.SHOPCODE,A.SHOPNAME,A.ORDER_PERSON,
                        A.ORDER_PERSONTEL,A.ORDER_DATE,A.RESERVATION_DATE,
                        ISNULL(A.RECORD_COUNT,0) AS RECORD_COUNT,
                        ISNULL(A.TOTAL_COUNT,0) AS TOTAL_COUNT,A.WECHAT_UNIONID,
                        ISNULL(A.ORDER_AMOUNT,0) AS ORDER_AMOUNT,
                        A.SALEBILL_STATE,A.SALEBILL_DESC,A.WECHAT_OPENID,
                        ISNULL(A.COUPON_AMOUNT,0) AS COUPON_AMOUNT,
                        ISNULL(A.PAY_AMOUNT,ORDER_AMOUNT) AS PAY_AMOUNT,
                        A.COUPON_ID,A.COUPON_SEND_ID,ISNULL(A.PACK_TYPE,1000) AS PACK_TYPE,
                        A.PACK_AMOUNT,ISNULL(A.CHANNEL_TYPE,1) AS CHANNEL_TYPE
                    FROM T_SALEBILL A
                    WHERE A.SALEBILL_STATE = {0} AND 
                        ORDER_DATE BETWEEN DATETIME('{1}') AND 
                        DATETIME('{2}') AND 
                        SERVERPART_CODE = '{3}' AND SHOPCODE = '{4}' 
                    ORDER BY ORDER_DATE ", orderState, startTime.ToString("yyyy/MM/dd HH:mm:ss"),
                    endTime.ToString("yyyy/MM/dd HH:mm:ss"), EscapeSql(serverPartCode), EscapeSql(shopCode))).Tables[0];
            }
            catch
            {
                // Any query error yields null instead of a table; GetSaleBillCount checks for this
                // case.
                return null;
            }
        }
        /// <summary>
        /// 获取订单明细
        /// </summary>
        /// <param name="saleBillID">账单ID</param>
        /// <returns></returns>
        public static DataTable GetSaleDetail(string saleBillID)
        {
            try
            {
                // The left join keeps lines whose commodity code has no match in T_COMMODITYEX,
                // with null type and symbol, and KITCHENCONFIG_INDEX falls back to 1000 when no
                // kitchen config exists for the type.
                return SyBaseHelper.QueryOdbc(@"SELECT A.SALEDETAIL_ID,A.SALEBILL_ID,A.PROVINCE_CODE,
                        A.COMMODITY_ID,A.COMMODITY_CODE,A.COMMODITY_NAME,
                        A.COMMODITY_BARCODE,A.COMMODITY_UNIT,A.COMMODITY_RULE,
                        A.ORDER_COUNT,A.AVERAGE_PRICE,A.DISCOUNT_AMOUNT,
                        A.ORDER_AMOUNT,A.SALEDETAIL_DESC,T.COMMODITY_TYPE,
                        T.COMMODITY_SYMBOL,T.KITCHENCONFIG_INDEX  
                    FROM T_SALEDETAIL A 
                        LEFT JOIN (SELECT DISTINCT B.COMMODITY_CODE,
                                B.COMMODITY_TYPE,B.COMMODITY_SYMBOL,
                                ISNULL(C.KITCHENCONFIG_INDEX,1000) AS KITCHENCONFIG_INDEX 
                            FROM T_COMMODITYEX B LEFT JOIN T_KITCHENCONFIG C 
                                ON B.COMMODITY_TYPE = C.COMMODITYTYPE ) T 
                        ON T.COMMODITY_CODE = A.COMMODITY_CODE 
                    WHERE SALEBILL_ID = " + saleBillID).Tables[0];
            }
            catch
            {
                // As in GetSaleBill, a query error returns null.
                return null;
            }
        }
        /// <summary>
        /// 表转换
        /// </summary>
        /// <param name="_DataTable"></param>
        /// <returns></returns>
        private static DataTable GetGoodsTable(DataTable _DataTable)
        {
            // Each detail line becomes one row in the layout that SalesCommodity defines. The
            // average price fills the retail, actual and member prices, discount_amount goes into
            // discount_rate, and the line's order_amount becomes price.
            DataTable _Goods = SalesCommodity.GetCommodityTableStructure();
            foreach (DataRow row in _DataTable.Rows)
            {
                DataRow _GoodRow = _Goods.NewRow();
                // DataRow name lookup falls back to case-insensitive matching, so these lower-case
                // names find the upper-case columns that GetSaleDetail returns.
                _GoodRow["commodity_barcode"] = row["commodity_barcode"];
                _GoodRow["commodity_name"] = row["commodity_name"];
                _GoodRow["count"] = row["order_count"];
                _GoodRow["commodity_retailprice"] = row["average_price"];
                _GoodRow["discount_rate"] = row["discount_amount"];
                _GoodRow["price"] = row["order_amount"];
                _GoodRow["actualprice"] = row["average_price"];
                _GoodRow["memberprice"] = row["average_price"];
                _GoodRow["commodity_code"] = row["commodity_code"];
                _GoodRow["commodity_code"] = row["commodity_code"];
                _GoodRow["PrintGoodsName"] = row["commodity_name"];
                _GoodRow["kitchenindex"] = row["kitchenconfig_index"];
                _GoodRow["commodity_type"] = row["commodity_type"];
                _GoodRow["commodity_symbol"] = row["commodity_symbol"];
                _Goods.Rows.Add(_GoodRow);
            }
            return _Goods;
        }
        /// <summary>
        /// 获取订单数
        /// </summary>
        /// <returns></returns>
        public static int GetSaleBillCount()
        {
            // Counting starts at the last end-of-account date, or at the start of yesterday if
            // none is recorded. It ends one minute past now so that bills stamped in the current
            // minute are included.
            DateTime _BeginDate = LocalConfig.Date_LastEndAccount;
            if (LocalConfig.Date_LastEndAccount == DateTime.MinValue)
                _BeginDate = DateTime.Today.AddDays(-1);
            DataTable _dataTable = OrderOnline.GetSaleBill(LocalConfig.Code_ServerPart,
                LocalConfig.Code_Shop, (int)EnumOrderState.Confirm, _BeginDate,DateTime.Now.AddMinutes(1));
            // A null table from a failed query and an empty result both count as 0.
            if (_dataTable != null && _dataTable.Rows.Count > 0)
            {
                return _dataTable.Rows.Count;
            }
            return 0;
        }

        /// <summary>
        /// Single quotes are doubled so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. A null value stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static bool TryGetInteger(object value, out long result)
        {
            // The value is first turned into invariant text and then parsed as a whole long.
            // DBNull becomes an empty string and fails, and a decimal such as 12.0 fails as well,
            // because NumberStyles.Integer allows no decimal point.
            return long.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out result);
        }
    }
}
