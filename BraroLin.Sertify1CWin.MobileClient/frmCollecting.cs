/*
 * Runs a handheld data-collection screen with three modes, Collect, View and Edit, and SetState
 * switches the visible buttons between them. In Collect, a barcode arrives from the scanner or
 * from Enter in the barcode box and goes to HandleBarcodeReading. That method resolves the task
 * through the DataLayer, shows it with ShowRowInfo and moves focus to the quantity box. HandleQty
 * then validates the quantity and adds it to the task. In View, the form steps through collected
 * row ids and loads each task. In Edit, it steps through that task's collected items and
 * overwrites their quantities. The flags _dirtyQty and _qtyChangedByUser are kept by
 * txtQty_TextChanged and decide whether AskForSave prompts before focus or the task changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BraroLin.Barcode;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;

using log4net;

namespace BraroLin.Sertify1CWin.MobileClient
{
    internal class frmCollecting : System.Windows.Forms.Form
    {
        /// <summary>
        /// Logger passed to LocalLog.HandleException from the catch blocks of the event handlers
        /// below.
        /// </summary>
        private ILog _log = LogManager.GetLogger("frmCollecting");

        /// <summary>
        /// Sign of the next quantity in Collect: when false, HandleQty negates the parsed value.
        /// After a successful entry HandleQty calls btnSign_Click, which flips it back to true, so
        /// the minus mode lasts for one entry only.
        /// </summary>
        private bool _positiveInput = true;
        /// <summary>
        /// Current mode; it is assigned only inside SetState, which also reconfigures buttons and
        /// the title.
        /// </summary>
        private State _currentState = State.Collect;
        /// <summary>
        /// Set by every text change in txtQty. It is cleared by ShowRowInfo, by a successful
        /// HandleQty and by the No answer in AskForSave. AskForSave prompts only while it is true.
        /// </summary>
        private bool _dirtyQty = false;
        /// <summary>
        /// Position in _collectedItems while editing. SetState(Edit) resets it to 0, and
        /// SwitchToTask wraps it around both ends.
        /// </summary>
        private int _currentCollectedItemIndex = 0; //Индекс текущего товара в наборе
        /// <summary>
        /// Filled from _currentTask.GetCollectedRows() each time SetState enters Edit; ShowRowInfo
        /// and HandleQty index it in Edit.
        /// </summary>
        private CollectedItem[] _collectedItems; //Набор полей кол. товара. Индекс соответствует _collectedItem

        /// <summary>
        /// Null means no task is shown, or in Collect that the barcode is unknown and, if allowed,
        /// will be recorded by its text alone.
        /// </summary>
        private Task _currentTask; //Текущее собранное задание
        /// <summary>
        /// frmCollecting_Closing cancels every close while this is false. Only the Finish button
        /// and the Escape key in Collect set it, right before calling Close.
        /// </summary>
        private bool _allowClosing = false;//Если false, форма не закроется.
        /// <summary>
        /// Received in the constructor and disposed in frmCollecting_Closed, so it must not be used
        /// after this form closes.
        /// </summary>
        private DataLayer _DL;

        //Индекс текущей собранной строки при просмотре
        private int _currentCollectedTaskIndex = 0;
        /// <summary>
        /// Row ids of collected data walked in View. btnView_Click first sets a one-element array
        /// with the first id, then the background worker replaces it with the full list.
        /// </summary>
        private int[] _collectedDataRowIds = null;

        /// <summary>
        /// Background load of all collected row ids; SwitchToTask waits on it before indexing
        /// _collectedDataRowIds.
        /// </summary>
        private BraroLin.Common.AsyncWorker _loadCollectedDataRowIds = null;
        
        /// <summary>
        /// While false, the next TextChanged of txtQty does not enable Save. Code that writes
        /// txtQty itself clears it around the write and restores the saved value afterwards.
        /// </summary>
        bool _qtyChangedByUser = true;
        bool _switchedTask;
        /// <summary>
        /// Set on entering Edit so the first TextChanged, caused by ShowRowInfo loading the item's
        /// quantity, does not enable Save; that TextChanged clears it.
        /// </summary>
        bool _enteringEditMode;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblBarcode;
        private System.Windows.Forms.TextBox txtBarcode;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblUnit;
        private System.Windows.Forms.TextBox txtUnit;
        private System.Windows.Forms.Label lblGoodsDesc;
        private System.Windows.Forms.TextBox txtGoodsDesc;
        private System.Windows.Forms.Label lblGoodsSeries;
        private System.Windows.Forms.TextBox txtGoodsSeries;
        private System.Windows.Forms.Label lblQuality;
        private System.Windows.Forms.TextBox txtQuality;
        private System.Windows.Forms.Label lblPrice;
        private System.Windows.Forms.TextBox txtPrice;
        private System.Windows.Forms.Label lblQty;
        private System.Windows.Forms.TextBox txtQty;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnView;
        /// <summary>
        /// Raises BarcodeRead for scanner input; barcodeConsumer_BarcodeRead feeds it into the same
        /// path as a typed barcode.
        /// </summary>
        private BarcodeConsumer barcodeConsumer;
        private System.Windows.Forms.Button btnNextRow;
        private System.Windows.Forms.Button btnPrevRow;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Button btnView2;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnSign;
        /// <summary>
        /// Shows the task's planned quantity minus the collected quantity; filled by
        /// ShowRemainingQty.
        /// </summary>
        private System.Windows.Forms.Label lblRemain;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCollectedDataTable;

        /// <summary>
        /// The DataLayer is stored before InitializeComponent. The array given to TranslateForm
        /// lists the three buttons whose captions are the symbols &lt;, &gt; and +.
        /// </summary>
        public frmCollecting(BraroLin.Sertify1CWin.MobileClient.ObjectModel.DataLayer dl)
        {
            _DL = dl;
            InitializeComponent();

            BraroLin.Common.Translation.TranslationTools.TranslateForm(this, new Control[]
            {
                btnPrevRow,
                btnNextRow,
                btnSign
            });
        }

        /// <summary>
        /// barcodeConsumer was created with the components container, so disposing the container
        /// here disposes it as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires events. txtQty starts disabled, and the navigation, edit and
        /// save buttons start hidden and disabled. KeyPreview is true so frmCollecting_KeyDown sees
        /// Enter, Escape, F1 and F2 before the focused text box does.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblBarcode = new System.Windows.Forms.Label();
            this.txtBarcode = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblUnit = new System.Windows.Forms.Label();
            this.txtUnit = new System.Windows.Forms.TextBox();
            this.lblGoodsDesc = new System.Windows.Forms.Label();
            this.txtGoodsDesc = new System.Windows.Forms.TextBox();
            this.lblGoodsSeries = new System.Windows.Forms.Label();
            this.txtGoodsSeries = new System.Windows.Forms.TextBox();
            this.lblQuality = new System.Windows.Forms.Label();
            this.txtQuality = new System.Windows.Forms.TextBox();
            this.lblPrice = new System.Windows.Forms.Label();
            this.txtPrice = new System.Windows.Forms.TextBox();
            this.lblQty = new System.Windows.Forms.Label();
            this.txtQty = new System.Windows.Forms.TextBox();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnView = new System.Windows.Forms.Button();
            this.barcodeConsumer = new BarcodeConsumer(this.components);
            this.btnPrevRow = new System.Windows.Forms.Button();
            this.btnNextRow = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnView2 = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnSign = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lblRemain = new System.Windows.Forms.Label();
            this.btnCollectedDataTable = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblBarcode
            // 
            this.lblBarcode.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblBarcode.Location = new System.Drawing.Point(3, 7);
            this.lblBarcode.Name = "lblBarcode";
            this.lblBarcode.Size = new System.Drawing.Size(76, 18);
            this.lblBarcode.Text = "Штрихкод:";
            // 
            // txtBarcode
            // 
            this.txtBarcode.Location = new System.Drawing.Point(89, 4);
            this.txtBarcode.Name = "txtBarcode";
            this.txtBarcode.Size = new System.Drawing.Size(146, 23);
            this.txtBarcode.TabIndex = 0;
            // 
            // lblName
            // 
            this.lblName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblName.Location = new System.Drawing.Point(3, 37);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(90, 18);
            this.lblName.Text = "Наименование:";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(89, 33);
            this.txtName.Name = "txtName";
            this.txtName.ReadOnly = true;
            this.txtName.Size = new System.Drawing.Size(146, 23);
            this.txtName.TabIndex = 1;
            // 
            // lblUnit
            // 
            this.lblUnit.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblUnit.Location = new System.Drawing.Point(3, 60);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(90, 29);
            this.lblUnit.Text = "Единица измерения:";
            // 
            // txtUnit
            // 
            this.txtUnit.Location = new System.Drawing.Point(89, 62);
            this.txtUnit.Name = "txtUnit";
            this.txtUnit.ReadOnly = true;
            this.txtUnit.Size = new System.Drawing.Size(146, 23);
            this.txtUnit.TabIndex = 2;
            // 
            // lblGoodsDesc
            // 
            this.lblGoodsDesc.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblGoodsDesc.Location = new System.Drawing.Point(2, 90);
            this.lblGoodsDesc.Name = "lblGoodsDesc";
            this.lblGoodsDesc.Size = new System.Drawing.Size(100, 29);
            this.lblGoodsDesc.Text = "Характеристика номенклатуры:";
            // 
            // txtGoodsDesc
            // 
            this.txtGoodsDesc.Location = new System.Drawing.Point(89, 91);
            this.txtGoodsDesc.Name = "txtGoodsDesc";
            this.txtGoodsDesc.ReadOnly = true;
            this.txtGoodsDesc.Size = new System.Drawing.Size(146, 23);
            this.txtGoodsDesc.TabIndex = 3;
            // 
            // lblGoodsSeries
            // 
            this.lblGoodsSeries.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblGoodsSeries.Location = new System.Drawing.Point(3, 119);
            this.lblGoodsSeries.Name = "lblGoodsSeries";
            this.lblGoodsSeries.Size = new System.Drawing.Size(90, 29);
            this.lblGoodsSeries.Text = "Серия номенклатуры:";
            // 
            // txtGoodsSeries
            // 
            this.txtGoodsSeries.Location = new System.Drawing.Point(89, 120);
            this.txtGoodsSeries.Name = "txtGoodsSeries";
            this.txtGoodsSeries.ReadOnly = true;
            this.txtGoodsSeries.Size = new System.Drawing.Size(146, 23);
            this.txtGoodsSeries.TabIndex = 4;
            // 
            // lblQuality
            // 
            this.lblQuality.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblQuality.Location = new System.Drawing.Point(3, 154);
            this.lblQuality.Name = "lblQuality";
            this.lblQuality.Size = new System.Drawing.Size(76, 18);
            this.lblQuality.Text = "Качество:";
            // 
            // txtQuality
            // 
            this.txtQuality.Location = new System.Drawing.Point(89, 149);
            this.txtQuality.Name = "txtQuality";
            this.txtQuality.ReadOnly = true;
            this.txtQuality.Size = new System.Drawing.Size(146, 23);
            this.txtQuality.TabIndex = 5;
            // 
            // lblPrice
            // 
            this.lblPrice.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblPrice.Location = new System.Drawing.Point(3, 182);
            this.lblPrice.Name = "lblPrice";
            this.lblPrice.Size = new System.Drawing.Size(76, 18);
            this.lblPrice.Text = "Цена:";
            // 
            // txtPrice
            // 
            this.txtPrice.Location = new System.Drawing.Point(89, 178);
            this.txtPrice.Name = "txtPrice";
            this.txtPrice.ReadOnly = true;
            this.txtPrice.Size = new System.Drawing.Size(146, 23);
            this.txtPrice.TabIndex = 6;
            // 
            // lblQty
            // 
            this.lblQty.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblQty.Location = new System.Drawing.Point(3, 211);
            this.lblQty.Name = "lblQty";
            this.lblQty.Size = new System.Drawing.Size(76, 18);
            this.lblQty.Text = "Количество:";
            // 
            // txtQty
            // 
            this.txtQty.Enabled = false;
            this.txtQty.Location = new System.Drawing.Point(89, 207);
            this.txtQty.Name = "txtQty";
            this.txtQty.Size = new System.Drawing.Size(44, 23);
            this.txtQty.TabIndex = 7;
            this.txtQty.TextChanged += new System.EventHandler(this.txtQty_TextChanged);
            this.txtQty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtQty_KeyPress);
            // 
            // btnFinish
            // 
            this.btnFinish.Location = new System.Drawing.Point(19, 236);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(90, 29);
            this.btnFinish.TabIndex = 9;
            this.btnFinish.Text = "Завершить";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // btnView
            // 
            this.btnView.Location = new System.Drawing.Point(129, 236);
            this.btnView.Name = "btnView";
            this.btnView.Size = new System.Drawing.Size(90, 29);
            this.btnView.TabIndex = 10;
            this.btnView.Text = "Просмотр";
            this.btnView.Click += new System.EventHandler(this.btnView_Click);
            // 
            // barcodeConsumer
            // 
            this.barcodeConsumer.Owner = this;
            this.barcodeConsumer.BarcodeRead += new System.EventHandler<BarcodeReadEventArgs>(this.barcodeConsumer_BarcodeRead);
            // 
            // btnPrevRow
            // 
            this.btnPrevRow.Enabled = false;
            this.btnPrevRow.Location = new System.Drawing.Point(3, 271);
            this.btnPrevRow.Name = "btnPrevRow";
            this.btnPrevRow.Size = new System.Drawing.Size(29, 29);
            this.btnPrevRow.TabIndex = 12;
            this.btnPrevRow.Text = "<";
            this.btnPrevRow.Visible = false;
            this.btnPrevRow.Click += new System.EventHandler(this.btnPrevRow_Click);
            // 
            // btnNextRow
            // 
            this.btnNextRow.Enabled = false;
            this.btnNextRow.Location = new System.Drawing.Point(38, 271);
            this.btnNextRow.Name = "btnNextRow";
            this.btnNextRow.Size = new System.Drawing.Size(29, 29);
            this.btnNextRow.TabIndex = 13;
            this.btnNextRow.Text = ">";
            this.btnNextRow.Visible = false;
            this.btnNextRow.Click += new System.EventHandler(this.btnNextRow_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Enabled = false;
            this.btnEdit.Location = new System.Drawing.Point(120, 271);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(115, 29);
            this.btnEdit.TabIndex = 14;
            this.btnEdit.Text = "Редактирование";
            this.btnEdit.Visible = false;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnView2
            // 
            this.btnView2.Enabled = false;
            this.btnView2.Location = new System.Drawing.Point(165, 306);
            this.btnView2.Name = "btnView2";
            this.btnView2.Size = new System.Drawing.Size(70, 29);
            this.btnView2.TabIndex = 16;
            this.btnView2.Text = "Просмотр";
            this.btnView2.Visible = false;
            this.btnView2.Click += new System.EventHandler(this.btnView2_Click);
            // 
            // btnSave
            // 
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(81, 306);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(78, 29);
            this.btnSave.TabIndex = 15;
            this.btnSave.Text = "Сохранить";
            this.btnSave.Visible = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnSign
            // 
            this.btnSign.Location = new System.Drawing.Point(69, 210);
            this.btnSign.Name = "btnSign";
            this.btnSign.Size = new System.Drawing.Size(17, 17);
            this.btnSign.TabIndex = 8;
            this.btnSign.Text = "+";
            this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(138, 209);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 21);
            this.label1.Text = "Осталось:";
            // 
            // lblRemain
            // 
            this.lblRemain.Location = new System.Drawing.Point(202, 209);
            this.lblRemain.Name = "lblRemain";
            this.lblRemain.Size = new System.Drawing.Size(34, 20);
            // 
            // btnCollectedDataTable
            // 
            this.btnCollectedDataTable.Location = new System.Drawing.Point(74, 271);
            this.btnCollectedDataTable.Name = "btnCollectedDataTable";
            this.btnCollectedDataTable.Size = new System.Drawing.Size(39, 29);
            this.btnCollectedDataTable.TabIndex = 25;
            this.btnCollectedDataTable.Text = "Таб";
            this.btnCollectedDataTable.Click += new System.EventHandler(this.btnCollectedDataTable_Click);
            // 
            // frmCollecting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 348);
            this.Controls.Add(this.btnCollectedDataTable);
            this.Controls.Add(this.lblRemain);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnSign);
            this.Controls.Add(this.btnNextRow);
            this.Controls.Add(this.btnPrevRow);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnView2);
            this.Controls.Add(this.btnView);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnFinish);
            this.Controls.Add(this.txtQty);
            this.Controls.Add(this.lblQty);
            this.Controls.Add(this.txtGoodsSeries);
            this.Controls.Add(this.txtPrice);
            this.Controls.Add(this.lblGoodsSeries);
            this.Controls.Add(this.lblPrice);
            this.Controls.Add(this.txtGoodsDesc);
            this.Controls.Add(this.txtQuality);
            this.Controls.Add(this.lblGoodsDesc);
            this.Controls.Add(this.lblQuality);
            this.Controls.Add(this.txtUnit);
            this.Controls.Add(this.lblUnit);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtBarcode);
            this.Controls.Add(this.lblBarcode);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCollecting";
            this.Text = "Сбор данных";
            this.Load += new System.EventHandler(this.frmCollecting_Load);
            this.Closed += new System.EventHandler(this.frmCollecting_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmCollecting_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmCollecting_KeyDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Maximizes the form, lines up the buttons and enters Collect; on any exception it logs it
        /// and calls Close.
        /// </summary>
        private void frmCollecting_Load(object sender, System.EventArgs e)
        {
            try
            {
                Program.MaximizeWindow(this);

                // Moves every button row onto btnFinish's row. Each mode shows a different subset,
                // so the overlapping positions are never visible together.
                btnPrevRow.Top = btnNextRow.Top = btnEdit.Top = btnSave.Top = btnView2.Top = btnCollectedDataTable.Top = btnFinish.Top;

                SetState(State.Collect);
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.frmCollecting_Load", ex);
                this.Close();
            }
        }

        /// <summary>
        /// Cancels the close unless _allowClosing was set. A close request in View is turned into a
        /// return to Collect instead; SetState shows the control box only in View.
        /// </summary>
        private void frmCollecting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                e.Cancel = !_allowClosing;

                // Clearing _currentTask before ShowRowInfo empties all fields and resets the
                // quantity to 1. The barcode box is reopened for the next scan.
                if (!_allowClosing && _currentState == State.View)
                {
                    //Просмотр прерван - вернемся в режим сбора
                    SetState(State.Collect);
                    _currentTask = null;
                    ShowRowInfo();
                    txtBarcode.Enabled = true;
                    txtBarcode.Focus();
                    txtQty.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.frmCollecting_Closing", ex);
            }
        }

        /// <summary>
        /// Keyboard dispatcher. Escape leaves View for Collect, or closes the form from Collect
        /// while Finish is enabled; HandleBarcodeReading disables Finish while a quantity is
        /// pending. Enter in the quantity box commits it through HandleQty. Enter in the barcode
        /// box looks the barcode up. F1 and F2 are checked in a separate step after that chain and
        /// move between rows in View and Edit.
        /// </summary>
        private void frmCollecting_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Escape && e.Modifiers == Keys.None)
                {
                    if (_currentState == State.View)
                    {
                        e.Handled = true;

                        SetState(State.Collect);
                        _currentTask = null;
                        ShowRowInfo();
                        txtBarcode.Focus();
                        return;
                    }
                    else if (_currentState == State.Collect && btnFinish.Enabled)
                    {
                        // Unlike btnFinish_Click, this path closes without calling AskForSave.
                        e.Handled = true;

                        _allowClosing = true;
                        Common.MainForm.Show();
                        this.Hide();
                        this.Close();
                        return;
                    }
                }
                //Если нажат Enter в поле количество
                else if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None && txtQty.Focused)
                {
                    // Marked handled so the Enter key is not processed further by the text box.
                    e.Handled = true;

                    //Обработаем количество.
                    if (HandleQty())
                    {
                        //Сбор получилось.
                        if (_currentState == State.Collect)
                        {
                            //Сбор - очистим все поля, вернемся к штрихкоду.
                            _currentTask = null;
                            // Setting the flag back to true makes later typing in the quantity box
                            // enable Save again.
                            _qtyChangedByUser = true;
                            ShowRowInfo();
                            lblRemain.Text = "";
                            txtBarcode.Enabled = true;
                            txtBarcode.Focus();
                            txtQty.Enabled = false;

                            //Кнопки активны - есть собранные данные.
                            btnFinish.Enabled = btnView.Enabled = true;
                        }
                        else if (_currentState == State.Edit)
                        {
                            //Редактирование
                            SetState(State.View);
                            txtBarcode.Enabled = true;
                            txtBarcode.Focus();
                            txtQty.Text = _currentTask.CollectedQty.ToString();
                            txtQty.Enabled = false;
                            ShowRemainingQty();
                        }
                    }
                    else
                    {
                        //Сбор не получился.
                        txtQty.Focus();
                    }
                }
                //Если нажат Enter в поле штрихкода
                else if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None && txtBarcode.Focused)
                {
                    e.Handled = true;

                    //Обработаем штрихкод.
                    HandleBarcodeReading(txtBarcode.Text);
                }

                //Обработаем F1 и F2
                if (_currentState == State.View || _currentState == State.Edit)
                {
                    if (e.KeyCode == Keys.F1 && e.Modifiers == Keys.None)
                    {
                        e.Handled = true;
                        btnPrevRow_Click(btnPrevRow, EventArgs.Empty);
                    }
                    else if (e.KeyCode == Keys.F2 && e.Modifiers == Keys.None)
                    {
                        e.Handled = true;
                        btnNextRow_Click(btnNextRow, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.frmCollecting_KeyDown", ex);
            }
        }

        /// <summary>
        /// Scanner input takes exactly the same path as a barcode typed and confirmed with Enter.
        /// </summary>
        private void barcodeConsumer_BarcodeRead(object sender, BarcodeReadEventArgs e)
        {
            try
            {
                HandleBarcodeReading(e.Barcode);
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.barcodeConsumer_BarcodeRead", ex);
            }
        }

        /// <summary>
        /// Handles a barcode only in Collect. It ignores empty input and scans that arrive while a
        /// quantity is awaited. It asks to save any pending quantity, then resolves the task, with
        /// GS1 fallbacks. It then locks the barcode box, moves focus to the quantity and, when
        /// AutoSaveQty is on, commits the default quantity at once. For example, with a task
        /// planned at 10 and collected 3, a scan with AutoSaveQty adds 1 and leaves a remainder of
        /// 6.
        /// </summary>
        private void HandleBarcodeReading(string barcode)
        {
            //У нас режимы - Collect View Edit. Обработка чтения штрихкода зависит от режима.
            if (_currentState == State.View || _currentState == State.Edit)
            {
                //В режиме просмотра и редактирования - ничего не делаем.
                return;
            }

            //Запомним признак изменения количества пользователем, чтобы восстановить его после обработки ШК.
            bool oldQtyChanged = _qtyChangedByUser;


            //Если ШК пуст - заканчиваем обработку.
            if (string.IsNullOrEmpty(barcode))
            {
                // Each early exit resets _switchedTask and, after the first, restores the saved
                // user-change flag.
                _switchedTask = false;
                return;
            }
            //Если поле ввода ШК закрыто и мы не в режиме редактирования количества, то возможно, что мы в режиме ввода количества и считали какой-то ШК.
            if (!txtBarcode.Enabled && _currentState != State.Edit)
            {
                _switchedTask = false;
                _qtyChangedByUser = oldQtyChanged;
                return;
            }

            //Если есть несохраненное количество, спросим у юзера
            if (!AskForSave())
            {
                // The user cancelled or the save failed, so focus stays on the quantity and the
                // barcode box stays locked.
                txtQty.Enabled = true;
                txtQty.Focus();
                txtBarcode.Enabled = false;
                _switchedTask = false;
                _qtyChangedByUser = oldQtyChanged;
                return;
            }

            //Получаем задание по ШК
            Task prevTask = _currentTask;
            BraroLin.Common.Performance.MeasureOneToDebugConsole(
                "DataLayer.GetTask",
                delegate
                {
                    // Direct lookup first. The GS1 parse is tried only when it returns nothing,
                    // and the customer part number only when the parsed code has no GTIN.
                    _currentTask = _DL.GetTask(barcode);
                    //Может быть, считали GS1-128? Попробуем найти по GTIN или номеру товара покупателя.
                    BraroLin.Barcode.GS1 gs1 = null;
                    if (_currentTask == null && GS1.TryParse(barcode, out gs1))
                    {
                        string gs1gtin = gs1[AI.Gtin];
                        string gs1CPN = gs1[AI.CustomerPartNumber];
                        if (!string.IsNullOrEmpty(gs1gtin))
                        {
                            _currentTask = _DL.GetTask(gs1gtin);
                            if (_currentTask == null)
                            {
                                //Не нашли. Попробуем подрезать ведущие нули.
                                string trimmed = gs1gtin.TrimStart(new char[] { '0' });
                                _currentTask = _DL.GetTask(trimmed);
                            }
                        }
                        else if (!string.IsNullOrEmpty(gs1CPN))
                        {
                            _currentTask = _DL.GetTask(gs1CPN);
                        }                        
                    }
                });
            
            //Если не нашли задание (ШК):
            if (_currentTask == null)
            {
                // Clears the fields first, because _currentTask is null here.
                ShowRowInfo();
                // When unknown barcodes are allowed, _currentTask stays null. HandleQty then
                // records the quantity under the barcode text through Task.AddCollected with a
                // null task.
                if (!Settings.AllowUnknownBarcodes)
                {
                    //Если нет разрешения на сбор неизвестных ШК
                    System.Windows.Forms.MessageBox.Show(string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Штрихкод {0} в задаче не найден!"), barcode), this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    //Вернем старое задание, если оно было
                    if (prevTask != null)
                    {
                        _currentTask = prevTask;
                    }
                    //Просим ввести другой ШК
                    txtBarcode.Enabled = true;
                    txtBarcode.Focus();
                    txtQty.Enabled = false;
                    //Покажем информацию о старом задании, если оно было.
                    ShowRowInfo();
                    _switchedTask = false;
                    _qtyChangedByUser = oldQtyChanged;
                    return;
                }
                //Если есть разрешение на сбор, оставляем задание пустым
            }

            bool noBarcode = _currentState != State.Collect;

            //Нет ШК в текущем задании:
            if (noBarcode) //означает, что мы в режиме просмотра или редактирования
            {
                BraroLin.Common.Performance.MeasureOneToDebugConsole(
                    "DataLayer.HasCollectedRows",
                    delegate
                    {
                        noBarcode &= !_DL.HasCollectedRows(barcode);
                    }
                );
            }

            //Здесь: noBarcode true только если
            //  режим просмотра или редактирования и barcode не найден в собранных данных
            if (noBarcode) { //означает, что мы в режиме просмотра или редактирования
                MessageBox.Show(string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Штрихкод {0} в задаче не найден!"), barcode), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                _switchedTask = false;
                _qtyChangedByUser = oldQtyChanged;
                return;
            }

            //Значит, все ок.
            //Если мы в режиме сбора или мы в режиме редактирования и вызов происходит не после переключения задания, то:
            if (_currentState == State.Collect || (_currentState == State.Edit && !_switchedTask))
            {
                //Количество - в фокус, огурец в соус, рыбку на блюдечко
                txtQty.Enabled = true;
                txtQty.Focus();

                //Ввод ШК - не активен
                txtBarcode.Enabled = false;

                //Кнопки - неактивны
                btnFinish.Enabled = btnView.Enabled = false;
            }

            // Cleared so the quantity written by ShowRowInfo does not count as user input; it is
            // restored further down.
            _qtyChangedByUser = false;
            ShowRowInfo();
            ShowRemainingQty();

            //Отобразим ШК, который прочитали
            if (_currentTask == null)
            {
                // ShowRowInfo emptied the barcode box because there is no task. The scanned text
                // is written back because HandleQty uses txtBarcode.Text as the key for unknown
                // barcodes.
                txtBarcode.Text = barcode;
            }

            //В режиме сбора и при переключении заданий стираем введенное, в остальных случаях - оставляем:
            if (_currentState == State.Collect || (_currentState == State.Edit && !_switchedTask))
            {
                // Selecting the default "1" lets the first keystroke replace it.
                txtQty.SelectAll();
            }

            //Обработаем пошаманенные флаги
            _switchedTask = false;
            _qtyChangedByUser = oldQtyChanged;
            //Если автоматическое сохранение включено.
            if (_currentState == State.Collect)
                if (Settings.AutoSaveQty)
                {
                    // Commits the "1" that ShowRowInfo placed in the quantity box, or -1 if the
                    // sign button was toggled, exactly as Enter would.
                    if (HandleQty())
                    {
                        //Сбор получилось.
                        //Сбор - очистим все поля, вернемся к штрихкоду.
                        _currentTask = null;
                        _qtyChangedByUser = true;
                        ShowRowInfo();
                        lblRemain.Text = string.Empty;
                        txtBarcode.Enabled = true;
                        txtBarcode.Focus();
                        txtQty.Enabled = false;

                        //Кнопки активны - есть собранные данные.
                        btnFinish.Enabled = btnView.Enabled = true;
                    }
                }
        }

        /// <summary>
        /// Shows planned minus collected, for example 10 - 4 = 6. The label is left blank when
        /// there is no task or the task has no planned quantity. The value goes negative once more
        /// was collected than planned, which HandleQty permits when EnableQtyControl is off.
        /// </summary>
        private void ShowRemainingQty()
        {
            if (_currentTask == null) return;
            //lblRemain - это количество, которое осталось ввести. 
            //Формула: _currentTask.Quantity - _currentTask.CollectedQty

            //Сначала проверим, а нужно ли вообще указывать количество
            if (_currentTask.Quantity <= double.Epsilon)
            {
                //Не нужно указывать количество
                lblRemain.Text = string.Empty;
                return;
            }

            double CollectedQty = _currentTask.CollectedQty;
            double TaskQty = _currentTask.Quantity;

            lblRemain.Text = (TaskQty - CollectedQty).ToString();
        }
            
        /// <summary>
        /// Copies the current task's fields into the boxes, or empties them when there is none. The
        /// quantity depends on the mode: Collect shows the default "1", View shows the task's
        /// CollectedQty, and Edit shows the selected collected item's quantity. _dirtyQty is
        /// cleared last because writing txtQty fires TextChanged, which sets it.
        /// </summary>
        private void ShowRowInfo()
        {
            Task curTask = _currentTask;

            txtBarcode.Text = curTask != null ? curTask.Barcode : string.Empty;
            txtName.Text = curTask != null ? curTask.Name : string.Empty;          
            txtUnit.Text = curTask != null ? curTask.Unit : string.Empty;
            txtGoodsDesc.Text = curTask != null ? curTask.GoodsDescription : string.Empty;
            txtGoodsSeries.Text = curTask != null ? curTask.GoodsSeries : string.Empty;
            txtQuality.Text = curTask != null ? curTask.Quality : string.Empty;
            txtPrice.Text = curTask != null ? curTask.Price.ToString() : string.Empty;
            
            if (_currentState == State.Collect || _currentState == State.View)
            {
                //В режиме сбора и просмотра - используем количество из выбранного задания
                if (curTask == null)
                    txtQty.Text = "1";
                else
                    txtQty.Text = _currentState == State.Collect ? "1" : curTask.CollectedQty.ToString();
            }

            if (_currentState == State.Edit)
            {
                //В режиме редактирования - используем количество из редактируемого задания
                double qty = _collectedItems[_currentCollectedItemIndex].CollectedQty;
                txtQty.Text = qty.ToString();
                // Items with a negative quantity, entered with the minus sign, are shown but not
                // editable.
                if (qty < 0)
                {
                    txtQty.Enabled = false;
                }
                else
                {
                    txtQty.Enabled = true;
                    txtQty.Focus();
                }
            }

            _dirtyQty = false;
        }

        /// <summary>
        /// Parses txtQty and writes it. In Collect the value is added to the task's collected
        /// total, or recorded under the barcode text if there is no task. In Edit it replaces the
        /// selected item's quantity. It returns false, keeping the user on the quantity, on empty
        /// or unparsable input, a typed negative, an over-plan total under EnableQtyControl, a
        /// negative resulting total, or a declined zero.
        /// </summary>
        private bool HandleQty()
        {
            if (string.IsNullOrEmpty(txtQty.Text))
                return false;

            //Значение до редактирования
            string oldQty = _currentState == State.Collect ? string.Empty : _collectedItems[_currentCollectedItemIndex].CollectedQty.ToString();

            //Получим новое значение Quantity из строки
            double Qty;
            try
            {
                string QtyStr = txtQty.Text.Trim();
                //Главное - привести знак разделителя к такому же, как в CultureInfo.CurrentCulture - потом все пройдет.                
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
                // Both '.' and ',' become the culture's decimal separator, so "2.5" and "2,5" both
                // parse as 2.5. Input holding both characters gets two separators and ends in the
                // error message.
                QtyStr = QtyStr.Replace(".", ci.NumberFormat.NumberDecimalSeparator);
                QtyStr = QtyStr.Replace(",", ci.NumberFormat.NumberDecimalSeparator);
                Qty = double.Parse(QtyStr);

                // This throw lands in the catch below, so a negative number shows the same "enter
                // a correct quantity" message as text that does not parse.
                if (Qty < 0)
                    throw new Exception(BraroLin.Common.Translation.TranslationTools.Translate("В поле 'Количество' было введно отрицательное число."));

                // The sign toggle applies only when adding in Collect, never to an edited item.
                if (_currentState == State.Collect && !_positiveInput)
                    Qty = -Qty;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Введите корректное количество."), this.Text, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                _qtyChangedByUser = true;
                txtQty.Text = oldQty;
                return false;
            }

            // Zero in Collect writes nothing. Yes returns true, so the caller clears the form as
            // after a save and waits for a new barcode, while No keeps the user on the quantity.
            if (Qty == 0 && _currentState == State.Collect)
            {
                //Ввод ШК
                if ((System.Windows.Forms.MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Перейти на считывание нового штрихкода без сохранения?"), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)) == DialogResult.No)
                    return false;
                else
                    return true;
            }

            //Выделим приросток
            double DiffQty = Qty;

            //Переоценим QTY
            double NewQty = Qty;
            // NewQty is the task total the write would produce. In Collect it is the entry plus
            // CollectedQty. In Edit it is CollectedQty minus the item's old value plus the new
            // one: a total of 7 with an item of 3 edited to 5 gives 9, which is rejected if the
            // plan is 8 and control is on.
            if (_currentTask != null)
            {
                //Есть задание
                if (_currentState == State.Collect) //Добавление
                    NewQty += _currentTask.CollectedQty;
                else
                    NewQty += _currentTask.CollectedQty - _collectedItems[_currentCollectedItemIndex].CollectedQty;

                //Проверка количества
                if (Settings.EnableQtyControl && _currentTask.Quantity > double.Epsilon && NewQty > _currentTask.Quantity)
                {
                    MessageBox.Show(string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Новое количество {0} превышает заданное ({1})!"), NewQty, _currentTask.Quantity), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    _qtyChangedByUser = false;
                    txtQty.Text = oldQty;
                    return false;
                }
                else if (NewQty < 0)
                {
                    MessageBox.Show(string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Новое количество ({0}) меньше нуля!"), NewQty), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    _qtyChangedByUser = false;
                    txtQty.Text = oldQty;
                    return false;
                }
            }
            else if (_currentState == State.Collect)
            {
                //Задания нет - неизвестный ШК.
                //Вычислим количество по ШК
                NewQty += _DL.GetCollectedQty(txtBarcode.Text);

                if (NewQty < 0)
                {
                    MessageBox.Show(string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Новое количество ({0}) меньше нуля!"), NewQty), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    _qtyChangedByUser = false;
                    txtQty.Text = oldQty;
                    return false;
                }
            }

            //Если все сошлось - запишем.
            if (_currentState == State.Collect)
            {
                //При сборе - добавляем собранное количество
                BraroLin.Common.Performance.MeasureOneToDebugConsole(
                    "Task.AddCollected",
                    delegate
                    {
                        if (_currentTask == null)
                            ObjectModel.Task.AddCollected(_DL, null, txtBarcode.Text, DiffQty);
                        else
                            _currentTask.AddCollected(DiffQty);
                    });
            }
            else
            {
                //При редактировании
                BraroLin.Common.Performance.MeasureOneToDebugConsole(
                    "CollectedItem.set_CollectedQty",
                    delegate
                    {
                        _collectedItems[_currentCollectedItemIndex].CollectedQty = DiffQty;
                    });
            }

            //Обновим собранное количество
            BraroLin.Common.Performance.MeasureOneToDebugConsole(
                "Task.RefreshCollectedQty",
                delegate
                {
                    // Reloads CollectedQty so ShowRemainingQty and the next HandleQty see the
                    // value just written.
                    if(_currentTask != null)
                        _currentTask.RefreshCollectedQty();
                });

            _dirtyQty = false;
            btnSave.Enabled = false;

            // Returns the sign toggle to "+" after each successful minus entry.
            if (!_positiveInput)
                btnSign_Click(btnSign, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Closes only after any pending quantity is saved or discarded. It shows the main form
        /// again, then hides and closes this one, and the Closed handler disposes the DataLayer.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            try
            {
                if (!AskForSave())
                {
                    txtQty.Focus();
                    return;
                }

                _allowClosing = true;
                Common.MainForm.Show();
                this.Hide();
                this.Close();
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnFinish_Click", ex);
            }
        }

        /// <summary>
        /// Enters View. The first collected row id is fetched synchronously so a row appears at
        /// once; the full id list loads in the background. SwitchToTask runs before the worker is
        /// created, so this first step uses the one-element array.
        /// </summary>
        private void btnView_Click(object sender, System.EventArgs e)
        {
            try
            {
                _collectedDataRowIds = null;
                _loadCollectedDataRowIds = null;

                // A cancelled or failed save leaves the user editing the quantity and stays in the
                // current mode.
                if (!AskForSave())
                {
                    //Визуальный интерфейс должен был перейти в режим Ред. В нем надо
                    // вернуть фокус на Количество
                    txtQty.Focus();
                    txtQty.Enabled = true;
                    txtBarcode.Enabled = false;
                    return;
                }

                //Получим первую собранную строку
                int? firstRowId = null;
                BraroLin.Common.Performance.MeasureOneToDebugConsole(
                    "DataLayer.GetFirstTaskBarcodeWithCollectedData",
                    delegate
                    {
                        firstRowId = _DL.GetFirstCollectedDataRowId();
                    }
                );

                // Without any collected row there is nothing to view, so the form stays in
                // Collect.
                if (firstRowId.HasValue)
                {
                    _collectedDataRowIds = new int[] { firstRowId.Value };
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Нет собранных данных."), BraroLin.Common.Translation.TranslationTools.Translate("Просмотр невозможен"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return;
                }

                SetState(State.View);

                //Первый переход будет вперед - UP
                _currentCollectedTaskIndex = -1;

                //Перейдем к первой собранной строке
                SwitchToTask(SwitchMode.Forward);

                //В фоне загрузим все идентификаторы собранных строк
                _loadCollectedDataRowIds = new BraroLin.Common.AsyncWorker(
                    delegate
                    {
                        BraroLin.Common.Performance.MeasureOneToDebugConsole(
                            "DataLayer.GetTasksBarcodesWithCollectedData",
                            delegate
                            {
                                _collectedDataRowIds = _DL.GetCollectedRowIds();
                            });
                    }
                );
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnView_Click", ex);
            }
        }

        /// <summary>
        /// Applies the button table for the new mode. Collect shows Finish, View and the sign
        /// button. View shows previous, next, edit, the table button and the control box, and makes
        /// the quantity read-only. Edit shows previous, next, a disabled Save and the
        /// return-to-view button. Entering Edit needs a non-null _currentTask, because it loads
        /// that task's collected items.
        /// </summary>
        private void SetState(State NewState)
        {
            //Настроим кнопки
            
            //Иначе кнопки перерисовываются не синхронно
            this.Refresh();
            
            _currentState = NewState;
            //Видимости
            btnFinish.Visible = false;
            btnView.Visible = false;
            btnSign.Visible = false;
            btnNextRow.Visible = btnPrevRow.Visible = btnEdit.Visible = btnSave.Visible = btnView2.Visible = btnCollectedDataTable.Visible = false;
            //Доступности
            btnFinish.Enabled = btnFinish.Visible = btnView.Enabled = btnView.Visible = btnSign.Visible = _currentState == State.Collect;
            btnNextRow.Enabled = btnNextRow.Visible = btnPrevRow.Enabled = btnPrevRow.Visible = _currentState == State.View || _currentState == State.Edit; 
            btnEdit.Enabled = btnEdit.Visible = _currentState == State.View; 
            btnCollectedDataTable.Enabled = btnCollectedDataTable.Visible = _currentState == State.View;
            btnSave.Visible = btnView2.Enabled = btnView2.Visible = _currentState == State.Edit;
            btnSave.Enabled = false;

            txtQty.ReadOnly = _currentState == State.View;
            this.ControlBox = _currentState == State.View;
            this.MinimizeBox = this.MaximizeBox = false;

            switch (NewState)
            {
                case State.Collect:
                    this.Text = BraroLin.Common.Translation.TranslationTools.Translate("Сбор данных");
                    lblRemain.Text = "";
                    break;
                case State.View:
                    this.Text = BraroLin.Common.Translation.TranslationTools.Translate("Просмотр данных");
                    break;
                case State.Edit:
                    // Both flags are set so the quantity that ShowRowInfo loads next does not
                    // count as a user change and does not enable Save.
                    _enteringEditMode = true;
                    _qtyChangedByUser = true;
                    BraroLin.Common.Performance.MeasureOneToDebugConsole(
                        "Task.GetCollectedRows",
                        delegate
                        {
                            _collectedItems = _currentTask.GetCollectedRows();
                        });
                    this.Text = "Ред." + " (1 " + BraroLin.Common.Translation.TranslationTools.Translate("из") + " " + _collectedItems.Length + ")";
                    _currentCollectedItemIndex = 0;

                    break;
            }

            Program.MaximizeWindow(this);
        }

        /// <summary>
        /// In Edit, a pending change is resolved before leaving the current item. The move itself
        /// happens in SwitchToTask, and F1 reaches this handler as well.
        /// </summary>
        private void btnPrevRow_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (_currentState == State.Edit)
                {
                    if (!AskForSave())
                    {
                        txtQty.Enabled = true;
                        txtQty.Focus();
                        txtQty.SelectAll();
                        txtBarcode.Enabled = false;
                        return;
                    }
                    else //"Дайте две"
                    {
                        txtBarcode.Enabled = false;
                        txtQty.Enabled = true;
                        txtQty.Focus();
                        txtQty.SelectAll();
                    }
                }
                SwitchToTask(SwitchMode.Back);
                txtQty.Focus();
                txtQty.SelectAll();
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnPrevRow_Click", ex);
            }
        }

        /// <summary>
        /// Mirror of btnPrevRow_Click for the forward direction; F2 also calls it.
        /// </summary>
        private void btnNextRow_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (_currentState == State.Edit)
                {
                    if (!AskForSave())
                    {
                        txtQty.Enabled = true;
                        txtQty.Focus();
                        txtQty.SelectAll();
                        txtBarcode.Enabled = false;
                        return;
                    }
                    else //"Дайте две".
                    {
                        txtBarcode.Enabled = false;
                        txtQty.Enabled = true;
                        txtQty.Focus();
                        txtQty.SelectAll();
                    }
                }
                SwitchToTask(SwitchMode.Forward);
                txtQty.Focus();
                txtQty.SelectAll();
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnNextRow_Click", ex);
            }
        }

        /// <summary>
        /// Moves one step with wraparound. In View it walks _collectedDataRowIds and loads the task
        /// for that row id. In Edit it walks the current task's _collectedItems and updates the
        /// title. With 3 entries, forward from index 2 goes to 0 and back from index 0 goes to 2,
        /// while an index of -1 marks the first call and goes to 0.
        /// </summary>
        private void SwitchToTask(SwitchMode mode)
        {
            if (!(_currentState == State.View || _currentState == State.Edit))
                return;

            //Нужно дождаться _loadCollectedDataRowIds, если он выполняется
            if (_loadCollectedDataRowIds != null)
            {
                // Blocks until the background load finishes, so navigation uses the full id list
                // instead of the one-element starting array.
                _loadCollectedDataRowIds.Wait();
            }

            if (_collectedDataRowIds.Length == 0)
            {
                return;
            }

            if (_currentState == State.View)
            {
                if (_currentCollectedTaskIndex != -1)
                {
                    //Добавим
                    if (mode == SwitchMode.Forward)
                    {
                        if (_currentCollectedTaskIndex + 1 <= _collectedDataRowIds.Length - 1)
                        {
                            if (CanChangeTaskIndex(_currentState)) _currentCollectedTaskIndex++;
                        }
                        else
                            _currentCollectedTaskIndex = 0;
                    }
                    else if (_currentCollectedTaskIndex - 1 >= 0)
                    {
                        //Уменьшим
                        if (CanChangeTaskIndex(_currentState))
                            _currentCollectedTaskIndex--;
                    }
                    else
                        _currentCollectedTaskIndex = _collectedDataRowIds.Length - 1;
                }
                else
                    //Первое обращение
                    _currentCollectedTaskIndex = 0;

                BraroLin.Common.Performance.MeasureOneToDebugConsole(
                    "DataLayer.GetTask",
                    delegate
                    {
                        _currentTask = _DL.GetTaskByCollectedRowId(_collectedDataRowIds[_currentCollectedTaskIndex], false);
                    });
            }

            //Если редактирование, переключаемся между собранными строками задания.
            if (_currentState == State.Edit)
            {
                if (_currentCollectedItemIndex != -1)
                {
                    //Добавим
                    if (mode == SwitchMode.Forward)
                    {
                        if (_currentCollectedItemIndex + 1 <= _collectedItems.Length - 1)
                        {
                            _currentCollectedItemIndex++;
                        }
                        else
                            _currentCollectedItemIndex = 0;
                    }
                    else if (_currentCollectedItemIndex - 1 >= 0)
                    {
                        //Уменьшим
                        _currentCollectedItemIndex--;
                    }
                    else
                        _currentCollectedItemIndex = _collectedItems.Length - 1;
                }
                else
                    //Первое обращение
                    _currentCollectedItemIndex = 0;

                // Title shows the 1-based position, such as "Ред. (2 из 5)" for the second of five
                // items.
                Text = string.Format(BraroLin.Common.Translation.TranslationTools.Translate("Ред. ({0} из {1})"), _currentCollectedItemIndex + 1, _collectedItems.Length);
            }

            //Запомним состояние QtyChanged
            bool oldQtyChanged = _qtyChangedByUser;

            //Проверим, не отказался ли пользователь от записи в режиме редактирования
            if (!AskForSave())
            {
                txtQty.Enabled = true;
                txtQty.Focus();
                txtBarcode.Enabled = false;
                _qtyChangedByUser = oldQtyChanged;
                return;
            }

            if (_currentState == State.Collect)
            {
                //Количество - в фокус, огурец в соус, рыбку на блюдечко
                txtQty.Enabled = true;
                txtQty.Focus();

                //Ввод ШК - не активен
                txtBarcode.Enabled = false;

                //Кнопки - неактивны
                btnFinish.Enabled = btnView.Enabled = false;
            }

            // Suppresses Save enabling for the quantity ShowRowInfo writes; the saved flag value
            // is restored at the end.
            _qtyChangedByUser = false;
            ShowRowInfo();
            ShowRemainingQty();

            //В режиме сбора стираем введенное, в остальных случаях - оставляем:
            if (_currentState == State.Collect)
            {
                txtQty.SelectAll();
            }

            //Обработаем пошаманенные флаги
            _qtyChangedByUser = oldQtyChanged;
        }

        /// <summary>
        /// Returns true in View and Edit; any other mode is logged as an error and reported in a
        /// message box.
        /// </summary>
        private bool CanChangeTaskIndex(State curState)
        {
            if(!((curState == State.View) || (curState == State.Edit)))
            {
                _log.Error("Недопустимый режим при просмотре заданий.");
                System.Windows.Forms.MessageBox.Show("Недопустимый режим при просмотре заданий.", BraroLin.Common.Translation.TranslationTools.Translate("Ошибка"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when there is no task, nothing unsaved, the user chose No, which discards
        /// the change, or chose Yes and HandleQty succeeded. Cancel, or a failed save, returns
        /// false, and callers then keep focus on the quantity. A pending quantity for an unknown
        /// barcode never prompts, because _currentTask is null then.
        /// </summary>
        private bool AskForSave()
        {
            if (_currentTask == null)
                return true;
            //Если есть несохраненные данные, функция спросит, что выполнить
            if (_dirtyQty && (_currentState == State.Edit || _currentState == State.Collect))
            {
                DialogResult dr = MessageBox.Show(BraroLin.Common.Translation.TranslationTools.Translate("Сохранить изменённое количество?"), this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                
                switch (dr)
                {
                    case DialogResult.Yes:
                        return HandleQty();
                    case DialogResult.No:
                        //Отбрасываем изменения
                        _dirtyQty = false;
                        btnSave.Enabled = false;
                        return true;
                    default:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any change marks the quantity as unsaved. Save is enabled only for a non-empty value
        /// typed by the user outside the first load after entering Edit. Both suppression flags are
        /// reset afterwards, so they cover one change only.
        /// </summary>
        private void txtQty_TextChanged(object sender, EventArgs e)
        {            
            _dirtyQty = true;

            if (string.IsNullOrEmpty(txtQty.Text))
                btnSave.Enabled = false;
            else if (_qtyChangedByUser && !_enteringEditMode)
            {
                btnSave.Enabled = true;
            }

            //Сохранять имеет смысл только при вводе количества с клавиатуры, а не при переключении заданий
            _enteringEditMode = false;
            _qtyChangedByUser = true;
        }

        /// <summary>
        /// Commits the edited item. On success it returns to View, and on failure it keeps the user
        /// in the quantity box. Either way it refreshes the task total and redraws the fields for
        /// the resulting mode.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                //Запишем изменения в количестве и закроем форму ввода
                if (HandleQty())
                {
                    SetState(State.View);
                    txtBarcode.Enabled = true;
                    txtBarcode.Focus();
                    txtQty.Enabled = false;
                    ShowRemainingQty();
                }
                else
                {
                    txtQty.Enabled = true;
                    txtQty.Focus();
                    txtBarcode.Enabled = false;
                }

                BraroLin.Common.Performance.MeasureOneToDebugConsole(
                    "Task.RefreshCollectedQty",
                    delegate
                    {
                        _currentTask.RefreshCollectedQty();
                    }
                );

                ShowRowInfo();

            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnSave_Click", ex);
            }
        }

        /// <summary>
        /// Editing works on the collected items of the task shown in View, so nothing happens
        /// without one.
        /// </summary>
        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (_currentTask == null)
                    return;
                SetState(State.Edit);
                ShowRowInfo();

                txtQty.Enabled = true;
                txtQty.Focus();
                txtQty.SelectAll();
                txtBarcode.Enabled = false;
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnEdit_Click", ex);
            }
        }

        /// <summary>
        /// Leaves Edit for View once any pending change is saved or discarded, showing the task's
        /// refreshed total and remainder.
        /// </summary>
        private void btnView2_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (!AskForSave())
                {
                    //Не разрешили сохранить, но вернуться нужно
                    txtQty.Enabled = true;
                    txtQty.Focus();
                    txtQty.SelectAll();
                    txtBarcode.Enabled = false;
                    return;
                }
                else //"Дайте две"
                {
                    txtQty.Enabled = false;
                    txtBarcode.Enabled = true;
                    txtBarcode.Focus();
                    SetState(State.View);
                    ShowRowInfo();
                    ShowRemainingQty();
                }
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnView2_Click", ex);
            }
        }

        /// <summary>
        /// Disposes the DataLayer received in the constructor, so each instance of this form ends
        /// its use.
        /// </summary>
        private void frmCollecting_Closed(object sender, EventArgs e)
        {
            //Закрываем БД.
            _DL.Dispose();
        }

        /// <summary>
        /// Digits, ',' and '.' and control keys such as Backspace pass. The minus key is blocked,
        /// so negative entries go through btnSign.
        /// </summary>
        private void txtQty_KeyPress(object sender, KeyPressEventArgs e)
        {
            //Разрешаем вводить только цифры, разделители "," и "." и управляющие символы
            if (!(Char.IsDigit(e.KeyChar)) && e.KeyChar != ',' && e.KeyChar != '.' && !(Char.IsControl(e.KeyChar)))
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Toggles the sign applied by HandleQty in Collect and mirrors it in the button caption,
        /// then returns focus to the quantity with its text selected.
        /// </summary>
        private void btnSign_Click(object sender, EventArgs e)
        {
            if (_positiveInput)
            {
                _positiveInput = false;
                btnSign.Text = "-";
            }
            else
            {
                _positiveInput = true;
                btnSign.Text = "+";
            }

            //Фокус на qty
            txtQty.Focus();
            txtQty.SelectAll();
        }

        /// <summary>
        /// Opens the table of collected rows as a modal dialog over the same DataLayer and disposes
        /// it when closed.
        /// </summary>
        private void btnCollectedDataTable_Click(object sender, EventArgs e)
        {
            //Хотим получить доступ к списку собранных строк.
            try
            {
                using (var f = new frmCollectedData(_DL))
                {
                    f.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LocalLog.HandleException(_log, "frmCollecting.btnCollectedDataTable_Click", ex);
            }
            return;
        }

        /// <summary>
        /// Modes of the form; SetState maps each one to its set of buttons and title.
        /// </summary>
        private enum State
        {
            Collect = 0,
            View = 1,
            Edit = 2,
        }

        /// <summary>
        /// Direction for SwitchToTask: Forward wraps from the last entry to the first, and Back
        /// wraps from the first entry to the last.
        /// </summary>
        private enum SwitchMode
        {
            Forward = 0,
            Back = 1,
        }
    }
}
