using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BraroLin.IxbeNia.GalroNix.Client;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;
using BraroLin.IxbeNia.GalroNix.OLE;

namespace BraroLin.Tests.P005
{
    /// <summary>
    /// 005's client as the terminal of the PC on this machine: a new database of its own, MainForm's
    /// handling of the link's state changes, and the stored settings put back at the end (the PC's
    /// WriteTask saves them).
    /// </summary>
    internal sealed class LinkedClient : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p005_" + Guid.NewGuid().ToString("N"));
        private readonly string _host, _file;
        public readonly AppModel Model;
        public readonly List<TcpAccessState> States = new List<TcpAccessState>();

        public LinkedClient()
        {
            Directory.CreateDirectory(_dir);
            Settings.Instance.Reload();
            _host = Settings.Instance.WiFiConnectionHost;
            _file = Settings.Instance.DatabaseFile;
            Settings.Instance.DatabaseFile = Path.Combine(_dir, "GalroNix.sdf");
            DataLayer.CreateDatabase(Settings.Instance.ConnectionString);
            Model = new AppModel(Settings.Instance.ConnectionString);
            ConnectionManager.Settings = Settings.Instance;
            ConnectionManager.StateChanged += ConnectionManager_StateChanged;
        }

        /// <summary>
        /// Connects to the PC listening at host and waits until its TSD takes the terminal on.
        /// </summary>
        public void Connect(string host, TSD tsd)
        {
            Settings.Instance.WiFiConnectionHost = host;
            ConnectionManager.Connect();
            for (int i = 0; i < 50 && tsd.InitComm() != 0; i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// What MainForm does on a state change of the link.
        /// </summary>
        private void ConnectionManager_StateChanged(object sender, StateChangedEventArgs e)
        {
            States.Add(e.NewState);
            Model.ClearCache();
            Model.CloseDataConnection();
            Model.AutoCloseDBConnection = e.NewState != TcpAccessState.StandBy;
        }

        public void Dispose()
        {
            ConnectionManager.Disconnect();
            ConnectionManager.StateChanged -= ConnectionManager_StateChanged;
            Model.CloseDataConnection();
            Directory.Delete(_dir, true);
            Settings.Instance.WiFiConnectionHost = _host;
            Settings.Instance.DatabaseFile = _file;
            Settings.Instance.Save();
        }
    }
}
