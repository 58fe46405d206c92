using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using System.Text;
using System.Threading;
using log4net;
using BraroLin.IxbeNia.GalroNix.AndroidMobileClient.ObjectModel;
using BraroLin.Licensing;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    /// <summary>
    /// Класс реализует взаимодействие с устройством под управлением Android посредством
    /// обмена файлами в режиме USB-накопителя (MTP).
    /// </summary>
    internal abstract class AndroidFileAccessBase : ITerminalAccess, ITerminalConnectionNotify
    {
        protected ILog _log;

        /// <summary>
        /// Устройство, с которым установлена связь. Для доступа только из синхронизированных методов.
        /// </summary>
        protected MassStorageDevice _device;

        /// <summary>
        /// Поиск устройства в состоянии USB-накопителя.
        /// </summary>
        private readonly object _findDeviceSync = new object();
        private Timer _findDeviceTimer;
        private bool _deviceSearched;

        /// <summary>
        /// Устройство, найденное, но соединение с которым еще не установлено. Для доступа только из синхронизированных методов.
        /// </summary>
        private MassStorageDevice _deviceFound;

        /// <summary>
        /// true, если на устройстве не найдена верная лицензия.
        /// </summary>
        private bool _isDemo;
        private int _demoLimitNomenclature = 100;

        protected static class Consts
        {
            internal static readonly string AppSubDir = "GalroNix";
            internal static readonly string ConfigFileName = "GalroNix.config";
            internal static readonly string DatabaseFileName = "Data.db";
            /// <summary>
            /// The pause between the end of one device check and the start of the next.
            /// </summary>
            internal static readonly TimeSpan FindDeviceInterval = TimeSpan.FromSeconds(2);
        }

        protected AndroidFileAccessBase()
        {
            // The logger is named after the concrete subclass, so each implementation logs under
            // its own name.
            _log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Начать ожидание подключения устройства.
        /// </summary>
        public virtual void StartListening()
        {
            // Repeated calls while already listening do nothing. The first check happens after two
            // seconds, not immediately.
            if (_findDeviceTimer == null)
                _findDeviceTimer = new Timer(OnFindDeviceTimer, this, (int)Consts.FindDeviceInterval.TotalMilliseconds, Timeout.Infinite);
        }

        /// <summary>
        /// Прекратить ожидание подключения устройства.
        /// </summary>
        public virtual void StopListening()
        {
            // A tick that is finishing recreates its timer under the same lock, so no timer is
            // left running after this.
            lock (_findDeviceSync)
            if (_findDeviceTimer != null)
            {
                // Disposing does not wait for a callback that is already running. A tick in
                // progress may still update _deviceFound or raise an event.
                _findDeviceTimer.Dispose();
                _findDeviceTimer = null;
            }

            // Clearing both fields makes the next InitComm search from scratch.
            _deviceFound = null;
            _deviceSearched = false;
        }

        /// <summary>
        /// Признак, что соединение с устройством установлено.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _device != null;
            }
        }

        /// <summary>
        /// Выполняет запись задачи на устройство.
        /// </summary>
        /// <param name="taskName">Название задачи.</param>
        /// <param name="allowSurplus">Признак, что можно вводить количество больше, чем остаток в документе (null - не изменять).</param>
        /// <param name="barcodeNotFoundBehavior">Поведение при остутствии штрих-кода в базе данных.</param>
        /// <param name="allowPriceEdit">Разрешение на изменение цены при сборе данных (null - не изменять).</param>
        /// <param name="autoSelectDocument">Признак, что для ручного выбора документа производится подсчет количества штрих-кодов в них (null - не изменять).</param>
        /// <param name="autoCommitRecord">Признак, что после ввода количества позиция автоматически добавляется в документ (null - не изменять).</param>
        /// <param name="activatePriceFieldAfterScanning">Признак, что после сканирования переход к полю цены (null - не изменять).</param>
        public void WriteTask(string taskName, bool? allowSurplus, string barcodeNotFoundBehavior, bool? allowPriceEdit, bool? autoSelectDocument, bool? autoCommitRecord, bool? activatePriceFieldAfterScanning)
        {
            if (!Connected)
                throw new TSDException(ErrorCode.NotInitialized);

            // taskName must be exactly two digits, and the first must be 0 or 1. For example, "12"
            // gives translateUnits = true and mode = 2, while "05" gives translateUnits = false
            // and mode = 5.
            if (taskName == null || !Regex.IsMatch(taskName, @"^(0|1)\d$"))
                throw new TSDException(ErrorCode.MethodParamError, "Код задачи должен содержать две цифры. См. документацию по методу WriteTask.");

            var translateUnits = int.Parse(taskName.Substring(0, 1)) != 0;
            var mode = int.Parse(taskName.Substring(1));
            // The second digit must be a value defined in the client's Mode enum. Otherwise the
            // task is rejected before the device config is touched.
            if (!Enum.IsDefined(typeof(Mode), mode))
                throw new TSDException(ErrorCode.MethodParamError, string.Format("Задача {0} не поддерживается мобильным клиентом для Android.", taskName));

            // Reads, changes and writes the whole config in a single save. The nullable and empty
            // arguments leave their existing keys unchanged.
            var doc = LoadConfig();
            SetAppSettingsValue(doc, "TranslateUnits", XmlConvert.ToString(translateUnits));
            // Stored as the enum name, not the number.
            SetAppSettingsValue(doc, "Mode", ((Mode)mode).ToString());

            if (allowSurplus.HasValue)
                SetAppSettingsValue(doc, "AllowSurplus", XmlConvert.ToString(allowSurplus.Value));

            // For this string, both null and empty mean "do not change".
            if (!string.IsNullOrEmpty(barcodeNotFoundBehavior))
                SetAppSettingsValue(doc, "BarcodeNotFoundBehavior", barcodeNotFoundBehavior);
                
            if(allowPriceEdit != null)
                SetAppSettingsValue(doc, "AllowPriceEdit", XmlConvert.ToString(allowPriceEdit.Value));

            if (autoSelectDocument != null)
                SetAppSettingsValue(doc, "AutoSelectDocument", XmlConvert.ToString(autoSelectDocument.Value));

            if (autoCommitRecord != null)
                SetAppSettingsValue(doc, "AutoCommitRecord", XmlConvert.ToString(autoCommitRecord.Value)); 

            if (activatePriceFieldAfterScanning != null)
				SetAppSettingsValue(doc, "ActivatePriceFieldAfterScanning", XmlConvert.ToString(activatePriceFieldAfterScanning.Value));

            SaveConfig(doc);
        }

        /// <summary>
        /// Записывает базу данных из файла в мобильный терминал.
        /// </summary>
        /// <param name="SourceDBFileName">Название файла с полной базой данных на ПК.</param>
        /// <param name="partialDatabase">Признак записи частичной базы данных.</param>
        public void WriteDB(string SourceDBFileName, bool partialDatabase)
        {
            if (!Connected)
                throw new TSDException(ErrorCode.NotInitialized);

            // Only the full database can be exchanged. This is checked before any file on the
            // device is touched.
            if (partialDatabase)
                throw new Exception("Частичная база данных не поддерживается мобильным клиентом для Android.");

            // The database is copied under a temporary name first and then renamed. The final name
            // therefore appears only once the copy is complete. A leftover .tmp file from an
            // earlier run is removed first.
            var tmpFile = _device.DatabasePath + ".tmp";
            if (FileExists(_device, tmpFile))
                FileDelete(_device, tmpFile);
            FileCopyToDevice(_device, SourceDBFileName, tmpFile);

            // The old database is deleted before the rename, because the rename needs the
            // destination name to be free.
            if (FileExists(_device, _device.DatabasePath))
                FileDelete(_device, _device.DatabasePath);

            // Копирование в два файла пришлось сделать из-за проблем с недоступностью появляющегося файла в промежутке
            // между окончанием копирования и фактической записью файла. Мы должны убедиться, что файл уже появился.
            FileRename(_device, tmpFile, _device.DatabasePath);
        }

        /// <summary>
        /// Считывает базу данных из мобильного терминала в файл.
        /// </summary>
        /// <param name="DestDBFileName">Название файла без расширения и пути для сохранения входящей базы.</param>
        /// <param name="partialDatabase">Признак чтения частичной базы данных.</param>
        public void ReadDB(string DestDBFileName, bool partialDatabase)
        {
            if (!Connected)
                throw new TSDException(ErrorCode.NotInitialized);

            if (partialDatabase)
                throw new Exception("Частичная база данных не поддерживается мобильным клиентом для Android.");

            // Any existing local file is removed before the copy, so the copy never has to
            // overwrite.
            if (File.Exists(DestDBFileName))
                File.Delete(DestDBFileName);

            FileCopyFromDevice(_device, _device.DatabasePath, DestDBFileName);
        }

        /// <summary>
        /// Имя терминала (на этот текст должны реагировать сканеры штрих-кодов).
        /// </summary>
        public string TerminalTagText
        {
            get
            {
                if (!Connected)
                    throw new TSDException(ErrorCode.NotInitialized);

                return _device.TerminalTagText;
            }

            set
            {
                if (!Connected)
                    throw new TSDException(ErrorCode.NotInitialized);

                // The config on the device is written first, then the cached value is updated. If
                // the write fails, the cache keeps the old text.
                var doc = LoadConfig();
                SetAppSettingsValue(doc, "TerminalTagText", value);
                SaveConfig(doc);

                _device.TerminalTagText = value;
            }
        }

        /// <summary>
        /// Дата и время.
        /// </summary>
        public string TerminalDate
        {
            get
            {
                // Always empty, because the date cannot be read through file exchange.
                return string.Empty;
            }

            set
            {
                throw new TSDException(ErrorCode.MethodCallError, "Устройства Android не поддерживают изменение даты и времени сторонними приложениями.");
            }
        }

        /// <summary>
        /// Серийный номер.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (!Connected)
                    throw new TSDException(ErrorCode.NotInitialized);

                return _device.SerialNumber;
            }
        }

        /// <summary>
        /// Размер оставшейся доступной памяти (Кб).
        /// </summary>
        public int AvailableMemory
        {
            get
            {
                if (!Connected)
                    throw new TSDException(ErrorCode.NotInitialized);

                // Converts bytes to KB by integer division. For example, 1,048,575 bytes gives
                // 1023. A value above int.MaxValue KB (about 2 TB) would overflow the cast.
                return (int)(_device.AvailableMemory / 1024);
            }
        }

        /// <summary>
        /// Проверяет наличие на устройстве конфигурационного файла и файла базы данных.
        /// </summary>
        public void LinkTest()
        {
            if (!Connected)
                throw new TSDException(ErrorCode.NotInitialized);

            // Checks the config file before the database, so a device missing both reports the
            // config error.
            if (!FileExists(_device, _device.ConfigPath))
                throw new TSDException(ErrorCode.InternalError, "Отсутствует конфигурационный файл устройства.");

            if (!FileExists(_device, _device.DatabasePath))
                throw new TSDException(ErrorCode.InternalError, "Отсутствует файл базы данных устройства.");
        }

        /// <summary>
        /// Модель терминала.
        /// </summary>
        public string TerminalModel
        {
            get
            {
                if (!Connected)
                    throw new TSDException(ErrorCode.NotInitialized);

                return _device.Model;
            }
        }

        /// <summary>
        /// Установка соединения с тп.
        /// </summary>
        public void InitComm()
        {
            if (Connected)
                return;

            // Searches here only when the background timer has not yet run. Once a tick has
            // happened, a null _deviceFound means no device was present, and the method fails
            // without a slow extra search.
            if (_deviceFound == null && !_deviceSearched)
            {
                try
                {
                    // The same lock as the timer callback, so FindDevice never runs twice at once.
                    // The null check is repeated inside because the timer may have filled
                    // _deviceFound while this thread waited.
                    lock (_findDeviceSync)
                    {
                        if (_deviceFound == null)
                            _deviceFound = FindDevice();
                    }
                }
                catch (Exception ex)
                {
                    // A search failure is only logged. The caller then gets
                    // NoDeviceConnectedException below instead of the original error.
                    _log.Warn("InitComm: ошибка при поиске устройства", ex);
                }
            }

            if (_deviceFound == null)
                throw new NoDeviceConnectedException();

            _device = _deviceFound;

            // The licence is checked once per connection. IsDemo keeps this result until the next
            // InitComm.
            _isDemo = !CheckLicence();
        }

        /// <summary>
        /// Закрытие соединения с тп.
        /// </summary>
        public void CloseComm()
        {
            if (!Connected)
                return;

            // Only forgets the device. _deviceFound stays set, so the next InitComm reconnects
            // without searching.
            _device = null;
        }

        /// <summary>
        /// Тип базы данных.
        /// </summary>
        public DatabaseDriverType DatabaseDriver
        {
            get
            {
                return DatabaseDriverType.Sqlite;
            }
        }

        /// <summary>
        /// Проверяет устройство на соответствие требованиям мобильного клиента. В случае успеха, дозаполняет другие обязательные поля.
        /// </summary>
        protected bool ProbeDevice(MassStorageDevice device)
        {
            // A device is accepted only if its config has a non-empty SerialNumber.
            // TerminalTagText defaults to an empty string. Model is set only when present, after
            // translation.
            var doc = LoadConfig(device);

            var serialNumber = GetAppSettingsValue(doc, "SerialNumber");
            var terminalTagText = GetAppSettingsValue(doc, "TerminalTagText") ?? string.Empty;
            var model = GetAppSettingsValue(doc, "Model");

            if (string.IsNullOrEmpty(serialNumber))
                return false;

            device.SerialNumber = serialNumber;
            device.TerminalTagText = terminalTagText;

            if (!string.IsNullOrEmpty(model))
            {
                model = ModelTranslations.Translate(model);
                device.Model = model;
            }

            return true;
        }

        /// <summary>
        /// Возвращает true, если лицензия верная.
        /// </summary>
        private bool CheckLicence()
        {
            // Searches the storage root and its immediate subdirectories only, not deeper levels.
            // The first .lic file that verifies against the device serial number stops the search.
            var rootDir = _device.StorageRoot;

            var dirs = new List<string>() { rootDir };
            dirs.AddRange(GetDirectories(_device, rootDir));

            var sn = _device.SerialNumber;

            byte[] licFileBody = null;
            var licenceOk = false;
            foreach (var dir in dirs)
            {
                try
                {
                    foreach (var file in GetFiles(_device, dir))
                    {
                        try
                        {
                            // The match is case-sensitive, so a file ending in ".LIC" is skipped.
                            if (file.EndsWith(".lic"))
                            {
                                licFileBody = FileReadAllBytes(_device, file);
                                licenceOk = LicenseVerifier.CheckLicence(licFileBody, sn);
                                _log.DebugFormat("Лицензия {0} {1}прошла проверку", file, licenceOk ? string.Empty : "не ");
                                if (licenceOk)
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error(string.Format("Ошибка проверки файла лицензии {0}", file), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Ошибка поиска лицензии в каталоге {0}", dir), ex);
                }

                // Leaves the outer loop after the inner break. licenceOk alone decides the result,
                // and licFileBody is non-null whenever licenceOk is true.
                if (licFileBody != null && licenceOk)
                    break;
            }

            return licenceOk;
        }

        private void OnFindDeviceTimer(object state)
        {
            try
            {
                // With no device known, this tick looks for one. With a device known, it checks
                // that the device is still usable. Each transition raises exactly one event.
                if (_deviceFound == null)
                {
                    try
                    {
                        lock (_findDeviceSync)
                        {
                            if (_deviceFound == null)
                                _deviceFound = FindDevice();
                        }
                    }
                    finally
                    {
                        // Set even when FindDevice throws. It tells InitComm that the background
                        // search has already run, so InitComm trusts _deviceFound and does not
                        // search again itself.
                        _deviceSearched = true;
                    }

                    if (_deviceFound != null)
                    {
                        _log.Info("Подключено новое устройство, вызывается событие TerminalConnected...");
                        // The handler is called on a thread-pool thread, not the UI thread.
                        if (TerminalConnected != null)
                            TerminalConnected(this, EventArgs.Empty);
                    }
                }
                else
                {
                    try
                    {
                        // Убеждаемся, что устройство все еще доступно - например, после сброса
                        // настроек не будет найден конфигурационный файл, что тоже является признаком того, что
                        // устройство уже не распознается как пригодное для нас.
                        if (!FileExists(_deviceFound, _deviceFound.ConfigPath))
                            _deviceFound = null;
                    }
                    catch (Exception ex)
                    {
                        // Any failure to reach the device is treated as removal, so the disconnect
                        // event still fires below.
                        _log.Warn("OnFindDeviceTimer: ошибка обращения к подключенному устройству, считаем, что оно отключилось.", ex);
                        _deviceFound = null;
                    }

                    if (_deviceFound == null)
                    {
                        _log.Info("Отключено активное устройство, вызывается событие TerminalDisconnected...");
                        if (TerminalDisconnected != null)
                            TerminalDisconnected(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("OnFindDeviceTimer: ошибка", ex);
            }
            finally
            {
                lock (_findDeviceSync)
                if (_findDeviceTimer != null)
                {
                    // Настраиваем новый интервал с учетом времени, в течение которого выполнялась проверка.
                    _findDeviceTimer.Dispose();
                    // The timer is one-shot (period Timeout.Infinite), so it is recreated after
                    // each check finishes. The next check starts two seconds after this one ends,
                    // and checks never overlap even when device access is slow. Recreation happens
                    // only while _findDeviceTimer is non-null, so StopListening ends the cycle.
                    _findDeviceTimer = new Timer(OnFindDeviceTimer, this, (int)Consts.FindDeviceInterval.TotalMilliseconds, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Загрузка конфигурационного <c>XmlDocument</c> из ранее указанного файла на тп.
        /// </summary>
        private XmlDocument LoadConfig()
        {
            return LoadConfig(_device);
        }

        /// <summary>
        /// Загрузка конфигурационного <c>XmlDocument</c> из указанного файла на тп.
        /// </summary>
        private XmlDocument LoadConfig(MassStorageDevice device)
        {
            // The whole file is read into memory and parsed from there, with no file handle on the
            // device left open.
            var outputBytes = FileReadAllBytes(device, device.ConfigPath);
            var doc = new XmlDocument();
            // Keeps the original formatting so that saving changes as little as possible.
            doc.PreserveWhitespace = true;
            using (var memoryStream = new MemoryStream(outputBytes, false))
                doc.Load(memoryStream);
            return doc;
        }

        /// <summary>
        /// Сохранение конфигурационного <c>XmlDocument</c> в указанный ранее файл на тп.
        /// </summary>
        private void SaveConfig(XmlDocument doc)
        {
            var memoryStream = new MemoryStream();
            // Always written as UTF-8 with indentation, whatever encoding the original file had.
            var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
            using (var writer = XmlWriter.Create(memoryStream, settings))
                doc.Save(writer);

            // The whole config file on the device is replaced in a single write.
            FileWriteAllBytes(_device, _device.ConfigPath, memoryStream.ToArray());
        }

        private string GetAppSettingsValue(XmlDocument doc, string key)
        {
            return GetAppSettingsValue(doc, key, null);
        }

        private string GetAppSettingsValue(XmlDocument doc, string key, string defaultValue)
        {
            // Looks up <add key="..." value="..."/> under /configuration/appSettings. If several
            // entries share a key, the first is used. A missing entry or missing value returns
            // defaultValue.
            var node = doc.SelectSingleNode(string.Format("/configuration/appSettings/add[@key=\"{0}\"]/@value", key)) as XmlAttribute;
            return node != null && node.Value != null ? node.Value : defaultValue;
        }

        private void SetAppSettingsValue(XmlDocument doc, string key, string value)
        {
            var node = doc.SelectSingleNode(string.Format("/configuration/appSettings/add[@key=\"{0}\"]/@value", key)) as XmlAttribute;
            // An existing entry is updated in place. A new entry is appended at the end of
            // appSettings.
            if (node != null)
            {
                node.Value = value;
            }
            else
            {
                var root = doc.SelectSingleNode("/configuration/appSettings") as XmlElement;
                // Missing keys can be added, but a config without an appSettings section is
                // rejected.
                if (root == null)
                    throw new Exception("Конфигурационный файл не содержит узел /configuration/appSettings.");

                var newNode = doc.CreateElement("add");
                newNode.SetAttribute("key", key);
                newNode.SetAttribute("value", value);

                root.AppendChild(newNode);
            }
        }

        #region Методы продителя, которые вызываются из TerminalDriver

        /// <summary>
        /// Признак работы в демо-режиме (верная лицензия на устройстве не найдена).
        /// </summary>
        public bool IsDemo
        {
            get
            {
                return _isDemo;
            }
        }

        /// <summary>
        /// Максимальное количество номенклатур наб-ка тп, разрешенное для демо.
        /// </summary>
        public int DemoLimitNomenclature
        {
            get
            {
                return _demoLimitNomenclature;
            }
        }

        #endregion

        #region Реализация ITerminalAccess

        /// <summary>
        /// Возникает, когда найдено новое устройство.
        /// </summary>
        public event EventHandler TerminalConnected;

        /// <summary>
        /// Возникает, когда ранее найденное устройство стало недоступно.
        /// </summary>
        public event EventHandler TerminalDisconnected;

        /// <summary>
        /// Ищет подключенное устройство, пригодное для работы.
        /// </summary>
        protected abstract MassStorageDevice FindDevice();

        /// <summary>
        /// Изменяет имя файла на устройстве.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="sourceFileName">Исходное имя файла.</param>
        /// <param name="destFileName">Требуемое имя файла.</param>
        protected abstract void FileRename(MassStorageDevice device, string sourceFileName, string destFileName);

        /// <summary>
        /// Копирует файл с компьютера на устройство.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="sourceFileName">Полный путь к файлу на компьютере.</param>
        /// <param name="destFileName">Полный путь к файлу на устройстве.</param>
        protected abstract void FileCopyToDevice(MassStorageDevice device, string sourceFileName, string destFileName);

        /// <summary>
        /// Копирует файл с устройства на компьютер.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="sourceFileName">Полный путь к файлу на устройстве.</param>
        /// <param name="destFileName">Полный путь к файлу на компьютере.</param>
        protected abstract void FileCopyFromDevice(MassStorageDevice device, string sourceFileName, string destFileName);

        /// <summary>
        /// Удаляет файл на устройстве.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="path">Путь к файлу на устройстве.</param>
        protected abstract void FileDelete(MassStorageDevice device, string path);

        /// <summary>
        /// Определяет существование файла на устройстве.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="path">Путь к файлу на устройстве.</param>
        protected abstract bool FileExists(MassStorageDevice device, string path);

        /// <summary>
        /// Открывает двоичный файл, считывает его содержимое в байтовый массив и закрывает файл.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="path">Путь к файлу на устройстве.</param>
        protected abstract byte[] FileReadAllBytes(MassStorageDevice device, string path);

        /// <summary>
        /// Создает новый файл, записывает в него указанный массив байтов и закрывает файл. Если целевой файл уже существует, он перезаписывается.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="path">Путь к файлу на устройстве.</param>
        /// <param name="bytes">Данные.</param>
        protected abstract void FileWriteAllBytes(MassStorageDevice device, string path, byte[] bytes);

        /// <summary>
        /// Возвращает имена подкаталогов в указанном каталоге на установленном устройстве.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="path">Путь к каталогу на устройстве.</param>
        protected abstract string[] GetDirectories(MassStorageDevice device, string path);

        /// <summary>
        /// Возвращает имена файлов в указанном каталоге на установленном устройстве.
        /// </summary>
        /// <param name="device">Устройство.</param>
        /// <param name="path">Путь к каталогу на устройстве.</param>
        protected abstract string[] GetFiles(MassStorageDevice device, string path);

        #endregion
    }
}
