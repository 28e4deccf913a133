/*
 * Builds zip archives for later upload and registers each one in T_DATAFILEUPLOAD with state 0.
 * CreateLogZipFile copies one day's .log files into a work folder, packs that folder under
 * ZipFile/SystemLog and then deletes it. CreateIntervalDataZipFile calls CreateYsAbnormalityFile,
 * which writes unsent T_YsAbnormality rows as JSON and then calls CreateYsAbnormalityDetailFile
 * for the detail rows. The two builders leave their status updates as SQL text in two static
 * fields, and CreateIntervalDataZipFile runs that SQL only after the archive is registered.
 * Archive names start with the server-part, shop and machine codes, followed by a date stamp.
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
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace TouchCashier.WorkUtils.ZipFile {
    /// <summary>
    /// Has only static members, and the two pending fields are shared by every call. One
    /// CreateIntervalDataZipFile run must therefore finish before the next one starts, or the
    /// second run overwrites the first run's statements.
    /// </summary>
    class ZipFileIntervalData {
        /// <summary>
        /// These folder names are joined under DataFileUpload. ZipFile holds the finished archives,
        /// sorted by kind, and the other two folders hold temporary work folders named by dataID.
        /// </summary>
        private static readonly string ZipFileDirectory = "ZipFile";
        private static readonly string EndDataFileDirectory = "EndDataFile";
        private static readonly string LogFileDirectory = "LogFile";
        /// <summary>
        /// The two builders set this SQL text, and CreateIntervalDataZipFile runs it. Null means
        /// there is nothing to mark, for example when a period has no detail rows.
        /// </summary>
        private static String pendingAbnormalityUpdate;
        private static String pendingDetailUpdate;

        /// <summary>
        /// 生成当日日志文件压缩包
        /// </summary>
        /// <returns></returns>
        public static bool CreateLogZipFile(DateTime fileDate, ref string messageLog) {
            try {
                String filePartDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
                String fileName = "SystemLog";
                // With codes S1, P2 and M3, the ID is S1P2M3 followed by the eight-digit day. The
                // archive is that ID plus _SystemLog.zip, so every call for the same day uses the
                // same archive name.
                String dataID = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine +
                            fileDate.ToString("yyyyMMdd");
                String workDirectory = Path.Combine(filePartDirectory, LogFileDirectory, dataID);
                String zipFileName = dataID + "_" + fileName + ".zip";
                if (!Directory.Exists(workDirectory)) {
                    Directory.CreateDirectory(workDirectory);
                }

                String folderLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                DirectoryInfo logFolderInfo = new DirectoryInfo(folderLogPath);
                // Searches Log and all of its subfolders. If the Log folder is missing, GetFiles
                // throws, and the catch turns that into false plus a message.
                FileInfo[] logFiles = logFolderInfo.GetFiles("*.log", SearchOption.AllDirectories);
                for (Int32 i = 0; i < logFiles.Length; i++) {
                    // Matches on the file's creation date, not its last write time. A log created
                    // on an earlier day is left out even if it was written to on fileDate.
                    if (logFiles[i].CreationTime.Date == fileDate.Date) {
                        // Copies by bare file name, so two same-named logs in different subfolders
                        // end up as one file, and whichever is copied last wins.
                        File.Copy(logFiles[i].FullName, Path.Combine(workDirectory, logFiles[i].Name), true);
                    }
                }

                // Despite the variable name, this is the folder ZipFile/SystemLog, created if
                // absent. The archive is written inside it.
                String systemLogFileName = Path.Combine(filePartDirectory, ZipFileDirectory, fileName);
                if (!Directory.Exists(systemLogFileName)) {
                    Directory.CreateDirectory(systemLogFileName);
                }

                ZipHandler zipHandler = ZipHandler.GetInstance();
                zipHandler.PackDirectory(workDirectory, Path.Combine(systemLogFileName, zipFileName), delegate (double ProgressPercentage) {

                });

                // The success text is appended before the record insert. If the insert throws, the
                // log holds both the success line and the failure line.
                messageLog += fileDate.ToString("yyyy年MM月dd日") + "日志文件压缩包生成成功。";

                // State 0 marks the archive as waiting, and ZipFileUpload only sends zips whose
                // name matches a state-0 row. No existing-name check is made here, so repeated
                // calls for one day add further rows with the same name.
                SyBaseHelper.ExecuteSqlTran($@"INSERT INTO T_DATAFILEUPLOAD (DATAFILEUPLOAD_GUID,
                            DATAFILEUPLOAD_NAME,DATAFILEUPLOAD_DATE,DATAFILEUPLOAD_STATE) 
                        VALUES ('{Guid.NewGuid().ToString("N")}','{SqlValue(zipFileName)}',
                            DATETIME('{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}'),0)");

                // The work folder is removed only after the insert. If anything earlier throws,
                // the folder stays, and the next run overwrites its copies because Copy is called
                // with overwrite set to true.
                FileHelper.DeleteDir(workDirectory, false);

                return true;
            } catch(Exception e) {
                messageLog += fileDate.ToString("yyyy年MM月dd日") + "日志文件压缩包生成失败：" + e.Message;
                return false;
            }
        }

        /// <summary>
        /// 生成异常稽核数据文件压缩包
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        public static bool CreateIntervalDataZipFile(String endaccountCode, DateTime startDate, DateTime endDate, ref string messageLog) {
            Boolean executeStatus = false;
            try {
                String filePartDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
                String fileName = "EndAccount";
                // The stamp runs down to the second, so each end time gets its own archive. "00"
                // is placed before _EndAccount.zip, for example S1P2M3, then 14 digits, then
                // 00_EndAccount.zip.
                String dataID = LocalConfig.Code_ServerPart + LocalConfig.Code_Shop + LocalConfig.Code_Machine +
                            endDate.ToString("yyyyMMddHHmmss");
                String workDirectory = Path.Combine(filePartDirectory, EndDataFileDirectory, dataID);
                String zipFileName = dataID + "00_" + fileName + ".zip";
                // If the archive name is already in T_DATAFILEUPLOAD, uploaded or not, the call
                // stops with false and writes no message. The same end time is therefore never
                // packed twice.
                if (SyBaseHelper.QueryOdbc($@"SELECT 1 FROM T_DATAFILEUPLOAD 
                    WHERE DATAFILEUPLOAD_NAME = '{SqlValue(zipFileName)}'").Tables[0].Rows.Count > 0) {
                    return false;
                }

                if (!Directory.Exists(workDirectory)) {
                    Directory.CreateDirectory(workDirectory);
                }

                //生成异常稽核数据文件
                Boolean res = CreateYsAbnormalityFile(workDirectory, endaccountCode, startDate, endDate,
                    ref messageLog);
                // False from the builder means no new abnormality rows or an error. Either way,
                // packing and registration are skipped, and the work folder just created stays on
                // disk.
                if (res) {
                    // Archives go to ZipFile/EndAccount, and ZipFileUpload puts that folder name
                    // into the upload ID.
                    String zipFolder = Path.Combine(filePartDirectory, ZipFileDirectory, fileName);
                    if (!Directory.Exists(zipFolder)) {
                        Directory.CreateDirectory(zipFolder);
                    }
                    zipFolder = Path.Combine(filePartDirectory, ZipFileDirectory, fileName, zipFileName);
                    ZipHandler zipHandler = ZipHandler.GetInstance();
                    zipHandler.PackDirectory(workDirectory, zipFolder, delegate (double ProgressPercentage) {

                    });
                    SyBaseHelper.ExecuteSqlTran($@"INSERT INTO T_DATAFILEUPLOAD (DATAFILEUPLOAD_GUID,
                            DATAFILEUPLOAD_NAME,DATAFILEUPLOAD_DATE,DATAFILEUPLOAD_STATE) 
                        VALUES ('{Guid.NewGuid().ToString("N")}','{SqlValue(zipFileName)}',
                            DATETIME('{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}'),0)");

                    // If one of these updates throws, the archive stays registered but the method
                    // still returns false. The work folder is then not deleted either.
                    if (pendingAbnormalityUpdate != null) {
                        SyBaseHelper.ExecuteSqlTran(pendingAbnormalityUpdate);
                    }
                    if (pendingDetailUpdate != null) {
                        SyBaseHelper.ExecuteSqlTran(pendingDetailUpdate);
                    }

                    FileHelper.DeleteDir(workDirectory, false);

                    messageLog += "异常稽核数据压缩包生成成功。\r\n";

                    executeStatus = true;
                }
            } catch (Exception ex) {
                messageLog += "异常稽核数据压缩包生成失败。原因：" + ex.Message + "\r\n";
            }

            return executeStatus;
        }

        /// <summary>
        /// 生成异常稽核数据文件(新表)
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        private static Boolean CreateYsAbnormalityFile(String saveDirectory, String endAccountCode,
            DateTime startTime, DateTime endTime, ref string messageLog) {
            try {
                // Both fields are cleared on every call, so statements from an earlier run are
                // never replayed. If this call fails before setting them, they stay null and
                // nothing is marked.
                pendingAbnormalityUpdate = null;
                pendingDetailUpdate = null;
                // Both bounds are inclusive and are written as unquoted 14-digit numbers; for
                // example, an end time of 18:30:00 ends in 183000. Only rows still at
                // Transfer_State -1 are read, so rows already set to 1 are not packed again.
                String querySql = $@"Select  Abnormality_Code,Serverpart_ID,Serverpart_Name,
                        ServerpartShop_ID,ShopName,MachineCode,SellWork_Name,Abnormality_Time,
                        Abnormality_Type,Ticket_Code,Commotity_Count,TotalAmount,Abnormality_Desc,
                        Transfer_State,SellMaster_Code From T_YsAbnormality 
                    Where Abnormality_Time >= {startTime.ToString("yyyyMMddHHmmss")} And 
                        Abnormality_Time <= {endTime.ToString("yyyyMMddHHmmss")} And Transfer_State = -1";
                DataTable dt = SyBaseHelper.QueryOdbc(querySql).Tables[0];
                if (dt != null && dt.Rows.Count > 0) {
                    #region 写入文件
                    // The whole table is serialized as a JSON array of row objects. The file name
                    // carries the row count and a fixed 0, so 12 rows give
                    // T_YSABNORMALITY_12_0.txt.
                    CreateWriteFile(Path.Combine(saveDirectory,
                        string.Format("T_YSABNORMALITY_{0}_0.txt", dt.Rows.Count)), JsonConvert.SerializeObject(dt));
                    messageLog += string.Format("(新表)异常稽核记录数据文件生成成功，共{0}条。\r\n", dt.Rows.Count);
                    #endregion

                    #region 更新传输状态
                    // The rows written to the file are marked as sent only after the archive is
                    // registered in T_DATAFILEUPLOAD.
                    pendingAbnormalityUpdate = $@"Update T_YsAbnormality Set Transfer_State = 1
                        Where Transfer_State = -1 And Abnormality_Code In ({CodeList(dt, "Abnormality_Code")})";
                    #endregion

                    // The detail file is built only when abnormality rows exist, and its result
                    // decides whether the archive is made.
                    return CreateYsAbnormalityDetailFile(saveDirectory, endAccountCode, startTime, endTime, ref messageLog);
                } else {
                    // Returning false here means the caller makes no archive for this period, even
                    // if detail rows exist.
                    messageLog += "(新表)没有新的异常稽核记录产生。\r\n";
                    return false;
                }
            } catch (Exception e) {
                messageLog += "(新表)异常稽核记录数据文件生成失败：" + e.Message + "\r\n";
            }
            return false;
        }

        /// <summary>
        /// 生成异常稽核明细数据文件(新表)
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        private static Boolean CreateYsAbnormalityDetailFile(String saveDirectory, String endAccountCode,
            DateTime startTime, DateTime endTime, ref string messageLog) {
            try {
                // Filters on OperateDate, not on the parent's Abnormality_Time, with the same
                // inclusive numeric bounds and the same -1 check. Detail rows are therefore chosen
                // by their own time.
                String querySql = $@"Select AbnormalityDetil_Code,Abnormality_Code,Commodity_Barcode,
                        Commodity_Name,Commodity_Count,Commodity_Price,TotalDiscount,TotalAmount,Linenum,
                        OperateDate,Abnormality_State,AbnormalityDetil_Desc,Transfer_State 
                    From T_YsAbnormalityDetail
                    Where OperateDate >= {startTime.ToString("yyyyMMddHHmmss")} And 
                            OperateDate <= {endTime.ToString("yyyyMMddHHmmss")} And Transfer_State = -1";
                DataTable dt = SyBaseHelper.QueryOdbc(querySql).Tables[0];
                if (dt != null && dt.Rows.Count > 0) {
                    #region 写入文件
                    CreateWriteFile(Path.Combine(saveDirectory,
                        string.Format("T_YSABNORMALITYDETAIL_{0}_0.txt", dt.Rows.Count)), JsonConvert.SerializeObject(dt));
                    messageLog += string.Format("(新表)异常稽核明细记录数据文件生成成功，共{0}条。\r\n", dt.Rows.Count);
                    #endregion

                    #region 更新传输状态
                    // Marks exactly the detail codes written to the file. The -1 condition leaves
                    // alone any row whose state changed between the read and this update.
                    pendingDetailUpdate = $@"Update T_YsAbnormalityDetail Set Transfer_State = 1
                        Where Transfer_State = -1 And AbnormalityDetil_Code In ({CodeList(dt, "AbnormalityDetil_Code")})";
                    #endregion

                    return true;
                } else {
                    // Returning true lets the archive hold only the abnormality file. In that case
                    // pendingDetailUpdate stays null and the caller skips it.
                    messageLog += "(新表)无异常稽核明细记录数据，生成空压缩包。";
                    return true;  // 明细数据可以为空
                }
            } catch (Exception e) {
                messageLog += "(新表)异常行为明细表记录数据文件生成失败：" + e.Message;
            }
            return false;
        }

        // 生成文件
        private static void CreateWriteFile(string filePath, string dataString) {
            // FileMode.Create truncates an existing file, so the seek to the end lands at position
            // 0 and the text replaces any older content. The bytes come from Encoding.Default, and
            // an empty string produces a zero-byte file.
            using(FileStream fs = new FileStream(filePath, FileMode.Create)) {
                //设置写数据的起始位置为文件流末尾
                fs.Seek(0, SeekOrigin.End);
                byte[] b = Encoding.Default.GetBytes(dataString);
                fs.Write(b, 0, b.Length);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; for example, a'b
        /// becomes a''b. A null value becomes an empty string.
        /// </summary>
        private static string SqlValue(object value) {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Builds the In list from one column of every row, each value quoted and escaped; for
        /// example, codes a and b'c give 'a','b''c'. Callers only use it when the table has rows.
        /// </summary>
        private static string CodeList(DataTable dt, string column) {
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => "'" + SqlValue(r[column]) + "'"));
        }
    }
}
