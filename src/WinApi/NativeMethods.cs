/*
 * Declares the P/Invoke layout of the Win32 NOTIFYICONDATAW structure; as a class, it is passed to
 * native code by reference, and its strings marshal inline as fixed Unicode buffers sized like the
 * native arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace WinApi
{
    internal static class NativeMethods
    {
        /// <summary>Win32 NOTIFYICONDATAW, for Shell_NotifyIcon.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class NOTIFYICONDATA
        {
            /// <summary>
            /// Windows reads this size, normally set from Marshal.SizeOf of this class, to tell
            /// which version of the structure it was given.
            /// </summary>
            public int cbSize;
            public IntPtr hWnd;
            public int uID;
            public int uFlags;
            public int uCallbackMessage;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szTip;
            public int dwState;
            public int dwStateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szInfo;
            /// <summary>
            /// Mirrors a native union: the balloon timeout, or the version requested with
            /// NIM_SETVERSION.
            /// </summary>
            public int uTimeoutOrVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szInfoTitle;
            public int dwInfoFlags;
            public Guid guidItem;
            public IntPtr hBalloonIcon;
        }
    }
}
