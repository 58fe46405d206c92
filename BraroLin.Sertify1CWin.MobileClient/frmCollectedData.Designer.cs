namespace BraroLin.Sertify1CWin.MobileClient
{
	partial class frmCollectedData
	{
		private System.ComponentModel.IContainer _components;
		private System.Windows.Forms.DataGrid dgData;

		private void InitializeComponent()
		{
			this.dgData = new System.Windows.Forms.DataGrid();
			this.SuspendLayout();
			// 
			// dgData
			// 
			this.dgData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dgData.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
			this.dgData.Location = new System.Drawing.Point(0, 0);
			this.dgData.Name = "dgData";
			this.dgData.RowHeadersVisible = false;
			this.dgData.Size = new System.Drawing.Size(238, 269);
			this.dgData.TabIndex = 0;
			// 
			// frmCollectedData
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(238, 269);
			this.Controls.Add(this.dgData);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmCollectedData";
			this.Text = "Собранные данные";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmCollectedData_Closing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmCollectedData_KeyDown);
			this.ResumeLayout(false);
		}
	}
}
