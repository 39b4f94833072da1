using System.Windows.Forms;

namespace Norlania.GUI
{
  /// <summary>
  /// Text box with a drop-down of suggested values; any other text may still be typed. Typing
  /// completes from the suggestions.
  /// </summary>
  public class ChoiceTextBox : ComboBox, IFlatTextBox
  {
    public ChoiceTextBox()
    {
      DropDownStyle = ComboBoxStyle.DropDown;
      FlatStyle = FlatStyle.Flat;
      AutoCompleteMode = AutoCompleteMode.SuggestAppend;
      AutoCompleteSource = AutoCompleteSource.ListItems;
    }

    public FlatTextBoxType Type { get; set; } = FlatTextBoxType.SelectionList;

    /// <summary>Adds a suggestion once; adding the same text again does nothing.</summary>
    public void AddChoice(string choice)
    {
      if (!Items.Contains(choice))
      {
        Items.Add(choice);
      }
    }
  }
}
