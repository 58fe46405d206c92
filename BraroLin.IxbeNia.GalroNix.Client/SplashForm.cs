using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Start-up screen. It runs its own message loop on the thread that creates it, so it keeps
    /// repainting while the main form's Load does the start-up work. SetText and KillMe may be
    /// called from any thread.
    /// </summary>
    internal class SplashForm : Form
    {
        private Label lblTitle;
        private Label lblText;
        private ProgressBar pbProgress;
        private System.Windows.Forms.Timer tmrUpdate;

        public SplashForm(int updateInterval_ms)
        {
            // A start-up failure on the main thread must not leave the process waiting for this
            // thread.
            Thread.CurrentThread.IsBackground = true;

            InitializeComponent();
            tmrUpdate.Interval = updateInterval_ms;
            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);

            // The handle is created here, so Invoke works as soon as the form exists.
            CreateHandle();
        }

        public void SetText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(SetText), text);
                return;
            }
            lblText.Text = text;
        }

        public void KillMe(object sender, EventArgs e)
        {
            tmrUpdate.Enabled = false;
            Close();
        }

        private void tmrUpdate_Tick(object sender, EventArgs e)
        {
            pbProgress.Value = (pbProgress.Value + 10) % (pbProgress.Maximum + 10);
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.lblText = new Label();
            this.pbProgress = new ProgressBar();
            this.tmrUpdate = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new Font("Tahoma", 14F, FontStyle.Bold);
            this.lblTitle.Location = new Point(4, 60);
            this.lblTitle.Size = new Size(230, 30);
            this.lblTitle.Text = "IXBENIA Standart";
            this.lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblText
            // 
            this.lblText.Location = new Point(4, 130);
            this.lblText.Size = new Size(230, 40);
            this.lblText.Text = "Загрузка...";
            this.lblText.TextAlign = ContentAlignment.TopCenter;
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new Point(20, 180);
            this.pbProgress.Size = new Size(198, 12);
            // 
            // tmrUpdate
            // 
            this.tmrUpdate.Enabled = true;
            this.tmrUpdate.Tick += new EventHandler(this.tmrUpdate_Tick);
            // 
            // SplashForm
            // 
            this.ClientSize = new Size(238, 291);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.pbProgress);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "IXBENIA Standart";
            this.ResumeLayout(false);
        }
    }
}
