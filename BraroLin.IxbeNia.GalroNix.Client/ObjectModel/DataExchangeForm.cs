/*
 * Shows how much data the model has collected and lets the user view it, export it to a file or
 * import a file into the model. RefreshInfo recomputes the counts and button states on load, after
 * the edit dialog and in the finally block of each export and import. Export and import disable
 * the buttons and run a DataWriter or DataReader. Their progress events repaint a percentage
 * label, and the user then sees either a success message or the exception text. The last
 * successfully imported file name, kept in Settings, seeds the suggested export name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel.Schema;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    class DataExchangeForm : Form
    {
        #region Constants
        private class Consts
        {
            /// <summary>
            /// Forced onto the export name when the first save filter is chosen, and used for the
            /// suggested name.
            /// </summary>
            public static readonly string DefaultExtension = ".output";
        }
        #endregion

        #region Private fields
        private ILog _log = LogManager.GetLogger("DataExchangeForm");
        /// <summary>
        /// Model passed in by the caller and shared with the edit dialog, the reader and the
        /// writer; this form does not dispose it.
        /// </summary>
        AppModel _model;
        #endregion

        #region Constructors and disposer
        public DataExchangeForm(AppModel model)
        {
            _model = model;
            InitializeComponent();
            // Designer placeholder texts are blanked here so they never show; Load fills in the
            // real counts.
            lblProgress.Text = string.Empty;
            lblCollectedInfo.Text = string.Empty;
            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }
        #endregion

        #region Private methods

        void DataExchangeForm_Load(object sender, EventArgs e)
        {
            Width = Screen.PrimaryScreen.Bounds.Width;
            Cursor.Current = Cursors.WaitCursor;
            // Paints the form before the blocking count, so the wait cursor appears over a drawn
            // window.
            Refresh();
            RefreshInfo();
            Cursor.Current = Cursors.Default;
            if (AppModel.IsDemo)
            {
                // In demo mode the demo label is put in front of the translated title.
                Text = AppModel.DemoLabel + Text;
            }
            Program.MaximizeWindow(this);
        }

        /// <summary>
        /// Counts all events and the distinct document rows they reference, then sets the buttons
        /// to match. Example: 10 events, six pointing at rows A, A, B, C, D, D and four with no
        /// row, gives 10 records and 4 rows.
        /// </summary>
        private void RefreshInfo()
        {
            Event[] events = _model.GetEvents();
            // Used only as a set of rows; the bool values are never read.
            Dictionary<DocumentRow, bool> usedRows = new Dictionary<DocumentRow, bool>();
            foreach (Event ev in events)
            {
                // Events without a row are skipped, and a row that repeats is counted once.
                if (ev.DocumentRow != null) usedRows[ev.DocumentRow] = true;
            }
            lblCollectedInfo.Text = string.Format(
                TranslationTools.Translate("Собрано записей: {0}\r\nИспользовано позиций документов: {1}"),
                events.Length,
                usedRows.Count);
            // View and export need at least one event; import is always available.
            btnExportData.Enabled = btnEditData.Enabled = events.Length > 0;
            btnImportData.Enabled = true;
            // References to the array and the set are dropped before the model is asked to trim
            // its cache.
            usedRows.Clear();
            events = null;
            _model.CleanUpCache();
        }

        /// <summary>
        /// Opens the edit dialog modally, owned by this form, and recomputes the counts after it
        /// closes.
        /// </summary>
        private void btnEditData_Click(object sender, EventArgs e)
        {
            using (EditForm frmEdit = new EditForm(_model))
            {
                frmEdit.Owner = this;
                frmEdit.ShowDialog();
            }
            RefreshInfo();
            _model.CleanUpCache();
        }

        private void btnExportData_Click(object sender, EventArgs e)
        {
            string lastUsedFileName = Settings.Instance.FileExchangeLastName;
            // Suggests a name beside the last imported file. Example: a last import of
            // D:\ex\day1.input suggests D:\ex\day1.output in folder D:\ex.
            if (!string.IsNullOrEmpty(lastUsedFileName))
            {
                string fullName = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(lastUsedFileName),
                    System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(lastUsedFileName)) + Consts.DefaultExtension);
                saveFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(fullName);
                saveFileDialog1.FileName = fullName;
            }
            // Cancelling the dialog leaves the form unchanged.
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // All buttons are disabled and the form repainted so the disabled state is visible
                // while the write blocks.
                btnImportData.Enabled = false;
                btnEditData.Enabled = false;
                btnExportData.Enabled = false;
                Refresh();
                string saveAs = saveFileDialog1.FileName;
                // FilterIndex counts from 1. Index 1 forces .output and index 2 forces .txt, so
                // report.dat saved under index 2 becomes report.txt. Any other index (All files)
                // keeps the name as typed.
                if (saveFileDialog1.FilterIndex == 1)
                {
                    saveAs = System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(saveAs),
                        System.IO.Path.GetFileNameWithoutExtension(saveAs) + Consts.DefaultExtension);
                }
                else if (saveFileDialog1.FilterIndex == 2)
                {
                    saveAs = System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(saveAs),
                        System.IO.Path.GetFileNameWithoutExtension(saveAs) + ".txt");
                }
                DataWriter writer = new DataWriter(Settings.Instance);
                Event[] events = _model.GetEvents();
                // Sorts the returned array in place by ascending timestamp before it is written.
                Array.Sort(events, (x, y) => x.TimeStamp.CompareTo(y.TimeStamp));
                writer.Progress += new EventHandler<DataWriterProgressEventArgs>(writer_Progress);
                writer.Write(saveAs, events);
                lblProgress.Visible = false;
                MessageBox.Show(TranslationTools.Translate("Выгрузка завершена."),
                    TranslationTools.Translate("Экспорт данных"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack before the user sees only its message.
                _log.Error("Ошибка экспорта.", ex);
                MessageBox.Show(ex.Message,
                    TranslationTools.Translate("Экспорт данных"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // Guarded separately, so a failure while refreshing or clearing the cache is only
                // logged. Import, always allowed, and the cursor are still restored, and no
                // exception escapes the finally block.
                try
                {
                    RefreshInfo();
                    System.GC.Collect();
                    _model.ClearCache();
                }
                catch (Exception ex2)
                {
                    _log.Error("Ошибка экспорта.", ex2);
                }
                btnImportData.Enabled = true;
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The writer reports a fraction, which is scaled to a whole percent and truncated by the
        /// int cast. For example, 0.456 shows 45%.
        /// </summary>
        void writer_Progress(object sender, DataWriterProgressEventArgs e)
        {
            lblProgress.Visible = true;
            lblProgress.Text = string.Format(TranslationTools.Translate("Выгружено {0:D}%..."), (int)(e.CompletePercentage * 100));
            // Repaints at once, because the export runs inside the click handler and normal
            // painting waits until it returns.
            lblProgress.Refresh();
        }

        private void btnImportData_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() != DialogResult.OK) return;
            try
            {
                string fileName = openFileDialog1.FileName;
                Cursor.Current = Cursors.WaitCursor;
                btnImportData.Enabled = false;
                btnEditData.Enabled = false;
                btnExportData.Enabled = false;
                Refresh();
                DataReader reader = new DataReader(_model, Settings.Instance);
                reader.Progress += new EventHandler<DataReaderProgressEventArgs>(dataReader_Progress);
                // Reads the file into the model that was handed to the reader.
                reader.Load(fileName);
                // Set by the reader when demo limits cut the load short; the load itself still
                // counts as finished.
                if (reader.IsDataLimited)
                {
                    MessageBox.Show("Данные загружены не полностью из-за ограничения демо режима!", "Демо режим");
                    _log.Info("Данные загружены не полностью из-за ограничения демо режима");
                }
                lblProgress.Visible = false;
                // Stored only after a load that threw nothing, so the next export suggests a name
                // beside this file.
                Settings.Instance.FileExchangeLastName = fileName;
                MessageBox.Show(TranslationTools.Translate("Загрузка завершена."),
                    TranslationTools.Translate("Импорт данных"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка импорта.", ex);
                MessageBox.Show(ex.Message,
                    TranslationTools.Translate("Импорт данных"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
            }
            finally
            {
                try
                {
                    // Recomputed even after a failure, so the counts and buttons reflect whatever
                    // the model now holds.
                    RefreshInfo();
                    System.GC.Collect();
                    _model.ClearCache();
                }
                catch (Exception ex2)
                {
                    _log.Error("Ошибка импорта.", ex2);
                }
                btnImportData.Enabled = true;
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Same scaling as the export progress: 0.999 shows 99%.
        /// </summary>
        void dataReader_Progress(object sender, DataReaderProgressEventArgs e)
        {
            lblProgress.Visible = true;
            lblProgress.Text = string.Format(TranslationTools.Translate("Загружено {0:D}%..."), (int)(e.CompletePercentage * 100));
            lblProgress.Refresh();
        }

        private void DataExchangeForm_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Modifiers == Keys.None) && (e.KeyCode == Keys.Escape))
            {
                // Escape closes the form only when no modifier keys are held.
                this.Close();
            }
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnImportData = new System.Windows.Forms.Button();
            this.btnExportData = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.lblCollectedInfo = new System.Windows.Forms.Label();
            this.btnEditData = new System.Windows.Forms.Button();
            this.lblProgress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnImportData
            // 
            this.btnImportData.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.btnImportData.Location = new System.Drawing.Point(12, 169);
            this.btnImportData.Name = "btnImportData";
            this.btnImportData.Size = new System.Drawing.Size(214, 40);
            this.btnImportData.TabIndex = 2;
            this.btnImportData.Text = "Загрузить все данные";
            this.btnImportData.Click += new System.EventHandler(this.btnImportData_Click);
            // 
            // btnExportData
            // 
            this.btnExportData.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.btnExportData.Location = new System.Drawing.Point(12, 97);
            this.btnExportData.Name = "btnExportData";
            this.btnExportData.Size = new System.Drawing.Size(214, 40);
            this.btnExportData.TabIndex = 1;
            this.btnExportData.Text = "Выгрузить собранные данные";
            this.btnExportData.Click += new System.EventHandler(this.btnExportData_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "Файлы данных (*.output)|*.output|Текстовые файлы (*.txt)|*.txt|Все файлы|*.*";
            this.saveFileDialog1.FilterIndex = 0;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Файлы данных (*.input)|*.input|Текстовые файлы (*.txt)|*.txt|Все файлы|*.*";
            // 
            // lblCollectedInfo
            // 
            this.lblCollectedInfo.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblCollectedInfo.Location = new System.Drawing.Point(12, 10);
            this.lblCollectedInfo.Name = "lblCollectedInfo";
            this.lblCollectedInfo.Size = new System.Drawing.Size(214, 30);
            this.lblCollectedInfo.Text = "Собрано записей: 10\r\nИспользовано позиций документов: 4";
            // 
            // btnEditData
            // 
            this.btnEditData.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.btnEditData.Location = new System.Drawing.Point(12, 47);
            this.btnEditData.Name = "btnEditData";
            this.btnEditData.Size = new System.Drawing.Size(214, 40);
            this.btnEditData.TabIndex = 0;
            this.btnEditData.Text = "Просмотреть собранные данные";
            this.btnEditData.Click += new System.EventHandler(this.btnEditData_Click);
            // 
            // lblProgress
            // 
            this.lblProgress.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.lblProgress.Location = new System.Drawing.Point(12, 235);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(214, 20);
            this.lblProgress.Text = "(состояние обработки данных)";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblProgress.Visible = false;
            // 
            // DataExchangeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.btnEditData);
            this.Controls.Add(this.lblCollectedInfo);
            this.Controls.Add(this.btnExportData);
            this.Controls.Add(this.btnImportData);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataExchangeForm";
            this.Text = "Обмен данными";
            this.Load += new System.EventHandler(this.DataExchangeForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DataExchangeForm_KeyDown);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnImportData;
        private System.Windows.Forms.Button btnExportData;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label lblCollectedInfo;
        private System.Windows.Forms.Button btnEditData;
        private System.Windows.Forms.Label lblProgress;
        #endregion

    }
}
