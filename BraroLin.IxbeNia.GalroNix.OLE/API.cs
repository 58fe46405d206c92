/*
 * Declares kernel32 entry points used through P/Invoke: an alertable wait on a handle, and freeing
 * a local memory block.
 */
using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	internal class API
	{
		[DllImport("kernel32", EntryPoint = "WaitForSingleObjectEx")]
		public static extern int WaitForSingleObjectEx(System.IntPtr Handle, int dwMilliseconds, int bAlertable);
		[DllImport("kernel32", EntryPoint = "LocalFree")]
		public static extern System.IntPtr LocalFree(System.IntPtr hMem);
	}
}
