using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace ZenvaVex.Forms.ReminderGui
{
    /// <summary>
    /// This class implements the first panel of de pathwizard.
    /// </summary>
	internal class StartPanel : PathWizardPanel
	{
		public override string Caption => "Soort herinnering kiezen";
        /// <summary>
        /// Identifier of the wizard page for a single client.
        /// </summary>
        private const uint Enum_ClientPage = 0x10000000u;

        /// <summary>
        /// Identifier of the wizard page for first reminders.
        /// </summary>
        private const uint Enum_FirstReminderPage = 0x20000000u;

        /// <summary>
        /// Identifier of the wizard page for second reminders.
        /// </summary>
        private const uint Enum_SecondReminderPage = 0x30000000u;

        /// <summary>
        /// Identifier of the wizard page for final reminders.
        /// </summary>
        private const uint Enum_FinalReminderPage = 0x40000000u;

        /// <summary>
        /// Identifier of the wizard page for draft reminders.
        /// </summary>
        private const uint Enum_DraftPage = 0x50000000u;

        /// <summary>
        /// Initialize the panel.
        /// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Initialize.
            var clickHandler = new EventHandler(OnButtonClick);
            int y = 0;
			_enterKeyList = new EnterControlList();

            // Set the controls.
            y += _lineHeight;
            // Each button's tag is its page identifier; ReminderGenerator switches on the same
            // values, so the constants must stay equal in both classes.
            y = AddMultipleChoiceButton("1 relatie", Enum_ClientPage, clickHandler, y, this, 0, true);
            y = AddMultipleChoiceButton("Eerste herinnering", Enum_FirstReminderPage, clickHandler, y, this, 0, true);
            y = AddMultipleChoiceButton("Tweede herinnering", Enum_SecondReminderPage, clickHandler, y, this, 0, true);
            y = AddMultipleChoiceButton("Laatste aanmaning", Enum_FinalReminderPage, clickHandler, y, this, 0, true);
            y = AddMultipleChoiceButton("Concepten openen / bewerken", Enum_DraftPage, clickHandler, y, this, 0, true);
        }

        /// <summary>
        /// Handle the click on a multiple choice button.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnButtonClick(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            uint id = (uint)button.Tag;
            // The page is put on the route before the input is added, because the input is stored
            // under that page's identifier.
            _session.AddToRoute(id);
            switch (id)
            {
                // The single client and draft choices store no type here; the single client
                // reminder falls back to a first reminder unless a type is stored later.
                case Enum_FirstReminderPage:
                    _session.AddUserInput(id, ReminderWizardSession.SessionKeys.ReminderType, ReminderType.FirstReminder);
                    break;
                case Enum_SecondReminderPage:
                    _session.AddUserInput(id, ReminderWizardSession.SessionKeys.ReminderType, ReminderType.SecondReminder);
                    break;
                case Enum_FinalReminderPage:
                    _session.AddUserInput(id, ReminderWizardSession.SessionKeys.ReminderType, ReminderType.FinalReminder);
                    break;
            }
            // We simulate the ok button.
            RaiseOkClickedEvent(sender, e);
        }
    }
}
