using System;
using Newtonsoft.Json;
using TouchCashier.Model.Cloud;
using TouchCashier.Model.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 云端日志：写入本地日志，需上传的日志经云平台接口上报
    /// </summary>
    public static class CloudLogger
    {
        /// <summary>
        /// 日志通知处理（可直接调用，也可订阅Notify事件）；NotifyUploadState为true时上传云端，结果写入IsTransSuccess
        /// </summary>
        public static void SocketLoggerNotifyEvent(object sender, NotifyEventArgs e)
        {
            if (e.NotifyUploadState && !string.IsNullOrWhiteSpace(LocalConfig.Cloud_ApiServerUri))
            {
                try
                {
                    string loggerJson = JsonConvert.SerializeObject(new SocketMessageModel
                    {
                        ServerpartCode = LocalConfig.Code_ServerPart,
                        ShopCode = LocalConfig.Code_Shop,
                        MachineCode = LocalConfig.Code_Machine,
                        ConnectValue = "loggerMsg",
                        Data = new SocketMessageModel.MessageData
                        {
                            SocketMsgGuid = e.SocketMsgGuid,
                            TableName = ((int)e.NotifyLoggerType).ToString(),
                            SocketContent = e.NotifyLoggerMessage,
                            OperateTime = e.NotifyLoggerTime
                        }
                    });
                    string response = HttpHelper.HttpPost(loggerJson, LocalConfig.Cloud_ApiServerUri + "/WebSocket/RecordSocketLogger", "application/json", 5);
                    e.IsTransSuccess = JsonConvert.DeserializeObject<ResultDataModel<string>>(response)?.Result_Code == 100;
                }
                catch
                {
                    e.IsTransSuccess = false;
                }
            }
            LoggerHelper.WriteLogger("【" + e.NotifyLoggerType + "】" + e.NotifyLoggerMessage +
                (e.NotifyUploadState ? (e.IsTransSuccess ? "（已上传云端）" : "（上传云端失败）") : ""));
        }

        /// <summary>
        /// 记录日志并上传云端
        /// </summary>
        public static void CloudLoggerSocket(LoggerType loggerType, string message)
        {
            SocketLoggerNotifyEvent(null, new NotifyEventArgs
            {
                NotifyLoggerType = loggerType,
                NotifyLoggerTime = DateTime.Now,
                NotifyLoggerMessage = message,
                NotifyUploadState = true
            });
        }
    }
}
