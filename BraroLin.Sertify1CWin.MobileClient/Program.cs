/*
 * Entry point of the mobile client. It detects Windows Mobile from the CE version and finds the
 * application directory. It then sets up a circular log file beside the executable, loads settings
 * and an optional language file, and runs the main form. When the form closes, it shuts down the
 * barcode reader. IsWindowsMobile and AppPath are set once here and read later, for example by
 * MaximizeWindow. Settings must be initialized before their language value is read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraroLin.Sertify1CWin.MobileClient;
using System.Reflection;
using System.IO;
using BraroLin.Barcode;
using BraroLin.Common.Translation;
using System.Diagnostics;
using BraroLin.Common;
using log4net;
using log4net.Core;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using BraroLin.Logging.Circular;
using BraroLin.Sertify1CWin.MobileClient.Properties;

namespace BraroLin.Sertify1CWin.MobileClient
{
  static class Program
  {
    #region Logger stuff
    private static ILog _log = null;
    #endregion

    public static  bool IsWindowsMobile { get; private set; }
    public static string AppPath { get; private set; }
    
    [MTAThread]
    static void Main()
    {
      // Only these major/minor pairs of Windows CE set IsWindowsMobile; any other major version
      // or platform (Linux gives its kernel version here) leaves it false.
      Version ver = Environment.OSVersion.Platform == PlatformID.WinCE ? Environment.OSVersion.Version : new Version(0, 0);
      // Example: CE 4.21 gives true and 4.20 gives false; versions 5.1 and 6.1 or higher minors
      // give true.
      if (ver.Major == 4)
      {
        IsWindowsMobile = ver.Minor >= 21; 
      }
      else if (ver.Major == 5)
      {
        IsWindowsMobile = ver.Minor >= 1;
      }
      else if (ver.Major == 6)
      {
        IsWindowsMobile = ver.Minor >= 1;
      }
      
      // The first module of the executing assembly is its main file; its directory becomes
      // AppPath, which holds the log file and the language packs.
      string mainModulePath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
      AppPath = Path.GetDirectoryName(mainModulePath);

      _log = LogManager.GetLogger("Sertify1cWinMobileClient");
      // Each line holds the timestamp, the logger name, the thread id padded to three characters,
      // the level padded to five, and then the message.
      PatternLayout layout = new PatternLayout("%date{dd.MM.yyyy HH:mm:ss} [%logger $%-3thread] %-5level | %message");
      layout.Header = string.Format("******************* Лог начат {0} **************************\n", DateTime.Now);
      layout.Footer = "******************* Лог завершен  **************************\n";

      // Circular logging to file
      CircularFileAppender fAppender = new CircularFileAppender();
      fAppender.Encrypt = false;
      fAppender.Capacity = 1024;
      fAppender.Layout = layout;

      // The file will be in the same directory as the module.
      if (!Directory.Exists(AppPath))
      {
        Directory.CreateDirectory(AppPath);
      }
      string logPath = Path.Combine(AppPath, "Sertify1cWinMobileClient.log");

      fAppender.File = logPath;
      fAppender.Threshold = Level.All;
      fAppender.ActivateOptions();
      // This attaches the appender to the logger's repository, so messages at every level from
      // _log reach this file, because the threshold is All.
      BasicConfigurator.Configure(_log.Logger.Repository, fAppender);

      // Init   
      Settings.Initialize();
        
      // Load user interface translation
      string ifaceLanguage = Settings.Language;
      // The comparison ignores case, so "RU" also counts as the neutral language and no pack is
      // loaded.
      if (ifaceLanguage.Equals(Settings.Consts.NeutralLanguage, StringComparison.CurrentCultureIgnoreCase))
      {
        // We have nothing to do with neutral interface language.
      }
      else
      {
        string langPack = Path.Combine(AppPath, string.Format("Sertify1cWin.MobileClient.{0}.txt", ifaceLanguage));
        // When the pack file for the chosen language is absent, no language file is set and
        // startup continues.
        if (File.Exists(langPack))
        {
          TranslationTools.SetLanguageFile(langPack);
        }
      }
      // End of init

      AppDomain currentDomain = AppDomain.CurrentDomain;
      // The handler only logs and informs the user; it does nothing else to end the process.
      currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      Application.Run(new frmMain());
      // This runs only after the main form closes and Application.Run returns.
      BarcodeReader.TerminateReader();
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      _log.Error("Необработанное исключение:\r\n" + e.ExceptionObject.ToString());
      Exception ex = (Exception) e.ExceptionObject;
      _log.Error("Stack trace:\r\n" + ex.StackTrace);
      MessageBox.Show(TranslationTools.Translate("Возникло необработанное исключение. Программа будет закрыта."),
        "Sertify1CWin", MessageBoxButtons.OK,
        MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
    }

    /// <summary>
    /// The form is stretched to the screen width. On Windows Mobile it stays Normal and gets an
    /// empty MainMenu if it has none; elsewhere it is maximized.
    /// </summary>
    public static void MaximizeWindow(Form form)
    {
      form.Width = Screen.PrimaryScreen.Bounds.Width;
      if (IsWindowsMobile)
      {
        form.WindowState = FormWindowState.Normal;
        if (form.Menu == null) form.Menu = new MainMenu();
      }
      else
        form.WindowState = FormWindowState.Maximized;
    }
  }
}
