namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.UI
{
    partial class SelectDocumentDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AbortButton = new System.Windows.Forms.Button();
            this.OKButton = new System.Windows.Forms.Button();
            this.DocumentListBox = new System.Windows.Forms.CheckedListBox();
            this.MarkAllLink = new System.Windows.Forms.LinkLabel();
            this.ClearAllLink = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            //
            // AbortButton
            //
            this.AbortButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.AbortButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.AbortButton.Location = new System.Drawing.Point(312, 275);
            this.AbortButton.Name = "AbortButton";
            this.AbortButton.Size = new System.Drawing.Size(123, 33);
            this.AbortButton.TabIndex = 2;
            this.AbortButton.Text = "&Отмена";
            this.AbortButton.UseVisualStyleBackColor = true;
            //
            // OKButton
            //
            this.OKButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.OKButton.Location = new System.Drawing.Point(179, 275);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(123, 33);
            this.OKButton.TabIndex = 1;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OnOKButtonClick);
            //
            // DocumentListBox
            //
            this.DocumentListBox.FormattingEnabled = true;
            this.DocumentListBox.IntegralHeight = false;
            this.DocumentListBox.Location = new System.Drawing.Point(12, 35);
            this.DocumentListBox.Name = "DocumentListBox";
            this.DocumentListBox.Size = new System.Drawing.Size(590, 230);
            this.DocumentListBox.TabIndex = 0;
            //
            // MarkAllLink
            //
            this.MarkAllLink.AutoSize = true;
            this.MarkAllLink.Location = new System.Drawing.Point(13, 13);
            this.MarkAllLink.Name = "MarkAllLink";
            this.MarkAllLink.Size = new System.Drawing.Size(71, 13);
            this.MarkAllLink.TabIndex = 3;
            this.MarkAllLink.TabStop = true;
            this.MarkAllLink.Text = "Выбрать все";
            this.MarkAllLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnMarkAllLinkClicked);
            //
            // ClearAllLink
            //
            this.ClearAllLink.AutoSize = true;
            this.ClearAllLink.Location = new System.Drawing.Point(90, 13);
            this.ClearAllLink.Name = "ClearAllLink";
            this.ClearAllLink.Size = new System.Drawing.Size(58, 13);
            this.ClearAllLink.TabIndex = 4;
            this.ClearAllLink.TabStop = true;
            this.ClearAllLink.Text = "Снять все";
            this.ClearAllLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnClearAllLinkClicked);
            //
            // SelectDocumentDialog
            //
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.AbortButton;
            this.ClientSize = new System.Drawing.Size(614, 320);
            this.Controls.Add(this.ClearAllLink);
            this.Controls.Add(this.MarkAllLink);
            this.Controls.Add(this.DocumentListBox);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.AbortButton);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectDocumentDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Выбор документов для загрузки";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button AbortButton;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.CheckedListBox DocumentListBox;
        private System.Windows.Forms.LinkLabel MarkAllLink;
        private System.Windows.Forms.LinkLabel ClearAllLink;
    }
}
