/*
 * Lets the user pick the serial port of an electronic scale, test it and save it. Loading lists
 * the machine's ports and preselects the stored one. Test opens the chosen port through a
 * SerialPortHelper kept in ScaleSerialPort, decodes incoming data into kilograms and shows the
 * result. Save stores the port name in LocalConfig. Escape, Save and Close each close any port a
 * test opened.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using TouchCashier.WorkUtils;

using TouchCashier.WorkUtils.Peripheral;
using System.Windows.Threading;
using System.Threading;
namespace TouchCashier.ChildWindow.Parameter
{
    /// <summary>
    /// ScaleDeviceConfig.xaml 的交互逻辑
    /// </summary>
    public partial class ScaleDeviceConfig : Window
    {
        public ScaleDeviceConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 串口通信类
        /// </summary>
        SerialPortHelper ScaleSerialPort { get; set; }

        #region 事件处理
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<Object> coms = new List<Object>();
            try
            {
                // Ports are sorted by their first run of digits, so COM10 follows COM2 rather than
                // COM1. A name with no digits makes int.Parse throw, which falls into the catch
                // and the fixed list below.
                foreach (String str in SerialPort.GetPortNames().OrderBy(p => int.Parse(Regex.Match(p, @"\d+").Value)).ToArray())
                {
                    coms.Add(new { Name = str, Value = str });
                }
            }
            catch
            {
                coms.Clear();
            }
            // When no ports were found or sorting failed, COM1 to COM7 are offered so that a port
            // can still be chosen.
            if (coms.Count == 0)
            {
                coms.Add(new { Name = "COM1", Value = "COM1" });
                coms.Add(new { Name = "COM2", Value = "COM2" });
                coms.Add(new { Name = "COM3", Value = "COM3" });
                coms.Add(new { Name = "COM4", Value = "COM4" });
                coms.Add(new { Name = "COM5", Value = "COM5" });
                coms.Add(new { Name = "COM6", Value = "COM6" });
                coms.Add(new { Name = "COM7", Value = "COM7" });
            }
            this.cbScaleCom.ItemsSource = coms;
            this.cbScaleCom.DisplayMemberPath = "Name";
            this.cbScaleCom.SelectedValuePath = "Value";
            // If the stored port is not in the list, nothing is selected, and Test and Save then
            // do nothing.
            this.cbScaleCom.SelectedValue = LocalConfig.Com_Scale;
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (ScaleSerialPort != null)
                    ScaleSerialPort.ClosePort();
                this.DialogResult = false;
                this.Close();
            }
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            if (cbScaleCom.SelectedValue !=null) {
                string comName = cbScaleCom.SelectedValue.ToString();
                try
                {
                    // A port left open by an earlier test is closed before a new helper is
                    // created, so repeated tests do not hold several ports.
                    if (ScaleSerialPort != null) { ScaleSerialPort.ClosePort(); }
                    ScaleSerialPort = new SerialPortHelper(comName);
                    ScaleSerialPort.DataReceived += delegate (object s, SerialDataReceivedEventArgs args, byte[] bits)
                    {
                        // BitConverter gives two hex digits per byte, and data shorter than seven
                        // bytes is ignored without any message.
                        string[] ScaleArrayStr = BitConverter.ToString(bits).Split('-');
                        if (ScaleArrayStr.Length >= 7)
                        {
                            try
                            {
                                // Takes the low hex digit of bytes 2 to 6 as decimal digits and
                                // divides by 1000. For example, bytes 0x30 0x31 0x32 0x35 0x30
                                // give "01250", and 1250/1000 = 1.25 kg. A low digit from A to F
                                // makes Parse throw, and the abnormal-weight message is shown
                                // instead.
                                decimal _ScaleTemp = decimal.Parse(ScaleArrayStr[2].Substring(1) + ScaleArrayStr[3].Substring(1) + ScaleArrayStr[4].Substring(1) + ScaleArrayStr[5].Substring(1) + ScaleArrayStr[6].Substring(1)) / 1000;
                                // WPF controls may only be changed on the thread that owns them,
                                // so the text is posted through the window's Dispatcher.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                                {
                                    tbMessage.Text = string.Format("称重量：{0}kg，测试成功，请保存配置后使用。", _ScaleTemp);
                                });
                            }
                            catch
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                                {
                                    tbMessage.Text = "电子称重量异常，请置零后重新放置商品进行测试。";
                                });
                            }
                        }
                    };
                    var openFlag =  ScaleSerialPort.OpenPort();
                    // Opening the port is reported separately from any reading. A weight appears
                    // only after the handler above decodes incoming data.
                    tbMessage.Text = openFlag ? "请放置商品进行测试，如未识别请选择其他端口。" : "电子称测试连接失败，请检查连接线。";
                }
                catch
                {
                    tbMessage.Text = "电子称测试连接失败，请检查连接线或选择其他端口。";
                }
            }
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (cbScaleCom.SelectedValue == null) return;
            string comName = cbScaleCom.SelectedValue.ToString();
            // The port name is persisted first, then mirrored in Com_Scale so the running program
            // uses it without reloading.
            LocalConfig.UpdateLocalConfig("ScaleCom", comName);
            LocalConfig.Com_Scale = comName;
            if (ScaleSerialPort != null)
                ScaleSerialPort.ClosePort();
            this.DialogResult = true;
            this.Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (ScaleSerialPort != null)
                ScaleSerialPort.ClosePort();
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }
}
