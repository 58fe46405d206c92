/*
 * One goods record stored as attributes of a Record element: text fields, a decimal quantity and a
 * price.
 */
using System;
using System.Xml.Serialization;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites
{
    [Serializable]
    public class XmlRecord
    {
        [XmlAttribute("BarCode")]
        public string Barcode { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Article { get; set; }

        [XmlAttribute]
        public string UnitOfMeasurement { get; set; }

        [XmlAttribute]
        public string CharacteristicOfNomenclature { get; set; }

        [XmlAttribute]
        public string SeriesOfNomenclature { get; set; }

        [XmlAttribute]
        public string Quality { get; set; }

        [XmlAttribute("Price")]
        public string PriceString
        {
            get { return System.Xml.XmlConvert.ToString(Price); }
            // Price passes through this text property: a missing or empty attribute reads as zero,
            // XmlConvert uses invariant format, so "12.50" stays 12.50, and "12,50" throws
            // FormatException.
            set { if (!string.IsNullOrEmpty(value)) Price = System.Xml.XmlConvert.ToDecimal(value); else Price = Decimal.Zero; }
        }

        [XmlAttribute]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Kept out of the XML so the price is written only once, through PriceString.
        /// </summary>
        [XmlIgnore]
        public decimal Price { get; set; }
    }
}
