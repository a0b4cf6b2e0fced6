using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Interop;

namespace ObdaDor.OutlookAddin.Util
{
    public static class UiUtilities
    {
        /// <summary>
        /// Scales a size in logical pixels (96 DPI) to the screen's DPI. Without a display (Mono on
        /// a machine with no X server) there is no screen to scale for, and the value is kept.
        /// </summary>
        public static int ScaleByDpi(int value)
        {
            try
            {
                using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (int)Math.Round(value * graphics.DpiY / 96f);
                }
            }
            catch (NotSupportedException)
            {
                return value;
            }
        }

        /// <summary>
        /// Makes the host process's main window (Outlook's) the owner of a WPF window, so the
        /// window stays in front of Outlook and closes with it.
        /// </summary>
        public static void SetOutlookOwner(System.Windows.Window window)
        {
            var helper = new WindowInteropHelper(window);
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
