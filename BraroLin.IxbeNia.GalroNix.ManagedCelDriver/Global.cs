using System;
using System.Windows.Forms;
using log4net;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver
{
    internal static class Global
    {
        /// <summary>
        /// Set even when initialization throws. A failure is logged once and never retried.
        /// </summary>
        private static bool _uiInitialized = false;
        private static ILog _log = LogManager.GetLogger(typeof(Global));
        

        /// <summary>
        /// Выполняет инициализацию графической подсистемы вызывающей стороны
        /// и гарантирует, что код не будет выполнен повторно.
        /// Если инициализация была успешна - запоминает.
        /// </summary>
        public static void InitializeUI()
        {
            // SetCompatibleTextRenderingDefault throws if the host process has already created a
            // window. The catch keeps that from stopping the driver.
            if (!_uiInitialized)
            {
                try
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                }
                catch (Exception exc)
                {
                    _log.Warn("Ошибка инициализации UI", exc);
                }

                _uiInitialized = true;
            }
        }
    }
}
