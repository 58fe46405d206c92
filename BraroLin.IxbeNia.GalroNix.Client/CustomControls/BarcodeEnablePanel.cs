using System.Drawing;
using System.Windows.Forms;
using BraroLin.Barcode;
using BraroLin.IxbeNia.GalroNix.Client.ObjectModel;

namespace BraroLin.IxbeNia.GalroNix.Client.CustomControls
{
    /// <summary>
    /// One row of the barcode settings tab: a check box that turns a symbology of the scanner on
    /// or off. It shows the scanner's current state; SaveNewBarcodeState applies a change and keeps
    /// it as the user's value, which MainForm applies again at every start.
    /// </summary>
    internal class BarcodeEnablePanel : Panel
    {
        private readonly Symbology _symbology;
        private readonly CheckBox _chkEnabled;

        public BarcodeEnablePanel(Symbology symbology, int width)
        {
            _symbology = symbology;
            _chkEnabled = new CheckBox();
            _chkEnabled.Location = new Point(4, 0);
            _chkEnabled.Size = new Size(width - 8, 20);
            _chkEnabled.Text = symbology.ToString();
            _chkEnabled.Checked = BarcodeReader.CurrentReader.Symbologies[symbology].Enabled;
            Size = new Size(width, 22);
            Controls.Add(_chkEnabled);
        }

        public void SaveNewBarcodeState()
        {
            ISymbology symbology = BarcodeReader.CurrentReader.Symbologies[_symbology];
            if (symbology.Enabled == _chkEnabled.Checked) return;

            // The scanner's own state is recorded once, so closing the program can restore it.
            Settings settings = Settings.Instance;
            if (!settings.DefaultSymbologyState.ContainsKey(_symbology))
                settings.DefaultSymbologyState[_symbology] = symbology.Enabled;
            settings.UserSymbologyState[_symbology] = _chkEnabled.Checked;
            symbology.Enabled = _chkEnabled.Checked;
        }
    }
}
