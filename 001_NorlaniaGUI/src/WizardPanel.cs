using System.Windows.Forms;
using Norlania.BusinessLogic;

namespace Norlania.GUI
{
  /// <summary>
  /// One page of a wizard or edit form. It shows the fields of a business object: ReadProperties
  /// fills them, ValidateUserInput checks them and WriteProperties puts them back. Enter walks
  /// through the controls registered in the enter list.
  /// </summary>
  public class WizardPanel : UriosControl
  {
    /// <summary>Distance between two rows of fields.</summary>
    protected int _lineHeight;

    protected EnterControlList _enterKeyList = new EnterControlList();

    /// <summary>True when the panel edits an existing object rather than entering a new one.</summary>
    protected bool _editMode;

    public WizardPanel()
    {
      _lineHeight = _y25;
    }

    public void AddToEnterControlList(Control control)
    {
      _enterKeyList.Add(control);
    }

    /// <summary>Focuses the first usable control of the enter list, or else the first tab stop.</summary>
    public void FocusFirstControl()
    {
      Control first = _enterKeyList?.FirstFocusable();
      if (first != null)
      {
        first.Focus();
      }
      else
      {
        SelectNextControl(null, true, true, true, false);
      }
    }

    /// <summary>Fills the fields from obj. A page without fields of its own leaves this as it is.</summary>
    public virtual void ReadProperties(IBusinessObject obj)
    {
    }

    /// <summary>Writes the fields into obj; the reverse of ReadProperties.</summary>
    public virtual void WriteProperties(IBusinessObject obj)
    {
    }

    /// <summary>Checks the fields; a page without fields has nothing to report.</summary>
    public virtual DataValidation ValidateUserInput()
    {
      return new DataValidation();
    }
  }
}
