/*
 * Groups collected lines under one document number and orders documents for display. A name made
 * of the prefix plus an integer sorts by that integer; names without such a number come before all
 * numbered ones and sort among themselves by culture-sensitive string comparison.
 */
using System;
using System.Collections.Generic;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects
{
    internal class CollectedDataDocument : IComparable<CollectedDataDocument>
    {
        public string DocumentNumber { get; set; }
        public List<XmlCollectedDataLine> Lines { get; set; }
        private int? _number;

        public CollectedDataDocument(string docnum)
        {
            DocumentNumber = docnum;
            Lines = new List<XmlCollectedDataLine>();
            int n;
            // A null docnum throws here; a name with the prefix but a non-integer tail, such as
            // "Документ 3a", leaves _number null.
            if (docnum.StartsWith(Consts.FakeDocumentPrefix))
            {
                if (Int32.TryParse(docnum.Substring(Consts.FakeDocumentPrefix.Length), out n))
                {
                    this._number = n;
                }
            }
        }

        public int CompareTo(CollectedDataDocument other)
        {
            // Example: "Документ 2" sorts before "Документ 10" because 2 < 10, though plain text
            // order would put "10" first; equal numbers, or none on both sides, fall through to
            // the string comparison.
            if (this._number != other._number)
            {
                if (!this._number.HasValue)
                {
                    return -1;
                }
                else if (!other._number.HasValue)
                {
                    return +1;
                }
                return this._number.Value.CompareTo(other._number.Value);
            }
            return this.DocumentNumber.CompareTo(other.DocumentNumber);
        }
    }
}
