/*
 * Exposes a handheld data-collection terminal to a host application through COM, and turns the
 * host's upload, download and clear requests into record-level calls on the TSD object. Most
 * public methods that touch the terminal pass an internal method to MethodCall, which catches any
 * exception and stores an error code and text for GetLastError to return. The host first calls
 * Open, which connects and returns the terminal serial number as the device id. Upload, download,
 * clear and close must then pass the same id, which CheckSerialNumber compares against the
 * terminal. The port-listening state, the current port and the multi-package upload flag are kept
 * in fields, and both the public calls and the terminal's disconnect callback update them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using log4net;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects.Exceptions;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.UI;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Util;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Properties;
using BraroLin.IxbeNia.GalroNix.OLE;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.ComTypes {

    /// <summary>
    /// A parameterless delegate for the bodies that MethodCall runs. Results are returned by
    /// assigning to captured locals inside the lambda.
    /// </summary>
    internal delegate void Action();
    
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only IManagedCelDriver, and the ProgId is the
    /// name the host uses to create the object.
    /// </summary>
    [Description("BRAROLIN: IXBENIA Standart, драйвер подключаемого оборудования для ТСД")]
    [Guid("4EC46B74-35CE-43e0-9841-4B06D96E08E0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("GalroNix.ManagedCelDriver")]
    [ComDefaultInterface(typeof(IManagedCelDriver))]
    [ComVisible(true)]
    public class ManagedCelDriver : IManagedCelDriver {
        private readonly ILog _log;
        /// <summary>
        /// Created once in the constructor and used by every terminal operation. Its connect and
        /// disconnect events are subscribed there and detached in the finalizer.
        /// </summary>
        private readonly TSD _ole;

        private string _locale;
        /// <summary>
        /// MethodCall sets this and _errorDescription after every wrapped call: NoError and null on
        /// success, otherwise the failure's code and text.
        /// </summary>
        private ErrorCode _lastResult;
        private string _errorDescription;

        //Состояние драйвера/терминала
        private bool _listening;
        /// <summary>
        /// The port number that was current when StartListening last succeeded. EnsureOpen compares
        /// it with _ole.Port so that a Port changed through SetParameter causes the port to be
        /// reopened.
        /// </summary>
        private int _listenPort;
        /// <summary>
        /// True between packages of a multi-package upload, so later packages skip ReadAll and
        /// table clearing. It is reset on the last package, on a failed package and on terminal
        /// disconnect.
        /// </summary>
        private bool _uploading;

        //Настраиваемые параметры
        private bool _keepPortOpen = Consts.Defaults.KeepPortOpen;
        /// <summary>
        /// These settings start from the defaults in Consts and are replaced only through
        /// SetParameterInternal.
        /// </summary>
        private bool _disconnectDevice = Consts.Defaults.DisconnectDevice;
        private TimeSpan _connectTimeout = Consts.Defaults.ConnectTimeout;
        private bool _showWaitingWindow = Consts.Defaults.ShowWaitingWindow;
        private Mode _mode = Consts.Defaults.Mode;
        private bool _translateUnits = Consts.Defaults.TranslateUnits;
        private bool _clearTablesOnUpload = Consts.Defaults.ClearTablesOnUpload;
        private bool _chooseDocumentOnDownload = Consts.Defaults.ChooseDocumentOnDownload;
        private bool _useUnit = Consts.Defaults.UseUnit;
        private bool _useCharacteristic = Consts.Defaults.UseCharacteristic;
        private bool _useSeries = Consts.Defaults.UseSeries;
        private bool _useQuality = Consts.Defaults.UseQuality;
        private ExtraInfoSeparator _extraInfoSeparator = Consts.Defaults.ExtraInfoSeparator;
        private bool _extraInfoNewLine = Consts.Defaults.ExtraInfoNewLine;
        private bool _extraInfoName = Consts.Defaults.ExtraInfoName;

        /// <summary>
        /// Logs a failure to create the TSD object and rethrows it, so creation of the COM object
        /// fails instead of returning a driver without a terminal object.
        /// </summary>
        public ManagedCelDriver() {
            _log = LogManager.GetLogger(GetType());
            try {
                _ole = new TSD(false);
                _ole.TerminalConnected += OnTerminalConnected;
                _ole.TerminalDisconnected += OnTerminalDisconnected;
            } catch (Exception exception) {
                _log.Error("Ошибка создания объекта GalroNix.TSD", exception);
                throw;
            }
        }

        /// <summary>
        /// Runs on the finalizer thread. Disconnecting and stopping the listener are in separate
        /// try blocks, so a failed CloseComm does not prevent StopListening.
        /// </summary>
        ~ManagedCelDriver() {
            try {
                CheckError(Consts.Functions.CloseComm, _ole.CloseComm());
            } catch (Exception exception) {
                _log.Error("Ошибка отключения терминала", exception);
            }
            try {
                _ole.StopListening();
                _listening = false;
            } catch (Exception exception) {
                _log.Error("Ошибка закрытия порта", exception);
            }
            if (_ole != null) {
                _ole.TerminalConnected -= OnTerminalConnected;
                _ole.TerminalDisconnected -= OnTerminalDisconnected;
            }
        }
        private void OnTerminalConnected() {
            _log.DebugFormat("Терминал подключился");
        }

        /// <summary>
        /// Closes the session and clears _uploading. After a reconnect, the next upload then starts
        /// again with ReadAll and the optional table clearing instead of continuing a half-finished
        /// package sequence.
        /// </summary>
        private void OnTerminalDisconnected() {
            _log.DebugFormat("Терминал отключился");

            //Синхронизация не требуется, т.к. коллбек вызывается из потока драйвера
            try {
                CheckError(Consts.Functions.CloseComm, _ole.CloseComm());
            } catch (Exception exception) {
                _log.Error("Ошибка обработки отключения терминала", exception);
            }
            _uploading = false;
            //Можно не сбрасывать _mode, т.к. при установке нового режима в процессе переподключения
            //будет вызвано SetMode, а при закрытии драйвера вызывать SetMode не обязательно
        }

        public void SetLocale(string locale) {
            _locale = locale;
        }

        public string GetVersion() {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public bool GetDescription(out string name, out string description, out string equipmentType, out int interfaceRevision, out bool integrationLibrary,
                                   out bool mainDriverInstalled, out string downloadUrl) {
            name = "IXBENIA Standart";
            description = "BRAROLIN: IXBENIA Standart, драйвер подключаемого оборудования для ТСД";
            equipmentType = "ТерминалСбораДанных";
            interfaceRevision = 2000;
            integrationLibrary = true;
            mainDriverInstalled = true;
            downloadUrl = "http://brarolin.example/catalog/593/14902/";
            return true;
        }

        /// <summary>
        /// Reports the outcome of the most recent MethodCall-wrapped method. The cast gives the
        /// numeric value of the ErrorCode.
        /// </summary>
        public int GetLastError(out string errorDescription) {
            errorDescription = _errorDescription ?? string.Empty;
            return (int)_lastResult;
        }

        public bool GetParameters(out string parameters) {
            parameters = Resources.ParametersXml;
            return true;
        }

        public bool SetParameter(string name, object value) {
            // The name and value are passed to MethodCall only for entry logging. The real work
            // happens in the lambda.
            return MethodCall(() => SetParameterInternal(name, value), MethodBase.GetCurrentMethod(), name, value);
        }

        public bool Open(out string deviceId) {
            deviceId = string.Empty;
            OpenResult returnData = new OpenResult();
            // The lambda writes its result into returnData. If OpenInternal throws, returnData
            // keeps its default, so deviceId receives the struct's default DeviceId.
            bool result = MethodCall(() => returnData = OpenInternal(), MethodBase.GetCurrentMethod());
            deviceId = returnData.DeviceId;
            return result;
        }

        public bool Close(string deviceId) {
            return MethodCall(() => CloseInternal(deviceId), MethodBase.GetCurrentMethod(), deviceId);
        }

        public bool DeviceTest(out string additionalDescription, out string demoModeIsActivated) {
            DeviceTestResult returnData = new DeviceTestResult();
            additionalDescription = string.Empty;
            demoModeIsActivated = string.Empty;
            bool result = MethodCall(() => returnData = DeviceTestInternal(), MethodBase.GetCurrentMethod());
            // On success MethodCall has set _errorDescription to null. On failure this returns the
            // failure text as the additional description.
            additionalDescription = _errorDescription;
            demoModeIsActivated = returnData.DemoModeIsActivated;
            return result;
        }

        public bool GetAdditionalActions(out string actions) {
            actions = Resources.ActionsXml;
            return true;
        }

        public bool DoAdditionalAction(string actionName) {
            return MethodCall(() => DoAdditionalActionInternal(actionName), MethodBase.GetCurrentMethod(), actionName);
        }

        public bool UploadTable(string deviceId, string goodsTable, string packageStatus) {
            // The goods XML is replaced by "..." in the entry log, so large tables are not written
            // there.
            return MethodCall(() => UploadTableInternal(deviceId, goodsTable, packageStatus), MethodBase.GetCurrentMethod(), deviceId, "...", packageStatus);
        }

        public bool DownloadTable(string deviceId, out string downloadTable) {
            DownloadTableResult returnData = new DownloadTableResult();
            downloadTable = string.Empty;
            bool result = MethodCall(() => returnData = DownloadTableInternal(deviceId), MethodBase.GetCurrentMethod(), deviceId);
            downloadTable = returnData.DownloadTable;
            return result;
        }

        public bool ClearTable(string deviceId) {
            return MethodCall(() => ClearTableInternal(deviceId), MethodBase.GetCurrentMethod(), deviceId);
        }

        /// <summary>
        /// Each value is unboxed directly, so it must arrive boxed as exactly int or bool. For
        /// example, a boxed short for Port throws InvalidCastException, which MethodCall reports as
        /// DiscError. Names that match no branch are ignored.
        /// </summary>
        private void SetParameterInternal(string name, object value) {
            if (name == Consts.ParameterNames.EqupimentType) {
                return;
            }
            if (name == Consts.ParameterNames.Port) {
                // Written straight to the terminal object. EnsureOpen notices the change on its
                // next call and reopens the port.
                _ole.Port = (int)value;
            } else if (name == Consts.ParameterNames.KeepPortOpen) {
                _keepPortOpen = (bool)value;
            } else if (name == Consts.ParameterNames.DisconnectDevice) {
                _disconnectDevice = (bool)value;
            } else if (name == Consts.ParameterNames.ConnectTimeout) {
                // The value is a whole number of seconds. For example, 30 becomes 00:00:30, which
                // EnsureOpen uses as its wait for the terminal.
                _connectTimeout = TimeSpan.FromSeconds((int)value);
            } else if (name == Consts.ParameterNames.ShowWaitingWindow) {
                _showWaitingWindow = (bool)value;
            } else if (name == Consts.ParameterNames.Mode) {
                _mode = (Mode)(int)value;
            } else if (name == Consts.ParameterNames.TranslateUnits) {
                _translateUnits = (bool)value;
            } else if (name == Consts.ParameterNames.ClearTablesOnUpload) {
                _clearTablesOnUpload = (bool)value;
            } else if (name == Consts.ParameterNames.ChooseDocumentOnDownload) {
                _chooseDocumentOnDownload = (bool)value;
            } else if (name == Consts.ParameterNames.UseUnit) {
                _useUnit = (bool)value;
            } else if (name == Consts.ParameterNames.UseCharacteristic) {
                _useCharacteristic = (bool)value;
            } else if (name == Consts.ParameterNames.UseSeries) {
                _useSeries = (bool)value;
            } else if (name == Consts.ParameterNames.UseQuality) {
                _useQuality = (bool)value;
            } else if (name == Consts.ParameterNames.ExtraInfoSeparator) {
                _extraInfoSeparator = (ExtraInfoSeparator)(int)value;
            } else if (name == Consts.ParameterNames.ExtraInfoNewLine) {
                _extraInfoNewLine = (bool)value;
            } else if (name == Consts.ParameterNames.ExtraInfoName) {
                _extraInfoName = (bool)value;
            }
        }

        private struct OpenResult {
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// EnsureOpen already leaves the terminal connected, and this InitComm result is still
        /// checked. The serial number read afterwards becomes the device id that later calls must
        /// present.
        /// </summary>
        private OpenResult OpenInternal() {
            var result = new OpenResult();
            EnsureOpen();
            CheckError(Consts.Functions.InitComm, _ole.InitComm());
            result.DeviceId = _ole.SerialNumber;
            return result;
        }

        /// <summary>
        /// The serial number is checked only while a terminal is connected. With no terminal
        /// attached, Close still runs MayClose and releases the port.
        /// </summary>
        private void CloseInternal(string deviceId) {
            if (_ole.Connected != 0) {
                CheckSerialNumber(deviceId);
            }
            MayClose();
        }

        private struct DeviceTestResult {
            public string DemoModeIsActivated { get; set; }
        }

        /// <summary>
        /// If LinkTest fails, CheckError throws before MayClose, so the port and connection stay as
        /// EnsureOpen left them.
        /// </summary>
        private DeviceTestResult DeviceTestInternal() {
            var result = new DeviceTestResult();
            EnsureOpen();
            CheckError(Consts.Functions.LinkTest, _ole.LinkTest());
            result.DemoModeIsActivated = _ole.IsDemo ? "Демо-режим" : string.Empty;
            MayClose();
            return result;
        }

        /// <summary>
        /// Only the clear-data action does anything. It passes the terminal's own serial number, so
        /// the device-id check in ClearTableInternal compares the terminal against itself.
        /// </summary>
        private void DoAdditionalActionInternal(string actionName) {
            if (actionName == Consts.Actions.ClearData) {
                EnsureOpen();
                ClearTableInternal(_ole.SerialNumber);
            }
        }

        private struct DownloadTableResult {
            public string DownloadTable { get; set; }
        }

        /// <summary>
        /// Handles one package of a possibly multi-package upload. The terminal database is read
        /// and optionally cleared only on the first package, nomenclature and document rows are
        /// added per package, and everything is written back and the mode set only on the last
        /// package.
        /// </summary>
        private bool UploadTableInternal(string deviceId, string goodsTable, string packageStatus) {
            CheckSerialNumber(deviceId);
            XmlGoodsTable table;
            try {
                // A malformed package is logged in full and rethrown, and MethodCall turns it into
                // a failed call.
                table = XmlTools.Deserialize<XmlGoodsTable>(goodsTable);
            } catch {
                _log.WarnFormat("UploadTableInternal: ошибка десериализации XML. Содержимое XML-пакета:\r\n{0}", goodsTable);
                throw;
            }
            bool lastPackage = packageStatus == Consts.PackageStatus.Last;
            // _uploading is false on the first package of a sequence, so ReadAll loads the
            // terminal database once. Clearing, when configured or requested by FullLoad, also
            // happens once, before any records are added.
            if (!_uploading) {
                CheckError(Consts.Functions.ReadAll, _ole.ReadAll());
                if (_clearTablesOnUpload || table.FullLoad) {
                    _log.DebugFormat("Очистка данных. ClearTablesOnUpload={0}, FullLoad={1}", _clearTablesOnUpload, table.FullLoad);
                    ClearTables();
                }
            }
            // Cleared before the work below, so an exception in this package leaves it false and
            // the next call starts over with ReadAll. It is set to true again only at the end of a
            // non-last package.
            _uploading = false;

            CheckError(Consts.Functions.SetCurrentTable, _ole.SetCurrentTable(Consts.TableNames.Nomenclature));

            //Выгружаем номенклатуру
            int rowsToNomenclatures = 0;

            //Загружаем существующую в ТСД номенклатуру
            Dictionary<BarcodeArticlePair, bool> existingInTsd = new Dictionary<BarcodeArticlePair, bool>();
            // Records already present by barcode and article are skipped below. A pair the input
            // table lists twice is simply set again.
            foreach (XmlRecord record in table.Records) {
                // A non-negative id means the barcode and article pair is already in the
                // nomenclature table. The lookup runs before any record of this package is added.
                if (_ole.GetNomenclatureID(record.Barcode, record.Article) >= 0) {
                    existingInTsd[new BarcodeArticlePair(record)] = true;
                }
            }

            foreach (XmlRecord record in table.Records) {
                if (!existingInTsd.ContainsKey(new BarcodeArticlePair(record))) {
                    // Extra attributes are appended to the name only when their option is on and
                    // the value is non-empty. Each one is preceded by the text from
                    // GetExtraInfoSeparator.
                    string actualName = record.Name;
                    if (_useUnit && !string.IsNullOrEmpty(record.UnitOfMeasurement)) {
                        actualName += GetExtraInfoSeparator("Единица измерения") + record.UnitOfMeasurement;
                    }
                    if (_useCharacteristic && !string.IsNullOrEmpty(record.CharacteristicOfNomenclature)) {
                        actualName += GetExtraInfoSeparator("Характеристика") + record.CharacteristicOfNomenclature;
                    }
                    if (_useSeries && !string.IsNullOrEmpty(record.SeriesOfNomenclature)) {
                        actualName += GetExtraInfoSeparator("Серия") + record.SeriesOfNomenclature;
                    }
                    if (_useQuality && !string.IsNullOrEmpty(record.Quality)) {
                        actualName += GetExtraInfoSeparator("Качество") + record.Quality;
                    }

                    // AddRecord makes a new current record, and the following SetField calls fill
                    // that record. This order is required.
                    CheckError(Consts.Functions.AddRecord, _ole.AddRecord());
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.Barcode, record.Barcode));
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.NomenclatureCode, record.Article));
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.Name, actualName));
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.Price, record.Price));
                    rowsToNomenclatures++;
                }
            }
            // Commits the added nomenclature rows. The document loop below looks their ids up
            // again, so the flush must happen before it.
            CheckError(Consts.Functions.FlushTable, _ole.FlushTable(Consts.TableNames.Nomenclature));

            int rowsToDocuments = 0;
            // Document rows are written only in BarcodeNameTotal mode. In other modes only the
            // nomenclature is uploaded.
            if (_mode == Mode.BarcodeNameTotal) {
                //Определяем номер документа
                string docNum = null;
                // Tries candidate numbers prefix+1, prefix+2, and so on, up to
                // MaxDocumentsInDatabase, and scans every Documents record for each one. For
                // example, if records already use prefix+1 and prefix+2, the third candidate is
                // taken.
                for (int index = 0; index < Consts.MaxDocumentsInDatabase; index++) {

                    string candidateDocNum = Consts.FakeDocumentPrefix + (index + 1);
                    CheckError(Consts.Functions.SetCurrentTable, _ole.SetCurrentTable(Consts.TableNames.Documents));
                    int recordCount = _ole.RecordCount;
                    CheckError(Consts.Functions.RecordCount, _ole.LastResult);
                    bool collision = false;
                    for (int recordIndex = 0; recordIndex < recordCount; recordIndex++) {
                        // Record positions for MoveToRecord start at 1, hence recordIndex + 1.
                        CheckError(Consts.Functions.MoveToRecord, _ole.MoveToRecord(recordIndex + 1));
                        if ((_ole.GetField(Consts.Fields.DocNum) as string) == candidateDocNum) {
                            collision = true;
                            break;
                        }
                    }
                    if (!collision) {
                        docNum = candidateDocNum;
                        break;
                    }
                }
                // Every candidate number is already used, so the package fails.
                if (string.IsNullOrEmpty(docNum)) {
                    throw new Exception("Превышено максимально возможное количество документов в БД ТСД!");
                }

                CheckError(Consts.Functions.SetCurrentTable, _ole.SetCurrentTable(Consts.TableNames.Documents));
                foreach (XmlRecord record in table.Records) {
                    // Looks the id up again after the flush, so it finds both existing and newly
                    // added nomenclature. A negative id here means the row was not stored.
                    int idNom = _ole.GetNomenclatureID(record.Barcode, record.Article);
                    CheckError(Consts.Functions.GetNomenclatureID, _ole.LastResult);
                    if (idNom < 0) {
                        throw new Exception(string.Format("Ошибка выгрузки номенклатуры для штрихкода \"{0}\" (код номенклатуры \"{1}\").", record.Barcode, record.Article));
                    }
                    CheckError(Consts.Functions.AddRecord, _ole.AddRecord());
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.DocNum, docNum));
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.IdNom, idNom));
                    // The record's quantity goes into the document line's Total field, linked to
                    // the nomenclature through IdNom.
                    CheckError(Consts.Functions.SetField, _ole.SetField(Consts.Fields.Total, record.Quantity));
                    rowsToDocuments++;
                }
                CheckError(Consts.Functions.FlushTable, _ole.FlushTable(Consts.TableNames.Documents));
            }

            // On the last package, WriteAll sends the database to the terminal and SetMode sets
            // its working mode. Otherwise _uploading stays true so the next package continues
            // without ReadAll or clearing.
            if (lastPackage) {
                CheckError(Consts.Functions.WriteAll, _ole.WriteAll());
                _uploading = false;
                SetMode();
            } else {
                _uploading = true;
            }

            // The second figure counts distinct barcode and article pairs that were already on the
            // terminal, not rows.
            _log.InfoFormat("Выгрузка пакета завершена успешно, выгружено номенклатур: {0} (уже присутствовало в справочнике: {1}); строк документа: {2}.",
                rowsToNomenclatures, existingInTsd.Count, rowsToDocuments);

            return true;
        }

        /// <summary>
        /// Reads every collected-data row, groups the rows by document number, lets the user pick
        /// documents if configured, and returns the chosen lines serialized as XML.
        /// </summary>
        private DownloadTableResult DownloadTableInternal(string deviceId) {
            CheckSerialNumber(deviceId);
            DownloadTableResult result = new DownloadTableResult();

            var documents = new Dictionary<string, CollectedDataDocument>();
            CheckError(Consts.Functions.ReadAll, _ole.ReadAll());
            CheckError(Consts.Functions.SetCurrentTable, _ole.SetCurrentTable(Consts.TableNames.CollectedData));
            int recordCount = _ole.RecordCount;
            CheckError(Consts.Functions.RecordCount, _ole.LastResult);
            _log.InfoFormat("Строк собранных данных: {0}", recordCount);
            for (int index = 0; index < recordCount; index++) {
                CheckError(Consts.Functions.MoveToRecord, _ole.MoveToRecord(index + 1));
                string barcode = _ole.GetField(Consts.Fields.Barcode) as string;
                CheckError(Consts.Functions.GetField, _ole.LastResult);
                // A direct unbox, so the Quantity field must come back as a boxed double or the
                // call fails with InvalidCastException.
                double quantity = (double)_ole.GetField(Consts.Fields.Quantity);
                CheckError(Consts.Functions.GetField, _ole.LastResult);
                // A missing document number becomes the empty string, so all such rows fall into
                // one document keyed by "".
                string docNum = (_ole.GetField(Consts.Fields.DocNum) as string) ?? string.Empty;
                CheckError(Consts.Functions.GetField, _ole.LastResult);
                CollectedDataDocument document;
                if (!documents.TryGetValue(docNum, out document)) {
                    document = new CollectedDataDocument(docNum);
                    documents.Add(docNum, document);
                }
                XmlCollectedDataLine line = new XmlCollectedDataLine {
                    Barcode = barcode,
                    Quantity = quantity
                };
                document.Lines.Add(line);
            }
            var docs = new List<CollectedDataDocument>(documents.Values);
            _log.InfoFormat("Документов на ТСД: {0}", docs.Count);
            // The selection dialog appears only when the option is on and there is more than one
            // document. Cancelling throws, so DownloadTable returns false with that message.
            if (_chooseDocumentOnDownload && documents.Count > 1) {
                Global.InitializeUI();
                using (var dialog = new SelectDocumentDialog(documents.Values)) {
                    if (dialog.ShowDialog() == DialogResult.OK) {
                        docs = dialog.SelectedDocuments;
                    } else {
                        throw new Exception("Загрузка данных отменена пользователем.");
                    }
                }
            }

            XmlCollectedDataTable table = new XmlCollectedDataTable();
            int records = 0;
            double total = 0;
            foreach (CollectedDataDocument document in docs) {
                foreach (XmlCollectedDataLine line in document.Lines) {
                    table.Records.Add(line);
                    records++;
                    total += line.Quantity;
                }
            }
            // Removes the ASCII group separator character (0x1D) from every returned barcode.
            foreach (XmlCollectedDataLine line in table.Records) {
                line.Barcode = line.Barcode.Replace("\x1d", "");
            }

            result.DownloadTable = XmlTools.Serialize(table);
            _log.InfoFormat("Импортировано документов: {0}; строк: {1}; общее количество: {2}", docs.Count, records, total);

            return result;
        }

        /// <summary>
        /// The tables are cleared in the database read by ReadAll and take effect only after
        /// WriteAll. SetMode then sets the terminal's mode again.
        /// </summary>
        private void ClearTableInternal(string deviceId) {
            CheckSerialNumber(deviceId);
            CheckError(Consts.Functions.ReadAll, _ole.ReadAll());
            ClearTables();
            CheckError(Consts.Functions.WriteAll, _ole.WriteAll());
            SetMode();
        }

        /// <summary>
        /// Makes sure the port is listening on the configured number and a terminal is connected.
        /// It first tries Connected, then an immediate InitComm, then waits up to _connectTimeout
        /// either in a dialog or on an event.
        /// </summary>
        private void EnsureOpen() {
            int port = _ole.Port;
            if (_listening) {
                // драйвер уже открыт: проверим на всякий случай, совпадает ли текущий номер порта
                if (_listenPort != port) {
                    _log.InfoFormat("Порт открыт с другим номером ({0}), отличным от требуемого ({1}). Закрываем порт, чтобы открыть заново.", port, _listenPort);
                    try {
                        _ole.StopListening();
                        _listening = false;
                    } catch (Exception exception) {
                        _log.Error("Ошибка закрытия порта", exception);
                    }
                }
            }
            if (!_listening) {
                _log.DebugFormat("Открытие порта...");
                _ole.StartListening();
                _listening = true;
                _listenPort = _ole.Port;
            }
            // A non-zero Connected means a session already exists, so no InitComm or wait is
            // needed.
            if (_ole.Connected != 0) {
                _log.DebugFormat("Connected = True, терминал подключен.");
                return;
            } else {
                if (_ole.InitComm() == ErrorCode.NoError) {
                    _log.DebugFormat("InitComm успешен, терминал подключен.");
                    return;
                } else {
                    // The dialog receives this driver and the timeout, and any result other than
                    // OK is reported as DiscError.
                    if (_showWaitingWindow) {
                        Global.InitializeUI();
                        using (var dialog = new WaitingDialog(_ole, this, _connectTimeout)) {
                            if (dialog.ShowDialog() != DialogResult.OK) {
                                throw new ErrorCodeException(Consts.Functions.InitComm, ErrorCode.DiscError, "ТСД не подключился за время ожидания.");
                            }
                        }
                    } else {
                        // The TerminalConnected handler signals the event. WaitOne returns when
                        // the terminal connects or when the timeout runs out, and InitComm below
                        // decides the outcome either way.
                        using (var connectEvent = new ManualResetEvent(false)) {
                            OLE.TerminalAccess.TerminalConnectedDelegate handler = () => {
                                //защита от дабл-диспоузов на всякий случай
                                try {
                                    connectEvent.Set();
                                } catch {
                                }
                            };
                            _ole.TerminalConnected += handler;
                            try {
                                connectEvent.WaitOne(_connectTimeout);
                            } finally {
                                _ole.TerminalConnected -= handler;
                            }
                        }
                        // If the terminal did not connect within the timeout, this InitComm
                        // normally fails, and CheckError throws.
                        CheckError(Consts.Functions.InitComm, _ole.InitComm());
                        _log.DebugFormat("InitComm успешен, терминал подключен.");
                    }
                }
            }
            if (_ole.IsDemo) {
                _log.InfoFormat("Демо-режим");
            }
        }

        /// <summary>
        /// KeepPortOpen false closes both the session and the port. KeepPortOpen true with
        /// DisconnectDevice true closes only the session. KeepPortOpen true with DisconnectDevice
        /// false leaves both open.
        /// </summary>
        private void MayClose() {
            if ((!_keepPortOpen) || (_disconnectDevice)) {
                CheckError(Consts.Functions.CloseComm, _ole.CloseComm());
                _log.DebugFormat("Устройство отключено.");
            }
            if (!_keepPortOpen) {
                _log.DebugFormat("Закрытие порта...");
                _ole.StopListening();
                _listening = false;
            }
        }

        /// <summary>
        /// An exact, case-sensitive string comparison. The serial read is checked first, so a
        /// failed read is reported as a SerialNumber error instead of a mismatch.
        /// </summary>
        private void CheckSerialNumber(string deviceId) {
            string sn = _ole.SerialNumber;
            CheckError(Consts.Functions.SerialNumber, _ole.LastResult);
            if (deviceId != sn) {
                throw new WrongSerialNumberException(deviceId, sn);
            }
        }

        /// <summary>
        /// Builds the task string from a units flag and the mode number minus one. For example,
        /// with _translateUnits true and a mode value of 3, this gives "1" + "2" = "12". The mode
        /// number itself is also written to TerminalTagText.
        /// </summary>
        private void SetMode() {
            if (_mode != Mode.DoNotChange) { // при установке режима в "Автоопределение" ничего не делаем, драйвер сам разбирается
                //устанавливаем номер задачи в baza.dbf
                string task = (_translateUnits ? "1" : "0") + ((int)_mode - 1);
                CheckError(Consts.Functions.WriteTask, _ole.WriteTask(task));
                //устанавливаем номер режима (на входе)
                _ole.TerminalTagText = ((int)_mode).ToString();
                CheckError(Consts.Functions.TerminalTagText, _ole.LastResult);
                _log.DebugFormat("Установлен режим: {0} ({1})", task, _mode);
            }
        }

        
        /// <summary>
        /// Selects and clears each listed table in turn. The first failing call throws and leaves
        /// the remaining tables untouched. Callers follow with WriteAll, immediately in
        /// ClearTableInternal and on the last package of an upload.
        /// </summary>
        private void ClearTables() {
            foreach (string tableName in new[] {
                                                   Consts.TableNames.Photos,
                                                   Consts.TableNames.Events,
                                                   Consts.TableNames.Documents,
                                                   Consts.TableNames.DocumentHeads,
                                                   Consts.TableNames.Cells,
                                                   Consts.TableNames.Units,
                                                   Consts.TableNames.Nomenclature,
                                               }) {
                _log.DebugFormat("Очищается таблица {0}...", tableName);
                CheckError(Consts.Functions.SetCurrentTable, _ole.SetCurrentTable(tableName));
                CheckError(Consts.Functions.ClearTable, _ole.ClearTable());
            }
        }

        /// <summary>
        /// Returns the text put before each extra attribute of a name. For example, with Comma, no
        /// new line and names on, "Характеристика" gives ", характеристика: ", and with Dot it
        /// gives ". Характеристика: ".
        /// </summary>
        private string GetExtraInfoSeparator(string fieldName) {
            string result = String.Empty;
            
            bool lowerCaseFieldName = false;
            switch (_extraInfoSeparator) {
                case ExtraInfoSeparator.Dot:
                    result += ".";
                    break;
                case ExtraInfoSeparator.Comma:
                    result += ",";
                    lowerCaseFieldName = true;
                    break;
                case ExtraInfoSeparator.Semicolon:
                    result += ";";
                    lowerCaseFieldName = true;
                    break;
                case ExtraInfoSeparator.None:
                    break;
            }
            result += _extraInfoNewLine ? "\r\n" : " ";
            if (_extraInfoName && !string.IsNullOrEmpty(fieldName)) {
                if (lowerCaseFieldName) {
                    // Only the comma and semicolon separators lowercase the first letter, because
                    // the attribute then continues the sentence instead of starting a new one.
                    fieldName = fieldName[0].ToString().ToLower() + fieldName.Substring(1);
                }
                result += fieldName + ": ";
            }
            return result;
        }

        /// <summary>
        /// Runs a driver operation and turns its outcome into a bool for COM. ErrorCodeException
        /// keeps its own code and description, and any other exception becomes DiscError with the
        /// exception message. Entry and exit are always logged, and exceptions never reach the
        /// caller.
        /// </summary>
        private bool MethodCall(Action method, MethodBase methodInfo, params object[] parameters) {
            bool result = false;
            MethodLog.LogEnter(_log, methodInfo, parameters);
            try {
                method.Invoke();
                _lastResult = ErrorCode.NoError;
                _errorDescription = null;
                result = true;
            } catch (ErrorCodeException ece) {
                _log.WarnFormat("ErrorCodeException: {0}", ece.Message);
                _lastResult = ece.ErrorCode;
                _errorDescription = ece.ErrorDescription;
            } catch (Exception e) {
                _log.Warn("Ошибка при вызове функции: ", e);
                _lastResult = ErrorCode.DiscError;
                _errorDescription = e.Message;
            } finally {
                MethodLog.LogLeave(_log, methodInfo, result);
            }
            return result;
        }

        /// <summary>
        /// Converts a non-success code from a terminal call into an exception, attaching the name
        /// of the function and the terminal's current error description for MethodCall to store.
        /// </summary>
        internal void CheckError(string functionName, ErrorCode errorCode) {
            if (errorCode != ErrorCode.NoError) {
                throw new ErrorCodeException(functionName, errorCode, _ole.ErrorDesc);
            }
        }

    }
}
