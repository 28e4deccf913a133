/*
 * Moves data between the cashier machine's local database and cloud services in both directions.
 * Upload methods read pending rows or sales figures through SyBaseHelper and send them by HTTP
 * form post or by the UploadTableData SOAP call. The two record uploads mark a row as transferred
 * only when the cloud confirms it. Download methods post the shop's codes and a last-time
 * watermark, then turn each returned list into one batch of UPDATE or INSERT statements run
 * through SyBaseHelper.ExecuteSqlTran. Most public methods append a readable report to a ref
 * messageLog, return a bool, and catch exceptions into that log. Shared state lives in
 * LocalConfig: codes, URLs, cached lists, failure counters, and pending-type flags that successful
 * downloads clear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using TouchCashier.Model;
using TouchCashier.Model.Cloud;
using Newtonsoft.Json;
using System.Collections;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Sales;
using System.Web.Script.Serialization;
using System.Diagnostics;
using TouchCashier.Model.Config;
using Newtonsoft.Json.Linq;
using libESPay.PayUtils;
using TouchCashier.Model.Other;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.ZipFile;
using System.Globalization;
using ConfigurationModel = TouchCashier.Model.Cloud.ConfigurationModel;
using CommodityModel = TouchCashier.Model.Cloud.CommodityModel;
using TableDataType = TouchCashier.WorkUtils.Other.Enumeration.TableDataType;
using LoggerType = TouchCashier.WorkUtils.Other.Enumeration.LoggerType;
using Commodity_State = TouchCashier.WorkUtils.Other.Enumeration.Commodity_State;

namespace TouchCashier.WorkUtils.Cloud
{
    /// <summary>
    /// 云端数据上传或下载类
    /// </summary>
    public class CloudTransfer
    {
        /// <summary>
        /// 【本地-->云端】
        /// 收银机器信息同步
        /// </summary>
        /// <param name="messageLog"></param>
        /// <returns></returns>
        public static bool UploadMachineInfo(ref string messageLog)
        {
            // Any failure ends in the catch below, which appends the reason and returns false.
            // This includes an unreachable server, or a response that does not deserialize, which
            // leaves resultData null so reading Result_Code throws.
            try
            {
                // The MAC address and host name are read fresh here and reported both to the cloud
                // and in the log line. LocalConfig.MacAddress, which other methods in this class
                // send, is not consulted.
                string macAddress = PCDeviceHelper.GetMacAddress();
                string machineCode = Dns.GetHostName();

                string url = LocalConfig.Cloud_ApiServerUri + "/UploadData/UploadMachineInfo";
                // The same form string is used as the request body and as the URL query in the
                // HttpPost call below. MachineDesc is sent empty. PostDate is the machine's local
                // clock in yyyy/MM/dd HH:mm:ss form.
                string param = "Machine_MacAddress=" + macAddress + "&OwnerUnit_ID=" + LocalConfig.OwnerUnit_ID + "&ServerPartCode=" + LocalConfig.Code_ServerPart + "&ShopCode=" + LocalConfig.Code_Shop + "&MachineCode=" + LocalConfig.Code_Machine +
                               "&MachineName=" + machineCode + "&ExpiryDate=" + LocalConfig.ExpiryDate + "&VersionNum=" + LocalConfig.PosVersion + "&PostDate=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "&MachineDesc=";
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultDataModel<string> resultData = JsonConvert.DeserializeObject<ResultDataModel<string>>(response);
                // A Result_Code of 100 is the only value read as success. Any other code returns
                // false and puts Result_Desc in the log, without raising an exception.
                bool isSuccess = resultData.Result_Code == 100;
                messageLog += "【收银机器信息：版本号："+LocalConfig.PosVersion+"，计算机名:" + machineCode + "，网卡地址:" + macAddress + "，软件有效期：" + LocalConfig.ExpiryDate + "】上传" + (isSuccess ? "成功。" : "失败。原因：" + resultData.Result_Desc) + "\r\n";
                return isSuccess;
            }
            catch (Exception ex)
            {
                messageLog += "/UploadData/UploadMachineInfo接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 【本地-->云端】
        /// 上传半小时客单数，销售件，金额信息接口
        /// 1.数据格式：店铺编码/收银机号（6900000168/9002）
        /// </summary>
        /// <returns></returns>
        public static bool RecordRevenueTrend(ref string messageLog)
        {
            // Starts true so that a half hour without sales still reports success to the caller,
            // even though that case skips the upload entirely.
            bool isSuccess = true;
            try
            {
                // SellMaster_Date is compared as a 14-digit yyyyMMddHHmmss number, so the window
                // is half open: a sale stamped exactly 30 minutes ago counts, one stamped at the
                // current second does not. The aggregates have no GROUP BY, so the query always
                // returns one row. IsNull turns an empty window's amount and count into 0 instead
                // of NULL.
                string queryTrend = @"Select Count(SellMaster_Code) As TicketCount,
                        IsNull(Sum(SellMaster_Amount),0) As TotalAmount,
                        IsNull(Sum(SellMaster_Count),0) As TotalCount From T_YsSellMaster 
                    Where SellMaster_Date >= " + DateTime.Now.AddMinutes(-30).ToString("yyyyMMddHHmmss") + @" And 
                        SellMaster_Date < " + DateTime.Now.ToString("yyyyMMddHHmmss");
                //计算规则：最近30分钟的客单数，件数，营业额
                DataTable dtSource = DataTableHelper.ConvertTableDataType(SyBaseHelper.QueryOdbc(queryTrend).Tables[0]);
                // The (decimal) casts unbox the cells directly, so they throw InvalidCastException
                // unless the converted table holds decimals in these columns. Such a failure lands
                // in the catch and counts as a transfer failure. The log entry opened here is
                // finished by one of the two branches below.
                messageLog += "【半小时 " + DateTime.Now.AddMinutes(-30).ToString("HH:mm") + "---" + DateTime.Now.ToString("HH:mm") + " 营收统计：" +
                              string.Format("客单：{0}；", (decimal)dtSource.Rows[0]["TicketCount"]) +
                              string.Format("销售：{0}；", (decimal)dtSource.Rows[0]["TotalCount"]) +
                              string.Format("金额：{0}】", (decimal)dtSource.Rows[0]["TotalAmount"]);
                //客单数为零不上传
                if (int.Parse(dtSource.Rows[0]["TicketCount"].ToString()) != 0)
                {
                    // Reached only when at least one ticket was sold in the window. TradeDate
                    // carries only the local HHmm of the moment of sending, for example 1430 for a
                    // run at 14:30, so the server gets the time slot without the day.
                    string url = LocalConfig.Cloud_ApiServerUri + "/BigData/RecordRevenueTrend";
                    string param = "ServerPartCode=" + LocalConfig.Code_ServerPart + "&ServerPartShopCode=" + LocalConfig.Code_Shop +
                        string.Format("&MachineCode={0}&TotalAmount={1}", LocalConfig.Code_Machine, (decimal)dtSource.Rows[0]["TotalAmount"]) +
                        string.Format("&TicketCount={0}&TotalCount={1}", (decimal)dtSource.Rows[0]["TicketCount"], (decimal)dtSource.Rows[0]["TotalCount"]) +
                        "&TradeDate=" + DateTime.Now.ToString("HHmm");
                    string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                    ResultDataModel<string> resultData = JsonConvert.DeserializeObject<ResultDataModel<string>>(response);
                    isSuccess = resultData.Result_Code == 100;
                    messageLog += "上传" + (isSuccess ? "成功。" : "失败。原因：" + resultData.Result_Desc) + "\r\n";
                    // Any completed round trip resets the shared failure counter, even one where
                    // the server answers with a non-100 code. The next exception will therefore be
                    // logged again.
                    LocalConfig.Count_CloudTransferFail = 0;
                }
                else
                {
                    messageLog += "无销售记录；\r\n";
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                //只记录第一次错误，方便排查
                if (LocalConfig.Count_CloudTransferFail == 0)
                {
                    messageLog += "/BigData/RecordRevenueTrend接口调用失败。原因：" + ex.Message + "\r\n";
                }

                //记录已经报错次数，防止后续一直报错成为大文件
                LocalConfig.Count_CloudTransferFail++;
                // Count_CloudTransferFail is static shared state, and only this method's upload
                // path resets it. A no-sales run neither resets nor raises it. So after a logged
                // failure followed by a quiet period, a new exception stays unlogged until an
                // upload completes.
                return false;
            }
        }
        
    #region EndAccount/PersonSell/AuditEndaccount/AuditPersonsell

        /// <summary>
        /// 【本地-->云端】
        /// 上传新版日结账数据
        /// </summary>
        /// <param name="messageLog"></param>
        /// <returns></returns>
        public static bool EndAccountUploadByNew(ref string messageLog)
        {
            try
            {
                string sql;
                string response;
                List<EndaccountModel> endaccountList;

                #region 查询需要上传的日结账数据

                // Selects every finished end-account row (ENDDATE set) whose TRANSFER_STATE is
                // null, 0 or 2, lowest ID first. A confirmed upload writes 1 into TRANSFER_STATE,
                // which takes the row out of this set. Rows that were not confirmed stay in it and
                // are sent again on the next call.
                sql = @"SELECT ENDACCOUNT_ID,ENDACCOUNT_CODE,SERVERPARTCODE,SHOPCODE,
                            MACHINECODE,ENDPERSON_CODE,STARTDATE,ENDDATE,TICKET_COUNT,
                            TOTAL_COUNT,TOTAL_AMOUNT,TOTAL_OFFAMOUNT,CASHPAY,BANKPAY,
                            MEMBERPAY,COUPONPAY,MOBILEPAY,INTERNALPAY,CONTRIBUTION_AMOUNT,
                            PAYMENT_DETAILS,ENDACCOUNT_TYPE,ENDACCOUNT_DESC,TRANSFER_STATE,
                            CASHIER_CODE,CASHIER_NAME,ONLINEBILL_STATE,CIGARETTE_STATE,
                            PROMOTION_STATE,AUDIT_STATE
                        FROM T_ENDACCOUNT_NEW
                        WHERE ISNULL(TRANSFER_STATE,0) IN (0,2) AND ENDDATE IS NOT NULL
                        ORDER BY ENDACCOUNT_ID";
                // The DataTable goes to JSON and back into EndaccountModel objects, so columns map
                // to properties by name. A column with no matching property is ignored, and a
                // property with no column keeps its default value.
                endaccountList = JsonConvert.DeserializeObject<List<EndaccountModel>>(JsonConvert.SerializeObject((PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0])));

                #endregion

                if (endaccountList.Count > 0)
                {
                    // Built once and reused for every record. It identifies this machine by
                    // server-part, shop and machine codes plus LocalConfig.MacAddress, and sends
                    // SERVERPARTSHOP_ID and ENDDATE as empty strings.
                    string postParam = "{SERVERPARTCODE:'" + LocalConfig.Code_ServerPart + "',SERVERPARTSHOP_ID:'',SHOPCODE:'" + LocalConfig.Code_Shop + "',MACHINECODE:'" + LocalConfig.Code_Machine + "',MACADDRESS:'" + LocalConfig.MacAddress + "',ENDDATE:''}";
                    foreach (var endaccount in endaccountList)
                    {
                        string dataTypeDesc = "日结账单";
                        // ENDACCOUNT_TYPE chooses the label used in the log lines, and an unlisted
                        // type keeps the type 1 label. Only type 2 records are altered before
                        // sending, and only when ENDACCOUNT_DESC has text.
                        switch (endaccount.ENDACCOUNT_TYPE)
                        {
                            case 1: dataTypeDesc = "日结账单"; break;
                            case 2:
                                dataTypeDesc = "自然日账单";
                                if (!string.IsNullOrWhiteSpace(endaccount.ENDACCOUNT_DESC))
                                {
                                    //掉单只在日结描述里有记录，所以支付详情里的金额需要做调整
                                    string payDetails = "";
                                    // Entries are name:amount pairs split on ',' and ':'. Names
                                    // are compared in upper case, and other entries are copied
                                    // unchanged in their original order. Example: PAYMENT_DETAILS
                                    // 'X:100,WECHATPAY:50,ALIPAY:30' with ENDACCOUNT_DESC
                                    // 'WECHATFAIL:5,ALIPAYFAIL:2' becomes
                                    // 'X:100,WECHATPAY:45,ALIPAY:28', and MOBILEPAY and
                                    // TOTAL_AMOUNT each drop by 7.
                                    string[] details = endaccount.PAYMENT_DETAILS.Split(',');
                                    string[] descs = endaccount.ENDACCOUNT_DESC.Split(',');
                                    // This adjustment sits outside the per-record try. A null
                                    // PAYMENT_DETAILS, an entry without ':', or an amount
                                    // decimal.Parse cannot read therefore throws into the outer
                                    // catch. That ends the run for all later records, and the
                                    // method returns false.
                                    for (int i = 0; i < details.Length; i++)
                                    {
                                        string[] detail = details[i].Split(':');
                                        if(detail[0].ToUpper()== "WECHATPAY")
                                        {
                                            //微信
                                            var wechatPay = decimal.Parse(detail[1]);
                                            // Every WECHATFAIL entry in the description is
                                            // subtracted, so entries of 5 and 3 lower the WeChat
                                            // amount by 8. The same amounts are also taken off the
                                            // record's mobile-pay and total figures.
                                            for (int j = 0; j < descs.Length; j++)
                                            {
                                                string[] desc = descs[j].Split(':');
                                                if (desc[0].ToUpper() == "WECHATFAIL")
                                                {
                                                    var x = decimal.Parse(desc[1]);
                                                    wechatPay -= x;
                                                    endaccount.MOBILEPAY = endaccount.MOBILEPAY - x;//移动支付总金额
                                                    endaccount.TOTAL_AMOUNT = endaccount.TOTAL_AMOUNT - x;//营业额（实收款）
                                                }
                                            }
                                            // A comma is added only when payDetails already holds
                                            // text, so the rebuilt list never starts with a
                                            // separator.
                                            payDetails += (string.IsNullOrWhiteSpace(payDetails) ? "" : ",") + "WECHATPAY:" + wechatPay.ToString();
                                        }
                                        else if (detail[0].ToUpper() == "ALIPAY")
                                        {
                                            //支付宝
                                            var alipay = decimal.Parse(detail[1]);
                                            for (int j = 0; j < descs.Length; j++)
                                            {
                                                string[] desc = descs[j].Split(':');
                                                if (desc[0].ToUpper() == "ALIPAYFAIL")
                                                {
                                                    var x = decimal.Parse(desc[1]);
                                                    alipay -= x;
                                                    endaccount.MOBILEPAY = endaccount.MOBILEPAY - x;
                                                    endaccount.TOTAL_AMOUNT = endaccount.TOTAL_AMOUNT - x;
                                                }
                                            }
                                            payDetails += (string.IsNullOrWhiteSpace(payDetails) ? "" : ",") + "ALIPAY:" + alipay.ToString();
                                        }
                                        else
                                        {
                                            //其它类型不用管
                                            payDetails += (string.IsNullOrWhiteSpace(payDetails) ? "" : ",") + details[i];
                                        }
                                    }
                                    // Only the in-memory model changes; the row in
                                    // T_ENDACCOUNT_NEW keeps its original amounts. A retry after
                                    // an unconfirmed upload therefore derives the same adjusted
                                    // figures again instead of subtracting twice.
                                    endaccount.PAYMENT_DETAILS = payDetails;
                                }
                                break;
                            case 5: dataTypeDesc = "稽核账单"; break;
                            case 6: dataTypeDesc = "稽核补录单"; break;
                        }

                        #region 调用接口上传数据

                        try
                        {
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            // The end-account code is the unique key sent with the record. A row
                            // whose TRANSFER_STATE is 2 is sent with redisInsert set, which
                            // UploadData passes as the string True. The stopwatch times only this
                            // call, for the log line.
                            response = UploadData<EndaccountModel>("HIGHWAY_EXCHANGE.T_ENDACCOUNT_NEW", postParam, endaccount.ENDACCOUNT_CODE, (endaccount.TRANSFER_STATE == 2), endaccount);
                            sw.Stop();
                            if (!string.IsNullOrWhiteSpace(response))
                            {
                                JObject jsonObject = JObject.Parse(response);
                                // The SOAP result is parsed as a JSON object whose error member
                                // carries the outcome. If that member is missing, the indexer
                                // yields null and ToString throws. The per-record catch then logs
                                // it and the loop moves to the next record.
                                string upSuccess = jsonObject["error"].ToString();

                                messageLog += dataTypeDesc + "数据上传结果：" + (upSuccess == "1" ? "添加成功" : "添加失败。") +
                                            string.Format("【数据类型：{0}；结算时间：{1}；传输耗时：{2}秒】\r\n", dataTypeDesc, endaccount.ENDDATE, sw.Elapsed.TotalSeconds.ToString("F2"));
                                //Integer (1:"上传成功";2:"插入数据失败，请查看日志";3 其他原因)
                                if (upSuccess == "1")
                                {
                                    // The value written is upSuccess, which is "1" on this path,
                                    // so the row leaves the pending set of 0 and 2. Each confirmed
                                    // record is marked by its own call, so rows confirmed earlier
                                    // stay marked even if a later record fails.
                                    PublicStore.SyBaseHelper.ExecuteSqlTran(string.Format(@"UPDATE T_ENDACCOUNT_NEW 
                                    SET TRANSFER_STATE = {0} 
                                    WHERE ENDACCOUNT_ID = {1}", upSuccess, endaccount.ENDACCOUNT_ID));
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            messageLog += "【数据类型：" + dataTypeDesc + "；" + string.Format("结算时间：{0}】上传失败。原因：{1}\r\n", endaccount.ENDDATE, ex2.Message);
                        }

                        #endregion
                    }
                }
                // Returns true even when some or all records were not confirmed; per-record
                // outcomes appear only in messageLog. False means the query or a type 2 adjustment
                // threw.
                return true;
            }
            catch (Exception ex)
            {
                messageLog += "日结数据上传失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 【本地-->云端】
        /// 上传收银员账单数据
        /// </summary>
        /// <param name="messageLog"></param>
        /// <returns></returns>
        public static bool PersellUploadByNew(ref string messageLog)
        {
            try
            {
                string sql;
                string response;

                #region 查询需要上传的收银员账数据

                // Same selection rule as the end-account upload: finished shift rows with
                // TRANSFER_STATE null, 0 or 2, ordered by ID. A confirmed upload sets the state to
                // 1.
                sql = @"SELECT PERSONSELL_ID,ENDACCOUNT_CODE,SERVERPARTCODE,SHOPCODE,
                                MACHINECODE,STARTDATE,ENDDATE,SELLWORKER_CODE,TICKET_COUNT,
                                TOTAL_COUNT,TOTAL_AMOUNT,TOTAL_OFFAMOUNT,CASHPAY,BANKPAY,
                                MEMBERPAY,COUPONPAY,MOBILEPAY,INTERNALPAY,OTHERPAY,
                                CONTRIBUTION_AMOUNT,PAYMENT_DETAILS,WOKER_NUMBER,
                                PERSONSELL_DESC,TRANSFER_STATE
                            FROM T_PERSONSELL_NEW
                            WHERE ISNULL(TRANSFER_STATE,0) IN (0,2) AND 
                                ENDDATE IS NOT NULL
                            ORDER BY PERSONSELL_ID";
                List<PersonsellModel> personsellList = JsonConvert.DeserializeObject<List<PersonsellModel>>(JsonConvert.SerializeObject((PublicStore.SyBaseHelper.QueryOdbc(sql).Tables[0])));

                #endregion

                if (personsellList.Count > 0)
                {
                    string postParam = "{SERVERPARTCODE:'" + LocalConfig.Code_ServerPart + "',SERVERPARTSHOP_ID:'',SHOPCODE:'" + LocalConfig.Code_Shop + "',MACHINECODE:'" + LocalConfig.Code_Machine + "',MACADDRESS:'" + LocalConfig.MacAddress + "',ENDDATE:''}";
                    foreach (var personsell in personsellList)
                    {
                        #region 调用接口上传数据

                        try
                        {
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            // The unique key joins the end-account code with the shift number
                            // printed without decimals, so code ABC and shift 3 give ABC3. A null
                            // WOKER_NUMBER makes .Value throw inside this try, so only that record
                            // is skipped and logged.
                            response = UploadData<PersonsellModel>("HIGHWAY_EXCHANGE.T_PERSONSELL_NEW",
                                postParam, personsell.ENDACCOUNT_CODE + personsell.WOKER_NUMBER.Value.ToString("F0"),
                                (personsell.TRANSFER_STATE == 2), personsell);
                            sw.Stop();
                            if (!string.IsNullOrWhiteSpace(response))
                            {
                                JObject jsonObject = JObject.Parse(response);
                                string upSuccess = jsonObject["error"].ToString();

                                messageLog += "收银工班数据上传结果：" + (upSuccess == "1" ? "添加成功" : "添加失败") +
                                    string.Format("【工班号：{0}；结算时间：{1}；传输耗时：{2}秒】\r\n", personsell.WOKER_NUMBER, personsell.ENDDATE, sw.Elapsed.TotalSeconds.ToString("F2"));
                                //Integer (1:"上传成功";2:"插入数据失败，请查看日志";3 其他原因)
                                if (upSuccess == "1")
                                {
                                    // The shift row is marked transferred only after the cloud
                                    // reports "1". Any other value leaves it pending for the next
                                    // call.
                                    PublicStore.SyBaseHelper.ExecuteSqlTran(string.Format(@"UPDATE T_PERSONSELL_NEW 
                                    SET TRANSFER_STATE = {0} 
                                    WHERE PERSONSELL_ID = {1}", upSuccess, personsell.PERSONSELL_ID));
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            messageLog += string.Format("数据类型：工班数据。工班号：{0}；", personsell.WOKER_NUMBER) +
                                string.Format("结算时间：{0}】上传失败。原因：{1}\r\n", personsell.ENDDATE, ex2.Message);
                        }

                        #endregion
                    }
                }
                // As with end accounts, true only means the query and the loop ran; individual
                // upload failures are reported in messageLog.
                return true;
            }
            catch (Exception ex)
            {
                messageLog += "收银员数据上传失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 把数据发送至云端指定表
        /// </summary>
        /// <param name="tableName">目标表名</param>
        /// <param name="orderString">发送的json订单内容</param>
        /// <param name="uniqueCode">唯一标识，如日结单号</param>
        /// <param name="redisInsert">是否进有序队列insert</param>
        /// <param name="dataModel">发送的数据实体</param>
        /// <returns></returns>
        private static string UploadData<T>(string tableName, string orderString, string uniqueCode, bool redisInsert, T dataModel)
        {
            // Builds the parameter table for the UploadTableData SOAP method. The code entry is
            // always empty, and each call carries exactly one record.
            Hashtable ht = new Hashtable();
            ht.Add("code", "");
            ht.Add("tableName", tableName);
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // The record is wrapped in a one-element list before serialization, so the cloud
            // receives a JSON array such as [{...}], with property names as JavaScriptSerializer
            // emits them.
            ht.Add("jsonString", jsSerializer.Serialize(new List<T> { dataModel }));
            ht.Add("orderString", orderString);

            ht.Add("UniqueCode", uniqueCode);
            // redisInsert is sent as the literal strings True or False, not as a boolean value.
            ht.Add("redisInsert", redisInsert ? "True" : "False");

            // The raw response string is returned unparsed. Callers treat null or whitespace as no
            // result and otherwise parse it as JSON.
            string response = SoapWSHelper.QuerySoapWebServiceString(LocalConfig.Cloud_WebServiceUri, "UploadTableData", ht);

            return response;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value">写入引号内的值</param>
        /// <returns></returns>
        private static string EscapeSqlText(object value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal; for
            // example a'b becomes a''b. A null value yields an empty string, so a missing text
            // field is stored as '' rather than NULL. Numbers and dates in this class are
            // formatted into SQL without passing through here.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

    #endregion

        #region Websocket以下接口用于设置公司、服务区、门店、商品类别信息

        #region 门店信息下发

        /// <summary>
        /// 【本地<--云端】【Phase1】
        /// 门店信息下发
        /// 1.数据格式：服务区编码/门店编码（9100000004/0001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueShopInfoToMachine(ref string messageLog)
        {
            try
            {
                // Asks the cloud for the single shop record that matches this machine's
                // server-part and shop codes.
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueShopInfoToMachine";
                string param = "ServerPartCode=" + LocalConfig.Code_ServerPart + "&ServerPartShopCode=" + LocalConfig.Code_Shop;
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultDataModel<ShopMessageModel> resultData = JsonConvert.DeserializeObject<ResultDataModel<ShopMessageModel>>(response);

                // Needs both a 100 code and non-null data. A success code with no data is reported
                // as a failure with Result_Desc and returns false.
                if (resultData.Result_Code == 100 && resultData.Result_Data != null)
                {
                    // The pending entry is removed before the local write. If UpdateShopInfo then
                    // throws, the entry is already cleared, and the exception is caught below and
                    // returns false.
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueShopInfoToMachine, out _);
                    return UpdateShopInfo(resultData.Result_Data, ref messageLog);
                }
                else
                {
                    messageLog += "获取云端门店信息失败。原因：" + resultData.Result_Desc + "\r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueShopInfoToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新云端门店下发的门店配置信息（本地表：T_ShopMessage）
        /// </summary>
        /// <returns></returns>
        private static bool UpdateShopInfo(ShopMessageModel shopMessage, ref string messageLog)
        {
            // Tries an update first, keyed by this machine's server-part and shop codes; the
            // insert further down runs only if no row matched. Text values go through
            // EscapeSqlText, and a missing OwnerUnit_ID becomes an unquoted NULL. Operate_Date is
            // written in its default string form inside DateTime('...').
            string queryString = string.Format(@"Update T_ShopMessage Set ShopMessage_ID = {0},
                Serverpart_ID = {1},Serverpart_Name = '{2}',
                ServerPartShop_ID = {3},ShopName = '{4}',
                BusinessType = '{5}',DownloadDate = DateTime('{6}'),
                Valid = {7},BusinessType_Name = '{8}',
                UniformManage_Type = {9},AUdit_UploadState = {10},
                Revenue_UploadState = {11},SaleCount_Limit = {12},
                SaleAmount_Limit = {13},Record_Discount = {14},
                OwnerUnit_ID = {15},
                OwnerUnit_Name = '{16}',InSales_Type = {17},
                StoreHouse_Type = {18}
            Where ServerPartCode = '{19}' And 
                ShopCode = '{20}'",
                        shopMessage.ShopMessage_ID, shopMessage.Serverpart_ID, EscapeSqlText(shopMessage.Serverpart_Name),
                        shopMessage.ShopMessage_ID, EscapeSqlText(shopMessage.ShopMessage_Name),
                        EscapeSqlText(shopMessage.BusinessType), shopMessage.Operate_Date, shopMessage.ShopMessage_State,
                        EscapeSqlText(shopMessage.ShopShortName),
                        shopMessage.UniformManage_Type, shopMessage.Audit_UploadState,
                        shopMessage.Revenue_UploadState, shopMessage.SaleCount_Limit,
                        shopMessage.SaleAmount_Limit, shopMessage.Record_Discount,
                        (!shopMessage.OwnerUnit_ID.HasValue ? "NULL" : shopMessage.OwnerUnit_ID.Value.ToString()),
                        EscapeSqlText(shopMessage.OwnerUnit_Name), shopMessage.InSales_Type,
                        shopMessage.StoreHouse_Type, LocalConfig.Code_ServerPart,
                        LocalConfig.Code_Shop);
            // ExecuteSqlTran's affected-row count decides whether to insert: 0 means no
            // T_ShopMessage row exists yet for this shop.
            int ret = SyBaseHelper.ExecuteSqlTran(queryString);
            messageLog += string.Format("更新门店信息{0}条：\r\n", ret);
            if (ret == 0)
            {
                // Creates the shop row with Flag 0 and the local server-part and shop codes, not
                // codes taken from the download.
                queryString = string.Format(@"Insert Into T_ShopMessage (ShopMessage_ID,ServerPartShop_ID,
                    ServerPartCode,ShopCode,ShopName,BusinessType,BusinessType_Name,DownloadDate,
                    Flag,Valid,UniformManage_Type,Audit_UploadState,Revenue_UploadState,SaleCount_Limit,
                    SaleAmount_Limit,Record_Discount,OwnerUnit_ID,OwnerUnit_Name,InSales_Type,
                            StoreHouse_Type,Serverpart_ID,Serverpart_Name)
                        Values ({0},{1},
                            '{2}','{3}',
                            '{4}','{5}','{6}',
                            DateTime('{7}'),0,{8},
                            {9},{10},
                            {11},{12},
                            {13},{14},
                            {15},
                            '{16}',{17},{18},
                            {19},'{20}')",
                            shopMessage.ShopMessage_ID, shopMessage.ShopMessage_ID,
                            LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, EscapeSqlText(shopMessage.ShopMessage_Name),
                            EscapeSqlText(shopMessage.BusinessType), EscapeSqlText(shopMessage.ShopShortName),
                            shopMessage.Operate_Date, shopMessage.ShopMessage_State,
                            shopMessage.UniformManage_Type,
                            shopMessage.Audit_UploadState,
                            shopMessage.Revenue_UploadState,
                            shopMessage.SaleCount_Limit,
                            shopMessage.SaleAmount_Limit,
                            shopMessage.Record_Discount,
                            (!shopMessage.OwnerUnit_ID.HasValue ? "Null" : shopMessage.OwnerUnit_ID.Value.ToString()),
                            EscapeSqlText(shopMessage.OwnerUnit_Name), shopMessage.InSales_Type, shopMessage.StoreHouse_Type,
                            shopMessage.Serverpart_ID, EscapeSqlText(shopMessage.Serverpart_Name));
                ret = SyBaseHelper.ExecuteSqlTran(queryString);
                messageLog += "新增门店信息" + ret + "条\r\n";
            }
            //【获取并更新支付方式配置】
            if (!string.IsNullOrWhiteSpace(shopMessage.Payment_Channel))
            {
                // Payment_Channel is a comma list of operator|port pairs. For 'A|p1,B|p2', the
                // first entry sets MobilePayOperators to A and service_port to p1, and the second
                // sets service_port2 to p2. An entry without '|' is skipped but still uses up its
                // index, so in 'A|p1,X,C|p3' the third entry writes service_port3.
                string[] mobileConfig = shopMessage.Payment_Channel.Split(',');
                for (int i = 0; i < mobileConfig.Count(); i++)
                {
                    if (mobileConfig[i].Split('|').Count() > 1)
                    {
                        if (i == 0)
                        {
                            // Only the first entry names the main mobile-pay operator; operators
                            // named in later entries are not stored anywhere.
                            LocalConfig.UpdateLocalConfig("MobilePayOperators", mobileConfig[i].Split('|')[0]);
                        }
                        LocalConfig.UpdateLocalConfig("service_port" + (i == 0 ? "" : (i + 1).ToString()), mobileConfig[i].Split('|')[1]);
                    }
                }
            }

            if (shopMessage.OwnerUnit_ID.HasValue) LocalConfig.UpdateLocalConfig("OwnerUnit_ID", shopMessage.OwnerUnit_ID.Value.ToString("F0"));
            // OwnerUnit_Guid and OwnerUnit_Name are written even when empty. The server-part name,
            // software name and URLs below are written only when the cloud supplies text.
            LocalConfig.UpdateLocalConfig("OwnerUnit_Guid", shopMessage.OwnerUnit_Guid);
            LocalConfig.UpdateLocalConfig("OwnerUnit_Name", shopMessage.OwnerUnit_Name);

            //服务区名称和软件名称设置了才需要更新
            if (!string.IsNullOrWhiteSpace(shopMessage.Serverpart_Name)) LocalConfig.UpdateLocalConfig("ServerPartName", shopMessage.Serverpart_Name);
            // The software name is rewritten only when it differs from LocalConfig.Name_SoftWare.
            // The return value of UpdateLocalConfig is logged as the number of entries changed.
            if (!string.IsNullOrWhiteSpace(shopMessage.SoftWare_Name) && shopMessage.SoftWare_Name != LocalConfig.Name_SoftWare)
            {
                messageLog += string.Format("软件名称变更：{0}条\r\n", LocalConfig.UpdateLocalConfig("SoftwareName", shopMessage.SoftWare_Name));
            }

            if (!string.IsNullOrWhiteSpace(shopMessage.Endaccount_Url)) LocalConfig.UpdateLocalConfig("EndAccountURL", shopMessage.Endaccount_Url);
            if (!string.IsNullOrWhiteSpace(shopMessage.CommoditySale_Url)) LocalConfig.UpdateLocalConfig("CommoditySaleURL", shopMessage.CommoditySale_Url);

            messageLog += "---【软件版本：" + LocalConfig.PosVersion + "；业主单位：" + shopMessage.OwnerUnit_Name +
                "；服务区：[" + LocalConfig.Code_ServerPart + "]" + shopMessage.Serverpart_Name +
                "；门店：[" + LocalConfig.Code_Shop + "]" + shopMessage.ShopMessage_Name +
                "；收银机号：[" + LocalConfig.Code_Machine + "]】\r\n";
            // Returns true whenever no exception occurs, whatever the row counts. Exceptions
            // propagate to the catch in IssueShopInfoToMachine.
            return true;
        }

        #endregion

        #region 商品类别信息下发

        /// <summary>
        /// 【本地<--云端】【Phase1】
        /// 商品类别信息下发（商品分类）
        /// 1.数据格式：服务区编码/商品类别ID（9100000004/90010001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueCommodityTypeToMachine(DateTime lastTime, ref string messageLog)
        {
            try
            {
                // A caller passing DateTime.MinValue asks for a full download. Any other value is
                // replaced by the newest OPERATE_DATE already stored in T_COMMODITYTYPE, so only
                // newer records are requested. The other lastTime downloads below use the same
                // watermark rule.
                if (lastTime != DateTime.MinValue)
                {
                    lastTime = LocalConfig.QueryDataVersion("T_COMMODITYTYPE", "OPERATE_DATE", "1=1");
                }
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueCommodityTypeToMachine";
                // Sends DataType=1; the user-defined-type download calls this same endpoint with
                // DataType=2. lastTime is written in DateTime's default, culture-dependent string
                // form.
                string param = "DataType=1&ServerPartCode=" + LocalConfig.Code_ServerPart +
                    string.Format("&BusinessType={0}&LastTime={1}", LocalConfig.ShopInfo.BusinessType, lastTime);
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<CommodityTypeModel> resultData = JsonConvert.DeserializeObject<ResultListModel<CommodityTypeModel>>(response);
                if (resultData.Result_Code == 100)
                {
                    // The pending entry is cleared on any 100 response, before anything is
                    // written. This includes a response that carries no new records.
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueCommodityTypeToMachine, out _);
                    // Result_Data.TotalCount decides whether there is anything to apply, while the
                    // List is what gets written.
                    if (resultData.Result_Data.TotalCount > 0)
                    {
                        messageLog += UpdateCommodityType(resultData.Result_Data.List, LocalConfig.ShopInfo.BusinessType);
                    }
                    else
                    {
                        messageLog += "云端未产生新的商品类别信息。\r\n";
                    }
                    return true;
                }
                else
                {
                    messageLog += "获取云端商品类别信息失败。原因：" + resultData.Result_Desc + "\r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueCommodityTypeToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新云端下发的商品类型配置信息（本地表：T_CommodityType）
        /// </summary>
        /// <param name="commodityType">商品类型实体集合</param>
        /// <param name="businessType">门店业态</param>
        /// <returns></returns>
        private static string UpdateCommodityType(List<CommodityTypeModel> commodityType, string businessType)
        {
            int addCount = 0;
            int updateCount = 0;

            // Loads every local commodity type ID once, so each incoming record can be classed as
            // update or insert without a query per record. IDs are unboxed as decimal, so the
            // column must come back as decimal.
            DataTable dt = new DataTable();
            string queryString = "Select CommodityType_ID From T_CommodityType";
            dt = SyBaseHelper.QueryOdbc(queryString).Tables[0];
            List<decimal> commodityTypeIDs = new List<decimal>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                commodityTypeIDs.Add((decimal)dt.Rows[i]["CommodityType_ID"]);
            }
            List<string> sqlList = new List<string>();
            for (int i = 0; i < commodityType.Count; i++)
            {
                // The ID list is not extended as inserts are queued. An ID that appears twice in
                // one download and is new locally therefore yields two INSERT statements. One
                // already present yields two UPDATEs, applied in download order.
                if (commodityTypeIDs.Contains(commodityType[i].CommodityType_ID))
                {
                    // An update writes the caller's business type, unquoted, and the local
                    // server-part code, together with the downloaded fields.
                    sqlList.Add(string.Format(@"Update T_CommodityType 
                        Set BusinessType = {0},ServerPartCode = '{1}',
                            CommodityType_PID = {2},
                            CommodityType_Name = '{3}',
                            CommodityType_Code = '{4}',
                            CommodityType_Index = {5},
                            CommodityType_State = {6},
                            Operate_Date = DateTime('{7}')
                        Where CommodityType_ID = {8}",
                            businessType, LocalConfig.Code_ServerPart,
                            commodityType[i].CommodityType_PID, EscapeSqlText(commodityType[i].CommodityType_Name),
                            EscapeSqlText(commodityType[i].CommodityType_Code), commodityType[i].CommodityType_Index,
                            commodityType[i].CommodityType_State, commodityType[i].Operate_Date,
                            commodityType[i].CommodityType_ID));
                    updateCount++;
                }
                else
                {
                    sqlList.Add(string.Format(@"Insert Into T_CommodityType (CommodityType_ID,
                        CommodityType_PID,CommodityType_Name,CommodityType_Code,
                        CommodityType_Index,CommodityType_State,Operate_Date,BusinessType,ServerPartCode) 
                    Values({0},{1},
                        '{2}','{3}',
                        {4},{5},
                        DateTime('{6}'),{7},'{8}')",
                        commodityType[i].CommodityType_ID, commodityType[i].CommodityType_PID,
                        EscapeSqlText(commodityType[i].CommodityType_Name), EscapeSqlText(commodityType[i].CommodityType_Code),
                        commodityType[i].CommodityType_Index, commodityType[i].CommodityType_State,
                        commodityType[i].Operate_Date,businessType, LocalConfig.Code_ServerPart));
                    addCount++;
                }
            }

            // All queued statements go to ExecuteSqlTran in one call. The counts in the returned
            // text are statements built, not rows the database reported changed.
            if (sqlList.Count > 0)
            {
                SyBaseHelper.ExecuteSqlTran(sqlList);
            }

            return string.Format("直连云端接口下载商品类别信息完成。共接收到{0}条；新增：{1}条；更新：{2}条。\r\n",
                commodityType.Count, addCount, updateCount);
        }

        #endregion

		#region 商品自定义类别信息下发

		/// <summary>
		/// 【本地<--云端】【Phase1】
		/// 商品自定义信息下发（端类型：1移动2收银端）
		/// 1.数据格式：服务区编码/商品类别ID（9100000004/90010001）
		/// </summary>
		/// <param name="messageLog">下载信息日志</param>
		/// <returns></returns>
		public static bool IssueCommodityUserTypeToMachine(DateTime lastTime, ref string messageLog)
		{
			try
			{
				// The shop record is read from the database on every call here, whereas the other
				// downloads use the cached LocalConfig.ShopInfo.
				ConfigShopInfoModel shopInfo = LocalConfig.QueryShopMessage();
				if (lastTime != DateTime.MinValue)
				{
					// The watermark is the newest USERDEFINEDTYPE_DATE for this server part and
					// the shop's business type.
					lastTime = LocalConfig.QueryDataVersion("T_USERDEFINEDTYPE", "USERDEFINEDTYPE_DATE",
						" SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + "' AND BUSINESSTYPE = '" + shopInfo.BusinessType + "'");
				}
				string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueCommodityTypeToMachine";
				string param = "DataType=2&ServerPartCode=" + LocalConfig.Code_ServerPart +
					string.Format("&BusinessType={0}&LastTime={1}", shopInfo.BusinessType, lastTime);
				string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
				ResultListModel<CommodityTypeModel> resultData = JsonConvert.DeserializeObject<ResultListModel<CommodityTypeModel>>(response);
				if (resultData.Result_Code == 100)
				{
					// On a 100 response this clears the IssueCommodityTypeToMachine entry of
					// TableDataTypeList.
					LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueCommodityTypeToMachine, out _);
					if (resultData.Result_Data.TotalCount > 0)
					{
						messageLog += UpdateCommodityUserType(resultData.Result_Data.List, shopInfo.BusinessType);
						// After the table is rewritten, the cached
						// LocalConfig.List_UserDefinedType is reloaded so later lookups see the
						// new types. The reload is skipped when nothing was downloaded.
						LocalConfig.List_UserDefinedType = SalesBaseData.GetUserDefinedType(ref messageLog);
					}
					else
					{
						messageLog += "云端未产生新的商品自定义类别信息。\r\n";
					}
					return true;
				}
				else
				{
					messageLog += "获取云端商品自定义类别信息失败。原因：" + resultData.Result_Desc + "\r\n";
					return false;
				}
			}
			catch (Exception ex)
			{
				messageLog += "/WebSocket/IssueCommodityUserTypeToMachine接口调用失败。原因：" + ex.Message + "\r\n";
				return false;
			}
		}

		/// <summary>
		/// 更新云端下发的商品自定义类型配置信息（本地表：T_UserDefinedType）
		/// </summary>
		/// <param name="commodityUserType">商品类型实体集合</param>
		/// <param name="businessType">门店业态</param>
		/// <returns></returns>
		private static string UpdateCommodityUserType(List<CommodityTypeModel> commodityUserType, string businessType)
		{
			//先清空本地记录再全部新增，避免T_UserDefinedType表出现重复记录
			int addCount = 0;
			// Deletes every local user-defined type, across all server parts and business types,
			// before inserting. Afterwards the table holds exactly the records of this download.
			// The delete and the insert batch are two separate ExecuteSqlTran calls.
			string sql = "Delete From T_UserDefinedType";
			int delCount = SyBaseHelper.ExecuteSqlTran(sql);
			List<string> sqlList = new List<string>();
			for (int i = 0; i < commodityUserType.Count; i++)
			{
				sqlList.Add(string.Format(@"Insert Into T_UserDefinedType (UserDefinedType_ID,
                        UserDefinedType_PID,UserDefinedType_Name,ServerPartCode,BusinessType,
                        UserDefinedType_Date,UserDefinedType_Index,Transfer_State) 
                    Values({0},{1},
                        '{2}','{3}',{4},
                        DateTime('{5}'),{6},
                        {7})",
						commodityUserType[i].CommodityType_ID, commodityUserType[i].CommodityType_PID,
						EscapeSqlText(commodityUserType[i].CommodityType_Name), LocalConfig.Code_ServerPart, businessType,
						commodityUserType[i].Operate_Date, commodityUserType[i].CommodityType_Index,
						commodityUserType[i].CommodityType_State));
				addCount++;
			}
			if (sqlList.Count > 0)
			{
				SyBaseHelper.ExecuteSqlTran(sqlList);
			}

			// This NotifyEventArgs only assembles the message text and is not raised as an event
			// here. The message reports the rows deleted before and the rows inserted now.
			NotifyEventArgs arg = new NotifyEventArgs
			{
				NotifyLoggerType = LoggerType.自定义类,
				NotifyLoggerTime = DateTime.Now,
				NotifyLoggerMessage = "直连云端接口下载商品自定义类别信息完成。" +
					string.Format("本地原有记录：{0}条；", delCount) +
					string.Format("服务器最新记录：{0}条。\r\n", addCount),
				NotifyUploadState = true
			};
			return arg.NotifyLoggerMessage;
		}

		#endregion

		#region 商品信息下发

		/// <summary>
		/// 【本地<--云端】【Phase1】
		/// 商品信息下发
		/// 1.数据格式：服务区编码/商品编号（9100000004/58782）
		/// </summary>
		/// <param name="messageLog">下载信息日志</param>
		/// <returns></returns>
		public static bool IssueCommodityInfoToMachine(DateTime lastTime, bool isUpdateUserType, ref string messageLog)
        {
            try
            {
                if (lastTime != DateTime.MinValue)
                {
                    // The watermark is the newest DOWNLOADDATE among this shop's rows. Narrowing
                    // by ServerPartShop_ID keeps other shops of the same server part from
                    // advancing it.
                    lastTime = LocalConfig.QueryDataVersion("T_COMMODITYEX", "DOWNLOADDATE",//按门店查询让时间更精确
                        string.Format(" ServerPartCode = '{0}' And ServerPartShop_ID = {1}", LocalConfig.Code_ServerPart, LocalConfig.ShopInfo.ServerpartShop_ID));
                }
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueCommodityInfoToMachine";
                //商品下发对应统管类型，只下发与统管类型对应的商品数据。
                string param = "ServerPartCode=" + LocalConfig.Code_ServerPart +    //服务器区编码
                    string.Format("&BusinessType={0}&LastTime={1}", LocalConfig.ShopInfo.BusinessType, lastTime)+
                    string.Format("&UniformManageType={0}", (int)LocalConfig.ShopInfo.UniformManage_Type);
                // The request also carries the shop's UniformManage_Type as an integer, so the
                // cloud returns only commodities for that management type.
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<CommodityModel> resultData = JsonConvert.DeserializeObject<ResultListModel<CommodityModel>>(response);
                if (resultData.Result_Code == 100)
                {
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueCommodityInfoToMachine, out _);
                    if (resultData.Result_Data.TotalCount > 0)
                    {
                        // ServerpartShop_ID is formatted without decimals for the insert column.
                        // isUpdateUserType decides whether UserdefinedType_ID is written.
                        messageLog += UpdateCommodity(resultData.Result_Data.List, LocalConfig.ShopInfo.BusinessType, LocalConfig.ShopInfo.ServerpartShop_ID.ToString("F0"), isUpdateUserType);
                        // UpdateCommodity chooses update or insert from
                        // LocalConfig.List_Commodity, so that cache must match the table when it
                        // runs. Reloading it right after the write keeps the next download's
                        // choices correct.
                        LocalConfig.List_Commodity = SalesBaseData.GetCommodity(ref messageLog);
                    }
                    else
                    {
                        messageLog += "云端未产生新的商品信息。\r\n";
                    }
                    return true;
                }
                else
                {
                    messageLog += "获取云端商品信息失败。原因：" + resultData.Result_Desc + "\r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueCommodityInfoToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新云端下发的商品配置信息（本地表：T_Commodityex）
        /// </summary>
        /// <param name="commodiyList">商品实体集合</param>
        /// <param name="businessType">门店业态</param>
        /// <returns></returns>
        private static string UpdateCommodity(List<CommodityModel> commodiyList, string businessType, string serverpartShopID, bool isUpdateUserType)
        {
            int addCount = 0;
            int updateCount = 0;
            int invalidCount = 0;
            // Collects one line per downloaded item (barcode, name, retail price, state name),
            // then the totals. The result is the return value.
            string cmdContent = "";//日志记录，方便查看下发的商品信息【条码，售价，状态】
			List<string> sqlList = new List<string>();
            for (int i = 0; i < commodiyList.Count; i++)
            {
                //更新本次账期内已销售商品的信息，以正确上传日结销售数据
                if (LocalConfig.Date_EndAccountStart!=DateTime.MinValue && commodiyList[i].Commodity_State == 1)//,修改商品信息
                {
                    // Runs only while an end-account period is open (Date_EndAccountStart set) and
                    // the item arrives with state 1. It also applies only to barcodes already in
                    // the cached commodity list.
                    var list = LocalConfig.List_Commodity.FindAll(p => p.Commodity_Barcode == commodiyList[i].Commodity_Barcode);
                    if (list.Count > 0)
                    {
                        // Rewrites code, type, name and symbol on this barcode's sale detail lines
                        // created since the period start. That way the period's sales are uploaded
                        // with the new commodity data.
                        sqlList.Add("Update T_YsSellDetails Set Commodity_Code = '" + EscapeSqlText(commodiyList[i].Commodity_Code) + "',\r\n" +// 商品编码
                            "Commodity_Type = '" + EscapeSqlText(commodiyList[i].Commodity_Type) + "',Commodity_Name = '" + EscapeSqlText(commodiyList[i].Commodity_Name) + "',\r\n" +//商品类别,商品名称
                            "Commodity_Symbol='" + EscapeSqlText(commodiyList[i].Commodity_Symbol) + "'\r\n" +//商品符号
                        "Where Commodity_Barcode = '" + EscapeSqlText(commodiyList[i].Commodity_Barcode) + "' And \r\n" +
                            "Create_Date >= " + LocalConfig.Date_EndAccountStart.ToString("yyyyMMddHHmmsss"));
                        // Mobile-pay sale lines with the same barcode are rewritten too, with no
                        // date limit.
                        sqlList.Add("Update T_YsMobilePay_Sell Set Commodity_Code = '" + EscapeSqlText(commodiyList[i].Commodity_Code) + "',\r\n" +//商品编码
                            "Commodity_Type = '" + EscapeSqlText(commodiyList[i].Commodity_Type) + "',Commodity_Name = '" + EscapeSqlText(commodiyList[i].Commodity_Name) + "',\r\n" +//商品类型，商品名称
                            "Commodity_Symbol ='" + EscapeSqlText(commodiyList[i].Commodity_Symbol) + "'\r\n" +
                        "Where Commodity_Barcode = '" + EscapeSqlText(commodiyList[i].Commodity_Barcode) + "'");
                    }
                }

                // An existing row is matched on both barcode and commodity code. If the cloud
                // changes an item's code but keeps its barcode, the old row is left as it is and
                // the item falls through to the insert branch.
                if (LocalConfig.List_Commodity.FindAll(p => (p.Commodity_Barcode == commodiyList[i].Commodity_Barcode && p.Commodity_Code == commodiyList[i].Commodity_Code)).Count > 0)
                {
                    //商品条码和商品编码都存在时才更新
                    //update the record in this machine
                    sqlList.Add(string.Format(@"Update T_Commodityex Set Commodityex_ID = {0},
                        Commodity_Type = '{1}',Commodity_Name = '{2}',
                        Commodity_Rule = '{3}',Commodity_Unit = '{4}',
                        Commodity_RetailPrice = {5},
                        Commodity_MemberPrice = {6},
                        CanchangePrice = {7},IsValid = {8},
                        Commodity_EN = '{9}',IsBulk = {10},
                        MeteringMethod = {11},DownloadDate = DateTime('{12}'),
                        Commodity_Symbol='{13}',Commodity_Hotkey = '{14}',
                        Commodity_TypeCode = '{15}'
                        {16}
                    Where ServerPartCode = '{17}' And BusinessType = {18} And 
                        Commodity_Code = '{19}' And Commodity_Barcode = '{20}'",
                                commodiyList[i].Commodity_ID,
                                EscapeSqlText(commodiyList[i].Commodity_Type), EscapeSqlText(commodiyList[i].Commodity_Name),
                                EscapeSqlText(commodiyList[i].Commodity_Rule), EscapeSqlText(commodiyList[i].Commodity_Unit),
                                commodiyList[i].Commodity_RetailPrice, commodiyList[i].Commodity_MemberPrice,
                                commodiyList[i].CanchangePrice, commodiyList[i].Commodity_State,
                                EscapeSqlText(commodiyList[i].Commodity_EN), commodiyList[i].MeteringMethod,
                                commodiyList[i].MeteringMethod, commodiyList[i].Operate_Date,
                                EscapeSqlText(commodiyList[i].Commodity_Symbol),EscapeSqlText(commodiyList[i].Commodity_Hotkey), 
                                EscapeSqlText(commodiyList[i].CommodityType_Code), (isUpdateUserType && commodiyList[i].UserdefinedType_ID.HasValue ?
                                    string.Format(",UserdefinedType_ID={0}", commodiyList[i].UserdefinedType_ID) : ""),
                                LocalConfig.Code_ServerPart, businessType, EscapeSqlText(commodiyList[i].Commodity_Code),EscapeSqlText(commodiyList[i].Commodity_Barcode)));
                    // Existing rows are updated even when the incoming state is 0, so a product
                    // turned invalid in the cloud gets IsValid 0 locally.
                    updateCount++;
                }
                //insert the record in this machine
                else if (commodiyList[i].Commodity_State != 0)//无效商品不下载到本地
                {
                    // New items are inserted with Flag 0 and this shop's ServerPartShop_ID. The
                    // optional UserdefinedType_ID column name and its value are added under the
                    // same condition, isUpdateUserType plus an ID with a value, so columns and
                    // values stay aligned.
                    sqlList.Add(string.Format(@"Insert Into T_Commodityex (Commodityex_ID,ServerPartCode,Commodity_Type,
                    Commodity_Code,Commodity_Barcode,Commodity_Name,Commodity_Rule,Commodity_Unit,Commodity_RetailPrice,
                    Commodity_MemberPrice,CanchangePrice,IsValid,Commodity_EN,IsBulk,MeteringMethod,DownloadDate,Flag,
                    BusinessType,ServerPartShop_ID,Commodity_Symbol,Commodity_Hotkey,Commodity_TypeCode
                    {0}) 
                Values ({1},'{2}','{3}',
                    '{4}','{5}','{6}',
                    '{7}','{8}',{9},
                    {10},{11},{12},
                    '{13}',{14},{15},
                    DateTime('{16}'),0,{17},{18},'{19}',
                    '{20}','{21}'
                    {22})",
                                (isUpdateUserType && commodiyList[i].UserdefinedType_ID.HasValue ? ",UserdefinedType_ID" : ""),
                                commodiyList[i].Commodity_ID, LocalConfig.Code_ServerPart, EscapeSqlText(commodiyList[i].Commodity_Type),
                                EscapeSqlText(commodiyList[i].Commodity_Code), EscapeSqlText(commodiyList[i].Commodity_Barcode), EscapeSqlText(commodiyList[i].Commodity_Name),
                                EscapeSqlText(commodiyList[i].Commodity_Rule), EscapeSqlText(commodiyList[i].Commodity_Unit), commodiyList[i].Commodity_RetailPrice,
                                commodiyList[i].Commodity_MemberPrice, commodiyList[i].CanchangePrice, commodiyList[i].Commodity_State,
                                EscapeSqlText(commodiyList[i].Commodity_EN), commodiyList[i].MeteringMethod, commodiyList[i].MeteringMethod,
                                commodiyList[i].Operate_Date, businessType, serverpartShopID, EscapeSqlText(commodiyList[i].Commodity_Symbol),
                                EscapeSqlText(commodiyList[i].Commodity_Hotkey), EscapeSqlText(commodiyList[i].CommodityType_Code), (isUpdateUserType && commodiyList[i].UserdefinedType_ID.HasValue ?
                                    string.Format(",{0}", commodiyList[i].UserdefinedType_ID) : "")));
                    addCount++;
                }
                else
                {
                    // A new item with state 0 is neither inserted nor updated; it only raises the
                    // ignored count.
                    invalidCount++;
                }

                // The state is shown by its Commodity_State enum name. A value that matches no
                // named member prints as its number.
                cmdContent += "[" + commodiyList[i].Commodity_Barcode + "]" + commodiyList[i].Commodity_Name + "，" +
                    string.Format("售价：{0}元，状态：{1}；\r\n", commodiyList[i].Commodity_RetailPrice,((Commodity_State)commodiyList[i].Commodity_State).ToString());
            }

            //执行操作写入了商品数据
            if (sqlList.Count > 0)
            {
                // One ExecuteSqlTran call for the whole list. For each item, any sale-line
                // rewrites come before its commodity statement, and items keep download order.
                SyBaseHelper.ExecuteSqlTran(sqlList);
            }
            
            cmdContent += string.Format("直连云端接口下载商品信息完成。共接收到{0}条；新增：{1}条；更新：{2}条；忽略无效商品(不下载)：{3}条。\r\n",
                commodiyList.Count, addCount, updateCount, invalidCount);
            return cmdContent;
        }

        #endregion

        #region 收银员工号信息下发

        /// <summary>
        /// 【本地<--云端】【Phase1】【按服务区下发】
        /// 收银员工号信息下发
        /// 1.数据格式：服务区编码/门店编码（9100000004/0001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueSellWorkerInfoToMachine(DateTime lastTime, ref string messageLog)
        {
            try
            {
                // The sell-worker watermark is the newest DOWNLOADDATE for this server part;
                // workers are downloaded per server part, not per shop.
                if (lastTime != DateTime.MinValue)
                {
                    lastTime = LocalConfig.QueryDataVersion("T_SELLWORKER", "DOWNLOADDATE", " SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + "'");
                }
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueSellWorkerInfoToMachine";
                string param = string.Format("ServerPartCode={0}&LastTime={1}",
                   LocalConfig.Code_ServerPart, lastTime);
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<SellWorkerModel> resultData = JsonConvert.DeserializeObject<ResultListModel<SellWorkerModel>>(response);
                if (resultData.Result_Code == 100)
                {
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueSellWorkerInfoToMachine, out _);
                    if (resultData.Result_Data.TotalCount > 0)
                    {
                        messageLog += UpdateSellWorker(resultData.Result_Data.List);
                    }
                    else
                    {
                        messageLog += "云端未产生新的收银员工号信息。\r\n";
                    }
                    return true;
                }
                else
                {
                    messageLog += "获取云端收银员工号信息失败。原因：" + resultData.Result_Desc + "\r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueSellWorkerInfoToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新收银员工号配置信息（本地表：T_SellWorker）
        /// </summary>
        /// <param name="sellWorker">收银员工号信息</param>
        /// <returns></returns>
        private static string UpdateSellWorker(List<SellWorkerModel> sellWorker)
        {
            int addCount = 0;
            int updateCount = 0;

            // Loads the existing worker codes for this server part once. Each incoming code is
            // matched against this list to choose update or insert.
            string queryString = @"Select SellWorkerCode From T_SellWorker 
                Where ServerPartCode = '" + LocalConfig.Code_ServerPart + "'";
            DataTable dt = SyBaseHelper.QueryOdbc(queryString).Tables[0];
            List<string> sharedSellWorkerCodes = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sharedSellWorkerCodes.Add(dt.Rows[i]["SellWorkerCode"].ToString());
            }
            List<string> sqlList = new List<string>();
            for (int i = 0; i < sellWorker.Count; i++)
            {
                if (sharedSellWorkerCodes.Contains(sellWorker[i].SellWorker_Code))
                {
                    // ID, name, rights, download date, state and password are overwritten from the
                    // cloud, keyed by server part and worker code.
                    sqlList.Add(string.Format(@"Update T_SellWorker Set SellWorker_ID = {0},
                        SellWorkerName = '{1}',ProwerRight = '{2}',
                        DownloadDate = DATETIME('{3}'),Valid = {4},
                        SellWorkerPassword = '{5}' 
                    Where ServerPartCode = '{6}' And SellWorkerCode = '{7}'",
                            sellWorker[i].SellWorker_ID, EscapeSqlText(sellWorker[i].SellWorker_Name),
                            EscapeSqlText(sellWorker[i].PowerRight), sellWorker[i].Operate_Date,
                            sellWorker[i].SellWorker_State, EscapeSqlText(sellWorker[i].SellWorker_Password),
                            LocalConfig.Code_ServerPart, EscapeSqlText(sellWorker[i].SellWorker_Code)));
                    updateCount++;
                }
                else
                {
                    // New workers are inserted with Flag 0 and the local server-part code.
                    sqlList.Add(string.Format(@"Insert Into T_SellWorker (SellWorker_ID,ServerPartCode,SellWorkerCode,
                        SellWorkerName,ProwerRight,DownloadDate,Flag,Valid,SellWorkerPassword) 
                    Values ({0},'{1}','{2}',
                        '{3}','{4}',DateTime('{5}'),
                        0,{6},'{7}')",
                            sellWorker[i].SellWorker_ID, LocalConfig.Code_ServerPart, EscapeSqlText(sellWorker[i].SellWorker_Code),
                            EscapeSqlText(sellWorker[i].SellWorker_Name), EscapeSqlText(sellWorker[i].PowerRight),
                            sellWorker[i].Operate_Date, sellWorker[i].SellWorker_State, EscapeSqlText(sellWorker[i].SellWorker_Password)));
                    addCount++;
                }
            }
            if (sqlList.Count > 0)
            {
                SyBaseHelper.ExecuteSqlTran(sqlList);
            }

            // Only the message text of this NotifyEventArgs is returned; its other properties are
            // not read here.
            NotifyEventArgs arg = new NotifyEventArgs
            {
                NotifyLoggerType = LoggerType.收银工号,
                NotifyLoggerTime = DateTime.Now,
                NotifyLoggerMessage = "直连云端接口下载收银员工号信息完成。" +
                string.Format("共接收到{0}条；新增：{1}条；更新：{2}条。\r\n", sellWorker.Count, addCount, updateCount),
                NotifyUploadState = true
            };
            return arg.NotifyLoggerMessage;
        }

        #endregion

        #region 稽核任务下发

        /// <summary>
        /// 【本地<--云端】【Phase2】
        /// 稽核任务下发
        /// 1.数据格式：服务区编码/商品编号（9100000004/58782）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueAuditTaskInfoToMachine(DateTime lastTime, ref string messageLog)
        {
            try
            {
                // This text is logged when the cloud succeeds but returns no tasks. It is composed
                // before lastTime is replaced, so it shows the value the caller passed.
                string failedLog = string.Format("本地获取稽核数据失败，指令时间：{0}，半个小时后重新获取。\r\n", lastTime);
                if (lastTime != DateTime.MinValue)
                {
                    // The watermark is the newest Operate_Date of tasks for this server part and
                    // the shop's business type.
                    lastTime = LocalConfig.QueryDataVersion("T_AuditTasks", "Operate_Date", " ServerpartCode = '" + LocalConfig.Code_ServerPart +
                        "' And BusinessType = '" + LocalConfig.ShopInfo.BusinessType + "'");
                }
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueAuditTaskInfoToMachine";
                string param = "ServerPartCode=" + LocalConfig.Code_ServerPart +
                    string.Format("&BusinessType={0}&LastTime={1}", LocalConfig.ShopInfo.BusinessType, lastTime);
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<AuditTaskModel> resultData = JsonConvert.DeserializeObject<ResultListModel<AuditTaskModel>>(response);
                if (resultData.Result_Code == 100)
                {
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueAuditTaskInfoToMachine, out _);
                    if (resultData.Result_Data.TotalCount > 0)
                    {
                        messageLog += UpdateAuditTask(resultData.Result_Data.List, LocalConfig.ShopInfo.BusinessType);
                    }
                    else
                    {
                        messageLog += failedLog;
                    }
                    return true;
                }
                else
                {
                    messageLog += "云端获取稽核任务信息失败。原因：" + resultData.Result_Desc;
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueAuditTaskInfoToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新云端下发的稽核任务配置信息（本地表：T_AuditTasks）
        /// </summary>
        /// <param name="auditTask">稽核任务实体集合</param>
        /// <param name="businessType">门店业态</param>
        /// <returns></returns>
        private static string UpdateAuditTask(List<AuditTaskModel> auditTask, string businessType)
        {
            int addCount = 0;
            int updateCount = 0;

            // Loads the existing task IDs for this server part and business type once, to split
            // incoming tasks into updates and inserts.
            string queryString = @"Select AuditTasks_ID From T_AuditTasks 
                Where ServerPartCode = " + LocalConfig.Code_ServerPart + " And BusinessType = '" + businessType + "'";
            DataTable dt = SyBaseHelper.QueryOdbc(queryString).Tables[0];
            List<decimal> sharedAuditTaskIDs = new List<decimal>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sharedAuditTaskIDs.Add((decimal)dt.Rows[i]["AuditTasks_ID"]);
            }
            List<string> sqlList = new List<string>();
            for (int i = 0; i < auditTask.Count; i++)
            {
                if (sharedAuditTaskIDs.Contains(auditTask[i].AuditTask_ID))
                {
                    // A missing end date or end time is written as NULL. A present end date is
                    // wrapped in DateTime('...'), and an end time is written as a bare number.
                    // AuditTask_State is stored in AuditTasks_IsValid.
                    sqlList.Add(string.Format(@"Update T_AuditTasks 
                        Set AuditTasks_StartDate = DateTime('{0}'),
                            AuditTasks_EndDate = {1},
                            AuditTasks_IsValid = {2},
                            StratTime = {3},
                            EndTime = {4},
                            Operate_Date = DateTime('{5}') 
                        Where AuditTasks_ID = {6} And 
                            ServerpartCode = {7} And 
                            BusinessType = '{8}'",
                            auditTask[i].AuditTask_StartDate, (!auditTask[i].AuditTask_EndDate.HasValue ? "Null" : "DateTime('" + auditTask[i].AuditTask_EndDate.Value + "')"),
                            auditTask[i].AuditTask_State, auditTask[i].AuditTask_StartTime,
                            (!auditTask[i].AuditTask_EndTime.HasValue ? "Null" : auditTask[i].AuditTask_EndTime.Value.ToString()),
                            auditTask[i].Operate_Date, auditTask[i].AuditTask_ID,
                            LocalConfig.Code_ServerPart, businessType));
                    updateCount++;
                }
                else
                {
                    // Inserted tasks get the fixed AuditTasks_Type 2000, while updates leave the
                    // type column untouched.
                    sqlList.Add(string.Format(@"Insert Into T_AuditTasks (AuditTasks_ID,ServerpartCode,
                            BusinessType,AuditTasks_StartDate,AuditTasks_EndDate,StratTime,EndTime,
                            AuditTasks_Type,AuditTasks_IsValid,Operate_Date) 
                        Values({0},'{1}','{2}',
                            DateTime('{3}'),{4},
                            {5},{6},2000,
                            {7},DateTime('{8}'))",
                            auditTask[i].AuditTask_ID, LocalConfig.Code_ServerPart, businessType,
                            auditTask[i].AuditTask_StartDate, (!auditTask[i].AuditTask_EndDate.HasValue ? "Null" : "DateTime('" + auditTask[i].AuditTask_EndDate.Value + "')"),
                            auditTask[i].AuditTask_StartTime,
                            (!auditTask[i].AuditTask_EndTime.HasValue ? "Null" : auditTask[i].AuditTask_EndTime.Value.ToString()),
                            auditTask[i].AuditTask_State, auditTask[i].Operate_Date));
                    addCount++;
                }
            }
            if (sqlList.Count > 0)
            {
                SyBaseHelper.ExecuteSqlTran(sqlList);
            }

            NotifyEventArgs arg = new NotifyEventArgs
            {
                NotifyLoggerType = LoggerType.指令稽核,
                NotifyLoggerTime = DateTime.Now,
                NotifyLoggerMessage = "直连云端接口下载稽核任务信息完成。" + string.Format("共接收到{0}条；新增：{1}条；更新：{2}条。\r\n",
                    auditTask.Count, addCount, updateCount),
                NotifyUploadState = true
            };
            return arg.NotifyLoggerMessage;
        }

        #endregion

        #region 促销活动信息下发

        /// <summary>
        /// 【本地<--云端】【Phase1】
        /// 促销活动信息下发
        /// 1.数据格式：服务区编码/门店编码/促销活动编码（9100000004/0001/001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssuePromotionToMachine(DateTime lastTime, ref string messageLog)
        {
            // There is no try/catch here. A failed request, an unreadable response or a database
            // error propagates to the caller instead of being logged. The watermark is the newest
            // PROMOTION_DATE for this server part and shop.
            if (lastTime != DateTime.MinValue)
            {
                //按服务区和门店查询
                lastTime = LocalConfig.QueryDataVersion("T_PROMOTION_NEW", "PROMOTION_DATE", " SERVERPARTCODE = '" + LocalConfig.Code_ServerPart + "' AND SHOPCODE = '" + LocalConfig.Code_Shop + "'");
            }
            string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssuePromotionToMachine";
            string param = "ServerPartCode=" + LocalConfig.Code_ServerPart +
                string.Format("&ServerPartShopCode={0}&LastTime={1}", LocalConfig.Code_Shop, lastTime);
            string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
            ResultListModel<PromotionModel> resultData = JsonConvert.DeserializeObject<ResultListModel<PromotionModel>>(response);
            if (resultData.Result_Code == 100)
            {
                LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssuePromotionToMachine, out _);
                if (resultData.Result_Data.TotalCount > 0)
                {
                    messageLog += UpdatePromotion(resultData.Result_Data.List);
                }
                else
                {
                    messageLog += "云端未产生新的促销活动信息。\r\n";
                }
                return true;
            }
            else
            {
                messageLog += "获取云端促销活动信息失败。原因：" + resultData.Result_Desc + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新云端下发的促销活动配置信息（本地表：T_Promotion）
        /// </summary>
        /// <param name="promotion"></param>
        /// <returns></returns>
        private static string UpdatePromotion(List<PromotionModel> promotion)
        {
            int addCount = 0;
            int updateCount = 0;
            // Holds one line for each promotion that arrives with state 0, followed by the totals.
            string cmdContent = "";
            string queryString = @"Select Promotion_ID From T_Promotion_New 
                Where ServerPartCode = '" + LocalConfig.Code_ServerPart + "' And ShopCode = '" + LocalConfig.Code_Shop + "'";
            DataTable dt = SyBaseHelper.QueryOdbc(queryString).Tables[0];
            List<decimal> sharedPromotionIDs = new List<decimal>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sharedPromotionIDs.Add((decimal)dt.Rows[i]["Promotion_ID"]);
            }
            List<string> sqlList = new List<string>();
            for (int i = 0; i < promotion.Count; i++)
            {
                // Matched only against local promotion IDs of this server part and shop. Both
                // branches write the downloaded fields with text escaped, and the amount fields
                // are stored as quoted text.
                if (sharedPromotionIDs.Contains(promotion[i].Promotion_ID))
                {
                    sqlList.Add(string.Format(@"Update T_Promotion_New 
                    Set Promotion_StartDate = DateTime('{0}'),
                        Promotion_EndDate = DateTime('{1}'),
                        Promotion_Type = {2},
                        Promotion_Name = '{3}',
                        Ticket_Prefix = '{4}',
                        Commodity_Main = '{5}',
                        Commodity_MainAmount = '{6}',
                        Commodity_Auxiliary = '{7}',
                        Commodity_AuxiliaryAmount = '{8}',
                        Promotion_Explain = '{9}',
                        Promotion_State = {10},
                        Promotion_Date = DateTime('{11}')
                    Where Promotion_ID = {12} And 
                        ServerPartCode = '{13}' And ShopCode = '{14}'",
                            promotion[i].Promotion_StartDate, promotion[i].Promotion_EndDate,
                            promotion[i].Promotion_Type, EscapeSqlText(promotion[i].Promotion_Name),
                            EscapeSqlText(promotion[i].Ticket_Prefix), EscapeSqlText(promotion[i].Commodity_Main),
                            EscapeSqlText(promotion[i].Commodity_MainAmount), EscapeSqlText(promotion[i].Commodity_Auxiliary),
                            EscapeSqlText(promotion[i].Commodity_AuxiliaryAmount), EscapeSqlText(promotion[i].Promotion_Explain),
                            promotion[i].Promotion_State, promotion[i].Operate_Date,
                            promotion[i].Promotion_ID, LocalConfig.Code_ServerPart,
                            LocalConfig.Code_Shop));
                    updateCount++;
                }
                else
                {
                    sqlList.Add(string.Format(@"Insert Into T_Promotion_New (Promotion_ID,ServerPartCode,
                        ShopCode,Promotion_StartDate,Promotion_EndDate,Promotion_Type,Promotion_Name,
                        Ticket_Prefix,Commodity_Main,Commodity_MainAmount,Commodity_Auxiliary,
                        Commodity_AuxiliaryAmount,Promotion_Explain,Promotion_State,Promotion_Date) 
                    Values ({0},'{1}','{2}',
                        DateTime('{3}'),DateTime('{4}'),
                        {5},'{6}','{7}',
                        '{8}','{9}',
                        '{10}','{11}',
                        '{12}',{13},DateTime('{14}'))",
                            promotion[i].Promotion_ID, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop,
                            promotion[i].Promotion_StartDate, promotion[i].Promotion_EndDate,
                            promotion[i].Promotion_Type, EscapeSqlText(promotion[i].Promotion_Name),
                            EscapeSqlText(promotion[i].Ticket_Prefix), EscapeSqlText(promotion[i].Commodity_Main),
                            EscapeSqlText(promotion[i].Commodity_MainAmount), EscapeSqlText(promotion[i].Commodity_Auxiliary),
                            EscapeSqlText(promotion[i].Commodity_AuxiliaryAmount), EscapeSqlText(promotion[i].Promotion_Explain),
                            promotion[i].Promotion_State, promotion[i].Operate_Date));
                    addCount++;
                }
                // Promotions with state 0 are still written with that state, and they are also
                // announced twice: once in the returned text and once through
                // CloudLogger.SocketLoggerNotifyEvent with a null sender. These notices go out
                // before the batch is executed.
                if (promotion[i].Promotion_State == 0)
                {
                    cmdContent += "[" + promotion[i].Promotion_Explain + "]促销活动状态：无效；\r\n";
                    CloudLogger.SocketLoggerNotifyEvent(null, new NotifyEventArgs
                    {
                        NotifyUploadState = true,
                        NotifyLoggerTime = DateTime.Now,
                        NotifyLoggerType = LoggerType.促销活动,
                        NotifyLoggerMessage = "[" + promotion[i].Promotion_Explain + "]促销活动状态：无效"
                    });
                }
            }
            if (sqlList.Count > 0)
            {
                SyBaseHelper.ExecuteSqlTran(sqlList);
            }

            cmdContent += string.Format("直连云端接口下载促销活动信息完成。共接收到{0}条；新增：{1}条；更新：{2}条。\r\n",
                promotion.Count, addCount, updateCount);
            return cmdContent;
        }

        #endregion

        #region 服务器配置信息下发

        /// <summary>
        /// 【本地<--云端】【Phase1】
        /// 服务器配置信息下发
        /// 1.数据格式：服务区编码/门店编码/促销活动编码（9100000004/0001/001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueConfigurationToMachine(ref string messageLog)
        {
            try
            {
                string mac = LocalConfig.MacAddress;
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueConfigurationToMachine";
                string param = "ServerPartCode=" + LocalConfig.Code_ServerPart +
                    "&ServerPartShopCode=" + LocalConfig.Code_Shop + "&MachineMacAddress=" + mac;
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<ConfigurationModel> resultData = JsonConvert.DeserializeObject<ResultListModel<ConfigurationModel>>(response);
                if (resultData.Result_Code == 100)
                {
                    // The request sent LocalConfig.MacAddress along with the shop codes, so the
                    // cloud can return settings meant for this machine.
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueConfigurationToMachine, out _);
                    if (resultData.Result_Data.TotalCount > 0)
                    {
                        messageLog += UpdateConfiguration(resultData.Result_Data.List);
                    }
                    else
                    {
                        messageLog += "云端未下发新的收银参数配置信息。\r\n";
                    }
                    return true;
                }
                else
                {
                    messageLog += "获取云端收银参数配置信息失败。原因：" + resultData.Result_Desc + "\r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueConfigurationToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 更新云端下发的收银参数配置信息（配置文件：LocalConfig）
        /// </summary>
        /// <param name="configuration">下发的配置信息</param>
        /// <returns></returns>
        private static string UpdateConfiguration(List<ConfigurationModel> configuration)
        {
            int successCount = 0;
            int failedCount = 0;
            for (int i = 0; i < configuration.Count; i++)
            {
                // Names in this list are never overwritten from the cloud. The incoming name is
                // upper-cased before the check, so serverpartcode and SERVERPARTCODE are both
                // skipped.
                string hasPre = "SERVERPARTCODE,SHOPCODE,MACHINECODE,SERVER_CONNAME,SERVER_DBPASS,SERVER_DBUSER,SERVER_DBNAME," +
                    "SERVER_DBPORT,SERVER_IP,SERVICE_PORT,SERVICE_PORT2,SERVICE_PORT3,SERVICE_PORT4,SERVICE_PORT5," +
                    "MOBILEPAYOPERATORS,DATASERVICEPORT";
                if (!hasPre.Split(',').Contains(configuration[i].Configuration_Name.ToUpper()))//这些参数下发后重启时会出问题，不在此更新
                {
                    LocalConfig.UpdateLocalConfig(configuration[i].Configuration_Name, configuration[i].Configuration_Values);
                }
                // Skipped names also count as successes, so the success count equals the number of
                // records received.
                successCount++;
            }
            NotifyEventArgs arg = new NotifyEventArgs
            {
                NotifyLoggerType = LoggerType.机器配置,
                NotifyLoggerTime = DateTime.Now,
                NotifyLoggerMessage = "直连云端接口下载收银参数配置信息完成。" +
                string.Format("共接收到{0}条；成功：{1}条；失败：{2}条。\r\n", configuration.Count, successCount, failedCount),
                NotifyUploadState = true
            };
            return arg.NotifyLoggerMessage;
        }

        #endregion

        #region 移动支付信息下发

        /// <summary>
        /// 【本地<--云端】【Phase1】
        /// 移动支付信息下发
        /// 1.数据格式：服务区编码/门店编码（9100000004/0001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueMobileConfigToMachine(ref string messageLog)
        {
            try
            {
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueMobileConfigToMachine";
                string param = "ServerpartCode=" + LocalConfig.Code_ServerPart +
                    "&ServerpartShopCode=" + LocalConfig.Code_Shop;
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<MobilePayConfigModel> resultData = JsonConvert.DeserializeObject<ResultListModel<MobilePayConfigModel>>(response);
                if (resultData.Result_Code == 100)
                {
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueMobileConfigToMachine, out _);
                    if (resultData.Result_Data.TotalCount > 0)
                    {
                        messageLog += SaveMobilePayConfiguration(resultData.Result_Data.List);
                    }
                    else
                    {
                        messageLog += "云端未下发新的移动支付交易参数信息。\r\n";
                    }
                    return true;
                }
                else
                {
                    messageLog += "获取云端移动支付交易参数信息失败。原因：" + resultData.Result_Desc + "\r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueMobileConfigToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 保存移动支付配置信息（本地表：T_MobilePayConfig）
        /// </summary>
        /// <param name="mobilePayConfig"></param>
        /// <returns></returns>
        private static string SaveMobilePayConfiguration(List<MobilePayConfigModel> mobilePayConfig)
        {
            int addCount = 0;
            int updateCount = 0;
            List<string> sqlList = new List<string>();

            // The main channel comes from local configuration, with 1002 as the default when the
            // setting is absent. It is parsed into MobilePayOperators, and a value Enum.Parse
            // cannot read throws out of this method.
            string mobilePayOperators = LocalConfig.GetLocalConfig("MobilePayOperators", "1002");
            MobilePayOperators mpo = (MobilePayOperators)Enum.Parse(typeof(MobilePayOperators), mobilePayOperators);
            string hbdesc = "";

            // Loads the existing config IDs once. Each record is then checked against them with
            // DataTable.Select, using the ID as a quoted literal.
            string querysql = @"Select MobilePayConfig_ID From T_MobilePayConfig";
            DataTable dt = SyBaseHelper.QueryOdbc(querysql).Tables[0];
            for (int i = 0; i < mobilePayConfig.Count; i++)
            {
                // Each record's Payment_Channel is formatted without decimals and parsed as a
                // MobilePayOperators value. Channels other than the main one are collected by
                // their enum description into the backup-channel text, joined with 、.
                MobilePayOperators tmp = (MobilePayOperators)Enum.Parse(typeof(MobilePayOperators), mobilePayConfig[i].Payment_Channel.ToString("F0"));
                //与主通道不同的为备用通道
                if (mobilePayConfig[i].Payment_Channel != (int)mpo)
                {
                    hbdesc += (string.IsNullOrWhiteSpace(hbdesc) ? "" : "、") + EnumHelper.GetEnumDesc(tmp);
                }

                //查询通道下发信息是否在配置信息存在（过滤）
                if (dt.Select(string.Format("MobilePayConfig_ID = '{0}'", mobilePayConfig[i].MobileConfig_Id)).Length > 0)
                {
                    // Reached when the downloaded MobileConfig_Id already exists locally. The row
                    // is rewritten with this machine's server-part and shop codes and the escaped
                    // merchant data.
                    sqlList.Add(string.Format(@"Update T_MobilePayConfig 
                        Set ServerpartCode = '{0}',
                            ShopCode = '{1}',
                            MobilePayOperator = {2},
                            MerchantCode = '{3}',
                            MerchantAppid = '{4}',
                            MerchantKey = '{5}',
                            MerchantPosCode = '{6}',
                            MerchantShopCode = '{7}',
                            MobilePayOperatorUrl = '{8}',
                            MobilePayConfig_State = {9},
                            Operate_Date = DateTime('{10}')
                        Where MobilePayConfig_ID = {11}",
                        LocalConfig.Code_ServerPart, LocalConfig.Code_Shop,
                        mobilePayConfig[i].Payment_Channel, EscapeSqlText(mobilePayConfig[i].Business_Code),
                        EscapeSqlText(mobilePayConfig[i].Business_AppId), EscapeSqlText(mobilePayConfig[i].Business_Key),
                        EscapeSqlText(mobilePayConfig[i].Business_CounterNum), EscapeSqlText(mobilePayConfig[i].Business_BranchNo),
                        EscapeSqlText(mobilePayConfig[i].Channel_Url), mobilePayConfig[i].MobileConfig_State,
                        mobilePayConfig[i].Operate_Date, mobilePayConfig[i].MobileConfig_Id));
                    updateCount++;
                }
                else
                {
                    sqlList.Add(string.Format(@"Insert Into T_MobilePayConfig (MobilePayConfig_ID,
                            ServerpartCode,ShopCode,MobilePayOperator,MerchantCode,
                            MerchantAppid,MerchantKey,MerchantPosCode,MerchantShopCode,
                            MobilePayOperatorUrl,MobilePayConfig_State,Operate_Date) 
                        Values({0},'{1}',
                            '{2}',{3},
                            '{4}','{5}',
                            '{6}','{7}',
                            '{8}','{9}',
                            {10},DateTime('{11}'))",
                        mobilePayConfig[i].MobileConfig_Id, LocalConfig.Code_ServerPart, LocalConfig.Code_Shop,
                        mobilePayConfig[i].Payment_Channel, EscapeSqlText(mobilePayConfig[i].Business_Code), EscapeSqlText(mobilePayConfig[i].Business_AppId),
                        EscapeSqlText(mobilePayConfig[i].Business_Key), EscapeSqlText(mobilePayConfig[i].Business_CounterNum), EscapeSqlText(mobilePayConfig[i].Business_BranchNo),
                        EscapeSqlText(mobilePayConfig[i].Channel_Url), mobilePayConfig[i].MobileConfig_State, mobilePayConfig[i].Operate_Date));
                    addCount++;
                }

            }
            if (sqlList.Count > 0)
            {
                SyBaseHelper.ExecuteSqlTran(sqlList);
            }
            // The summary names the main channel, then either the backup channels or 无 when every
            // record uses the main channel.
            NotifyEventArgs arg = new NotifyEventArgs
            {
                NotifyLoggerType = LoggerType.移动支付参数配置,
                NotifyLoggerTime = DateTime.Now,
                NotifyLoggerMessage = "直连云端接口下载移动支付交易参数完成。" +
                string.Format("共接收到{0}条；新增：{1}条；更新：{2}条。", mobilePayConfig.Count, addCount, updateCount)+
                "支付主通道："+ EnumHelper.GetEnumDesc(mpo) + "；备用通道：" + (string.IsNullOrWhiteSpace(hbdesc) ? "无" : hbdesc) + "\r\n",
                NotifyUploadState = true
            };
            return arg.NotifyLoggerMessage;
        }

        #endregion

        #region 线上订单下发

        /// <summary>
        /// 【本地<--云端】【Phase1】
        /// 线上订单下发【前提：点击刷新。后续状态修改均通过输入单号进行操作】【上传机器码/服务区/门店，按单号下发】
        /// 1.数据格式：单票单号（251701/000001422/001）
        /// </summary>
        /// <param name="messageLog">下载信息日志</param>
        /// <returns></returns>
        public static bool IssueOnlineBillToMachine(string saleBillCode, ref string messageLog)
        {
            try
            {
                string url = LocalConfig.Cloud_ApiServerUri + "/WebSocket/IssueOnlineBillToMachine";
                string param = "SaleBillCode=" + saleBillCode;
                // The bill code joins LocalConfig.List_OnlineOrderDown before the request, without
                // duplicates. It leaves only after a successful save. An unknown code, a failed
                // request or a failed save all keep it in the list.
                if (!LocalConfig.List_OnlineOrderDown.Contains(saleBillCode))
                {
                    LocalConfig.List_OnlineOrderDown.Add(saleBillCode);
                }
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultDataModel<OnlineBillModel> resultData = JsonConvert.DeserializeObject<ResultDataModel<OnlineBillModel>>(response);
                //【成功下发】【下发结果为空不显示】【下发结果异常或其他原因也不显示+日志】
                if (resultData.Result_Code == 100)
                {
                    LocalConfig.TableDataTypeList.TryRemove(TableDataType.IssueOnlineBillToMachine, out _);
                    // A bill counts as found only when data is present and carries a SaleBill_ID.
                    if (resultData.Result_Data != null && resultData.Result_Data.SaleBill_ID.HasValue)
                    {
                        bool isSuccess = SaveOnlineBill(resultData.Result_Data, ref messageLog);
                        if (isSuccess)
                        {
                            // Runs only after a successful save: the new-order flag is raised, the
                            // order counter grows by one, and the code leaves the list. This also
                            // happens when SaveOnlineBill found the bill already stored and wrote
                            // nothing.
                            LocalConfig.IsNewOnlineOrder = true;//下载成功并记录到本地后，再报警
                            LocalConfig.Count_OnlineOrder++;
                            LocalConfig.List_OnlineOrderDown.Remove(saleBillCode);
                        }
                        return isSuccess;
                    }
                    else
                    {
                        // A bill the cloud cannot find still returns true, so callers do not treat
                        // it as an error.
                        messageLog += "云端未查询到单号【" + saleBillCode + "】的订单信息。\r\n";
                        //可能订单还未录入，此处不需要让订单从队列中清理掉
                        return true;
                    }
                }
                else
                {
                    messageLog += "在线订单【" + saleBillCode + "】下载失败。失败原因：" + resultData.Result_Desc;
                    return false;
                }
            }
            catch (Exception ex)
            {
                messageLog += "/WebSocket/IssueOnlineBillToMachine接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 保存单票信息（本地表：T_SaleBill、T_SaleDetail）
        /// </summary>
        /// <param name="onlineBill"></param>
        /// <returns></returns>
        private static bool SaveOnlineBill(OnlineBillModel onlineBill, ref string messageLog)
        {
            // Becomes Channel_Type when the bill has no Pay_Method.
            int tradingState = 1;//默认交易类型
            List<string> sqlList = new List<string>();
            try
            {
                string sql = string.Format(@"SELECT SALEBILL_ID,SALEBILL_CODE,SALEBILL_STATE,MAKE_DATE 
                FROM T_SALEBILL WHERE SALEBILL_CODE = '{0}'", EscapeSqlText(onlineBill.SaleBill_Code));
                DataTable dt = SyBaseHelper.QueryOdbc(sql).Tables[0];
                // Duplicate guard: header and details are written only when no local T_SALEBILL
                // row has this code. For an existing bill nothing is written, and the method still
                // returns true.
                if (dt.Rows.Count == 0)
                {
                    // The header is inserted with SaleBill_Type fixed at 6000 and the local
                    // server-part and shop codes. A missing Coupon_Amount becomes NULL.
                    sqlList.Add(string.Format(@"Insert Into T_SaleBill (SaleBill_ID,SaleBill_Code,Membership_ID,SaleBill_Type,
                        Table_Number,Take_Type,Serverpart_Code,ShopCode,Order_Person,Order_PersonTel,Order_Date,
                        Reservation_Date,Record_Count,Total_Count,Order_Amount,SaleBill_State,SaleBill_Desc,
                        Coupon_Amount,Pay_Amount,Channel_Type,Pack_Type,Pack_Amount) 
                    Values ({0},'{1}',{2},6000,
                        '{3}',{4},'{5}','{6}',
                        '{7}','{8}',DateTime('{9}'),
                        DateTime('{10}'),{11},{12},
                        {13},{14},'{15}',
                        {16},
                        {17},{18},
                        {19},{20})",
                        onlineBill.SaleBill_ID, EscapeSqlText(onlineBill.SaleBill_Code), onlineBill.Membership_ID,
                        EscapeSqlText(onlineBill.Table_Number), onlineBill.Take_Type,LocalConfig.Code_ServerPart,
                        LocalConfig.Code_Shop, EscapeSqlText(onlineBill.Order_Person), EscapeSqlText(onlineBill.Order_PersonTel),
                        onlineBill.Order_Date, onlineBill.Reservation_Date, onlineBill.Record_Count,
                        onlineBill.Total_Count, onlineBill.Order_Amount, onlineBill.SaleBill_State,
                        EscapeSqlText(onlineBill.SaleBill_Desc), (!onlineBill.Coupon_Amount.HasValue ? "NULL" : onlineBill.Coupon_Amount.Value.ToString()),
                        onlineBill.Pay_Amount, (!onlineBill.Pay_Method.HasValue ? tradingState : onlineBill.Pay_Method),
                        onlineBill.Pack_Type, onlineBill.Pack_Amount));
                    // Each detail keeps the SaleBill_ID carried by the detail itself. A null
                    // SaleDetailList throws before anything runs, so the catch reports the bill as
                    // failed and nothing is written.
                    for (int i = 0; i < onlineBill.SaleDetailList.Count; i++)
                    {
                        sqlList.Add(string.Format(@"Insert Into T_SaleDetail (SaleDetail_ID,SaleBill_ID,Commodity_ID,
                            Commodity_Code,Commodity_Name,Commodity_Barcode,Commodity_Unit,
                            Commodity_Rule,Order_Count,Average_Price,Discount_Amount,Order_Amount,SaleDetail_Desc) 
                        Values ({0},{1},
                            {2},'{3}',
                            '{4}','{5}',
                            '{6}','{7}',
                            {8},{9},
                            {10},{11},
                            '{12}')",
                            onlineBill.SaleDetailList[i].SaleDetail_ID, onlineBill.SaleDetailList[i].SaleBill_ID,
                            onlineBill.SaleDetailList[i].Commodity_ID, EscapeSqlText(onlineBill.SaleDetailList[i].Commodity_Code),
                            EscapeSqlText(onlineBill.SaleDetailList[i].Commodity_Name), EscapeSqlText(onlineBill.SaleDetailList[i].Commodity_BarCode),
                            EscapeSqlText(onlineBill.SaleDetailList[i].Commodity_Unit), EscapeSqlText(onlineBill.SaleDetailList[i].Commodity_Rule),
                            onlineBill.SaleDetailList[i].Order_Count, onlineBill.SaleDetailList[i].Average_Price,
                            onlineBill.SaleDetailList[i].Discount_Amount, onlineBill.SaleDetailList[i].Order_Amount,
                            EscapeSqlText(onlineBill.SaleDetailList[i].SaleDetail_Desc)));
                    }
                }
                // Header and all details are sent in a single ExecuteSqlTran call.
                if (sqlList.Count > 0)
                {
                    SyBaseHelper.ExecuteSqlTran(sqlList);
                }
                messageLog += "直连云端接口下载线上订单信息完成。\r\n";
                return true;
            }
            catch (Exception ex)
            {
                messageLog += "在线订单【" + onlineBill.SaleBill_Code + "】下载失败。错误信息：" + ex.Message + "。";
                return false;
            }
        }

        #endregion

        #region 数据传输差异处理

        /// <summary>
        /// 数据传输差异处理
        /// </summary>
        public static void BusinessLogCheck()
        {
            // Ratio limit for the check below: a record is resent when its sales amount divided by
            // its cash amount exceeds 1.
            int channelAmounDiffValue = 1;//金额差异阈值
            string logStr = "";
            try
            {
                string url = LocalConfig.Cloud_ApiServerUri + "/BusinessLog/GetBusinessLogList";
                string param = "ServerpartCode=" + LocalConfig.Code_ServerPart + "&ShopCode=" + LocalConfig.Code_Shop +
                    "&MachineCode=" + LocalConfig.Code_Machine + "&CheckState=0";
                string response = HttpHelper.HttpPost(param, url + "?" + param, "application/x-www-form-urlencoded", 0);
                ResultListModel<BusinessLogModel> resultData = JsonConvert.DeserializeObject<ResultListModel<BusinessLogModel>>(response);
                // The response is used without checking Result_Code. A missing Result_Data or List
                // throws, and the catch logs it.
                if (resultData.Result_Data.List.Count > 0)
                {
                        logStr += string.Format("查询到服务器上有{0}条数据传输差异记录，开始进行异常日志数据处理\r\n", resultData.Result_Data.List.Count);
                        // Records are processed only when their count differs from the count
                        // stored last time. A list of the same length, even with different
                        // records, is treated as nothing new. Count_BusinessLog is updated only
                        // after processing.
                        if (LocalConfig.Count_BusinessLog != resultData.Result_Data.List.Count)
                        {
                            foreach (BusinessLogModel businessLog in resultData.Result_Data.List)
                            {
                                logStr += "日志内容：" + businessLog.BusinessLog_Content + "\r\n";
                                switch (businessLog.BusinessLog_Type)
                                {
                                    case 1:
                                        // Type 1 records are acted on only when Daily_Amount is
                                        // missing or zero.
                                        if (businessLog.Daily_Amount == null || businessLog.Daily_Amount == 0)
                                        {
                                            // Statistics_Date must print as exactly eight digits
                                            // in yyyyMMdd form. The range runs from that day's
                                            // midnight to one second before the next midnight,
                                            // 23:59:59. Any other form throws and aborts the
                                            // remaining records.
                                            DateTime dtStart = DateTime.ParseExact(businessLog.Statistics_Date.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture);
                                            DateTime dtEnd = dtStart.AddDays(1).AddSeconds(-1);
                                            BusinessLogToNaturalDay(dtStart, dtEnd, ref logStr);
                                            logStr += "重传自然日数据文件，日志内容：" + businessLog.BusinessLog_Content + "\r\n";
                                        }
                                        break;
                                    case 100000:
                                    case 205000:
                                    case 705000:
                                        {
                                            // Resend when Sale_Amount is missing or zero, or when
                                            // cash is positive and Sale_Amount / Cashpay_Amount >
                                            // 1. Sales 150 with cash 100 gives 1.5 and is resent;
                                            // sales 80 with cash 100 gives 0.8 and is not. A zero,
                                            // negative or missing cash amount skips the ratio
                                            // test.
                                            if (!businessLog.Sale_Amount.HasValue || businessLog.Sale_Amount == 0 ||
                                                (businessLog.Cashpay_Amount > 0 && businessLog.Sale_Amount / businessLog.Cashpay_Amount > channelAmounDiffValue))
                                            {
                                                // For these types Statistics_Date must print as
                                                // fourteen digits in yyyyMMddHHmmss form, the exact
                                                // end time of the end-account to resend.
                                                DateTime endAccountDate = DateTime.ParseExact(businessLog.Statistics_Date.ToString(), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                                BusinessLogToEndaccount(endAccountDate, ref logStr);
                                                logStr += "重传日结单品数据文件，日志内容：" + businessLog.BusinessLog_Content + "\r\n";
                                            }
                                        }
                                        break;
                                }
                            }
                            // Stored only after the loop completes. An exception inside the loop
                            // leaves the old count, so the same records are processed again on the
                            // next call.
                            LocalConfig.Count_BusinessLog = resultData.Result_Data.List.Count;
                        }
                        else
                        {
                            logStr += "服务端没有产生新的数据传输差异记录\r\n";
                        }
                    }
                    else
                    {
                        logStr += "本次查询无数据传输差异记录\r\n";
                        // With no records the stored count becomes 0, so any later non-empty list
                        // counts as new.
                        LocalConfig.Count_BusinessLog = resultData.Result_Data.List.Count;
                    }
                }
            catch (Exception ex)
            {
                logStr += "数据传输异常日志查询处理失败。原因：" + ex.Message + "\r\n";
            }
            // All collected text is written in one log call, whether processing succeeded or
            // failed.
            LoggerHelper.WriteLogger(logStr);
        }

        /// <summary>
        /// 重传日结单品数据文件
        /// </summary>
        /// <param name="date_EndDate"></param>
        /// <param name="messageLog"></param>
        private static void BusinessLogToEndaccount(DateTime date_EndDate, ref string messageLog)
        {
            // Looks for this machine's type 1 end-account whose EndDate equals the given time to
            // the second.
            string sql = string.Format(@"Select Endaccount_Code,StartDate,EndDate From T_Endaccount_New 
                Where ServerpartCode = '{0}' And 
                    ShopCode = '{1}' And 
                    MachineCode = '{2}' And 
                    EndDate = DateTime('{3}') And 
                    Endaccount_Type = {4}",
                LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                date_EndDate.ToString("yyyy/MM/dd HH:mm:ss"), 1);
            DataTable dt = SyBaseHelper.QueryOdbc(sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                // The file name is the server-part, shop and machine codes, then the end time as
                // yyyyMMddHHmmss, then _ReEndAccount.zip. Any T_DataFileUpload row with that name
                // is deleted before the file is recreated.
                string fileName = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine + date_EndDate.ToString("yyyyMMddHHmmss") + "_ReEndAccount.zip";
                SyBaseHelper.ExecuteSqlTran(@"Delete From T_DataFileUpload 
                    Where DataFileUpload_Name = '" + fileName + "'");
                DateTime dt_StartTime = (DateTime)dt.Rows[0]["StartDate"];
                string endAccountCode = dt.Rows[0]["Endaccount_Code"].ToString();
                // Only the first matching row is used. Its code and StartDate, together with the
                // given end time, define what RecreateEndDataZipFile packs again.
                ZipFileEndaccountData.RecreateEndDataZipFile(endAccountCode, dt_StartTime, date_EndDate, ref messageLog);
                messageLog += string.Format("日结账期为【{0}】的数据压缩文件已重新生成，稍后将自动上传到服务器\r\n", date_EndDate);
            }
            else
            {
                //收银机本地清了60天前的数据
                messageLog += string.Format("收银机中超过60天的数据已经被清理，无数据可传,未查询到账期为【{0}】的日结数据", date_EndDate);
            }
        }

        /// <summary>
        /// 重传自然日数据文件
        /// </summary>
        /// <param name="date_StartDay"></param>
        /// <param name="date_EndDay"></param>
        /// <param name="messageLog"></param>
        private static void BusinessLogToNaturalDay(DateTime date_StartDay, DateTime date_EndDay, ref string messageLog)
        {
            // Checks whether a type 2 end-account starting exactly at that day's midnight exists
            // for this machine.
            string sql = string.Format(@"Select 1 From T_Endaccount_New 
                Where ServerpartCode = '{0}' And 
                    ShopCode = '{1}' And 
                    MachineCode = '{2}' And 
                    StartDate = DateTime('{3}') And 
                    Endaccount_Type = {4}",
                LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                date_StartDay.ToString("yyyy/MM/dd HH:mm:ss"), 2);
            if (SyBaseHelper.QueryOdbc(sql).Tables[0].Rows.Count == 0)
            {
                messageLog += "异常日志检查自然日数据：";
                // No such record: ReportQuery.NaturalDayAccount builds the natural-day account for
                // that day.
                ReportQuery.NaturalDayAccount(date_StartDay, ref messageLog);
            } else
            {
                // For an existing record, setting Transfer_State to 0 puts it back in the set
                // EndAccountUploadByNew selects. The next upload run then sends it again, with the
                // same WECHATFAIL/ALIPAYFAIL adjustment applied.
                SyBaseHelper.ExecuteSqlTran(string.Format(@"Update T_Endaccount_New Set Transfer_State = 0 
                    Where ServerpartCode = '{0}' And 
                        ShopCode = '{1}' And 
                        MachineCode = '{2}' And 
                        StartDate = DateTime('{3}') And 
                        Endaccount_Type = {4}", LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine,
                date_StartDay.ToString("yyyy/MM/dd HH:mm:ss"), 2));
                messageLog += "【服务区：" + LocalConfig.Code_ServerPart + "；门店：" + LocalConfig.Code_Shop +
                    "；收银机号：" + LocalConfig.Code_Machine + "；数据日期：" + date_StartDay.ToString("yyyy年MM月dd日") + "】自然日对账数据重传标记成功，稍后将自动重传至服务器。\r\n";
            }
        }

        #endregion

        #region 获取远程控制相关设置

        /// <summary>
        /// 获取远程控制相关设置
        /// </summary>
        /// <returns></returns>
        public static List<ControlModel> GetCloudControlSet()
        {
            // Unlike most methods here, this one never throws and writes no log: any exception
            // gives an empty list.
            List<ControlModel> list = null;
            try
            {
                string url = LocalConfig.Cloud_ApiServerUri + "/Equipment/GetControlList";
                string response = HttpHelper.HttpPost("", url ?? "", "application/x-www-form-urlencoded", 0);
                ResultListModel<ControlModel> resultData = JsonConvert.DeserializeObject<ResultListModel<ControlModel>>(response);
                // Result_Code is not checked, and whatever list the response carries is returned.
                // That list can be null if the payload has none.
                list = resultData.Result_Data.List;
            }
            catch
            {
                list = new List<ControlModel>();
            }
            return list;
        }

        #endregion
        #endregion

        #region 机器设备管理信息

        /// <summary>
        /// 获取机器基本信息列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryType">0:查询所有信息，1：按单号查询商品信息，2：按条件搜索信息</param>
        /// <param name="parameter">查询条件（单号/搜索条件）</param>
        /// <returns></returns>
        public static List<MachineBaseInfoModel> GetMachineBaseInfoList<T>(int queryType, T parameter)
        {
            string url = LocalConfig.Cloud_ApiServerUri + "/Equipment/GetMachineBaseInfoList";
            // queryType and parameter are wrapped in a SearchModel and posted as a JSON body.
            SearchModel<T> model = new SearchModel<T>
            {
                QueryType = queryType,
                SearchParameter = parameter
            };
            string response = HttpHelper.HttpPost(JsonConvert.SerializeObject(model), url ?? "", "application/json", 30);
            ResultListModel<MachineBaseInfoModel> resultData = JsonConvert.DeserializeObject<ResultListModel<MachineBaseInfoModel>>(response);
            // Any non-100 code yields an empty list. Exceptions from the request or from parsing
            // are not caught here.
            if (resultData.Result_Code == 100)
            {
                return resultData.Result_Data.List;
            }
            else
            {
                //1.1获取机器信息失败
                return new List<MachineBaseInfoModel>();
            }
        }

        /// <summary>
        /// 同步机器信息列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameter">机器信息</param>
        /// <returns></returns>
        public static MachineBaseInfoModel SynchroMachineBaseInfo<T>(T parameter)
        {
            string url = LocalConfig.Cloud_ApiServerUri + "/Equipment/SynchroMachineBaseInfo";
            string postParameter = JsonConvert.SerializeObject(parameter);
            string response = HttpHelper.HttpPost(postParameter, url ?? "", "application/json", 30);
            ResultDataModel<MachineBaseInfoModel> resultData = JsonConvert.DeserializeObject<ResultDataModel<MachineBaseInfoModel>>(response);
            if (resultData.Result_Code == 100)
            {
                return resultData.Result_Data;
            }
            else
            {
                // Unlike the list query, a non-100 result throws, with the message formatted as
                // [code]description.
                throw new Exception(string.Format("[{0}]{1}", resultData.Result_Code, resultData.Result_Desc));
            }
        }

        /// <summary>
        /// 获取商品资质到期提醒列表
        /// </summary>
        /// <param name="messageLog"></param>
        /// <returns></returns>
        public static bool GetCommodityTempList(ref string messageLog)
        {
            try
            {
                // An anonymous parameter object, posted inside a SearchModel with queryType 0.
                // number is fixed at 1000 and operateDate is today. BusinessType must parse as an
                // integer; otherwise the exception is logged by the catch below.
                var parameter = new { number = 1000, serverPartShopID = (int)LocalConfig.ShopInfo.ServerpartShop_ID, 
                    businessType = int.Parse(LocalConfig.ShopInfo.BusinessType) ,
                        operateDate=DateTime.Today.ToString("yyyy/MM/dd")};
                // Replaces the shared LocalConfig.List_CommodityTemp with the result. An empty
                // list from a non-100 response also counts as success here.
                LocalConfig.List_CommodityTemp = GetCommodityTempList<object>(0, parameter);
                messageLog += string.Format("获取云端商品资质到期提醒列表成功，共有{0}条。\r\n", LocalConfig.List_CommodityTemp.Count);
                for (int i = 0; i < LocalConfig.List_CommodityTemp.Count; i++)
                {
                    messageLog += "[" + LocalConfig.List_CommodityTemp[i].Commodity_Barcode + "]" + LocalConfig.List_CommodityTemp[i].Commodity_Name +
                                  "到期时间：" + LocalConfig.List_CommodityTemp[i].Qualification_Date.ToString("yyyy/MM/dd") + "\r\n";
                }
                return true;
            }
            catch (Exception ex)
            {
                messageLog += "/BaseInfo/GetCommodity_TempList接口调用失败。原因：" + ex.Message + "\r\n";
                return false;
            }
        }

        /// <summary>
        /// 获取商品资质到期提醒列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="queryType">0：按页码查询，1：按条件查询</param>
        /// <param name="parameter">参数实体类型</param>
        /// <returns></returns>
        private static List<CommodityTempModel> GetCommodityTempList<T>(int queryType, T parameter)
        {
            string url = LocalConfig.Cloud_ApiServerUri + "/BaseInfo/GetCommodity_TempList";
            SearchModel<T> model = new SearchModel<T>
            {
                QueryType = queryType,
                SearchParameter = parameter
            };
            string response = HttpHelper.HttpPost(JsonConvert.SerializeObject(model), url ?? "", "application/json", 30);
            ResultListModel<CommodityTempModel> resultData = JsonConvert.DeserializeObject<ResultListModel<CommodityTempModel>>(response);
            // Same pattern as the machine list query: a non-100 code gives an empty list, and
            // exceptions propagate to the caller.
            if (resultData.Result_Code == 100)
            {
                return resultData.Result_Data.List;
            }
            else
            {
                return new List<CommodityTempModel>();
            }
        }
        #endregion
    }
}
