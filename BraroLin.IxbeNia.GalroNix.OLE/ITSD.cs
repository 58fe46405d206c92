/*
 * Declares the COM contracts of the TSD component. ITSD is what the host's scripts call, with most
 * members declared twice, under a Russian and an English name. ITSDEvents is the source of the
 * scanned-record and connect/disconnect events. INativeTsd lets a native wrapper register its
 * callback. Most calls return an ErrorCode. Member order fixes the vtable of these IUnknown and
 * dual interfaces, so reordering or inserting members breaks clients already bound to the old
 * layout.
 */
using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// The default COM interface of GalroNix.TSD: what the host's scripts call, Russian and English names.
	/// </summary>
	[ComVisible(true)]
	[Guid("5B0C9E0E-3F8A-4C55-9D7B-6A1E2F3C4D51")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ITSD
	{
		ErrorCode КодОшибки { get; }
		ErrorCode LastResult { get; }
		string ОписаниеОшибки { get; }
		string ErrorDesc { get; }
		ErrorCode УстановитьСоединение();
		ErrorCode InitComm();
		ErrorCode ЗакрытьСоединение();
		ErrorCode CloseComm();
		ErrorCode ПроверкаСвязи();
		ErrorCode LinkTest();
		string МодельТерминала { get; }
		string TerminalModel { get; }
		int СвободноПамяти { get; }
		int AvailableMemory { get; }
		string СерийныйНомер { get; }
		string SerialNumber { get; }
		string ДатаТСД { get; set; }
		string TerminalDate { get; set; }
		string ТекстТСД { get; set; }
		string TerminalTagText { get; set; }
		/// <summary>
		/// The name is declared with both ё and е spellings, beside ReadAll; ЗаписатьВсё works the
		/// same way.
		/// </summary>
		ErrorCode СчитатьВсё();
		ErrorCode СчитатьВсе();
		ErrorCode ReadAll();
		ErrorCode ЗаписатьВсё();
		ErrorCode ЗаписатьВсе();
		ErrorCode WriteAll();
		ErrorCode ЗадатьТекущуюТаблицу(string Таблица);
		ErrorCode SetCurrentTable(string TableName);
		ErrorCode ПерейтиКЗаписи(int Номер);
		ErrorCode MoveToRecord(int nRecord);
		ErrorCode ОчиститьТаблицу();
		ErrorCode ClearTable();
		ErrorCode ДобавитьЗапись();
		ErrorCode AddRecord();
		object ПрочитатьЗначение(string ИмяПоля);
		object GetField(string Name);
		ErrorCode ЗадатьЗначение(string ИмяПоля, object Значение);
		ErrorCode SetField(string Name, object Value);
		int КоличествоЗаписей { get; }
		int RecordCount { get; }
		ErrorCode ЗагрузитьЗадачу(string Задача);
		ErrorCode WriteTask(string TaskName);
		ErrorCode СохранитьТаблицу(string Таблица);
		ErrorCode FlushTable(string TableName);
		/// <summary>
		/// Returns an int rather than an ErrorCode, and takes the goods code as object.
		/// </summary>
		int ПолучитьИдентификаторНоменклатуры(string Штрихкод, object КодНоменклатуры);
		int GetNomenclatureID(string Barcode, object NomenclatureCodeObject);
		/// <summary>
		/// Declared as int rather than bool.
		/// </summary>
		int Подключено { get; }
		int Connected { get; }
		void StopListening();
		void ЗавершитьСвязь();
		ErrorCode ReadCollectedData();
		ErrorCode СчитатьСобранныеДанные();
		ErrorCode WriteCollectedData();
		ErrorCode ЗаписатьСобранныеДанные();
		/// <summary>
		/// ConvertDateToString and Port have no Russian counterpart.
		/// </summary>
		bool ConvertDateToString { get; set; }
		int Port { get; set; }
		void НачатьСвязь();
		void StartListening();
		bool IsDemo { get; }
		void SetLocale(string locale);
		string GetOleVersion();
	}

	/// <summary>
	/// The COM event source of GalroNix.TSD; the names match TSD's events.
	/// </summary>
	[ComVisible(true)]
	[Guid("5B0C9E0E-3F8A-4C55-9D7B-6A1E2F3C4D52")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ITSDEvents
	{
		/// <summary>
		/// Each event carries one record as an IEventData.
		/// </summary>
		void EventNotify(IEventData data);
		void TerminalConnected();
		void TerminalDisconnected();
	}

	/// <summary>
	/// Called by the host's native wrapper, which passes its own event callback.
	/// </summary>
	[ComVisible(true)]
	[Guid("5B0C9E0E-3F8A-4C55-9D7B-6A1E2F3C4D53")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface INativeTsd
	{
		/// <summary>
		/// Both arguments are 64-bit. Per ExternalEventUnmanagedDelegate, param is handed back as
		/// the callback's first argument.
		/// </summary>
		void SetExternalEventMethod(long method, long param);
		/// <summary>
		/// SetLocale and GetOleVersion are declared in ITSD as well.
		/// </summary>
		void SetLocale(string locale);
		string GetOleVersion();
	}
}
