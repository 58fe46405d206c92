/*
 * Windows Forms screen for collecting goods by barcode against task rows, and for viewing and
 * correcting what has been collected. The form runs in three modes (Collect, View, Edit), switched
 * only through SetState, which also sets the buttons, the title and whether the quantity box is
 * read-only. In Collect mode, a barcode from the scanner or the barcode box goes to
 * HandleBarcodeReading. That method looks up task rows through the DataLayer, shows the chosen row
 * and moves focus to the quantity box; HandleQty then parses, checks and records the quantity.
 * View mode steps through collected row ids, which load in the background, and Edit mode steps
 * through the collected items of the current task. AskForSave guards every move away from an
 * unsaved quantity.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;
using log4net.Config;

using BraroLin.Common;
using BraroLin.Common.Translation;

using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using BraroLin.Logging.Circular;

namespace BraroLin.Sertify1CWin.MobileClient
{
	/// <summary>
	/// Owns the DataLayer passed to its constructor: OnClosed disposes it, so the caller must not
	/// use it after this form closes.
	/// </summary>
	internal class CollectingByItemIdForm : Form
	{
		#region Nested types

		/// <summary>
		/// Collect adds scanned quantities, View browses collected rows with a read-only quantity,
		/// and Edit corrects single collected items of the shown task.
		/// </summary>
		private enum State
		{
			Collect = 0,
			View = 1,
			Edit = 2,
		}

		/// <summary>
		/// Direction for SwitchToTask; in both directions the position wraps around at the ends of
		/// the list.
		/// </summary>
		private enum SwitchMode
		{
			Forward = 0,
			Back = 1,
		}

		#endregion


		#region Fields
		
		private ILog _log = LogManager.GetLogger("CollectingByItemIdForm");

		/// <summary>
		/// Change this only through SetState, so that the buttons and the quantity box follow the
		/// mode.
		/// </summary>
		private State _currentState;
		/// <summary>
		/// Toggled by btnSign. While false, Collect-mode quantities are negated, so the entry
		/// subtracts; HandleQty flips it back after each successful save.
		/// </summary>
		private Boolean _positiveInput = true;
		/// <summary>
		/// Set by every change of txtQty and cleared by ShowRowInfo or a successful save;
		/// AskForSave prompts only while it is set.
		/// </summary>
		private Boolean _dirtyQty = false;
		/// <summary>
		/// Cleared around programmatic writes to txtQty so that txtQty_TextChanged does not enable
		/// Save; that handler sets it back to true after each change.
		/// </summary>
		private Boolean _qtyChangedByUser = true;
		/// <summary>
		/// Position in _collectedItems in Edit mode; SetState(Edit) resets it to 0.
		/// </summary>
		private Int32 _currentCollectedItemIndex;
		/// <summary>
		/// Collected rows of _currentTask, loaded when Edit mode is entered.
		/// </summary>
		private CollectedItem[] _collectedItems;
		/// <summary>
		/// Task row on screen; null after a save in Collect mode, or when the barcode matched no
		/// row.
		/// </summary>
		private Task _currentTask;
		private CollectedItem _currentCollectedDataRow;
		/// <summary>
		/// OnClosing cancels every close until Finish or Escape sets this to true.
		/// </summary>
		private Boolean _allowClosing = false;
		private DataLayer _DL;
		/// <summary>
		/// Position in _collectedDataRowIds in View mode; -1 makes the next SwitchToTask show index
		/// 0.
		/// </summary>
		private Int32 _currentCollectedTaskIndex;
		/// <summary>
		/// Ids of collected rows for View mode; holds only the first id until the background load
		/// replaces the array.
		/// </summary>
		private Int32[] _collectedDataRowIds;
		/// <summary>
		/// Background loader of the full id list; SwitchToTask waits on it before it reads
		/// _collectedDataRowIds.
		/// </summary>
		private AsyncWorker _loadCollectedDataRowIds;
		/// <summary>
		/// Set by SetState(Edit) so that the first text change after entering Edit does not enable
		/// Save.
		/// </summary>
		private Boolean _enteringEditMode = false;

		#endregion


		#region Controls

		private IContainer components;
		private Label lblBarcode;
		private TextBox txtBarcode;
		private Label lblName;
		private TextBox txtName;
		private Label lblUnit;
		private TextBox txtUnit;
		private Label lblGoodsDesc;
		private TextBox txtGoodsDesc;
		private Label lblGoodsSeries;
		private TextBox txtGoodsSeries;
		private Label lblQuality;
		private TextBox txtQuality;
		private Label lblPrice;
		private TextBox txtPrice;
		private Label lblQty;
		private TextBox txtQty;
		private Button btnFinish;
		private Button btnView;
		/// <summary>
		/// Raises BarcodeRead for scanner input, which OnBarcodeRead passes to the same handler as
		/// typed barcodes.
		/// </summary>
		private Barcode.BarcodeConsumer barcodeConsumer;
		private Button btnNextRow;
		private Button btnPrevRow;
		private Button btnEdit;
		private Button btnView2;
		private Button btnSave;
		private Button btnSign;
		private Label lblRemain;
		private Label label1;
		private TextBox itemIdTextBox;
		private Label itemIdLabel;

		#endregion


		#region Constructors

		/// <summary>
		/// Stores the data layer for all lookups and writes; it is disposed when the form closes.
		/// </summary>
		public CollectingByItemIdForm(DataLayer dl)
		{
			_DL = dl;

			// Must run before translation, since it creates the controls that are translated.
			InitializeComponent();

			TranslationTools.TranslateForm(this
				, btnPrevRow
				, btnNextRow
				, btnSign
				);
		}

		#endregion


		#region Form Methods

		// загрузка формы
		private void OnLoad(object sender, EventArgs e)
		{
			try
			{
				Program.MaximizeWindow(this);

				// выровнить кнопки по верху
				btnPrevRow.Top = btnNextRow.Top = btnEdit.Top
					= btnSave.Top = btnView2.Top = btnFinish.Top;

				// Sets the start mode. The assignment above puts all mode buttons on btnFinish's
				// top, so the buttons visible in each mode share one row.
				SetState(State.Collect);
			}
			catch (Exception ex)
			{
				// A failure during loading is logged, then a close is attempted.
				LocalLog.HandleException(_log, "frmCollecting.OnLoad", ex);
				Close();
			}
		}

		// пользователь закрывает форму
		private void OnClosing(object sender, CancelEventArgs e)
		{
			try
			{
				// Closing is cancelled unless _allowClosing is set. ControlBox is on only in View,
				// and there the close box returns to Collect instead of closing.
				e.Cancel = !_allowClosing;
				if (!_allowClosing && _currentState == State.View)
				{
					// просто закрыть окно нельзя, нужно предвариетльно перейти в обычный режим
					SetState(State.Collect);
					// Clears the shown row and returns to barcode entry with the quantity box
					// locked.
					_currentTask = null;
					ShowRowInfo();
					txtBarcode.Enabled = true;
					txtBarcode.Focus();
					txtQty.Enabled = false;
				}
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnClosing", ex);
			}
		}

		// форма обрабатывает нажатия кнопок
		// в других контролах, когда нужно, добавляет перехват с "e.Handled = true;",
		// иначе система привела бы к ошибкам интерфейса при передвижении по списку
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// если контрол - текстбокс - не отмечен флагом "Multiline", то в нём отключаются
			// некоторые контекстные клавиши, которые мы обрабатываем на верхнем уровне
			// здесь (напр. - "Enter", "Esc" и "F2").
			try
			{
				// переходим в обычный режим только из режима просмотра собранного состояния
				if (e.KeyCode == Keys.Escape && e.Modifiers == Keys.None)
				{
					// Escape leaves View for Collect. In Collect it closes the form only while
					// Finish is enabled, which is not the case while a scanned row waits for its
					// quantity.
					if (_currentState == State.View)
					{
						// просто закрыть окно нельзя, нужно предвариетльно перейти в обычный режим
						e.Handled = true;
						SetState(State.Collect);
						_currentTask = null;
						ShowRowInfo();
						txtBarcode.Focus();
					}
					else if (_currentState == State.Collect && btnFinish.Enabled)
					{
						// завершить(закрыть) форму
						e.Handled = true;
						// Must be set before Close, so that OnClosing lets the close through.
						_allowClosing = true;
						// Brings back the main form before this one is hidden and closed.
						Common.MainForm.Show();
						Hide();
						Close();
					}
				}
				else if (_currentState == State.View ||
					_currentState == State.Edit)
				{
					// передвижение по спику у собранных
					if (e.KeyCode == Keys.F1 && e.Modifiers == Keys.None)
					{
						// F1 and F2 step to the previous or next row in View and Edit modes, the
						// same as the arrow buttons.
						e.Handled = true;
						OnPrevRowButtonClick(btnPrevRow, EventArgs.Empty);
					}
					else if (e.KeyCode == Keys.F2 && e.Modifiers == Keys.None)
					{
						e.Handled = true;
						OnNextRowButtonClick(btnNextRow, EventArgs.Empty);
					}
				}
				else if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
				{
					// KeyPreview is on, so Enter reaches this handler first; typed barcodes are
					// processed the same way as scanned ones.
					if (txtBarcode.Focused)
					{
						e.Handled = true;
						// сохраняем нажатый штрихкол
						HandleBarcodeReading(txtBarcode.Text);
					}
					else if (txtQty.Focused)
					{
						// Enter in the quantity box goes through the quantity box's own save
						// handler.
						OnQtyTextBoxKeyDown(txtQty, e);
					}
				}
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnKeyDown", ex);
			}
		}

		// в штрихкоде нажали клавишу
		private void OnTxtBarcodeKeyDown(object sender, KeyEventArgs e)
		{
			// обработано в OnKeyDown
		}

		// сканер считал штрихкод
		private void OnBarcodeRead(object sender, Barcode.BarcodeReadEventArgs e)
		{
			try
			{
				// Scanner input takes the same path as Enter in the barcode box.
				HandleBarcodeReading(e.Barcode);
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnBarcodeRead", ex);
			}

		}

		#endregion


		#region Methods

		// этот метод выполняется когда на форме вводят или считывают штрихкод
		// и обрабатывает его (штрихкод).
		// текущий штрихкод обрабатывается так, что информация о строке документа, ему соответствующей,
		// либо заполняется очередное полe ввода данных, либо просто отображается на форму.
		private void HandleBarcodeReading(String barcode)
		{
			// Barcodes are ignored in View and Edit modes; only Collect handles them.
			if (_currentState == State.View ||
				_currentState == State.Edit)
			{
				return;
			}

			// Each early exit below restores this value, so a rejected scan leaves the user-edit
			// flag as it was.
			Boolean prevChange = _qtyChangedByUser;

			if (String.IsNullOrEmpty(barcode))
			{
				return;
			}

			// A disabled barcode box means a scanned row is still waiting for its quantity, so the
			// new scan is dropped.
			if (!txtBarcode.Enabled && _currentState != State.Edit)
			{
				_qtyChangedByUser = prevChange;
				return;
			}

			// An unsaved quantity must be saved or discarded first; on Cancel or a failed save,
			// focus stays in the quantity box.
			if (!AskForSave())
			{
				txtQty.Enabled = true;
				txtQty.Focus();
				txtBarcode.Enabled = false;
				_qtyChangedByUser = prevChange;
				return;
			}

			Task prevTask = _currentTask;

			IList<Task> tasks = new List<Task>();

			// tasks starts as an empty list, and GetTasks replaces it inside the timing wrapper.
			Performance.MeasureOneToDebugConsole("DataLayer.GetTasks", () =>
			{
				tasks = _DL.GetTasks(barcode);
			});

			// Several task rows share the barcode, so the user picks one. Whatever SelectedTask
			// returns becomes current, and a null result takes the not-found path below.
			if (tasks.Count > 1)
			{
				using (SelectLineForm slf = new SelectLineForm(tasks))
				{
					slf.ShowDialog();
					_currentTask = slf.SelectedTask;
				}
			}
			if (tasks.Count == 1)
			{
				_currentTask = tasks[0];
			}
			if (tasks.Count == 0)
			{
				_currentTask = null;
			}

			// No row matched. Unless unknown barcodes are allowed, the user is warned and the
			// previous row and barcode entry are restored. Otherwise the process continues with a
			// null task, and the quantity is then stored against the raw barcode.
			if (_currentTask == null)
			{
				ShowRowInfo();
				// Если задача не найдена и мы не в режиме новых строк, то снова переходим в режим ввода штрихкода
				if (!Settings.AllowUnknownBarcodes)
				{
					MessageBox.Show(String.Format(TranslationTools.Translate("Штрихкод {0} в задаче не найден!"), barcode), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					_currentTask = prevTask;
					txtBarcode.Enabled = true;
					txtBarcode.Focus();
					txtQty.Enabled = false;
					ShowRowInfo();
					_qtyChangedByUser = prevChange;
					return;
				}
			}

			Boolean noBarcode = _currentState != State.Collect;
			if (noBarcode)
			{
				Performance.MeasureOneToDebugConsole("DataLayer.HasCollectedRows",
				delegate
				{
					noBarcode &= !_DL.HasCollectedRows(barcode);
				});
			}

			if (noBarcode)
			{
				MessageBox.Show(String.Format(TranslationTools.Translate("Штрихкод {0} в задаче не найден!"), barcode), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				_qtyChangedByUser = prevChange;
				return;
			}

			// Locks barcode entry, Finish and View until the quantity is saved or dropped.
			if (_currentState == State.Collect || _currentState == State.Edit)
			{
				txtQty.Enabled = true;
				txtQty.Focus();
				txtBarcode.Enabled = false;
				btnFinish.Enabled = btnView.Enabled = false;
			}

			// выводим информацию о найденном штрихкоде
			_qtyChangedByUser = false;
			// The flag was cleared just above, so this write of the default quantity does not
			// count as a user edit.
			ShowRowInfo();
			// выводим информацию об оставшемся кол-ве
			ShowRemainingQty();

			if (_currentTask == null)
			{
				// ShowRowInfo blanked the barcode box for a null task. The scanned code is put
				// back because HandleQty stores unknown barcodes from this text.
				txtBarcode.Text = barcode;
			}

			if (_currentState == State.Collect || _currentState == State.Edit)
			{
				// Selecting the text lets the next keystroke replace the default "1".
				txtQty.SelectAll();
			}
			_qtyChangedByUser = prevChange;

			// если мы в режиме сборки данных и включен
			// режим автосохранения кол-ва, то сохраняем штрихкод и кол-во
			if (_currentState == State.Collect && Settings.AutoSaveQty)
			{
				// With AutoSaveQty, the default quantity of 1 (or -1 with the minus sign) is saved
				// right away. The form then returns to barcode entry, so each scan counts one
				// unit.
				if (HandleQty())
				{
					_currentTask = null;
					_qtyChangedByUser = true;
					ShowRowInfo();
					lblRemain.Text = "";

					// переходим в режим сканирования следующего штрихкода
					txtBarcode.Enabled = true;
					txtBarcode.Focus();
					txtQty.Enabled = false;

					// активируем кнопки "финиш" и "просмотр"
					btnFinish.Enabled = btnView.Enabled = true;
				}
			}
		}

		// показывает оставшееся количество
		private void ShowRemainingQty()
		{
			// Leaves the label as it is when no row is shown.
			if (_currentTask == null)
			{
				return;
			}

			// A target of zero or below means no required quantity, so nothing remains to show.
			if (_currentTask.Quantity <= Double.Epsilon)
			{
				lblRemain.Text = String.Empty;
				return;
			}

			Double collected = _currentTask.CollectedQty;
			Double required  = _currentTask.Quantity;

			// For example, with 10 required and 3.5 collected, the label shows "6.5".
			lblRemain.Text = (required - collected).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		// отображает на форму найденного
		private void ShowRowInfo()
		{
			// _currentTask может быть null
			Task task = _currentTask;

			// A null task blanks every field.
			txtBarcode.Text = (task == null) ? String.Empty : task.Barcode;
			itemIdTextBox.Text = (task == null) ? String.Empty : task.ItemId;
			txtName.Text = (task == null) ? String.Empty : task.Name;
			txtUnit.Text = (task == null) ? String.Empty : task.Unit;

			txtGoodsDesc.Text = (task == null) ? String.Empty : task.GoodsDescription;
			txtGoodsSeries.Text = (task == null) ? String.Empty : task.GoodsSeries;
			txtQuality.Text = (task == null) ? String.Empty : task.Quality;
			txtPrice.Text = (task == null) ? String.Empty : task.Price
				.ToString(System.Globalization.CultureInfo.InvariantCulture);

			// Collect shows the default "1" to add. View shows the task's total collected
			// quantity. Edit, below, shows the current item's own quantity.
			if (_currentState == State.Collect || _currentState == State.View)
			{
				if (task == null)
				{
					txtQty.Text = "1";
				}
				else
				{
					txtQty.Text = (_currentState == State.Collect)
						? "1" : task.CollectedQty.ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			if (_currentState == State.Edit)
			{
				Double qty = _collectedItems[_currentCollectedItemIndex].CollectedQty;
				txtQty.Text = qty.ToString(System.Globalization.CultureInfo.InvariantCulture);
				// A negative item is a subtraction entry and cannot be edited here, so the box is
				// disabled.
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

			// Must come after the writes above, because each write to txtQty sets the dirty flag
			// through TextChanged.
			_dirtyQty = false;
		}

		// сохраняет кол-во и заносит в соответствующую запись штрихкод
		// Важно: основой для вычислений является таблица, если бы мы считали
		// остаток на форме, то нам пришлось бы производить проверку на грани ячеек.
		// как результат, присваивание идёт снизу в верх, т.е. CollectedQty += s; ,
		// при этом изначальное кол-во может равняться нулю.
		private Boolean HandleQty()
		{
			// An empty box fails without a message; callers keep focus in the quantity box.
			if (String.IsNullOrEmpty(txtQty.Text))
			{
				return false;
			}

			// запоминаем, что было в кол-ве
			String oldQtyTextBoxValue = (_currentState == State.Collect)
				? String.Empty : _collectedItems[_currentCollectedItemIndex].CollectedQty.ToString(System.Globalization.CultureInfo.InvariantCulture);

			// On rejection the box gets an empty string in Collect, or the item's stored quantity
			// in Edit.
			Double qty;
			try
			{
				String strQty = txtQty.Text.Trim();
				System.Globalization.CultureInfo currentCultureInfo = System.Globalization.CultureInfo.CurrentCulture;
				// Both '.' and ',' become the current culture's decimal separator, so "2.5" and
				// "2,5" both parse as 2.5.
				strQty = strQty.Replace(".", currentCultureInfo.NumberFormat.NumberDecimalSeparator);
				strQty = strQty.Replace(",", currentCultureInfo.NumberFormat.NumberDecimalSeparator);

				qty = Double.Parse(strQty);
				// A typed negative number is rejected. In Collect, the sign comes only from
				// _positiveInput.
				if (qty < 0)
					throw new Exception(TranslationTools.Translate("В поле 'Количество' было введно отрицательное число."));
				if (_currentState == State.Collect && !_positiveInput)
				{
					qty = -qty;
				}
			}
			catch
			{
				// Any parse failure or negative input ends here: the old text is restored and the
				// save fails.
				MessageBox.Show(TranslationTools.Translate("Введите корректное количество."), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				_qtyChangedByUser = true;
				// восстановление старого значения
				txtQty.Text = oldQtyTextBoxValue;
				return false;
			}
			
			// вводим нулевое кол-во и завершаем обработку
			// (не сканируем, сразу выходим)
			if (qty == 0 && _currentState == State.Collect)
			{
				// A zero in Collect stores nothing. Answering Yes returns true, so callers reset
				// for the next barcode as after a save.
				return MessageBox.Show(TranslationTools.Translate("Перейти на считывание нового штрихкода без сохранения?")
					, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
			}

			// diffQty is what gets written: the increment in Collect, the item's new value in
			// Edit. newCollectedQty is the resulting task total, used only for the checks. For
			// example, a total of 3 plus an entry of 2 gives 5; in Edit, a total of 5 with an item
			// changed from 2 to 4 gives 7.
			Double diffQty = qty;
			Double newCollectedQty = qty;

			// изменения затрагивают совобщение: содержащие заданную строку документа
			if (_currentTask != null)
			{
				// новое значение для собранного поля - это старое кол-во + поправка,
				// при этом старое кол-во - это то, которое было в строке таблице(соответствующей В строке документа)
				if (_currentState == State.Collect)
				{
					// если мы вводим новое кол-во собранного(корректировка числа)
					// (колонка происходит в момент перехода: "пт.поля ввода кол-ва -> пт. поля ввода штрихкода")
					newCollectedQty += _currentTask.CollectedQty;
				}
				else
				{
					// если мы просто корректируем кол-во собранного(исправление ошибки)
					// (колонка происходит перед переходом: "пт. просмотра -> пт. редактирования")
					newCollectedQty += _currentTask.CollectedQty - _collectedItems[_currentCollectedItemIndex].CollectedQty;
				}
				

				// если включён контороль кол-в и заданное кол-во не равно нулю
				// и (требуемое кол-во меньше собранного) => выдаём сообщение об ошибке
				if (
					Settings.EnableQtyControl
					&& _currentTask.Quantity > Double.Epsilon
					&& newCollectedQty > _currentTask.Quantity)
				{
					// Reached when quantity control is on, the target is positive and the new
					// total would exceed it; for example, 9 collected of 10 plus an entry of 2
					// gives 11.
					MessageBox.Show(String.Format(TranslationTools.Translate("Новое количество {0} превышает заданное ({1})!"), newCollectedQty, _currentTask.Quantity), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					_qtyChangedByUser = false;
					txtQty.Text = oldQtyTextBoxValue;
					return false;
				}
				// если отриц.
				if (newCollectedQty < 0)
				{
					// A subtraction cannot take the total below zero; for example, 1 collected
					// minus 2 gives -1 and is rejected.
					MessageBox.Show(String.Format(TranslationTools.Translate("Новое количество ({0}) меньше нуля!"), newCollectedQty), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					_qtyChangedByUser = false;
					txtQty.Text = oldQtyTextBoxValue;
					return false;
				}
			}
			// Если мы вводим новое кол-во, то проверяем на отрицательность
			else if (_currentState == State.Collect)
			{
				// For an unknown barcode, the total comes from the data already stored for that
				// barcode text, so subtractions are checked against it.
				newCollectedQty += _DL.GetCollectedQty(txtBarcode.Text);

				// если отриц.
				if (newCollectedQty < 0)
				{
					MessageBox.Show(String.Format(TranslationTools.Translate("Новое количество ({0}) меньше нуля!"), newCollectedQty), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					_qtyChangedByUser = false;
					txtQty.Text = oldQtyTextBoxValue;
					return false;
				}
			}

			// вставляем или корректируем значение в таблице CollectedData
			// исходя из ситуации
			if (_currentState == State.Collect)
			{
				// In Collect, an unknown barcode gets a new record through the static AddCollected
				// with a null task; a known row gets the increment through its own AddCollected.
				Performance.MeasureOneToDebugConsole("Task.AddCollected",
				delegate
				{
					// создаём новую запись
					if (_currentTask == null)
					{
						Task.AddCollected(_DL, null, txtBarcode.Text, diffQty);
					}
					else
					{
						_currentTask.AddCollected(diffQty);
					}
				});
			}
			// корректируем значение в существующей записи
			else
			{
				Performance.MeasureOneToDebugConsole("CollectedItem.set_CollectedQty",
				delegate
				{
					// In Edit, diffQty holds the item's new absolute value, not a difference.
					_collectedItems[_currentCollectedItemIndex].CollectedQty = diffQty;
				});
			}

			Performance.MeasureOneToDebugConsole("Task.RefreshCollectedQty",
			delegate
			{
				if (_currentTask == null)
				{
					return;
				}

				// Re-reads the task's collected total so that ShowRemainingQty and later totals
				// see the write.
				_currentTask.RefreshCollectedQty();
			});

			_dirtyQty = false;
			btnSave.Enabled = false;

			// The minus sign covers one entry: after a successful save, the sign button flips it
			// back to plus.
			if (!_positiveInput)
			{
				OnSignButtonClick(btnSign, EventArgs.Empty);
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Finishing needs any unsaved quantity resolved first; it then returns to the main form.
		/// </summary>
		private void OnFinishButtonClick(object sender, EventArgs e)
		{
			try
			{
				if (!AskForSave())
				{
					txtQty.Focus();
					return;
				}

				// отображение на экран предыдущей формы
				_allowClosing = true;
				Common.MainForm.Show();
				Hide();
				Close();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnFinishButtonClick", ex);
			}
		}

		private void OnViewButtonClick(object sender, EventArgs e)
		{
			try
			{
				// Clears the previous id list and loader, so SwitchToTask does not wait on a stale
				// load.
				_collectedDataRowIds = null;
				_loadCollectedDataRowIds = null;

				if (!AskForSave())
				{
					txtQty.Focus();
					txtQty.Enabled = true;
					txtBarcode.Enabled = false;
					return;
				}

				// Only the first collected id is read at once, so the first row shows without
				// delay. The full list is loaded by the worker created below.
				int? collectedDataRowId = null;
				Performance.MeasureOneToDebugConsole("DataLayer.GetFirstCollectedDataRowId", delegate
					{
						collectedDataRowId = _DL.GetFirstCollectedDataRowId();
					});

				if (collectedDataRowId != null)
				{
					_collectedDataRowIds = new int[] { collectedDataRowId.Value };
				}
				else
				{
					MessageBox.Show(TranslationTools.Translate("Нет собранных данных."),
						TranslationTools.Translate("Просмотр невозможен"), MessageBoxButtons.OK,
						MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
					return;
				}

				SetState(State.View);

				// -1 makes SwitchToTask start at index 0.
				_currentCollectedTaskIndex = -1;
				SwitchToTask(SwitchMode.Forward);

				// Replaces _collectedDataRowIds with all collected row ids; navigation waits on
				// this worker before it uses the array.
				_loadCollectedDataRowIds = new AsyncWorker(
					delegate
					{
						Performance.MeasureOneToDebugConsole("DataLayer.GetTasksItemIdsWithCollectedData"
						, delegate
							{
								_collectedDataRowIds = _DL.GetCollectedRowIds();
							}
						);
					}
				);
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnViewButtonClick", ex);
			}
		}

		/// <summary>
		/// Hides every mode button and repaints first, then shows only the buttons of the new mode.
		/// Collect gets Finish, View and the sign button; View gets the arrows and Edit; Edit gets
		/// the arrows, Save and btnView2.
		/// </summary>
		private void SetState(State NewState)
		{
			_currentState = NewState;

			btnFinish.Visible = false;
			btnView.Visible = false;
			btnSign.Visible = false;

			btnNextRow.Visible = false;
			btnPrevRow.Visible = false;
			btnEdit.Visible = false;
			btnSave.Visible = false;
			btnView2.Visible = false;
			Refresh();

			btnFinish.Enabled = btnFinish.Visible
				= btnView.Enabled = btnView.Visible
				= btnSign.Visible
				= (_currentState == State.Collect);

			btnNextRow.Enabled = btnNextRow.Visible
				= btnPrevRow.Enabled = btnPrevRow.Visible
				= (_currentState == State.View || _currentState == State.Edit);

			btnEdit.Enabled = btnEdit.Visible
				= (_currentState == State.View);

			btnSave.Visible = btnView2.Enabled = btnView2.Visible
				= (_currentState == State.Edit);

			// Save starts disabled in Edit, and txtQty_TextChanged enables it after a user edit.
			btnSave.Enabled = (_currentState != State.Edit);

			txtQty.ReadOnly = (_currentState == State.View);

			// The close box exists only in View, where OnClosing turns it into a return to
			// Collect.
			ControlBox = (_currentState == State.View);
			MinimizeBox = MaximizeBox = false;

			switch (NewState)
			{
				case State.Collect:
					{
						Text = TranslationTools.Translate("Сбор данных");
						
						lblRemain.Text = "";
					}
					break;

				case State.View:
					{
						Text = TranslationTools.Translate("Просмотр данных");
					}
					break;

				case State.Edit:
					{
						// Needs a non-null _currentTask, because its collected rows are loaded
						// here; OnEditButtonClick checks this before switching. The title then
						// shows "(1 из N)" for the first of N items.
						_enteringEditMode = true;
						// выставляем всё, как в первый заход
						_qtyChangedByUser = true;
						Performance.MeasureOneToDebugConsole("Task.GetCollectedRows",
						delegate
						{
							_collectedItems = _currentTask.GetCollectedRows();
						});
						Text = "Ред.";
						Text += " (1 из " + _collectedItems.Length + ")";
						_currentCollectedItemIndex = 0;
					}
					break;
			}

			Program.MaximizeWindow(this);
		}

		private void OnPrevRowButtonClick(object sender, EventArgs e)
		{
			try
			{
				if (_currentState == State.Edit)
				{
					// In Edit, an unsaved item quantity must be resolved before moving; on Cancel
					// the form stays on the current item.
					if (!AskForSave())
					{
						txtQty.Enabled = true;
						txtQty.Focus();
						txtQty.SelectAll();
						txtBarcode.Enabled = false;
						return;
					}

					txtBarcode.Enabled = false;
					txtQty.Enabled = true;
					txtQty.Focus();
					txtQty.SelectAll();
				}

				// SwitchToTask decides from the mode whether to move over tasks or over items.
				SwitchToTask(SwitchMode.Back);

				txtQty.Focus();
				txtQty.SelectAll();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnPrevRowButtonClick", ex);
			}
		}

		private void OnNextRowButtonClick(object sender, EventArgs e)
		{
			try
			{
				if (_currentState == State.Edit)
				{
					// Same guard as for the previous-row button: an unsaved quantity keeps the
					// form on the current item.
					if (!AskForSave())
					{
						txtQty.Enabled = true;
						txtQty.Focus();
						txtQty.SelectAll();
						txtBarcode.Enabled = false;
						return;
					}

					txtBarcode.Enabled = false;
					txtQty.Enabled = true;
					txtQty.Focus();
					txtQty.SelectAll();
				}
				SwitchToTask(SwitchMode.Forward);
				txtQty.Focus();
				txtQty.SelectAll();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnNextRowButtonClick", ex);
			}
		}

		// переход к следующей или предыдущей собранной записи
		private void SwitchToTask(SwitchMode mode)
		{
			// Navigation applies only to View and Edit.
			if (_currentState != State.View && _currentState != State.Edit)
			{
				return;
			}

			if (_loadCollectedDataRowIds != null)
			{
				// Waits so that the full id list, not just the first id, is used for stepping.
				_loadCollectedDataRowIds.Wait();
			}

			if (_collectedDataRowIds.Length == 0)
			{
				return;
			}

			// Moves over collected rows with wraparound. With 3 ids, going forward from index 2
			// gives 0, and going back from index 0 gives 2. The shown task is then reloaded by the
			// row id.
			if (_currentState == State.View)
			{
				// находим следующий Id
				if (_currentCollectedTaskIndex != -1)
				{
					if (mode == SwitchMode.Forward)
					{
						// если следующий нормальный, то выводим его и обновл. индекс
						if (_currentCollectedTaskIndex + 1 <= _collectedDataRowIds.Length - 1)
						{
							if (CanChangeTaskIndex(this._currentState))
							{
								++_currentCollectedTaskIndex;
							}
						}
						// если нет, то выводим первый
						else
						{
							_currentCollectedTaskIndex = 0;
						}
					}
					else
					{
						// если предыдущий нормальный, то выводим его и обновл. индекс
						if (_currentCollectedTaskIndex - 1 >= 0)
						{
							if (CanChangeTaskIndex(this._currentState))
							{
								--_currentCollectedTaskIndex;
							}
						}
						// если нет, то выводим последний
						else
						{
							_currentCollectedTaskIndex = _collectedDataRowIds.Length - 1;
						}
					}
				}
				// первый заход
				else
				{
					_currentCollectedTaskIndex = 0;
				}

				Performance.MeasureOneToDebugConsole("DataLayer.GetTask",
				delegate
				{
					_currentTask = _DL.GetTaskByCollectedRowId(_collectedDataRowIds[_currentCollectedTaskIndex], true);
				});
			}

			// Moves over the current task's collected items with the same wraparound and updates
			// the title, for example "Ред. (2 из 5)".
			if (_currentState == State.Edit)
			{
				if (_currentCollectedItemIndex != -1)
				{
					// если следующий нормальный, то выводим его и обновл. индекс
					if (mode == SwitchMode.Forward)
					{
						if (_currentCollectedItemIndex + 1 <= _collectedItems.Length - 1)
						{
							++_currentCollectedItemIndex;
						}
						// если нет, то выводим первый
						else
						{
							_currentCollectedItemIndex = 0;
						}
					}
					else
					{
						if (_currentCollectedItemIndex - 1 >= 0)
						{
							--_currentCollectedItemIndex;
						}
						else
						{
							_currentCollectedItemIndex = _collectedItems.Length - 1;
						}
					}
				}
				// первый заход
				else
				{
					_currentCollectedItemIndex = 0;
				}

				Text = String.Format(TranslationTools.Translate("Ред. ({0} из {1})"),
					_currentCollectedItemIndex + 1, _collectedItems.Length);
			}

			Boolean prevChange = _qtyChangedByUser;

			// In View this returns true without asking, since AskForSave prompts only in Edit or
			// Collect.
			if (!AskForSave())
			{
				txtQty.Enabled = true;
				txtQty.Focus();
				txtBarcode.Enabled = false;
				_qtyChangedByUser = prevChange;
				return;
			}

			if (_currentState == State.Collect)
			{
				txtQty.Enabled = true;
				txtQty.Focus();
				txtBarcode.Enabled = false;
				btnFinish.Enabled = btnView.Enabled = false;
			}

			// выводим информацию о найденном штрихкоде
			_qtyChangedByUser = false;
			// Shows the newly selected row without counting the write as a user edit.
			ShowRowInfo();
			// выводим информацию об оставшемся кол-ве
			ShowRemainingQty();

			if (_currentState == State.Collect)
			{
				txtQty.SelectAll();
			}
			_qtyChangedByUser = prevChange;
		}

		// можно ли передвигать объекты просмотра собранного
		private Boolean CanChangeTaskIndex(State curState)
		{
			// Outside View and Edit, logs an error, shows a message and refuses the move.
			if (curState != State.View && curState != State.Edit)
			{
				_log.Error("Недопустимый режим при просмотре заданий.");
				MessageBox.Show("Недопустимый режим при просмотре заданий.", TranslationTools.Translate("Ошибка"), MessageBoxButtons.OK,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			return true;
		}

		// нужно ли перед каким-то действием проверить на обновление
		// true - можно продолжать
		// false - нельзя продолжать, обновление не выполнено
		private Boolean AskForSave()
		{
			// если мы в таком состоянии, что не выводим информацию о существующем
			// значилось на форме пустая строка
			if (_currentTask == null)
			{
				return true;
			}

			// Nothing to ask when the quantity is unchanged or the mode is View.
			if (!_dirtyQty || (_currentState != State.Edit && _currentState != State.Collect))
			{
				return true;
			}

			switch (MessageBox.Show(TranslationTools.Translate("Сохранить изменённое количество?"), Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
			{
				case DialogResult.Yes:
					// Yes saves; a failed save returns false, so the caller stays on the quantity.
					return HandleQty();

				case DialogResult.No:
					// No drops the edit, and the caller goes on.
					_dirtyQty = false;
					btnSave.Enabled = false;
					return true;

				default:
					// Cancel or closing the dialog stops the caller's action.
					return false;
			}
		}

		private void txtQty_TextChanged(object sender, EventArgs e)
		{
			// Any change, including a programmatic one, marks the quantity dirty; only user edits
			// enable Save.
			_dirtyQty = true;

			if (String.IsNullOrEmpty(txtQty.Text))
			{
				btnSave.Enabled = false;
			}
			else if (_qtyChangedByUser && !_enteringEditMode)
			{
				btnSave.Enabled = true;
			}

			// Both flags reset here, so the next change counts as a user edit.
			_enteringEditMode = false;
			_qtyChangedByUser = true;
		}

		private void OnSaveButtonClick(object sender, EventArgs e)
		{
			try
			{
				// On success the form leaves Edit for View. In both outcomes, the task total is
				// then re-read and the row shown again.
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

				Performance.MeasureOneToDebugConsole("Task.RefreshCollectedQty",
				delegate
				{
					_currentTask.RefreshCollectedQty();
				});
				ShowRowInfo();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnSaveButtonClick", ex);
			}
		}

		private void OnEditButtonClick(object sender, EventArgs e)
		{
			try
			{
				// Edit mode needs a current task, since SetState(Edit) loads that task's collected
				// rows.
				if (_currentTask == null)
				{
					return;
				}

				SetState(State.Edit);

				ShowRowInfo();
				
				txtQty.Enabled = true;
				txtQty.Focus();
				txtQty.SelectAll();
				txtBarcode.Enabled = false;
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnEditButtonClick", ex);
			}
		}

		private void btnView2_Click(object sender, EventArgs e)
		{
			try
			{
				// Leaving Edit for View first resolves any unsaved item quantity.
				if (!AskForSave())
				{
					txtQty.Enabled = true;
					txtQty.Focus();
					txtQty.SelectAll();
					txtBarcode.Enabled = false;
					return;
				}

				txtQty.Enabled = false;
				txtBarcode.Enabled = true;
				txtBarcode.Focus();
				SetState(State.View);

				ShowRowInfo();
				ShowRemainingQty();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.btnView2_Click", ex);
			}
		}

		private void OnClosed(object sender, EventArgs e)
		{
			// The data layer given to the constructor ends its life with this form.
			_DL.Dispose();
		}

		private void OnQtyTextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			// Allows digits, both decimal separators and control keys such as Backspace; a minus
			// cannot be typed, so the sign comes from btnSign.
			if (!Char.IsDigit(e.KeyChar) && e.KeyChar != ',' && e.KeyChar != '.' && !Char.IsControl(e.KeyChar))
			{
				e.Handled = true;
			}
		}

		private void OnSignButtonClick(object sender, EventArgs e)
		{
			// The caption shows the sign that HandleQty applies to the next Collect entry.
			_positiveInput = !_positiveInput;
			btnSign.Text = _positiveInput ? "+" : "-";
			txtQty.Focus();
			txtQty.SelectAll();
		}

		// если нажали Enter в текстбоксе количества(txtQty)
		private void OnQtyTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
				{
					e.Handled = true;

					// In Collect a successful save clears the row and returns to barcode entry. In
					// Edit it returns to View and shows the task's total.
					if (HandleQty())
					{
						if (_currentState == State.Collect)
						{
							_currentTask = null;
							_qtyChangedByUser = true;
							ShowRowInfo();
							lblRemain.Text = "";

							// переходим в режим сканирования следующего штрихкода
							txtBarcode.Enabled = true;
							txtBarcode.Focus();
							txtQty.Enabled = false;

							// активируем кнопки "финиш" и "просмотр"
							btnFinish.Enabled = btnView.Enabled = true;
						}
						// если в режиме редактирования значения
						else if (_currentState == State.Edit)
						{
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
						txtQty.Focus();
					}
				}
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmCollecting.OnQtyTextBoxKeyDown", ex);
			}
		}


		#region Designer

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				// components also holds the barcode consumer, which was created with it.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. KeyPreview lets OnKeyDown see keys before the controls, txtQty starts
		/// disabled, and the navigation, edit and save buttons start hidden until SetState shows
		/// them.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			lblBarcode = new Label();
			txtBarcode = new TextBox();
			lblName = new Label();
			txtName = new TextBox();
			lblUnit = new Label();
			txtUnit = new TextBox();
			lblGoodsDesc = new Label();
			txtGoodsDesc = new TextBox();
			lblGoodsSeries = new Label();
			txtGoodsSeries = new TextBox();
			lblQuality = new Label();
			txtQuality = new TextBox();
			lblPrice = new Label();
			txtPrice = new TextBox();
			lblQty = new Label();
			txtQty = new TextBox();
			btnFinish = new Button();
			btnView = new Button();
			barcodeConsumer = new Barcode.BarcodeConsumer(components);
			btnPrevRow = new Button();
			btnNextRow = new Button();
			btnEdit = new Button();
			btnView2 = new Button();
			btnSave = new Button();
			btnSign = new Button();
			label1 = new Label();
			lblRemain = new Label();
			itemIdTextBox = new TextBox();
			itemIdLabel = new Label();
			SuspendLayout();
			// 
			// lblBarcode
			// 
			lblBarcode.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblBarcode.Location = new Point(3, 4);
			lblBarcode.Name = "lblBarcode";
			lblBarcode.Size = new Size(76, 18);
			lblBarcode.Text = "Штрихкод:";
			// 
			// txtBarcode
			// 
			txtBarcode.Location = new Point(89, 1);
			txtBarcode.Name = "txtBarcode";
			txtBarcode.Size = new Size(146, 23);
			txtBarcode.TabIndex = 0;
			txtBarcode.KeyDown += new KeyEventHandler(OnTxtBarcodeKeyDown);
			// 
			// lblName
			// 
			lblName.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblName.Location = new Point(3, 53);
			lblName.Name = "lblName";
			lblName.Size = new Size(90, 18);
			lblName.Text = "Наименование:";
			// 
			// txtName
			// 
			txtName.Location = new Point(89, 49);
			txtName.Name = "txtName";
			txtName.ReadOnly = true;
			txtName.Size = new Size(146, 23);
			txtName.TabIndex = 1;
			// 
			// lblUnit
			// 
			lblUnit.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblUnit.Location = new Point(3, 71);
			lblUnit.Name = "lblUnit";
			lblUnit.Size = new Size(90, 29);
			lblUnit.Text = "Единица измерения:";
			// 
			// txtUnit
			// 
			txtUnit.Location = new Point(89, 73);
			txtUnit.Name = "txtUnit";
			txtUnit.ReadOnly = true;
			txtUnit.Size = new Size(146, 23);
			txtUnit.TabIndex = 2;
			// 
			// lblGoodsDesc
			// 
			lblGoodsDesc.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblGoodsDesc.Location = new Point(2, 96);
			lblGoodsDesc.Name = "lblGoodsDesc";
			lblGoodsDesc.Size = new Size(100, 29);
			lblGoodsDesc.Text = "Характеристика номенклатуры:";
			// 
			// txtGoodsDesc
			// 
			txtGoodsDesc.Location = new Point(89, 97);
			txtGoodsDesc.Name = "txtGoodsDesc";
			txtGoodsDesc.ReadOnly = true;
			txtGoodsDesc.Size = new Size(146, 23);
			txtGoodsDesc.TabIndex = 3;
			// 
			// lblGoodsSeries
			// 
			lblGoodsSeries.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblGoodsSeries.Location = new Point(3, 120);
			lblGoodsSeries.Name = "lblGoodsSeries";
			lblGoodsSeries.Size = new Size(90, 29);
			lblGoodsSeries.Text = "Серия номенклатуры:";
			// 
			// txtGoodsSeries
			// 
			txtGoodsSeries.Location = new Point(89, 121);
			txtGoodsSeries.Name = "txtGoodsSeries";
			txtGoodsSeries.ReadOnly = true;
			txtGoodsSeries.Size = new Size(146, 23);
			txtGoodsSeries.TabIndex = 4;
			// 
			// lblQuality
			// 
			lblQuality.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblQuality.Location = new Point(3, 150);
			lblQuality.Name = "lblQuality";
			lblQuality.Size = new Size(76, 18);
			lblQuality.Text = "Качество:";
			// 
			// txtQuality
			// 
			txtQuality.Location = new Point(89, 145);
			txtQuality.Name = "txtQuality";
			txtQuality.ReadOnly = true;
			txtQuality.Size = new Size(146, 23);
			txtQuality.TabIndex = 5;
			// 
			// lblPrice
			// 
			lblPrice.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblPrice.Location = new Point(3, 173);
			lblPrice.Name = "lblPrice";
			lblPrice.Size = new Size(76, 18);
			lblPrice.Text = "Цена:";
			// 
			// txtPrice
			// 
			txtPrice.Location = new Point(89, 169);
			txtPrice.Name = "txtPrice";
			txtPrice.ReadOnly = true;
			txtPrice.Size = new Size(146, 23);
			txtPrice.TabIndex = 6;
			// 
			// lblQty
			// 
			lblQty.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			lblQty.Location = new Point(3, 197);
			lblQty.Name = "lblQty";
			lblQty.Size = new Size(76, 18);
			lblQty.Text = "Количество:";
			// 
			// txtQty
			// 
			txtQty.Enabled = false;
			txtQty.Location = new Point(89, 193);
			txtQty.Name = "txtQty";
			txtQty.Size = new Size(44, 23);
			txtQty.TabIndex = 7;
			txtQty.TextChanged += new EventHandler(txtQty_TextChanged);
			txtQty.KeyDown += new KeyEventHandler(OnQtyTextBoxKeyDown);
			txtQty.KeyPress += new KeyPressEventHandler(OnQtyTextBoxKeyPress);
			// 
			// btnFinish
			// 
			btnFinish.Location = new Point(19, 218);
			btnFinish.Name = "btnFinish";
			btnFinish.Size = new Size(90, 29);
			btnFinish.TabIndex = 8;
			btnFinish.Text = "Завершить";
			btnFinish.Click += new EventHandler(OnFinishButtonClick);
			// 
			// btnView
			// 
			btnView.Location = new Point(129, 218);
			btnView.Name = "btnView";
			btnView.Size = new Size(90, 29);
			btnView.TabIndex = 9;
			btnView.Text = "Просмотр";
			btnView.Click += new EventHandler(OnViewButtonClick);
			// 
			// barcodeConsumer
			// 
			barcodeConsumer.Owner = this;
			barcodeConsumer.BarcodeRead += new EventHandler<Barcode.BarcodeReadEventArgs>(OnBarcodeRead);
			// 
			// btnPrevRow
			// 
			btnPrevRow.Enabled = false;
			btnPrevRow.Location = new Point(3, 276);
			btnPrevRow.Name = "btnPrevRow";
			btnPrevRow.Size = new Size(29, 29);
			btnPrevRow.TabIndex = 10;
			btnPrevRow.Text = "<";
			btnPrevRow.Visible = false;
			btnPrevRow.Click += new EventHandler(OnPrevRowButtonClick);
			// 
			// btnNextRow
			// 
			btnNextRow.Enabled = false;
			btnNextRow.Location = new Point(38, 276);
			btnNextRow.Name = "btnNextRow";
			btnNextRow.Size = new Size(29, 29);
			btnNextRow.TabIndex = 11;
			btnNextRow.Text = ">";
			btnNextRow.Visible = false;
			btnNextRow.Click += new EventHandler(OnNextRowButtonClick);
			// 
			// btnEdit
			// 
			btnEdit.Enabled = false;
			btnEdit.Location = new Point(113, 276);
			btnEdit.Name = "btnEdit";
			btnEdit.Size = new Size(122, 29);
			btnEdit.TabIndex = 12;
			btnEdit.Text = "Редактирование";
			btnEdit.Visible = false;
			btnEdit.Click += new EventHandler(OnEditButtonClick);
			// 
			// btnView2
			// 
			btnView2.Enabled = false;
			btnView2.Location = new Point(165, 306);
			btnView2.Name = "btnView2";
			btnView2.Size = new Size(70, 29);
			btnView2.TabIndex = 14;
			btnView2.Text = "Просмотр";
			btnView2.Visible = false;
			btnView2.Click += new EventHandler(btnView2_Click);
			// 
			// btnSave
			// 
			btnSave.Enabled = false;
			btnSave.Location = new Point(81, 306);
			btnSave.Name = "btnSave";
			btnSave.Size = new Size(78, 29);
			btnSave.TabIndex = 13;
			btnSave.Text = "Сохранить";
			btnSave.Visible = false;
			btnSave.Click += new EventHandler(OnSaveButtonClick);
			// 
			// btnSign
			// 
			btnSign.Location = new Point(69, 196);
			btnSign.Name = "btnSign";
			btnSign.Size = new Size(17, 17);
			btnSign.TabIndex = 23;
			btnSign.Text = "+";
			btnSign.Click += new EventHandler(OnSignButtonClick);
			// 
			// label1
			// 
			label1.Location = new Point(138, 195);
			label1.Name = "label1";
			label1.Size = new Size(68, 21);
			label1.Text = "Осталось:";
			// 
			// lblRemain
			// 
			lblRemain.Location = new Point(202, 195);
			lblRemain.Name = "lblRemain";
			lblRemain.Size = new Size(34, 20);
			// 
			// itemIdTextBox
			// 
			itemIdTextBox.Location = new Point(89, 25);
			itemIdTextBox.Name = "itemIdTextBox";
			itemIdTextBox.ReadOnly = true;
			itemIdTextBox.Size = new Size(146, 23);
			itemIdTextBox.TabIndex = 33;
			// 
			// itemIdLabel
			// 
			itemIdLabel.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			itemIdLabel.Location = new Point(3, 29);
			itemIdLabel.Name = "itemIdLabel";
			itemIdLabel.Size = new Size(90, 18);
			itemIdLabel.Text = "Код товара:";
			// 
			// CollectingByItemIdForm
			// 
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScroll = true;
			ClientSize = new Size(238, 348);
			Controls.Add(itemIdTextBox);
			Controls.Add(itemIdLabel);
			Controls.Add(lblRemain);
			Controls.Add(label1);
			Controls.Add(btnSign);
			Controls.Add(btnNextRow);
			Controls.Add(btnPrevRow);
			Controls.Add(btnEdit);
			Controls.Add(btnView2);
			Controls.Add(btnView);
			Controls.Add(btnSave);
			Controls.Add(btnFinish);
			Controls.Add(txtQty);
			Controls.Add(lblQty);
			Controls.Add(txtGoodsSeries);
			Controls.Add(txtPrice);
			Controls.Add(lblGoodsSeries);
			Controls.Add(lblPrice);
			Controls.Add(txtGoodsDesc);
			Controls.Add(txtQuality);
			Controls.Add(lblGoodsDesc);
			Controls.Add(lblQuality);
			Controls.Add(txtUnit);
			Controls.Add(lblUnit);
			Controls.Add(txtName);
			Controls.Add(lblName);
			Controls.Add(txtBarcode);
			Controls.Add(lblBarcode);
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "CollectingByItemIdForm";
			Text = "Сбор данных";
			Load += new EventHandler(OnLoad);
			Closed += new EventHandler(OnClosed);
			Closing += new CancelEventHandler(OnClosing);
			KeyDown += new KeyEventHandler(OnKeyDown);
			ResumeLayout(false);
		}

		#endregion
	}
}
