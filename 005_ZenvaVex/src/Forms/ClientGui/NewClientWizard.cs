/*
 * Drives a five-step wizard for entering a new client: name, address, contact, billing options and
 * extra fields and labels. All steps edit one in-memory Client. Before moving forward or saving,
 * StoreStepInSession validates the visible panel and writes it into that client, and navigation
 * stops if validation does not pass. Panels are created on first visit and kept, so going back and
 * forth keeps their input. Saving stores the client and, when a case is known, adds the client to
 * it as a party.
 */
using System;
using Norlania.Library.DataTypes;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ClientGui;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ClientGui
{
	class NewClientWizard : Wizard
	{
		#region Private members

		/// <summary>
		/// Declared in the order the steps are shown; the Next and Previous handlers move one step
		/// at a time through it.
		/// </summary>
		private enum WizardSteps : byte
		{
			ClientName,
			ClientAddress,
			ClientContact,
			ClientBillingOptions,
			ClientExtraFieldsAndLabels
		}

		ClientWizardPanel _clientPanel, _addressPanel, _contactPanel, _billingOptionsPanel;
		ClientExtraFieldsAndLabels _extraFieldsAndLabelsPanel;
		WizardSteps _currentStep;
		Client _sessionClient;
		Case _case;
		Role _role;

		#endregion

		/// <summary>
		/// Both are optional; on save, a case chosen in the client panel replaces the given one,
		/// and the role is taken from the client panel.
		/// </summary>
		public NewClientWizard(Case caseToAddNewClientTo = null,
							   Role roleInCase = null)
		{
			_case = caseToAddNewClientTo;
			_role = roleInCase;
			_wizardForm.Width = _wizardForm.DpiAwareX(720);
			_wizardForm.Height = _wizardForm.DpiAwareY(780);
		}

		#region Public methods

		public override void StartWizard()
		{
			_currentStep = WizardSteps.ClientName;

			_clientPanel = new ClientPanel(_wizardForm);
			_wizardForm.Caption = "Nieuwe relatie invoeren";
			_wizardForm.CaptionColor = Global.ClientDarkColor;
			_wizardForm.CurrentPanel = _clientPanel as ClientPanel;
			_wizardForm.SaveButtonEnabled = true;
			
			// A client already created earlier in this wizard is reused rather than replaced.
			if (_sessionClient == null)
				_sessionClient = new Client();

			_clientPanel.ReadProperties(_sessionClient);

			GuiMethods.ShowForm(_wizardForm);
		}

		#endregion

		#region Protected methods

		protected override void OnWizardNextClicked(object sender, EventArgs args)
		{
			if (!StoreStepInSession())
				return;

			_wizardForm.PreviousButtonEnabled = true;

			switch (_currentStep)
			{
				case WizardSteps.ClientName:
					if (_addressPanel == null)
					{
						_addressPanel = new AddressPanel(_sessionClient);
						_addressPanel.ReadProperties(_sessionClient);
					}
					_currentStep = WizardSteps.ClientAddress;
					_wizardForm.CurrentPanel = _addressPanel;
					break;

				case WizardSteps.ClientAddress:
					if (_contactPanel == null)
						_contactPanel = new ContactPanel(_wizardForm, 0);
					_currentStep = WizardSteps.ClientContact;
					_wizardForm.CurrentPanel = _contactPanel;
					break;

				case WizardSteps.ClientContact:
					if (_billingOptionsPanel == null)
					{
						_billingOptionsPanel = new BillingOptionsPanel();
						_billingOptionsPanel.ReadProperties(_sessionClient);
					}
					(_billingOptionsPanel as BillingOptionsPanel).SetSessionClient(_sessionClient);
					_currentStep = WizardSteps.ClientBillingOptions;
					_wizardForm.CurrentPanel = _billingOptionsPanel;
					// Billing options is the last step unless extra fields or tags exist.
					_wizardForm.NextButtonEnabled = ClientLogic.ExtraFieldsExists || ClientLogic.TagsExist;
					break;

				case WizardSteps.ClientBillingOptions:
					if (_extraFieldsAndLabelsPanel == null)
					{
						_extraFieldsAndLabelsPanel = new ClientExtraFieldsAndLabels(_sessionClient);
						_extraFieldsAndLabelsPanel.ReadProperties(_sessionClient);
					}
					_currentStep = WizardSteps.ClientExtraFieldsAndLabels;
					_wizardForm.CurrentPanel = _extraFieldsAndLabelsPanel;
					_wizardForm.NextButtonEnabled = false;
					break;

				case WizardSteps.ClientExtraFieldsAndLabels:
					throw new InvalidOperationException("Wizard is on the last step.");
			}
		}

		protected override void OnWizardPreviousClicked(object sender, EventArgs args)
		{
			_wizardForm.NextButtonEnabled = true;

			switch (_currentStep)
			{
				case WizardSteps.ClientName:
					throw new InvalidOperationException("Wizard is on the first step.");

				case WizardSteps.ClientAddress:
					_currentStep = WizardSteps.ClientName;
					_wizardForm.PreviousButtonEnabled = false;
					_wizardForm.CurrentPanel = _clientPanel;
					// Going back to the first step re-reads the client panel from the session
					// client.
					_clientPanel.ReadProperties(_sessionClient);
					break;

				case WizardSteps.ClientContact:
					_currentStep = WizardSteps.ClientAddress;
					_wizardForm.CurrentPanel = _addressPanel;
					break;

				case WizardSteps.ClientBillingOptions:
					_currentStep = WizardSteps.ClientContact;
					_wizardForm.CurrentPanel = _contactPanel;
					break;

				case WizardSteps.ClientExtraFieldsAndLabels:
					_currentStep = WizardSteps.ClientBillingOptions;
					_wizardForm.CurrentPanel = _billingOptionsPanel;
					break;
			}
		}

		protected override void OnWizardSaveClicked(object sender, EventArgs e)
		{
			if (!StoreStepInSession())
				return;

			if (_sessionClient.Validate().ShowMessages())
			{
				// The debtor-number field lives on the contact panel; if that step was never
				// reached, a number is generated here instead.
				if (_contactPanel == null)
					_sessionClient.Number = NumberGenerator.Instance.GenerateNewClientNumber(DateTime.Today);

				// A failed debtor-code check stops the save and leaves the wizard open.
				if (!ClientLogic.CheckDebtorCode(_sessionClient))
					return;

				_sessionClient.Save();

				Case c = ((ClientPanel)_clientPanel).GetCase;
				_role = ((ClientPanel)_clientPanel).GetRole;
				if (c != null)
					_case = c;
				if (_case != null)
				{
					// Role number 0 is used when no role is known.
					_case.AddParty(_sessionClient.Id, 0m, Trivalent.Positive, _role == null ? 0 : _role.Number);
					_case.Save();
				}

				_wizardForm.Close();
			}
		}

		#endregion
		#region Private methods

		private bool StoreStepInSession()
		{
			if (_sessionClient == null)
				_sessionClient = new Client();
			// Validation messages are shown first; only input that passes is written into the
			// session client, and false tells the caller to stay on the current step.
			if (_wizardForm.CurrentPanel.ValidateUserInput().ShowMessages())
			{
				_wizardForm.CurrentPanel.WriteProperties(_sessionClient);
				return true;
			}
			return false;
		}

		#endregion
	}
}
