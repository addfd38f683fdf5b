/*
 * Imports Shell_NotifyIcon from shell32 with Unicode strings, used to add, change or remove
 * notification-area icons.
 */
using System.Runtime.InteropServices;

namespace WinApi
{
    internal static class UnsafeNativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "Shell_NotifyIcon", CharSet = CharSet.Unicode)]
        public static extern int Shell_NotifyIcon(int zprava, NativeMethods.NOTIFYICONDATA pNID);
    }
}
