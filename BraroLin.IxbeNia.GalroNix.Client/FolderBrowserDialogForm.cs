/*
 * Lets the user walk the folder tree and pick a folder, starting at the root of Program.AppPath.
 * ShowFolder is the only method that changes the current folder. It sets SelectedPath, the path
 * label and the list together. A double tap and Enter both go through lbFolders_DoubleClick, which
 * builds the target path and passes it to ShowFolder. OK and Cancel only set DialogResult.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Folder choice (the terminal has no folder dialog): the list shows the subfolders of the
    /// current folder and "..", a double tap or Enter goes in. SelectedPath is the current folder
    /// when the dialog closes with OK.
    /// </summary>
    internal class FolderBrowserDialogForm : Form
    {
        private Label lblPath;
        private ListBox lbFolders;
        private Button btnOK;
        private Button btnCancel;

        public string SelectedPath { get; private set; }

        public FolderBrowserDialogForm()
        {
            InitializeComponent();
            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
            // Path.GetPathRoot keeps only the root part of the program's path, so browsing begins
            // at the top of that drive.
            ShowFolder(Path.GetPathRoot(Program.AppPath));
        }

        private void FolderBrowserDialogForm_Load(object sender, EventArgs e)
        {
            Program.MaximizeWindow(this);
        }

        private void ShowFolder(string path)
        {
            // SelectedPath is set before the listing because lbFolders_DoubleClick builds every
            // next path from it.
            SelectedPath = path;
            lblPath.Text = path;
            lbFolders.Items.Clear();
            // ".." is offered only when a parent exists, so the root shows no way up.
            if (Directory.GetParent(path) != null)
                lbFolders.Items.Add("..");
            foreach (string folder in Directory.GetDirectories(path))
                lbFolders.Items.Add(Path.GetFileName(folder));
        }

        private void lbFolders_DoubleClick(object sender, EventArgs e)
        {
            if (lbFolders.SelectedItem == null) return;
            string name = (string)lbFolders.SelectedItem;
            // For example, the name "Data" under "\Storage Card" gives "\Storage Card\Data".
            string path = name == ".." ? Directory.GetParent(SelectedPath).FullName : Path.Combine(SelectedPath, name);
            try
            {
                ShowFolder(path);
            }
            catch (Exception ex)
            {
                // An unreadable folder shows the exception's message, and the dialog stays open.
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
        }

        private void lbFolders_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                lbFolders_DoubleClick(lbFolders, EventArgs.Empty);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The caller gets SelectedPath, which is the folder listed, not the highlighted item.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.lblPath = new Label();
            this.lbFolders = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblPath
            // 
            this.lblPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblPath.Location = new Point(4, 4);
            this.lblPath.Size = new Size(230, 32);
            // 
            // lbFolders
            // 
            this.lbFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lbFolders.Location = new Point(4, 40);
            this.lbFolders.Size = new Size(230, 210);
            this.lbFolders.DoubleClick += new EventHandler(this.lbFolders_DoubleClick);
            this.lbFolders.KeyDown += new KeyEventHandler(this.lbFolders_KeyDown);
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
            // FolderBrowserDialogForm
            // 
            this.ClientSize = new Size(238, 291);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.lbFolders);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "Выбор папки";
            this.Load += new EventHandler(this.FolderBrowserDialogForm_Load);
            this.ResumeLayout(false);
        }
    }
}
