using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Scrollable column of check boxes or radio buttons, one per added item, each holding its item
  /// in Tag. With AutoHeight the list grows or shrinks to show every item.
  /// </summary>
  public abstract class ButtonList<TButton> : UriosControl where TButton : ButtonBase, new()
  {
    private readonly List<TButton> _buttons = new List<TButton>();
    private bool _autoHeight;

    protected ButtonList()
    {
      AutoScroll = true;
    }

    protected List<TButton> Buttons => _buttons;

    public int ControlCount => _buttons.Count;

    public bool AutoHeight
    {
      get => _autoHeight;
      set
      {
        _autoHeight = value;
        FitHeight();
      }
    }

    /// <summary>Adds a button captioned text below the others; item goes into its Tag.</summary>
    public TButton Add(string text, object item)
    {
      var button = new TButton
      {
        Text = text,
        Tag = item,
        FlatStyle = FlatStyle.Flat,
        Left = 0,
        Top = _buttons.Count * _y20 + AutoScrollPosition.Y,
        Width = ClientSize.Width,
        Height = _y20,
        Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
      };
      _buttons.Add(button);
      Controls.Add(button);
      FitHeight();
      return button;
    }

    public void Clear()
    {
      foreach (TButton button in _buttons)
      {
        Controls.Remove(button);
        button.Dispose();
      }
      _buttons.Clear();
      FitHeight();
    }

    public void EnableAll()
    {
      _buttons.ForEach(button => button.Enabled = true);
    }

    private void FitHeight()
    {
      if (_autoHeight)
      {
        Height = _buttons.Count * _y20 + (Height - ClientSize.Height);
      }
    }
  }

  public class CheckBoxList : ButtonList<CheckBox>
  {
    public List<CheckBox> CheckBoxes => Buttons;

    /// <summary>The items of all checked boxes, as a List&lt;object&gt;.</summary>
    public object SelectedItem => Buttons.Where(box => box.Checked).Select(box => box.Tag).ToList();

    public void UncheckAll()
    {
      Buttons.ForEach(box => box.Checked = false);
    }
  }

  public class RadioButtonList : ButtonList<RadioButton>
  {
    public List<RadioButton> RadioButtons => Buttons;

    public bool IsChecked => Buttons.Any(radio => radio.Checked);

    /// <summary>The item of the checked button, or null when none is checked.</summary>
    public object SelectedItem => Buttons.FirstOrDefault(radio => radio.Checked)?.Tag;

    /// <summary>Checks the button whose item equals item; false when no button holds it.</summary>
    public bool CheckItem(object item)
    {
      RadioButton radio = Buttons.FirstOrDefault(button => Equals(button.Tag, item));
      if (radio == null)
      {
        return false;
      }
      radio.Checked = true;
      return true;
    }
  }
}
