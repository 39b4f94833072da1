/*
 * A header label that tiles a bar image as its background and paints its text in bold white on top
 * of it.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI.Properties;

namespace Norlania.GUI
{
  public class HeaderLabel : UriosControl
  {
    private Brush _fontBrush = new SolidBrush(Color.White);

    public HeaderLabel()
    {
      Font = new Font(Font, FontStyle.Bold);
      BackgroundImage = Resources.blue_bar;
      BackgroundImageLayout = ImageLayout.Tile;
    }

    public override string Text
    {
      get { return base.Text; }
      set { base.Text = value; }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      // Runs after base painting so the text stays above the tiled background.
      e.Graphics.DrawString(Text, Font, _fontBrush, _x10, _y5);
    }

  }
}
