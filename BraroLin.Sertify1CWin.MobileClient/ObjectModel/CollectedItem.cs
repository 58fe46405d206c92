/*
 * Wraps one collected row read from a SqlCe reader, and every quantity change is passed to the
 * data layer by row ID before the cached value is updated.
 */
using System.Data.SqlServerCe;
using log4net;

namespace BraroLin.Sertify1CWin.MobileClient.ObjectModel
{
	public class CollectedItem
	{
		private readonly DataLayer _dataLayer;
		private readonly int _id;
		private double _collectedQty;

		internal CollectedItem(DataLayer parent, SqlCeDataReader dr)
		{
			this._dataLayer = parent;
			this._id = (int)dr["ID"];
			this.ItemId = DataLayer.EscapeNull<string>(dr["ItemId"]);
			this.Barcode = (string) dr["Barcode"];
			// Going through the property setter here calls SetCollectedRowQty with the value just
			// read.
			this.CollectedQty = (double) dr["CollectedQty"];
		}

		public string Barcode { get; private set; }
		public string ItemId { get; private set; }

		public double CollectedQty
		{
			get { return this._collectedQty; }
			set
			{
				// The data layer is called first, so if it throws, the cached quantity keeps its
				// old value.
				this._dataLayer.SetCollectedRowQty(this._id, value);
				this._collectedQty = value;
			}
		}
	}

}
