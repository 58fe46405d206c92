/*
 * Represents one scan event with its own values and the IDs of its linked document row, cell and
 * nomenclature, whose objects are loaded lazily from the owning model and held only weakly. Every
 * public setter marks the event dirty, and the Dirty setter reports that state to the model's
 * cache. CommitChanges sends the current values to the model and clears the flag. DiscardChanges
 * reloads the fields by ID and rebuilds the link references. Clone copies the values and link IDs
 * into a new event with ID 0.
 */
using System;
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Событие
    /// </summary>
    internal class Event
    {        
        #region fields, properties

        /// <summary>
        /// The owning model serves three purposes: it resolves link IDs to objects, saves and
        /// reloads fields, and keeps dirty events in its cache.
        /// </summary>
        private AppModel mobjModel;
        private bool mbolDirty;

        /// <summary>
        /// Clone passes 0 here, and CommitChanges and DiscardChanges both address the model by this
        /// value.
        /// </summary>
        private long mlngID;

        internal long ID { get { return mlngID; } }

        /// <summary>
        /// A private setter means only property setters, CommitChanges and DiscardChanges change
        /// the flag.
        /// </summary>
        public bool Dirty
        {
            get { return mbolDirty; }
            private set
            {
                mbolDirty = value;
                // Passing value lets the model pin the event while it is dirty and release it once
                // cleared.
                this.mobjModel.CacheKeepAlive(this, value);
            }
        }

        public DateTime TimeStamp 
        {
            get { return mdtTimeStamp; }
            set
            {
                mdtTimeStamp = value;
                this.Dirty = true;
            }
        }

        private long mlngDocumentRowID;
        /// <summary>
        /// The ID field decides whether a link exists, and this reference only caches the object
        /// for that ID.
        /// </summary>
        private LazyWeakReference<DocumentRow> mobjDocumentRow;

        public DocumentRow DocumentRow
        {
            get
            {
                // A zero ID means no link, so null is returned without asking the model, even if
                // an object is still cached.
                if (this.mlngDocumentRowID == 0) return null;
                // This returns the cached object if it is still alive. Otherwise it calls
                // GetDocumentRowFromModel with the current ID, and the result is again held only
                // weakly.
                return this.mobjDocumentRow.Value;
            }
            set
            {
                // The ID is updated along with the cached object, so a later reload or save uses
                // the new link. A null value stores 0.
                this.mlngDocumentRowID = value != null ? value.ID : 0;
                this.mobjDocumentRow.Value = value;
                this.Dirty = true;
            }
        }

        private long mlngCellID;
        private LazyWeakReference<Cell> mobjCell;

        public Cell Cell
        {
            get
            {
                if (this.mlngCellID == 0) return null;
                return this.mobjCell.Value;
            }
            set
            {
                this.mlngCellID = value != null ? value.ID : 0;
                this.mobjCell.Value = value;
                this.Dirty = true;
            }
        }

        private long mlngNomenclatureID;
        private LazyWeakReference<Nomenclature> mobjNomenclature;

        public Nomenclature Nomenclature
        {
            get
            {
                if (this.mlngNomenclatureID == 0) return null;
                return this.mobjNomenclature.Value;
            }
            set
            {
                this.mlngNomenclatureID = value != null ? value.ID : 0;
                this.mobjNomenclature.Value = value;
                this.Dirty = true;
            }
        }

        private decimal _quantity;
             
        public decimal Quantity 
        { 
            get { return this._quantity; }

            set
            {
                this._quantity = value;
                this.Dirty = true;
            }
        }

        private string mstrSerialNumber;
        public string SerialNumber 
        { 
            get { return this.mstrSerialNumber; }

            set
            {
                this.mstrSerialNumber = value;
                this.Dirty = true;                
            }
        }

        private decimal _price;
        private DateTime mdtTimeStamp;


        public decimal Price
        {
            get { return _price; }
            set 
            { 
                _price = value;
                this.Dirty = true;
            }
        }

        #endregion 

        #region ctor
        /// <summary>
        /// Fields are assigned directly rather than through the properties, so a new event starts
        /// clean and is not reported to the model's cache.
        /// </summary>
        internal Event(AppModel owner, long ID, long CellID, long DocumentRowID, long NomenclatureID, decimal quantity, string serialNumber, decimal price, DateTime timestamp)
        {
            this.mobjModel = owner;

            this.mlngID = ID;
            this.mlngCellID = CellID;
            this.mlngDocumentRowID = DocumentRowID;
            this.mlngNomenclatureID = NomenclatureID;
            // Each factory reads its ID field at call time, so a lookup always uses the ID current
            // at that moment.
            this.mobjDocumentRow = new LazyWeakReference<DocumentRow>(new LazyWeakReference<DocumentRow>.CreateDelegate(GetDocumentRowFromModel));
            this.mobjCell = new LazyWeakReference<Cell>(new LazyWeakReference<Cell>.CreateDelegate(GetCellFromModel));
            this.mobjNomenclature = new LazyWeakReference<Nomenclature>(new LazyWeakReference<Nomenclature>.CreateDelegate(GetNomenclatureFromModel));
            this._quantity = quantity;
            this.mstrSerialNumber = serialNumber;
            this.mdtTimeStamp = timestamp;
            this._price = price;
        }


        /// <summary>
        /// The result depends entirely on the model's lookup for the stored ID. This method is
        /// reached only through the lazy reference, and only when the ID is non-zero.
        /// </summary>
        private DocumentRow GetDocumentRowFromModel()
        {
            return this.mobjModel.GetDocumentRow(this.mlngDocumentRowID);
        }

        private Cell GetCellFromModel()
        {
            return this.mobjModel.GetCell(this.mlngCellID);
        }

        private Nomenclature GetNomenclatureFromModel()
        {
            return this.mobjModel.GetNomenclature(this.mlngNomenclatureID);
        }
        #endregion


        /// <summary>
        /// Клонирование (без id)
        /// </summary>
        public Event Clone()
        {
            // Only link IDs are copied, not the loaded objects, so the clone loads its links on
            // first access. Its constructor leaves it not dirty.
            return new Event(this.mobjModel, 0, this.mlngCellID, this.mlngDocumentRowID, this.mlngNomenclatureID, this._quantity, this.mstrSerialNumber, this._price, this.mdtTimeStamp);
        }

        /// <summary>
        /// Сохранить изменения в БД
        /// </summary>
        public void CommitChanges()
        {
            // Links are read through the properties, so objects not yet loaded are fetched from
            // the model first.
            this.mobjModel.UpdateEvent(this.mlngID, this.DocumentRow, this.Nomenclature, this.Cell, this._quantity, this.mstrSerialNumber, this._price, this.mdtTimeStamp);
            // The flag is cleared only after UpdateEvent returns. If UpdateEvent throws, the event
            // stays dirty.
            this.Dirty = false;
        }

        /// <summary>
        /// Отменить изменения и взять из БД
        /// </summary>
        public void DiscardChanges()
        {
            // The old references are dropped so that objects cached under the previous IDs are not
            // returned after the reload.
            this.mobjCell = null;
            this.mobjDocumentRow = null;
            this.mobjNomenclature = null;

            // The out arguments write straight into the fields, bypassing the setters, so Dirty is
            // not touched during the reload.
            this.mobjModel.GetEventFields(this.mlngID,
                out this.mlngCellID, out this.mlngDocumentRowID, out this.mlngNomenclatureID, out this._quantity, out this.mstrSerialNumber, out this._price, out this.mdtTimeStamp);

            // Recreated after the reload so that lookups use the reloaded IDs.
            this.mobjDocumentRow = new LazyWeakReference<DocumentRow>(new LazyWeakReference<DocumentRow>.CreateDelegate(GetDocumentRowFromModel));
            this.mobjCell = new LazyWeakReference<Cell>(new LazyWeakReference<Cell>.CreateDelegate(GetCellFromModel));
            this.mobjNomenclature = new LazyWeakReference<Nomenclature>(new LazyWeakReference<Nomenclature>.CreateDelegate(GetNomenclatureFromModel));

            // Runs last so the cache releases the event only once its fields match the database.
            this.Dirty = false;
        }
    }
}
