/*
 * Read-only record of one nomenclature item: its model ID, barcode, name, price and nomenclature
 * code, all set by the internal constructor, together with a reference to the owning AppModel.
 * DataWriter reads its text fields, and DocumentRow obtains it lazily by ID.
 */
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Номенклатура
    /// </summary>
    internal class Nomenclature
    {
        #region fields+properties
        private AppModel mobjModel;
        private bool mbolDirty;

        private long mlngID;
        internal long ID { get { return mlngID; } }

        public bool Dirty
        {
            get { return mbolDirty; }
            private set
            {
                mbolDirty = true;
                this.mobjModel.CacheKeepAlive(this);
            }
        }

        private string mstrBarcode;
        public string Barcode { get { return mstrBarcode; } }

        private string mstrName;
        public string Name { get { return mstrName; } }

        private decimal mdecPrice;        
        public decimal Price { get { return mdecPrice; } }

        private string mstrNomenclatureCode;
        public string NomenclatureCode { get { return mstrNomenclatureCode; } }

        #endregion

        #region ctor
        /// <summary>
        /// Nothing is validated: null strings and any price are stored as given.
        /// </summary>
        internal Nomenclature(AppModel owner, long ID, string barcode, string name, decimal price, string nomenclatureCode)
        {
            this.mobjModel = owner;
            this.mlngID = ID;
            this.mstrBarcode = barcode;
            this.mstrName = name;            
            this.mdecPrice = price;
            this.mstrNomenclatureCode = nomenclatureCode;
        }
        #endregion

        /// <summary>
        /// Строковое представление
        /// </summary>
        public override string ToString()
        {
            // Produces "name (barcode; code)". Null parts format as empty, for example "Milk (; )"
            // when both barcode and code are null.
            return string.Format("{0} ({1}; {2})", this.Name, this.Barcode, this.NomenclatureCode);
        }
    }
}
