/*
 * Sends raw printer control bytes to the printer on LPT1 and builds text lines for its tickets.
 * PrintList, LptOpenBox and PrintQRCode each open the port with CreateFile, write their bytes and
 * close it, so calls never share an open handle. The other public methods only return strings:
 * escape sequences for font size and spacing, and ticket lines padded to a fixed width that
 * callers can put in the list passed to PrintList. Width is measured by StringLength, where any
 * character outside \x00-\xff counts as two columns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Net.Sockets;
using System.Data;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Text.RegularExpressions;
using TouchCashier.WorkUtils.PublicStore;
using System.Windows;

namespace TouchCashier.WorkUtils.Print
{
    class PrintDeviceHelper
    {
        /// <summary>
        /// Only ever passed zeroed to WriteFile in PrintQRCode; its fields are never set.
        /// </summary>
        private struct OVERLAPPED
        {
            int Internal;
            int InternalHigh;
            int Offset;
            int OffSetHigh;
            int hEvent;
        }

        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        const int OPEN_EXISTING = 3;
        /// <summary>
        /// Device name opened by every writer in this class, so all output goes to this one port.
        /// </summary>
        private static string prnPort = "LPT1";     //打印机端口 

        #region  WIN32函数声明 
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        [DllImport("kernel32.dll ")]
        static extern bool WriteFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, ref OVERLAPPED lpOverlapped);

        [DllImport("kernel32.dll ")]
        static extern bool DefineDosDevice(int dwFlags, string lpDeviceName, string lpTargetPath);

        [DllImport("kernel32.dll ")]
        static extern bool CloseHandle(int hObject);   //DLL函数声明 

        [DllImport("kernel32.dll ")]
        static extern bool ReadFile(int hFile, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, int lpOverlapped);
        #endregion

        /// <summary>
        /// 打印方法
        /// </summary>
        /// <param name="PrintList">打印小票集</param>
        /// <param name="PrintCount">打印份数</param>
        /// <param name="PaperLine">偏移行数（走纸的行）</param>
        /// <param name="IsOpenBox">是否开钱箱</param>
        /// <returns></returns>
        public static bool PrintList(List<string> PrintList, int PrintCount = 1, int PaperLine = 6, bool IsOpenBox = true)
        {
            // An empty list returns false before the port is opened. This check sits outside the
            // try, so a null list throws to the caller.
            if (PrintList.Count == 0)
                return false;

            try
            {
                //句柄
                IntPtr ptr = CreateFile(prnPort, (int)GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);

                using (SafeFileHandle fileHandle = new SafeFileHandle(ptr, true))
                {
                    // CreateFile returns -1 when the port cannot be opened. The check comes after
                    // the using starts, so the wrapper is disposed either way.
                    if (ptr.ToInt32() == -1)
                    {
                        return false;
                    }

                    FileStream fileStream = new FileStream(fileHandle, FileAccess.ReadWrite);

                    //开启钱箱
                    if (IsOpenBox)
                    {
                        // The drawer bytes are written before, and independently of, the ticket,
                        // so the drawer opens even when LocalConfig.IsPrintTicket turns ticket
                        // printing off.
                        char[] buf = new char[] { (char)27, (char)112, (char)0, (char)32, (char)160 };

                        byte[] sdata = System.Text.Encoding.Default.GetBytes(buf);
                        fileStream.Write(sdata, 0, sdata.Length);
                    }
                    //打印小票
                    if (LocalConfig.IsPrintTicket)
                    {
                        string str_Print = String.Format("{0}{1}{2}{3}{4}", (char)27, (char)64, (char)27, (char)33, (char)0);

                        // The whole job is built into one string and written once. Two copies of
                        // ["A","B"] with PaperLine 6 give the prefix, "A\n", "B\n", the prefix
                        // again, six newlines, then "A\n", "B\n", the prefix and six newlines once
                        // more.
                        for (int j = 0; j < PrintCount; j++)  //根据打印份数循环打印
                        {
                            foreach (string str in PrintList)
                            {
                                str_Print = str_Print + str + "\n";
                            }

                            str_Print += String.Format("{0}{1}{2}{3}{4}", (char)27, (char)64, (char)27, (char)33, (char)0);

                            for (int i = 0; i < PaperLine; i++)    //走纸行数
                            {
                                str_Print += "\n";
                            }
                        }

                        LoggerHelper.WriteLogger("str_Print:" + str_Print);
                        //转成二进制写入
                        byte[] sdata = System.Text.Encoding.Default.GetBytes(str_Print);
                        fileStream.Write(sdata, 0, sdata.Length);
                    }

                    // True means only that the bytes were written without an exception, not that a
                    // ticket came out.
                    fileStream.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the same five drawer bytes as PrintList, with no ticket, using the same
        /// open-write-close pattern and returning false on any exception.
        /// </summary>
        public static bool LptOpenBox()
        {
            try
            {
                IntPtr ptr = CreateFile(prnPort, (int)GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);

                using (SafeFileHandle fileHandle = new SafeFileHandle(ptr, true))
                {
                    if (ptr.ToInt32() == -1)
                    {
                        return false;
                    }

                    FileStream fileStream = new FileStream(fileHandle, FileAccess.ReadWrite);
                    //开启钱箱
                    char[] buf = new char[] { (char)27, (char)112, (char)0, (char)32, (char)160 };

                    byte[] sdata = System.Text.Encoding.Default.GetBytes(buf);
                    fileStream.Write(sdata, 0, sdata.Length);

                    fileStream.Close();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 打印二维码
        /// </summary>
        /// <param name="bmpQRcode"></param>
        /// <returns></returns>
        public static bool PrintQRCode(Bitmap bmpQRcode)
        {
            // Unlike the other writers, this method has no try, so exceptions from the bitmap or
            // handle reach the caller.
            IntPtr ptr = CreateFile(prnPort, (int)GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);

            using (SafeFileHandle fileHandle = new SafeFileHandle(ptr, true))
            {
                if (ptr.ToInt32() == -1)
                {
                    return false;
                }


                OVERLAPPED ovlCommon = new OVERLAPPED();
                int bytesWritten = 0;

                // ESC, the character '3' and a zero byte set the line spacing to zero, so the
                // 24-dot bands below print without gaps between them.
                string str_Print = ((char)27).ToString() + "3" + ((char)0).ToString();
                // Reused afterwards as the column buffer. Its three bytes hold the 24 vertical
                // dots of one column, so it is zeroed after every send.
                byte[] bufSend = new byte[str_Print.Length];
                for (int i = 0; i < str_Print.Length; i++)
                {
                    bufSend[i] = (byte)str_Print[i];
                }
                WriteFile(ptr.ToInt32(), bufSend, bufSend.Length, ref bytesWritten, ref ovlCommon);

                bufSend[0] = 0;
                bufSend[1] = 0;
                bufSend[2] = 0;

                // Band header: bytes 27, 42, 33 followed by the width as a low and a high byte. A
                // 300-pixel width gives 300 % 256 = 44 and 300 / 256 = 1.
                byte[] buf = { 27, 42, 0, 0, 0 };
                buf[2] = 33;
                buf[3] = (byte)(bmpQRcode.Width % 256);
                buf[4] = (byte)(bmpQRcode.Width / 256);
                // Runs Height / 24 + 1 bands. Height 100 gives 5 bands covering rows 0 to 119, and
                // the check below leaves rows past 99 blank; Height 96 also gives 5, with the last
                // one entirely blank.
                for (int i = 0; i <= bmpQRcode.Height / 24; i++)
                {
                    WriteFile(ptr.ToInt32(), buf, buf.Length, ref bytesWritten, ref ovlCommon);

                    for (int k = 0; k < bmpQRcode.Width; k++) //宽度
                    {
                        for (int j = 0; j < 24; j++)    //高度
                        {
                            if (i * 24 + j < bmpQRcode.Height)
                            {
                                Color pixelColor = bmpQRcode.GetPixel(k, i * 24 + j);

                                // A pixel prints when its red channel is 0. Row j of the band sets
                                // bit 128 >> (j % 8) in byte j / 8, so j = 10 adds 32 to byte 1.
                                if (pixelColor.R == 0)
                                {
                                    bufSend[j / 8] += (byte)(128 >> (j % 8));
                                }
                            }
                        }

                        WriteFile(ptr.ToInt32(), bufSend, bufSend.Length, ref bytesWritten, ref ovlCommon);

                        bufSend[0] = 0;
                        bufSend[1] = 0;
                        bufSend[2] = 0;
                    }
                    // A line feed after each band moves the paper on to the next band.
                    byte[] buf1 = { 10 };
                    WriteFile(ptr.ToInt32(), buf1, buf1.Length, ref bytesWritten, ref ovlCommon);
                }

                // ESC '2' restores the default line spacing changed by ESC '3' above, followed by
                // four line feeds.
                byte[] buf2 = { 27, 50, 10, 10, 10, 10 };
                WriteFile(ptr.ToInt32(), buf2, buf2.Length, ref bytesWritten, ref ovlCommon);
                // The handle is closed here through the SafeFileHandle, so disposal does not close it again.
                fileHandle.Close();

                return true;
            }
        }

        /// <summary>
        /// 设置打印机的打印字体 大小
        /// </summary>
        /// <param name="multiple"></param>
        /// <returns></returns>
        public static string SetPrintFontSize(int multiple, bool bold = false)
        {
            if (multiple < 0)
            {
                multiple = 0;
            }

            // Each step of the clamped multiple adds 16, so 1 gives bytes 27, 33, 16 and 2 gives
            // 27, 33, 32. The bold flag then appends 27, 69 followed by 15 or 0.
            int size = multiple * 16;

            string cmd = string.Format("{0}{1}{2}", (char)27, (char)33, (char)size);

            if (bold)
            {
                cmd += string.Format("{0}{1}{2}", (char)27, (char)69, (char)15);
            }
            else
            {
                cmd += string.Format("{0}{1}{2}", (char)27, (char)69, (char)0);
            }

            return cmd;
        }

        /// <summary>
        /// 设置打印机字体 字符间距
        /// </summary>
        /// <param name="multiple"></param>
        /// <returns></returns>
        public static string SetPrintCharacter(int multiple)
        {
            if (multiple < 0)
            {
                multiple = 0;
            }

            // Negative values are clamped to 0; otherwise the value is sent unchanged as the third
            // character.
            return string.Format("{0}{1}{2}", (char)27, (char)45, (char)multiple);
        }

        /// <summary>
        /// 创建打印小票行，同一行左右两侧为分别为左右内容，符号补充至指定长度
        /// </summary>
        /// <param name="leftString"></param>
        /// <param name="rightString"></param>
        /// <param name="lineLength"></param>
        /// <returns></returns>
        public static string CreateSideLine(string leftString, string rightString, char paddingChar = ' ', int lineLength = 32)
        {
            try
            {
                // Fills the gap between the two sides: "Total" and "12.50" on a 32-column line
                // leave 22 padding characters before "12.50". When the sides already exceed the
                // width, PadLeft gets a width below the text's length and adds nothing. A negative
                // width throws, and the catch returns the same joined text.
                int stringCount = lineLength - StringLength(leftString) - StringLength(rightString);

                return leftString + rightString.PadLeft(stringCount + rightString.Length, paddingChar);
            }
            catch
            {
                return leftString + rightString;
            }
        }

        /// <summary>
        /// 创建打印小票行，同一行中间部分为同一内容，符号补充至指定长度
        /// </summary>
        /// <param name="centerString"></param>
        /// <param name="lineLength"></param>
        /// <returns></returns>
        public static string CreateCenterLine(string centerString, char paddingChar = ' ', int lineLength = 32)
        {
            try
            {
                //左右都根据长度来均分字母数量
                int stringCount = (lineLength - StringLength(centerString)) / 2;

                return centerString.PadLeft(stringCount + centerString.Length, paddingChar);
            }
            catch
            {
                return centerString;
            }
        }

        /// <summary>
        /// 创建打印小票行，同一行左侧为指定内容，符号补充至指定长度
        /// </summary>
        /// <param name="leftString"></param>
        /// <param name="lineLength"></param>
        /// <returns></returns>
        public static string CreateLeftLine(string leftString, char paddingChar = ' ', int lineLength = 32)
        {
            try
            {
                int stringCount = lineLength - StringLength(leftString);

                // Pads on the right to lineLength display columns; text at or over the width comes
                // back unchanged.
                return leftString.PadRight(stringCount + leftString.Length, paddingChar);
            }
            catch
            {
                return leftString;
            }
        }

        /// <summary>
        /// 创建打印小票行，同一行右侧为指定内容，符号补充至指定长度
        /// </summary>
        /// <param name="rightString"></param>
        /// <param name="lineLength"></param>
        /// <returns></returns>
        public static string CreateRightLine(string rightString, char paddingChar = ' ', int lineLength = 32)
        {
            try
            {
                int stringCount = lineLength - StringLength(rightString);

                // Right-aligns by padding on the left, with the same overflow behaviour as
                // CreateLeftLine.
                return rightString.PadLeft(stringCount + rightString.Length, paddingChar);
            }
            catch
            {
                return rightString;
            }
        }

        /// <summary>
        /// 对中英文混合字符串进行长度计算
        /// 单个中文占用2个字符 
        /// </summary>
        /// <param name="calculateString"></param>
        /// <returns></returns>
        static int StringLength(string calculateString)
        {
            if (string.IsNullOrEmpty(calculateString))
            {
                return 0;
            }

            // Each character outside \x00-\xff is replaced by two letters and so counts as two
            // columns: "合计12" measures 2 + 2 + 1 + 1 = 6.
            return Regex.Replace(calculateString, @"[^\x00-\xff]", "aa").Length;
        }
    } 
}
