using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// Sends an external event to the host; false when the host failed to take it.
	/// </summary>
	public delegate bool ExternalEventDelegate(string source, string message, string data);

	/// <summary>
	/// The native host wrapper's callback, set by SetExternalEventMethod; param comes back first.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	public delegate bool ExternalEventUnmanagedDelegate(long param, string source, string message, string data);
}
