/*
 * Thin wrappers that configure shared forms for employees. EnterEmployees and EnterRecofaFactors
 * put a panel into a repeated-input form and empty that panel after ShowForm returns.
 * EditRecofaFactor loads one factor by id into an EditForm with a single tab.
 */
using System;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.EmployeeGui
{
	/// <summary>Repeated entry of new employees (EmployeePanel refuses one more than the licence allows).</summary>
	internal class EnterEmployees
	{
		private readonly RepetitiveInputForm _inputForm = new RepetitiveInputForm();

		public EnterEmployees()
		{
			_inputForm.Panel = new EmployeePanel();
			_inputForm.Caption = "Advocaten / medewerkers invoeren";
			_inputForm.CaptionColor = Global.NeutralColor;
		}

		public void Show()
		{
			// The panel is reached through the IRepetitiveInputPanel interface to empty it after
			// the form is shown.
			GuiMethods.ShowForm(_inputForm);
			((IRepetitiveInputPanel)_inputForm.Panel).Clean();
		}
	}

	/// <summary>Repeated entry of Recofa experience factors of one employee.</summary>
	internal class EnterRecofaFactors
	{
		private readonly RepetitiveInputForm _inputForm = new RepetitiveInputForm();
		private readonly RecofaFactorPanel _panel = new RecofaFactorPanel();

		public EnterRecofaFactors()
		{
			_inputForm.Panel = _panel;
			_inputForm.Caption = "Ervaringsfactoren invoeren";
			_inputForm.CaptionColor = Global.NeutralColor;
		}

		/// <summary>
		/// Reads and writes the panel's own EmployeeId, so this wrapper keeps no copy of it.
		/// </summary>
		public Guid EmployeeId
		{
			get => _panel.EmployeeId;
			set => _panel.EmployeeId = value;
		}

		public void Show()
		{
			GuiMethods.ShowForm(_inputForm);
			// Empties the same panel instance that the form shows.
			_panel.Clean();
		}
	}

	/// <summary>Edit form of one Recofa experience factor.</summary>
	internal class EditRecofaFactor
	{
		private readonly EditForm _editForm = new EditForm();

		public EditRecofaFactor(Guid id)
		{
			_editForm.Caption = "Ervaringsfactor bewerken";
			_editForm.CaptionColor = Global.NeutralColor;
			// The delete caption is set, but the button stays hidden because ShowDeleteButton is
			// left false.
			_editForm.CaptionDeleteButton = "Verwijder ervaringsfactor";
			// Set before AddTab, which reads the factor into the panel at once.
			_editForm.BusinessObject = new RecofaFactor(id);
			_editForm.AddTab("Ervaringsfactor", new RecofaFactorPanel());
		}

		public void Show()
		{
			GuiMethods.ShowForm(_editForm);
		}
	}
}
