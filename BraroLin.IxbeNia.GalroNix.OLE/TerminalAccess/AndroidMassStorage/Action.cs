/*
 * Parameterless void delegate; in this namespace it overrides System.Action.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    internal delegate void Action();
}
