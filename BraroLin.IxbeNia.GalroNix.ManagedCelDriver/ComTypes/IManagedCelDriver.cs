/*
 * Declares the COM-visible contract a host application uses to drive a piece of equipment, plus a
 * delegate type for parameterless calls that yield an ErrorCode. Parameters are set one at a time
 * through SetParameter. Open then connects and returns a device identifier, which Close,
 * UploadTable, DownloadTable and ClearTable take back as input. Most methods return a Boolean and
 * pass their data back through out strings, while GetLastError supplies an integer code with text.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects;
using BraroLin.IxbeNia.GalroNix.OLE;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.ComTypes
{
    /// <summary>
    /// COM clients locate this interface by the fixed GUID. As a dual interface it can be called
    /// late-bound through IDispatch or early-bound through the vtable, whose slots follow the
    /// member order here, so changing the GUID or reordering members breaks already-compiled
    /// clients.
    /// </summary>
    [Guid("C2073894-338B-45ef-8907-F0A40373C751"),
    InterfaceType(ComInterfaceType.InterfaceIsDual),
    ComVisible(true)]
    public interface IManagedCelDriver
    {
        void SetLocale(string locale);

        [Description("Возвращает номер версии драйвера.")]
        String GetVersion();

        [Description("Возвращает информацию о драйвере.")]
        Boolean GetDescription([Out]out String name,
            [Out]out String description, 
            [Out]out String equipmentType,
            [Out]out int interfaceRevision,
            [Out]out Boolean integrationLibrary,
            [Out]out Boolean mainDriverInstalled,
            [Out]out String downloadUrl);

        [Description("Возвращает код и описание последней произошедшей ошибки.")]
        Int32 GetLastError([Out]out String errorDescription);

        [Description("Возвращает список параметров настройки драйвера и их типы, значения по умолчанию и возможные значения.")]
        Boolean GetParameters([Out]out String parameters);

        [Description("Установка значения параметра по имени.")]
        bool SetParameter(String name,
            object value);

        [Description("Подключает оборудование с текущими значениями параметров, установленных функцией «УстановитьПараметр». Возвращает идентификатор подключенного экземпляра устройства.")]
        Boolean Open([Out]out String deviceId);

        [Description("Отключает оборудование.")]
        Boolean Close([In]String deviceId);

        [Description("Выполняет пробное подключение и опрос устройства с текущими значениями параметров, установленными функцией «УстановитьПараметр». При успешном выполнении подключения в описании возвращается информация об устройстве.")]
        Boolean DeviceTest([Out]out String additionalDescription, 
            [Out]out String demoModeIsActivated);

        [Description("Получает список действий, которые будут отображаться как дополнительные пункты меню в форме настройки оборудования, доступной администратору. Если действий не предусмотрено, возвращает пустую строку.")]
        Boolean GetAdditionalActions([Out]out String actions);

        [Description("Команда на выполнение дополнительного действия с определенными именем.")]
        Boolean DoAdditionalAction([In]String actionName);

        [Description("Выгружает таблицу товаров в ТСД.")]
        Boolean UploadTable([In]String deviceId,
            [In]string goodsTable,
            [In]string packageStatus);

        [Description("Загружает таблицу из ТСД.")]
        Boolean DownloadTable([In]string deviceId,
            [Out]out string downloadTable);

        [Description("Очищает загруженную ранее таблицу товаров в ТСД.")]
        Boolean ClearTable([In]string deviceId);
    }

    /// <summary>
    /// With no access modifier this delegate is internal, so only code in this assembly can use it.
    /// </summary>
    delegate ErrorCode OleFunctionDelegate();
}
