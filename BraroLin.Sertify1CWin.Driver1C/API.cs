/*
 * Declares two kernel32 functions through P/Invoke: an alertable wait on a handle, and freeing a
 * local memory block.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BraroLin.Sertify1CWin.Driver1C
{
  internal class API
  {
    [DllImport("kernel32")]
    public static extern Int32 WaitForSingleObjectEx(IntPtr Handle, int dwMilliseconds, Int32 bAlertable);
    [DllImport("kernel32")]
    public extern static IntPtr LocalFree(IntPtr hMem);
  }
}
