/*
 * Turns clicks on an on-screen keypad into real keystrokes for whichever window has keyboard
 * focus. Button_Click maps the clicked button's name to a Windows virtual-key code, and
 * addNumkeyINput sends that code through User32 keybd_event as a press followed by a release.
 * ShiftFlag and CtrlFlag are static, so every keypad instance shares them. A set Shift flag wraps
 * only the next key in a Shift press, and a set Ctrl flag only clears both flags. Any exception is
 * logged, not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Media;
using System.Runtime.InteropServices;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier
{
    public partial class DigitalKeyboard : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// keybd_event injects one key event: bVK is the virtual-key code, a dwFlags value of 0
        /// means key down and 0x0002 (KEYEVENTF_KEYUP) means key up.
        /// </summary>
        [DllImport 
            ("User32.dll")]
        private static extern void keybd_event(Byte bVK, Byte bScan, int dwFlags, int dwExtraInfo);
        /// <summary>
        /// A set flag stays pending until the next key is sent, and that send clears it.
        /// </summary>
        private static bool _ShiftFlag = false;

        protected static bool ShiftFlag
        {
            get { return _ShiftFlag; }
            set { _ShiftFlag  = value; }
        }

        private static bool _CtrlFlag = false;

        protected static bool CtrlFlag
        {
            get { return _CtrlFlag; }
            set { _CtrlFlag = value; }
        }

        public DigitalKeyboard()
        {
            this.InitializeComponent();

           
        }
    
        /// <summary>
        /// If sender is not a Button, the cast yields null, button.Name throws, and the catch only
        /// logs the failure. Names not listed reach default and send nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
         
            try
            {
                Button button = sender as Button;
                switch (button.Name)
                    
                {
                    case "Num1":
                        // The digit keys send the virtual-key codes 48–57, which are the ASCII
                        // codes of '0'–'9'. For example, "Num1" sends 49.
                        addNumkeyINput(49);
                        break;
                    case "Num2":
                        addNumkeyINput(50);
                        break;
                    case "Num3":
                        addNumkeyINput(51);
                        break;
                    case "Num4":
                        addNumkeyINput(52);
                        break;
                    case "Num5":
                        addNumkeyINput(53);
                        break;
                    case "Num6":
                        addNumkeyINput(54);
                        break;
                    case "Num7":
                        addNumkeyINput(55);
                        break;
                    case "Num8":
                        addNumkeyINput(56);
                        break;
                    case "Num9":
                        addNumkeyINput(57);
                        break;
                    case "Num0":
                        addNumkeyINput(48);
                        break;
                    case "BackSpace":
                        addNumkeyINput(8);
                        break;
                   case "_qx":
                        addNumkeyINput(27);
                        break;
                   case "Enter":
                        addNumkeyINput(13);
                        break;
                  case "_qk":
                        addNumkeyINput(127);
                        break;
                  case "Num":
                        // 110 is the virtual-key code of the numeric-pad decimal key.
                        addNumkeyINput(110);
                        break;
                  case "Tab":
                        addNumkeyINput(9);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception es)
            {

                LoggerHelper.WriteLogger("屏幕键盘异常:" + es.Message);
            }
          
        }

        /// <summary>
        /// 按键输入
        /// </summary>
        /// <param name="input"></param>
        private static void addNumkeyINput(byte input)
        {
            try
            {
                // Ctrl is checked first. When it is set, both flags are cleared and the key is
                // sent without Shift, so a pending Shift is dropped too.
                if (CtrlFlag)
                {
                    CtrlFlag = false;
                    ShiftFlag = false;              
                    keybd_event(input, 0, 0x0000, 0);//键按下                  
                    keybd_event(input, 0, 0x0002, 0);//键抬起					
                }
                else
                {
                    if (!ShiftFlag)
                    {
                        keybd_event(input, 0, 0x0000, 0); //键按下
                        keybd_event(input, 0, 0x0002, 0);//键抬起					
                    }
                    else
                    {
                        // Virtual key 16 is Shift. It goes down before the key and up after it, so
                        // the target sees one shifted keystroke.
                        keybd_event(16, 0, 0x0000, 0); //shift键按下
                        keybd_event(input, 0, 0x0000, 0); //键按下   
                        keybd_event(input, 0, 0x0002, 0);//键抬起					
                        keybd_event(16, 0, 0x0002, 0);//shift键抬起
                        ShiftFlag = false;
                    }
                }               
            }
            catch (Exception es)
            {

                LoggerHelper.WriteLogger(es.ToString());      
            }
        }

        /// <summary>
        /// This handler is empty, so all key output comes from Button_Click.
        /// </summary>
        private void Button_TouchDown(object sender, TouchEventArgs e)
        {
         
           
        }
  
    }
}
