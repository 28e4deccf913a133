/*
 * Wraps a native ReadRfid.dll RFID reader through P/Invoke. The constructor calls InitRFIDConn and
 * sets IsRFIDConn to true when it returns 0. ReadRFTag and WriteRFTag pass straight through to the
 * native read and write calls and return their strings unchanged, and Dispose calls the native
 * release. The imported functions are static and take no handle, so an instance holds no native
 * handle of its own; only the IsRFIDConn flag is kept per object.
 */
using System.Runtime.InteropServices;

namespace TouchCashier.WorkUtils.Peripheral
{
    /// <summary>
    /// RFID芯片读取器
    /// </summary>
    public class RFIDPlateHelper : System.IDisposable
    {
        #region RFID读取器库函数之一：连接读取器
        //设备类型参数说明
        //优盛达标签：10  为113，设备端口号参数填128或248均可，设置连接方式：相对固定485接口即211/212，廊桥是213/214
        //东方标签：21    波特率：相对固定485接口为565200，廊桥LANCOM0
        //设备连接参数1 IP 端口 COM端口 波特率"565200"或者"19200"
        //设备连接参数2 相对固定485接口为空 廊桥为 113 
        [DllImport("ReadRfid.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int InitRFIDConn(int optype, string ip, string port, string com, string rate, string opframe);
        #endregion

        #region RFID读取器库函数之二：初始化RFID卡片标签属性信息
        //芯片类型8字节UID设为0(目前该版本不支持4字节UID，无需设置)，有密码区类型设置为1，函数参数说明
        //xy-rfid标签扇区号为0~31，扇区区块号6~8和预留区块号27~29，数据区块长度为5，因xy-rfid标签密码区为0区密码，因此密码区块号为0，密码验证长度为0，访问数据需要密码验证
        [DllImport("ReadRfid.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int InitRFIDTagConfig(int secno, int blkno, int BlkLen, int verifylen, int verifybklno, bool ifencrypt);
        #endregion

        #region RFID读取器库函数之三：尝试读取RFID卡片编号
        /// <summary>
        /// The native ANSI string result is marshalled into a managed string; no status code comes
        /// back with it.
        /// </summary>
        [DllImport("ReadRfid.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern string TryReadRFTag();
        #endregion

        #region RFID读取器库函数之四：尝试写入RFID卡片编号
        /// <summary>
        /// The tag text is passed as an ANSI string, and the native reply comes back as a string.
        /// </summary>
        [DllImport("ReadRfid.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern string TryWriteRFTag(string Dishstr);
        #endregion

        #region RFID读取器库函数之五：释放资源
        [DllImport("ReadRfid.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int Dis_pose();
        #endregion

        /// <summary>
        /// 是否连接到RFIDPlate设备
        /// </summary>
        public bool IsRFIDConn { get; set; }

        /// <summary>
        /// RFID芯片读取器
        /// </summary>
        /// <param name="opType">设备类型</param>
        /// <param name="ip">IP</param>
        /// <param name="port">端口</param>
        /// <param name="com">COM端口</param>
        /// <param name="rate">波特率</param>
        /// <param name="opFrame">设备参数</param>
        public RFIDPlateHelper(int opType, string ip, string port, string com, string rate, string opFrame)
        {
            //设备连接
            this.IsRFIDConn = InitRFIDConn(opType, ip, port, com, rate, opFrame) == 0;
        }

        /// <summary>
        /// 尝试读取RFID卡片编号
        /// </summary>
        /// <returns></returns>
        public string ReadRFTag()
        {
            // No check of IsRFIDConn happens first; the call goes straight to the library.
            return TryReadRFTag();
        }

        /// <summary>
        /// 尝试写入RFID卡片编号
        /// </summary>
        /// <param name="DishString"></param>
        /// <returns></returns>
        public string WriteRFTag(string DishString)
        {
            // The reply string is returned unchanged, and callers must read success or failure
            // from its content.
            return TryWriteRFTag(DishString);
        }

        #region 释放
        /// <summary>
        /// RFID卡读取器释放
        /// </summary>
        public void Dispose()
        {
            // A zero return here leaves IsRFIDConn false and a nonzero one sets it true, the
            // opposite sense of the constructor's check.
            this.IsRFIDConn = Dis_pose() != 0;
        }
        #endregion
    }
}
