/*
 * Shows a subject editor above an HTML message editor and forwards validation and saving to both.
 * The editors are created in the constructor but placed on the panel only at the first paint, when
 * the client size is known. Until then Validate does nothing.
 */
using Norlania.BusinessLogic;
using Norlania.GUI;

namespace ZenvaVex.Forms.SettingsGui.Shared
{
	/// <summary>An e-mail sent with a printout: its subject and its HTML message, per language.</summary>
	internal abstract class EmailMessageSettings : UriosControl, ISettingPanel
	{
		private readonly SubjectSettings _subject;
		private readonly EmailHTMLSettings _message;

		protected EmailMessageSettings(string subjectKey, string messageKey, string payOnlineUrl, string payableAmountCode)
		{
			_subject = new SubjectSettings(subjectKey);
			_message = new EmailHTMLSettings(messageKey, true, payOnlineUrl, payableAmountCode);
		}

		public override void OnFirstPaint(System.Windows.Forms.PaintEventArgs e)
		{
			var label = GuiMethods.CreateLabel("Onderwerp", 0, 0);
			_subject.SetBounds(0, label.Bottom, ClientSize.Width, _subject.Height);
			_subject.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			// The message fills the height left below the subject after a _y10 gap, and its
			// anchors make it grow with the panel.
			_message.SetBounds(0, _subject.Bottom + _y10, ClientSize.Width, ClientSize.Height - _subject.Bottom - _y10);
			_message.Anchor = AllAnchorStyles();
			Controls.Add(label);
			Controls.Add(_subject);
			Controls.Add(_message);
			_initialized = true;
		}

		public void Validate(DataValidation validation)
		{
			// Before the first paint the editors are not on screen, so nothing they hold is
			// checked.
			if (!_initialized) return;
			_subject.Validate(validation);
			_message.Validate(validation);
		}

		public void Save()
		{
			_subject.Save();
			_message.Save();
		}

		public UriosControl Panel => this;
	}
}
