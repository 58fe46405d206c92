namespace BraroLin.IxbeNia.GalroNix.Client
{
    partial class MainForm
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

        private void InitializeComponent()
        {
            this.dataAcquisitionButton = new System.Windows.Forms.Button();
            this.dataExchangeButton = new System.Windows.Forms.Button();
            this.settingsButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.btnConnectViaWiFi = new System.Windows.Forms.Button();
            this.lblConnectionState = new System.Windows.Forms.Label();
            this.lblVer = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // dataAcquisitionButton
            // 
            this.dataAcquisitionButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataAcquisitionButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.dataAcquisitionButton.ForeColor = System.Drawing.Color.Black;
            this.dataAcquisitionButton.Location = new System.Drawing.Point(31, 6);
            this.dataAcquisitionButton.Name = "dataAcquisitionButton";
            this.dataAcquisitionButton.Size = new System.Drawing.Size(176, 37);
            this.dataAcquisitionButton.TabIndex = 0;
            this.dataAcquisitionButton.TabStop = false;
            this.dataAcquisitionButton.Text = "Сбор данных";
            this.dataAcquisitionButton.Click += new System.EventHandler(this.dataAcquisitionButton_Click);
            // 
            // dataExchangeButton
            // 
            this.dataExchangeButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataExchangeButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.dataExchangeButton.ForeColor = System.Drawing.Color.Black;
            this.dataExchangeButton.Location = new System.Drawing.Point(31, 141);
            this.dataExchangeButton.Name = "dataExchangeButton";
            this.dataExchangeButton.Size = new System.Drawing.Size(176, 37);
            this.dataExchangeButton.TabIndex = 3;
            this.dataExchangeButton.TabStop = false;
            this.dataExchangeButton.Text = "Обмен данными";
            this.dataExchangeButton.Click += new System.EventHandler(this.DataExchangeButton_Click);
            // 
            // settingsButton
            // 
            this.settingsButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.settingsButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.settingsButton.ForeColor = System.Drawing.Color.Black;
            this.settingsButton.Location = new System.Drawing.Point(31, 96);
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.Size = new System.Drawing.Size(176, 37);
            this.settingsButton.TabIndex = 2;
            this.settingsButton.TabStop = false;
            this.settingsButton.Text = "Настройки";
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // editButton
            // 
            this.editButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.editButton.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.editButton.ForeColor = System.Drawing.Color.Black;
            this.editButton.Location = new System.Drawing.Point(31, 51);
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(176, 37);
            this.editButton.TabIndex = 1;
            this.editButton.TabStop = false;
            this.editButton.Text = "Редактирование";
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // btnConnectViaWiFi
            // 
            this.btnConnectViaWiFi.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnConnectViaWiFi.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.btnConnectViaWiFi.ForeColor = System.Drawing.Color.Black;
            this.btnConnectViaWiFi.Location = new System.Drawing.Point(31, 186);
            this.btnConnectViaWiFi.Name = "btnConnectViaWiFi";
            this.btnConnectViaWiFi.Size = new System.Drawing.Size(176, 37);
            this.btnConnectViaWiFi.TabIndex = 4;
            this.btnConnectViaWiFi.TabStop = false;
            this.btnConnectViaWiFi.Text = "Установить соединение";
            this.btnConnectViaWiFi.Click += new System.EventHandler(this.btnConnectViaWiFi_Click);
            // 
            // lblConnectionState
            // 
            this.lblConnectionState.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblConnectionState.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblConnectionState.Location = new System.Drawing.Point(0, 249);
            this.lblConnectionState.Name = "lblConnectionState";
            this.lblConnectionState.Size = new System.Drawing.Size(238, 18);
            this.lblConnectionState.Text = "(состояние подключения)";
            this.lblConnectionState.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblConnectionState.Visible = false;
            // 
            // lblVer
            // 
            this.lblVer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVer.Location = new System.Drawing.Point(69, 268);
            this.lblVer.Name = "lblVer";
            this.lblVer.Size = new System.Drawing.Size(163, 19);
            this.lblVer.Text = "Версия 0.0.0 rev 000";
            this.lblVer.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 291);
            this.Controls.Add(this.lblVer);
            this.Controls.Add(this.lblConnectionState);
            this.Controls.Add(this.btnConnectViaWiFi);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.dataExchangeButton);
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.dataAcquisitionButton);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "IXBENIA Standart";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button dataAcquisitionButton;
        private System.Windows.Forms.Button dataExchangeButton;
        private System.Windows.Forms.Button settingsButton;
        private System.Windows.Forms.Button editButton;
        private System.Windows.Forms.Button btnConnectViaWiFi;
        private System.Windows.Forms.Label lblConnectionState;
        private System.Windows.Forms.Label lblVer;
    }
}
