/*
 * Shows a modal message with a confirm button and an optional cancel button, and reports the
 * answer through DialogResult. Button labels and the confirm and cancel keys are settable
 * properties that fall back to defaults when read. Window_Loaded copies the labels onto the
 * buttons, so they must be set before the window loads. When a timeout in seconds is given, an
 * opacity animation on the message acts as the timer and closes the dialog with false if no answer
 * came first.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TouchCashier
{
    /// <summary>
    /// MessageWarningMain.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWarningMain : Window
    {
        string yesContent;
        /// <summary>
        /// 确认文字
        /// </summary>
        public string YesContent
        {
            // A null or whitespace value, whether set or never set, reads back as the default,
            // which is then stored in the field.
            get
            {
                if (string.IsNullOrWhiteSpace(yesContent))
                {
                    yesContent = "确认[Enter]";
                }
                return yesContent;
            }
            set
            {
                yesContent = value;
            }
        }

        string noContent;

        /// <summary>
        /// 取消文字
        /// </summary>
        public string NoContent
        {
            get
            {
                if (string.IsNullOrWhiteSpace(noContent))
                {
                    noContent = "取消[Esc]";
                }
                return noContent;
            }
            set
            {
                noContent = value;
            }
        }

        /// <summary>
        /// Null means unset; the getter stores Enter on first read, so YesKey never returns null.
        /// </summary>
        private Key? yesKey = null;
        /// <summary>
        /// 确认按键
        /// </summary>
        public Key YesKey
        {
            get
            {
                if (yesKey==null)
                {
                    yesKey = Key.Enter;
                }
                return (Key)yesKey;
            }
            set
            {
                yesKey =value;
            }
        }

        /// <summary>
        /// Same lazy default as yesKey, using Escape.
        /// </summary>
        private Key? noKey = null;

        /// <summary>
        /// 取消按键
        /// </summary>
        public Key NoKey
        {
            get
            {
                if (noKey == null)
                {
                    noKey = Key.Escape;
                }
                return (Key)noKey;
            }
            set
            {
                noKey = value;
            }
        }

        /// <summary>
        /// IsYesNo hides the cancel button and is also the value the confirm button returns;
        /// OutTime is in seconds, and 0 or less turns the timeout off.
        /// </summary>
        private bool IsYesNo { get; set; }
        private int OutTime { get; set; }

        /// <summary>
        /// Plain-text overload; no timeout is set, so OutTime stays 0.
        /// </summary>
        public MessageWarningMain(bool isYesNo, string messageString)
        {
            InitializeComponent();
            this.tbMessage.Text = messageString;

            this.IsYesNo = isYesNo;

            if (!IsYesNo)
            {
                this.btnNo.Visibility = Visibility.Collapsed;
            }
        }
        public MessageWarningMain(IEnumerable messageString, bool isYesNo=true, int outTime=0)
        {
            InitializeComponent();

            // Replaces whatever the XAML put in the text block with the caller's inlines, so one
            // message can mix formatting.
            this.tbMessage.Inlines.Clear();

            this.tbMessage.Inlines.AddRange(messageString);

            this.IsYesNo = isYesNo;

            if (!IsYesNo)
            {
                this.btnNo.Visibility = Visibility.Collapsed;
            }

            this.OutTime = outTime;
        }
               

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnYes.Content = YesContent;
            btnNo.Content = NoContent;
            if (OutTime>0)
            {
                // FillBehavior.Stop drops the animated opacity when the animation ends, so the
                // message returns to its own opacity.
                DoubleAnimationUsingKeyFrames Ani = new DoubleAnimationUsingKeyFrames
                {
                    FillBehavior = FillBehavior.Stop
                };
                // The single keyframe at value 1 keeps the text visible; only its KeyTime matters,
                // so OutTime 5 fires Completed after 5 seconds.
                Ani.KeyFrames.Add(new SplineDoubleKeyFrame { Value = 1, KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(OutTime)) });

                Ani.Completed += (object s, EventArgs agrs) =>
                {
                    // A null DialogResult means no button or key has answered yet; a dialog that
                    // was already answered is left alone.
                    if (DialogResult==null)
                    {
                        DialogResult = false;
                        this.Close();
                    }
                };
                this.tbMessage.BeginAnimation(OpacityProperty, Ani);
            }
        }

        /// <summary>
        /// 窗体事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // NoKey is tested first, so if both keys are set to the same key, pressing it cancels.
            if (e.Key == NoKey)
            {
                NoButton_Click(null, null);
            }
            else if (e.Key == YesKey)
            {
                YesButton_Click(null, null);
            }

            // Swallowing Alt+F4 keeps the dialog from closing except through these handlers or the
            // timeout.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // In a single-button message IsYesNo is false, so confirming returns false, the same
            // as cancelling or timing out.
            this.DialogResult = this.IsYesNo;
            this.Close();
        }
    }
}
