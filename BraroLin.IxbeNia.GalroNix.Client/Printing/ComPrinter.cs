/*
 * Base class for printers reached over a serial COM port, given either directly by number or by a
 * Bluetooth port that supplies the number. Connect opens the port and stores it in _printerPort,
 * which subclasses write to and read from using _encoding. Dispose closes that port and disposes
 * any Bluetooth port.
 */
using System;
using System.IO.Ports;
using System.Text;
using BraroLin.IxbeNia.GalroNix.Client.Charsets;
using BraroLin.Common.Translation;
using BraroLin.Terminal.Hardware.Bluetooth;

namespace BraroLin.IxbeNia.GalroNix.Client.Printing
{
    internal abstract class ComPrinter : IDisposable
    {
        internal class Consts
        {
            /// <summary>
            /// Initial value of Timeout; the two port timeouts below are set on the SerialPort in
            /// Connect and limit how long a single Write or Read may block.
            /// </summary>
            internal static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(15);
            internal static readonly TimeSpan ComPortWriteTimeout = TimeSpan.FromSeconds(15);
            internal static readonly TimeSpan ComPortReadTimeout = TimeSpan.FromSeconds(30);
        }
        private readonly int _comPort;
        protected SerialPort _printerPort;
        private readonly BluetoothComPort _bluetoothPort;
        public TimeSpan? Timeout { get; set; }

        protected Encoding _encoding = TableEncoding.GetTableEncoding(1251);

        /// <summary>
        /// Both protected constructors chain here, so every instance starts with Timeout at 15
        /// seconds.
        /// </summary>
        private ComPrinter()
        {
            Timeout = Consts.DefaultTimeout;
        }

        protected ComPrinter(int comPort)
            : this()
        {
            _comPort = comPort;
        }

        protected ComPrinter(BluetoothComPort bluetoothPort)
            : this(bluetoothPort.ComPortNumber)
        {
            _bluetoothPort = bluetoothPort;
        }

        public void Connect()
        {
            var p = new SerialPort("COM" + _comPort, 9600, Parity.None, 8, StopBits.One)
            {
                WriteTimeout = (int)Consts.ComPortWriteTimeout.TotalMilliseconds,
                ReadTimeout = (int)Consts.ComPortReadTimeout.TotalMilliseconds
            };
            try
            {
                p.Open();
            }
            catch (Exception)
            {
                // Any failure in Open is replaced by this one translated message, and the original
                // exception is not kept.
                throw new Exception(TranslationTools.Translate("Не удаётся подключиться к принтеру. Проверьте, что на терминале активирован Bluetooth, а принтер включен."));
            }
            // Assigned only after Open succeeds, so a failed Connect leaves _printerPort
            // unchanged.
            _printerPort = p;
        }

        public virtual void Dispose()
        {
            if (_printerPort != null)
            {
                System.Threading.Thread.Sleep(1000);
                _printerPort.Close();
            }
            if (_bluetoothPort != null)
                _bluetoothPort.Dispose();
            _printerPort = null;
        }
    }
}
