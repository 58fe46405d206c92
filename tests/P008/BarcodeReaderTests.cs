/*
 * Checks which reader this machine gets and the path a scan takes from BarcodeReader to the active
 * form's consumer, with GS1 data turned into its human-readable form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraroLin.Barcode;
using Xunit;

namespace BraroLin.Tests.P008 {
    /// <summary>
    /// Tests in the WinForms collection run one at a time rather than in parallel with each other.
    /// </summary>
    [Collection("WinForms")]
    public class BarcodeReaderTests {
        [Fact]
        public void ThisMachineGetsTheScannerStandIn() {
            Assert.Equal("BraroLin.Barcode.Scanner.TextFileScanner", BarcodeReader.CurrentReader.GetType().FullName);
        }

        [Fact]
        public void ScansReachTheActiveFormsConsumerInHumanReadableForm() {
            // The transformation is added to the static reader before the scans below are
            // processed.
            BarcodeReader.AddTransformation(new GS1HriTransformation());
            List<string> received = new List<string>();
            using (Form form = new Form())
            using (BarcodeConsumer consumer = new BarcodeConsumer()) {
                consumer.Owner = form;
                consumer.BarcodeRead += delegate(object sender, BarcodeReadEventArgs e) { received.Add(e.Barcode); };
                form.Show();
                // GS1-128 data behind the ]C1 identifier; the GS character ends the
                // variable-length value of AI 10.
                BarcodeReader.BarcodeProcessor("]C1" + "0104601234567890" + "10ABC\x1d" + "17251231", Symbology.CodeGS1_128);
                BarcodeReader.BarcodeProcessor("4601234567890", Symbology.Ean13);
                // Delivery is awaited by pumping messages until both scans arrive or five seconds
                // pass.
                DateTime end = DateTime.Now.AddSeconds(5);
                while (received.Count < 2 && DateTime.Now < end) {
                    Application.DoEvents();
                }
            }
            Assert.Equal(new[] { "(01)04601234567890(10)ABC(17)251231", "4601234567890" }, received);
        }
    }
}
