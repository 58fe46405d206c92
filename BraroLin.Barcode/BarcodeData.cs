using System;

namespace BraroLin.Barcode {
    /// <summary>
    /// One scan: the decoded text and the type of code it came from.
    /// </summary>
    public class BarcodeData {
        public BarcodeData(string barcode, Symbology symbology) {
            Barcode = barcode;
            Symbology = symbology;
        }

        public string Barcode { get; private set; }
        public Symbology Symbology { get; private set; }
    }

    public class BarcodeReadEventArgs : EventArgs {
        public BarcodeReadEventArgs(string barcode) {
            Barcode = barcode;
        }

        public string Barcode { get; private set; }
    }
}
