using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BraroLin.IxbeNia.GalroNix.Client;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.IxbeNia.GalroNix.Client.TcpAccess;

namespace BraroLin.Tests.P005Screens
{
    /// <summary>
    /// The client started as its user starts it, Program.Main on a UI thread of its own, and driven
    /// through the forms: controls are set and handlers run on the UI thread, scans are lines of
    /// the scanner stand-in's file, dialogs are answered as they come up. Its files (settings,
    /// database, printer folder) are in a folder of its own.
    /// </summary>
    public sealed class ClientUi : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "p005s_" + Guid.NewGuid().ToString("N"));
        public readonly Form Main;
        public readonly string LicenceText;
        private readonly string _scans;
        private readonly Thread _thread;

        public ClientUi()
        {
            _scans = Path.Combine(Dir, "scans.txt");
            Directory.CreateDirectory(PrinterDir);
            File.WriteAllText(_scans, "");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
            Environment.SetEnvironmentVariable("BARCODE_SCANS", _scans);
            Environment.SetEnvironmentVariable("PRINTER_DIR", PrinterDir);
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", "TSC Alpha-3R|00:19:0E:11:22:33;Phone|A0:B1:C2:D3:E4:F5");
            // The settings of this run go to a config file of its own; without one they would
            // come from the machine's registry, which other runs share.
            Settings.Instance.Reload();
            Settings.Instance.DatabaseFile = Path.Combine(Dir, "GalroNix.sdf");
            Settings.Instance.Save();

            _thread = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null));
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Form licence = WaitForm("LicenseForm");
            LicenceText = Get(licence, () => Control<Label>(licence, "lblMessageText").Text);
            Post(licence, () => Control<Button>(licence, "btnContinueInDemo").PerformClick());
            Main = WaitForm("MainForm");
            WaitUntil(() => Get(Main, () => Control<Label>(Main, "lblVer").Text) != string.Empty);
        }

        public string PrinterDir
        {
            get { return Path.Combine(Dir, "printer"); }
        }

        internal AppModel Model
        {
            get { return (AppModel)Field(Main, "model"); }
        }

        public void Dispose()
        {
            Post(Main, () => Main.Close());
            _thread.Join(TimeSpan.FromSeconds(30));
            // The closed MainForm stays subscribed to ConnectionManager's static events: later
            // tests that connect must not reach it.
            foreach (string name in new[] { "ConnectionEstablished", "ConnectionClosed", "StateChanged" })
                typeof(ConnectionManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Nor may they find the demo mode that the licence form's "continue in demo" turned on.
            AppModel.IsDemo = false;
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        public static object Field(object owner, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, flags);
                if (field != null) return field.GetValue(owner);
                PropertyInfo property = type.GetProperty(name, flags);
                if (property != null) return property.GetValue(owner, null);
            }
            throw new MissingMemberException(owner.GetType().Name, name);
        }

        public static T Control<T>(object owner, string name)
        {
            return (T)Field(owner, name);
        }

        public T Get<T>(Control control, Func<T> func)
        {
            return (T)control.Invoke(func);
        }

        public void Do(Control control, Action action)
        {
            control.Invoke(action);
        }

        /// <summary>
        /// Runs without waiting: for what opens a modal dialog.
        /// </summary>
        public void Post(Control control, Action action)
        {
            control.BeginInvoke(action);
        }

        /// <summary>
        /// Runs a form's own handler (a button's click, a key) without waiting.
        /// </summary>
        public void Handler(Form form, string name, params object[] args)
        {
            MethodInfo method = form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            Post(form, () => method.Invoke(form, args.Length > 0 ? args : new object[] { form, EventArgs.Empty }));
        }

        /// <summary>
        /// Settings as the user left them last time: MainForm reloads them before each screen.
        /// </summary>
        internal void Configure(Action<Settings> change)
        {
            Do(Main, () =>
            {
                Settings.Instance.Reload();
                change(Settings.Instance);
                Settings.Instance.Save();
            });
        }

        public void Scan(string barcode)
        {
            File.AppendAllText(_scans, barcode + "\n");
        }

        public static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException();
                Thread.Sleep(100);
            }
        }

        public Form WaitForm(string typeName)
        {
            Form found = null;
            WaitUntil(() =>
            {
                try
                {
                    found = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName && f.Visible && f.IsHandleCreated);
                }
                catch (InvalidOperationException)
                {
                }
                return found != null;
            });
            Thread.Sleep(300);
            return found;
        }

        /// <summary>
        /// Presses a button of the message box in front; returns its text.
        /// </summary>
        public string AnswerMessage(DialogResult answer)
        {
            Form box = WaitForm("MessageBoxForm");
            string text = Get(box, () => (string)Field(box, "msgbox_text"));
            Post(box, () => box.DialogResult = answer);
            WaitUntil(() => box.IsDisposed || !box.Visible);
            return text;
        }

        /// <summary>
        /// Types the name into the file dialog in front and presses its Open/Save button.
        /// </summary>
        public void ChooseFile(FileDialog dialog, string fileName)
        {
            Form form = WaitForm("DialogForm");
            Do(form, () =>
            {
                Control<ComboBox>(dialog, "fileNameComboBox").Text = fileName;
                Control<Button>(dialog, "openSaveButton").PerformClick();
            });
        }
    }
}
