// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the soft keyboard panel of a Windows CE terminal.
// There is no soft keyboard here: Enabled is a flag that raises EnabledChanged, Bounds is the strip the panel would cover.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
  public class InputPanel : Component
  {
    private bool _enabled;

    public event EventHandler EnabledChanged;

    public bool Enabled
    {
      get { return _enabled; }
      set
      {
        if (_enabled == value) return;
        _enabled = value;
        if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
      }
    }

    public Rectangle Bounds
    {
      get
      {
        Rectangle screen = Screen.PrimaryScreen.Bounds;
        return new Rectangle(0, screen.Height - 80, screen.Width, 80);
      }
    }
  }
}
