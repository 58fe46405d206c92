namespace BraroLin.IxbeNia.GalroNix.AndroidMobileClient.ObjectModel
{
	/// <summary>
	/// Work mode of the Android client, written by name into GalroNix.config by WriteTask.
	/// 0-based: the host's driver sends its own mode less one.
	/// </summary>
	internal enum Mode
	{
		Barcode = 0,
		BarcodeQuantity,
		BarcodeNameTotal,
		BarcodeNameQuantity,
		BarcodeNameQuantityPrice,
		CellBarcodeNameQuantity,
		PartNumbers,
		Revaluation
	}
}
