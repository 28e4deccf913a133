/*
 * Builds the sales archive for a time range. CreateDataZipFile makes a work folder, and
 * CreateYsSellMasterFile writes this machine's sale headers and then calls CreateYsSellDetailsFile
 * for the line items. The folder is then packed into ZipFile/NaturalDay and registered in
 * T_DataFileUpload with state 0. Each data step adds mobile-payment records from T_YsMobilePay
 * that have no matching sale. Each table is written as JSON to a file whose name carries its row
 * count and its total in hundredths. An empty table still yields a zero-byte file, so the archive
 * always holds both files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils;
using Newtonsoft.Json;
using System.Data;
using CL.IO.Zip;
using BreakpointTransmission.Client;
using System.Windows.Threading;
using System.Timers;
using TouchCashier.Model.ZipFile;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace TouchCashier.WorkUtils.ZipFile
{
    /// <summary>
    /// Has only static members. Nothing here marks source rows as sent, so a period is tracked only
    /// by its time range and by its archive name being registered.
    /// </summary>
    class ZipFileNaturalDayData
    {
        /// <summary>
        /// Archives go under DataFileUpload/ZipFile/NaturalDay, and work files go under
        /// DataFileUpload/DataFile/{dataID}.
        /// </summary>
        private static readonly string ZipFileDirectory = "ZipFile";
        private static readonly string NaturalDayDataFileDirectory = "DataFile";

        #region 文件压缩包

        /// <summary>
        /// 生成数据压缩包
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <param name="RebuildData">是否初始化重生数据</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        public static Boolean CreateDataZipFile(DateTime startDate, DateTime endDate,
            ref string messageLog, Boolean RebuildData = false)
        {
            // Starts as false and becomes true only once the archive is packed and registered.
            Boolean executeStatus = false;
            try
            {
                //创建文件存储目录
                String filePartDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
                // This folder name also ends up in ZipFileUpload's upload ID, as
                // PosDataFile_NaturalDay.
                String fileName = "NaturalDay";
                // The ID ends with the end time down to the second, and the archive is just the ID
                // plus .zip; for example, codes S1, P2 and M3 give S1P2M3, then 14 digits, then
                // .zip.
                String dataID = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine +
                            endDate.ToString("yyyyMMddHHmmss");
                String workDirectory = Path.Combine(filePartDirectory, NaturalDayDataFileDirectory, dataID);
                String zipFileName = dataID + ".zip";
                // A registered name means the period was already packed. Without RebuildData the
                // call returns true as if the work were done. With RebuildData the record is
                // deleted, whatever its upload state, and a fresh one is inserted below.
                if (SyBaseHelper.QueryOdbc($@"Select 1 From T_DataFileUpload 
                    Where DataFileUpload_Name = '{SqlValue(zipFileName)}'").Tables[0].Rows.Count > 0)
                {
                    if (RebuildData)
                    {
                        SyBaseHelper.ExecuteSqlTran($@"Delete From T_DataFileUpload Where DataFileUpload_Name = '{SqlValue(zipFileName)}'");
                    }
                    else
                    {
                        // Returns before any folder or file is touched.
                        return true;
                    }
                }

                if (!Directory.Exists(workDirectory))
                {
                    Directory.CreateDirectory(workDirectory);
                }

                #region 生成数据文件
                // This returns false only when a query or a file write throws, because empty
                // tables still produce files. On false nothing is packed or registered, and the
                // work folder stays on disk.
                if (CreateYsSellMasterFile(workDirectory, startDate, endDate, ref messageLog))
                {
                    String zipFolder = Path.Combine(filePartDirectory, ZipFileDirectory, fileName);
                    if (!Directory.Exists(zipFolder))
                    {
                        Directory.CreateDirectory(zipFolder);
                    }
                    zipFolder = Path.Combine(filePartDirectory, ZipFileDirectory, fileName, zipFileName);
                    // On a rebuild the old archive is deleted first, so packing starts with no
                    // file at that path.
                    if(RebuildData && File.Exists(zipFolder)) {
                        File.Delete(zipFolder);
                    }

                    ZipHandler zipHandler = ZipHandler.GetInstance();
                    zipHandler.PackDirectory(workDirectory, zipFolder, delegate(double ProgressPercentage) {
                        
                    });

                    // Logged before the insert, so if the insert fails the log holds both this
                    // line and the failure text.
                    messageLog += "流水数据压缩包生成成功。" + Environment.NewLine;

                    // State 0 queues the archive for ZipFileUpload. The RebuildData path deleted
                    // the old row first, so a rebuilt period ends up with one new row.
                    SyBaseHelper.ExecuteSqlTran($@"Insert Into T_DataFileUpload (DataFileUpload_Guid,
                            DataFileUpload_Name,DataFileUpload_Date,DataFileUpload_State) 
                        Values ('{Guid.NewGuid().ToString("N")}','{SqlValue(zipFileName)}',
                            DateTime('{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}'),0)");

                    // Only the temporary JSON files are removed here. The zip stays in place for
                    // ZipFileUpload.
                    FileHelper.DeleteDir(workDirectory, false);

                    messageLog += "流水数据压缩包临时文件清理成功。" + Environment.NewLine;

                    executeStatus = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                messageLog += "流水数据压缩包生成失败：" + ex.Message + Environment.NewLine;
                executeStatus = false;
            }

            return executeStatus;
        }

        /// <summary>
        /// 生成流水主表数据文件(新表)
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        private static Boolean CreateYsSellMasterFile(String saveDirectory, DateTime startTime,
            DateTime endTime, ref string messageLog)
        {

            try
            {
                // Reads this machine's sale headers whose Create_Date, or SellMaster_Date when
                // Create_Date is null, lies within the inclusive bounds. SellMaster_State comes
                // from the joined mobile-pay row: it is 1 when MobilePay_State is 0 and 9
                // otherwise. Headers with no mobile-pay row also get 9, because a null state falls
                // through to Else.
                DataTable dtYsSellMaster = SyBaseHelper.QueryOdbc($@"Select 
                        A.SellMaster_Code,A.ServerpartCode,A.Serverpart_Name,A.ShopCode,A.ShopName,
                        A.MachineCode,A.SellWorker_Code,A.SellWorker_Name,A.SellMaster_Type,
                        A.SellMaster_Date,A.Ticket_Code,A.SellMaster_Count,A.SellMaster_OffPrice,
                        A.SellMaster_Amount,A.Cash_Amount,A.Internal_Amount,A.Payment_Type,
                        A.Coupon_Type,A.Pay_Amount,A.Payment_Group,A.MobilePay_Code,
                        A.Merchant_Order,A.Refund_Order,A.SellMaster_Desc,
                        Case B.MobilePay_State When 0 Then 1 Else 9 End As SellMaster_State,
                        A.HoftOrderCode,A.HoftMerchantCode,B.MobilePay_Operators 
                    From 
                        T_YsSellMaster A Left Join T_YsMobilePay B On A.SellMaster_Code = B.MobilePay_Code 
                    Where 
                        A.ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' And 
                        A.ShopCode = '{SqlValue(LocalConfig.Code_Shop)}' And 
                        A.MachineCode = '{SqlValue(LocalConfig.Code_Machine)}' And 
                        IsNull(A.Create_Date,A.SellMaster_Date) >= {startTime.ToString("yyyyMMddHHmmss")} And 
                        IsNull(A.Create_Date,A.SellMaster_Date) <= {endTime.ToString("yyyyMMddHHmmss")}").Tables[0];
                // 补充流水数据：手机支付                
                DataTable dtYsSellMasterFill = SyBaseHelper.QueryOdbc($@"Select 
                        A.MobilePay_Code As SellMaster_Code,A.ServerpartCode As ServerpartCode,
                        '{SqlValue(LocalConfig.Name_ServerPart)}' As Serverpart_Name,A.ShopCode As ShopCode,
                        '{SqlValue(LocalConfig.Name_Shop)}' As ShopName,A.MachineCode As MachineCode,
                        A.WorkerCode As SellWorker_Code,A.WorkerCode As SellWorker_Name,1000 As SellMaster_Type,
                        A.MobilePay_Date As SellMaster_Date,'99999' As Ticket_Code,Sum(B.SellCount) As SellMaster_Count,
                        Sum(B.OffPrice) As SellMaster_OffPrice,A.MobilePay_Amount As SellMaster_Amount,
                        A.MobilePay_Amount As Cash_Amount,0 As Internal_Amount,
                        Case A.MobilePay_PaymentType When 'WECHAT' Then 1010 Else 1020 End As Payment_Type,
                        1000 As Coupon_Type,0 As Pay_Amount,0 As Payment_Group,A.MobilePay_Code,
                        '' As Merchant_Order,'' As Refund_Order,'' As SellMaster_Desc,0 As SellMaster_State,
                        '' As HoftOrderCode,'' As HoftMerchantCode,A.MobilePay_Operators 
                    From 
                        T_YsMobilePay A,T_YsMobilePay_Sell B 
                    Where 
                        A.MobilePay_Code = B.MobilePay_Code And 
                        A.ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' And 
                        A.ShopCode = '{SqlValue(LocalConfig.Code_Shop)}' And 
                        A.MachineCode = '{SqlValue(LocalConfig.Code_Machine)}' And 
                        A.MobilePay_Date >= {startTime.ToString("yyyyMMddHHmmss")} And 
                        A.MobilePay_Date <= {endTime.ToString("yyyyMMddHHmmss")} 
                    Group By 
                        A.MobilePay_Operators,A.MobilePay_Code,A.ServerpartCode,A.ShopCode,A.MachineCode,
                        A.WorkerCode,A.MobilePay_Date,A.MobilePay_Amount,A.MobilePay_PaymentType").Tables[0];
                // A mobile-pay record is added only if no header with the same code was read, so a
                // payment that also has a sale header keeps the header row. Each filled row is one
                // payment, with its item counts and discounts summed, and SellMaster_State 0. Its
                // payment type is mapped to 1010 for one value and to 1020 for all others. The
                // fill query selects by MobilePay_Date alone.
                for (int i = 0; i < dtYsSellMasterFill.Rows.Count; i++) {
                    if (dtYsSellMaster.Select(String.Format("SellMaster_Code = '{0}'",
                        dtYsSellMasterFill.Rows[i]["SellMaster_Code"])).Length == 0) {
                        dtYsSellMaster.ImportRow(dtYsSellMasterFill.Rows[i]);
                    }
                }

                if (dtYsSellMaster != null && dtYsSellMaster.Rows.Count > 0)
                {
                    // Sums SellMaster_Amount over every row, filled ones included, so the total in
                    // the file name covers mobile-pay records too.
                    Decimal totalAmount = (Decimal)dtYsSellMaster.Compute("Sum(SellMaster_Amount)", "");
                    // Sums only rows whose state is not 0, which leaves out the filled rows. The
                    // as Decimal? conversion turns a DBNull result into 0 when no row matches.
                    Decimal actAmount = dtYsSellMaster.Compute("Sum(SellMaster_Amount)", "SellMaster_State <> 0") as Decimal? ?? 0;

                    #region 写入文件
                    // For example, 3 rows totalling 123.456 give 12345.6 hundredths, which F0
                    // rounds to 12346, so the file is T_YSSELLMASTER_3_12346.txt.
                    CreateWriteFile(Path.Combine(saveDirectory,
                        string.Format("T_YSSELLMASTER_{0}_{1}.txt", dtYsSellMaster.Rows.Count,
                        (totalAmount * 100).ToString("F0"))), JsonConvert.SerializeObject(dtYsSellMaster));
                    messageLog += string.Format("{0} 至 {1}流水主表文件生成成功，共{2}条。",
                        startTime.ToString(), endTime.ToString(), dtYsSellMaster.Rows.Count) + Environment.NewLine;
                    #endregion

                    return CreateYsSellDetailsFile(saveDirectory, startTime, endTime, ref messageLog);
                }
                else
                {
                    #region 写入文件
                    // An empty period still writes a zero-byte T_YSSELLMASTER_0_0.txt, so the
                    // archive always contains a header file.
                    CreateWriteFile(Path.Combine(saveDirectory,
                        string.Format("T_YSSELLMASTER_0_0.txt")), "");
                    #endregion
                    messageLog += "新表无流水数据，生成空压缩包。" + Environment.NewLine;

                    // Details are built in both branches. They find their own rows by time, not by
                    // the headers read here.
                    return CreateYsSellDetailsFile(saveDirectory, startTime, endTime, ref messageLog);
                }
            }
            catch (Exception e)
            {
                messageLog += "新表流水主表文件生成失败：" + e.Message + Environment.NewLine;
            }

            return false;
        }

        /// <summary>
        /// 生成流水明细数据文件(新表)
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        private static Boolean CreateYsSellDetailsFile(String saveDirectory, DateTime startTime,
            DateTime endTime, ref string messageLog)
        {
            try
            {
                // Selects item lines whose own Create_Date is in range. The join to the headers
                // only restricts the lines to this server part, shop and machine; the header's
                // date is not checked.
                DataTable ysSellDetailsData = SyBaseHelper.QueryOdbc($@"Select 
                        A.SellMaster_Code,A.Commodity_Code,A.Commodity_Barcode,A.Commodity_Name,
                        A.Commodity_Symbol,A.Commodity_Type,A.SellDetails_Count,A.SellDetails_Price,
                        A.SellDetails_OffPrice,A.SellDetails_Amount,A.LineNum,A.Payment_Type,
                        A.Create_Date,A.SellDetails_Desc
                    From 
                        T_YsSellDetails A,T_YsSellMaster B
                    Where 
                        A.SellMaster_Code = B.SellMaster_Code And 
                        B.ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' And 
                        B.ShopCode = '{SqlValue(LocalConfig.Code_Shop)}' And 
                        B.MachineCode = '{SqlValue(LocalConfig.Code_Machine)}' And 
                        A.Create_Date >= {startTime.ToString("yyyyMMddHHmmss")} And 
                        A.Create_Date <= {endTime.ToString("yyyyMMddHHmmss")}").Tables[0];

                // Mobile-pay items become detail rows with LineNum 0, the payment time as
                // Create_Date, and the same payment-type mapping as the header fill.
                DataTable ysSellDetailsDataFill = SyBaseHelper.QueryOdbc($@"Select 
                        B.MobilePay_Code As SellMaster_Code,A.Commodity_Code,A.Commodity_Barcode,
                        A.Commodity_Name,A.Commodity_Symbol,A.Commodity_Type,
                        A.SellCount As SellDetails_Count,A.SellPrice As SellDetails_Price,
                        A.OffPrice As SellDetails_OffPrice,A.FactAmount As SellDetails_Amount,
                        0 As LineNum,B.MobilePay_Date As Create_Date,'' As SellDetails_Desc,
                        Case B.MobilePay_PaymentType When 'WECHAT' Then 1010 Else 1020 End As Payment_Type
                    From 
                        T_YsMobilePay_Sell A,T_YsMobilePay B
                    Where B.MobilePay_Code = A.MobilePay_Code And 
                        B.ServerpartCode = '{SqlValue(LocalConfig.Code_ServerPart)}' And 
                        B.ShopCode = '{SqlValue(LocalConfig.Code_Shop)}' And 
                        B.MachineCode = '{SqlValue(LocalConfig.Code_Machine)}' And 
                        B.MobilePay_Date >= {startTime.ToString("yyyyMMddHHmmss")} And 
                        B.MobilePay_Date <= {endTime.ToString("yyyyMMddHHmmss")}").Tables[0];
                // A mobile-pay item is added only when its sale has no lines in T_YsSellDetails,
                // so a sale recorded both ways appears once, as its detail rows.
                System.Collections.Generic.HashSet<string> detailCodes = new System.Collections.Generic.HashSet<string>();
                // Collects every header code that already has detail lines. The hash set keeps the
                // lookup for each fill row cheap.
                foreach (DataRow row in ysSellDetailsData.Rows) {
                    detailCodes.Add(Convert.ToString(row["SellMaster_Code"]));
                }
                for (int i = 0; i < ysSellDetailsDataFill.Rows.Count; i++) {
                    if (!detailCodes.Contains(Convert.ToString(ysSellDetailsDataFill.Rows[i]["SellMaster_Code"]))) {
                        ysSellDetailsData.ImportRow(ysSellDetailsDataFill.Rows[i]);
                    }
                }

                if (ysSellDetailsData != null && ysSellDetailsData.Rows.Count > 0)
                {
                    // Sums SellDetails_Amount over both the native and the filled rows. For
                    // example, 2 lines totalling 10.5 give T_YSSELLDETAILS_2_1050.txt.
                    Decimal totalAmount = (Decimal)ysSellDetailsData.Compute("SUM(SELLDETAILS_AMOUNT)", "");

                    #region 写入文件
                    CreateWriteFile(Path.Combine(saveDirectory,
                        string.Format("T_YSSELLDETAILS_{0}_{1}.txt", ysSellDetailsData.Rows.Count,
                        (totalAmount * 100).ToString("F0"))), JsonConvert.SerializeObject(ysSellDetailsData));
                    messageLog += string.Format("{0} 至 {1}流水明细文件生成成功，共{2}条。",
                        startTime.ToString(), endTime.ToString(), ysSellDetailsData.Rows.Count) + Environment.NewLine;
                    #endregion

                    return true;
                }
                else
                {
                    #region 写入文件
                    // An empty result still writes a zero-byte T_YSSELLDETAILS_0_0.txt and counts
                    // as success.
                    CreateWriteFile(Path.Combine(saveDirectory,
                        string.Format("T_YSSELLDETAILS_0_0.txt")), "");
                    #endregion
                    messageLog += "无流水明细数据，生成空压缩包。" + Environment.NewLine;

                    return true;
                }
            }
            catch (Exception e)
            {
                messageLog += "新表流水明细文件生成失败：" + e.Message + Environment.NewLine;
            }

            return false;
        }

        // 生成文件
        private static void CreateWriteFile(string filePath, string dataString)
        {
            // FileMode.Create truncates any old file, so the seek lands at 0 and the new text
            // replaces the earlier content. The text is encoded with Encoding.Default.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                //设置写数据的起始位置为文件流末尾
                fs.Seek(0, SeekOrigin.End);
                byte[] b = Encoding.Default.GetBytes(dataString);
                fs.Write(b, 0, b.Length);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside quoted SQL literals, and turns null into an empty
        /// string.
        /// </summary>
        private static string SqlValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        #endregion
    }
}
