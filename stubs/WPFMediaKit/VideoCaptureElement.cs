// Stand-in for WPFMediaKit's DirectShow camera element: no camera is found and nothing is rendered.
using System.Windows;
using System.Windows.Media;
using DirectShowLib;

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>No DirectShow here: no video input device is found.</summary>
        public static DsDevice[] VideoInputDevices => new DsDevice[0];
    }

    public class VideoCaptureElement : FrameworkElement
    {
        public Stretch Stretch { get; set; }

        public DsDevice VideoCaptureDevice { get; set; }

        /// <summary>Without a capture graph playback never starts.</summary>
        public bool IsPlaying => false;

        public void Play() { }

        public void Stop() { }
    }
}
