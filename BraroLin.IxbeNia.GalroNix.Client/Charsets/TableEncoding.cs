using System.Text;

namespace BraroLin.IxbeNia.GalroNix.Client.Charsets
{
    /// <summary>
    /// Code pages of the exchange files and the printer (866, 1251, 1257, 20866).
    /// </summary>
    internal static class TableEncoding
    {
        public static Encoding GetTableEncoding(int codePage)
        {
            return Encoding.GetEncoding(codePage);
        }
    }
}
