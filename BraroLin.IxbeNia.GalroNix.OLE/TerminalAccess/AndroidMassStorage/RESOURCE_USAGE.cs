/*
 * Resource usage bit flags, held as uint, that may be combined.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    internal enum RESOURCE_USAGE : uint
    {
        ALL = 0x00000000,
        RESOURCEUSAGE_CONNECTABLE = 0x00000001,
        RESOURCEUSAGE_CONTAINER = 0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
        RESOURCEUSAGE_SIBLING = 0x00000008,
        RESOURCEUSAGE_ATTACHED = 0x00000010,
        /// <summary>
        /// This equals 0x13 (1 | 2 | 0x10), unlike ALL, which is zero.
        /// </summary>
        RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE |
                                RESOURCEUSAGE_CONTAINER |
                                RESOURCEUSAGE_ATTACHED),
    }
}
