/*
 * Platform-invoke declarations and constants used for dragging a borderless window, querying
 * windows and user idle time, reading locale and region, checking network connectivity and
 * registering for automatic restart, plus two entry points in utils.dll. The structs in this
 * namespace are laid out to match what the native calls read and write.
 */
namespace PowerRegister {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Set cbSize to Marshal.SizeOf(typeof(LASTINPUTINFO)), which is 8, before calling
    /// GetLastInputInfo. dwTime is a tick count in milliseconds, so idle time is
    /// Environment.TickCount minus dwTime; for example, 90000 minus 60000 gives 30 seconds idle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO {
        public uint cbSize;
        public uint dwTime;
    }    

    internal static class NativeMethods {
        /// <summary>
        /// Calling ReleaseCapture and then sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows
        /// drag the window as if its title bar had been pressed.
        /// </summary>
        internal const int WM_NCLBUTTONDOWN = 0xA1;
        internal const int HT_CAPTION = 0x2;
        
        [DllImport("kernel32.dll")]
        internal static extern uint GetLastError();
        
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

        [DllImport("user32.dll")]
        internal static extern bool ReleaseCapture();

        [DllImport("utils.dll", EntryPoint = "getUsbData")]
        internal static extern IntPtr GetUsbData();

        [DllImport("utils.dll", EntryPoint = "isShowingDesktop")]
        internal static extern bool IsShowingDesktop();

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        internal static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        internal static extern IntPtr GetShellWindow();
        /// <summary>
        /// A nonzero return means success, and rc is then filled in screen coordinates.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetWindowRect(IntPtr hwnd, out RECT rc);
        [DllImport("user32.dll")]
        internal static extern int GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        [DllImport("user32.dll")]
        internal static extern bool LockWorkStation();
        [DllImport("user32.dll")]
        internal static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    
        /// <summary>
        /// GetUserGeoID(GEOCLASS_NATION) returns GEOID_NOT_AVAILABLE when no region is set.
        /// Otherwise GetGeoInfo with GEO_ISO2 writes the two-letter code and returns the character
        /// count including the terminator, or 0 on failure.
        /// </summary>
        internal const int GEOCLASS_NATION = 0x10;
        internal const int GEOID_NOT_AVAILABLE = -1;
        internal const int GEO_ISO2 = 0x00000004;

        [DllImport("kernel32.dll")]
        internal static extern int GetUserGeoID(int geoId);

        [DllImport("kernel32.dll")]
        internal static extern int GetGeoInfo(int geoid, int GeoType, StringBuilder lpGeoData, int cchData, int langid);

        [DllImport("kernel32.dll")]
        static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern UInt16 GetUserDefaultUILanguage();

        /// <summary>
        /// The 85-character limit includes the terminating null, so a StringBuilder of this
        /// capacity holds any locale name.
        /// </summary>
        internal const int LOCALE_NAME_MAX_LENGTH = 85;
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetUserDefaultLocaleName(StringBuilder lpLocaleName, int cchLocaleName);

        internal const int FLAG_ICC_FORCE_CONNECTION = 0x00000001;
        /// <summary>
        /// This bit is tested in the flags that InternetGetConnectedState writes to lpdwFlags.
        /// </summary>
        internal const int INTERNET_CONNECTION_OFFLINE = 0x20;
        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern bool InternetGetConnectedState(ref int lpdwFlags, int dwReserved);

        /// <summary>
        /// Bits combine with OR; for example, RESTART_NO_HANG | RESTART_NO_REBOOT is 2 | 8 = 10,
        /// which skips restarts after hangs and reboots.
        /// </summary>
        [Flags]
        internal enum RestartFlags : int {
            NONE = 0,
            RESTART_NO_CRASH = 1 << 0,
            RESTART_NO_HANG = 1 << 1,
            RESTART_NO_PATCH = 1 << 2,
            RESTART_NO_REBOOT = 1 << 3
        }
        /// <summary>
        /// The return is an HRESULT in a uint, where 0 means the registration succeeded.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        internal static extern uint RegisterApplicationRestart(string pwzCommandLine, RestartFlags dwFlags);
    }
    
    /// <summary>
    /// Width is right minus left and height is bottom minus top; for example, left 100 and right
    /// 400 give 300.
    /// </summary>
    internal struct RECT {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
