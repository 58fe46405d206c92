/*
 * Extends the mass storage device with a settable token from the Adb library.
 */
using BraroLin.Common.Adb;

namespace BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.AndroidMassStorage
{
    class AdbDevice : MassStorageDevice
    {
        public DeviceToken DeviceToken { get; set; }
    }
}
