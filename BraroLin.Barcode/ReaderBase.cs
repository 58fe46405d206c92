using System;
using BraroLin.Terminal.Hardware;

namespace BraroLin.Barcode {
    /// <summary>
    /// A terminal's barcode reader. The members with a body answer as a device without that
    /// facility does: nothing is supported, the buzzer, vibrator, LED and backlight do nothing.
    /// </summary>
    public abstract class ReaderBase {
        private ScanMode _scanMode;
        private TimeSpan _timeOut;
        private GoodReadSoundMode _goodReadSound;

        public abstract void Initialize(ReaderType readerType);

        public abstract void Terminate();

        /// <summary>
        /// Tells whether this reader is the one of the terminal the program runs on.
        /// </summary>
        public abstract bool TestIfTerminalIsSupported();

        public abstract string SerialNumber { get; }

        public abstract ISymbologies Symbologies { get; }

        public abstract void EnableTrigger(bool enable);

        public virtual bool Supports(ReaderOptions option) {
            return false;
        }

        public virtual Reader[] Readers {
            get { return new Reader[] { Reader.DefaultReader }; }
        }

        public virtual ScanMode ScanMode {
            get { return _scanMode; }
            set { _scanMode = value; }
        }

        public virtual TimeSpan TimeOut {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        public virtual TerminalManufacturer Manufacturer {
            get { return TerminalManufacturer.Unknown; }
        }

        public virtual TerminalModel Model {
            get { return TerminalModel.Unknown; }
        }

        /// <summary>
        /// InternalWinBarcodeLibSound leaves the good-read sound to BarcodeReader, which plays it
        /// for every scan it hands on.
        /// </summary>
        public virtual GoodReadSoundMode GoodReadSound {
            get { return _goodReadSound; }
            set {
                _goodReadSound = value;
                BarcodeReader.PlayInternalGoodReadSound = (value == GoodReadSoundMode.InternalWinBarcodeLibSound);
            }
        }

        public virtual void Vibrate(TimeSpan interval) {
        }

        /// <summary>
        /// Plays a tone: scale is the pitch step, volume the loudness step, ms the length.
        /// </summary>
        public virtual void PlayBuzzer(int scale, int volume, int ms) {
        }

        public virtual void SetLed(bool isOn) {
        }

        public virtual void SetBacklight(bool isOn) {
        }
    }
}
