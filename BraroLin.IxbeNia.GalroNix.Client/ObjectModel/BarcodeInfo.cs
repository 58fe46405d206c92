namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// A row of the scanned-barcodes grid: the barcode and the time it was read.
    /// </summary>
    public class BarcodeInfo
    {
        public string Barcode { get; set; }
        public string Time { get; set; }
    }
}
