/*
 * Tests drive the AdbManager singleton against the adb under ../Android/Adb next to the assembly,
 * with ADB_DEVICES_DIR pointing at a fresh temp folder per test. That variable is set on the test
 * process, so the adb processes it starts inherit it. The singleton keeps its state between tests,
 * so each test sets the variable and AdbDirectory again before listing devices. Each test then
 * copies, lists or deletes files through adb and checks the result both through AdbManager and on
 * disk.
 */
using System;
using System.IO;
using System.Text;
using BraroLin.Common.Adb;
using Xunit;

// Through stubs/adb, which the build puts where 001 looks for adb (<bin>/Android/Adb); devices are folders.
public class AdbManagerTests
{
    [Fact]
    public void ListsStandInDeviceAndCopiesFilesToAndFromIt()
    {
        string devices = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid().ToString("N"));
        string sdcard = Path.Combine(devices, "SN123", "sdcard");
        Directory.CreateDirectory(Path.Combine(sdcard, "GalroNix"));
        Directory.CreateDirectory(Path.Combine(devices, "SN123", "system"));
        // build.prop supplies the model and the alternate serial that the DeviceToken below is
        // expected to carry.
        File.WriteAllText(Path.Combine(devices, "SN123", "system", "build.prop"), "ro.product.model=PM66\nro.t2m.mfg.sn=PM66-0042\n");
        Environment.SetEnvironmentVariable("ADB_DEVICES_DIR", devices);
        AdbManager adb = AdbManager.Instance;
        adb.AdbDirectory = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AdbManager).Assembly.Location), "../Android/Adb"));

        DeviceToken device = Assert.Single(adb.GetConnectedDevices());
        Assert.Equal(new DeviceToken("SN123", "PM66", "PM66-0042"), device);
        Assert.Equal("PM66-0042", device.AlternateSerialNumber);
        string storage = adb.GetStoragePath(device);
        Assert.Equal("/sdcard", storage);
        Assert.True(adb.GetFreeSpace(device.DeviceId, storage) > 0);

        string db = AdbManager.CombineUnixPath(storage, "GalroNix/Data.db");
        // The bytes are written to a .tmp name and then renamed, and the final file must appear at
        // the matching path under the folder.
        adb.FileWriteAllBytes(device, db + ".tmp", Encoding.UTF8.GetBytes("data"));
        adb.FileRename(device, db + ".tmp", db);
        Assert.Equal("data", File.ReadAllText(Path.Combine(sdcard, "GalroNix", "Data.db")));
        // Directory and file listings come back as full Unix paths under the queried path.
        Assert.Equal(new[] { "/sdcard/GalroNix" }, adb.GetDirectories(device, storage));
        Assert.Equal(new[] { db }, adb.GetFiles(device, "/sdcard/GalroNix"));
        Assert.Equal("data", Encoding.UTF8.GetString(adb.FileReadAllBytes(device, db)));

        adb.FileDelete(device, db);
        Assert.False(adb.FileExists(device, db));
        // Reading a missing file yields null rather than an exception, unlike the delete below.
        Assert.Null(adb.FileReadAllBytes(device, db));
        // A command that adb fails exits non-zero, and its error text comes back in the exception.
        Exception e = Assert.Throws<Exception>(() => adb.FileDelete(device, db));
        Assert.Contains("No such file or directory", e.Message);
        Directory.Delete(devices, true);
    }

    [Fact]
    public void ListsFilesWithCyrillicNamesWhateverTheConsoleEncoding()
    {
        string devices = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(devices, "SN1", "sdcard", "Склад"));
        File.WriteAllText(Path.Combine(devices, "SN1", "sdcard", "Склад", "Остатки.csv"), "data");
        Environment.SetEnvironmentVariable("ADB_DEVICES_DIR", devices);
        AdbManager adb = AdbManager.Instance;
        adb.AdbDirectory = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AdbManager).Assembly.Location), "../Android/Adb"));
        // adb writes UTF-8; Mono's console encoding is the locale's (ASCII where LANG is unset).
        Encoding console = Console.OutputEncoding;
        // Forcing ASCII checks that Cyrillic names decode correctly regardless of the console
        // setting; the finally block restores it.
        Console.OutputEncoding = Encoding.ASCII;
        try
        {
            DeviceToken device = Assert.Single(adb.GetConnectedDevices());
            Assert.Equal(new[] { "/sdcard/Склад" }, adb.GetDirectories(device, "/sdcard"));
            Assert.Equal(new[] { "/sdcard/Склад/Остатки.csv" }, adb.GetFiles(device, "/sdcard/Склад"));
            // The error text must keep the Cyrillic path intact.
            Exception e = Assert.Throws<Exception>(() => adb.FileDelete(device, "/sdcard/Склад/Нет.csv"));
            Assert.Contains("/sdcard/Склад/Нет.csv", e.Message);
        }
        finally
        {
            Console.OutputEncoding = console;
            Directory.Delete(devices, true);
        }
    }
}
