using System;
using BraroLin.Barcode;
using Microsoft.Win32;

namespace BraroLin.Terminal.Hardware {
    public enum TerminalManufacturer {
        Unknown,
        Honeywell,
        Motorola,
        PointMobile,
    }

    /// <summary>
    /// HoneywellDolphin followed by the model number is the name DolphinHHP looks up.
    /// </summary>
    public enum TerminalModel {
        Unknown,
        HoneywellDolphin6000,
        HoneywellDolphin6100,
        HoneywellDolphin6110,
        HoneywellDolphin6500,
        HoneywellDolphin6500WM,
        HoneywellDolphin6510,
        HoneywellDolphin60S,
        HoneywellDolphin70E,
        HoneywellDolphin7600,
        HoneywellDolphin7850,
        HoneywellDolphin7900,
        HoneywellDolphin9500,
        HoneywellDolphin9700,
        HoneywellDolphin9900,
        HoneywellDolphin9950,
        HoneywellDolphin9951,
        PP7i,
    }

    public static class SystemInfo {
        /// <summary>
        /// Windows CE in its Windows Mobile edition (Pocket PC or Smartphone).
        /// </summary>
        public static bool IsWindowsMobile {
            get {
                if (Environment.OSVersion.Platform != PlatformID.WinCE) {
                    return false;
                }
                string platform = Util.GetSystemParameterString(Util.SPI_GETPLATFORMTYPE);
                return platform == "PocketPC" || platform == "SmartPhone";
            }
        }

        /// <summary>
        /// Read from the system state store, where the terminal records its camera (bit 1).
        /// </summary>
        public static bool CameraPresent {
            get {
                object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\System\State\Hardware", "Camera", 0);
                return value is int && ((int)value & 1) != 0;
            }
        }
    }

    public static class DeviceInformation {
        /// <summary>
        /// The folder of the terminal's internal flash, kept across resets; on a PC the user's
        /// local application data folder.
        /// </summary>
        public static string InternalFlashDir {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create); }
        }
    }
}
