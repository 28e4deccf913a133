/*
 * Static Windows host utilities for the cashier: native imports for WinExec and the cursor
 * position, MAC and IPv4 lookups, WMI enabling and disabling of network adapters, running a
 * cmd.exe command and capturing its output, drive capacity queries, and writing the computer name
 * into the registry. The methods share no state and can be called in any order. Most wrap their
 * work in a catch-all that turns failure into an empty string, false or a fallback value. NetWork
 * and the two drive queries let exceptions reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TouchCashier.WorkUtils.Peripheral
{
    class PCDeviceHelper
    {
        /// <summary>
        /// Declared with ANSI, as WinExec takes an ANSI string.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "WinExec")]
        public static extern int WinExec(string exeName, int operType);

        /// <summary>
        /// point结构
        /// </summary>
        public struct Point
        {
            /// <summary>
            /// X comes before Y so the struct's sequential layout matches the two integers
            /// GetCursorPos writes through its out parameter.
            /// </summary>
            public int X;
            public int Y;

            public Point(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }
        }

        //获得坐标
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out Point pt);

        //移动鼠标
        [DllImport("User32", EntryPoint = "SetCursorPos")]
        public static extern void SetCursorPos(int x, int y);

        /// <summary>
        /// 获取mac地址
        /// </summary>
        /// <returns></returns>
        public static String GetMacAddress()
        {
            // Base key in which each adapter's Id names a subkey; the Connection subkey below it
            // holds the PnpInstanceID read further down.
            String strKeyPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\";

            String strMac = String.Empty;
            try
            {
                // Network interface type is ethernet  
                NetworkInterface[] theNics = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface NetWork in theNics)
                {
                    // Only Ethernet adapters with a non-empty hardware address go on to the
                    // registry check.
                    if (NetWork.NetworkInterfaceType != NetworkInterfaceType.Ethernet
                        || NetWork.GetPhysicalAddress().ToString().Length == 0)
                        continue;

                    string Key_Path = strKeyPath + NetWork.Id + @"\Connection";

                    // The key is opened read-only, and an adapter without this key is skipped
                    // rather than failing the lookup.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(Key_Path, false);

                    if (null != key)
                    {

                        String strPnpInstanceID = key.GetValue("PnpInstanceID",
                            "").ToString();
                        int mediaSubType = Convert.ToInt32(key.GetValue("MediaSubType", 0));
                        // The Length check runs first, so IDs of three characters or fewer never
                        // reach Substring; only IDs starting with "PCI" qualify. A non-numeric
                        // MediaSubType makes Convert throw, and the catch turns that into an empty
                        // result.
                        bool isTrue = strPnpInstanceID.Length > 3 && strPnpInstanceID.Substring(0, 3) == "PCI";

                        if (isTrue)
                        {
                            strMac = NetWork.GetPhysicalAddress().ToString();

                            // Inserts a colon after every two hex digits: "AABBCCDDEEFF" gains one
                            // at index 2, then at 5, 8, 11 and 14, giving "AA:BB:CC:DD:EE:FF". The
                            // indexes assume a 12-digit address.
                            for (int i = 1; i < 6; i++)
                            {
                                strMac = strMac.Insert(3 * i - 1, ":");
                            }
                            // The first qualifying adapter wins; if none qualifies, the result
                            // stays empty.
                            break;
                        }
                    }
                }
            }
            catch
            {
                // Any exception while scanning adapters or reading the registry gives an empty
                // string.
                strMac = String.Empty;
            }

            return strMac;
        }

        /// <summary>
        /// 获取地址IP（实例化对象）
        /// </summary>
        /// <returns></returns>
        public static string GetAddressIP()
        {
            try
            {
                // Returns the first IPv4 entry in the host's DNS address list and skips IPv6
                // entries. If there is no IPv4 entry or the lookup throws, the loopback address is
                // returned.
                IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                for (int i = 0; i < addressList.Length; i++)
                {
                    if (addressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        return addressList[i].ToString();
                    }
                }
            }
            catch { }
            return "127.0.0.1";
        }

        /// <summary>
        /// 开启网络
        /// </summary>
        public static void OpenNetWork()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * From Win32_NetworkAdapter");
                ManagementObjectCollection queryCollection = searcher.Get();
                // Every adapter WMI reports is enabled. EnableNetWork swallows its own failures,
                // so one adapter that refuses does not stop the rest.
                foreach (ManagementObject mo in queryCollection)
                {
                    EnableNetWork(mo);
                }
            }
            catch { }
        }

        /// <summary>
        /// 根据名称获取网卡
        /// </summary>
        /// <returns></returns>
        public static ManagementObject NetWork(string networkname)
        {
            string str = "SELECT * From Win32_NetworkAdapter";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(str);
            ManagementObjectCollection queryCollection = searcher.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                // Exact, case-sensitive match on the adapter Name. The first match is returned,
                // and null when nothing matches. There is no try here, so WMI errors reach the
                // caller.
                if (mo["Name"].ToString() == networkname)
                    return mo;
            }

            return null;
        }

        /// <summary>
        /// 禁用网络(禁用成功返回True，反则返回False)
        /// </summary>
        /// <param name="network"></param>
        /// <returns></returns>
        public static bool DisableNetWork(ManagementObject network)
        {
            try
            {
                object result = network.InvokeMethod("Disable", null);
                // The WMI method's return value is converted to an unsigned status. Only 0 counts
                // as success; any other code or an exception gives false.
                return Convert.ToUInt32(result) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 启用网络
        /// </summary>
        /// <returns></returns>
        public static bool EnableNetWork(ManagementObject network)
        {
            try
            {
                object result = network.InvokeMethod("Enable", null);
                return Convert.ToUInt32(result) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 执行cmd命令
        /// </summary>
        /// <param name="command"></param>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string Execute(string command, int seconds = 2000)
        {
            string output = "";

            // A null or empty command returns "" without starting a process.
            if (command != null && !command.Equals(""))
            {
                Process process = new Process();

                ProcessStartInfo startInfo = new ProcessStartInfo();

                startInfo.FileName = "cmd.exe";

                // The separator after /C is an ordinary space.
                startInfo.Arguments = "/C " + command;
                //不显示推出提示信息
                startInfo.UseShellExecute = false;

                startInfo.RedirectStandardInput = false;

                // Output must be redirected to be read back, which also requires UseShellExecute
                // to be false as set above.
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;

                process.StartInfo = startInfo;

                try
                {

                    if (process.Start())
                    {

                        // The value goes to WaitForExit as milliseconds, so the default 2000 waits
                        // up to two seconds and 0 waits without limit.
                        if (seconds == 0)
                        {
                            process.WaitForExit();

                        }
                        else
                        {
                            process.WaitForExit(seconds);
                        }

                        // ReadToEnd returns only once the child closes its output stream, which
                        // can be later than the timed wait.
                        output = process.StandardOutput.ReadToEnd();
                    }
                }
                catch
                {
                }
                finally
                {
                    // Close runs on every path. After an exception, output is still "" because it
                    // is assigned only after a successful read.
                    if (process != null)
                        process.Close();
                }
            }
            return output;
        }

        /// <summary>
        /// 获取硬盘总容量
        ///参数：str_HardDiskName存放系统的Cache(即硬盘)的逻辑序
        /// 号，从“0”开始。因为是C盘所以为“ C ”。
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns>返回为 ：long，单位：byte，因为通过DriveInfo取道的是总字节数</returns>
        public static long GetHardDiskSpace(string str_HardDiskName)
        {
            str_HardDiskName = str_HardDiskName + ":\\";//microsoft中 硬盘代表字母后边要有 ：\  例如C:\

            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)//foreach循环硬盘
            {
                // Exact string equality, so the letter's case must match DriveInfo.Name, and a
                // letter with no drive returns 0. There is no try here, so a matched drive that is
                // not ready throws to the caller.
                if (drive.Name == str_HardDiskName)//如果取到的硬盘代表字母和指定盘符相同则取得改盘符的大小
                {
                    return drive.TotalSize;//返回标示硬盘大小的数字 通过DriveInfo取道的是总字节数，以b为单位
                }
            }
            return 0;//如果没有取到硬盘则返回零
        }

        /// <summary>
        /// 获取磁盘剩余空间
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns></returns>
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            str_HardDiskName = str_HardDiskName + ":\\";//microsoft中 硬盘代表字母后边要有 ：\  例如C:\

            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)//foreach循环硬盘
            {
                if (drive.Name == str_HardDiskName)//如果取到的硬盘代表字母和指定盘符相同则取得改盘符的大小
                {
                    // TotalFreeSpace counts all free bytes on the volume, without the per-user
                    // quota that AvailableFreeSpace applies.
                    return drive.TotalFreeSpace;//返回标示硬盘剩余空间的数字，以b为单位
                }
            }
            return 0;//如果没有取到硬盘则返回零
        }

        /// <summary>
        /// 设置本机系统名称 
        /// </summary>
        /// <param name="computerName">新系统设置名称</param>
        public static bool SetComputerName(string computerName)
        {
            try
            {
                RegistryKey myKey = null;
                // Writes the name to both the ControlSet001 and CurrentControlSet copies, under
                // the ComputerName key and as the Tcpip NV Hostname. A missing key (null from
                // OpenSubKey) or a denied write throws and returns false, but values written
                // before the failure stay written.
                myKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Control\ComputerName\ComputerName", true);
                myKey.SetValue("ComputerName", computerName);
                myKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Services\Tcpip\Parameters", true);
                myKey.SetValue("NV Hostname", computerName);
                myKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName", true);
                myKey.SetValue("ComputerName", computerName);
                myKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters", true);
                myKey.SetValue("NV Hostname", computerName);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
