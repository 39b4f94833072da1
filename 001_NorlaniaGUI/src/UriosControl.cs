using System.Drawing;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Base user control of the Norlania and Urios screens. It offers DPI-scaled sizes (the _xNN and
  /// _yNN fields hold NN pixels at 96 DPI), the shared fonts, and OnFirstPaint for controls that build
  /// their content lazily.
  /// </summary>
  public class UriosControl : UserControl
  {
    public static readonly Font _defaultFont = new Font(MetroFonts.Win7SegoeUi, 8.25f);
    public static readonly Font _boldFont = new Font(_defaultFont, FontStyle.Bold);
    public static readonly Font _largerFont = new Font(MetroFonts.Win7SegoeUi, 12f, FontStyle.Bold);

    protected readonly int _x5 = ScreenDpi.X(5), _x10 = ScreenDpi.X(10), _x15 = ScreenDpi.X(15),
      _x20 = ScreenDpi.X(20), _x25 = ScreenDpi.X(25), _x50 = ScreenDpi.X(50), _x75 = ScreenDpi.X(75),
      _x100 = ScreenDpi.X(100), _x130 = ScreenDpi.X(130), _x150 = ScreenDpi.X(150), _x200 = ScreenDpi.X(200),
      _x300 = ScreenDpi.X(300), _x400 = ScreenDpi.X(400), _x500 = ScreenDpi.X(500), _x600 = ScreenDpi.X(600);

    protected readonly int _y2 = ScreenDpi.Y(2), _y5 = ScreenDpi.Y(5), _y10 = ScreenDpi.Y(10),
      _y20 = ScreenDpi.Y(20), _y25 = ScreenDpi.Y(25), _y50 = ScreenDpi.Y(50), _y100 = ScreenDpi.Y(100);

    /// <summary>Set by subclasses once their lazily built controls exist.</summary>
    protected bool _initialized;

    private bool _painted;

    public static AnchorStyles AllAnchorStyles()
    {
      return AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
    }

    public int DpiAwareX(int x) => ScreenDpi.X(x);

    public int DpiAwareY(int y) => ScreenDpi.Y(y);

    /// <summary>Runs once, on the first paint, before the control paints itself.</summary>
    public virtual void OnFirstPaint(PaintEventArgs e)
    {
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (!_painted)
      {
        _painted = true;
        OnFirstPaint(e);
      }
      base.OnPaint(e);
    }
  }
}
