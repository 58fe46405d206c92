/*
 * Runs one data-collection screen on a handheld terminal: it takes barcodes from the hardware
 * reader or typed input, resolves them to a nomenclature item, and writes collected quantities as
 * events through AppModel. Load shapes the form from Settings by hiding unused field bands with
 * MoveUp, then centring the controls and filling the document and cell lists. A scan or Enter runs
 * SelectNomenclatureFromBarcode, then ProceedNomenclatureSelection, which either waits for
 * quantity or price input or calls CommitRecord at once. SelectedNomenclature, SelectedDocument,
 * SelectedDocumentRow and SelectedCell are shared state that these methods set and read in that
 * order. CommitRecord either clears that state or keeps it, depending on whether the input was
 * manual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BraroLin.Barcode;
using BraroLin.Common.Translation;
using BraroLin.Common;
using BraroLin.Terminal.Hardware;
using BraroLin.IxbeNia.GalroNix.Client.Printing;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Settings.Instance is read again in each handler rather than cached, so each operation uses
    /// the Mode and FieldSet current at that moment.
    /// </summary>
    internal class DataAcquisitionForm : Form
    {
        /// <summary>
        /// Receives the errors caught in the scan, document-view and camera handlers, plus info
        /// lines for each record that is inserted or consolidated.
        /// </summary>
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger("DataAcquisitionForm");

        /// <summary>
        /// Backing list for dgBarcodes, newest entry first. AddBarcodeToGrid caps its length to the
        /// rows the grid can show.
        /// </summary>
        private readonly List<BarcodeInfo> barcodes = new List<BarcodeInfo>();

        /// <summary>
        /// Its BarcodeRead event is wired up in Load, after the revaluation printer check. A form
        /// closed by that check therefore never receives scans.
        /// </summary>
        private readonly BarcodeConsumer barcodeConsumer = new BarcodeConsumer();

        /// <summary>
        /// Source of documents, cells, barcode translation, collected totals and event storage for
        /// every operation on this form.
        /// </summary>
        private AppModel model;

        /// <summary>
        /// InitializeComponent gives the labels placeholder texts, so they are blanked here before
        /// Load fills them for the active mode.
        /// </summary>
        public DataAcquisitionForm(AppModel model)
        {
            this.model = model;
            InitializeComponent();
            totalLabel.Text = string.Empty;
            partNumberLabel.Text = string.Empty;
            articleLabel.Text = string.Empty;
            TranslationTools.TranslateForm(this, selectionButton, btnShowDocument);
            FontCache.SetFontDeep(this);
        }



        /// <summary>
        /// Field bands are collapsed from top to bottom because each MoveUp call shifts every lower
        /// control. Each later pair of Top values is therefore read after the earlier collapses
        /// have been applied.
        /// </summary>
        private void DataAcquisitionForm_Load(object sender, EventArgs e)
        {
            Settings settings = Settings.Instance;

            // In Revaluation mode every commit prints a price tag before writing, so the form
            // refuses to open without a configured printer. It closes before the reader is muted,
            // which leaves _oldSound null for the Closing handler.
            if (settings.Mode == Modes.Revaluation && !settings.PrinterIsSetUpForPriceTag)
            {
                MessageBox.Show("Для работы в режиме \"Переоценка\" необходимо настроить принтер!");
                base.Close();
                return;
            }

            barcodeConsumer.BarcodeRead += new EventHandler<BarcodeReadEventArgs>(this.barcodeReading);
            barcodeConsumer.Owner = this;
            // The reader's good-read sound is saved and muted while this form is open, because the
            // form plays its own beeps for success and error.
            _oldSound = BarcodeReader.CurrentReader.GoodReadSound;
            BarcodeReader.CurrentReader.GoodReadSound = GoodReadSoundMode.None;

            this.SuspendLayout();

            // Without part numbers, the band from partNumberLabel (Top 2) down to documentLabel
            // (Top 36) is hidden, which includes articleLabel at Top 22. Every control from Top 36
            // downwards then moves up 34 pixels.
            if (settings.Mode != Modes.PartNumbers)
            {
                this.MoveUp(this.partNumberLabel, this.documentLabel);
            }
            else
            {
                // In PartNumbers mode PartNomenclature is dereferenced here, so a caller must set
                // it before the form loads.
                this.partNumberLabel.Text = string.Format(TranslationTools.Translate("ШК артикула: {0}"), PartNomenclature.Barcode);
                this.articleLabel.Text = string.Format(TranslationTools.Translate("Артикул: {0}"), PartNomenclature.Name);
                // These four controls are pushed down 8 pixels in PartNumbers mode, where the
                // header band stays visible.
                this.OKButton.Top += 8;
                this.CancelButton.Top += 8;
                this.btnPrintPriceTag.Top += 8;
                this.picCamera.Top += 8;
            }

            if (!settings.DisplayDocument)
            {
                this.MoveUp(this.documentLabel, this.cellCombo);
            }
            else
            {
                this.documentComboBox.Items.Clear();
                // Index 0 holds a plain translated string, not a DocumentWrapper. The type checks
                // in documentComboBox_SelectedIndexChanged turn it into "no document".
                this.documentComboBox.Items.Add(TranslationTools.Translate("не задан"));
                foreach (Document doc in this.model.GetDocuments())
                {
                    this.documentComboBox.Items.Add(new DocumentWrapper(doc));
                }
                // Changing the index from -1 to 0 raises SelectedIndexChanged, whose handler sets
                // SelectedDocument to null and blanks totalLabel, because no nomenclature is
                // selected yet.
                this.documentComboBox.SelectedIndex = 0;
            }

            if (!settings.FieldSet.Contains(AvailableFields.Cell))
            {
                this.MoveUp(this.cellCombo, this.barcodeTextBox);
            }
            else
            {
                this.cellCombo.Items.Clear();
                // As with documents, the first entry is a string, so
                // cellCombo_SelectedIndexChanged maps it to a null SelectedCell.
                this.cellCombo.Items.Add(TranslationTools.Translate("не задана"));
                foreach (Cell cell in this.model.GetCells())
                {
                    this.cellCombo.Items.Add(cell);
                }
                this.cellCombo.SelectedIndex = 0;
            }

            // selectionButton shares the barcode row, so hiding the barcode band hides the button
            // too.
            if (!settings.FieldSet.Contains(AvailableFields.Barcode))
            {
                this.MoveUp(this.barcodeTextBox, this.nameLabel);
            }
            else if (settings.Mode == Modes.PartNumbers || settings.Mode == Modes.BarcodeOnly || settings.Mode == Modes.BarcodeQuantity)
            {
                // In these modes items come only from scanning, so the list button is hidden and
                // the text box takes its place. With the design sizes its width becomes 217 + 21 -
                // 71 = 167.
                this.selectionButton.Visible = false;
                this.barcodeTextBox.Width = this.selectionButton.Right - this.barcodeTextBox.Left;
            }

            if (!settings.FieldSet.Contains(AvailableFields.Name))
            {
                this.MoveUp(this.nameLabel, this.priceTextBox);
            }

            if (!settings.FieldSet.Contains(AvailableFields.Price))
            {
                this.MoveUp(this.priceTextBox, this.quantityTextBox);
            }

            if (!settings.FieldSet.Contains(AvailableFields.Quantity))
            {
                this.MoveUp(this.quantityTextBox, this.totalLabel);
            }

            if (!settings.FieldSet.Contains(AvailableFields.Total))
            {
                this.MoveUp(this.totalLabel, this.OKButton);
            }
            else if (settings.Mode == Modes.PartNumbers)
            {
                // PartNumbers has no document row, so total stays 0 and the label reports what has
                // already been collected for PartNomenclature.
                decimal total = 0m;
                decimal collected = 0m;
                decimal sum = 0m;
                collected = model.GetCollectedByNomenclature(PartNomenclature);
                sum = collected * PartNomenclature.Price;
                totalLabel.Text = GetTotalLabelText(total, collected, sum);
            }
            else
            {
                this.totalLabel.Text = "";
            }

            // Shifts every control horizontally so that the OK and Cancel pair sits centred. With
            // the design sizes, the left gap is 8 and the right gap is 238 - 236 = 2, so shift =
            // (2 - 8) / 2 = -3 and everything moves 3 pixels left. The division is integer
            // division.
            var leftPosition = OKButton.Left - this.ClientRectangle.Left;
            var rightPosition = this.ClientRectangle.Right - CancelButton.Right;
            var shift = (rightPosition - leftPosition) / 2;
            foreach (Control ctrl in this.Controls)
            {
                ctrl.Left += shift;
            }

            this.ResumeLayout();
            this.barcodeTextBox.Focus();

            this.priceTextBox.ReadOnly = !settings.AllowPriceEdit;
            // Price tags can be printed by hand only in these two modes. Revaluation prints them
            // automatically inside CommitRecord.
            this.btnPrintPriceTag.Visible = settings.Mode == Modes.BarcodeNameTotal || settings.Mode == Modes.BarcodeNameQuantityPrice;

            this.nameTextBox.Font = new System.Drawing.Font(settings.NameFontName, settings.NameFontSize, (settings.NameFontBold) ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);

            // Without a camera, the price tag button stretches over the camera icon's place,
            // reaching 233 - 5 = 228 pixels wide.
            if (!SystemInfo.CameraPresent)
            {
                this.btnPrintPriceTag.Width = this.picCamera.Right - this.btnPrintPriceTag.Left;
                this.picCamera.Visible = false;
            }

            // The recent-barcodes grid is used only in BarcodeOnly and PartNumbers modes, the two
            // modes in which CommitRecord calls AddBarcodeToGrid.
            if (settings.Mode != Modes.BarcodeOnly && settings.Mode != Modes.PartNumbers)
            {
                dgBarcodes.Visible = false;
            }
            else
            {
                dgBarcodes.TableStyles.Clear();
                dgBarcodes.TableStyles.Add(FullRowSelectDataGrid.GetDataGridStyle(this.barcodes, dgBarcodes,
                                                            new DataSourceSetting
                                                                {
                                                                    HideColumnsWoSettings = true
                                                                },
                                                            new ColumnSetting("Barcode")
                                                                {
                                                                    ColumnHeader = "Штрихкод",
                                                                    WidthPercent = 75
                                                                },
                                                            new ColumnSetting("Time")
                                                                {
                                                                    ColumnHeader = "Время"
                                                                }));
                // The grid fills the space under the OK button, with BarcodeGridPadding on the
                // left, right and top and a further 24 pixels kept free at the bottom.
                dgBarcodes.Top = OKButton.Bottom + Settings.Consts.BarcodeGridPadding;
                dgBarcodes.Left = Settings.Consts.BarcodeGridPadding;
                dgBarcodes.Width = this.Width - (Settings.Consts.BarcodeGridPadding * 2);
                dgBarcodes.Height = this.Bottom - dgBarcodes.Top - Settings.Consts.BarcodeGridPadding - 24;
            }

            if (AppModel.IsDemo)
                this.Text = AppModel.DemoLabel + this.Text;

            // Called last so that maximising happens after all positions have been computed from
            // the design-time client size.
            Program.MaximizeWindow(this);
        }

        /// <summary>
        /// Hides every control whose Top lies in [to.Top, from.Top) and lifts every control at or
        /// below from.Top by the height of that gap. Labels in the band are caught as well: hiding
        /// from nameLabel (120) to priceTextBox (206) hides nameLabel and nameTextBox (134) and
        /// lifts the rest by 86. Controls above to.Top are left untouched.
        /// </summary>
        private void MoveUp(Control to, Control from)
        {
            List<Control> toDeleteControls = new List<Control>();
            List<Control> toMoveControls = new List<Control>();

            int deletePosition = to.Top;
            int movePosition = from.Top;

            foreach (Control ctrl in Controls)
            {
                if (ctrl.Top >= deletePosition && ctrl.Top < movePosition)
                {
                    toDeleteControls.Add(ctrl);
                }
                else if (ctrl.Top >= movePosition)
                {
                    toMoveControls.Add(ctrl);
                }
            }

            foreach (Control ctrlToDelete in toDeleteControls)
            {
                ctrlToDelete.Visible = false;
            }

            foreach (Control ctrlToMove in toMoveControls)
            {
                ctrlToMove.Top -= (movePosition - deletePosition);
            }
        }

        /// <summary>
        /// Any non-Cell entry, such as the placeholder string, clears SelectedCell, so events are
        /// then written without a cell.
        /// </summary>
        private void cellCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cellCombo.SelectedItem is Cell)
            {
                this.SelectedCell = (Cell)cellCombo.SelectedItem;
            }
            else
            {
                this.SelectedCell = null;
            }
        }

        /// <summary>
        /// When the cell field is on, a scanned code is first matched against cells. A match only
        /// switches the cell and stops, so a cell label is never treated as goods. Any exception is
        /// logged and shown instead of reaching the reader's event source.
        /// </summary>
        private void barcodeReading(object sender, BarcodeReadEventArgs e)
        {
            try
            {
                if (Settings.Instance.FieldSet.Contains(AvailableFields.Cell))
                {
                    Cell cell = model.GetCellByBarcode(e.Barcode);
                    if (cell != null)
                    {
                        cellCombo.SelectedItem = cell;
                        this.barcodeTextBox.Focus();
                        Tools.SuccessBeep();
                        return;
                    }
                }
                bool recordCommitted;
                // Timed for the debug console. The result and recordCommitted are not used, because
                // the method shows its own messages.
                Performance.MeasureOneToDebugConsole("DataAcquisitionForm.SelectNomenclatureFromBarcode", () => this.SelectNomenclatureFromBarcode(e.Barcode, false, out recordCommitted));
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка при считывании штрихкода", exc);
                Tools.ShowErrorMessageWithSound(string.Format("Ошибка при считывании штрихкода:\n{0}", exc.Message), this.Text);
            }
        }

        /// <summary>
        /// Re-resolves the row after a document change, so the totals line matches the newly chosen
        /// document for the item already selected.
        /// </summary>
        private void documentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedDocument = null;
            if (this.documentComboBox.SelectedItem is DocumentWrapper)
            {
                SelectedDocument = ((DocumentWrapper)documentComboBox.SelectedItem).Document;
            }
            this.SelectDocumentRow();
        }

        /// <summary>
        /// The row comes from the chosen document, or from the model across documents when the
        /// placeholder is selected. Without an item the row is null and totalLabel is blanked. The
        /// sum is collected times price: 3 collected at 12.50 gives 37.50.
        /// </summary>
        private void SelectDocumentRow()
        {
            if (this.SelectedNomenclature == null)
            {
                this.SelectedDocumentRow = null;
            }
            else if (SelectedDocument == null)
            {
                SelectedDocumentRow = model.GetDocumentRow(SelectedNomenclature);
            }
            else
            {
                SelectedDocumentRow = SelectedDocument.GetRow(SelectedNomenclature);
            }

            if (this.SelectedDocumentRow == null)
            {
                this.totalLabel.Text = string.Empty;
                return;
            }

            this.totalLabel.Text = this.GetTotalLabelText(this.SelectedDocumentRow.Total, this.SelectedDocumentRow.GetCollected(), 
                this.SelectedDocumentRow.GetCollected() * SelectedDocumentRow.Nomenclature.Price);
        }

        /// <summary>
        /// Enter in the document list hands focus back to the barcode box so that the next scan or
        /// typed code goes there.
        /// </summary>
        private void documentComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
            {
                this.barcodeTextBox.Focus();
            }
        }

        private void cellCombo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
            {
                this.barcodeTextBox.Focus();
            }
        }

        /// <summary>
        /// Selecting all means the next key typed replaces the prefilled quantity, such as the
        /// default 1, instead of appending to it.
        /// </summary>
        private void quantityTextBox_GotFocus(object sender, EventArgs e)
        {
            this.quantityTextBox.SelectAll();
        }

        /// <summary>
        /// Allows digits, backspace and a single leading minus, so negative quantities can cancel
        /// earlier input. '.' is turned into the decimal comma. '#' adds a comma only when that
        /// setting is on and no comma is present yet, and is otherwise swallowed. Keys pressed in
        /// the read-only name box, which shares this handler, leave the quantity alone.
        /// </summary>
        private void quantityTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (sender != quantityTextBox) return;
            if (e.KeyChar == '\b') return;
            // Letting the key through without setting Handled allows a minus only at position 0
            // and only if none is present, so "-3" is possible and "3-" or "--3" is not.
            if (e.KeyChar == '-' && this.quantityTextBox.SelectionStart == 0 && this.quantityTextBox.Text.IndexOf('-') < 0)
            {
                return;
            }
            if (e.KeyChar == '.')
            {
                // The comma is appended to the end of the text, not at the caret, and the caret is
                // moved after it.
                this.quantityTextBox.Text += ",";
                this.quantityTextBox.SelectionStart = this.quantityTextBox.Text.Length;
                e.Handled = true;
                return;
            }
            if (e.KeyChar == '#')
            {
                if (Settings.Instance.ReplaceOctothorpWithComma && !this.quantityTextBox.Text.Contains(","))
                {
                    this.quantityTextBox.Text += ",";
                    this.quantityTextBox.SelectionStart = this.quantityTextBox.Text.Length;
                }
                e.Handled = true;
                return;
            }
            // Digits pass through unchanged. Every other character, letters and spaces included,
            // is swallowed.
            if (!char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A manual commit: after a successful write CommitRecord clears the barcode, name and
        /// total and drops the current selection.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            this.CommitRecord(true);
        }

        /// <summary>
        /// Only fields in FieldSet are cleared. SelectedDocument and SelectedCell stay as they
        /// were, so the next item is still collected into the same document and cell.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            foreach (AvailableFields field in Settings.Instance.FieldSet)
            {
                switch (field)
                {
                    case AvailableFields.Barcode:
                        this.barcodeTextBox.Text = "";
                        break;
                    case AvailableFields.Quantity:
                        this.quantityTextBox.Text = "";
                        break;
                    case AvailableFields.Price:
                        this.priceTextBox.Text = "";
                        break;
                    case AvailableFields.Total:
                        this.totalLabel.Text = "";
                        break;
                    case AvailableFields.Name:
                        this.nameTextBox.Text = "";
                        break;
                }
            }

            // Clearing the selection makes the next CommitRecord resolve whatever is then in the
            // barcode box instead of reusing this item.
            this.SelectedNomenclature = null;
            this.SelectedDocumentRow = null;

            this.barcodeTextBox.Focus();
        }

        /// <summary>
        /// The remainder is clamped at zero, so total 10 with collected 12 shows remainder 0, not
        /// -2. Outside document mode the sum is appended only when the price field is on and the
        /// sum is positive.
        /// </summary>
        private string GetTotalLabelText(decimal total, decimal collected, decimal sum)
        {
            decimal restAmount = total - collected;
            if (restAmount < 0)
            {
                restAmount = 0;
            }

            if (Settings.Instance.DisplayDocument)
            {
                return string.Format(TranslationTools.Translate("Всего: {0}, собрано: {1}, осталось: {2}"), Tools.ToCompactString(total), Tools.ToCompactString(collected),
                                     Tools.ToCompactString(restAmount));
            }
            else if (Settings.Instance.FieldSet.Contains(AvailableFields.Price)
                && sum > 0m
                )
            {
                return string.Format(TranslationTools.Translate("Собрано: {0} (сумма: {1})"), Tools.ToCompactString(collected), Tools.ToStringWithTwoSymbols(sum));
            }
            else
            {
                return string.Format(TranslationTools.Translate("Собрано: {0}"), Tools.ToCompactString(collected));
            }
        }

        /// <summary>
        /// Typed input is trimmed and marked manual, so whatever record results ends with the form
        /// cleared for the next entry.
        /// </summary>
        private void barcodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
            {
                bool recordCommitted;
                this.SelectNomenclatureFromBarcode(this.barcodeTextBox.Text.Trim(), true, out recordCommitted);
            }
        }

        private void DataAcquisitionForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Nothing to restore when Load closed the form before muting the reader.
            if (_oldSound.HasValue) BarcodeReader.CurrentReader.GoodReadSound = _oldSound.Value;
        }

        /// <summary>
        /// KeyPreview lets the form see keys first. InitializeComponent wires no KeyDown handler
        /// for the barcode, price or quantity boxes or for the document list, so their Enter
        /// behaviour arrives only through this dispatch.
        /// </summary>
        private void DataAcquisitionForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (barcodeTextBox.Focused)
                {
                    barcodeTextBox_KeyDown(barcodeTextBox, e);
                }
                else if (priceTextBox.Focused)
                {
                    priceTextBox_KeyDown(priceTextBox, e);
                }
                else if (quantityTextBox.Focused)
                {
                    quantityTextBox_KeyDown(quantityTextBox, e);
                }
                else if (documentComboBox.Focused)
                {
                    documentComboBox_KeyDown(documentComboBox, e);
                }
                else if (cellCombo.Focused)
                {
                    cellCombo_KeyDown(cellCombo, e);
                }
            }
            // This chain is separate from the Enter block above, so Escape closes the form
            // whichever control has focus.
            if (e.KeyCode == Keys.Escape)
            {
                base.Close();
            }
            else if (Settings.Instance.QtyEnterHotkey != 0
                && (int)e.KeyCode == Settings.Instance.QtyEnterHotkey
                && quantityTextBox.Focused
                )
            {
                CommitRecord(true);
            }
            else if (e.KeyCode == (Keys.F2))
            {
                // F2 opens the document view only when its button is both enabled and visible, so
                // a hidden button cannot be reached by keyboard.
                if (btnShowDocument.Enabled && btnShowDocument.Visible)
                    btnShowDocument_Click(btnShowDocument, EventArgs.Empty);
            }
            else if ((int)e.KeyCode == Settings.Instance.CameraHotKey)
            {
                ShowCameraForm();
            }
        }

        /// <summary>
        /// With ProhibitionChangeGoods on, a pending item must be committed or cleared before
        /// another one can be picked, and the attempt only gives an error beep.
        /// </summary>
        private void selectionButton_Click(object sender, EventArgs e)
        {
            if (Settings.Instance.ProhibitionChangeGoods && SelectedNomenclature != null)
            {
                Tools.ErrorBeepAsync();
                return;
            }

            // The dialog is opened with the current item and document. Cancelling it or getting no
            // item back leaves the form's selection unchanged.
            using (SelectionForm form = new SelectionForm(model, SelectedNomenclature, SelectedDocument))
            {
                form.Owner = base.Owner;
                if (form.ShowDialog() != DialogResult.OK) return;

                if (form.SelectedNomenclature == null) return;

                this.SelectedNomenclature = form.SelectedNomenclature;
            }

            this.SelectDocumentRow();

            if (this.SelectedNomenclature != null)
            {
                bool recordCommitted;
                // A list pick has no quantity from a barcode, so null is passed and the quantity
                // box is prefilled with 1. selectedFromList is true, so automatic commit also
                // depends on Consts.AutoCommitRecordAfterNomenclatureSelection.
                ProceedNomenclatureSelection(null, false, true, out recordCommitted);
            }
        }

        /// <summary>
        /// Returns false when nothing was selected or the selection was rejected. When it returns
        /// true, recordCommitted tells whether an event was written along the way.
        /// </summary>
        private bool SelectNomenclatureFromBarcode(string OriginalBarcode, bool isManualInput, out bool recordCommitted)
        {
            // По умолчанию - не записали
            recordCommitted = false;

            Settings settings = Settings.Instance;

            // In PartNumbers mode every code is a serial number for PartNomenclature rather than
            // an item lookup, so it is stored in mstrLastBarcode and committed at once.
            if (settings.Mode == Modes.PartNumbers)
            {
                mstrLastBarcode = OriginalBarcode;
                barcodeTextBox.Text = mstrLastBarcode;
                Tools.SuccessBeep();

                return CommitRecord();
            }

            // When the box still shows the pending item's own barcode, a repeat scan only beeps. A
            // different code gives the full message that asks the user to save or clear first.
            if (Settings.Instance.ProhibitionChangeGoods && settings.Mode != Modes.PartNumbers && SelectedNomenclature != null)
            {
                if (SelectedNomenclature.Barcode != barcodeTextBox.Text.Trim())
                {
                    Tools.ShowErrorMessageWithSound("Для выбора другого товара необходимо сохранить или очистить введенные данные");
                }
                else
                {
                    Tools.ErrorBeepAsync();
                }
                
                return false;
            }

            decimal? quantity = null;
            string translatedBarcode = OriginalBarcode;
            // Registering an unknown barcode is allowed when the setting asks for it, or in the
            // two modes where the barcode itself is the record.
            bool barcodeRegistrationAllowed =
                (settings.BarcodeNotFoundBehavior == BarcodeNotFoundBehaviorTypes.AddBarcodeToDB)
                || (Settings.Instance.Mode == Modes.BarcodeOnly)
                || (Settings.Instance.Mode == Modes.BarcodeQuantity);

            // translatedBarcode is passed by ref and quantity by out. Both can come back changed:
            // the barcode is shown in the text box below, and the quantity is handed on to prefill
            // the quantity field.
            Nomenclature[] noms = model.TranslateBarcode(ref translatedBarcode, out quantity, Settings.Instance.TranslateUnits, barcodeRegistrationAllowed, false);

            // With any other not-found behaviour an unknown code is dropped silently. Only
            // RequestToRegister beeps or shows a message.
            if (noms == null || noms.Length == 0)
            {
                if (settings.BarcodeNotFoundBehavior == BarcodeNotFoundBehaviorTypes.RequestToRegister)
                {
                    if (settings.OnlySound)
                        Tools.ErrorBeepAsync();
                    else
                        // Стоит обратить внимание, что текст оставлен в формате с использованием форматной строки
                        Tools.ShowErrorMessageWithSound(string.Format(TranslationTools.Translate("Штрихкод {0} в базе не найден!"), translatedBarcode), TranslationTools.Translate("Штрихкод не найден"));
                }
                return false;
            }
            else if (settings.BarcodeNotFoundBehavior == BarcodeNotFoundBehaviorTypes.IgnoreUnknownNotifyKnown
                && BarcodeReader.CurrentReader.Supports(ReaderOptions.SupportVibration))
            {
                BarcodeReader.CurrentReader.Vibrate(Settings.Consts.NotifyVibrationTime);
            }

            barcodeTextBox.Text = translatedBarcode;
            Tools.SuccessBeep();

            // Several matches for one code are resolved by the user. Cancelling that dialog
            // returns false and keeps the previous SelectedNomenclature.
            if (noms.Length == 1)
            {
                SelectedNomenclature = noms[0];
            }
            else
            {
                using (NomenclatureSelectionForm form = new NomenclatureSelectionForm(noms))
                {
                    form.Owner = this;
                    if (form.ShowDialog() != DialogResult.OK) return false;

                    SelectedNomenclature = form.SelectedNomenclature;
                }
            }

            this.SelectDocumentRow();

            // isManualInput is passed as false here, so a record committed automatically from this
            // path keeps the barcode and the totals on screen.
            return ProceedNomenclatureSelection(quantity, false, false, out recordCommitted);
        }

        /// <summary>
        /// Fills the fields for SelectedNomenclature, resolves the document row, then decides
        /// whether to wait for input or commit at once. It returns false when the selection is
        /// rejected. When it returns true, recordCommitted tells whether a record was already
        /// written.
        /// </summary>
        private bool ProceedNomenclatureSelection(Nullable<decimal> quantity, bool isManualInput, bool selectedFromList, out bool recordCommitted)
        {
            // По умолчанию - не записали
            recordCommitted = false;

            // These stay at zero when document mode finds no row, so GetTotalLabelText then
            // reports 0 for total, collected and remainder.
            decimal total = 0m;
            decimal collected = 0m;
            decimal sum = 0m;

            Settings settings = Settings.Instance;

            if (settings.DisplayDocument)
            {
                if (settings.AutoSelectDocument)
                {
                    // Automatic selection takes the first document that
                    // model.GetUncompletedDocuments returns for this item and quantity. It then
                    // selects the matching combo entry, which again runs
                    // documentComboBox_SelectedIndexChanged.
                    Document[] docs = model.GetUncompletedDocuments(SelectedNomenclature, quantity);
                    if (docs.Length == 0)
                    {
                        // No open document needs the item, so the placeholder is selected and the
                        // surplus branch below decides whether collection can go on.
                        this.documentComboBox.SelectedIndex = 0;
                        this.SelectedDocument = null;
                    }
                    else
                    {
                        SelectedDocument = docs[0];
                        DocumentWrapper item = null;
                        foreach (object o in this.documentComboBox.Items)
                        {
                            item = o as DocumentWrapper;
                            if (item != null && item.Document == SelectedDocument) break;
                        }
                        this.documentComboBox.SelectedItem = item;
                    }
                }
                // The row can still be null when the document lacks this item. CommitRecord later
                // adds one if the document allows new rows, or else rejects the entry.
                if (SelectedDocument != null)
                {
                    SelectedDocumentRow = SelectedDocument.GetRow(SelectedNomenclature);
                }
                else
                {
                    // The surplus flag starts from Settings and is overridden by the document's
                    // and then the row's own flag, when either is set. Row beats document beats
                    // settings, the same order CommitRecord uses.
                    bool allowSurplus = settings.AllowSurplus;
                    if (this.SelectedDocument != null && this.SelectedDocument.AllowSurplus != null)
                    {
                        allowSurplus = (bool)this.SelectedDocument.AllowSurplus;
                    }
                    if (this.SelectedDocumentRow != null && this.SelectedDocumentRow.AllowSurplus != null)
                    {
                        allowSurplus = (bool)this.SelectedDocumentRow.AllowSurplus;
                    }
                    if (allowSurplus)
                    {
                        // With surplus allowed, the item is accepted only if exactly one document
                        // contains it, which is then selected. None gives the not-in-documents
                        // warning, and several give the collection-complete warning.
                        Document[] docs = model.GetDocuments(this.SelectedNomenclature);
                        if (docs.Length == 0)
                        {
                            MessageBox.Show(String.Format("Товар {0} не входит в собираемые документы!", this.SelectedNomenclature.Barcode), TranslationTools.Translate("Контроль количества"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                        else if (docs.Length == 1)
                        {
                            this.SelectedDocument = docs.Single();
                            DocumentWrapper item = null;
                            foreach (object o in this.documentComboBox.Items)
                            {
                                item = o as DocumentWrapper;
                                if (item != null && item.Document == this.SelectedDocument) break;
                            }
                            this.documentComboBox.SelectedItem = item;
                            this.SelectedDocumentRow = SelectedDocument.GetRow(this.SelectedNomenclature);
                        }
                        else
                        {
                            MessageBox.Show(String.Format("Подбор по товару {0} выполнен полностью!", this.SelectedNomenclature.Barcode), TranslationTools.Translate("Контроль количества"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                    }
                    else
                    {
                        MessageBox.Show(String.Format("Подбор по товару {0} выполнен полностью!", this.SelectedNomenclature.Barcode), TranslationTools.Translate("Контроль количества"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
                if (SelectedDocumentRow != null)
                {
                    total = SelectedDocumentRow.Total;
                    collected = SelectedDocumentRow.GetCollected();
                    sum = collected * SelectedDocumentRow.Nomenclature.Price;
                }
            }
            else
            {
                // Outside document mode the totals come from everything collected for this item in
                // the model, whatever document or cell it was recorded under.
                collected = model.GetCollectedByNomenclature(this.SelectedNomenclature);
                sum = collected * SelectedNomenclature.Price;
            }
            foreach (AvailableFields field in settings.FieldSet)
            {
                switch (field)
                {
                    case AvailableFields.Barcode:
                        barcodeTextBox.Text = SelectedNomenclature.Barcode;
                        break;
                    case AvailableFields.Quantity:
                        // A quantity taken from the barcode is shown as it is. Otherwise the box
                        // is prefilled with 1 so that a plain Enter records one unit.
                        quantityTextBox.Text = Tools.ToCompactString(quantity ?? 1.0M);
                        break;
                    case AvailableFields.Price:
                        priceTextBox.Text = Tools.ToCompactString(SelectedNomenclature.Price);
                        break;
                    case AvailableFields.Total:
                        totalLabel.Text = GetTotalLabelText(total, collected, sum);
                        break;
                    case AvailableFields.Name:
                        nameTextBox.Text = SelectedNomenclature.Name;
                        break;
                }
            }

            // Проверка настроек "Активировать поле цена после сканирования" и
            // "Редактирование цены"
            if (settings.FieldSet.Contains(AvailableFields.Price) && settings.AllowPriceEdit && settings.ActivatePriceFieldAfterScanning)
            {
                priceTextBox.Focus();
                priceTextBox.SelectAll();
            }
            else if (settings.FieldSet.Contains(AvailableFields.Quantity) && !(settings.AutoCommitRecord && (selectedFromList && Consts.AutoCommitRecordAfterNomenclatureSelection || !selectedFromList)))
            {
                quantityTextBox.Focus();
            }
            else
            {
                // The commit result serves as both the return value and recordCommitted, so a
                // failed commit reports the selection as rejected.
                recordCommitted = CommitRecord(isManualInput);
                return recordCommitted;
            }
            return true;
        }

        /// <summary>
        /// The parameterless overload counts as scanner input, so the barcode and totals stay on
        /// screen after a successful write.
        /// </summary>
        private bool CommitRecord()
        {
            return CommitRecord(false);
        }

        /// <summary>
        /// Validates the inputs, resolves any barcode that has not been processed yet, applies the
        /// document quantity limits, then inserts a new event or adds to an existing one. Returns
        /// true only after an event was written or updated.
        /// </summary>
        private bool CommitRecord(bool isManualInput)
        {
            Settings settings = Settings.Instance;

            decimal quantity = 0m;
            try
            {
                string quantityStr = quantityTextBox.Text.Trim();
                if (!string.IsNullOrEmpty(quantityStr))
                {
                    // An empty box leaves quantity at 0, and unparsable text is also turned into
                    // 0, so both are reported as "quantity not entered" below.
                    quantity = Tools.ParseDecimal(quantityStr);
                }
            }
            catch
            {
                quantity = 0m;
            }

            decimal price = 0m;
            try
            {
                string priceStr = priceTextBox.Text.Trim();
                if (!string.IsNullOrEmpty(priceStr))
                {
                    price = Tools.ParseDecimal(priceStr);
                }
            }
            catch
            {
                // -1 marks a price that failed to parse, so it can be told apart from an empty
                // box, which stays 0 and is accepted.
                price = -1.0m;
            }

            if (quantity == 0m && settings.FieldSet.Contains(AvailableFields.Quantity))
            {
                MessageBox.Show("Не введено количество");
                return false;
            }

            if (price < 0m && settings.FieldSet.Contains(AvailableFields.Price))
            {
                MessageBox.Show(TranslationTools.Translate("Цена введена в неверном формате."), TranslationTools.Translate("Ввод данных"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }

            bool recordCommitted;
            // If the barcode box was edited after the last selection, for example a new code typed
            // and OK pressed, that code is resolved first. If the resolution already committed
            // automatically, true is returned here so that no second record is written.
            if (settings.Mode != Modes.PartNumbers)
            {
                if (SelectedNomenclature == null && barcodeTextBox.Text.Trim().Length > 0 ||
                    SelectedNomenclature != null && SelectedNomenclature.Barcode != barcodeTextBox.Text.Trim())
                {
                    if (!SelectNomenclatureFromBarcode(barcodeTextBox.Text.Trim(), false, out recordCommitted)) return false;
                    if (recordCommitted) return true;
                }
            }

            // In PartNumbers mode a serial typed or corrected by hand replaces the last scanned
            // one before the record is written.
            if (settings.Mode == Modes.PartNumbers && mstrLastBarcode != this.barcodeTextBox.Text)
            {
                mstrLastBarcode = barcodeTextBox.Text;
            }

            if (
                (settings.Mode != Modes.PartNumbers && SelectedNomenclature == null) ||
                (settings.Mode == Modes.PartNumbers && string.IsNullOrEmpty(this.mstrLastBarcode))
                )
            {
                MessageBox.Show(TranslationTools.Translate("Введите штрихкод"), TranslationTools.Translate("Повторите ввод"), 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }

            // Without a quantity field each record counts as one unit, in the document checks
            // below as well.
            if (!settings.FieldSet.Contains(AvailableFields.Quantity)) quantity = 1m;

            // In document mode every event must belong to a row. A missing row is created only
            // when the chosen document accepts new rows, and otherwise the entry is refused.
            if (settings.DisplayDocument)
            {
                if (SelectedDocumentRow == null)
                {
                    if (SelectedDocument != null && SelectedDocument.AllowNewRows)
                    {
                        SelectedDocumentRow = SelectedDocument.AddRow(SelectedNomenclature);
                    }
                    else
                    {
                        MessageBox.Show(
                            TranslationTools.Translate("Сбор данных возможен только в рамках документа!"), 
                            TranslationTools.Translate("Не задан документ"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
                
                decimal totalAssigned = SelectedDocumentRow.Total;
                decimal totalCollected = SelectedDocumentRow.GetCollected();
                bool allowSurplus = settings.AllowSurplus;
                if (this.SelectedDocument != null && this.SelectedDocument.AllowSurplus != null)
                {
                    allowSurplus = (bool) this.SelectedDocument.AllowSurplus;
                }
                if (this.SelectedDocumentRow != null && this.SelectedDocumentRow.AllowSurplus != null)
                {
                    allowSurplus = (bool)this.SelectedDocumentRow.AllowSurplus;
                }
                // A negative quantity cancels earlier input, but never below zero. With 2
                // collected, entering -3 gives -1 and is refused with "no more than 2".
                if (totalCollected + quantity < 0m)
                {
                    MessageBox.Show(String.Format(TranslationTools.Translate("Допускается отменить ввод не более {0}."), 
                        Tools.ToCompactString(totalCollected)), TranslationTools.Translate("Контроль количества"), MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return false;
                }
                // Worked example: 10 assigned, 8 collected, 3 entered gives 11 > 10, so without
                // surplus the entry is refused and the message offers at most 10 - 8 = 2. Rows
                // marked CreatedOnTSD skip this limit.
                if (totalCollected + quantity > totalAssigned &&
                    !allowSurplus && !SelectedDocumentRow.CreatedOnTSD)
                {
                    // A row with nothing assigned gets a different message, which names the
                    // document and the barcode instead of the counts.
                    if (totalAssigned > 0m)
                        MessageBox.Show(
                            string.Format(
                                TranslationTools.Translate("Превышено количество по документу! Надо собрать - {0}, собрано - {1}! Последний ввод будет отменен. Можно считать не более {2}!"),
                                Tools.ToCompactString(totalAssigned), Tools.ToCompactString(totalCollected + quantity), Tools.ToCompactString(totalAssigned - totalCollected)),
                            TranslationTools.Translate("Контроль количества"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    else
                        MessageBox.Show(
                            string.Format(
                                TranslationTools.Translate("По документу {0} собирать артикул со штрихкодом {1} не надо!"), 
                                documentComboBox.Text, barcodeTextBox.Text),
                            TranslationTools.Translate("Штрихкод не найден"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);

                    return false;
                }
            }

            string serialNumber = (settings.Mode == Modes.PartNumbers) ? mstrLastBarcode : null;
            // A serial number can be recorded only once for each part nomenclature, as checked
            // through model.SerialNumberExists.
            if (!string.IsNullOrEmpty(serialNumber) && model.SerialNumberExists(PartNomenclature, serialNumber))
            {
                MessageBox.Show(string.Format(TranslationTools.Translate("Серийный номер {0} для артикула {1} уже был считан!"), serialNumber, PartNomenclature.Barcode),
                                TranslationTools.Translate("Неуникальный серийный номер"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }

            // In PartNumbers mode events are recorded against PartNomenclature and the serial
            // carries the scanned code. In other modes PartNomenclature is expected to be null and
            // the selected item is used.
            Nomenclature nomenclature = PartNomenclature ?? SelectedNomenclature;


            // При переоценке ценник печатаем до записи
            if (settings.Mode == Modes.Revaluation)
            {
                this.PrintPriceTag();
            }

            Event evt = null;
            // With single-unit auto-commit and ConsolidateSingleEvents, repeated scans add to one
            // event instead of adding rows. An existing event with quantity 4 for the same row,
            // item and cell becomes 5.
            if (settings.AutoCommitRecord
                && settings.ConsolidateSingleEvents && quantity == 1
                && settings.Mode != Modes.PartNumbers
                )
            {
                evt = model.GetEvent(SelectedDocumentRow, nomenclature, SelectedCell);
                if (evt != null)
                {
                    decimal newQuantity = evt.Quantity + quantity;
                    _log.InfoFormat("Обновляется количество в записи с Id={0}: {1}+{2}={3}", evt.ID, evt.Quantity, quantity, newQuantity);
                    evt.Quantity = newQuantity;
                    evt.CommitChanges();
                }
            }

            if (evt == null)
            {
                try
                {
                    // The demo build limits how many items can be collected. Going over that limit
                    // raises DemoException, which is reported as a refused entry.
                    evt = model.InsertEvent(SelectedDocumentRow, nomenclature, SelectedCell, quantity, serialNumber, price);
                }
                catch (DemoException)
                {
                    _log.Warn("Превышено количество номенклатур при сборе товара в демо режиме!");
                    System.Windows.Forms.MessageBox.Show("В демо режиме ограничено количество номенклатур собираемых данных!", "Демо режим");
                    return false;
                }
                _log.InfoFormat("Добавлена новая запись с Id={0}: количество={1}", evt.ID, quantity);
            }

            // These two modes echo every recorded code into the recent-barcodes grid, the newest
            // at the top.
            if (settings.Mode == Modes.BarcodeOnly ||
                settings.Mode == Modes.PartNumbers)
            {
                AddBarcodeToGrid(barcodeTextBox.Text);
            }

            // In Revaluation mode the fields stay as they are after printing, so the same item is
            // still selected.
            if (settings.Mode != Modes.Revaluation)
            {
                foreach (AvailableFields field in settings.FieldSet)
                {
                    switch (field)
                    {
                        case AvailableFields.Barcode:
                            // After a scan the barcode stays visible so that it keeps matching
                            // SelectedNomenclature, and the check in CommitRecord does not resolve
                            // it again. BarcodeOnly clears it anyway because each scan is its own
                            // record.
                            if (isManualInput || Settings.Instance.Mode == Modes.BarcodeOnly)
                                barcodeTextBox.Text = "";
                            break;
                        case AvailableFields.Quantity:
                            quantityTextBox.Text = "";
                            break;
                        case AvailableFields.Price:
                            priceTextBox.Text = "";
                            break;
                        case AvailableFields.Total:
                            if (isManualInput) totalLabel.Text = "";
                            break;
                        case AvailableFields.Name:
                            if (isManualInput) nameTextBox.Text = "";
                            break;
                    }
                }

                // After a scan the item stays selected and the totals are refreshed, so repeated
                // scans of one item keep counting. After manual input the selection is dropped.
                if (!isManualInput)
                {
                    decimal total = 0m;
                    decimal collected = 0m;
                    decimal sum = 0m;

                    if (SelectedDocumentRow != null)
                    {
                        total = SelectedDocumentRow.Total;
                        collected = SelectedDocumentRow.GetCollected();
                        sum = collected * SelectedDocumentRow.Nomenclature.Price;
                    }
                    else
                    {
                        // Without a document row, PartNumbers counts against PartNomenclature,
                        // which stays set for the whole session, and other modes count against the
                        // item just recorded.
                        var nom = settings.Mode == Modes.PartNumbers ? PartNomenclature : SelectedNomenclature;
                        collected = model.GetCollectedByNomenclature(nom);
                        sum = collected * nom.Price;
                    }
                    totalLabel.Text = settings.Mode == Modes.BarcodeOnly ? string.Empty : this.GetTotalLabelText(total, collected, sum );
                }
                else
                {
                    totalLabel.Text = string.Empty;
                    SelectedNomenclature = null;
                    SelectedDocumentRow = null;
                }

                barcodeTextBox.Focus();
            }
            return true;
        }

        private void AddBarcodeToGrid(string barcode)
        {
            // The DataSource is cleared first so that setting the same list again makes the grid
            // rebind and show the new order.
            dgBarcodes.DataSource = null;
            // The grid holds as many rows as fit in its height, less one for the header. At height
            // 200 with header height 20 that is 9, so once 9 codes are listed the oldest, at the
            // end, is removed before the new one is inserted at the top.
            if (barcodes.Count == dgBarcodes.Height / dgBarcodes.ColumnHeaderHeight - 1)
            {
                barcodes.RemoveAt(barcodes.Count - 1);
            }
            BarcodeInfo bi = new BarcodeInfo();
            bi.Barcode = barcode;
            bi.Time = DateTime.Now.ToString("HH:mm:ss");
            barcodes.Insert(0, bi);
            dgBarcodes.DataSource = barcodes;
        }

        private void btnPrintPriceTag_Click(object sender, EventArgs e)
        {
            this.PrintPriceTag();
        }

        /// <summary>
        /// The price comes from the price box and falls back to the item's price when the box is
        /// empty, zero or unparsable. A tag is printed only for a non-zero price.
        /// </summary>
        private void PrintPriceTag()
        {
            // Если настройки подключения к принтеру не заполнены - предупредить и ничего не печатать.
            if (!Settings.Instance.PrinterIsSetUpForPriceTag)
            {
                Tools.ShowErrorMessageWithSound(TranslationTools.Translate("Для печати ценников на мобильных принтерах необходимо сначала настроить связь с принтером."), TranslationTools.Translate("Печать ценника"));
                return;
            }

            if (SelectedNomenclature == null)
            {
                Tools.ShowErrorMessageWithSound(TranslationTools.Translate("Для печати ценника необходимо сначала выбрать товар."), TranslationTools.Translate("Печать ценника"));
                return;
            }

            try
            {
                string priceStr;

                decimal price = 0m;
                try
                {
                    priceStr = priceTextBox.Text.Trim();
                    if (!string.IsNullOrEmpty(priceStr))
                    {
                        price = Tools.ParseDecimal(priceStr);
                    }
                }
                catch
                {
                    price = 0m;
                }
                if (price == 0)
                {
                    price = SelectedNomenclature.Price;
                }
                if (price == 0m)
                {
                    Tools.ShowErrorMessageWithSound(TranslationTools.Translate("Не задана цена."), TranslationTools.Translate("Печать ценника"));
                    return;
                }

                // The price is split into a whole part and a two-digit fraction: 1234.56 gives
                // 1234 and (123456 % 100) = 56. The fraction is computed on price * 100 and then
                // truncated to an int.
                priceStr = string.Format(TranslationTools.Translate("{0:### ##0} руб. {1:D2} коп."), (long)price, (int)((price * 100) % 100));
                PrintingTools.PrintPriceTag(SelectedNomenclature.Name, SelectedNomenclature.Barcode, priceStr, SelectedNomenclature.NomenclatureCode);
            }
            catch (Exception ex)
            {
                Tools.ShowErrorMessageWithSound(string.Format(TranslationTools.Translate("Ошибка при печати ценника: {0}"), ex.Message), TranslationTools.Translate("Печать ценника"));
            }
        }

        private void btnShowDocument_Click(object sender, EventArgs e)
        {
            try
            {
                DocumentWrapper docWrapper = documentComboBox.SelectedItem as DocumentWrapper;
                // The placeholder entry is not a DocumentWrapper, so null is passed and the view
                // is not limited to one document.
                using (EditForm form = new EditForm(model, EditForm.ViewModes.AllRowsGrouped, docWrapper?.Document))
                {
                    form.Owner = this;
                    form.ShowDialog();
                }
                // Runs after the view closes so that the model's cache is rebuilt after any edits
                // made there.
                model.CleanUpCache();
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка отображения собранных данных", ex);
                MessageBox.Show("Ошибка отображения собранных данных: " + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        private void picCamera_Click(object sender, EventArgs e)
        {
            ShowCameraForm();
        }

        private void ShowCameraForm()
        {
            try
            {
                if (!SystemInfo.CameraPresent)
                {
                    return;
                }

                // The camera form receives the current item, which can be null when nothing is
                // selected.
                using (CameraForm cameraForm = new CameraForm(model, SelectedNomenclature))
                {
                    cameraForm.ShowDialog();
                }

                // Forces a collection once the camera form is disposed, so that memory held by the
                // capture is reclaimed on the device straight away.
                GC.Collect();
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка при открытии формы камеры.", exc);
                MessageBox.Show(exc.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Enter in the price box moves on to quantity, with its text selected so the next key
        /// replaces it.
        /// </summary>
        private void priceTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;

            quantityTextBox.SelectAll();
            quantityTextBox.Focus();
        }

        /// <summary>
        /// Enter in the quantity box is the usual manual commit path. It runs through the form's
        /// KeyDown dispatch.
        /// </summary>
        private void quantityTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;

            CommitRecord(true);
        }

        /// <summary>
        /// The reader's trigger is on while this form is active and is switched off when another
        /// window such as a dialog takes over, so scans do not reach this form behind a dialog.
        /// </summary>
        private void DataAcquisitionForm_Activated(object sender, EventArgs e)
        {
            BarcodeReader.CurrentReader.EnableTrigger(true);
        }

        private void DataAcquisitionForm_Deactivate(object sender, EventArgs e)
        {
            BarcodeReader.CurrentReader.EnableTrigger(false);
        }

        /// <summary>
        /// Needed only in PartNumbers mode. Load reads its barcode and name, and CommitRecord
        /// records events against it.
        /// </summary>
        public Nomenclature PartNomenclature { get; set; }

        /// <summary>
        /// The current selection, shared between the selection, document-row and commit methods.
        /// Cancel and manual commits reset it to null.
        /// </summary>
        private Nomenclature SelectedNomenclature = null;
        private Document SelectedDocument = null;
        private DocumentRow SelectedDocumentRow = null;
        private Cell SelectedCell = null;

        /// <summary>
        /// The serial number that CommitRecord writes in PartNumbers mode. It is set by a scan or
        /// taken from the text box when it was edited by hand.
        /// </summary>
        private string mstrLastBarcode;

        /// <summary>
        /// Null until Load mutes the reader, so Closing can tell whether there is a sound to
        /// restore.
        /// </summary>
        private GoodReadSoundMode? _oldSound;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Top values set here are the positions MoveUp compares. Each field band must sit
        /// entirely above the next band's first control, or hiding one band would hide or shift the
        /// wrong controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataAcquisitionForm));
            this.partNumberLabel = new System.Windows.Forms.Label();
            this.articleLabel = new System.Windows.Forms.Label();
            this.documentLabel = new System.Windows.Forms.Label();
            this.documentComboBox = new System.Windows.Forms.ComboBox();
            this.cellLabel = new System.Windows.Forms.Label();
            this.cellCombo = new System.Windows.Forms.ComboBox();
            this.barcodeLabel = new System.Windows.Forms.Label();
            this.barcodeTextBox = new System.Windows.Forms.TextBox();
            this.selectionButton = new System.Windows.Forms.Button();
            this.quantityLabel = new System.Windows.Forms.Label();
            this.quantityTextBox = new System.Windows.Forms.TextBox();
            this.priceLabel = new System.Windows.Forms.Label();
            this.priceTextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.totalLabel = new System.Windows.Forms.Label();
            this.btnPrintPriceTag = new System.Windows.Forms.Button();
            this.btnShowDocument = new System.Windows.Forms.Button();
            this.picCamera = new System.Windows.Forms.PictureBox();
            this.dgBarcodes = new FullRowSelectDataGrid();
            ((System.ComponentModel.ISupportInitialize)(this.dgBarcodes)).BeginInit();
            this.SuspendLayout();
            // 
            // partNumberLabel
            // 
            this.partNumberLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.partNumberLabel.Location = new System.Drawing.Point(5, 2);
            this.partNumberLabel.Name = "partNumberLabel";
            this.partNumberLabel.Size = new System.Drawing.Size(228, 15);
            this.partNumberLabel.Text = "partNumberLabel";
            // 
            // articleLabel
            // 
            this.articleLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.articleLabel.Location = new System.Drawing.Point(5, 22);
            this.articleLabel.Name = "articleLabel";
            this.articleLabel.Size = new System.Drawing.Size(228, 15);
            this.articleLabel.Text = "articleLabel";
            // 
            // documentLabel
            // 
            this.documentLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.documentLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.documentLabel.Location = new System.Drawing.Point(5, 36);
            this.documentLabel.Name = "documentLabel";
            this.documentLabel.Size = new System.Drawing.Size(233, 15);
            this.documentLabel.Text = "Документ:";
            // 
            // documentComboBox
            // 
            this.documentComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.documentComboBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.documentComboBox.Location = new System.Drawing.Point(5, 50);
            this.documentComboBox.Name = "documentComboBox";
            this.documentComboBox.Size = new System.Drawing.Size(201, 19);
            this.documentComboBox.TabIndex = 0;
            this.documentComboBox.SelectedIndexChanged += new System.EventHandler(this.documentComboBox_SelectedIndexChanged);
            // 
            // cellLabel
            // 
            this.cellLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cellLabel.Location = new System.Drawing.Point(5, 75);
            this.cellLabel.Name = "cellLabel";
            this.cellLabel.Size = new System.Drawing.Size(51, 15);
            this.cellLabel.Text = "Ячейка:";
            // 
            // cellCombo
            // 
            this.cellCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cellCombo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.cellCombo.Location = new System.Drawing.Point(71, 72);
            this.cellCombo.Name = "cellCombo";
            this.cellCombo.Size = new System.Drawing.Size(167, 19);
            this.cellCombo.TabIndex = 2;
            this.cellCombo.SelectedIndexChanged += new System.EventHandler(this.cellCombo_SelectedIndexChanged);
            this.cellCombo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cellCombo_KeyDown);
            // 
            // barcodeLabel
            // 
            this.barcodeLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.barcodeLabel.Location = new System.Drawing.Point(5, 100);
            this.barcodeLabel.Name = "barcodeLabel";
            this.barcodeLabel.Size = new System.Drawing.Size(65, 15);
            this.barcodeLabel.Text = "Штрихкод:";
            // 
            // barcodeTextBox
            // 
            this.barcodeTextBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.barcodeTextBox.Location = new System.Drawing.Point(71, 96);
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.Size = new System.Drawing.Size(136, 21);
            this.barcodeTextBox.TabIndex = 3;
            // 
            // selectionButton
            // 
            this.selectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.selectionButton.Location = new System.Drawing.Point(217, 96);
            this.selectionButton.Name = "selectionButton";
            this.selectionButton.Size = new System.Drawing.Size(21, 21);
            this.selectionButton.TabIndex = 4;
            this.selectionButton.TabStop = false;
            this.selectionButton.Text = "…";
            this.selectionButton.Click += new System.EventHandler(this.selectionButton_Click);
            // 
            // quantityLabel
            // 
            this.quantityLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.quantityLabel.Location = new System.Drawing.Point(5, 233);
            this.quantityLabel.Name = "quantityLabel";
            this.quantityLabel.Size = new System.Drawing.Size(73, 15);
            this.quantityLabel.Text = "Количество:";
            // 
            // quantityTextBox
            // 
            this.quantityTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.quantityTextBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.quantityTextBox.Location = new System.Drawing.Point(105, 229);
            this.quantityTextBox.Name = "quantityTextBox";
            this.quantityTextBox.Size = new System.Drawing.Size(133, 21);
            this.quantityTextBox.TabIndex = 7;
            this.quantityTextBox.GotFocus += new System.EventHandler(this.quantityTextBox_GotFocus);
            this.quantityTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.quantityTextBox_KeyPress);
            // 
            // priceLabel
            // 
            this.priceLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.priceLabel.Location = new System.Drawing.Point(5, 210);
            this.priceLabel.Name = "priceLabel";
            this.priceLabel.Size = new System.Drawing.Size(38, 15);
            this.priceLabel.Text = "Цена:";
            // 
            // priceTextBox
            // 
            this.priceTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.priceTextBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.priceTextBox.Location = new System.Drawing.Point(105, 206);
            this.priceTextBox.Name = "priceTextBox";
            this.priceTextBox.ReadOnly = true;
            this.priceTextBox.Size = new System.Drawing.Size(133, 21);
            this.priceTextBox.TabIndex = 6;
            this.priceTextBox.TabStop = false;
            // 
            // nameLabel
            // 
            this.nameLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.nameLabel.Location = new System.Drawing.Point(5, 120);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(228, 15);
            this.nameLabel.Text = "Наименование:";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.nameTextBox.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.nameTextBox.Location = new System.Drawing.Point(5, 134);
            this.nameTextBox.Multiline = true;
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            this.nameTextBox.Size = new System.Drawing.Size(233, 70);
            this.nameTextBox.TabIndex = 5;
            this.nameTextBox.TabStop = false;
            this.nameTextBox.GotFocus += new System.EventHandler(this.quantityTextBox_GotFocus);
            this.nameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.quantityTextBox_KeyPress);
            // 
            // OKButton
            // 
            this.OKButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.OKButton.Location = new System.Drawing.Point(8, 270);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(109, 26);
            this.OKButton.TabIndex = 8;
            this.OKButton.TabStop = false;
            this.OKButton.Text = "Ввод";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.CancelButton.Location = new System.Drawing.Point(127, 270);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(109, 26);
            this.CancelButton.TabIndex = 9;
            this.CancelButton.TabStop = false;
            this.CancelButton.Text = "Очистить";
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // totalLabel
            // 
            this.totalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.totalLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.totalLabel.Location = new System.Drawing.Point(5, 253);
            this.totalLabel.Name = "totalLabel";
            this.totalLabel.Size = new System.Drawing.Size(233, 15);
            this.totalLabel.Text = "totalLabel";
            // 
            // btnPrintPriceTag
            // 
            this.btnPrintPriceTag.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrintPriceTag.Location = new System.Drawing.Point(5, 300);
            this.btnPrintPriceTag.Name = "btnPrintPriceTag";
            this.btnPrintPriceTag.Size = new System.Drawing.Size(205, 26);
            this.btnPrintPriceTag.TabIndex = 10;
            this.btnPrintPriceTag.Text = "Распечатать ценник";
            this.btnPrintPriceTag.Click += new System.EventHandler(this.btnPrintPriceTag_Click);
            // 
            // btnShowDocument
            // 
            this.btnShowDocument.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnShowDocument.Location = new System.Drawing.Point(211, 49);
            this.btnShowDocument.Name = "btnShowDocument";
            this.btnShowDocument.Size = new System.Drawing.Size(27, 21);
            this.btnShowDocument.TabIndex = 1;
            this.btnShowDocument.TabStop = false;
            this.btnShowDocument.Text = "->";
            this.btnShowDocument.Click += new System.EventHandler(this.btnShowDocument_Click);
            // 
            // picCamera
            // 
            this.picCamera.Image = ((System.Drawing.Image)(resources.GetObject("picCamera.Image")));
            this.picCamera.Location = new System.Drawing.Point(209, 301);
            this.picCamera.Name = "picCamera";
            this.picCamera.Size = new System.Drawing.Size(24, 24);
            this.picCamera.Click += new System.EventHandler(this.picCamera_Click);
            // 
            // dgBarcodes
            // 
            this.dgBarcodes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgBarcodes.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.dgBarcodes.FixSelection = false;
            this.dgBarcodes.Location = new System.Drawing.Point(8, 300);
            this.dgBarcodes.Name = "dgBarcodes";
            this.dgBarcodes.RowHeadersVisible = false;
            this.dgBarcodes.SelectedItem = null;
            this.dgBarcodes.SelectedRowIndex = -1;
            this.dgBarcodes.Size = new System.Drawing.Size(195, 12);
            this.dgBarcodes.TabIndex = 20;
            this.dgBarcodes.TabStop = false;
            // 
            // DataAcquisitionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 346);
            this.Controls.Add(this.dgBarcodes);
            this.Controls.Add(this.picCamera);
            this.Controls.Add(this.documentComboBox);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.btnPrintPriceTag);
            this.Controls.Add(this.totalLabel);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.btnShowDocument);
            this.Controls.Add(this.selectionButton);
            this.Controls.Add(this.priceTextBox);
            this.Controls.Add(this.quantityTextBox);
            this.Controls.Add(this.barcodeTextBox);
            this.Controls.Add(this.cellCombo);
            this.Controls.Add(this.priceLabel);
            this.Controls.Add(this.cellLabel);
            this.Controls.Add(this.quantityLabel);
            this.Controls.Add(this.barcodeLabel);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.documentLabel);
            this.Controls.Add(this.articleLabel);
            this.Controls.Add(this.partNumberLabel);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataAcquisitionForm";
            this.Text = "Сбор данных";
            this.Deactivate += new System.EventHandler(this.DataAcquisitionForm_Deactivate);
            this.Load += new System.EventHandler(this.DataAcquisitionForm_Load);
            this.Activated += new System.EventHandler(this.DataAcquisitionForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DataAcquisitionForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DataAcquisitionForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dgBarcodes)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer-created controls. Load hides or moves them according to Mode and FieldSet, so
        /// visibility and position at run time can differ from these declarations.
        /// </summary>
        private System.Windows.Forms.Label partNumberLabel;
        private System.Windows.Forms.Label articleLabel;
        private System.Windows.Forms.Label documentLabel;
        private System.Windows.Forms.ComboBox documentComboBox;
        private System.Windows.Forms.Label cellLabel;
        private System.Windows.Forms.ComboBox cellCombo;
        private System.Windows.Forms.Label barcodeLabel;
        private System.Windows.Forms.TextBox barcodeTextBox;
        private System.Windows.Forms.Button selectionButton;
        private System.Windows.Forms.Label quantityLabel;
        private System.Windows.Forms.TextBox quantityTextBox;
        private System.Windows.Forms.Label priceLabel;
        private System.Windows.Forms.TextBox priceTextBox;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Label totalLabel;
        private System.Windows.Forms.Button btnPrintPriceTag;
        private System.Windows.Forms.Button btnShowDocument;
        private System.Windows.Forms.PictureBox picCamera;
        private FullRowSelectDataGrid dgBarcodes;
    }
}
