/*
 * Builds a settings panel with two text boxes for a contact person's last and first name, and
 * fills them from stored configuration. The boxes are laid out when the control is first created.
 * Save writes both values as office settings inside one data transaction, and on any failure it
 * rolls back and rethrows. The boxes exist only after OnCreateControl has run, so Save does
 * nothing before then.
 */
using System;
using System.Windows.Forms;

using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.Invoices
{
	/// <summary>
	///  Control for configuring various settings related to creating ledes files.
	/// </summary>
	class LedesSettings
		: NorlaniaScrollablePanel, ISettingPanel
	{
		private	EnterControlList							_enterList;
		private	FlatTextBox									_textLastNameContact;
		private	FlatTextBox									_textFirstNameContact;

		/// <summary>
		/// Controls are built on first creation rather than in a constructor, so the text box
		/// fields stay null until this method runs.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			# region visual fields
			int					step = _y25;

			// create elements
			_enterList							= new EnterControlList();

			// first section: contact person data
			int topGeneralData					= _y5;
			_textLastNameContact				= AddInputLine(topGeneralData, "Achternaam contactpersoon");

			// Each input row sits one step below the one before it; with step = _y25, the second
			// row's top is _y5 + _y25.
			topGeneralData						+= step;
			_textFirstNameContact				= AddInputLine(topGeneralData, "Voornaam contactpersoon");

			# endregion

			// Loading must come after both boxes exist, because it assigns their Text.
			ReadConfiguration();
		}

		private void ReadConfiguration()
		{
			_textLastNameContact.Text			= Configuration.Instance.GetSettingAsString("LedesContactLName");
			_textFirstNameContact.Text			= Configuration.Instance.GetSettingAsString("LedesContactFName");

		}

		# region GUI creation

		/// <summary>
		/// Places a caption label at x 0 and a text box at _x200 on the same top, then adds the box
		/// to _enterList.
		/// </summary>
		private FlatTextBox AddInputLine(int top, string caption)
		{
			Label				label = GuiMethods.CreateLabel(caption, 0, top);
			AddControl(label);

			FlatTextBox			box = GuiMethods.CreateTextBox(_x200, top, _x300);
			AddControl(box);

			_enterList.Add(box);

			return						box;
		}

		# endregion

		#region ISettingPanel Members

		public void Validate(DataValidation validation)
		{
			Configuration.Instance.ValidateOfficeSetting("OfficeName", _textLastNameContact.Text, validation);
			Configuration.Instance.ValidateOfficeSetting("OfficeName", _textFirstNameContact.Text, validation);
		}

		public UriosControl Panel
		{
			get { return this; }
		}

		public void Save()
		{
			// This field is null only when OnCreateControl never ran, so there is nothing to save.
			if (_textFirstNameContact == null)
			{ return; }

			// Both settings are committed together or not at all.
			DataCommandFactory.Instance.BeginTransaction();

			try
			{
				Configuration.Instance.SetOfficeSetting("LedesContactLName", _textLastNameContact.Text);
				Configuration.Instance.SetOfficeSetting("LedesContactFName", _textFirstNameContact.Text);

				DataCommandFactory.Instance.CommitTransaction();
			}
			catch (Exception)
			{
				// Undoes any partial write, then rethrows so the caller still sees the failure.
				DataCommandFactory.Instance.RollbackTransaction();
				throw;
			}

		}

		#endregion

	}
}
