/*
 * Wraps an XmlRecord so that two records are equal when their barcodes and their articles match,
 * ignoring case under the current culture, with a null article treated as empty; hash-based
 * collections then treat such records as one key.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites
{
    internal class BarcodeArticlePair : IEquatable<BarcodeArticlePair>
    {
        public XmlRecord Record { get; private set; }

        public BarcodeArticlePair(XmlRecord record)
        {
            Record = record;
        }

        public override int GetHashCode()
        {
            // A null Barcode throws here and in Equals, while a null Article does not.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Record.Barcode) ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(Record.Article ?? string.Empty);
        }

        public override bool Equals(object obj)
        {
            BarcodeArticlePair pair = obj as BarcodeArticlePair;
            return pair != null && Equals(pair);
        }

        public bool Equals(BarcodeArticlePair other)
        {
            if (Record.Barcode.Equals(other.Record.Barcode, StringComparison.CurrentCultureIgnoreCase))
                return (Record.Article ?? string.Empty).Equals(other.Record.Article ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
            return false;
        }
    }
}
