/*
 * These tests drive 001's TSD component as a host uses it. The ListeningTsd collection fixture
 * opens one TSD on a free loopback port and keeps a record of every ExternalEvent call the TSD
 * raises through IAsyncEvent. Each test makes a terminal appear in one of three ways: a
 * TerminalPeer over TCP, a device directory named by ADB_DEVICES_DIR, or a remote desktop drive
 * given in the registry. It then waits for TerminalConnected, calls InitComm and checks reading,
 * editing and writing the terminal database, tasks, notifications, demo limiting and error codes.
 * TsdTests.Dispose calls CloseComm after each test, and the "P001" collection never runs tests in
 * parallel because they all share the one TSD and its port.
 */
extern alias ole;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using BraroLin.IxbeNia.GalroNix.OLE;
using BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess;
using Microsoft.Win32;
using Xunit;
using ErrorCode = ole::BraroLin.IxbeNia.GalroNix.OLE.ErrorCode;
using Packet = ole::BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess.Packet;

namespace BraroLin.Tests.P001
{
    /// <summary>The host's side: one listening TSD (its transports are singletons), IInitDone.Init'ed with a recording IAsyncEvent.</summary>
    public class ListeningTsd : IAsyncEvent, IDisposable
    {
        /// <summary>
        /// One instance serves every test in the collection, because xUnit creates a collection
        /// fixture only once.
        /// </summary>
        public readonly TSD Tsd = new TSD(false);
        /// <summary>
        /// Each ExternalEvent call is queued as "source|message|data", so a test can wait for it
        /// with TryTake and a timeout.
        /// </summary>
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        /// <summary>
        /// A temporary directory with a random name holds every database and device directory made
        /// in the tests. Dispose deletes it recursively.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        readonly int _defaultPort;

        public ListeningTsd()
        {
            // Both ends of the link run in this process, each blocking pool threads while it waits for
            // the other's answer.
            ThreadPool.SetMinThreads(32, 32);
            // The port is chosen by binding a listener to port 0, reading the port the system gave
            // it and releasing it. The TSD then listens on that number for TCP, and UDP discovery
            // is sent to it too.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(Dir);
            // The default port is kept so that Dispose can put it back after the tests have moved
            // the TSD.
            _defaultPort = Tsd.Port;
            Tsd.Port = Port;
            Tsd.StartListening();
            ((IInitDone)Tsd).Init(this);
        }

        /// <summary>
        /// Only ExternalEvent records anything; the buffer members of IAsyncEvent do nothing.
        /// </summary>
        public void ExternalEvent(string source, string message, string data) { Events.Add(source + "|" + message + "|" + data); }
        public void SetEventBufferDepth(int depth) { }
        public void GetEventBufferDepth(ref int depth) { }
        public void CleanBuffer() { }

        public void Dispose()
        {
            // Teardown runs in this order: drop any open link, stop listening, call Done, restore
            // the default port, then remove the temporary files.
            Tsd.CloseComm();
            Tsd.StopListening();
            ((IInitDone)Tsd).Done();
            Tsd.Port = _defaultPort;
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running at the same time as any other
    /// collection, not just its own members.
    /// </summary>
    [CollectionDefinition("P001", DisableParallelization = true)]
    public class P001Collection : ICollectionFixture<ListeningTsd> { }

    [Collection("P001")]
    public class TsdTests : IDisposable
    {
        readonly ListeningTsd _host;
        readonly TSD _tsd;

        public TsdTests(ListeningTsd host)
        {
            _host = host;
            _tsd = host.Tsd;
        }

        public void Dispose()
        {
            // CloseComm runs after each test so that the next test starts with no active terminal.
            _tsd.CloseComm();
        }

        /// <summary>Waits for a transport to report a terminal, then connects as the host does.</summary>
        void WaitAndConnect(Action attach)
        {
            // The handler is attached before attach() runs, so a TerminalConnected raised during
            // attach is still caught. The wait allows 20 seconds.
            var connected = new ManualResetEventSlim();
            TerminalConnectedDelegate handler = () => connected.Set();
            _tsd.TerminalConnected += handler;
            attach();
            Assert.True(connected.Wait(20000), "no TerminalConnected");
            _tsd.TerminalConnected -= handler;
            // Only after the transport has reported the terminal does InitComm open the link; the
            // test expects OK.
            Assert.Equal(ErrorCode.OK, _tsd.InitComm());
        }

        /// <summary>Takes an Android terminal away and waits until its transport has seen it go.</summary>
        void Detach(Action detach)
        {
            // The link is closed first, then the terminal is removed and its TerminalDisconnected
            // is awaited. A timeout here is not asserted, so cleanup never fails the test.
            _tsd.CloseComm();
            var disconnected = new ManualResetEventSlim();
            TerminalConnectedDelegate handler = () => disconnected.Set();
            _tsd.TerminalDisconnected += handler;
            detach();
            disconnected.Wait(20000);
            _tsd.TerminalDisconnected -= handler;
        }

        /// <summary>
        /// Each peer gets its own database named after its serial. The default version is 30109,
        /// the first with chunked transfer according to TerminalPeer.
        /// </summary>
        TerminalPeer ConnectPeer(string serial, int nomenclatureCount, bool isDemo = false, int demoLimit = int.MaxValue, int version = 30109)
        {
            TerminalPeer peer = null;
            string db = TerminalPeer.CreateDatabase(Path.Combine(_host.Dir, serial + ".sdf"), nomenclatureCount);
            // The peer is built inside attach, so the TerminalConnected handler is already
            // attached when its socket connects.
            WaitAndConnect(() => peer = new TerminalPeer(_host.Port, serial, db) { IsDemo = isDemo, DemoLimit = demoLimit, Version = version });
            Assert.Equal(serial, _tsd.SerialNumber);
            return peer;
        }

        [Fact]
        public void TcpTerminalInfoAndLink()
        {
            using (TerminalPeer peer = ConnectPeer("TCP-INFO", 0))
            {
                Assert.Equal(ErrorCode.OK, _tsd.LinkTest());
                Assert.Equal("Peer CE", _tsd.TerminalModel);
                Assert.Equal(2048, _tsd.AvailableMemory);
                // The date set on the peer comes back through ДатаТСД, and a write through
                // TerminalDate reaches the peer. ТекстТСД likewise sets the tag text that
                // TerminalTagText reads.
                Assert.Equal("14.12.2026 01:02:03", _tsd.ДатаТСД);
                _tsd.TerminalDate = "15.12.2026 10:00:00";
                Assert.Equal("15.12.2026 10:00:00", peer.Date);
                Assert.Equal("Терминал 1", _tsd.TerminalTagText);
                _tsd.ТекстТСД = "3";
                Assert.Equal("3", peer.TagText);
                Assert.False(_tsd.IsDemo);
                // Connected is 1 while the link is open and 0 after CloseComm.
                Assert.Equal(1, _tsd.Connected);
                Assert.Equal(ErrorCode.OK, _tsd.CloseComm());
                Assert.Equal(0, _tsd.Connected);
            }
        }

        [Fact]
        public void DiscoveryAnswersWithTheServiceItsVersionAndPort()
        {
            using (var udp = new UdpClient(0, AddressFamily.InterNetwork))
            {
                // The timeout makes a missing reply fail the test instead of blocking it.
                udp.Client.ReceiveTimeout = 10000;
                byte[] request = Encoding.UTF8.GetBytes("<discovery><request app=\"GalroNix\"/></discovery>");
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, _host.Port));
                IPEndPoint from = null;
                var reply = new XmlDocument();
                // Any leading byte-order mark is stripped before parsing, because
                // XmlDocument.LoadXml rejects it as text.
                reply.LoadXml(Encoding.UTF8.GetString(udp.Receive(ref from)).TrimStart('\uFEFF'));
                var service = (XmlElement)reply.SelectSingleNode("/discovery/service");
                Assert.Equal("GalroNix", service.GetAttribute("app"));
                Assert.Equal("4.6.28.1064", service.GetAttribute("ver"));
                Assert.Equal(_host.Port.ToString(), service.GetAttribute("port"));
                Assert.Equal(Dns.GetHostName(), service.GetAttribute("host"));
            }
        }

        [Fact]
        public void TcpReadAllBrowseEditAndWriteAllSendsTheFileBack()
        {
            using (TerminalPeer peer = ConnectPeer("TCP-RW", 3))
            {
                // A full read makes the peer receive false as the partial flag.
                Assert.Equal(ErrorCode.OK, _tsd.СчитатьВсё());
                Assert.False(peer.Partial);
                // The Russian and English table names are both accepted: "Номенклатура" here and
                // "Nomenclature" below reach the same three rows.
                Assert.Equal(ErrorCode.OK, _tsd.ЗадатьТекущуюТаблицу("Номенклатура"));
                Assert.Equal(3, _tsd.RecordCount);
                // Record numbers start at 1: record 2 is the second row inserted, with ID 2 and
                // Name "товар 2".
                Assert.Equal(ErrorCode.OK, _tsd.MoveToRecord(2));
                Assert.Equal("товар 2", _tsd.GetField("Name"));
                Assert.Equal(2, _tsd.GetField("ID"));
                Assert.Equal(10.0, _tsd.GetField("Price"));
                // IsMarked is never filled in, so the database NULL comes back as null.
                Assert.Null(_tsd.GetField("IsMarked"));
                Assert.Equal(ErrorCode.OK, _tsd.SetCurrentTable("Фотографии"));
                _tsd.MoveToRecord(1);
                // The chunks were inserted as Number 2, then Number 1, yet the file holds 1,2,3,4:
                // FileName points to a file assembled in Number order.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes((string)_tsd.GetField("FileName")));
                _tsd.SetCurrentTable("Nomenclature");
                _tsd.MoveToRecord(2);
                Assert.Equal(ErrorCode.OK, _tsd.SetField("Price", "12.50"));
                Assert.Equal(ErrorCode.OK, _tsd.AddRecord());
                Assert.Equal(ErrorCode.OK, _tsd.SetField("Barcode", "4600000000099"));
                // The 250-character value is accepted here. The check below shows it stored cut to
                // the column's 200 characters.
                Assert.Equal(ErrorCode.OK, _tsd.SetField("Name", new string('я', 250)));

                // WriteAll sends the edited database back to the peer. The queries then read the
                // peer's own file to prove what arrived.
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                Assert.Equal(4, Convert.ToInt32(TerminalPeer.Query(peer.DbFile, "select count(*) from Nomenclature")));
                // The string "12.50" is stored as the decimal 12.5.
                Assert.Equal(12.5m, Convert.ToDecimal(TerminalPeer.Query(peer.DbFile, "select Price from Nomenclature where ID = 2")));
                Assert.Equal(200, ((string)TerminalPeer.Query(peer.DbFile, "select Name from Nomenclature where ID = 4")).Length);
                // The tables are read again after the write, with the IDs the database gave.
                Assert.Equal(4, _tsd.GetNomenclatureID("4600000000099", null));
            }
        }

        [Theory]
        [InlineData("Documents")]
        [InlineData("DocumentHeads")]
        public void AllowSurplusChangedOnAnExistingRowIsWritten(string table)
        {
            using (TerminalPeer peer = ConnectPeer("TCP-AS-" + table, 1))
            {
                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                _tsd.SetCurrentTable("DocumentHeads");
                _tsd.AddRecord();
                _tsd.SetField("DocNum", "Д-1");
                _tsd.SetField("AllowSurplus", false);
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                // For DocumentHeads, record 1 is the head "Д-1" added and written just before.
                _tsd.SetCurrentTable(table);
                _tsd.MoveToRecord(1);
                Assert.Equal(ErrorCode.OK, _tsd.SetField("AllowSurplus", true));
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                Assert.Equal(true, TerminalPeer.Query(peer.DbFile, "select AllowSurplus from " + table));
            }
        }

        [Fact]
        public void ATableChosenBeforeReadAllIsTheOneEditedAfterIt()
        {
            using (TerminalPeer peer = ConnectPeer("TCP-CUR", 2))
            {
                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                _tsd.SetCurrentTable("Nomenclature");
                // SetCurrentTable before the second ReadAll is kept, so AddRecord lands in
                // Nomenclature and the count goes from 2 to 3.
                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                _tsd.AddRecord();
                _tsd.SetField("Name", "новый");
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                Assert.Equal(3, Convert.ToInt32(TerminalPeer.Query(peer.DbFile, "select count(*) from Nomenclature")));
                // A flushed table is read anew: the record chosen before it is gone, and an edit says so.
                _tsd.MoveToRecord(1);
                Assert.Equal(ErrorCode.OK, _tsd.FlushTable("Nomenclature"));
                // Once the table is flushed, the record chosen before is no longer selected, so
                // SetField fails with MethodParamError.
                Assert.Equal(ErrorCode.MethodParamError, _tsd.SetField("Name", "потерянное"));
            }
        }

        [Fact]
        public void WriteAllToAClientBeforeChunkedTransferSendsTheWholeFile()
        {
            // Version 30105 is below 30109, so the write must go through the peer's single-packet
            // path; the new row still arrives.
            using (TerminalPeer peer = ConnectPeer("TCP-OLD", 2, version: 30105))
            {
                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                _tsd.SetCurrentTable("Nomenclature");
                _tsd.AddRecord();
                _tsd.SetField("Name", "новый");
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                Assert.Equal(3, Convert.ToInt32(TerminalPeer.Query(peer.DbFile, "select count(*) from Nomenclature")));
            }
        }

        [Fact]
        public void AnAckThatComesBeforeTheSenderWaitsIsNotLost()
        {
            using (TerminalPeer peer = ConnectPeer("TCP-ACK", 0))
            {
                // The peer sends this packet without waiting. The PC's ACK can arrive before
                // WaitForACK is called, and WaitForACK must still return true at once.
                var packet = new Packet(0x32);
                var acked = new ManualResetEventSlim();
                packet.ACK += (sender, e) => acked.Set();
                peer.Send(packet);
                Assert.True(acked.Wait(10000));
                Assert.True(packet.WaitForACK(1000));
            }
        }

        [Fact]
        public void TcpReadCollectedDataAndWriteTask()
        {
            using (TerminalPeer peer = ConnectPeer("TCP-CD", 2))
            {
                // Reading only collected data makes the peer receive true as the partial flag.
                Assert.Equal(ErrorCode.OK, _tsd.СчитатьСобранныеДанные());
                Assert.True(peer.Partial);
                Assert.Equal(ErrorCode.OK, _tsd.SetCurrentTable("СобранныеДанные"));
                // The one record comes from the single Events row CreateDatabase inserts: document
                // Д-1, cell A1, item 1 with barcode 460000000001, quantity 2.5.
                Assert.Equal(1, _tsd.RecordCount);
                _tsd.MoveToRecord(1);
                Assert.Equal("Д-1", _tsd.GetField("DocNum"));
                Assert.Equal("A1", _tsd.GetField("Cell"));
                Assert.Equal("460000000001", _tsd.GetField("Barcode"));
                Assert.Equal(2.5, _tsd.GetField("Quantity"));

                Assert.Equal(ErrorCode.OK, _tsd.ЗагрузитьЗадачу("12"));
                // The peer stores the first field, ":" and the first byte of the second field, so
                // the task "12" arrives with 255 as that byte.
                Assert.Equal("12:255", peer.Task);
            }
        }

        [Fact]
        public void TcpEventNotifyReachesTheHost()
        {
            using (TerminalPeer peer = ConnectPeer("TCP-EV", 0))
            {
                IEventData received = null;
                var notified = new ManualResetEventSlim();
                EventNotifyDelegate handler = data => { received = data; notified.Set(); };
                _tsd.EventNotify += handler;
                // Events left from earlier tests are drained, so the TryTake below sees this
                // notification.
                while (_host.Events.TryTake(out _)) { }

                peer.Notify("Д-7", "4600000000011", "00011", "A1", 3, "SN-1");
                string hostEvent;
                Assert.True(_host.Events.TryTake(out hostEvent, 10000));
                // The host event data lists barcode, code, document, cell, quantity and serial,
                // joined with CRLF. That order differs from Notify's argument order, which puts
                // the document first.
                Assert.Equal("GalroNix|EventNotify|4600000000011\r\n00011\r\nД-7\r\nA1\r\n3\r\nSN-1", hostEvent);
                Assert.True(notified.Wait(10000));
                _tsd.EventNotify -= handler;
                Assert.Equal("Д-7", received.Document);
                Assert.Equal(3.0, received.Quantity);
            }
        }

        [Fact]
        public void DemoLimitingCutsRowsPastTheLimitAndASecondTerminalKeepsIt()
        {
            // The peer has three rows, a demo flag and a limit of 2.
            using (TerminalPeer peer = ConnectPeer("TCP-DEMO", 3, true, 2))
            {
                Assert.True(_tsd.IsDemo);
                // Another terminal connecting meanwhile reports no demo: the active one stays limited.
                string otherDb = TerminalPeer.CreateDatabase(Path.Combine(_host.Dir, "other.sdf"), 0);
                // The second peer connects without WaitAndConnect. The test waits for its serial
                // query, then gives the TSD a second to handle the reply before checking that demo
                // mode still holds.
                using (var other = new TerminalPeer(_host.Port, "TCP-OTHER", otherDb))
                {
                    Assert.True(other.SerialQueried.Wait(10000));
                    Thread.Sleep(1000);
                    Assert.True(_tsd.IsDemo);
                }

                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                _tsd.SetCurrentTable("Nomenclature");
                // A row past the limit that was never saved has no ID yet.
                Assert.Equal(ErrorCode.OK, _tsd.AddRecord());
                _tsd.SetField("Name", "лишний");
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                Assert.Equal(2, Convert.ToInt32(TerminalPeer.Query(peer.DbFile, "select count(*) from Nomenclature")));
                Assert.Equal(2, Convert.ToInt32(TerminalPeer.Query(peer.DbFile, "select count(*) from Documents")));
                Assert.Equal(2, Convert.ToInt32(TerminalPeer.Query(peer.DbFile, "select count(*) from Units")));
                // The table is read again after the write, so RecordCount also shows 2.
                Assert.Equal(2, _tsd.RecordCount);
            }
        }

        [Fact]
        public void ErrorPaths()
        {
            // With no terminal linked, ReadAll reports NotInitialized. InitComm fails, and
            // ErrorDesc holds the message of NoDeviceConnectedException.
            Assert.Equal(ErrorCode.NotInitialized, _tsd.ReadAll());
            Assert.NotEqual(ErrorCode.OK, _tsd.InitComm());
            Assert.Equal(new NoDeviceConnectedException().Message, _tsd.ErrorDesc);

            using (ConnectPeer("TCP-ERR", 1))
            {
                // Before ReadAll has loaded a database, table selection and writing both give
                // NoDbRead.
                Assert.Equal(ErrorCode.NoDbRead, _tsd.SetCurrentTable("Nomenclature"));
                Assert.Equal(ErrorCode.NoDbRead, _tsd.WriteAll());
                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                Assert.Equal(ErrorCode.OK, _tsd.SetCurrentTable("Nomenclature"));
                // The database has one nomenclature row, so record 2 is out of range.
                Assert.Equal(ErrorCode.MethodParamError, _tsd.MoveToRecord(2));
                Assert.Equal(ErrorCode.OK, _tsd.MoveToRecord(1));
                Assert.Equal(ErrorCode.MethodParamError, _tsd.SetField("NoSuchField", 1));
                // An unknown table is taken, and the calls on it fail.
                Assert.Equal(ErrorCode.OK, _tsd.SetCurrentTable("НетТакой"));
                // For an unknown table, RecordCount gives -1 and sets LastResult to
                // MethodCallError.
                Assert.Equal(-1, _tsd.RecordCount);
                Assert.Equal(ErrorCode.MethodCallError, _tsd.LastResult);
                Assert.Equal(ErrorCode.MethodCallError, _tsd.AddRecord());
            }
        }

        /// <summary>
        /// Builds a device's app directory: a config file giving the serial and model, plus a
        /// Data.db with two items, both of which the file-based transports read.
        /// </summary>
        static void WriteDevice(string appDir, string serial, string model)
        {
            Directory.CreateDirectory(appDir);
            File.WriteAllText(Path.Combine(appDir, "GalroNix.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n    <add key=\"SerialNumber\" value=\"" + serial
                + "\" />\n    <add key=\"Model\" value=\"" + model + "\" />\n  </appSettings>\n</configuration>\n");
            TerminalPeer.CreateDatabase(Path.Combine(appDir, "Data.db"), 2);
        }

        [Fact]
        public void AdbReadAllWriteAllAndWriteTask()
        {
            string devices = Path.Combine(_host.Dir, "adb");
            string appDir = Path.Combine(devices, "ADB42", "sdcard", "GalroNix");
            WriteDevice(appDir, "ADB42-SN", "SQ50");
            // A USB device on a newer Android: adb lists it with usb:, df prints 1K blocks.
            Directory.CreateDirectory(Path.Combine(devices, "ADB42", "system"));
            // The build.prop file carries the SDK level the transport reads for this device.
            File.WriteAllText(Path.Combine(devices, "ADB42", "system", "build.prop"), "ro.build.version.sdk=29\n");
            try
            {
                // Pointing ADB_DEVICES_DIR at the directory is what makes the device appear to the
                // transport.
                WaitAndConnect(() => Environment.SetEnvironmentVariable("ADB_DEVICES_DIR", devices));
                Assert.Equal("ADB42-SN", _tsd.SerialNumber);
                // The reported model is not the config's Model value "SQ50".
                Assert.Equal("Urovo i6200S", _tsd.TerminalModel);
                Assert.True(_tsd.AvailableMemory > 0);
                // The licence stand-in refuses every licence: Android terminals run in demo mode.
                Assert.True(_tsd.IsDemo);

                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
                _tsd.SetCurrentTable("Nomenclature");
                _tsd.MoveToRecord(1);
                _tsd.SetField("Name", "новое имя");
                Assert.Equal(ErrorCode.OK, _tsd.WriteAll());
                // Writing the name also sets NameUpper to its upper-case form.
                Assert.Equal("НОВОЕ ИМЯ", TerminalPeer.Query(Path.Combine(appDir, "Data.db"), "select NameUpper from Nomenclature where ID = 1"));
                // No temporary copy of the database is left beside it after the write.
                Assert.False(File.Exists(Path.Combine(appDir, "Data.db.tmp")));

                // WriteTask "12" writes the Mode and TranslateUnits keys into the device's config.
                // The values "19" and "5" are rejected, and ReadCollectedData fails on this
                // device.
                Assert.Equal(ErrorCode.OK, _tsd.WriteTask("12"));
                string config = File.ReadAllText(Path.Combine(appDir, "GalroNix.config"));
                Assert.Contains("<add key=\"Mode\" value=\"BarcodeNameTotal\" />", config);
                Assert.Contains("<add key=\"TranslateUnits\" value=\"true\" />", config);
                Assert.Equal(ErrorCode.MethodParamError, _tsd.WriteTask("19"));
                Assert.Equal(ErrorCode.MethodParamError, _tsd.WriteTask("5"));
                Assert.Equal(ErrorCode.InternalError, _tsd.ReadCollectedData());
            }
            finally
            {
                // Clearing the variable removes the device, so later tests see no leftover
                // terminal.
                Detach(() => Environment.SetEnvironmentVariable("ADB_DEVICES_DIR", null));
            }
        }

        [Fact]
        public void SharedDriveOfTheRemoteDesktopClientIsFound()
        {
            string share = Path.Combine(_host.Dir, "tsclient-E");
            WriteDevice(Path.Combine(share, "GalroNix"), "RDP-SN", "TC26");
            try
            {
                // Writing the share path to RemoteDesktopDrives under WinApiKey is what makes the
                // drive appear to the transport.
                WaitAndConnect(() => Registry.SetValue(WinApiKey, "RemoteDesktopDrives", share));
                Assert.Equal("RDP-SN", _tsd.SerialNumber);
                Assert.Equal("TC26", _tsd.TerminalModel);
                Assert.True(_tsd.AvailableMemory > 0);
                Assert.Equal(ErrorCode.OK, _tsd.ReadAll());
            }
            finally
            {
                // The registry value is removed first, then deleting the share takes the terminal
                // away inside Detach.
                Registry.CurrentUser.OpenSubKey(@"Software\BraroLin\GalroNix", true).DeleteValue("RemoteDesktopDrives", false);
                Detach(() => Directory.Delete(share, true));
            }
        }

        /// <summary>
        /// The full path includes the hive, as Registry.SetValue requires. The cleanup reaches the
        /// same key through Registry.CurrentUser.
        /// </summary>
        const string WinApiKey = @"HKEY_CURRENT_USER\Software\BraroLin\GalroNix";
    }
}
