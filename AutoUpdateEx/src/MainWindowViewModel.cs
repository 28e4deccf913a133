/*
 * Runs a self-updater for the cashier application. The constructor opens Update.xml as a mapped
 * configuration and fills in any missing appSettings defaults. UpdateApplication then gets an
 * update manifest from a SOAP service, falling back to the cached UpdateList-<version>.xml. It
 * kills processes that could hold files open and checks the manifest's files by MD5 against the
 * staged folder UpdateFiles\<version> and the install directory. If anything differs,
 * DownApplicationFile downloads the files asynchronously; after the last one finishes,
 * CheckUpdateFile re-hashes them, copies them over the install directory and records the new
 * version. The branches shown end in StartApplication, which prunes old staged versions, launches
 * the database server and the configured programs, then exits the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using AutoUpdateEx.Utils;
using TouchCashier.WorkUtils.PublicStore;
using System.Windows;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

namespace AutoUpdateEx.ViewModels
{
    /// <summary>
    /// Holds the updater's configuration and progress state; Message and ProgressValue are bindable
    /// so a view can show status while the update runs.
    /// </summary>
    class MainWindowViewModel : INotifyPropertyChanged
    {
        #region 属性绑定

        private string message;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the text is unchanged,
        /// so every status step reaches the view.
        /// </summary>
        public string Message
        {
            get => message;
            set
            {
                message = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Message)));
            }
        }

        private double progressValue;
        /// <summary>
        /// Set to percentages in the range 0 to 100 by the checking loops, the download progress
        /// handler and the program launch loop.
        /// </summary>
        public double ProgressValue
        {
            get => progressValue;
            set
            {
                progressValue = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProgressValue)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// 主程序配置文件
        /// </summary>
        private Configuration UpdateConfig { get; set; }
        /// <summary>
        /// 更新文件夹名称
        /// </summary>
        private string UpdateFiles { get; set; } = "UpdateFiles";
        /// <summary>
        /// 当前程序目录
        /// </summary>
        private string BaseDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// 更新进度列表
        /// </summary>
        private Dictionary<string, long> ProgressList { get; set; }

        /// <summary>
        /// 构建自动更新程序
        /// </summary>
        public MainWindowViewModel()
        {
            // 设置更新进度列表（全局）
            ProgressList = new Dictionary<string, long>();

            // 更新配置文件
            string filepath = Path.Combine(BaseDirectory, "Update.xml");
            // Mapping ExeConfigFilename lets Update.xml be read and saved through the standard
            // configuration API as if it were an application config; level None means no per-user
            // file is merged in.
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = filepath };
            UpdateConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

            // 校验配置文件
            this.CheckConfigFile();
        }

        /// <summary>
        /// 检查配置文件
        /// </summary>
        private void CheckConfigFile()
        {
            // Each key is written only when absent, so existing values in Update.xml are kept;
            // later methods read these keys with .Value and no null check, so this must run first,
            // as the constructor does.
            if (UpdateConfig.AppSettings.Settings["IP"] == null) UpdateConfigFile("IP", "update.cashier.example");
            if (UpdateConfig.AppSettings.Settings["Port"] == null) UpdateConfigFile("Port", "11000");
            if (UpdateConfig.AppSettings.Settings["UpDate"] == null) UpdateConfigFile("UpDate", "2022/01/01 00:00:00");
            if (UpdateConfig.AppSettings.Settings["ServerPartCode"] == null) UpdateConfigFile("ServerPartCode", "");
            if (UpdateConfig.AppSettings.Settings["ShopCode"] == null) UpdateConfigFile("ShopCode", "");
            // The relative executable name is resolved against the current working directory, not
            // BaseDirectory; it throws if that file is not found there.
            if (UpdateConfig.AppSettings.Settings["SoftVersion"] == null) UpdateConfigFile("SoftVersion", FileVersionInfo.GetVersionInfo("TouchCashier.exe").FileVersion);
            // Pipe-separated process list; KillApplication splits it on '|'.
            string killApp = "TouchCashier.exe|cashier.exe|Stardb.exe|dbsyc.exe|GetMembership.exe|DataUpdate.exe|InvoicingTool.exe|ConnectPoint.exe";
            if (UpdateConfig.AppSettings.Settings["KillApp"] == null) UpdateConfigFile("KillApp", killApp);
            string startApp = "TouchCashier.exe";
            string NewSystem = "1";
            // A primary screen narrower than 1024 device-independent pixels selects the
            // three-program start list and NewSystem "0". For example, an 800-wide screen gets the
            // alternative list, but only if StartApp and NewSystem are still missing.
            if (SystemParameters.PrimaryScreenWidth < 1024)
            {
                startApp = "Stardb.exe|cashier.exe|ConnectPoint.exe";
                NewSystem = "0";
            }
            if (UpdateConfig.AppSettings.Settings["StartApp"] == null) UpdateConfigFile("StartApp", startApp);
            if (UpdateConfig.AppSettings.Settings["NewSystem"] == null) UpdateConfigFile("NewSystem", NewSystem);

            // 输出内存，并刷新
            UpdateConfig.Save(ConfigurationSaveMode.Modified);
            // Save with Modified writes only the changed settings to Update.xml. RefreshSection
            // clears the cached appSettings of the process's own default config; the mapped
            // UpdateConfig object is not reloaded by it.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// 更新配置文件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void UpdateConfigFile(string key, string value)
        {
            // Key是否存在
            if (UpdateConfig.AppSettings.Settings.AllKeys.Contains(key))
            {
                // Works as an upsert: an existing key is overwritten and a missing key is added,
                // so callers need not check first.
                UpdateConfig.AppSettings.Settings[key].Value = value;
            }
            else
            {
                UpdateConfig.AppSettings.Settings.Add(key, value);
            }
        }

        /// <summary>
        /// 查询更新包
        /// </summary>
        public void UpdateApplication()
        {
            // 收银系统更新检查
            LoggerHelper.WriteLogger("启动收银系统自动更新检测程序。");

            // 获取更新请求地址
            string requestUrl = "http://" + UpdateConfig.AppSettings.Settings["IP"].Value + ":" + UpdateConfig.AppSettings.Settings["Port"].Value + "/update.asmx";

            // 获取远程请求参数
            string agrs = UpdateConfig.AppSettings.Settings["ServerPartCode"].Value + "," + UpdateConfig.AppSettings.Settings["ShopCode"].Value;
            // The service receives the two codes joined by a comma; for example, codes "A" and "B"
            // give UpdateValue "A,B", and empty codes give ",".
            Hashtable hsTable = new Hashtable { { "UpdateType", "Shop" }, { "UpdateValue", agrs } };

            // 读取更新配置文件
            XmlDocument xmlDocument = new XmlDocument();
            string fileDirectory = Path.Combine(BaseDirectory, UpdateFiles, "UpdateList-" + UpdateConfig.AppSettings.Settings["SoftVersion"].Value + ".xml");

            // 尝试读取更新文件
            try
            {
                // A blank response means the server defines no version, so the cached manifest is
                // used. If there is no cache either, the document stays empty: no UpdateFile
                // nodes, CheckApplication returns true, and the installed programs are simply
                // started.
                string response = SoapWSHelper.QuerySoapWebServiceString(requestUrl, "POSUpdate", hsTable);
                if (string.IsNullOrWhiteSpace(response))
                {
                    LoggerHelper.WriteLogger("服务器未设置软件版本号，不执行程序更新。");
                    if (File.Exists(fileDirectory))
                        xmlDocument.Load(fileDirectory);
                }
                else
                {
                    xmlDocument.LoadXml(response);
                }
            }
            catch
            {
                // Any exception from the request or from parsing the response lands here and falls
                // back to the cached manifest in the same way.
                LoggerHelper.WriteLogger("网络异常，更新检测失败。");
                if (File.Exists(fileDirectory))
                    xmlDocument.Load(fileDirectory);
            }

            // 强杀软件，解除文件占用
            this.KillApplication(xmlDocument);

            // 校验程序版本一致性
            if (!this.CheckApplication(xmlDocument))
            {
                // Reached when a staged file is missing or has the wrong hash, or an installed
                // file could not be replaced from the staged copy.
                LoggerHelper.WriteLogger("本地文件与服务器不一致，执行自动更新操作。");
                this.Message = "正在创建更新下载任务......";
                // 更新程序
                this.DownApplicationFile(xmlDocument);
            }
            else
            {
                LoggerHelper.WriteLogger("本地文件与服务器一致，无需更新，启动收银系统主程序。");
                // 完成后启动程序
                this.StartApplication();
            }
        }

        /// <summary>
        /// 强杀程序
        /// </summary>
        private bool KillApplication(XmlDocument xmlDocument)
        {
            // Takes each manifest entry's name after its last backslash and drops a trailing
            // ".rar". For example, "\bin\Foo.exe.rar" becomes "Foo.exe", and that process is
            // killed. Any exception returns false after a partial run; UpdateApplication ignores
            // the result.
            try
            {
                // 第一步解除更新文件解释占用
                string exeName = "";
                XmlNodeList nodeList = xmlDocument.SelectNodes("//UpdateFileList//UpdateFile");
                for (int i = 0; i < nodeList.Count; i++)
                {
                    // 获取更新文件名称
                    exeName = nodeList[i].InnerXml.Substring(nodeList[i].InnerXml.LastIndexOf("\\") + 1);
                    if (exeName.EndsWith(".rar", true, null))
                    {
                        exeName = exeName.Substring(0, exeName.Length - 4);
                    }
                    // 类型为程序，则杀死进程
                    if (exeName.EndsWith(".exe", true, null))
                    {
                        ProcessHelper.KillExe(exeName);
                    }
                }
                // The pauses give killed processes time to exit and release their file handles
                // before files are hashed and copied.
                Thread.Sleep(300);
                // 第二步强制杀收银环境
                ProcessHelper.KillExe(UpdateConfig.AppSettings.Settings["KillApp"].Value.Split('|'));
                Thread.Sleep(500);
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// 查询文件完整性
        /// </summary>
        /// <param name="xmlDocument">更新包说明文件</param>
        private bool CheckApplication(XmlDocument xmlDocument)
        {
            // 获取主程序最新版本
            string softVersion = UpdateConfig.AppSettings.Settings["SoftVersion"].Value;
            // When the manifest has no Version node, the installed version is kept, so staged
            // files are looked for under UpdateFiles\<installed version>.
            XmlNode versionNote = xmlDocument.SelectSingleNode("//UpdateInfo//Version");
            if (versionNote != null && versionNote.Attributes["Num"] != null)
            {
                softVersion = versionNote.Attributes["Num"].Value;
            }
            LoggerHelper.WriteLogger("开始校验程序文件，本地文件版本：YSv" + UpdateConfig.AppSettings.Settings["SoftVersion"].Value + "，服务器文件版本：YSv" + softVersion);

            // 获取需要更新的文件列表
            XmlNodeList nodeList = xmlDocument.SelectNodes("//UpdateFileList//UpdateFile");

            // 首先，校验已下载文件完整性
            for (int i = 0; i < nodeList.Count; i++)
            {
                // Decimal division avoids integer truncation; with 3 files the steps are about
                // 33.3, 66.7 and 100.
                decimal percent = (decimal)(i + 1) / nodeList.Count * 100;
                this.Message = "正在校验更新文件完整性......(" + percent.ToString("F0") + "%)";
                this.ProgressValue = (double)percent;

                string fileName = nodeList[i].InnerXml;
                string versionDir = Path.Combine(BaseDirectory, UpdateFiles, softVersion);
                // Everything up to and including the first backslash is dropped; for example,
                // "\sub\a.dll" maps to versionDir\sub\a.dll. An entry with no backslash keeps its
                // whole name, because IndexOf returns -1 and +1 gives 0.
                string filepath = Path.Combine(versionDir, fileName.Substring(fileName.IndexOf("\\") + 1));
                // 文件路径须位于更新目录内
                if (!IsPathInside(Path.Combine(BaseDirectory, UpdateFiles), versionDir) || !IsPathInside(versionDir, filepath)) return false;
                // 文件是否存在
                if (!File.Exists(filepath)) return false;
                // 文件完整性校验
                string md5 = FileHelper.GetMD5ByMD5CryptoService(filepath);
                // Uses ordinal string equality with the manifest's Md5 attribute, so the letter
                // case of the hex digits must match.
                if (string.IsNullOrWhiteSpace(md5) || md5 != nodeList[i].Attributes["Md5"].Value)
                    return false;
            }

            // 其次，本地文件完整性
            for (int i = 0; i < nodeList.Count; i++)
            {
                // Second pass: compares installed files with the manifest and repairs them from
                // the staged copies.
                decimal percent = (decimal)(i + 1) / nodeList.Count * 100;
                this.ProgressValue = (double)percent;
                this.Message = "正在校验程序完整性......(" + percent.ToString("F2") + "%)";

                // 获取文件信息
                string fileName = !nodeList[i].InnerXml.EndsWith(".rar", true, null) ? nodeList[i].InnerXml : nodeList[i].InnerXml.Substring(0, nodeList[i].InnerXml.ToLower().LastIndexOf(".rar"));
                // A trailing ".rar" is removed only from the target name, and ".txt" targets are
                // skipped. For example, "\a.txt.rar" is skipped, while "\sub\a.dll.rar" is copied
                // from staged sub\a.dll.rar to installed sub\a.dll.
                if (!fileName.EndsWith(".txt", true, null))
                {
                    string infileName = nodeList[i].InnerXml;
                    string infilepath = Path.Combine(BaseDirectory, UpdateFiles, softVersion, infileName.Substring(infileName.IndexOf("\\") + 1));
                    string outfilepath = Path.Combine(BaseDirectory, fileName.Substring(fileName.IndexOf("\\") + 1));
                    // The target must resolve inside BaseDirectory, otherwise the whole check
                    // fails and a download is attempted.
                    if (!IsPathInside(BaseDirectory, outfilepath)) return false;
                    string md5 = FileHelper.GetMD5ByMD5CryptoService(outfilepath);
                    // A mismatch is repaired here, so this method changes installed files as a
                    // side effect. It returns true only when every non-txt target already matched
                    // or was overwritten.
                    if (md5 != nodeList[i].Attributes["Md5"].Value)
                    {
                        // 需被更新文件校验
                        try
                        {
                            // An overwrite failure, such as a file still in use, returns false and
                            // sends UpdateApplication into the download path.
                            File.Copy(infilepath, outfilepath, true);
                        }
                        catch
                        {
                            // 文件占用
                            return false;
                        }
                    }
                }
            }
            // All staged files were present with correct hashes, and every installed target now
            // matches or has been replaced.
            return true;
        }


        /// <summary>
        /// Needs UpdateInfo Version and UpdateTime nodes with Num and Date attributes, otherwise
        /// SelectSingleNode returns null and this throws. Each file is either counted as done when
        /// its staged hash already matches, or downloaded asynchronously; the completion that
        /// brings the done count to the total runs CheckUpdateFile.
        /// </summary>
        private void DownApplicationFile(XmlDocument xmlDocument)
        {
            // 开启文件下载计数
            int int_EndDownLoadCount = 0;
            // 开启校验计数
            int int_CheckFileCount = 0;
            // 校验文件列表
            Dictionary<string, string> dic_FileList = new Dictionary<string, string>();

            // 获取待下载文件列表
            XmlNodeList nodeList = xmlDocument.SelectNodes("//UpdateFileList//UpdateFile");
            for (int i = 0; i < nodeList.Count; i++)
            {
                // Keyed by the manifest's relative path; a duplicate entry makes Add throw
                // ArgumentException.
                dic_FileList.Add(nodeList[i].InnerXml, nodeList[i].Attributes["Md5"].Value);
            }
            // 获取软件更新版本
            string str_Version = xmlDocument.SelectSingleNode("//UpdateInfo//Version").Attributes["Num"].Value;
            // 获取软件更新时间
            string str_UpdateDate = xmlDocument.SelectSingleNode("//UpdateInfo//UpdateTime").Attributes["Date"].Value;

            // 下载地址
            string downLoadUrl = "http://" + UpdateConfig.AppSettings.Settings["IP"].Value + ":" + UpdateConfig.AppSettings.Settings["Port"].Value + "/UpdateServer/" + str_Version + "/UpdateFiles";
            // 本地保存位置
            string downLoadDir = Path.Combine(BaseDirectory, UpdateFiles, str_Version);
            // 校验文件路径位于更新目录内
            if (!IsPathInside(Path.Combine(BaseDirectory, UpdateFiles), downLoadDir)
                || dic_FileList.Keys.Any(k => !IsPathInside(downLoadDir, Path.Combine(downLoadDir, k.Substring(0, k.LastIndexOf("\\"))))
                    || !IsPathInside(downLoadDir, Path.Combine(downLoadDir, k.Substring(k.IndexOf("\\") + 1)))))
            {
                // A manifest path that resolves outside the staging folder aborts the update, and
                // the installed version is started instead.
                LoggerHelper.WriteLogger("更新包文件路径无效，跳过本次更新启动收银主程序。");
                this.StartApplication();
                return;
            }
            // 创建本地文件夹
            if (!Directory.Exists(downLoadDir))
            {
                Directory.CreateDirectory(downLoadDir);
            }

            // 逐个文件处理
            for (int i = 0; i < dic_FileList.Count; i++)
            {
                // ProgressList.Add throws if the key is already present, so each instance can run
                // this loop only once.
                string str_FileName = dic_FileList.Keys.ElementAt(i);
                // 增加更新进度
                this.ProgressList.Add(str_FileName, 0);

                // 创建文件夹
                string dirPath = Path.Combine(downLoadDir, str_FileName.Substring(0, str_FileName.LastIndexOf("\\")));
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                // A staged file whose hash already matches is counted as downloaded with no
                // network request.
                string downloadFileMd5 = FileHelper.GetMD5ByMD5CryptoService(Path.Combine(downLoadDir, str_FileName.Substring(str_FileName.IndexOf("\\") + 1)));
                if (downloadFileMd5 == dic_FileList[str_FileName])
                {
                    this.ProgressList[str_FileName] = 100;
                    int_EndDownLoadCount += 1;
                    // If this is the last file, verification runs synchronously here;
                    // CheckUpdateFile ends in StartApplication, which exits the process.
                    if (int_EndDownLoadCount >= dic_FileList.Count)
                    {
                        this.CheckUpdateFile(dic_FileList, str_Version, str_UpdateDate);
                    }
                }
                else
                {
                    // The URL is the base plus the key with backslashes turned into slashes and no
                    // separator added; for example, key "\sub\a.dll" gives
                    // .../UpdateFiles/sub/a.dll.
                    long totalLength = HttpHelper.GetHttpLength(downLoadUrl + str_FileName.Replace("\\", "/"));
                    // A zero length stops the loop, so the remaining files are never counted, and
                    // the check after the loop starts the installed version.
                    if (totalLength == 0)
                    {
                        break;
                    }

                    string fileName = Path.Combine(downLoadDir, str_FileName.Substring(str_FileName.IndexOf("\\") + 1));
                    // Any existing staged file reached here has the wrong hash, so it is removed
                    // before the new download writes to that path.
                    if (File.Exists(fileName)) File.Delete(fileName);

                    // 开始文件下载
                    WebClientPro webClient = new WebClientPro(2000);
                    // Overall progress is the mean of the per-file percentages; for example, two
                    // files at 100 and 50 give 75. ToArray takes a snapshot before summing the
                    // values.
                    webClient.DownloadProgressChanged += (s, args) => {
                        // 获取当前文件名称
                        string inner_FileName = str_FileName.Substring(str_FileName.LastIndexOf("\\") + 1);
                        if (inner_FileName.EndsWith(".rar", true, null))
                            inner_FileName = inner_FileName.Substring(0, inner_FileName.Length - 4);
                        // 更新进度
                        this.ProgressList[str_FileName] = args.ProgressPercentage;
                        this.Message = "正在下载更新：" + inner_FileName + "(" + FileHelper.ConvertSize(args.BytesReceived) + "/" + FileHelper.ConvertSize(args.TotalBytesToReceive) + ")";
                        this.ProgressValue = this.ProgressList.ToArray().Sum(p => p.Value) / (double)dic_FileList.Count;
                    };
                    // Every completion is counted, whatever args.Error or args.Cancelled say;
                    // CheckUpdateFile re-hashes all files, so a failed download fails verification
                    // there.
                    webClient.DownloadFileCompleted += (s, args) => {
                        this.ProgressList[str_FileName] = 100;
                        int_EndDownLoadCount += 1;
                        if (int_EndDownLoadCount >= dic_FileList.Count)
                        {
                            this.CheckUpdateFile(dic_FileList, str_Version, str_UpdateDate);
                        }
                    };
                    // Starts the download without waiting, so the loop goes on to issue the next
                    // file after a 200 ms pause.
                    webClient.DownloadFileAsync(new Uri(downLoadUrl + str_FileName.Replace("\\", "/")), fileName);

                    // 下达任务间隔
                    Thread.Sleep(200);
                }

                // 开启校验计数
                int_CheckFileCount += 1;
            }

            // After every file has been checked or dispatched, the manifest is cached under the
            // new version's name so a later offline run can verify against it.
            if (int_CheckFileCount == dic_FileList.Count)
                xmlDocument.Save(Path.Combine(BaseDirectory, UpdateFiles, "UpdateList-" + str_Version + ".xml"));

            // Reached only after the zero-length break: the update is abandoned and the installed
            // version is started.
            if (int_CheckFileCount < dic_FileList.Count)
            {
                LoggerHelper.WriteLogger("网络拥堵，更新包文件下载失败，跳过本次更新启动收银主程序。");
                this.StartApplication();
            }
        }
        /// <summary>
        /// Normalizes both paths with GetFullPath, trims trailing separators and compares
        /// case-insensitively. Requiring a separator after the root means "C:\app\UpdateFilesX" is
        /// not inside "C:\app\UpdateFiles", while the root itself counts as inside.
        /// </summary>
        private static bool IsPathInside(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Re-hashes every staged file and stops at the first mismatch; only a full match leads to
        /// the copy. StartApplication runs in every case.
        /// </summary>
        private void CheckUpdateFile(Dictionary<string, string> fileList, string appVersion, string updateDate)
        {
            bool flag = true;
            for (int i = 0; i < fileList.Count; i++)
            {
                decimal percent = (decimal)(i + 1) / fileList.Count * 100;
                this.Message = "正在校验更新文件完整性......(" + percent.ToString("F0") + "%)";
                this.ProgressValue = (double)percent;
                string filepath = Path.Combine(BaseDirectory, UpdateFiles, appVersion, fileList.Keys.ElementAt(i).Substring(fileList.Keys.ElementAt(i).IndexOf("\\") + 1));
                string md5 = FileHelper.GetMD5ByMD5CryptoService(filepath);
                if (string.IsNullOrWhiteSpace(md5) || md5 != fileList[fileList.Keys.ElementAt(i)])
                {
                    flag = false;
                    break;
                }
            }
            if (flag)
            {
                // The version keys are saved only after the copy succeeds; on failure the old
                // version stays recorded, so the next launch checks and retries.
                if (FileHelper.CopyOldFilesToNewFiles(Path.Combine(BaseDirectory, UpdateFiles, appVersion), BaseDirectory))
                {
                    // 更新软件版本号
                    UpdateConfig.AppSettings.Settings["UpDate"].Value = updateDate;
                    UpdateConfig.AppSettings.Settings["SoftVersion"].Value = appVersion;
                    UpdateConfig.Save(ConfigurationSaveMode.Modified);
                    this.Message = "系统更新成功，正在启动收银系统......";
                    LoggerHelper.WriteLogger("YSv" + appVersion + "版本更新成功，启动收银系统。");
                }
                else
                {
                    // 文件占用
                    this.Message = "系统文件占用，本次更新失败，将在下次启动时重试......";
                    LoggerHelper.WriteLogger("系统文件占用，YSv" + appVersion + "版本更新失败，将在下次启动时重试。");
                }
            }
            // 启动应用程序
            this.StartApplication();
        }

        /// <summary> 清理过期更新文件，并启动收银程序 </summary>
        public void StartApplication()
        {
            // 尝试删除过期更新包文件
            try
            {
                this.Message = "正在清理过期更新文件......";
                if (Directory.Exists(Path.Combine(BaseDirectory, UpdateFiles)))
                {
                    string[] Directorys = Directory.GetDirectories(Path.Combine(BaseDirectory, UpdateFiles));
                    foreach (var directory in Directorys)
                    {
                        string subDirectory = directory.Substring(directory.LastIndexOf("\\") + 1);
                        if (Version.TryParse(subDirectory, out Version dicVerion) && dicVerion < new Version(FileVersionInfo.GetVersionInfo("TouchCashier.exe").FileVersion))
                        {
                            FileHelper.DeleteDir(directory, true);

                            // 文件清理，删除配置文件
                            if (File.Exists(Path.Combine(BaseDirectory, UpdateFiles, "UpdateList-" + subDirectory + ".xml")))
                            {
                                try { File.Delete(Path.Combine(BaseDirectory, UpdateFiles, "UpdateList-" + subDirectory + ".xml")); }
                                catch { /*文件占用*/ }
                            }
                        }
                    }
                }
            }
            catch
            {
                this.Message = "过期版本文件清理失败，下次启动时重试。";
            }

            this.Message = "正在启动收银系统......";
            // 检查数据库是否启动
            Process[] redis = Process.GetProcessesByName("dbsrv12");
            // The database server is launched only when no process with that name is running; a
            // start failure is ignored so the cashier programs still start.
            if (redis.Count() == 0)
            {
                try
                {
                    string strScPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbsrv12.exe");
                    string appName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"datebase", "hydb.db");
                    string para = " -os 10240k -m -c 8m -q -n " + System.Net.Dns.GetHostName();
                    Process.Start(strScPath, appName + para);
                }
                catch { /*可能杀毒软件拦截*/ }
            }

            // Programs start in configuration order, 50 ms apart, with progress stepping by an
            // equal share per program.
            string[] apps = UpdateConfig.AppSettings.Settings["StartApp"].Value.Split('|');
            for (int i = 0; i < apps.Length; i++)
            {
                this.ProgressValue = (double)((decimal)(i + 1) / apps.Length * 100);
                ProcessHelper.StartProc(apps[i]);
                Thread.Sleep(50);
            }

            // After this log entry the process exits with code 0, so no caller code after a
            // StartApplication call runs.
            LoggerHelper.WriteLogger("收银系统主程序启动完成。");

            // 关闭当前程序
            Environment.Exit(0);
        }
    }
}
