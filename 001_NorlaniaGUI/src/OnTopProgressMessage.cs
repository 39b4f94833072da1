using System.Drawing;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Small borderless window, centred on the screen and kept above other windows, that shows Text
  /// while a long task runs. Call Refresh after changing Text inside a busy loop.
  /// </summary>
  public class OnTopProgressMessage : Form
  {
    private readonly Label _labelMessage;

    public OnTopProgressMessage()
    {
      _labelMessage = new Label
      {
        Dock = DockStyle.Fill,
        TextAlign = ContentAlignment.MiddleCenter,
        Font = MetroFonts.Body,
        UseMnemonic = false,
      };
      Controls.Add(_labelMessage);
      FormBorderStyle = FormBorderStyle.FixedSingle;
      ControlBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterScreen;
      TopMost = true;
      BackColor = Color.White;
      ClientSize = new Size(ScreenDpi.X(360), ScreenDpi.Y(90));
    }

    public override string Text
    {
      get => _labelMessage?.Text ?? base.Text;
      set
      {
        base.Text = value;
        if (_labelMessage != null)
        {
          _labelMessage.Text = value;
        }
      }
    }
  }
}
