/*
 * Exposes event values through IEventData; the setters are internal, so only this assembly can
 * fill them and other code only reads them.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE
{
	class EventData : IEventData
	{
		public string Document { get; internal set; }
		public string NomenclatureBarcode { get; internal set; }
		public string NomenclatureCode { get; internal set; }
		public string Cell { get; internal set; }
		public double Quantity { get; internal set; }
		public string SerialNumber { get; internal set; }
	}
}
