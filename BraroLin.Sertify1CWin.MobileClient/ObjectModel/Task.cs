/*
 * Holds one task line read from a SQL Server Compact reader, together with the data layer that
 * loaded it. The data-layer constructor fills the fields from named columns. Afterwards the
 * instance methods go back to that same data layer to record collected quantities, recompute
 * CollectedQty and fetch collected rows. Lookups key on ItemId when it is set and fall back to
 * Barcode otherwise.
 */
using System.Data.SqlServerCe;

namespace BraroLin.Sertify1CWin.MobileClient.ObjectModel
{
	public class Task
	{
		/// <summary>
		/// Data layer that built this task. Each of the three public methods relies on it, and it
		/// stays null only for objects made by the parameterless constructor.
		/// </summary>
		private DataLayer _dataLayer;
		private int _id;
		private string _barcode;
		private string _itemId;
		private string _name;
		private string _unit;
		private string _goodsDescription;
		private string _goodsSeries;
		private string _quality;
		private double _price;
		private double _quantity;
		private double _collectedQty;

		internal Task() {}

		/// <summary>
		/// Barcode is cast directly while the other columns go through EscapeNull, so the row needs
		/// a non-null Barcode. A null id, Price or Quantity becomes 0. CollectedQty comes from the
		/// caller, not from the row.
		/// </summary>
		internal Task(DataLayer parent, SqlCeDataReader dr, double collectedQty) : this()
		{
			_dataLayer = parent;
			Id = DataLayer.EscapeNull<int>(dr["id"], 0);
			Barcode = (string)dr["Barcode"];
			this.ItemId = DataLayer.EscapeNull<string>(dr["ItemId"]);
			this.Name = DataLayer.EscapeNull<string>(dr["Name"]);
			this.Unit = DataLayer.EscapeNull<string>(dr["Unit"]);
			this.GoodsDescription = DataLayer.EscapeNull<string>(dr["GoodsDescription"]);
			this.GoodsSeries = DataLayer.EscapeNull<string>(dr["GoodsSeries"]);
			this.Quality = DataLayer.EscapeNull<string>(dr["Quality"]);
			this.Price = DataLayer.EscapeNull<double>(dr["Price"], 0.0);
			this.Quantity = DataLayer.EscapeNull<double>(dr["Quantity"], 0.0);
			this.CollectedQty = collectedQty;
		}

		public int Id
		{
			get { return _id; }
			private set { _id = value; }
		}

		public string Barcode
		{
			get { return _barcode; }
			set { _barcode = value; }
		}

		public string ItemId
		{
			get { return _itemId; }
			private set { _itemId = value; }
		}

		public string Name
		{
			get { return _name; }
			private set { _name = value; }
		}

		public string Unit
		{
			get { return _unit; }
			private set { _unit = value; }
		}

		public string GoodsDescription
		{
			get { return _goodsDescription; }
			private set { _goodsDescription = value; }
		}

		public string GoodsSeries
		{
			get { return _goodsSeries; }
			private set { _goodsSeries = value; }
		}

		public string Quality
		{
			get { return _quality; }
			private set { _quality = value; }
		}

		public double Price
		{
			get { return _price; }
			private set { _price = value; }
		}

		public double Quantity
		{
			get { return _quantity; }
			private set { _quantity = value; }
		}

		public double CollectedQty
		{
			get { return _collectedQty; }
			private set { _collectedQty = value; }
		}

		/// <summary>
		/// Добавляет строку, закрывающую данную позицию
		/// </summary>
		/// <param name="qty">Количество</param>
		public void AddCollected(double qty)
		{
			// Passes this task and its own Barcode to the static overload, so the new row is
			// linked to this task line.
			AddCollected(_dataLayer, this, this.Barcode, qty);
		}

		/// <summary>
		/// Добавляет строку, закрывающую данную позицию
		/// </summary>
		/// <param name="dataLayer">В какой базе данных производить добавление записи</param>
		/// <param name="task">Если задание не <b>null</b>, то закрывается эта позиция задания. Если задание <b>null</b>, то непредусмотренный штрихкод</param>
		/// <param name="barcode">Штрихкод</param>
		/// <param name="qty">Количество</param>
		internal static void AddCollected(DataLayer dataLayer, Task task, string barcode, double qty)
		{
			// With no task, the collected row is stored against the barcode alone.
			if (task == null)
				dataLayer.AddCollectedRow(null, barcode, qty);
			else
				dataLayer.AddCollectedRow(task, barcode, qty);
		}

		/// <summary>
		/// Обновляет свойство CollectedQty задания.
		/// </summary>
		public void RefreshCollectedQty()
		{
			// Uses the same key choice as GetCollectedRows: by Barcode when ItemId is null,
			// otherwise by ItemId. Keep the two methods in step.
			CollectedQty = ItemId == null ?
				_dataLayer.GetCollectedQty(Barcode) :
				_dataLayer.GetCollectedQtyByItemId(ItemId);
		}

		/// <summary>
		/// Возвращает собранные по данной позиции строки.
		/// </summary>
		/// <returns>Коллекция собранных строк.</returns>
		public CollectedItem[] GetCollectedRows()
		{
			// Keyed as in RefreshCollectedQty, and Barcode is used only when ItemId is null.
			if (ItemId != null)
			{
				return _dataLayer.GetCollectedRowsByItemId(ItemId);
			}
			else
			{
				return _dataLayer.GetCollectedRows(Barcode);
			}
		}
	}
}
