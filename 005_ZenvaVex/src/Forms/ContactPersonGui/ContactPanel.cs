/*
 * Builds a scrollable grid of eight contact-detail rows, each a type label beside a text box, and
 * moves values between those rows and a contact person's stored contacts. ReadProperties fills
 * rows in the order the contacts are enumerated and keeps each contact's Id in the text box Tag.
 * WriteProperties uses that Tag together with the text length to add, update or remove a contact.
 * ValidateUserInput only checks the email rows. The Tag is the link between a row and a stored
 * contact: it is set after an add, so a later write of the same row updates that contact instead
 * of adding it again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using Norlania.BusinessLogic;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon;
using Norlania.DataAccess;

namespace ZenvaVex.Forms.ContactPersonGui
{
    class ContactPanel : ContactPersonWizardPanel
    {
        #region Constructor

        public ContactPanel()
        {
            NorlaniaScrollablePanel scrollPanel = new NorlaniaScrollablePanel();
            scrollPanel.Width = DpiAwareX(490);
            scrollPanel.Height = DpiAwareY(260);
            scrollPanel.Dock = DockStyle.Fill;

            // The two arrays run in parallel: _detailType[i] holds the contact type of the value
            // typed into _detailValue[i].
            _detailType = new DetailLabel[8];
            _detailValue = new FlatTextBox[8];

            int top = 0;
            _enterKeyList = new EnterControlList();
            _defaultWidth = DpiAwareX(125);

            for (int i = 0; i < _detailType.Length; i++)
            {
                _detailType[i] = new DetailLabel();
                _detailType[i].Top = top;
                _detailType[i].Width = _defaultWidth;
                scrollPanel.AddControl(_detailType[i]);

                // The text box starts _x5 to the right of the label and is _x200 wide; each row
                // sits _lineHeight below the one before it.
                _detailValue[i] = GuiMethods.CreateTextBox(_defaultWidth + _x5, top, _x200);
                scrollPanel.AddControl(_detailValue[i]);
                // Text boxes join the enter-key list in row order, so Enter moves down the rows
                // from first to last.
                _enterKeyList.Add(_detailValue[i]);

                top = top + _lineHeight;
            }

            // These are default types for empty rows: two telephone, two cellular, two fax and two
            // email. ReadProperties overwrites the type of every row it fills with the stored
            // contact's own type.
            _detailType[0].Type = ContactInformationTypeEnumeration.Telephone;
            _detailType[1].Type = ContactInformationTypeEnumeration.Telephone;
            _detailType[2].Type = ContactInformationTypeEnumeration.CellularPhone;
            _detailType[3].Type = ContactInformationTypeEnumeration.CellularPhone;
            _detailType[4].Type = ContactInformationTypeEnumeration.Fax;
            _detailType[5].Type = ContactInformationTypeEnumeration.Fax;
            _detailType[6].Type = ContactInformationTypeEnumeration.EmailAddress;
            _detailType[7].Type = ContactInformationTypeEnumeration.EmailAddress;

            this.Controls.Add(scrollPanel);
        }

        #endregion

        #region Read Properties

        public override void ReadProperties(ContactPerson contactPerson)
        {
            IEnumerator<Client.Contact> enumerator = contactPerson.GetAllContact().GetEnumerator();
            enumerator.Reset();

            for (int i = 0; i < _detailValue.Length; i++)
            {
                // With more than eight contacts the rest are not shown; with fewer, the remaining
                // rows keep their default type, empty text and a null Tag.
                if (!enumerator.MoveNext()) break;

                _detailType[i].Type = enumerator.Current.Type;
                _detailValue[i].Text = enumerator.Current.Value;
                // The Id in the Tag marks the row as an existing contact for WriteProperties.
                _detailValue[i].Tag = enumerator.Current.Id;
            }

        }

        #endregion

        #region Write Properties

        public override void WriteProperties(ContactPerson contactPerson)
        {
            for (int i = 0; i < _detailValue.Length; i++)
            {
                // Four cases: no Tag with text adds a contact and stores the returned value in the
                // Tag; Tag with text updates; Tag with empty text removes; no Tag with empty text
                // does nothing.
                if (_detailValue[i].Tag == null && _detailValue[i].TextLength > 0)
                {
                    _detailValue[i].Tag = contactPerson.AddContact(_detailType[i].Type, _detailValue[i].Text);
                }
                else if (_detailValue[i].Tag != null && _detailValue[i].TextLength > 0)
                {
                    // The Tag is cast to Guid, so it must hold a Guid, either the contact Id or
                    // the value returned by AddContact.
                    contactPerson.UpdateContact((Guid)_detailValue[i].Tag, _detailType[i].Type, _detailValue[i].Text);
                }
                else if (_detailValue[i].Tag != null && _detailValue[i].TextLength == 0)
                {
                    contactPerson.RemoveContact((Guid)_detailValue[i].Tag);
                }
            }
        }

        #endregion

        #region Validate data

        public override DataValidation ValidateUserInput()
        {
            DataValidation validation = new DataValidation();

            for (int i = 0; i < _detailType.Length; i++)
            {
                // Only rows currently typed as email are checked, so a row keeps or loses this
                // check depending on the type ReadProperties gave it.
                if (_detailType[i].Type == ContactInformationTypeEnumeration.EmailAddress)
                {
                    if (!string.IsNullOrEmpty(_detailValue[i].Text) &&
                        !MailTools.ValidateEmailAddress(_detailValue[i].Text))
                    {
                        string message = string.Format("Het door u ingevoerde e-mailadres {0} is geen geldig e-mailadres.",
                            _detailValue[i].Text);
                        // An invalid address gives a warning, not an error, and each invalid row
                        // adds its own message.
                        validation.AddMessage(message, DataValidationEnumeration.Warning);

                    }
                }
            }
            return validation;
        }

        #endregion

        #region Private fields

        private DetailLabel[] _detailType;
        private FlatTextBox[] _detailValue;
        private int _defaultWidth;

        #endregion

    }
} 
