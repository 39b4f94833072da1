/*
 * A two-step wizard that creates a contact person for a given client: the first step holds the
 * person's details, the second the contact details. Every Next, Previous and Save goes through
 * StoreStepInSession, which validates the current panel and writes it into one shared session
 * ContactPerson. That object is created on first use with the client id. Save also validates the
 * whole object before it is saved and the form is closed.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ContactPersonGui
{
    class NewContactPersonWizard : Wizard
    {
        public NewContactPersonWizard(Guid clientId)
        {
            _clientId = clientId;
        }

        public override void StartWizard()
        {
            _wizardForm.Caption = "Nieuw contactpersoon invoeren";
            _wizardForm.CaptionColor = Global.ClientColor;
            _currentStep = WizardSteps.ContactPerson;
            _contactPersonPanel = new ContactPersonPanel();
            ((ContactPersonPanel)this._contactPersonPanel).SetClientId(_clientId);
            _wizardForm.CurrentPanel = _contactPersonPanel;
            _wizardForm.SaveButtonEnabled = true;
            GuiMethods.ShowForm(_wizardForm);
        }

        protected override void OnWizardNextClicked(object sender, EventArgs args)
        {
            // If the input is invalid, the wizard stays on the current step.
            if (!this.StoreStepInSession()) return;

            switch (this._currentStep)
            {
                case WizardSteps.ContactPerson:
                    // The contact panel is created only once, so rows typed earlier survive going
                    // back and forward; it is read from the session person on first entry.
                    if (_contactPanel == null)
                    {
                        _contactPanel = new ContactPanel();
                        _contactPanel.ReadProperties(_sessionContactPerson);
                    }
                    _currentStep = WizardSteps.ContactPersonContact;
                    _wizardForm.CurrentPanel = _contactPanel;
                    // This is the last step: Next is turned off and Save stays on.
                    _wizardForm.NextButtonEnabled = false;
                    _wizardForm.PreviousButtonEnabled = true;
                    break;

                case WizardSteps.ContactPersonContact:
                    throw new InvalidOperationException("Wizard is on the last step.");
            }
        }

        protected override void OnWizardPreviousClicked(object sender, EventArgs args)
        {
            switch (_currentStep)
            {
                case WizardSteps.ContactPerson:
                    throw new InvalidOperationException("Wizard is on the first step.");
                     
                case WizardSteps.ContactPersonContact:
                    // The contact rows are stored before going back, so they are kept in the
                    // session person.
                    if (!this.StoreStepInSession()) return;
                    _currentStep = WizardSteps.ContactPerson;
                    _wizardForm.CurrentPanel = _contactPersonPanel;
                    _wizardForm.PreviousButtonEnabled = false;
                    _wizardForm.NextButtonEnabled = true;
                    break;
            }
        }

        protected override void OnWizardSaveClicked(object sender, EventArgs e)
        {
            if (!this.StoreStepInSession()) return;

            // The whole session person is validated; it is saved and the form closed only when
            // ShowMessages returns true.
            if (_sessionContactPerson.Validate().ShowMessages())
            {
                _sessionContactPerson.Save();
                _wizardForm.Close();
            }
        }
        
        #region Private members

        private enum WizardSteps : byte
        {
            ContactPerson = 1,
            ContactPersonContact = 3
        }

        private ContactPersonWizardPanel _contactPersonPanel;
        private ContactPersonWizardPanel _contactPanel;
        private WizardSteps _currentStep = WizardSteps.ContactPerson;
        private ContactPerson _sessionContactPerson;
        private Guid _clientId;

        private bool StoreStepInSession()
        {
            // Created lazily with the client id, so every step writes into the same object.
            if (_sessionContactPerson == null)
            {
                _sessionContactPerson = new ContactPerson();
                _sessionContactPerson.ClientId = _clientId;
            }

            if (_wizardForm.CurrentPanel.ValidateUserInput().ShowMessages())
            {
                _wizardForm.CurrentPanel.WriteProperties(_sessionContactPerson);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
} 
