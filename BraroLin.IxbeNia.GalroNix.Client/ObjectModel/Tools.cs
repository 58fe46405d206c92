/*
 * Gathers device helpers: beeps for successful and failed scans, an error dialog paired with an
 * error beep, lenient number parsing, the vertical scroll bar width, and decimal formatting
 * extensions. Beeps use the barcode reader's buzzer when the current reader supports it; otherwise
 * they play a sound resource through the Windows CE PlaySound call.
 */
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System;
using BraroLin.Common.Translation;
using BraroLin.IxbeNia.GalroNix.Client.Properties;
using BraroLin.Barcode;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Утилиты общего назначения
    /// </summary>
    internal static class Tools
    {
        [DllImport("coredll")]
        private static extern bool PlaySound(string filename, IntPtr hmod, uint fdwSound);

        [DllImport("coredll")]
        private static extern bool PlaySound(byte[] buffer, IntPtr hmod, uint fdwSound);

        public static void SuccessBeep()
        {
            if (BarcodeReader.CurrentReader.Supports(ReaderOptions.Buzzer))
            {
                BarcodeReader.CurrentReader.PlayBuzzer(17, 2, 100);
            }
            else
            {
                PlaySound(Resources.GoodRead, IntPtr.Zero, 4);
            }
        }

        public static void ErrorBeep()
        {
            if (BarcodeReader.CurrentReader.Supports(ReaderOptions.Buzzer))
            {
                BarcodeReader.CurrentReader.PlayBuzzer(6, 2, 300);
            }
            else
            {
                PlaySound(Resources.ErrorSound, IntPtr.Zero, 4);
            }
        }

        public static void ShowErrorMessageWithSound(string message)
        {
            ShowErrorMessageWithSound(message, "Ошибка".Translate());
        }

        public static void ShowErrorMessageWithSound(string message, string title)
        {
            // The beep runs on a new thread, so the modal dialog appears at once instead of
            // waiting for the sound to finish.
            ErrorBeepAsync();
            MessageBox.Show(message, title);
        }

        public static void ErrorBeepAsync()
        {
            Thread t = new Thread(new ThreadStart(delegate { Tools.ErrorBeep(); }));
            t.Start();
        }

        public static double StringToDouble(string s)
        {
            System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
            // Both dot and comma become the invariant decimal point, so "1,5" and "1.5" both give
            // 1.5. A value with a group separator, such as "1,234.5", turns into "1.234.5" and
            // Parse throws FormatException. A null string throws NullReferenceException.
            s = s.Replace(".", invariantCulture.NumberFormat.NumberDecimalSeparator);
            s = s.Replace(",", invariantCulture.NumberFormat.NumberDecimalSeparator);
            return Double.Parse(s, invariantCulture);
        }

        public static decimal ParseDecimal(string s)
        {
            System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
            // Applies the same normalisation as StringToDouble, with the same failure cases, but
            // parses to decimal.
            s = s.Replace(".", invariantCulture.NumberFormat.NumberDecimalSeparator);
            s = s.Replace(",", invariantCulture.NumberFormat.NumberDecimalSeparator);
            return decimal.Parse(s, invariantCulture);
        }

        [DllImport("coredll")]
        private static extern int GetSystemMetrics(int nIndex);

        private static readonly int SM_CXVSCROLL = 2;

        public static int VScrollWidth
        {
            // Returns the system's vertical scroll bar width in pixels.
            get { return Tools.GetSystemMetrics(SM_CXVSCROLL); }
        }

        public static string ToCompactString(this decimal qty)
        {
            // With a precision given, G drops trailing zeros, so 2.500 becomes "2.5", using the
            // current culture's decimal separator.
            return qty.ToString("G19");
        }

        public static string ToStringWithTwoSymbols(this decimal qty)
        {
            // N2 always shows two decimals with the current culture's group separator; for
            // example, 1234.5 becomes 1,234.50 under an English culture.
            return qty.ToString("N2");
        }        
    }

}
