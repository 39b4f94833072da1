using System;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ExtraFieldGui
{
	/// <summary>
	/// Extra field of relations or cases: with an empty id new fields are entered one after the
	/// other, otherwise the field of that id is edited.
	/// </summary>
	internal class EditExtraField
	{
		private readonly System.Windows.Forms.Form _form;

		public EditExtraField(Guid id, string caption, ExtraFieldFor extraFieldFor)
		{
			var panel = new ExtraFieldPanel(extraFieldFor);
			if (id == Guid.Empty)
			{
				_form = new RepetitiveInputForm { Panel = panel, Caption = caption, CaptionColor = Global.NeutralColor };
				return;
			}
			var editForm = new EditForm
			{
				Caption = caption,
				CaptionColor = Global.NeutralColor,
				CaptionDeleteButton = "Verwijder veld",
				BusinessObject = new ExtraField(id),
			};
			editForm.AddTab("Extra veld", panel);
			_form = editForm;
		}

		public void Show()
		{
			GuiMethods.ShowForm(_form);
			if (_form is RepetitiveInputForm inputForm)
				((IRepetitiveInputPanel)inputForm.Panel).Clean();
		}
	}
}
