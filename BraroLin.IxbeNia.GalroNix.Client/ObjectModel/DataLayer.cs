/*
 * Reads and writes the terminal's SQL Server Compact database over one connection that the
 * constructor opens and Dispose closes. Every statement goes through CreateCommand, which binds
 * name/value pairs, and then through Select, Scalar or Execute. Select copies all rows into object
 * arrays before it returns, so a caller may run more queries while walking a result. The To*
 * converters turn those arrays into model objects by column position, asking the owning AppModel
 * first and handing back its cached object when it holds that ID. CreateDatabase is static and
 * builds the file and its tables apart from any instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text.RegularExpressions;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Доступ к базе данных терминала (SQL Server Compact). The schema is the one the PC component
    /// reads and writes. Objects already cached by the owner are handed back as they are, NULL keys
    /// read as 0, and arrays are never null.
    /// </summary>
    internal class DataLayer : IDisposable
    {
        /// <summary>
        /// The To* converters read these columns by position, so the order here is fixed: ID r[0],
        /// Barcode r[1], Name r[2], Price r[3], NomenclatureCode r[4]; FindSimilarNomenclature
        /// matches on r[1], r[2] and r[4].
        /// </summary>
        private const string NomenclatureSelect = "select ID, Barcode, Name, Price, NomenclatureCode from Nomenclature";
        private const string CellSelect = "select ID, Name, CellBarcode from Cells";
        private const string DocumentRowSelect = "select ID, IDNOM, Total, DocNum, CreatedOnTSD, AllowSurplus from Documents";
        /// <summary>
        /// Eight columns, read by position in ToEvents and GetEventFields; the latter's empty
        /// fallback row has the same length.
        /// </summary>
        private const string EventSelect = "select ID, IDCELL, IDDOC, IDNOM, Quantity, Serial, Price, TimeStamp from Events";

        /// <summary>
        /// Consulted by every To* converter before an object is built, and passed to each new model
        /// object.
        /// </summary>
        private readonly AppModel _owner;
        /// <summary>
        /// Shared by all commands of this instance; it stays open from the constructor until
        /// Dispose.
        /// </summary>
        private SqlCeConnection _connection;

        public bool Disposed { get; private set; }

        public DataLayer(string connStr, AppModel owner)
        {
            _owner = owner;
            // Opening here means a connection string that cannot be opened fails at construction,
            // before any query.
            _connection = new SqlCeConnection(connStr);
            _connection.Open();
        }

        public void Dispose()
        {
            // A second Dispose returns here, so the connection is closed and disposed only once.
            if (Disposed)
                return;
            Disposed = true;
            _connection.Close();
            _connection.Dispose();
        }

        #region создание БД

        /// <summary>
        /// Создание пустой базы данных: the file named in the connection string and its tables.
        /// </summary>
        public static void CreateDatabase(string connStr)
        {
            // The engine creates the file named in the connection string; only then can a
            // connection open it to add the tables.
            using (SqlCeEngine engine = new SqlCeEngine(connStr))
                engine.CreateDatabase();
            using (SqlCeConnection connection = new SqlCeConnection(connStr))
            {
                connection.Open();
                // Each DDL string runs as its own command, one statement at a time, and in this
                // order, so each index is created after its table. The schema declares no foreign
                // keys.
                foreach (string ddl in new[]
                    {
                        @"create table Nomenclature (ID bigint identity not null primary key, Barcode nvarchar(256) not null,
                            Name nvarchar(200) null, Price numeric(18,4) null, NomenclatureCode nvarchar(20) null, IsMarked bit null)",
                        "create index IX_Nomenclature_Barcode on Nomenclature(Barcode)",
                        "create table Units (IDNOM bigint not null, UnitBarcode nvarchar(256) not null, Coef int not null)",
                        "create index IX_Units_UnitBarcode on Units(UnitBarcode)",
                        "create table Cells (ID bigint identity not null primary key, Name nvarchar(20) not null, CellBarcode nvarchar(256) null)",
                        "create table WeightcodeMasks (Mask nvarchar(256) not null)",
                        @"create table Documents (ID bigint identity not null primary key, IDNOM bigint null, Total numeric(18,4) null,
                            DocNum nvarchar(200) null, CreatedOnTSD bit null, AllowSurplus bit null, RowNumber nvarchar(200) null, Price numeric(18,4) null)",
                        "create table DocumentHeads (DocNum nvarchar(200) not null primary key, AllowNewRows bit not null, AllowSurplus bit null)",
                        @"create table Events (ID bigint identity not null primary key, IDDOC bigint null, IDNOM bigint null, IdDocSerial bigint null,
                            TimeStamp datetime null, IDCELL bigint null, Quantity numeric(18,4) null, Serial nvarchar(256) null, Price numeric(18,4) null)",
                        "create table Photos (ID bigint identity not null primary key, Comments nvarchar(256) null, ItemBarcode nvarchar(256) null, ItemCode nvarchar(20) null)",
                        "create table PhotoChunks (PhotoID bigint not null, Number int not null, Data varbinary(8000) null)",
                        "create table DocumentSerials (Id int identity not null primary key, IdDoc int null, Serial nvarchar(256) null)",
                    })
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(ddl, connection))
                        cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Документы

        /// <summary>
        /// The head of a document sent by the PC, or null when it has none.
        /// </summary>
        public Document GetDocument(string docNum)
        {
            // AllowNewRows is not null in the schema but still falls back to false; AllowSurplus
            // stays nullable and is passed on as is.
            var rows = Select("select AllowNewRows, AllowSurplus from DocumentHeads where DocNum = @DocNum", "@DocNum", docNum);
            if (rows.Count == 0)
                return null;
            return new Document(_owner, docNum, ToBool(rows[0][0]) ?? false, ToBool(rows[0][1]));
        }

        public Document[] GetDocuments()
        {
            return ToDocuments(Select("select DocNum from Documents where DocNum is not null union select DocNum from DocumentHeads")
                .Select(r => (string)r[0]));
        }

        public Document[] GetDocuments(Nomenclature article)
        {
            // Distinct gives one number per document even when the item has several rows in it.
            return ToDocuments(Select("select distinct DocNum from Documents where IDNOM = @IDNOM and DocNum is not null", "@IDNOM", article.ID)
                .Select(r => (string)r[0]));
        }

        /// <summary>
        /// Documents whose row of this item still lacks something (at least quantity, when given).
        /// </summary>
        public Document[] GetUncompletedDocuments(Nomenclature article, decimal? quantity)
        {
            var rows = Select(@"select d.DocNum, d.Total, sum(e.Quantity) from Documents d left outer join Events e on e.IDDOC = d.ID
                where d.IDNOM = @IDNOM and d.DocNum is not null group by d.ID, d.DocNum, d.Total order by d.ID", "@IDNOM", article.ID);
            // Remainder is Total minus collected. Example: Total 10, events 3 and 4 give 3; the
            // document is kept for quantity null or 2 and dropped for 5. A NULL Total reads as 0,
            // so such a row is never kept.
            return ToDocuments(rows
                .Where(r => ToDecimal(r[1]) - ToDecimal(r[2]) > 0 && (quantity == null || ToDecimal(r[1]) - ToDecimal(r[2]) >= quantity))
                .Select(r => (string)r[0]));
        }

        private Document[] ToDocuments(IEnumerable<string> docNums)
        {
            // For each number the cached document is returned if the owner has one; otherwise
            // GetDocument reads its head, and a number without a head gets a plain Document with
            // only its number. Each uncached number costs one more query.
            return docNums.Distinct().Select(docNum => _owner.CacheContainsDocument(docNum)
                ? _owner.GetDocument(docNum)
                : GetDocument(docNum) ?? new Document(_owner, docNum)).ToArray();
        }

        #endregion

        #region Ячейки

        public Cell GetCell(long id)
        {
            return ToCells(Select(CellSelect + " where ID = @ID", "@ID", id)).FirstOrDefault();
        }

        public Cell GetCell(string name)
        {
            // Name has no unique constraint in the schema; with several matches the first row the
            // query returns is used.
            return ToCells(Select(CellSelect + " where Name = @Name", "@Name", name)).FirstOrDefault();
        }

        public Cell GetCellByBarcode(string cellBarcode)
        {
            return ToCells(Select(CellSelect + " where CellBarcode = @CellBarcode", "@CellBarcode", cellBarcode)).FirstOrDefault();
        }

        public Cell[] GetCells()
        {
            return ToCells(Select(CellSelect));
        }

        private Cell[] ToCells(List<object[]> rows)
        {
            // Name is cast directly because the schema makes it not null; CellBarcode may be NULL
            // and goes through ToStr.
            return rows.Select(r => _owner.CacheContainsCell(ToId(r[0]))
                ? _owner.GetCell(ToId(r[0]))
                : new Cell(_owner, ToId(r[0]), (string)r[1], ToStr(r[2]))).ToArray();
        }

        public void InsertCell(string name, string cellBarcode)
        {
            // Nothing is returned; the new cell is found afterwards by name or barcode.
            Execute("insert into Cells(Name, CellBarcode) values(@Name, @CellBarcode)", "@Name", name, "@CellBarcode", cellBarcode);
        }

        #endregion

        #region Номенклатура

        public Nomenclature GetNomenclature(long id)
        {
            return ToNomenclatures(Select(NomenclatureSelect + " where ID = @ID", "@ID", id)).FirstOrDefault();
        }

        public Nomenclature[] GetNomenclatureByBarcode(string barcode)
        {
            // Barcode is not unique, so several items may come back; no match gives an empty
            // array.
            return ToNomenclatures(Select(NomenclatureSelect + " where Barcode = @Barcode", "@Barcode", barcode));
        }

        public Nomenclature[] GetNomenclatureByCode(string code)
        {
            return ToNomenclatures(Select(NomenclatureSelect + " where NomenclatureCode = @NomenclatureCode", "@NomenclatureCode", code));
        }

        public Nomenclature[] GetNomenclatures(int limit)
        {
            // All rows are read first and the limit is applied in memory, so the cost follows the
            // table size, not the limit.
            return ToNomenclatures(Select(NomenclatureSelect + " order by ID").Take(limit).ToList());
        }

        /// <summary>
        /// Case-insensitive search by the chosen field (or all of them), anywhere in the text or,
        /// with SearchForStartLine, at its start.
        /// </summary>
        public Nomenclature[] FindSimilarNomenclature(string fragment, SearchFields searchField, int limit)
        {
            // Read once per call, so a change of the setting applies to the next search.
            bool startOnly = Settings.Instance.SearchForStartLine;
            // A NULL column arrives as DBNull, which is not a string and never matches. An empty
            // fragment matches every non-NULL value in both modes. Example: fragment "ab" matches
            // Name "Cable" when searching anywhere but not when searching at the start.
            Func<object, bool> match = v => v is string && (startOnly
                ? ((string)v).StartsWith(fragment, StringComparison.CurrentCultureIgnoreCase)
                : ((string)v).IndexOf(fragment, StringComparison.CurrentCultureIgnoreCase) >= 0);
            // Штрихкод matches Barcode, Наименование Name, Артикул NomenclatureCode, and any other
            // value matches if one of the three does. The filter is lazy, so Take stops after
            // limit matches, but every row has already been read.
            var rows = Select(NomenclatureSelect + " order by Name").Where(r =>
                searchField == SearchFields.Штрихкод ? match(r[1]) :
                searchField == SearchFields.Наименование ? match(r[2]) :
                searchField == SearchFields.Артикул ? match(r[4]) :
                match(r[1]) || match(r[2]) || match(r[4]));
            return ToNomenclatures(rows.Take(limit).ToList());
        }

        /// <summary>
        /// The item a unit barcode belongs to; coef is the unit's coefficient (the quantity it stands for).
        /// </summary>
        public Nomenclature GetBaseUnit(string unitBarcode, out int coef)
        {
            // coef stays 0 when no unit row exists and when the unit points to an ID with no item,
            // so 0 comes with a null result.
            coef = 0;
            var rows = Select("select IDNOM, Coef from Units where UnitBarcode = @UnitBarcode", "@UnitBarcode", unitBarcode);
            if (rows.Count == 0)
                return null;
            // Only the first unit row is used if a unit barcode was inserted more than once.
            // Example: a unit row with Coef 12 returns its item and coef 12.
            Nomenclature nomenclature = GetNomenclature(ToId(rows[0][0]));
            if (nomenclature != null)
                coef = Convert.ToInt32(rows[0][1]);
            return nomenclature;
        }

        private Nomenclature[] ToNomenclatures(List<object[]> rows)
        {
            // A NULL Price reads as 0, not null, so a missing price and a zero price look the same
            // to callers.
            return rows.Select(r => _owner.CacheContainsNomenclature(ToId(r[0]))
                ? _owner.GetNomenclature(ToId(r[0]))
                : new Nomenclature(_owner, ToId(r[0]), ToStr(r[1]), ToStr(r[2]), ToDecimal(r[3]), ToStr(r[4]))).ToArray();
        }

        public void InsertNomenclature(string barcode, string name, decimal? price, string nomenclatureCode)
        {
            // A null price or code is sent as NULL, because its parameter name appears in this
            // text and CreateCommand keeps it.
            Execute("insert into Nomenclature(Barcode, Name, Price, NomenclatureCode) values(@Barcode, @Name, @Price, @NomenclatureCode)",
                "@Barcode", barcode, "@Name", name, "@Price", price, "@NomenclatureCode", nomenclatureCode);
        }

        public void InsertUnit(Nomenclature nomenclature, string unitBarcode, int coef)
        {
            Execute("insert into Units(IDNOM, UnitBarcode, Coef) values(@IDNOM, @UnitBarcode, @Coef)",
                "@IDNOM", nomenclature.ID, "@UnitBarcode", unitBarcode, "@Coef", coef);
        }

        #endregion

        #region Строки документов

        public DocumentRow GetDocumentRow(long id)
        {
            return ToDocumentRows(Select(DocumentRowSelect + " where ID = @ID", "@ID", id)).FirstOrDefault();
        }

        /// <summary>
        /// A null document number finds the row that has no document.
        /// </summary>
        public DocumentRow GetDocumentRow(string docNum, long nomenclatureId)
        {
            // With docNum null the condition becomes "DocNum is null" and the @DocNum pair is
            // dropped. Ordering by ID returns the oldest matching row when there are several.
            return ToDocumentRows(Select(DocumentRowSelect + " where IDNOM = @IDNOM and " + EqualsOrNull("DocNum", docNum) + " order by ID",
                "@IDNOM", nomenclatureId, "@DocNum", docNum)).FirstOrDefault();
        }

        public DocumentRow[] GetDocumentRows(string docNum)
        {
            return ToDocumentRows(Select(DocumentRowSelect + " where " + EqualsOrNull("DocNum", docNum) + " order by ID", "@DocNum", docNum));
        }

        public decimal GetDocumentRowCollected(long documentRowId)
        {
            // Events.IDDOC holds a Documents row ID. Sum over no events is NULL, read as 0.
            return ToDecimal(Scalar("select sum(Quantity) from Events where IDDOC = @IDDOC", "@IDDOC", documentRowId));
        }

        public decimal GetCollectedByNomenclature(long nomenclatureId)
        {
            // Counts the item across all rows, documents and cells; no events gives 0.
            return ToDecimal(Scalar("select sum(Quantity) from Events where IDNOM = @IDNOM", "@IDNOM", nomenclatureId));
        }

        private DocumentRow[] ToDocumentRows(List<object[]> rows)
        {
            // A NULL IDNOM reads as 0 and a NULL CreatedOnTSD as false; AllowSurplus keeps its
            // NULL.
            return rows.Select(r => _owner.CacheContainsDocumentRow(ToId(r[0]))
                ? _owner.GetDocumentRow(ToId(r[0]))
                : new DocumentRow(_owner, ToId(r[0]), ToId(r[1]), ToDecimal(r[2]), ToStr(r[3]), ToBool(r[4]) ?? false, ToBool(r[5]))).ToArray();
        }

        public void InsertDocumentRow(Nomenclature nomenclature, decimal total, Document document, bool createdOnTsd)
        {
            // A null document stores DocNum NULL, the row without a document that
            // GetDocumentRow(null, id) finds. AllowSurplus, RowNumber and Price are left NULL.
            Execute("insert into Documents(IDNOM, Total, DocNum, CreatedOnTSD) values(@IDNOM, @Total, @DocNum, @CreatedOnTSD)",
                "@IDNOM", nomenclature.ID, "@Total", total, "@DocNum", document != null ? document.DocNum : null, "@CreatedOnTSD", createdOnTsd);
        }

        #endregion

        #region События

        public Event GetEvent(long id)
        {
            return ToEvents(Select(EventSelect + " where ID = @ID", "@ID", id)).FirstOrDefault();
        }

        /// <summary>
        /// The event of this row, item and cell (each may be missing), for adding scans to it.
        /// </summary>
        public Event GetEvent(DocumentRow row, Nomenclature article, Cell cell)
        {
            // Boxed as object so that a missing row or cell stays null and EqualsOrNull writes "is
            // null" for it.
            object rowId = row != null ? (object)row.ID : null;
            object cellId = cell != null ? (object)cell.ID : null;
            // Example: row null and cell with ID 5 give "IDDOC is null and IDCELL = @IDCELL", and
            // the @IDDOC pair is dropped. article is required, as its ID is read unconditionally.
            return ToEvents(Select(EventSelect + " where IDNOM = @IDNOM and " + EqualsOrNull("IDDOC", rowId) + " and " + EqualsOrNull("IDCELL", cellId) + " order by ID",
                "@IDNOM", article.ID, "@IDDOC", rowId, "@IDCELL", cellId)).FirstOrDefault();
        }

        public Event[] GetEvents()
        {
            // ID orders events that share a time stamp.
            return ToEvents(Select(EventSelect + " order by TimeStamp, ID"));
        }

        public int GetEventsCount()
        {
            return Convert.ToInt32(Scalar("select count(*) from Events"));
        }

        public bool GetEventFields(long id, out long cellId, out long documentRowId, out long nomenclatureId, out decimal quantity,
            out string serialNumber, out decimal price, out DateTime timestamp)
        {
            var rows = Select(EventSelect + " where ID = @ID", "@ID", id);
            // No such event gives a row of eight nulls, so every out value gets its empty value
            // (0, null, MinValue) and the method returns false.
            object[] r = rows.Count > 0 ? rows[0] : new object[8];
            cellId = ToId(r[1]);
            documentRowId = ToId(r[2]);
            nomenclatureId = ToId(r[3]);
            quantity = ToDecimal(r[4]);
            serialNumber = ToStr(r[5]);
            price = ToDecimal(r[6]);
            // Checks both null (the fallback row) and DBNull (a NULL column).
            timestamp = r[7] == null || r[7] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r[7]);
            return rows.Count > 0;
        }

        private Event[] ToEvents(List<object[]> rows)
        {
            // Arguments follow the select's order: ID, IDCELL, IDDOC, IDNOM, Quantity, Serial,
            // Price, TimeStamp.
            return rows.Select(r => _owner.CacheContainsEvent(ToId(r[0]))
                ? _owner.GetEvent(ToId(r[0]))
                : new Event(_owner, ToId(r[0]), ToId(r[1]), ToId(r[2]), ToId(r[3]), ToDecimal(r[4]), ToStr(r[5]), ToDecimal(r[6]), Convert.ToDateTime(r[7]))).ToArray();
        }

        public bool SerialNumberExists(Nomenclature article, string serialNumber)
        {
            // A null serial is sent as NULL, and "Serial = NULL" matches no row in SQL, so it
            // never counts as existing.
            return Convert.ToInt32(Scalar("select count(*) from Events where IDNOM = @IDNOM and Serial = @Serial",
                "@IDNOM", article.ID, "@Serial", serialNumber)) > 0;
        }

        public bool EventsHasNomenclature(long nomenclatureId)
        {
            return Convert.ToInt32(Scalar("select count(*) from Events where IDNOM = @IDNOM", "@IDNOM", nomenclatureId)) > 0;
        }

        /// <summary>
        /// True when the events already hold as many different items as the demo version allows.
        /// </summary>
        public bool EventsExceedLimit()
        {
            // Uses >=, so the result is already true when the count reaches the limit, not only
            // past it.
            return Select("select distinct IDNOM from Events").Count >= AppModel.DemoLimitNomenclature;
        }

        public long InsertEvent(DocumentRow row, Nomenclature article, Cell cell, decimal quantity, string serialNumber, decimal price, DateTime timestamp)
        {
            Execute("insert into Events(IDDOC, IDNOM, TimeStamp, IDCELL, Quantity, Serial, Price) values(@IDDOC, @IDNOM, @TimeStamp, @IDCELL, @Quantity, @Serial, @Price)",
                "@IDDOC", row != null ? (object)row.ID : null, "@IDNOM", article.ID, "@TimeStamp", timestamp,
                "@IDCELL", cell != null ? (object)cell.ID : null, "@Quantity", quantity, "@Serial", serialNumber, "@Price", price);
            // The new ID is read as the largest ID, which holds as long as no other insert into
            // Events happens between the two commands.
            return ToId(Scalar("select max(ID) from Events"));
        }

        /// <summary>
        /// The time stamp is written as the event holds it: as recorded, unless it was changed.
        /// </summary>
        public void UpdateEvent(long id, DocumentRow row, Nomenclature article, Cell cell, decimal quantity, string serialNumber, decimal price, DateTime timestamp)
        {
            // Every column is rewritten, so callers pass all fields, not only the changed ones;
            // here article may be null and stores IDNOM NULL.
            Execute("update Events set IDDOC = @IDDOC, IDNOM = @IDNOM, TimeStamp = @TimeStamp, IDCELL = @IDCELL, Quantity = @Quantity, Serial = @Serial, Price = @Price where ID = @ID",
                "@IDDOC", row != null ? (object)row.ID : null, "@IDNOM", article != null ? (object)article.ID : null, "@TimeStamp", timestamp,
                "@IDCELL", cell != null ? (object)cell.ID : null, "@Quantity", quantity, "@Serial", serialNumber, "@Price", price, "@ID", id);
        }

        public void DeleteEvent(Event eventObject)
        {
            Execute("delete from Events where ID = @ID", "@ID", eventObject.ID);
        }

        #endregion

        #region Очистка

        /// <summary>
        /// The clearing methods each empty their own tables; with no foreign keys nothing cascades,
        /// and references in other tables are left as they are.
        /// </summary>
        public void DeleteEvents()
        {
            Execute("delete from Events");
        }

        public void DeleteDocuments()
        {
            Execute("delete from Documents");
            Execute("delete from DocumentHeads");
        }

        public void DeleteUnits()
        {
            Execute("delete from Units");
        }

        public void DeleteCells()
        {
            Execute("delete from Cells");
        }

        public void DeleteNomenclature()
        {
            Execute("delete from Nomenclature");
        }

        #endregion

        #region Весовые маски

        public string[] GetMasks()
        {
            return Select("select Mask from WeightcodeMasks").Select(r => (string)r[0]).ToArray();
        }

        public void InsertWeightcodeMask(string mask)
        {
            Execute("insert into WeightcodeMasks(Mask) values(@Mask)", "@Mask", mask);
        }

        public void DeleteWeightcodeMask(string mask)
        {
            Execute("delete from WeightcodeMasks where Mask = @Mask", "@Mask", mask);
        }

        public void DeleteWeightcodeMasks()
        {
            Execute("delete from WeightcodeMasks");
        }

        #endregion

        /// <summary>
        /// The photo goes into PhotoChunks in pieces of Settings.Consts.PhotoChunkLength bytes.
        /// </summary>
        public void InsertPhoto(Photo photo)
        {
            Execute("insert into Photos(Comments, ItemBarcode, ItemCode) values(@Comments, @ItemBarcode, @ItemCode)",
                "@Comments", photo.Comments, "@ItemBarcode", photo.Item != null ? photo.Item.Barcode : null,
                "@ItemCode", photo.Item != null ? photo.Item.NomenclatureCode : null);
            // Same rule as InsertEvent: the new photo's ID is the largest one.
            long photoId = ToId(Scalar("select max(ID) from Photos"));
            // No data still stores the Photos row, with no chunks.
            byte[] data = photo.Data ?? new byte[0];
            // Chunks are numbered from 0. Example: with a chunk length of 4 and 10 bytes, chunks
            // 0, 1 and 2 hold 4, 4 and 2 bytes. The Data column takes at most 8000 bytes per
            // chunk.
            for (int number = 0; number * Settings.Consts.PhotoChunkLength < data.Length; number++)
            {
                int offset = number * Settings.Consts.PhotoChunkLength;
                // The last chunk is shortened to the bytes that are left.
                byte[] chunk = new byte[Math.Min(Settings.Consts.PhotoChunkLength, data.Length - offset)];
                Array.Copy(data, offset, chunk, 0, chunk.Length);
                Execute("insert into PhotoChunks(PhotoID, Number, Data) values(@PhotoID, @Number, @Data)",
                    "@PhotoID", photoId, "@Number", number, "@Data", chunk);
            }
        }

        #region Команды

        /// <summary>
        /// "column = @column", or "column is null" when the value is null (then no parameter is passed).
        /// </summary>
        private static string EqualsOrNull(string column, object value)
        {
            // The parameter name is always "@" plus the column, so callers pass pairs named that
            // way. Example: ("DocNum", "A1") gives "DocNum = @DocNum"; ("DocNum", null) gives
            // "DocNum is null".
            return value == null ? column + " is null" : column + " = @" + column;
        }

        /// <summary>
        /// Parameters come as name/value pairs; a null value is sent as NULL, or left out when the
        /// text does not name it (EqualsOrNull).
        /// </summary>
        private SqlCeCommand CreateCommand(string text, object[] parameters)
        {
            SqlCeCommand cmd = new SqlCeCommand(text, _connection);
            // Parameters alternate name, value, so their count must be even.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                // The \b stops a name from matching the start of a longer one: "@ID" is not found
                // in "@IDDOC". A null whose name is in the text is bound as DBNull.Value, since
                // ADO.NET takes a plain null as no value.
                if (parameters[i + 1] != null || Regex.IsMatch(text, parameters[i] + @"\b"))
                    cmd.Parameters.Add((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        private List<object[]> Select(string text, params object[] parameters)
        {
            var rows = new List<object[]>();
            using (SqlCeCommand cmd = CreateCommand(text, parameters))
            using (SqlCeDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Values are copied as returned, with DBNull left in place for the To*
                    // helpers.
                    object[] row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader[i];
                    rows.Add(row);
                }
            }
            return rows;
        }

        private object Scalar(string text, params object[] parameters)
        {
            // Returns the first column of the first row: null for no rows, DBNull for a NULL value
            // such as the sum over no events.
            using (SqlCeCommand cmd = CreateCommand(text, parameters))
                return cmd.ExecuteScalar();
        }

        private void Execute(string text, params object[] parameters)
        {
            using (SqlCeCommand cmd = CreateCommand(text, parameters))
                cmd.ExecuteNonQuery();
        }

        private static long ToId(object value)
        {
            // Both null and DBNull read as 0, so 0 stands for no ID; example: an event with IDCELL
            // NULL has cellId 0.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt64(value);
        }

        private static decimal ToDecimal(object value)
        {
            // A NULL or missing quantity, price or total reads as 0.
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        private static string ToStr(object value)
        {
            // DBNull gives null; a null from the fallback row also comes back as null.
            return value == DBNull.Value ? null : (string)value;
        }

        private static bool? ToBool(object value)
        {
            // Keeps NULL apart from false; callers add ?? false where a default applies.
            return value == null || value == DBNull.Value ? (bool?)null : Convert.ToBoolean(value);
        }

        #endregion
    }
}
