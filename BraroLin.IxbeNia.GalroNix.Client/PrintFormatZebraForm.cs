/*
 * Lets the user pick the Zebra printer format for labels or price tags and the order of its
 * substitutes. The constructor takes the current values and connection details, Load copies them
 * into the text boxes, and OK writes the edited text back into FormatFileName and Substitutes
 * before closing with DialogResult.OK. Cancel closes without touching the properties, so the
 * caller keeps what it passed in. The Load button sends a chosen CPCL file to the printer line by
 * line and, only if that succeeds, puts the file's name into the format box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BraroLin.Common.Translation;
using BraroLin.IxbeNia.GalroNix.Client.Printing;
using BraroLin.Terminal.Hardware.Bluetooth;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Format of labels or price tags on a Zebra (CPCL) printer: the name of the format stored in
    /// the printer and the substitutes, one a line, that fill its variable fields in order. A format
    /// file from the terminal can be loaded into the printer, over the connection given.
    /// </summary>
    internal class PrintFormatZebraForm : Form
    {
        public enum Format
        {
            Label,
            PriceTag
        }

        private readonly Format _format;
        private readonly string _bluetoothAddress;
        private readonly int _comPortNumber;
        private Label lblFormat;
        private TextBox txtFormatFileName;
        private Button btnLoad;
        private Label lblSubstitutes;
        private TextBox txtSubstitutes;
        private Button btnOK;
        private Button btnCancel;
        private OpenFileDialog ofdFormat;

        public string FormatFileName { get; private set; }
        public string[] Substitutes { get; private set; }

        public PrintFormatZebraForm(Format format, string formatFileName, string[] substitutes, string bluetoothAddress, int comPortNumber)
        {
            _format = format;
            FormatFileName = formatFileName;
            Substitutes = substitutes;
            _bluetoothAddress = bluetoothAddress;
            _comPortNumber = comPortNumber;

            InitializeComponent();
            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }

        private void PrintFormatZebraForm_Load(object sender, EventArgs e)
        {
            Program.MaximizeWindow(this);
            // PriceTag gets the price-tag title and Label the label one, translated at run time.
            Text = TranslationTools.Translate(_format == Format.PriceTag ? "Формат ценника" : "Формат этикетки");
            txtFormatFileName.Text = FormatFileName;
            // A null substitutes array shows as an empty box rather than failing.
            txtSubstitutes.Lines = Substitutes ?? new string[0];
        }

        /// <summary>
        /// Sends a CPCL format file ("! DF name" inside) to the printer; its file name becomes the
        /// format's name.
        /// </summary>
        private void btnLoad_Click(object sender, EventArgs e)
        {
            if (ofdFormat.ShowDialog() != DialogResult.OK) return;
            try
            {
                // A null or empty Bluetooth address means the COM port is used instead.
                using (CPCL printer = string.IsNullOrEmpty(_bluetoothAddress)
                    ? new CPCL(_comPortNumber) : new CPCL(new BluetoothComPort(_bluetoothAddress)))
                {
                    printer.Connect();
                    // The file is read as code page 1251, and each line goes out with CRLF added
                    // by SendLine.
                    foreach (string line in File.ReadAllLines(ofdFormat.FileName, Charsets.TableEncoding.GetTableEncoding(1251)))
                        printer.SendLine(line);
                }
                // Reached only after every line was sent. On an error the format name stays as it
                // was and the message is shown.
                txtFormatFileName.Text = Path.GetFileName(ofdFormat.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            FormatFileName = txtFormatFileName.Text.Trim();
            // Empty or whitespace-only lines are dropped, so "NAME", "", "PRICE" keeps two
            // substitutes. Kept lines are not trimmed here.
            Substitutes = Array.FindAll(txtSubstitutes.Lines, line => line.Trim().Length > 0);
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.lblFormat = new Label();
            this.txtFormatFileName = new TextBox();
            this.btnLoad = new Button();
            this.lblSubstitutes = new Label();
            this.txtSubstitutes = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.ofdFormat = new OpenFileDialog();
            this.SuspendLayout();
            // 
            // lblFormat
            // 
            this.lblFormat.Location = new Point(4, 4);
            this.lblFormat.Size = new Size(230, 18);
            this.lblFormat.Text = "Формат в принтере:";
            // 
            // txtFormatFileName
            // 
            this.txtFormatFileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtFormatFileName.Location = new Point(4, 24);
            this.txtFormatFileName.Size = new Size(150, 22);
            // 
            // btnLoad
            // 
            this.btnLoad.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnLoad.Location = new Point(160, 23);
            this.btnLoad.Size = new Size(74, 24);
            this.btnLoad.Text = "Загрузить";
            this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
            // 
            // lblSubstitutes
            // 
            this.lblSubstitutes.Location = new Point(4, 52);
            this.lblSubstitutes.Size = new Size(230, 18);
            this.lblSubstitutes.Text = "Поля формата:";
            // 
            // txtSubstitutes
            // 
            this.txtSubstitutes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSubstitutes.Location = new Point(4, 72);
            this.txtSubstitutes.Multiline = true;
            this.txtSubstitutes.ScrollBars = ScrollBars.Vertical;
            this.txtSubstitutes.Size = new Size(230, 178);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOK.Location = new Point(4, 256);
            this.btnOK.Size = new Size(110, 30);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new Point(124, 256);
            this.btnCancel.Size = new Size(110, 30);
            this.btnCancel.Text = "Отмена";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // ofdFormat
            // 
            this.ofdFormat.Filter = "CPCL (*.fmt;*.txt)|*.fmt;*.txt|*.*|*.*";
            // 
            // PrintFormatZebraForm
            // 
            this.ClientSize = new Size(238, 291);
            this.Controls.Add(this.lblFormat);
            this.Controls.Add(this.txtFormatFileName);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.lblSubstitutes);
            this.Controls.Add(this.txtSubstitutes);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Формат этикетки";
            this.Load += new EventHandler(this.PrintFormatZebraForm_Load);
            this.ResumeLayout(false);
        }
    }
}
