using System.Drawing;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Base form with the same DPI-scaled sizes as UriosControl.
  /// </summary>
  public class UriosForm : Form
  {
    protected readonly int _x5 = ScreenDpi.X(5), _x10 = ScreenDpi.X(10), _x15 = ScreenDpi.X(15),
      _x20 = ScreenDpi.X(20), _x25 = ScreenDpi.X(25), _x50 = ScreenDpi.X(50), _x75 = ScreenDpi.X(75),
      _x100 = ScreenDpi.X(100), _x130 = ScreenDpi.X(130), _x150 = ScreenDpi.X(150), _x200 = ScreenDpi.X(200),
      _x300 = ScreenDpi.X(300), _x400 = ScreenDpi.X(400), _x500 = ScreenDpi.X(500), _x600 = ScreenDpi.X(600);

    protected readonly int _y2 = ScreenDpi.Y(2), _y5 = ScreenDpi.Y(5), _y10 = ScreenDpi.Y(10),
      _y20 = ScreenDpi.Y(20), _y25 = ScreenDpi.Y(25), _y50 = ScreenDpi.Y(50), _y100 = ScreenDpi.Y(100);

    protected bool _initialized;

    public int DpiAwareX(int x) => ScreenDpi.X(x);

    public int DpiAwareY(int y) => ScreenDpi.Y(y);

    public void SetClientSizeWidth(int width)
    {
      ClientSize = new Size(width, ClientSize.Height);
    }

    /// <summary>
    /// Shrinks the form to the working area of its screen; with moveInside it is also moved so
    /// that no edge lies outside that area.
    /// </summary>
    public void ResizeToStayOnScreen(bool moveInside)
    {
      Rectangle area = Screen.FromControl(this).WorkingArea;
      Size size = new Size(System.Math.Min(Width, area.Width), System.Math.Min(Height, area.Height));
      if (size != Size)
      {
        Size = size;
      }
      if (!moveInside)
      {
        return;
      }
      int left = System.Math.Max(area.Left, System.Math.Min(Left, area.Right - Width));
      int top = System.Math.Max(area.Top, System.Math.Min(Top, area.Bottom - Height));
      Location = new Point(left, top);
    }
  }
}
