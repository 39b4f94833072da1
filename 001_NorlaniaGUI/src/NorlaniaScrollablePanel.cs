using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Panel that scrolls vertically over its content. Controls added with AddControl keep their
  /// Top relative to the content, also while the panel is scrolled.
  /// </summary>
  public class NorlaniaScrollablePanel : UriosControl
  {
    public NorlaniaScrollablePanel()
    {
      AutoScroll = true;
    }

    /// <summary>A copy of the content controls, so callers may remove controls while looping.</summary>
    public List<Control> ContentControls => Controls.Cast<Control>().ToList();

    public int ControlCount => Controls.Count;

    /// <summary>Height the content needs; the scroll bar covers at least this height.</summary>
    public int ContentHeight
    {
      get => AutoScrollMinSize.Height;
      set => AutoScrollMinSize = new Size(0, value);
    }

    public void AddControl(Control control)
    {
      control.Top += AutoScrollPosition.Y;
      control.Left += AutoScrollPosition.X;
      Controls.Add(control);
    }

    public void RemoveControl(Control control)
    {
      Controls.Remove(control);
    }

    /// <summary>Removes and disposes all content.</summary>
    public void ClearContentPanel()
    {
      while (Controls.Count > 0)
      {
        Controls[0].Dispose();
      }
      AutoScrollMinSize = Size.Empty;
    }

    /// <summary>Scrolls back to the top and fits the scroll range to the content.</summary>
    public void ResetScrollBarMaximum()
    {
      AutoScrollPosition = Point.Empty;
      int bottom = Controls.Cast<Control>().Where(c => c.Visible).Select(c => c.Bottom).DefaultIfEmpty(0).Max();
      AutoScrollMinSize = new Size(0, bottom + _y5);
    }
  }
}
