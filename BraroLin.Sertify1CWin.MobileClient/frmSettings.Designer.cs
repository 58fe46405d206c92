using System.Windows.Forms;

namespace BraroLin.Sertify1CWin.MobileClient
{
	partial class frmSettings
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
			this.chkEnableQtyControl = new System.Windows.Forms.CheckBox();
			this.chkClearCollectedTasks = new System.Windows.Forms.CheckBox();
			this.chkDownloadOriginalDB = new System.Windows.Forms.CheckBox();
			this.chkAllowUnknownBarcodes = new System.Windows.Forms.CheckBox();
			this.chkAutoSaveQty = new System.Windows.Forms.CheckBox();
			this.lblLanguage = new System.Windows.Forms.Label();
			this.txtLanguage = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// chkEnableQtyControl
			// 
			this.chkEnableQtyControl.Location = new System.Drawing.Point(8, 8);
			this.chkEnableQtyControl.Name = "chkEnableQtyControl";
			this.chkEnableQtyControl.Size = new System.Drawing.Size(224, 32);
			this.chkEnableQtyControl.TabIndex = 0;
			this.chkEnableQtyControl.Text = "Контроль количества";
			// 
			// chkClearCollectedTasks
			// 
			this.chkClearCollectedTasks.Location = new System.Drawing.Point(8, 42);
			this.chkClearCollectedTasks.Name = "chkClearCollectedTasks";
			this.chkClearCollectedTasks.Size = new System.Drawing.Size(224, 32);
			this.chkClearCollectedTasks.TabIndex = 1;
			this.chkClearCollectedTasks.Text = "Очищать собранные данные без вопроса";
			// 
			// chkDownloadOriginalDB
			// 
			this.chkDownloadOriginalDB.Location = new System.Drawing.Point(8, 76);
			this.chkDownloadOriginalDB.Name = "chkDownloadOriginalDB";
			this.chkDownloadOriginalDB.Size = new System.Drawing.Size(224, 32);
			this.chkDownloadOriginalDB.TabIndex = 2;
			this.chkDownloadOriginalDB.Text = "Выгружать файл оригинала";
			// 
			// chkAllowUnknownBarcodes
			// 
			this.chkAllowUnknownBarcodes.Location = new System.Drawing.Point(8, 110);
			this.chkAllowUnknownBarcodes.Name = "chkAllowUnknownBarcodes";
			this.chkAllowUnknownBarcodes.Size = new System.Drawing.Size(224, 32);
			this.chkAllowUnknownBarcodes.TabIndex = 3;
			this.chkAllowUnknownBarcodes.Text = "Разрешить неизвестные штрихкоды";
			// 
			// chkAutoSaveQty
			// 
			this.chkAutoSaveQty.Location = new System.Drawing.Point(8, 144);
			this.chkAutoSaveQty.Name = "chkAutoSaveQty";
			this.chkAutoSaveQty.Size = new System.Drawing.Size(224, 32);
			this.chkAutoSaveQty.TabIndex = 4;
			this.chkAutoSaveQty.Text = "Сохранять количество 1 при сканировании";
			// 
			// lblLanguage
			// 
			this.lblLanguage.Location = new System.Drawing.Point(8, 181);
			this.lblLanguage.Name = "lblLanguage";
			this.lblLanguage.Size = new System.Drawing.Size(60, 20);
			this.lblLanguage.Text = "Язык:";
			// 
			// txtLanguage
			// 
			this.txtLanguage.Location = new System.Drawing.Point(72, 178);
			this.txtLanguage.MaxLength = 16;
			this.txtLanguage.Name = "txtLanguage";
			this.txtLanguage.Size = new System.Drawing.Size(160, 23);
			this.txtLanguage.TabIndex = 5;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(8, 208);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(108, 32);
			this.btnOK.TabIndex = 6;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(124, 208);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(108, 32);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(238, 268);
			this.Controls.Add(this.chkEnableQtyControl);
			this.Controls.Add(this.chkClearCollectedTasks);
			this.Controls.Add(this.chkDownloadOriginalDB);
			this.Controls.Add(this.chkAllowUnknownBarcodes);
			this.Controls.Add(this.chkAutoSaveQty);
			this.Controls.Add(this.lblLanguage);
			this.Controls.Add(this.txtLanguage);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSettings";
			this.Text = "Настройки";
			this.Load += new System.EventHandler(this.frmSettings_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSettings_KeyDown);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.CheckBox chkEnableQtyControl;
		private System.Windows.Forms.CheckBox chkClearCollectedTasks;
		private System.Windows.Forms.CheckBox chkDownloadOriginalDB;
		private System.Windows.Forms.CheckBox chkAllowUnknownBarcodes;
		private System.Windows.Forms.CheckBox chkAutoSaveQty;
		private System.Windows.Forms.Label lblLanguage;
		private System.Windows.Forms.TextBox txtLanguage;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
	}
}
