/*
 * Builds the input panel for time-line abbreviations by adding a default-factor box to the shared
 * code-and-name panel. The same panel serves two forms: one for entering abbreviations in a row
 * and one for editing a single abbreviation by id. ReadExtra and WriteExtra move DefaultFactor
 * between the box and the item.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ActivityAbbreviationGui
{
	/// <summary>Input abbreviation of time lines: code, description and the factor a new line gets.</summary>
	internal class ActivityAbbreviationPanel : CodeNamePanel<ActivityAbbreviation>
	{
		private readonly FlatTextBox _textFactor;

		public ActivityAbbreviationPanel() : base("Afkorting", "Omschrijving")
		{
			Label label = GuiMethods.CreateLabel("Standaard factor", 0, _top);
			_textFactor = GuiMethods.CreateTextBox(_x100 + _x20, _top, _x75);
			_textFactor.Type = FlatTextBoxType.Factor;
			// A new or cleaned panel starts at factor 1, and Clean below sets that same value
			// again.
			_textFactor.DecimalValue = 1m;
			Controls.Add(label);
			Controls.Add(_textFactor);
			// Listing the box in _enterKeyList lets the Enter key handling reach it as well.
			_enterKeyList.Add(_textFactor);
		}

		protected override void ReadExtra(ActivityAbbreviation item) => _textFactor.DecimalValue = item.DefaultFactor;

		protected override void WriteExtra(ActivityAbbreviation item) => item.DefaultFactor = _textFactor.DecimalValue;

		public override DataValidation ValidateUserInput()
		{
			var validation = new DataValidation();
			// Only a negative factor is refused, so 0 passes.
			if (_textFactor.DecimalValue < 0)
				validation.AddMessage("De factor mag niet negatief zijn.", DataValidationEnumeration.Error);
			return validation;
		}

		public override void Clean()
		{
			base.Clean();
			_textFactor.DecimalValue = 1m;
		}
	}

	internal class EnterActivityAbbreviations : EnterItems
	{
		public EnterActivityAbbreviations() : base("Afkortingen tijdregels invoeren", new ActivityAbbreviationPanel()) { }
	}

	internal class EditActivityAbbreviation : EditItem
	{
		public EditActivityAbbreviation(Guid id)
			: base("Afkorting bewerken", "Verwijder afkorting", "Afkorting", new ActivityAbbreviation(id), new ActivityAbbreviationPanel()) { }
	}
}
