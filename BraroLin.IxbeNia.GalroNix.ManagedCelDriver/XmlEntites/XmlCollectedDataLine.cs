/*
 * One collected line kept as a Record element: the barcode in the BarCode attribute and the
 * quantity as a double.
 */
using System;
using System.Xml.Serialization;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites
{
    [Serializable]
    public class XmlCollectedDataLine
    {
        [XmlAttribute("BarCode")]
        public string Barcode { get; set; }

        [XmlAttribute]
        public double Quantity { get; set; }
    }
}
