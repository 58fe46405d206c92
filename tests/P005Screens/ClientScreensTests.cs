/*
 * Drives the client's screens through one running instance of the program, held by the ClientUi
 * class fixture and shared by every test here. The fixture starts it in demo mode after the
 * licence form. Tests invoke event handlers and reach controls and private fields by name through
 * the fixture, handing each call the form whose thread runs it, then wait for forms to appear or
 * hide. The database and settings persist from test to test. Tests therefore create items only
 * when missing, count events from a starting point, and remove records that would disturb later
 * tests.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using Microsoft.Win32;
using Xunit;

namespace BraroLin.Tests.P005Screens
{
    /// <summary>
    /// 005's screen jobs, each through the forms as MainForm opens them, in one run of the
    /// program started behind the licence stand-in (demo mode).
    /// </summary>
    [Collection("P005")]
    public class ClientScreensTests : IClassFixture<ClientUi>
    {
        private readonly ClientUi _ui;

        public ClientScreensTests(ClientUi ui)
        {
            _ui = ui;
        }

        /// <summary>
        /// Returns the item with this barcode, inserting it first only when absent, since the
        /// shared database may already hold it from an earlier test. The work runs on the main
        /// form's thread.
        /// </summary>
        private Nomenclature Item(string barcode, string name, decimal price, string code)
        {
            return _ui.Get(_ui.Main, () =>
            {
                if (_ui.Model.GetNomenclatureByBarcode(barcode).Length == 0)
                    _ui.Model.InsertNomenclature(barcode, name, price, code);
                return _ui.Model.GetNomenclatureByBarcode(barcode).Single();
            });
        }

        /// <summary>
        /// Sets the acquisition mode and turns AutoCommitRecord off. It then opens the data
        /// acquisition screen through the main form's button handler and waits for that form.
        /// </summary>
        private Form OpenDataAcquisition(Modes mode)
        {
            _ui.Configure(s => { s.Mode = mode; s.AutoCommitRecord = false; });
            _ui.Handler(_ui.Main, "dataAcquisitionButton_Click");
            return _ui.WaitForm("DataAcquisitionForm");
        }

        /// <summary>
        /// The close is posted rather than run and awaited; the helper then polls until the form is
        /// no longer visible.
        /// </summary>
        private void Close(Form form)
        {
            _ui.Post(form, () => form.Close());
            ClientUi.WaitUntil(() => !_ui.Get(_ui.Main, () => form.Visible));
        }

        [Fact]
        public void StartsInDemoModeAfterTheLicenceFormAndOpensTheMenuOverANewDatabase()
        {
            // The licence form's text includes the terminal serial number, and the main form's
            // caption starts with the demo label. The fixture's start-up has created the database
            // file in its folder.
            Assert.Contains("Серийный номер терминала: " + BarcodeReader.SerialNumber, _ui.LicenceText);
            Assert.True(AppModel.IsDemo);
            Assert.StartsWith(AppModel.DemoLabel, _ui.Get(_ui.Main, () => _ui.Main.Text));
            Assert.True(File.Exists(Path.Combine(_ui.Dir, "GalroNix.sdf")));
            Assert.True(_ui.Get(_ui.Main, () => ClientUi.Control<Button>(_ui.Main, "dataAcquisitionButton").Enabled));
        }

        [Fact]
        public void DataAcquisitionRecordsAScannedAndATypedBarcode()
        {
            Nomenclature milk = Item("4600000000017", "Молоко", 50m, "M1");
            Nomenclature bread = Item("4600000000024", "Хлеб", 30m, "B1");
            // Events already stored by earlier tests are counted, so only the ones added here are
            // compared.
            int before = _ui.Get(_ui.Main, () => _ui.Model.GetEventsCount());
            Form form = OpenDataAcquisition(Modes.BarcodeQuantity);

            // The scanned barcode must land in the barcode box before the quantity is typed. The
            // second barcode is typed instead and confirmed with Enter through the key handler.
            _ui.Scan("4600000000017");
            ClientUi.WaitUntil(() => _ui.Get(form, () => ClientUi.Control<TextBox>(form, "barcodeTextBox").Text) == "4600000000017");
            _ui.Do(form, () => ClientUi.Control<TextBox>(form, "quantityTextBox").Text = "2");
            _ui.Handler(form, "OKButton_Click");
            _ui.Do(form, () => ClientUi.Control<TextBox>(form, "barcodeTextBox").Text = "4600000000024");
            _ui.Handler(form, "barcodeTextBox_KeyDown", form, new KeyEventArgs(Keys.Enter));
            _ui.Do(form, () => ClientUi.Control<TextBox>(form, "quantityTextBox").Text = "3");
            _ui.Handler(form, "OKButton_Click");
            // An empty call on the form's thread, made before the form is closed.
            _ui.Do(form, () => { });
            Close(form);

            // Events are compared as barcode:quantity in insert order: 2 of milk, then 3 of bread.
            Event[] events = _ui.Get(_ui.Main, () => _ui.Model.GetEvents()).Skip(before).ToArray();
            Assert.Equal(new[] { "4600000000017:2", "4600000000024:3" },
                events.Select(e => e.Nomenclature.Barcode + ":" + e.Quantity.ToString("0")).ToArray());
        }

        [Fact]
        public void ThePickerFindsAnItemByPartOfItsName()
        {
            Nomenclature cream = Item("4600000000031", "Сметана 20%", 80m, "S1");
            // With SearchField set to the name, the picker searches names, and the upper-case part
            // СМЕТ is expected to find Сметана 20%.
            _ui.Configure(s => s.SearchField = SearchFields.Наименование);
            Form form = OpenDataAcquisition(Modes.BarcodeNameQuantityPrice);
            _ui.Handler(form, "selectionButton_Click");
            Form picker = _ui.WaitForm("SelectionForm");

            _ui.Do(picker, () => ClientUi.Control<TextBox>(picker, "nameTextBox").Text = "СМЕТ");
            // The choice lands first in the picker's SelectedNomenclature field. After OK it
            // reaches the acquisition form's field and name box.
            ClientUi.WaitUntil(() => _ui.Get(picker, () => ClientUi.Field(picker, "SelectedNomenclature")) == cream);
            _ui.Handler(picker, "OKButton_Click");
            ClientUi.WaitUntil(() => _ui.Get(form, () => ClientUi.Field(form, "SelectedNomenclature")) == cream);
            Assert.Equal("Сметана 20%", _ui.Get(form, () => ClientUi.Control<TextBox>(form, "nameTextBox").Text));
            Close(form);
        }

        [Fact]
        public void EditChangesTheQuantityOfACollectedRecord()
        {
            Nomenclature milk = Item("4600000000017", "Молоко", 50m, "M1");
            // The event is added directly in the model, and its ID is kept to find its row in the
            // edit grid.
            long id = _ui.Get(_ui.Main, () => _ui.Model.InsertEvent(null, milk, null, 1m, null, 0m).ID);
            _ui.Configure(s => s.Mode = Modes.BarcodeQuantity);
            _ui.Handler(_ui.Main, "editButton_Click");
            Form edit = _ui.WaitForm("EditForm");

            // Selects the row with that ID, switches to the second tab to type the new quantity,
            // and returns to the first tab before OK.
            _ui.Do(edit, () =>
            {
                var rows = (EventData[])ClientUi.Field(edit, "_gridDataSource");
                ClientUi.Control<DataGrid>(edit, "dgEvents").CurrentRowIndex = Array.FindIndex(rows, r => r.Current.ID == id);
                ClientUi.Control<TabControl>(edit, "tabControl1").SelectedIndex = 1;
                ClientUi.Control<TextBox>(edit, "quantityTextBox").Text = "5";
                ClientUi.Control<TabControl>(edit, "tabControl1").SelectedIndex = 0;
            });
            _ui.Handler(edit, "OKButton_Click");
            ClientUi.WaitUntil(() => !_ui.Get(_ui.Main, () => edit.Visible));

            decimal quantity = _ui.Get(_ui.Main, () =>
            {
                // ClearCache makes the quantity come from the database rather than from objects
                // cached before the edit.
                _ui.Model.ClearCache();
                return _ui.Model.GetEvents().Single(e => e.ID == id).Quantity;
            });
            Assert.Equal(5m, quantity);
        }

        [Fact]
        public void EditCountsADeletedRecordOutOfItsDocumentRow()
        {
            Nomenclature tea = Item("4600000000079", "Чай", 70m, "H1");
            // In document Заказ 8, the tea row gets a total of 3, holding events of 2 and 1. Once
            // the 1 is deleted, raising the other to 3 fits the total only if the deleted quantity
            // no longer counts; otherwise the row would hold 4 against 3.
            long kept = 0, deleted = 0;
            _ui.Do(_ui.Main, () =>
            {
                Document order = _ui.Model.GetDocument("Заказ 8");
                _ui.Model.InsertDocumentRow(tea, 3m, order, false);
                kept = _ui.Model.InsertEvent(order.GetRow(tea), tea, null, 2m, null, 0m).ID;
                deleted = _ui.Model.InsertEvent(order.GetRow(tea), tea, null, 1m, null, 0m).ID;
            });
            _ui.Configure(s => s.Mode = Modes.BarcodeNameTotal);
            _ui.Handler(_ui.Main, "editButton_Click");
            Form edit = _ui.WaitForm("EditForm");
            // Looks a row up by event ID at the moment of the call, since the grid's rows change
            // after the delete.
            Func<long, int> index = id => Array.FindIndex((EventData[])ClientUi.Field(edit, "_gridDataSource"), r => r.Current.ID == id);

            _ui.Do(edit, () => ClientUi.Control<DataGrid>(edit, "dgEvents").CurrentRowIndex = index(deleted));
            _ui.Handler(edit, "mnuContextDelete_Click");
            // Answers Yes to the delete confirmation.
            _ui.AnswerMessage(DialogResult.Yes);
            // Posted, so the test thread stays free if the quantity change opens a message box.
            _ui.Post(edit, () =>
            {
                ClientUi.Control<DataGrid>(edit, "dgEvents").CurrentRowIndex = index(kept);
                ClientUi.Control<TabControl>(edit, "tabControl1").SelectedIndex = 1;
                ClientUi.Control<TextBox>(edit, "quantityTextBox").Text = "3";
                ClientUi.Control<TabControl>(edit, "tabControl1").SelectedIndex = 0;
            });
            // An open message box here means the quantity was refused. It is answered so the form
            // can close and the assert below reports the result.
            bool refused = _ui.Get(edit, () => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"));
            if (refused) _ui.AnswerMessage(DialogResult.OK);
            _ui.Handler(edit, "OKButton_Click");
            ClientUi.WaitUntil(() => !_ui.Get(_ui.Main, () => edit.Visible));

            // Reads the tea events fresh from the database and deletes them, so later tests start
            // without them. The assert expects only the kept record, now at 3.
            Event[] left = _ui.Get(_ui.Main, () =>
            {
                _ui.Model.ClearCache();
                Event[] events = _ui.Model.GetEvents().Where(e => e.Nomenclature.Barcode == tea.Barcode).ToArray();
                foreach (Event evt in events) _ui.Model.DeleteEvent(evt);
                return events;
            });
            Assert.False(refused);
            Assert.Equal(new[] { kept + ":3" }, left.Select(e => e.ID + ":" + e.Quantity.ToString("0")).ToArray());
        }

        [Fact]
        public void EditOpensInTheDocumentModeBesideRecordsOutsideAnyDocumentAndCloses()
        {
            Nomenclature milk = Item("4600000000017", "Молоко", 50m, "M1");
            _ui.Do(_ui.Main, () => _ui.Model.InsertEvent(null, milk, null, 1m, null, 0m));
            // In this document mode the grid is expected to list no records outside a document, so
            // it stays empty although one was just added.
            _ui.Configure(s => s.Mode = Modes.BarcodeNameTotal);
            _ui.Handler(_ui.Main, "editButton_Click");
            Form edit = _ui.WaitForm("EditForm");

            Assert.Empty(_ui.Get(edit, () => (EventData[])ClientUi.Field(edit, "_gridDataSource")));
            _ui.Handler(edit, "OKButton_Click");
            ClientUi.WaitUntil(() => !_ui.Get(_ui.Main, () => edit.Visible));
        }

        [Fact]
        public void TheExchangeScreenImportsAFileAndExportsTheCollectedEvents()
        {
            // A minimal import file in code page 1251, with semicolon-separated fields and one
            // quoted name, written to the fixture's folder.
            string input = Path.Combine(_ui.Dir, "base.input");
            string output = Path.Combine(_ui.Dir, "events.output");
            File.WriteAllText(input, "IxbeNia, Version 3.0\r\n[Nomenclature]\r\n4600000000055;\"Кефир\";45;K1\r\n", Encoding.GetEncoding(1251));
            _ui.Configure(s => { s.FieldDelimiter = ";"; s.FileExchangeCodePage = 1251; });
            _ui.Handler(_ui.Main, "DataExchangeButton_Click");
            Form exchange = _ui.WaitForm("DataExchangeForm");

            // Import and export each run their button handler and get their file from the named
            // dialog through ChooseFile. Each reports completion in a message box, whose text
            // AnswerMessage returns.
            _ui.Handler(exchange, "btnImportData_Click");
            _ui.ChooseFile(ClientUi.Control<FileDialog>(exchange, "openFileDialog1"), input);
            Assert.Equal("Загрузка завершена.", _ui.AnswerMessage(DialogResult.OK));
            Close(exchange);
            // An event for the imported kefir gives the export something to write.
            _ui.Do(_ui.Main, () =>
            {
                Nomenclature kefir = _ui.Model.GetNomenclatureByBarcode("4600000000055").Single();
                _ui.Model.InsertEvent(null, kefir, null, 4m, null, 0m);
            });

            _ui.Handler(_ui.Main, "DataExchangeButton_Click");
            exchange = _ui.WaitForm("DataExchangeForm");
            _ui.Handler(exchange, "btnExportData_Click");
            _ui.ChooseFile(ClientUi.Control<FileDialog>(exchange, "saveFileDialog1"), output);
            Assert.Equal("Выгрузка завершена.", _ui.AnswerMessage(DialogResult.OK));
            Close(exchange);

            string events = File.ReadAllText(output, Encoding.GetEncoding(1251));
            Assert.Contains("\"4600000000055\";", events);
            Assert.Contains("\"Кефир\"", events);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            // Known values are stored first, so the form's edits are seen to replace them.
            _ui.Configure(s => { s.WiFiConnectionHost = "PPP_PEER"; s.FieldDelimiter = ";"; });
            _ui.Handler(_ui.Main, "settingsButton_Click");
            Form form = _ui.WaitForm("SettingsForm");

            _ui.Do(form, () =>
            {
                ClientUi.Control<TextBox>(form, "txtWiFiConnectionHost").Text = "127.0.0.1";
                // The delimiter box gets the two characters backslash and t, which the saved
                // settings hold as a real tab.
                ClientUi.Control<ComboBox>(form, "cmbFieldDelimiter").Text = "\\t";
            });
            _ui.Handler(form, "okButton_Click");
            ClientUi.WaitUntil(() => !_ui.Get(_ui.Main, () => form.Visible));

            // Reload rereads the stored settings, so the asserts check what was saved rather than
            // the values left in memory.
            _ui.Do(_ui.Main, () => Settings.Instance.Reload());
            Assert.Equal("127.0.0.1", Settings.Instance.WiFiConnectionHost);
            Assert.Equal("\t", Settings.Instance.FieldDelimiter);
        }

        [Fact]
        public void ABluetoothPrinterIsChosenAmongTheDevicesFound()
        {
            // Bluetooth mode with an empty address, so the address checked later can only come
            // from the chosen device.
            _ui.Configure(s => { s.PrinterConnectionMode = PrinterConnectionMode.ConnectViaBluetooth; s.PrinterBluetoothAddress = string.Empty; });
            _ui.Handler(_ui.Main, "settingsButton_Click");
            Form form = _ui.WaitForm("SettingsForm");
            _ui.Handler(form, "btnFindPrinter_Click");
            Form devices = _ui.WaitForm("EnumBluetoothDevicesForm");

            // The search is expected to list exactly two devices, the first of which carries the
            // address checked below.
            ClientUi.WaitUntil(() => _ui.Get(devices, () => ClientUi.Control<ListView>(devices, "lvDevices").Items.Count) == 2);
            _ui.Do(devices, () => ClientUi.Control<ListView>(devices, "lvDevices").Items[0].Selected = true);
            _ui.Handler(devices, "btnSelect_Click");
            ClientUi.WaitUntil(() => !_ui.Get(form, () => devices.Visible));
            Assert.Equal("00:19:0E:11:22:33", _ui.Get(form, () => ClientUi.Control<TextBox>(form, "txtPrinterAddress").Text));
            _ui.Handler(form, "okButton_Click");
            ClientUi.WaitUntil(() => !_ui.Get(_ui.Main, () => form.Visible));

            _ui.Do(_ui.Main, () => Settings.Instance.Reload());
            Assert.Equal("00:19:0E:11:22:33", Settings.Instance.PrinterBluetoothAddress);
        }

        [Fact]
        public void PrintsAPriceTagOnATsplPrinterAndLabelsOnAZebraPrinterOverBluetooth()
        {
            // A long name and a price with kopecks exercise the line split and the price format of
            // the tag.
            Nomenclature cheese = Item("4600000000048", "Сыр Российский весовой высшего сорта", 512.5m, "C7");
            string format = Path.Combine(_ui.Dir, "PriceTag.txt");
            // The TSPL template holds placeholders for two name lines, the barcode and the price.
            File.WriteAllText(format, "CLS\r\nTEXT 10,10,\"3\",0,1,1,\"{NAME1}\"\r\nTEXT 10,40,\"3\",0,1,1,\"{NAME2}\"\r\n" +
                "BARCODE 10,70,\"EAN13\",60,1,0,2,2,\"{BARCODE}\"\r\nTEXT 10,150,\"4\",0,1,1,\"{PRICE}\"\r\nPRINT 1", Encoding.GetEncoding(1251));
            // A reply file for COM5 goes into the printer folder; the printed commands are read
            // back from COM5_1.prn in the same folder.
            File.WriteAllText(Path.Combine(_ui.PrinterDir, "COM5.reply"), "TDP-225");
            _ui.Configure(s =>
            {
                s.PrinterType = PrinterType.TSC_TSPL2;
                s.PrinterConnectionMode = PrinterConnectionMode.ConnectViaCOMPort;
                s.PrinterCOMPort = 5;
                s.PriceTagFileNameTSPL = format;
                // Two lines of at most 20 characters, split between words. Сыр Российский is 14
                // characters, and adding весовой would make 22, so that word starts line two.
                // весовой высшего is 15, and adding сорта would make 21; with no third line, сорта
                // is dropped.
                s.PriceTagLines = 2;
                s.PrinterMaxLineLen = 20;
                s.PrinterSplitOnWordBoundary = true;
            });
            Form form = OpenDataAcquisition(Modes.BarcodeNameQuantityPrice);
            _ui.Scan(cheese.Barcode);
            ClientUi.WaitUntil(() => _ui.Get(form, () => ClientUi.Field(form, "SelectedNomenclature")) == cheese);
            _ui.Handler(form, "btnPrintPriceTag_Click");
            _ui.Do(form, () => { });

            // A ~!T line is sent ahead of the template, the placeholders are filled, and 512.5 is
            // printed as " 512 руб. 50 коп." with a leading space.
            Assert.Equal(new[] { "~!T", "CLS", "TEXT 10,10,\"3\",0,1,1,\"Сыр Российский\"", "TEXT 10,40,\"3\",0,1,1,\"весовой высшего\"",
                "BARCODE 10,70,\"EAN13\",60,1,0,2,2,\"4600000000048\"", "TEXT 10,150,\"4\",0,1,1,\" 512 руб. 50 коп.\"", "PRINT 1" },
                File.ReadAllLines(Path.Combine(_ui.PrinterDir, "COM5_1.prn"), Encoding.GetEncoding(1251)));

            _ui.Configure(s =>
            {
                s.PrinterType = PrinterType.ZebraCPCL;
                s.PrinterConnectionMode = PrinterConnectionMode.ConnectViaBluetooth;
                s.PrinterBluetoothAddress = "00:19:0E:11:22:33";
                s.LabelFormat = "LABEL.FMT";
                s.LabelSubstitutes = new[] { "NAME", "BARCODE", "DATE" };
                s.PrintMultipleCopies = true;
                s.SearchField = SearchFields.Наименование;
            });
            _ui.Handler(form, "selectionButton_Click");
            Form picker = _ui.WaitForm("SelectionForm");
            _ui.Do(picker, () => ClientUi.Control<TextBox>(picker, "nameTextBox").Text = "российский");
            // Waits until the picker's private list, taken as empty while null, holds exactly one
            // match for the lower-case search.
            ClientUi.WaitUntil(() => _ui.Get(picker, () => ((NomenclatureView[])ClientUi.Field(picker, "_data") ?? new NomenclatureView[0]).Length == 1));
            Assert.Same(cheese, _ui.Get(picker, () => ClientUi.Field(picker, "SelectedNomenclature")));
            _ui.Handler(picker, "btnPrintLabel_Click");
            // With multiple copies on, printing a label first opens the form that sets the copy
            // count and date.
            Form copies = _ui.WaitForm("PrintSettings");
            _ui.Do(copies, () =>
            {
                ClientUi.Control<NumericUpDown>(copies, "udCopies").Value = 2;
                ClientUi.Control<DateTimePicker>(copies, "dtpDate").Value = new DateTime(2026, 3, 5);
            });
            _ui.Handler(copies, "btnOK_Click");
            ClientUi.WaitUntil(() => !_ui.Get(picker, () => copies.Visible));
            // An empty call on the picker's thread before the picker is cancelled.
            _ui.Do(picker, () => { });
            _ui.Handler(picker, "cancelButton_Click");
            Close(form);

            // Each copy is the format line followed by one line per substitute. Those are the name
            // as Сыр Российский (the same first line the price tag got), the barcode, and the
            // chosen date as dd.MM.yyyy; two copies repeat the block.
            string label = "! UF LABEL.FMT\r\nСыр Российский\r\n4600000000048\r\n05.03.2026\r\n";
            Assert.Equal(label + label, File.ReadAllText(Path.Combine(_ui.PrinterDir, "COM8_1.prn"), Encoding.GetEncoding(1251)));
        }

        /// <summary>
        /// A grid on a form of its own, shown on the program's UI thread.
        /// </summary>
        private FullRowSelectDataGrid Grid(object source)
        {
            // Built and shown on the main form's thread. The grid fills a 240 by 120 form, and its
            // data source is set only after Show.
            return _ui.Get(_ui.Main, () =>
            {
                Form form = new Form { Size = new System.Drawing.Size(240, 120) };
                FullRowSelectDataGrid grid = new FullRowSelectDataGrid { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                form.Show();
                grid.DataSource = source;
                return grid;
            });
        }

        [Fact]
        public void TheGridClearsItsSelectionWhileItsRowsScroll()
        {
            FullRowSelectDataGrid grid = Grid(Enumerable.Range(0, 50).Select(i => "A" + i).ToList());
            try
            {
                // Row 30 of 50 lies beyond what a 120-pixel form shows, so selecting it scrolls
                // the grid; setting -1 must then leave no selected item.
                _ui.Do(_ui.Main, () => grid.SelectedRowIndex = 30);
                _ui.Do(_ui.Main, () => grid.SelectedRowIndex = -1);
                Assert.Null(_ui.Get(_ui.Main, () => grid.SelectedItem));
            }
            finally
            {
                _ui.Do(_ui.Main, () => grid.FindForm().Close());
            }
        }

        [Fact]
        public void ADoubleTapOnAnotherRowOfAFixedGridSelectsItsItem()
        {
            FullRowSelectDataGrid grid = Grid(new[] { "A0", "A1", "A2" }.ToList());
            try
            {
                _ui.Do(_ui.Main, () =>
                {
                    // With FixSelection on and a CellDoubleClick subscriber attached, two
                    // mouse-downs at the same point act as a double tap. The point lies 2 pixels
                    // inside row 2, column 0, and the tap moves the selection from row 0 to that
                    // row.
                    grid.FixSelection = true;
                    grid.CellDoubleClick += (s, e) => { };
                    grid.SelectedRowIndex = 0;
                    System.Drawing.Rectangle cell = grid.GetCellBounds(2, 0);
                    MouseEventArgs tap = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0);
                    // OnMouseDown is protected, so it is reached through reflection.
                    System.Reflection.MethodInfo down = typeof(FullRowSelectDataGrid).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    down.Invoke(grid, new object[] { tap });
                    down.Invoke(grid, new object[] { tap });
                });
                Assert.Equal(2, _ui.Get(_ui.Main, () => grid.SelectedRowIndex));
                Assert.Equal("A2", _ui.Get(_ui.Main, () => grid.SelectedItem));
            }
            finally
            {
                _ui.Do(_ui.Main, () => grid.FindForm().Close());
            }
        }

        [Fact]
        public void AHiddenColorColumnTakesNoShareOfTheGridWidth()
        {
            System.Data.DataTable table = new System.Data.DataTable("Rows");
            table.Columns.Add("Name");
            table.Columns.Add("Code");
            // The Color column is mapped as hidden, so the built style holds two column styles,
            // and their widths together must fit within the grid's width.
            table.Columns.Add("Mark", typeof(System.Drawing.Color)).ColumnMapping = System.Data.MappingType.Hidden;
            FullRowSelectDataGrid grid = Grid(null);
            try
            {
                DataGridTableStyle style = _ui.Get(_ui.Main, () => FullRowSelectDataGrid.GetDataGridStyle(table, grid));
                Assert.Equal(2, style.GridColumnStyles.Count);
                Assert.InRange(style.GridColumnStyles.Cast<DataGridColumnStyle>().Sum(c => c.Width), 1, _ui.Get(_ui.Main, () => grid.Width));
            }
            finally
            {
                _ui.Do(_ui.Main, () => grid.FindForm().Close());
            }
        }

        [Fact]
        public void APhotoIsStoredWithItsItem()
        {
            Nomenclature curd = Item("4600000000062", "Творог", 90m, "T1");
            // A Camera value is written under HKLM for this test and deleted again in the finally
            // block.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"System\State\Hardware"))
                key.SetValue("Camera", 1);
            try
            {
                _ui.Configure(s => s.PhotoSize = new System.Drawing.Size(640, 480));
                Form form = OpenDataAcquisition(Modes.BarcodeNameQuantityPrice);
                _ui.Scan(curd.Barcode);
                ClientUi.WaitUntil(() => _ui.Get(form, () => ClientUi.Field(form, "SelectedNomenclature")) == curd);
                _ui.Handler(form, "picCamera_Click");
                Form camera = _ui.WaitForm("CameraForm");
                System.Drawing.Image photo = null;
                // Waits for the preview image and keeps it; its pixel format must not be 24-bit
                // RGB.
                ClientUi.WaitUntil(() => (photo = _ui.Get(camera, () => ClientUi.Control<PictureBox>(camera, "picPhoto").Image)) != null);
                Assert.NotEqual(System.Drawing.Imaging.PixelFormat.Format24bppRgb, _ui.Get(camera, () => photo.PixelFormat));
                // The comment typed on the camera form is saved with the photo and read back from
                // the database below.
                _ui.Do(camera, () => ClientUi.Control<TextBox>(camera, "txtComments").Text = "Упаковка");
                _ui.Handler(camera, "btnOK_Click");
                ClientUi.WaitUntil(() => !_ui.Get(form, () => camera.Visible));
                Close(form);
                // The shown photo is freed with the form: a freed bitmap no longer has a size.
                Assert.Throws<ArgumentException>(() => photo.Width);
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"System\State\Hardware"))
                    key.DeleteValue("Camera", false);
            }

            // Reads the photo straight from the database: a Photos row for the item's barcode
            // joined to its PhotoChunks rows. The first row must hold the comment, the item code
            // T1 and more than 1000 bytes of data.
            using (SqlCeConnection connection = new SqlCeConnection(Settings.Instance.ConnectionString))
            using (SqlCeCommand command = new SqlCeCommand("select p.Comments, p.ItemCode, c.Data from Photos p join PhotoChunks c on c.PhotoID = p.ID where p.ItemBarcode = @barcode", connection))
            {
                command.Parameters.Add("@barcode", curd.Barcode);
                connection.Open();
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Упаковка", reader.GetString(0));
                    Assert.Equal("T1", reader.GetString(1));
                    Assert.True(((byte[])reader.GetValue(2)).Length > 1000);
                }
            }
        }
    }
}
