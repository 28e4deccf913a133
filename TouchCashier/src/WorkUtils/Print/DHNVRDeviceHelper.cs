/*
 * Sends a list of text lines to a device over TCP and returns whether it worked. It gives the
 * connection one second to open, writes each line with CRLF and a short pause, then sends a fixed
 * end-of-message byte sequence. Any exception yields false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TouchCashier.WorkUtils.Print
{
    /// <summary>
    /// 大华NVR相关工具类
    /// </summary>
    class DHNVRDeviceHelper
    {
        public static bool SendSocket(string ip, int port, int times, List<string> dataList)
        {
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    IPAddress ipAddress = IPAddress.Parse(ip);
                    IPEndPoint endpoint = new IPEndPoint(ipAddress, port);
                    var result = socket.BeginConnect(endpoint, null, socket);
                    // Waits at most 1000 ms for the connect; on timeout the socket is closed and
                    // nothing is sent.
                    var isConnected = result.AsyncWaitHandle.WaitOne(1000);
                    if (!isConnected)
                    {
                        socket.Close();
                        return false;
                    }
                    foreach (var data in dataList)
                    {
                        // Each line is encoded with the system default code page and ends with
                        // CRLF.
                        socket.Send(Encoding.Default.GetBytes(data + "\r\n"));
                        Thread.Sleep(25);
                    }
                    socket.Send(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA });//结束报文
                    socket.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
