/*
 * Parameterless delegate returning T; in this namespace it overrides System.Func.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    internal delegate T Func<T>();
}
