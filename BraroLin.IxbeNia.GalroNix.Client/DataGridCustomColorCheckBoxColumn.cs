using System.Windows.Forms;

namespace BraroLin.IxbeNia.GalroNix.Client
{
    /// <summary>
    /// Column style FullRowSelectDataGrid builds for Color properties: the colour's text in a
    /// read-only cell of the grid it belongs to.
    /// </summary>
    internal class DataGridCustomColorCheckBoxColumn : DataGridTextBoxColumn
    {
        public DataGrid Owner { get; set; }
    }
}
