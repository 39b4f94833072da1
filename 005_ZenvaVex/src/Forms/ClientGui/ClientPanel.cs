/*
 * Builds a wizard page for editing a client's kind, names, birth and identity data, and moves that
 * data between the controls and a Client object. The constructor lays controls out from top to
 * bottom, passing a running y offset through the Create helpers. The name and birth controls live
 * in _panelNames, which shares its place with the hidden contact persons panel, and
 * SetCompanyNameVisibility shows one or the other depending on the chosen client kind.
 * ReadProperties fills the controls and keeps the client for ValidateUserInput, which flags
 * missing names and changes of kind; WriteProperties copies the controls back.
 */
using System;
using System.Windows.Forms;
using UriosCommon.BusinessLayer;
using Norlania.GUI;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.DataAccess.AbstractClasses;
using UriosCommon.BusinessLayer.Entities;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities.Lists;
using ZenvaVex.Controls;


namespace ZenvaVex.Forms.ClientGui
{
	internal class ClientPanel : ClientWizardPanel
	{
		private RadioButton _radioIsPrivatePerson;
		private RadioButton _radioIsCompanyOneContact;
		private RadioButton _radioIsCompanyManyContacts;
		private FlatTextBox _textCompanyPrefix;
		private FlatTextBox _textCompanyName;
		private FlatTextBox _textClientInitials;
		private FlatTextBox _textClientFirstName;
		private ChoiceTextBox _textClientSurnamePrefix;
		private FlatTextBox _textClientSurname;
		private FlatTextBox _textBirthDate;
		private RadioButton _radioMale;
		private RadioButton _radioFemale;
		private RadioButton _radioUnknownGender;
		private FlatTextBox _textSocialSecurityNumber;
		private FlatTextBox _textAlienNumber;
		private FlatTextBox _textCase;
		private CaseClientRoleChoice _roleChoice;
		/// <summary>
		/// The selected case, where Guid.Empty means none. OnCaseSelectionChanged sets it, and
		/// OnTextCaseTextChanged clears it when the case box is emptied.
		/// </summary>
		private Guid _caseId = Guid.Empty;
		private Label _labelCompanyPrefix;
		private Label _labelCompanyName;
		private ContactPersonsPanel _panelPersons;
		private Panel _panelNames;
		private NorlaniaScrollablePanel _scrollablePanel;
		/// <summary>
		/// The client last passed to ReadProperties, and null until then. ValidateUserInput checks
		/// its PreviousType and contact persons against the chosen kind.
		/// </summary>
		private Client _sessionClient;
		private CoupleData _searchCase;
		private WizardForm _wizardForm;
		/// <summary>
		/// X offset of the input column beside the labels at x 0. It must be set before any Create
		/// helper runs.
		/// </summary>
		private int _leftControl;

		public Case GetCase
		{
			get
			{
				// When no case is chosen this returns null rather than a Case built from an empty
				// id.
				if (_caseId == Guid.Empty) return null;
				return new Case(_caseId);
			}
		}

		/// <summary>
		/// Looks the role up by the number held in _roleChoice, which is created only when the
		/// panel was given a wizard form.
		/// </summary>
		public Role GetRole { get { return Role.GetByNumber(_roleChoice.Value); } }

		public ClientPanel(WizardForm wizardForm = null)
		{
			// The hourglass is released in the finally block, so it is cleared even if building
			// the controls throws.
			MainForm.Instance.SetHourglass();
			try
			{
				int y = 0;
				_leftControl = _x150;
				_wizardForm = wizardForm;
				_enterKeyList = new EnterControlList();
				_scrollablePanel = new NorlaniaScrollablePanel();
				_scrollablePanel.Width = ClientSize.Width;
				_scrollablePanel.Height = ClientSize.Height;
				_scrollablePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				// Each helper places its controls from y and returns the y below them. The case
				// and role rows appear only when a wizard form was given.
				y = CreateCaseAndRoleControls(y);
				y = CreateCompanyControls(y);
				// The persons panel gets the same y as the names panel created next, so both sit
				// in one slot and SetCompanyNameVisibility shows only one of them.
				CreatePersonsControls(y);
				// From here on, y is relative to _panelNames because CreateNameControls restarts
				// at 0. CreateBirthControls must come after it, since it adds rows to that panel
				// and then puts the panel into the scrollable panel.
				y = CreateNameControls(y);
				y = y + _lineHeight;			 //ruimte tussen naam- en geboortegegevens
				y = CreateBirthControls(y);
				Controls.Add(_scrollablePanel);
				// This runs only once every control exists, because it touches the company fields,
				// the persons panel and _panelNames.
				SetCompanyNameVisibility();
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}


		/// <summary>
		/// Adds the first-name, birth date, gender and social security rows to _panelNames in that
		/// panel's own coordinates, plus the alien number row when enabled, and then adds
		/// _panelNames to the scrollable panel.
		/// </summary>
		private int CreateBirthControls(int y)
		{
			Label labelInitials = GuiMethods.CreateLabel("Voornamen", 0, y);
			_textClientFirstName = GuiMethods.CreateTextBox(_leftControl, y, _x200);
			_panelNames.Controls.Add(labelInitials);
			_panelNames.Controls.Add(_textClientFirstName);
			_enterKeyList.Add(_textClientFirstName);


			y += _lineHeight;
			Label labelBirthday = GuiMethods.CreateLabel("Geboortedatum", 0, y);
			_textBirthDate = GuiMethods.CreateTextBox(_leftControl, y, _x200);
			_textBirthDate.Type = FlatTextBoxType.Date;
			_panelNames.Controls.Add(labelBirthday);
			_panelNames.Controls.Add(_textBirthDate);
			_enterKeyList.Add(_textBirthDate);

			y += _lineHeight;
			// This container holds the three gender radio buttons, which WinForms groups as one
			// set of mutually exclusive choices. The container is registered in _enterKeyList as a
			// single entry.
			Panel panel = new Panel();
			Label labelGender = GuiMethods.CreateLabel("Geslacht", 0, 0);
			_radioUnknownGender = GuiMethods.CreateRadioButton("onbekend", _leftControl, 0, DpiAwareX(90));
			// Each button starts at the right edge of the one before it, so the widths given here
			// set the spacing.
			_radioMale = GuiMethods.CreateRadioButton("man", _radioUnknownGender.Right, 0, DpiAwareX(55));
			_radioFemale = GuiMethods.CreateRadioButton("vrouw", _radioMale.Right, 0, DpiAwareX(75));
			panel.Controls.Add(labelGender);
			panel.Controls.Add(_radioUnknownGender);
			panel.Controls.Add(_radioMale);
			panel.Controls.Add(_radioFemale);
			panel.Top = y;
			panel.Left = 0;
			panel.Width = _x400;
			panel.Height = _lineHeight;
			_panelNames.Controls.Add(panel);
			_enterKeyList.Add(panel);

			y += _lineHeight;
			Label labelSocialSecurityNumber = GuiMethods.CreateLabel("Sofi-nummer / BSN", 0, y);
			_textSocialSecurityNumber = GuiMethods.CreateTextBox(_leftControl, y, _x200);
			_panelNames.Controls.Add(labelSocialSecurityNumber);
			_panelNames.Controls.Add(_textSocialSecurityNumber);
			_enterKeyList.Add(_textSocialSecurityNumber);

			// The alien number row exists only when the ClientAlienNumber setting is true, which
			// defaults to false. Otherwise _textAlienNumber stays null, and ReadProperties and
			// WriteProperties skip it.
			if (Configuration.Instance.GetSettingAsBoolean("ClientAlienNumber", false))
			{
				y += _lineHeight;
				Label labelAlienNumber = GuiMethods.CreateLabel("Vreemdelingennummer", 0, y);
				_textAlienNumber = GuiMethods.CreateTextBox(_leftControl, y, _x200);
				_panelNames.Controls.Add(labelAlienNumber);
				_panelNames.Controls.Add(_textAlienNumber);
				_enterKeyList.Add(_textAlienNumber);
			}

			_scrollablePanel.AddControl(_panelNames);

			y += _lineHeight;
			return y;
		}

		/// <summary>
		/// Creates _panelNames at the given y and fills its first two rows, with labels above and
		/// input boxes below. It returns the y below them in the panel's own coordinates, not the
		/// scrollable panel's.
		/// </summary>
		private int CreateNameControls(int y)
		{
			_panelNames = new Panel();
			_panelNames.Width = DpiAwareX(750);
			_panelNames.Height = DpiAwareY(600);
			_panelNames.Top = y;
			y = 0;

			Label labelInitials = GuiMethods.CreateLabel("Initialen", 0, y);
			Label labelSuffix = GuiMethods.CreateLabel("Tussenvoegsel", _leftControl, y);
			Label labelLastName = GuiMethods.CreateLabel("Achternaam", GuiMethods.DpiAwareX(252), y);
			_panelNames.Controls.Add(labelInitials);
			_panelNames.Controls.Add(labelSuffix);
			_panelNames.Controls.Add(labelLastName);

			// The input boxes go one font height plus _y5 below their labels, rather than a full
			// line height.
			y += labelInitials.Font.Height + _y5;
			_textClientInitials = GuiMethods.CreateTextBox(0, y, _x100);
			_textClientSurnamePrefix = GuiMethods.CreateChoiceBox(_leftControl, y, _x100);
			// Gives the choice box the same height as the text box so the row lines up.
			_textClientSurnamePrefix.Height = _textClientInitials.Height;
			_textClientSurnamePrefix.AddChoice("de");
			_textClientSurnamePrefix.AddChoice("van");
			_textClientSurnamePrefix.AddChoice("van de");
			_textClientSurnamePrefix.AddChoice("van der");
			_textClientSurname = GuiMethods.CreateTextBox(GuiMethods.DpiAwareX(252), y, _x200);
			_textClientSurname.Name = "_textClientSurname";
			_panelNames.Controls.Add(_textClientInitials);
			_enterKeyList.Add(_textClientInitials);
			_panelNames.Controls.Add(_textClientSurnamePrefix);
			_enterKeyList.Add(_textClientSurnamePrefix);
			_panelNames.Controls.Add(_textClientSurname);
			_enterKeyList.Add(_textClientSurname);

			y += _lineHeight;
			return y;
		}

		/// <summary>
		/// Without a wizard form, no case or role controls are made and y comes back unchanged.
		/// Otherwise the non-archived cases go to a CoupleData bound to _textCase and _wizardForm,
		/// and its SelectionChanged event keeps _caseId in step.
		/// </summary>
		private int CreateCaseAndRoleControls(int y)
		{
			if (_wizardForm == null) return y;
			CaseFilter filter = new CaseFilter();
			filter.NotArchived = true;
			CaseList cases = new CaseList();
			cases.ReadList(filter);

			Label labelCase = GuiMethods.CreateLabel("Toevoegen aan dossier", 0, y);
			_textCase = GuiMethods.CreateTextBox(_leftControl, y);
			_textCase.TextChanged += OnTextCaseTextChanged;
			_searchCase = new CoupleData(cases);
			_searchCase.InputBox = _textCase;
			_searchCase.InputForm = _wizardForm;
			if (_caseId != Guid.Empty)
			{
				_searchCase.SetId(_caseId);
			}
			_searchCase.SelectionChanged += OnCaseSelectionChanged;
			_scrollablePanel.AddControl(_textCase);
			_scrollablePanel.AddControl(labelCase);
			_enterKeyList.Add(_textCase);

			y += _lineHeight;
			Label labelRole = GuiMethods.CreateLabel("In de rol van", 0, y);
			_scrollablePanel.AddControl(labelRole);
			_roleChoice = new CaseClientRoleChoice();
			_roleChoice.Top = y;
			_roleChoice.Left = _leftControl;
			_roleChoice.Width = _x150;
			_roleChoice.Value = 0;
			_enterKeyList.Add(_roleChoice);
			_scrollablePanel.AddControl(_roleChoice);

			// Two line heights leave an empty row before the client kind radio buttons.
			y += _lineHeight;
			y += _lineHeight;
			return y;
		}

		private void OnTextCaseTextChanged(object sender, EventArgs e)
		{
			// Only clearing the text drops the case choice. Other edits keep the last selected id
			// until a new selection is made.
			if (string.IsNullOrEmpty(_textCase.Text))
			{
				_caseId = Guid.Empty;
			}
		}

		private void OnCaseSelectionChanged(object sender, EventArgs e)
		{
			_caseId = _searchCase.GetId();
		}

		/// <summary>
		/// Adds the three client kind radio buttons one per row, each calling
		/// SetCompanyNameVisibility again when its state changes. Below them comes a row of company
		/// prefix and name labels with their text boxes.
		/// </summary>
		private int CreateCompanyControls(int y)
		{
			Label labelType = GuiMethods.CreateLabel("Soort", 0, y);
			_radioIsPrivatePerson = GuiMethods.CreateRadioButton("natuurlijk persoon", _leftControl, y);
			_radioIsPrivatePerson.CheckedChanged += (a, b) => SetCompanyNameVisibility();
			_scrollablePanel.AddControl(labelType);
			_scrollablePanel.AddControl(_radioIsPrivatePerson);

			y += _lineHeight;
			_radioIsCompanyOneContact = GuiMethods.CreateRadioButton("eenmanszaak of rechtspersoon met één contactpersoon", _leftControl, y);
			_radioIsCompanyOneContact.AutoSize = true;
			_radioIsCompanyOneContact.CheckedChanged += (a, b) => SetCompanyNameVisibility();
			_scrollablePanel.AddControl(_radioIsCompanyOneContact);

			y += _lineHeight;
			_radioIsCompanyManyContacts = GuiMethods.CreateRadioButton("rechtspersoon met meerdere contactpersonen", _leftControl, y);
			_radioIsCompanyManyContacts.CheckedChanged += (a, b) => SetCompanyNameVisibility();
			_scrollablePanel.AddControl(_radioIsCompanyManyContacts);

			y += _lineHeight;
			_labelCompanyPrefix = GuiMethods.CreateLabel("Voorvoegsel", 0, y);
			_labelCompanyName = GuiMethods.CreateLabel("Bedrijfsnaam", _leftControl, y);
			_scrollablePanel.AddControl(_labelCompanyPrefix);
			_scrollablePanel.AddControl(_labelCompanyName);

			y += _labelCompanyName.Font.Height + _y5;
			_textCompanyPrefix = GuiMethods.CreateTextBox(0, y, _x100);
			_textCompanyName = GuiMethods.CreateTextBox(_leftControl, y);
			_scrollablePanel.AddControl(_textCompanyPrefix);
			_enterKeyList.Add(_textCompanyPrefix);
			_scrollablePanel.AddControl(_textCompanyName);
			_enterKeyList.Add(_textCompanyName);

			y += _lineHeight;
			return y;
		}

		/// <summary>
		/// Leaves y unchanged, because this panel overlaps _panelNames. It starts hidden until the
		/// many-contacts kind is chosen.
		/// </summary>
		private void CreatePersonsControls(int y)
		{
			_panelPersons = new ContactPersonsPanel();
			_panelPersons.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_panelPersons.Top = y;
			_panelPersons.Width = _scrollablePanel.Width;
			_panelPersons.Height = DpiAwareY(300);
			_panelPersons.Visible = false;
			_scrollablePanel.AddControl(_panelPersons);
		}

		/// <summary>
		/// The company prefix and name show for both company kinds. The persons panel takes the
		/// place of _panelNames only for the many-contacts kind. With no button checked, as right
		/// after construction, only _panelNames shows.
		/// </summary>
		private void SetCompanyNameVisibility()
		{
			_textCompanyPrefix.Visible = _radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked;
			_textCompanyName.Visible = _radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked;
			_labelCompanyName.Visible = _radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked;
			_labelCompanyPrefix.Visible = _radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked;
			_panelPersons.Visible = _radioIsCompanyManyContacts.Checked;
			_panelNames.Visible = !_radioIsCompanyManyContacts.Checked;
		}

		public override void ReadProperties(Client client)
		{
			// A Default type is inferred: any contact persons give ManyContactPersons, otherwise
			// IsCompany gives OneContactPerson, and otherwise PrivatePerson. For example, a
			// Default client with two contact persons opens with the many-contacts button checked.
			// PreviousType is recorded only for a type that was already set.
			if (client.Type == UriosCommon.DatabaseLayer.Enumerations.ClientType.Default)
			{
				if (client.ContactPersons.Count > 0)
				{
					client.Type = UriosCommon.DatabaseLayer.Enumerations.ClientType.ManyContactPersons;
				}
				else if (client.IsCompany)
				{
					client.Type = UriosCommon.DatabaseLayer.Enumerations.ClientType.OneContactPerson;
				}
				else
				{
					client.Type = UriosCommon.DatabaseLayer.Enumerations.ClientType.PrivatePerson;
				}
			}
			else
			{
				client.PreviousType = client.Type;
			}
			// Setting these buttons fires their CheckedChanged handlers, which update which
			// sections are visible.
			_radioIsPrivatePerson.Checked = client.Type == UriosCommon.DatabaseLayer.Enumerations.ClientType.PrivatePerson;
			_radioIsCompanyOneContact.Checked = client.Type == UriosCommon.DatabaseLayer.Enumerations.ClientType.OneContactPerson;
			_radioIsCompanyManyContacts.Checked = client.Type == UriosCommon.DatabaseLayer.Enumerations.ClientType.ManyContactPersons;
			_sessionClient = client;
			// The company boxes are filled only for the company kinds. For a private person they
			// keep whatever text they already held, hidden.
			if (_radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked)
			{
				_textCompanyName.Text = client.CompanyName;
				_textCompanyPrefix.Text = client.CompanyPrefix;
			}
			_textClientInitials.Text = client.Initials;
			_textClientFirstName.Text = client.FirstName;
			_textClientSurnamePrefix.Text = client.LastNamePrefix;
			_textClientSurname.Text = client.Surname;
			_textSocialSecurityNumber.Text = client.SocialSecurityNumber;
			_textBirthDate.DateValue = client.BirthDate;
			if (_textAlienNumber != null)
			{
				_textAlienNumber.Text = client.AlienNumber;
			}
			_radioMale.Checked = client.IsMale;
			_radioFemale.Checked = client.IsFemale;
			_radioUnknownGender.Checked = client.UnknownGender;
			// The contact persons panel loads the same client.
			_panelPersons.ReadProperties(client);
		}

		public override void WriteProperties(Client client)
		{
			// Company values are trimmed, and for a private person they are written as empty
			// strings.
			if (_radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked)
			{
				client.CompanyName = _textCompanyName.Text.Trim();
				client.CompanyPrefix = _textCompanyPrefix.Text.Trim();
			}
			else
			{
				client.CompanyName = string.Empty;
				client.CompanyPrefix = string.Empty;
			}
			client.Initials = _textClientInitials.Text;
			client.FirstName = _textClientFirstName.Text;
			client.LastNamePrefix = _textClientSurnamePrefix.Text;
			client.Surname = _textClientSurname.Text;
			client.SocialSecurityNumber = _textSocialSecurityNumber.Text;
			client.BirthDate = _textBirthDate.DateValue;
			// If none of the three buttons is checked, the type falls through to
			// ManyContactPersons.
			client.Type = _radioIsPrivatePerson.Checked ? UriosCommon.DatabaseLayer.Enumerations.ClientType.PrivatePerson : _radioIsCompanyOneContact.Checked ? UriosCommon.DatabaseLayer.Enumerations.ClientType.OneContactPerson : UriosCommon.DatabaseLayer.Enumerations.ClientType.ManyContactPersons;
			if (_textAlienNumber != null)
			{
				client.AlienNumber = _textAlienNumber.Text;
			}
			// Only the flag of the checked button is set to true, and the other two are not
			// assigned here. With neither man nor woman checked, unknown gender is set.
			if (_radioMale.Checked)
			{
				client.IsMale = true;
			}
			else if (_radioFemale.Checked)
			{
				client.IsFemale = true;
			}
			else
			{
				client.UnknownGender = true;
			}
			// Once the client is written, the address panel from EditClient, when there is one,
			// refreshes its heading.
			AddressPanel adrPan = EditClient.GetAddressPanel();
			if (adrPan != null)
			{
				adrPan.RefreshAddressHead();
			}
		}

		/// <summary>
		/// Gathers every message into one DataValidation; the checks below do not stop at the first
		/// problem found.
		/// </summary>
		public override DataValidation ValidateUserInput()
		{
			DataValidation info = new DataValidation();
			// A surname is required only for a private person, so the company kinds may leave it
			// empty.
			if (_textClientSurname.TextLength == 0 && _radioIsPrivatePerson.Checked)
			{
				info.AddMessage("U heeft geen achternaam opgegeven.");
			}
			// When leaving the many-contacts kind, more than one contact person gives a Cancel
			// message, exactly one gives a confirming Question, and none gives no message.
			if (_sessionClient != null && _sessionClient.PreviousType == UriosCommon.DatabaseLayer.Enumerations.ClientType.ManyContactPersons)
			{
				if (_radioIsPrivatePerson.Checked || _radioIsCompanyOneContact.Checked)
				{
					int numberOfContactPersons = _sessionClient.ContactPersons.Count;
					string typeDescription = _radioIsCompanyOneContact.Checked ? "eenmanszaak of rechtspersoon met één contactpersoon" : "natuurlijk persoon";
					if (numberOfContactPersons > 1)
					{
						info.AddMessage("U heeft op dit moment meer dan één contactpersoon ingevoerd voor dit bedrijf. Verwijder eerst de extra contactpersonen als u hiermee verder wilt.", DataValidationEnumeration.Cancel);
					}
					if (numberOfContactPersons == 1)
					{
						info.AddMessage(string.Format("Weet u zeker dat u deze relatie wil omzetten naar een {0}?", typeDescription) + Environment.NewLine + "Hierbij wordt de persoonsnaam verplaatst naar het tabje Persoon en de contactgegevens (telefoon, e-mail, etc.) naar het tabje Contact / Overig.", DataValidationEnumeration.Question);
					}
				}
			}
			// Moving to many contacts from a different kind that was already set asks for
			// confirmation. A PreviousType of Default triggers no question.
			if (_sessionClient != null && _sessionClient.PreviousType != UriosCommon.DatabaseLayer.Enumerations.ClientType.Default && _sessionClient.PreviousType != UriosCommon.DatabaseLayer.Enumerations.ClientType.ManyContactPersons && _radioIsCompanyManyContacts.Checked)
			{
				info.AddMessage("Weet u zeker dat u deze relatie wilt omzetten naar een rechtspersoon met meerdere contactpersonen?" + Environment.NewLine + "Hierbij wordt de persoonsnaam verplaatst naar het tabje Contactpersonen." + "Eventueel ingevulde geboortedatum, BSN en/of vreemdelingennummer gaat verloren.", DataValidationEnumeration.Question);
			}
			// A company name is required for both company kinds.
			if (_textCompanyName.TextLength == 0)
			{
				if (_radioIsCompanyOneContact.Checked || _radioIsCompanyManyContacts.Checked)
				{
					info.AddMessage("U heeft geen bedrijfsnaam opgegeven.");
				}
			}

			return info;
		}

	}
}
