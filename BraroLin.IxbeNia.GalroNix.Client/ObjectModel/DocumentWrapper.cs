/*
 * Wraps a Document and extracts a short number from DocNum once, at construction. ToString then
 * returns either that short number or the full DocNum, depending on the current display setting.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
  class DocumentWrapper
  {
    private string _shortDocumentNumber;

    public Document Document { get; private set; }

    public DocumentWrapper(Document document)
    {
      Document = document;
      ParseDocumentNumber();
    }

    private void ParseDocumentNumber()
    {
      if (Document == null || string.IsNullOrEmpty(Document.DocNum))
      {
        return;
      }

      string[] parts = Document.DocNum.Split(' ');

      // For DocNum "A 123 от X", the last "от" is at index 2, giving "123"; index -1 or 0 leaves
      // the short number null.
      var index = Array.LastIndexOf(parts, "от");

      if (index < 1)
      {
        return;
      }

      _shortDocumentNumber = parts[index - 1];
    }

    public override string ToString()
    {
      if (Settings.Instance.DisplayDocumentTitleType == DisplayDocumentTitleType.DocumentNumberOnly &&
          !string.IsNullOrEmpty(_shortDocumentNumber))
      {
        return _shortDocumentNumber;
      }

      return Document.DocNum;
    }
  }
}
