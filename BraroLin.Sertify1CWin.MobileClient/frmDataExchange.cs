/*
 * Shows a waiting screen while the terminal exchanges data with 1C, driven by a shared exchange
 * state in Common that other code moves between Ready, in-progress and done values. Load marks the
 * state Ready and empties the DownloadedDBNumbers list. A one-second timer then polls the state
 * and updates the label only when it changes. When a done state arrives, the download list is
 * consumed and, if tasks were collected, collected data may be cleared. Closing asks for
 * confirmation during an in-progress state and resets the state to Unready, which also stops the
 * timer from being re-armed.
 */
using System;
using System.Windows.Forms;
using BraroLin.Common;
using BraroLin.Common.Translation;
using Microsoft.Win32;
using BraroLin.Sertify1CWin.Common;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using System.Data.SqlServerCe;
using log4net;

namespace BraroLin.Sertify1CWin.MobileClient
{
	public partial class frmDataExchange : Form
	{
		ILog _log = LogManager.GetLogger("frmDataExchange");
		public frmDataExchange()
		{
			InitializeComponent();
			TranslationTools.TranslateForm(this, new Control[] { lblText });
		}

		private void frmDataExchange_Load(object sender, EventArgs e)
		{
			try
			{
				Program.MaximizeWindow(this);
				lblText.Text = TranslationTools.Translate("Готов для обмена данными с 1C.") + "\r\n\r\n" +
					TranslationTools.Translate("Дождитесь завершения операции или нажмите Escape, чтобы прервать ожидание.");
				Common.ExchangeState = DataExchangeState.Ready;
				_log.Info("Обмен данными начат.");

				// Starts this screen's session with an empty download list, so only downloads
				// recorded while it is open make the done branch consider clearing collected data.
				Common.SetValue("DownloadedDBNumbers", string.Empty);
			}
			catch (Exception ex)
			{
				// A failed setup closes the screen; the Closing handler then resets the shared
				// state to Unready.
				LocalLog.HandleException(_log, "frmDataExchange.frmDataExchange_Load", ex);
				Close();
			}
		}

		/// <summary>
		/// Last state the timer acted on; it starts as Unready so the Ready state set in Load
		/// counts as a change on the first tick and shows the ready text.
		/// </summary>
		DataExchangeState _lastState = DataExchangeState.Unready;
		/// <summary>
		/// Set once a close has really gone through (not cancelled), so the tick's finally block no
		/// longer re-enables the timer.
		/// </summary>
		bool _closed = false;

		private void tmrCheckForCompleted_Tick(object sender, EventArgs e)
		{
			try
			{
				DataExchangeState newState = Common.ExchangeState;

				// Only transitions are handled: a state that stays DownloadInProgress across five
				// ticks rewrites the label once. If an exception is thrown before _lastState is
				// updated, the same transition is retried on the next tick.
				if (newState == _lastState)
					return;

				if (newState == DataExchangeState.DownloadInProgress)
					lblText.Text = TranslationTools.Translate("Подождите, идёт загрузка данных из терминала в 1C…") + "\r\n\r\n" +
						TranslationTools.Translate("Дождитесь завершения операции или нажмите Escape, чтобы прервать ожидание.");
				if (newState == DataExchangeState.UploadInProgress)
					lblText.Text = TranslationTools.Translate("Подождите, идёт выгрузка данных из 1C в терминал…") + "\r\n\r\n" +
						TranslationTools.Translate("Дождитесь завершения операции или нажмите Escape, чтобы прервать ожидание.");
				if (newState == DataExchangeState.DeleteInProgress)
					lblText.Text = TranslationTools.Translate("Подождите, идёт удаление данных в таблице…") + "\r\n\r\n" +
						TranslationTools.Translate("Дождитесь завершения операции или нажмите Escape, чтобы прервать ожидание.");

				if (newState == DataExchangeState.DownloadDone || newState == DataExchangeState.UploadDone || newState == DataExchangeState.TransmissionDone || newState == DataExchangeState.DeleteDone)
				{
					if (newState == DataExchangeState.DownloadDone)
					{
						_log.Info("Загрузка данных из терминала в 1C завершена.");
						lblText.Text = TranslationTools.Translate("Загрузка данных из терминала в 1C завершена.") + "\r\n\r\n" +
						TranslationTools.Translate("Нажмите Escape для возврата в главное меню.");
					}
					if (newState == DataExchangeState.UploadDone)
					{
						_log.Info("Выгрузка данных из 1C в терминал завершена.");
						lblText.Text = TranslationTools.Translate("Выгрузка данных из 1C в терминал завершена.") + "\r\n\r\n" +
						TranslationTools.Translate("Нажмите Escape для возврата в главное меню.");
					}
					if (newState == DataExchangeState.DeleteDone)
					{
						_log.Info("Удаление данных на терминале завершено.");
						lblText.Text = TranslationTools.Translate("Удаление данных на терминале завершено.") + "\r\n\r\n" +
						TranslationTools.Translate("Нажмите Escape для возврата в главное меню.");
					}
					if (newState == DataExchangeState.TransmissionDone)
					{
						_log.Info("Обмен данными с 1C завершен.");
						lblText.Text = TranslationTools.Translate("Обмен данными с 1C завершен.") + "\r\n\r\n" +
						TranslationTools.Translate("Нажмите Escape для возврата в главное меню.");
					}
					
					// The list is read and then reset, so the clearing step is offered once per
					// done transition rather than again on a later one.
					string downloadedDBs  = (string)Common.GetValue("DownloadedDBNumbers", string.Empty);
					Common.SetValue("DownloadedDBNumbers", string.Empty);

					SqlCeConnection connection = Common.OpenDBConnection();
					using (DataLayer DL = new DataLayer(connection))
					{
						// A null or empty list means nothing was downloaded and the database query
						// is skipped; otherwise the timed HasCollectedTasks call has the final
						// say.
						bool hasCollectedTasks = downloadedDBs != null && downloadedDBs.Length > 0;
						if (hasCollectedTasks)
							Performance.MeasureOneToDebugConsole("DataLayer.HasCollectedTasks",
								delegate()
								{
									hasCollectedTasks = hasCollectedTasks && DL.HasCollectedTasks();
								}
							);

						if (hasCollectedTasks)
						{
							// The timer is stopped while the dialog is open so no further tick
							// runs meanwhile; the finally block re-arms it afterwards.
							tmrCheckForCompleted.Enabled = false;
							// With Settings.ClearCollectedTasks set, no question is asked and the
							// data is cleared; otherwise the user must answer Yes.
							if (Settings.ClearCollectedTasks ||
								MessageBox.Show(TranslationTools.Translate("Очистить собранные данные?"),
								TranslationTools.Translate("Очистка базы данных"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
							{
								string[] DBs = downloadedDBs.Split(new char[] { ',' });
								foreach (string i in DBs)
									Performance.MeasureOneToDebugConsole("DataLayer.ClearCollectedData",
										delegate()
										{
											DL.ClearCollectedData();
										}
									);
							}
						}
					}
				}
				else
				{
					if (Common.ExchangeState == DataExchangeState.Ready)
					{
						lblText.Text = TranslationTools.Translate("Готов для обмена данными с 1C.") + "\r\n\r\n" +
						TranslationTools.Translate("Дождитесь завершения операции или нажмите Escape, чтобы прервать ожидание.");
						_log.Info("Готов для обмена данными с 1C.");
					}
				}
				_lastState = newState;
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmDataExchange.tmrCheckForCompleted_Tick", ex);
			}
			finally
			{
				// Re-arms after every tick, including the path that disabled it for the dialog,
				// unless Closing has marked the form closed.
				if (!_closed)
					tmrCheckForCompleted.Enabled = true;
			}
		}

		private void frmDataExchange_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyPreview is on, so Escape reaches the form whichever control has focus; Escape
			// combined with Shift, Ctrl or Alt is ignored.
			if ((e.KeyCode == Keys.Escape) && (e.Modifiers == Keys.None))
				Close();
		}

		private void frmDataExchange_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				DataExchangeState oldState = Common.ExchangeState;
				// Only an in-progress state needs confirmation; done, Ready and Unready states
				// close directly.
				if (oldState == DataExchangeState.DownloadInProgress || oldState == DataExchangeState.UploadInProgress || oldState == DataExchangeState.DeleteInProgress)
				{
					tmrCheckForCompleted.Enabled = false;
					if (MessageBox.Show(TranslationTools.Translate("Идёт обмен данными, выйти?"),
						TranslationTools.Translate("Обмен данными"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
					{
						// Answering No keeps the form open; the finally block sees Cancel set and
						// re-enables the timer.
						e.Cancel = true;
						return;
					}
				}
				// Resets the shared state to Unready, the same value the main form sets at
				// startup.
				Common.ExchangeState = DataExchangeState.Unready;
			}
			catch (Exception ex)
			{
				LocalLog.HandleException(_log, "frmDataExchange.tmrCheckForCompleted_Tick", ex);
				// A failure here cancels the close, so the form stays open and its timer resumes.
				e.Cancel = true;
			}
			finally
			{
				_closed = !e.Cancel;
				tmrCheckForCompleted.Enabled = !_closed;
			}
		}
	}
}
