/*
 * Edits a phase's name in a wizard panel, copying it to and from a Phase and warning when it is
 * empty. For repeated entry, Save writes the name into a new Phase, validates it, saves it and
 * reports whether it did.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.PhaseGui
{
	internal class PhasePanel : WizardPanel, IRepetitiveInputPanel
	{
		private FlatTextBox _textName;

		public PhasePanel()
		{
			int top = 2 * _lineHeight;

			_enterKeyList = new EnterControlList();

			Label labelName = GuiMethods.CreateLabel("Naam", 0, top);
			_textName = GuiMethods.CreateTextBox(_x100, top, _x300);

			Controls.Add(labelName);
			Controls.Add(_textName);

			_enterKeyList.Add(_textName);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Objects that are not a Phase are ignored, so the box keeps its text.
			Phase phase = obj as Phase;
			if (phase == null)
			{
				return;
			}

			_textName.Text = phase.Name;
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			Phase phase = obj as Phase;
			if (phase == null)
			{
				return;
			}

			phase.Name = _textName.Text;

			// Sets a number only for a phase that has none yet.
			SetRoleNumber(phase);
		}

		public override DataValidation ValidateUserInput()
		{
			DataValidation validation = new DataValidation();

			// An empty name adds a warning message.
			if (_textName.TextLength == 0)
			{
				validation.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Warning);
			}

			return validation;
		}

		public void Clean()
		{
			_textName.Text = string.Empty;
		}

		public bool Save()
		{
			Phase phase = new Phase();
			WriteProperties(phase);
			// Saves only when ShowMessages on the validation result returns true.
			if (phase.Validate().ShowMessages())
			{
				phase.Save();
				return true;
			}

			return false;
		}

		private void SetRoleNumber(Phase phase)
		{
			// Example: LastNumber 57 gives 100, and LastNumber 120 gives 121, so a new number is
			// never below 100.
			if (phase.Number == 0)
			{
				int max = phase.LastNumber;
				phase.Number = System.Math.Max(100, max + 1);
			}
		}
	}
}
