/*
 * Lets the user tick which collected documents to load. The constructor sorts a copy of the given
 * documents and lists each one with its line count and quantity total; the two links tick or
 * untick every item, and OK copies the ticked documents into SelectedDocuments. OK is refused with
 * a warning while nothing is ticked, so a DialogResult of OK always comes with at least one
 * document, while Cancel leaves SelectedDocuments empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects;
using BraroLin.IxbeNia.GalroNix.ManagedCelDriver.XmlEntites;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.UI
{
    internal partial class SelectDocumentDialog : Form
    {
        private class ListItem
        {
            public CollectedDataDocument Document { get; private set; }
            private int _lineCount;
            private double _totalQty;

            public ListItem(CollectedDataDocument document)
            {
                Document = document;
                // The counts are taken once here, so later changes to document.Lines do not update
                // the shown text.
                _lineCount = document.Lines.Count;
                _totalQty = 0;
                foreach (XmlCollectedDataLine line in document.Lines)
                {
                    _totalQty += line.Quantity;
                }
            }

            public override string ToString()
            {
                // Example: "Документ 3" with lines of 1.5 and 2 shows as "Документ 3; строк: 2;
                // всего: 3.5", with the decimal separator taken from the current culture.
                return string.Format("{0}; строк: {1}; всего: {2}", Document.DocumentNumber, _lineCount, _totalQty);
            }
        }

        public List<CollectedDataDocument> SelectedDocuments { get; private set; }

        public SelectDocumentDialog(IEnumerable<CollectedDataDocument> documents)
        {
            InitializeComponent();
            SelectedDocuments = new List<CollectedDataDocument>();
            // Sorting a copy leaves the caller's sequence untouched; the order comes from
            // CollectedDataDocument.CompareTo.
            List<CollectedDataDocument> sorted = new List<CollectedDataDocument>(documents);
            sorted.Sort();
            foreach (CollectedDataDocument document in sorted)
            {
                DocumentListBox.Items.Add(new ListItem(document));
            }
        }

        private void MarkAll(bool mark)
        {
            for (int index = 0; index < DocumentListBox.Items.Count; index++)
            {
                DocumentListBox.SetItemChecked(index, mark);
            }
        }

        private void OnOKButtonClick(object sender, EventArgs e)
        {
            this.SelectedDocuments = new List<CollectedDataDocument>();
            // CheckedItems yields the ListItem wrappers in list order, so the selection keeps the
            // sorted order.
            foreach (ListItem item in DocumentListBox.CheckedItems)
            {
                this.SelectedDocuments.Add(item.Document);
            }

            if (this.SelectedDocuments.Count == 0)
            {
                MessageBox.Show("Не выбрано ни одного документа!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // OKButton has no DialogResult of its own, so only this assignment closes the form
            // with OK.
            this.DialogResult = DialogResult.OK;
        }

        private void OnMarkAllLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MarkAll(true);
        }

        private void OnClearAllLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MarkAll(false);
        }
    }
}
