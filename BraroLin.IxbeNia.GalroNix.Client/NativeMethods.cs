/*
 * Declares P/Invoke entry points into the Windows CE coredll library for reading memory status,
 * setting the local clock, playing a message beep and reading or writing a window's style word,
 * plus constants for the window-style calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    static class NativeMethods
    {
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        [DllImport("coredll")]
        internal static extern bool SetLocalTime(ref SYSTEMTIME time);

        [DllImport("coredll")]
        internal static extern bool MessageBeep([MarshalAs(UnmanagedType.I4)] MessageBoxIcon uType);

        [DllImport("coredll.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        internal static class Consts
        {
            /// <summary>
            /// Passing GWL_STYLE to GetWindowLong or SetWindowLong selects the style word; OR-ing
            /// BS_MULTILINE into a button's style lets its caption wrap.
            /// </summary>
            internal static readonly int GWL_STYLE = -16;
            internal static readonly int BS_MULTILINE = 0x2000;
        }
    }
}
