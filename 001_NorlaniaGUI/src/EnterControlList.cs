using System.Collections.Generic;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Controls in the order the Enter key walks through them. Enter in one of them moves focus to
  /// the next visible, enabled one; a wizard bar at the end hands focus to its Next or Save button.
  /// </summary>
  public class EnterControlList
  {
    private readonly List<Control> _controls = new List<Control>();

    public int Count => _controls.Count;

    public Control this[int index] => _controls[index];

    public void Add(Control control)
    {
      if (control == null || _controls.Contains(control))
      {
        return;
      }
      _controls.Add(control);
      control.KeyDown += OnControlKeyDown;
    }

    /// <summary>First control that can take focus, or null.</summary>
    public Control FirstFocusable()
    {
      return _controls.Find(CanFocus);
    }

    /// <summary>
    /// Moves focus from current to the next control that can take it; returns false when current
    /// is not in the list or nothing after it can take focus.
    /// </summary>
    public bool FocusNextControl(Control current)
    {
      int index = current == null ? -1 : _controls.IndexOf(current);
      if (index < 0)
      {
        return false;
      }
      for (int i = index + 1; i < _controls.Count; i++)
      {
        if (CanFocus(_controls[i]))
        {
          _controls[i].Focus();
          return true;
        }
      }
      return false;
    }

    /// <summary>Moves focus on from the listed control that holds it now.</summary>
    public bool FocusNextControl()
    {
      return FocusNextControl(_controls.Find(control => control.ContainsFocus));
    }

    private static bool CanFocus(Control control)
    {
      return control.Visible && control.Enabled && control.CanFocus;
    }

    private void OnControlKeyDown(object sender, KeyEventArgs e)
    {
      var control = (Control)sender;
      bool multiLineText = control is TextBoxBase box && box.Multiline;
      if (e.KeyCode == Keys.Return && !e.Shift && !multiLineText && FocusNextControl(control))
      {
        e.Handled = true;
        e.SuppressKeyPress = true;
      }
    }
  }
}
