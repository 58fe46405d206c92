/*
 * Represents a document by its number and two flags, and answers every row query by asking the
 * owning AppModel with that number, so no rows are held here. AddRow asks the model to insert a
 * row and then reads it back through GetRow.
 */
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Документ
    /// </summary>
    internal class Document
    {
        private AppModel _model;
        private string _docNum;

        /// <summary>
        /// Номер документа (идентификатор)
        /// </summary>
        public string DocNum { get { return _docNum; } }

        private bool _allowNewRows;

        public bool AllowNewRows
        {
            get { return _allowNewRows; }
        }

        private bool? _allowSurplus;

        public bool? AllowSurplus
        {
            get { return _allowSurplus; }
        }        
        #region ctors

        /// <summary>
        /// This constructor leaves AllowNewRows false and AllowSurplus null.
        /// </summary>
        internal Document(AppModel owner, string DocNum)
        {
            this._model = owner;
            this._docNum = DocNum;
        }

        internal Document(AppModel owner, string DocNum, bool allowNewRows, bool? allowSurplus)
        {
            this._model = owner;
            this._docNum = DocNum;
            this._allowNewRows = allowNewRows;
            this._allowSurplus = allowSurplus;
        }
        #endregion 

        /// <summary>
        /// Взять строку по номенклатуре
        /// </summary>
        /// <param name="article">номенклатура</param>
        public DocumentRow GetRow(Nomenclature article)
        {
            // A null article throws NullReferenceException here, because its ID is read before the
            // model is called.
            return this._model.GetDocumentRow(this._docNum, article.ID);
        }
        /// <summary>
        /// Взять все строки документа
        /// </summary>
        public DocumentRow[] GetRows()
        {
            return this._model.GetDocumentRows(this._docNum);
        }


        /// <summary>
        /// Строковое представление
        /// </summary>
        public override string ToString()
        {
            return this._docNum;
        }

        /// <summary>
        /// Добавить строку документа (по номенклатуре)
        /// </summary>
        /// <param name="nomenclature">номенклатура</param>
        public DocumentRow AddRow(Nomenclature nomenclature)
        {
            // The insert call returns nothing usable, so the row is looked up again by document
            // number and nomenclature ID. The caller gets whatever row the model resolves for that
            // pair.
            this._model.InsertDocumentRow(nomenclature, 0, this, true);
            return this.GetRow(nomenclature);
        }
    }
}
