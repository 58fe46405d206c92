/*
 * Hidden from COM, with two standard EventHandler events for connect and disconnect.
 */
using System;
using System.Runtime.InteropServices;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    [ComVisible(false)]
    internal interface ITerminalConnectionNotify
    {
        event EventHandler TerminalConnected;
        event EventHandler TerminalDisconnected;
    }
}
