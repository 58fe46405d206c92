using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BraroLin.Terminal.Hardware;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    static partial class Program
    {
        /// <summary>
        /// The folder of the program's module. Settings, the database and the log are looked up
        /// there.
        /// </summary>
        public static string AppPath { get; private set; }

        static Program()
        {
            AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        /// <summary>
        /// On Windows Mobile the form stays Normal at full screen width, and a MainMenu is added if it
        /// has none. Elsewhere the form is maximized.
        /// </summary>
        public static void MaximizeWindow(Form form)
        {
            form.Width = Screen.PrimaryScreen.Bounds.Width;
            if (SystemInfo.IsWindowsMobile)
            {
                form.WindowState = FormWindowState.Normal;
                if (form.Menu == null) form.Menu = new MainMenu();
            }
            else
                form.WindowState = FormWindowState.Maximized;
        }
    }
}
