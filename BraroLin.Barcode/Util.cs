using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BraroLin.Barcode {
    internal static class Util {
        private const uint SPI_GETOEMINFO = 258;
        internal const uint SPI_GETPLATFORMTYPE = 257;

        [DllImport("coredll", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, StringBuilder pvParam, uint fWinIni);

        /// <summary>
        /// ASCII text of the first length bytes, up to the first NUL.
        /// </summary>
        internal static string GetStringFromBytes(byte[] data, int length) {
            int end = Array.IndexOf(data, (byte)0, 0, length);
            return Encoding.ASCII.GetString(data, 0, end < 0 ? length : end);
        }

        /// <summary>
        /// Device APIs give either ASCII or UTF-16 text: a zero second byte after a non-zero first
        /// one means UTF-16.
        /// </summary>
        internal static string GetStringFromBytes(byte[] data) {
            if (data.Length > 1 && data[0] != 0 && data[1] == 0) {
                return TrimZero(Encoding.Unicode.GetString(data));
            }
            return GetStringFromBytes(data, data.Length);
        }

        /// <summary>
        /// Cuts the text at the first NUL.
        /// </summary>
        internal static string TrimZero(string text) {
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// The terminal maker's OEM string, or "" where the system gives none.
        /// </summary>
        internal static string GetOemInfo() {
            return GetSystemParameterString(SPI_GETOEMINFO);
        }

        /// <summary>
        /// A text system parameter (SPI_GET...), or "" where the system gives none.
        /// </summary>
        internal static string GetSystemParameterString(uint action) {
            StringBuilder sb = new StringBuilder(128);
            try {
                if (SystemParametersInfo(action, (uint)sb.Capacity, sb, 0)) {
                    return sb.ToString();
                }
            }
            catch (DllNotFoundException) {
            }
            catch (EntryPointNotFoundException) {
            }
            return string.Empty;
        }
    }
}
