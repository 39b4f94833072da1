/*
 * NorlaniaControlBox paints a bold caption with a dividing line under it and reports the inner
 * area where content belongs. ScrollableNorlaniaControlBox fills that inner area with an
 * auto-scrolling panel. It stacks each added label or control under the previous one by keeping a
 * running offset, _nextTop, which Clear sets back to zero.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Box with a bold caption over a line; content goes below InnerTop and between InnerLeft and
  /// InnerLeft + InnerWidth.
  /// </summary>
  public class NorlaniaControlBox : UriosControl
  {
    private string _caption = string.Empty;

    public NorlaniaControlBox()
    {
      // The dividing line spans ClientSize.Width, so the box must repaint whenever it is resized.
      SetStyle(ControlStyles.ResizeRedraw, true);
      Height = _y100;
    }

    public string Caption
    {
      get => _caption;
      set
      {
        _caption = value ?? string.Empty;
        Invalidate();
      }
    }

    /// <summary>
    /// The line is drawn _y2 above this height, and content starts _y5 below it at InnerTop.
    /// </summary>
    protected int CaptionHeight => _boldFont.Height + _y10;

    public int InnerTop => CaptionHeight + _y5;

    public int InnerLeft => _x10;

    public int InnerWidth => ClientSize.Width - 2 * InnerLeft;

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      TextRenderer.DrawText(e.Graphics, _caption, _boldFont, new Point(_x5, _y5), ForeColor);
      int y = CaptionHeight - _y2;
      e.Graphics.DrawLine(SystemPens.ControlDark, _x5, y, ClientSize.Width - _x5, y);
    }
  }

  /// <summary>
  /// Control box whose content is a scrolling column of lines: plain, bold or underlined labels,
  /// empty lines and any other control, each below the previous one.
  /// </summary>
  public class ScrollableNorlaniaControlBox : NorlaniaControlBox
  {
    private static readonly Font _underlineFont = new Font(_defaultFont, FontStyle.Underline);
    private readonly Panel _content;
    private int _nextTop;

    public ScrollableNorlaniaControlBox()
    {
      // The panel's size comes from the box's client size at construction.
      _content = new Panel
      {
        AutoScroll = true,
        Left = InnerLeft,
        Top = InnerTop,
        Width = InnerWidth,
        Height = ClientSize.Height - InnerTop,
        Anchor = AllAnchorStyles(),
      };
      Controls.Add(_content);
    }

    public Control.ControlCollection ContentControls => _content.Controls;

    public Label AddLabel(string text) => AddLabel(text, _defaultFont);

    public Label AddBoldLabel(string text) => AddLabel(text, _boldFont);

    public Label AddUnderlineLabel(string text) => AddLabel(text, _underlineFont);

    public void AddEmptyLine()
    {
      _nextTop += _defaultFont.Height;
    }

    public void AddControl(Control control)
    {
      control.Left = 0;
      // AutoScrollPosition.Y is zero or negative, which turns the logical offset into panel
      // coordinates. For example, with _nextTop 200 and the panel scrolled 50 down, Top is 150, so
      // the new control still lands directly under the last one.
      control.Top = _nextTop + _content.AutoScrollPosition.Y;
      _content.Controls.Add(control);
      _nextTop += control.Height;
    }

    public void Clear()
    {
      // Disposing a control removes it from the collection, so index 0 always holds the next
      // control until the panel is empty.
      while (_content.Controls.Count > 0)
      {
        _content.Controls[0].Dispose();
      }
      _nextTop = 0;
    }

    private Label AddLabel(string text, Font font)
    {
      // The scrollbar width is subtracted so wrapped text stays clear of it. Width has a floor of
      // _x50, and a MaximumSize height of 0 leaves the height unlimited.
      int width = _content.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
      var label = new Label
      {
        Text = text,
        Font = font,
        AutoSize = true,
        MaximumSize = new Size(System.Math.Max(width, _x50), 0),
        UseMnemonic = false,
      };
      AddControl(label);
      return label;
    }
  }
}
