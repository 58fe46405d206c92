namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    /// <summary>
    /// A found Android terminal: where its files are, and what its GalroNix.config says.
    /// </summary>
    class MassStorageDevice
    {
        public string StorageRoot { get; set; }
        public string AppDataDirectory { get; set; }
        public string ConfigPath { get; set; }
        public string DatabasePath { get; set; }
        /// <summary>
        /// Free space in bytes.
        /// </summary>
        public ulong AvailableMemory { get; set; }
        public string SerialNumber { get; set; }
        public string TerminalTagText { get; set; }
        public string Model { get; set; }
    }
}
