using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BraroLin.IxbeNia.GalroNix.Client;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.ComTypes;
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
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p002_" + Guid.NewGuid().ToString("N"));
        private readonly AppModel _model;
        private readonly ManagedCelDriver _driver = new ManagedCelDriver();
        private string _deviceId, _host, _file;

        private const string Goods = "<Table FullLoad=\"true\">"
            + "<Record BarCode=\"4600000000017\" Name=\"Молоко\" Article=\"M1\" UnitOfMeasurement=\"л\" CharacteristicOfNomenclature=\"3,2%\" Price=\"50.5\" Quantity=\"2\"/>"
            + "<Record BarCode=\"4600000000024\" Name=\"Хлеб\" Article=\"B1\" SeriesOfNomenclature=\"S7\" Quality=\"Брак\" Price=\"30\" Quantity=\"1\"/>"
            + "</Table>";

        public ManagedCelDriverTests()
        {
            Directory.CreateDirectory(_dir);
            // SetMode's WriteTask saves the client's settings: the stored ones are put back at the end.
            Settings.Instance.Reload();
            _host = Settings.Instance.WiFiConnectionHost;
            _file = Settings.Instance.DatabaseFile;
            Settings.Instance.DatabaseFile = Path.Combine(_dir, "GalroNix.sdf");
            DataLayer.CreateDatabase(Settings.Instance.ConnectionString);
            _model = new AppModel(Settings.Instance.ConnectionString);
            Settings.Instance.WiFiConnectionHost = "127.0.0.1";
            ConnectionManager.Settings = Settings.Instance;
            ConnectionManager.StateChanged += ConnectionManager_StateChanged;
        }

        public void Dispose()
        {
            AppModel.IsDemo = false;
            _driver.SetParameter("KeepPortOpen", false);
            _driver.SetParameter("DisconnectDevice", true);
            _driver.Close(_deviceId);
            ConnectionManager.Disconnect();
            ConnectionManager.StateChanged -= ConnectionManager_StateChanged;
            _model.CloseDataConnection();
            Directory.Delete(_dir, true);
            Settings.Instance.WiFiConnectionHost = _host;
            Settings.Instance.DatabaseFile = _file;
            Settings.Instance.Save();
        }

        private void ConnectionManager_StateChanged(object sender, StateChangedEventArgs e)
        {
            _model.ClearCache();
            _model.CloseDataConnection();
            _model.AutoCloseDBConnection = e.NewState != TcpAccessState.StandBy;
        }

        /// <summary>
        /// The terminal connects to the listening port, then the host opens the driver.
        /// </summary>
        private string Open()
        {
            var tsd = new BraroLin.IxbeNia.GalroNix.OLE.TSD(false);
            tsd.StartListening();
            ConnectionManager.Connect();
            for (int i = 0; i < 50 && (int)tsd.InitComm() != 0; i++)
                Thread.Sleep(100);
            _driver.SetParameter("KeepPortOpen", true);
            Assert.True(_driver.Open(out _deviceId), LastError());
            return _deviceId;
        }

        private string LastError()
        {
            string description;
            return _driver.GetLastError(out description) + ": " + description;
        }

        [Fact]
        public void TestsTheDeviceUploadsGoodsDownloadsScansAndClearsTheTerminal()
        {
            AppModel.IsDemo = true;
            string deviceId = Open();
            Assert.Equal(BraroLin.Barcode.BarcodeReader.SerialNumber, deviceId);
            string description, demo, error;
            Assert.True(_driver.DeviceTest(out description, out demo), LastError());
            Assert.Equal("Демо-режим", demo);
            Assert.False(_driver.UploadTable(deviceId + "X", Goods, "last"));
            Assert.NotEqual(0, _driver.GetLastError(out error));
            Assert.Contains(deviceId, error);
            Assert.Empty(_model.GetNomenclatures(10));
            _driver.SetParameter("Mode", 3);

            Assert.True(_driver.UploadTable(deviceId, Goods, "first"), LastError());
            Assert.True(_driver.UploadTable(deviceId, "<Table/>", "last"), LastError());

            Assert.Equal("Молоко. Единица измерения: л. Характеристика: 3,2%", _model.GetNomenclatureByBarcode("4600000000017").Single().Name);
            Assert.Equal("Хлеб. Серия: S7. Качество: Брак", _model.GetNomenclatureByBarcode("4600000000024").Single().Name);
            Document document = _model.GetDocuments().Single();
            Assert.Equal("Документ 1", document.DocNum);
            Assert.Equal(new[] { 2m, 1m }, document.GetRows().Select(r => r.Total).OrderByDescending(t => t).ToArray());

            _model.InsertEvent(document.GetRows()[0], _model.GetNomenclatureByBarcode("4600000000017").Single(), null, 1.5m, null, 0m);
            string downloaded;
            Assert.True(_driver.DownloadTable(deviceId, out downloaded), LastError());
            XElement record = XDocument.Parse(downloaded).Root.Elements("Record").Single();
            Assert.Equal("4600000000017", (string)record.Attribute("BarCode"));
            Assert.Equal(1.5, (double)record.Attribute("Quantity"));

            Assert.True(_driver.DoAdditionalAction("ClearData"), LastError());
            Assert.Empty(_model.GetNomenclatures(10));
            Assert.Empty(_model.GetDocuments());
        }

        /// <summary>
        /// DownloadTable as the user answers its document choice: OK with nothing checked (a warning,
        /// the dialog stays), then OK with the given items checked; or Cancel when check is null.
        /// </summary>
        private bool DownloadChoosing(int[] check, out string downloaded, out string[] items, out string[] warnings)
        {
            string[] shown = null;
            using (var boxes = new BraroLin.Tests.Client007.MessageBoxes(DialogResult.OK))
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "SelectDocumentDialog" && f.Visible);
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
                bool result = _driver.DownloadTable(_deviceId, out downloaded);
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
            Assert.True(_driver.UploadTable(deviceId, Goods.Replace("true", "false"), "last"), LastError());
            Assert.True(_driver.UploadTable(deviceId, Goods.Replace("true", "false"), "last"), LastError());
            Nomenclature milk = _model.GetNomenclatureByBarcode("4600000000017").Single();
            foreach (Document document in _model.GetDocuments())
                _model.InsertEvent(document.GetRows()[0], milk, null, document.DocNum == "Документ 1" ? 1m : 2m, null, 0m);

            string downloaded;
            string[] items, warnings;
            Assert.True(DownloadChoosing(new[] { 1 }, out downloaded, out items, out warnings), LastError());
            Assert.Equal(new[] { "Документ 1; строк: 1; всего: 1", "Документ 2; строк: 1; всего: 2" }, items);
            Assert.Equal(new[] { "Не выбрано ни одного документа!" }, warnings);
            Assert.Equal(2.0, (double)XDocument.Parse(downloaded).Root.Elements("Record").Single().Attribute("Quantity"));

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
            var expected = typeof(ManagedCelDriver).Assembly.GetType("BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Consts+ParameterNames")
                .GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Select(f => (string)f.GetValue(null)).ToArray();
            Assert.Equal(expected.OrderBy(n => n), names.OrderBy(n => n));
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
