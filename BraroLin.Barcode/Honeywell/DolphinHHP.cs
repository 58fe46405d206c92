/*
 * DolphinHHP is a ReaderBase that identifies a Honeywell Dolphin terminal through native kernel
 * IOCTLs, or through USI_GetSysInfo for the 6000. It forwards scanning work to an adapter class
 * loaded by reflection from HoneywellAdapter.dll in the same folder. GetModelNum reads and caches
 * the numeric model, and Model maps that number to a TerminalModel. GetAdapter uses both to choose
 * an adapter type name, creates the adapter through its static GetInstance factory, and keeps it
 * only if the adapter accepts the terminal. The adapter and the loaded assembly are static, so
 * once loaded they are shared by every DolphinHHP object.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using BraroLin.Terminal.Hardware;
using log4net;

namespace BraroLin.Barcode.Honeywell {
    public class DolphinHHP : ReaderBase {
        private ILog _log = LogManager.GetLogger(typeof(DolphinHHP));

        private const uint FILE_DEVICE_HAL = 0x00000101;
        private const uint METHOD_BUFFERED = 0;
        private const uint FILE_ANY_ACCESS = 0;
        /// <summary>
        /// These codes follow the Windows CE CTL_CODE layout: the device type sits in the high 16
        /// bits, the access in bits 14-15, the function number in bits 2-13 and the transfer method
        /// in the low two bits.
        /// </summary>
        private const uint IOCTL_HAL_HHP_GET_MFG_SERIAL_NUM_EX = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((2310) << 2) | (METHOD_BUFFERED);
        private const uint IOCTL_HAL_HHP_GET_MFG_SERIAL_NUM = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((2301) << 2) | (METHOD_BUFFERED);
        /// <summary>
        /// For function 2305, 0x101 &lt;&lt; 16 gives 0x01010000 and 2305 &lt;&lt; 2 gives 0x2404,
        /// so the code is 0x01012404.
        /// </summary>
        private const uint IOCTL_HAL_HHP_GET_MFG_MODEL_NUM = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((2305) << 2) | (METHOD_BUFFERED);

        // Place the target assembly into the application's folder that includes the 
        // hardware specific implementation to make this solution work. The target DLL
        // will provide implementations for the hardware related facilities.
        private static ReaderBase mobjAdapter;
        /// <summary>
        /// Kept separately from the adapter, so a retry of GetAdapter after a failed adapter
        /// creation does not load the DLL again.
        /// </summary>
        private static Assembly masmHWAdapter;

        // Required for native access to hardware.
        [DllImport("coredll", SetLastError = true)]
        private static extern bool KernelIoControl(uint dwIoControlCode, IntPtr InData, int InDataSize,
                                                   [Out][In][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] OutData,
                                                   int nOutDataSize,
                                                   ref int lpBytesReturned);
        /// <summary>
        /// This overload writes the reply straight into one int; GetModelNum calls it with a 4-byte
        /// size.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        private static extern bool KernelIoControl(uint dwIoControlCode, IntPtr InData, int InDataSize,
                                                   [Out][In] ref int OutData,
                                                   int nOutDataSize,
                                                   ref int lpBytesReturned);
        [DllImport("VADOne_API.dll")]
        public static extern int USI_GetSysInfo(ref SYSINFO sysinfo);

        /// <summary>
        /// Each array is marshalled inline in the order given, 308 bytes in total. Resizing or
        /// reordering a field shifts every later field against the native layout.
        /// </summary>
        public struct SYSINFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucDeviceName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucManufactureID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucPartNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucConfigNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]       public byte[] ucSerialNumberMB;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]       public byte[] ucSerialNumberRO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]       public byte[] ucSerialNumberRW;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucManufactureDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]       public byte[] ucMicroPVer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]       public byte[] ucBootloaderVer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]       public byte[] ucOSVer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]       public byte[] ucIPLVer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucBTMACAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]       public byte[] ucWiFiMACAddresss;
        }

        /// <summary>
        /// Gets the instance of Honeywell Dolphin HHP.
        /// </summary>
        internal static ReaderBase Instance {
            // Returns the single object created by the static field initializer in the ReaderBase
            // region below.
            get { return mobjInstance; }
        }

        /// <summary>
        /// Gets the current CE OEM adapter instance.
        /// </summary>
        private ReaderBase GetAdapter() {
            // An adapter is built only while none is cached. After one succeeds, every later call
            // returns that same object.
            if (mobjAdapter == null) {
                try {
                    if (masmHWAdapter == null) {
                        // Use the current executing path to probe the location of the HW target assembly.
                        string hwAdapterFileName = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                        // The adapter DLL is probed in the directory of the executing assembly's
                        // first module.
                        hwAdapterFileName = Path.Combine(Path.GetDirectoryName(hwAdapterFileName), "HoneywellAdapter.dll");
                        masmHWAdapter = Assembly.LoadFrom(hwAdapterFileName);
                    }

                    // A suffix is appended below: either a model number, so 7850 gives
                    // ...HoneywellDolphin7850, or the fixed 70E.
                    string adapterType = "BraroLin.Barcode.HoneywellAdapter.HoneywellDolphin";
                    int model = GetModelNum();
                    _log.Debug(string.Format("model:{0}", model));
                    // These models share the 7600 adapter: 9951, 9950, 9900, 9700 and 6000, plus
                    // 6500 or 6510 under Windows Mobile. For example, 9700 becomes 7600. Model is
                    // checked as well as model so that the raw code Model maps to
                    // HoneywellDolphin6510 is also caught.
                    if (model == 9951 || model == 9950 || model == 9900 || model == 9700 || model == 6000 || (model == 6500 && SystemInfo.IsWindowsMobile) || (Model == TerminalModel.HoneywellDolphin6510 && SystemInfo.IsWindowsMobile)) {
                        _log.Debug(string.Format("{0} -> 7600", model));
                        model = 7600;
                    }
                    // 7900 and 9500 use the 7850 adapter.
                    if (model == 7900 || model == 9500) {
                        model = 7850;
                    }

                    // && binds tighter than ||, so each side reads as "this model and not Windows
                    // Mobile". Either side selects the 6100 adapter.
                    if (model == 6500 && !SystemInfo.IsWindowsMobile || (Model == TerminalModel.HoneywellDolphin6510 && !SystemInfo.IsWindowsMobile)) {
                        _log.Debug(string.Format("{0} -> 6100", model));
                        model = 6100;
                    }

                    // These three models always use the 70E type name, whatever number the mapping
                    // above produced.
                    if (Model == TerminalModel.HoneywellDolphin60S || Model == TerminalModel.HoneywellDolphin70E || Model == TerminalModel.HoneywellDolphin6110) {
                        adapterType += "70E";
                    }
                    else {
                        adapterType = adapterType + model;
                    }
                    // The true argument makes a missing type throw. The empty catch turns that,
                    // like any other failure here, into the FileNotFoundException below.
                    Type adapter = masmHWAdapter.GetType(adapterType, true);
                    // The factory is invoked as a static method with
                    // BarcodeReader.BarcodeProcessor as its only argument. If no GetInstance
                    // method exists, mi is null and Invoke throws inside the try.
                    MethodInfo mi = adapter.GetMethod("GetInstance");
                    // Invoke the static factory method of the adapter type.
                    object iface = mi.Invoke(null, new object[] { BarcodeReader.BarcodeProcessor });
                    // Get the instance.
                    ReaderBase adapterInstance = (ReaderBase)iface;
                    // Test if supported; only a supported adapter is kept.
                    if (adapterInstance.TestIfTerminalIsSupported()) {
                        // The test that runs here is the adapter's own override, not the one in
                        // this class.
                        mobjAdapter = adapterInstance;
                    }
                }
                catch {
                }
            }
            // Every failure in the block above ends here: a missing DLL, an unknown type, a failed
            // factory call, or a false result or an exception from TestIfTerminalIsSupported. Each one
            // leaves the adapter null and surfaces as this single exception type.
            if (mobjAdapter == null) {
                throw new FileNotFoundException("HoneywellAdapter.dll not found.");
            }
            return mobjAdapter;
        }

        /// <summary>
        /// Attempts to initialize the barcode scanning device.
        /// </summary>
        /// <param name="readerType">Specifies the type of reader used for barcode scanning.</param>
        public override void Initialize(ReaderType readerType) {
            // Forward requested reader type to locate correct reader instance.
            GetAdapter().Initialize(readerType);
        }

        /// <summary>
        /// Terminates the barcode scanning device.
        /// </summary>
        public override void Terminate() {
            // Terminate also goes through GetAdapter, so without a loadable adapter it throws
            // rather than doing nothing.
            GetAdapter().Terminate();
        }

        /// <summary>
        /// Overrides base implementation to query for supported options found in this API. Method returns boolean, if TRUE
        /// the option might be used else method returns false.
        /// </summary>
        /// <param name="Option">The options member to query for.</param>
        public override bool Supports(ReaderOptions Option) {
            // Answered locally without loading the adapter, so this works even when
            // HoneywellAdapter.dll is absent.
            switch (Option) {
                case ReaderOptions.Backlight:
                    // Backlight is not supported.
                    return false;
                case ReaderOptions.SerialNumber:
                case ReaderOptions.Symbologies:
                case ReaderOptions.TimeOut:
                case ReaderOptions.Led:
                    return true;
                case ReaderOptions.Vibrate:
                    // Vibrate is reported only for the 70E and 60S. Model may run the model IOCTL
                    // on its first use.
                    switch (Model) {
                        case TerminalModel.HoneywellDolphin70E:
                        case TerminalModel.HoneywellDolphin60S:
                            return true;
                        default:
                            return false;
                    }
                default:
                    return false;
            }
        }

        #region ReaderBase implementation

        /// <summary>
        /// Created when the class is first used. Instance returns it.
        /// </summary>
        private static DolphinHHP mobjInstance = new DolphinHHP();

        // Because serial number is a resource that requires hardware access just do it once.
        private string mstrSerialNumber;

        /// <summary>
        /// The result of the first read is cached in mstrSerialNumber and returned on later calls
        /// as long as it is not null.
        /// </summary>
        public override string SerialNumber {
            get {
                if (mstrSerialNumber != null) {
                    return mstrSerialNumber;
                }
                // The 6000 takes its serial number from the 20-byte ucSerialNumberRO field of the
                // structure filled by USI_GetSysInfo.
                if (Model == TerminalModel.HoneywellDolphin6000) {
                    SYSINFO sysInfo = new SYSINFO();
                    USI_GetSysInfo(ref sysInfo);
                    mstrSerialNumber = Util.GetStringFromBytes(sysInfo.ucSerialNumberRO, sysInfo.ucSerialNumberRO.Length);
                }
                else {
                    // The 48-byte buffer holds up to 24 UTF-16 characters.
                    byte[] rgData = new byte[48];
                    int ioLength = 0;
                    // The extended IOCTL is tried first, and the older one only if the first call
                    // fails. If both fail, ioLength is set to 0, so the decoded string is empty.
                    if (!KernelIoControl(IOCTL_HAL_HHP_GET_MFG_SERIAL_NUM_EX, IntPtr.Zero, 0,
                        rgData, rgData.Length, ref ioLength)) {
                        if (!KernelIoControl(IOCTL_HAL_HHP_GET_MFG_SERIAL_NUM, IntPtr.Zero, 0,
                            rgData, rgData.Length, ref ioLength)) {
                            ioLength = 0;
                        }
                    }
                    // Only the bytes the driver reported are decoded; for example, 20 bytes give
                    // 10 characters.
                    mstrSerialNumber = Encoding.Unicode.GetString(rgData, 0, ioLength);
                }
                mstrSerialNumber = Util.TrimZero(mstrSerialNumber);
                return mstrSerialNumber;
            }
        }

        public override Reader[] Readers {
            get { return GetAdapter().Readers; }
        }

        public override ScanMode ScanMode {
            get {
                return GetAdapter().ScanMode;
            }
            set {
                // The setter forwards the value straight to the adapter; nothing is stored in this
                // class.
                GetAdapter().ScanMode = value;
            }
        }

        /// <summary>
        /// Forwarded for every model, including those where Supports(Vibrate) returns false.
        /// </summary>
        public override void Vibrate(TimeSpan interval) {
            GetAdapter().Vibrate(interval);
        }

        public override ISymbologies Symbologies {
            get { return GetAdapter().Symbologies; }
        }

        public override TimeSpan TimeOut {
            get { return GetAdapter().TimeOut; }
            set { GetAdapter().TimeOut = value; }
        }

        /// <summary>
        /// To provide an implementation for this method is a requirement for any target OEM implementation.
        /// The method determines if the target terminal is correct and is supported 
        /// </summary>
        public override bool TestIfTerminalIsSupported() {
            // Gates run in this order: the decoder DLL must exist, the OEM string must match, the
            // serial number must be non-empty, and only then is the model number checked.
            if (!File.Exists(@"\Windows\decoder.dll")) {
                return false;
            }
            // Lower-casing makes the comparisons below ignore case. Every value must match exactly
            // except "d6000", which only has to appear somewhere in the string.
            string oem = Util.GetOemInfo().ToLower();
            _log.Debug(string.Format("DolphinHHP.TestIfTerminalIsSupported(). OEM:{0}", oem));
            if (oem != "hhp" && oem != "d7600" && oem != "hand held products" && oem != "handheld products" && oem != "honeywell" && oem != "70e black, honeywell" && oem != "60s. honeywell" && oem != "6110, honeywell" && oem.IndexOf("d6000") < 0 && oem != "6510, honeywell") {
                return false;
            }
            // Reading SerialNumber here performs the first hardware read and caches its result.
            _log.Debug(string.Format("DolphinHHP.TestIfTerminalIsSupported(). SerialNumber:{0}", SerialNumber));
            if (string.IsNullOrEmpty(SerialNumber)) {
                return false;
            }
            int modelNum = GetModelNum();
            _log.Debug(string.Format("DolphinHHP.TestIfTerminalIsSupported(). model:{0}", modelNum.ToString()));
            // Plain decimal model numbers are accepted, plus four raw codes that Model maps to the
            // 70E, 60S, 6110 and 6510.
            switch (modelNum) {
                case 7600:
                case 7850:
                case 7900:
                case 9700:
                case 9900:
                case 9500:
                case 9950:
                case 9951:
                case 6100:
                case 6510:
                case 6000:
                case 6500:
                case 0x20653037:
                case 0x20733036:
                case 0x30313136:
                case 0x30313536:
                    return true;
            }
            return false;
        }

        // Because model number is a resource that requires hardware access just do it once.
        private static int _modelNum = 0;

        /// <summary>
        /// A value of 0 means "not read yet", so a terminal that reports 0 is queried again on
        /// every call.
        /// </summary>
        public static int GetModelNum() {
            if (_modelNum == 0) {
                // ioLength is passed both as the output size and as the bytes-returned reference,
                // starting at 4.
                int ioLength = Marshal.SizeOf(typeof(int));
                if (KernelIoControl(IOCTL_HAL_HHP_GET_MFG_MODEL_NUM, IntPtr.Zero, 0,
                    ref _modelNum, ioLength, ref ioLength)) {
                    // A reply of any length other than 4 bytes is discarded.
                    if (ioLength != Marshal.SizeOf(typeof(int))) {
                        _modelNum = 0;
                    }
                }
                // Fallback for when the IOCTL fails or yields 0: an OEM string containing "d6000"
                // gives 6000. Otherwise 0 remains and the next call tries again.
                if (_modelNum == 0) {
                    string oem = Util.GetOemInfo().ToLower();
                    if (oem.IndexOf("d6000") >= 0) {
                        _modelNum = 6000;
                    }
                }
            }
            return _modelNum;
        }

        public override TerminalManufacturer Manufacturer {
            get {
                return GetAdapter().Manufacturer;
            }
        }

        /// <summary>
        /// No TerminalModel is cached; each call maps the cached number again.
        /// </summary>
        public override TerminalModel Model {
            get {
                int modelNum = GetModelNum();
                try {
                    // 6500 is the only number whose result depends on the operating system.
                    if (modelNum == 6500 && SystemInfo.IsWindowsMobile) {
                        return TerminalModel.HoneywellDolphin6500WM;
                    }
                    if (modelNum == 0x20733036) {
                        return TerminalModel.HoneywellDolphin60S;
                    }
                    if (modelNum == 0x20653037) {
                        return TerminalModel.HoneywellDolphin70E;
                    }
                    if (modelNum == 0x30313136) {
                        return TerminalModel.HoneywellDolphin6110;
                    }
                    if (modelNum == 0x30313536) {
                        return TerminalModel.HoneywellDolphin6510;
                    }
                    // Other numbers are mapped by name, so 7600 gives HoneywellDolphin7600. A
                    // number with no matching member makes Enum.Parse throw, and the catch then
                    // returns Unknown.
                    return (TerminalModel)Enum.Parse(typeof(TerminalModel), "HoneywellDolphin" + modelNum, false);
                }
                catch {
                    return TerminalModel.Unknown;
                }
            }
        }

        public override void EnableTrigger(bool enable) {
            GetAdapter().EnableTrigger(enable);
        }

        public override GoodReadSoundMode GoodReadSound {
            get {
                return GetAdapter().GoodReadSound;
            }
            set {
                // The adapter is set first, so if that call throws, PlayInternalGoodReadSound
                // stays unchanged.
                GetAdapter().GoodReadSound = value;
                // USE A LITTLE BIT INSIDE OUT STYLE TO MAKE THIS WORK WITH AND WITHOT HARDWARE. ANYHOW, IT MUST BE DONE FOR THE INTERFACE.
                BarcodeReader.PlayInternalGoodReadSound = (value == GoodReadSoundMode.InternalWinBarcodeLibSound);
            }
        }

        public override void SetLed(bool isOn) {
            GetAdapter().SetLed(isOn);
        }

        /// <summary>
        /// Forwarded to the adapter even though Supports(Backlight) returns false.
        /// </summary>
        public override void SetBacklight(bool isOn) {
            GetAdapter().SetBacklight(isOn);
        }
        #endregion
    }
}
