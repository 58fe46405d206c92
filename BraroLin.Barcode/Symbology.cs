namespace BraroLin.Barcode {
    /// <summary>
    /// Barcode types. Stored settings keep the numbers (1..0x68) and the names, so both must stay
    /// as they are. The second name of a type is an alias of the first and has the same number.
    /// </summary>
    public enum Symbology {
        Unknown = 0,
        Code39 = 0x01,
        Code128 = 0x02,
        EAN128 = 0x03,
        CodeGS1_128 = EAN128,
        Ean13 = 0x04,
        Interleaved2of5 = 0x05,
        InterleavedTwoOfFive = Interleaved2of5,
        RSSExpanded = 0x06,
        GS1Databar = RSSExpanded,
        DataMatrix = 0x07,
        QR = 0x08,
        QRCode = QR,
        MailTwo = 0x09,
    }

    public enum ReaderType {
        Default,
    }

    /// <summary>
    /// What a reader may be asked to do. SupportVibration is an alias of Vibrate.
    /// </summary>
    public enum ReaderOptions {
        Backlight,
        SerialNumber,
        Symbologies,
        TimeOut,
        Led,
        Vibrate,
        SupportVibration = Vibrate,
        Buzzer,
    }

    public enum ScanMode {
        Default,
    }

    public enum GoodReadSoundMode {
        None,
        InternalWinBarcodeLibSound,
    }

    public interface ISymbologies {
        ISymbology this[Symbology index] { get; }
    }

    public interface ISymbology {
        bool Enabled { get; set; }
        bool Supported { get; }
    }

    /// <summary>
    /// A symbology of a reader whose vendor API is not in the tree: never supported, never enabled.
    /// </summary>
    internal class UnsupportedSymbology : ISymbology {
        public bool Enabled {
            get { return false; }
            set { }
        }

        public bool Supported {
            get { return false; }
        }
    }

    public interface IBarcodeTransformation {
        string Name { get; }
        BarcodeData TransformBarcode(BarcodeData data);
    }
}
