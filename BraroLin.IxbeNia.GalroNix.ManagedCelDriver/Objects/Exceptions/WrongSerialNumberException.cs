/*
 * Exception for a serial number mismatch; the message shows the reported number ({1}) before the
 * requested one ({0}).
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects.Exceptions
{
    internal class WrongSerialNumberException : Exception
    {
        public WrongSerialNumberException(string deviceIdPassed, string deviceIdOle)
            : base(string.Format("Серийный номер подключенного устройства \"{1}\" отличается от требуемого серийного номера \"{0}\"", deviceIdPassed, deviceIdOle))
        {
        }
    }
}
