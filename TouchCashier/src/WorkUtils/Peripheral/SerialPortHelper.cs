using System.IO.Ports;

namespace TouchCashier.WorkUtils.Peripheral
{
    /// <summary>
    /// 串口收到数据，bits 为本次读出的字节
    /// </summary>
    delegate void SerialPortDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e, byte[] bits);

    /// <summary>
    /// 串口通信类（电子秤：9600 波特，8 数据位，无校验，1 停止位）
    /// </summary>
    class SerialPortHelper
    {
        readonly SerialPort ComPort;

        /// <summary>
        /// 收到数据
        /// </summary>
        public event SerialPortDataReceivedEventHandler DataReceived;

        public SerialPortHelper(string comName)
        {
            ComPort = new SerialPort(comName, 9600, Parity.None, 8, StopBits.One);
            ComPort.DataReceived += (sender, e) =>
            {
                byte[] bits = new byte[ComPort.BytesToRead];
                int count = ComPort.Read(bits, 0, bits.Length);
                if (count < bits.Length) { System.Array.Resize(ref bits, count); }
                DataReceived?.Invoke(this, e, bits);
            };
        }

        /// <summary>
        /// 打开串口，失败时抛出异常
        /// </summary>
        public bool OpenPort()
        {
            if (!ComPort.IsOpen) { ComPort.Open(); }
            return ComPort.IsOpen;
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void ClosePort()
        {
            if (ComPort.IsOpen) { ComPort.Close(); }
        }
    }
}
