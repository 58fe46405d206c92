/*
 * Lets the user pick a Bluetooth device from a list and hands back its address through
 * DeviceAddress once the dialog closes with OK. The timer is enabled in InitializeComponent, so a
 * scan runs on its first tick after the form appears. The tick handler stops the timer, so each
 * arming gives one blocking scan that refills the list, and Refresh re-arms it. Select or Enter
 * copies the address column of the selected row, while Cancel or Escape closes with no address.
 */
using System;
using System.Windows.Forms;
using BraroLin.Terminal.Hardware.Bluetooth;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    public class EnumBluetoothDevicesForm : Form
    {
        public EnumBluetoothDevicesForm()
        {
            // Translation and font setup come after InitializeComponent so they reach the controls
            // it has just created.
            InitializeComponent();

            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }

        #region Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lvDevices = new System.Windows.Forms.ListView();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tmrScan = new System.Windows.Forms.Timer();
            this.btnRefresh = new System.Windows.Forms.Button();
            System.Windows.Forms.ColumnHeader colName = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ColumnHeader colAddress = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            //
            // colName
            // 
            colName.Text = "Имя";
            colName.Width = 104;
            // 
            // colAddress
            // 
            colAddress.Text = "Адрес";
            colAddress.Width = 104;
            // 
            // lvDevices
            // 
            this.lvDevices.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.lvDevices.Columns.Add(colName);
            this.lvDevices.Columns.Add(colAddress);
            this.lvDevices.FullRowSelect = true;
            this.lvDevices.Location = new System.Drawing.Point(4, 4);
            this.lvDevices.Name = "lvDevices";
            this.lvDevices.Size = new System.Drawing.Size(230, 212);
            this.lvDevices.TabIndex = 0;
            this.lvDevices.View = System.Windows.Forms.View.Details;
            // 
            // btnSelect
            // 
            this.btnSelect.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnSelect.Enabled = false;
            this.btnSelect.Location = new System.Drawing.Point(4, 223);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(72, 35);
            this.btnSelect.TabIndex = 1;
            this.btnSelect.Text = "Выбрать";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(162, 223);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 35);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tmrScan
            // 
            this.tmrScan.Enabled = true;
            this.tmrScan.Tick += new System.EventHandler(this.tmrScan_Tick);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnRefresh.Location = new System.Drawing.Point(83, 223);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(72, 35);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "Обновить";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // EnumBluetoothDevicesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 266);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.lvDevices);
            this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EnumBluetoothDevicesForm";
            this.Text = "Выбор устройства Bluetooth";
            this.Load += new System.EventHandler(this.EnumBluetoothDevicesForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EnumBluetoothDevicesForm_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion

        private ListView lvDevices;
        private Button btnSelect;
        private Button btnCancel;
        /// <summary>
        /// Drives scanning: it is armed at startup by the designer code and again by the Refresh
        /// button.
        /// </summary>
        private Timer tmrScan;
        private Button btnRefresh;

        private void EnumBluetoothDevicesForm_Load(object sender, EventArgs e)
        {
            // Cleared on load, so a dialog closed with Cancel reports null rather than an earlier
            // value.
            DeviceAddress = null;
            Program.MaximizeWindow(this);
        }

        string _address;
        public string DeviceAddress
        {
            get
            {
                return _address;
            }
            private set
            {
                _address = value;
            }
        }

        /// <summary>
        /// KeyPreview is set, so the form sees Enter and Escape before the focused list or button
        /// does.
        /// </summary>
        private void EnumBluetoothDevicesForm_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Enter) && (e.Modifiers == Keys.None))
            {
                btnSelect_Click(this.btnSelect, EventArgs.Empty);
            }
            else if ((e.KeyCode == Keys.Escape) && (e.Modifiers == Keys.None))
            {
                btnCancel_Click(this.btnCancel, EventArgs.Empty);
            }
        }

        private void tmrScan_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes each arming produce exactly one scan; otherwise the
            // blocking search would repeat on every tick.
            tmrScan.Enabled = false;
            btnRefresh.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                lvDevices.Items.Clear();
                // Each found device becomes a row of name and address; column 1, the address, is
                // what btnSelect_Click reads back. The second argument limits the search to eight
                // seconds.
                foreach (BT_DEV_INFO devInfo in BluetoothUtils.FindDevices(100, new TimeSpan(0, 0, 8)))
                {
                    lvDevices.Items.Add(new ListViewItem(new string[] { 
                            devInfo.DevName, 
                            devInfo.DevAddr.ToString("C")}));
                }
            }
            catch (Exception exc)
            {
                // The error is only reported; execution continues so the buttons and cursor below
                // are always restored.
                MessageBox.Show(exc.Message, TranslationTools.Translate("Ошибка"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            btnSelect.Enabled = lvDevices.Items.Count > 0;
            btnRefresh.Enabled = true;
            Cursor.Current = Cursors.Default;
            // Also reached after a failed search, since the list was cleared first, so the user
            // may see both the error and this notice.
            if (lvDevices.Items.Count == 0)
            {
                MessageBox.Show(TranslationTools.Translate("Не найдено ни одного устройства. Проверьте, что принтер включен и доступен по Bluetooth."), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            lvDevices.Focus();
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            if (lvDevices.Items.Count == 0) return;
            // With no selected row, nothing happens and the dialog stays open.
            if (lvDevices.SelectedIndices.Count == 0) return;
            // Only the first selected row is used if several are selected.
            DeviceAddress = lvDevices.Items[lvDevices.SelectedIndices[0]].SubItems[1].Text;
            // Setting DialogResult closes the modal dialog; the caller reads DeviceAddress
            // afterwards.
            base.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // The new scan happens on the timer's next tick, not inside this click.
            this.tmrScan.Enabled = true;
        }

    }
}
