using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects
{
    /// <summary>
    /// Quantity is double here as in XmlCollectedDataLine, unlike the decimal in XmlRecord.
    /// </summary>
    public class CollectedDataLine // не internal, т.к. публичный метод возвращает эти объекты, а методы вызываются динамически из MD
    {
        public string Barcode { get; set; }
        public double Quantity { get; set; }
        public string DocumentNumber { get; set; }
    }
}
