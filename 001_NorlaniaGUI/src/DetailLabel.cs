using System;
using System.Windows.Forms;
using Norlania.Library.DataTypes;

namespace Norlania.GUI
{
  /// <summary>
  /// Label naming the kind of a contact detail (Type) or, when made with document names, of a WWFT
  /// document (DocumentType). Clicking it offers the other kinds, so the user can change it.
  /// </summary>
  public class DetailLabel : Label
  {
    private static readonly string[] ContactNames = { "Telefoon", "Mobiel", "Fax", "E-mail" };

    private readonly string[] _documentNames;
    private ContactInformationTypeEnumeration _type;
    private WwftDocumentType _documentType;

    public DetailLabel()
    {
      Cursor = Cursors.Hand;
      Font = UriosControl._defaultFont;
      UseMnemonic = false;
      ContextMenuStrip = new ContextMenuStrip();
      ShowName();
    }

    /// <summary>The names are those of the document types, in WwftDocumentType order.</summary>
    public DetailLabel(string[] documentNames) : this()
    {
      _documentNames = documentNames;
      ShowName();
    }

    public ContactInformationTypeEnumeration Type
    {
      get => _type;
      set
      {
        _type = value;
        ShowName();
      }
    }

    public WwftDocumentType DocumentType
    {
      get => _documentType;
      set
      {
        _documentType = value;
        ShowName();
      }
    }

    private string[] Names => _documentNames ?? ContactNames;

    private int Index => _documentNames != null ? (int)_documentType : (int)_type;

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      ContextMenuStrip.Items.Clear();
      for (int i = 0; i < Names.Length; i++)
      {
        int choice = i;
        var item = new ToolStripMenuItem(Names[i]) { Checked = i == Index };
        item.Click += (sender, args) => Choose(choice);
        ContextMenuStrip.Items.Add(item);
      }
      ContextMenuStrip.Show(this, 0, Height);
    }

    private void Choose(int index)
    {
      if (_documentNames != null)
        DocumentType = (WwftDocumentType)index;
      else
        Type = (ContactInformationTypeEnumeration)index;
    }

    private void ShowName()
    {
      Text = Index < Names.Length ? Names[Index] : string.Empty;
    }
  }
}
