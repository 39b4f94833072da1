using System;
using System.Drawing;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Tool window that helps fill one FlatTextBox, such as a pick list or an abbreviation list. It
  /// follows the input box: it is placed under the box when the box gets focus and hides when focus
  /// leaves both the box and this window.
  /// </summary>
  public class HelperForm : Form
  {
    protected FlatTextBox _inputBox;
    protected Form _inputForm;
    protected EventHandler _textBoxEnterHandler;
    protected EventHandler _textBoxLeaveHandler;

    public HelperForm()
    {
      FormBorderStyle = FormBorderStyle.SizableToolWindow;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      KeyPreview = true;
      Size = new Size(ScreenDpi.X(300), ScreenDpi.Y(200));
    }

    /// <summary>Form holding the input box; its cancel button answers Escape in the helper.</summary>
    public Form InputForm
    {
      get => _inputForm;
      set => _inputForm = value;
    }

    public virtual FlatTextBox InputBox
    {
      get => _inputBox;
      set
      {
        if (_inputBox != null)
        {
          _inputBox.TextBox.Enter -= _textBoxEnterHandler;
          _inputBox.TextBox.Leave -= _textBoxLeaveHandler;
        }
        _inputBox = value;
        if (_inputBox != null)
        {
          _textBoxEnterHandler = _textBoxEnterHandler ?? OnTextBoxEnter;
          _textBoxLeaveHandler = _textBoxLeaveHandler ?? OnInputBoxLeave;
          _inputBox.TextBox.Enter += _textBoxEnterHandler;
          _inputBox.TextBox.Leave += _textBoxLeaveHandler;
          // A helper bound to its box while the box is being entered (by a handler of that Enter) takes that Enter too.
          if (_inputBox.GetContainerControl()?.ActiveControl == _inputBox)
          {
            OnInputBoxEnter(_inputBox, EventArgs.Empty);
          }
        }
      }
    }

    /// <summary>
    /// The box's Enter reaches the helper only while the helper still has the box: an earlier
    /// handler of the same Enter may have replaced the helper and disposed it, which takes its box.
    /// </summary>
    private void OnTextBoxEnter(object sender, EventArgs e)
    {
      if (_inputBox != null)
      {
        OnInputBoxEnter(sender, e);
      }
    }

    /// <summary>Places the helper right under the input box, on screen.</summary>
    protected virtual void OnInputBoxEnter(object sender, EventArgs e)
    {
      if (_inputBox == null)
      {
        return;
      }
      Point below = _inputBox.PointToScreen(new Point(0, _inputBox.Height));
      Rectangle area = Screen.FromControl(_inputBox).WorkingArea;
      Width = Math.Max(Width, _inputBox.Width);
      Location = new Point(Math.Min(below.X, area.Right - Width), below.Y + Height > area.Bottom ? below.Y - _inputBox.Height - Height : below.Y);
    }

    /// <summary>
    /// Called when the input box loses focus, and by subclasses when a choice was made in the
    /// helper (sender is then one of its controls). Hides the helper, except while the user only
    /// moved focus into it; after a choice focus returns to the input box.
    /// </summary>
    protected virtual void OnInputBoxLeave(object sender, EventArgs e)
    {
      bool choiceMade = sender is Control control && control != this && Contains(control);
      if (!Visible || (!choiceMade && ContainsFocus))
      {
        return;
      }
      Hide();
      if (choiceMade)
      {
        _inputBox?.Focus();
      }
    }

    protected override void OnDeactivate(EventArgs e)
    {
      base.OnDeactivate(e);
      if (_inputBox == null || !_inputBox.Focused)
      {
        Hide();
      }
    }

    /// <summary>Closing only hides the helper, so it can be shown again for the same box.</summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      if (e.CloseReason == CloseReason.UserClosing)
      {
        e.Cancel = true;
        Hide();
      }
      base.OnFormClosing(e);
    }
  }
}
