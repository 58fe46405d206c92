/*
 * Holds one document row as plain values plus the IDs of its nomenclature and document, and
 * resolves those two objects on demand through the owning AppModel. Each one is wrapped in a
 * LazyWeakReference whose factory calls the model, so a resolved object is held only weakly and is
 * fetched again after the garbage collector drops it. The collected quantity is never stored; it
 * is requested from the model on each call.
 */
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Строка документа
    /// </summary>
    internal class DocumentRow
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

        private long mlngNomenclatureID;
        private LazyWeakReference<Nomenclature> mobjNomenclature;
        private decimal _total;
        private string mstrDocNum;
        private LazyWeakReference<Document> mobjDocument;
        private bool _createdOnTSD;
        private bool? _allowSurplus;

        /// <summary>
        /// Всего (plan)
        /// </summary>
        public decimal Total { get { return _total; } }

        public bool CreatedOnTSD
        {
            get { return _createdOnTSD; }
        }

        public bool? AllowSurplus
        {
            get { return _allowSurplus; }
        }

        /// <summary>
        /// Учетный документ
        /// </summary>
        public Document Document
        {
            // A null document number means the row has no document, and the model is not asked.
            get { if (this.mstrDocNum == null) return null; return this.mobjDocument.Value; }
        }
        /// <summary>
        /// Номенклатура
        /// </summary>
        public Nomenclature Nomenclature
        {
            get
            {
                // IDs 0 and -1 both mean no nomenclature. The lazy reference is bypassed, so the
                // model is never queried for them.
                if (this.mlngNomenclatureID == 0 || this.mlngNomenclatureID == -1)
                {
                    return null;
                }

                return this.mobjNomenclature.Value;
            }
        }
        #endregion 

        #region ctor

        internal DocumentRow(AppModel owner, long ID, long NomenclatureID, decimal total, string DocNum, bool createdOnTSD, bool? allowSurplus)
        {
            this.mobjModel = owner;
            this.mlngID = ID;
            this._total = total;
            this.mlngNomenclatureID = NomenclatureID;
            // Only the factories are set up here; nothing is loaded until Nomenclature or Document
            // is first read.
            this.mobjNomenclature = new LazyWeakReference<Nomenclature>(new LazyWeakReference<Nomenclature>.CreateDelegate(GetNomenclatureFromModel));
            this.mstrDocNum = DocNum;
            this.mobjDocument = new LazyWeakReference<Document>(new LazyWeakReference<Document>.CreateDelegate(GetDocumentFromModel));

            this._createdOnTSD = createdOnTSD;
            this._allowSurplus = allowSurplus;
        }
        #endregion


        /// <summary>
        /// Взять количество собранного
        /// </summary>        
        public decimal GetCollected()
        {
            // The result is not cached: every call goes to the model, so repeated calls in a loop
            // each query it.
            return this.mobjModel.GetDocumentRowCollected(this);
        }


        private Nomenclature GetNomenclatureFromModel()
        {
            return this.mobjModel.GetNomenclature(this.mlngNomenclatureID);
        }

        private Document GetDocumentFromModel()
        {
            return this.mobjModel.GetDocument(this.mstrDocNum);
        }

        /// <summary>
        /// Строковое представление
        /// </summary>
        public override string ToString()
        {
            // A missing nomenclature formats as empty, giving for example "5: " for a total of 5.
            return string.Format("{0}: {1}", this.Total, this.Nomenclature);
        }    	
    }
}
