namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    /// <summary>
    /// Типизированное представление поля DriverType
    /// </summary>
    internal enum DatabaseDriverType
    {
        /// <summary>
        /// No member has value 0, so an unset field holds an unnamed value.
        /// </summary>
        SqlCe = 1,
        Sqlite = 2
    }
}
