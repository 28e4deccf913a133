using System;
using System.Net.NetworkInformation;
using System.Text;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 路由跟踪：TTL逐跳递增Ping目标地址，各跳结果写入日志
    /// </summary>
    public class TracertHelper
    {
        public void TracertIPAddress(string ipAddress)
        {
            StringBuilder log = new StringBuilder("路由跟踪[" + ipAddress + "]：\r\n");
            try
            {
                using (Ping ping = new Ping())
                {
                    for (int ttl = 1; ttl <= 30; ttl++)
                    {
                        PingReply reply = ping.Send(ipAddress, 3000, new byte[32], new PingOptions(ttl, true));
                        log.AppendFormat("{0}\t{1}\t{2}\r\n", ttl, reply.Address?.ToString() ?? "*",
                            reply.Status == IPStatus.Success ? reply.RoundtripTime + "ms" : reply.Status.ToString());
                        if (reply.Status != IPStatus.TtlExpired && reply.Status != IPStatus.TimedOut) break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Append("路由跟踪失败。原因：" + ex.Message);
            }
            LoggerHelper.WriteLogger(log.ToString());
        }
    }
}
