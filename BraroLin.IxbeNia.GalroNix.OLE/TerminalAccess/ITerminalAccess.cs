/*
 * Contract for talking to a terminal: starting and stopping listening, connection state, moving
 * tasks and databases between files and the device, reading and setting device properties, and
 * link testing and comm setup.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    internal interface ITerminalAccess
    {
        void StartListening();

        void StopListening();

        bool Connected { get; }

        /// <summary>
        /// The nullable bool settings let callers pass null as well as true or false; this contract
        /// leaves null's meaning to each implementation.
        /// </summary>
        void WriteTask(string TaskName, bool? allowSurplus, string barcodeNotFoundBehavior, bool? allowPriceEdit,
            bool? autoSelectDocument, bool? autoCommitRecord, bool? activatePriceFieldAfterScanning);

        /// <summary>
        /// WriteDB names a source file and ReadDB a destination file, and both take the same
        /// partialDatabase flag.
        /// </summary>
        void WriteDB(string SourceDBFileName, bool partialDatabase);

        void ReadDB(string DestDBFileName, bool partialDatabase);

        string TerminalTagText { get; set; }

        string TerminalDate { get; set; }

        string SerialNumber { get; }

        int AvailableMemory { get; }

        void LinkTest();

        string TerminalModel { get; }

        void CloseComm();

        void InitComm();

        /// <summary>
        /// Тип драйвера базы данных на ТСД
        /// </summary>
        DatabaseDriverType DatabaseDriver { get; }


        /// <summary>
        /// Демо-версия ПО на ТСД
        /// </summary>
        bool IsDemo { get; }

        int DemoLimitNomenclature { get; }
    }
}
