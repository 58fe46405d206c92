// Stand-in for Microsoft.WindowsMobile.Forms.CameraCaptureDialog, the camera of a Windows Mobile terminal.
// There is no camera here: ShowDialog draws a picture of the asked Resolution and saves it as a JPEG
// to InitialDirectory\DefaultFileName, then returns OK with FileName set to that full path.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.Forms
{
  public enum CameraCaptureMode
  {
    Still
  }

  public class CameraCaptureDialog : IDisposable
  {
    public Form Owner { get; set; }
    public CameraCaptureMode Mode { get; set; }
    public string InitialDirectory { get; set; }
    public Size Resolution { get; set; }
    public string DefaultFileName { get; set; }
    public string FileName { get; private set; }

    public DialogResult ShowDialog()
    {
      Size size = Resolution.IsEmpty ? new Size(640, 480) : Resolution;
      string fileName = Path.Combine(InitialDirectory ?? Environment.CurrentDirectory, DefaultFileName ?? "Image.jpg");
      using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        g.Clear(Color.SteelBlue);
        g.FillEllipse(Brushes.Gold, size.Width / 4, size.Height / 4, size.Width / 2, size.Height / 2);
        g.DrawString(DateTime.Now.ToString(), SystemFonts.DefaultFont, Brushes.White, 4, 4);
        bitmap.Save(fileName, ImageFormat.Jpeg);
      }
      FileName = fileName;
      return DialogResult.OK;
    }

    public void Dispose()
    {
    }
  }
}
