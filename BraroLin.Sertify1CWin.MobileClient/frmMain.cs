/*
 * Main menu of the terminal application. Load verifies the license first and closes the menu if it
 * fails; otherwise it shows the assembly version, resets the shared exchange state, registers
 * itself as Common.MainForm and sets up keyboard navigation whose clicks reach the same handlers
 * as taps. Barcode reader setup is deferred to a one-shot timer started from Load. Data collection
 * opens a non-modal collecting form and hides the menu, while data exchange and settings are modal
 * dialogs owned by the menu.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using BraroLin.Barcode;
using BraroLin.Common;
using BraroLin.Common.Translation;
using BraroLin.Licensing;
using Microsoft.Win32;
using BraroLin.Sertify1CWin.Common;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using log4net;

namespace BraroLin.Sertify1CWin.MobileClient
{
	public partial class frmMain : Form
	{
		ILog _log = LogManager.GetLogger("frmMain");
		public frmMain()
		{
			InitializeComponent();
			TranslationTools.TranslateForm(this, new Control[] { lblVer });
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			bool isLicenseValid = false;
			try
			{
				// Any exception from the verifier counts as an invalid license.
				isLicenseValid = LicenseVerifier.IsValidLicense();
			}
			catch (Exception ex)
			{
				isLicenseValid = false;
				_log.Error(TranslationTools.Translate("Лицензия не прошла проверку."), ex);
			}
			
			if (!isLicenseValid)
			{
				_log.Error(TranslationTools.Translate("Лицензия не прошла проверку."));
				MessageBox.Show(TranslationTools.Translate("Нет лицензии!"), TranslationTools.Translate("Ошибка"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				// Returning before the timer is enabled means the barcode reader is never
				// initialized when the license check fails.
				Close();
				return;
			}

			// The 1 ms timer can only fire once the message loop runs after Load returns, so
			// reader setup happens after the menu is prepared.
			tmrInitReader.Enabled = true;

			Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
			string version = string.Format("{0}.{1}.{2} rev {3}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision);
			lblVer.Text = string.Format(TranslationTools.Translate("Версия {0}"), version);
			
			// Starts with no exchange screen waiting; frmDataExchange moves the state to Ready
			// when it opens.
			Common.ExchangeState = DataExchangeState.Unready;

			try
			{
				_log.Info("Приложение запущено.");
				Common.MainForm = this;
				Program.MaximizeWindow(this);

				_buttonNavigation = new KeyboardNavigation(this);
				_buttonNavigation.ButtonClick += new EventHandler<BraroLin.Common.ButtonClickEventArgs>(ButtonNavigation_ButtonClick);

				// Selects the first button so keyboard navigation has a starting point.
				_buttonNavigation.SelectButton(0);
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmMain.frmMain_Load", ex);
				Close();
			}
		}

		KeyboardNavigation _buttonNavigation = null;
		/// <summary>
		/// Keyboard activation goes through the same click handlers as tapping, so both paths
		/// behave identically.
		/// </summary>
		private void ButtonNavigation_ButtonClick(object sender, ButtonClickEventArgs e)
		{
			if (e.Button == btnCollectData)
				btnCollectData_Click(btnCollectData, EventArgs.Empty);
			if (e.Button == btnDataExchange)
				btnDataExchange_Click(btnDataExchange, EventArgs.Empty);
			if (e.Button == btnSettings)
				btnSettings_Click(btnSettings, EventArgs.Empty);
		}

		private void btnCollectData_Click(object sender, EventArgs e)
		{
			try
			{
				_buttonNavigation.SelectButton(btnCollectData);
				
				var connection = Common.OpenDBConnection();

				var DL = new DataLayer(connection);

				// With unknown barcodes allowed, collection may start without tasks; otherwise an
				// empty task list stops here and the DataLayer is disposed.
				if (!Settings.AllowUnknownBarcodes)
				{
					bool hasTasks = false;
					Performance.MeasureOneToDebugConsole("DataLayer.HasTasks", delegate() {
						hasTasks = DL.HasTasks();
					});
					if (!hasTasks)
					{
						MessageBox.Show(TranslationTools.Translate("Нет заданий для выполнения."), TranslationTools.Translate("Сбор данных"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						DL.Dispose();
						btnCollectData.Focus();
						return;
					}
				}

				// DL is not disposed on this path; it is handed to whichever collecting form
				// opens, chosen by whether item ids are present.
				if (DL.ItemIdPresented())
				{
					CollectingByItemIdForm form = new CollectingByItemIdForm(DL);
					form.Show();
				}
				else
				{
					frmCollecting form = new frmCollecting(DL);
					form.Show();
				}
				// The menu hides while the non-modal collecting form is shown.
				Hide();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmMain.btnCollectData_Click", ex);
			}
		}

		private void btnDataExchange_Click(object sender, EventArgs e)
		{
			try
			{
				_buttonNavigation.SelectButton(btnDataExchange);
				// ShowDialog blocks until the exchange screen closes; the using block then
				// disposes it.
				using (frmDataExchange form = new frmDataExchange())
				{
					form.Owner = this;
					form.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmMain.btnDataExchange_Click", ex);
			}
		}

		private void btnSettings_Click(object sender, EventArgs e)
		{
			try
			{
				_buttonNavigation.SelectButton(btnSettings);
				using (frmSettings form = new frmSettings())
				{
					form.Owner = this;
					form.ShowDialog();
					btnSettings.Focus();
				}
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmMain.btnSettings_Click", ex);
			}
		}

		private void frmMain_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Escape) && (e.Modifiers == Keys.None))
				Close();
		}

		private void frmMain_Closed(object sender, EventArgs e)
		{
			_log.Info("Приложение закрыто.");
		}

		private void tmrInitReader_Tick(object sender, EventArgs e)
		{
			try
			{
				// Disabled first so the setup runs only once, even if initialization throws.
				tmrInitReader.Enabled = false;
				BarcodeReader.InitializeReader();
				// Stores the reader's serial number in the shared Common values.
				Common.SetValue("TerminalSN", BarcodeReader.CurrentReader.SerialNumber);

				// A failure while enabling symbologies is swallowed, so those after the failing
				// one stay as they were, but the GS1 transformation is still added.
				try
				{
					BarcodeReader.CurrentReader.Symbologies[Symbology.CodeGS1_128].Enabled = true;
					BarcodeReader.CurrentReader.Symbologies[Symbology.Code39].Enabled = true;
					BarcodeReader.CurrentReader.Symbologies[Symbology.Code128].Enabled = true;
					BarcodeReader.CurrentReader.Symbologies[Symbology.Interleaved2of5].Enabled = true;
					BarcodeReader.CurrentReader.Symbologies[Symbology.DataMatrix].Enabled = true;
				}
				catch { }

				BarcodeReader.AddTransformation(new GS1HriTransformation());

			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmDataExchange.tmrInitReader_Tick", ex);
			}

		}
	}
}
