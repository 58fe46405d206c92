/*
 * Imports an exchange text file into the application model, replacing its contents. The file's
 * first line must be a version marker. After it come sections that each start with a bracketed
 * table name, followed by delimited rows. Load reads the file line by line. It uses the last
 * section header to route each row to a per-table reader, and those readers insert cells, weight
 * masks, units, nomenclature, document rows and events through the model. Units, document rows and
 * events find their product by barcode, so the Nomenclature section must come before them.
 * Progress is raised as the stream is consumed, and rows dropped because of demo limits set
 * IsDataLimited instead of failing the load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using BraroLin.IxbeNia.GalroNix.Client.DataSets;
using BraroLin.Common.Translation;
using BraroLin.IxbeNia.GalroNix.Client.Charsets;
using System.Globalization;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    internal class DataReader
    {
        /// <summary>
        /// The text encoding is fixed here from the code page in the settings, while the field
        /// delimiter is read again on every Load call.
        /// </summary>
        public DataReader(AppModel model, Settings settings)
        {
            this._model = model;
            this._settings = settings;

            _encoding = TableEncoding.GetTableEncoding(settings.FileExchangeCodePage);
        }

        public event EventHandler<DataReaderProgressEventArgs> Progress;
        private readonly Encoding _encoding;

        private AppModel _model;
        private Settings _settings;
        private string _fieldDelimiter;
        /// <summary>
        /// Reset to false at the start of each load and set whenever a nomenclature, document or
        /// event row is dropped under demo restrictions.
        /// </summary>
        private bool _isDataLimited;
        public bool IsDataLimited
        {
            get { return _isDataLimited; }
            set { _isDataLimited = value; }
        }

        public void Load(string filename)
        {
            // Taken before parsing so that every row in this file is split with the same
            // delimiter.
            _fieldDelimiter = _settings.FieldDelimiter;
            using(FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using(StreamReader sr = new StreamReader(fs, _encoding))
                {
                    Load(sr);
                }
            }
        }

        /// <summary>
        /// Reading stops at the first exception. Because the model is cleared before any row is
        /// read, a failure midway leaves only the rows inserted up to that point.
        /// </summary>
        private void Load(StreamReader sr)
        {
            string line = sr.ReadLine();
            if (line == null ||
                line != DataWriter.Consts.VersionString30)
            {
                throw new InvalidFileFormatException(string.Format(
                    TranslationTools.Translate("В первой строке должна содержаться версия файла. Допустимые значения:\r\n{0}"),
                    DataWriter.Consts.VersionString30));
            }

            // Runs only after the version line is accepted, so a file with a wrong header leaves
            // the existing data untouched.
            _model.DeleteBase();

            long totalLength = sr.BaseStream.Length;
            DataTable? headerTable = null;

            bool anyNomenclatureAdded = false;
            int linesRead = 0;
            int nomenclatureCount = 0;
            IsDataLimited = false;

            while((line = sr.ReadLine()) != null)
            {
                if(string.IsNullOrEmpty(line))
                    continue;

                if(linesRead % Consts.LinesToReadForProgressNotify == 0)
                {
                    OnProgress((double)sr.BaseStream.Position / totalLength);
                }
                linesRead++;

                string tableName = null;
                if(IsSectionHeader(line, ref tableName))
                {
                    try
                    {
                        // Parsing ignores case, so "[cells]" and "[CELLS]" both select Cells.
                        headerTable = (DataTable)Enum.Parse(typeof(DataTable), tableName, true);
                    }
                    catch
                    {
                        headerTable = null;
                        throw new InvalidFileFormatException(string.Format(
                            TranslationTools.Translate("Таблица '{0}' не предусмотрена. Поддерживаются таблицы Cells, WeightcodeMasks, Units, Nomenclature, Documents, Events"),
                            tableName));
                    }

                    // Only the presence of a Nomenclature header is checked, not whether it had
                    // rows. Cells and WeightcodeMasks may appear anywhere.
                    if(headerTable == DataTable.Nomenclature)
                    {
                        anyNomenclatureAdded = true;
                    }
                    else if(headerTable == DataTable.Units ||
                            headerTable == DataTable.Documents ||
                            headerTable == DataTable.Events)
                    {
                        if(!anyNomenclatureAdded)
                            throw new Exception(TranslationTools.Translate("Таблица Nomenclature должна идти раньше, чем таблицы Units, Documents, Events."));
                    }
                    else if(headerTable == DataTable.WeightcodeMasks)
                    {
                        // Each WeightcodeMasks header clears the masks, so if the file has two
                        // such sections, only the second one's masks remain.
                        _model.DeleteWeightcodeMasks();
                    }

                    continue;
                }

                if(headerTable == null)
                    throw new InvalidFileFormatException(TranslationTools.Translate("Строка данных должна предваряться заголовком таблицы в формате [ИмяТаблицы]."));

                string[] values = ParseSectionRow(line);

                switch(headerTable)
                {
                    case DataTable.Cells:
                        ReadCellRow(values);
                        break;

                    case DataTable.WeightcodeMasks:
                        ReadWeightcodeMaskRow(values);
                        break;

                    case DataTable.Units:
                        ReadUnitRow(values);
                        break;

                    case DataTable.Nomenclature:
                        // In demo mode, rows past DemoLimitNomenclature are skipped. For example,
                        // with a limit of 50, rows 51 and later set IsDataLimited and are not
                        // inserted.
                        if (!AppModel.IsDemo || nomenclatureCount < AppModel.DemoLimitNomenclature)
                        {
                            ReadNomenclatureRow(values);
                            nomenclatureCount++;
                        }
                        else
                            IsDataLimited = true;
                        break;

                    case DataTable.Documents:
                        try
                        {
                            // A row whose product was dropped by the demo limit raises
                            // DemoException in GetNomenclatureByBarcode. That row is skipped and
                            // the load continues.
                            ReadDocumentRow(values); 
                        }
                        catch(DemoException)
                        {
                            IsDataLimited = true;
                        }
                        break;

                    case DataTable.Events:
                        try
                        {
                            ReadEventRow(values);
                        }
                        catch(DemoException)
                        {
                            IsDataLimited = true;
                        }
                        break;
                }
            }
        }

        private void ReadCellRow(string[] values)
        {
            // An empty second field still counts as a value. "A1;" gives a barcode of "" and is
            // accepted.
            if(values.Length < 1 || values.Length > 2)
                throw new InvalidFileFormatException(TranslationTools.Translate("Строка в таблице Cells должна содержать 1 или 2 значения (название ячейки, опционально штрихкод ячейки)."));

            string cellName = values[0];
            string cellBarcode = (values.Length >= 2) ? values[1] : null;
            // A row is silently ignored when its cell name already exists or its non-empty barcode
            // is already assigned, so repeated cells are not errors.
            if (_model.GetCell(cellName) != null)
                return;
            if (!string.IsNullOrEmpty(cellBarcode) &&
                _model.GetCellByBarcode(cellBarcode) != null)
                return;
            _model.InsertCell(cellName, cellBarcode);
        }

        private void ReadWeightcodeMaskRow(string[] values)
        {
            if(values.Length != 1)
                throw new InvalidFileFormatException(TranslationTools.Translate("Строка в таблице WeightcodeMasks должна содержать ровно 1 значение (весовая маска)."));

            // Masks are stored upper-cased using the current culture.
            string weightcodeMask = values[0].ToUpper();
            _model.InsertWeightcodeMask(weightcodeMask);
        }
 
        private void ReadUnitRow(string[] values)
        {
            if(values.Length != 3 && values.Length != 4)
                throw new InvalidFileFormatException(TranslationTools.Translate("Строка в таблице Units должна содержать 3 или 4 значения (штрихкод товара, штрихкод весовой единицы, коэффициент пересчёта, опционально код номенклатуры - для разрешения неоднозначностей при совпадении штрихкодов разных товаров)."));
            
            string nomenclatureBarcode = values[0];
            string unitBarcode = values[1];
            string ratio = values[2];
            string nomenclatureCode = (values.Length >= 4) ? values[3] : null;
            

            // Parsed as an invariant-culture integer, so "2.5" or an empty ratio throws
            // FormatException.
            int unitRatio = ParseInt(ratio);
            
            Nomenclature nomenclature = GetNomenclatureByBarcode(nomenclatureBarcode, nomenclatureCode);

            _model.InsertUnit(nomenclature, unitBarcode, unitRatio);
        }

        private void ReadNomenclatureRow(string[] values)
        {
            if(values.Length != 3 && values.Length != 4)
                throw new InvalidFileFormatException(TranslationTools.Translate("Строка в таблице Nomenclature должна содержать 3 или 4 значения (штрихкод товара, наименование, цена, опционально код товара - для разрешения неоднозначностей при совпадении штрихкодов разных товаров)."));

            string nomenclatureBarcode = values[0];
            string nomenclatureName = values[1];
            string nomenclaturePrice = values[2];
            string nomenclatureCode = (values.Length >= 4) ? values[3] : null;
            // An empty code field is stored as no code rather than an empty string.
            if(string.IsNullOrEmpty(nomenclatureCode))
                nomenclatureCode = null;

            // An empty price field gives a null price. Otherwise a dot is the decimal separator,
            // e.g. "12.50".
            decimal? price = ParseDecimal(nomenclaturePrice);

            _model.InsertNomenclature(nomenclatureBarcode, nomenclatureName, price, nomenclatureCode);
        }

        private void ReadDocumentRow(string[] values)
        {
            if(values.Length != 2 && values.Length != 3 && values.Length != 4)
                throw new InvalidFileFormatException(TranslationTools.Translate("Строка в таблице Documents должна содержать 2, 3 или 4 значения (штрихкод товара, количество товара, опционально номер документа, опционально код товара - для разрешения неоднозначностей при совпадении штрихкодов разных товаров)."));

            string nomenclatureBarcode = values[0];
            string quantity = values[1]; 
            string documentNumber = (values.Length >= 3) ? values[2] : null;
            string nomenclatureCode = (values.Length >= 4) ? values[3] : null;
            // An empty quantity imports as 0.
            decimal qty = ParseDecimal(values[1]) ?? 0;

            Nomenclature nomenclature = GetNomenclatureByBarcode(nomenclatureBarcode, nomenclatureCode);
            Document document = null;
            // Without a document number, the row is inserted with a null document.
            if(!string.IsNullOrEmpty(documentNumber))
            {
                document = _model.GetDocument(documentNumber);
            }

            _model.InsertDocumentRow(nomenclature, qty, document, false);
        }

        private void ReadEventRow(string[] values)
        {
            if(values.Length != 6 && values.Length != 7 && values.Length != 8)
                throw new InvalidFileFormatException(TranslationTools.Translate("Строка в таблице Events должна содержать от 6 до 8 значений (номер документа, штрихкод товара, дату и время, название ячейки, количество, серийный номер, опционально код товара - для разрешения неоднозначностей при совпадении штрихкодов разных товаров, опционально - цена)."));

            string documentNumber = values[0];
            string nomenclatureBarcode = values[1];
            string dateTime = values[2];
            string cellName = values[3];
            string quantity = values[4];
            string serial = values[5];
            string nomenclatureCode = (values.Length >= 7) ? values[6] : null;
            string price = (values.Length >= 8) ? values[7] : null;

            Nomenclature nomenclature = GetNomenclatureByBarcode(nomenclatureBarcode, nomenclatureCode);
            // Empty document or cell names become null, and a name the model does not know is
            // passed on as whatever GetDocument or GetCell returns.
            Document document = string.IsNullOrEmpty(documentNumber) ? null : _model.GetDocument(documentNumber);
            DocumentRow row = _model.GetDocumentRow(document, nomenclature);
            Cell cell = string.IsNullOrEmpty(cellName) ? null : _model.GetCell(cellName);
            decimal qty = ParseDecimal(quantity) ?? 0;
            // A missing or empty price column yields 0, not null.
            decimal prc = ParseDecimal(price) ?? 0;
            // The timestamp must match the writer's format exactly under the invariant culture, or
            // FormatException ends the load.
            DateTime dt = DateTime.ParseExact(dateTime, DataWriter.Consts.DateTimeFormat, CultureInfo.InvariantCulture);

            _model.InsertEvent(row, nomenclature, cell, qty, serial, prc, dt);
        }

        /// <summary>
        /// The optional code narrows the match when several products share a barcode. A miss is
        /// reported as a demo-limit skip in demo mode and as a format error otherwise.
        /// </summary>
        private Nomenclature GetNomenclatureByBarcode(string nomenclatureBarcode, string nomenclatureCode)
        {
            if(string.IsNullOrEmpty(nomenclatureCode))
                nomenclatureCode = null;
            Nomenclature nomenclature = _model.GetNomenclatureByBarcode(nomenclatureBarcode, nomenclatureCode);
            if(nomenclature == null)
            {
                if(AppModel.IsDemo)
                    throw new DemoException(string.Format(
                        TranslationTools.Translate("Штрихкод '{0}' (код номенклатуры {1}) отсутствует в таблице Nomenclature, вероятно, из-за ограничения демо версии."), 
                        nomenclatureBarcode, nomenclatureCode ?? TranslationTools.Translate("не задан")));
                else
                    throw new InvalidFileFormatException(string.Format(
                        TranslationTools.Translate("Штрихкод '{0}' (код номенклатуры {1}) отсутствует в таблице Nomenclature."), 
                        nomenclatureBarcode, nomenclatureCode ?? TranslationTools.Translate("не задан")));
            }
            return nomenclature;
        }

        private double ParseDouble(string str)
        {
            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        private decimal? ParseDecimal(string str)
        {
            // Null or empty input gives null so that callers can choose a default with ??.
            if(string.IsNullOrEmpty(str))
                return null;
            return decimal.Parse(str, CultureInfo.InvariantCulture);
        }

        private int ParseInt(string str)
        {
            return int.Parse(str, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Member names are matched case-insensitively against section header text.
        /// </summary>
        private enum DataTable
        {
            Cells,
            WeightcodeMasks,
            Units,
            Nomenclature,
            Documents,
            Events,
        }

        private class Consts
        {
            /// <summary>
            /// Number of counted lines between progress notifications.
            /// </summary>
            public static readonly int LinesToReadForProgressNotify = 10;
        }

        #region Parsing helpers
        /// <summary>
        /// The line needs at least one character between the brackets, so "[]" is not a header and
        /// is handled as a data row.
        /// </summary>
        private bool IsSectionHeader(string line, ref string tableName)
        {
            if(line.Length > 2 && line[0] == '[' && line[line.Length - 1] == ']')
            {
                tableName = line.Substring(1, line.Length - 2);
                return true;
            }
            return false;
        }

        /// <summary>
        /// After splitting, a field that both starts and ends with the quote character loses those
        /// two characters, and each escaped-quote marker inside it becomes a single quote
        /// character.
        /// </summary>
        private string[] ParseSectionRow(string line)
        {
            string[] values = Split(line, _fieldDelimiter);
            for(int i=0; i < values.Length; i++)
            {
                string value = values[i];
                if(value.Length >= 2 && 
                   value[0] == DataWriter.Consts.QuoteChar && value[value.Length-1] == DataWriter.Consts.QuoteChar)
                {
                    value = value.Substring(1, value.Length - 2);
                    value = value.Replace(DataWriter.Consts.EscapedQuote, DataWriter.Consts.QuoteChar.ToString());
                    values[i] = value;
                }
            }
            return values;
        }

        /// <summary>
        /// Splits on a separator that may be several characters long, keeping separators inside
        /// quoted fields. start is where the current field began, and nextSep and nextQ cache the
        /// next separator and escaped-quote positions, refreshed once i moves past them. For
        /// example, with ";" the line a;"b;c";d yields a, "b;c" (quotes still present) and d. A
        /// trailing separator yields a final empty field, and an empty line yields one empty field.
        /// </summary>
        private static string[] Split(string str, string separator)
        {
            if(str == null)
                throw new ArgumentException();
            if(string.IsNullOrEmpty(separator))
                throw new ArgumentException();

            List<string> values = new List<string>();
            int start = 0;

            int nextSep = -1;
            int nextQ = -1;
            bool quoted = false;

            for(int i=0; i < str.Length; i++)
            {
                // IndexOf is only called again after i passes the cached position, so a line is
                // not rescanned at every character.
                if(i > nextSep)
                {
                    nextSep = str.IndexOf(separator, i);
                    if(nextSep < 0)
                        nextSep = str.Length;
                }
                if(i > nextQ)
                {
                    nextQ = str.IndexOf(DataWriter.Consts.EscapedQuote, nextQ + DataWriter.Consts.EscapedQuote.Length);
                    if(nextQ < 0)
                        nextQ = str.Length;
                }

                // A quoted field is one whose first character is the quote character.
                bool isStartQuote = (i == start) && (str[i] == DataWriter.Consts.QuoteChar);
                // A closing quote must sit directly before the next separator or the end of the
                // line, and must not start an escaped-quote marker.
                bool isEndQuote = (i < nextQ) && (i+1 == nextSep) && (str[i] == DataWriter.Consts.QuoteChar);
                bool isInnerQuote = (i == nextQ) && (true);
                bool isSep = (i == nextSep);

                // The checks are ordered so that the start of a quote is seen before the separator
                // test, and a separator inside quotes is not treated as a split point.
                if(!quoted && isStartQuote)
                {
                    quoted = true;
                }
                else if(quoted && isEndQuote)
                {
                    quoted = false;
                }
                else if(quoted && isInnerQuote)
                {
                    //пропускаем маркер в кавычках        
                    i += DataWriter.Consts.EscapedQuote.Length - 1;
                }
                else if(!quoted && isSep)
                {
                    //элемент до сепаратора, НЕ в кавычках
                    values.Add(str.Substring(start, i - start));
                    //пропускаем сепаратор
                    i += separator.Length - 1;
                    //новый элемент следует после сепаратора
                    start = i + 1;
                }
            }

            //последний элемент
            values.Add(str.Substring(start));

            // The final field is always added above, even when the line ends with a separator.
            return values.ToArray();
        }
        #endregion

        #region Events - Progress
        /// <summary>
        /// CompletePercentage receives a fraction from 0 to 1, e.g. 0.25 when a quarter of the
        /// stream has been consumed, not a value out of 100.
        /// </summary>
        private void OnProgress(double percent)
        {
            if(Progress != null)
            {
                Progress(this, new DataReaderProgressEventArgs{ CompletePercentage = percent });
            }
        }
        #endregion
    }

    
    /// <summary>
    /// Thrown for a bad version line, an unknown table, a data row before any header, a wrong field
    /// count, or an unknown barcode outside demo mode.
    /// </summary>
    internal class InvalidFileFormatException : Exception
    {
        public InvalidFileFormatException(string message)
            : base(message)
        {
        }
    }
    #region class DataReaderProgressEventArgs
    /// <summary>
    /// Only the declaring assembly can set the value, which DataReader does before raising
    /// Progress.
    /// </summary>
    internal class DataReaderProgressEventArgs : EventArgs
    {
        public double CompletePercentage
        {
            get { return _completePercentage; }
            internal set { _completePercentage = value; }
        }
        private double _completePercentage;
    }
    #endregion
}
