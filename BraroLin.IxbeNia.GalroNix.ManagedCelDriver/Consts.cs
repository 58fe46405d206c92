/*
 * Gathers the driver's fixed values in one static class: a document limit, the prefix for
 * generated document names, and nested groups of parameter names with their defaults, package
 * status markers, table and field names, function names and one action name. Other code reads
 * these fields instead of repeating the text, so a name that must match in two places is changed
 * here once. The prefix, for example, is the exact text CollectedDataDocument looks for and strips
 * before it parses a document's number.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver
{
    internal static class Consts
    {
        /// <summary>
        /// Максимальное количество документов в БД ТСД.
        /// </summary>
        internal static readonly int MaxDocumentsInDatabase = 100;

        /// <summary>
        /// Префикс для генерации имени документов, не найденных в XML.
        /// </summary>
        internal static readonly string FakeDocumentPrefix = "Документ ";

        /// <summary>
        /// Keys for looking up settings; each string equals its field name as spelled here, and
        /// every key except EqupimentType has a default of the same name in Defaults.
        /// </summary>
        internal static class ParameterNames
        {
            internal static readonly string EqupimentType = "EqupimentType";
            internal static readonly string Port = "Port";
            internal static readonly string KeepPortOpen = "KeepPortOpen";
            internal static readonly string DisconnectDevice = "DisconnectDevice";
            internal static readonly string ConnectTimeout = "ConnectTimeout";
            internal static readonly string ShowWaitingWindow = "ShowWaitingWindow";
            internal static readonly string Mode = "Mode";
            internal static readonly string TranslateUnits = "TranslateUnits";
            internal static readonly string ClearTablesOnUpload = "ClearTablesOnUpload";
            internal static readonly string ChooseDocumentOnDownload = "ChooseDocumentOnDownload";
            internal static readonly string UseUnit = "UseUnit";
            internal static readonly string UseCharacteristic = "UseCharacteristic";
            internal static readonly string UseSeries = "UseSeries";
            internal static readonly string UseQuality = "UseQuality";
            internal static readonly string ExtraInfoSeparator = "ExtraInfoSeparator";
            internal static readonly string ExtraInfoNewLine = "ExtraInfoNewLine";
            internal static readonly string ExtraInfoName = "ExtraInfoName";
        }

        /// <summary>
        /// Values for the settings named in ParameterNames; each key has its own type (int, bool,
        /// TimeSpan and two enums from Objects), so whatever reads a setting must produce that same
        /// type.
        /// </summary>
        internal static class Defaults
        {
            internal static readonly int Port = 17955;
            internal static readonly bool KeepPortOpen = false;
            internal static readonly bool DisconnectDevice = false;
            /// <summary>
            /// Ten seconds; WaitingDialog turns this into a timer interval of
            /// (int)TotalMilliseconds = 10000 ms, after which it closes with Cancel if no terminal
            /// has connected.
            /// </summary>
            internal static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);
            internal static readonly bool ShowWaitingWindow = false;
            internal static readonly ManagedCelDriver.Objects.Mode Mode = ManagedCelDriver.Objects.Mode.DoNotChange;
            internal static readonly bool TranslateUnits = true;
            internal static readonly bool ClearTablesOnUpload = true;
            internal static readonly bool ChooseDocumentOnDownload = false;
            internal static readonly bool UseUnit = true;
            internal static readonly bool UseCharacteristic = true;
            internal static readonly bool UseSeries = true;
            internal static readonly bool UseQuality = true;
            internal static readonly ManagedCelDriver.Objects.ExtraInfoSeparator ExtraInfoSeparator = ManagedCelDriver.Objects.ExtraInfoSeparator.Dot;
            internal static readonly bool ExtraInfoNewLine = false;
            internal static readonly bool ExtraInfoName = true;
        }

        /// <summary>
        /// Status markers for a package: first, regular and last; unlike the other names here,
        /// these are lower-case and must be compared exactly as written.
        /// </summary>
        internal static class PackageStatus
        {
            internal static readonly string First = "first";
            internal static readonly string Regular = "regular";
            internal static readonly string Last = "last";
        }

        /// <summary>
        /// Table names, each string equal to its field name.
        /// </summary>
        internal static class TableNames
        {
            internal static readonly string Nomenclature = "Nomenclature";
            internal static readonly string Documents = "Documents";
            internal static readonly string DocumentHeads = "DocumentHeads";
            internal static readonly string Events = "Events";
            internal static readonly string Cells = "Cells";
            internal static readonly string WeightcodeMasks = "WeightcodeMasks";
            internal static readonly string Units = "Units";
            internal static readonly string Photos = "Photos";
            internal static readonly string CollectedData = "CollectedData";
        }

        /// <summary>
        /// Field names, each string equal to its field name; Barcode and Quantity also match the
        /// property names of the collected-data line classes.
        /// </summary>
        internal static class Fields
        {
            internal static readonly string Barcode = "Barcode";
            internal static readonly string NomenclatureCode = "NomenclatureCode";
            internal static readonly string Name = "Name";
            internal static readonly string Price = "Price";
            internal static readonly string DocNum = "DocNum";
            internal static readonly string IdNom = "IdNom";
            internal static readonly string Total = "Total";
            internal static readonly string Quantity = "Quantity";
        }

        /// <summary>
        /// Function names; WaitingDialog passes InitComm to the driver's CheckError together with
        /// the result of the matching call, and ErrorCodeException puts such a name into its
        /// message.
        /// </summary>
        internal static class Functions
        {
            internal static readonly string InitComm = "InitComm";
            internal static readonly string CloseComm = "CloseComm";
            internal static readonly string LinkTest = "LinkTest";
            internal static readonly string ReadAll = "ReadAll";
            internal static readonly string WriteAll = "WriteAll";
            internal static readonly string SetCurrentTable = "SetCurrentTable";
            internal static readonly string ClearTable = "ClearTable";
            internal static readonly string MoveToRecord = "MoveToRecord";
            internal static readonly string AddRecord = "AddRecord";
            internal static readonly string GetField = "GetField";
            internal static readonly string SetField = "SetField";
            internal static readonly string FlushTable = "FlushTable";
            internal static readonly string WriteTask = "WriteTask";
            internal static readonly string GetNomenclatureID = "GetNomenclatureID";
            internal static readonly string RecordCount = "RecordCount";
            internal static readonly string TerminalTagText = "TerminalTagText";
            internal static readonly string SerialNumber = "SerialNumber";
        }

        /// <summary>
        /// Holds one action name, ClearData.
        /// </summary>
        internal static class Actions
        {
            internal static readonly string ClearData = "ClearData";
        }
    }
}
