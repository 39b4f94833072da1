using System;

namespace Norlania.GUI
{
  public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

  /// <summary>The value of a FlatTextBox before and after a change; either may be null.</summary>
  public class ValueChangedEventArgs : EventArgs
  {
    public ValueChangedEventArgs(object oldValue, object newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }

    public object OldValue { get; }

    public object NewValue { get; }
  }

  /// <summary>What FlatTextBox and ChoiceTextBox have in common for forms that hold either.</summary>
  public interface IFlatTextBox
  {
    string Text { get; set; }

    bool Visible { get; set; }

    FlatTextBoxType Type { get; set; }
  }
}
