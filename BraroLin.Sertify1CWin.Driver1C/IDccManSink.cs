using System;
using System.Runtime.InteropServices;

namespace BraroLin.Sertify1CWin.Driver1C
	{
	/// <summary>
	/// Sink that IDccMan.Advise takes; ActiveSync calls it on connection events.
	/// Members must keep this exact order because IUnknown interfaces are called by vtable slot.
	/// </summary>
	[Guid("a7b88840-a812-11cf-8011-00a0c90a8f78")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IDccManSink
		{
			[PreserveSig] int OnLogIpAddr(int dwIpAddr);
			[PreserveSig] int OnLogTerminated();
			[PreserveSig] int OnLogActive();
			[PreserveSig] int OnLogInactive();
			[PreserveSig] int OnLogAnswered();
			[PreserveSig] int OnLogListen();
			[PreserveSig] int OnLogDisconnection();
			[PreserveSig] int OnLogError();
		}
	}
