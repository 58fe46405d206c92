/*
 * Exports scan events to a delimited text file. Write overwrites the target file using the
 * encoding picked from the settings' exchange code page, writes a version line and a blank line,
 * and then writes one section of nine-column rows, one per event. WriteSection wraps the rows in a
 * bracketed header and a trailing blank line and reports progress as it goes. WriteSectionRow
 * turns each value into text through EncodeValue. The delimiter and quoting mode are copied from
 * the settings at the start of each Write and shared by these helpers, so the helpers are only
 * meaningful inside a Write call.
 */
using System.Globalization;
using System.Text;
using System.IO;
using System;
using System.Collections.Generic;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    internal class DataWriter
    {
        /// <summary>
        /// Progress exposes this private field through explicit add and remove accessors; handlers
        /// run synchronously on the thread that calls Write.
        /// </summary>
        private event EventHandler<DataWriterProgressEventArgs> ProgressEvent;
        public event EventHandler<DataWriterProgressEventArgs> Progress
        {
            add { this.ProgressEvent += value; }
            remove { this.ProgressEvent -= value; }
        }

        internal class Consts
        {
            public static readonly string VersionString30 = "IxbeNia, Version 3.0";
            public static readonly char QuoteChar = '\"';
            public static readonly string EscapedQuote = "\"\"";
            public static readonly int RecordsToWriteForProgressNotify = 10;
            /// <summary>
            /// Backslash escapes make the dots, colon and space literal, so timestamps come out as
            /// day.month.year hour:minute:second on a 24-hour clock, whatever the culture's time
            /// separator is.
            /// </summary>
            public static readonly string DateTimeFormat = @"dd\.MM\.yyyy\ HH\:mm\:ss";
        }

        private readonly Encoding _encoding;

        private Settings _settings;
        private string _fieldDelimiter;
        private QuotingMode _quotingMode;

        public DataWriter(Settings settings)
        {
            this._settings = settings;
            // The encoding is fixed once per writer here, while the delimiter and quoting mode are
            // re-read on every Write.
            this._encoding = Charsets.TableEncoding.GetTableEncoding(_settings.FileExchangeCodePage);
        }

        public void Write(string filename, Event[] events)
        {
            this._fieldDelimiter = this._settings.FieldDelimiter;
            this._quotingMode = _settings.QuotingMode;

            using (var sw = new StreamWriter(filename, false, _encoding))
            {
                sw.WriteLine(Consts.VersionString30);
                sw.WriteLine();

                var eventsRows = new List<object[]>();
                foreach (var se in events)
                {
                    // Column order is fixed: document number, barcode, timestamp, cell name,
                    // quantity, serial number, nomenclature code, price, name. Text columns that
                    // cannot be resolved stay empty strings, and the price stays null.
                    object[] row = {
                        string.Empty,   // номер документа
                        string.Empty,   // штрихкод
                        se.TimeStamp,
                        string.Empty,   // имя ячейки
                        se.Quantity,
                        string.Empty,   // серийный номер
                        string.Empty,   // код номенклатуры
                        null,           // цена
                        string.Empty,   // наименование
                    };

                    if (se.DocumentRow != null && se.DocumentRow.Document != null)
                    {
                        row[0] = se.DocumentRow.Document.DocNum ?? string.Empty;
                    }
                    if (se.Nomenclature != null)
                    {
                        row[1] = se.Nomenclature.Barcode ?? string.Empty;
                    }
                    if (se.Cell != null)
                    {
                        row[3] = se.Cell.Name ?? string.Empty;
                    }
                    if (se.SerialNumber != null)
                    {
                        row[5] = se.SerialNumber;
                    }
                    if (se.Nomenclature != null)
                    {
                        row[6] = se.Nomenclature.NomenclatureCode ?? string.Empty;
                    }
                    // A zero price is left null, which EncodeValue writes as an empty field, or as
                    // two quote characters in All mode.
                    if (se.Price != 0m)
                    {
                        row[7] = se.Price;
                    }
                    if (se.Nomenclature != null)
                    {
                        row[8] = se.Nomenclature.Name ?? string.Empty;
                    }

                    eventsRows.Add(row);
                }

                WriteSection(sw, "Events", eventsRows);
            }
        }

        private void WriteSection(StreamWriter sw, string sectionName, List<object[]> rows)
        {
            this.WriteSectionHeader(sw, sectionName);

            // With no rows the loop never runs, so no progress is reported and the division below
            // never sees a zero count.
            for (int i = 0; i < rows.Count; i++)
            {
                // For 25 rows, progress is reported before rows 0, 10 and 20 with the values 0,
                // 0.4 and 0.8. The value is a fraction below 1, not a percentage, and no final 1.0
                // is sent.
                if (i % Consts.RecordsToWriteForProgressNotify == 0)
                {
                    // The cast to double prevents integer division, which would give 0 for every
                    // row.
                    OnProgress((double)i / rows.Count);
                }
                WriteSectionRow(sw, rows[i]);

            }

            this.WriteSectionFooter(sw, sectionName);
        }

        private void WriteSectionHeader(StreamWriter sw, string sectionName)
        {
            sw.WriteLine("[{0}]", sectionName);
        }

        private void WriteSectionFooter(StreamWriter sw, string sectionName)
        {
            sw.WriteLine();
        }

        private void WriteSectionRow(StreamWriter sw, object[] row)
        {
            string[] sa = new string[row.Length];
            for (int i = 0; i < row.Length; i++)
            {
                sa[i]=EncodeValue(row[i]);
            }

            sw.WriteLine(string.Join(this._fieldDelimiter, sa));
        }

        /// <summary>
        /// Builds the text for one field. All quotes every value, including null. StringOnly quotes
        /// every string, NonEmptyStringsOnly quotes strings with at least one character, and
        /// StringWithDelimiterOnly quotes strings that contain the delimiter. Non-string values are
        /// quoted only in All mode, and null becomes an empty string.
        /// </summary>
        private string EncodeValue(object value)
        {
            string s = string.Empty;
            bool quote = false;

            if (_quotingMode == QuotingMode.All)
            {
                quote = true; 
            }

            if (value != null)
            {
                if (value is string)
                {
                    s = (string)value;

                    if (_quotingMode == QuotingMode.StringWithDelimiterOnly)
                    {
                        quote = s.IndexOf(_fieldDelimiter) >= 0;
                    }
                    else if (_quotingMode == QuotingMode.StringOnly)
                    {
                        quote = true;
                    }
                    else if (_quotingMode == QuotingMode.NonEmptyStringsOnly)
                    {
                        quote = s.Length > 0; 
                    }
                }
                else if (value is DateTime)
                {
                    s = ((DateTime)value).ToString(Consts.DateTimeFormat);
                }
                else
                {
                    // Numbers such as the quantity and price use the invariant culture, so a price
                    // of 12.5 is written with a dot regardless of the device culture.
                    s = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
              
            }

            if (quote)
            {
                // Embedded quotes are doubled before the value is wrapped, so a"b becomes "a""b".
                s = s.Replace(Consts.QuoteChar.ToString(), Consts.EscapedQuote);
                s = Consts.QuoteChar + s + Consts.QuoteChar;
            }

            return s;
        }


        private void OnProgress(double percent)
        {
            // копируем в локальную переменную для потоко-безопасности
            EventHandler<DataWriterProgressEventArgs> progressEvent = this.ProgressEvent;
            if (progressEvent != null)
            {
                progressEvent(this, new DataWriterProgressEventArgs { CompletePercentage = percent });
            }
        }
    }

    internal class DataWriterProgressEventArgs: EventArgs
    {
        public double CompletePercentage { get; internal set; }
    }
}
