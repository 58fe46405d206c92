// Stand-in for the terminal's barcode scanner (the device and its vendor library are not here).
// BraroLin.Barcode loads it when the terminal is none it knows. Each line appended to the file
// named by BARCODE_SCANS is one scan: "text", or "Symbology<TAB>text" (e.g. "EAN128<TAB>0104...");
// "<GS>" in the text stands for the GS character (0x1D). Scans of a disabled symbology are not
// read. The serial number is BARCODE_SERIAL, else the machine name. No buzzer, vibrator, LED or
// backlight: those answer as on a device without them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using log4net;

namespace BraroLin.Barcode.Scanner {
    public class TextFileScanner : ReaderBase {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TextFileScanner));

        private readonly BarcodeProcessor _processor;
        private readonly Dictionary<Symbology, bool> _enabled = new Dictionary<Symbology, bool>();
        private Thread _thread;
        private volatile bool _running;

        private TextFileScanner(BarcodeProcessor processor) {
            _processor = processor;
        }

        /// <summary>
        /// Called once: BarcodeReader keeps the reader it finds.
        /// </summary>
        public static ReaderBase GetInstance(BarcodeProcessor processor) {
            return new TextFileScanner(processor);
        }

        /// <summary>
        /// Starts reading the lines appended to the scan file from now on.
        /// </summary>
        public override void Initialize(ReaderType readerType) {
            string fileName = Environment.GetEnvironmentVariable("BARCODE_SCANS");
            if (_running || string.IsNullOrEmpty(fileName)) {
                return;
            }
            _running = true;
            _thread = new Thread(delegate() { Watch(fileName); });
            _thread.IsBackground = true;
            _thread.Start();
        }

        public override void Terminate() {
            _running = false;
            if (_thread != null) {
                _thread.Join();
                _thread = null;
            }
        }

        public override bool TestIfTerminalIsSupported() {
            return true;
        }

        public override string SerialNumber {
            get { return Environment.GetEnvironmentVariable("BARCODE_SERIAL") ?? Environment.MachineName; }
        }

        public override ISymbologies Symbologies {
            get { return new SymbologySettings(this); }
        }

        /// <summary>
        /// Kept only: without a window manager the forms are never activated and never enable it
        /// again, so each line of the file counts as a pull of the trigger.
        /// </summary>
        public override void EnableTrigger(bool enable) {
        }

        private void Watch(string fileName) {
            long position = File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
            MemoryStream line = new MemoryStream();
            while (_running) {
                if (File.Exists(fileName)) {
                    using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)) {
                        if (stream.Length < position) {
                            position = 0;
                        }
                        stream.Position = position;
                        int b;
                        while ((b = stream.ReadByte()) >= 0) {
                            if (b == '\n') {
                                Scan(Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r'));
                                line.SetLength(0);
                            }
                            else {
                                line.WriteByte((byte)b);
                            }
                        }
                        position = stream.Position;
                    }
                }
                Thread.Sleep(100);
            }
        }

        private void Scan(string line) {
            try {
                Symbology symbology = Symbology.Unknown;
                int tab = line.IndexOf('\t');
                if (tab >= 0) {
                    symbology = (Symbology)Enum.Parse(typeof(Symbology), line.Substring(0, tab), true);
                    line = line.Substring(tab + 1);
                }
                if (line.Length > 0 && (symbology == Symbology.Unknown || IsEnabled(symbology))) {
                    _processor(line.Replace("<GS>", "\x1d"), symbology);
                }
            }
            catch (Exception ex) {
                _log.Error("Scan " + line, ex);
            }
        }

        private bool IsEnabled(Symbology symbology) {
            lock (_enabled) {
                bool enabled;
                return !_enabled.TryGetValue(symbology, out enabled) || enabled;
            }
        }

        private class SymbologySettings : ISymbologies, ISymbology {
            private readonly TextFileScanner _owner;
            private Symbology _symbology;

            internal SymbologySettings(TextFileScanner owner) {
                _owner = owner;
            }

            public ISymbology this[Symbology index] {
                get { return new SymbologySettings(_owner) { _symbology = index }; }
            }

            public bool Enabled {
                get { return _owner.IsEnabled(_symbology); }
                set {
                    lock (_owner._enabled) {
                        _owner._enabled[_symbology] = value;
                    }
                }
            }

            public bool Supported {
                get { return Enum.IsDefined(typeof(Symbology), _symbology) && _symbology != Symbology.Unknown; }
            }
        }
    }
}
