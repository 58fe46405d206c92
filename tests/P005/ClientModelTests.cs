/*
 * Exercises the client's business model directly over a fresh database in every test. The areas
 * covered are barcode translation through units, weight masks and GS1 data, event storage and its
 * cache, the demo limit, and file import and export. Each test gets its own temporary folder,
 * created in the constructor and removed in Dispose. NewModel points the shared Settings.Instance
 * at a new database file in that folder before building an AppModel, so a test calls it before
 * touching the model.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using Xunit;

namespace BraroLin.Tests.P005
{
    /// <summary>
    /// 005's business layer as the program joins it: AppModel over the DataLayer of a database
    /// created by DataLayer.CreateDatabase, DataReader/DataWriter over the same model.
    /// </summary>
    [Collection("P005")]
    public class ClientModelTests : IDisposable
    {
        /// <summary>
        /// A unique name per instance; xUnit builds a new instance of the class for each test, so
        /// no two tests share a folder or a database file.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p005_" + Guid.NewGuid().ToString("N"));

        public ClientModelTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        internal AppModel NewModel()
        {
            // Settings.Instance is shared by every test, so the database path is set again each
            // time a model is made. CreateDatabase then makes the database from the resulting
            // connection string.
            Settings.Instance.DatabaseFile = Path.Combine(_dir, "GalroNix.sdf");
            DataLayer.CreateDatabase(Settings.Instance.ConnectionString);
            return new AppModel(Settings.Instance.ConnectionString);
        }

        [Fact]
        public void TranslateBarcodeFindsItemsByBarcodeUnitWeightMaskAndGs1AndRecordsTheEvent()
        {
            AppModel model = NewModel();
            model.InsertNomenclature("4600000000017", "Молоко", 50m, "M1");
            model.InsertNomenclature("77777", "Сыр весовой", 500m, "12345");
            Nomenclature milk = model.GetNomenclatureByBarcode("4600000000017").Single();
            Nomenclature cheese = model.GetNomenclatureByCode("12345").Single();
            // Registers 14600000000014 as a unit of milk holding 6, and a weight mask with the
            // fixed prefix 22.
            model.InsertUnit(milk, "14600000000014", 6);
            model.InsertWeightcodeMask("22CCCCCWWWWWF");
            decimal? quantity;

            // A plain item barcode yields that item and no quantity.
            string barcode = "4600000000017";
            Assert.Same(milk, model.TranslateBarcode(ref barcode, out quantity, true, false, false).Single());
            Assert.Null(quantity);

            // The unit barcode resolves to milk with quantity 6, and the ref argument is rewritten
            // to the item's own barcode.
            barcode = "14600000000014";
            Assert.Same(milk, model.TranslateBarcode(ref barcode, out quantity, true, false, false).Single());
            Assert.Equal(6m, quantity);
            Assert.Equal("4600000000017", barcode);

            // Read against the mask 22CCCCCWWWWWF, the digits after 22 split into 12345, the
            // cheese's code, and 01250, which the assert expects as quantity 1.25. Only NotEmpty
            // and All are checked, so several entries may come back as long as each is the cheese.
            barcode = "2212345012505";
            Nomenclature[] weighed = model.TranslateBarcode(ref barcode, out quantity, true, false, false);
            Assert.NotEmpty(weighed);
            Assert.All(weighed, n => Assert.Same(cheese, n));
            Assert.Equal(1.25m, quantity);

            // A GS1 string. Application identifier 01 carries the GTIN 04600000000017, which maps
            // to milk. 3103 carries a net weight with three decimals, so 001500 reads as 1.5.
            barcode = "0104600000000017" + "3103001500";
            Assert.Same(milk, model.TranslateBarcode(ref barcode, out quantity, true, false, false).Single());
            Assert.Equal(1.5m, quantity);

            // An unknown barcode gives an empty result. With the fourth argument true, the same
            // call adds an item with that barcode and returns it.
            barcode = "999";
            Assert.Empty(model.TranslateBarcode(ref barcode, out quantity, true, false, false));
            Nomenclature added = model.TranslateBarcode(ref barcode, out quantity, true, true, false).Single();
            Assert.Equal("999", added.Barcode);

            model.InsertCell("A-1", "C001");
            Cell cell = model.GetCellByBarcode("C001");
            // An event stored with a cell is found again only when that same cell is passed; the
            // lookup without a cell returns null. Having no document row, the event still counts
            // its 1.5 towards milk's collected total.
            Event evt = model.InsertEvent(null, milk, cell, 1.5m, null, 0m);
            Assert.Same(evt, model.GetEvents().Single());
            Assert.Same(cell, evt.Cell);
            Assert.Same(evt, model.GetEvent(null, milk, cell));
            Assert.Null(model.GetEvent(null, milk, null));
            Assert.Null(evt.DocumentRow);
            Assert.Equal(1.5m, model.GetCollectedByNomenclature(milk));
        }

        [Fact]
        public void ACommittedEventKeepsItsChangedTimeStamp()
        {
            AppModel model = NewModel();
            model.InsertNomenclature("4600000000017", "Молоко", 50m, "M1");
            Event evt = model.InsertEvent(null, model.GetNomenclatureByBarcode("4600000000017").Single(), null, 1m, null, 0m);
            evt.TimeStamp = new DateTime(2024, 3, 5, 14, 7, 9);
            evt.CommitChanges();
            // ClearCache drops the model's cached objects, so the event read back comes from the
            // database and its timestamp shows that CommitChanges stored it.
            model.ClearCache();
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), model.GetEvents().Single().TimeStamp);
        }

        [Fact]
        public void DemoModeRefusesTheFirstEventOfANewItemPastTheLimit()
        {
            AppModel model = NewModel();
            // IsDemo is static and shared across tests, hence the finally block that turns it off
            // again.
            AppModel.IsDemo = true;
            try
            {
                // With a limit of N, N+1 items are created and the first N each get an event. The
                // first event of the next new item is refused, while another event for an item
                // already counted is still accepted, leaving N+1 events.
                for (int i = 0; i <= AppModel.DemoLimitNomenclature; i++)
                    model.InsertNomenclature("B" + i, null, null, null);
                for (int i = 0; i < AppModel.DemoLimitNomenclature; i++)
                    model.InsertEvent(null, model.GetNomenclatureByBarcode("B" + i)[0], null, 1m, null, 0m);

                Nomenclature last = model.GetNomenclatureByBarcode("B" + AppModel.DemoLimitNomenclature)[0];
                Assert.Throws<DemoException>(() => model.InsertEvent(null, last, null, 1m, null, 0m));
                Assert.NotNull(model.InsertEvent(null, model.GetNomenclatureByBarcode("B0")[0], null, 1m, null, 0m));
                Assert.Equal(AppModel.DemoLimitNomenclature + 1, model.GetEventsCount());
            }
            finally
            {
                AppModel.IsDemo = false;
            }
        }

        [Fact]
        public void ImportOfACp1251FileFillsTheBaseAndTheEventsExportInTheSameFormat()
        {
            AppModel model = NewModel();
            Settings settings = Settings.Instance;
            // The file uses code page 1251, a two-character field delimiter, and quotes only
            // around non-empty strings; a doubled quote inside a quoted field stands for one quote
            // character.
            settings.FileExchangeCodePage = 1251;
            settings.FieldDelimiter = "||";
            settings.QuotingMode = QuotingMode.NonEmptyStringsOnly;
            string input = Path.Combine(_dir, "base.input");
            File.WriteAllText(input, string.Join("\r\n",
                "IxbeNia, Version 3.0",
                "[Cells]", "Стеллаж 1||C001",
                "[WeightcodeMasks]", "22cccccwwwwwf",
                "[Nomenclature]", "4600000000017||\"Молоко \"\"Простоквашино\"\"\"||59.90||M1", "77777||Сыр||500||12345",
                "[Units]", "4600000000017||14600000000014||6",
                "[Documents]", "4600000000017||10||Заказ 1",
                "[Events]", "Заказ 1||4600000000017||05.03.2024 14:07:09||Стеллаж 1||2||||M1||61.5"), Encoding.GetEncoding(1251));
            try
            {
                // Load fills every section. The lowercase mask comes back upper-cased, and the
                // price 59.90 is parsed. The event line joins milk's row in document "Заказ 1",
                // whose total is 10 and collected quantity 2.
                new DataReader(model, settings).Load(input);

                Nomenclature milk = model.GetNomenclatureByBarcode("4600000000017").Single();
                Assert.Equal("Молоко \"Простоквашино\"", milk.Name);
                Assert.Equal(59.90m, milk.Price);
                Assert.Equal(new[] { "22CCCCCWWWWWF" }, model.GetWeightcodeMasks());
                decimal? quantity;
                string barcode = "2212345012505";
                Assert.NotEmpty(model.TranslateBarcode(ref barcode, out quantity, false, false, false));
                Assert.Equal(1.25m, quantity);
                DocumentRow row = model.GetDocument("Заказ 1").GetRows().Single();
                Assert.Equal(10m, row.Total);
                Assert.Equal(2m, row.GetCollected());
                // The document row comes back as the same object through the document and through
                // the event.
                Assert.Same(row, model.GetDocument("Заказ 1").GetRows().Single());
                Assert.Same(row, model.GetEvents().Single().DocumentRow);
                Assert.Null(model.GetDocumentRow(milk));

                // The export writes the header, a blank line, an [Events] section and a trailing
                // blank line. Non-empty strings are quoted with inner quotes doubled, while the
                // empty field, the numbers and the timestamp stay bare. The item's name is
                // appended as the last field.
                string output = Path.Combine(_dir, "events.output");
                new DataWriter(settings).Write(output, model.GetEvents());
                Assert.Equal(new[] { "IxbeNia, Version 3.0", "", "[Events]",
                    "\"Заказ 1\"||\"4600000000017\"||05.03.2024 14:07:09||\"Стеллаж 1\"||2||||\"M1\"||61.5||\"Молоко \"\"Простоквашино\"\"\"", "" },
                    File.ReadAllLines(output, Encoding.GetEncoding(1251)));

                Event scanned = model.GetEvents().Single();
                // After all events are deleted, a new event for the weighed cheese exports its
                // barcode 77777. The single event now stored is a different object from the
                // imported one.
                model.DeleteEvents();
                model.InsertEvent(null, model.GetNomenclatureByCode("12345").Single(), null, 3m, null, 0m);
                new DataWriter(settings).Write(output, model.GetEvents());
                Assert.Contains("||\"77777\"||", File.ReadAllText(output, Encoding.GetEncoding(1251)));
                Assert.NotSame(scanned, model.GetEvents().Single());
            }
            finally
            {
                // Puts the delimiter back to its default because Settings.Instance outlives this
                // test.
                settings.FieldDelimiter = Settings.Consts.DefaultFieldDelimiter;
            }
        }
    }
}
