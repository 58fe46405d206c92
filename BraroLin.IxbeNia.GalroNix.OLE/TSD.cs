/*
 * Connects a desktop host to a handheld terminal and gives it cursor-style access to the
 * terminal's database. A list of terminal access protocols is tried until one connects. The
 * terminal's database is then copied to a local temporary file, loaded into a DataSet through
 * provider-specific adapters, and edited by selecting a current table and row and getting or
 * setting fields. Finally the file is saved, compacted and copied back to the terminal. The
 * expected call order is InitComm, ReadAll or ReadCollectedData, SetCurrentTable, MoveToRecord or
 * AddRecord, GetField or SetField, WriteAll or FlushTable, and CloseComm. The connection, DataSet,
 * cursor and last-error fields are static and shared by every instance, while the chosen protocol
 * and the connected flag belong to each instance. Terminal notifications arrive through protocol
 * events and are forwarded both to this instance's .NET events and to the first registered
 * external callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// Registered for COM under the ProgId GalroNix.TSD. Because of ClassInterfaceType.None, COM
	/// clients see only ITSD as the default interface, with ITSDEvents as the source interface for
	/// the three public events.
	/// </summary>
	[ComVisible(true)]
	[Guid("8B947264-5F5D-4b34-974A-240A21416510")]
	[ProgId("GalroNix.TSD")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(ITSD))]
	[ComSourceInterfaces(typeof(ITSDEvents))]
	[Description("BRAROLIN: IXBENIA Standart, OLE-компонента для взаимодействия с ТСД")]
	public class TSD : ITSD, IInitDone, INativeTsd
	{
		#region Private members

		/// <summary>
		/// Each instance starts with its own list from GetAvailableAccessProtocols. StartListening
		/// rebuilds the list and drops protocols whose StartListening throws, so InitComm, LinkTest
		/// and Port only work with the protocols that remain.
		/// </summary>
		private List<ITerminalAccess> _allAccessProtocols = GetAvailableAccessProtocols();
		/// <summary>
		/// The last code and message are static, so any call on any instance overwrites what
		/// another instance's caller would read through КодОшибки and ОписаниеОшибки.
		/// </summary>
		private static ErrorCode _lastResult;
		private static string _errorDesc;
		/// <summary>
		/// Holds the full path of the assembly file, set in the static constructor. The .config
		/// file and translation files are looked up relative to it.
		/// </summary>
		internal static string DllPath { get; private set; }
		/// <summary>
		/// Becomes true once a SqlCeConnection has been constructed. After that, InitData no longer
		/// tries the directory search for native libraries and rethrows any error.
		/// </summary>
		private static bool _sqlceDllsLoaded = false;
		/// <summary>
		/// Instance field initializers run after static fields are initialised, so the first object
		/// gets 1, the second 2, and so on. The number appears only in the IInitDone log lines.
		/// </summary>
		private readonly int _instanceNumber = ++_instanceCount;
		/// <summary>
		/// Null means no database has been read or it has been closed. SetCurrentTable,
		/// MoveToRecord, GetField, SetField and similar members check this and report NoDbRead.
		/// </summary>
		private static DbConnection _connection;
		/// <summary>
		/// These are set by InitData to match the driver of the current protocol, so the
		/// adapter-building code stays provider-neutral.
		/// </summary>
		private static DataAdapterFactory _dataAdapterFactory = null;
		private static ParameterFactory _parameterFactory = null;
		/// <summary>
		/// The temporary file path is created on the first ReadAll, reused by later reads and
		/// writes, and deleted and reset to null by CloseComm.
		/// </summary>
		private static string _databaseFileName = null;
		/// <summary>
		/// InitData replaces this DataSet with a new one each time it runs. The table fields below
		/// point into it, and each table is paired by name with an adapter in _adapters.
		/// </summary>
		private static DataSet _dataset;
		private static DataTable _unitsTable;
		private static DataTable _nomenclatureTable;
		private static DataTable _documentsTable;
		private static DataTable _eventsTable;
		private static DataTable _weightcodeMasksTable;
		private static DataTable _cellsTable;
		private static DataTable _collectedDataTable;
		private static DataTable _documentHeadsTable;
		private static DataTable _photosTable;
		private static DataTable _documentSerialsTable;
		/// <summary>
		/// Holds the JPEG files that ReadAll extracts from photo chunks. CloseComm deletes them and
		/// clears the list.
		/// </summary>
		private static readonly List<string> _tempPhotoFiles = new List<string>();
		private static Dictionary<string, DbDataAdapter> _adapters;
		/// <summary>
		/// Cursor state shared by all instances. SetCurrentTable sets the table, and MoveToRecord
		/// or AddRecord set the row. GetField and SetField work on the row.
		/// </summary>
		private static DataTable _currentTable;
		private static DataRow _currentRow;
		private ITerminalAccess accessProtocol;
		private bool connectionInitialized;
		/// <summary>
		/// Only the first entry is ever invoked, through the ExternalEvent property. Each instance
		/// adds at most one entry and remembers it in _instanceExternalEvent so it can remove that
		/// same delegate later.
		/// </summary>
		private static readonly List<ExternalEventDelegate> _externalEvents = new List<ExternalEventDelegate>();
		private ExternalEventDelegate _instanceExternalEvent;
		private static ILog _log;
		private static int _instanceCount = 0;
		private string _locale;

		#endregion

		#region Communications and network events

		/// <summary>
		/// The order matters. After trying the current protocol, InitComm and LinkTest try the
		/// others in this order, and the Port getter returns the port of the first protocol that is
		/// an ISocketProtocol.
		/// </summary>
		private static List<ITerminalAccess> GetAvailableAccessProtocols()
		{
			return new List<ITerminalAccess>
			{
				TcpTerminalAccess.Instance(),
				TerminalAccess.AndroidMassStorage.AndroidMassStorageAccess.Instance(),
				TerminalAccess.AndroidMassStorage.AndroidAdbAccess.Instance(),
			};
		}

		/// <summary>
		/// Raised from AccessProtocol_EventNotify when a subscribed protocol reports a scan. The
		/// two connection events below share one delegate type and are raised from the
		/// AccessProtocol_Terminal* handlers.
		/// </summary>
		public event EventNotifyDelegate EventNotify;

		public event TerminalConnectedDelegate TerminalConnected;

		public event TerminalConnectedDelegate TerminalDisconnected;

		#endregion

		#region Static members

		/// <summary>
		/// Runs once before the type is first used. File.Open with FileMode.Open throws if the
		/// .config file next to the DLL is missing. An exception escaping a static constructor
		/// makes the whole type unusable for the rest of the process.
		/// </summary>
		static TSD()
		{
			DllPath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
			using(FileStream config = File.Open(DllPath + ".config", FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				XmlConfigurator.Configure(config);
			}
			_log = LogManager.GetLogger(typeof(TSD));

			// Registry.GetValue returns null when the key or value is absent, and the cast turns a
			// non-string value into null. In both cases no translation file is loaded. For
			// example, the value "en" selects GalroNix.en.txt in the DLL's folder, and only if
			// that file exists.
			string language = Registry.GetValue(Consts.RegPathFull, "Language", null) as string;
			if (!String.IsNullOrEmpty(language))
			{
				string translationFile = Path.Combine(
					Path.GetDirectoryName(DllPath),
					String.Format("GalroNix.{0}.txt", language));
				if (File.Exists(translationFile))
					TranslationTools.SetLanguageFile(translationFile);
			}
			
			_log.DebugFormat("Версия OLE-компоненты: {0}", Assembly.GetExecutingAssembly().GetName().Version);
			_log.DebugFormat("System.Data.SqlServerCe: {0}", typeof(SqlCeConnection).Assembly.GetName().Version);
		}

		/// <summary>
		/// Central recorder of the last result, returning the code so callers can write return
		/// HandleError(...). An OK call is not logged but still replaces the previous code and
		/// message; through the code-only overload the message becomes empty.
		/// </summary>
		private static ErrorCode HandleError(string Message, ErrorCode Code)
		{
			if (Code != ErrorCode.OK)
				_log.Warn(Message);
			_lastResult = Code;
			_errorDesc = Message;
			return Code;
		}

		/// <summary>
		/// Logs the full exception, then keeps the caller's code and wraps the exception message in
		/// the translated internal-error template.
		/// </summary>
		private static ErrorCode HandleError(Exception x, ErrorCode Code)
		{
			_log.Warn("HandleError (Code = " + Code + "):", x);

			return HandleError(String.Format(TranslationTools.Translate("Внутренняя ошибка: {0}"), x.Message), Code);
		}

		/// <summary>
		/// Maps a code to its translated default text. Codes without a case use the enum member
		/// name as their message.
		/// </summary>
		private static ErrorCode HandleError(ErrorCode Code)
		{
			string Message = String.Empty;

			switch (Code)
			{
				case ErrorCode.OK:
					Message = String.Empty;
					break;
				case ErrorCode.NotInitialized:
					Message = TranslationTools.Translate("RAPI-соединение не подключено, вызовите функцию УстановитьСоединение.");
					break;
				case ErrorCode.RAPIError:
					Message = TranslationTools.Translate("Ошибка при работе с RAPI-соединением.");
					break;
				case ErrorCode.InternalError:
					Message = TranslationTools.Translate("Внутренняя ошибка программы");
					break;
				case ErrorCode.MethodParamError:
					Message = TranslationTools.Translate("Неверный аргумент");
					break;
				case ErrorCode.MethodCallError:
					Message = TranslationTools.Translate("Ошибка вызова функции");
					break;
				case ErrorCode.NoDbRead:
					Message = TranslationTools.Translate("Требуется считать базу данных целиком; вызовите функцию СчитатьВсё.");
					break;
				default:
					Message = Code.ToString();
					break;
			}

			return HandleError(Message, Code);
		}

		/// <summary>
		/// A TSDException keeps its own error code. When its message is empty, the default text for
		/// that code is used instead.
		/// </summary>
		private ErrorCode HandleError(TSDException x)
		{
			if (String.IsNullOrEmpty(x.Message))
				return HandleError(x.ErrorCode);
			else
				return HandleError(x.Message, x.ErrorCode);
		}

		/// <summary>
		/// Dispatcher for caught exceptions. A TSDException keeps its code, and any other exception
		/// becomes InternalError with its raw message, without the template used by the
		/// two-argument Exception overload.
		/// </summary>
		private ErrorCode HandleError(Exception x)
		{
			_log.Warn("HandleError:", x);

			if (x is TSDException)
				return HandleError((TSDException)x);

			return HandleError(x.Message, ErrorCode.InternalError);
		}
		#endregion

		#region Connection

		/// <summary>
		/// Parameterless constructor, as COM activation needs. It hooks up the protocols
		/// immediately through StartListening.
		/// </summary>
		public TSD()
			: this(true)
		{

		}

		/// <summary>
		/// Passing false creates the object without subscribing to or starting any protocol;
		/// StartListening or НачатьСвязь can do that later. Date values are returned as DateTime
		/// until ConvertDateToString is set.
		/// </summary>
		public TSD(bool startListening)
		{
			ConvertDateToString = false;
			if (startListening)
				StartListening();
		}

		/// <summary>
		/// If the host object implements IAsyncEvent, its ExternalEvent call is wrapped in a
		/// delegate that reports success as true and logs and returns false on any exception.
		/// SetExternalEventDelegate then replaces whatever callback this instance had registered.
		/// </summary>
		void IInitDone.Init(object connection)
		{
			_log.DebugFormat("IInitDone.Init ({0})", _instanceNumber);
			var clientConnection = connection as IAsyncEvent;
			if (clientConnection != null)
			{
				var externalEvent = new ExternalEventDelegate((source, message, data) =>
				{
					try
					{
						clientConnection.ExternalEvent(source, message, data);
						return true;
					}
					catch (Exception x)
					{
						_log.Warn("Исключение в IAsyncEvent.ExternalEvent", x);
						return false;
					}
				});
				SetExternalEventDelegate(externalEvent);
			}
		}

		/// <summary>
		/// Removes only this instance's callback from the shared list. If it was first, the next
		/// registered callback takes over in ExternalEvent.
		/// </summary>
		void IInitDone.Done()
		{
			_log.DebugFormat("IInitDone.Done ({0})", _instanceNumber);
			if (_instanceExternalEvent != null)
			{
				_externalEvents.Remove(_instanceExternalEvent);
				_instanceExternalEvent = null;
			}
		}

		/// <summary>
		/// Writes only the first element of the array the caller supplies.
		/// </summary>
		void IInitDone.GetInfo(ref object[] info)
		{
			info[0] = 2000;
		}

		/// <summary>
		/// The Russian-named members here forward to English-named twins, so each behaviour is
		/// implemented once.
		/// </summary>
		public ErrorCode КодОшибки
		{
			get { return LastResult; }
		}

		/// <summary>
		/// Reflects the most recent HandleError call from any instance, because _lastResult is
		/// static.
		/// </summary>
		public ErrorCode LastResult
		{
			get { return _lastResult; }
		}

		public string ОписаниеОшибки
		{
			get { return ErrorDesc; }
		}

		public string ErrorDesc
		{
			get { return _errorDesc; }
		}

		/// <summary>
		/// Устанавливает связь между компьютером и КПК.
		/// </summary>
		/// <remarks>
		/// Данная функция обязательно должна быть вызвана прежде, чем будут выполнятся любые другие функции.
		/// По завершении работы с КПК следует вызвать ЗакрытьСоединение.
		/// Повторные вызовы этой функции без закрытия соединения игнорируются.
		/// Компонента сама перебирает доступные протоколы и устанавливает соединение с КПК.
		/// </remarks>
		public ErrorCode УстановитьСоединение()
		{
			return InitComm();
		}

		/// <summary>
		/// If this instance is already connected, the call returns OK without contacting the
		/// terminal. Otherwise it first retries the protocol remembered from an earlier session,
		/// then the rest of the list in order, skipping that one. Each failure passes through
		/// HandleError, so after a total failure the last protocol's error is what callers see.
		/// </summary>
		public ErrorCode InitComm()
		{
			try
			{
				if (connectionInitialized)
					return HandleError(ErrorCode.OK);

				// This is the result if no protocol is tried at all, for example when the list is
				// empty and no protocol was chosen before.
				ErrorCode lastErrorCode = ErrorCode.InternalError;

				if (accessProtocol != null)
				{
					try
					{
						accessProtocol.InitComm();
						connectionInitialized = true;
						_log.Debug("InitComm: подключено по протоколу " + accessProtocol.GetType().Name);
						return HandleError(ErrorCode.OK);
					}
					catch (Exception x)
					{
						lastErrorCode = HandleError(x);
					}
				}

				// The previously used protocol is captured before the loop so that it is skipped,
				// because it has already been tried just above.
				ITerminalAccess protocolToTest = accessProtocol;
				foreach (ITerminalAccess protocol in _allAccessProtocols)
				{
					if (protocol != protocolToTest)
					{
						try
						{
							protocol.InitComm();
							accessProtocol = protocol;
							connectionInitialized = true;
							_log.Debug("InitComm: подключено по протоколу " + accessProtocol.GetType().Name);
							return HandleError(ErrorCode.OK);
						}
						catch (Exception x)
						{
							lastErrorCode = HandleError(x);
						}
					}
				}

				return lastErrorCode;
			}
			catch (Exception x)
			{
				return HandleError(x);
			}
		}

		#region Event handlers

		/// <summary>
		/// Static so that StartListening's remove-then-add keeps a single subscription per
		/// protocol, however many instances exist. It sends Consts.AppName, "TerminalConnected" and
		/// empty data to the first registered callback.
		/// </summary>
		private static void RaiseTerminalConnectedExternalEvent(object sender, EventArgs e)
		{
			_log.Debug("TerminalConnected");
			if (ExternalEvent != null)
				ExternalEvent(Consts.AppName, "TerminalConnected", string.Empty);
		}

		/// <summary>
		/// Exceptions from the COM event sinks are swallowed so they never propagate back into the
		/// protocol that raised the event.
		/// </summary>
		private void AccessProtocol_TerminalConnected(object sender, EventArgs e)
		{
			if (TerminalConnected != null)
			{
				try { TerminalConnected(); }
				catch { }
			}
		}

		private static void RaiseTerminalDisconnectedExternalEvent(object sender, EventArgs e)
		{
			_log.Debug("TerminalDisconnected");
			if (ExternalEvent != null)
				ExternalEvent(Consts.AppName, "TerminalDisconnected", string.Empty);
		}

		private void AccessProtocol_TerminalDisconnected(object sender, EventArgs e)
		{
			if (TerminalDisconnected != null)
			{
				try { TerminalDisconnected(); }
				catch { }
			}
		}

		/// <summary>
		/// The external data string has six CRLF-separated fields in a different order from the log
		/// line: barcode, code, document, cell, quantity, serial. For example, barcode 4600001,
		/// code A1, document D7, cell C1, quantity 2 and an empty serial give
		/// "4600001\r\nA1\r\nD7\r\nC1\r\n2\r\n".
		/// </summary>
		private static void RaiseEventNotifyExternalEvent(IEventData data)
		{
			_log.DebugFormat(
				"EventNotify(document=\"{0}\", nomenclatureBarcode=\"{1}\", nomenclatureCode=\"{2}\", cell=\"{3}\", quantity={4}, serialNumber=\"{5}\")",
				data.Document,
				data.NomenclatureBarcode,
				data.NomenclatureCode,
				data.Cell,
				data.Quantity,
				data.SerialNumber);
			if (ExternalEvent != null)
				ExternalEvent(
					Consts.AppName,
					"EventNotify",
					string.Format(
					"{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n{5}",
						data.NomenclatureBarcode,
						data.NomenclatureCode,
						data.Document,
						data.Cell,
						data.Quantity,

						data.SerialNumber));
		}

		/// <summary>
		/// Unlike the connection handlers, exceptions thrown by EventNotify subscribers are not
		/// caught here.
		/// </summary>
		private void AccessProtocol_EventNotify(IEventData data)
		{
			if (EventNotify != null)
				EventNotify(data);
		}
		#endregion

		/// <summary>
		/// Закрывает соединение между компьютером и КПК.
		/// </summary>
		/// <remarks>
		/// Задача функции - закрыть связь между компьютером и КПК.
		/// Все дальнейшие действия (запись файлов, АвтоЗагрузка и т.п.) уже не будут выполняться.
		/// Таким образом, для успешного завершения загрузки данных в КПК, функция ЗакрытьСоединение должна быть вызвана последней.
		/// </remarks>
		public ErrorCode ЗакрытьСоединение()
		{
			return CloseComm();
		}

		/// <summary>
		/// Closes the protocol, disposes the adapters, DataSet and connection, and clears the
		/// cursor. It then deletes the temporary database and photo files. Deletion failures are
		/// only logged, so the call still returns OK. Calling it when not connected returns OK and
		/// does nothing.
		/// </summary>
		public ErrorCode CloseComm()
		{
			try
			{
				if (connectionInitialized == false)
					return HandleError(ErrorCode.OK);

				connectionInitialized = false;

				accessProtocol.CloseComm();

				CloseConnection();
				_currentTable = null;
				_currentRow = null;

				try
				{
					// File.Exists returns false for a null path, so closing without a prior
					// ReadAll skips the delete.
					if (File.Exists(_databaseFileName))
						File.Delete(_databaseFileName);
				}
				catch(Exception x)
				{
					_log.Warn("Ошибка при удалении временного файла базы данных.", x);
				}
				// Resetting the name makes the next ReadAll create a fresh temporary file.
				_databaseFileName = null;

				foreach (string tempFile in _tempPhotoFiles)
				{
					try
					{
						if (File.Exists(tempFile))
							File.Delete(tempFile);
					}
					catch (Exception x)
					{
						_log.Warn("Ошибка при удалении временного файла фотографии.", x);
					}
				}
				_tempPhotoFiles.Clear();
				_photosTable = null;

				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x);
			}
		}

		/// <summary>
		/// Проверяет связь с КПК.
		/// </summary> 
		/// <remarks>
		/// Данная функция может использоваться для проверки уже установленного соединения.
		/// Если функция возвращает ErrorCode.OK, то связь с КПК установлена и проверена.
		/// Любой другой код свидетельствует об ошибке (например, в случае, если связь оборвалась).
		/// </remarks>
		public ErrorCode ПроверкаСвязи()
		{
			return LinkTest();
		}

		/// <summary>
		/// Uses the same protocol order as InitComm but changes neither accessProtocol nor the
		/// connected flag. An OK from any protocol counts as success, and no InitComm is required
		/// beforehand.
		/// </summary>
		public ErrorCode LinkTest()
		{
			ErrorCode lastErrorCode = ErrorCode.InternalError;

			if (accessProtocol != null)
			{
				try
				{
					accessProtocol.LinkTest();
					return HandleError(ErrorCode.OK);
				}
				catch (Exception x)
				{
					lastErrorCode = HandleError(x);
				}
			}

			ITerminalAccess protocolToTest = accessProtocol;
			foreach (ITerminalAccess protocol in _allAccessProtocols)
			{
				if (protocol != protocolToTest)
				{
					try
					{
						protocol.LinkTest();
						return HandleError(ErrorCode.OK);
					}
					catch (Exception x)
					{
						lastErrorCode = HandleError(x);
					}
				}
			}

			return lastErrorCode;
		}

		/// <summary>
		/// Модель КПК.
		/// </summary>
		/// <remarks>
		/// Данная процедура может быть использована для определения подключенного КПК.
		/// </remarks>
		public string МодельТерминала
		{
			get { return TerminalModel; }
		}

		/// <summary>
		/// The terminal property getters share one pattern. They need a connection and return null
		/// or -1 as a failure marker. OK is recorded before the protocol call, so an exception from
		/// that call overwrites it with the real error.
		/// </summary>
		public string TerminalModel
		{
			get
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return null;
				}

				try
				{
					HandleError(ErrorCode.OK);
					return accessProtocol.TerminalModel;
				}
				catch (Exception x)
				{
					HandleError(x);
					return null;
				}
			}
		}

		public int СвободноПамяти
		{
			get { return AvailableMemory; }
		}

		/// <summary>
		/// -1 means not connected or the protocol call failed; the code explains which.
		/// </summary>
		public int AvailableMemory
		{
			get
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return -1;
				}

				try
				{
					HandleError(ErrorCode.OK);
					return accessProtocol.AvailableMemory;
				}
				catch (Exception x)
				{
					HandleError(x);
					return -1;
				}
			}
		}

		/// <summary>
		/// Серийный номер КПК.
		/// </summary>
		public string СерийныйНомер
		{
			get { return SerialNumber; }
		}

		public string SerialNumber
		{
			get
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return null;
				}

				try
				{
					HandleError(ErrorCode.OK);
					return accessProtocol.SerialNumber;
				}
				catch (Exception x)
				{
					HandleError(x);
					return null;
				}
			}
		}

		public string ДатаТСД
		{
			get { return TerminalDate; }
			set { TerminalDate = value; }
		}

		/// <summary>
		/// The date travels as a string in both directions; its format is whatever the protocol
		/// produces and accepts.
		/// </summary>
		public string TerminalDate
		{
			get
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return null;
				}

				try
				{
					HandleError(ErrorCode.OK);
					return accessProtocol.TerminalDate;
				}
				catch (Exception x)
				{
					HandleError(x);
					return null;
				}
			}

			set
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return;
				}

				try
				{
					HandleError(ErrorCode.OK);
					accessProtocol.TerminalDate = value;
				}
				catch (Exception x)
				{
					HandleError(x);
				}
			}
		}

		public string ТекстТСД
		{
			get { return TerminalTagText; }
			set { TerminalTagText = value; }
		}

		/// <summary>
		/// Same pattern as TerminalDate, with both the read value and the written value logged.
		/// </summary>
		public string TerminalTagText
		{
			get
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return null;
				}

				try
				{
					HandleError(ErrorCode.OK);
					string result = accessProtocol.TerminalTagText;
					_log.Debug("Считан TerminalTagText: " + result);
					return result;
				}
				catch (Exception x)
				{
					HandleError(x);
					return null;
				}
			}

			set
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return;
				}

				try
				{
					HandleError(ErrorCode.OK);
					_log.Debug("Установка TerminalTagText: " + value);
					accessProtocol.TerminalTagText = value;
				}
				catch (Exception x)
				{
					HandleError(x);
				}
			}
		}

		/// <summary>
		/// Считывает всю информацию с КПК.
		/// </summary>
		/// <remarks>
		/// Данная функция считывает базу данных с КПК и сохраняет ее в виде таблиц в памяти.
		/// </remarks>
		public ErrorCode СчитатьВсё()
		{
			return ReadAll();
		}

		/// <summary>
		/// Needs _databaseFileName to point at a database file already copied from the terminal,
		/// and CloseConnection to have run, because it overwrites the static connection, adapters
		/// and tables. The driver type of the current protocol chooses SQL CE or SQLite, and any
		/// other type throws.
		/// </summary>
		private void InitData()
		{
			if (accessProtocol.DatabaseDriver == DatabaseDriverType.SqlCe)
			{
				// The path is quoted with single quotes inside the SQL CE connection string.
				string connectionString = String.Format("Data Source='{0}'", _databaseFileName);

				try
				{
					_connection = new SqlCeConnection(connectionString);
					_sqlceDllsLoaded = true;
				}
				catch (Exception x)
				{
					// The fallback runs only on the first load attempt and only for these two
					// exception types. Any other exception, or any failure after a successful
					// load, is rethrown unchanged.
					if (!_sqlceDllsLoaded
						&& (
							x is SqlCeException
							|| x is DllNotFoundException
						))
					{
						_log.Warn("Ошибка при открытии базы, пробуем найти SQL CE native dll в папке OLE-компоненты...", x);
						// The current directory is temporarily switched to the component's folder,
						// so native libraries found through the current directory come from there.
						// The finally block restores it even when both attempts fail.
						string currDir = Directory.GetCurrentDirectory();
						string dllDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

						Directory.SetCurrentDirectory(dllDir);
						_log.DebugFormat("Поиск в каталоге {0}", dllDir);
						try
						{
							try
							{
								// Сначала пробуем загрузить нативные dll из текущего каталога.
								_connection = new SqlCeConnection(connectionString);
							}
							catch
							{
								// Если не получилось, пробуем загрузить из архитектурно-зависимых подкаталогов.
								string subDir = Path.Combine(dllDir, IntPtr.Size == 8 ? Consts.x64subdir : Consts.x86subdir);
								Directory.SetCurrentDirectory(subDir);
								_log.DebugFormat("Поиск в каталоге {0}", subDir);
								_connection = new SqlCeConnection(connectionString);
							}
						}
						finally
						{
							Directory.SetCurrentDirectory(currDir);
						}
						_sqlceDllsLoaded = true;
						_log.Info("SQL CE native dll загружены.");
					}
					else
						throw;
				}

				_dataAdapterFactory = () => new SqlCeDataAdapter();
				_parameterFactory = () => new SqlCeParameter();
			}
			else if (accessProtocol.DatabaseDriver == DatabaseDriverType.Sqlite)
			{
				// JournalMode Off makes SQLite write no rollback journal file beside the temporary
				// database.
				var connectionStringBuilder = new SQLiteConnectionStringBuilder
				{
					DataSource = _databaseFileName,
					JournalMode = SQLiteJournalModeEnum.Off,
				};

				_connection = new SQLiteConnection(connectionStringBuilder.ToString());
				_dataAdapterFactory = () => new SQLiteDataAdapter();
				_parameterFactory = () => new SQLiteParameter();
			}
			else
			{
				throw new Exception(String.Format("Провайдер {0} не поддерживается.", accessProtocol.DatabaseDriver));
			}

			// The connection is opened once and stays open. Fill, the transactions in CommitAll
			// and FlushTable, and ClearTable's direct commands all run on it.
			_connection.Open();
			_dataset = new DataSet();

			// Units has insert and delete commands only. Its delete is keyed by IdNom, so deleting
			// one Units row removes every unit of that nomenclature in the database.
			var unitsAdapter = CreateDataAdapter();
			unitsAdapter.SelectCommand = CreateCommand("select IDNOM, UnitBarcode, Coef from Units", _connection);
			unitsAdapter.InsertCommand = CreateCommand("insert into Units(IDNOM, UnitBarcode, Coef) values(@IDNOM, @UnitBarcode, @Coef)", _connection);
			unitsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IDNOM", DbType.Int64, 0, "IDNOM"));
			unitsAdapter.InsertCommand.Parameters.Add(CreateParameter("@UnitBarcode", DbType.String, 256, "UnitBarcode"));
			unitsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Coef", DbType.Int32, 0, "Coef"));
			unitsAdapter.DeleteCommand = CreateCommand("delete from Units where IdNom = @IdNom", _connection);
			unitsAdapter.DeleteCommand.Parameters.Add(CreateParameter("@IdNom", DbType.Int64, 0, "IdNom"));

			// Inserts leave ID to the database. The new IDs appear after CommitAll or FlushTable
			// clears and refills the table.
			var nomenclatureAdapter = CreateDataAdapter();
			nomenclatureAdapter.SelectCommand = CreateCommand("select ID, Barcode, Name, Price, NomenclatureCode, IsMarked from Nomenclature", _connection);
			nomenclatureAdapter.InsertCommand = CreateCommand("insert into Nomenclature(Barcode, Name, Price, NomenclatureCode, IsMarked) values(@Barcode, @Name, @Price, @NomenclatureCode, @IsMarked)", _connection);
			nomenclatureAdapter.InsertCommand.Parameters.Add(CreateParameter("@Barcode", DbType.String, 256, "Barcode"));
			nomenclatureAdapter.InsertCommand.Parameters.Add(CreateParameter("@Name", DbType.String, 256, "Name"));
			nomenclatureAdapter.InsertCommand.Parameters.Add(CreateParameter("@Price", DbType.Decimal, 0, "Price"));
			nomenclatureAdapter.InsertCommand.Parameters.Add(CreateParameter("@NomenclatureCode", DbType.String, 20, "NomenclatureCode"));
			nomenclatureAdapter.InsertCommand.Parameters.Add(CreateParameter("@IsMarked", DbType.Boolean, 0, "IsMarked"));
			nomenclatureAdapter.UpdateCommand = CreateCommand("update Nomenclature set Barcode = @Barcode, Name = @Name, Price = @Price, NomenclatureCode = @NomenclatureCode, IsMarked = @IsMarked where ID = @ID", _connection);
			nomenclatureAdapter.UpdateCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));
			nomenclatureAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Barcode", DbType.String, 256, "Barcode"));
			nomenclatureAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Name", DbType.String, 256, "Name"));
			nomenclatureAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Price", DbType.Decimal, 0, "Price"));
			nomenclatureAdapter.UpdateCommand.Parameters.Add(CreateParameter("@NomenclatureCode", DbType.String, 20, "NomenclatureCode"));
			nomenclatureAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IsMarked", DbType.Boolean, 0, "IsMarked"));
			nomenclatureAdapter.DeleteCommand = CreateCommand("delete from Nomenclature where ID = @ID", _connection);
			nomenclatureAdapter.DeleteCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));

			// Rows inserted through this adapter always get CreatedOnTSD = 0. The update command
			// leaves that column as it is.
			var documentsAdapter = CreateDataAdapter();
			documentsAdapter.SelectCommand = CreateCommand("select ID, IDNOM, Total, DocNum, AllowSurplus, RowNumber, Price from Documents", _connection);
			documentsAdapter.InsertCommand = CreateCommand("insert into Documents(IDNOM, Total, DocNum, CreatedOnTSD, AllowSurplus, RowNumber, Price) values(@IDNOM, @Total, @DocNum, 0, @AllowSurplus, @RowNumber, @Price)", _connection);
			documentsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IDNOM", DbType.Int64, 0, "IDNOM"));
			documentsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Total", DbType.Decimal, 0, "Total"));
			documentsAdapter.InsertCommand.Parameters.Add(CreateParameter("@DocNum", DbType.String, 200, "DocNum"));
			documentsAdapter.InsertCommand.Parameters.Add(CreateParameter("@AllowSurplus", DbType.Boolean, 0, "AllowSurplus"));
			documentsAdapter.InsertCommand.Parameters.Add(CreateParameter("@RowNumber", DbType.String, 200, "RowNumber"));
			documentsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Price", DbType.Decimal, 0, "Price"));
			documentsAdapter.UpdateCommand = CreateCommand("update Documents set IDNOM = @IDNOM, Total = @Total, DocNum = @DocNum, AllowSurplus = @AllowSurplus, RowNumber = @RowNumber, Price = @Price where ID = @ID", _connection);
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IDNOM", DbType.Int64, 0, "IDNOM"));
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Total", DbType.Decimal, 0, "Total"));
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@DocNum", DbType.String, 200, "DocNum"));
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@AllowSurplus", DbType.Boolean, 0, "AllowSurplus"));
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@RowNumber", DbType.String, 200, "RowNumber"));
			documentsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Price", DbType.Decimal, 0, "Price"));
			documentsAdapter.DeleteCommand = CreateCommand("delete from Documents where ID = @ID", _connection);
			documentsAdapter.DeleteCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));

			var eventsAdapter = CreateDataAdapter();
			// Events are read in TimeStamp order, so record numbers used by MoveToRecord follow
			// scan time. Price is selected but not written by the insert or update.
			eventsAdapter.SelectCommand = CreateCommand("select ID, IDDOC, IDNOM, IdDocSerial, TimeStamp, IDCELL, Quantity, Serial, Price from Events order by TimeStamp", _connection);
			eventsAdapter.InsertCommand = CreateCommand("insert into Events(IDDOC, IDNOM, IdDocSerial, TimeStamp, IDCELL, Quantity, Serial) values(@IDDOC, @IDNOM, @IdDocSerial, @TimeStamp, @IDCELL, @Quantity, @Serial)", _connection);
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IDDOC", DbType.Int64, 0, "IDDOC"));
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IDNOM", DbType.Int64, 0, "IDNOM"));
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IdDocSerial", DbType.Int64, 0, "IdDocSerial"));
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@TimeStamp", DbType.DateTime, 0, "TimeStamp"));
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IDCELL", DbType.Int64, 0, "IDCELL"));
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Quantity", DbType.Decimal, 0, "Quantity"));
			eventsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Serial", DbType.String, 256, "Serial"));
			eventsAdapter.UpdateCommand = CreateCommand("update Events set IDDOC = @IDDOC, IDNOM = @IDNOM, IdDocSerial = @IdDocSerial, TimeStamp = @TimeStamp, IDCELL = @IDCELL, Quantity = @Quantity, Serial = @Serial where ID = @ID", _connection);
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IDDOC", DbType.Int64, 0, "IDDOC"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IDNOM", DbType.Int64, 0, "IDNOM"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IdDocSerial", DbType.Int64, 0, "IdDocSerial"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@TimeStamp", DbType.DateTime, 0, "TimeStamp"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IDCELL", DbType.Int64, 0, "IDCELL"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Quantity", DbType.Decimal, 0, "Quantity"));
			eventsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Serial", DbType.String, 256, "Serial"));
			eventsAdapter.DeleteCommand = CreateCommand("delete from Events where ID = @ID", _connection);
			eventsAdapter.DeleteCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));

			// Masks can only be added through the adapter, because there is no update or delete
			// command.
			var weightcodeMasksAdapter = CreateDataAdapter();
			weightcodeMasksAdapter.SelectCommand = CreateCommand("select Mask from WeightcodeMasks", _connection);
			weightcodeMasksAdapter.InsertCommand = CreateCommand("insert into WeightcodeMasks(Mask) values(@Mask)", _connection);
			weightcodeMasksAdapter.InsertCommand.Parameters.Add(CreateParameter("@Mask", DbType.String, 256, "Mask"));

			var cellsAdapter = CreateDataAdapter();
			cellsAdapter.SelectCommand = CreateCommand("select ID, Name, CellBarcode from Cells", _connection);
			cellsAdapter.InsertCommand = CreateCommand("insert into Cells(Name, CellBarcode) values(@Name, @CellBarcode)", _connection);
			cellsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Name", DbType.String, 256, "Name"));
			cellsAdapter.InsertCommand.Parameters.Add(CreateParameter("@CellBarcode", DbType.String, 256, "CellBarcode"));
			cellsAdapter.UpdateCommand = CreateCommand("update Cells set Name = @Name, CellBarcode = @CellBarcode where ID = @ID", _connection);
			cellsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));
			cellsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@CellBarcode", DbType.String, 256, "CellBarcode"));
			cellsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Name", DbType.String, 256, "Name"));
			cellsAdapter.DeleteCommand = CreateCommand("delete from Cells where ID = @ID", _connection);
			cellsAdapter.DeleteCommand.Parameters.Add(CreateParameter("@ID", DbType.Int64, 0, "ID"));

			// A read-only join. The left outer joins keep events whose document, nomenclature or
			// cell row is missing, with nulls in those columns. CommitAll and FlushTable never
			// call Update on this table.
			var collectedDataAdapter = CreateDataAdapter();
			collectedDataAdapter.SelectCommand = CreateCommand(
				@"select
					Documents.DocNum,
					Nomenclature.Barcode,
					Events.TimeStamp,
					Cells.Name as Cell,
					Events.Quantity,
					Events.Serial,
					Nomenclature.NomenclatureCode,
					Events.Price,
					Events.IdDocSerial,
					Documents.RowNumber
				from Events
				left outer join Documents on Events.IDDOC = Documents.ID
				left outer join Nomenclature on Events.IDNOM = Nomenclature.ID
				left outer join Cells on Events.IDCELL = Cells.ID
				order by Events.TimeStamp",
				_connection);

			var documentHeadsAdapter = CreateDataAdapter();
			documentHeadsAdapter.SelectCommand = CreateCommand("select DocNum, AllowNewRows, AllowSurplus from DocumentHeads", _connection);
			// A null AllowNewRows is stored as 0. The update command writes AllowNewRows and
			// AllowSurplus, keyed by DocNum, so changing DocNum on an existing head has no
			// effect on the database.
			documentHeadsAdapter.InsertCommand = CreateCommand("insert into DocumentHeads(DocNum, AllowNewRows, AllowSurplus) values(@DocNum, coalesce(@AllowNewRows, 0), @AllowSurplus)", _connection);
			documentHeadsAdapter.InsertCommand.Parameters.Add(CreateParameter("@DocNum", DbType.String, 200, "DocNum"));
			documentHeadsAdapter.InsertCommand.Parameters.Add(CreateParameter("@AllowNewRows", DbType.Boolean, 0, "AllowNewRows"));
			documentHeadsAdapter.InsertCommand.Parameters.Add(CreateParameter("@AllowSurplus", DbType.Boolean, 0, "AllowSurplus"));
			documentHeadsAdapter.UpdateCommand = CreateCommand("update DocumentHeads set AllowNewRows = coalesce(@AllowNewRows, 0), AllowSurplus = @AllowSurplus where DocNum = @DocNum", _connection);
			documentHeadsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@DocNum", DbType.String, 200, "DocNum"));
			documentHeadsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@AllowNewRows", DbType.Boolean, 0, "AllowNewRows"));
			documentHeadsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@AllowSurplus", DbType.Boolean, 0, "AllowSurplus"));
			documentHeadsAdapter.DeleteCommand = CreateCommand("delete from DocumentHeads where DocNum = @DocNum", _connection);
			documentHeadsAdapter.DeleteCommand.Parameters.Add(CreateParameter("@DocNum", DbType.String, 200, "DocNum"));

			// Для таблицы фотографий используем только команду SELECT;
			// запись таблицы PhotoChunks не производится, т. к. в ней нет свойств, которые можно изменить через эту OLE-компоненту
			var photosAdapter = CreateDataAdapter();
			// The constant empty FileName column gives each photo row a slot that ReadAll fills
			// with the path of its extracted JPEG.
			photosAdapter.SelectCommand = CreateCommand("select ID, Comments, ItemBarcode, ItemCode, '' as FileName from Photos", _connection);

			var documentSerialsAdapter = CreateDataAdapter();
			documentSerialsAdapter.SelectCommand = CreateCommand("select Id, IdDoc, Serial from DocumentSerials", _connection);
			documentSerialsAdapter.InsertCommand = CreateCommand("insert into DocumentSerials(IdDoc, Serial) values(@IdDoc, @Serial)", _connection);
			documentSerialsAdapter.InsertCommand.Parameters.Add(CreateParameter("@IdDoc", DbType.Int32, 0, "IdDoc"));
			documentSerialsAdapter.InsertCommand.Parameters.Add(CreateParameter("@Serial", DbType.String, 256, "Serial"));
			documentSerialsAdapter.UpdateCommand = CreateCommand("update DocumentSerials set IdDoc = @IdDoc, Serial = @Serial where Id = @Id", _connection);
			documentSerialsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Id", DbType.Int32, 0, "Id"));
			documentSerialsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@IdDoc", DbType.Int32, 0, "IdDoc"));
			documentSerialsAdapter.UpdateCommand.Parameters.Add(CreateParameter("@Serial", DbType.String, 256, "Serial"));
			documentSerialsAdapter.DeleteCommand = CreateCommand("delete from DocumentSerials where Id = @Id", _connection);
			documentSerialsAdapter.DeleteCommand.Parameters.Add(CreateParameter("@Id", DbType.Int32, 0, "Id"));

			// The fill loop and CommitAll walk the tables in this order, so Units and Documents
			// are saved before Nomenclature, and Documents before Events.
			_dataset.Tables.Add(_unitsTable = new DataTable("Units"));
			_dataset.Tables.Add(_nomenclatureTable = new DataTable("Nomenclature"));
			_dataset.Tables.Add(_documentsTable = new DataTable("Documents"));
			_dataset.Tables.Add(_eventsTable = new DataTable("Events"));
			_dataset.Tables.Add(_weightcodeMasksTable = new DataTable("WeightcodeMasks"));
			_dataset.Tables.Add(_cellsTable = new DataTable("Cells"));
			_dataset.Tables.Add(_collectedDataTable = new DataTable("CollectedData"));
			_dataset.Tables.Add(_documentHeadsTable = new DataTable("DocumentHeads"));
			_dataset.Tables.Add(_photosTable = new DataTable("Photos"));
			_dataset.Tables.Add(_documentSerialsTable = new DataTable("DocumentSerials"));

			// Keys are the DataTable names, so CommitAll, FlushTable and the fill loop find each
			// table's adapter by name.
			_adapters = new Dictionary<string, DbDataAdapter>
			{
				{_unitsTable.TableName, unitsAdapter},
				{_nomenclatureTable.TableName, nomenclatureAdapter},
				{_documentsTable.TableName, documentsAdapter},
				{_eventsTable.TableName, eventsAdapter},
				{_weightcodeMasksTable.TableName, weightcodeMasksAdapter},
				{_cellsTable.TableName, cellsAdapter},
				{_collectedDataTable.TableName, collectedDataAdapter},
				{_documentHeadsTable.TableName, documentHeadsAdapter},
				{_photosTable.TableName, photosAdapter},
				{_documentSerialsTable.TableName, documentSerialsAdapter},
			};

			// The tables start without columns, and Fill creates them from each SELECT. That is
			// why the length limits below can only be set after this loop.
			foreach (DataTable table in _dataset.Tables)
				_adapters[table.TableName].Fill(table);

			// These limits drive SetField's truncation. For example, a 250-character nomenclature
			// Name is cut to its first 200 characters. Columns not listed keep MaxLength -1 and
			// are never cut.
			_nomenclatureTable.Columns["Name"].MaxLength = 200;
			_nomenclatureTable.Columns["Barcode"].MaxLength = 256;
			_nomenclatureTable.Columns["NomenclatureCode"].MaxLength = 20;
			_documentsTable.Columns["DocNum"].MaxLength = 200;
			_documentHeadsTable.Columns["DocNum"].MaxLength = 200;
			_cellsTable.Columns["Name"].MaxLength = 20;
			_cellsTable.Columns["CellBarcode"].MaxLength = 200;

			// A table chosen before stays chosen, now in the new DataSet; a record must be chosen again.
			if (_currentTable != null)
				_currentTable = _dataset.Tables[_currentTable.TableName];
			_currentRow = null;
		}

		/// <summary>
		/// Считывает всю информацию с КПК.
		/// </summary>
		public ErrorCode СчитатьВсе()
		{
			return ReadAll();
		}

		public ErrorCode ReadAll()
		{
			return ReadAll(false);
		}

		/// <summary>
		/// The whole DataSet is rebuilt from a fresh copy of the terminal database, so unsaved
		/// edits are discarded. partialDatabase is passed to the protocol, which is how
		/// ReadCollectedData differs from ReadAll.
		/// </summary>
		private ErrorCode ReadAll(bool partialDatabase)
		{
			if (connectionInitialized == false)
				return HandleError(ErrorCode.NotInitialized);

			try
			{
				if (_databaseFileName == null)
					_databaseFileName = Path.GetTempFileName();

				CloseConnection();
				accessProtocol.ReadDB(_databaseFileName, partialDatabase);
				InitData();

				// Photo extraction happens only for SQL CE databases. With SQLite, photo rows keep
				// an empty FileName.
				if (accessProtocol.DatabaseDriver == DatabaseDriverType.SqlCe)
				{
					var command = new SqlCeCommand(
						"select * from PhotoChunks where PhotoID = @ID order by Number",
						(SqlCeConnection)_connection);
					command.Parameters.Add("@ID", SqlDbType.BigInt);

					// The counter is shared across all photos in one read, so each photo takes the
					// next free name. For example, if CSW_1.jpg and CSW_2.jpg already exist, the
					// first photo becomes CSW_3.jpg and the second tries CSW_4.jpg next.
					int i = 1;
					foreach (DataRow photoRow in _photosTable.Rows)
					{
						string photoFileName;
						do
						{
							photoFileName = Path.Combine(
								Path.GetTempPath(),
								string.Format("CSW_{0}.jpg", i));
							i++;
						} while (File.Exists(photoFileName));

						// The chunks are appended in Number order to rebuild one file. A photo
						// with no chunks produces an empty file.
						command.Parameters["@ID"].Value = photoRow["ID"];
						using (SqlCeDataReader reader = command.ExecuteReader())
						{
							using (FileStream file = File.Open(photoFileName, FileMode.Create, FileAccess.Write, FileShare.Read))
							{
								while (reader.Read())
								{
									var chunk = (byte[]) reader["Data"];
									file.Write(chunk, 0, chunk.Length);
								}
							}
						}

						photoRow["FileName"] = photoFileName;
						_tempPhotoFiles.Add(photoFileName);
					}
				}

				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x);
			}
		}

		/// <summary>
		/// Записывает всю информацию на КПК.
		/// </summary>
		/// <remarks>
		/// Данная функция сохраняет изменения всех таблиц в базу данных и перезаписывает всю базу данных на КПК.
		/// </remarks>
		public ErrorCode ЗаписатьВсё()
		{
			return WriteAll();
		}

		public ErrorCode ЗаписатьВсе()
		{
			return WriteAll();
		}

		public ErrorCode WriteAll()
		{
			return WriteAll(false);
		}

		/// <summary>
		/// Requires a prior read. It saves DataSet edits into the local file, prepares the file for
		/// its driver, closes it, uploads it, then reads it again through InitData. After that, a
		/// record must be chosen again.
		/// </summary>
		private ErrorCode WriteAll(bool partialDatabase)
		{
			try
			{
				if (connectionInitialized == false)
					return HandleError(ErrorCode.NotInitialized);

				if (_connection == null)
					return HandleError(ErrorCode.NoDbRead);

				CommitAll();
				string connectionString = null;

				if (accessProtocol.DatabaseDriver == DatabaseDriverType.Sqlite)
				{
					// ToUpper is registered on this connection only. Both upper-case columns are
					// recomputed for every nomenclature row on each write, not only for edited
					// ones.
					var toUpperFunction = new ToUpperFunction();
					var toUpperAttribute = toUpperFunction.GetType().GetCustomAttributes(typeof(SQLiteFunctionAttribute), true)[0] as SQLiteFunctionAttribute;
					((SQLiteConnection)_connection).BindFunction(toUpperAttribute, toUpperFunction);

					using (var command = _connection.CreateCommand())
					{
						command.CommandText = @"
							update Nomenclature 
							set NameUpper = ToUpper( Name ),
							NomenclatureCodeUpper = ToUpper( NomenclatureCode )";
						command.ExecuteNonQuery();
					}
					using (var command = _connection.CreateCommand())
					{
						// VACUUM rebuilds the SQLite file to reclaim space before upload. It runs
						// after CommitAll has already committed its transaction.
						command.CommandText = "vacuum";
						command.ExecuteNonQuery();
					}
				}
				else if (accessProtocol.DatabaseDriver == DatabaseDriverType.SqlCe && _connection != null)
					connectionString = _connection.ConnectionString;

				CloseConnection();
				if (accessProtocol.DatabaseDriver == DatabaseDriverType.SqlCe && !String.IsNullOrEmpty(connectionString))
				{
					using (var engine = new SqlCeEngine(connectionString))
					{
						// Compaction runs after the connection is closed, on the same file that is
						// then uploaded.
						engine.Compact(connectionString);
					}
				}

				accessProtocol.WriteDB(_databaseFileName, partialDatabase);
				InitData();

				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x);
			}
		}

		/// <summary>
		/// DemoLimiting plus every table's save and refill run inside one transaction. Refilling
		/// right after each Update brings database-assigned IDs into the DataSet. Any exception
		/// rolls back and is rethrown to WriteAll's handler.
		/// </summary>
		private void CommitAll()
		{
			using (var transaction = _connection.BeginTransaction())
			{
				try
				{
					DemoLimiting();

					foreach (DataTable table in _dataset.Tables)
					{
						if (table != _collectedDataTable
							&& table != _photosTable)
							_adapters[table.TableName].Update(table);
						// Clear followed by Fill also re-reads the two read-only tables, so all
						// ten tables reflect the file inside the transaction.
						table.Clear();
						_adapters[table.TableName].Fill(table);
					}

					transaction.Commit();
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// In demo mode, only the first DemoLimitNomenclature nomenclature rows by position are
		/// kept. For example, with a limit of 50 and 60 rows, rows at indices 59 down to 50 are
		/// deleted. The loop runs backwards because deleting an added row removes it from the
		/// collection.
		/// </summary>
		private void DemoLimiting()
		{
			if (!accessProtocol.IsDemo)
				return;

			for (int i = _nomenclatureTable.Rows.Count - 1; i >= accessProtocol.DemoLimitNomenclature; i--)
			{
				object idNom = _nomenclatureTable.Rows[i]["ID"];

				// Dependent Documents and Units rows are deleted before their nomenclature row.
				// Rows already marked Deleted are skipped, because reading their fields would
				// throw. A row not yet saved has no ID, so nothing refers to it.
				for (int j = _documentsTable.Rows.Count - 1; j >= 0; j--)
				{
					if (_documentsTable.Rows[j].RowState != DataRowState.Deleted
						&& !(idNom is DBNull) && idNom.Equals(_documentsTable.Rows[j]["IdNom"]))
						_documentsTable.Rows[j].Delete();
				}

				for (int j = _unitsTable.Rows.Count - 1; j >= 0; j--)
				{
					if (_unitsTable.Rows[j].RowState != DataRowState.Deleted
						&& !(idNom is DBNull) && idNom.Equals(_unitsTable.Rows[j]["IdNom"]))
						_unitsTable.Rows[j].Delete();
				}

				_nomenclatureTable.Rows[i].Delete();
			}
		}


		/// <summary>
		/// Задает текущую рабочую таблицу.
		/// </summary>
		/// <param name="Таблица">Имя таблицы</param>
		public ErrorCode ЗадатьТекущуюТаблицу(string Таблица)
		{
			return SetCurrentTable(Таблица);
		}
		/// <summary>
		/// Accepts the Russian aliases or the DataTable names themselves. Failures such as a
		/// missing DataSet are reported as MethodParamError. The current row is left unchanged.
		/// </summary>
		public ErrorCode SetCurrentTable(string TableName)
		{
			if (connectionInitialized == false)
				return HandleError(ErrorCode.NotInitialized);

			if (_connection == null)
				return HandleError(ErrorCode.NoDbRead);

			try
			{
				TableName = GetStandardTableName(TableName);
				_log.DebugFormat("Выбрана таблица {0}", TableName);
				_currentTable = _dataset.Tables[TableName];
				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x, ErrorCode.MethodParamError);
			}
		}

		/// <summary>
		/// Names that match no alias pass through unchanged, so English names such as "Events" or
		/// "DocumentSerials" also work.
		/// </summary>
		private string GetStandardTableName(string TableName)
		{
			switch (TableName)
			{
				case "События" : TableName = _eventsTable.TableName; break;
				case "Ячейки" : TableName = _cellsTable.TableName; break;
				case "Документы" : TableName = _documentsTable.TableName; break;
				case "Номенклатура" : TableName = _nomenclatureTable.TableName; break;
				case "Единицы" : TableName = _unitsTable.TableName; break;
				case "ВесовыеМаски" : TableName = _weightcodeMasksTable.TableName; break;
				case "СобранныеДанные" : TableName = _collectedDataTable.TableName; break;
				case "ЗаголовкиДокументов" : TableName = _documentHeadsTable.TableName; break;
				case "Фотографии" : TableName = _photosTable.TableName; break;
			}
			return TableName;
		}

		/// <summary>
		/// Перемещает курсор (текущую активную запись) к указанной записи.
		/// </summary>
		/// <param name="Номер">Номер записи</param>
		public ErrorCode ПерейтиКЗаписи(int Номер)
		{
			return MoveToRecord(Номер);
		}
		/// <summary>
		/// Record numbers start at 1, so 1 selects Rows[0]. An out-of-range number throws inside
		/// the indexer and becomes MethodParamError.
		/// </summary>
		public ErrorCode MoveToRecord(int nRecord)
		{
			try
			{
				if (connectionInitialized == false)
					return HandleError(ErrorCode.NotInitialized);

				if (_connection == null)
					return HandleError(ErrorCode.NoDbRead);

				_currentRow = _currentTable.Rows[nRecord - 1];
				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x, ErrorCode.MethodParamError);
			}
		}

		/// <summary>
		/// Удаляет все записи в текущей рабочей таблице.
		/// </summary>
		public ErrorCode ОчиститьТаблицу()
		{
			return ClearTable();
		}
		/// <summary>
		/// Deletes the rows directly in the database file at once, outside the DataSet. It then
		/// clears the in-memory rows without marking them deleted, so nothing is pending for a
		/// later save. For CollectedData, a join, only the in-memory rows are cleared.
		/// </summary>
		public ErrorCode ClearTable()
		{
			try
			{
				if (connectionInitialized == false)
					return HandleError(ErrorCode.NotInitialized);

				if (_connection == null)
					return HandleError(ErrorCode.NoDbRead);

				if (_currentTable != _collectedDataTable)
				{
					if (_currentTable == _photosTable)
					{
						// У этой таблицы есть еще таблица-приложение, которую тоже нужно почистить.
						using (var command = CreateCommand("delete from PhotoChunks", _connection))
							command.ExecuteNonQuery();
					}

					// The table name comes from the DataTable itself, never from the caller's
					// string, so only the fixed table names reach this SQL.
					using (var command = CreateCommand("delete from " + _currentTable.TableName, _connection))
						command.ExecuteNonQuery();
				}
				_currentTable.Rows.Clear();
				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x, ErrorCode.MethodParamError);
			}
		}

		/// <summary>
		/// Добавляет новую запись в текущую рабочую таблицу.
		/// </summary>
		public ErrorCode ДобавитьЗапись()
		{
			return AddRecord();
		}
		/// <summary>
		/// The new row is appended and becomes the current row. Its columns stay null until
		/// SetField, and it reaches the database only through WriteAll or FlushTable.
		/// </summary>
		public ErrorCode AddRecord()
		{
			try
			{
				if (connectionInitialized == false)
					return HandleError(ErrorCode.NotInitialized);

				if (_connection == null)
					return HandleError(ErrorCode.NoDbRead);

				_currentRow = _currentTable.NewRow();
				_currentTable.Rows.Add(_currentRow);
				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x, ErrorCode.MethodCallError);
			}
		}

		/// <summary>
		/// Считывает значение текущего поля.
		/// </summary>
		/// <param name="ИмяПоля">Название поля.</param>
		public object ПрочитатьЗначение(string ИмяПоля)
		{
			return GetField(ИмяПоля);
		}
		/// <summary>
		/// Values are converted into types COM callers handle. DBNull becomes null, long becomes
		/// Int32 (42L gives 42), decimal becomes double (12.50m gives 12.5), and DateTime becomes
		/// "dd.MM.yyyy HH:mm:ss" when ConvertDateToString is set. An unknown column or no current
		/// row yields null with MethodParamError.
		/// </summary>
		public object GetField(string Name)
		{
			try
			{
				if (connectionInitialized == false)
				{
					HandleError(ErrorCode.NotInitialized);
					return null;
				}

				if (_connection == null)
				{
					HandleError(ErrorCode.NoDbRead);
					return null;
				}

				object result = _currentRow[Name];
				if (result is DBNull)
					result = null;
				if (result is long)
					result = (Int32)(long)result;
				else if (result is decimal)
					result = (double)(decimal)result;
				else if (ConvertDateToString && result is DateTime)
					result = ((DateTime)result).ToString("dd\\.MM\\.yyyy\\ HH\\:mm\\:ss");
				HandleError(ErrorCode.OK);
				return result;
			}
			catch (Exception x)
			{
				HandleError(x, ErrorCode.MethodParamError);
				return null;
			}
		}

		/// <summary>
		/// Записывает значение текущего поля
		/// </summary>
		/// <param name="ИмяПоля">Название поля</param>
		/// <param name="Значение">Значение</param>
		public ErrorCode ЗадатьЗначение(string ИмяПоля, object Значение)
		{
			return SetField(ИмяПоля, Значение);
		}
		public ErrorCode SetField(string Name, object Value)
		{
			try
			{
				if (connectionInitialized == false)
					return HandleError(ErrorCode.NotInitialized);

				if (_connection == null)
					return HandleError(ErrorCode.NoDbRead);

				// The field name is compared case-insensitively and in any table. For example,
				// "12.50" under a culture using a comma separator becomes "12,50" and parses to
				// 12.50m. An unparsable string throws and becomes MethodParamError.
				if (Name.Equals("Price", StringComparison.CurrentCultureIgnoreCase) && Value is string)
				{
					// Переводим строку в число сами: точку заменяем на десятичный разделитель текущей культуры.
					string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
					Value = decimal.Parse(((string)Value).Trim().Replace(".", decimalSeparator));
				}
				// Only string values are cut, and only in columns whose MaxLength InitData set. A
				// parsed Price is already a decimal and skips this step.
				if (Value is string)
				{
					// "Урезание", если больше заданной длины
					string valueStr = (string)Value;
					int maxLength = _currentTable.Columns[Name].MaxLength;
					if (maxLength > 0 && valueStr.Length > maxLength)
						Value = valueStr.Substring(0, maxLength);
				}
				_currentRow[Name] = Value;
				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x, ErrorCode.MethodParamError);
			}
		}

		/// <summary>
		/// Количество записей в таблице.
		/// </summary>
		public int КоличествоЗаписей
		{
			get { return RecordCount; }
		}
		/// <summary>
		/// Counts the rows of the current table, or returns -1 with an error code when not
		/// connected, not read, or no table is selected.
		/// </summary>
		public int RecordCount
		{
			get
			{
				try
				{
					if (connectionInitialized == false)
					{
						HandleError(ErrorCode.NotInitialized);
						return -1;
					}

					if (_connection == null)
					{
						HandleError(ErrorCode.NoDbRead);
						return -1;
					}

					HandleError(ErrorCode.OK);
					return _currentTable.Rows.Count;
				}
				catch (Exception x)
				{
					HandleError(x, ErrorCode.MethodCallError);
					return -1;
				}
			}
		}

		/// <summary>
		/// Загружает новую задачу.
		/// </summary>
		public ErrorCode ЗагрузитьЗадачу(string Задача)
		{
			return WriteTask(Задача);
		}
		/// <summary>
		/// Only the task name is passed on; the protocol's other six arguments are always null from
		/// here.
		/// </summary>
		public ErrorCode WriteTask(string TaskName)
		{
			if (connectionInitialized == false)
				return HandleError(ErrorCode.NotInitialized);

			try
			{
				accessProtocol.WriteTask(TaskName, null, null, null, null, null, null);
				return HandleError(ErrorCode.OK);
			}
			catch (Exception x)
			{
				return HandleError(x);
			}
		}

		/// <summary>
		/// Сохраняет изменения указанной таблицы в базу данных и перечитывает её.
		/// </summary>
		public ErrorCode СохранитьТаблицу(string Таблица)
		{
			return FlushTable(Таблица);
		}
		/// <summary>
		/// Saves one table the way CommitAll saves all of them, but without demo limiting.
		/// Read-only tables are only re-read. Any failure rolls back and is reported as
		/// InternalError.
		/// </summary>
		public ErrorCode FlushTable(string TableName)
		{
			try
			{
				var table = _dataset.Tables[GetStandardTableName(TableName)];
				var adapter = _adapters[table.TableName];
				using (var transaction = _connection.BeginTransaction())
				{
					try
					{
						if (table != _collectedDataTable && table != _photosTable)
							adapter.Update(table);
						table.Clear();
						adapter.Fill(table);
						transaction.Commit();
						// The rows were read anew: a record of this table must be chosen again.
						if (table == _currentTable)
							_currentRow = null;
					}
					catch
					{
						transaction.Rollback();
						throw;
					}
				}

				return ErrorCode.OK;
			}
			catch (Exception x)
			{
				return HandleError(x, ErrorCode.InternalError);
			}
		}

		/// <summary>
		/// Получает Id номенклатуры по штрих-коду
		/// </summary>
		/// <param name="Штрихкод">Штрих-код номенклатуры</param>
		/// <returns>Id номенклатуры или -1</returns>
		public int ПолучитьИдентификаторНоменклатуры(string Штрихкод, object КодНоменклатуры)
		{
			return GetNomenclatureID(Штрихкод, КодНоменклатуры);
		}
		/// <summary>
		/// Looks nomenclature up by barcode in memory. One match returns its ID whatever the code.
		/// Several matches need an exact, case-sensitive code match. No match, or several matches
		/// with an empty or non-string code, returns -1.
		/// </summary>
		public int GetNomenclatureID(string Barcode, object NomenclatureCodeObject)
		{
			try
			{
				string NomenclatureCode = NomenclatureCodeObject as string;
				if (String.IsNullOrEmpty(NomenclatureCode))
					NomenclatureCode = null;
				// Quotes are doubled for the filter syntax, so O'Brien becomes 'O''Brien'. A null
				// barcode searches for the empty string.
				DataRow[] rows = _nomenclatureTable.Select("Barcode = '" + (Barcode ?? String.Empty).Replace("'", "''") + "'");
				if (rows != null && rows.Length > 1)
				{
					// В терминальной базе могут храниться разные номенклатуры с одинаковым штрих-кодом, но различными кодами номенклатуры.
					foreach (var row in rows)
					{
						object rowNomenclatureCode = row["NomenclatureCode"];
						if (rowNomenclatureCode is string
							&& (string)rowNomenclatureCode == NomenclatureCode)
						{
							return (int)(long)row["ID"];
						}
					}
					return -1;
				}
				else if (rows != null && rows.Length == 1)
					return (int)(long)rows[0]["ID"];
				else
					return -1;
			}
			catch (Exception x)
			{
				HandleError(x, ErrorCode.InternalError);
				return -1;
			}
		}

		private int BoolToInt(bool v)
		{
			return v ? 1 : 0;
		}

		public int Подключено
		{
			get { return Connected; }
		}

		/// <summary>
		/// Returns 1 or 0. The &amp;&amp; short-circuit means accessProtocol is read only after a
		/// successful InitComm.
		/// </summary>
		public int Connected
		{
			get { return BoolToInt(connectionInitialized && accessProtocol.Connected); }
		}

		/// <summary>
		/// Idempotent schema helper. The column is added only when information_schema reports no
		/// column of that name in the table. The type text is inserted directly into the ALTER
		/// statement.
		/// </summary>
		private static void AddColumn(SqlCeConnection cn, string tableName, string columnName, string columnType)
		{
			var checkCommand = new SqlCeCommand(
				@"SELECT COUNT(*)
				FROM information_schema.columns
				WHERE table_name = @TableName AND column_name = @ColumnName")
			{
				Connection = cn
			};
			checkCommand.Parameters.Add("@TableName", tableName);
			checkCommand.Parameters.Add("@ColumnName", columnName);

			int columnCountInTable = Escape(checkCommand.ExecuteScalar(), 0);
			if (columnCountInTable <= 0)
			{
				var addColumnCommand = new SqlCeCommand(
					string.Format(
						"ALTER TABLE {0} ADD {1} {2}",
						tableName,
						columnName,
						columnType))
				{
					Connection = cn
				};
				addColumnCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Alters the column only when no column of that name has the given maximum length. For
		/// example, asking for length 200 when the column currently holds 100 runs the ALTER with
		/// the given type.
		/// </summary>
		private static void AlterColumnIf(SqlCeConnection cn, string tableName, string columnName, int columnLength, string columnType)
		{
			var checkCommand = new SqlCeCommand(
				@"select count(*)
				from information_schema.columns
				where table_name = @TableName and column_name = @ColumnName and character_maximum_length = @ColumnLength")
			{
				Connection = cn
			};
			checkCommand.Parameters.Add("@TableName", tableName);
			checkCommand.Parameters.Add("@ColumnName", columnName);
			checkCommand.Parameters.Add("@ColumnLength", columnLength);

			int columnCountInTable = Escape(checkCommand.ExecuteScalar(), 0);
			if (columnCountInTable <= 0)
			{
				var alterColumnCommand = new SqlCeCommand(
					string.Format(
						"alter table {0} alter column {1} {2}",
						tableName,
						columnName,
						columnType))
				{
					Connection = cn
				};
				alterColumnCommand.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Executes the supplied CREATE script only when information_schema lists no table with
		/// that name.
		/// </summary>
		private static void AddTable(SqlCeConnection cn, string tableName, string definition)
		{
			bool tableExists;
			using (var checkCommand = new SqlCeCommand(
				@"select count(*) from information_schema.tables where table_name = @TableName",
				cn))
			{
				checkCommand.Parameters.Add("@TableName", tableName);
				tableExists = Escape(checkCommand.ExecuteScalar(), 0) > 0;
			}
			if (!tableExists)
			{
				using (var command = new SqlCeCommand(definition, cn))
				{
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Runs the creation script only when no referential constraint with that name is listed.
		/// </summary>
		private void AddConstraint(SqlCeConnection cn, string constraintName, string createScript)
		{
			bool constraintExists;
			using (var checkCommand = new SqlCeCommand(
				@"select count(*) from information_schema.referential_constraints where constraint_name = @ConstraintName")
			{
				Connection = cn
			})
			{
				checkCommand.Parameters.Add("@ConstraintName", constraintName);
				constraintExists = Escape(checkCommand.ExecuteScalar(), 0) > 0;
			}
			if (!constraintExists)
			{
				using (var constraintCommand = new SqlCeCommand(createScript, cn))
				{
					constraintCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Null and DBNull give the default. Any other value is unboxed straight to T, so it must
		/// already be exactly that type; the COUNT(*) results here are read as int.
		/// </summary>
		private static T Escape<T>(object Value, T Default)
		{
			if (Value == null || Value == DBNull.Value)
				return Default;
			else
				return (T)Value;
		}

		#endregion

		/// <summary>
		/// Removes only this instance's handlers. The static Raise* handlers stay attached because
		/// other instances rely on them. Each protocol is then stopped, and failures are logged
		/// rather than thrown.
		/// </summary>
		public void StopListening()
		{
			foreach (ITerminalAccess protocol in _allAccessProtocols)
			{
				// The protocols outlive this instance: its own handlers come off them here.
				var connectionNotify = protocol as ITerminalConnectionNotify;
				if (connectionNotify != null)
				{
					connectionNotify.TerminalConnected -= AccessProtocol_TerminalConnected;
					connectionNotify.TerminalDisconnected -= AccessProtocol_TerminalDisconnected;
				}
				var onlineNotify = protocol as IOnlineNotify;
				if (onlineNotify != null)
					onlineNotify.EventNotify -= AccessProtocol_EventNotify;
				try
				{
					protocol.StopListening();
				}
				catch (Exception x)
				{
					_log.Error("Ошибка вызова StopListening у протокола " + protocol.GetType().Name + ".", x);
				}
			}
		}
		public void ЗавершитьСвязь()
		{
			StopListening();
		}

		/// <summary>
		/// The first registered callback takes every notification. Callbacks from later instances
		/// are used only after the earlier ones are removed by IInitDone.Done or replaced through
		/// SetExternalEventDelegate.
		/// </summary>
		private static ExternalEventDelegate ExternalEvent
		{
			get
			{
				if (_externalEvents.Count > 0)
					return _externalEvents[0];
				else
					return null;
			}
		}

		/// <summary>
		/// These differ from ReadAll and WriteAll only by passing partialDatabase = true to the
		/// protocol.
		/// </summary>
		public ErrorCode ReadCollectedData()
		{
			return ReadAll(true);
		}

		public ErrorCode СчитатьСобранныеДанные()
		{
			return ReadCollectedData();
		}

		public ErrorCode WriteCollectedData()
		{
			return WriteAll(true);
		}
		public ErrorCode ЗаписатьСобранныеДанные()
		{
			return WriteCollectedData();
		}

		public bool ConvertDateToString { get; set; }

		/// <summary>
		/// The getter returns the port of the first socket-capable protocol, or 0 if none is left.
		/// The setter applies the value to every socket-capable protocol in this instance's list.
		/// </summary>
		public int Port
		{
			get
			{
				foreach (ITerminalAccess protocol in _allAccessProtocols)
				{
					var socketProtocol = protocol as ISocketProtocol;
					if (socketProtocol != null)
					{
						int result = socketProtocol.Port;
						_log.DebugFormat("Возвращён номер порта {0} протокола {1}", result, protocol.GetType().Name);
						return result;
					}
				}
				_log.WarnFormat("Ни один протокол не поддерживает задание номера порта.");
				return 0;
			}

			set
			{
				foreach (ITerminalAccess protocol in _allAccessProtocols)
				{
					var socketProtocol = protocol as ISocketProtocol;
					if (socketProtocol != null)
					{
						_log.DebugFormat("Установлен номер порта {0} для протокола {1}", value, protocol.GetType().Name);
						socketProtocol.Port = value;
					}
				}
			}
		}

		public void НачатьСвязь()
		{
			StartListening();
		}

		/// <summary>
		/// Rebuilds the protocol list. Static handlers are removed before being added, so each
		/// static handler stays attached once per protocol. Instance handlers are added without
		/// removal, so calling this twice on one instance without StopListening between fires its
		/// events twice; StopListening removes them. Protocols whose
		/// StartListening throws are detached, stopped and dropped from the list.
		/// </summary>
		public void StartListening()
		{
			_allAccessProtocols = GetAvailableAccessProtocols();
			var protocolsToRemove = new List<ITerminalAccess>();
			foreach (ITerminalAccess protocol in _allAccessProtocols)
			{
				var connectionNotify = protocol as ITerminalConnectionNotify;
				if (connectionNotify != null)
				{
					connectionNotify.TerminalConnected += AccessProtocol_TerminalConnected;
					connectionNotify.TerminalDisconnected += AccessProtocol_TerminalDisconnected;
					connectionNotify.TerminalConnected -= RaiseTerminalConnectedExternalEvent;
					connectionNotify.TerminalConnected += RaiseTerminalConnectedExternalEvent;
					connectionNotify.TerminalDisconnected -= RaiseTerminalDisconnectedExternalEvent;
					connectionNotify.TerminalDisconnected += RaiseTerminalDisconnectedExternalEvent;
				}

				var onlineNotify = protocol as IOnlineNotify;
				if (onlineNotify != null)
				{
					onlineNotify.EventNotify += AccessProtocol_EventNotify;
					onlineNotify.EventNotify -= RaiseEventNotifyExternalEvent;
					onlineNotify.EventNotify += RaiseEventNotifyExternalEvent;
				}

				try
				{
					protocol.StartListening();
				}
				catch (Exception x)
				{
					_log.Error("Ошибка вызова StartListening у протокола " + protocol.GetType().Name + ". Протокол удалён из списка протоколов.", x);
					if (protocol is ITerminalConnectionNotify)
					{
						connectionNotify.TerminalConnected -= AccessProtocol_TerminalConnected;
						connectionNotify.TerminalDisconnected -= AccessProtocol_TerminalDisconnected;
						connectionNotify.TerminalConnected -= RaiseTerminalConnectedExternalEvent;
						connectionNotify.TerminalDisconnected -= RaiseTerminalDisconnectedExternalEvent;
					}
					if (protocol is IOnlineNotify)
					{
						onlineNotify.EventNotify -= AccessProtocol_EventNotify;
						onlineNotify.EventNotify -= RaiseEventNotifyExternalEvent;
					}
					try
					{
						protocol.StopListening();
					}
					catch (Exception y)
					{
						_log.Error("Ошибка вызова StopListening у протокола " + protocol.GetType().Name + ".", y);
					}
					// Вызов StartListening завершился с исключением. Удаляем протокол из списка, т.к. он, скорее всего, не используется.
					protocolsToRemove.Add(protocol);
				}
			}
			// Removal waits until after the loop, because changing a List during foreach throws
			// InvalidOperationException.
			foreach (ITerminalAccess protocol in protocolsToRemove)
			{
				_allAccessProtocols.Remove(protocol);
			}
		}

		/// <summary>
		/// False until a protocol has been chosen by InitComm.
		/// </summary>
		public bool IsDemo
		{
			get { return accessProtocol != null && accessProtocol.IsDemo; }
		}

		#region Private methods

		private DbDataAdapter CreateDataAdapter()
		{
			return _dataAdapterFactory();
		}

		/// <summary>
		/// SourceColumn makes the adapter take each parameter's value from that column of the row
		/// being saved. A size of 0 is passed for non-string types.
		/// </summary>
		private DbParameter CreateParameter(string paramName, DbType type, int size, string sourceColumn)
		{
			var result = _parameterFactory();
			result.ParameterName = paramName;
			result.Size = size;
			result.DbType = type;
			result.SourceColumn = sourceColumn;
			return result;
		}

		/// <summary>
		/// The command is bound to the given connection only; no transaction is assigned here.
		/// </summary>
		private DbCommand CreateCommand(string text, DbConnection cn)
		{
			var result = cn.CreateCommand();
			result.CommandText = text;
			return result;
		}

		/// <summary>
		/// Disposes the DataSet, then each adapter's commands and the adapter, then the connection.
		/// Each step checks for null, so the method does nothing when no database is open.
		/// </summary>
		private void CloseConnection()
		{
			if (_dataset != null)
			{
				_dataset.Dispose();
				_dataset = null;
			}
			if (_adapters != null)
			{
				foreach (var adapter in _adapters.Values)
				{
					if (adapter.SelectCommand != null)
						adapter.SelectCommand.Dispose();
					if (adapter.InsertCommand != null)
						adapter.InsertCommand.Dispose();
					if (adapter.UpdateCommand != null)
						adapter.UpdateCommand.Dispose();
					if (adapter.DeleteCommand != null)
						adapter.DeleteCommand.Dispose();
					adapter.Dispose();
				}
				_adapters = null;
			}
			if (_connection != null)
			{
				_connection.Close();
				_connection.Dispose();
				_connection = null;
			}
			_unitsTable = null;
			_nomenclatureTable = null;
			_documentsTable = null;
			_eventsTable = null;
			_weightcodeMasksTable = null;
			_cellsTable = null;
			_collectedDataTable = null;
			_documentHeadsTable = null;
		}

		private delegate DbDataAdapter DataAdapterFactory();
		private delegate DbParameter ParameterFactory();

		#endregion

		public void SetLocale(string locale)
		{
			_locale = locale;
		}

		/// <summary>
		/// method is a native function pointer and param is passed back as its first argument. If
		/// either is 0, the instance's callback is removed instead of replaced.
		/// </summary>
		public void SetExternalEventMethod(long method, long param)
		{
			_log.DebugFormat("SetExternalEventMethod(0x{0:X}, 0x{1:X})", method, param);
			ExternalEventDelegate d = null;
			if (method != 0 && param != 0)
			{
				var eventHandler = (ExternalEventUnmanagedDelegate)Marshal.GetDelegateForFunctionPointer(
					(IntPtr)method,
					typeof(ExternalEventUnmanagedDelegate));
				d = (source, message, data) => eventHandler(param, source, message, data);
			}
			SetExternalEventDelegate(d);
		}

		/// <summary>
		/// Takes the instance's previous callback out of the shared list and registers the new one.
		/// Null just unregisters, and the Contains check keeps a delegate from being listed twice.
		/// </summary>
		private void SetExternalEventDelegate(ExternalEventDelegate d)
		{
			if (_instanceExternalEvent != null)
				_externalEvents.Remove(_instanceExternalEvent);
			_instanceExternalEvent = d;
			if (_instanceExternalEvent != null && !_externalEvents.Contains(_instanceExternalEvent))
				_externalEvents.Add(_instanceExternalEvent);
		}

		public string GetOleVersion()
		{
			return VersionConsts.VersionString;
		}

		/// <summary>
		/// SQLite scalar function named ToUpper with one argument, bound by WriteAll. It uses
		/// .NET's culture-aware String.ToUpper, so Cyrillic letters are upper-cased too, unlike
		/// SQLite's built-in upper(), which folds only ASCII.
		/// </summary>
		[SQLiteFunction(Name = "ToUpper", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class ToUpperFunction : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				return args.Length > 0 ? args[0].ToString().ToUpper() : null;
			}
		}
	}
}
