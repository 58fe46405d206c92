using System.Windows.Forms;
namespace BraroLin.Sertify1CWin.MobileClient
{
	partial class frmMain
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
			this.btnCollectData = new System.Windows.Forms.Button();
			this.btnDataExchange = new System.Windows.Forms.Button();
			this.btnSettings = new System.Windows.Forms.Button();
			this.tmrInitReader = new System.Windows.Forms.Timer();
			this.lblVer = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnCollectData
			// 
			this.btnCollectData.Location = new System.Drawing.Point(8, 12);
			this.btnCollectData.Name = "btnCollectData";
			this.btnCollectData.Size = new System.Drawing.Size(224, 72);
			this.btnCollectData.TabIndex = 0;
			this.btnCollectData.Text = "Сбор данных";
			this.btnCollectData.Click += new System.EventHandler(this.btnCollectData_Click);
			// 
			// btnDataExchange
			// 
			this.btnDataExchange.Location = new System.Drawing.Point(8, 90);
			this.btnDataExchange.Name = "btnDataExchange";
			this.btnDataExchange.Size = new System.Drawing.Size(224, 72);
			this.btnDataExchange.TabIndex = 1;
			this.btnDataExchange.Text = "Передача данных из/в 1C";
			this.btnDataExchange.Click += new System.EventHandler(this.btnDataExchange_Click);
			// 
			// btnSettings
			// 
			this.btnSettings.Location = new System.Drawing.Point(8, 168);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(224, 72);
			this.btnSettings.TabIndex = 2;
			this.btnSettings.Text = "Настройки";
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// tmrInitReader
			// 
			this.tmrInitReader.Interval = 1;
			this.tmrInitReader.Tick += new System.EventHandler(this.tmrInitReader_Tick);
			// 
			// lblVer
			// 
			this.lblVer.Location = new System.Drawing.Point(66, 245);
			this.lblVer.Name = "lblVer";
			this.lblVer.Size = new System.Drawing.Size(164, 20);
			this.lblVer.Text = "Версия 0.0.0 rev 000";
			this.lblVer.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(238, 268);
			this.Controls.Add(this.lblVer);
			this.Controls.Add(this.btnSettings);
			this.Controls.Add(this.btnDataExchange);
			this.Controls.Add(this.btnCollectData);

			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.Text = "Sertify1CWin: Главное меню";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Closed += new System.EventHandler(this.frmMain_Closed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button btnCollectData;
		private System.Windows.Forms.Button btnDataExchange;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.Timer tmrInitReader;
		private System.Windows.Forms.Label lblVer;
	}
}
