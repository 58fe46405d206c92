/*
 * Runs the application's main menu window. On load it starts a splash window on its own thread,
 * checks the license (falling back to a license dialog and demo mode), applies the user's barcode
 * symbology choices to the reader, creates the database file if it is missing, and subscribes to
 * ConnectionManager events. Each menu button opens a modal dialog that shares one AppModel, then
 * refreshes the button states and cleans the model's cache. Connection events may arrive off the
 * UI thread, so their handlers re-post themselves with BeginInvoke before touching controls. On
 * closing, the symbology states kept in DefaultSymbologyState are written back to the reader.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using log4net;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using System.IO;
using BraroLin.Licensing;
using System.Threading;
using BraroLin.Common.Translation;
using BraroLin.Common;
using BraroLin.Logging.Circular;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;
using BraroLin.IxbeNia.GalroNix.OLE.TerminalAccess;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    public partial class MainForm : Form
    {
        ILog _log = LogManager.GetLogger("MainForm");

        /// <summary>
        /// Shared by every child dialog and by the connection handlers; it is created in
        /// MainForm_Load, so nothing that uses it may run before the form has loaded.
        /// </summary>
        AppModel model;

        /// <summary>
        /// Passed to the SplashForm constructor as its update interval in milliseconds.
        /// </summary>
        private const int kSplashUpdateInterval_ms = 200;
        private const int kMinAmountOfSplashTime_ms = 8000;

        private KeyboardNavigation _buttonNavigation;

        /// <summary>
        /// Static because StartSplash assigns it on the splash thread while MainForm_Load polls it
        /// on the UI thread; CloseSplash sets it back to null.
        /// </summary>
        private static SplashForm splash = null;

        public MainForm()
        {
            InitializeComponent();

            // The designer placeholder texts are cleared before translation; MainForm_Load fills
            // in the version later, and the connection handlers fill in the state label.
            lblVer.Text = String.Empty;
            lblConnectionState.Text = String.Empty;
            TranslationTools.TranslateForm(this);
            FontCache.SetFontDeep(this);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {

            System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            // Only the width is taken from the primary screen here; Program.MaximizeWindow is
            // called later in the load.
            this.Width = r.Width;

            // The splash runs its own message loop through Application.Run on this thread, so it
            // keeps repainting while the rest of the load blocks the UI thread.
            Thread thread = new Thread(StartSplash);
            thread.Start();

            model = new AppModel(Settings.Instance.ConnectionString);


            // Waits in 50 ms steps until the splash thread has assigned the field, because
            // splash.SetText is called right after.
            while (splash == null)
                System.Threading.Thread.Sleep(50);

            splash.SetText(TranslationTools.Translate("Инициализация сканера..."));
            bool valid = false;
            try
            {
                // An exception during the check is logged and counted the same as an invalid
                // license.
                valid = LicenseVerifier.IsValidLicense();
            }
            catch (Exception ex)
            {
                valid = false;
                _log.Error(TranslationTools.Translate("Ошибка проверки лицензии"), ex);
            }

            if (!valid)
            {
                _log.Error(TranslationTools.Translate("Лицензия не прошла проверку."));
                // Invalid license
                AppModel.IsDemo = true;

                // Only OK lets startup continue in demo mode; any other result closes the splash
                // and this form and returns before the reader, database and connection setup run.
                using (LicenseForm lf = new LicenseForm())
                {
                    var dlgRes = lf.ShowDialog();
                    if (dlgRes != DialogResult.OK)
                    {
                        CloseSplash();
                        this.Close();
                        return;
                    }
                }
                // The window title is prefixed with the demo label, e.g. DemoLabel + "IXBENIA
                // Standart".
                this.Text = AppModel.DemoLabel + this.Text;
            }

            BarcodeReader.InitializeReader();
            
            foreach (var sym in Settings.Instance.UserSymbologyState)
            {
                // Если в словаре стандартных настроек символики в сканере нет такого типа, то после инициализации 
                // сохраняем в словарь.
                if (!Settings.Instance.DefaultSymbologyState.ContainsKey(sym.Key))
                {
                    Settings.Instance.DefaultSymbologyState[sym.Key] = BarcodeReader.CurrentReader.Symbologies[sym.Key].Enabled;
                }


                // The reader's own value is captured into DefaultSymbologyState above before the
                // user's value is applied here, and only the first time a key is seen. For
                // example, if the reader starts with a symbology enabled and the user chose false,
                // true is stored as the default, the reader is set to false, and MainForm_Closing
                // sets it back to true.
                BarcodeReader.CurrentReader.Symbologies[sym.Key].Enabled = sym.Value;
            }

            BarcodeReader.AddTransformation(new GS1HriTransformation());

            _buttonNavigation = new KeyboardNavigation(this);
            _buttonNavigation.ButtonClick += ButtonNavigation_ButtonClick;
            // Keyboard navigation starts on the first button.
            _buttonNavigation.SelectButton(0);


            // The database is created only when the file is absent; its parent directory is
            // created first if it does not exist.
            if (!System.IO.File.Exists(Settings.Instance.DatabaseFile))
            {
                splash.SetText(TranslationTools.Translate("Создание базы данных..."));
                if (!Directory.Exists(Path.GetDirectoryName(Settings.Instance.DatabaseFile)))
                    Directory.CreateDirectory(Path.GetDirectoryName(Settings.Instance.DatabaseFile));

                DataLayer.CreateDatabase(Settings.Instance.ConnectionString);
            }

            // Version
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            String s = string.Format("{0}.{1}.{2} rev {3}", version.Major, version.Minor, version.Build, version.Revision);
            lblVer.Text = string.Format(TranslationTools.Translate("Версия {0}"), s);

            // Connection

            ConnectionManager.Settings = Settings.Instance;
            // These handlers can be raised from another thread; each one marshals itself onto the
            // UI thread.
            ConnectionManager.ConnectionEstablished += new EventHandler(ConnectionManager_ConnectionEstablished);
            ConnectionManager.ConnectionClosed += ConnectionManager_ConnectionClosed;
            ConnectionManager.StateChanged += ConnectionManager_StateChanged;
            Program.MaximizeWindow(this);

            // The splash closes only after all setup is done, and the reader trigger is then
            // disabled.
            CloseSplash();
            BarcodeReader.CurrentReader.EnableTrigger(false);

            // Sets the initial button states, which queries the model's event count.
            ReenableButtons();

            // Closes the model's data connection at the end of the load, after ReenableButtons has
            // used it.
            model.CloseDataConnection();
        }

        /// <summary>
        /// Entry point of the splash thread; it returns only when the splash form's message loop
        /// ends.
        /// </summary>
        private static void StartSplash()
        {
            splash = new SplashForm(kSplashUpdateInterval_ms);
            Application.Run(splash);
        }

        private void CloseSplash()
        {
            if (splash == null) return;

            // KillMe is invoked on the splash's own thread because that thread owns the form. The
            // null check makes repeated calls harmless, for example after a license failure
            // followed by MainForm_Closing.
            splash.Invoke(new EventHandler(splash.KillMe));
            splash.Dispose();
            splash = null;
        }

        /// <summary>
        /// Maps a button chosen by keyboard navigation to the same handler a click would run,
        /// passing EventArgs.Empty.
        /// </summary>
        private void ButtonNavigation_ButtonClick(object sender, ButtonClickEventArgs e)
        {
            if (e.Button == dataAcquisitionButton)
            {
                this.dataAcquisitionButton_Click(dataAcquisitionButton, EventArgs.Empty);
            }
            else if (e.Button == editButton)
            {
                this.editButton_Click(editButton, EventArgs.Empty);
            }
            else if (e.Button == settingsButton)
            {
                this.settingsButton_Click(settingsButton, EventArgs.Empty);
            }
            else if (e.Button == btnConnectViaWiFi)
            {
                this.btnConnectViaWiFi_Click(btnConnectViaWiFi, EventArgs.Empty);
            }
            else if (e.Button == dataExchangeButton)
            {
                this.DataExchangeButton_Click(dataExchangeButton, EventArgs.Empty);
            }

        }

        private void dataAcquisitionButton_Click(object sender, EventArgs e)
        {
            Nomenclature partNomenclature = null;
            bool cancel = false;

            _buttonNavigation.SelectButton(dataAcquisitionButton);
            // Every menu handler reloads the settings before opening its dialog, so Mode and other
            // values reflect any changes saved since the last reload.
            Settings.Instance.Reload();
            // In PartNumbers mode the part-number picker reopens after each acquisition until it
            // is cancelled. In other modes the body runs once and partNomenclature stays null.
            do
            {
                cancel = false;
                if (Settings.Instance.Mode == Modes.PartNumbers)
                {
                    using (PartNumberForm partNumberForm = new PartNumberForm(model))
                    {
                        partNumberForm.Owner = this;
                        cancel = partNumberForm.ShowDialog() != DialogResult.OK;
                        partNomenclature = partNumberForm.PartNomenclature;
                        // A dialog that returns OK but leaves no nomenclature selected is also
                        // treated as a cancel, which ends the loop.
                        if (partNomenclature == null)
                        {
                            cancel = true;
                        }
                    }

                }

                if (!cancel)
                {
                    using (DataAcquisitionForm dataAcquisitionForm = new DataAcquisitionForm(model))
                    {
                        dataAcquisitionForm.PartNomenclature = partNomenclature;
                        dataAcquisitionForm.Owner = this;
                        dataAcquisitionForm.ShowDialog();
                    }
                }

            } while (cancel == false && Settings.Instance.Mode == Modes.PartNumbers);



            // Runs once after the loop ends, whichever mode was used.
            ReenableButtons();
            // очистить кэш
            model.CleanUpCache();
        }
        private void DataExchangeButton_Click(object sender, EventArgs e)
        {
            _buttonNavigation.SelectButton(dataExchangeButton);
            
            Settings.Instance.Reload();
            using (DataExchangeForm dataExchangeForm = new DataExchangeForm(model))
            {
                dataExchangeForm.Owner = this;
                dataExchangeForm.ShowDialog();
            }

            ReenableButtons();

            model.CleanUpCache();
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            _buttonNavigation.SelectButton(settingsButton);
            Settings.Instance.Reload();
            using (SettingsForm settingsForm = new SettingsForm(model))
            {
                settingsForm.Owner = this;
                settingsForm.ShowDialog();
            }
            ReenableButtons();

            model.CleanUpCache();
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            _buttonNavigation.SelectButton(editButton);
            Settings.Instance.Reload();
            // With no events recorded, the handler returns at once, without opening the editor,
            // re-enabling the buttons or cleaning the cache.
            if (model.GetEventsCount() == 0)
                return;

            using (EditForm editForm = new EditForm(model))
            {
                editForm.Owner = this;
                editForm.ShowDialog();
            }
            ReenableButtons();

            model.CleanUpCache();
        }

        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
            CloseSplash();
            // Restores every symbology recorded at startup to the reader's own original value.
            foreach (var sym in Settings.Instance.DefaultSymbologyState)
            {
                BarcodeReader.CurrentReader.Symbologies[sym.Key].Enabled = sym.Value;
            }
        }

        /// <summary>
        /// Acts as a toggle. A live connection is dropped and the method returns. A connection that
        /// exists but is not alive is dropped and then reopened. With no connection, it simply
        /// connects. Disconnect errors are ignored, while connect errors are logged and shown in a
        /// message box.
        /// </summary>
        private void btnConnectViaWiFi_Click(object sender, EventArgs e)
        {
            _buttonNavigation.SelectButton(btnConnectViaWiFi);
            Settings.Instance.Reload();
            if (ConnectionManager.IsConnected)
            {
                if (ConnectionManager.IsConnectionAlive)
                {
                    try
                    {
                        ConnectionManager.Disconnect();
                    }
                    catch
                    {
                    }

                    return;
                }
                try
                {
                    ConnectionManager.Disconnect();
                }
                catch
                {
                }
            }
            try
            {
                ConnectionManager.Connect();
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка подключения.", ex);
                MessageBox.Show(TranslationTools.Translate("Ошибка подключения."), TranslationTools.Translate("Подключение"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

            }
        }

        private void ReenableButtons()
        {
            // When the connection is alive, the edit, settings and exchange buttons are all
            // disabled. Otherwise settings and exchange are enabled, and edit is enabled only if
            // the model has at least one event. The acquisition and connect buttons are never
            // changed here.
            var connectionAlive = ConnectionManager.IsConnected && ConnectionManager.IsConnectionAlive;
            bool showEditButton = false;
            if (!connectionAlive)
                showEditButton = model.GetEventsCount() > 0;

            editButton.Enabled = connectionAlive ? false : showEditButton;
            settingsButton.Enabled = !connectionAlive;
            dataExchangeButton.Enabled = !connectionAlive;
        }


        private void ConnectionManager_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<StateChangedEventArgs>(ConnectionManager_StateChanged),
                    new object[] { sender, e });

                return;
            }
            // During ReadingDB and WritingDB, the model's cache is cleared, its data connection is
            // closed and AutoCloseDBConnection is set to true. StandBy sets AutoCloseDBConnection
            // back to false.
            switch (e.NewState)
            {
                case TcpAccessState.StandBy:
                    ShowConnectionState(TranslationTools.Translate("Соединение установлено."));

                    // The cache and connection are reset again only when returning from WritingDB;
                    // returning from ReadingDB leaves them as they are.
                    if (e.OldState == TcpAccessState.WritingDB)
                    {
                        model.ClearCache();
                        model.CloseDataConnection();
                    }
                    model.AutoCloseDBConnection = false;
                    break;
                case TcpAccessState.ReadingDB:
                    model.ClearCache();
                    model.CloseDataConnection();
                    model.AutoCloseDBConnection = true;
                    ShowConnectionState(TranslationTools.Translate("Чтение базы данных..."));
                    break;
                case TcpAccessState.WritingDB:
                    model.ClearCache();
                    model.CloseDataConnection();
                    model.AutoCloseDBConnection = true;
                    ShowConnectionState(TranslationTools.Translate("Запись базы данных..."));
                    break;
            }
        }

        private void ShowConnectionState(String text)
        {
            lblConnectionState.Text = text;
            lblConnectionState.Visible = true;
        }

        private void ConnectionManager_ConnectionClosed(object sender, ConnectionClosedEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new EventHandler<ConnectionClosedEventArgs>(ConnectionManager_ConnectionClosed),
                        new object[] { sender, e });

                    return;
                }
                btnConnectViaWiFi.Text = TranslationTools.Translate("Установить соединение");

                // With an error the label reports an interrupted connection. On a normal close it
                // reports a finished connection and also calls Disconnect.
                if (e.Error != null)
                    lblConnectionState.Text = TranslationTools.Translate("Соединение прервано.");
                else
                {
                    lblConnectionState.Text = TranslationTools.Translate("Соединение завершено.");
                    ConnectionManager.Disconnect();
                }
                ReenableButtons();
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure here never reaches the message
                // loop that runs the posted call.
                _log.Error("Ошибка в ConnectionManager_ConnectionClosed:", ex);
            }

        }
        private void ConnectionManager_ConnectionEstablished(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(ConnectionManager_ConnectionEstablished),
                    new object[] { sender, e });

                return;
            }
            // The connect button's caption switches to the disconnect text, matching the toggle in
            // btnConnectViaWiFi_Click.
            btnConnectViaWiFi.Text = TranslationTools.Translate("Отключиться");
            lblConnectionState.Text = TranslationTools.Translate("Соединение установлено.");
            lblConnectionState.Visible = true;

            ReenableButtons();
        }
    }

}
