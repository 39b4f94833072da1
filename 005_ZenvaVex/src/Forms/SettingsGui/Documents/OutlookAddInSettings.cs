/*
 * Settings panel for the Outlook add-in. It sets whether to ask about saving sent e-mail (never,
 * always, or for selected checkboxes) and whether to ask about entering an activity. Controls are
 * built on paint. If building them fails with a file-not-found or file-load error, the panel
 * switches permanently to a not-installed message. Choices are stored as local settings, with the
 * selection encoded as "#text#" tokens.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;

namespace ZenvaVex.Forms.SettingsGui.Documents
{
	internal partial class OutlookAddInSettings : UriosControl, ISettingPanel
	{
		private readonly int _lineHeight;
		/// <summary>
		/// Set once building the controls has failed to load a file; later paints then return
		/// immediately.
		/// </summary>
		private bool _outlookIsNotInstalled;
		private Microsoft.Office.Interop.Outlook.Application _outlookApplication;

		private RadioButton _radioNever;
		private RadioButton _radioAlways;
		private RadioButton _radioSelectedEmployees;
		private CheckBox _checkBoxAskEnteringActivity;

		public OutlookAddInSettings()
		{
			_lineHeight = _y25;
		}

		public UriosControl Panel => this;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			try
			{
				if (_outlookIsNotInstalled)
                {
                    return;
                }

                InitializeControls();
			}
			catch (System.IO.FileNotFoundException)
			{
				OutlookIsNotInstalled();
			}
			catch (System.IO.FileLoadException)
			{
				OutlookIsNotInstalled();
			}
		}

		private void ReadConfiguration()
		{
			var outlookDefaultAccount = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("OutlookAddInAskSaveSentEmailAccounts");
			var askEnteringActivity = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsBoolean("OutlookAddInAskEnteringActivity", true);


			// Stored format: blank means never, "ALL" means always, and anything else lists one
			// "#text#" token per selected checkbox.
			if (String.IsNullOrWhiteSpace(outlookDefaultAccount))
			{
				_radioNever.Checked = true;
			}
			else if ("ALL".Equals(outlookDefaultAccount))
			{
				_radioAlways.Checked = true;
			}
			else if (_radioSelectedEmployees != null)
			{
				_radioSelectedEmployees.Checked = true;

				// Wrapping the Text in '#' makes a name match only a whole token, not part of a
				// longer name.
				var checkBoxes = Controls.Cast<object>().OfType<CheckBox>().Where(checkBox => outlookDefaultAccount.Contains("#" + checkBox.Text + "#"));
				foreach (var checkBox in checkBoxes)
                {
                    checkBox.Checked = true;
                }
            }

            _checkBoxAskEnteringActivity.Checked = askEnteringActivity;
		}

		public void Validate(DataValidation validation)
		{
			if (!_initialized)
            {
                return;
            }
        }

		public void Save()
		{
			if (!_initialized)
            {
                return;
            }
			var selected = String.Empty;

			if (_radioAlways.Checked)
			{
				selected = "ALL";
			}
			else if (_radioSelectedEmployees != null && _radioSelectedEmployees.Checked)
			{
				// Only checked checkboxes that carry a Tag are joined, so checking "AB" and "CD"
				// gives "#AB##CD#".
				selected = Controls.Cast<object>().OfType<CheckBox>().Where(checkBox => (checkBox.Tag != null && checkBox.Checked)).Aggregate(String.Empty, (current, checkBox) => current + "#" + checkBox.Text + "#");
			}
			UriosCommon.BusinessLayer.Configuration.Instance.SetLocalSetting("OutlookAddInAskSaveSentEmailAccounts", selected);
			UriosCommon.BusinessLayer.Configuration.Instance.SetLocalSetting("OutlookAddInAskEnteringActivity", _checkBoxAskEnteringActivity.Checked);
		}

		public void OutlookIsNotInstalled()
		{
			_outlookIsNotInstalled = true;
			// Replaces every control with the message, leaving _initialized untouched.
			Controls.Clear();
			Controls.Add(GuiMethods.CreateLabel("Microsoft Outlook is niet geïnstalleerd op uw systeem.", 0, 0));
		}
	}
}
