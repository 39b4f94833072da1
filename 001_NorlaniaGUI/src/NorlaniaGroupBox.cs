/*
 * Flat-styled GroupBox in the shared default font. Caption is another name for Text, and InnerLeft
 * and InnerTop move five DPI-scaled pixels into the display rectangle.
 */
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>Flat group box; InnerLeft and InnerTop give where its content starts.</summary>
  public class NorlaniaGroupBox : GroupBox
  {
    public NorlaniaGroupBox()
    {
      FlatStyle = FlatStyle.Flat;
      Font = UriosControl._defaultFont;
    }

    public NorlaniaGroupBox(string caption) : this()
    {
      Text = caption;
    }

    public string Caption
    {
      get => Text;
      set => Text = value;
    }

    /// <summary>
    /// At 144 DPI, ScreenDpi.X(5) is 7 (7.5 truncated).
    /// </summary>
    public int InnerLeft => DisplayRectangle.Left + ScreenDpi.X(5);

    public int InnerTop => DisplayRectangle.Top + ScreenDpi.Y(5);
  }
}
