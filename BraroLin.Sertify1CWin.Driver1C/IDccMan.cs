/*
 * Declares an IUnknown COM interface by its IID. A caller registers a sink with Advise and keeps
 * the returned context to pass to Unadvise. It can also open the settings window, toggle
 * auto-connect, connect or disconnect, and set a status icon.
 */
using System;
using System.Runtime.InteropServices;

namespace BraroLin.Sertify1CWin.Driver1C
	{
	/// <summary>
	/// On an IUnknown interface, calls bind by member order, so the methods must keep this order.
	/// </summary>
	[Guid("a7b88841-a812-11cf-8011-00a0c90a8f78")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

		internal interface IDccMan
		{
			void Advise(IDccManSink pDccSink, ref int pdwContext);
			void Unadvise(int dwContext);
			void ShowCommSettings();                                                   // Отобразить окно настройки связи

			void AutoconnectEnable();                                                  // Включает авто-коннект
			void AutoconnectDisable();                                                 // Отключает авто-коннект

			void ConnectNow();                                                         // Выполняет установку соединения
			void DisconnectNow();                                                      // Выполняет разрыв соединения

			void SetIconDataTransferring();
			void SetIconNoDataTransferring();
			void SetIconError();
		}
	}
