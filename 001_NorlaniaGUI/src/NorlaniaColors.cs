using System.Drawing;

namespace Norlania.GUI
{
  /// <summary>
  /// Button colours shared by the Norlania controls: green confirms, red cancels, orange is neutral.
  /// </summary>
  public static class NorlaniaColors
  {
    public static readonly Color OkGreen = Color.FromArgb(192, 255, 192);
    public static readonly Color CancelRed = Color.FromArgb(255, 192, 192);
    public static readonly Color NeutralOrange = Color.FromArgb(255, 224, 192);
  }
}
