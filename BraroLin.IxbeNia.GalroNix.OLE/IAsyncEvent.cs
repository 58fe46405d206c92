using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// The host's event interface, handed to IInitDone.Init; ExternalEvent goes to the host's script.
	/// </summary>
	[Guid("AB634004-F13D-11d0-A459-004095E1DAEA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAsyncEvent
	{
		void SetEventBufferDepth(int depth);
		void GetEventBufferDepth(ref int depth);
		void ExternalEvent([MarshalAs(UnmanagedType.BStr)] string source, [MarshalAs(UnmanagedType.BStr)] string message, [MarshalAs(UnmanagedType.BStr)] string data);
		void CleanBuffer();
	}
}
