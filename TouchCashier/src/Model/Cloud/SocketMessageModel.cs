using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// sockect通知消息模型
    /// </summary>
    public class SocketMessageModel
    {
        /// <summary>
        /// 服务站编码
        /// </summary>
        public string ServerpartCode { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string ShopCode { get; set; }
        /// <summary>
        /// 机器编码
        /// </summary>
        public string MachineCode { get; set; }
        /// <summary>
        /// 连接值
        /// </summary>
        public string ConnectValue { get; set; }

        /// <summary>
        /// 推送数据
        /// </summary>
        public MessageData Data { get; set; }

        /// <summary>
        /// 推送数据主要属性
        /// </summary>
        public class MessageData
        {
            /// <summary>
            /// 推送消息标识
            /// </summary>
            public string SocketMsgGuid { get; set; }

            /// <summary>
            /// 表名
            /// </summary>
            public string TableName { get; set; }

            /// <summary>
            /// 传输内容
            /// </summary>
            public string SocketContent { get; set; }

            /// <summary>
            ///推送消息时间
            /// </summary>
            public System.DateTime OperateTime { get; set; }


        }
    }

}
