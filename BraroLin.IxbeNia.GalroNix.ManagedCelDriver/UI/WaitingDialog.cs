/*
 * Shows a modal wait until a terminal connects. The constructor subscribes to the TSD object's
 * TerminalConnected event and starts a timer set to the connect timeout. On connection the handler
 * runs InitComm through the driver's CheckError and closes with OK; a timer tick or the Cancel
 * button closes with Cancel, and closing unsubscribes the handler.
 */
using System;
using System.Windows.Forms;
using log4net;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.ComTypes;
using BraroLin.IxbeNia.GalroNix.OLE;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.UI
{
    internal partial class WaitingDialog : Form
    {
        private ILog _log;
        private TSD _ole;
        private ComTypes.ManagedCelDriver _driver;

        public WaitingDialog(TSD ole, ComTypes.ManagedCelDriver driver, TimeSpan connectTimeout)
        {
            _log = LogManager.GetLogger(this.GetType());
            _ole = ole;
            _driver = driver;

            // Обрабатываем событие подключения терминала здесь.
            _ole.TerminalConnected += this.OnTerminalConnected;

            InitializeComponent();

            // The cast drops fractions of a millisecond; Timer.Interval must be at least 1, so a
            // zero timeout throws here.
            TimeoutTimer.Interval = (int)connectTimeout.TotalMilliseconds;
            TimeoutTimer.Enabled = true;
        }

        private void OnTerminalConnected()
        {
            if (IsDisposed) return;
            // The event can arrive on another thread; the handler posts itself to the form's
            // thread and returns at once.
            if (InvokeRequired)
            {
                // Нельзя ждать завершения, т.к. это ожидание приведёт к блокировке.
                BeginInvoke(new OLE.TerminalAccess.TerminalConnectedDelegate(OnTerminalConnected));
                return;
            }
            try
            {
                // Cancel is disabled while InitComm runs; if CheckError throws, the error is only
                // logged and the dialog stays open until the timer fires or Cancel is pressed.
                AbortButton.Enabled = false;
                _driver.CheckError(Consts.Functions.InitComm, _ole.InitComm());
                _log.Debug("InitComm успешен, терминал подключен.");
                DialogResult = DialogResult.OK;
            }
            catch (Exception exc)
            {
                _log.Error("Ошибка в обработке события подключения терминала", exc);
            }
            finally
            {
                if (!IsDisposed)
                {
                    AbortButton.Enabled = true;
                }
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            _ole.TerminalConnected -= this.OnTerminalConnected;
        }

        private void OnTimeoutTimerTick(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a second tick from firing while the form closes.
            TimeoutTimer.Enabled = false;
            DialogResult = DialogResult.Cancel;
        }
    }
}
