/*
 * Tests drive ManagedCelDriver through the calls a host makes: SetParameter, Open, UploadTable,
 * DownloadTable, DoAdditionalAction and Close. The terminal is a ListeningTsd that LinkedClient
 * connects to over loopback. Results are checked through the client's AppModel, not through the
 * driver. Each test gets a fresh instance, and tests that talk to the terminal call Open first,
 * because it creates the terminal, connects the client and stores the device id that Dispose later
 * closes. Membership of the "P005" collection keeps xUnit from running these tests in parallel
 * with others in that collection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.ComTypes;
using BraroLin.Tests.P001;
using BraroLin.Tests.P005;
using Xunit;

namespace BraroLin.Tests.P002
{
    /// <summary>
    /// 002 as the host calls it: ManagedCelDriver over 001's TSD, with 005's client (its database and
    /// ConnectionManager) as the terminal on this machine.
    /// </summary>
    [Collection("P005")]
    public class ManagedCelDriverTests : IDisposable
    {
        /// <summary>
        /// Owns the terminal-side database; _model is read from it once in the constructor and used
        /// for every check.
        /// </summary>
        private readonly LinkedClient _client = new LinkedClient();
        private readonly AppModel _model;
        private readonly ManagedCelDriver _driver = new ManagedCelDriver();
        /// <summary>
        /// Set only by Open, so a test that never opens leaves it null and Dispose skips disposing
        /// it.
        /// </summary>
        private ListeningTsd _pc;
        private string _deviceId;

        /// <summary>
        /// Two records. The first carries a unit and a characteristic, the second a series and a
        /// quality; the upload test shows these folded into the stored names. The only "true" here
        /// is in FullLoad, so Replace("true", "false") changes just that flag.
        /// </summary>
        private const string Goods = "<Table FullLoad=\"true\">"
            + "<Record BarCode=\"4600000000017\" Name=\"Молоко\" Article=\"M1\" UnitOfMeasurement=\"л\" CharacteristicOfNomenclature=\"3,2%\" Price=\"50.5\" Quantity=\"2\"/>"
            + "<Record BarCode=\"4600000000024\" Name=\"Хлеб\" Article=\"B1\" SeriesOfNomenclature=\"S7\" Quality=\"Брак\" Price=\"30\" Quantity=\"1\"/>"
            + "</Table>";

        public ManagedCelDriverTests()
        {
            _model = _client.Model;
        }

        public void Dispose()
        {
            // IsDemo is static and would otherwise stay on for the tests that follow.
            AppModel.IsDemo = false;
            // Port keeping is turned off and disconnection turned on before Close, so Close runs
            // with these settings rather than whatever the test left.
            _driver.SetParameter("KeepPortOpen", false);
            _driver.SetParameter("DisconnectDevice", true);
            _driver.Close(_deviceId);
            // Its finalizer would stop 001's listening transports, which are singletons, under a later test.
            GC.SuppressFinalize(_driver);
            if (_pc != null)
                _pc.Dispose();
            _client.Dispose();
        }

        /// <summary>
        /// The terminal connects to the listening port, then the host opens the driver on that port.
        /// </summary>
        private string Open()
        {
            // The terminal listens first and the client connects to it; only then is the driver
            // given the same port to open.
            _pc = new ListeningTsd();
            _client.Connect("127.0.0.1:" + _pc.Port, _pc.Tsd);
            _driver.SetParameter("Port", _pc.Port);
            _driver.SetParameter("KeepPortOpen", true);
            // The last error text is passed as the failure message, so a failed Open shows why.
            Assert.True(_driver.Open(out _deviceId), LastError());
            return _deviceId;
        }

        private string LastError()
        {
            string description;
            // Yields "code: description", for example the driver's error number followed by its
            // text.
            return _driver.GetLastError(out description) + ": " + description;
        }

        [Fact]
        public void TestsTheDeviceUploadsGoodsDownloadsScansAndClearsTheTerminal()
        {
            // Set before Open, so DeviceTest below reports the demo string as its second output.
            AppModel.IsDemo = true;
            string deviceId = Open();
            Assert.Equal(BraroLin.Barcode.BarcodeReader.SerialNumber, deviceId);
            string description, demo, error;
            Assert.True(_driver.DeviceTest(out description, out demo), LastError());
            Assert.Equal("Демо-режим", demo);
            // An id that differs from the opened one by a trailing "X" must be refused, with the
            // real id named in the error and nothing stored in the model.
            Assert.False(_driver.UploadTable(deviceId + "X", Goods, "last"));
            Assert.NotEqual(0, _driver.GetLastError(out error));
            Assert.Contains(deviceId, error);
            Assert.Empty(_model.GetNomenclatures(10));
            // The document checks below rely on Mode 3 being set before any upload.
            _driver.SetParameter("Mode", 3);

            Assert.True(_driver.UploadTable(deviceId, Goods, "first"), LastError());
            // The goods are checked only after this empty table is sent with "last", following the
            // Goods sent with "first".
            Assert.True(_driver.UploadTable(deviceId, "<Table/>", "last"), LastError());

            // The stored name is Name followed by the unit and characteristic parts, or by the
            // series and quality parts.
            Assert.Equal("Молоко. Единица измерения: л. Характеристика: 3,2%", _model.GetNomenclatureByBarcode("4600000000017").Single().Name);
            Assert.Equal("Хлеб. Серия: S7. Качество: Брак", _model.GetNomenclatureByBarcode("4600000000024").Single().Name);
            Document document = _model.GetDocuments().Single();
            Assert.Equal("Документ 1", document.DocNum);
            // Row totals are the Goods quantities 2 and 1; sorting descending makes the check
            // independent of row order.
            Assert.Equal(new[] { 2m, 1m }, document.GetRows().Select(r => r.Total).OrderByDescending(t => t).ToArray());

            // Records a scanned quantity of 1.5 of the milk item on the first row, which is the
            // only data the download should return.
            _model.InsertEvent(document.GetRows()[0], _model.GetNomenclatureByBarcode("4600000000017").Single(), null, 1.5m, null, 0m);
            string downloaded;
            Assert.True(_driver.DownloadTable(deviceId, out downloaded), LastError());
            XElement record = XDocument.Parse(downloaded).Root.Elements("Record").Single();
            Assert.Equal("4600000000017", (string)record.Attribute("BarCode"));
            Assert.Equal(1.5, (double)record.Attribute("Quantity"));

            // ClearData must empty both the nomenclature and the documents on the terminal.
            Assert.True(_driver.DoAdditionalAction("ClearData"), LastError());
            Assert.Empty(_model.GetNomenclatures(10));
            Assert.Empty(_model.GetDocuments());
        }

        [Fact]
        public void UploadOfGoodsListedTwiceThatTheTerminalHasSucceeds()
        {
            string deviceId = Open();
            // With clearing off, the second upload lands on top of the goods that the first one
            // stored.
            _driver.SetParameter("ClearTablesOnUpload", false);
            Assert.True(_driver.UploadTable(deviceId, Goods, "last"), LastError());
            const string twice = "<Table><Record BarCode=\"4600000000017\" Name=\"Молоко\" Article=\"M1\" Price=\"50.5\" Quantity=\"2\"/>"
                + "<Record BarCode=\"4600000000017\" Name=\"Молоко\" Article=\"M1\" Price=\"50.5\" Quantity=\"3\"/></Table>";
            // The same barcode twice in one table, already present on the terminal, must not fail
            // and must leave a single nomenclature.
            Assert.True(_driver.UploadTable(deviceId, twice, "last"), LastError());
            Assert.Single(_model.GetNomenclatureByBarcode("4600000000017"));
        }

        /// <summary>
        /// DownloadTable as the user answers its document choice: OK with nothing checked (a warning,
        /// the dialog stays), then OK with the given items checked; or Cancel when check is null.
        /// </summary>
        private bool DownloadChoosing(int[] check, out string downloaded, out string[] items, out string[] warnings)
        {
            // Null until the dialog is handled, so it doubles as a flag that makes every later
            // timer tick do nothing.
            string[] shown = null;
            // Texts collected here during the download are returned as the warnings.
            using (var boxes = new BraroLin.Tests.Client007.MessageBoxes(DialogResult.OK))
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "SelectDocumentDialog" && f.Visible);
                    // Ticks before the dialog becomes visible just return and wait for the next 50
                    // ms tick.
                    if (dialog == null || shown != null)
                        return;
                    var list = (CheckedListBox)dialog.Controls.Find("DocumentListBox", true)[0];
                    shown = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                    if (check == null)
                    {
                        ((Button)dialog.Controls.Find("AbortButton", true)[0]).PerformClick();
                        return;
                    }
                    ((Button)dialog.Controls.Find("OKButton", true)[0]).PerformClick();
                    foreach (int index in check)
                        list.SetItemChecked(index, true);
                    ((Button)dialog.Controls.Find("OKButton", true)[0]).PerformClick();
                };
                timer.Start();
                // Blocks until the dialog closes; the tick handler above runs inside this call.
                bool result = _driver.DownloadTable(_deviceId, out downloaded);
                // Stays null if the dialog never appeared.
                items = shown;
                warnings = boxes.Texts.ToArray();
                return result;
            }
        }

        [Fact]
        public void DownloadOfSeveralDocumentsTakesTheCheckedOnesAndCancelIsAnError()
        {
            string deviceId = Open();
            _driver.SetParameter("Mode", 3);
            _driver.SetParameter("ClearTablesOnUpload", false);
            _driver.SetParameter("ChooseDocumentOnDownload", true);
            // FullLoad is set to false and clearing is off, so the two uploads yield two
            // documents.
            Assert.True(_driver.UploadTable(deviceId, Goods.Replace("true", "false"), "last"), LastError());
            Assert.True(_driver.UploadTable(deviceId, Goods.Replace("true", "false"), "last"), LastError());
            Nomenclature milk = _model.GetNomenclatureByBarcode("4600000000017").Single();
            foreach (Document document in _model.GetDocuments())
                _model.InsertEvent(document.GetRows()[0], milk, null, document.DocNum == "Документ 1" ? 1m : 2m, null, 0m);

            string downloaded;
            string[] items, warnings;
            // Index 1 is the second list entry, so the single downloaded record must carry
            // quantity 2.
            Assert.True(DownloadChoosing(new[] { 1 }, out downloaded, out items, out warnings), LastError());
            // Each entry reads as the document number, its row count and its total.
            Assert.Equal(new[] { "Документ 1; строк: 1; всего: 1", "Документ 2; строк: 1; всего: 2" }, items);
            Assert.Equal(new[] { "Не выбрано ни одного документа!" }, warnings);
            Assert.Equal(2.0, (double)XDocument.Parse(downloaded).Root.Elements("Record").Single().Attribute("Quantity"));

            // A null check clicks AbortButton, and the download must then fail with a cancellation
            // error.
            Assert.False(DownloadChoosing(null, out downloaded, out items, out warnings));
            Assert.Contains("отменена", LastError());
        }

        [Fact]
        public void ParametersNameEveryParameterTheDriverTakes()
        {
            string parameters, actions;
            Assert.True(_driver.GetParameters(out parameters));
            Assert.True(_driver.GetAdditionalActions(out actions));
            var names = XDocument.Parse(parameters).Descendants("Parameter").Select(p => (string)p.Attribute("Name")).ToArray();
            // The expected names are the values of every non-public static field of the nested
            // Consts+ParameterNames type, compared sorted so that order does not matter.
            var expected = typeof(ManagedCelDriver).Assembly.GetType("BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Consts+ParameterNames")
                .GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Select(f => (string)f.GetValue(null)).ToArray();
            Assert.Equal(expected.OrderBy(n => n), names.OrderBy(n => n));
            // Every parameter except EqupimentType must accept its own default, parsed as bool
            // when TypeValue is Boolean and as int otherwise; the name serves as the failure
            // message.
            foreach (XElement parameter in XDocument.Parse(parameters).Descendants("Parameter").Where(p => (string)p.Attribute("Name") != "EqupimentType"))
            {
                string value = (string)parameter.Attribute("DefaultValue");
                object boxed = (string)parameter.Attribute("TypeValue") == "Boolean" ? (object)bool.Parse(value) : int.Parse(value);
                Assert.True(_driver.SetParameter((string)parameter.Attribute("Name"), boxed), (string)parameter.Attribute("Name"));
            }
            Assert.Equal("ClearData", (string)XDocument.Parse(actions).Root.Element("Action").Attribute("Name"));
        }
    }
}
