/*
 * Implementers expose a readable and writable integer Port.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    interface ISocketProtocol
    {
        int Port { get; set; }
    }
}
