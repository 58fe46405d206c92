/*
 * Shows the stored copy count and today's date. On OK it writes the count back to
 * Settings.Instance.PrintCopies and exposes the date without its time. Cancel changes nothing in
 * Settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Asked before printing labels when several copies are on: the number of copies, kept in
    /// Settings.PrintCopies, and the date printed on the label.
    /// </summary>
    internal class PrintSettings : Form
    {
        private Label lblCopies;
        private NumericUpDown udCopies;
        private Label lblDate;
        private DateTimePicker dtpDate;
        private Button btnOK;
        private Button btnCancel;

        public DateTime Date { get; private set; }

        public PrintSettings()
        {
            InitializeComponent();
            // InitializeComponent must run first because it sets the 1 to 999 range. A stored
            // count outside that range is clamped, so 0 becomes 1 and 1500 becomes 999, because
            // NumericUpDown rejects an out-of-range Value.
            udCopies.Value = Math.Max(udCopies.Minimum, Math.Min(udCopies.Maximum, Settings.Instance.PrintCopies));
            dtpDate.Value = DateTime.Today;
            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }

        private void PrintSettings_Load(object sender, EventArgs e)
        {
            Program.MaximizeWindow(this);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Settings.Instance.PrintCopies = (int)udCopies.Value;
            // .Date drops the time of day, so the caller gets midnight of the chosen day.
            Date = dtpDate.Value.Date;
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.lblCopies = new Label();
            this.udCopies = new NumericUpDown();
            this.lblDate = new Label();
            this.dtpDate = new DateTimePicker();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblCopies
            // 
            this.lblCopies.Location = new Point(4, 10);
            this.lblCopies.Size = new Size(130, 20);
            this.lblCopies.Text = "Число копий:";
            // 
            // udCopies
            // 
            this.udCopies.Location = new Point(140, 8);
            this.udCopies.Minimum = 1;
            this.udCopies.Maximum = 999;
            this.udCopies.Size = new Size(94, 22);
            // 
            // lblDate
            // 
            this.lblDate.Location = new Point(4, 42);
            this.lblDate.Size = new Size(130, 20);
            this.lblDate.Text = "Дата:";
            // 
            // dtpDate
            // 
            this.dtpDate.Format = DateTimePickerFormat.Short;
            this.dtpDate.Location = new Point(140, 40);
            this.dtpDate.Size = new Size(94, 22);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOK.Location = new Point(4, 256);
            this.btnOK.Size = new Size(110, 30);
            this.btnOK.Text = "Печать";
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
            // PrintSettings
            // 
            this.ClientSize = new Size(238, 291);
            this.Controls.Add(this.lblCopies);
            this.Controls.Add(this.udCopies);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.dtpDate);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Печать этикеток";
            this.Load += new EventHandler(this.PrintSettings_Load);
            this.ResumeLayout(false);
        }
    }
}
