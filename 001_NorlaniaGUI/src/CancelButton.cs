/*
 * Builds a flat red cancel button, with a cross image before its text, whose 88 by 32 size at 96
 * DPI scales with the screen DPI.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI.Properties;

namespace Norlania.GUI
{
  public class CancelButton : Button
  {
    public CancelButton()
    {
      Graphics g = CreateGraphics();

      // At 144 DPI, 88 * 144 / 96 gives 132 wide and 48 high; the cast drops any fraction.
      int width = (int) (88.0f * g.DpiX / 96.0f);
      int height = (int) (32.0f * g.DpiY / 96.0f);

      BackColor = NorlaniaColors.CancelRed;
      FlatStyle = FlatStyle.Flat;
      Image = Resources.cross;
      ImageAlign = ContentAlignment.MiddleLeft;
      Text = @"Annuleren";
      TextImageRelation = TextImageRelation.ImageBeforeText;
      Size = new Size(width, height);
      UseVisualStyleBackColor = false;
    }
  }
}
