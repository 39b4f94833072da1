/*
 * Extends the shared code-and-description panel with a choice of agenda type. The type is shown as
 * two radio buttons, appointment and deadline. ReadExtra and WriteExtra map those buttons to
 * DefaultType and back, while the base handles the code and the description.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.DeadlineAbbreviationGui
{
	/// <summary>Input abbreviation of agenda items: code, description and whether a new item is an appointment or a deadline.</summary>
	internal class DeadlineAbbreviationPanel : CodeNamePanel<DeadlineAbbreviation>
	{
		private readonly RadioButton _radioAppointment;
		private readonly RadioButton _radioDeadline;

		/// <summary>
		/// The base gets the captions for its code and description fields.
		/// </summary>
		public DeadlineAbbreviationPanel() : base("Afkorting", "Omschrijving")
		{
			// Both buttons sit on the _top row, to the right of the "Soort" label.
			_radioAppointment = GuiMethods.CreateRadioButton("afspraak", _x100 + _x20, _top);
			_radioDeadline = GuiMethods.CreateRadioButton("termijn", _x200 + _x20, _top);
			// New input starts as an appointment, so exactly one button is checked from the start.
			_radioAppointment.Checked = true;
			Controls.Add(GuiMethods.CreateLabel("Soort", 0, _top));
			Controls.Add(_radioAppointment);
			Controls.Add(_radioDeadline);
		}

		protected override void ReadExtra(DeadlineAbbreviation item)
		{
			// Any DefaultType other than Deadline shows as an appointment.
			_radioDeadline.Checked = item.DefaultType == AgendaType.Deadline;
			_radioAppointment.Checked = !_radioDeadline.Checked;
		}

		/// <summary>
		/// When deadline is not checked, the value written is Appointment, so the item always gets
		/// one of the two types.
		/// </summary>
		protected override void WriteExtra(DeadlineAbbreviation item) => item.DefaultType = _radioDeadline.Checked ? AgendaType.Deadline : AgendaType.Appointment;
	}

	internal class EnterDeadlineAbbreviations : EnterItems
	{
		public EnterDeadlineAbbreviations() : base("Afkortingen agenda invoeren", new DeadlineAbbreviationPanel()) { }
	}

	internal class EditDeadlineAbbreviation : EditItem
	{
		public EditDeadlineAbbreviation(Guid id)
			: base("Afkorting bewerken", "Verwijder afkorting", "Afkorting", new DeadlineAbbreviation(id), new DeadlineAbbreviationPanel()) { }
	}
}
