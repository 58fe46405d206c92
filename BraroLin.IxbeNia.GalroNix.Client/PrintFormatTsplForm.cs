/*
 * Lets the user choose the path of a print-format file for a given format kind. The constructor
 * stores the incoming path and kind. Load sets the title from the kind and puts the path into an
 * editable text box, which the browse button can fill from an open-file dialog. OK copies the box
 * back into FormatFileName. On Cancel, FormatFileName keeps the value passed to the constructor,
 * so the caller can read it after ShowDialog whatever the result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client
{
	/// <summary>
	/// Форма выбора файла формата печати этикеток на принтерах, поддерживающих язык TSPL.
	/// </summary>
	internal class PrintFormatTsplForm : Form
	{
		#region Private fields
		/// <summary>
		/// Формат печати.
		/// </summary>
		private Format _format;

		private System.ComponentModel.IContainer components;
		private Label label9;
		private Button btnOK;
		private Button btnCancel;
		private ComboBox cmbFormat;
		private TextBox txtFormatFileName;
		private Button btnBrowse;
		private OpenFileDialog ofdFormat;
		#endregion

		#region Enums
		/// <summary>
		/// Форматы печати.
		/// </summary>
		public enum Format
		{
			/// <summary>
			/// Формат обычной этикетки.
			/// </summary>
			Label,

			/// <summary>
			/// Формат ценника.
			/// </summary>
			PriceTag
		}
		#endregion

		#region Properties
		/// <summary>
		/// Возвращает путь к файлу формата.
		/// </summary>
		public string FormatFileName { get; private set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Конструктор формы.
		/// </summary>
		/// <param name="format">Формат печати.</param>
		/// <param name="formatFileName">Имя файла формата.</param>
		public PrintFormatTsplForm(Format format, string formatFileName)
		{
			// The incoming path first appears in the text box in Load. A null path leaves the box
			// empty.
			FormatFileName = formatFileName;
			_format = format;

			InitializeComponent();

			// Подключаем переводчик.
			TranslationTools.TranslateForm(this);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// PriceTag and Label each get their own title. Any other value cast to Format keeps the
		/// designer's "..." title.
		/// </summary>
		private void PrintFormatTsplForm_Load(object sender, EventArgs e)
		{
			// Разворачиваем окно на весь экран.
			Program.MaximizeWindow(this);

			// Устанавливаем заголовок формы в соответствии с форматом печати.
			if (_format == Format.PriceTag)
			{
				Text = "Формат ценника";
			}
			else if (_format == Format.Label)
			{
				Text = "Формат этикетки";
			}

			txtFormatFileName.Text = FormatFileName;
		}

		/// <summary>
		/// FormatFileName changes only here. It takes the box text as typed or browsed, and nothing
		/// checks that the file exists. An empty box gives an empty string.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			// Завершаем работу с формой, обеспечивая ей результат 
			// диалога "OK".
			FormatFileName = this.txtFormatFileName.Text;
			DialogResult = DialogResult.OK;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Завершаем работу с формой, обеспечивая ей результат 
			// диалога "Cancel".
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// The filter offers .txt, .tspl or any file. Only a confirmed choice overwrites the box,
		/// so cancelling the dialog keeps the earlier text.
		/// </summary>
		private void btnBrowse_Click(object sender, EventArgs e)
		{
			// Выводим диалог выбора файла.
			if(ofdFormat.ShowDialog() == DialogResult.OK)
			{
				txtFormatFileName.Text = ofdFormat.FileName;
			}
		}
		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label9 = new Label();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.cmbFormat = new ComboBox();
			this.txtFormatFileName = new TextBox();
			this.btnBrowse = new Button();
			this.ofdFormat = new OpenFileDialog();
			this.SuspendLayout();
			// 
			// label9
			// 
			this.label9.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.label9.Location = new Point(4, 4);
			this.label9.Name = "label9";
			this.label9.Size = new Size(172, 17);
			this.label9.Text = "Файл формата:";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom;
			this.btnOK.Location = new Point(5, 260);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(112, 26);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom;
			this.btnCancel.Location = new Point(122, 260);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(112, 26);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// cmbFormat
			// 
			this.cmbFormat.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.cmbFormat.DropDownStyle = ComboBoxStyle.DropDown;
			this.cmbFormat.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.cmbFormat.Location = new Point(4, 24);
			this.cmbFormat.Name = "cmbFormat";
			this.cmbFormat.Size = new Size(230, 21);
			this.cmbFormat.TabIndex = 0;
			// 
			// txtFormatFileName
			// 
			this.txtFormatFileName.Location = new Point(4, 24);
			this.txtFormatFileName.Multiline = true;
			this.txtFormatFileName.Name = "txtFormatFileName";
			this.txtFormatFileName.ScrollBars = ScrollBars.Vertical;
			this.txtFormatFileName.Size = new Size(230, 49);
			this.txtFormatFileName.TabIndex = 10;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new Point(54, 79);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new Size(131, 28);
			this.btnBrowse.TabIndex = 12;
			this.btnBrowse.Text = "Выбрать файл…";
			this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
			// 
			// ofdFormat
			// 
			this.ofdFormat.Filter = "Текстовые файлы (*.txt)|*.txt|Файлы TSPL (*.tspl)|*.tspl|Все файлы|*.*";
			// 
			// PrintFormatTsplForm
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new Size(238, 291);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtFormatFileName);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.cmbFormat);
			this.Font = new Font("Tahoma", 9F, FontStyle.Regular);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrintFormatTsplForm";
			this.Text = "...";
			this.Load += new EventHandler(this.PrintFormatTsplForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
