/*
 * Shared Segoe UI fonts in fixed point sizes, each created once as a static field.
 */
using System.Drawing;

namespace Norlania.GUI
{
  public static class MetroFonts
  {
    public const string Win7SegoeUi = "Segoe UI";
    
    public static Font Header = new Font(Win7SegoeUi, 18);
    public static Font Subheader = new Font(Win7SegoeUi, 14);
    public static Font Button = new Font(Win7SegoeUi, 11, FontStyle.Bold);
    public static Font Body = new Font(Win7SegoeUi, 9);
    
    public static Font TertiaryInfo = new Font(Win7SegoeUi, 8);
    /// <summary>
    /// Derived from Body, so it keeps the 9-point size and only adds bold.
    /// </summary>
    public static Font BodyBold = new Font(Body, FontStyle.Bold);
  }
}
