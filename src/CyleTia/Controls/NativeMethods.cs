/*
 * Win32 imports for asynchronous key state and OS version data. SuppressUnmanagedCodeSecurity
 * skips the code access security demand on these calls.
 */
using System.Runtime.InteropServices;
using System.Security;


namespace CyleTia.Controls
{
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(false)]
    public sealed class NativeMethods
    {
        /// <summary>
        /// Field order and sizes must match the native OSVERSIONINFOEX layout, and
        /// dwOSVersionInfoSize must be set before GetVersionEx is called.
        /// </summary>
        public struct OSVERSIONINFOEX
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

        /// <summary>
        /// The high bit of the result is set while the key is down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int nVirtKey);


        [DllImport("kernel32.dll")]
        public static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
    }
}
