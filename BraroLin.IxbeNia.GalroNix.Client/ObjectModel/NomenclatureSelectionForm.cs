/*
 * Lists the goods given to the constructor with the first one preselected, and returns the chosen
 * one. OK, a double tap on the list and Enter all run btnOK_Click, which closes the dialog only
 * when an item is selected. Escape and Cancel close it with Cancel. PartNumberForm opens it when
 * one barcode matches several goods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Choice among several goods found for one barcode. SelectedNomenclature is set when the
    /// dialog closes with OK.
    /// </summary>
    internal class NomenclatureSelectionForm : Form
    {
        private ListBox lbNomenclatures;
        private Button btnOK;
        private Button btnCancel;

        public Nomenclature SelectedNomenclature { get; private set; }

        public NomenclatureSelectionForm(Nomenclature[] nomenclatures)
        {
            InitializeComponent();
            // Items hold the Nomenclature objects themselves, so btnOK_Click can cast the
            // selection back.
            lbNomenclatures.Items.AddRange(nomenclatures);
            // Preselecting index 0 lets Enter accept at once, while an empty array leaves nothing
            // to accept.
            if (nomenclatures.Length > 0)
                lbNomenclatures.SelectedIndex = 0;

            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }

        private void NomenclatureSelectionForm_Load(object sender, EventArgs e)
        {
            Program.MaximizeWindow(this);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With no selection the as-cast yields null, and the dialog stays open.
            SelectedNomenclature = lbNomenclatures.SelectedItem as Nomenclature;
            if (SelectedNomenclature != null)
                DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void NomenclatureSelectionForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so the form sees these keys before the
            // focused list does.
            if (e.KeyCode == Keys.Enter)
                btnOK_Click(btnOK, EventArgs.Empty);
            else if (e.KeyCode == Keys.Escape)
                btnCancel_Click(btnCancel, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.lbNomenclatures = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lbNomenclatures
            // 
            this.lbNomenclatures.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lbNomenclatures.Location = new Point(4, 4);
            this.lbNomenclatures.Size = new Size(230, 246);
            this.lbNomenclatures.DoubleClick += new EventHandler(this.btnOK_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOK.Location = new Point(4, 256);
            this.btnOK.Size = new Size(110, 30);
            this.btnOK.Text = "Выбрать";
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
            // NomenclatureSelectionForm
            // 
            this.ClientSize = new Size(238, 291);
            this.Controls.Add(this.lbNomenclatures);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Выбор товара";
            this.Load += new EventHandler(this.NomenclatureSelectionForm_Load);
            this.KeyDown += new KeyEventHandler(this.NomenclatureSelectionForm_KeyDown);
            this.ResumeLayout(false);
        }
    }
}
