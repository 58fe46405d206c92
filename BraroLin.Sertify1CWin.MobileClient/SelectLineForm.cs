/*
 * Lists the given tasks, one row per task as "ItemId: Name GoodsDescription GoodsSeries", and
 * stores the user's pick in SelectedTask. Rows are added in the same order as the tasks list and
 * are never sorted or removed, so OnSelect can map a list index straight to _tasks. Enter, a
 * double-click or the "Выбрать" button all lead to OnSelect.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;

using BraroLin.Common.Translation;

using BraroLin.Sertify1CWin.MobileClient.ObjectModel;

namespace BraroLin.Sertify1CWin.MobileClient
{
	/// <summary>
	/// Lets the user pick one of several task lines found by one barcode. SelectedTask is the
	/// chosen line, or null when the form is closed with Escape or "Отмена".
	/// </summary>
	internal class SelectLineForm : Form
	{
		private ILog _log = LogManager.GetLogger("SelectLineForm");
		private IList<Task> _tasks;

		private ListBox lstTasks;
		private Button btnSelect;
		private Button btnCancel;

		public SelectLineForm(IList<Task> tasks)
		{
			_tasks = tasks;

			InitializeComponent();

			TranslationTools.TranslateForm(this);

			foreach (Task task in tasks)
				lstTasks.Items.Add(String.Format("{0}: {1} {2} {3}", task.ItemId, task.Name, task.GoodsDescription, task.GoodsSeries));
			// Preselecting the first row lets Enter pick it at once. With an empty list the index
			// stays -1, and OnSelect then closes without setting SelectedTask.
			if (lstTasks.Items.Count > 0)
				lstTasks.SelectedIndex = 0;
		}

		public Task SelectedTask { get; private set; }

		private void OnLoad(object sender, EventArgs e)
		{
			try
			{
				Program.MaximizeWindow(this);
				lstTasks.Focus();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "SelectLineForm.OnLoad", ex);
			}
		}

		private void OnSelect(object sender, EventArgs e)
		{
			if (lstTasks.SelectedIndex >= 0)
				SelectedTask = _tasks[lstTasks.SelectedIndex];
			// Close runs even when no row is selected, so SelectedTask keeps its earlier value in
			// that case.
			Close();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			SelectedTask = null;
			Close();
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
			{
				OnSelect(this, EventArgs.Empty);
				// Marks Enter as used, so the focused control does not act on it as well.
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Escape && e.Modifiers == Keys.None)
				OnCancel(this, EventArgs.Empty);
		}

		private void InitializeComponent()
		{
			lstTasks = new ListBox();
			btnSelect = new Button();
			btnCancel = new Button();
			SuspendLayout();
			// 
			// lstTasks
			// 
			lstTasks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstTasks.Location = new Point(3, 4);
			lstTasks.Name = "lstTasks";
			lstTasks.Size = new Size(232, 220);
			lstTasks.TabIndex = 0;
			lstTasks.DoubleClick += new EventHandler(OnSelect);
			// 
			// btnSelect
			// 
			btnSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnSelect.Location = new Point(3, 232);
			btnSelect.Name = "btnSelect";
			btnSelect.Size = new Size(112, 32);
			btnSelect.TabIndex = 1;
			btnSelect.Text = "Выбрать";
			btnSelect.Click += new EventHandler(OnSelect);
			// 
			// btnCancel
			// 
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.Location = new Point(123, 232);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(112, 32);
			btnCancel.TabIndex = 2;
			btnCancel.Text = "Отмена";
			btnCancel.Click += new EventHandler(OnCancel);
			// 
			// SelectLineForm
			// 
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(238, 268);
			Controls.Add(lstTasks);
			Controls.Add(btnSelect);
			Controls.Add(btnCancel);
			KeyPreview = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SelectLineForm";
			Text = "Выбор строки задания";
			Load += new EventHandler(OnLoad);
			KeyDown += new KeyEventHandler(OnKeyDown);
			ResumeLayout(false);
		}
	}
}
