/*
 * Shows collected tasks in a grid as rows of name, quantity, price and amount, followed by a total
 * row. The constructor builds the rows and the total. OnLoad sets up the column styles, applying
 * any widths stored under the CollectedData registry subkey. Closing writes the current widths
 * back under the same subkey, keyed by column mapping name. Escape closes the form.
 */
using System;
using System.Windows.Forms;
using BraroLin.Sertify1CWin.Common;
using System.ComponentModel;
using log4net;
using System.Collections.Generic;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using Microsoft.Win32;
using BraroLin.Sertify1CWin.MobileClient.Automation;
using BraroLin.Sertify1CWin.MobileClient.Devices;

namespace BraroLin.Sertify1CWin.MobileClient
{
	partial class frmCollectedData : Form
	{
		/// <summary>
		/// One grid row. Qty and Price are nullable so the total row leaves them blank through each
		/// column's NullText.
		/// </summary>
		sealed class Item
		{
			double? _qty, _price;
			public string Name { get; set; }
			public double? Qty
			{ 
				get { return this._qty; }
				set { this._qty = value; }
			}

			public double? Price
			{
				get { return this._price; }
				set { this._price = value; }
			}

			public double Amount { get; set; }
		}

		#region Mappers
		/// <summary>
		/// Uses Barcode as the name when Name is null or empty. Amount is quantity times price, so
		/// 3 at 2.5 gives 7.5.
		/// </summary>
		static Converter<BraroLin.Sertify1CWin.MobileClient.ObjectModel.Task, Item> _collectedTaskToItem = delegate(BraroLin.Sertify1CWin.MobileClient.ObjectModel.Task x)
		{
			return
				new Item
				{
					Name = !string.IsNullOrEmpty(x.Name) ? x.Name : x.Barcode,
					Qty = x.CollectedQty,
					Price = x.Price,
					Amount = x.CollectedQty * x.Price
				};
		};
		#endregion

		List<Item> _items; ILog _log = LogManager.GetLogger("frmCollectedData");

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_components != null) _components.Dispose();
			}
			base.Dispose(disposing);
		}

		public frmCollectedData(DataLayer dl)
		{
			this.InitializeComponent();

			Program.MaximizeWindow(this);
			this._items = dl.GetCollectedTasks().ConvertAll(_collectedTaskToItem);

			var amount = 0.0;
			foreach (var item in this._items)
			{
				amount += item.Amount;
			}

			// The total row is appended after the sum is taken, so it is not counted in itself. It
			// has no Qty or Price.
			this._items.Add(new Item() { Name = "Итого:", Amount = amount });
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The DataGrid matches a table style to its source by the list type's name, so this
			// must come from the same list that is bound below.
			var tableStyle = new DataGridTableStyle { MappingName = _items.GetType().Name };

			tableStyle.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "Name", HeaderText = "Наим.", Width = 90, NullText = string.Empty });
			tableStyle.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "Qty", HeaderText = "Кол", NullText = string.Empty, Width = 35 });
			tableStyle.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "Price", HeaderText = "Цена", NullText = string.Empty, Width = 45 });
			tableStyle.GridColumnStyles.Add(new DataGridTextBoxColumn { MappingName = "Amount", HeaderText = "Сумма", NullText = string.Empty, Width = 45 });

			using (var key = Registry.CurrentUser.CreateSubKey(DLM1c_common.RegPath + @"\CollectedData"))
			{
				foreach (DataGridColumnStyle cs in tableStyle.GridColumnStyles)
				{
					// A missing value makes GetValue return null, so the width set above is kept.
					cs.Width = (int?)key.GetValue(cs.MappingName) ?? cs.Width;
				}
			}

			this.dgData.TableStyles.Clear();
			this.dgData.TableStyles.Add(tableStyle);

			// Binding comes after the style is added, so the grid uses these columns rather than
			// its default ones.
			this.dgData.DataSource = _items;
			this.dgData.Focus();
		}

		void frmCollectedData_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		/// <summary>
		/// Mono's DataGrid keeps Escape to itself, so neither KeyDown sees it; the form hands it on first.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData != Keys.Escape)
				return base.ProcessCmdKey(ref msg, keyData);
			frmCollectedData_KeyDown(this, new KeyEventArgs(keyData));
			return true;
		}

		void frmCollectedData_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				using (var key = Registry.CurrentUser.CreateSubKey(DLM1c_common.RegPath + @"\CollectedData"))
				{
					// This is the single style added in OnLoad. Any failure is only logged, so the
					// form still closes.
					foreach (DataGridColumnStyle cs in this.dgData.TableStyles[0].GridColumnStyles)
					{
						key.SetValue(cs.MappingName, cs.Width);
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error("frmCollectedData_Closing", ex);
			}

		}
	}
}
