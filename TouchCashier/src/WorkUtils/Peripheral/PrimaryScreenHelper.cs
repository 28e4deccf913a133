/*
 * Reads metrics for the primary screen by asking GDI for device capabilities. Each property gets
 * the whole-screen device context, reads one or two capability values and releases the context, so
 * every read is fresh and the properties can be used in any order. The scale properties divide the
 * desktop's physical pixel size by the size GDI reports to this process. GetScreenScalingFactor
 * compares the physical height with the Windows Forms screen bounds.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TouchCashier.WorkUtils.Peripheral
{
    class PrimaryScreenHelper
    {
        /// <summary>
        /// GetDeviceCaps capability indices as defined in the Win32 headers. The HORZRES/VERTRES
        /// pair and the DESKTOP pair are read side by side to derive scaling.
        /// </summary>
        private const int HORZRES = 8;
        private const int VERTRES = 10;
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;
        private const int DESKTOPVERTRES = 117;
        private const int DESKTOPHORZRES = 118;

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        static extern int GetDeviceCaps(
         IntPtr hdc, // handle to DC
         int nIndex // index of capability
         );

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        static extern IntPtr ReleaseDC(
         IntPtr hWnd, // handle to window
         IntPtr hDc // handle to DC
         );

        /// <summary>
        /// Width and height come from HORZRES and VERTRES, the full screen size reported to this
        /// process, not an area that excludes the taskbar.
        /// </summary>
        public static Size WorkingArea
        {
            get
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                Size rv = new Size()
                {
                    Width = GetDeviceCaps(dc, HORZRES),
                    Height = GetDeviceCaps(dc, VERTRES)
                };
                ReleaseDC(IntPtr.Zero, dc);
                return rv;
            }
        }

        public static int DpiX
        {
            get
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                int rv = GetDeviceCaps(dc, LOGPIXELSX);
                ReleaseDC(IntPtr.Zero, dc);
                return rv;
            }
        }

        public static int DpiY
        {
            get
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                int rv = GetDeviceCaps(dc, LOGPIXELSY);
                ReleaseDC(IntPtr.Zero, dc);
                return rv;
            }
        }

        public static Size Desktop
        {
            get
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                Size rv = new Size()
                {
                    Width = GetDeviceCaps(dc, DESKTOPHORZRES),
                    Height = GetDeviceCaps(dc, DESKTOPVERTRES)
                };
                ReleaseDC(IntPtr.Zero, dc);
                return rv;
            }
        }

        public static float ScaleX
        {
            get
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                // Example: a 1920-pixel-wide desktop reported to this process as 1536 gives 1920 /
                // 1536 = 1.25; the ratio is 1.0 when the two values agree.
                float rv = (float)GetDeviceCaps(dc, DESKTOPHORZRES) /
                    (float)GetDeviceCaps(dc, HORZRES);
                ReleaseDC(IntPtr.Zero, dc);
                return rv;
            }
        }

        public static float ScaleY
        {
            get
            {
                IntPtr dc = GetDC(IntPtr.Zero);
                float rv = (float)GetDeviceCaps(dc, DESKTOPVERTRES) /
                    (float)GetDeviceCaps(dc, VERTRES);
                ReleaseDC(IntPtr.Zero, dc);
                return rv;
            }
        }

        public static double GetScreenScalingFactor() //The physical pixels is the actual screen size
        {
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            // nice little magic to obtains the screens graphics object

            IntPtr desktop = g.GetHdc();
            // obtain the screens device context
            int LogicalScreenHeight = GetDeviceCaps(desktop, DESKTOPVERTRES);
            // LogicalScreenHeight holds the DESKTOPVERTRES value, so 1080 physical rows against a
            // bounds height of 864 give 1080 / 864 = 1.25.
            double ScreenScalingFactor = (double)LogicalScreenHeight / (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            //Bounds.Height gets the "resolution" of the monitor as seen after the operating system's zoom is applied
            return ScreenScalingFactor;
        }
    }
}
