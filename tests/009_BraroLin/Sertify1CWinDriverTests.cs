/*
 * These tests call the Sertify1CWinDriver in the order a host uses: Open returns the terminal
 * serial as the session id, then UploadTable, DownloadTable, ClearTable or DeviceTest run, and
 * Close ends the exchange. Results are checked in a database built with 007's helpers
 * (NewDatabase, AddTask, Exec). The constructor makes a fresh database and writes the values the
 * driver reads through Common: DatabasePath, TerminalSN and ExchangeState Ready. Dispose closes
 * the session by serial. These Common values are shared state, so the class joins the "007" xUnit
 * collection, whose tests never run at the same time.
 */
extern alias driver009;
using System;
using System.IO;
using System.Linq;
using BraroLin.Sertify1CWin.Common;
using driver009::BraroLin.Sertify1CWin.Driver1C;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using Xunit;
using static BraroLin.Tests.Client007.Client007;

namespace BraroLin.Tests.Driver009
{
    using Common = BraroLin.Sertify1CWin.MobileClient.Common;

    /// <summary>
    /// 009 called as the host (examples/Host1C) calls it, against a database that 007's own code created,
    /// with 007's terminal values (DatabasePath, TerminalSN, ExchangeState Ready) in the registry.
    /// </summary>
    [Collection("007")]
    public class Sertify1CWinDriverTests : IDisposable
    {
        const string Serial = "SN-009";
        /// <summary>
        /// Codes returned by GetLastError that the tests compare against: for a locked or not-ready
        /// terminal, for a download with nothing collected, and for a barcode repeated within one
        /// upload.
        /// </summary>
        const int DatabaseIsLocked = 4, DatabaseNoData = 5, DuplicateBarcode = 6;
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own driver with
        /// no open session.
        /// </summary>
        readonly Sertify1CWinDriver _driver = new Sertify1CWinDriver();
        readonly string _path;

        public Sertify1CWinDriverTests()
        {
            _path = NewDatabase();
            Common.OpenDBConnection().Close();
            Common.SetValue("DatabasePath", _path);
            Common.SetValue("TerminalSN", Serial);
            // Ready is the state the driver needs before it accepts an exchange;
            // UploadIsRefusedWhenTheTerminalIsNotReady sets Unready to show the refusal.
            Common.ExchangeState = DataExchangeState.Ready;
        }

        public void Dispose()
        {
            // Ends whatever session a test left open, keyed by the serial, which is also the id
            // Open hands out. The result is ignored because some tests have already closed it.
            _driver.Close(Serial);
        }

        /// <summary>
        /// Builds the upload XML: one Table element with the FullLoad flag, then one Record per
        /// barcode, all with Price 12.5 and Quantity 3. For example, Table(true, "X") gives a Table
        /// with FullLoad="true" holding one Record with BarCode "X" and Name "Товар X". Repeated
        /// barcodes are kept as given, and DuplicateBarcodeStopsTheUpload relies on that.
        /// </summary>
        static string Table(bool fullLoad, params string[] barcodes)
        {
            return "<Table FullLoad=\"" + (fullLoad ? "true" : "false") + "\">"
                + string.Concat(barcodes.Select(b => "<Record BarCode=\"" + b + "\" Name=\"Товар " + b + "\" UnitOfMeasurement=\"шт\" Price=\"12.5\" Quantity=\"3\"/>"))
                + "</Table>";
        }

        string Open()
        {
            string id;
            Assert.True(_driver.Open(out id));
            return id;
        }

        /// <summary>
        /// Only the numeric code is returned; the description text is dropped.
        /// </summary>
        int LastError()
        {
            string description;
            return _driver.GetLastError(out description);
        }

        /// <summary>
        /// Reads through a new DataLayer on its own connection, so the result is what the database
        /// holds and not anything the driver keeps in memory. It returns null for an absent
        /// barcode.
        /// </summary>
        static Task GetTask(string barcode)
        {
            using (var dataLayer = new DataLayer(Common.OpenDBConnection()))
                return dataLayer.GetTask(barcode);
        }

        /// <summary>
        /// A collected row needs an existing task, so the task is added first and then read back to
        /// attach the row with the given quantity.
        /// </summary>
        static void Collect(string barcode, double qty)
        {
            AddTask(barcode, "Товар", 1, 5);
            using (var dataLayer = new DataLayer(Common.OpenDBConnection()))
                dataLayer.AddCollectedRow(dataLayer.GetTask(barcode), barcode, qty);
        }

        [Fact]
        public void OpenGivesTerminalSerialAndCloseEndsTheExchange()
        {
            string id = Open();
            Assert.Equal(Serial, id);
            string second;
            // While a session is open, a second Open is refused.
            Assert.False(_driver.Open(out second));
            // Close succeeds only for the id that Open returned.
            Assert.False(_driver.Close("other"));
            Assert.True(_driver.Close(id));
            Assert.Equal(DataExchangeState.TransmissionDone, Common.ExchangeState);
        }

        [Fact]
        public void UploadInPackagesReachesThe007Database()
        {
            AddTask("OLD", "Старое", 1, 1);
            string id = Open();
            // Packages marked "first" and "middle" are only held. Nothing reaches the database
            // until "last" arrives, as the Null check below shows.
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000017"), "first"));
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000024"), "middle"));
            Assert.Null(GetTask("4600000000017"));
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000031"), "last"));
            Assert.Equal(DataExchangeState.UploadDone, Common.ExchangeState);

            // With FullLoad true, the final write replaces every earlier task, so OLD is gone
            // while all three uploaded packages are present.
            Assert.Null(GetTask("OLD"));
            Task task = GetTask("4600000000024");
            Assert.Equal("Товар 4600000000024", task.Name);
            Assert.Equal("шт", task.Unit);
            Assert.Equal(12.5, task.Price);
            Assert.Equal(3, task.Quantity);
            Assert.NotNull(GetTask("4600000000017"));
            Assert.NotNull(GetTask("4600000000031"));
        }

        [Fact]
        public void SecondUploadInSessionReadsTheDatabaseAnew()
        {
            string id = Open();
            // Each "last" ends its own upload. The second full load then replaces the first one's
            // task, so 4600000000017 is absent afterwards.
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000017"), "last"));
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000024"), "last"));
            Assert.Null(GetTask("4600000000017"));
            Assert.NotNull(GetTask("4600000000024"));
        }

        [Fact]
        public void LastPackageFailsWhenTheDatabasePathIsGone()
        {
            string id = Open();
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000017"), "first"));
            // Clearing the path between packages makes the final write fail. The state then stays
            // short of UploadDone.
            Common.SetValue("DatabasePath", "");
            Assert.False(_driver.UploadTable(id, Table(true, "4600000000024"), "last"));
            Assert.NotEqual(DataExchangeState.UploadDone, Common.ExchangeState);
        }

        [Fact]
        public void DownloadReturnsCollectedRowsAsXml()
        {
            Collect("4600000000017", 2.5);
            string id = Open();
            string xml;
            Assert.True(_driver.DownloadTable(id, out xml));
            // Each line is trimmed and the lines are joined, so the comparison ignores indentation
            // and line breaks. The quantity 2.5 is written with a dot.
            Assert.Equal("<Table><Record BarCode=\"4600000000017\" Quantity=\"2.5\" /></Table>", string.Concat(xml.Split('\n').Select(l => l.Trim())));
            Assert.Equal("0", Common.GetValue("DownloadedDBNumbers", null));
            Assert.Equal(DataExchangeState.DownloadDone, Common.ExchangeState);

            // An upload after the download starts from the device's database again.
            Assert.True(_driver.UploadTable(id, Table(false, "4600000000024"), "last"));
            // A partial (FullLoad false) upload after the download still writes its record, in the
            // same session.
            Assert.NotNull(GetTask("4600000000024"));
        }

        [Fact]
        public void DownloadWithoutCollectedRowsFails()
        {
            string xml;
            Assert.False(_driver.DownloadTable(Open(), out xml));
            // With no collected rows there is nothing to send, so the download fails with this
            // code.
            Assert.Equal(DatabaseNoData, LastError());
        }

        [Fact]
        public void ClearTableRemovesTasksAndCollectedData()
        {
            Collect("4600000000017", 1);
            Assert.True(_driver.ClearTable(Open()));
            Assert.Equal(0, Exec("SELECT COUNT(*) FROM Tasks"));
            Assert.Equal(0, Exec("SELECT COUNT(*) FROM CollectedData"));
            Assert.Equal(DataExchangeState.DeleteDone, Common.ExchangeState);
        }

        [Fact]
        public void DeviceTestFailsWhileTheDatabaseIsLocked()
        {
            string description, demo;
            Assert.True(_driver.DeviceTest(out description, out demo));
            Assert.Contains(Serial, description);

            // The file is held with FileShare.None only for the second DeviceTest. The lock is
            // released before the error code is read.
            using (new FileStream(_path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.False(_driver.DeviceTest(out description, out demo));
            Assert.Equal(DatabaseIsLocked, LastError());
        }

        [Fact]
        public void UploadIsRefusedWhenTheTerminalIsNotReady()
        {
            Common.ExchangeState = DataExchangeState.Unready;
            // The refusal reports the locked-database code and writes nothing.
            Assert.False(_driver.UploadTable(Open(), Table(true, "4600000000017"), "last"));
            Assert.Equal(DatabaseIsLocked, LastError());
            Assert.Null(GetTask("4600000000017"));
        }

        [Fact]
        public void DuplicateBarcodeStopsTheUpload()
        {
            AddTask("OLD", "Старое", 1, 1);
            // The same barcode appears twice in one full load. The whole upload fails, and the
            // earlier task OLD survives because nothing was replaced.
            Assert.False(_driver.UploadTable(Open(), Table(true, "4600000000017", "4600000000017"), "last"));
            Assert.Equal(DuplicateBarcode, LastError());
            Assert.NotNull(GetTask("OLD"));
        }

        [Fact]
        public void UploadAfterAFailedOneStartsAnew()
        {
            string id = Open();
            Assert.False(_driver.UploadTable(id, Table(true, "4600000000017", "4600000000017"), "last"));
            // Rows from the failed upload are not carried over, so the same barcode uploads
            // cleanly now.
            Assert.True(_driver.UploadTable(id, Table(true, "4600000000017"), "last"));
            Assert.NotNull(GetTask("4600000000017"));
        }
    }
}
