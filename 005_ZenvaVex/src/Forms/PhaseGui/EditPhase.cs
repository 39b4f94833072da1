/*
 * Opens an edit form for one phase, given directly or built from an id, with the phase set as the
 * form's business object and shown on one tab through a phase panel.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.PhaseGui
{
	internal class EditPhase
	{
		private EditForm _editForm;

		private EditPhase()
		{
		}

		/// <summary>
		/// Builds a Phase from the id and passes it on to the other constructor.
		/// </summary>
		public EditPhase(Guid id) : this(new Phase(id))
		{
		}

		public EditPhase(Phase phase)
		{
			_editForm = new EditForm();
			_editForm.Caption = "Fase bewerken";
			_editForm.CaptionColor = Global.NeutralColor;
			_editForm.CaptionDeleteButton = "Verwijder fase";
			_editForm.BusinessObject = phase;
			_editForm.AddTab("Fase", new PhasePanel());
		}

		public void Show()
		{
			GuiMethods.ShowForm(_editForm);
		}
	}
}
