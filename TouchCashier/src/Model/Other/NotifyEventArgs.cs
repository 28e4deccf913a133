/*
 * Event payload carrying a log type, time and message; the upload and transfer flags start false
 * and SocketMsgGuid starts null until the sender sets them.
 */
using System;
using TouchCashier.WorkUtils.Other;

namespace TouchCashier.Model.Other
{
    [Serializable]
    public class NotifyEventArgs : EventArgs
    {
        public Enumeration.LoggerType NotifyLoggerType { get; set; }
        public DateTime NotifyLoggerTime { get; set; }
        public String NotifyLoggerMessage { get; set; }
        public bool NotifyUploadState { get; set; } = false;
        public String SocketMsgGuid { get; set; } = null;
        public Boolean IsTransSuccess { get; set; } = false;
    }
}
