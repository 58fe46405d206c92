using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using BraroLin.Common.Translation;
using BraroLin.IxbeNia.GalroNix.Client.Charsets;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;
using BraroLin.Terminal.Hardware.Bluetooth;

namespace BraroLin.IxbeNia.GalroNix.Client.Printing
{
    /// <summary>
    /// Prints labels and price tags on the printer named in the settings. A Zebra (CPCL) printer
    /// fills a format stored in it: the substitutes name, in the order of its variable fields, the
    /// value each field gets (NAME takes the next line of the name, BARCODE, PRICE, CODE, DATE).
    /// A TSC (TSPL) printer gets the format file from the terminal with {NAME1}..{NAMEn}, {BARCODE},
    /// {PRICE}, {CODE} and {DATE} replaced, n being the number of name lines in the settings.
    /// Names are cut into lines of at most PrinterMaxLineLen characters. Errors are thrown.
    /// </summary>
    internal static class PrintingTools
    {
        private static ILog _log = LogManager.GetLogger("PrintingTools");

        public static void PrintLabel(string name, string barcode, string code, DateTime date)
        {
            Settings settings = Settings.Instance;
            int copies = settings.PrintMultipleCopies ? settings.PrintCopies : 1;
            Print(settings.LabelFormat, settings.LabelSubstitutes, settings.LabelFileNameTSPL, settings.LabelLines, copies,
                name, barcode, string.Empty, code, date);
        }

        public static void PrintPriceTag(string name, string barcode, string priceText, string code)
        {
            Settings settings = Settings.Instance;
            Print(settings.PriceTagFormat, settings.PriceTagSubstitutes, settings.PriceTagFileNameTSPL, settings.PriceTagLines, 1,
                name, barcode, priceText, code, DateTime.Today);
        }

        private static void Print(string zebraFormat, string[] substitutes, string tsplFileName, int nameLines, int copies,
            string name, string barcode, string priceText, string code, DateTime date)
        {
            Settings settings = Settings.Instance;
            var values = new Dictionary<string, string>();
            values["BARCODE"] = barcode;
            values["PRICE"] = priceText;
            values["CODE"] = code ?? string.Empty;
            values["DATE"] = date.ToString("dd.MM.yyyy");
            List<string> lines = SplitName(name ?? string.Empty, settings.PrinterMaxLineLen, settings.PrinterSplitOnWordBoundary);

            if (settings.PrinterType == PrinterType.TSC_TSPL2)
            {
                Encoding encoding = TableEncoding.GetTableEncoding(1251);
                if (!File.Exists(tsplFileName))
                    throw new Exception(string.Format(TranslationTools.Translate("Не найден файл формата {0}."), tsplFileName));
                StringBuilder job = new StringBuilder(File.ReadAllText(tsplFileName, encoding));
                for (int i = 0; i < nameLines; i++)
                    job.Replace("{NAME" + (i + 1) + "}", i < lines.Count ? lines[i] : string.Empty);
                foreach (var value in values)
                    job.Replace("{" + value.Key + "}", value.Value);

                using (TSPL printer = settings.PrinterConnectionMode == PrinterConnectionMode.ConnectViaBluetooth
                    ? new TSPL(new BluetoothComPort(settings.PrinterBluetoothAddress)) : new TSPL(settings.PrinterCOMPort))
                {
                    printer.Connect();
                    _log.Info("Принтер TSPL: " + printer.GetModel());
                    for (int copy = 0; copy < copies; copy++)
                        printer.SendCommand(job.ToString());
                }
            }
            else
            {
                var fieldValues = new List<string>();
                int nameLine = 0;
                foreach (string substitute in substitutes)
                {
                    string key = substitute.Trim().ToUpperInvariant();
                    if (key == "NAME")
                        fieldValues.Add(nameLine < lines.Count ? lines[nameLine++] : string.Empty);
                    else
                        fieldValues.Add(values.ContainsKey(key) ? values[key] : string.Empty);
                }

                using (CPCL printer = settings.PrinterConnectionMode == PrinterConnectionMode.ConnectViaBluetooth
                    ? new CPCL(new BluetoothComPort(settings.PrinterBluetoothAddress)) : new CPCL(settings.PrinterCOMPort))
                {
                    printer.Connect();
                    for (int copy = 0; copy < copies; copy++)
                        printer.PrintFormat(zebraFormat, fieldValues.ToArray());
                }
            }
        }

        /// <summary>
        /// Cuts the text into lines of at most maxLen characters, at the last space before the
        /// limit when onWordBoundary is set and the line has one.
        /// </summary>
        private static List<string> SplitName(string text, int maxLen, bool onWordBoundary)
        {
            var lines = new List<string>();
            text = text.Trim();
            while (text.Length > 0)
            {
                int len = Math.Min(text.Length, Math.Max(maxLen, 1));
                if (onWordBoundary && len < text.Length)
                {
                    int space = text.LastIndexOf(' ', len);
                    if (space > 0) len = space;
                }
                lines.Add(text.Substring(0, len).Trim());
                text = text.Substring(len).Trim();
            }
            return lines;
        }
    }
}
