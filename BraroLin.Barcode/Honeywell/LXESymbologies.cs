/*
 * Hands out a new LXESymbology, bound to the owning LXE reader, for each symbology requested
 * through the indexer.
 */
using BraroLin.Terminal.Hardware;

namespace BraroLin.Barcode.Honeywell {
    internal class LXESymbologies : ISymbologies {
        LXE _owner;

        internal LXESymbologies(LXE owner) {
            _owner = owner;
        }

        public ISymbology this[Symbology index] {
            get {
                return new LXESymbology(_owner, index);
            }
        }
    }
}
