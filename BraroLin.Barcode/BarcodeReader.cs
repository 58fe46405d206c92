using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using BraroLin.Barcode.Honeywell;
using BraroLin.Barcode.PointMobile;
using log4net;

namespace BraroLin.Barcode {
    /// <summary>
    /// Takes one raw scan from a reader.
    /// </summary>
    public delegate void BarcodeProcessor(string barcode, Symbology symbology);

    /// <summary>
    /// The program's access to the terminal's reader. Scans go from the reader through the
    /// transformations to the BarcodeConsumer of the active form.
    /// </summary>
    public static class BarcodeReader {
        private static readonly ILog _log = LogManager.GetLogger(typeof(BarcodeReader));

        /// <summary>
        /// Used when the terminal is none of the known ones: the assembly is looked for beside
        /// this one, like DolphinHHP's adapter.
        /// </summary>
        private const string ScannerAssemblyName = "BraroLin.Barcode.Scanner.dll";
        private const string ScannerTypeName = "BraroLin.Barcode.Scanner.TextFileScanner";

        private static readonly object _sync = new object();
        private static ReaderBase _currentReader;
        private static readonly List<IBarcodeTransformation> _transformations = new List<IBarcodeTransformation>();
        private static bool _playInternalGoodReadSound;

        [DllImport("coredll")]
        private static extern bool MessageBeep(uint uType);

        public static BarcodeProcessor BarcodeProcessor {
            get { return ProcessBarcode; }
        }

        /// <summary>
        /// The reader of this terminal, found on first use.
        /// </summary>
        public static ReaderBase CurrentReader {
            get {
                lock (_sync) {
                    if (_currentReader == null) {
                        _currentReader = FindReader();
                        _log.Info("Reader: " + _currentReader.GetType().FullName);
                    }
                    return _currentReader;
                }
            }
        }

        public static string SerialNumber {
            get { return CurrentReader.SerialNumber; }
        }

        public static bool PlayInternalGoodReadSound {
            get { return _playInternalGoodReadSound; }
            set { _playInternalGoodReadSound = value; }
        }

        public static void InitializeReader() {
            CurrentReader.Initialize(ReaderType.Default);
        }

        public static void TerminateReader() {
            CurrentReader.Terminate();
        }

        /// <summary>
        /// Transformations run in the order they were added.
        /// </summary>
        public static void AddTransformation(IBarcodeTransformation transformation) {
            lock (_transformations) {
                _transformations.Add(transformation);
            }
        }

        private static ReaderBase FindReader() {
            foreach (ReaderBase reader in new ReaderBase[] { DolphinHHP.Instance, PM.Instance, LXE.Instance }) {
                if (reader.TestIfTerminalIsSupported()) {
                    return reader;
                }
            }
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), ScannerAssemblyName);
            Type type = Assembly.LoadFrom(fileName).GetType(ScannerTypeName, true);
            return (ReaderBase)type.GetMethod("GetInstance").Invoke(null, new object[] { BarcodeProcessor });
        }

        private static void ProcessBarcode(string barcode, Symbology symbology) {
            BarcodeData data = new BarcodeData(barcode, symbology);
            lock (_transformations) {
                foreach (IBarcodeTransformation transformation in _transformations) {
                    data = transformation.TransformBarcode(data);
                }
            }
            _log.Debug(string.Format("Scan: {0} ({1}) -> {2}", barcode, symbology, data.Barcode));
            if (PlayInternalGoodReadSound) {
                MessageBeep(0);
            }
            BarcodeConsumer.Dispatch(data.Barcode);
        }
    }
}
