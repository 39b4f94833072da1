/*
 * Wraps an EditForm set up to edit the memo of a final invoice in a single tab. The id constructor
 * first loads the invoice, and Show then displays the prepared form.
 */
using System;
using System.Windows.Forms;

using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.InvoiceGui
{
  internal class EditMemo
  {
    private EditMemo()
    {
    }

    public EditMemo(Guid id)
      : this(new FinalInvoice(id))
    {
    }

    public EditMemo(FinalInvoice invoice)
    {
      _editForm = new EditForm();

      _editForm.Caption = "Memo bewerken";
      _editForm.CaptionColor = Global.InvoiceColor;
      _editForm.CaptionDeleteButton = "Verwijder memo";
      _editForm.BusinessObject = invoice;

      _editForm.AddTab("Memo", new MemoPanel());
    }

    public void Show()
    {
      GuiMethods.ShowForm(_editForm);
    }

    private EditForm _editForm;
  }
}
