/*
 * Describes one scanner as a reader type plus a display name. The static constructor creates the
 * shared DefaultReader, of type Default with a fixed name.
 */
using System;

namespace BraroLin.Barcode {
    public class Reader {
        private ReaderType _Type;
        private string _Name;

        private static Reader _DefaultReader;

        /// <summary>
        /// Runs before any use of Reader, and only this class can replace DefaultReader, so it is
        /// set before any caller can read it.
        /// </summary>
        static Reader() {
            DefaultReader = new Reader(ReaderType.Default, "Сканер");
        }

        public Reader(ReaderType type, string name) {
            Type = type;
            Name = name;
        }

        public ReaderType Type {
            get { return _Type; }
            set { _Type = value; }
        }

        public string Name {
            get { return _Name; }
            set { _Name = value; }
        }

        public static Reader DefaultReader {
            get { return _DefaultReader; }
            private set { _DefaultReader = value; }
        }
    }
}
