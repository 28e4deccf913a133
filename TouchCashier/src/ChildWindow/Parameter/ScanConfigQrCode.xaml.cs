/*
 * Accepts a JSON configuration that a barcode scanner types into txtConfig and ends with Enter,
 * and parses it into a ConfigurationModel. On Loaded, the machine's current settings are
 * snapshotted into a MachineChangeLogModel as the old values; if reading them fails, the snapshot
 * is set to null. When the scanned text parses and carries a non-empty CheckCode, the model is
 * exposed through QRCodeConfigInfo and the window closes with DialogResult true, so the caller
 * should read that property only after ShowDialog returns true. Otherwise the message asks for a
 * rescan. Escape or the close button closes the window without a result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.Model;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.Parameter
{
    /// <summary>
    /// ScanConfigQrCode.xaml 的交互逻辑
    /// </summary>
    public partial class ScanConfigQrCode : Window
    {


        /// <summary>
        /// 配置信息
        /// </summary>
        public ConfigurationModel QRCodeConfigInfo { get; set; }
        /// <summary>
        /// 原机器配置信息日志
        /// </summary>
        private MachineChangeLogModel MachineChangeLog { get; set; }
        /// <summary>
        /// 日志消息
        /// </summary>
        private string MessageLog { get; set; }

        public ScanConfigQrCode()
        {
            this.InitializeComponent();
            // Focus goes to the input box so the scanner's keystrokes land there without a click.
            txtConfig.Focus();
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoggerHelper.WriteLogger("开始一键扫码配置操作");
                MachineChangeLog = new MachineChangeLogModel();
                // The "N" format gives 32 hex digits without hyphens.
                MachineChangeLog.MachineChangeLog_Guid = System.Guid.NewGuid().ToString("N");
                MachineChangeLog.MachineChangeLog_Mac = PCDeviceHelper.GetMacAddress();
                MachineChangeLog.MachineCode_Old = LocalConfig.Code_Machine;
                MachineChangeLog.ServerpartCode_Old = LocalConfig.Code_ServerPart;
                MachineChangeLog.ServerpartName_Old = LocalConfig.Name_ServerPart;
                MachineChangeLog.ShopCode_Old = LocalConfig.Code_Shop;
                MachineChangeLog.ShopName_Old = LocalConfig.Name_Shop;
                MachineChangeLog.ServerIP_Old = LocalConfig.ServerIp;
                MachineChangeLog.ServicePort_Old = LocalConfig.ServicePort;
                MachineChangeLog.MobilePayOperators_Old = LocalConfig.MobilePayOperators;
                MachineChangeLog.ExpiryDate_Old = LocalConfig.GetLocalConfig("ExpiryDate", "");
                LoggerHelper.WriteLogger("读取原机器配置信息完成");
            }
            catch (Exception ex)
            {
                // Null marks that no snapshot is available; the error is only logged and the
                // window stays usable.
                MachineChangeLog = null;
                LoggerHelper.WriteLogger("缓存原机器配置信息失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 输入框回车识别
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (((TextBox)sender).Text == "") return;
                txtMessage.Text = "正在识别配置码，请稍后...";

                //识别扫码枪录入的配置信息，解析至对象中
                string _SetJson = ((TextBox)sender).Text;
                ConfigurationModel _Identify = null;
                LoggerHelper.WriteLogger("正在识别配置二维码，输入的配置信息：" + _SetJson);
                try
                {
                    // Malformed JSON throws here and is swallowed, leaving _Identify null so it
                    // falls into the failure branch.
                    _Identify = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigurationModel>(_SetJson);
                }
                catch { }

                // CheckCode is the minimum sign of a valid configuration, so JSON that parses but
                // lacks it, such as "{}", is rejected.
                if (_Identify != null && !string.IsNullOrWhiteSpace(_Identify.CheckCode))
                {
                    QRCodeConfigInfo = _Identify;
                    DialogResult = true;
                    this.Close();
                }
                else
                {
                    // The text is focused and fully selected so the next scan overwrites it rather
                    // than appending to it.
                    txtMessage.Text = "配置码识别失败，请重新扫描配置码";
                    ((TextBox)sender).Focus();
                    ((TextBox)sender).SelectAll();
                }
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
