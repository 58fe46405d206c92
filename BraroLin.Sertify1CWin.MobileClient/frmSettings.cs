/*
 * Fills five check boxes and the language box from Settings when the form loads, and writes them
 * back only from btnOK_Click. Load also creates a KeyboardNavigation with OK preselected, and
 * routes its button clicks to the same OK and Cancel handlers the buttons use. If anything in Load
 * throws, the error is logged and the form closes, so OK is never reached with half-filled
 * controls. Escape reaches frmSettings_KeyDown because KeyPreview is on.
 */
using System;
using System.Windows.Forms;
using BraroLin.Common;
using BraroLin.Common.Translation;
using log4net;

namespace BraroLin.Sertify1CWin.MobileClient
{
	/// <summary>
	/// Edits the six settings. OK writes them through the Settings setters, each of which saves
	/// on a change; Escape or "Отмена" closes and leaves them as they were.
	/// </summary>
	public partial class frmSettings : Form
	{
		ILog _log = LogManager.GetLogger("frmSettings");
		/// <summary>
		/// Stays null until Load succeeds in creating it.
		/// </summary>
		KeyboardNavigation _buttonNavigation = null;

		public frmSettings()
		{
			InitializeComponent();
			TranslationTools.TranslateForm(this);
		}

		private void frmSettings_Load(object sender, EventArgs e)
		{
			try
			{
				Program.MaximizeWindow(this);
				chkEnableQtyControl.Checked = Settings.EnableQtyControl;
				chkClearCollectedTasks.Checked = Settings.ClearCollectedTasks;
				chkDownloadOriginalDB.Checked = Settings.DownloadOriginalDB;
				chkAllowUnknownBarcodes.Checked = Settings.AllowUnknownBarcodes;
				chkAutoSaveQty.Checked = Settings.AutoSaveQty;
				txtLanguage.Text = Settings.Language;

				_buttonNavigation = new KeyboardNavigation(this);
				_buttonNavigation.ButtonClick += new EventHandler<ButtonClickEventArgs>(ButtonNavigation_ButtonClick);
				_buttonNavigation.SelectButton(btnOK);
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmSettings.frmSettings_Load", ex);
				Close();
			}
		}

		private void ButtonNavigation_ButtonClick(object sender, ButtonClickEventArgs e)
		{
			if (e.Button == btnOK)
				btnOK_Click(btnOK, EventArgs.Empty);
			if (e.Button == btnCancel)
				btnCancel_Click(btnCancel, EventArgs.Empty);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// The settings are written one at a time. If one setter throws, the settings
				// before it are already saved, the rest are not, and the form stays open.
				Settings.EnableQtyControl = chkEnableQtyControl.Checked;
				Settings.ClearCollectedTasks = chkClearCollectedTasks.Checked;
				Settings.DownloadOriginalDB = chkDownloadOriginalDB.Checked;
				Settings.AllowUnknownBarcodes = chkAllowUnknownBarcodes.Checked;
				Settings.AutoSaveQty = chkAutoSaveQty.Checked;
				// The language pack is loaded at start, so a new language shows from the next start.
				string language = txtLanguage.Text.Trim();
				// A blank entry such as "  " trims to length 0 and falls back to
				// Settings.Consts.NeutralLanguage, so this form never stores an empty language.
				Settings.Language = language.Length > 0 ? language : Settings.Consts.NeutralLanguage;
				_log.Info("Настройки сохранены.");
				Close();
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmSettings.btnOK_Click", ex);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void frmSettings_KeyDown(object sender, KeyEventArgs e)
		{
			// Only a plain Escape closes the form; Escape with Shift or Ctrl does nothing here.
			if ((e.KeyCode == Keys.Escape) && (e.Modifiers == Keys.None))
				Close();
		}
	}
}
