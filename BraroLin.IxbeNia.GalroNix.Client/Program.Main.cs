/*
 * Sets up logging to a circular file in the program folder, reads the settings, loads a language
 * pack if one applies, and registers a last-chance exception handler, all before the main form is
 * shown. Application.Run then blocks until the main form closes. After that, the barcode reader is
 * shut down and any open connection is dropped.
 */
using System;
using System.IO;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using BraroLin.Barcode;
using BraroLin.Common.Translation;
using BraroLin.Logging.Circular;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    static partial class Program
    {
        private static ILog _log = null;

        [STAThread]
        static void Main()
        {
            // The log file and language packs are looked up in the program's folder.
            _log = LogManager.GetLogger("GalroNixClient");
            PatternLayout layout = new PatternLayout("%date{dd.MM.yyyy HH:mm:ss} [%logger $%-3thread] %-5level | %message%newline");
            layout.Header = string.Format("******************* Лог начат {0} **************************\n", DateTime.Now);
            layout.Footer = "******************* Лог завершен  **************************\n";

            CircularFileAppender fAppender = new CircularFileAppender();
            fAppender.Encrypt = false;
            fAppender.Capacity = 1024;
            fAppender.Layout = layout;
            fAppender.File = Path.Combine(AppPath, "GalroNix.Client.log");
            fAppender.Threshold = Level.All;
            fAppender.ActivateOptions();
            // Attaches the appender to the repository that _log belongs to, so other loggers taken
            // from that repository, such as the printing one, write to this same file.
            BasicConfigurator.Configure(_log.Logger.Repository, fAppender);

            // Settings are read before the first form: Reload sets FontCache.FontName, and every
            // form's constructor takes its fonts from the cache.
            Settings settings = Settings.Instance;

            // A language other than the neutral one loads GalroNix.Client.<language>.txt from
            // AppPath when it is there; otherwise the built-in strings stay.
            if (!settings.Language.Equals(Settings.Consts.NeutralLanguage, StringComparison.CurrentCultureIgnoreCase))
            {
                string langPack = Path.Combine(AppPath, string.Format("GalroNix.Client.{0}.txt", settings.Language));
                if (File.Exists(langPack))
                {
                    TranslationTools.SetLanguageFile(langPack);
                }
            }

            // The handler is registered after the language pack is loaded, so its message is
            // translated. Exceptions thrown before this line do not reach it.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.Run(new MainForm());

            // This cleanup runs only when Application.Run returns normally, not after the
            // unhandled-exception handler has run.
            BarcodeReader.TerminateReader();
            if (ConnectionManager.IsConnected)
            {
                ConnectionManager.Disconnect();
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject.ToString gives the exception's type, message and stack trace in one
            // entry.
            _log.Error("Необработанное исключение:\r\n" + e.ExceptionObject.ToString());
            MessageBox.Show(TranslationTools.Translate("Возникло необработанное исключение. Программа будет закрыта."),
                "IXBENIA Standart", MessageBoxButtons.OK,
                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
    }
}
