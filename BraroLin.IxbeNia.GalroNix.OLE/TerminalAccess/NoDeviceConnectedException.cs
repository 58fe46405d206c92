/*
 * Exception raised when no connected terminal is found; it carries a fixed translated message.
 */
using System;
using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess
{
    class NoDeviceConnectedException : Exception
    {
        public NoDeviceConnectedException()
            : base(TranslationTools.Translate("Не удалось найти подключенное устройство."))
        {
        }
    }
}
