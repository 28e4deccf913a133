/*
 * Uploads the registered, still-pending zips found under DataFileUpload/ZipFile and records each
 * success in T_DataFileUpload. It first retires records older than 60 days and then loads the
 * state-0 rows. It walks the zip files in every subfolder and sends a file only when it is
 * non-empty and its name matches such a row. A file without a pending row is deleted once it is
 * more than seven days old, so uploaded archives stay on disk until then.
 * LocalConfig.Count_CloudTransferFail carries the failure count between runs and keeps repeated
 * failure messages out of the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils;
using Newtonsoft.Json;
using CL.IO.Zip;
using BreakpointTransmission.Client;
using System.Windows.Threading;
using System.Timers;
using TouchCashier.Model.ZipFile;
using System.Threading;
using System.Diagnostics;
using System.Web;
using System.Web.Script.Serialization;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace TouchCashier.WorkUtils.ZipFile
{
    /// <summary>
    /// Has only static members. It sends the archives that ZipFileIntervalData and
    /// ZipFileNaturalDayData write under the same DataFileUpload/ZipFile root.
    /// </summary>
    public class ZipFileUpload
    {
        #region 数据压缩包上传

        /// <summary>
        /// 上传压缩文件
        /// </summary>
        /// <param name="messageLog">处理日志</param>
        /// <returns>处理是否正确，true正常，false异常</returns>
        public static Boolean UploadDataZipFile(String uploadURL, ref string messageLog)
        {
            try
            {
                String filePartDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");
                String fileZipPartDirectory = Path.Combine(filePartDirectory, "ZipFile");
                // Without this folder there is nothing to send, so the call returns false. A
                // folder that exists but is empty returns true.
                if (!Directory.Exists(fileZipPartDirectory))
                {
                    messageLog += "无待上传的压缩文件\r\n";
                    return false;
                }

                #region 清理传输失败记录
                // Records registered more than 60 days before today are set to 9, the same state a
                // successful upload sets. They drop out of the pending query, and their files fall
                // to the age-based cleanup.
                SyBaseHelper.ExecuteSqlTran($@"Update T_DataFileUpload Set DataFileUpload_State = 9 
                    Where DataFileUpload_Date < DateTime('{ DateTime.Today.AddDays(-60)}')");
                #endregion

                String querySql = $@"Select DataFileUpload_Guid,DataFileUpload_Name,
                        DataFileUpload_Date,DataFileUpload_State From T_DataFileUpload A 
                    Where A.DataFileUpload_State = 0";
                // The result table goes through JSON into DataFileUploadModel objects, so columns
                // map onto the model's properties by name.
                List<DataFileUploadModel> uploadData = JsonConvert.DeserializeObject<List<DataFileUploadModel>>(
                    JsonConvert.SerializeObject(SyBaseHelper.QueryOdbc(querySql).Tables[0]));

                DirectoryInfo dataZipfolder = new DirectoryInfo(fileZipPartDirectory);
                // Archives from every kind folder are taken, and the same name in two folders
                // finds the same record.
                FileInfo[] dataZipfiles = dataZipfolder.GetFiles("*.zip", System.IO.SearchOption.AllDirectories);
                System.Diagnostics.Stopwatch uploadStopwatch = new Stopwatch();
                int successCount = 0;
                int failCount = 0;
                if (dataZipfiles.Length > 0)
                {
                    BreakpointUploader breakpointUploader = new BreakpointUploader(1024 * 1024, UploadType.File);
                    breakpointUploader.OnUploading += Uploader_OnUploading;
                    uploadStopwatch.Start();
                    foreach (FileInfo file_DataFile in dataZipfiles)
                    {
                        //获取上传数据的信息
                        DataFileUploadModel dataFileUpload = uploadData.Find(p => p.DataFileUpload_Name == file_DataFile.Name);
                        // Empty files, files with no record and files whose record has left state
                        // 0 are not sent. They go to the cleanup branch instead.
                        if (file_DataFile.Length > 0 && dataFileUpload != null && 
                            dataFileUpload.DataFileUpload_State == Decimal.Zero)
                        {
                            try
                            {
                                Header.M_Headers = new KeyValuePair<string, string>("x-app-name", HttpUtility.UrlEncode("AlsaRenPos"));
                                breakpointUploader.RequestHeaders = new CreateRequestHeadersHandler();
                                // The first argument is PosDataFile_ plus the kind folder; for
                                // example, a sales archive gives PosDataFile_NaturalDay.
                                UploadStatus uploadStatus = breakpointUploader.Upload("PosDataFile_" + file_DataFile.Directory.Name,
                                file_DataFile.FullName, uploadURL);
                                // A status other than Success counts as neither a success nor a
                                // failure. The record stays at 0, so the file is tried again on
                                // the next run.
                                if (uploadStatus == UploadStatus.Success)
                                {
                                    successCount++;
                                    // Waits one second before the update, so each success adds at
                                    // least a second to the reported total time.
                                    Thread.Sleep(1000);
                                    // 更新数据上传状态已上传
                                    SyBaseHelper.ExecuteSqlTran($@"Update T_DataFileUpload Set DataFileUpload_State = 9 
                                        Where DataFileUpload_Guid = '{SqlValue(dataFileUpload.DataFileUpload_Guid)}'");
                                    // Updating the in-memory record as well makes a later zip with
                                    // the same name in another folder skip the upload in this run.
                                    uploadData.Find(p => p.DataFileUpload_Name == 
                                        file_DataFile.Name).DataFileUpload_State = 9;
                                    messageLog += $@"数据文件压缩包【{file_DataFile.Name}】上传成功。" + "\r\n";
                                }
                            }
                            catch (Exception e)
                            {
                                failCount++;
                                // The -1 stays in the message when the ping fails, takes longer
                                // than 120 ms or throws.
                                long netDelay = -1;
                                try
                                {
                                    using (Ping ping = new Ping())
                                    {
                                        PingReply pingReply = ping.Send(new Uri(uploadURL).Host, 120);
                                        if (pingReply.Status == IPStatus.Success)
                                        {
                                            netDelay = pingReply.RoundtripTime;
                                        }
                                    }
                                }
                                catch { }
                                // The failure is logged only when the stored count is 0. A lasting
                                // outage is therefore written once rather than on every run.
                                if (LocalConfig.Count_CloudTransferFail == 0) messageLog += String.Format("数据文件压缩包【{0}】上传失败。" +
                                    "原因：{1}。网络延迟：{2}毫秒\r\n", file_DataFile.Name, e.Message, netDelay);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Files that are not sent are removed only after seven days.
                                // Delete errors are ignored, so one locked file does not stop the
                                // loop.
                                if (file_DataFile.CreationTime < DateTime.Today.AddDays(-7))
                                {
                                    File.Delete(file_DataFile.FullName);
                                }
                            }
                            catch { }
                        }
                    }
                    uploadStopwatch.Stop();
                }
                else
                {
                    messageLog += "无待上传的压缩文件\r\n";
                }

                // The counter is overwritten only when at least one file was tried. A run with
                // nothing to send keeps the previous failure count.
                if (successCount > 0 || failCount > 0)
                {
                    LocalConfig.Count_CloudTransferFail = failCount;
                    messageLog += $@"数据文件压缩包传输结束。共传输成功：{successCount}个压缩文件，失败：{failCount}个文件，总耗时：{uploadStopwatch.Elapsed.TotalSeconds.ToString("F2")}秒" + "\r\n";
                }

                // Returns true even when some uploads failed. It returns false only for errors
                // outside the per-file handling.
                return true;
            }
            catch (Exception ex)
            {
                if (LocalConfig.Count_CloudTransferFail == 0) messageLog += "数据文件压缩包上传执行失败。原因：" + ex.Message + "\r\n";
                // Each outer error raises the counter, so after the first one, later outer errors
                // are not logged. A run that tries files then sets the counter to that run's
                // failure count.
                LocalConfig.Count_CloudTransferFail++;
                return false;
            }
        }

        private static void Uploader_OnUploading(object sender, UploadEventArgs e)
        {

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
