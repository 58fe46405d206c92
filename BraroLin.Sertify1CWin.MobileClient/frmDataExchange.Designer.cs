using System.Windows.Forms;

namespace BraroLin.Sertify1CWin.MobileClient
{
	partial class frmDataExchange
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lblText = new System.Windows.Forms.Label();
			this.tmrCheckForCompleted = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// lblText
			// 
			this.lblText.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
			this.lblText.Location = new System.Drawing.Point(13, 13);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(212, 170);
			this.lblText.Text = "Готов для обмена данными с 1C.\r\n\r\nДождитесь завершения операции или нажмите Esca" +
				"pe, чтобы прервать ожидание.";
			this.lblText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// tmrCheckForCompleted
			// 
			this.tmrCheckForCompleted.Enabled = true;
			this.tmrCheckForCompleted.Interval = 1000;
			this.tmrCheckForCompleted.Tick += new System.EventHandler(this.tmrCheckForCompleted_Tick);
			// 
			// frmDataExchange
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(238, 268);
			this.Controls.Add(this.lblText);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDataExchange";
			this.Text = "Обмен данными с 1C";
			this.Load += new System.EventHandler(this.frmDataExchange_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmDataExchange_Closing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDataExchange_KeyDown);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label lblText;
		private System.Windows.Forms.Timer tmrCheckForCompleted;
	}
}
