/*
 * Turns on-screen button taps into system keystrokes through the Win32 keybd_event call, so the
 * focused input receives them as if they were typed on a hardware keyboard. Button_Click maps each
 * button's name to a virtual-key code and passes it to addNumkeyINput. That method applies the
 * static Shift and Ctrl flags, then sends a press and a release. The TAB button also calls
 * KeyboardSwitch, which animates the letter panel open or shut and records the new state in
 * IsOpen, so the next TAB press goes the other way.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.PosUserControl
{
    /// <summary>
    /// CompleteKeyboard.xaml 的交互逻辑
    /// </summary>
    public partial class CompleteKeyboard : UserControl
    {
        /// <summary>
        /// The modifier flags are static, so every keyboard instance shares them. addNumkeyINput
        /// reads them and clears them after one key.
        /// </summary>
        private static bool _ShiftFlag;
        private static bool _CtrlFlag;
        /// <summary>
        /// Tracks whether the letter panel is shown. Only KeyboardSwitch writes it, and the TAB
        /// case reads it to choose the direction.
        /// </summary>
        private bool IsOpen = false;
        protected static bool ShiftFlag { get { return _ShiftFlag; } set { _ShiftFlag = value; } }
        protected static bool CtrlFlag { get { return _CtrlFlag; } set { _CtrlFlag = value; } }
        /// <summary>
        /// Win32 call that synthesizes one key event. bVK is the virtual-key code, and dwFlags 0
        /// means press while 2 means release.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern void keybd_event(byte bVK, byte bScan, int dwFlags, int dwExtraInfo);
        public CompleteKeyboard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared click handler for all keys. Any exception, including the one raised when the
        /// sender is not a Button, is logged and swallowed rather than propagated.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                // Matches on the button's Name in upper case, so the case used in the markup does
                // not matter. Unknown names fall to the default and send nothing.
                switch (button.Name.ToUpper())
                {
                    // Digit and letter codes equal the ASCII codes of the characters shown, e.g.
                    // NUM1 sends 49 ('1') and A sends 65. Codes 8, 27 and 13 are the Backspace,
                    // Escape and Enter virtual keys.
                    case "NUM1":
                        addNumkeyINput(49);
                        break;
                    case "NUM2":
                        addNumkeyINput(50);
                        break;
                    case "NUM3":
                        addNumkeyINput(51);
                        break;
                    case "NUM4":
                        addNumkeyINput(52);
                        break;
                    case "NUM5":
                        addNumkeyINput(53);
                        break;
                    case "NUM6":
                        addNumkeyINput(54);
                        break;
                    case "NUM7":
                        addNumkeyINput(55);
                        break;
                    case "NUM8":
                        addNumkeyINput(56);
                        break;
                    case "NUM9":
                        addNumkeyINput(57);
                        break;
                    case "NUM0":
                        addNumkeyINput(48);
                        break;
                    case "BACKSPACE":
                        addNumkeyINput(8);
                        break;
                    case "_QX":
                        addNumkeyINput(27);
                        break;
                    case "ENTER":
                        addNumkeyINput(13);
                        break;
                    case "_QK":
                        addNumkeyINput(127);
                        break;
                    case "NUM":
                        addNumkeyINput(110);
                        break;
                    case "A":
                        addNumkeyINput(65);
                        break;
                    case "B":
                        addNumkeyINput(66);
                        break;
                    case "C":
                        addNumkeyINput(67);
                        break;
                    case "D":
                        addNumkeyINput(68);
                        break;
                    case "E":
                        addNumkeyINput(69);
                        break;
                    case "F":
                        addNumkeyINput(70);
                        break;
                    case "G":
                        addNumkeyINput(71);
                        break;
                    case "H":
                        addNumkeyINput(72);
                        break;
                    case "I":
                        addNumkeyINput(73);
                        break;
                    case "J":
                        addNumkeyINput(74);
                        break;
                    case "K":
                        addNumkeyINput(75);
                        break;
                    case "L":
                        addNumkeyINput(76);
                        break;
                    case "M":
                        addNumkeyINput(77);
                        break;
                    case "N":
                        addNumkeyINput(78);
                        break;
                    case "O":
                        addNumkeyINput(79);
                        break;
                    case "P":
                        addNumkeyINput(80);
                        break;
                    case "Q":
                        addNumkeyINput(81);
                        break;
                    case "R":
                        addNumkeyINput(82);
                        break;
                    case "S":
                        addNumkeyINput(83);
                        break;
                    case "T":
                        addNumkeyINput(84);
                        break;
                    case "U":
                        addNumkeyINput(85);
                        break;
                    case "V":
                        addNumkeyINput(86);
                        break;
                    case "W":
                        addNumkeyINput(87);
                        break;
                    case "X":
                        addNumkeyINput(88);
                        break;
                    case "Y":
                        addNumkeyINput(89);
                        break;
                    case "Z":
                        addNumkeyINput(90);
                        break;
                    case "LEFT":
                        break;
                    case "RIGHT":
                        break;
                    case "BOTTOM":
                        break;
                    case "TAB":
                        // TAB both sends a key and flips the panel. With letters open it sends 126
                        // and closes them; otherwise it sends 125 and opens them, so each
                        // direction emits a distinct code.
                        if (IsOpen)
                        {
                            addNumkeyINput(126);
                            KeyboardSwitch(false);
                        }
                        else
                        {
                            addNumkeyINput(125);
                            KeyboardSwitch(true);
                        }
                        break;
                    case "TOP":
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(ex.ToString());
            }
        }
        /// <summary>
        /// 修饰键
        /// </summary>
        /// <param name="input"></param>
        private static void addNumkeyINput(byte input)
        {
            // Ctrl takes priority. When CtrlFlag is set, both flags are cleared and the key is
            // sent with no modifier held, so a pending Shift is dropped as well.
            try
            {
                if (CtrlFlag)
                {
                    CtrlFlag = false;
                    ShiftFlag = false;
                    keybd_event(input, 0, 0, 0);
                    keybd_event(input, 0, 2, 0);
                }
                else
                {
                    // Without Shift, a plain press and release is enough. With Shift the order is
                    // Shift down, key down, key up, Shift up, so the key lands while Shift is
                    // held. ShiftFlag is then cleared so Shift applies to this one key only.
                    if (!ShiftFlag)
                    {
                        keybd_event(input, 0, 0, 0);
                        keybd_event(input, 0, 2, 0);
                    }
                    else
                    {
                        keybd_event(0x10, 0, 0, 0);
                        keybd_event(input, 0, 0, 0);
                        keybd_event(input, 0, 2, 0);
                        keybd_event(0x10, 0, 2, 0);//0x10表示shift键
                        ShiftFlag = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger(ex.ToString());
            }
        }

        /// <summary>
        /// Opens (true) or closes (false) the letter panel by animating gridLetter's width between
        /// 0 and 600 over 0.1 seconds. It also relabels the Tab button with the layout a press
        /// would switch to. The key frames start from a fixed value rather than the current width,
        /// and the animation holds its final value afterwards. IsOpen is set last, so the next TAB
        /// press in Button_Click sees the new state.
        /// </summary>
        public void KeyboardSwitch(bool isOpen)
        {
            if (isOpen)
            {
                var davOpen = new DoubleAnimationUsingKeyFrames();
                var daOpen = davOpen.KeyFrames;
                daOpen.Add(new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0)));
                daOpen.Add(new SplineDoubleKeyFrame(600, TimeSpan.FromSeconds(0.1)));
                gridLetter.BeginAnimation(WidthProperty, davOpen);
                // The newlines stack the label one character per line.
                Tab.Content = "数\n字\n键\n盘";
            }
            else
            {
                var davClose = new DoubleAnimationUsingKeyFrames();
                var daClose = davClose.KeyFrames;
                daClose.Add(new SplineDoubleKeyFrame(600, TimeSpan.FromSeconds(0)));
                daClose.Add(new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.1)));
                gridLetter.BeginAnimation(WidthProperty, davClose);
                Tab.Content = "字\n母\n键\n盘";
            }
            IsOpen = isOpen;
        }
    }
}
