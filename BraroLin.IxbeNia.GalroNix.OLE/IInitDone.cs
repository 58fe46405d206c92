using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// The host's add-in interface (the same interface the Sertify1CWin driver declares): Init hands over the
	/// host's IAsyncEvent, GetInfo reports the add-in version. Guid and member order fix the vtable.
	/// </summary>
	[Guid("AB634001-F13D-11d0-A459-004095E1DAEA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInitDone
	{
		void Init([MarshalAs(UnmanagedType.IDispatch)] object connection);
		void Done();
		void GetInfo([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] info);
	}
}
