namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Режим работы. Settings stores it as int, and the host driver (ManagedCelDriver) sends it 0-based (WriteTask), so the order
    /// is the stored format. BarcodeOnly has no screen of its own: it is the Barcode mode.
    /// </summary>
    public enum Modes
    {
        Barcode,
        BarcodeQuantity,
        BarcodeNameTotal,
        BarcodeNameQuantity,
        BarcodeNameQuantityPrice,
        CellBarcodeNameQuantity,
        PartNumbers,
        Revaluation,
        BarcodeOnly = Barcode,
    }

    /// <summary>
    /// Order of the settings combo box (its index is the stored value).
    /// </summary>
    public enum QuotingMode
    {
        All,
        StringOnly,
        NonEmptyStringsOnly,
        StringWithDelimiterOnly,
        Never,
    }

    public enum Gs1Mode
    {
        Off,
        PreferEan,
        PreferGtin,
    }

    /// <summary>
    /// The settings screen stores ErrorMessage where the scan screen asks RequestToRegister:
    /// they are one behaviour, reporting an unknown barcode.
    /// </summary>
    public enum BarcodeNotFoundBehaviorTypes
    {
        ErrorMessage,
        AddBarcodeToDB,
        IgnoreUnknownNotifyKnown,
        RequestToRegister = ErrorMessage,
    }

    public enum AvailableFields
    {
        Barcode,
        Name,
        Quantity,
        Price,
        Total,
        Cell,
    }

    /// <summary>
    /// The settings screen names the COM port mode FixedCOMPort, Settings ConnectViaCOMPort: one value.
    /// </summary>
    public enum PrinterConnectionMode
    {
        ConnectViaCOMPort,
        ConnectViaBluetooth,
        FixedCOMPort = ConnectViaCOMPort,
    }

    public enum PrinterType
    {
        ZebraCPCL,
        TSC_TSPL2,
    }

    public enum DisplayDocumentTitleType
    {
        FullDocumentTitle,
        DocumentNumberOnly,
    }

    /// <summary>
    /// The names are shown as they are in the picker's combo box.
    /// </summary>
    public enum SearchFields
    {
        Артикул,
        Все_поля,
        Наименование,
        Штрихкод,
    }
}
