/*
 * xUnit tests that drive the 007 client's forms and DataLayer as a user would. Each test starts
 * with NewDatabase, seeds planned goods with AddTask, often loads settings with
 * Settings.Initialize, then calls private handlers through Call, reads private controls through
 * Get, answers message boxes with MessageBoxes and checks the stored rows with Exec. One test also
 * starts Host1C.exe as a separate process against the same database file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BraroLin.Sertify1CWin.Common;
using BraroLin.Sertify1CWin.MobileClient;
using BraroLin.Sertify1CWin.MobileClient.ObjectModel;
using Xunit;
using static BraroLin.Tests.Client007.Client007;

namespace BraroLin.Tests.Client007
{
    using Common = BraroLin.Sertify1CWin.MobileClient.Common;

    /// <summary>
    /// 007 behind its licence check: its own forms and DataLayer over a fresh database each.
    /// One collection, since Common and Settings are static.
    /// </summary>
    [Collection("007")]
    public class MobileClientTests
    {
        [Fact]
        public void StartShowsLicenceMessageAndEnds()
        {
            // NewDatabase comes first so that frmMain opens the new file.
            NewDatabase();
            frmMain form = new frmMain();
            using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
            {
                // Application.Run returns once the form closes; the licence message, answered OK,
                // must be the only box shown.
                Application.Run(form);
                Assert.Equal(new[] { "Нет лицензии!" }, boxes.Texts);
            }
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void DatabaseIsCreatedOnFirstStartAndMigrated()
        {
            string path = NewDatabase();
            Settings.Initialize();
            // The first Initialize creates the file; COUNT(*) is compared with int 0 because the
            // stub's reader gives Int32 for it, and an Int64 would not equal an Int32 as objects.
            Assert.True(File.Exists(path));
            Assert.Equal(0, Exec("SELECT COUNT(*) FROM CollectedData"));

            // A database from before Language: its Settings row gets the new column on open.
            path = NewDatabase();
            DataLayer.CreateDatabase(path, "Data Source=" + path);
            // Only three settings are written; the asserts on AllowUnknownBarcodes, AutoSaveQty
            // and Language check what Initialize gives for values the row does not hold.
            Exec("INSERT INTO Settings(EnableQtyControl, ClearCollectedTasks, DownloadOriginalDB) VALUES(0, 1, 0)");
            Settings.Initialize();
            Assert.False(Settings.EnableQtyControl);
            Assert.True(Settings.ClearCollectedTasks);
            Assert.False(Settings.DownloadOriginalDB);
            Assert.True(Settings.AllowUnknownBarcodes);
            Assert.False(Settings.AutoSaveQty);
            Assert.Null(Settings.Language);
        }

        [Fact]
        public void CollectingByBarcodeWritesRowsAndRefusesMoreThanPlanned()
        {
            NewDatabase();
            AddTask("4607001234567", "Молоко", 10, 5);
            Settings.Initialize();
            // With EnableQtyControl on, a quantity that would take the collected total over the
            // planned one is refused.
            Settings.EnableQtyControl = true;
            frmCollecting form = new frmCollecting(new DataLayer(Common.OpenDBConnection()));
            form.Show();
            using (MessageBoxes boxes = new MessageBoxes(DialogResult.OK))
            {
                Call(form, "HandleBarcodeReading", "4607001234567");
                // Five planned and none collected yet, so five remain.
                Assert.Equal("5", ((Label)Get(form, "lblRemain")).Text);
                TextBox qty = (TextBox)Get(form, "txtQty");
                qty.Text = "3";
                // First entry: 0 + 3 = 3, within 5, accepted and written to CollectedData.
                Assert.True((bool)Call(form, "HandleQty"));
                qty.Text = "3";
                // Second entry: 3 + 3 = 6, over 5, refused with the one message below, and nothing
                // is written.
                Assert.False((bool)Call(form, "HandleQty"));
                Assert.Equal(new[] { "Новое количество 6 превышает заданное (5)!" }, boxes.Texts);
            }
            // The sum comes back as a double, 3.0: only the first entry reached the table.
            Assert.Equal(3.0, Exec("SELECT SUM(CollectedQty) FROM CollectedData WHERE Barcode = '4607001234567'"));
            Set(form, "_allowClosing", true);
            form.Close();
        }

        [Fact]
        public void CollectedDataTableAmountsAreCollectedTimesPrice()
        {
            NewDatabase();
            AddTask("111", "Хлеб", 10, 5);
            AddTask("222", "Соль", 4, 3);
            using (DataLayer dl = new DataLayer(Common.OpenDBConnection()))
            {
                dl.GetTask("111").AddCollected(2);
                dl.GetTask("222").AddCollected(1);
                // A collected row for barcode 999 with no task behind it.
                Task.AddCollected(dl, null, "999", 1);
                using (frmCollectedData form = new frmCollectedData(dl))
                {
                    form.Show();
                    IList items = (IList)Get(form, "_items");
                    // Three collected rows plus the total row last.
                    Assert.Equal(4, items.Count);
                    Assert.Equal("Хлеб", Get(items[2], "Name"));
                    // Bread: 2 collected × price 10 = 20.
                    Assert.Equal(20.0, Get(items[2], "Amount"));
                    Assert.Equal("Итого:", Get(items[3], "Name"));
                    // Total 24 = 20 + 1 × 4; the row without a task adds nothing.
                    Assert.Equal(24.0, Get(items[3], "Amount"));

                    // Escape, as the message loop hands it to the focused grid, closes the table.
                    Control focused = form.ActiveControl;
                    // The key goes in wParam; PreProcessMessage returns true when the control or
                    // its form handles the key.
                    Message escape = Message.Create(focused.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Escape, IntPtr.Zero);
                    Assert.True(focused.PreProcessMessage(ref escape));
                    // Close disposes a shown modeless form, so IsDisposed proves the table was
                    // closed.
                    Assert.True(form.IsDisposed);
                }
            }
        }

        /// <summary>
        /// In Edit the first of two collected rows gets a new quantity; F2 with "Yes" to the save
        /// prompt saves it into that row, not the next one. Both collecting forms go the same way.
        /// </summary>
        static void EditSavedOnF2IntoEditedRow(Form form, string view, string edit, string keyDown)
        {
            form.Show();
            // The button handlers are called directly with the form as sender, view first and then
            // edit.
            Call(form, view, form, EventArgs.Empty);
            Call(form, edit, form, EventArgs.Empty);
            ((TextBox)Get(form, "txtQty")).Text = "5";
            using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
            {
                // F2 goes through the form's KeyDown handler, and the save prompt is answered Yes.
                Call(form, keyDown, form, new KeyEventArgs(Keys.F2));
                Assert.Equal(new[] { "Сохранить изменённое количество?" }, boxes.Texts);
            }
            // IDs grow in insert order, so MIN(ID) is the first row (collected 1, now 5) and
            // MAX(ID) the second, which must keep its 2.
            Assert.Equal(5.0, Exec("SELECT CollectedQty FROM CollectedData WHERE ID = (SELECT MIN(ID) FROM CollectedData)"));
            Assert.Equal(2.0, Exec("SELECT CollectedQty FROM CollectedData WHERE ID = (SELECT MAX(ID) FROM CollectedData)"));
            Set(form, "_allowClosing", true);
            form.Close();
        }

        [Fact]
        public void EditedQuantitySavedOnF2GoesIntoEditedRow()
        {
            NewDatabase();
            AddTask("111", "Хлеб", 10, 10);
            Settings.Initialize();
            DataLayer dl = new DataLayer(Common.OpenDBConnection());
            // Two collected rows for one task, 1 then 2; the helper edits the first.
            dl.GetTask("111").AddCollected(1);
            dl.GetTask("111").AddCollected(2);
            EditSavedOnF2IntoEditedRow(new frmCollecting(dl), "btnView_Click", "btnEdit_Click", "frmCollecting_KeyDown");

            // A fresh database for the second form; the settings loaded above stay in force, being
            // static.
            NewDatabase();
            AddTask("555", "Чай", 100, 10, "A1");
            dl = new DataLayer(Common.OpenDBConnection());
            // The task with an item code is reached through GetTasks, the lookup that returns the
            // tasks of a barcode as a list.
            dl.GetTasks("555")[0].AddCollected(1);
            dl.GetTasks("555")[0].AddCollected(2);
            EditSavedOnF2IntoEditedRow(new CollectingByItemIdForm(dl), "OnViewButtonClick", "OnEditButtonClick", "OnKeyDown");
        }

        /// <summary>Runs 009 in a process of its own, as examples/Host1C runs it, with the script's lines.</summary>
        static string RunHost1C(string script)
        {
            string dir = Path.GetDirectoryName(typeof(MobileClientTests).Assembly.Location);
            // Starts Host1C.exe under mono from the test assembly's folder with
            // GalroNix.Sertify1CWinDriver as its argument; input and output are redirected to feed
            // the script and read the results.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Host1C.exe") + "\" GalroNix.Sertify1CWinDriver")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = dir
            };
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(script);
                // Closing standard input marks the end of the script for the host.
                p.StandardInput.Close();
                // All output is read before WaitForExit; waiting first could block both processes
                // once the output pipe is full.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ExchangeScreenFollowsExchangeStateAndClearsDownloadedData()
        {
            string path = NewDatabase();
            AddTask("111", "Хлеб", 10, 5);
            Settings.Initialize();
            Settings.ClearCollectedTasks = false;
            using (DataLayer dl = new DataLayer(Common.OpenDBConnection()))
                dl.GetTask("111").AddCollected(2);
            using (frmDataExchange form = new frmDataExchange())
            {
                form.Show();
                Assert.Equal(DataExchangeState.Ready, Common.ExchangeState);
                Label text = (Label)Get(form, "lblText");

                Common.ExchangeState = DataExchangeState.DownloadInProgress;
                // The timer handler is called directly; it reads Common.ExchangeState and updates
                // the label from it.
                Call(form, "tmrCheckForCompleted_Tick", form, EventArgs.Empty);
                Assert.StartsWith("Подождите, идёт загрузка данных из терминала в 1C", text.Text);

                // The download itself comes from 009 in another process, as the PC does it.
                Common.ExchangeState = DataExchangeState.Ready;
                // Both values are set before Host1C starts, which runs against this database file.
                Common.SetValue("DatabasePath", path);
                Common.SetValue("TerminalSN", "SN-007");
                // A successful download shows as the line DownloadTable(ID, T) = True in the
                // host's output.
                Assert.Contains("DownloadTable(ID, T) = True", RunHost1C("Open(ID)\nDownloadTable(ID, T)\n"));
                using (MessageBoxes boxes = new MessageBoxes(DialogResult.Yes))
                {
                    // The next tick sees the download finished and asks whether to clear the
                    // collected data; the answer Yes empties CollectedData.
                    Call(form, "tmrCheckForCompleted_Tick", form, EventArgs.Empty);
                    Assert.Equal(new[] { "Очистить собранные данные?" }, boxes.Texts);
                }
                Assert.StartsWith("Загрузка данных из терминала в 1C завершена.", text.Text);
                Assert.Equal(0, Exec("SELECT COUNT(*) FROM CollectedData"));
                // The record of downloaded DBNumbers is cleared to an empty string.
                Assert.Equal("", Common.GetValue("DownloadedDBNumbers", null));
                form.Close();
            }
            // Closing the screen leaves the exchange Unready.
            Assert.Equal(DataExchangeState.Unready, Common.ExchangeState);
        }

        [Fact]
        public void SettingsFormSavesOnOkAndLeavesThemOnEscape()
        {
            NewDatabase();
            Settings.Initialize();
            Settings.EnableQtyControl = true;
            Settings.AutoSaveQty = false;
            using (frmSettings form = new frmSettings())
            {
                form.Show();
                ((CheckBox)Get(form, "chkEnableQtyControl")).Checked = false;
                ((CheckBox)Get(form, "chkAutoSaveQty")).Checked = true;
                ((TextBox)Get(form, "txtLanguage")).Text = "en";
                Call(form, "btnOK_Click", form, EventArgs.Empty);
            }
            // A new start reads them back from the database.
            Set(typeof(Settings), "_enableQtyControl", true);
            Set(typeof(Settings), "_autoSaveQty", false);
            Set(typeof(Settings), "_language", "ru");
            Settings.Initialize();
            Assert.False(Settings.EnableQtyControl);
            Assert.True(Settings.AutoSaveQty);
            Assert.Equal("en", Settings.Language);

            using (frmSettings form = new frmSettings())
            {
                form.Show();
                ((CheckBox)Get(form, "chkEnableQtyControl")).Checked = true;
                // Escape closes without saving, so the checked box leaves the setting false.
                Call(form, "frmSettings_KeyDown", form, new KeyEventArgs(Keys.Escape));
            }
            Assert.False(Settings.EnableQtyControl);
        }

        [Fact]
        public void SelectLineFormReturnsChosenLineOrNull()
        {
            NewDatabase();
            AddTask("555", "Чай черный", 100, 2, "A1");
            // Two tasks share barcode 555 and differ in item code, so the user must choose a line.
            AddTask("555", "Чай зеленый", 120, 2, "A2");
            using (DataLayer dl = new DataLayer(Common.OpenDBConnection()))
            {
                IList<Task> tasks = dl.GetTasks("555");
                using (SelectLineForm form = new SelectLineForm(tasks))
                {
                    form.Show();
                    ((ListBox)Get(form, "lstTasks")).SelectedIndex = 1;
                    Call(form, "OnKeyDown", form, new KeyEventArgs(Keys.Enter));
                    // Enter gives back the very object at the selected index.
                    Assert.Same(tasks[1], form.SelectedTask);
                }
                using (SelectLineForm form = new SelectLineForm(tasks))
                {
                    form.Show();
                    Call(form, "OnKeyDown", form, new KeyEventArgs(Keys.Escape));
                    Assert.Null(form.SelectedTask);
                }
            }
        }

        [Fact]
        public void TaskWithoutItemIdCountsCollectedByBarcode()
        {
            NewDatabase();
            AddTask("777", "Сок", 5, 5);
            // A second task, with an item code and another barcode, shares the table.
            AddTask("888", "Вода", 1, 5, "B1");
            using (DataLayer dl = new DataLayer(Common.OpenDBConnection()))
            {
                dl.GetTask("777").AddCollected(2);
                // 2.0 collected, counted from the CollectedData rows of barcode 777.
                Assert.Equal(2.0, dl.GetTasks("777")[0].CollectedQty);
            }
        }

        [Fact]
        public void ItemIdsWithCollectedDataTakeRowsWithoutItemCode()
        {
            NewDatabase();
            AddTask("555", "Чай", 100, 2, "A1");
            using (DataLayer dl = new DataLayer(Common.OpenDBConnection()))
            {
                dl.GetTasks("555")[0].AddCollected(1);
                Task.AddCollected(dl, null, "999", 1);
                string[] itemIds = dl.GetTasksItemIdsWithCollectedData();
                // Two entries: A1 and one for the row without an item code, whose value the test
                // leaves open.
                Assert.Equal(2, itemIds.Length);
                Assert.Contains("A1", itemIds);
            }
        }

        [Fact]
        public void TaskOfCollectedRowHoldsTheTaskTotal()
        {
            NewDatabase();
            AddTask("333", "Сыр", 1, 5);
            using (DataLayer dl = new DataLayer(Common.OpenDBConnection()))
            {
                dl.GetTask("333").AddCollected(1);
                dl.GetTask("333").AddCollected(1);
                // The first of the two collected rows, each of quantity 1.
                int id = dl.GetCollectedRowIds()[0];
                // The task found through one row reports 2.0, the sum of both rows, not that row's
                // own 1.
                Assert.Equal(2.0, dl.GetTaskByCollectedRowId(id, false).CollectedQty);
            }
        }
    }
}
