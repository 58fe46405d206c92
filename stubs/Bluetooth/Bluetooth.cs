// Stand-in for the terminal's Bluetooth stack (BraroLin.Terminal.Hardware.Bluetooth). There is no Bluetooth here.
// The devices "in range" are named by the environment variable BLUETOOTH_DEVICES: entries "Name|00:19:0E:11:22:33"
// separated by ';'. A BluetoothComPort to one of them is the virtual serial port COM<VirtualComPortNumber>,
// which the client's printer classes open like any COM port.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BraroLin.Terminal.Hardware.Bluetooth
{
  public struct BT_ADDR
  {
    private readonly ulong _value;

    public BT_ADDR(ulong value)
    {
      _value = value & 0xFFFFFFFFFFFFUL;
    }

    public static BT_ADDR Parse(string text)
    {
      return new BT_ADDR(ulong.Parse(text.Replace(":", "").Replace("-", "").Trim(), NumberStyles.HexNumber));
    }

    /// <summary>"C": colon-separated bytes, the only format asked.</summary>
    public string ToString(string format)
    {
      string digits = _value.ToString("X12");
      var parts = new string[6];
      for (int i = 0; i < 6; i++) parts[i] = digits.Substring(i * 2, 2);
      return string.Join(":", parts);
    }
  }

  public class BT_DEV_INFO
  {
    public string DevName { get; set; }
    public BT_ADDR DevAddr { get; set; }
  }

  public static class BluetoothUtils
  {
    public static IEnumerable<BT_DEV_INFO> FindDevices(int maxDevices, TimeSpan timeout)
    {
      var devices = new List<BT_DEV_INFO>();
      string list = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES") ?? string.Empty;
      foreach (string entry in list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (devices.Count >= maxDevices) break;
        string[] fields = entry.Split('|');
        devices.Add(new BT_DEV_INFO { DevName = fields[0], DevAddr = BT_ADDR.Parse(fields[fields.Length - 1]) });
      }
      return devices;
    }
  }

  public class BluetoothComPort : IDisposable
  {
    public const int VirtualComPortNumber = 8;

    public BluetoothComPort(string address)
    {
      string wanted = BT_ADDR.Parse(address).ToString("C");
      foreach (BT_DEV_INFO device in BluetoothUtils.FindDevices(int.MaxValue, TimeSpan.Zero))
      {
        if (device.DevAddr.ToString("C") == wanted)
        {
          ComPortNumber = VirtualComPortNumber;
          return;
        }
      }
      throw new InvalidOperationException("Bluetooth device " + wanted + " is not in range.");
    }

    public int ComPortNumber { get; private set; }

    public void Dispose()
    {
      ComPortNumber = 0;
    }
  }
}
