/*
 * Drives a serial-attached customer display. The constructor only configures the port; each
 * DisplayData call opens it if needed, writes an escape-led mode command built from the display
 * type, writes the text in a second escape sequence when it is non-empty, then flushes and closes
 * the port. Any exception sets the port to null, and every later call on that instance then does
 * nothing.
 */
using System.IO.Ports;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.WorkUtils.Peripheral
{
    class LEDDisplayHelper
    {
        SerialPort DisplaySerialPort;

        public CustomerDispiayType DispiayType { get; set; }

        public LEDDisplayHelper(string portName, int baudRate, StopBits stopBits, int dataBits)
        {
            DisplaySerialPort = new SerialPort
            {
                PortName = portName,
                BaudRate = baudRate,
                StopBits = stopBits,
                DataBits = dataBits,
            };
        }

        public void DisplayData(string displayData, CustomerDispiayType dispiayType)
        {
            try
            {
                if (DisplaySerialPort != null)
                {
                    if (!DisplaySerialPort.IsOpen)
                    {
                        DisplaySerialPort.Open();
                    }

                    // The enum's integer value is appended as decimal text, so a value of 2 gives
                    // ESC, 's', '2'.
                    string preCmd = ((char)27).ToString() + 's' + (int)dispiayType;

                    DisplaySerialPort.Write(preCmd.ToString());

                    if (!string.IsNullOrEmpty(displayData))
                    {
                        DisplaySerialPort.Write(((char)27).ToString() + 'Q' + 'A' + displayData + '\r');
                    }

                    DisplaySerialPort.BaseStream.Flush();
                    DisplaySerialPort.Close();
                }
            }
            catch
            {
                DisplaySerialPort = null;
            }
        }
    }
}
