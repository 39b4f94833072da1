/*
 * Builds a flat green save button, with its accept image after its text, whose 88 by 32 size at 96
 * DPI scales with the screen DPI.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI.Properties;

namespace Norlania.GUI
{
  public class OkButton : Button
  {
    public OkButton()
    {
      Graphics g = CreateGraphics();

      int width = (int) (88.0f * g.DpiX / 96.0f);
      int height = (int) (32.0f * g.DpiY / 96.0f);

      BackColor = NorlaniaColors.OkGreen;
      FlatStyle = FlatStyle.Flat;
      Image = Resources.accept;
      ImageAlign = ContentAlignment.MiddleLeft;
      // Unlike the cancel button, the text comes before the image here.
      TextImageRelation = TextImageRelation.TextBeforeImage;
      Size = new Size(width, height);
      Text = @"Opslaan";
      UseVisualStyleBackColor = false;
    }
  }
}
