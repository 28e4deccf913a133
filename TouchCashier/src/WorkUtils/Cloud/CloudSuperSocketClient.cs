/*
 * A WebSocket client receives cloud commands for this register. Start opens the socket and
 * launches a background loop that, every 55 seconds, reopens the connection when it is neither
 * open nor connecting and sends "state" while it is open. Each incoming message other than
 * "online" is parsed as SocketMessageModel. The client acknowledges it with feedbackMsg, or with
 * errorData when Data is missing. Then, for each TableDataType named in TableName,
 * SocketDataDownload does the work (end-account upload, zip upload or rebuild, or a CloudTransfer
 * download through DataDownload) and sends a Success or Fail reply. All steps of one message build
 * one log string, which is written once at the end.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using TouchCashier.Model.Cloud;
using TouchCashier.Model.Other;
using TouchCashier.WorkUtils.PublicStore;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.ZipFile;

namespace TouchCashier.WorkUtils.Cloud
{
    /// <summary>
    /// Each instance wraps one WebSocket bound to the URL passed to the constructor; the reconnect
    /// loop reuses that object, so the handlers attached here stay in effect.
    /// </summary>
    public class CloudSuperSocketClient
    {
        private WebSocket PosWebSocketClient { get; set; }
        private Thread ClientStateThread { get; set; }
        private Thread TracertThread { get; set; }
        /// <summary>
        /// Counts error events since the last successful open; only the first error of a streak is
        /// logged and traced, and Opened resets the count.
        /// </summary>
        private int TracertFailCount { get; set; }
        /// <summary>SocketClient运行状态 </summary>
        public bool ClientRuning { get; set; }
        /// <summary>连接状态 -1：未连接，0：连接中，1：已连接，2：关闭中，3：已关闭 </summary>
        public int SocketState { get => (int)PosWebSocketClient.State; }
        /// <summary>云端消息通知 </summary>
        public event Other.Notify NotifyEvent;
        /// <summary>构造函数 </summary>
        /// <param name="socketServerURL">连接地址 </param>
        public CloudSuperSocketClient(string socketServerURL)
        {
            PosWebSocketClient = new WebSocket(socketServerURL);
            PosWebSocketClient.Opened += new EventHandler(PosWebSocketClient_Opened);
            PosWebSocketClient.MessageReceived += new EventHandler<MessageReceivedEventArgs>(PosWebSocketClient_MessageReceived);
            PosWebSocketClient.Error += new EventHandler<ErrorEventArgs>(PosWebSocketClient_Error);
            PosWebSocketClient.Closed += new EventHandler(PosWebSocketClient_Closed);
        }
        /// <summary>启动服务 </summary>
        public bool Start()
        {
            bool Result = true;
            try
            {
                PosWebSocketClient.Open();
                // The flag is set only after Open returns; if Open throws, the flag stays false
                // and no check loop starts.
                ClientRuning = true;
                // A repeated Start while the loop is alive does not start a second loop.
                if (ClientStateThread == null || !ClientStateThread.IsAlive)
                {
                    ClientStateThread = new Thread(new ThreadStart(CheckConnection)) { IsBackground = true };
                    ClientStateThread.Start();
                }
            }
            catch (Exception ex)
            {
                NotifyEvent?.Invoke(this, new NotifyEventArgs() { NotifyLoggerType = LoggerType.公共通知, NotifyLoggerTime = DateTime.Now, NotifyLoggerMessage = "云指令接收服务启动失败。原因：" + ex.Message });
                Result = false;
            }
            return Result;
        }
        /// <summary>检查连接状态并保持心跳 </summary>
        private void CheckConnection()
        {
            // The do-while runs at least once; clearing ClientRuning stops the loop only after the
            // current 55-second sleep ends.
            do
            {
                try
                {
                    // Reconnects from any state other than Open or Connecting by calling Close and
                    // then Open on the same object. The one-second pause gives the connection a
                    // chance to open before the check below, so "state" can go out in the same
                    // pass.
                    if (PosWebSocketClient.State != WebSocketState.Open && PosWebSocketClient.State != WebSocketState.Connecting)
                    {
                        PosWebSocketClient.Close();
                        PosWebSocketClient.Open();
                        Thread.Sleep(1000);
                    }
                    if (PosWebSocketClient.State == WebSocketState.Open)
                    {
                        // Keep-alive text. The receive handler ignores incoming messages equal to
                        // "online" in any case.
                        PosWebSocketClient.Send("state");
                    }
                }
                catch (Exception ex)
                {
                    NotifyEvent?.Invoke(this, new NotifyEventArgs() { NotifyLoggerType = LoggerType.公共通知, NotifyLoggerTime = DateTime.Now, NotifyLoggerMessage = "云指令接收服务重连异常：" + ex.Message });
                }
                // 55000 ms is 55 seconds between checks.
                Thread.Sleep(55000);
            } while (ClientRuning);
        }
        /// <summary>建立连接 </summary>
        private void PosWebSocketClient_Opened(object sender, EventArgs e)
        {
            // Recovery is logged only if at least one error was counted since the last open.
            if (TracertFailCount > 0)
            {
                LoggerHelper.WriteLogger("通讯指令服务恢复正常。");
                TracertFailCount = 0;
            }
        }
        /// <summary>连接异常 </summary>
        private void PosWebSocketClient_Error(object sender, ErrorEventArgs e)
        {
            // When List_ControlLogTrans is null, the counter is not raised, so every later error
            // comes back to this check.
            if (LocalConfig.List_ControlLogTrans != null && TracertFailCount == 0)
            {
                // Logging and tracing are enabled only when the control entry with DataType_Value
                // 9006 exists and has Upload_State 1.
                ControlModel ControlInfo = LocalConfig.List_ControlLogTrans.Find(p => p.DataType_Value == 9006);
                if (ControlInfo != null && ControlInfo.Upload_State == 1)
                {
                    LoggerHelper.WriteLogger("通讯指令服务异常。原因：" + e.Exception.Message);
                    // Only one trace thread runs at a time; a new one starts only after the
                    // previous trace ends.
                    if (TracertThread == null || !TracertThread.IsAlive)
                    {
                        TracertThread = new Thread(new ThreadStart(() =>
                        {
                            new TouchCashier.WorkUtils.PublicStore.TracertHelper().TracertIPAddress(LocalConfig.ServerIp);
                        }))
                        { IsBackground = true };
                        TracertThread.Start();
                    }
                }
                // Raised even when the control entry is missing or disabled, so the remaining
                // errors of the streak stay silent.
                TracertFailCount++;
            }
        }
        /// <summary>关闭连接 </summary>
        private void PosWebSocketClient_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>接收云端消息 </summary>
        private void PosWebSocketClient_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Collects every step's text, and the finally block writes it in one call.
            string MessageLog = "";
            try
            {
                WebSocket WebServer = (WebSocket)sender;
                // The comparison ignores case, so any casing of "online" is skipped without a
                // reply or a log.
                if (e.Message.ToLower() != "online")
                {
                    Stopwatch Watch = new Stopwatch();
                    Watch.Start();
                    SocketMessageModel SocketMessageData = new SocketMessageModel()
                    {
                        ServerpartCode = LocalConfig.Code_ServerPart,
                        ShopCode = LocalConfig.Code_Shop,
                        MachineCode = LocalConfig.Code_Machine
                    };
                    //检查是否能正常获取数据
                    SocketMessageModel ServerMessageData = JsonConvert.DeserializeObject<SocketMessageModel>(e.Message);
                    // A message that parses but has no Data gets an errorData reply with TableName
                    // "-1". A parse exception goes to the catch, and no reply is sent.
                    if (ServerMessageData.Data != null)
                    {
                        //发送反馈信息
                        SocketMessageData.ConnectValue = "feedbackMsg";
                        // The acknowledgment echoes the GUID, table name and time before any work
                        // runs. The Success or Fail reply for each table follows later.
                        SocketMessageData.Data = new SocketMessageModel.MessageData()
                        {
                            SocketMsgGuid = ServerMessageData.Data.SocketMsgGuid,
                            TableName = ServerMessageData.Data.TableName,
                            OperateTime = ServerMessageData.Data.OperateTime
                        };
                        byte[] feedbackMessageByte = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(SocketMessageData));
                        WebServer.Send(feedbackMessageByte, 0, feedbackMessageByte.Length);
                        // An offlineMsg lists several commands in TableName separated by commas.
                        // For each entry, only the text before the first colon is parsed as a
                        // TableDataType, and entries that do not parse are skipped. For example,
                        // "IssuePromotionToMachine,UploadZipFile" runs two commands in that order,
                        // each with its own reply. All entries share the message's time, GUID and
                        // content.
                        if (ServerMessageData.ConnectValue == "offlineMsg")
                        {
                            string[] Arrays = ServerMessageData.Data.TableName.Split(',');
                            for (int i = 0; i < Arrays.Length; i++)
                            {
                                if (Enum.TryParse(Arrays[i].Split(':')[0], out TableDataType Data_Type))
                                {
                                    MessageLog += string.Format("正在处理云端离线指令。数据表：{0}；指令时间：{1}\r\n", Data_Type.GetEnumDesc(), ServerMessageData.Data.OperateTime);
                                    SocketDataDownload(WebServer, Data_Type, ServerMessageData.Data.OperateTime, ServerMessageData.Data.SocketMsgGuid, ServerMessageData.Data.SocketContent, ref MessageLog);
                                }
                            }
                        }
                        else
                        {
                            // A real-time message names one table; any text after the first colon
                            // is ignored.
                            if (Enum.TryParse(ServerMessageData.Data.TableName.Split(':')[0], out TableDataType Data_Type))
                            {
                                MessageLog += string.Format("正在处理云端实时指令。数据表：{0}；指令时间：{1}\r\n", Data_Type.GetEnumDesc(), ServerMessageData.Data.OperateTime);
                                SocketDataDownload(WebServer, Data_Type, ServerMessageData.Data.OperateTime, ServerMessageData.Data.SocketMsgGuid, ServerMessageData.Data.SocketContent, ref MessageLog);
                            }
                        }
                    }
                    else
                    {
                        //发送错误信息
                        SocketMessageData.ConnectValue = "errorData";
                        SocketMessageData.Data = new SocketMessageModel.MessageData()
                        {
                            TableName = "-1",
                            OperateTime = DateTime.Now
                        };
                        byte[] errorMessageByte = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(SocketMessageData));
                        WebServer.Send(errorMessageByte, 0, errorMessageByte.Length);
                    }
                    // Here TableName is the acknowledgment's value (the echoed name or "-1"), not
                    // the per-table result.
                    MessageLog += "指令类型：" + SocketMessageData.Data.TableName + "；接收结果：" + SocketMessageData.ConnectValue + "\r\n";
                    Watch.Stop();
                    // The time covers parsing, the acknowledgment and every command run for this
                    // message.
                    MessageLog += "///------------------------指令执行总耗时：" + Watch.Elapsed.TotalSeconds.ToString("F2") + "秒------------------------///\r\n";
                }
            }
            catch (Exception ex)
            {
                MessageLog += "云端指令接收处理失败。原因：" + ex.Message + "\r\n";
            }
            finally
            {
                //未收到消息或消息为＂online＂   
                if (!string.IsNullOrWhiteSpace(MessageLog))
                {
                    // Nothing is written for "online" messages, because they leave the log empty.
                    LoggerHelper.WriteLogger(MessageLog);
                }
            }
        }
        /// <summary>Socket数据下载 </summary>  
        /// <param name="webSocket">WebSocket </param>
        /// <param name="tableDataType">操作类型 </param>
        /// <param name="operateTime">通知时间 </param>
        /// <param name="socketMsgGuid">指令标识 </param>
        /// <param name="socketContent">通知内容 </param>
        /// <param name="messageLog">日志 </param>
        private void SocketDataDownload(WebSocket webSocket, TableDataType tableDataType, DateTime operateTime, string socketMsgGuid, string socketContent, ref string messageLog)
        {
            SocketMessageModel SocketMessageData = new SocketMessageModel()
            {
                ServerpartCode = LocalConfig.Code_ServerPart,
                ShopCode = LocalConfig.Code_Shop,
                MachineCode = LocalConfig.Code_Machine,
            };
            // Stays false when RebuildZipFile fails to create the zip, so the reply is Fail.
            bool transResult = false;
            switch (tableDataType)
            {
                case TableDataType.UploadEndaccount:
                    // For a command dated on any other day than today, the natural-day account for
                    // that date is processed through ReportQuery before the upload.
                    if (operateTime.Date != DateTime.Today)
                    {
                        messageLog += "通讯指令检查自然日数据：";
                        ReportQuery.NaturalDayAccount(operateTime.Date, ref messageLog);
                    }
                    // Sets Transfer_State to 0 on that day's type-1 end-account rows before
                    // EndAccountUploadByNew is called.
                    SyBaseHelper.ExecuteSqlTran("Update T_EndAccount_New Set Transfer_State = 0 " +
                        "Where Date(EndDate) = Date('" + operateTime.Date.ToString("yyyy/MM/dd") + "') And Endaccount_Type = 1");
                    transResult = CloudTransfer.EndAccountUploadByNew(ref messageLog);
                    break;
                case TableDataType.UploadZipFile:
                    transResult = ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref messageLog);
                    break;
                case TableDataType.RebuildZipFile:
                    // Covers the whole day of the command: from 00:00:00 of the operate date to
                    // one second before the next midnight, that is 23:59:59.
                    bool createState = ZipFileNaturalDayData.CreateDataZipFile(operateTime.Date, operateTime.Date.AddDays(1).AddSeconds(-1), ref messageLog, true);
                    if (createState)
                    {
                        transResult = ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref messageLog);
                    }
                    break;
                default:
                    // Records the latest command time for each type in the shared dictionary; the
                    // update delegate ignores the old value, so the newest message always wins.
                    // DataDownload removes the entry again for log upload, SQL and unsupported
                    // types.
                    LocalConfig.TableDataTypeList.AddOrUpdate(tableDataType, operateTime, (dataType, dateTime) => operateTime);
                    transResult = DataDownload(tableDataType, operateTime, socketContent, ref messageLog);
                    break;
            }
            SocketMessageData.ConnectValue = transResult ? "Success" : "Fail";
            SocketMessageData.Data = new SocketMessageModel.MessageData()
            {
                SocketMsgGuid = socketMsgGuid,
                TableName = ((int)tableDataType).ToString(),
                OperateTime = operateTime
            };
            byte[] socketMessageByte = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(SocketMessageData));
            webSocket.Send(socketMessageByte, 0, socketMessageByte.Length);
            messageLog += "反馈给云端的[" + tableDataType.GetEnumDesc() + "]指令执行结果：" + SocketMessageData.ConnectValue + "\r\n";
        }
        /// <summary> 云端数据下载 </summary>
        /// <param name="tableDataType">数据表类型 </param>
        /// <param name="lastTime">最后时间 </param>
        /// <param name="content">指令内容 </param>
        /// <param name="messageLog">日志信息 </param>
        /// <returns></returns>
        public bool DataDownload(TableDataType tableDataType, DateTime lastTime, string content, ref string messageLog)
        {
            Stopwatch Watch = new Stopwatch();
            try
            {
                messageLog += "触发【" + tableDataType.GetEnumDesc() + "】数据传输。";
                switch (tableDataType)
                {
                    case TableDataType.IssueShopInfoToMachine://门店资料
                        return CloudTransfer.IssueShopInfoToMachine(ref messageLog);
                    case TableDataType.IssueCommodityTypeToMachine://商品类型
                        return CloudTransfer.IssueCommodityTypeToMachine(lastTime, ref messageLog);
                    case TableDataType.IssueCommodityInfoToMachine://商品资料
                        return CloudTransfer.IssueCommodityInfoToMachine(lastTime, false, ref messageLog);
                    case TableDataType.IssueSellWorkerInfoToMachine://收银员信息
                        return CloudTransfer.IssueSellWorkerInfoToMachine(lastTime, ref messageLog);
                    case TableDataType.IssueAuditTaskInfoToMachine://审批信息
                        return CloudTransfer.IssueAuditTaskInfoToMachine(lastTime, ref messageLog);
                    case TableDataType.IssuePromotionToMachine://促销下载
                        return CloudTransfer.IssuePromotionToMachine(lastTime, ref messageLog);
                    case TableDataType.IssueMobileConfigToMachine://移动支付类型
                        return CloudTransfer.IssueMobileConfigToMachine(ref messageLog);
                    case TableDataType.IssueConfigurationToMachine://配置信息
                        return CloudTransfer.IssueConfigurationToMachine(ref messageLog);
                    case TableDataType.IssueOnlineBillToMachine://线上订单下载
                        return CloudTransfer.IssueOnlineBillToMachine(content, ref messageLog);
                    case TableDataType.UploadSystemLog://上传收银机系统日志
                        // The entry is removed from TableDataTypeList before the upload runs,
                        // whatever the result.
                        LocalConfig.TableDataTypeList.TryRemove(tableDataType, out DateTime tempTime);
                        return SystemLogZipFileUpload(lastTime, ref messageLog);
                    case TableDataType.ExecutionSQL://执行收银机SQL语句
                        LocalConfig.TableDataTypeList.TryRemove(tableDataType, out DateTime tempTime1);
                        // Blank content skips execution, reaches the break, and reports "no data
                        // update" with a result of true.
                        if (!string.IsNullOrWhiteSpace(content))
                        {
                            try
                            {
                                // The query result is serialized to JSON in the log. Success then
                                // depends only on uploading the system-log zip for the current
                                // time.
                                messageLog += "SQL语句【" + content + "】执行结果：" + JsonConvert.SerializeObject(SyBaseHelper.QueryOdbc(content)) + "\r\n";
                                return SystemLogZipFileUpload(DateTime.Now, ref messageLog);
                            }
                            catch (Exception ex)
                            {
                                messageLog += "SQL语句【" + content + "】执行失败。原因：" + ex.Message + "\r\n";
                                return false;
                            }
                        }
                        // Reached only for ExecutionSQL with blank content.
                        break;
                    default:
                        messageLog += "【" + tableDataType.GetEnumDesc() + "】数据暂不支持通过云端指令接口获取。\r\n";
                        LocalConfig.TableDataTypeList.TryRemove(tableDataType, out DateTime tempTime2);
                        return false;
                }
                // Reached only through a break, and only the blank-content ExecutionSQL case
                // breaks.
                messageLog += "直连云端接口传输【" + tableDataType.GetEnumDesc() + "】数据结束，本次操作无数据更新。\r\n";
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from a CloudTransfer call ends up here and turns into a false
                // result, which SocketDataDownload reports as Fail.
                messageLog += "直连云端接口传输【" + tableDataType.GetEnumDesc() + "】数据失败。错误信息：" + ex.Message + "\r\n";
                return false;
            }
            finally
            {
                if (Watch.IsRunning)
                {
                    Watch.Stop();
                    messageLog += "【" + tableDataType.GetEnumDesc() + "】数据传输结束，总耗时：" + Watch.Elapsed.TotalSeconds.ToString("F2") + "秒。\r\n";
                }
            }
        }
        /// <summary>收银系统日志压缩包上传 </summary>
        private bool SystemLogZipFileUpload(DateTime lastTime, ref string messageLog)
        {
            // The log lines show lastTime's date in yyyy年MM月dd日 form; the upload runs only when
            // the zip was created.
            if (ZipFileIntervalData.CreateLogZipFile(lastTime, ref messageLog))
            {
                messageLog += "【" + lastTime.ToString("yyyy年MM月dd日") + "收银系统日志文件】压缩文件生成成功。\r\n";
                return ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref messageLog);
            }
            else
            {
                messageLog += "【" + lastTime.ToString("yyyy年MM月dd日") + "收银系统日志文件】压缩文件生成失败。\r\n";
                return false;
            }
        }
    }
}
