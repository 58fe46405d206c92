using System;
using System.Runtime.InteropServices;

namespace BraroLin.Barcode.PointMobile {
    /// <summary>
    /// Each lookup through the indexer creates a new PointMobileSymbology. Nothing is cached.
    /// </summary>
    internal class PointMobileSymbologies : ISymbologies {
        PM _owner;

        internal PointMobileSymbologies(PM owner) {
            _owner = owner;
        }

        public ISymbology this[Symbology index] {
            get {
                return new PointMobileSymbology(_owner, index);
            }
        }
    }

    /* provides all the device functions */
    internal static class DeviceApi
    {
        /// <summary>
        /// API indexes passed to these entry points are (major &lt;&lt; 16) | minor, as built in
        /// the enums below.
        /// </summary>
        [DllImport("PM_DeviceApi.dll")]
        internal extern static IntPtr DeviceApiInit();
        [DllImport("PM_DeviceApi.dll")]
        internal extern static bool  DeviceApiDeinit();
        [DllImport("PM_DeviceApi.dll")]
        internal extern static bool  DeviceApiSet( uint dwApiIndex, IntPtr p, uint size, uint n);
        [DllImport("PM_DeviceApi.dll")]
        internal extern static bool  DeviceApiSet( uint dwApiIndex, [In]ref BUZZER_SOUND p, int size, uint n );
        /// <summary>
        /// This overload passes no count pointer. Callers rely only on the bool result and on the
        /// contents of the buffer.
        /// </summary>
        [DllImport("PM_DeviceApi.dll")]
        internal extern static bool  DeviceApiGet( uint dwApiIndex, [In, Out]byte[] p, int size, int n, IntPtr pn);
        [DllImport("PM_DeviceApi.dll")]
        internal extern static bool  DeviceApiGet( uint dwApiIndex, IntPtr p, int  size, int n, ref uint pn);

        /// <summary>
        /// Three consecutive uints make up the native layout. aBuzzerPlay passes Marshal.SizeOf of
        /// this struct, 12 bytes, as the size.
        /// </summary>
        public struct BUZZER_SOUND
        {
            public uint scale;
            public uint volume;
            public uint millisecond;
        }
        
        public static bool aDeviceGetSerialNumber( out string serialNumber ) {
        	// The buffer is fixed at 256 bytes. The string is built from it even when the call
        	// fails, so on failure the result is whatever the zeroed buffer decodes to.
        	byte[] buffer = new byte[256];
        	bool result = DeviceApiGet( (uint)_SYSINFO.DEVICEAPI_SYSINFO_SERIAL_NUMBER, buffer, buffer.Length, 0, IntPtr.Zero);
            serialNumber = Util.GetStringFromBytes(buffer);
            return result;
        }

        public static bool aDeviceGetModelNumber( out string model ) {
        	byte[] buffer = new byte[256];
        	bool result = DeviceApiGet( (uint)_SYSINFO.DEVICEAPI_SYSINFO_MODEL_NUMBER, buffer, buffer.Length, 0, IntPtr.Zero);
            model = Util.GetStringFromBytes(buffer);
            return result;
        }

        /// <summary>
        /// The two groups reuse the same numbers, for example 0x01 is both RED_ON and P_GREEN_ON.
        /// ToString on a value may therefore print either name. The meaning depends on which group
        /// the device uses.
        /// </summary>
        internal enum _LED_CONTROL
        {
                LED_CONTROL_RED_ON	= 0x01,				// RED LED ON
                LED_CONTROL_RED_OFF	= 0x03,				// RED LED OFF
                LED_CONTROL_GREEN_ON	= 0x04,			// GREEN LED ON
                LED_CONTROL_GREEN_OFF	= 0x0c,			// GREEN LED OFF
                LED_CONTROL_BLUE_ON	= 0x10,				// BLUE LED ON
                LED_CONTROL_BLUE_OFF	= 0x30,			// BLUE LED OFF
                LED_STATUS_RED		= 0x01,				// RED Status
                LED_STATUS_BLUE		= 0x02,				// BLUE Status
                LED_STATUS_GREEN		= 0x04,			// GREEN Status

                // The following codes are used in CORE
                LED_CONTROL_P_GREEN_ON	= 0x01,			// Green LED ON
                LED_CONTROL_P_GREEN_OFF	= 0x02,			// Green LED OFF
                LED_CONTROL_P_RED_ON		= 0x03,		// Red LED ON
                LED_CONTROL_P_RED_OFF	= 0x04,			// Red LED OFF
                LED_CONTROL_K_BLUE_ON	= 0x05,			// Blue LED ON
                LED_CONTROL_K_BLUE_OFF	= 0x06,			// Blue LED OFF
                LED_CONTROL_K_YELLOW_ON	= 0x07,			// Yellow LED ON
                LED_CONTROL_K_YELLOW_OFF	= 0x08,		// Yellow LED OFF
                LED_CONTROL_S_GREEN_ON	= 0x09,			// Green LED ON
                LED_CONTROL_S_GREEN_OFF	= 0x0A,			// Green LED OFF
                LED_CONTROL_S_RED_ON		= 0x0B,		// Red LED ON
                LED_CONTROL_S_RED_OFF	= 0x0C,			// Red LED OFF
                LED_STATUS_P_GREEN	= 0x01,				// Green Status
                LED_STATUS_P_RED		= 0x02,				// Red Status
                LED_STATUS_K_BLUE	= 0x03,				// Blue Status
                LED_STATUS_K_YELLOW	= 0x04,				// Yellow Status
                LED_STATUS_S_GREEN	= 0x05,				// Green Status
                LED_STATUS_S_RED	= 0x06,				// Red Status
        }

        public static bool aLedSet( _LED_CONTROL status ) {
            // The LED command goes in the last argument. No buffer is passed, so size is 0.
            return  DeviceApiSet( (uint)_LED.DEVICEAPI_LED_CONTROL, IntPtr.Zero, 0, (uint) status);
        }

        public static bool aBacklightSetEnable( bool enabled ) {
            // Enable is sent as 1 and disable as 0, in the last argument.
            return  DeviceApiSet( (uint)_BACKLIGHT.DEVICEAPI_BACKLIGHT_ENABLE, IntPtr.Zero, 0, (uint) ( enabled ? 1 : 0));
        }

        public static bool aDeviceGetTriggerType(int trigger, out uint type) {
            type = 0;
            // The index is (7 << 16) | 0x08 = 0x70008, from the keyboard major. The trigger number
            // goes in the count slot and the type comes back through ref.
            return DeviceApiGet(((uint)_MAJOR.DEVICEAPI_MAJORI_KEYBD << 16) | 0x08, IntPtr.Zero, 0, trigger, ref type);
        }

        public static bool aVibratorOn( bool on ) {
            return  DeviceApiSet( (uint)_VIBRATOR.DEVICEAPI_VIBRATOR_ON, IntPtr.Zero, 0, (uint) ( on ? 1 : 0));
        }
        public static bool aBuzzerPlay( BUZZER_SOUND pBuzzerSound ) {
            // The struct is passed by reference together with its marshalled size.
            return DeviceApiSet((uint)_BUZZER.DEVICEAPI_BUZZER_PLAY, ref pBuzzerSound, System.Runtime.InteropServices.Marshal.SizeOf(pBuzzerSound), 0);
        }

        /* LOW LEVEL Information and defines*/
        private enum _MAJOR
        {
            DEVICEAPI_MAJORI_UTIL          =    0x01,        //  1
            DEVICEAPI_MAJORI_VERINFO       =    0x02,        //  2
            DEVICEAPI_MAJORI_SYSINFO       =    0x03,        //  3
            DEVICEAPI_MAJORI_SYSTEM        =    0x04,        //  4
            DEVICEAPI_MAJORI_POWER         =    0x05,        //  5
            DEVICEAPI_MAJORI_TOUCH         =    0x06,        //  6
            DEVICEAPI_MAJORI_KEYBD         =    0x07,        //  7
            DEVICEAPI_MAJORI_BACKLIGHT     =    0x08,        //  8
            DEVICEAPI_MAJORI_PHONE         =    0x09,        //  9
            DEVICEAPI_MAJORI_GPS           =    0x0A,        // 10
            DEVICEAPI_MAJORI_WIFI          =    0x0B,        // 11
            DEVICEAPI_MAJORI_BT            =    0x0C,        // 12
            DEVICEAPI_MAJORI_RFID          =    0x0D,        // 13
            DEVICEAPI_MAJORI_BUZZER        =    0x0E,        // 14
            DEVICEAPI_MAJORI_VIBRATOR      =    0x0F,        // 15
            DEVICEAPI_MAJORI_LED           =    0x10,        // 16
            DEVICEAPI_MAJORI_GSENSOR       =    0x11,        // 17
            DEVICEAPI_MAJORI_STORAGE       =    0x12,        // 18
            DEVICEAPI_MAJORI_USB           =    0x13,        // 19
            DEVICEAPI_MAJORI_LAST          =    0x14,        // 20
        };

        private enum _SYSINFO : uint
        {
            DEVICEAPI_SYSINFOI_COUNT                =    0x00,            //  0  (RO) Info Tag Count
            DEVICEAPI_SYSINFOI_MODEL_NUMBER         =    0x01,            //  1  (RO) Model Number                
            DEVICEAPI_SYSINFOI_MODEL_NAME           =    0x02,            //  2  (RO) Model Name                  
            DEVICEAPI_SYSINFOI_PRODUCT_NUMBER       =    0x03,            //  3  (RO) Product Number                               
            DEVICEAPI_SYSINFOI_SERIAL_NUMBER        =    0x04,            //  4  (RO) Serial Number                               
            DEVICEAPI_SYSINFOI_UUID                 =    0x05,            //  5  (RO) UUID (128-bit) in XXXXXXXX-XXXXXXXX-XXXXXXXX-XXXXXXXX format                         
            DEVICEAPI_SYSINFOI_LICENSE_KEY          =    0x06,            //  6  (RO) License key (64-bit) in XXXXXXXX-XXXXXXXX format                           
            DEVICEAPI_SYSINFOI_BOOT_TYPE            =    0x07,            //  7  (RO) Type of boot - NOR, NAND, Network, and ROM                    
            DEVICEAPI_SYSINFOI_OS_TYPE              =    0x08,            //  8  (RO) Type of OS - WinCE, Android etc.                
            DEVICEAPI_SYSINFOI_LANGUAGE             =    0x09,            //  9  (RO) Language Code in OEM Format                                     
            DEVICEAPI_SYSINFOI_HARDWARE             =    0x0A,            // 10  (RO) Hardware Version  (CPV = 0xCP, CPype, CP = Major Number, V = Minor Number)
            DEVICEAPI_SYSINFOI_SCANNER_TYPE         =    0x0B,            // 11  (RO) Scanner Type - ONED_LASER, TWOD_PENGINE, TWOD_IMAGER, TWOD_CEVA etc.
            DEVICEAPI_SYSINFOI_BT_MAC               =    0x0C,            // 12  (RO) BT MAC in XX-XX-XX-XX-XX-XX format                                
            DEVICEAPI_SYSINFOI_WLAN_MAC             =    0x0D,            // 13  (RO) WiFi MAC in XX-XX-XX-XX-XX-XX format
            DEVICEAPI_SYSINFOI_SPECIAL_PART_NUMBER  =    0x0E,            // 14  (RO) Special Part Number
            DEVICEAPI_SYSINFOI_MANUFACTURE_DATE     =    0x0F,            // 15  (RO) Manufacturing Date
            DEVICEAPI_SYSINFOI_KEYBOARD_TYPE        =    0x10,            // 16  (RO) Type of Keyboard Solution (Soft or Hard keys)
            DEVICEAPI_SYSINFOI_TOUCH_TYPE           =    0x11,            // 17  (RO) Type of Touch Solution (resistive or capacitive)
            DEVICEAPI_SYSINFOI_DISPLAY_TYPE         =    0x12,            // 18  (RO) Type of display (TFT or E-Ink)
            DEVICEAPI_SYSINFOI_BLUETOOTH_TYPE       =    0x13,            // 19  (RO) Type of bluetooth radio (BM155 or QCA)
            DEVICEAPI_SYSINFOI_WLAN_TYPE            =    0x14,            // 20  (RO) Type of WLAN radio (RS11i or QCA)
            DEVICEAPI_SYSINFOI_WWAN_TYPE            =    0x15,            // 21  (RO) Type of WWAN radio (GOBI3000 or NONE)
            DEVICEAPI_SYSINFOI_GPS_TYPE             =    0x16,            // 22  (RO) Type of GPS solution (internal or external)
            DEVICEAPI_SYSINFOI_NAND_TYPE            =    0x17,            // 23  (RO) Type of NAND flash (16MB - K9F2808, 32MB - K9F5608 or 64MB - K9K8G08)
            DEVICEAPI_SYSINFOI_CAMERA_TYPE          =    0x18,            // 24  (RO) Type of camera (5MPixel)
            DEVICEAPI_SYSINFOI_RFID_TYPE            =    0x19,            // 25  (RO) Type of RFID radio (default or Felica)
            DEVICEAPI_SYSINFOI_FILESYSTEM_TYPE      =    0x1A,            // 26  (RO) Type of File System (MOVINAND 32GB)
            DEVICEAPI_SYSINFOI_SCANNER_SN           =    0x1B,            // 27  (RO) Scanner Serial Number (Core or Imager)
            DEVICEAPI_SYSINFOI_SCANNER_FOCUS        =    0x1C,            // 28  (RO) Current Focus of the scanner
            DEVICEAPI_SYSINFOI_IMAGER_INFO          =    0x1D,            // 29  (RO) Imager Part Number
            DEVICEAPI_SYSINFOI_ODM_TRACKING_NUMBER  =    0x1E,            // 30  (RO) Odm Tracking Number
            DEVICEAPI_SYSINFOI_DEVICEID				=    0x1F,			// 31  (RO) DEVICE ID
            DEVICEAPI_SYSINFOI_LAST                 =    0x20,			// 32  (--) Last One
            /// <summary>
            /// Each major sits in the high 16 bits and each minor in the low bits. For example, 3
            /// &lt;&lt; 16 | 4 = 0x30004 is the serial number index.
            /// </summary>
            DEVICEAPI_SYSINFO						=	((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO) << 16,									// 196608 (0x30000)
            /// <summary>
            /// The COUNT minor is 0, so this equals the bare major value above.
            /// </summary>
            DEVICEAPI_SYSINFO_COUNT					=   ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_COUNT),				// 196608 (0x30000)
            DEVICEAPI_SYSINFO_MODEL_NUMBER			=   ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_MODEL_NUMBER),				// 196609 (0x30001)
            DEVICEAPI_SYSINFO_MODEL_NAME			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_MODEL_NAME),				// 196610 (0x30002)
            DEVICEAPI_SYSINFO_PRODUCT_NUMBER		=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_PRODUCT_NUMBER),			// 196611 (0x30003)
            DEVICEAPI_SYSINFO_SERIAL_NUMBER			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_SERIAL_NUMBER),			// 196612 (0x30004)
            DEVICEAPI_SYSINFO_UUID					=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_UUID),					// 196613 (0x30005)
            DEVICEAPI_SYSINFO_LICENSE_KEY			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_LICENSE_KEY),			// 196614 (0x30006)
            DEVICEAPI_SYSINFO_BOOT_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_BOOT_TYPE),				// 196615 (0x30007)
            DEVICEAPI_SYSINFO_OS_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_OS_TYPE),				// 196616 (0x30008)
            DEVICEAPI_SYSINFO_LANGUAGE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_LANGUAGE),				// 196617 (0x30009)
            DEVICEAPI_SYSINFO_HARDWARE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_HARDWARE),				// 196618 (0x3000A)
            DEVICEAPI_SYSINFO_SCANNER_TYPE			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_SCANNER_TYPE),			// 196619 (0x3000B)
            DEVICEAPI_SYSINFO_BT_MAC				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_BT_MAC),					// 196620 (0x3000C)
            DEVICEAPI_SYSINFO_WLAN_MAC				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_WLAN_MAC),				// 196621 (0x3000D)
            DEVICEAPI_SYSINFO_SPECIAL_PART_NUMBER	=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_SPECIAL_PART_NUMBER),		// 196622 (0x3000E)
            DEVICEAPI_SYSINFO_MANUFACTURE_DATE		=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_MANUFACTURE_DATE),		// 196623 (0x3000F)
            DEVICEAPI_SYSINFO_KEYBOARD_TYPE			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_KEYBOARD_TYPE),			// 196624 (0x30010)
            DEVICEAPI_SYSINFO_TOUCH_TYPE			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_TOUCH_TYPE),				// 196625 (0x30011)
            DEVICEAPI_SYSINFO_DISPLAY_TYPE			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_DISPLAY_TYPE),				// 196626 (0x30012)
            DEVICEAPI_SYSINFO_BLUETOOTH_TYPE		=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_BLUETOOTH_TYPE),			// 196627 (0x30013)
            DEVICEAPI_SYSINFO_WLAN_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_WLAN_TYPE),				// 196628 (0x30014)
            DEVICEAPI_SYSINFO_WWAN_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_WWAN_TYPE),				// 196629 (0x30015)
            DEVICEAPI_SYSINFO_GPS_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_GPS_TYPE),					// 196630 (0x30016)
            DEVICEAPI_SYSINFO_NAND_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_NAND_TYPE),					// 196631 (0x30017)
            DEVICEAPI_SYSINFO_CAMERA_TYPE			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_CAMERA_TYPE),				// 196632 (0x30018)
            DEVICEAPI_SYSINFO_RFID_TYPE				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_RFID_TYPE),					// 196633 (0x30019)
            DEVICEAPI_SYSINFO_FILESYSTEM_TYPE		=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_FILESYSTEM_TYPE),			// 196634 (0x3001A)
            DEVICEAPI_SYSINFO_SCANNER_SN			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_SCANNER_SN),				// 196635 (0x3001B)
            DEVICEAPI_SYSINFO_SCANNER_FOCUS			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_SCANNER_FOCUS),			// 196636 (0x3001C)
            DEVICEAPI_SYSINFO_IMAGER_INFO			=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_IMAGER_INFO),				// 196637 (0x3001D)
            DEVICEAPI_SYSINFO_ODM_TRACKING_NUMBER	=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_ODM_TRACKING_NUMBER),		// 196638 (0x3001E)
            DEVICEAPI_SYSINFO_DEVICEID				=    ((uint)_MAJOR.DEVICEAPI_MAJORI_SYSINFO << 16) | (_SYSINFO.DEVICEAPI_SYSINFOI_DEVICEID),				// 196639 (0x3001F)
        };

        private enum _SYSTEM
        {
            DEVICEAPI_SI_SOFT_RESET              =  0x01,    //  1  (W-O) soft reset system
            DEVICEAPI_SI_UPDATE_OS_IMAGE         =  0x02,    //  2  (W-O) update os image
            DEVICEAPI_SI_DEBUG_SERIAL_ENABLE     =  0x03,    //  3  (W-O) enable/disable debug serial
            DEVICEAPI_SI_LAST                    =  0x04,	// ENUM END
            /// <summary>
            /// 4 &lt;&lt; 16 = 0x40000. Each system action adds its minor to this.
            /// </summary>
            DEVICEAPI_SYSTEM					=  ((int)_MAJOR.DEVICEAPI_MAJORI_SYSTEM << 16),							// 262144 (0x40000)  (-W-)  (Bit API)
            DEVICEAPI_SYSTEM_SOFT_RESET		=  ((int)_MAJOR.DEVICEAPI_MAJORI_SYSTEM << 16) | (_SYSTEM.DEVICEAPI_SI_SOFT_RESET),					// 262145 (0x40001)
            DEVICEAPI_SYSTEM_UPDATE_OS_IMAGE	=  ((int)_MAJOR.DEVICEAPI_MAJORI_SYSTEM << 16) | (_SYSTEM.DEVICEAPI_SI_UPDATE_OS_IMAGE),					// 262146 (0x40002)
            DEVICEAPI_SYSTEM_DEBUG_SERIAL_ENABLE =  ((int)_MAJOR.DEVICEAPI_MAJORI_SYSTEM << 16) | (_SYSTEM.DEVICEAPI_SI_DEBUG_SERIAL_ENABLE),			// 262147 (0x40003)
        };

        private enum _BACKLIGHT
        {
            DEVICEAPI_BKLI_ENABLE                =  0x01,	//  1  (R/W) Back light enable/disable
            DEVICEAPI_BKLI_BRIGHTNESS            =  0x02,   //  2  (R/W) Back light strength
            DEVICEAPI_BKLI_ALWAYS_ON             =  0x03,   //  3  (R/W) Back light light always(s)
            DEVICEAPI_BKLI_BATTERY_TIMEOUT       =  0x04,   //  4  (R/W) battery timeout (s)
            DEVICEAPI_BKLI_EXTERNAL_TIMEOUT      =  0x05,   //  5  (R/W) external timeout (s)
            DEVICEAPI_BKLI_LAST                  = 0x06,	// ENUM END
            /// <summary>
            /// 8 &lt;&lt; 16 = 0x80000. Enable adds 1, giving 0x80001.
            /// </summary>
            DEVICEAPI_BACKLIGHT					 =  ((int)_MAJOR.DEVICEAPI_MAJORI_BACKLIGHT << 16),					    // 524288 (0x80000)
            DEVICEAPI_BACKLIGHT_ENABLE           =  ((int)_MAJOR.DEVICEAPI_MAJORI_BACKLIGHT << 16) | (_BACKLIGHT.DEVICEAPI_BKLI_ENABLE),				// 524289 (0x80001)
            DEVICEAPI_BACKLIGHT_BRIGHTNESS       =  ((int)_MAJOR.DEVICEAPI_MAJORI_BACKLIGHT << 16) | (_BACKLIGHT.DEVICEAPI_BKLI_BRIGHTNESS),			    // 524290 (0x80002)
            DEVICEAPI_BACKLIGHT_ALWAYS_ON        =  ((int)_MAJOR.DEVICEAPI_MAJORI_BACKLIGHT << 16) | (_BACKLIGHT.DEVICEAPI_BKLI_ALWAYS_ON),			    // 524291 (0x80003)
            DEVICEAPI_BACKLIGHT_BATTERY_TIMEOUT  =  ((int)_MAJOR.DEVICEAPI_MAJORI_BACKLIGHT << 16) | (_BACKLIGHT.DEVICEAPI_BKLI_BATTERY_TIMEOUT),		// 524292 (0x80004)
            DEVICEAPI_BACKLIGHT_EXTERNAL_TIMEOUT =  ((int)_MAJOR.DEVICEAPI_MAJORI_BACKLIGHT << 16) | (_BACKLIGHT.DEVICEAPI_BKLI_EXTERNAL_TIMEOUT),	    // 524293 (0x80005)
        };

        private enum _LED
        {
            DEVICEAPI_LEDI_CONTROL               =  0x01,  	//  1  (-W-) LED Control
            DEVICEAPI_LEDI_LAST                  =  0x02,	// ENUM END
            /// <summary>
            /// 0x10 &lt;&lt; 16 = 0x100000. Control adds 1, giving 0x100001.
            /// </summary>
            DEVICEAPI_LED						 =  ((int)_MAJOR.DEVICEAPI_MAJORI_LED << 16),                         // 1048576 (0x100000)
            DEVICEAPI_LED_CONTROL                =  ((int)_MAJOR.DEVICEAPI_MAJORI_LED << 16) | (_LED.DEVICEAPI_LEDI_CONTROL),             // 1048577 (0x100001)
        };

        private enum _VIBRATOR
        {
            DEVICEAPI_VIBRATORI_ON               =  0x01,	//  1  (-w-) Vibration  ON
            DEVICEAPI_VIBRATORI_LAST             =  0x02,	// ENUM END
            /// <summary>
            /// 0x0F &lt;&lt; 16 = 0xF0000. On adds 1, giving 0xF0001.
            /// </summary>
            DEVICEAPI_VIBRATOR					  =  ((int)_MAJOR.DEVICEAPI_MAJORI_VIBRATOR << 16),				    // 983040  (0xF0000)
            DEVICEAPI_VIBRATOR_ON                =  ((int)_MAJOR.DEVICEAPI_MAJORI_VIBRATOR << 16) | (_VIBRATOR.DEVICEAPI_VIBRATORI_ON),	// 983041  (0xF0001)
        };

        private enum _BUZZER
        {
            /// <summary>
            /// 0x0E &lt;&lt; 16 = 0xE0000. Play has minor 3, giving 0xE0003.
            /// </summary>
            DEVICEAPI_BUZZER                 =  ((int)_MAJOR.DEVICEAPI_MAJORI_BUZZER << 16),				        // 917504  (0xE0000)
            DEVICEAPI_BUZZERI_PLAY      =  0x03,	                            // BUZZER's i
            DEVICEAPI_BUZZER_PLAY            =  ((int)_MAJOR.DEVICEAPI_MAJORI_BUZZER << 16) | (_BUZZER.DEVICEAPI_BUZZERI_PLAY),			// 917507 (0xE0003)
        };
    };
}
