/*
 * Identifies the running Windows version. IsServerOS asks the native GetVersionEx for the product
 * type and treats anything other than a workstation as a server. GetCurrentOS and IsOSSupported
 * read Environment.OSVersion, combining it with IsServerOS where needed, to name the OS and to
 * accept version 6.2 and later.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace UniversalInstaller.Model.Utility
{
    public class OperatingSystemInfo
    {
        /// <summary>
        /// Product type and suite values for the native structure. IsServerOS compares wProductType
        /// against VER_NT_WORKSTATION.
        /// </summary>
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;
        private const int VER_SUITE_SMALLBUSINESS = 1;
        private const int VER_SUITE_ENTERPRISE = 2;
        private const int VER_SUITE_TERMINAL = 16;
        private const int VER_SUITE_DATACENTER = 128;
        private const int VER_SUITE_SINGLEUSERTS = 256;
        private const int VER_SUITE_PERSONAL = 512;
        private const int VER_SUITE_BLADE = 1024;

        /// <summary>
        /// Field order and sizes follow the native structure that GetVersionEx fills, including a
        /// 128-character inline service pack string.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("kernel32.dll", EntryPoint="GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        public static Boolean IsServerOS()
        {
            OSVERSIONINFOEX osVersionInfo;
            osVersionInfo = new OSVERSIONINFOEX();
            // GetVersionEx reads this size field to decide how much of the structure to fill, so
            // it must be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (!GetVersionEx(ref osVersionInfo))
            {
                // If the native call fails, the machine is reported as not a server.
                return false;
            }
            else
            {
                // Domain controllers and servers both count as server OS here.
                if (osVersionInfo.wProductType != VER_NT_WORKSTATION)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

#pragma warning disable 0618
        /// <summary>
        /// Defaults to "Windows 8". Version 6.2 on a server becomes "Windows Server 2012", and 6.4
        /// becomes "Windows 10" or "Windows Server 10". Any other version, such as 6.3 or 10.0,
        /// keeps the default.
        /// </summary>
        public static string GetCurrentOS()
        {
            string osname_windows8okorlater = "Windows 8";

            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2)
            {//this is a "server 2012" because "server 8" does not exist :)
                if (IsServerOS()) osname_windows8okorlater = "Windows Server 2012";
            }
            else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 4)
            {
                if (IsServerOS()) osname_windows8okorlater = "Windows Server 10";
                else osname_windows8okorlater = "Windows 10";
            }

            return osname_windows8okorlater;
        }

        /// <summary>
        /// Accepts major version 6 with minor 2 or higher, or any major above 6. For example, 6.1
        /// gives false, while 6.2 and 10.0 give true.
        /// </summary>
        public static Boolean IsOSSupported()
        {
            bool retVal = false;

            if (Environment.OSVersion.Version.Major == 6)
            {
                if (Environment.OSVersion.Version.Minor >= 2)
                {
                    retVal = true; //windows 8 or higher
                }
            }
            else if (Environment.OSVersion.Version.Major >= 6)
            {
                retVal = true; //windows 8 or higher
            }
            return retVal;
        }
#pragma warning restore 0618
    }



}
