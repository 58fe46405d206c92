/*
 * Sends text commands to the printer and reads back the reply to a model query. Connect must run
 * first, because both methods use _printerPort.
 */
using System;
using System.Threading;
using BraroLin.Terminal.Hardware.Bluetooth;

namespace BraroLin.IxbeNia.GalroNix.Client.Printing
{
    internal class TSPL : ComPrinter
    {
        internal TSPL(int comPort) :
            base(comPort)
        { }

        internal TSPL(BluetoothComPort bluetoothPort) :
            base(bluetoothPort)
        { }

        public void SendCommand(string command)
        {
            // Every command ends in CR LF, and one the caller already added is not doubled.
            if (!command.EndsWith("\r\n"))
                command += "\r\n";

            byte[] bytesToSend = _encoding.GetBytes(command);
            _printerPort.Write(bytesToSend, 0, bytesToSend.Length);
        }

        public string GetModel()
        {
            SendCommand("~!T");
            // With Timeout null there is no deadline, and the loop waits until some byte arrives.
            var deadLine = Timeout.HasValue ? DateTime.Now + Timeout.Value : (DateTime?)null;
            string response = string.Empty;
            var readingBuffer = new byte[100];
            do
            {
                Thread.Sleep(100);

                var bufferCount = Math.Min(_printerPort.BytesToRead, readingBuffer.Length);
                if (bufferCount > 0)
                {
                    var readBytesCount = _printerPort.Read(readingBuffer, 0, bufferCount);
                    response += _encoding.GetString(readingBuffer, 0, readBytesCount);
                }
                // The loop stops at the first pass that reads anything, so the result may be only
                // part of the reply; with the default 15 seconds this allows about 150 polls of
                // 100 ms.
                if (null != deadLine && DateTime.Now > deadLine)
                    break;
            } while (0 == response.Length);

            // Only a pass that ended without any reply is a timeout.
            if (0 == response.Length)
                throw new TimeoutException();
            return response;
        }
    }
}
