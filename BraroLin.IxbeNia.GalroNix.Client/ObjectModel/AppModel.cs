/*
 * Acts as the client's data facade over DataLayer. It reads and writes cells, documents, document
 * rows, events and nomenclature, and turns scanned barcodes into nomenclature. Lookups by ID check
 * a per-type ObjectCache first and query the DataLayer only on a miss, while list and search
 * queries always go to the DataLayer and then store what they return in the caches. Every database
 * call goes through GetDataLayer, which lazily builds one shared DataLayer and wraps it in a
 * disposable DataLayerAgent. That agent closes the connection after each call only when
 * AutoCloseDBConnection is set. Barcode translation chains weight-code masks, unit barcodes and
 * GS1 parsing; the masks are loaded once and kept until a mask changes or the cache is reset. It
 * can also insert unknown barcodes as new nomenclature.
 */
namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BraroLin.Barcode;
    using BraroLin.Common.Translation;
    using BraroLin.IxbeNia.GalroNix.Client.Query;
    using BraroLin.Logging;
    internal class AppModel
    {
        /// <summary>
        /// When true, every DataLayerAgent disposes the shared DataLayer at the end of its using
        /// block, so the next call opens a fresh one. The constructor sets it to false, which keeps
        /// one connection open across calls.
        /// </summary>
        public bool AutoCloseDBConnection { get; set; }

        private string mstrConnectionString;
        /// <summary>
        /// Shared by all agents. GetDataLayer recreates it when it is null or reports Disposed, and
        /// CloseDataConnection releases it.
        /// </summary>
        private DataLayer mobjDataLayer;
        /// <summary>
        /// Static, so the demo flag checked in InsertEvent applies to every AppModel instance in
        /// the process.
        /// </summary>
        private static bool isDemo = false;
        public static bool IsDemo
        {
            get { return isDemo; }
            set { isDemo = value; }
        }

        public static string DemoLabel
        {
            get { return "(Демо) "; }
        }

        public static int DemoLimitNomenclature
        {
            get { return 100; }
        }

        public static int DemoLimitDocuments
        {
            get { return 10; }
        }

        private log4net.ILog _log = log4net.LogManager.GetLogger("AppModel");
        //for optimization purposes we cache most used objects in the memory 
        private ObjectCache<Cell, Int64> mobjCellCache = new ObjectCache<Cell, Int64>();
        /// <summary>
        /// Documents are keyed by their DocNum string; the other caches are keyed by the Int64 ID
        /// of the object.
        /// </summary>
        private ObjectCache<Document, string> mobjDocumentCache = new ObjectCache<Document, string>();
        private ObjectCache<DocumentRow, Int64> mobjDocumentRowCache = new ObjectCache<DocumentRow, Int64>();
        private ObjectCache<Event, Int64> mobjEventCache = new ObjectCache<Event, Int64>();
        private ObjectCache<Nomenclature, Int64> mobjNomenclatureCache = new ObjectCache<Nomenclature, Int64>();

        /// <summary>
        /// Only stores the connection string; no connection is opened until the first GetDataLayer
        /// call.
        /// </summary>
        public AppModel(string connStr)
        {
            mstrConnectionString = connStr;
            AutoCloseDBConnection = false;
        }

        /// <summary>
        /// Reuses the existing DataLayer while it is alive, so agents handed out in a row share one
        /// connection. The agent only decides whether that connection is closed when the agent is
        /// disposed.
        /// </summary>
        private DataLayerAgent GetDataLayer()
        {
            if (mobjDataLayer == null || mobjDataLayer.Disposed)
            {
                mobjDataLayer = new DataLayer(mstrConnectionString, this);
            }
            return new DataLayerAgent(mobjDataLayer, AutoCloseDBConnection);
        }
        /// <summary>
        /// Nulling the field makes the next GetDataLayer build a new DataLayer, which is also the
        /// point where a string set by RefreshConnectionString takes effect.
        /// </summary>
        public void CloseDataConnection()
        {
            if (mobjDataLayer != null)
            {
                mobjDataLayer.Dispose();
                mobjDataLayer = null;
            }
        }
        #region "Cached objects creation and storage"
        //returns Document object associated with specified unique document number.
        //document number is the unique key of Document DB table
        public Document GetDocument(string DocNum)
        {
            //first, we try to get it from the cache
            Document Obj = mobjDocumentCache[DocNum];
            if (Obj != null)
            {
                return Obj;
            }
            else
            {
                //now, if not found, we ask for this from the DataLayer
                using (DataLayerAgent DL = GetDataLayer())
                {
                    Obj = DL.DataLayer.GetDocument(DocNum);
                    if (Obj != null)
                    {
                        //store this document in cache
                        mobjDocumentCache[DocNum] = Obj;
                    }
                }
            }
            //if still not found, an implicit document will be created
            if (Obj == null)
            {
                // The in-memory Document for an unknown number is cached too, so repeated calls
                // with the same number return this same object without asking the DataLayer again.
                Obj = new Document(this, DocNum);
                mobjDocumentCache[DocNum] = Obj;
            }
            return Obj;
        }
        //returns Cell object associated with specified unique cell ID.
        internal Cell GetCell(Int64 CellID)
        {
            // A miss that the DataLayer also cannot resolve returns null and is not cached, so
            // each later call for a missing ID queries the DataLayer again.
            Cell Obj = mobjCellCache[CellID];
            if (Obj != null)
            {
                return Obj;
            }
            using (DataLayerAgent DL = GetDataLayer())
            {
                Obj = DL.DataLayer.GetCell(CellID);
                if (Obj != null)
                {
                    mobjCellCache[CellID] = Obj;
                }
            }
            return Obj;
        }

        public Cell GetCell(string name)
        {
            // Lookups by name bypass the cache because it is keyed by ID. A hit is stored under
            // its ID so that a later GetCell(Int64) is served from memory.
            using (DataLayerAgent DL = GetDataLayer())
            {
                var cell = DL.DataLayer.GetCell(name);
                if (cell != null)
                    mobjCellCache[cell.ID] = cell;
                return cell;
            }
        }

        public Cell GetCellByBarcode(string cellBarcode)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // Same pattern as the name lookup: always queried, then cached by the cell's ID.
                var cell = DL.DataLayer.GetCellByBarcode(cellBarcode);
                if (cell != null)
                    mobjCellCache[cell.ID] = cell;
                return cell;
            }
        }

        //returns Nomenclature object associated with specified NomenclatureID.
        internal Nomenclature GetNomenclature(Int64 NomenclatureID)
        {
            // Same cache-then-DataLayer pattern as GetCell(Int64); a missing ID is never cached.
            Nomenclature Obj = mobjNomenclatureCache[NomenclatureID];
            if (Obj != null)
            {
                return Obj;
            }
            using (DataLayerAgent DL = GetDataLayer())
            {
                Obj = DL.DataLayer.GetNomenclature(NomenclatureID);
                if (Obj != null)
                {
                    mobjNomenclatureCache[NomenclatureID] = Obj;
                }
            }
            return Obj;
        }

        //returns relatio object: document row associated with specified unique row ID.
        internal DocumentRow GetDocumentRow(Int64 DocumentRowID)
        {
            // Same cache-then-DataLayer pattern; rows fetched by GetDocumentRows or by document
            // and nomenclature also land in this cache.
            DocumentRow Obj = mobjDocumentRowCache[DocumentRowID];
            if (Obj != null)
            {
                return Obj;
            }
            using (DataLayerAgent DL = GetDataLayer())
            {
                Obj = DL.DataLayer.GetDocumentRow(DocumentRowID);
                if (Obj != null)
                {
                    mobjDocumentRowCache[DocumentRowID] = Obj;
                }
            }
            return Obj;
        }

        internal Event GetEvent(Int64 EventID)
        {
            // InsertEvent relies on this method to load and cache a newly inserted event by its
            // new ID.
            Event Obj = mobjEventCache[EventID];
            if (Obj != null)
            {
                return Obj;
            }
            using (DataLayerAgent DL = GetDataLayer())
            {
                Obj = DL.DataLayer.GetEvent(EventID);
                if (Obj != null)
                {
                    mobjEventCache[EventID] = Obj;
                }
            }
            return Obj;
        }

        public Event GetEvent(DocumentRow row, Nomenclature article, Cell cell)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // The event for a row, article and cell combination is always fetched from the
                // DataLayer; the cache only receives the result under its ID.
                var evt = DL.DataLayer.GetEvent(row, article, cell);
                if (evt != null)
                    mobjEventCache[evt.ID] = evt;
                return evt;
            }
        }
        internal bool CacheContainsDocument(string DocNum)
        {
            // These checks look at memory only and never query the DataLayer, so false just means
            // "not loaded yet".
            return (mobjDocumentCache[DocNum] != null);
        }

        internal bool CacheContainsDocumentRow(Int64 ID)
        {
            return (mobjDocumentRowCache[ID] != null);
        }

        internal bool CacheContainsCell(Int64 ID)
        {
            return (mobjCellCache[ID] != null);
        }

        internal bool CacheContainsEvent(Int64 ID)
        {
            return (mobjEventCache[ID] != null);
        }

        internal bool CacheContainsNomenclature(Int64 ID)
        {
            return (mobjNomenclatureCache[ID] != null);
        }

        internal void CacheKeepAlive(Event eventObject, bool keepAlive)
        {
            // Forwards the flag for this event's ID to the event cache. The argument is
            // dereferenced, so a null event throws.
            mobjEventCache.KeepAlive(eventObject.ID, keepAlive);
        }
        internal void CacheKeepAlive(DocumentRow documentRow)
        {
            // Unlike the event and cell overloads, no flag is passed here; the cache's KeepAlive
            // overload without a flag is used.
            mobjDocumentRowCache.KeepAlive(documentRow.ID);
        }
        internal void CacheKeepAlive(Nomenclature nomenclature)
        {
            mobjNomenclatureCache.KeepAlive(nomenclature.ID);
        }
        internal void CacheKeepAlive(Cell cell, bool keepAlive)
        {
            mobjCellCache.KeepAlive(cell.ID, keepAlive);
        }

        public void CleanUpCache()
        {
            // Runs CleanUp on all five caches and also drops the loaded weight-code masks, so the
            // next GetWeightcodeMasks reads them from the DataLayer again.
            mobjCellCache.CleanUp();
            mobjDocumentCache.CleanUp();
            mobjDocumentRowCache.CleanUp();
            mobjEventCache.CleanUp();
            mobjNomenclatureCache.CleanUp();
            masks = null;
        }

        public void ClearCache()
        {
            // After Clear, every ID lookup goes back to the DataLayer; the mask array is reset
            // here as well.
            mobjCellCache.Clear();
            mobjDocumentCache.Clear();
            mobjDocumentRowCache.Clear();
            mobjEventCache.Clear();
            mobjNomenclatureCache.Clear();
            masks = null;
        }
        #endregion
        #region "Retrieve data method

        public int GetEventsCount()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                return DL.DataLayer.GetEventsCount();
            }
        }

        /// <summary>
        /// A unit barcode is accepted only when its unit is one piece (coefficient 1). Otherwise the
        /// result is an empty array, so packs of several pieces add nothing.
        /// </summary>
        public Nomenclature[] GetNomenclaturesByPieceUnitBarcode(string barcode)
        {
            int coef;
            Nomenclature nomenclature;
            using (var dataLayerAgent = GetDataLayer())
            {
                // GetBaseUnit resolves a unit barcode to its article and sets coef to the number
                // of pieces in that unit.
                nomenclature = dataLayerAgent.DataLayer.GetBaseUnit(barcode, out coef);
            }

            if (nomenclature != null && coef == 1)
                return new[] { nomenclature };
            else
                return new Nomenclature[0];
        }

        private List<Nomenclature> GetNomenclaturesByGtin(string gtin, out string barcodeToAdd)
        {
            // The full GTIN is the default barcode to add; only the PreferEan branch below
            // replaces it.
            barcodeToAdd = gtin;

            List<Nomenclature> list = new List<Nomenclature>();

            // Results from every variant are appended without removing duplicates, so an article
            // matched by several variants appears more than once.
            list.AddRange(GetNomenclatureByBarcode(gtin));
            list.AddRange(GetNomenclaturesByPieceUnitBarcode(gtin));

            // Each leading-zero variant is searched as a plain and as a piece-unit barcode. In
            // PreferEan mode the one-zero-stripped form also becomes barcodeToAdd; for example,
            // 04601234567890 gives 4601234567890.
            if (gtin.StartsWith("0"))
            {
                string code = gtin.Substring(1);
                list.AddRange(GetNomenclatureByBarcode(code));
                list.AddRange(GetNomenclaturesByPieceUnitBarcode(code));
                // если не найдено ни одного товара, будем добавлять новый шк без ведущего нуля
                if (Settings.Instance.Gs1Mode == Gs1Mode.PreferEan)
                    barcodeToAdd = code;
            }

            // These checks are not exclusive. For 00000012345678 all three branches run, so
            // lookups use the full string, 0000012345678, 000012345678 and 12345678.
            if (gtin.StartsWith("00"))
            {
                string code = gtin.Substring(2);
                list.AddRange(GetNomenclatureByBarcode(code));
                list.AddRange(GetNomenclaturesByPieceUnitBarcode(code));
            }

            if (gtin.StartsWith("000000"))
            {
                string code = gtin.Substring(6);
                list.AddRange(GetNomenclatureByBarcode(code));
                list.AddRange(GetNomenclaturesByPieceUnitBarcode(code));
            }

            return list;
        }

        private List<Nomenclature> GetNomenclaturesByGs1(GS1 gs1, out string barcodeToAdd)
        {
            // Stays null when the GS1 data has none of the three fields; TranslateBarcode then
            // ignores the GS1 result.
            barcodeToAdd = null;

            List<Nomenclature> list = new List<Nomenclature>();
            string gtin = gs1[AI.Gtin];
            string content = gs1[AI.Content];
            string code = gs1[AI.CustomerPartNumber];

            // Priority is GTIN, then content, then customer part number; only the first non-empty
            // field is searched.
            if (!string.IsNullOrEmpty(gtin))
            {
                list.AddRange(GetNomenclaturesByGtin(gtin, out barcodeToAdd));
            }
            else
            // Имя самое странное, но вполне может быть таким custom part, так что проверим его на ошибочный ввод
            if (!string.IsNullOrEmpty(content))
            {
                // The content field gets the same leading-zero variants and unit lookups as a real
                // GTIN.
                list.AddRange(GetNomenclaturesByGtin(content, out barcodeToAdd));
            }
            else if (!string.IsNullOrEmpty(code))
            {
                // The customer part number is searched only as a plain barcode, with no zero
                // stripping or unit lookup.
                list.AddRange(GetNomenclatureByBarcode(code));

                // По крайней мере там код позиции. Так что добавлять его даже без GTIN поля.
                barcodeToAdd = code;
            }

            return list;
        }

        private static decimal? GetQuantityByGs1(GS1 gs1)
        {
            // List order is the priority. The first AI in this list that the code contains and
            // that parses wins, wherever it sits in the scanned string.
            var weightPositions = new List<AI>
			                     	{
			                     		AI.VarCount, AI.Count, AI.Amount1, AI.Amount2,
			                     		AI.NetWeightKg, AI.GrossWeightKg, AI.KgPerM2, AI.NetWeightLb,
			                     		AI.GrossWeightLb, AI.NetWeightT, AI.NetVolumeM3, AI.VolumeLogM3,
			                     		AI.VolumeI3, AI.VolumeF3, AI.VolumeY3, AI.VolumeLogI3,
			                     		AI.VolumeLogF3, AI.VolumeLogY3, AI.NetVolumeL, AI.VolumeLogL,
			                     		AI.NetVolumeOz, AI.NetVolumeQ, AI.NetVolumeG, AI.VolumeLogQ,
			                     		AI.VolumeLogG, AI.AreaM2, AI.AreaLogM2, AI.AreaI2,
			                     		AI.AreaF2, AI.AreaY2, AI.AreaLogI2, AI.AreaLogF2,
			                     		AI.AreaLogY2, AI.LengthM, AI.WidthM, AI.HeightM,
			                     		AI.LengthLogM, AI.WidthLogM, AI.HeightLogM, AI.LengthI,
			                     		AI.LengthF, AI.LengthY, AI.WidthI, AI.WidthF, AI.WidthY,
			                     		AI.HeightI, AI.HeightF, AI.HeightY, AI.LengthLogI,
			                     		AI.LengthLogF, AI.LengthLogY, AI.WidthLogI, AI.WidthLogF,
			                     		AI.WidthLogY, AI.HeightLogI, AI.HeightLogF, AI.HeightLogY
			                     	};

            foreach (var aiType in weightPositions)
            {
                GS1.Element element = gs1.FirstOrDefault(el => el.AI == aiType);
                if (element != null)
                {
                    decimal quantity;
                    try
                    {
                        // A value that fails to parse is skipped and the next AI in the list is
                        // tried.
                        quantity = decimal.Parse(element.Value);
                    }
                    catch
                    {
                        continue;
                    }
                    // The decimal position shifts the integer value; for example, "001250" with
                    // position 3 gives 1250 / 10^3 = 1.25. A position longer than the value moves
                    // on to the next AI, and zero returns the value unscaled.
                    int decimalPosition = element.DecimalPosition;
                    if (decimalPosition <= element.Value.Length)
                    {
                        if (decimalPosition > 0)
                        {
                            quantity = quantity/(decimal) Math.Pow(10, decimalPosition);
                        }
                        return quantity;
                    }
                }
            }

            // Null means the code carries no usable quantity AI, which TranslateBarcode accepts
            // only when allowGs1WithoutQty is set.
            return null;
        }

        public Nomenclature[] GetNomenclatureByBarcode(string Barcode)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // Always queried; every returned article is stored in the cache by its ID.
                var array = DL.DataLayer.GetNomenclatureByBarcode(Barcode);
                if (array != null)
                    mobjNomenclatureCache.Store(array, x => x.ID);
                return array;
            }
        }

        public Nomenclature[] GetNomenclatureByCode(string code)
        {
            using (var dataLayerAgent = GetDataLayer())
            {
                var array = dataLayerAgent.DataLayer.GetNomenclatureByCode(code);
                if (array != null)
                    mobjNomenclatureCache.Store(array, x => x.ID);
                return array;
            }
        }

        public Nomenclature GetNomenclatureByBarcode(string barcode, string nomenclatureCode)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                var array = DL.DataLayer.GetNomenclatureByBarcode(barcode);

                if (array != null)
                    mobjNomenclatureCache.Store(array, x => x.ID);

                // With no code given, a barcode shared by several articles is an error rather than
                // a silent pick. With a code given, the first article whose code matches is
                // returned, or null if none matches.
                if (array.Length == 0)
                    return null;

                if (string.IsNullOrEmpty(nomenclatureCode))
                {
                    if (array.Length == 1)
                        return array[0];
                    else
                        throw new Exception(string.Format(TranslationTools.Translate("Штрихкод '{0}' используется в нескольких товарах. Для разрешения неоднозначности необходимо использовать код номенклатуры."), barcode));
                }
                else
                {
                    foreach (var nomenclature in array)
                    {
                        // The comparison ignores case under the current culture; articles with a
                        // null code never match.
                        if (nomenclature.NomenclatureCode != null && nomenclature.NomenclatureCode.Equals(nomenclatureCode, StringComparison.CurrentCultureIgnoreCase))
                            return nomenclature;
                    }

                    return null;
                }
            }
        }

        public Nomenclature[] GetNomenclatures(int limit)
        {
            using (var dataLayerAgent = GetDataLayer())
            {
                var array = dataLayerAgent.DataLayer.GetNomenclatures(limit);
                if (array != null)
                    mobjNomenclatureCache.Store(array, x => x.ID);
                return array;
            }
        }

        public Nomenclature[] FindSimilarNomenclature(string nameFragment, SearchFields searchField, int limit)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                var list = DL.DataLayer.FindSimilarNomenclature(nameFragment, searchField, limit);

                GS1 gs1 = null;
                // The GS1 fallback runs only when the text search found nothing and the fragment
                // parses as GS1.
                if ((list == null || list.Length == 0) && GS1.TryParse(nameFragment, out gs1))
                {
                    // The nested call opens its own agent on the same shared DataLayer while this
                    // agent is still open.
                    list = FindSimilarNomenclatureByGs1(gs1, searchField, limit);                    
                }

                if (list != null)
                    mobjNomenclatureCache.Store(list, x => x.ID);
                return list;
            }
        }

        public Nomenclature[] FindSimilarNomenclatureByGs1(GS1 gs1, SearchFields searchField, int limit)
        {
            string gtin = gs1[AI.Gtin];
            string custom = gs1[AI.CustomerPartNumber];
            Nomenclature[] list = null;
            using (var dataLayerAgent = GetDataLayer())
            {
                if (!string.IsNullOrEmpty(gtin))
                {
                    list = dataLayerAgent.DataLayer.FindSimilarNomenclature(gtin, searchField, limit);

                    // The retry trims all leading zeros at once, e.g. 04601234567890 becomes
                    // 4601234567890, so one exact and one trimmed search are made.
                    if (list == null || list.Length == 0)
                    {
                        var gtin2 = gtin.TrimStart(new[] {'0'});
                        list = dataLayerAgent.DataLayer.FindSimilarNomenclature(gtin2, searchField, limit);
                    }
                }
                else if (!string.IsNullOrEmpty(custom))
                {
                    // The customer part number is used only when there is no GTIN. With neither
                    // field present the method returns null.
                    list = dataLayerAgent.DataLayer.FindSimilarNomenclature(custom, searchField, limit);
                }
            }
            // This method does not store its results in the cache; FindSimilarNomenclature does
            // that for its own fallback.
            return list;
        }
        //returns all documents from the DB
        public Document[] GetDocuments()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                var array = DL.DataLayer.GetDocuments();
                if (array != null)
                    mobjDocumentCache.Store(array, x => x.DocNum);
                return array;
            }
        }
        //returns all cells from the DB
        public Cell[] GetCells()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                var array = DL.DataLayer.GetCells();
                if (array != null)
                    mobjCellCache.Store(array, x => x.ID);
                return array;
            }
        }

        internal DocumentRow GetDocumentRow(string DocNum, Int64 NomenclatureID)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // The row is found by document number and nomenclature and then cached by its own
                // ID.
                var documentRow = DL.DataLayer.GetDocumentRow(DocNum, NomenclatureID);
                if (documentRow != null)
                    mobjDocumentRowCache[documentRow.ID] = documentRow;
                return documentRow;
            }
        }

        internal DocumentRow GetDocumentRow(Document document, Nomenclature nomenclature)
        {
            // A null document is passed on as a null DocNum. The nomenclature is dereferenced, so
            // it must not be null.
            return GetDocumentRow(document != null ? document.DocNum : null, nomenclature.ID);
        }

        public DocumentRow GetDocumentRow(Nomenclature nomenclature)
        {
            return GetDocumentRow(null, nomenclature.ID);
        }

        public DocumentRow[] GetDocumentRows(string DocNum)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DocumentRow[] documentRows = DL.DataLayer.GetDocumentRows(DocNum);
                // Every returned row is cached by ID, so later GetDocumentRow(Int64) calls for
                // them are served from memory.
                if (documentRows != null)
                    mobjDocumentRowCache.Store(documentRows, x => x.ID);
                return documentRows;
            }
        }

        internal decimal GetDocumentRowCollected(DocumentRow documentRow)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                return DL.DataLayer.GetDocumentRowCollected(documentRow.ID);
            }
        }

        internal decimal GetCollectedByNomenclature(Nomenclature nomenclature)
        {
            // A null nomenclature yields 0 without querying the DataLayer.
            if (nomenclature == null)
                return 0;

            using (DataLayerAgent DL = GetDataLayer())
            {
                return DL.DataLayer.GetCollectedByNomenclature(nomenclature.ID);
            }
        }

        //returns all events stored in the DB
        public Event[] GetEvents()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // All events are loaded and each is cached by its ID.
                var events = DL.DataLayer.GetEvents();
                if (events != null)
                    mobjEventCache.Store(events, x => x.ID);
                return events;
            }
        }

        public bool GetEventFields(long EventID, out long CellID, out long DocumentRowID, out long NomenclatureID, out decimal Quantity, out string SerialNumber, out decimal price, out DateTime timestamp)
        {
            // No Event object is built or cached here; the DataLayer's result and out values are
            // passed through unchanged.
            using (DataLayerAgent DL = GetDataLayer())
            {
                //returns cell, row and other fields for specified event ID
                return DL.DataLayer.GetEventFields(EventID, out CellID, out DocumentRowID, out NomenclatureID, out Quantity, out SerialNumber, out price, out timestamp);
            }
        }

        #endregion
        #region "Special Methods"

        //translates of defines an object(or collection) from the specified barcode
        public Nomenclature[] TranslateBarcode(ref string barcode, out decimal? quantity, bool TranslateUnits, bool AddUnknownBarcode, bool allowGs1WithoutQty)
        {
            // Steps run in order, and each may rewrite barcode and quantity for the next. First
            // comes the first matching weight-code mask, then a plain barcode lookup, then
            // optional unit translation, then GS1 parsing, and finally an optional insert of the
            // unknown barcode.
            quantity = null;
            GS1 gs1 = null;
            var nomenclatures = new List<Nomenclature>();
   
            // An empty barcode returns an empty array, and nothing is inserted even when
            // AddUnknownBarcode is set.
            if (string.IsNullOrEmpty(barcode))
            {
                return new Nomenclature[0];
            }

            // Masks come ordered from GetWeightcodeMasks. Only the first mask that parses is used,
            // because both outcomes below break out of the loop.
            foreach (string mask in GetWeightcodeMasks())
            {
                string prefix;
                string code;
                decimal q;
                if (ParseWeightcode(barcode, mask, out prefix, out code, out q))
                {
                    quantity = q;
                    // Three lookups: the prefix plus code as a barcode, the code as a nomenclature
                    // code, and the code as a barcode.
                    nomenclatures.AddRange(GetNomenclatureByBarcode(prefix + code));
                    nomenclatures.AddRange(GetNomenclatureByCode(code));
                    nomenclatures.AddRange(GetNomenclatureByBarcode(code));

                    // Если нашли товар, вменяем
                    if (nomenclatures.Any())
                        break;

                    // Если не нашли, то не считаем за весовой код, пробуем вновь по обычному
                    barcode = code;
                    // When nothing is found, the scan is treated as an ordinary barcode,
                    // continuing with the extracted code only.
                    nomenclatures.Clear();
                    break;
                }
            }

            // This runs in every case, so after a weight-code hit the barcode lookup is also done
            // and its matches are appended.
            nomenclatures.AddRange(GetNomenclatureByBarcode(barcode));

            if (TranslateUnits)
            {
                int count;
                Nomenclature unitArticle;
                using (var dataLayerAgent = GetDataLayer())
                {
                    // The unit lookup uses the current barcode, which may already have been
                    // reduced to the weight-code's code part.
                    unitArticle = dataLayerAgent.DataLayer.GetBaseUnit(barcode, out count);
                }

                if (unitArticle != null)
                {
                    nomenclatures.Add(unitArticle);
                    // The unit's piece count replaces any earlier quantity, and the barcode
                    // becomes the base article's own barcode for the steps that follow.
                    quantity = count;
                    barcode = unitArticle.Barcode;
                }
            }

            // GS1 is skipped in Debug mode, when Gs1Mode is Off, or when the current barcode does
            // not parse as GS1.
            if (Settings.Instance.Mode != Settings.WorkMode.Debug
                && Settings.Instance.Gs1Mode != Gs1Mode.Off
                && GS1.TryParse(barcode, out gs1))
            {
                decimal? weight = GetQuantityByGs1(gs1);
                // A GS1 code without a quantity AI is used only when allowGs1WithoutQty is set;
                // the quantity then defaults to 1.
                if (weight.HasValue || allowGs1WithoutQty)
                {
                    string barcodeToAdd;
                    var list = GetNomenclaturesByGs1(gs1, out barcodeToAdd);

                    // An empty barcodeToAdd means no GTIN, content or part number was found, and
                    // the GS1 result is discarded.
                    if (!string.IsNullOrEmpty(barcodeToAdd))
                    {
                        nomenclatures.AddRange(list);
                        barcode = barcodeToAdd;
                        quantity = weight ?? 1;

                        _log.DebugFormat("Штрихкод опознан как GS1. В справочнике найдено товаров {0}; приоритетный штрихкод: \"{1}\"; количество: {2}",
                        	             list.Count, barcodeToAdd, weight);

                        // Если не нашли в справочнике товаров, то добавляем сам приоритетный штрихкод
                        if (AddUnknownBarcode && !list.Any())
                        {
                            // The priority barcode from the GS1 data is inserted, not the raw
                            // scanned string, and then read back so the new article is returned.
                            InsertNomenclature(barcodeToAdd, null, null, null);
                            nomenclatures.AddRange(GetNomenclatureByBarcode(barcode));
                        }
                    }
                }
            }

            // The last fallback inserts whatever barcode the earlier steps left, which may differ
            // from what was scanned.
            if (AddUnknownBarcode && !nomenclatures.Any())
            {
                InsertNomenclature(barcode, null, null, null);
                nomenclatures.AddRange(GetNomenclatureByBarcode(barcode));
            }

            // Lists from all steps are concatenated without removing duplicates, so callers may
            // receive the same article more than once.
            return nomenclatures.ToArray();
        }

        private bool ParseWeightcode(string barcode, string mask, out string prefix, out string code, out decimal quantity)
        {
            code = "";
            quantity = 0;
            prefix = null;

            try
            {
                // Mask and barcode must have equal length. For example, mask 22CCCCCWWWWWF matches
                // barcode 2212345012349 with code 12345, weight digits 01234 and the final F digit
                // ignored.
                if (barcode.Length != mask.Length)
                {
                    return false;
                }

                // The first two characters are compared literally; ValidateMask requires them to
                // be digits.
                string maskPrefix = mask.Substring(0, 2);
                string barcodePrefix = barcode.Substring(0, 2);

                if (barcodePrefix != maskPrefix)
                {
                    return false;
                }

                code = "";
                string weightStr = "";

                // Mask letters are upper-cased here: F skips a character, C feeds the code, and W
                // or Q feed the quantity. Any other character must equal the barcode character.
                for (int i = 2; i < mask.Length; i++)
                {
                    char maskSign = char.ToUpper(mask[i]);
                    switch (maskSign)
                    {
                        case 'F':
                            break;
                        case 'C':
                            code += barcode[i];
                            break;
                        case 'W':
                        case 'Q':
                            weightStr += barcode[i];
                            break;
                        default:
                            {
                                // Literal characters that follow the first two without a gap
                                // extend the prefix. Mask 2100CCCCCQQQQ therefore returns prefix
                                // 2100, while a later literal after the C run is only checked.
                                if (maskSign != barcode[i])
                                    return false;

                                // Префикс продолжается, пока подряд с начала маски идут символы-разделители
                                if (barcodePrefix.Length == i)
                                    barcodePrefix += maskSign;

                                break;
                            }
                    }
                }
                try
                {
                    quantity = Tools.ParseDecimal(weightStr);
                    // W means the parsed value is scaled by 0.001, so 01234 becomes 1.234. Q keeps
                    // the value as parsed.
                    if (mask.IndexOf('W') >= 0)
                        quantity = quantity*0.001m;
                }
                catch
                {
                    return false;
                }

                // TranslateBarcode prepends this prefix to the code for one of its barcode
                // lookups.
                prefix = barcodePrefix;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a short mask breaking Substring, is logged and treated as
                // "mask does not match".
                _log.ErrorFormat("BusinessLogic.ParseWeightcode(\"{0}\", \"{1}\", \"{2}\", \"{3}\"): {4}", barcode, mask, code, quantity, ex.Message);
                // NOTE: do not throw exception here because this function is called from within internal app methods
                return false;
            }
        }

        public Document[] GetUncompletedDocuments(Nomenclature article, decimal? quantity)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                var array = DL.DataLayer.GetUncompletedDocuments(article, quantity);
                // Returned documents are cached by DocNum; a null array is passed through without
                // caching.
                if (array != null)
                    mobjDocumentCache.Store(array, x => x.DocNum);
                return array;
            }
        }

        public Document[] GetDocuments(Nomenclature article)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                var array = DL.DataLayer.GetDocuments(article);
                if (array != null)
                    mobjDocumentCache.Store(array, x => x.DocNum);
                return array;
            }
        }

        public bool SerialNumberExists(Nomenclature article, string SerialNumber)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                return DL.DataLayer.SerialNumberExists(article, SerialNumber);
            }
        }

        public Event InsertEvent(DocumentRow documentRow, Nomenclature article, Cell cell, decimal quantity, string serialNumber, decimal price)
        {
            return InsertEvent(documentRow, article, cell, quantity, serialNumber, price, DateTime.Now);
        }

        public Event InsertEvent(DocumentRow documentRow, Nomenclature article, Cell cell, decimal quantity, string serialNumber, decimal price, DateTime timestamp)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // In demo mode, an article that already has events may always be recorded again. A
                // new article throws DemoException once the DataLayer reports that the event limit
                // is exceeded.
                if (IsDemo)
                {
                    if (!DL.DataLayer.EventsHasNomenclature(article.ID) && DL.DataLayer.EventsExceedLimit())
                    {
                        throw new DemoException();
                    }
                }

                // A serial number already recorded for this article makes the method return null
                // without inserting anything.
                if (serialNumber != null)
                {
                    if (DL.DataLayer.SerialNumberExists(article, serialNumber))
                    {
                        return null;
                    }
                }

                long eventID = DL.DataLayer.InsertEvent(documentRow, article, cell, quantity, serialNumber, price, timestamp);
                // The new event is loaded through GetEvent(Int64), so it is read back from the
                // DataLayer and cached by its new ID.
                var objEvent = GetEvent(eventID);

                // The notification is sent only while ConnectionManager reports a connection;
                // otherwise the event is stored locally only.
                if (ConnectionManager.IsConnected)
                {
                    ConnectionManager.SendEventNotify(objEvent);
                }

                return objEvent;
            }
        }

        public void DeleteEvent(Event eventObject)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.DeleteEvent(eventObject);
            }
        }

        public bool ValidateBarcode(string barcode)
        {
            return true;
        }

        internal void UpdateEvent(long ID, DocumentRow documentRow, Nomenclature article, Cell cell, decimal quantity, string SerialNumber, decimal price, DateTime timestamp)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.UpdateEvent(ID, documentRow, article, cell, quantity, SerialNumber, price, timestamp);
            }
        }

        /// <summary>
        /// Null means the masks are not loaded yet. CleanUpCache, ClearCache and the three
        /// mask-changing methods reset it.
        /// </summary>
        string[] masks;
        public string[] GetWeightcodeMasks()
        {
            if (masks != null)
                return masks;

            using (var dataLayerAgent = GetDataLayer())
            {
                // Each mask keeps its original position, its first two characters and its count of
                // leading digits for the sort below.
                var maskList = 
                dataLayerAgent.DataLayer.GetMasks()
                    .Select((mask, index) => new
                                                 {
                                                     Mask = mask,
                                                     Index = index,
                                                     Prefix = mask.Substring(0, 2),
                                                     Len = GetMaskPrefixLen(mask)
                                                 }).ToList();

                // Sorted by the two-character prefix, then longer digit prefix first, then
                // original order. So for prefix 21, mask 2100CCCCCQQQQ (4 leading digits) is tried
                // before 21CCCCCWWWWWF (2).
                maskList.Sort((x, y) =>
                          {
                              int compare = x.Prefix.CompareTo(y.Prefix);
                              // Для одинаковых префиксов размещаем в первую очередь маски с большей префиксностью
                              compare = compare == 0 ? -x.Len.CompareTo(y.Len) : compare;
                              compare = compare == 0 ? x.Index.CompareTo(y.Index) : compare;
                              return compare;
                          });

                // Distinct keeps the first occurrence, so a duplicated mask stays at its earliest
                // sorted position.
                masks = maskList.Select(x => x.Mask).Distinct().ToArray();
                return masks;
            }
        }

        // Возвращает количество цифр в префиксе маски весового кода
        public static int GetMaskPrefixLen(string mask)
        {
            // Counts leading digits, e.g. 2100CCCC gives 4. A mask made only of digits, or an
            // empty one, returns 0 because no non-digit is reached.
            int result = 0;
            for (int i = 0; i < mask.Length; i++)
                if (!char.IsDigit(mask[i]))
                {
                    result = i;
                    break;
                }
            return result;
        }

        public void DeleteBase()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                // All five deletes run on one agent, so with AutoCloseDBConnection set the
                // connection closes only after the last of them.
                DL.DataLayer.DeleteEvents();
                DL.DataLayer.DeleteDocuments();
                DL.DataLayer.DeleteUnits();
                DL.DataLayer.DeleteCells();
                DL.DataLayer.DeleteNomenclature();
            }
        }

        public void DeleteEvents()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.DeleteEvents();
            }
        }

        public void InsertWeightcodeMask(string mask)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.InsertWeightcodeMask(mask);
                // Clearing the array forces the next GetWeightcodeMasks to reload and re-sort the
                // masks, including the new one.
                masks = null;
            }
        }

        public void DeleteWeightcodeMask(string mask)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.DeleteWeightcodeMask(mask);
                masks = null;
            }
        }

        public void DeleteWeightcodeMasks()
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.DeleteWeightcodeMasks();
                masks = null;
            }
        }

        public bool ValidateMask(string mask)
        {
            try
            {
                if (mask == null)
                {
                    return false;
                }

                // A valid mask is at most MASK_LENGTH characters long and starts with two digits.
                if (mask.Length > Settings.Consts.MASK_LENGTH)
                {
                    return false;
                }

                //префикс
                if (mask.Length < 2 || !char.IsDigit (mask[0]) || !char.IsDigit (mask[1]))
                {
                    return false;
                }

                //штрихкод
                int barcodePos = mask.IndexOf('C');
                // Exactly one contiguous run of C characters is required; a mask without C is
                // rejected.
                if (barcodePos < 0)
                {
                    return false;
                }
                
                int barcodeLen = 0;
                while (barcodePos < mask.Length && mask[barcodePos] == 'C')
                {
                    ++barcodeLen;
                    ++barcodePos;
                }

                // The code run may hold at most 29 characters, and any further C after it fails.
                // For example, 21CCCFFCC is rejected.
                if (barcodeLen > 29 || mask.IndexOf('C', barcodePos) > 0) 
                {
                    return false;
                }

                //количество
                if (mask.IndexOf('Q') * mask.IndexOf('W') >= 0)
                {
                    // Exactly one of Q or W must appear. The product of the two indexes is 1 when
                    // both are missing and non-negative when both are present, and both cases
                    // fail.
                    return false;
                }

                // The single quantity letter must form one contiguous run of at most 16
                // characters.
                int countPos = mask.IndexOf('Q') < 0 ? mask.IndexOf('W') : mask.IndexOf('Q');
                char countSign = mask[countPos];
                int countLen = 0;
                while (countPos < mask.Length && mask[countPos] == countSign)
                {
                    ++countLen;
                    ++countPos;
                }

                if (countLen > 16 || mask.IndexOf(countSign, countPos) > 0)
                {
                    return false;
                }

                for (int i = 2; i < mask.Length; ++i)
                {
                    // Here only upper-case C, W, Q and F or digits are accepted after the prefix,
                    // although ParseWeightcode upper-cases mask letters itself.
                    if (mask[i] != 'C' && mask[i] != 'W' && mask[i] != 'Q' && mask[i] != 'F' && !char.IsDigit(mask[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged and reported as an invalid mask instead of
                // propagating.
                _log.Error("BusinessLogic.ValidateMask(\"" + mask + "\")", ex);
                // NOTE: do not throw exception here, this function is called form other app methods
                return false;
            }
        }

        public void InsertCell(string name, string cellBarcode)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.InsertCell(name, cellBarcode);
            }
        }

        public void InsertNomenclature(string barcode, string name, decimal? price, string nomenclatureCode)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.InsertNomenclature(barcode, name, price, nomenclatureCode);
            }
        }

        public void InsertUnit(Nomenclature nomenclature, string unitBarcode, int coeff)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.InsertUnit(nomenclature, unitBarcode, coeff);
            }
        }

        public void InsertDocumentRow(Nomenclature nomenclature, decimal total, Document document, bool createdOnTsd)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.InsertDocumentRow(nomenclature, total, document, createdOnTsd);
            }
        }

        public void InsertPhoto(Photo photo)
        {
            using (DataLayerAgent DL = GetDataLayer())
            {
                DL.DataLayer.InsertPhoto(photo);
            }
        }

        public void RefreshConnectionString()
        {
            // Only the stored string changes. A DataLayer already open keeps its connection until
            // it is disposed, for example through CloseDataConnection.
            mstrConnectionString = Settings.Instance.ConnectionString;
        }

        #endregion

        /// <summary>
        /// Gives each method a using-scoped handle on the shared DataLayer without making every
        /// call close the connection.
        /// </summary>
        private class DataLayerAgent : IDisposable
        {
            private DataLayer mDL;
            private bool mbolCloseOnAgentDispose;
            
            internal DataLayerAgent(DataLayer DL, bool CloseOnAgentDispose)
            {
                mbolCloseOnAgentDispose = CloseOnAgentDispose;
                mDL = DL;
            }
            public void Dispose()
            {
                // Without AutoCloseDBConnection, disposing the agent leaves the DataLayer open for
                // the next call. With it, the DataLayer is disposed and GetDataLayer later builds
                // a new one.
                if (mbolCloseOnAgentDispose)
                {
                    mDL.Dispose();
                }
            }
            public DataLayer DataLayer {get {return mDL;}}
        }

    }
}
