using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using BraroLin.Common.Translation;
using BraroLin.Sertify1CWin.Common;
using BraroLin.Sertify1CWin.Driver1C.Entites;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites;
using System.Data.SqlServerCe;
using System.Xml.Serialization;
using System.Xml;
using log4net;
using log4net.Config;

namespace BraroLin.Sertify1CWin.Driver1C
{
    /// <summary>
    /// Драйвер оборудования для ТСД для дополнительного оборудования.
    /// Предоставляет механизм для загрузки и выгрузки справочника товаров и чтения документов инвентаризации на ТСД.
    /// </summary>
    [Guid("3B4F5ACC-6A0D-4384-A1D2-A4B276B8C7ED")]
    [ProgId("GalroNix.Sertify1CWinDriver")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ISertify1CWinDriver))]
    [ComVisible(true)]
    [Description("BRAROLIN: Sertify1cWin, драйвер подключаемого оборудования для ТСД")]
    public class Sertify1CWinDriver : ISertify1CWinDriver
    {
        /// <summary>
        /// Общие константы
        /// </summary>
        class Consts
        {
            /// <summary>
            /// Путь к ключу реестра, содержащего насройки запуска, на настольном компьютере
            /// </summary>
            internal static readonly string RegPathFull = @"HKEY_LOCAL_MACHINE\Software\BRAROLIN\GalroNix";

            /// <summary>
            /// Каталог для sqlce dlls, 32-битная версия
            /// </summary>
            internal static readonly string x86subdir = "x86";

            /// <summary>
            /// Каталог для sqlce dlls, 64-битная версия
            /// </summary>
            internal static readonly string x64subdir = "amd64";
        }

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        private string strDeviceID;

        /// <summary>
        /// Путь к копии файла БД терминала.
        /// </summary>
        private string strDBPath; //our copy of DB

        /// <summary>
        /// Соединение с копией БД.
        /// </summary>
        private SqlCeConnection cnDB;

        /// <summary>
        /// Уровень данных
        /// </summary>
        private DataLayer mDL;

        /// <summary>
        /// Признак подключения
        /// </summary>
        private static bool mbolConnected;

        /// <summary>
        /// Последняя ошибка
        /// </summary>
        private ErrorCode mintLastErrorCode;

        /// <summary>
        /// Текст последней ошибки 
        /// </summary>
        private string mstrLastErrorDesc = string.Empty;

        /// <summary>
        /// Информация о загруженных таблицах
        /// </summary>
        private List<string> mlstTablesDownloaded = new List<string>();

        /// <summary>
        /// Объект для автоматического определения подключения терминала.
        /// </summary>
        private RapiConnectDetect rapiConnectDetect;

        /// <summary>
        /// Экземпляр логгера
        /// </summary>
        private static readonly ILog _log;

        /// <summary>
        /// Признак проверки в НСД наличия dlls SQL CE
        /// </summary>
        static bool _sqlceDllsLoaded = false;

        /// <summary>
        /// Type initializer runs once per process before any instance exists. It configures log4net
        /// from the "&lt;module&gt;.config" file next to the module. If that file is missing,
        /// File.Open throws, the type fails to initialize, and no driver instance can be created.
        /// </summary>
        static Sertify1CWinDriver()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var filename = assembly.GetModules()[0].FullyQualifiedName;
            using (FileStream logconfigfs = File.Open(filename + ".config", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlConfigurator.Configure(logconfigfs);
            }
            _log = LogManager.GetLogger(typeof(Sertify1CWinDriver));

            // Загрузка файла перевода-локализации из настроек в реестре.
            var translationLanguage = (string)Registry.GetValue(Consts.RegPathFull, "Language", null);
            if (!string.IsNullOrEmpty(translationLanguage))
            {
                var translationPath = Path.Combine(Path.GetDirectoryName(filename), string.Format("Sertify1cWin.Driver1C.{0}.txt", translationLanguage));
                if (File.Exists(translationPath))
                {
                    TranslationTools.SetLanguageFile(translationPath);
                }
            }
        }

        #region Конструктор

        /// <summary>
        /// Создание экземпляра объекта (конструктор)
        /// </summary>
        public Sertify1CWinDriver()
        {
            // The callback fires when the sync link reports a device event. It keeps a RAPI
            // session alive across reconnects while this instance reports itself as connected.
            rapiConnectDetect = new RapiConnectDetect(OnActiveSyncDetectCallback);
            rapiConnectDetect.Init();
            rapiConnectDetect.Enable(true);
        }

        /// <summary>
        /// Обработчик нотификации о подключении устройства.
        /// Если устройство было ранее подключено через RapiConnect, надо делать повторный RapiConnect.
        /// </summary>
        /// <param name="reason">Причина вызова нотификации.</param>
        private void OnActiveSyncDetectCallback(INVOKE_CONNECT reason)
        {
            if (reason != INVOKE_CONNECT.CONNECTED)
                return;

            // mbolConnected is static, so this flag is shared by every instance in the process. A
            // reconnect notice therefore re-initializes RAPI only if some instance has already
            // opened a device. The old session is torn down first, so that CeRapiInitEx starts
            // fresh rather than returning "already initialized".
            if (mbolConnected)
            {
                RAPI.CeRapiUninit();
                mbolConnected = ConnectDevice();
            }
        }

        #endregion

        #region Реализация ISertify1CWinDriver

        /// <summary>
        /// Установка языка драйвера
        /// </summary>
        /// <param name="locale">Код языка</param>
        public void SetLocale(string locale)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), locale);
            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), null, locale);
        }

        /// <summary>
        /// Получить версию драйвера
        /// </summary>
        /// <returns>Строка с версией драйвера</returns>
        public string GetVersion()
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod());

            string version;
            try
            {
                version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception x)
            {
                HandleError(MethodInfo.GetCurrentMethod(), x);
                version = string.Empty;
            }
            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), version);
            return version;
        }

        /// <summary>
        /// Получить последнюю ошибку драйвера
        /// </summary>
        /// <param name="ErrorDescription">Описание ошибки</param>
        /// <returns>Код ошибки</returns>
        /// <remarks>
        /// Вызывается внешней компонентой только после того, как какой-либо метод вернёт False
        /// </remarks>
        public int GetLastError(out string ErrorDescription)
        {
            ErrorDescription = mstrLastErrorDesc;
            return (int)mintLastErrorCode;
        }


        /// <summary>
        /// Подключить устройство. Это первый вызываемый метод.
        /// </summary>
        /// <param name="deviceId">Идентификатор подключенного устройства</param>
        /// <returns>В случае успешного подключения - True</returns>
        /// <remarks>
        /// Если в настройках указано несколько идентификаторов устройств,
        /// то внешняя компонента последовательно пытается подключиться к каждому устройству
        /// до тех пор, пока одно из устройств не будет подключено
        /// </remarks>
        public bool Open(out string deviceId)
        {
            deviceId = null;

            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), deviceId);

            try
            {
                // Only one open session is allowed per process, because mbolConnected is static. A
                // second Open fails with AlreadyOpen until Close is called.
                if (mbolConnected)
                {
                    HandleError(ErrorCode.AlreadyOpen, TranslationTools.Translate("Устройство уже подключено."));
                    return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), false, deviceId);
                }

                mbolConnected = ConnectDevice();
                if (mbolConnected)
                {
                    deviceId = GetDeviceID();
                    // This resets the per-session list of downloaded tables on every successful
                    // open.
                    mlstTablesDownloaded.Clear();
                }

                return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), mbolConnected, deviceId);
            }
            catch (Exception x)
            {
                HandleError(MethodInfo.GetCurrentMethod(), x);
                return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), false, deviceId);
            }
        }

        /// <summary>
        /// Прочитать идентификатор подключенного устройства
        /// </summary>
        /// <returns>Идентификатор подключенного устройства или NULL</returns>
        /// <remarks>Если при подключении устройства считан пустой идентификатор, используется ActiveSyncDevice</remarks>
        private string GetDeviceID()
        {
            // Чтение serial терминала из реестра.
            strDeviceID = (string)GetTerminalRegistryValue("TerminalSN");

            // A terminal with no TerminalSN value is still reported under a fixed ID. Close and
            // the data calls compare deviceId against this exact string, so the caller must pass
            // back whatever Open returned.
            if (string.IsNullOrEmpty(strDeviceID))
            {
                strDeviceID = "ActiveSyncDevice";
            }
            // This clears any earlier error, so GetLastError after a successful Open reports OK.
            HandleError();
            return strDeviceID;
        }

        /// <summary>
        /// Выполнить подключение к устройству через ActiveSync.
        /// </summary>
        /// <returns>В случае успешного подключения - True</returns>
        private bool ConnectDevice()
        {
            IntPtr pInitInfo = IntPtr.Zero;
            try
            {
                RAPI.RAPIINIT InitInfo = new RAPI.RAPIINIT();
                // cbSize must hold the marshalled size of the structure before the call. The
                // struct is copied into unmanaged memory because CeRapiInitEx fills heRapiInit and
                // hrRapiInit in place.
                InitInfo.cbSize = Marshal.SizeOf(InitInfo);
                InitInfo.heRapiInit = IntPtr.Zero;
                InitInfo.hrRapiInit = 0;
                pInitInfo = Marshal.AllocCoTaskMem(InitInfo.cbSize);
                Marshal.StructureToPtr(InitInfo, pInitInfo, false);
                uint res = RAPI.CeRapiInitEx(pInitInfo);
                if (res != 0)
                {
                    // An "already initialized" result counts as a live connection. Any finished
                    // exchange state is reset to Ready so that a new operation can start. States
                    // such as Unready or the *InProgress states are left untouched.
                    if (res == RAPI.CERAPI_E_ALREADYINITIALIZED)
                    {
                        switch (ExchangeState)
                        {
                            case DataExchangeState.TransmissionDone:
                            case DataExchangeState.DownloadDone:
                            case DataExchangeState.UploadDone:
                            case DataExchangeState.DeleteDone:
                                ExchangeState = DataExchangeState.Ready;
                                break;
                        }
                        return true;
                    }
                    HandleError(ErrorCode.ActiveSyncConnectError,
                                TranslationTools.Translate("Ошибка подключения устройства. Возможно, устройство не подключено к компьютеру или произошёл сбой в ActiveSync.")
                                    + string.Format(TranslationTools.Translate("Код ошибки: {0}"), res));
                    return false;
                }

                // The struct is read back after the call to pick up the event handle that
                // CeRapiInitEx wrote into unmanaged memory.
                InitInfo = (RAPI.RAPIINIT)Marshal.PtrToStructure(pInitInfo, typeof(RAPI.RAPIINIT));
                // This waits up to 3000 ms, alertable, for the init event. A return of 0 means the
                // event was signalled before the timeout. Any other result falls through to the
                // uninit branch below.
                if (API.WaitForSingleObjectEx(InitInfo.heRapiInit, 3000, 1) == 0)
                {
                    // The struct is re-read after the wait, because hrRapiInit is only final once
                    // the event is signalled.
                    InitInfo = (RAPI.RAPIINIT)Marshal.PtrToStructure(pInitInfo, typeof(RAPI.RAPIINIT));
                    if (InitInfo.hrRapiInit != 0)
                    {
                        if (res == RAPI.CERAPI_E_ALREADYINITIALIZED)
                        {
                            switch (ExchangeState)
                            {
                                case DataExchangeState.TransmissionDone:
                                case DataExchangeState.DownloadDone:
                                case DataExchangeState.UploadDone:
                                case DataExchangeState.DeleteDone:
                                    ExchangeState = DataExchangeState.Ready;
                                    break;
                            }
                            return true;
                        }

                        HandleError(ErrorCode.ActiveSyncConnectError,
                                TranslationTools.Translate("Ошибка подключения устройства. Возможно, устройство не подключено к компьютеру или произошёл сбой в ActiveSync.")
                                    + string.Format(TranslationTools.Translate("Код ошибки: {0}"), InitInfo.hrRapiInit));
                        
                    }
                    // Success path. Finished exchange states are rolled back to Ready, just as in
                    // the "already initialized" case above.
                    if (InitInfo.hrRapiInit == 0)
                    {
                        switch (ExchangeState)
                        {
                            case DataExchangeState.TransmissionDone:
                            case DataExchangeState.DownloadDone:
                            case DataExchangeState.UploadDone:
                            case DataExchangeState.DeleteDone:
                                ExchangeState = DataExchangeState.Ready;
                                break;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // On timeout, the pending init is cancelled so the next attempt does not hit
                    // an "already initialized" result.
                    RAPI.CeRapiUninit();

                    HandleError(ErrorCode.ActiveSyncConnectError,
                                TranslationTools.Translate("Ошибка подключения устройства. Возможно, устройство не подключено к компьютеру или произошёл сбой в ActiveSync."));

                    return false;
                }
            }
            finally
            {
                // The unmanaged buffer is freed on every return path, including the early returns
                // above.
                if (pInitInfo != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pInitInfo);
                }
            }
        }

        /// <summary>
        /// Отключить устройство. Это последний вызываемый метод.
        /// </summary>
        /// <param name="deviceId">Идентификатор ранее подключенного устройства</param>
        /// <returns>В случае успешного отключения - True</returns>
        /// <remarks>К этому времени внешняя компонента уже открыла интерфейс IMainDriver,
        /// поэтому драйвер может потребовать деактивации интерфейса IMainDriver</remarks>
        public bool Close(string deviceId)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), deviceId);

            try
            {
                // A close with a different deviceId than the one Open returned is treated as "not
                // connected", and the session stays open.
                if ((!mbolConnected) || (deviceId != strDeviceID))
                {
                    HandleError(ErrorCode.DeviceNotConnected, string.Format(TranslationTools.Translate("Устройство {0} не подключено."), deviceId));
                    return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), false, deviceId);
                }

                // The state is written while RAPI is still up, because the terminal registry is
                // only reachable over the live link.
                ExchangeState = DataExchangeState.TransmissionDone;

                RAPI.CeRapiUninit();
                mbolConnected = false;
                strDeviceID = null;

                // This drops the local database copy left over from an upload that never reached
                // its last package.
                if (mDL != null)
                {
                    mDL.Close();
                    mDL = null;
                }

                HandleError();

                return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), true, deviceId);
            }
            catch (Exception x)
            {
                HandleError(MethodInfo.GetCurrentMethod(), x);
                return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), false, deviceId);
            }
        }

        /// <summary>
        /// Произвести тестовое подключение устройства без сохранения параметров подключения. 
        /// </summary>
        /// <param name="additionalDescription">Любое дополнительное описание результата теста</param>
        /// <param name="demoModeIsActivated">В том случае, если для драйвера настроен демо-режим, то здесь представляется информация об обрезании данных,
        /// используемых в демо-режиме</param>
        /// <returns>
        /// В случае успешного выполнения проверки - True. Иначе - False.
        /// </returns>
        /// <remarks>
        /// Метод необходимо использовать только для предварительной проверки настроек непосредственно в окне
        /// настроек подключаемого оборудования. Последующее подключение описанным методом Connect не выполняется, 
        /// метод Close не вызывается.
        /// Формат текст для additionalDescription: 
        /// "{ DeviceManufacturer = [Производитель оборудования]; DeviceValues = [Дополнительные поля через запятую]; DeviceDescription = [Основное описание] }".
        /// Дополнительные поля - это любые иные значимые поля, перечень которых определяет каждый драйвер самостоятельно и описывает в прилагаемом readme
        /// для внешней компоненты. Например serial-номер или версия прошивки оборудования. Обязательное только основное описание - возвращается даже в случае
        /// успешного тестового подключения к устройству DeviceTest.
        /// </remarks>
        public bool DeviceTest(out string additionalDescription, out string demoModeIsActivated)
        {
            additionalDescription = String.Empty;
            demoModeIsActivated = String.Empty;

            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), additionalDescription, demoModeIsActivated);
            bool result;
            try
            {
                // A test connection is refused while a real session is open, so the shared RAPI
                // session is not torn down underneath it.
                if (mbolConnected)
                {
                    additionalDescription =TranslationTools.Translate("Устройство уже подключено.");
                    HandleError(ErrorCode.AlreadyOpen, additionalDescription);
                    result = false;
                }
                else if (ConnectDevice())
                {
                    result = true;
                    // Проверяем, можно ли открыть файл БД на чтение и запись 
                    // (на случай, если БД занята драйвером SqlCeNet1C).
                    string dbPath = GetMobileDatabasePath();
                    if (dbPath == null || dbPath.Length == 0)
                    {
                        additionalDescription = TranslationTools.Translate("Не удаётся определить путь к базе данных на устройстве. Возможно, терминальный клиент не запущен.");
                        HandleError(ErrorCode.UnexpectedError, additionalDescription);
                        result = false;
                    }
                    else
                    {
                        // The file is opened with no sharing only to probe whether the terminal
                        // client holds it. The handle is closed at once. A locked file fails the test.
                        IntPtr hDst = RAPI.CeCreateFile(dbPath, RAPI.DesiredAccess.GENERIC_READ,
                                           FileShare.None, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);

                        if (hDst == (IntPtr)(-1))
                        {
                            additionalDescription = TranslationTools.Translate("Не удаётся открыть базу данных на устройстве. Возможно, она заблокирована терминальным клиентом.");
                            HandleError(ErrorCode.DatabaseIsLocked, additionalDescription);
                            result = false;
                        }
                        else
                        {
                            RAPI.CeCloseHandle(hDst);
                        }
                    }

                    // This fills strDeviceID for the message below. As a side effect, it also
                    // overwrites the last-error state with OK, so it runs only when the probe passed.
                    if (result)
                        GetDeviceID();

                    // The test session is always released, because DeviceTest is not followed by
                    // Close.
                    RAPI.CeRapiUninit();

                    if (result)
                        additionalDescription = string.Format(TranslationTools.Translate("Успешно выполнено тестовое подключение к устройству с серийным номером {0}."), strDeviceID);
                }
                else
                {
                    additionalDescription = mstrLastErrorDesc;
                    result = false;
                }
            }
            catch (Exception x)
            {
                HandleError(MethodInfo.GetCurrentMethod(), x);
                additionalDescription = mstrLastErrorDesc;
                result = false;
            }
            return (bool)LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), result, additionalDescription, demoModeIsActivated);
        }


        /// <summary>
        /// Получить из реестра терминала путь к файлу БД.
        /// </summary>
        /// <returns>Путь к файлу БД или null.</returns>
        private string GetMobileDatabasePath()
        {
            try
            {
                return (string)GetTerminalRegistryValue("DatabasePath");
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Получить, изменить состояние обмена данными
        /// </summary>
        public DataExchangeState ExchangeState
        {
            get
            {
                // A missing key or value reads as Unready. A REG_SZ value would fail this cast and
                // throw to the caller.
                return (DataExchangeState)(GetTerminalRegistryValue("ExchangeState") ?? DataExchangeState.Unready);
            }
            set
            {
                // Writes are skipped while the terminal reports Unready, or while it has no value
                // at all. So the driver can never move a terminal out of Unready; only the
                // terminal side can.
                if (ExchangeState != DataExchangeState.Unready)
                {
                    SetTerminalRegistryValue("ExchangeState", (int)value);
                }
            }
        }

        /// <summary>
        /// Получить общее описание драйвера
        /// </summary>
        /// <param name="name">Системное имя драйвера</param>
        /// <param name="description">Описание драйвера, например: "BRAROLIN: Sertify1cWin, драйвер подключаемого оборудования для ТСД"</param>
        /// <param name="equipmentType">Тип оборудования, например: "ТерминалСбораДанных"</param>
        /// <param name="interfaceRevision">Ревизия интерфейса Sertify1cWin.Driver1C.ISertify1CWinDriver, 1000 для драйвера первой версии</param>
        /// <param name="integrationLibrary">Доступность внешней компоненты для интеграции с "1С:Предприятием"</param>
        /// <param name="mainDriverInstalled">False, если необходимо установить драйвер 1С</param>
        /// <param name="downloadURL">Описание способа установки драйвера 1С</param>
        /// <returns></returns>
        public bool GetDescription(out string name,
                                   out string description,
                                   out string equipmentType,
                                   out int interfaceRevision,
                                   out bool integrationLibrary,
                                   out bool mainDriverInstalled,
                                   out string downloadURL)
        {
            name = "Sertify1cWinCelDriver";
            description = "BRAROLIN: Sertify1cWin, драйвер подключаемого оборудования для ТСД";
            equipmentType = "ТерминалСбораДанных";
            interfaceRevision = 2000;
            integrationLibrary = true;
            mainDriverInstalled = true;
            downloadURL = "http://drivers.example/catalog/593/14902/";
            return true;
        }

        /// <summary>
        /// Получить параметры драйвера
        /// </summary>
        /// <returns>Объект подключаемого оборудования, в котором драйвер задаёт параметры</returns>
        public bool GetParameters(out string parameters)
        {
            parameters = "<Settings></Settings>";
            return true;
        }

        /// <summary>
        /// Установить параметры драйвера
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение параметра</param>
        public bool SetParameter(string name, object value)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), name, value);

            bool result = true;
            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), result, name, value);
            return result;
        }

        /// <summary>
        /// Получить дополнительные действия для драйвера.
        /// </summary>
        /// <param name="actions">Описание действий в формате XML</param>
        public bool GetAdditionalActions(out string actions)
        {
            actions = "<Actions></Actions>";
            return true;
        }

        /// <summary>
        /// Выполнить дополнительное действие с оборудованием
        /// </summary>
        /// <param name="actionName">Имя вызываемого действия</param>
        /// <returns>True - если действие выполнено успешно</returns>
        public bool DoAdditionalAction(string actionName)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), actionName);
            bool result = false;
            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), result, actionName);
            return result;
        }

        /// <summary>
        /// Выгрузить таблицу документов (заданий)
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="goodsTable">Таблица документов, которую необходимо выгрузить в ТСД, в формате XML </param>
        /// <param name="packageStatus">Текущее состояние передаваемого пакета данных. Возможные значения: first (первый), middle (оочередной), last (последний)</param>
        /// <returns>
        /// True - если данные успешно выгружены
        /// </returns>
        /// <remarks>При передаче служебного пакета возможна передача пустого значения таблицы</remarks>
        public bool UploadTable(string deviceId, string goodsTable, string packageStatus)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), deviceId, goodsTable, packageStatus);
            bool result = false;

            try
            {
                XmlGoodsTable xTable;
                XmlSerializer serializer = new XmlSerializer(typeof(XmlGoodsTable));
                using (StringReader sr = new StringReader(goodsTable))
                {
                    xTable = (XmlGoodsTable)serializer.Deserialize(sr);
                }

                // Only the "last" package writes the database back to the terminal. The "first"
                // and "middle" packages only add rows to the local copy.
                var lastPackage = packageStatus == "last";

                var records = new List<TaskLine>();

                foreach (XmlRecord xr in xTable.Records)
                {
                    records.Add(new TaskLine(xr));
                }

                // dbNumber is fixed at 0 here. FullLoad from the XML decides whether existing
                // tasks are cleared, and that happens only when the first package opens the local
                // copy.
                result = UploadTable(deviceId, 0, xTable.FullLoad, records, lastPackage);

            }
            catch (Exception x)
            {
                HandleError(MethodInfo.GetCurrentMethod(), x);
            }

            // A failed package ends the upload: the local copy is dropped and the terminal is
            // ready again, so the next upload reads the database anew.
            if (!result)
            {
                if (mDL != null)
                {
                    mDL.Close();
                    mDL = null;
                    File.Delete(strDBPath);
                }
                if (ExchangeState == DataExchangeState.UploadInProgress)
                    ExchangeState = DataExchangeState.Ready;
            }

            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), result, deviceId, "...", packageStatus);
            return result;
        }

        /// <summary>
        /// Выгрузить табличную часть документа (задания)
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="dbNumber">Номер загружаемой в ТСД БД (0 - БД документов с основным справочником, 1 - БД документов со справочником ТСД)</param>
        /// <param name="clearDb">True - перед выгрузкой новых данных необходимо очистить имеющуюся таблицу данных</param>
        /// <param name="records">Структура, необходимая для выгрузки данных из 1С в оборудование</param>
        /// <returns>True - если данные успешно выгружены</returns>
        private bool UploadTable(string deviceId, int dbNumber,
            bool clearDb, IEnumerable<TaskLine> records, bool uploadDatabase)
        {
            // The first package needs a terminal ready for a new operation; later packages find it
            // in the UploadInProgress state the first one set.
            if (mDL == null ? !CheckIfTerminalIsReadyForNewOperation() : !CheckIfTerminalIsReady())
                return false;

            // mDL stays set between packages. Only the first package of a series downloads the
            // database, marks UploadInProgress and optionally clears tasks. Later packages reuse
            // the open copy.
            if (mDL == null)
            {
                ExchangeState = DataExchangeState.UploadInProgress;

                if (!DownloadDatabaseFromDevice(deviceId))
                    return false;

                if (clearDb)
                    mDL.ClearTasks(dbNumber);
            }

            foreach (var rec in records)
            {
                // AddTaskRow returning false is reported as a duplicate. It is keyed on ItemId
                // when the row has one, and on Barcode otherwise. The whole upload stops at the
                // first such row.
                if (!mDL.AddTaskRow(dbNumber, rec))
                {
                    if (!String.IsNullOrEmpty(rec.ItemId))
                        HandleError(ErrorCode.DuplicateItemId, string.Format(TranslationTools.Translate("Код номенклатуры '{0}' в задании встречается дважды."), rec.ItemId));
                    else
                        HandleError(ErrorCode.DuplicateBarcode, string.Format(TranslationTools.Translate("Штрихкод '{0}' в задании встречается дважды."), rec.Barcode));

                    return false;
                }
            }

            if (uploadDatabase)
            {
                // WriteAll closes mDL. A failed write-back fails the upload, and UploadDone is set
                // only once the database is back on the terminal.
                if (!WriteAll())
                    return false;
                ExchangeState = DataExchangeState.UploadDone;
            }

            return true;
        }

        public bool ClearTable(string deviceId)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), deviceId);

            bool result = true;

            // The early return bypasses the leave-log. The same is true for the download failure
            // just below.
            if (!CheckIfTerminalIsReadyForNewOperation())
                return false;

            ExchangeState = DataExchangeState.DeleteInProgress;

            // On failure the terminal is ready again, so the ready check does not block later
            // operations.
            if (!DownloadDatabaseFromDevice(deviceId))
            {
                ExchangeState = DataExchangeState.Ready;
                return false;
            }

            // Only task database 0 is cleared.
            mDL.ClearTasks(0);
            result = WriteAll();
            ExchangeState = result ? DataExchangeState.DeleteDone : DataExchangeState.Ready;
            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), result, deviceId);

            return result;
        }

        /// <summary>
        /// Получить данные от ТСД (если ТСД не подключен, то метод должен вернуть ошибку 1)
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <param name="downloadTable">Данные из ТСД, получаемые в формате XML</param>
        /// <returns>True - если данные ТСД успешно получены</returns>
        public bool DownloadTable(string deviceId, out string downloadTable)
        {
            LocalLog.LogEnter(_log, MethodInfo.GetCurrentMethod(), deviceId);

            bool result = false;

            downloadTable = string.Empty;

            // On this early return downloadTable is empty and nothing is logged on leave.
            if (!CheckIfTerminalIsReadyForNewOperation())
                return false;

            ExchangeState = DataExchangeState.DownloadInProgress;

            try
            {
                if (DownloadDatabaseFromDevice(deviceId))
                {
                    List<XmlCollectedDataLine> lines = new List<XmlCollectedDataLine>();

                    // The collected data is read from task database 0. A NULL Qty becomes 0.
                    using (SqlCeDataReader rdData = mDL.GetCollectedData(0, false))
                    {
                        while (rdData.Read())
                        {
                            XmlCollectedDataLine line = new XmlCollectedDataLine()
                            {
                                Barcode = (string)rdData["Barcode"],
                                Quantity = rdData["Qty"] is DBNull ? 0 : Convert.ToDouble(rdData["Qty"])
                            };

                            lines.Add(line);
                        }
                    }
                    mDL.Close();
                    mDL = null;
                    File.Delete(strDBPath);

                    // With no collected rows, the call fails with DatabaseNoData even though the
                    // read itself worked.
                    if (lines.Count == 0)
                    {
                        HandleError(ErrorCode.DatabaseNoData, TranslationTools.Translate("На терминале нет собранных данных."));
                    }
                    else
                    {
                        XmlCollectedDataTable xTable = new XmlCollectedDataTable()
                        {
                            Records = lines,
                        };
                        XmlSerializer serializer = new XmlSerializer(xTable.GetType());

                        StringBuilder sb = new StringBuilder();

                        XmlWriterSettings settings = new XmlWriterSettings()
                        {
                            Indent = true,
                            IndentChars = "\t",
                            OmitXmlDeclaration = true,
                        };

                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        // The empty prefix and namespace stop the serializer from adding xsi/xsd
                        // namespace attributes to the root element.
                        ns.Add(String.Empty, String.Empty);

                        using (StringWriter stringWriter = new StringWriter(sb))
                        {
                            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                            {
                                serializer.Serialize(xmlWriter, xTable, ns);
                            }
                        }

                        downloadTable = sb.ToString();
                        // This records on the terminal that database 0 has been read. It is only
                        // written when data was actually returned.
                        SetTerminalRegistryValue("DownloadedDBNumbers", "0");
                        result = true;
                    }
                }
            }
            catch (Exception x)
            {
                HandleError(MethodInfo.GetCurrentMethod(), x);
            }

            // The state is set to DownloadDone even after an error or empty data. This keeps the
            // terminal from being stuck in DownloadInProgress.
            ExchangeState = DataExchangeState.DownloadDone;
            LocalLog.LogLeave(_log, MethodInfo.GetCurrentMethod(), result, deviceId, downloadTable);

            return result;
        }

        /// <summary>
        /// Получить БД с текущим состоянием устройства
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства</param>
        /// <returns>True - в случае успешного выполнения операции</returns>
        private bool DownloadDatabaseFromDevice(string deviceId)
        {
            // Every data operation requires an open session and the same deviceId that Open
            // returned.
            if ((!mbolConnected) || (deviceId != strDeviceID))
            {
                HandleError(ErrorCode.DeviceNotConnected, string.Format(TranslationTools.Translate("Устройство {0} не подключено."), deviceId));
                return false;
            }

            if (!ReadAll())
                return false;

            return true;
        }

        /// <summary>
        /// Читает основную БД.
        /// </summary>
        /// <returns>True - в случае успешного чтения.</returns>
        private bool ReadAll()
        {
            // A data layer left open by an earlier failed operation is closed before a new copy is read.
            if (mDL != null)
            {
                mDL.Close();
                mDL = null;
            }

            // Получение пути к файлу БД
            string strMobileDBPath = GetMobileDatabasePath();

            if (strMobileDBPath == null || strMobileDBPath.Length == 0)
            {
                HandleError(ErrorCode.UnexpectedError, TranslationTools.Translate("Не удаётся определить путь к базе данных на устройстве. Возможно, терминальный клиент не запущен."));
                return false;
            }
            _log.DebugFormat("База данных на устройстве: {0}", strMobileDBPath);

            // The file is opened read-only with no sharing. This fails if the terminal client has
            // the database open.
            IntPtr hSrc = RAPI.CeCreateFile(strMobileDBPath, RAPI.DesiredAccess.GENERIC_READ,
                               FileShare.None, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);

            if (hSrc == (IntPtr)(-1))
            {
                int nLastError = RAPI.CeGetLastError();
                _log.WarnFormat("CeCreateFile: ошибка открытия файла \"{0}\" 0x{1:x}: {2}", strMobileDBPath, nLastError, new Win32Exception(nLastError).Message);
                HandleError(ErrorCode.DatabaseIsLocked, TranslationTools.Translate("Не удаётся открыть базу данных на устройстве. Возможно, она заблокирована терминальным клиентом."));
                return false;
            }

            // The pointer is moved to the end and then rewound to the start before copying. This
            // leaves the copy starting at offset 0.
            RAPI.CeSetFilePointer(hSrc, 0, IntPtr.Zero, SeekOrigin.End);
            RAPI.CeSetFilePointer(hSrc, 0, IntPtr.Zero, SeekOrigin.Begin);

            // Each read creates a new temp file. The path is kept in strDBPath so that WriteAll
            // can send the same file back.
            strDBPath = Path.GetTempFileName();

            bool readFailed = false;
            using (FileStream fs = File.Open(strDBPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                int bytesRead = 0;
                // The copy uses a 256 KB chunk (1 << 18 = 262144 bytes). The loop ends on a
                // zero-byte read or on a failed CeReadFile.
                byte[] buffer = new byte[1 << 18];
                do
                {
                    if (!RAPI.CeReadFile(hSrc, buffer, buffer.Length,
                                           ref bytesRead, IntPtr.Zero))
                    {
                        readFailed = true;
                        break;
                    }

                    fs.Write(buffer, 0, bytesRead);
                } while (bytesRead > 0);
            }

            RAPI.CeCloseHandle(hSrc);

            // A failed read leaves a truncated copy, which is dropped rather than used.
            if (readFailed)
            {
                File.Delete(strDBPath);
                HandleError(ErrorCode.UnexpectedError, TranslationTools.Translate("Не удаётся прочитать базу данных на устройстве."));
                return false;
            }

            var connectionString = "Data Source='" + strDBPath + "'";
            cnDB = OpenSqlCeConnection(connectionString);
            try
            {
                // If the first open fails, the file is assumed to be in an older SQL CE format. It
                // is upgraded in place and then opened again. A second failure propagates to the
                // caller.
                cnDB.Open();
            }
            catch
            {
                // По документации, этот код обновляет файл до использования последнего диалекта sql ce
                // http://msdn.microsoft.com/library/ms171975.aspx
                using (var engine = new SqlCeEngine(connectionString))
                {
                    engine.Upgrade(connectionString);
                }

                cnDB = OpenSqlCeConnection(connectionString);
                cnDB.Open();
            }
            mDL = new DataLayer(cnDB);

            return true;
        }

        /// <summary>
        /// Записать полную БД.
        /// </summary>
        /// <returns>True - в случае успешной записи.</returns>
        private bool WriteAll()
        {
            // The connection must be closed before the temp file is read with no sharing and then
            // deleted; the next operation reads the database anew.
            mDL.Close();
            mDL = null;

            string strMobileDBPath = GetMobileDatabasePath();

            if (string.IsNullOrEmpty(strMobileDBPath))
            {
                HandleError(ErrorCode.UnexpectedError, TranslationTools.Translate("Не удаётся определить путь к базе данных на устройстве. Возможно, терминальный клиент не запущен."));
                return false;
            }

            // The database is written to a ".tmp" file beside the original, then swapped in by
            // delete-and-move. The original is only removed after the full copy is on the device.
            string tempfile = strMobileDBPath + ".tmp";
            IntPtr hDst = RAPI.CeCreateFile(tempfile, RAPI.DesiredAccess.GENERIC_WRITE,
                                   FileShare.None, IntPtr.Zero, FileMode.Create, 0, IntPtr.Zero);

            if (hDst == (IntPtr)(-1))
            {
                HandleError(ErrorCode.DatabaseIsLocked, TranslationTools.Translate("Не удаётся открыть базу данных на устройстве. Возможно, она заблокирована терминальным клиентом."));
                return false;
            }

            bool written = true;
            using (FileStream fs = File.Open(strDBPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                byte[] buffer = new byte[1 << 18];

                int bytesRead = 0;
                do
                {
                    // A final zero-length read still issues one CeWriteFile of 0 bytes before the
                    // loop exits. A failed or short write stops the copy.
                    bytesRead = fs.Read(buffer, 0, buffer.Length);
                    int bytesCopied = 0;
                    written = RAPI.CeWriteFile(hDst, buffer, bytesRead, ref bytesCopied, IntPtr.Zero) && bytesCopied == bytesRead;
                } while (written && bytesRead > 0);
            }

            RAPI.CeCloseHandle(hDst);

            // The local copy is deleted here, so strDBPath is no longer valid after WriteAll.
            File.Delete(strDBPath); // delete local temp file

            if (!written || !RAPI.CeDeleteFile(strMobileDBPath) || !RAPI.CeMoveFile(tempfile, strMobileDBPath))
            {
                HandleError(ErrorCode.UnexpectedError, TranslationTools.Translate("Не удаётся записать базу данных на устройство."));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Обработать исключение в драйвере
        /// </summary>
        /// <param name="Method">Информация о вызванном методе</param>
        /// <param name="x">Объект исключения</param>
        /// <remarks>
        /// Код и описание ошибки определяется исключением, произошедшим при работе драйвера
        /// </remarks>
        private void HandleError(MethodBase Method, Exception x)
        {
            _log.Error("Exception in " + LocalLog.GetMethodName(Method), x);
            // Every exception maps to UnexpectedError, with the exception message embedded in the
            // text.
            mstrLastErrorDesc = string.Format(TranslationTools.Translate("Произошла неизвестная ошибка ({0})."), x.Message);
            mintLastErrorCode = ErrorCode.UnexpectedError;
        }

        /// <summary>
        /// Обработать ошибку в драйвере
        /// </summary>
        /// <param name="Code">Код ошибки</param>
        /// <param name="ErrorDesc">Описание ошибки</param>
        private void HandleError(ErrorCode Code, string ErrorDesc)
        {
            _log.ErrorFormat("Error: {0} {1}", Code.ToString(), ErrorDesc);
            mstrLastErrorDesc = ErrorDesc;
            mintLastErrorCode = Code;
        }

        /// <summary>
        /// Обработать ошибку в драйвере (установить ошибку в "ОК")
        /// </summary>
        private void HandleError()
        {
            mstrLastErrorDesc = string.Empty;
            mintLastErrorCode = ErrorCode.OK;
        }


        /// <summary>
        /// Проверить, что терминал находится в режиме обмена данными 
        /// </summary>
        /// <returns>True, если терминал в режиме обмена данными</returns>
        private bool CheckIfTerminalIsReady()
        {
            if (ExchangeState == DataExchangeState.DownloadInProgress ||
                ExchangeState == DataExchangeState.UploadInProgress ||
                ExchangeState == DataExchangeState.DeleteInProgress)
            {
                return true;
            }

            HandleError(ErrorCode.DatabaseIsLocked, TranslationTools.Translate("Терминал не находится в режиме обмена данными."));

            return false;
        }

        /// <summary>
        /// Читает параметр из реестра терминала.
        /// </summary>
        /// <param name="ValueName">Имя параметра.</param>
        /// <returns>Значение параметра или <c>null</c>, если параметр не существует.</returns>
        private object GetTerminalRegistryValue(string ValueName)
        {
            IntPtr hKey = IntPtr.Zero;
            // Both registry helpers open the same key on the terminal given by DLM1c_common. Any
            // open failure reads as "value absent".
            if (RAPI.CeRegOpenKeyEx((IntPtr)(int)RAPI.GetHiveUint(DLM1c_common.RegHive),
                DLM1c_common.RegPath, 0, 0, ref hKey) != 0)
            {
                // К табличке не привязываемся. Статус будет неопределён.
                return null;
            }
            try
            {
                int type = 0;
                // Values longer than 1024 bytes fail the query and come back as null.
                byte[] buffer = new byte[1024];
                int bufferSize = buffer.Length;
                if (RAPI.CeRegQueryValueEx(hKey, ValueName, IntPtr.Zero, ref type, buffer, ref bufferSize) != 0)
                {
                    return null;
                }
                if (type == RAPI.REG_SZ)
                {
                    // bufferSize holds the byte count actually returned. Text is cut at the first
                    // NUL. An empty string or a string that starts with NUL is returned unchanged.
                    string s = Encoding.Unicode.GetString(buffer, 0, bufferSize);
                    int length = s.IndexOf('\0');
                    if (length > 0)
                    {
                        s = s.Substring(0, length);
                    }
                    return s;
                }
                // Only a 4-byte DWORD is accepted. Any other type or size reads as null.
                if (type == RAPI.REG_DWORD && bufferSize == 4)
                {
                    return BitConverter.ToInt32(buffer, 0);
                }
                return null;
            }
            finally
            {
                RAPI.CeRegCloseKey(hKey);
            }
        }

        /// <summary>
        /// Записывает параметр в реестра терминала
        /// </summary>
        /// <param name="ValueName">Имя параметра.</param>
        /// <param name="Value">Значение параметра.</param>
        private void SetTerminalRegistryValue(string ValueName, object Value)
        {
            IntPtr hKey = IntPtr.Zero;
            if (RAPI.CeRegOpenKeyEx((IntPtr)(int)RAPI.GetHiveUint(DLM1c_common.RegHive),
                DLM1c_common.RegPath, 0, 0, ref hKey) != 0)
            {
                // К табличке не привязываемся.
                return;
            }
            try
            {
                byte[] buffer;
                int type;
                // Only int and string values can be stored. Strings get an explicit NUL
                // terminator, as REG_SZ expects. A null Value throws NullReferenceException at
                // GetType.
                if (Value is int)
                {
                    buffer = BitConverter.GetBytes((int)Value);
                    type = RAPI.REG_DWORD;
                }
                else if (Value is string)
                {
                    buffer = Encoding.Unicode.GetBytes(Value + "\0");
                    type = RAPI.REG_SZ;
                }
                else
                {
                    throw new ArgumentException("Тип " + Value.GetType().ToString() + " не поддерживается", ValueName);
                }
                RAPI.CeRegSetValueEx(hKey, ValueName, IntPtr.Zero, type, buffer, buffer.Length);
            }
            finally
            {
                RAPI.CeRegCloseKey(hKey);
            }
        }

        /// <summary>
        /// Проверить, что терминал готов для новой операции.
        /// </summary>
        /// <returns>True, если терминал готов.</returns>
        private bool CheckIfTerminalIsReadyForNewOperation()
        {
            // A new operation may start only from Ready or from a finished state. Unready and any
            // *InProgress state are rejected.
            if (ExchangeState != DataExchangeState.Ready &&
                ExchangeState != DataExchangeState.DownloadDone &&
                ExchangeState != DataExchangeState.UploadDone &&
                ExchangeState != DataExchangeState.DeleteDone)
            {
                HandleError(ErrorCode.DatabaseIsLocked, TranslationTools.Translate("Терминал не находится в режиме обмена данными."));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Открыть соединение к БД Sql CE, подгрузив dll, если необходимо
        /// </summary>
        /// <param name="connstr">Строка соединения</param>
        /// <returns>Соединение</returns>
        private SqlCeConnection OpenSqlCeConnection(string connstr)
        {
            SqlCeConnection cnn;
            try
            {
                cnn = new SqlCeConnection(connstr);
                // The flag is static, so the native-DLL search below runs at most until the first
                // successful load in the process.
                _sqlceDllsLoaded = true;
            }
            catch (Exception ex)
            {
                if (!_sqlceDllsLoaded && (ex is System.Data.SqlServerCe.SqlCeException || ex is DllNotFoundException))
                {
                    _log.Warn("Ошибка при открытии базы, пробуем найти SQL CE native dll в папке OLE-компоненты...", ex);

                    var currdir = Directory.GetCurrentDirectory();
                    var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                    // The current directory is changed so that the native SQL CE DLLs are found
                    // next to this module. The host's directory is restored in the finally block.
                    Directory.SetCurrentDirectory(dir);
                    _log.DebugFormat("Поиск в каталоге {0}", dir);
                    try
                    {
                        cnn = new SqlCeConnection(connstr);
                    }
                    catch
                    {
                        // This picks "amd64" or "x86" by pointer size: 8 bytes for a 64-bit
                        // process, 4 bytes for a 32-bit one.
                        var subdir = Path.Combine(dir, IntPtr.Size == 8 ? Consts.x64subdir : Consts.x86subdir);
                        Directory.SetCurrentDirectory(subdir);
                        _log.DebugFormat("Поиск в каталоге {0}", subdir);
                        cnn = new SqlCeConnection(connstr);
                    }
                    finally
                    {
                        Directory.SetCurrentDirectory(currdir);
                    }

                    _sqlceDllsLoaded = true;
                    _log.Info("SQL CE native dll загружены.");
                }
                else
                    throw;
            }
            return cnn;
        }

        #endregion
    }
}
