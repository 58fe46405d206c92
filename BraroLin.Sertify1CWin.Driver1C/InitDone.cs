/*
 * Declares a connection-event enum and callback delegate, the driver's error codes, and the
 * IInitDone COM interface. Through IInitDone a host hands over its connection object in Init, and
 * Done ends the session.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace BraroLin.Sertify1CWin.Driver1C
	{

	/// <summary>
	/// CONNECTED is defined as START, so both are 0 and compare equal.
	/// </summary>
	public enum INVOKE_CONNECT {START, STOP, CONNECTED = START};


	public delegate void ActiveSyncDetectCallbackDelegate(INVOKE_CONNECT reason);
	// обьявили делегат


	internal enum ErrorCode { 
		/// <summary>
		/// The codes run 0 through 7 in order, and UnexpectedError is fixed at 255.
		/// </summary>
		OK = 0, AlreadyOpen, ActiveSyncConnectError, DeviceNotConnected, DatabaseIsLocked, DatabaseNoData, DuplicateBarcode, DuplicateItemId, UnexpectedError = 255
	};

	[
	Guid("AB634001-F13D-11d0-A459-004095E1DAEA")
	,InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
	]
	public interface IInitDone 
	{
		void Init([MarshalAs(UnmanagedType.IDispatch)] object connection);
		void Done();
		void GetInfo([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] ref object[] info);
	}

}
