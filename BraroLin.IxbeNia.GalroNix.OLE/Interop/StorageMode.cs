/*
 * Three access modes, read, write or both, numbered zero through two.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.Interop
{
    internal enum StorageMode
    {
        Read = 0,
        Write = 1,
        ReadWrite = 2
    }
}
