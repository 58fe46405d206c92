/*
 * PM is the reader for PointMobile terminals. BarcodeReader.FindReader probes the single shared
 * instance through TestIfTerminalIsSupported, and that probe succeeds only when DeviceApi returns
 * a non-empty serial number. Initialize and Terminate bracket the device API's lifetime. The
 * vibrator, buzzer, LED and backlight members pass straight through to DeviceApi calls, and
 * Supports lists exactly those facilities plus the serial number.
 */
using System;
using System.Threading;
using BraroLin.Terminal.Hardware;

namespace BraroLin.Barcode.PointMobile {
    /// <summary>
    /// PointMobile terminals, through the device API of PM_DeviceApi.dll. The scan engine's own
    /// API is not part of this library, so the symbologies are not supported.
    /// </summary>
    public class PM : ReaderBase {
        /// <summary>
        /// Single instance, handed to BarcodeReader through Instance.
        /// </summary>
        private static PM mobjInstance = new PM();

        /// <summary>
        /// Cached serial number; it stays null until the device API has filled it in.
        /// </summary>
        private string mstrSerialNumber;

        internal static ReaderBase Instance {
            get { return mobjInstance; }
        }

        public override void Initialize(ReaderType readerType) {
            DeviceApi.DeviceApiInit();
        }

        public override void Terminate() {
            DeviceApi.DeviceApiDeinit();
        }

        /// <summary>
        /// Supported when the device API loads and gives a serial number.
        /// </summary>
        public override bool TestIfTerminalIsSupported() {
            // Reading the serial number is the detection step: on a terminal without
            // PM_DeviceApi.dll the first P/Invoke throws DllNotFoundException, which means "not
            // this terminal".
            try {
                return !string.IsNullOrEmpty(SerialNumber);
            }
            catch (DllNotFoundException) {
                return false;
            }
        }

        public override string SerialNumber {
            get {
                // Only a null cache triggers a device call, so once a value has been read it is
                // reused. If the API leaves the value null, the next read asks again.
                if (mstrSerialNumber == null) {
                    DeviceApi.aDeviceGetSerialNumber(out mstrSerialNumber);
                }
                return mstrSerialNumber;
            }
        }

        public override ISymbologies Symbologies {
            get { return new PointMobileSymbologies(this); }
        }

        public override void EnableTrigger(bool enable) {
        }

        /// <summary>
        /// Symbologies and TimeOut are not in this list, matching the unsupported symbologies
        /// below.
        /// </summary>
        public override bool Supports(ReaderOptions option) {
            switch (option) {
                case ReaderOptions.SerialNumber:
                case ReaderOptions.Led:
                case ReaderOptions.Backlight:
                case ReaderOptions.Vibrate:
                case ReaderOptions.Buzzer:
                    return true;
                default:
                    return false;
            }
        }

        public override TerminalManufacturer Manufacturer {
            get { return TerminalManufacturer.PointMobile; }
        }

        /// <summary>
        /// Blocks the calling thread for the whole interval between switching the vibrator on and
        /// off.
        /// </summary>
        public override void Vibrate(TimeSpan interval) {
            DeviceApi.aVibratorOn(true);
            Thread.Sleep(interval);
            DeviceApi.aVibratorOn(false);
        }

        public override void PlayBuzzer(int scale, int volume, int ms) {
            DeviceApi.BUZZER_SOUND sound = new DeviceApi.BUZZER_SOUND();
            sound.scale = (uint)scale;
            sound.volume = (uint)volume;
            sound.millisecond = (uint)ms;
            DeviceApi.aBuzzerPlay(sound);
        }

        public override void SetLed(bool isOn) {
            // Only the green LED is driven: true turns it on, false turns it off.
            DeviceApi.aLedSet(isOn ? DeviceApi._LED_CONTROL.LED_CONTROL_GREEN_ON : DeviceApi._LED_CONTROL.LED_CONTROL_GREEN_OFF);
        }

        public override void SetBacklight(bool isOn) {
            DeviceApi.aBacklightSetEnable(isOn);
        }
    }

    internal class PointMobileSymbology : UnsupportedSymbology {
        internal PointMobileSymbology(PM owner, Symbology symbology) {
        }
    }
}
