/*
 * Turns a scanned GS1 barcode into its human-readable form. It strips a leading symbology prefix,
 * then parses with GS1.TryParse, which is called for EAN128 and RSSExpanded codes and for QR,
 * DataMatrix and Unknown codes that contain the \x1d separator. A successful parse returns new
 * BarcodeData holding gs1.ToString().
 */
using System;
using log4net;

namespace BraroLin.Barcode {
    public class GS1HriTransformation : IBarcodeTransformation {
        public string Name {
            get { return "GS1 HRI"; }
        }

        public GS1HriTransformation() {
        }

        public BarcodeData TransformBarcode(BarcodeData data) {
            string barcode = data.Barcode;
            Symbology symb = data.Symbology;
            string fnc1System = "\x5d" + "C1";
            if (barcode.StartsWith(fnc1System)) {
                barcode = barcode.Substring(fnc1System.Length);
            }
            GS1 gs1 = null;
            bool isGS1 = false;
            switch (symb) {
                case Symbology.EAN128:
                case Symbology.RSSExpanded:
                    isGS1 = GS1.TryParse(barcode, out gs1);
                    break;
                case Symbology.Unknown:
                case Symbology.QR:
                case Symbology.DataMatrix:
                    if (barcode.IndexOf("\x1d") >= 0) {
                        isGS1 = GS1.TryParse(barcode, out gs1);
                    }
                    break;
            }
            if (isGS1) {
                barcode = gs1.ToString();
                return new BarcodeData(barcode, symb);
            }
            // When the code is not parsed as GS1, the original object comes back, still carrying
            // any stripped prefix.
            return data;
        }
    }
}
