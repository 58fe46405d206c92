using System;
using BraroLin.Terminal.Hardware;

namespace BraroLin.Barcode.Honeywell {
    /// <summary>
    /// LXE terminals, known by their OEM string. Their scan engine's API is not part of this
    /// library, so the symbologies are not supported.
    /// </summary>
    public class LXE : ReaderBase {
        private static LXE mobjInstance = new LXE();

        internal static ReaderBase Instance {
            get { return mobjInstance; }
        }

        public override void Initialize(ReaderType readerType) {
        }

        public override void Terminate() {
        }

        public override bool TestIfTerminalIsSupported() {
            return Util.GetOemInfo().ToLower().IndexOf("lxe") >= 0;
        }

        public override string SerialNumber {
            get { return string.Empty; }
        }

        public override ISymbologies Symbologies {
            get { return new LXESymbologies(this); }
        }

        public override void EnableTrigger(bool enable) {
        }

        public override TerminalManufacturer Manufacturer {
            get { return TerminalManufacturer.Honeywell; }
        }
    }

    internal class LXESymbology : UnsupportedSymbology {
        internal LXESymbology(LXE owner, Symbology symbology) {
        }
    }
}
