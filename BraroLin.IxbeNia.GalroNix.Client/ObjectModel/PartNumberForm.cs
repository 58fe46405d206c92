/*
 * Finds the goods for a barcode that is scanned or typed, and exposes them as PartNomenclature
 * after OK. A scan fills the text box and runs FindArticle at once. OK or Enter reuses the last
 * result while the text still equals that goods' barcode, and otherwise runs FindArticle on the
 * text. FindArticle clears the result first, asks AppModel, and opens NomenclatureSelectionForm
 * when several goods match. The trigger is enabled on Load, and Closing disables it and detaches
 * the scan handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BraroLin.Barcode;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Asks for the article whose serial numbers are collected next (part-number mode): its
    /// barcode is scanned or typed. PartNomenclature is the goods found, or null.
    /// </summary>
    internal class PartNumberForm : Form
    {
        private AppModel _model;
        private BarcodeConsumer _barcodeConsumer;
        private Label lblBarcode;
        private TextBox txtBarcode;
        private Label lblName;
        private Button btnOK;
        private Button btnCancel;

        public Nomenclature PartNomenclature { get; private set; }

        public PartNumberForm(AppModel model)
        {
            _model = model;
            InitializeComponent();

            // PartNumberForm_Closing removes this handler and clears Owner, so the consumer keeps
            // no reference to the closed form.
            _barcodeConsumer = new BarcodeConsumer();
            _barcodeConsumer.Owner = this;
            _barcodeConsumer.BarcodeRead += BarcodeConsumer_BarcodeRead;

            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }

        private void PartNumberForm_Load(object sender, EventArgs e)
        {
            Program.MaximizeWindow(this);
            // The trigger is on only while this form is shown.
            BarcodeReader.CurrentReader.EnableTrigger(true);
        }

        private void BarcodeConsumer_BarcodeRead(object sender, BarcodeReadEventArgs e)
        {
            // A scan replaces whatever was typed, and the lookup runs without pressing OK.
            txtBarcode.Text = e.Barcode;
            FindArticle();
        }

        /// <summary>
        /// Looks the barcode up among the goods. Several goods with one barcode are offered for a
        /// choice; none gives an error message.
        /// </summary>
        private bool FindArticle()
        {
            // Clearing first means a failed or cancelled lookup leaves PartNomenclature null, so
            // btnOK_Click cannot accept an earlier match.
            PartNomenclature = null;
            lblName.Text = string.Empty;
            // Trim drops spaces around the code, so " 4601234 " is searched as "4601234".
            Nomenclature[] noms = _model.GetNomenclatureByBarcode(txtBarcode.Text.Trim());
            if (noms.Length == 0)
            {
                Tools.ShowErrorMessageWithSound(TranslationTools.Translate("Артикул не найден."));
                return false;
            }
            // A single match is taken directly, and two or more go to the choice dialog.
            if (noms.Length == 1)
                PartNomenclature = noms[0];
            else
                using (NomenclatureSelectionForm form = new NomenclatureSelectionForm(noms))
                {
                    form.Owner = this;
                    // Cancelling the choice returns false with PartNomenclature still null and
                    // gives no success beep.
                    if (form.ShowDialog() != DialogResult.OK) return false;
                    PartNomenclature = form.SelectedNomenclature;
                }
            lblName.Text = PartNomenclature.Name;
            Tools.SuccessBeep();
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // && binds tighter than ||, so a match already found for the same text is accepted
            // without a new lookup. Otherwise FindArticle runs on the current text.
            if (PartNomenclature != null && PartNomenclature.Barcode == txtBarcode.Text.Trim() || FindArticle())
                DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void PartNumberForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                btnOK_Click(btnOK, EventArgs.Empty);
            else if (e.KeyCode == Keys.Escape)
                btnCancel_Click(btnCancel, EventArgs.Empty);
        }

        private void PartNumberForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This runs however the dialog closes, including OK, Cancel and Escape.
            BarcodeReader.CurrentReader.EnableTrigger(false);
            _barcodeConsumer.BarcodeRead -= BarcodeConsumer_BarcodeRead;
            _barcodeConsumer.Owner = null;
        }

        private void InitializeComponent()
        {
            this.lblBarcode = new Label();
            this.txtBarcode = new TextBox();
            this.lblName = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblBarcode
            // 
            this.lblBarcode.Location = new Point(4, 8);
            this.lblBarcode.Size = new Size(230, 20);
            this.lblBarcode.Text = "Отсканируйте ШК артикула:";
            // 
            // txtBarcode
            // 
            this.txtBarcode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtBarcode.Location = new Point(4, 30);
            this.txtBarcode.Size = new Size(230, 22);
            // 
            // lblName
            // 
            this.lblName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblName.Location = new Point(4, 60);
            this.lblName.Size = new Size(230, 60);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOK.Location = new Point(4, 256);
            this.btnOK.Size = new Size(110, 30);
            this.btnOK.Text = "Далее";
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
            // PartNumberForm
            // 
            this.ClientSize = new Size(238, 291);
            this.Controls.Add(this.lblBarcode);
            this.Controls.Add(this.txtBarcode);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Артикул";
            this.Load += new EventHandler(this.PartNumberForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PartNumberForm_Closing);
            this.KeyDown += new KeyEventHandler(this.PartNumberForm_KeyDown);
            this.ResumeLayout(false);
        }
    }
}
