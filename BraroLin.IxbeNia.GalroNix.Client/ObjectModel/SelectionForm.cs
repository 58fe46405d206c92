/*
 * Lets the user search nomenclature by a chosen field, list up to 100 matches in a grid, pick one
 * as SelectedNomenclature and optionally print a label for it. Typing, a scanner read and Enter in
 * the text box all end in RefreshArticlesTable. It rebuilds _data, binds it to the grid and then
 * sets the current cell; the cell-change handler maps that row index back into _data to update the
 * selection. A timer debounces typing and also runs the first load. The search field is read from
 * Settings on Load and saved back on Closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using BraroLin.Common.Translation;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client.Printing;
using log4net;
using System.Drawing;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
	internal class SelectionForm : Form
	{
		private ILog _log;
		private AppModel model;
		Document _selectedDocument;
		/// <summary>
		/// Rows bound to the grid; grid row i is _data[i], so it is replaced only together with the
		/// DataSource in RefreshArticlesTable.
		/// </summary>
		NomenclatureView[] _data;
		BarcodeConsumer _barcodeConsumer;

		private IContainer components;
		private TextBox nameTextBox;
		private Label label1;
		private DataGrid dgArticles;
		private Timer tmrLoadArticles;
		private Panel pnlButtons;
		private Button btnPrintLabel;
		private Button cancelButton;
		private Button OKButton;
		private Label labelFields;
		private ComboBox comboBoxFields;

		/// <summary>
		/// Starts as the initialSelection argument; a refresh keeps it highlighted if an equal (==)
		/// item is among the results, otherwise moves to the first row or null.
		/// </summary>
		Nomenclature _selectedNomenclature;
		public Nomenclature SelectedNomenclature
		{
			get
			{
				return _selectedNomenclature;
			}
			private set
			{
				_selectedNomenclature = value;
			}
		}

		public SelectionForm(AppModel model, Nomenclature initialSelection, Document selectedDocument)
		{
			this.model = model;
			SelectedNomenclature = initialSelection;
			_selectedDocument = selectedDocument;
			_log = LogManager.GetLogger(GetType().Name);

			// Controls must exist before translation and font setting walk the form's control
			// tree.
			InitializeComponent();
			TranslationTools.TranslateForm(this);
			FontCache.SetFontDeep(this);

			_barcodeConsumer = new BarcodeConsumer();
			_barcodeConsumer.BarcodeRead += OnBarcodeRead;
			_barcodeConsumer.Owner = this;
		}

		private class Consts
		{
			internal static readonly int RowsLimit = 100;
		}

		/// <summary>
		/// With empty text the first RowsLimit items are listed; otherwise the search uses the
		/// field chosen in the combo box. Every row starts with blank document columns.
		/// </summary>
		private void RefreshArticlesTable()
		{
			try
			{
				Nomenclature[] arr;
				string text = nameTextBox.Text.Trim();
				if (!string.IsNullOrEmpty(text))
				{
					arr = model.FindSimilarNomenclature(text, (SearchFields)comboBoxFields.SelectedItem, Consts.RowsLimit);
				}
				else
				{
					arr = model.GetNomenclatures(Consts.RowsLimit);
				}
				_data = new NomenclatureView[arr.Length];
				for (int i = 0; i < arr.Length; ++i)
				{
					_data[i] = new NomenclatureView {
						Nomenclature = arr[i],
						DocNum = null,
						DocGivenQty = null,
					};
				}
				// For each row, the currently selected document is preferred if it still needs the
				// item (Total minus collected above zero). Otherwise the first document in
				// GetDocuments order that needs it is used. Example: Total 10, collected 7 gives
				// DocNum of that document and DocGivenQty 3. If no document needs it, both cells
				// stay null and show as empty.
				if (Settings.Instance.DisplayDocument)
				{
					for (int i = 0; i < _data.Length; i++)
					{
						// With DisplayDocument on, this runs one document query per row, up to
						// RowsLimit queries.
						Document[] docs = model.GetDocuments(_data[i].Nomenclature);
						// The selected document is only checked when GetDocuments returns at least
						// one document for this item.
						if (docs != null && docs.Length > 0)
						{
							Document doc = null;
							decimal rest = 0;
							//Сначала проверяем сейчас выбранный документ
							if (_selectedDocument != null)
							{
								DocumentRow dr = _selectedDocument.GetRow(_data[i].Nomenclature);
								if (dr != null)
								{
									//Проверяем, нужна ли такая номенклатура текущему документу
									rest = dr.Total - dr.GetCollected();
									if (rest > 0)
									{
										doc = _selectedDocument;
									}
								}
							}
							//Если не нужна, то проверяем остальные и выводим первый подошедший
							if (doc == null)
							{
								foreach (var d in docs)
								{
									DocumentRow dr = d.GetRow(_data[i].Nomenclature);
									if (dr != null)
									{
										//Проверяем, нужна ли такая номенклатура
										rest = dr.Total - dr.GetCollected();
										if (rest > 0)
										{
											doc = d;
											break;
										}
									}
								}
							}
							if (doc != null)
							{
								_data[i].DocNum = doc.DocNum;
							}
							if (doc != null && rest > 0)
							{
								_data[i].DocGivenQty = rest;
							}
						}
					}
				}
				// The table style added in Load is matched through the array type name, so the
				// data source must stay a NomenclatureView array.
				dgArticles.DataSource = _data;
				// The handler is called directly so SelectedNomenclature follows the new data even
				// when the cell position does not change and no event is raised.
				for (int i = 0; i < arr.Length; ++i)
				{
					if (arr[i] == SelectedNomenclature)
					{
						dgArticles.CurrentCell = new DataGridCell(i, 0);
						dgArticles_CurrentCellChanged(dgArticles, EventArgs.Empty);
						return;
					}
				}
				if (arr.Length > 0)
				{
					dgArticles.CurrentCell = new DataGridCell(0, 0);
					dgArticles_CurrentCellChanged(dgArticles, EventArgs.Empty);
				}
				else
				{
					SelectedNomenclature = null;
				}
			}
			catch (ObjectDisposedException)
			{
				// be quiet
			}
			catch (Exception ex)
			{
				_log.Error("Ошибка поиска номенклатуры", ex);
				MessageBox.Show(String.Format(TranslationTools.Translate("Ошибка поиска номенклатуры: {0}"), ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}
		}

		private void SelectionForm_Load(object sender, EventArgs e)
		{
			Width = Screen.PrimaryScreen.Bounds.Width;

			DataGridTableStyle ts = new DataGridTableStyle();
			// DataGrid applies a table style to an array source only when MappingName equals the
			// array type's name.
			ts.MappingName = typeof(NomenclatureView[]).Name;

			DataGridTextBoxColumn col = new DataGridTextBoxColumn();
			col.MappingName = "Name";
			col.HeaderText = TranslationTools.Translate("Наименование");
			col.Width = 193;
			col.NullText = String.Empty;
			ts.GridColumnStyles.Add(col);

			col = new DataGridTextBoxColumn();
			col.MappingName = "Price";
			col.HeaderText = TranslationTools.Translate("Цена");
			col.Width = 32;
			col.NullText = String.Empty;
			ts.GridColumnStyles.Add(col);

			col = new DataGridTextBoxColumn();
			col.MappingName = "Barcode";
			col.HeaderText = TranslationTools.Translate("Штрихкод");
			col.Width = 90;
			col.NullText = String.Empty;
			ts.GridColumnStyles.Add(col);

			col = new DataGridTextBoxColumn();
			col.MappingName = "NomenclatureCode";
			col.HeaderText = TranslationTools.Translate("Код номенклатуры");
			col.Width = 75;
			col.NullText = String.Empty;
			ts.GridColumnStyles.Add(col);
            // These columns pair with the document lookup in RefreshArticlesTable, which runs
            // under the same setting.
            if (Settings.Instance.DisplayDocument)
            {
                col = new DataGridTextBoxColumn();
                col.MappingName = "DocNum";
                col.HeaderText = TranslationTools.Translate("Документ");
                col.Width = 75;
                col.NullText = String.Empty;
                ts.GridColumnStyles.Add(col);

                col = new DataGridTextBoxColumn();
                col.MappingName = "DocGivenQty";
                col.HeaderText = TranslationTools.Translate("Кол-во в док.");
                col.Width = 85;
                col.NullText = String.Empty;
                ts.GridColumnStyles.Add(col);
            }

			dgArticles.TableStyles.Add(ts);

			btnPrintLabel.Visible = Settings.Instance.PrinterIsSetUpForLabel;
			if (!Settings.Instance.PrinterIsSetUpForLabel)
			{
				// With the default layout, print Right 231 and cancel Right 152 give change 79. OK
				// widens to 112, and cancel moves to 118 with width 113, ending at 231.
				int change = btnPrintLabel.Right - cancelButton.Right;
				OKButton.Width += change / 2;
				cancelButton.Left += change / 2;
				cancelButton.Width += (change + 1) / 2; //чтобы выровнять правый край с верхней кнопкой
			}

			comboBoxFields.DataSource = new List<SearchFields> {
				SearchFields.Артикул,
				SearchFields.Все_поля,
				SearchFields.Наименование,
				SearchFields.Штрихкод,
			};
			// Set after DataSource so the saved value is matched against the list items.
			comboBoxFields.SelectedItem = Settings.Instance.SearchField;

			Program.MaximizeWindow(this);
		}

		private void SelectionForm_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview routes keys here first; Enter searches at once, even for one or two
			// characters that the timer path ignores.
			if (e.KeyCode == Keys.Enter && nameTextBox.Focused)
			{
				RefreshArticlesTable();
			}
		}

		#region Handlers
		private void OKButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void nameTextBox_TextChanged(object sender, EventArgs e)
		{
			// Each keystroke restarts a 300 ms countdown, so only the last change searches. With
			// one or two characters the timer stays off and the grid is left unchanged.
			tmrLoadArticles.Enabled = false;
			if (nameTextBox.Text.Length == 0 || nameTextBox.Text.Length >= 3)
			{
				tmrLoadArticles.Interval = 300;
				tmrLoadArticles.Enabled = true;
			}
		}

		private void dgArticles_DoubleClick(object sender, EventArgs e)
		{
			if (dgArticles.CurrentRowIndex >= 0)
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void dgArticles_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Modifiers == Keys.None && e.KeyCode == Keys.Enter)
			{
				// Only Enter or Escape with no modifier keys close the dialog, and only while a
				// grid row is current.
				if (dgArticles.CurrentRowIndex >= 0)
				{
					DialogResult = DialogResult.OK;
				}
			}
			else if (e.Modifiers == Keys.None && e.KeyCode == Keys.Escape)
			{
				if (dgArticles.CurrentRowIndex >= 0)
				{
					DialogResult = DialogResult.Cancel;
				}
			}
		}

		private void dgArticles_CurrentCellChanged(object sender, EventArgs e)
		{
			// A negative row means no current row, so the selection is cleared rather than
			// indexing _data.
			if (dgArticles.CurrentCell.RowNumber < 0)
			{
				SelectedNomenclature = null;
				return;
			}
			SelectedNomenclature = _data[dgArticles.CurrentRowIndex].Nomenclature;
		}

		private void tmrLoadArticles_Tick(object sender, EventArgs e)
		{
			// Disabled first so each tick produces exactly one refresh. The designer's initial 10
			// ms interval makes this the first load after the form opens.
			tmrLoadArticles.Enabled = false;
			RefreshArticlesTable();
		}
		#endregion

		private void btnPrintLabel_Click(object sender, EventArgs e)
		{
			if (!Settings.Instance.PrinterIsSetUpForLabel)
			{
				MessageBox.Show(
					TranslationTools.Translate("Для печати этикеток на мобильных принтерах необходимо сначала настроить связь с принтером."),
					TranslationTools.Translate("Печать этикеток"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk,
					MessageBoxDefaultButton.Button1);
				return;
			}
			if (SelectedNomenclature == null)
			{
				MessageBox.Show(
					TranslationTools.Translate("Для печати этикетки необходимо сначала выбрать товар в списке."),
					TranslationTools.Translate("Печать этикеток"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk,
					MessageBoxDefaultButton.Button1);
				return;
			}

			// Today's date is used unless the copies dialog supplies one; cancelling that dialog
			// prints nothing.
			DateTime date = DateTime.Today;

			//Если включена печать нескольких копий (в любом случае, даже если всего одна)
			if (Settings.Instance.PrintMultipleCopies)
			{
				using (PrintSettings ps = new PrintSettings())
				{
					if (ps.ShowDialog() != DialogResult.OK)
					{
						return;
					}

					date = ps.Date;
				}
			}

			//Печатаем
			try
			{
				PrintingTools.PrintLabel(SelectedNomenclature.Name, SelectedNomenclature.Barcode, SelectedNomenclature.NomenclatureCode, date);
			}
			catch (Exception ex)
			{
				_log.Error("Ошибка печати этикетки", ex);
				MessageBox.Show(
					String.Format(TranslationTools.Translate("Ошибка при печати этикетки: {0}"), ex.Message),
					TranslationTools.Translate("Печать этикеток"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1);
			}
		}

		private void SelectionForm_Closing(object sender, CancelEventArgs e)
		{
			// Saves the chosen search field for the next time the form opens. Stopping the timer
			// keeps a pending debounce from refreshing a closing form.
			Settings.Instance.SearchField = (SearchFields)comboBoxFields.SelectedItem;
			Settings.Instance.Save();

			tmrLoadArticles.Enabled = false;
		}

		private void OnBarcodeRead(object sender, BarcodeReadEventArgs e)
		{
			// Setting Text raises TextChanged, which may start the timer; stopping it avoids a
			// second search after the immediate refresh below.
			nameTextBox.Text = e.Barcode;
            tmrLoadArticles.Enabled = false;
			RefreshArticlesTable();
		}

		private void OnFormActivated(object sender, EventArgs e)
		{
			// The scanner trigger is enabled only while this form is active and disabled again on
			// Deactivate.
			BarcodeReader.CurrentReader.EnableTrigger(true);
		}

		private void OnFormDeactivate(object sender, EventArgs e)
		{
			BarcodeReader.CurrentReader.EnableTrigger(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The timer starts enabled here, which drives the initial load.
		/// </summary>
		private void InitializeComponent()
		{
			nameTextBox = new TextBox();
			label1 = new Label();
			dgArticles = new DataGrid();
			tmrLoadArticles = new Timer();
			pnlButtons = new Panel();
			btnPrintLabel = new Button();
			cancelButton = new Button();
			OKButton = new Button();
			labelFields = new Label();
			comboBoxFields = new ComboBox();
			pnlButtons.SuspendLayout();
			SuspendLayout();

			nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			nameTextBox.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			nameTextBox.Location = new Point(7, 56);
			nameTextBox.Name = "nameTextBox";
			nameTextBox.Size = new Size(225, 19);
			nameTextBox.TabIndex = 0;
			nameTextBox.TextChanged += nameTextBox_TextChanged;

			label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			label1.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			label1.Location = new Point(7, 40);
			label1.Name = "label1";
			label1.Size = new Size(225, 14);
			label1.Text = "Значение:";
			label1.TextAlign = ContentAlignment.TopCenter;

			dgArticles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dgArticles.BackgroundColor = Color.FromArgb(128, 128, 128);
			dgArticles.Location = new Point(3, 82);
			dgArticles.Name = "dgArticles";
			dgArticles.RowHeadersVisible = false;
			dgArticles.Size = new Size(232, 130);
			dgArticles.TabIndex = 1;
			dgArticles.DoubleClick += dgArticles_DoubleClick;
			dgArticles.CurrentCellChanged += dgArticles_CurrentCellChanged;
			dgArticles.KeyDown += dgArticles_KeyDown;

			tmrLoadArticles.Enabled = true;
			tmrLoadArticles.Interval = 10;
			tmrLoadArticles.Tick += tmrLoadArticles_Tick;

			pnlButtons.Anchor = AnchorStyles.Bottom;
			pnlButtons.Controls.Add(btnPrintLabel);
			pnlButtons.Controls.Add(cancelButton);
			pnlButtons.Controls.Add(OKButton);
			pnlButtons.Location = new Point(3, 233);
			pnlButtons.Name = "pnlButtons";
			pnlButtons.Size = new Size(231, 29);

			btnPrintLabel.Location = new Point(158, 0);
			btnPrintLabel.Name = "btnPrintLabel";
			btnPrintLabel.Size = new Size(73, 29);
			btnPrintLabel.TabIndex = 7;
			btnPrintLabel.Text = "Печать";
			btnPrintLabel.Click += btnPrintLabel_Click;

			cancelButton.Location = new Point(79, 0);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(73, 29);
			cancelButton.TabIndex = 6;
			cancelButton.Text = "Отмена";
			cancelButton.Click += cancelButton_Click;

			OKButton.Location = new Point(0, 0);
			OKButton.Name = "OKButton";
			OKButton.Size = new Size(73, 29);
			OKButton.TabIndex = 5;
			OKButton.Text = "OK";
			OKButton.Click += OKButton_Click;

			labelFields.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			labelFields.Location = new Point(7, -1);
			labelFields.Name = "labelFields";
			labelFields.Size = new Size(225, 14);
			labelFields.Text = "Поле поиска";
			labelFields.TextAlign = ContentAlignment.TopCenter;

			comboBoxFields.Location = new Point(7, 15);
			comboBoxFields.Name = "comboBoxFields";
			comboBoxFields.Size = new Size(225, 23);
			comboBoxFields.TabIndex = 5;

			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScroll = true;
			ClientSize = new Size(238, 266);
			Controls.Add(comboBoxFields);
			Controls.Add(labelFields);
			Controls.Add(dgArticles);
			Controls.Add(label1);
			Controls.Add(nameTextBox);
			Controls.Add(pnlButtons);
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SelectionForm";
			Text = "Подбор штрихкода";
			Deactivate += OnFormDeactivate;
			Load += SelectionForm_Load;
			Activated += OnFormActivated;
			Closing += SelectionForm_Closing;
			KeyDown += SelectionForm_KeyDown;
			pnlButtons.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
