/*
 * Holds the application's settings as one lazily created shared object and moves them between
 * typed properties, the registry and an XML config file. Reload builds a dictionary of defaults
 * keyed by setting name and lets stored sources overwrite only keys already present, trying a
 * chain of config files and registry keys. It then casts each entry into its property and derives
 * the field set from the mode. Save packs the properties back into a dictionary of setting names
 * and writes it to the current registry key and then to the config file. Each default's type
 * decides how stored text or numbers are converted, so Reload's casts must match those types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using BraroLin.Barcode;
using BraroLin.Logging;
using BraroLin.Terminal.Hardware;
using System.Drawing;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    internal partial class Settings
    {
        #region Константы

        /// <summary>
        /// Fixed field lengths and the default values that Reload puts into its dictionary before
        /// any stored source is read. The type of each default matters: enum defaults are cast to
        /// int before they go into the dictionary, and the loaders convert stored values to the
        /// type found there.
        /// </summary>
        internal class Consts
        {
            public static readonly int DOCNUM_LENGTH = 200;
            public static readonly int BARCODE_LENGTH = 256;
            public static readonly int ARTICLENAME_LENGTH = 200;
            /// <summary>
            /// MASK_LENGTH and SERIAL_LENGTH are initialized from BARCODE_LENGTH, which is declared
            /// above them, so changing BARCODE_LENGTH changes all three limits together.
            /// </summary>
            public static readonly int MASK_LENGTH = BARCODE_LENGTH;
            public static readonly int SERIAL_LENGTH = BARCODE_LENGTH;
            public static readonly int CELL_LENGTH = 20;
            public static readonly int NOMENCLATURECODE_LENGTH = 20;

            public static readonly int PhotoCommentsLength = 256;
            public static readonly int PhotoChunkLength = 8000;

            public static readonly int BarcodeGridPadding = 5;
            /// <summary>
            /// Stored as an int in Reload's defaults and cast back to Modes, so the numeric values
            /// of Modes members are what persists in the registry and config file.
            /// </summary>
            public static readonly Modes DefaultMode = Modes.BarcodeQuantity;

            public static readonly string DefaultFieldDelimiter = ";";

            public static readonly bool DefaultReplaceOctothorpWithComma = false;

            public static readonly QuotingMode DefaultQuotingMode = QuotingMode.NonEmptyStringsOnly;
            public static readonly bool DefaultQuoteEmptyStrings = false;

            /// <summary>
            /// Like DefaultMode, this enum is persisted by its numeric value, not its name;
            /// reordering BarcodeNotFoundBehaviorTypes members would change how saved values are
            /// read back.
            /// </summary>
            public static readonly BarcodeNotFoundBehaviorTypes DefaultBarcodeNotFoundBehavior = BarcodeNotFoundBehaviorTypes.ErrorMessage;

            public static readonly string DefaultWiFiConnectionHost = "PPP_PEER";
            public static readonly int DefaultFileExchangeCodePage = 1251;

            public static readonly bool DefaultAllowPriceEdit = false;
            public static readonly bool DefaultActivatePriceFieldAfterScanning = false;
            public static readonly bool DefaultAutoSelectDocument = false;
            /// <summary>
            /// Unlike the other enum defaults, Gs1Mode is persisted by name through ToString, and
            /// Reload parses it back by name.
            /// </summary>
            public static readonly Gs1Mode DefaultGs1Mode = Gs1Mode.PreferEan;
            public static readonly bool DefaultTranslateUnits = true;

            public static readonly int DefaultPrinterMaxLineLen = 32;
            public static readonly bool DefaultPrinterSplitOnWordBoundary = true;
            public static readonly int DefaultPriceTagLines = 2;
            public static readonly int DefaultLabelLines = 2;
            public static readonly bool DefaultAutoCommitRecord = false;
            public static readonly string DefaultNameFontName = "Tahoma";
            public static readonly int DefaultNameFontSize = 9;
            public static readonly bool DefaultNameFontBold = false;

            public static readonly string DefaultLanguage = "ru"; // данное значение нейтрально, трансляции нет
            public static readonly bool DefaultAllowSurplus = false;

            public static readonly bool DefaultPrintMultipleCopies = false;
            public static readonly int DefaultPrintCopies = 1;

            public static readonly PrinterType DefaultPrinterType = PrinterType.ZebraCPCL;

            public static readonly string DefaultLabelFileNameTSPL = "Label.txt";
            public static readonly string DefaultPriceTagFileNameTSPL = "PriceTag.txt";

            /// <summary>
            /// Persisted as the int value of the Windows Forms key code, so the stored number
            /// compares directly against key codes cast to int.
            /// </summary>
            public static readonly int DefaultCameraHotKey = (int)System.Windows.Forms.Keys.F1;
            /// <summary>
            /// Persisted as two separate ints, PhotoWidth and PhotoHeight, and rebuilt into a Size
            /// by Reload; the default here gives 640 and 480.
            /// </summary>
            public static readonly Size DefaultPhotoSize = new Size(640, 480);

            /// <summary>
            /// Applied to every column key created in the constructor and used as the fallback of
            /// GetEditGridColumnWidth for unknown column names.
            /// </summary>
            public static readonly int DefaultEditGridColumnWidth = 0;

            public static readonly int DefaultQtyEnterHotkey = 0;
            public static readonly bool DefaultUseInternalSound = true;

            public static readonly bool DefaultConsolidateSingleEvents = false;
            public static readonly SearchFields DefaultSearchField = SearchFields.Все_поля;
            public static readonly bool DefaultSearchForStartLine = false;

            public static readonly bool DefaultProhibitionChangeGoods = false;

            public static readonly bool DefaultDisableBarcodeTypeConfiguration = false;
            
            public static readonly DisplayDocumentTitleType DefaultDisplayDocumentTitleType = DisplayDocumentTitleType.FullDocumentTitle;

            /// <summary>
            /// Kept as one CRLF-joined string for storage; Reload splits it into lines, so this
            /// default becomes the four entries NAME, NAME, BARCODE and PRICE.
            /// </summary>
            public static readonly string DefaultPriceTagSubstitutes = "NAME\r\nNAME\r\nBARCODE\r\nPRICE";
            public static readonly string DefaultLabelSubstitutes = "NAME\r\nNAME\r\nBARCODE";

            /// <summary>
            /// Registry sources in fallback order: RegKey is the only key Save writes; the two
            /// obsolete keys are only read by Reload when every earlier source fails.
            /// </summary>
            public static readonly string ObsoleteRegKey = @"SOFTWARE\Apps\BraroLin IxbeNiaWarehouseWin";
            public static readonly string Obsolete2RegKey = @"SOFTWARE\Apps\BraroLin IxbeNiaBusiness";
            public static readonly string RegKey = @"SOFTWARE\Apps\BRAROLIN IXBENIA Standart";
            /// <summary>
            /// Full path with the hive name, the form Registry.GetValue takes; Reload uses it to
            /// read the SetLanguage value.
            /// </summary>
            public static readonly string RegKeyFull = @"HKEY_LOCAL_MACHINE\" + RegKey;

            // Имя файла базы данных.
            public static readonly string DatabaseFileName = "GalroNix.sdf";
            public static readonly string ObsoleteDatabaseFileName = "IxbeNiaBusiness.sdf";

            // Имя конфигурационного файла по умолчанию.
            public static readonly string ConfigFileName = "GalroNix.config";
            /// <summary>
            /// Read by Reload only after the current config file and the current registry key fail,
            /// and deleted from ConfigDir once the current config file loads.
            /// </summary>
            public static readonly string Obsolete2ConfigFileName = "IxbeNiaBusiness.config";
            public static readonly string ObsoleteConfigFileName = "IxbeNiaWarehouseWin.config";
            
            public static readonly TimeSpan NotifyVibrationTime = TimeSpan.FromSeconds(1);
            public static readonly string NeutralLanguage = "ru";

            /// <summary>
            /// Joined with a Symbology member name to form a setting key, so Symbology.Ean13 is
            /// stored under BarcodeType_Ean13; Reload strips this prefix and parses the remainder
            /// as a Symbology name.
            /// </summary>
            public static readonly string BarcodeTypePrefix = "BarcodeType_";
        }

        #endregion Константы

        #region Синглетон

        /// <summary>
        /// Created on the first read of Instance and then reused for the life of the process.
        /// </summary>
        private static Settings _instance;

        private log4net.ILog _log = log4net.LogManager.GetLogger("Settings");

        /// <summary>
        /// The column-width dictionary must be seeded before Reload runs, because Reload builds its
        /// EditGridColumnWidth_ keys from these keys and then reads one back for each. The
        /// symbology dictionaries are created before Reload because it adds entries to
        /// UserSymbologyState.
        /// </summary>
        private Settings()
        {
            try
            {
                _editGridColumnWidths = new Dictionary<string, int>();

                // Each public property of EventData with a public getter becomes a column key
                // holding the default width; SetEditGridColumnWidth only updates keys created
                // here, so this list fixes the set of persisted columns.
                foreach (var pi in typeof(EventData).GetProperties())
                {
                    if (pi.GetGetMethod().IsPublic)
                    {
                        _editGridColumnWidths[pi.Name] = Consts.DefaultEditGridColumnWidth;
                    }
                }

                DefaultSymbologyState = new Dictionary<Symbology, bool>();
                UserSymbologyState = new Dictionary<Symbology, bool>();

                // Reload runs inside the constructor, so the first read of Instance reads the
                // config file or registry and may also write both through Save when a SetLanguage
                // value is present.
                Reload();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Instance still returns an object;
                // if Reload stopped partway, properties assigned after the failure keep their type
                // defaults, such as null strings and zero.
                _log.Error("Ошибка при вызове конструктора класса Settings", ex);
            }
        }

        public static Settings Instance
        {
            get
            {
                // The first call pays for construction and the full Reload; later calls return the
                // same object.
                if (_instance == null) _instance = new Settings();
                return _instance;
            }
        }

        #endregion Синглетон

        // Mode - режим работы приложения (Штрихкод, ШК-Название-Количество...).
        // Соответствует перечислению Modes.
        private Modes _mode;

        // Коллекция ширин колонок данных документа.
        private Dictionary<string, int> _editGridColumnWidths;

        // Имя конфигурационного файла.
        internal static string ConfigFileName
        {
            get { return configFileName; }
            private set { configFileName = value; }
        }
        private static string configFileName;

        // Строковый разделитель данных штрихкода.
        public string FieldDelimiter
        {
            get { return fieldDelimiter; }
            set { fieldDelimiter = value; }
        }
        private string fieldDelimiter;

        // Признак необходимости замены # на запятую при экспорте данных.
        public bool ReplaceOctothorpWithComma
        {
            get { return replaceOctothorpWithComma; }
            set { replaceOctothorpWithComma = value; }
        }
        private bool replaceOctothorpWithComma;

        // true если необходимо кавычить только непустые строки, false - кавычить всегда.
        public QuotingMode QuotingMode
        {
            get { return quotingMode; }
            set { quotingMode = value; }
        }
        private QuotingMode quotingMode;

        public bool AutoSelectDocument
        {
            get { return autoSelectDocument; }
            set { this.autoSelectDocument = value; }
        }
        private bool autoSelectDocument;

        // Параметры сканера штрихкодов.
        public Gs1Mode Gs1Mode
        {
            get { return gs1Mode; }
            set { gs1Mode = value; }
        }

        // Действия при считывании штриходов ШК/Мерный если они не найдены в справочнике ШК.
        public BarcodeNotFoundBehaviorTypes BarcodeNotFoundBehavior
        {
            get { return barcodeNotFoundBehavior; }
            set { barcodeNotFoundBehavior = value; }
        }

        // Только звук.
        public bool OnlySound
        {
            get { return onlySound; }
            set { onlySound = value; }
        }

        private Gs1Mode gs1Mode;
        private BarcodeNotFoundBehaviorTypes barcodeNotFoundBehavior;
        private bool onlySound;

        /// <summary>
        /// Read-only list of the columns for the current mode, rebuilt by RefreshFieldSet whenever
        /// Mode is assigned and again at the end of Reload.
        /// </summary>
        public IList<AvailableFields> FieldSet
        {
            get { return fieldSet; }
            private set { fieldSet = value; }
        }
        IList<AvailableFields> fieldSet;

        // Признак необходимости перевода единиц измерения.
        public bool TranslateUnits
        {
            get { return translateUnits; }
            set { translateUnits = value; }
        }
        private bool translateUnits;

        // Режим работы приложения.
        public Modes Mode
        {
            get { return _mode; }
            // Assigning Mode rebuilds FieldSet at once, so callers see the new columns without a
            // separate call; a mode with no case in RefreshFieldSet leaves the previous FieldSet
            // in place.
            set { _mode = value; RefreshFieldSet(); }
        }

        public bool DisplayDocument
        {
            // True only in BarcodeNameTotal mode; it has no field of its own and follows Mode.
            get { return Mode == Modes.BarcodeNameTotal; }
        }

        // Признак разрешения излишков.
        public bool AllowSurplus
        {
            get { return allowSurplus; }
            set { allowSurplus = value; }
        }
        private bool allowSurplus;

        // Папка установки программы.
        public string InstallDir
        {
            get { return installDir; }
            private set { installDir = value; }
        }
        private string installDir;

        // Имя файла базы данных.
        public string DatabaseFile
        {
            get { return databaseFile; }
            set { databaseFile = value; }
        }
        private string databaseFile;

        // Простроенная строка подключения к базе данных.
        public string ConnectionString
        {
            get
            {
                // Built on each read from DatabaseFile; for a DatabaseFile of \Flash\GalroNix.sdf
                // the result is Data Source='\Flash\GalroNix.sdf'; with the path wrapped in single
                // quotes.
                return "Data Source='" + DatabaseFile + "';";
            }
        }

        // Хост для подключения по WiFi
        public string WiFiConnectionHost
        {
            get { return wiFiConnectionHost; }
            set { wiFiConnectionHost = value; }
        }
        private string wiFiConnectionHost;

        // Кодовая страница для импорта/экспорта в/из ТСД.
        public int FileExchangeCodePage
        {
            get { return fileExchangeCodePage; }
            set { fileExchangeCodePage = value; }
        }
        private int fileExchangeCodePage;

        // Имя файла актуальное для обменя.
        public string FileExchangeLastName
        {
            get { return fileExchangeLastName; }
            set { fileExchangeLastName = value; }
        }
        private string fileExchangeLastName;

        // Признак возможности редактирования цены в режиме "Штрихкод-Название-Цена-Всего".
        public bool AllowPriceEdit
        {
            get { return allowPriceEdit; }
            set { allowPriceEdit = value; }
        }
        private bool allowPriceEdit;

        // Признак того, что после сканирования штрихкода сразу активируем поле Цена.
        public bool ActivatePriceFieldAfterScanning
        {
            get { return activatePriceFieldAfterScanning; }
            set { activatePriceFieldAfterScanning = value; }
        }
        private bool activatePriceFieldAfterScanning;

        // Признак режима подключения к печати ценника.
        public PrinterConnectionMode PrinterConnectionMode
        {
            get { return printerConnectionMode; }
            set { printerConnectionMode = value; }
        }
        private PrinterConnectionMode printerConnectionMode;

        // Тип принтера для печати
        public PrinterType PrinterType
        {
            get { return printerType; }
            set { printerType = value; }
        }
        private PrinterType printerType;

        // Порт подключения к печати ценника.
        public int PrinterCOMPort
        {
            get { return printerCOMPort; }
            set { printerCOMPort = value; }
        }
        private int printerCOMPort;

        // Mac-адрес(Bluetooth адрес) к принтеру.
        public string PrinterBluetoothAddress
        {
            get { return printerBluetoothAddress; }
            set { printerBluetoothAddress = value; }
        }
        private string printerBluetoothAddress;

        // Шаблон для печати ценника.
        public string PriceTagFormat
        {
            get { return priceTagFormat; }
            set { priceTagFormat = value; }
        }
        private string priceTagFormat;

        // Шаблон для печати этикетки.
        public string LabelFormat
        {
            get { return labelFormat; }
            set { labelFormat = value; }
        }
        private string labelFormat;

        // Шаблон для печати ценника TSPL.
        public string PriceTagFileNameTSPL
        {
            get { return priceTagFileNameTSPL; }
            set { priceTagFileNameTSPL = value; }
        }
        private string priceTagFileNameTSPL;

        // Шаблон для печати этикетки TSPL.
        public string LabelFileNameTSPL
        {
            get { return labelFileNameTSPL; }
            set { labelFileNameTSPL = value; }
        }
        private string labelFileNameTSPL;

        // Строка содержимое ЦПТ
        public string CPTText
        {
            get { return cptText; }
            set { cptText = value; }
        }
        private string cptText;

        // Максимально допустимое число символов длина одного печатаемой строки.
        public int PrinterMaxLineLen
        {
            get { return printerMaxLineLen; }
            set { printerMaxLineLen = value; }
        }
        private int printerMaxLineLen;

        // Признак необходимости переноса строки по границе слова, если длина строки превешает допустимую..
        public bool PrinterSplitOnWordBoundary
        {
            get { return printerSplitOnWordBoundary; }
            set { printerSplitOnWordBoundary = value; }
        }
        private bool printerSplitOnWordBoundary;

        // Допустимое число строк ценника.
        public int PriceTagLines
        {
            get { return priceTagLines; }
            set { priceTagLines = value; }
        }
        private int priceTagLines;

        // Допустимое число строк этикетки.
        public int LabelLines
        {
            get { return labelLines; }
            set { labelLines = value; }
        }
        private int labelLines;

        // Набор строк для заместителя выражений ценника.
        public string[] PriceTagSubstitutes
        {
            get { return priceTagSubstitutes; }
            set { priceTagSubstitutes = value; }
        }
        private string[] priceTagSubstitutes;

        // Набор строк для заместителя выражений этикетки.
        public string[] LabelSubstitutes
        {
            get { return labelSubstitutes; }
            set { labelSubstitutes = value; }
        }
        private string[] labelSubstitutes;

        // Признак печати нескольких копий этикетки.
        public bool PrintMultipleCopies
        {
            get { return printMultipleCopies; }
            set { printMultipleCopies = value; }
        }
        private bool printMultipleCopies;

        public int PrintCopies
        {
            get { return printCopies; }
            set { printCopies = value; }
        }
        private int printCopies;

        // Признак наличия настроек принтера.
        public bool PrinterIsSetUp
        {
            get
            {
                // In COM-port mode a nonzero port counts as set up; port 0 is the value Reload
                // keeps when no port was stored.
                if (PrinterConnectionMode == PrinterConnectionMode.ConnectViaCOMPort) // Подключение через COM-порт.
                {
                    return PrinterCOMPort != 0;
                }
                else // Подключение по mac-адресу.
                {
                    // Any mode other than COM port and Bluetooth yields false, and Bluetooth mode
                    // also needs a non-empty address.
                    return PrinterConnectionMode == PrinterConnectionMode.ConnectViaBluetooth && !string.IsNullOrEmpty(PrinterBluetoothAddress);
                }
            }
        }

        // Признак наличия настроек шаблона ценника.
        public bool PrinterIsSetUpForPriceTag
        {
            get
            {
                // The template that must be present depends on the printer type: an inline format
                // string for ZebraCPCL, a template file name for TSC_TSPL2. Any other printer type
                // reports not set up. The file name is only checked for being non-empty, not for
                // existing on disk.
                if (PrinterType == PrinterType.ZebraCPCL) // Подключение через Zebra.
                    return PrinterIsSetUp && !string.IsNullOrEmpty(PriceTagFormat);
                if (PrinterType == PrinterType.TSC_TSPL2) // Подключение через TSC.
                    return PrinterIsSetUp && !string.IsNullOrEmpty(PriceTagFileNameTSPL);
                return false;
            }
        }

        // Признак наличия настроек шаблона этикетки.
        public bool PrinterIsSetUpForLabel
        {
            get
            {
                // Same rule as PrinterIsSetUpForPriceTag, checking the label template instead of
                // the price tag template.
                if (PrinterType == PrinterType.ZebraCPCL) // Подключение через Zebra.
                    return PrinterIsSetUp && !string.IsNullOrEmpty(LabelFormat);
                if (PrinterType == PrinterType.TSC_TSPL2) // Подключение через TSC.
                    return PrinterIsSetUp && !string.IsNullOrEmpty(LabelFileNameTSPL);
                return false;
            }
        }

        // Признак того, что при переходе на следующую запись, следует автоматически зафиксировать текущую запись.
        // Используется для режима накопления.
        public bool AutoCommitRecord
        {
            get { return autoCommitRecord; }
            set { autoCommitRecord = value; }
        }
        private bool autoCommitRecord;

        // Критичные шрифты.
        /// <summary>
        /// Название шрифта элемента Наименование, Количество, Штрихкод, Итого.
        /// </summary>
        public string NameFontName
        {
            get { return nameFontName; }
            set { nameFontName = value; }
        }
        private string nameFontName;
        /// <summary>
        /// Размер шрифта элемента Наименование, Количество, Штрихкод, Итого.
        /// </summary>
        public int NameFontSize
        {
            get { return nameFontSize; }
            set { nameFontSize = value; }
        }
        private int nameFontSize;
        /// <summary>
        /// Флаг Bold символа Наименование, Количество, Штрихкод, Итого.
        /// </summary>
        public bool NameFontBold
        {
            get { return nameFontBold; }
            set { nameFontBold = value; }
        }
        private bool nameFontBold;

        // Текущий язык, используется для локализации. Например, "en", "ru".
        public string Language
        {
            get { return language; }
            set { language = value; }
        }
        private string language;

        // Код клавиши вызова фотокамеры.
        public int CameraHotKey
        {
            get { return cameraHotKey; }
            set { cameraHotKey = value; }
        }
        private int cameraHotKey;

        // Размер фотографии в пикселях.
        public Size PhotoSize
        {
            get { return photoSize; }
            set { photoSize = value; }
        }
        private Size photoSize;

        // Код клавиши ввода количества.
        public int QtyEnterHotkey
        {
            get { return qtyEnterHotkey; }
            set { qtyEnterHotkey = value; }
        }
        private int qtyEnterHotkey;

        // ширина колонки в пикселях грида редактирования документа.
        public int GetEditGridColumnWidth(string colname)
        {
            int width;
            // Unknown column names yield the default width rather than throwing, so callers can
            // ask for any column; a null name still makes TryGetValue throw ArgumentNullException.
            if (!_editGridColumnWidths.TryGetValue(colname, out width))
                width = Consts.DefaultEditGridColumnWidth;
            return width;
        }

        public void SetEditGridColumnWidth(string colname, int width)
        {
            // Names not created in the constructor are ignored, which keeps the key set fixed;
            // Reload relies on this because it reads back one EditGridColumnWidth_ entry for each
            // key in this dictionary.
            if (_editGridColumnWidths.ContainsKey(colname))
            {
                _editGridColumnWidths[colname] = width;
            }
        }

        // Признак поиска начальной строки документа.
        public bool SearchForStartLine
        {
            get { return searchForStartLine; }
            set { searchForStartLine = value; }
        }
        private bool searchForStartLine;

        // Настройка склеивания сканирований.
        public bool ConsolidateSingleEvents
        {
            get { return consolidateSingleEvents; }
            set { consolidateSingleEvents = value; }
        }
        private bool consolidateSingleEvents;

        // Поле для поиска.
        public SearchFields SearchField
        {
            get { return searchField; }
            set { searchField = value; }
        }
        private SearchFields searchField;

        // Запрет на изменение товара в документе.
        public bool ProhibitionChangeGoods
        {
            get { return prohibitionChangeGoods; }
            set { prohibitionChangeGoods = value; }
        }
        private bool prohibitionChangeGoods;

        // Запрет настройки типов штрих-кодов в настройках. 
        public bool DisableBarcodeTypeConfiguration
        {
            get { return disableBarcodeTypeConfiguration; }
            set { disableBarcodeTypeConfiguration = value; }
        }
        private bool disableBarcodeTypeConfiguration;

        // Папка с конфигурационными файлами.
        public string ConfigDir
        {
            get
            {
                // Falls back to the root folder when the device reports no internal flash folder;
                // the config files and the fallback database path are resolved against this
                // folder.
                return DeviceInformation.InternalFlashDir ?? @"\";
            }
        }

        // Значения поддерживаемых сканером типов штрихкодов.
        public Dictionary<Symbology, bool> DefaultSymbologyState
        {
            // Created empty in the constructor; Reload and Save do not read or write it.
            get { return defaultSymbologyState; }
            set { defaultSymbologyState = value; }
        }
        private Dictionary<Symbology, bool> defaultSymbologyState;

        // Значения пользовательских поддерживаемых сканером типов штрихкода.
        public Dictionary<Symbology, bool> UserSymbologyState
        {
            // Holds only types with an explicit True or False; Save writes an entry for each pair
            // here and stores an empty string for every other defined type.
            get { return userSymbologyState; }
            set { userSymbologyState = value; }
        }
        private Dictionary<Symbology, bool> userSymbologyState;

        // Настройка заголовка главной формы.
        public DisplayDocumentTitleType DisplayDocumentTitleType
        {
            get { return displayDocumentTitleType; }
            set { displayDocumentTitleType = value; }
        }
        DisplayDocumentTitleType displayDocumentTitleType;

        // Перезагрузить настройки из сохраненного состояния.
        public void Reload()
        {
            // База данных рядом с программой имеет приоритет.
            string appDatabaseFile = Path.Combine(Program.AppPath, Consts.DatabaseFileName);
            // Only the default; a DatabaseFile value from the config file or registry replaces it.
            // For example, if GalroNix.sdf exists in the program folder, that path is used;
            // otherwise the default is GalroNix.sdf under ConfigDir.
            string defaultDatabaseFile = File.Exists(appDatabaseFile)
                                             ? appDatabaseFile
                                             : Path.Combine(ConfigDir, Consts.DatabaseFileName);

            // Every setting Reload can read must have a default here, because the loaders only
            // overwrite keys already present and never add new ones. The type of each default
            // drives conversion: bool defaults turn registry ints and config text into bools, int
            // defaults are parsed from config text, and anything else is taken as a string. The -1
            // and 0 printer defaults act as "not stored" markers that the printer section below
            // tests.
            var loadedData = new Dictionary<string, object>()
                                 {
                                     {"Mode", (int)Consts.DefaultMode},
                                     {"FieldDelimiter", Consts.DefaultFieldDelimiter},
                                     {"ReplaceOctothorpWithComma", Consts.DefaultReplaceOctothorpWithComma},
                                     {"QuotingMode", (int)Consts.DefaultQuotingMode},
                                     {"BarcodeNotFoundBehavior", (int)Consts.DefaultBarcodeNotFoundBehavior},
                                     { "OnlySound", false },
                                     {"WiFiConnectionHost", Consts.DefaultWiFiConnectionHost},
                                     {"FileExchangeCodePage", Consts.DefaultFileExchangeCodePage},
                                     {"FileExchangeLastName", string.Empty},
                                     {"AllowPriceEdit", Consts.DefaultAllowPriceEdit},
                                     {"ActivatePriceFieldAfterScanning", Consts.DefaultActivatePriceFieldAfterScanning},
                                     {"AutoSelectDocument", Consts.DefaultAutoSelectDocument},
                                     {"Gs1Mode", Consts.DefaultGs1Mode.ToString()},
                                     {"TranslateUnits", Consts.DefaultTranslateUnits},
                                     {
                                         "DatabaseFile",
                                         defaultDatabaseFile
                                     },
                                     {"ZebraConnectionMode", -1}, // Неважно.
                                     {"ZebraCOMPort", 0}, // Неважно.
                                     {"ZebraBluetoothAddress", string.Empty}, // Неважно.
                                     {"PrinterConnectionMode", -1}, // Неважно.
                                     {"PrinterCOMPort", 0}, // Неважно.
                                     {"PrinterBluetoothAddress", string.Empty},
                                     { "PrinterType", (int)Consts.DefaultPrinterType },
                                     {"PriceTagFormat", string.Empty},
                                     {"LabelFormat", string.Empty},
                                     { "PriceTagFileNameTSPL", Path.Combine(Program.AppPath, Consts.DefaultPriceTagFileNameTSPL) },
                                     { "LabelFileNameTSPL", Path.Combine(Program.AppPath, Consts.DefaultLabelFileNameTSPL) },
                                     {"CPTText", String.Empty},
                                     {
                                         "PrinterMaxLineLen", Consts.DefaultPrinterMaxLineLen
                                     },
                                     {
                                         "PrinterSplitOnWordBoundary",
                                         Consts.DefaultPrinterSplitOnWordBoundary
                                     },
                                     {"PriceTagLines", Consts.DefaultPriceTagLines},
                                     { "LabelLines", Consts.DefaultLabelLines },
                                     {"PriceTagSubstitutes", Consts.DefaultPriceTagSubstitutes},
                                     {"LabelSubstitutes", Consts.DefaultLabelSubstitutes},
                                     {
                                         "AutoCommitRecord", Consts.DefaultAutoCommitRecord
                                     },
                                     {
                                         "NameFontName", Consts.DefaultNameFontName
                                     },
                                     {
                                         "NameFontSize", Consts.DefaultNameFontSize
                                     },
                                     {
                                         "NameFontBold", Consts.DefaultNameFontBold
                                     },
                                     {
                                         "Language", Consts.DefaultLanguage
                                     },
                                     {
                                         "AllowSurplus", Consts.DefaultAllowSurplus
                                     },
                                     {
                                         "PrintMultipleCopies", Consts.DefaultPrintMultipleCopies
                                     },
                                     {
                                         "PrintCopies", Consts.DefaultPrintCopies
                                     },
                                     {
                                         "CameraHotKey", Consts.DefaultCameraHotKey
                                     },
                                     {
                                         "PhotoWidth", Consts.DefaultPhotoSize.Width
                                     },
                                     {
                                         "PhotoHeight", Consts.DefaultPhotoSize.Height
                                     },
                                     {
                                         "QtyEnterHotkey", Consts.DefaultQtyEnterHotkey
                                     },
                                     {
                                         "UseInternalSound", Consts.DefaultUseInternalSound
                                     },
                                     {
                                         "ConsolidateSingleEvents", Consts.DefaultConsolidateSingleEvents
                                     },
                                     {
                                         "SearchField", (int)Consts.DefaultSearchField
                                     },
                                     {
                                         "SearchForStartLine", Consts.DefaultSearchForStartLine
                                     },
                                     {
                                         "ProhibitionChangeGoods", Consts.DefaultProhibitionChangeGoods
                                     },
                                     {
                                         "DisableBarcodeTypeConfiguration", Consts.DefaultDisableBarcodeTypeConfiguration
                                     },
                                     {
                                         "DisplayDocumentTitleType", (int)Consts.DefaultDisplayDocumentTitleType
                                     }
                                 };

            // Настройки ширин колонок документа.
            foreach (var key in _editGridColumnWidths.Keys)
            {
                // One entry per column from the constructor, so the loaders can overwrite each
                // width and the read-back loop below finds a value for every key.
                loadedData["EditGridColumnWidth_" + key] = Consts.DefaultEditGridColumnWidth;
            }

            // Заполним пустыми строчками все возможные типы штрихкодов.
            for (int code = 1; code <= 104; code++)
            {
                // Only codes defined in Symbology get a key. The empty string stands for "no user
                // choice" and is filtered out by the query below, so such types get no entry in
                // UserSymbologyState.
                if (Enum.IsDefined(typeof(Symbology), code))
                {
                    loadedData[Consts.BarcodeTypePrefix + ((Symbology)code).ToString()] = string.Empty;
                }
            }

            // Типы штрихкодов, включенные по умолчанию.
            loadedData[Consts.BarcodeTypePrefix + Symbology.Ean13.ToString()] = Boolean.TrueString;
            // These Boolean.TrueString values are parsed into UserSymbologyState later in Reload
            // unless a stored source supplies another value for the same key.
            loadedData[Consts.BarcodeTypePrefix + Symbology.GS1Databar.ToString()] = Boolean.TrueString;
            loadedData[Consts.BarcodeTypePrefix + Symbology.InterleavedTwoOfFive.ToString()] = Boolean.TrueString;
            loadedData[Consts.BarcodeTypePrefix + Symbology.MailTwo.ToString()] = Boolean.TrueString;
            loadedData[Consts.BarcodeTypePrefix + Symbology.QRCode.ToString()] = Boolean.TrueString;
            // Терминал PP7i поддерживает DataMatrix.
            try
            {
                // The reader is queried for hardware details; if that access throws, the warning
                // below is logged and the DataMatrix entry keeps its empty default.
                if (BarcodeReader.CurrentReader.Manufacturer == TerminalManufacturer.Motorola &&
                    BarcodeReader.CurrentReader.Model == TerminalModel.PP7i &&
                    BarcodeReader.CurrentReader.Symbologies[Symbology.DataMatrix].Supported)
                {
                    loadedData[Consts.BarcodeTypePrefix + Symbology.DataMatrix.ToString()] = Boolean.TrueString; // по умолчанию, только для этого терминала
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Ошибка загрузки настроек, зависящих от модели сканера", ex);
            }

            // PDF417 - по умолчанию не считываем.
            // Подхватываем настройки из файла конфигурации.
            // Нет конфигурационного файла, подхватываем последние сохраненные настройки из регистра.
            if (!LoadSettingsFromConfig(loadedData, Consts.ConfigFileName))
            {
                // Fallback order: the current config file; if it is absent or fails to load, the
                // current registry key that Save writes, then the two older config files, then the
                // two older registry keys. The first source that reports success stops the chain.
                // Values read from a source that then failed stay in loadedData.
                if (!LoadSettingsFromRegistry(loadedData, Consts.RegKey) &&
                    !LoadSettingsFromConfig(loadedData, Consts.Obsolete2ConfigFileName) &&
                    !LoadSettingsFromConfig(loadedData, Consts.ObsoleteConfigFileName) &&
                    !LoadSettingsFromRegistry(loadedData, Consts.ObsoleteRegKey))
                {
                    LoadSettingsFromRegistry(loadedData, Consts.Obsolete2RegKey);
                }
            }
            else
            {
                // Если настройки загружены из config, удаляем устаревшие config файлы.
                File.Delete(Path.Combine(ConfigDir, Consts.Obsolete2ConfigFileName));
                File.Delete(Path.Combine(ConfigDir, Consts.ObsoleteConfigFileName));
            }

            // From here each entry is cast back to its property type. Enum and int casts unbox the
            // stored object, so the value must be a boxed int, which registry DWORDs and
            // XmlConvert.ToInt32 both give; a value of another type throws InvalidCastException
            // and ends Reload. Assigning Mode also rebuilds FieldSet.
            Mode = (Modes)loadedData["Mode"];

            FieldDelimiter = (string)loadedData["FieldDelimiter"];

            ReplaceOctothorpWithComma = (bool)loadedData["ReplaceOctothorpWithComma"];

            QuotingMode = (QuotingMode)loadedData["QuotingMode"];
            BarcodeNotFoundBehavior = (BarcodeNotFoundBehaviorTypes)loadedData["BarcodeNotFoundBehavior"];
            OnlySound = (bool)loadedData["OnlySound"];

            WiFiConnectionHost = (string)loadedData["WiFiConnectionHost"];
            FileExchangeCodePage = (int)loadedData["FileExchangeCodePage"];
            FileExchangeLastName = (string)loadedData["FileExchangeLastName"];

            AllowPriceEdit = (bool)loadedData["AllowPriceEdit"];
            ActivatePriceFieldAfterScanning = (bool)loadedData["ActivatePriceFieldAfterScanning"];
            AutoSelectDocument = (bool)loadedData["AutoSelectDocument"];
            // Gs1Mode is stored by name and parsed ignoring case. An unknown name keeps the
            // default, like a missing one.
            if (!Enum.TryParse((string)loadedData["Gs1Mode"], true, out gs1Mode))
                Gs1Mode = Consts.DefaultGs1Mode;
            TranslateUnits = (bool)loadedData["TranslateUnits"];

            // The stored path is used as is; no check is made here that the database file exists.
            DatabaseFile = (string)loadedData["DatabaseFile"];

            // Настройки подключения принтера.
            // Настройки из реестра или из config-файла.
            if ((int)loadedData["PrinterConnectionMode"] >= 0)
            {
                PrinterConnectionMode = (PrinterConnectionMode)(int)loadedData["PrinterConnectionMode"];
            }
            else if ((int)loadedData["ZebraConnectionMode"] >= 0)
            {
                PrinterConnectionMode = (PrinterConnectionMode)(int)loadedData["ZebraConnectionMode"];
            }
            else
            {
                PrinterConnectionMode = PrinterConnectionMode.ConnectViaBluetooth;
            }
            // A stored port of 0 is treated as missing and replaced by the older ZebraCOMPort
            // value, which is also 0 when absent.
            PrinterCOMPort = (int)loadedData["PrinterCOMPort"];
            if (PrinterCOMPort == 0)
            {
                PrinterCOMPort = (int)loadedData["ZebraCOMPort"];
            }
            // An empty or missing address falls back to the older ZebraBluetoothAddress entry,
            // whose default is also empty.
            PrinterBluetoothAddress = (string)loadedData["PrinterBluetoothAddress"];
            if (string.IsNullOrEmpty(PrinterBluetoothAddress))
            {
                PrinterBluetoothAddress = (string)loadedData["ZebraBluetoothAddress"];
            }
            PrinterType = (PrinterType)(int)loadedData["PrinterType"];

            PriceTagFormat = (string)loadedData["PriceTagFormat"];
            LabelFormat = (string)loadedData["LabelFormat"];

            // Template paths saved under an older install folder are moved to the current program
            // folder. For example, "\Program Files\BraroLin\IxbeNiaBusiness\PriceTag.txt" becomes
            // AppPath + "\PriceTag.txt". The match is case-sensitive.
            PriceTagFileNameTSPL = ((string)loadedData["PriceTagFileNameTSPL"]).Replace(@"\Program Files\BraroLin\IxbeNiaWarehouseWin", Program.AppPath).
                                                                                Replace(@"\Program Files\BraroLin\IxbeNiaBusiness", Program.AppPath);
            LabelFileNameTSPL = ((string)loadedData["LabelFileNameTSPL"]).Replace(@"\Program Files\BraroLin\IxbeNiaWarehouseWin", Program.AppPath).
                                                                          Replace(@"\Program Files\BraroLin\IxbeNiaBusiness", Program.AppPath);
            // Unlike FieldDelimiter and a few other strings, CPTText is written by Save without a
            // null guard, so it relies on this assignment giving a string.
            CPTText = (string)loadedData["CPTText"];

            PrinterMaxLineLen = (int)loadedData["PrinterMaxLineLen"];
            PrinterSplitOnWordBoundary = (bool)loadedData["PrinterSplitOnWordBoundary"];
            PriceTagLines = (int)loadedData["PriceTagLines"];
            LabelLines = (int)loadedData["LabelLines"];
            AutoCommitRecord = (bool)loadedData["AutoCommitRecord"];

            NameFontName = (string)loadedData["NameFontName"];
            NameFontSize = (int)loadedData["NameFontSize"];
            NameFontBold = (bool)loadedData["NameFontBold"];
            Language = (string)loadedData["Language"];

            // CRLF is first reduced to LF so text saved with either line ending splits the same
            // way: "NAME\r\nBARCODE" gives NAME and BARCODE, and an empty stored string gives a
            // single empty entry.
            PriceTagSubstitutes = ((string)loadedData["PriceTagSubstitutes"]).Replace("\r\n", "\n").Split('\n');
            LabelSubstitutes = ((string)loadedData["LabelSubstitutes"]).Replace("\r\n", "\n").Split('\n');

            AllowSurplus = (bool)loadedData["AllowSurplus"];

            PrintMultipleCopies = (bool)loadedData["PrintMultipleCopies"];
            PrintCopies = (int)loadedData["PrintCopies"];

            CameraHotKey = (int)loadedData["CameraHotKey"];
            // The two halves are stored separately; see the PhotoWidth and PhotoHeight keys in
            // Save.
            PhotoSize = new Size((int)loadedData["PhotoWidth"], (int)loadedData["PhotoHeight"]);

            QtyEnterHotkey = (int)loadedData["QtyEnterHotkey"];

            ConsolidateSingleEvents = (bool)loadedData["ConsolidateSingleEvents"];

            SearchField = (SearchFields)loadedData["SearchField"];
            SearchForStartLine = (bool)loadedData["SearchForStartLine"];

            ProhibitionChangeGoods = (bool)loadedData["ProhibitionChangeGoods"];
            DisableBarcodeTypeConfiguration = (bool)loadedData["DisableBarcodeTypeConfiguration"];

            DisplayDocumentTitleType = (DisplayDocumentTitleType)loadedData["DisplayDocumentTitleType"];

            // Настройки ширин колонок документа.
            foreach (var key in new List<string>(_editGridColumnWidths.Keys))
            {
                _editGridColumnWidths[key] = (int)loadedData["EditGridColumnWidth_" + key];
            }

            // Значения пользовательских настроек штрихкодов.
            var qry = from kv in loadedData
                      where kv.Key.StartsWith(Consts.BarcodeTypePrefix) && // Ключ начинается с префикса.
                      !String.IsNullOrEmpty(kv.Value.ToString()) // Значение не пустое.
                      select kv;
            foreach (var item in qry)
            {
                // The name is parsed case-sensitively after the prefix is removed, so
                // BarcodeType_QRCode becomes Symbology.QRCode.
                var symbology = (Symbology)Enum.Parse(typeof(Symbology), item.Key.Replace(Consts.BarcodeTypePrefix, ""), false);
                // UserSymbologyState is only added to here. A type whose entry is now empty, or
                // not True or False, keeps any value set by an earlier Reload.
                bool state;
                if (Boolean.TryParse(item.Value.ToString(), out state))
                    UserSymbologyState[symbology] = state;
            }

            // Язык, заданный через реестр.
            string lang = (string)Registry.GetValue(
                Consts.RegKeyFull,
                "SetLanguage",
                null);
            if (!String.IsNullOrEmpty(lang))
            {
                // The language is applied and saved, and the value is then removed below, so the
                // override takes effect once and later starts use the saved Language.
                Language = lang;
                // Сохраняем выбранный язык.
                Save();
                // Opened writable so the value can be removed; DeleteValue with false does not
                // throw when the value is already gone.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(Consts.RegKey, true);
                using (key)
                {
                    key.DeleteValue("SetLanguage", false);
                }
            }

            // Обновляем набор полей.
            RefreshFieldSet();

            // Pushes the loaded name font to FontCache so font lookups use the configured face.
            FontCache.FontName = NameFontName;
        }

        // Сохранить настройки.
        public void Save()
        {
            // Keys must match the names Reload reads and its defaults declare. Bool values stay
            // bool here; each writer converts them in its own format, 1 or 0 in the registry and
            // true or false in the config file. Enums are stored as ints, except Gs1Mode, which is
            // stored by name. The older Zebra keys receive the same values as the Printer keys, so
            // Reload's fallbacks agree whichever key it reads.
            var dic = new Dictionary<string, object>
                          {
                              { "Mode", (int)Mode },
                              { "FieldDelimiter", FieldDelimiter ?? String.Empty},
                              { "ReplaceOctothorpWithComma", ReplaceOctothorpWithComma },
                              { "QuotingMode", (int)QuotingMode },
                              { "BarcodeNotFoundBehavior", (int)BarcodeNotFoundBehavior },
                              { "WiFiConnectionHost",  WiFiConnectionHost ?? string.Empty},
                              { "FileExchangeCodePage", FileExchangeCodePage },
                              { "FileExchangeLastName",  FileExchangeLastName ?? string.Empty},
                              { "AllowPriceEdit", AllowPriceEdit },
                              { "ActivatePriceFieldAfterScanning", ActivatePriceFieldAfterScanning },
                              { "AutoSelectDocument", AutoSelectDocument },
                              { "Gs1Mode", Gs1Mode.ToString() },
                              { "TranslateUnits", TranslateUnits },
                              {"ZebraConnectionMode", (int)PrinterConnectionMode},
                              {"ZebraCOMPort", PrinterCOMPort},
                              {"ZebraBluetoothAddress", PrinterBluetoothAddress},
                              {"PrinterConnectionMode", (int)PrinterConnectionMode},
                              {"PrinterCOMPort", PrinterCOMPort},
                              {"PrinterBluetoothAddress", PrinterBluetoothAddress},
                              {"PrinterType", (int)PrinterType},
                              { "PriceTagFormat", PriceTagFormat },
                              { "LabelFormat", LabelFormat },
                              { "PriceTagFileNameTSPL", PriceTagFileNameTSPL },
                              { "LabelFileNameTSPL", LabelFileNameTSPL },
                              {"CPTText", CPTText},
                              { "PrinterMaxLineLen", PrinterMaxLineLen },
                              {
                                  "PrinterSplitOnWordBoundary",
                                  PrinterSplitOnWordBoundary
                              },
                              { "PriceTagLines", PriceTagLines },
                              { "LabelLines", LabelLines },
                              { "AutoCommitRecord", AutoCommitRecord },
                              { "NameFontName", NameFontName },
                              { "NameFontSize", NameFontSize },
                              { "NameFontBold", NameFontBold },
                              { "Language", Language },
                              { "PriceTagSubstitutes", String.Join("\r\n", PriceTagSubstitutes) },
                              { "LabelSubstitutes", String.Join("\r\n", LabelSubstitutes) },
                              { "AllowSurplus", AllowSurplus },
                              { "PrintMultipleCopies", PrintMultipleCopies },
                              { "PrintCopies", PrintCopies },
                              { "CameraHotKey", CameraHotKey },
                              { "PhotoWidth", PhotoSize.Width },
                              { "PhotoHeight", PhotoSize.Height },
                              { "QtyEnterHotkey", QtyEnterHotkey },
                              { "ConsolidateSingleEvents", ConsolidateSingleEvents },
                              { "OnlySound", OnlySound },
                              { "SearchField", (int)SearchField },
                              { "SearchForStartLine", SearchForStartLine },
                              { "ProhibitionChangeGoods", ProhibitionChangeGoods },
                              { "DisableBarcodeTypeConfiguration", DisableBarcodeTypeConfiguration },
                              { "DatabaseFile", DatabaseFile },
                              { "DisplayDocumentTitleType", (int)DisplayDocumentTitleType }
                          };

            // Ширины колонок документа.
            foreach (var key in _editGridColumnWidths.Keys)
            {
                // One entry per column key from the constructor, matching the EditGridColumnWidth_
                // keys Reload reads.
                dic["EditGridColumnWidth_" + key] = _editGridColumnWidths[key];
            }

            // Значения пользовательских настроек штрихкодов.
            for (int code = 1; code <= 104; code++)
            {
                // Every defined type is first stored as empty, so a type with no entry in
                // UserSymbologyState overwrites any earlier saved value with "no choice".
                if (Enum.IsDefined(typeof(Symbology), code))
                {
                    dic[Consts.BarcodeTypePrefix + ((Symbology)code).ToString()] = string.Empty;
                }
            }
            foreach (var item in UserSymbologyState)
            {
                // bool.ToString gives True or False, which Boolean.TryParse in Reload reads back.
                dic[Consts.BarcodeTypePrefix + item.Key.ToString()] = item.Value.ToString();
            }

            // Сохраняем настройки в реестр и в конфиг.
            SaveSettingsToRegistry(dic);
            SaveSettingsToConfig(dic);
        }


        // Возвращает хэш загруженных значений.
        // Ключи - названия параметров приложения.
        private bool LoadSettingsFromRegistry(IDictionary<string, object> values, string pKey)
        {
            // Only names already in values are looked up, so the key set never grows. It returns
            // true when at least one value was found and false when the key is absent or an
            // exception occurs. Values read before a failure stay in the dictionary.
            try
            {
                // Bools are stored as DWORDs, and any number other than this counts as true, so 1
                // reads as true and 0 as false.
                const int falseValue = 0;
                bool res = false;

                // Keys are copied first because entries of values are overwritten inside the loop.
                var valueNames = new List<string>(values.Keys);
                // Opened read-only; OpenSubKey returns null for a missing key, which makes this
                // source report false.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(pKey, false);
                if (key != null)
                {
                    using (key)
                    {
                        foreach (string valueName in valueNames)
                        {
                            var value = key.GetValue(valueName, null);
                            if (value != null)
                            {
                                // The type of the existing default decides the conversion; a bool
                                // setting stored as anything other than a DWORD makes the int cast
                                // throw, which the catch turns into a false result.
                                if ((values[valueName]) is bool)
                                {
                                    value = ((int)value != falseValue);
                                }
                                // Non-bool values are taken as the registry returns them, so the
                                // casts in Reload need int settings stored as DWORDs and string
                                // settings stored as strings.
                                values[valueName] = value;
                                res = true;
                            }
                        }
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при загрузке настроек из реестра.", e);
                return false;
            }
        }

        private void SaveSettingsToRegistry(IDictionary<string, object> values)
        {
            try
            {
                // CreateSubKey opens the key if it exists or creates it, and returns it writable,
                // so the first save also creates the key.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(Consts.RegKey);
                using (key)
                {
                    foreach (var entry in values)
                    {
                        object value = entry.Value;
                        // Bools become 1 or 0 so the nonzero test in LoadSettingsFromRegistry
                        // reads them back correctly.
                        if (value is bool) value = (bool)value ? 1 : 0;
                        // SetValue picks the registry value kind from the object type: ints are
                        // stored as DWORDs and strings as string values, the types Reload's casts
                        // expect.
                        key.SetValue(entry.Key, value);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении настроек в реестр! InternalFlashDir: " + DeviceInformation.InternalFlashDir, ex);
            }
        }

        // Возвращает хэш загруженных значений.
        // Ключи - названия параметров приложения
        private bool LoadSettingsFromConfig(IDictionary<string, object> values, string pConfigFileName)
        {
            try
            {
                // Files are resolved against ConfigDir, not the program folder.
                string configFile = Path.Combine(ConfigDir, pConfigFileName);
                if (!File.Exists(configFile))
                {
                    return false;
                }
                var doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities referenced by
                // the file.
                doc.XmlResolver = null;
                doc.Load(configFile);
                // Settings must sit under configuration/appSettings; a file without that element
                // reports false, so Reload moves on to the next source.
                var appSettings = (XmlElement)doc.SelectSingleNode("/configuration/appSettings");
                if (appSettings == null)
                {
                    return false;
                }

                foreach (string valueName in new List<string>(values.Keys))
                {
                    // Builds a relative XPath from the setting name; for Mode it is
                    // add[@key="Mode"]/@value, evaluated under appSettings.
                    string xpath = string.Format("add[@key=\"{0}\"]/@value", valueName);
                    var attr = (XmlAttribute)appSettings.SelectSingleNode(xpath);
                    if (attr != null)
                    {
                        object val = values[valueName];

                        if (val is bool)
                        {
                            // XmlConvert.ToBoolean accepts true, false, 1 and 0; any other text
                            // throws FormatException, which ends the load with false after earlier
                            // keys were already overwritten.
                            val = XmlConvert.ToBoolean(attr.Value);
                        }
                        else if (val is int)
                        {
                            // Parsed with invariant rules, so the text must be a plain integer
                            // such as 1251; other text throws and fails the load.
                            val = XmlConvert.ToInt32(attr.Value);
                        }
                        else
                        {
                            // Any setting whose default is not a bool or an int is taken as the
                            // raw attribute text.
                            val = attr.Value;
                        }

                        values[valueName] = val;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при загрузке настроек из конфига.", e);
                return false;
            }
            // Reached when the file exists and has appSettings, whether or not any key matched.
            return true;
        }

        private void SaveSettingsToConfig(IDictionary<string, object> values)
        {
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                string fullConfigFileName = Path.Combine(ConfigDir, Consts.ConfigFileName);
                if (File.Exists(fullConfigFileName))
                {
                    // The existing file is loaded first so entries whose keys are not in values
                    // are kept and only matching entries change.
                    doc.Load(fullConfigFileName);
                }
                var appSettings = (XmlElement)doc.SelectSingleNode("/configuration/appSettings");
                // When the loaded document has no configuration/appSettings, or no file existed, a
                // fresh document with only that skeleton replaces it, and any other content of the
                // old file is dropped on save.
                if (doc == null || appSettings == null)
                {
                    doc = new XmlDocument();
                    var configuration = doc.CreateElement("configuration");
                    appSettings = doc.CreateElement("appSettings");
                    configuration.AppendChild(appSettings);
                    doc.AppendChild(configuration);
                }

                foreach (var kv in values)
                {
                    // Each setting is one add element keyed by name; a missing element is created
                    // and appended, so saving never duplicates a key that already has an element.
                    string xpath = string.Format("add[@key=\"{0}\"]", kv.Key);
                    var entry = (XmlElement)appSettings.SelectSingleNode(xpath);
                    if (entry == null)
                    {
                        entry = doc.CreateElement("add");
                        entry.SetAttribute("key", kv.Key);
                        appSettings.AppendChild(entry);
                    }

                    string setValue;
                    if (kv.Value is bool)
                    {
                        // XmlConvert writes lowercase true or false, which XmlConvert.ToBoolean in
                        // LoadSettingsFromConfig reads back.
                        setValue = XmlConvert.ToString((bool)kv.Value);
                    }
                    else if (kv.Value is int)
                    {
                        // XmlConvert writes ints without culture formatting, matching
                        // XmlConvert.ToInt32 on load.
                        setValue = XmlConvert.ToString((int)kv.Value);
                    }
                    else
                    {
                        // Strings are written as is, including Gs1Mode's enum name and the
                        // CRLF-joined substitute lists.
                        setValue = kv.Value.ToString();
                    }

                    entry.SetAttribute("value", setValue);
                }

                // The whole document is written over the current config file in ConfigDir; an
                // exception here is logged by the catch below.
                doc.Save(fullConfigFileName);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при сохранении настроек в конфиг! InternalFlashDir: " + DeviceInformation.InternalFlashDir, ex);
            }
        }

        /// <summary>
        /// Maps the current mode to the ordered columns it shows. The order differs between modes:
        /// BarcodeNameQuantityPrice puts Price before Total, while BarcodeNameTotal puts it after.
        /// </summary>
        private void RefreshFieldSet()
        {
            var lstFields = new List<AvailableFields>();
            switch (Mode)
            {
                case Modes.Barcode:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Total);
                    break;
                case Modes.BarcodeNameQuantity:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Name);
                    lstFields.Add(AvailableFields.Quantity);
                    lstFields.Add(AvailableFields.Total);
                    break;
                case Modes.BarcodeNameQuantityPrice:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Name);
                    lstFields.Add(AvailableFields.Quantity);
                    lstFields.Add(AvailableFields.Price);
                    lstFields.Add(AvailableFields.Total);
                    break;
                case Modes.BarcodeNameTotal:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Name);
                    lstFields.Add(AvailableFields.Quantity);
                    lstFields.Add(AvailableFields.Total);
                    lstFields.Add(AvailableFields.Price);
                    break;
                case Modes.BarcodeQuantity:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Quantity);
                    lstFields.Add(AvailableFields.Total);
                    break;
                case Modes.CellBarcodeNameQuantity:
                    lstFields.Add(AvailableFields.Cell);
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Name);
                    lstFields.Add(AvailableFields.Quantity);
                    lstFields.Add(AvailableFields.Total);
                    break;
                case Modes.PartNumbers:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Total);
                    break;
                case Modes.Revaluation:
                    lstFields.Add(AvailableFields.Barcode);
                    lstFields.Add(AvailableFields.Name);
                    lstFields.Add(AvailableFields.Price);
                    lstFields.Add(AvailableFields.Total);
                    break;
                default:
                    // An unmatched mode returns without assigning, so FieldSet keeps its previous
                    // list and stays null if it was never built.
                    return;
            }

            // Wrapped read-only so callers cannot add or remove columns; the next assignment to
            // Mode replaces the list.
            FieldSet = lstFields.AsReadOnly();
        }
    }
}
