using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;
using BraroLin.IxbeNia.GalroNix.OLE;
using Xunit;

namespace BraroLin.Tests.P005
{
    /// <summary>
    /// The Wi-Fi link: 001's TSD listening on this machine, as the host starts it, and 005's
    /// ConnectionManager connected to it (WiFiConnectionHost points at this machine).
    /// </summary>
    [Collection("P005")]
    public class ClientLinkTests : IDisposable, IAsyncEvent
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p005_" + Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<string> _hostEvents = new BlockingCollection<string>();
        private readonly List<TcpAccessState> _states = new List<TcpAccessState>();
        private AppModel _model;

        public ClientLinkTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            ConnectionManager.StateChanged -= ConnectionManager_StateChanged;
            _model.CloseDataConnection();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// What MainForm does on a state change of the link.
        /// </summary>
        private void ConnectionManager_StateChanged(object sender, StateChangedEventArgs e)
        {
            _states.Add(e.NewState);
            _model.ClearCache();
            _model.CloseDataConnection();
            _model.AutoCloseDBConnection = e.NewState != TcpAccessState.StandBy;
        }

        [Fact]
        public void ThePcReadsAndReplacesTheClientsDatabaseAndGetsItsEvents()
        {
            // WriteTask saves the settings: the stored ones are put back at the end.
            Settings.Instance.Reload();
            string host = Settings.Instance.WiFiConnectionHost, file = Settings.Instance.DatabaseFile;
            Settings.Instance.DatabaseFile = Path.Combine(_dir, "GalroNix.sdf");
            DataLayer.CreateDatabase(Settings.Instance.ConnectionString);
            _model = new AppModel(Settings.Instance.ConnectionString);
            _model.InsertNomenclature("4600000000017", "Молоко", 50m, "M1");

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TSD tsd = new TSD(false);
            ((IInitDone)tsd).Init(this);
            tsd.Port = port;
            tsd.StartListening();
            Settings.Instance.WiFiConnectionHost = "127.0.0.1:" + port;
            ConnectionManager.Settings = Settings.Instance;
            ConnectionManager.StateChanged += ConnectionManager_StateChanged;
            ConnectionManager.Connect();
            try
            {
                Assert.True(ConnectionManager.IsConnected && ConnectionManager.IsConnectionAlive);
                for (int i = 0; i < 50 && tsd.InitComm() != 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(0, (int)tsd.InitComm());
                Assert.False(tsd.IsDemo);
                Assert.Equal(BarcodeReader.SerialNumber, tsd.SerialNumber);
                Assert.Equal(0, (int)tsd.LinkTest());
                Assert.Equal(BarcodeReader.CurrentReader.Model.ToString(), tsd.TerminalModel);
                Assert.True(tsd.AvailableMemory > 0);
                tsd.TerminalTagText = "Склад 1";
                Assert.Equal("Склад 1", tsd.TerminalTagText);
                Settings.Instance.Mode = Modes.Revaluation;
                Settings.Instance.TranslateUnits = false;
                Assert.NotEqual(0, (int)tsd.WriteTask("19"));
                Assert.Equal(0, (int)tsd.WriteTask("11"));
                Assert.Equal(Modes.BarcodeQuantity, Settings.Instance.Mode);
                Assert.True(Settings.Instance.TranslateUnits);

                Assert.Equal(0, (int)tsd.ReadAll());
                tsd.SetCurrentTable("Nomenclature");
                Assert.Equal(1, tsd.RecordCount);
                tsd.MoveToRecord(1);
                Assert.Equal("Молоко", tsd.GetField("Name"));

                tsd.AddRecord();
                tsd.SetField("Barcode", "4600000000024");
                tsd.SetField("Name", "Хлеб");
                Assert.Equal(0, (int)tsd.WriteAll());
                Assert.Equal(new[] { TcpAccessState.ReadingDB, TcpAccessState.StandBy, TcpAccessState.WritingDB, TcpAccessState.StandBy }, _states.ToArray());
                Nomenclature bread = _model.GetNomenclatureByBarcode("4600000000024").Single();
                Assert.Equal("Хлеб", bread.Name);

                _model.InsertEvent(null, bread, null, 2.5m, null, 0m);
                string data;
                Assert.True(_hostEvents.TryTake(out data, 10000));
                Assert.StartsWith("4600000000024\r\n", data);
                Assert.Contains("2.5", data.Replace(',', '.'));
            }
            finally
            {
                tsd.CloseComm();
                ConnectionManager.Disconnect();
                tsd.StopListening();
                ((IInitDone)tsd).Done();
                Settings.Instance.WiFiConnectionHost = host;
                Settings.Instance.DatabaseFile = file;
                Settings.Instance.Save();
            }
        }

        void IAsyncEvent.ExternalEvent(string source, string message, string data)
        {
            if (message == "EventNotify")
                _hostEvents.Add(data);
        }

        void IAsyncEvent.SetEventBufferDepth(int depth)
        {
        }

        void IAsyncEvent.GetEventBufferDepth(ref int depth)
        {
        }

        void IAsyncEvent.CleanBuffer()
        {
        }
    }
}
