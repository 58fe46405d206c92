/*
 * Runs one full exchange over a local TCP link. A LinkedClient with its own database connects to a
 * ListeningTsd, and the TSD side then checks who the terminal is and sends a task that rewrites
 * the client's settings. It then reads and writes the client's database and receives an event
 * notification. The helpers are disposed in the reverse order of their creation. The P005
 * collection keeps other tests in it from running at the same time over the shared static settings
 * and ConnectionManager.
 */
using System;
using System.Linq;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;
using BraroLin.IxbeNia.GalroNix.OLE;
using BraroLin.Tests.P001;
using Xunit;

namespace BraroLin.Tests.P005
{
    /// <summary>
    /// The Wi-Fi link: 001's TSD listening on this machine, as the host starts it, and 005's
    /// ConnectionManager connected to it (WiFiConnectionHost points at this machine).
    /// </summary>
    [Collection("P005")]
    public class ClientLinkTests
    {
        [Fact]
        public void ThePcReadsAndReplacesTheClientsDatabaseAndGetsItsEvents()
        {
            using (var client = new LinkedClient())
            using (var pc = new ListeningTsd())
            {
                AppModel model = client.Model;
                TSD tsd = pc.Tsd;
                model.InsertNomenclature("4600000000017", "Молоко", 50m, "M1");
                // Connect points the client at the listener's port on the loopback address, then
                // polls InitComm up to 50 times, 100 ms apart. The asserts below therefore start
                // only after InitComm returned 0 or about five seconds passed.
                client.Connect("127.0.0.1:" + pc.Port, tsd);

                Assert.True(ConnectionManager.IsConnected && ConnectionManager.IsConnectionAlive);
                Assert.Equal(0, (int)tsd.InitComm());
                Assert.False(tsd.IsDemo);
                Assert.Equal(BarcodeReader.SerialNumber, tsd.SerialNumber);
                Assert.Equal(0, (int)tsd.LinkTest());
                Assert.Equal(BarcodeReader.CurrentReader.Model.ToString(), tsd.TerminalModel);
                Assert.True(tsd.AvailableMemory > 0);
                tsd.TerminalTagText = "Склад 1";
                Assert.Equal("Склад 1", tsd.TerminalTagText);
                // Mode and TranslateUnits are first set to values other than the ones expected
                // afterwards, so the later asserts show that the accepted task overwrote them.
                Settings.Instance.Mode = Modes.Revaluation;
                Settings.Instance.TranslateUnits = false;
                // The task string "19" is refused with a nonzero code, while "11" succeeds; only
                // the accepted task is checked for its effect on the settings.
                Assert.NotEqual(0, (int)tsd.WriteTask("19"));
                Assert.Equal(0, (int)tsd.WriteTask("11"));
                Assert.Equal(Modes.BarcodeQuantity, Settings.Instance.Mode);
                Assert.True(Settings.Instance.TranslateUnits);

                // ReadAll brings over the client's single item, so the Nomenclature table holds
                // one record, reached as position 1.
                Assert.Equal(0, (int)tsd.ReadAll());
                tsd.SetCurrentTable("Nomenclature");
                Assert.Equal(1, tsd.RecordCount);
                tsd.MoveToRecord(1);
                Assert.Equal("Молоко", tsd.GetField("Name"));

                // A record added on the PC side reaches the client's database only through
                // WriteAll; after that the client model finds it by barcode.
                tsd.AddRecord();
                tsd.SetField("Barcode", "4600000000024");
                tsd.SetField("Name", "Хлеб");
                Assert.Equal(0, (int)tsd.WriteAll());
                // Each bulk transfer shows up in LinkedClient's state log as one busy state
                // followed by StandBy: reading for ReadAll, writing for WriteAll.
                Assert.Equal(new[] { TcpAccessState.ReadingDB, TcpAccessState.StandBy, TcpAccessState.WritingDB, TcpAccessState.StandBy }, client.States.ToArray());
                Nomenclature bread = model.GetNomenclatureByBarcode("4600000000024").Single();
                Assert.Equal("Хлеб", bread.Name);

                string data;
                // Drains notifications queued earlier, so the next take sees only the one raised
                // by the event inserted below.
                while (pc.Events.TryTake(out data)) { }
                model.InsertEvent(null, bread, null, 2.5m, null, 0m);
                // Waits up to ten seconds for the notification. Its first line carries the item's
                // barcode, and the quantity 2.5 is looked for with commas turned into dots, so
                // either decimal separator passes.
                Assert.True(pc.Events.TryTake(out data, 10000));
                Assert.StartsWith("GalroNix|EventNotify|4600000000024\r\n", data);
                Assert.Contains("2.5", data.Replace(',', '.'));
            }
        }
    }
}
