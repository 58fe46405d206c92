using BraroLin.Common.Translation;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// A code page offered for file exchange, bound to the combo box by its property names.
    /// </summary>
    internal class CodePageItem
    {
        public int CodePage { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A printer type in the printer combo box, shown by its Name.
    /// </summary>
    internal class PrinterTypeItem
    {
        public string Name { get; set; }
        public PrinterType PrinterType { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A way of showing document titles in the view combo box, shown by its translated name.
    /// </summary>
    internal class DocumentTitleTypeItem
    {
        private readonly string _name;

        public DocumentTitleTypeItem(string name, DisplayDocumentTitleType documentTitleType)
        {
            _name = name;
            DocumentTitleType = documentTitleType;
        }

        public DisplayDocumentTitleType DocumentTitleType { get; private set; }

        public override string ToString()
        {
            return TranslationTools.Translate(_name);
        }
    }

    /// <summary>
    /// Compile-time switches of the data acquisition screen.
    /// </summary>
    internal static class Consts
    {
        /// <summary>
        /// The auto-commit setting also applies to goods chosen from a list, not only to scanned
        /// ones.
        /// </summary>
        public const bool AutoCommitRecordAfterNomenclatureSelection = true;
    }
}
