using BraroLin.Terminal.Hardware.Bluetooth;

namespace BraroLin.IxbeNia.GalroNix.Client.Printing
{
    /// <summary>
    /// Zebra mobile printer spoken to in CPCL: lines ended by CRLF, in the printer's code page.
    /// </summary>
    internal class CPCL : ComPrinter
    {
        internal CPCL(int comPort) :
            base(comPort)
        { }

        internal CPCL(BluetoothComPort bluetoothPort) :
            base(bluetoothPort)
        { }

        public void SendLine(string line)
        {
            byte[] bytesToSend = _encoding.GetBytes(line + "\r\n");
            _printerPort.Write(bytesToSend, 0, bytesToSend.Length);
        }

        /// <summary>
        /// Prints with a format stored in the printer: "! UF name" recalls it, and each following
        /// line fills its next variable field.
        /// </summary>
        public void PrintFormat(string formatName, string[] fieldValues)
        {
            SendLine("! UF " + formatName);
            foreach (string value in fieldValues)
                SendLine(value);
        }
    }
}
