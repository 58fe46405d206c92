/*
 * Public parameterless void delegate, available as a handler signature.
 */
namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    public delegate void TerminalConnectedDelegate();
}
