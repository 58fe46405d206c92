// Stand-in for the terminal's serial (COM or Bluetooth virtual COM) port to a label printer. Mono cannot open a
// pseudo-terminal as a serial port, so this class, in the printing classes' own namespace, takes the place of
// System.IO.Ports.SerialPort for them. The "printer" is a folder, named by the environment variable PRINTER_DIR
// (else the temp folder): each job (Open to Close) is written to COMn_k.prn, the first free k, and what the
// printer answers is read from COMn.reply.
using System;
using System.IO;
using System.IO.Ports;

namespace BraroLin.IxbeNia.GalroNix.Client.Printing
{
  internal class SerialPort
  {
    private readonly string _portName;
    private FileStream _job;
    private byte[] _reply;
    private int _replyPosition;

    public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
    {
      _portName = portName;
    }

    public int WriteTimeout { get; set; }
    public int ReadTimeout { get; set; }

    private static string PrinterDir
    {
      get { return Environment.GetEnvironmentVariable("PRINTER_DIR") ?? Path.GetTempPath(); }
    }

    public void Open()
    {
      if (!Directory.Exists(PrinterDir))
        throw new IOException("Port " + _portName + " does not exist.");
      string name;
      int k = 1;
      while (File.Exists(name = Path.Combine(PrinterDir, string.Format("{0}_{1}.prn", _portName, k))))
        k++;
      _job = new FileStream(name, FileMode.CreateNew);
      string replyFile = Path.Combine(PrinterDir, _portName + ".reply");
      _reply = File.Exists(replyFile) ? File.ReadAllBytes(replyFile) : new byte[0];
      _replyPosition = 0;
    }

    public void Close()
    {
      if (_job != null) _job.Dispose();
      _job = null;
    }

    public void Write(byte[] buffer, int offset, int count)
    {
      _job.Write(buffer, offset, count);
      _job.Flush();
    }

    public int BytesToRead
    {
      get { return _reply.Length - _replyPosition; }
    }

    public int Read(byte[] buffer, int offset, int count)
    {
      count = Math.Min(count, BytesToRead);
      Array.Copy(_reply, _replyPosition, buffer, offset, count);
      _replyPosition += count;
      return count;
    }
  }
}
