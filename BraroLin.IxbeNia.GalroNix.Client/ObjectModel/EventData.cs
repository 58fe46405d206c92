/*
 * Presents one line built from an event, a document row or a bare nomenclature item, giving
 * display values that fall back from the event to the row to the item. The constructor chosen
 * decides which of Current, Original, DocumentRow and Nomenclature are set, and each getter checks
 * them for null, returning an empty string, zero or null instead of throwing. When built from an
 * event, Original holds Current.Clone() taken at construction.
 */
using BraroLin.IxbeNia.GalroNix.Common;
using BraroLin.IxbeNia.GalroNix.Client.BL.Commands;
using BraroLin.IxbeNia.GalroNix.Common.BusinessLogic;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    class EventData
    {
        /// <summary>
        /// No constructor sets this, so it stays false until assigned.
        /// </summary>
        internal bool IsVirtual { get; set; }

        public EventData(Nomenclature nomenclature)
        {
            Nomenclature = nomenclature;
        }

        public EventData(Event eventObject)
        {
            Current = eventObject;
            // Cloned before any other field is read, so Original reflects the event as it was when
            // passed in.
            Original = Current.Clone();
            DocumentRow = Current.DocumentRow;
            Nomenclature = eventObject.Nomenclature;
        }

        public EventData(DocumentRow documentRow)
        {
            DocumentRow = documentRow;
            Nomenclature = DocumentRow.Nomenclature;
        }

        public string NomenclatureName
        {
            get { return Nomenclature != null ? Nomenclature.Name ?? string.Empty : string.Empty; }
        }

        public string NomenclatureBarcode
        {
            get { return Nomenclature != null ? Nomenclature.Barcode ?? string.Empty : string.Empty; }
        }

        /// <summary>
        /// With an event present, its own price wins unless zero; for example, a price of 0 with
        /// the event's item at 12.50 yields 12.50, and the stored item is only the last resort.
        /// </summary>
        public decimal? Price
        {
            get
            {
                if (Current == null)
                    return Nomenclature != null ? Nomenclature.Price : (decimal?)null;

                if (Current.Price != 0)
                    return Current.Price;

                if (Current.Nomenclature != null)
                    return Current.Nomenclature.Price;

                return Nomenclature != null ? Nomenclature.Price : (decimal?)null;
            }
        }

        public decimal? DocumentRowTotal
        {
            get
            {
                // A value assigned through the setter overrides every computed total, even with an
                // event attached; assigning null restores the fallback.
                if (_documentRowTotal.HasValue)
                    return _documentRowTotal;
                // With an event present the DocumentRow field is ignored and only the event's row
                // is used.
                if (Current != null)
                    return Current.DocumentRow != null ? Current.DocumentRow.Total : (decimal?)null;

                // Reached with Current null. One built from a bare item has no row, so no total.
                return DocumentRow != null ? DocumentRow.Total : (decimal?)null;
            }
            set { _documentRowTotal = value; }
        }

        internal bool CreatedOnTSD
        {
            // Reads only the event's row, so it is false when built from a row or item alone.
            get { return Current != null && Current.DocumentRow != null && Current.DocumentRow.CreatedOnTSD; }
        }

        public decimal Quantity
        {
            get
            {
                // Original is set only alongside Current by the constructors, so this yields 0
                // without an event unless the fields are assigned directly.
                return Current != null ? Current.Quantity : (Original != null ? Original.Quantity : 0);
            }
        }

        public string Cell
        {
            get
            {
                if (Current != null && Current.Cell != null)
                    return Current.Cell.Name;

                return string.Empty;
            }
        }

        public string SerialNumber
        {
            get { return Current != null ? Current.SerialNumber ?? string.Empty : string.Empty; }
        }

        public string DocumentNumber
        {
            get
            {
                // With no event attached the number comes from DocumentRow, which a bare item
                // lacks.
                if (Current == null)
                    return DocumentRow != null && DocumentRow.Document != null ? DocumentRow.Document.DocNum ?? string.Empty : string.Empty;
                return Current.DocumentRow != null && Current.DocumentRow.Document != null ? Current.DocumentRow.Document.DocNum ?? string.Empty : string.Empty;
            }
        }

        internal Event Current;
        internal Event Original;
        internal DocumentRow DocumentRow;
        internal Nomenclature Nomenclature;
        /// <summary>
        /// Null means no override has been set.
        /// </summary>
        decimal? _documentRowTotal;
    }
}
