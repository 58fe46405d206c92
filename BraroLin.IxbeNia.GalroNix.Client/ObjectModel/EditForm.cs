/*
 * Lets the user review, correct and delete collected scan events before they are committed to the
 * model, with a grid tab and a detail tab. EditForm_Load copies every event with nonzero quantity
 * into data, adds virtual placeholder rows for uncollected document rows in BarcodeNameTotal mode,
 * picks grid columns from the work mode and fills the combo boxes. CreateDataSource then derives
 * _gridDataSource from data using the view mode and document filter, and currentRow follows the
 * grid selection. Opening the detail tab copies currentRow.Current into the editors; leaving it
 * validates and writes them back. Nothing reaches the model until OK deletes the rows in
 * deletedRows and commits each Current; Cancel discards them instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using System.Linq;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Форма редактирования.
    /// </summary>
    internal class EditForm : Form
    {
        /// <summary>
        /// Основная таблица.
        /// </summary>
        private List<EventData> data;

        /// <summary>
        /// Источник данных для таблицы.
        /// </summary>
        private EventData[] _gridDataSource;

        /// <summary>
        /// Модель приложения.
        /// </summary>
        private AppModel model;

        /// <summary>
        /// Текущая строка.
        /// </summary>
        private EventData currentRow;

        /// <summary>
        /// Отслеживаемые при удалении строки.
        /// </summary>
        private List<EventData> deletedRows = new List<EventData>();

        /// <summary>
        /// Не обновлять документную строку при операции выбора документа.
        /// </summary>
        private bool _dontUpdateDocumentRow;

        /// <summary>
        /// Document whose DocNum preselects cmbDocumentFilter in EditForm_Load; it is matched by
        /// DocNum, not by reference, and null leaves "all documents" selected.
        /// </summary>
        private Document _initDocumentFilter;

        /// <summary>
        /// Set in EditForm_Load from settings.DisplayDocument; while false, CreateDataSource
        /// ignores cmbDocumentFilter entirely.
        /// </summary>
        private bool _enableDocumentFilter;

        /// <summary>
        /// Only fBarcode starts true, because the initializer applies to the last declarator alone;
        /// the others stay false until the switch in EditForm_Load sets them. The flags never
        /// change afterwards and decide both the grid columns and which detail editors are enabled
        /// and written back.
        /// </summary>
        private bool fDocument, fName, fCell, fPrice, fTotal, fQuantity, fSerialNumber, fBarcode = true;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public EditForm(AppModel model)
            :this(model, ViewModes.CollectedData, null)
        {
        }

        /// <summary>
        /// The member order must match the four items added to cmbViewMode in InitializeComponent,
        /// because ViewMode casts the combo's SelectedIndex straight to this enum.
        /// </summary>
        internal enum ViewModes
        {
            /// <summary>
            /// In BarcodeNameTotal mode shows only rows whose Current is set; in other modes shows
            /// every filtered row.
            /// </summary>
            CollectedData,
            /// <summary>
            /// One virtual row per nomenclature with the quantities of its rows summed.
            /// </summary>
            AllNomenclatureGrouped,
            /// <summary>
            /// One virtual row per document row with the quantities of its rows summed; offered
            /// only while documents are displayed.
            /// </summary>
            AllRowsGrouped,
            /// <summary>
            /// Like AllRowsGrouped, but keeps only document rows whose summed quantity differs from
            /// their Total.
            /// </summary>
            UnmatchedRowsGrouped
        }

        /// <summary>
        /// The model is stored before InitializeComponent so every later handler can use it.
        /// </summary>
        public EditForm(AppModel model, ViewModes initViewMode, Document initDocumentFilter)
        {
            this.model = model;
            InitializeComponent();

            BraroLin.Common.Translation.TranslationTools.TranslateForm(this, selectionButton);

            FontCache.SetFontDeep(this);

            // Stored before Load, which reads it while filling cmbDocumentFilter.
            _initDocumentFilter = initDocumentFilter;
            // Setting the index can raise cmbViewMode_SelectedIndexChanged before Load has created
            // data; CreateDataSource then finds data null and binds nothing.
            ViewMode = initViewMode;
        }

        /// <summary>
        /// Builds the form in a fixed order: data, then the document filter in BarcodeNameTotal
        /// mode, then CreateDataSource, then column styles, detail combo boxes and column widths.
        /// An unknown settings.Mode throws ApplicationException after data is loaded and before any
        /// column exists.
        /// </summary>
        private void EditForm_Load(object sender, EventArgs e)
        {
            Settings settings = Settings.Instance;

            Width = Screen.PrimaryScreen.Bounds.Width;

            if (settings.DisplayDocument)
            {
                _enableDocumentFilter = true;
            }
            else
            {
                // With documents hidden, the grid grows down to cmbViewMode, covering the space of
                // the invisible filter combo.
                dgEvents.Height = cmbViewMode.Top - dgEvents.Top;
                cmbDocumentFilter.Visible = false;
                _enableDocumentFilter = false;
                // Удалим неактуальное содержимое выпадающего списка
                object allRowsItem = cmbViewMode.Items[(int)ViewModes.AllRowsGrouped];
                object unmatchedRowsItem = cmbViewMode.Items[(int)ViewModes.UnmatchedRowsGrouped];
                // Both items are fetched before either is removed, because removing AllRowsGrouped
                // first would shift UnmatchedRowsGrouped from index 3 to 2. Since they are the
                // last two, indices 0 and 1 still match the enum.
                cmbViewMode.Items.Remove(allRowsItem);
                cmbViewMode.Items.Remove(unmatchedRowsItem);
            }

            Cursor.Current = Cursors.WaitCursor;

            data = new List<EventData>();
            foreach (Event evt in model.GetEvents())
            {
                // Zero-quantity events are left out completely, so they are neither shown,
                // committed by OK nor discarded by Cancel.
                if (evt.Quantity != 0)
                {
                    data.Add(new EventData(evt));
                }
            }

            if (settings.Mode == Modes.BarcodeNameTotal)
            {
                // Every document row that no loaded event's Current points at gets a virtual
                // placeholder, so planned but uncollected rows also take part in the views;
                // virtual rows cannot be deleted or opened in the detail tab.
                foreach (Document document in model.GetDocuments())
                {
                    foreach (DocumentRow row in document.GetRows())
                    {
                        DocumentRow documentRow = row;
                        if (data.Find(delegate(EventData x)
                        {
                            return x.Current != null && documentRow.Equals(x.Current.DocumentRow);
                        }) == null)
                        {
                            data.Add(new EventData(documentRow)
                            {
                                IsVirtual = true
                            });
                        }
                    }
                }

                // List.Sort is not stable, so rows of the same document do not keep their load
                // order.
                data.Sort(new Comparison<EventData>(delegate(EventData x, EventData y)
                {
                    return x.DocumentNumber.CompareTo(y.DocumentNumber);
                }));

                // A separate list is sorted so the filter shows documents by DocNum without
                // touching the model's order.
                List<Document> docList = new List<Document>(model.GetDocuments());
                docList.Sort(new Comparison<Document>(
                        delegate (Document x, Document y)
                        {
                            return x.DocNum.CompareTo(y.DocNum);
                        }));


                // Index 0 is the "all documents" entry; documentIndex stays 0 unless a DocNum
                // matches. With documents 5 and 7 and an initial filter of 7 the items are [all,
                // 5, 7] and Count - 1 gives index 2.
                int documentIndex = 0;
                cmbDocumentFilter.Items.Add(BraroLin.Common.Translation.TranslationTools.Translate("Все документы") );

                foreach (Document doc in docList)
                {
                    cmbDocumentFilter.Items.Add(new DocumentWrapper(doc));
                    if (_initDocumentFilter != null && _initDocumentFilter.DocNum == doc.DocNum)
                    {
                        documentIndex = cmbDocumentFilter.Items.Count - 1;
                    }
                }

                // Changing the selection can rebuild the grid through
                // cmbDocumentFilter_SelectedIndexChanged; the call below rebuilds it in every mode
                // anyway.
                cmbDocumentFilter.SelectedIndex = documentIndex;
            }

            CreateDataSource();

            // No case clears fBarcode, so the barcode column appears in every mode; Revaluation
            // merely sets it again.
            switch (settings.Mode)
            {
                case Modes.Barcode:
                case Modes.BarcodeQuantity:
                    fQuantity = true;
                    break;
                case Modes.BarcodeNameTotal:
                    fDocument = true;
                    fName = true;
                    fTotal = true;
                    fQuantity = true;
                    fPrice = true;
                    break;
                case Modes.BarcodeNameQuantity:
                    fName = true;
                    fQuantity = true;
                    break;
                case Modes.BarcodeNameQuantityPrice:
                    fName = true;
                    fPrice = true;
                    fQuantity = true;
                    break;
                case Modes.CellBarcodeNameQuantity:
                    fName = true;
                    fCell = true;
                    fQuantity = true;
                    break;
                case Modes.PartNumbers:
                    fName = true;
                    fSerialNumber = true;
                    break;
                case Modes.Revaluation:
                    fBarcode = true;
                    fName = true;
                    fPrice = true;
                    break;
                default:
                    throw new ApplicationException("Неопределенный режим работы!");
            }

            DataGridTableStyle dgts = new DataGridTableStyle();

            // The grid is bound to an EventData array, and DataGrid picks a table style whose
            // MappingName equals that list's type name, so this must stay in step with the type of
            // _gridDataSource.
            dgts.MappingName = typeof(EventData[]).Name;

            // Each column's MappingName must equal a public property of EventData; the order of
            // these blocks is the column order in the grid.
            if (fBarcode)
            {
                DataGridTextBoxColumn dgnb = new DataGridTextBoxColumn();
                dgnb.MappingName = "NomenclatureBarcode";
                dgnb.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Штрихкод");
                dgts.GridColumnStyles.Add(dgnb);
            }

            if (fName)
            {
                DataGridTextBoxColumn dgnn = new DataGridTextBoxColumn();
                dgnn.MappingName = "NomenclatureName";
                dgnn.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Наименование");
                dgts.GridColumnStyles.Add(dgnn);
            }

            if (fCell)
            {
                DataGridTextBoxColumn dgnc = new DataGridTextBoxColumn();
                dgnc.MappingName = "Cell";
                dgnc.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Ячейка");
                dgts.GridColumnStyles.Add(dgnc);
            }

            if (fPrice)
            {
                DataGridTextBoxColumn dgnp = new DataGridTextBoxColumn();
                dgnp.MappingName = "Price";
                dgnp.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Цена");
                dgts.GridColumnStyles.Add(dgnp);
            }

            if (fTotal)
            {
                DataGridTextBoxColumn dgnt = new DataGridTextBoxColumn();
                dgnt.MappingName = "DocumentRowTotal";
                dgnt.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Всего");
                dgts.GridColumnStyles.Add(dgnt);
            }

            if (fQuantity)
            {
                DataGridTextBoxColumn dgnq = new DataGridTextBoxColumn();
                dgnq.MappingName = "Quantity";
                dgnq.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Количество");
                dgts.GridColumnStyles.Add(dgnq);
            }

            if (fSerialNumber)
            {
                DataGridTextBoxColumn dgnsn = new DataGridTextBoxColumn();
                dgnsn.MappingName = "SerialNumber";
                dgnsn.HeaderText = BraroLin.Common.Translation.TranslationTools.Translate("Серийный номер");
                dgts.GridColumnStyles.Add(dgnsn);
            }

            dgEvents.TableStyles.Add(dgts);

            // Index 0 of docComboBox is a "not set" string; code that reads the selection treats
            // any item that is not a DocumentWrapper as no document.
            docComboBox.Items.Clear();
            docComboBox.Items.Add( BraroLin.Common.Translation.TranslationTools.Translate("не задан") );
            foreach (Document d in model.GetDocuments())
            {
                docComboBox.Items.Add(new DocumentWrapper(d));
            }

            // Index 0 is a "not set" string; the write-back in tabControl1_SelectedIndexChanged
            // turns any item that is not a Cell into null.
            cellComboBox.Items.Clear();
            cellComboBox.Items.Add(BraroLin.Common.Translation.TranslationTools.Translate("не задана") );
            foreach (Cell c in model.GetCells())
            {
                cellComboBox.Items.Add(c);
            }
            
            Cursor.Current = Cursors.Default;

            dgEvents.Focus();

            // Free width is the client width minus the scroll bar and one pixel, then one pixel
            // per column, split evenly and floored. For example 240 - 13 - 1 = 226, minus 5
            // columns is 221, giving 44 each. A saved width above 0 wins. There is always at least
            // one column, since fBarcode is always set, so the division never uses zero.
            int gridWidth = dgEvents.ClientRectangle.Width - Tools.VScrollWidth - 1;
            gridWidth = gridWidth - dgts.GridColumnStyles.Count;
            int defaultColumnWidth = (int)Math.Floor(((double)gridWidth / dgts.GridColumnStyles.Count));
            foreach (DataGridColumnStyle dgcs in dgts.GridColumnStyles)
            {
                int columnWidth = settings.GetEditGridColumnWidth(dgcs.MappingName);
                dgcs.Width = columnWidth > 0 ? columnWidth : defaultColumnWidth;
            }

            Program.MaximizeWindow(this);
        }

        /// <summary>
        /// Reads and writes the selection index of cmbViewMode, so it is only valid while the
        /// combo's items follow the enum order; setting it raises cmbViewMode_SelectedIndexChanged
        /// and rebuilds the grid.
        /// </summary>
        private ViewModes ViewMode
        {
            get
            {
                return (ViewModes)cmbViewMode.SelectedIndex;
            }
            set
            {
                cmbViewMode.SelectedIndex = (int)value;
            }
        }

        /// <summary>
        /// Derives _gridDataSource from data without changing data: filter by document, then in
        /// BarcodeNameTotal mode drop rows without a nomenclatured document row and shape the view,
        /// and finally, for AllNomenclatureGrouped in any mode, replace the result with
        /// per-nomenclature totals. Grouped rows are new virtual objects that are not in data, so
        /// OK never commits them.
        /// </summary>
        private void CreateDataSource()
        {
            _gridDataSource = null;

            List<EventData> tmpEventDataList = data;

            // Index 0 means all documents; any other index holds a DocumentWrapper whose DocNum
            // filters the rows.
            if (_enableDocumentFilter && cmbDocumentFilter.SelectedIndex > 0)
            {
                DocumentWrapper dw = (DocumentWrapper)cmbDocumentFilter.SelectedItem;
                tmpEventDataList = tmpEventDataList.FindAll(delegate(EventData x)
                {
                    return x.DocumentNumber == dw.Document.DocNum;
                });
            }

            // data is null only when this runs from the constructor, before EditForm_Load.
            if (tmpEventDataList != null)
            {
                // Закрываем собранную часть
                if (Settings.Instance.Mode == Modes.BarcodeNameTotal)
                {
                    // Rows without a document row, or whose document row has no nomenclature, are
                    // dropped before any view is built: the views group by document row.
                    tmpEventDataList = tmpEventDataList.FindAll(delegate(EventData x)
                    {
                        return x.DocumentRow != null && x.DocumentRow.Nomenclature != null;
                    });

                    if (ViewMode == ViewModes.CollectedData)
                    {
                        // Keeps only rows whose Current is set.
                        List<EventData> selectedList = tmpEventDataList.FindAll(delegate(EventData x)
                        {
                             return x.Current != null;
                        });
                        _gridDataSource = selectedList.ToArray();
                    }
                    else if (ViewMode == ViewModes.UnmatchedRowsGrouped || ViewMode == ViewModes.AllRowsGrouped)
                    {
                        // One group per document row; the Key is that row and gives the Total and
                        // nomenclature of the virtual row.
                        var statRows =
                           from x in tmpEventDataList
                           group x by x.DocumentRow;

                        List<EventData> tmp = new List<EventData>();
                        foreach (var row in statRows)
                        {
                            // The price is kept only if every row in the group has the same one:
                            // prices 10 and 10 give 10, a shared null or non-positive price falls
                            // back to the nomenclature price, and 10 with 12 gives 0.
                            var firstRow = row.First();
                            decimal price = 0;
                            if (row.All(x => x.Price == firstRow.Price))
                            {
                                if (firstRow.Price != null && firstRow.Price > 0)
                                    price = firstRow.Price.Value;
                                else
                                    price = row.Key.Nomenclature.Price;
                            }

                            // The virtual row gets an Event built from the group's document row
                            // and nomenclature IDs, its summed quantity, the chosen price and the
                            // current time; it is never added to data.
                            EventData item = new EventData(row.Key)
                            {
                                IsVirtual = true,
                                Original = new Event(model, 0, 0, row.Key.ID, row.Key.Nomenclature.ID,
                                        row.Sum(x => x.Quantity), null, price, DateTime.Now)
                            };

                            tmp.Add(item);
                        }

                        if (ViewMode == ViewModes.UnmatchedRowsGrouped)
                        {
                            // A document row with 3 collected of a Total of 5 stays; one with 5 of
                            // 5 is dropped.
                            _gridDataSource = tmp.Where(x => x.Quantity != x.DocumentRow.Total).ToArray();
                        }
                        else
                        {
                            _gridDataSource = tmp.ToArray();
                        }
                    }
                }
                else
                {
                    // In other modes every view except AllNomenclatureGrouped shows the filtered
                    // rows ungrouped.
                    _gridDataSource = tmpEventDataList.ToArray();
                }

                // Закрываем планируемую часть
                if (ViewMode == ViewModes.AllNomenclatureGrouped)
                {
                    List<EventData> tmp = new List<EventData>();
                    foreach (var nom in
                               from x in tmpEventDataList
                               group x by x.Nomenclature)
                    {
                        // The quantity is the sum over the group's rows whose nomenclature ID
                        // equals the key's ID; the price is the nomenclature price.
                        Event evt = new Event(model, 0, 0, 0, nom.Key.ID,
                               nom.Where(x => x.Nomenclature.ID == nom.Key.ID).
                                   Select(x => x.Quantity).Sum(), null, nom.Key.Price, DateTime.Now);

                        EventData ed = new EventData(nom.Key);
                        ed.IsVirtual = true;
                        ed.Original = evt;
                        // Grouping by document row first counts each row's Total once: two events
                        // on a row with Total 5 plus one on a row with Total 3 give 8, not 13.
                        // Outside BarcodeNameTotal mode the total stays null.
                        ed.DocumentRowTotal = (Settings.Instance.Mode == Modes.BarcodeNameTotal) ?
                            (decimal?)nom.GroupBy(x => x.DocumentRow).Select(x => x.Key.Total).Sum() : null ;

                        tmp.Add(ed);
                    }

                    _gridDataSource = tmp.ToArray();
                }
            }
            
            dgEvents.DataSource = _gridDataSource;
            // currentRow is reset together with the array so it never points at a row of the
            // previous view; with no rows it becomes null, which the delete and detail-tab
            // handlers check.
            if (_gridDataSource != null && _gridDataSource.Length > 0)
            {
                currentRow = _gridDataSource[0];
                dgEvents.Select(0);
            }
            else
            {
                currentRow = null;
            }
        }

        /// <summary>
        /// Closes at once when nothing was deleted and no Current is dirty; otherwise it asks
        /// first. Deletions need no undo here, because DeleteEvent is only called from
        /// OKButton_Click.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            bool isChanged = deletedRows.Count > 0;

            if (!isChanged)
            {
                foreach (EventData ed in data)
                {
                    if (ed.Current != null)
                        isChanged |= ed.Current.Dirty;
                }
            }

            if (!isChanged)
            {
                this.Close();
                return;
            }

            if (MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate( "Выйти без сохранения?"), this.Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) ==
                DialogResult.Yes)
            {
                foreach (EventData ed in data)
                {
                    if (ed.Current != null)
                        ed.Current.DiscardChanges();
                }
                this.Close();
            }
        }

        private void mnuContextDelete_Click(object sender, EventArgs e)
        {
            // Only a real, non-virtual row with a Current can be deleted, and only from the grid
            // tab after the user confirms.
            if (currentRow != null && !currentRow.IsVirtual && currentRow.Current != null &&
                tabControl1.TabPages[tabControl1.SelectedIndex] == tabPage1 &&
                MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Удалить строку?"), this.Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) ==
                DialogResult.Yes)
            {
                // The row stays in deletedRows so the quantity check can subtract it and OK can
                // delete it from the model; removing it from data takes it out of every view.
                deletedRows.Add(currentRow);
                data.Remove(currentRow);
                CreateDataSource();
            }
        }

        /// <summary>
        /// Entering tabPage2 copies currentRow.Current into the editors; selecting any other tab
        /// writes the edited values back. A failed check returns early, leaving later fields
        /// unwritten but keeping those already written.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            Settings settings = Settings.Instance;
            if (tabControl1.TabPages[tabControl1.SelectedIndex] == tabPage2)
            {
                // Virtual rows and rows without Current cannot be edited; selecting tabPage1 again
                // re-enters this handler through the other branch.
                if (currentRow == null || currentRow.Current == null || currentRow.IsVirtual)
                {
                    tabControl1.SelectedIndex = tabControl1.TabPages.IndexOf(tabPage1);
                    return;
                }

                // Чтобы отменить обработку событий
                _dontUpdateDocumentRow = true;

                // The flag keeps docComboBox_SelectedIndexChanged from calling UpdateDocumentRow,
                // which would clear the text boxes and reassign Current.DocumentRow while the tab
                // is filled.
                if (fDocument)
                {
                    if (currentRow.Current.DocumentRow != null && currentRow.Current.DocumentRow.Document != null)
                    {
                        DocumentWrapper dw = null;
                        // Wrappers are compared by the Document object they hold, not by DocNum.
                        foreach (object o in docComboBox.Items)
                        {
                            dw = o as DocumentWrapper;
                            if (dw != null && dw.Document == currentRow.Current.DocumentRow.Document)
                                break;
                        }
                        docComboBox.SelectedItem = dw;
                    }
                    else
                    {
                        docComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    // The flags are fixed after Load, so a disabled editor stays disabled for
                    // every row.
                    docComboBox.Enabled = false;
                    label1.Enabled = false;
                }
                _dontUpdateDocumentRow = false;

                if (fBarcode)
                {
                    if (currentRow.Current.Nomenclature != null)
                    {
                        barcodeTextBox.Text = currentRow.Current.Nomenclature.Barcode;
                    }
                    else
                    {
                        barcodeTextBox.Text = string.Empty;
                    }
                }
                else
                {
                    barcodeTextBox.Enabled = false;
                    label2.Enabled = false;
                }

                if (fName)
                {
                    if (currentRow.Current.Nomenclature != null)
                    {
                        nameTextBox.Text = currentRow.Current.Nomenclature.Name ?? string.Empty;
                    }
                    else
                    {
                        nameTextBox.Text = string.Empty;
                    }
                }
                else
                {
                    nameTextBox.Enabled = false;
                    label3.Enabled = false;
                }

                if (fPrice)
                {
                    priceTextBox.Text = Tools.ToCompactString(currentRow.Current.Price);
                    // Price is editable only with AllowPriceEdit; the write-back below checks the
                    // same setting.
                    priceTextBox.ReadOnly = !settings.AllowPriceEdit;
                }
                else
                {
                    priceTextBox.Enabled = false;
                    label4.Enabled = false;
                }

                if (fCell)
                {
                    if (currentRow.Current.Cell != null)
                    {
                        cellComboBox.SelectedItem = currentRow.Current.Cell;
                    }
                    else
                    {
                        cellComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    cellComboBox.Enabled = false;
                    label5.Enabled = false;
                }

                if (fTotal)
                {
                    if (currentRow.Current.DocumentRow != null)
                    {
                        totalTextBox.Text = Tools.ToCompactString(currentRow.Current.DocumentRow.Total);
                    }
                    else
                    {
                        totalTextBox.Text = string.Empty;
                    }
                }
                else
                {
                    totalTextBox.Enabled = false;
                    label6.Enabled = false;
                }

                if (fQuantity)
                {
                    quantityTextBox.Text = Tools.ToCompactString(currentRow.Current.Quantity);
                }
                else
                {
                    quantityTextBox.Enabled = false;
                    label7.Enabled = false;
                }

                if (fSerialNumber)
                {
                    serialTextBox.Text = currentRow.Current.SerialNumber;
                }
                else
                {
                    serialTextBox.Enabled = false;
                    label8.Enabled = false;
                }
            }
            else
            {
                // Also reached when the tab returns to tabPage1 without a row to write back.
                if (currentRow == null || currentRow.Current == null)
                {
                    return;
                }

                if (settings.Mode == Modes.PartNumbers)
                {
                    // The uniqueness check runs only when the serial number differs from the row's
                    // current one, so saving an unchanged serial is not rejected as a duplicate.
                    string serialNumber = serialTextBox.Text.Trim();

                    if (currentRow.SerialNumber != serialNumber && model.SerialNumberExists(currentRow.Current.Nomenclature, serialNumber))
                    {
                        MessageBox.Show(string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Серийный номер {0} для артикула {1} уже был считан!"), serialNumber, currentRow.Current.Nomenclature.Barcode),
                                        BraroLin.Common.Translation.TranslationTools.Translate("Неуникальный серийный номер"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return;
                    }
                }

                if (fCell)
                {
                    // The "not set" string at index 0 is not a Cell and clears the cell.
                    Cell cell = (cellComboBox.SelectedItem is Cell) ? (Cell)cellComboBox.SelectedItem : null;
                    if (currentRow.Current.Cell != cell)
                    {
                        currentRow.Current.Cell = cell;
                    }
                }

                if (fQuantity)
                {
                    decimal quantity = Tools.ParseDecimal(quantityTextBox.Text);
                    if (settings.Mode == Modes.BarcodeNameTotal && currentRow.Current.DocumentRow != null)
                    {
                        // Проверим с фиксированными дельтами
                        decimal total = currentRow.Current.DocumentRow.Total;
                        // collected starts from the document row's own count and is adjusted for
                        // the pending edits in this form.
                        decimal collected = currentRow.Current.DocumentRow.GetCollected();
                        // В обоих коллекциях проверяем, нет ли пометок об удалении
                        // Только кто удалял не проверяем
                        List<EventData> tmp = new List<EventData>(data);
                        tmp.AddRange(deletedRows);
                        // Each row in data or deletedRows counts here. It subtracts
                        // Original.Quantity when its Original points at this document row, and
                        // adds Current.Quantity when its Current does and the row is not deleted.
                        // Rows without Current are skipped.
                        foreach (EventData ev in tmp)
                        {
                            // Example: Total 10, GetCollected 8, rows A and B on this document row
                            // with quantities 5 and 3 unchanged; collected becomes 8 - 5 - 3 + 5 +
                            // 3 = 8.
                            if (ev.Current == null)
                                continue;

                            // Те кто удалялся - надо вычесть количество
                            if (ev.Original.DocumentRow == currentRow.Current.DocumentRow)
                                collected -= ev.Original.Quantity;

                            // Те кто изменялся - надо прибавить количество
                            if (ev.Current.DocumentRow == currentRow.Current.DocumentRow && !deletedRows.Contains(ev))
                                collected += ev.Current.Quantity;
                        }
                        // The edited row's old quantity is taken out of collected and the new one
                        // added. In the example, changing B to 6 gives 6 + (8 - 3) = 11, above 10
                        // and rejected unless surplus is allowed or the row was created on the
                        // terminal; 4 gives 9 and passes.
                        if (quantity + (collected - currentRow.Current.Quantity) > total && !settings.AllowSurplus && !currentRow.CreatedOnTSD)
                        {
                            MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Количество превышает значение поля 'Всего'!"), BraroLin.Common.Translation.TranslationTools.Translate("Контроль количества"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            return;
                        }
                        // The total for the document row may not fall below zero; the message
                        // shows collected minus this row's old quantity, which is 5 in the
                        // example.
                        if (quantity + (collected - currentRow.Current.Quantity) < 0)
                        {
                            MessageBox.Show(String.Format(BraroLin.Common.Translation.TranslationTools.Translate("Допускается отменить ввод не более {0}."),
                                Tools.ToCompactString(collected - currentRow.Current.Quantity)), BraroLin.Common.Translation.TranslationTools.Translate("Контроль количества"),
                                MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            return;
                        }

                        if (currentRow.Current.Quantity != quantity)
                        {
                            currentRow.Current.Quantity = quantity;
                        }
                    }
                    else if (currentRow.Current.Quantity != quantity)
                    {
                        currentRow.Current.Quantity = quantity;
                    }
                }

                // Empty text stores a price of 0.
                if (fPrice && settings.AllowPriceEdit)
                {
                    string priceString = priceTextBox.Text.Trim();
                    decimal price = 0;
                    if (!string.IsNullOrEmpty(priceString))
                        price = Tools.ParseDecimal(priceString);

                    if (currentRow.Current.Price != price)
                    {
                        currentRow.Current.Price = price;
                    }
                }

                if (fSerialNumber)
                {
                    string serialNumber = serialTextBox.Text.Trim();
                    if (currentRow.Current.SerialNumber != serialNumber)
                    {
                        currentRow.Current.SerialNumber = serialNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Only parseability matters; the parsed value is discarded, and a failure keeps focus in
        /// the box until the text is a number.
        /// </summary>
        private void quantityTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Mono validates every field when the form closes, those on the hidden tab too.
            if (!((Control)sender).Visible) return;
            try
            {
                decimal val = Tools.ParseDecimal(quantityTextBox.Text);
            }
            catch
            {
                e.Cancel = true;
                MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("В поле \"Количество\" необходимо ввести число!"), BraroLin.Common.Translation.TranslationTools.Translate("Контроль количества"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// A barcode that model.ValidateBarcode rejects cancels silently. A barcode different from
        /// the current nomenclature's is looked up: one match is taken, several open a selection
        /// dialog, none or a cancelled dialog show an error. On cancel the text is reset to the
        /// current nomenclature's barcode.
        /// </summary>
        private void barcodeTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Mono validates every field when the form closes, those on the hidden tab too.
            if (!((Control)sender).Visible) return;
            string error = null;

            string barcode = barcodeTextBox.Text.Trim();
            if (!model.ValidateBarcode(barcode))
            {
                e.Cancel = true;
            }

            if (currentRow.Current.Nomenclature == null || currentRow.Current.Nomenclature.Barcode != barcode)
            {
                Nomenclature[] nomenclatures = model.GetNomenclatureByBarcode(barcode);
                Nomenclature selectedNomenclature = null;

                if (nomenclatures.Length == 1)
                {
                    selectedNomenclature = nomenclatures[0];
                }
                else if (nomenclatures.Length > 1)
                {
                    using (NomenclatureSelectionForm form = new NomenclatureSelectionForm(nomenclatures))
                    {
                        form.Owner = this;
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            selectedNomenclature = form.SelectedNomenclature;
                        }
                    }
                }

                if (selectedNomenclature == null)
                {
                    error = string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Штрихкод {0} в базе не найден!"), barcode);
                    e.Cancel = true;
                }
                else
                {
                    // The new nomenclature is set before the Validated event, which then runs
                    // UpdateDocumentRow to rebind the document row.
                    currentRow.Current.Nomenclature = selectedNomenclature;
                }
            }

            if (e.Cancel)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                barcodeTextBox.Text =
                    currentRow.Current.Nomenclature != null ?
                        currentRow.Current.Nomenclature.Barcode : string.Empty;
            }
        }

        private void docComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped while tabControl1_SelectedIndexChanged fills the detail tab.
            if (!_dontUpdateDocumentRow)
            {
                UpdateDocumentRow();
            }
        }

        private void barcodeTextBox_Validated(object sender, EventArgs e)
        {
            // Validated is raised only when Validating was not cancelled, so this runs for
            // accepted barcodes only.
            UpdateDocumentRow();
        }

        /// <summary>
        /// Refills the detail boxes from Current.Nomenclature and rebinds Current.DocumentRow: the
        /// row comes from the selected document if one is chosen, otherwise from a model-wide
        /// lookup, and may end up null. Without a nomenclature the boxes stay empty and DocumentRow
        /// is left unchanged.
        /// </summary>
        private void UpdateDocumentRow()
        {
            if (currentRow == null || currentRow.Current == null)
            {
                return;
            }

            totalTextBox.Text = string.Empty;
            priceTextBox.Text = string.Empty;
            nameTextBox.Text = string.Empty;
            barcodeTextBox.Text = string.Empty;

            if (currentRow.Current.Nomenclature != null)
            {
                // The price shown comes from the EventData row, not from Current.
                priceTextBox.Text = currentRow.Price != null ? Tools.ToCompactString((decimal)currentRow.Price) : null;
                nameTextBox.Text = currentRow.Current.Nomenclature.Name ?? string.Empty;
                barcodeTextBox.Text = currentRow.Current.Nomenclature.Barcode;
                Document doc = (docComboBox.SelectedItem is DocumentWrapper) ?
                    ((DocumentWrapper)docComboBox.SelectedItem).Document : null;
                DocumentRow dRow;
                if (doc != null)
                {
                    dRow = doc.GetRow(currentRow.Current.Nomenclature);
                }
                else
                {
                    dRow = model.GetDocumentRow(currentRow.Current.Nomenclature);
                }

                currentRow.Current.DocumentRow = dRow;
                if (dRow != null)
                {
                    totalTextBox.Text = Tools.ToCompactString(dRow.Total);
                }
            }
        }

        /// <summary>
        /// Deletions run before commits; virtual and grouped rows are not in data and are never
        /// committed.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            foreach (EventData ed in deletedRows)
            {
                if (ed.Current != null)
                {
                    model.DeleteEvent(ed.Current);
                }
            }

            foreach (EventData ed in data)
            {
                if (ed.Current != null)
                {
                    ed.Current.CommitChanges();
                }
            }

            this.Close();
        }

        /// <summary>
        /// Reachable from the detail tab, which opens only for a real row with a Current. A
        /// cancelled dialog leaves the row untouched and skips UpdateDocumentRow.
        /// </summary>
        private void selectionButton_Click(object sender, EventArgs e)
        {
            Document currentDoc = null;
            if (currentRow.Current.DocumentRow != null)
            {
                currentDoc = currentRow.Current.DocumentRow.Document;
            }

            using (SelectionForm form = new SelectionForm(model, currentRow.Current.Nomenclature, currentDoc))
            {
                form.Owner = Owner;
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    currentRow.Current.Nomenclature = form.SelectedNomenclature;
                }
                else
                {
                    return;
                }
            }

            UpdateDocumentRow();
        }

        /// <summary>
        /// KeyPreview is set, so the form sees keys before its controls. Backspace and Enter act
        /// only on the grid tab, leaving them to the text boxes on the detail tab; Escape cancels
        /// from either tab.
        /// </summary>
        private void EditForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Back && tabControl1.SelectedIndex == 0)
            {
                mnuContextDelete_Click(null, null);
            }
            if (e.KeyCode == Keys.Escape)
            {
                cancelButton_Click(cancelButton, EventArgs.Empty);
            }
            if (e.KeyCode == Keys.Enter && tabControl1.SelectedIndex == 0)
            {
                OKButton_Click(null, null);
            }
        }

        /// <summary>
        /// Deletes the model's events at once and closes without committing or discarding the
        /// pending edits.
        /// </summary>
        private void mnuContextClearDB_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Собранные данные будут удалены! Вы уверены?"), BraroLin.Common.Translation.TranslationTools.Translate("Удаление всех записей"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                model.DeleteEvents();
                this.Close();
            }
        }

        private void dgEvents_DoubleClick(object sender, EventArgs e)
        {
            // tabControl1_SelectedIndexChanged may switch straight back if the current row is
            // virtual or has no Current.
            tabControl1.SelectedIndex = tabControl1.TabPages.IndexOf(tabPage2);
        }
    
        /// <summary>
        /// Lets only digits and Backspace through. A '.' always appends a comma at the end of the
        /// text, wherever the caret is: "12" becomes "12,". '#' does the same only if no comma
        /// exists yet and ReplaceOctothorpWithComma is on. A minus sign cannot be typed.
        /// </summary>
        private void quantityTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Back)
            {
                return;
            }
            else if (e.KeyChar == '.')
            {
                quantityTextBox.Text = quantityTextBox.Text + ",";
                quantityTextBox.SelectionStart = quantityTextBox.Text.Length;
                e.Handled = true;
            }
            else if (e.KeyChar == '#')
            {
                if (!quantityTextBox.Text.Contains(',') && (Settings.Instance.ReplaceOctothorpWithComma == true))
                {
                    quantityTextBox.Text = quantityTextBox.Text + ",";
                    quantityTextBox.SelectionStart = quantityTextBox.Text.Length;
                }

                e.Handled = true;
            }
            else if (!char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void dgEvents_CurrentCellChanged(object sender, EventArgs e)
        {
            // Grid row indices map directly to positions in _gridDataSource; an index outside it
            // clears currentRow.
            if (dgEvents.CurrentRowIndex < 0 || dgEvents.CurrentRowIndex >= _gridDataSource.Length)
            {
                currentRow = null;
            }
            else
            {
                currentRow = _gridDataSource[dgEvents.CurrentRowIndex];
            }
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // Reuses the menu handler so its checks and confirmation also apply to the button.
            mnuContextDelete_Click(mnuContextDelete, EventArgs.Empty);
        }

        private void ClearDBButton_Click(object sender, EventArgs e)
        {
            // Reuses the menu handler so the same confirmation is shown.
            mnuContextClearDB_Click(mnuContextClearDB, EventArgs.Empty);    
        }

        private void cmbViewMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            CreateDataSource();
        }

        /// <summary>
        /// Empty text counts as price 0 and is accepted; negative or unparseable prices are
        /// rejected with a message and the text is reset to the row's price, or emptied if it has
        /// none.
        /// </summary>
        private void priceTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Mono validates every field when the form closes, those on the hidden tab too.
            if (!((Control)sender).Visible) return;
            string error = null;
            decimal price = 0;
            try
            {
                string strPrice = priceTextBox.Text.Trim();
                if (!string.IsNullOrEmpty(strPrice))
                    price = Tools.ParseDecimal(priceTextBox.Text.Trim());
                if (price < 0)
                {
                    e.Cancel = true;
                    error = BraroLin.Common.Translation.TranslationTools.Translate("Цена должна быть положительным числом.");
                }
            }
            catch
            {
                e.Cancel = true;
                error = BraroLin.Common.Translation.TranslationTools.Translate("В поле \"Цена\" необходимо ввести корректное число.");
            }

            if (e.Cancel)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                priceTextBox.Text = currentRow.Price != null ? Tools.ToCompactString((decimal)currentRow.Price) : null;
            }
        }

        private void cmbDocumentFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds the grid; CreateDataSource reads the filter only when _enableDocumentFilter
            // is set.
            CreateDataSource();    
        }

        /// <summary>
        /// Runs on every close path, OK, Cancel or clearing the base, and saves each column's width
        /// under its MappingName for EditForm_Load to restore.
        /// </summary>
        private void EditForm_Closing(object sender, CancelEventArgs e)
        {
            foreach (DataGridColumnStyle dgcs in dgEvents.TableStyles[0].GridColumnStyles)
            {
                Settings.Instance.SetEditGridColumnWidth(dgcs.MappingName, dgcs.Width);
            }

            Settings.Instance.Save();
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires all event handlers. The four cmbViewMode items must stay in ViewModes order.
        /// ControlBox is off, so the form closes only through its buttons and keys; name, total and
        /// price boxes start read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgEvents = new System.Windows.Forms.DataGrid();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.mnuContextDelete = new System.Windows.Forms.MenuItem();
            this.mnuContextClearDB = new System.Windows.Forms.MenuItem();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.cmbDocumentFilter = new System.Windows.Forms.ComboBox();
            this.cmbViewMode = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ClearDBButton = new System.Windows.Forms.Button();
            this.DeleteButton = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.selectionButton = new System.Windows.Forms.Button();
            this.docComboBox = new System.Windows.Forms.ComboBox();
            this.cellComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.quantityTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.totalTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.priceTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.serialTextBox = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.barcodeTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgEvents
            // 
            this.dgEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgEvents.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
            this.dgEvents.ContextMenu = this.contextMenu1;
            this.dgEvents.Location = new System.Drawing.Point(0, 0);
            this.dgEvents.Name = "dgEvents";
            this.dgEvents.RowHeadersVisible = false;
            this.dgEvents.Size = new System.Drawing.Size(230, 168);
            this.dgEvents.TabIndex = 0;
            this.dgEvents.CurrentCellChanged += new System.EventHandler(this.dgEvents_CurrentCellChanged);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.Add(this.mnuContextDelete);
            this.contextMenu1.MenuItems.Add(this.mnuContextClearDB);
            // 
            // mnuContextDelete
            // 
            this.mnuContextDelete.Text = "Удалить";
            this.mnuContextDelete.Click += new System.EventHandler(this.mnuContextDelete_Click);
            // 
            // mnuContextClearDB
            // 
            this.mnuContextClearDB.Text = "Очистить базу";
            this.mnuContextClearDB.Click += new System.EventHandler(this.mnuContextClearDB_Click);
            // 
            // OKButton
            // 
            this.OKButton.Location = new System.Drawing.Point(14, 30);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(81, 20);
            this.OKButton.TabIndex = 2;
            this.OKButton.TabStop = false;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(110, 30);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(81, 20);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.TabStop = false;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(238, 295);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.cmbDocumentFilter);
            this.tabPage1.Controls.Add(this.cmbViewMode);
            this.tabPage1.Controls.Add(this.dgEvents);
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(230, 266);
            this.tabPage1.Text = "Таблица";
            // 
            // cmbDocumentFilter
            // 
            this.cmbDocumentFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbDocumentFilter.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.cmbDocumentFilter.Location = new System.Drawing.Point(0, 170);
            this.cmbDocumentFilter.Name = "cmbDocumentFilter";
            this.cmbDocumentFilter.Size = new System.Drawing.Size(230, 21);
            this.cmbDocumentFilter.TabIndex = 1;
            this.cmbDocumentFilter.SelectedIndexChanged += new System.EventHandler(this.cmbDocumentFilter_SelectedIndexChanged);
            // 
            // cmbViewMode
            // 
            this.cmbViewMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbViewMode.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.cmbViewMode.Items.Add("Отображать только собранное");
            this.cmbViewMode.Items.Add("Отображать все товары");
            this.cmbViewMode.Items.Add("Отображать все строки документа");
            this.cmbViewMode.Items.Add("Отображать только расхождения");
            this.cmbViewMode.Location = new System.Drawing.Point(0, 192);
            this.cmbViewMode.Name = "cmbViewMode";
            this.cmbViewMode.Size = new System.Drawing.Size(230, 21);
            this.cmbViewMode.TabIndex = 2;
            this.cmbViewMode.SelectedIndexChanged += new System.EventHandler(this.cmbViewMode_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.ClearDBButton);
            this.panel1.Controls.Add(this.OKButton);
            this.panel1.Controls.Add(this.DeleteButton);
            this.panel1.Location = new System.Drawing.Point(13, 213);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(204, 54);
            // 
            // ClearDBButton
            // 
            this.ClearDBButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ClearDBButton.Location = new System.Drawing.Point(110, 4);
            this.ClearDBButton.Name = "ClearDBButton";
            this.ClearDBButton.Size = new System.Drawing.Size(81, 20);
            this.ClearDBButton.TabIndex = 1;
            this.ClearDBButton.TabStop = false;
            this.ClearDBButton.Text = "Очистка базы";
            this.ClearDBButton.Click += new System.EventHandler(this.ClearDBButton_Click);
            // 
            // DeleteButton
            // 
            this.DeleteButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.DeleteButton.Location = new System.Drawing.Point(14, 4);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(81, 20);
            this.DeleteButton.TabIndex = 0;
            this.DeleteButton.TabStop = false;
            this.DeleteButton.Text = "Удалить";
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.panel2);
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(230, 266);
            this.tabPage2.Text = "Детально";
            // 
            // panel2
            // 
            this.panel2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panel2.Controls.Add(this.selectionButton);
            this.panel2.Controls.Add(this.docComboBox);
            this.panel2.Controls.Add(this.cellComboBox);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.nameTextBox);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.quantityTextBox);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.totalTextBox);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.priceTextBox);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.serialTextBox);
            this.panel2.Controls.Add(this.label8);
            this.panel2.Controls.Add(this.barcodeTextBox);
            this.panel2.Controls.Add(this.label7);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(230, 237);
            // 
            // selectionButton
            // 
            this.selectionButton.Location = new System.Drawing.Point(209, 51);
            this.selectionButton.Name = "selectionButton";
            this.selectionButton.Size = new System.Drawing.Size(16, 19);
            this.selectionButton.TabIndex = 15;
            this.selectionButton.TabStop = false;
            this.selectionButton.Text = "...";
            this.selectionButton.Click += new System.EventHandler(this.selectionButton_Click);
            // 
            // docComboBox
            // 
            this.docComboBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.docComboBox.Location = new System.Drawing.Point(5, 15);
            this.docComboBox.Name = "docComboBox";
            this.docComboBox.Size = new System.Drawing.Size(220, 19);
            this.docComboBox.TabIndex = 1;
            this.docComboBox.SelectedIndexChanged += new System.EventHandler(this.docComboBox_SelectedIndexChanged);
            // 
            // cellComboBox
            // 
            this.cellComboBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cellComboBox.Location = new System.Drawing.Point(125, 144);
            this.cellComboBox.Name = "cellComboBox";
            this.cellComboBox.Size = new System.Drawing.Size(100, 19);
            this.cellComboBox.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(4, 1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 12);
            this.label1.Text = "Документ:";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.nameTextBox.Location = new System.Drawing.Point(5, 85);
            this.nameTextBox.Multiline = true;
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.nameTextBox.Size = new System.Drawing.Size(220, 44);
            this.nameTextBox.TabIndex = 3;
            this.nameTextBox.TabStop = false;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(4, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 12);
            this.label2.Text = "Штрихкод:";
            // 
            // quantityTextBox
            // 
            this.quantityTextBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.quantityTextBox.Location = new System.Drawing.Point(125, 180);
            this.quantityTextBox.Name = "quantityTextBox";
            this.quantityTextBox.Size = new System.Drawing.Size(100, 19);
            this.quantityTextBox.TabIndex = 4;
            this.quantityTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.quantityTextBox_KeyPress);
            this.quantityTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.quantityTextBox_Validating);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(4, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 12);
            this.label3.Text = "Наименование:";
            // 
            // totalTextBox
            // 
            this.totalTextBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.totalTextBox.Location = new System.Drawing.Point(5, 180);
            this.totalTextBox.Name = "totalTextBox";
            this.totalTextBox.ReadOnly = true;
            this.totalTextBox.Size = new System.Drawing.Size(100, 19);
            this.totalTextBox.TabIndex = 3;
            this.totalTextBox.TabStop = false;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label4.Location = new System.Drawing.Point(4, 131);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 12);
            this.label4.Text = "Цена:";
            // 
            // priceTextBox
            // 
            this.priceTextBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.priceTextBox.Location = new System.Drawing.Point(5, 145);
            this.priceTextBox.Name = "priceTextBox";
            this.priceTextBox.ReadOnly = true;
            this.priceTextBox.Size = new System.Drawing.Size(100, 19);
            this.priceTextBox.TabIndex = 3;
            this.priceTextBox.TabStop = false;
            this.priceTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.priceTextBox_Validating);
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label6.Location = new System.Drawing.Point(4, 166);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(100, 12);
            this.label6.Text = "Всего:";
            // 
            // serialTextBox
            // 
            this.serialTextBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.serialTextBox.Location = new System.Drawing.Point(5, 215);
            this.serialTextBox.Name = "serialTextBox";
            this.serialTextBox.Size = new System.Drawing.Size(220, 19);
            this.serialTextBox.TabIndex = 2;
            this.serialTextBox.Validated += new System.EventHandler(this.barcodeTextBox_Validated);
            this.serialTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.barcodeTextBox_Validating);
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label8.Location = new System.Drawing.Point(4, 201);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(100, 12);
            this.label8.Text = "Серийный номер:";
            // 
            // barcodeTextBox
            // 
            this.barcodeTextBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.barcodeTextBox.Location = new System.Drawing.Point(5, 51);
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.Size = new System.Drawing.Size(204, 19);
            this.barcodeTextBox.TabIndex = 2;
            this.barcodeTextBox.Validated += new System.EventHandler(this.barcodeTextBox_Validated);
            this.barcodeTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.barcodeTextBox_Validating);
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label7.Location = new System.Drawing.Point(124, 166);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 12);
            this.label7.Text = "Количество:";
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label5.Location = new System.Drawing.Point(124, 130);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 12);
            this.label5.Text = "Ячейка:";
            // 
            // EditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl1);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditForm";
            this.Text = "Редактирование";
            this.Load += new System.EventHandler(this.EditForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.EditForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EditForm_KeyDown);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Bound to _gridDataSource; its row index is used directly as an index into that array.
        /// </summary>
        private System.Windows.Forms.DataGrid dgEvents;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.TextBox barcodeTextBox;
        /// <summary>
        /// Index 0 is "not set", the rest are DocumentWrapper items in model order.
        /// </summary>
        private System.Windows.Forms.ComboBox docComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Index 0 is "not set", the rest are Cell items.
        /// </summary>
        private System.Windows.Forms.ComboBox cellComboBox;
        private System.Windows.Forms.TextBox quantityTextBox;
        private System.Windows.Forms.TextBox totalTextBox;
        private System.Windows.Forms.TextBox priceTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button selectionButton;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox serialTextBox;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem mnuContextDelete;
        private System.Windows.Forms.MenuItem mnuContextClearDB;
        private System.Windows.Forms.Button ClearDBButton;
        private System.Windows.Forms.Button DeleteButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        /// <summary>
        /// Its selection index is the ViewMode, so items may only be removed from the end.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbViewMode;
        /// <summary>
        /// Index 0 is "all documents", the rest are DocumentWrapper items sorted by DocNum; filled
        /// only in BarcodeNameTotal mode.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbDocumentFilter;
    }
}
