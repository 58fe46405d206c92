/*
 * COM-visible driver interface that a host uses to manage a data collection terminal. The host
 * reads the version and description, sets parameters by name, and calls Open to get a device id.
 * It then uploads, downloads or clears tables for that id and ends with Close. Most methods report
 * success as a bool, and GetLastError returns the code and text of the last failure.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace BraroLin.Sertify1CWin.Driver1C
{
    /// <summary>
    /// Clients bind through the vtable of this IUnknown interface, so reordering or inserting
    /// members breaks existing callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("2F2F0DFB-BC2F-4187-BCF9-E4103B356FAC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISertify1CWinDriver
    {
        /// <summary>
        /// This is the only member with no Description, and it returns nothing.
        /// </summary>
        void SetLocale(string locale);

        [Description("Возвращает номер версии драйвера.")]
        string GetVersion();

        [Description("Возвращает информацию о драйвере.")]
        bool GetDescription(out string name, out string description, out string equipmentType,
        out int interfaceRevision, out bool integrationLibrary, out bool mainDriverInstalled, out string downloadUrl);

        [Description("Возвращает код и описание последней произошедшей ошибки.")]
        int GetLastError(out string errorDescription);

        [Description("Возвращает список параметров настройки драйвера и их типы, значения по умолчанию и возможные значения.")]
        bool GetParameters(out string parameters);

        [Description("Установка значения параметра по имени.")]
        bool SetParameter(string name, object value);

        /// <summary>
        /// The device id returned here is the one that UploadTable, DownloadTable, ClearTable and
        /// Close take.
        /// </summary>
        [Description("Подключает оборудование с текущими значениями параметров, установленных функцией «УстановитьПараметр»."
            + " Возвращает идентификатор подключенного экземпляра устройства.")]
        bool Open(out string deviceId);

        [Description("Отключает оборудование.")]
        bool Close(string deviceId);

        /// <summary>
        /// The test uses the current parameters and does not need an id from Open.
        /// </summary>
        [Description("Выполняет пробное подключение и опрос устройства с текущими значениями параметров,"
            + " установленными функцией «УстановитьПараметр». При успешном выполнении подключения в описании"
            + " возвращается информация об устройстве.")]
        bool DeviceTest(out string additionalDescription, out string demoModeIsActivated);

        /// <summary>
        /// The action names returned here are the ones DoAdditionalAction expects.
        /// </summary>
        [Description("Получает список действий, которые будут отображаться как дополнительные пункты меню в"
            + " форме настройки оборудования, доступной администратору. Если действий не предусмотрено,"
            + " возвращает пустую строку.")]
        bool GetAdditionalActions(out string actions);

        [Description("Команда на выполнение дополнительного действия с определенными именем.")]
        bool DoAdditionalAction(string actionName);

        [Description("Выгружает таблицу товаров в ТСД.")]
        bool UploadTable(string deviceId, string goodsTable, string packageStatus);

        [Description("Загружает таблицу из ТСД.")]
        bool DownloadTable(string deviceId, out string downloadTable);

        [Description("Очищает загруженную ранее таблицу товаров в ТСД.")]
        bool ClearTable(string deviceId);
    }
}
