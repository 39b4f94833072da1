/*
 * Builds the main contact-person form: department, a surname prefix choice, surname, initials,
 * first names, three gender radio buttons and a checkbox list of the client's cases. SetClientId
 * stores the client and rebuilds the case list, so it must run before cases are checked or marked.
 * ReadProperties then checks the cases linked to this person and relabels cases already linked to
 * another contact person. WriteProperties copies the trimmed texts and the gender, then saves the
 * checked cases for the client. ValidateUserInput requires a department or a surname.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.BusinessLogic;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.DataAccess;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.Library.DataStructure;

namespace ZenvaVex.Forms.ContactPersonGui
{
    class ContactPersonPanel : ContactPersonWizardPanel
    {
        #region Constructor

        public ContactPersonPanel()
        {
            // _leftMargin is both the x-position of the second column and the width of
            // first-column controls.
            _leftMargin = _x100;

            int top = 0;
            _enterKeyList = new EnterControlList();
            Label label = GuiMethods.CreateLabel("Afdeling", 0, top);
            Controls.Add(label);
            // Moving down by the label's font height plus _y5 puts the text box directly under its
            // caption.
            top = top + label.Font.Height + _y5;

            // The department box spans both columns: width _x300 plus _leftMargin.
            _textBusinessUnit = GuiMethods.CreateTextBox(0, top, _x300 + _leftMargin);
            top = top + _lineHeight;
            
            Label labelSurname = GuiMethods.CreateLabel("Achternaam", _leftMargin, top);
            Label labelSurnamePrefix = GuiMethods.CreateLabel("Tussenvoegsel", 0, top);
            this.Controls.Add(labelSurnamePrefix);
            this.Controls.Add(labelSurname);
            top = top + labelSurnamePrefix.Font.Height + _y5;

            _textSurname = GuiMethods.CreateTextBox(_leftMargin, top, _x300);
            _textSurnamePrefix = GuiMethods.CreateChoiceBox(0, top, _leftMargin);
            // The prefix box gets the surname box's height so the two controls line up on one row.
            _textSurnamePrefix.Height = _textSurname.Height;
            _textSurnamePrefix.AddChoice("de");
            _textSurnamePrefix.AddChoice("van"); 
            _textSurnamePrefix.AddChoice("van de");
            _textSurnamePrefix.AddChoice("van der");
            // The order of these Add calls sets the Enter order: department, prefix, surname, then
            // initials, first names and the case list; the radio buttons are not in the list.
            Controls.Add(_textBusinessUnit);
            _enterKeyList.Add(_textBusinessUnit);
            Controls.Add(_textSurnamePrefix);
            _enterKeyList.Add(_textSurnamePrefix);
            Controls.Add(_textSurname);
            _enterKeyList.Add(_textSurname);
            top = top + _lineHeight;

            Label labelInitials = GuiMethods.CreateLabel("Initialen", 0, top);
            Label labelFirstNames = GuiMethods.CreateLabel("Voornamen", _leftMargin, top);
            Controls.Add(labelInitials);
            Controls.Add(labelFirstNames);
            top = top + labelInitials.Font.Height + _y5;

            _textInitials = GuiMethods.CreateTextBox(0, top, _leftMargin);
            _textFirstNames = GuiMethods.CreateTextBox(_leftMargin, top, _x300);

            Controls.Add(_textInitials);
            _enterKeyList.Add(_textInitials);
            Controls.Add(_textFirstNames);
            _enterKeyList.Add(_textFirstNames);
            top = top + _lineHeight;

            Label labelGender = GuiMethods.CreateLabel("Geslacht", 0, top);
            _radioUnknownGender = GuiMethods.CreateRadioButton("onbekend", _leftMargin, top, _x100);
            // A new person starts with unknown gender selected.
            _radioUnknownGender.Checked = true;
            _radioMale = GuiMethods.CreateRadioButton("man", _leftMargin + _x100, top, _x100);
            _radioFemale = GuiMethods.CreateRadioButton("vrouw", _leftMargin + _x200, top, _x100);

            Controls.Add(labelGender);
            Controls.Add(_radioUnknownGender);
            Controls.Add(_radioMale);
            Controls.Add(_radioFemale);
            top = top + _lineHeight;

            _labelCases = GuiMethods.CreateLabel("Dossier", 0, top);
            // The case label stays hidden until SetCaseList finds at least one case.
            _labelCases.Visible = false;
            _listCases = new CheckBoxList();
            _listCases.Top = top;
            _listCases.Left = _leftMargin;
            // The width leaves 115 pixels of the client area free, and the right anchor lets the
            // list grow with the panel.
            _listCases.Width = this.ClientSize.Width - 115;
            _listCases.Height = DpiAwareY(95);
            _listCases.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            top = DpiAwareY(100);

            Controls.Add(_labelCases);
            Controls.Add(_listCases);
            _enterKeyList.Add(_listCases);
            top += _lineHeight;

        }
        #endregion

        #region Read Properties

        public override void ReadProperties(ContactPerson contactPerson)
        {
            _editMode = true;

            // SetClientId has to be first, because it also calls SetCaseList that clears the current caselist.
            this.SetClientId(contactPerson.ClientId);
            // Checks the cases the person already has for this client; this needs the list
            // SetClientId just rebuilt.
            this.CheckCasesInList(contactPerson.GetCaseIdsForClient(_clientId));
            // Uses _clientId, so it too depends on SetClientId having run first.
            MarkAlreadyLinkedCases(contactPerson.Id);

            _textBusinessUnit.Text = contactPerson.BusinessUnit;
            _textSurname.Text = contactPerson.Surname;
            _textSurnamePrefix.Text = contactPerson.SurnamePrefix;
            _textFirstNames.Text = contactPerson.FirstName;
            _textInitials.Text = contactPerson.Initials;
            _radioMale.Checked = contactPerson.IsMale;
            _radioFemale.Checked = contactPerson.IsFemale;
            _radioUnknownGender.Checked = contactPerson.UnknownGender;
        }

        #endregion

        #region Write Properties

        public override void WriteProperties(ContactPerson contactPerson)
        {
            // Text is trimmed, so a value of only spaces is stored as an empty string, the same
            // test ValidateUserInput uses.
            contactPerson.BusinessUnit = _textBusinessUnit.Text.Trim();
            contactPerson.Surname = _textSurname.Text.Trim();
            contactPerson.SurnamePrefix = _textSurnamePrefix.Text.Trim();
            contactPerson.FirstName = _textFirstNames.Text.Trim();
            contactPerson.Initials = _textInitials.Text.Trim();
            contactPerson.ClientId = _clientId;

            // Only one flag is set to true, picked in the order male, female, then unknown.
            if (_radioMale.Checked)
            {
                contactPerson.IsMale = true;
            }
            else if (_radioFemale.Checked)
            {
                contactPerson.IsFemale = true;
            }
            else
            {
                contactPerson.UnknownGender = true;
            }
            // The checked cases are saved for _clientId after the other fields have been copied.
            contactPerson.SaveCasesForClient(_clientId, this.GetSelectedCaseIds());
        }

        #endregion

        #region Validate data

        public override DataValidation ValidateUserInput()
        {
            DataValidation validation = new DataValidation();

            // Either field is enough. Example: surname "  " and an empty department both trim to
            // empty, so the error is added.
            if (string.IsNullOrEmpty(_textSurname.Text.Trim()) &&
               string.IsNullOrEmpty(_textBusinessUnit.Text.Trim()))
            {
                validation.AddMessage("Voer tenminste een afdelingsnaam of achternaam in.", DataValidationEnumeration.Error);
            }

            return validation;
        }

        #endregion

        #region Private Methods and fields

        private readonly int _leftMargin;
        private FlatTextBox _textSurname;
        private ChoiceTextBox _textSurnamePrefix;
        private FlatTextBox _textFirstNames;
        private FlatTextBox _textInitials;
        private FlatTextBox _textBusinessUnit;
        private RadioButton _radioMale;
        private RadioButton _radioFemale;
        private RadioButton _radioUnknownGender;
        private CheckBoxList _listCases;
        private Label _labelCases;
        /// <summary>
        /// Set by SetClientId; used to build the case list, read linked cases and write ClientId
        /// back in WriteProperties.
        /// </summary>
        private Guid _clientId;

        private void SetCaseList(Client client)
        {
            // Clearing first keeps repeated calls from listing the same case twice.
            _listCases.Clear();
            ICollection<Client.CaseRelationship> cases = client.GetAllCaseRelationships();
            _labelCases.Visible = cases.Count > 0;

            foreach (Client.CaseRelationship item in cases)
            {
                // The checkbox shows the case's ToString text; CheckCasesInList and
                // MarkAlreadyLinkedCases find the Case object again in each checkbox Tag.
                _listCases.Add(item.Case.ToString(), item.Case);
            }
        }

        private void CheckCasesInList(IEnumerable<Guid> caseIds)
        {
            // Everything is unchecked first, so afterwards only the given ids are checked;
            // checkboxes whose Tag is not a Case are skipped.
            _listCases.UncheckAll();
            foreach (CheckBox checkbox in _listCases.CheckBoxes)
            {
                foreach (Guid guid in caseIds)
                {
                    if ((checkbox.Tag is Case) && ((Case)checkbox.Tag).Id == guid)
                    {
                        checkbox.Checked = true;
                    }
                }
            }
        }

        public void SetClientId(Guid clientId)
        {
            _clientId = clientId;
            // If the client cannot be loaded, _clientId stays set and the list is emptied; the
            // null check covers a call before the list exists.
            try
            {
                this.SetCaseList(new Client(clientId));
            }
            catch (DataNotFoundException)
            {
                if (_listCases != null)
                {
                    _listCases.Clear();
                }
            }
        }

        private List<Guid> GetSelectedCaseIds()
        {
            List<Guid> selectedIdsList = new List<Guid>();
            // SelectedItem is cast to a list of the checked Case objects, and each one gives its
            // Id.
            List<object> selectedItemsList = (List<object>)_listCases.SelectedItem;

            foreach (object c in selectedItemsList)
            {
                selectedIdsList.Add((c as Case).Id);
            }
            return selectedIdsList;
        }

        private void MarkAlreadyLinkedCases(Guid contactPersonId)
        {
            // Reads every case-client relationship for the current client.
            CaseClientRelationshipFilter filter = new CaseClientRelationshipFilter();
            filter.ClientId = _clientId;

            CaseClientList caseClient = new CaseClientList();
            caseClient.ReadList(filter);

            Set<Guid> caseIds = new Set<Guid>();
            foreach (CaseClient getal in caseClient)
            {
                // A case counts as taken when its relationship names a contact person who is
                // neither empty nor this person.
                if (getal.ContactPersonId != Guid.Empty && getal.ContactPersonId != contactPersonId)
                {
                    // Niet gekozen voor deze client maar voor iemand anders
                    caseIds.Add(getal.CaseId);
                }
            }

            // The text is rebuilt from the case's ToString, so calling this again does not add the
            // suffix twice.
            _listCases.EnableAll();
            foreach (CheckBox checkbox in _listCases.CheckBoxes)
            {
                foreach (Guid guid in caseIds)
                {
                    if ((checkbox.Tag is Case) && ((Case)checkbox.Tag).Id == guid)
                    {
                        checkbox.Text = ((Case)checkbox.Tag).ToString() + " (gekoppeld aan ander contactpersoon)";
                    }
                }
            }

        }

        #endregion
    }
}
