/*
 * Resource scope values, held as uint to fit native 32-bit fields.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    internal enum RESOURCE_SCOPE :uint
    {
        RESOURCE_CONNECTED = 0x00000001,
        RESOURCE_GLOBALNET = 0x00000002,
        RESOURCE_REMEMBERED = 0x00000003,
        RESOURCE_RECENT  = 0x00000004,
        RESOURCE_CONTEXT = 0x00000005
    }
}
