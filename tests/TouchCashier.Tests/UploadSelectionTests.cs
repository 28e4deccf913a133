/*
 * Tests which data zips the exit upload in ZipFileUpload sends, how their T_DataFileUpload states
 * change, and which files are removed. Reset empties the upload folder and table and sets the
 * store codes. AddZip places zips under ZipFile/EndAccount and can register them with a state and
 * date. Upload runs the real upload against a TestCloudServer and returns three headers from each
 * request received. In the tests, state 0 means pending and 9 means uploaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.ZipFile;
using Xunit;

namespace TouchCashier.Tests
{
    /// <summary>
    /// 登录界面退出时的上传（DataUpload）：挑选哪些数据压缩包上传、上传后的状态与清理；云端由 127.0.0.1 上的 HttpListener 代替
    /// </summary>
    public class UploadSelectionTests
    {
        static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataFileUpload");

        /// <summary>清空上传目录与记录，并设置门店编码</summary>
        static void Reset()
        {
            TestDatabase.Clear("T_DataFileUpload");
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
            // These codes combine into the "330001010001" prefix of the log zip name: server part,
            // shop, then machine.
            LocalConfig.Code_ServerPart = "330001"; LocalConfig.Code_Shop = "01"; LocalConfig.Code_Machine = "0001";
            // Zeroed so the offline test can expect exactly one counted failure.
            LocalConfig.Count_CloudTransferFail = 0;
        }

        /// <summary>放一个压缩包（size 字节），state 不为 null 时登记 T_DataFileUpload，daysAgo 为登记日期</summary>
        static string AddZip(string name, int size, int? state, int daysAgo = 0)
        {
            string dir = Path.Combine(DataDir, "ZipFile", "EndAccount");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // A size of 0 writes an empty file, which stands for the case of a zip with no
            // content.
            File.WriteAllBytes(path, new byte[size]);
            if (state != null)
            {
                // Values go in by column position: id, name, registration time moved back by
                // daysAgo days, and state.
                SyBaseHelper.ExecuteSqlTran($"INSERT INTO T_DataFileUpload VALUES ('{Guid.NewGuid():N}','{name}','{DateTime.Now.AddDays(-daysAgo):yyyy-MM-dd HH:mm:ss}',{state})");
            }
            return path;
        }

        static decimal State(string name)
        {
            // Fails with an index error if no record with that name exists.
            return (decimal)SyBaseHelper.QueryOdbc($"SELECT DataFileUpload_State FROM T_DataFileUpload WHERE DataFileUpload_Name = '{name}'").Tables[0].Rows[0][0];
        }

        /// <summary>以 127.0.0.1 上的上传服务运行 UploadDataZipFile，返回收到的 (X-Remote-Name, X-File-Name, x-app-name)</summary>
        static List<string[]> Upload(ref string log, bool expected = true)
        {
            using (var server = new TestCloudServer(r => ""))
            {
                // With expected false, the call must report that nothing was uploaded; the first
                // check in the selection test relies on this.
                Assert.Equal(expected, ZipFileUpload.UploadDataZipFile(server.Uri + "/PosDataUpload/", ref log));
                // The headers are read before the using block disposes the server.
                return server.Received.Select(r => new[] { r.Http.Headers["X-Remote-Name"], r.Http.Headers["X-File-Name"], r.Http.Headers["x-app-name"] }).ToList();
            }
        }

        [Fact]
        public void ExitUploadSendsTodaysLogZip()
        {
            Reset();
            LoggerHelper.WriteLogger("t4 exit upload");
            string log = "";
            Assert.True(ZipFileIntervalData.CreateLogZipFile(DateTime.Now, ref log), log);
            // With the codes from Reset, the name is "330001010001", then today's yyyyMMdd, then
            // "_SystemLog.zip".
            string zipName = $"330001010001{DateTime.Now:yyyyMMdd}_SystemLog.zip";
            // Zip files store entry names uncompressed, so reading the archive as text is enough
            // to find the log file's name.
            string zip = File.ReadAllText(Path.Combine(DataDir, "ZipFile", "SystemLog", zipName), Encoding.UTF8);
            Assert.Contains($"日志_{DateTime.Today:yyyy-MM-dd}.log", zip);
            string[] request = Assert.Single(Upload(ref log));
            Assert.Equal(new[] { "PosDataFile_SystemLog", zipName, "AlsaRenPos" }, request);
            // A successful send sets the record's state from 0 to 9.
            Assert.Equal(9m, State(zipName));
        }

        [Fact]
        public void UploadPicksPendingNonEmptyZipsAndCleansOldOnes()
        {
            Reset();
            string log = "";
            // With no zips and no records, nothing is sent and the call returns false.
            Assert.Empty(Upload(ref log, false));
            AddZip("pending.zip", 10, 0);
            AddZip("empty.zip", 0, 0);
            string sent = AddZip("sent.zip", 10, 9);
            AddZip("expired.zip", 10, 0, 61);
            string stale = AddZip("stale.zip", 10, null);
            // Mono 在 Linux 上以修改时间作创建时间
            File.SetCreationTime(stale, DateTime.Today.AddDays(-8));
            File.SetLastWriteTime(stale, DateTime.Today.AddDays(-8));
            // Only one request arrives: the empty zip, the already sent zip and the 61-day-old
            // record are not uploaded.
            string[] request = Assert.Single(Upload(ref log));
            Assert.Equal("pending.zip", request[1]);
            Assert.Equal(9m, State("pending.zip"));
            Assert.Equal(0m, State("empty.zip"));
            // The expired record is set to 9 even though its file was never sent.
            Assert.Equal(9m, State("expired.zip"));
            // A zip that was already uploaded keeps its file, while an unregistered file eight
            // days old is deleted.
            Assert.True(File.Exists(sent));
            Assert.False(File.Exists(stale));
        }

        [Fact]
        public void OfflineCloudKeepsZipPendingAndCountsFailure()
        {
            Reset();
            AddZip("pending.zip", 10, 0);
            string log = "";
            // A newly found free port has no listener, so the connection fails, yet the call still
            // returns true.
            Assert.True(ZipFileUpload.UploadDataZipFile($"http://127.0.0.1:{Till.FreePort()}/PosDataUpload/", ref log));
            // The failed zip stays at state 0, so it is picked up again on the next upload.
            Assert.Equal(0m, State("pending.zip"));
            Assert.Equal(1, LocalConfig.Count_CloudTransferFail);
            Assert.Contains("pending.zip】上传失败", log);
        }
    }
}
