using System;
using System.Drawing;

namespace Norlania.GUI
{
  /// <summary>
  /// Screen resolution read once from the desktop; sizes designed at 96 DPI are scaled by it.
  /// Falls back to 96 DPI where the desktop cannot be measured.
  /// </summary>
  internal static class ScreenDpi
  {
    private static readonly Lazy<SizeF> _dpi = new Lazy<SizeF>(() =>
    {
      try
      {
        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
          return new SizeF(g.DpiX, g.DpiY);
      }
      catch (Exception)
      {
        return new SizeF(96f, 96f);
      }
    });

    /// <summary>Fractions are truncated, as in CancelButton: 88 at 144 DPI gives 132.</summary>
    public static int X(int x) => (int)(x * _dpi.Value.Width / 96f);

    public static int Y(int y) => (int)(y * _dpi.Value.Height / 96f);
  }
}
