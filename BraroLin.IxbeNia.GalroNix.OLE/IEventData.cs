using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE
{
	/// <summary>
	/// One record scanned on the terminal, passed with the EventNotify event.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IEventData
	{
		string Document { get; }
		string NomenclatureBarcode { get; }
		string NomenclatureCode { get; }
		string Cell { get; }
		double Quantity { get; }
		string SerialNumber { get; }
	}
}
