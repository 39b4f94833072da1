using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.GUI;

namespace ZenvaVex.Forms.ReminderGui.Edit
{
    /// <summary>
    /// This class implements panel in the reminder tab control that
    /// allows the user to select the address that will be used.
    /// </summary>
    internal class AddressPanel : WizardPanel
    {
        /// <summary>
        /// The reminder to edit.
        /// </summary>
        private Reminder _reminder;

        /// <summary>
        /// The list with all invoices to choose from.
        /// </summary>
        private InvoicesPanel _invoicesPanel;

        /// <summary>
        /// A dictionary with all addresses that must be selectable.
        /// The key is the address string itself. Its value is the address object
        /// it belongs to.
        /// </summary>
        private Dictionary<string, Client> _dictionaryAddress;

        /// <summary>
        /// A list with all radio buttons that represent the addresses on the form,
        /// that can be selected by the user.
        /// </summary>
        private List<RadioButton> _radioListAddresses;

        /// <summary>
        /// The currently selected radio button.
        /// </summary>
        string _selectedAddress;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="invoicesPanel">The current list of invoices.</param>
        public AddressPanel(InvoicesPanel invoicesPanel)
        {
            _invoicesPanel = invoicesPanel;

            _dictionaryAddress = new Dictionary<string, Client>();
            _radioListAddresses = new List<RadioButton>();
        }

        /// <summary>
        /// Build the list with selectable addresses.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Nothing is built until ReadProperties has supplied a reminder.
            if (_reminder == null)
            {
                return;
            }
            // First build the list with addresses.
            var addressEntry = new Set<string>();

            _radioListAddresses.Clear();
            _dictionaryAddress.Clear();
            // The panel is rebuilt on every entry, because the checked invoices can change between
            // visits to this tab.
            Controls.Clear();

            int y = 0;

            // Add all addresses from the invoices in the list.
            addressEntry.Add(_reminder.Client.FullAddress);
            // The client's own address always comes first and always maps to the client itself.
            _dictionaryAddress.Add(_reminder.Client.FullAddress, _reminder.Client);

            foreach (Guid id in _invoicesPanel.InvoicesCheckedByUser)
            {
                var invoice = new FinalInvoice(id);
                addressEntry.Add(invoice.Address);

                // The first owner of an address is kept, so an invoice address equal to the client
                // address keeps pointing to the client.
                if (!_dictionaryAddress.ContainsKey(invoice.Address))
                {
                    _dictionaryAddress.Add(invoice.Address, invoice.Client);
                }
            }

            foreach (string address in addressEntry)
            {
                var radioButton = GuiMethods.CreateRadioButton(StringTools.StripAllNewLines(address), 0, y, Width - _x10);
                radioButton.CheckedChanged += OnRadioAddressCheckedChanged;
                radioButton.Tag = address;
                // The earlier choice is restored by comparing the full address string; when no
                // address matches, no button is checked.
                radioButton.Checked = _selectedAddress == address;
                _radioListAddresses.Add(radioButton);

                Controls.Add(radioButton);
                y += _lineHeight;
            }
        }

        /// <summary>
        /// Initialize the panel.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }

        /// <summary>
        /// Remember the address selected by the user.
        /// </summary>
        /// <param name="sender">The radio button that represents the address.</param>
        /// <param name="e">The event arguments.</param>
        private void OnRadioAddressCheckedChanged(object sender, EventArgs e)
        {
            // The tag holds the unstripped address, so it can be compared with the dictionary
            // keys.
            _selectedAddress = ((RadioButton)sender).Tag.ToString();
        }

        /// <summary>
        /// Read the properties into the GUI.
        /// </summary>
        /// <param name="obj">The object to read from.</param>
        public override void ReadProperties(IBusinessObject obj)
        {
            _reminder = obj as Reminder;
            if (_reminder == null)
            {
                throw new ArgumentNullException("The object to edit is null or not a Reminder.", "obj");
            }

            // Only the address string is stored here; the buttons are built in OnEnter, after the
            // invoice tab has its current selection.
            _selectedAddress = _reminder.Address;

            // Do the rest of setting input fields in the OnEnter() method.
            // This is necessary, because we are dependent on the list with invoices
            // that is not refreshed yet.
        }

        /// <summary>
        /// Write the properties into the object.
        /// </summary>
        /// <param name="obj">The object to write h.</param>
        public override void WriteProperties(IBusinessObject obj)
        {
            if (_reminder == null)
            {
                return;
            }
            // Writing is only allowed to the reminder that was read, because the address
            // dictionary was built for that reminder.
            if (obj != _reminder)
            {
                throw new ArgumentException("The object to write to is not the same object we read from.", "obj");
            }

            // Get all invoices from the invoice list.
            foreach (RadioButton rb in _radioListAddresses)
            {
                if (rb.Checked)
                {
                    _reminder.Address = (string)rb.Tag;

                    // Now set all required fields that correspond to the address.
                    SetReminderAddressFields(_reminder.Address);
                    return;
                }
            }
        }

        /// <summary>
        /// Set all the fields corresponding to an invoice's address.
        /// This includes recipient name, street, code city and country.
        /// </summary>
        /// <param name="addressString">The address that has been selected.</param>
        private void SetReminderAddressFields(string addressString)
        {
            Client address = null;
            // An address missing from the dictionary leaves the name and address fields unchanged.
            if (_dictionaryAddress.TryGetValue(addressString, out address) && address != null)
            {
                _reminder.LastName = address.LastName;
                _reminder.FirstName = address.FirstName;
                _reminder.Initials = address.Initials;
                _reminder.LastNamePrefix = address.LastNamePrefix;
                _reminder.CompanyName = address.CompanyName;
                _reminder.StreetName = address.StreetName;
                _reminder.StreetNumber = address.StreetNumber;
                _reminder.PostalCode = address.PostalCode;
                _reminder.City = address.City;
                _reminder.Country = address.Country;
            }
        }
    }
}
