/*
 * Packs end-of-account sales data into zip files for upload. Both public methods build a name from
 * the local server-part, shop and machine codes plus the end date, and stop early if
 * T_DATAFILEUPLOAD already indexes that zip. Otherwise they write JSON text files into a temporary
 * folder, zip the folder, insert an index row with state 0 and delete the folder. The private
 * Create* helpers query the local database, serialise rows with Json.NET and append to the static
 * MessageLog, which each public method resets first and adds to its ref parameter on exit. The
 * full run adds mobile-pay, customer and revenue files; the rerun writes only the item-sales file.
 */
using CL.IO.Zip;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using TouchCashier.Model.Config;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.ZipFile
{
    /// <summary>
    /// 账期数据、异常数据日志压缩文件生成工具类
    /// </summary>
    class ZipFileEndaccountData
    {
        /// <summary>
        /// 文件压缩包存放目录
        /// </summary>
        private static readonly string ZipFileDirectory = "ZipFile";
        /// <summary>
        /// 日结数据文件存放目录
        /// </summary>
        private static readonly string EndDataFileDirectory = "EndDataFile";
        /// <summary>
        /// 重新日结数据文件存放目录
        /// </summary>
        private static readonly string ReEndDataFileDirectory = "ReEndDataFile";

        /// <summary>
        /// Shared log for one run: reset at the start of each public method, appended to by every
        /// helper, then added to the caller's messageLog on exit.
        /// </summary>
        private static string MessageLog { get; set; }
        
        #region 重新生成账期单品数据压缩包
        /// <summary>
        /// 重新生成账期单品数据压缩包。索引数据库中存放有账期数据的单品数据。
        /// 如果存在则重新生成后上传覆盖、不存在则提示文件丢失。
        /// </summary>
        public static bool RecreateEndDataZipFile(string endaccountCode, DateTime startDate, DateTime endDate, ref string messageLog)
        {
            bool isSuccess = false;
            MessageLog = "";
            try
            {
                // 日结文件路径
                string dataFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
                string endAccountName = "ReEndAccount";
                // The base name is the three codes followed by endDate as 14 digits; startDate is
                // not used by this method.
                string iDataFileUpload = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine + endDate.ToString("yyyyMMddHHmmss");
                string tempFilePath = Path.Combine(dataFilePath, ReEndDataFileDirectory, iDataFileUpload);
                // The _ReEndAccount suffix and separate folders keep this name distinct from the
                // one CreateEndDataZipFile builds for the same end date.
                string zipFileName = iDataFileUpload + "_" + endAccountName + ".zip";

                #region 检查压缩包是否存在
                DataTable dtZipFile = SyBaseHelper.QueryOdbc(@"SELECT 1 FROM T_DATAFILEUPLOAD 
                    WHERE DATAFILEUPLOAD_NAME = '" + SqlValue(zipFileName) + "'").Tables[0];
                // An existing index row ends the method with false before anything is written;
                // this return also skips the append to messageLog below.
                if (dtZipFile.Rows.Count > 0)
                { return false; }
                #endregion

                #region 获取数据文件生成所需
                // 临时文件目录存在
                if (!Directory.Exists(tempFilePath))
                { Directory.CreateDirectory(tempFilePath); }
                #endregion

                MessageLog += "重新生成账期单品数据压缩包文件" + Environment.NewLine;
                // Only the item-sales file goes into the rerun package; if writing it fails,
                // nothing is zipped or indexed and false is returned.
                if (CreateCommoditySaleFile(tempFilePath, endaccountCode))
                {
                    #region 生成结班数据压缩包
                    // 压缩包文件目录
                    string iddir = Path.Combine(dataFilePath, ZipFileDirectory, endAccountName);
                    if (!Directory.Exists(iddir))
                    { Directory.CreateDirectory(iddir); }

                    //压缩包文件
                    iddir = Path.Combine(dataFilePath, ZipFileDirectory, endAccountName, zipFileName);

                    //进行压缩
                    ZipHandler zip = ZipHandler.GetInstance();
                    // Progress updates are discarded by the empty callback.
                    zip.PackDirectory(tempFilePath, iddir, ProgressPercentage =>
                    { });
                    // The index row inserted below is what the existence check above looks for, so
                    // a second call with the same end date returns false.
                    MessageLog += "账期单品数据压缩包重新生成成功。" + Environment.NewLine;

                    // 本机未上传的压缩文件索引
                    SyBaseHelper.ExecuteSqlTran(@"INSERT INTO T_DATAFILEUPLOAD (DATAFILEUPLOAD_GUID,
                            DATAFILEUPLOAD_NAME,DATAFILEUPLOAD_DATE,DATAFILEUPLOAD_STATE) 
                        VALUES ('" + Guid.NewGuid().ToString("N") + @"','" + SqlValue(zipFileName) + @"',
                            DATETIME('" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + @"'),0)");
                    #endregion

                    // 清理生成临时文件目录
                    FileHelper.DeleteDir(tempFilePath, false);
                    MessageLog += "账期单品数据压缩包临时文件清理成功。" + Environment.NewLine;

                    // Reached only if packing, the index insert and removal of the temp folder all
                    // ran without throwing.
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves isSuccess false; if it came after the insert, the index row
                // already exists and a retry will stop at the existence check.
                MessageLog += "账期单品数据压缩包重新生成失败。原因：" + ex.Message + Environment.NewLine;
            }

            // The log is appended rather than assigned, so the caller's earlier text is kept.
            messageLog += MessageLog;
            return isSuccess;
        }
        #endregion

        #region 生成账期数据、异常数据日志压缩包
        /// <summary>
        /// 生成账期数据压缩包
        /// </summary>
        public static bool CreateEndDataZipFile(string endaccountCode, DateTime startDate, DateTime endDate, ref string messageLog)
        {
            bool isSuccess = false;
            MessageLog = "";
            try
            {
                // 日结文件路径
                string dataFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
                string endAccountName = "EndAccount";
                // Same naming as the rerun: the codes plus endDate as yyyyMMddHHmmss, with the
                // suffix _EndAccount.zip.
                string iDataFileUpload = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine + endDate.ToString("yyyyMMddHHmmss");
                string tempFilePath = Path.Combine(dataFilePath, EndDataFileDirectory, iDataFileUpload);
                string zipFileName = iDataFileUpload + "_" + endAccountName + ".zip";

                #region 检查压缩包是否存在
                DataTable dtZipFile = SyBaseHelper.QueryOdbc(@"SELECT 1 FROM T_DATAFILEUPLOAD 
                    WHERE DATAFILEUPLOAD_NAME = '" + SqlValue(zipFileName) + "'").Tables[0];
                // Returns false if this zip was already indexed, leaving messageLog unchanged.
                if (dtZipFile.Rows.Count > 0)
                { return false; }
                #endregion

                #region 获取数据文件生成所需
                // 临时文件目录存在
                if (!Directory.Exists(tempFilePath))
                { Directory.CreateDirectory(tempFilePath); }
                #endregion

                MessageLog += "开始生成日结相关数据压缩包文件" + Environment.NewLine;

                // 日结生成数据文件。销售数据写入T_COMMODITYSALE文件中。
                if (CreateCommoditySaleFile(tempFilePath, endaccountCode))
                {
                    // 写入T_YSMOBILEPAY_x_0异常日志文件。
                    CreateYsMobilePayFile(tempFilePath, endaccountCode, startDate, endDate);

                    // 客群识别数据表
                    CreateCustomerFeatures(tempFilePath, startDate, endDate);

                    // 营收趋势数据表
                    CreateRevenueTrend(tempFilePath, DateTime.Today.AddDays(-1), DateTime.Today);

                    #region 生成账期数据压缩包
                    // 压缩包文件目录
                    string iddir = Path.Combine(dataFilePath, ZipFileDirectory, endAccountName);
                    if (!Directory.Exists(iddir))
                    { Directory.CreateDirectory(iddir); }

                    //压缩包文件
                    iddir = Path.Combine(dataFilePath, ZipFileDirectory, endAccountName, zipFileName);

                    //进行压缩
                    ZipHandler zip = ZipHandler.GetInstance();
                    zip.PackDirectory(tempFilePath, iddir, ProgressPercentage =>
                    { });
                    // The zip is reported as built before the index row is written; a failed
                    // insert still leaves the zip on disk.
                    MessageLog += "账期数据压缩包生成成功。" + Environment.NewLine;

                    // 写入本机数据文件压缩包索引
                    SyBaseHelper.ExecuteSqlTran(@"INSERT INTO T_DATAFILEUPLOAD (DATAFILEUPLOAD_GUID,
                            DATAFILEUPLOAD_NAME,DATAFILEUPLOAD_DATE,DATAFILEUPLOAD_STATE) 
                        VALUES ('" + Guid.NewGuid().ToString("N") + @"','" + SqlValue(zipFileName) + @"',
                            DATETIME('" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + @"'),0)");
                    #endregion

                    // 清理生成临时文件目录
                    FileHelper.DeleteDir(tempFilePath, false);
                    MessageLog += "账期数据压缩包临时文件清理成功。" + Environment.NewLine;

                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Failure leaves isSuccess false, and the temp folder may remain if the exception
                // came before its removal.
                MessageLog += "账期数据压缩包生成失败。原因：" + ex.Message + Environment.NewLine;
            }

            messageLog += MessageLog;
            return isSuccess;
        }
        #endregion

        #region 生成数据文件
        /// <summary>
        /// 生成账期单品数据文件。销售数据写入T_COMMODITYSALE文件中。
        /// </summary>
        private static bool CreateCommoditySaleFile(string saveDirectory, string endAccountCode)
        {
            try
            {
                // 获取账期
                string sql = @"SELECT ENDDATE,TOTAL_AMOUNT,MOBILEPAY 
                    FROM T_ENDACCOUNT_NEW WHERE ENDACCOUNT_CODE = '" + SqlValue(endAccountCode) + @"'";
                // TOTAL_AMOUNT is used only in the log line below and stays 0 when the account row
                // is missing.
                DataTable dtEndaccount = SyBaseHelper.QueryOdbc(sql).Tables[0];

                decimal totalMoney = 0;
                if (dtEndaccount.Rows.Count > 0)
                { totalMoney = (decimal)dtEndaccount.Rows[0]["TOTAL_AMOUNT"]; }

                // 查询单品销售数据
                DataTable dtList = SyBaseHelper.QueryOdbc(@"SELECT B.COMMODITYSALE_ID AS COMMODITYSALE_ID,
                        A.STARTDATE,A.ENDDATE,A.SERVERPARTCODE,A.SHOPCODE,
                        A.MACHINECODE,B.COMMODITY_TYPE,B.COMMODITY_CODE,
                        B.COMMODITY_BARCODE,B.COMMODITY_NAME,
                        B.TICKTE_COUNT AS TICKETCOUNT,B.TOTAL_COUNT AS TOTALCOUNT,
                        B.TOTAL_AMOUNT AS TOTALSELLAMOUNT,
                        B.TOTAL_OFFAMOUNT AS TOTALOFFAMOUNT
                    FROM T_ENDACCOUNT_NEW A,T_COMMODITYSALE_NEW B
                    WHERE A.ENDACCOUNT_CODE = B.ENDACCOUNT_CODE AND 
                        A.ENDACCOUNT_CODE = '" + SqlValue(endAccountCode) + @"'").Tables[0];
                if (dtList != null && dtList.Rows.Count > 0)
                {
                    // The summed item amount goes into the file name in cents with no decimals: 3
                    // rows summing 12.34 give T_COMMODITYSALE_3_1234.txt.
                    decimal totalSellMoney = (decimal)dtList.Compute("SUM(TOTALSELLAMOUNT)", "");
                    CreateWriteFile(Path.Combine(saveDirectory, "T_COMMODITYSALE_" + String.Format("{0}_{1}.txt", dtList.Rows.Count, (totalSellMoney * 100).ToString("F0"))), JsonConvert.SerializeObject(dtList));

                    MessageLog += $"销售金额：{totalMoney}元；" + $"单品数据金额：{totalSellMoney}元；单品数据文件生成成功，共{dtList.Rows.Count}条。" + Environment.NewLine;
                    return true;
                }
                else
                {
                    // With no item rows an empty file named 0_0 is still written and true is
                    // returned, so the package is still built.
                    CreateWriteFile(Path.Combine(saveDirectory, "T_COMMODITYSALE_0_0.txt"), "");

                    MessageLog += $"销售金额：{totalMoney}元；单品数据金额：0.00元；无单品数据。" + Environment.NewLine;
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageLog += "单品数据文件生成失败：" + ex.Message + Environment.NewLine;
            }
            // Reached only after an exception; false stops the caller from zipping.
            return false;
        }
        /// <summary>
        /// 生成移动支付异常数据文件
        /// </summary>
        private static bool CreateYsMobilePayFile(string saveDirectory, string endAccountCode, DateTime startDate, DateTime endDate)
        {
            try
            {
                // 获取账期
                string sql = @"Select MobilePay_Code,ServerpartCode,ShopCode,
                        MachineCode,WorkerCode,MobilePay_Date,MobilePay_Type,MobilePay_PaymentType,
                        MobilePay_Amount,MobilePay_Operators,MobilePay_State,Result_Code,Result_TradeNo,
                        Result_TradeNum,Result_Desc 
                    From T_YsMobilePay 
                    Where ServerpartCode = '" + SqlValue(LocalConfig.Code_ServerPart) + @"' And 
                        ShopCode = '" + SqlValue(LocalConfig.Code_Shop) + @"' And 
                        MachineCode = '" + SqlValue(LocalConfig.Code_Machine) + @"' And 
                        (MobilePay_State <> 1 Or MobilePay_Type <> 1000) And
                        MobilePay_Date >= " + startDate.ToString("yyyyMMddHHmmss") + @" And 
                        MobilePay_Date <= " + endDate.ToString("yyyyMMddHHmmss");
                // Takes rows in [startDate, endDate], comparing dates as 14-digit numbers, and
                // leaves out only rows that have both MobilePay_State 1 and MobilePay_Type 1000.
                DataTable dtList = SyBaseHelper.QueryOdbc(sql).Tables[0];
                if (dtList != null && dtList.Rows.Count > 0)
                {
                    // The file name carries the row count and a trailing 0: 5 rows give
                    // T_YSMOBILEPAY_5_0.txt.
                    CreateWriteFile(Path.Combine(saveDirectory, String.Format("T_YSMOBILEPAY_{0}_0.txt", dtList.Rows.Count)), JsonConvert.SerializeObject(dtList));

                    MessageLog += $"移动支付异常数据文件生成成功，共{dtList.Rows.Count}条。" + Environment.NewLine;
                    return true;
                }
                else
                {
                    // An empty result still writes an empty 0_0 file so the package keeps the same
                    // set of files.
                    CreateWriteFile(Path.Combine(saveDirectory, "T_YSMOBILEPAY_0_0.txt"), "");

                    MessageLog += "无移动支付异常数据，生成空压缩包。" + Environment.NewLine;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failure is logged and returned as false, a result CreateEndDataZipFile does not
                // check.
                MessageLog += "移动支付异常数据文件生成失败：" + ex.Message + Environment.NewLine;
            }
            return false;
        }

        /// <summary>
        /// 生成客群识别数据文件。数据写入T_CUSTOMERFEATURES文件中。
        /// </summary>
        private static bool CreateCustomerFeatures(string saveDirectory, DateTime startDate, DateTime endDate)
        {
            try
            {
                // 获取客群识别数据            
                DataTable dt = SyBaseHelper.QueryOdbc(@"SELECT CUSTOMERFEATURES_ID,SELLMASTER_CODE,CUSTOMERFEATURES_TIME,
                        SERVERPARTCODE,SHOPCODE,MACHINECODE,SELLMASTER_AMOUNT,
                        SELLMASTER_DISCOUNT,CUSTOMERFEATURES_AGE,CUSTOMERFEATURES_GENDER,
                        CUSTOMERFEATURES_RACE
                    FROM T_CUSTOMERFEATURES
                    WHERE SERVERPARTCODE = '" + SqlValue(LocalConfig.Code_ServerPart) + @"' AND 
                        SHOPCODE = '" + SqlValue(LocalConfig.Code_Shop) + @"' AND 
                        MACHINECODE = '" + SqlValue(LocalConfig.Code_Machine) + @"' AND 
                        CUSTOMERFEATURES_TIME >= " + startDate.ToString("yyyyMMddHHmmss") + @" AND 
                        CUSTOMERFEATURES_TIME <= " + endDate.ToString("yyyyMMddHHmmss")).Tables[0];

                // Both ends of the time window are inclusive here, unlike the revenue query, whose
                // upper bound is exclusive.
                if (dt != null && dt.Rows.Count > 0)
                {
                    CreateWriteFile(Path.Combine(saveDirectory, String.Format("T_CUSTOMERFEATURES_{0}_0.txt", dt.Rows.Count)), JsonConvert.SerializeObject(dt));

                    MessageLog += $"客群识别数据文件生成成功，共{dt.Rows.Count}条。" + Environment.NewLine;

                    return true;
                }
                else
                {
                    // An empty result still writes an empty 0_0 file and counts as success.
                    CreateWriteFile(Path.Combine(saveDirectory, "T_CUSTOMERFEATURES_0_0.txt"), "");
                    MessageLog += "无客群识别数据，生成空压缩包。" + Environment.NewLine;

                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageLog += "客群识别数据文件生成失败。原因：" + ex.Message + Environment.NewLine;
            }
            return false;
        }

        /// <summary>
        /// 生成营收趋势数据文件。营收数据写入T_REVENUETREND文件中。
        /// </summary>
        /// <param name="saveDirectory">文件存放目录</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <returns></returns>
        private static bool CreateRevenueTrend(string saveDirectory, DateTime startDate, DateTime endDate)
        {
            try
            {
                // 获取营收趋势数据                                           
                DataTable dt = SyBaseHelper.QueryOdbc(@"Select T.ServerpartCode As ServerpartCode,T.ShopCode As ServerpartShopCode,T.MachineCode As MachineCode,
                        Convert(Decimal(14,0),DateFormat(DateAdd(Minute,((Floor(DateFormat(T.SellMaster_Date, 'NN') / 30 ) * 30)),
                            DateTime(DateFormat(T.SellMaster_Date, 'YYYY/MM/DD HH'))), 'YYYYMMDDHHNNSS')) As TradeDate,
                        Count(T.SellMaster_Code) As TicketCount,Sum(T.SellMaster_Amount) As TotalAmount,
                        Sum(T.SellMaster_Count) As TotalCount
                    From (Select Convert(DateTime,Left(A.SellMaster_Date, 8) + 
                            ' ' + SubString(A.SellMaster_Date, 9, 2) + ':' + SubString(A.SellMaster_Date, 11, 2) + 
                            ':' + SubString(A.SellMaster_Date, 13, 2)) As SellMaster_Date,A.ServerpartCode,
                            A.ShopCode,A.MachineCode,A.SellMaster_Code,A.SellMaster_Amount,A.SellMaster_Count
                        From T_YsSellMaster A
                        Where A.ServerpartCode = '" + SqlValue(LocalConfig.Code_ServerPart) + @"' And 
                            A.ShopCode = '" + SqlValue(LocalConfig.Code_Shop) + @"' And A.MachineCode = '" + SqlValue(LocalConfig.Code_Machine) + @"' And 
                            A.SellMaster_Date >= " + startDate.ToString("yyyyMMddHHmmss") + @" And 
                            A.SellMaster_Date < " + endDate.ToString("yyyyMMddHHmmss") + @" ) T
                    Group By T.ServerpartCode,T.ShopCode,T.MachineCode,
                        Convert(Decimal(14,0),DateFormat(DateAdd(Minute,((Floor(DateFormat(T.SellMaster_Date, 'NN') / 30 ) * 30)),
                            DateTime(DateFormat(T.SellMaster_Date, 'YYYY/MM/DD HH'))), 'YYYYMMDDHHNNSS'))").Tables[0];

                if (dt != null && dt.Rows.Count > 0)
                {
                    // One row per machine and half-hour slot, so the count in the file name is the
                    // number of slots that had sales.
                    CreateWriteFile(Path.Combine(saveDirectory, String.Format("T_REVENUETREND_{0}_0.txt", dt.Rows.Count)), JsonConvert.SerializeObject(dt));

                    MessageLog += $"营收趋势数据文件生成成功，共{dt.Rows.Count}条。" + Environment.NewLine;
                    return true;
                }
                else
                {
                    // No sales in the window still writes an empty 0_0 file and logs the date
                    // range that was searched.
                    CreateWriteFile(Path.Combine(saveDirectory, "T_REVENUETREND_0_0.txt"), "");
                    MessageLog += $"自然日[" + startDate.ToString("yyyy年MM月dd日") + " 至 " + endDate.ToString("yyyy年MM月dd日") + "]无营收数据，生成空压缩包。" + Environment.NewLine;

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failure is only logged; the package is still zipped without this file.
                MessageLog += "营收趋势数据文件生成失败。原因：" + ex.Message + Environment.NewLine;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 文本写入操作
        /// </summary>
        private static void CreateWriteFile(string filePath, string dataString)
        {
            // FileMode.Create truncates an existing file, so the seek to the end lands at 0 and
            // the write replaces any earlier contents.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                //获得字节数组
                fs.Seek(0, SeekOrigin.End);
                // Encoding.Default uses the system code page on .NET Framework, so the bytes
                // written depend on the machine's settings; an empty string gives a zero-byte
                // file.
                byte[] data = Encoding.Default.GetBytes(dataString);

                //开始写入
                fs.Write(data, 0, data.Length);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        private static string SqlValue(string value)
        {
            // Doubles each single quote, so a'b becomes a''b; null is returned unchanged and
            // concatenates as empty.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
