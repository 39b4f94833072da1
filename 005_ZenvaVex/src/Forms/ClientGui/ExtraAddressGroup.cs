/*
 * Lays out one editable address and converts its fields for saving. The constructor builds rows
 * top-down from a running y. It fills the boxes from a stored extra address, or sets the default
 * country, and then applies the session client, whose own address replaces anything shown before.
 * Values are read back through trimmed properties, and Country turns a known country name into its
 * code. _autoHead remembers the head that was last filled in automatically, so RefreshAddressHead
 * can tell an untouched head from one the user typed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ClientGui
{
    /// <summary>
    /// One address (head, street, number, postal code, city, country) in a captioned box. With a
    /// session client it is the client's billing address and its head follows the client's name;
    /// with a remove handler it has a link that removes it.
    /// </summary>
    internal class ExtraAddressGroup : NorlaniaGroupBox
    {
        private readonly FlatTextBox _textHead, _textStreet, _textNumber, _textPostalCode, _textCity;
        private readonly ChoiceTextBox _textCountry;
        private Client _sessionClient;
        private string _autoHead;

        public ExtraAddressGroup(string caption, int lineHeight, EventHandler removeClick)
            : this(caption, null, lineHeight, null, removeClick)
        {
        }

        public ExtraAddressGroup(string caption, Client.ExtraAddress extraAddress, int lineHeight, Client sessionClient, EventHandler removeClick)
            : base(caption)
        {
            // left is the x of every input box, while labels sit at InnerLeft; y starts 10 scaled
            // pixels below InnerTop.
            int left = GuiMethods.DpiAwareX(110), y = InnerTop + GuiMethods.DpiAwareY(10);
            _textHead = AddRow("Adreskop", left, ref y, lineHeight, GuiMethods.DpiAwareX(300));
            _textHead.MultiLine = true;
            // The head box is two lines tall minus a small gap, so y gets one extra line after
            // this row to clear it.
            _textHead.Height = lineHeight * 2 - GuiMethods.DpiAwareY(5);
            y += lineHeight;
            _textStreet = AddRow("Straat en nummer", left, ref y, lineHeight, GuiMethods.DpiAwareX(220));
            // Street and number share one line: y is stepped back after AddRow so the number box
            // lands at left + 225, just past the 220-wide street box, then y moves on again.
            y -= lineHeight;
            _textNumber = GuiMethods.CreateTextBox(left + GuiMethods.DpiAwareX(225), y, GuiMethods.DpiAwareX(75));
            Controls.Add(_textNumber);
            y += lineHeight;
            _textPostalCode = AddRow("Postcode en plaats", left, ref y, lineHeight, GuiMethods.DpiAwareX(75));
            // The same trick places the city box at left + 80, beside the 75-wide postal code box.
            y -= lineHeight;
            _textCity = GuiMethods.CreateTextBox(left + GuiMethods.DpiAwareX(80), y, GuiMethods.DpiAwareX(220));
            Controls.Add(_textCity);
            y += lineHeight;
            Controls.Add(GuiMethods.CreateLabel("Land", InnerLeft, y));
            _textCountry = GuiMethods.CreateChoiceBox(left, y, GuiMethods.DpiAwareX(200));
            foreach (Country country in CountryLogic.GetAllCountries().Values.OrderBy(c => c.Name))
                _textCountry.AddChoice(country.Name);
            Controls.Add(_textCountry);
            y += lineHeight;

            if (removeClick != null)
            {
                // Tag carries this group, so a shared remove handler can find whose link was
                // clicked.
                var linkRemove = new LinkLabel { Text = "Verwijder adres", AutoSize = true, Left = left, Top = y, Tag = this };
                linkRemove.Click += removeClick;
                Controls.Add(linkRemove);
                y += lineHeight;
            }
            // The height follows the rows actually added, so a group with the remove link is one
            // line taller.
            Height = y + GuiMethods.DpiAwareY(5);

            if (extraAddress != null)
            {
                ExtraAddressId = extraAddress.Id;
                IsMailingAddress = extraAddress.IsMailingAddress;
                ShowAddress(extraAddress.AddressHead, extraAddress.StreetName, extraAddress.StreetNumber, extraAddress.PostalCode, extraAddress.City, extraAddress.Country);
            }
            else
            {
                // A new address starts on the default country; a session client applied just below
                // still replaces it.
                _textCountry.Text = CountryLogic.DefaultCountry.Name;
            }
            // Applied last, so a session client's own address wins over the extra address shown
            // above.
            SessionClient = sessionClient;
        }

        private FlatTextBox AddRow(string caption, int left, ref int y, int lineHeight, int width)
        {
            Controls.Add(GuiMethods.CreateLabel(caption, InnerLeft, y));
            FlatTextBox text = GuiMethods.CreateTextBox(left, y, width);
            Controls.Add(text);
            y += lineHeight;
            return text;
        }

        private void ShowAddress(string head, string street, string number, string postalCode, string city, string country)
        {
            _textHead.Text = head;
            _textStreet.Text = street;
            _textNumber.Text = number;
            _textPostalCode.Text = postalCode;
            _textCity.Text = city;
            // An empty country code shows the default country; otherwise the code is looked up
            // through GetCountry and its name is shown.
            _textCountry.Text = string.IsNullOrEmpty(country) ? CountryLogic.DefaultCountry.Name : CountryLogic.GetCountry(country).Name;
        }

        /// <summary>The client whose own (billing) address this group shows; setting it shows that address.</summary>
        public Client SessionClient
        {
            get => _sessionClient;
            set
            {
                _sessionClient = value;
                if (value == null) return;
                // The head as shown now becomes the baseline that RefreshAddressHead compares
                // against.
                _autoHead = value.AddressHead;
                ShowAddress(value.AddressHead, value.StreetName, value.StreetNumber, value.PostalCode, value.City, value.Country);
            }
        }

        /// <summary>
        /// Stays Guid.Empty for a group that was not built from a stored extra address.
        /// </summary>
        public Guid ExtraAddressId { get; } = Guid.Empty;
        public bool IsDeleted { get; set; }
        public bool IsMailingAddress { get; set; }

        public string AddressHead => _textHead.Text.Trim();
        public string StreetName => _textStreet.Text.Trim();
        public string StreetNumber => _textNumber.Text.Trim();
        /// <summary>
        /// The postal code is upper-cased on read, so "1234 ab" reads back as "1234 AB".
        /// </summary>
        public string PostalCode => _textPostalCode.Text.Trim().ToUpperInvariant();
        public string City => _textCity.Text.Trim();

        /// <summary>The country's code when the name is a known country, else the typed text.</summary>
        public string Country
        {
            get
            {
                // Name matching ignores case and surrounding spaces; text that matches no country
                // is returned trimmed as typed instead of as a code.
                Country country = CountryLogic.GetAllCountries().Values.FirstOrDefault(c => string.Equals(c.Name, _textCountry.Text.Trim(), StringComparison.OrdinalIgnoreCase));
                return country?.Short ?? _textCountry.Text.Trim();
            }
        }

        /// <summary>Shows the head the session client's (possibly just changed) name gives, unless another head was typed.</summary>
        public void RefreshAddressHead()
        {
            // Nothing changes when there is no session client or the box no longer equals the last
            // automatic head (null counts as empty), so a head the user typed is kept.
            if (_sessionClient == null || _textHead.Text.Trim() != (_autoHead ?? string.Empty).Trim()) return;
            // The client's head is cleared and then read back, and whatever AddressHead then
            // returns goes to both the box and _autoHead, so later refreshes keep matching.
            _sessionClient.AddressHead = string.Empty;
            _autoHead = _textHead.Text = _sessionClient.AddressHead;
        }

        public DataValidation ValidateUserInput()
        {
            var validation = new DataValidation();
            // A number without a street is an error, while a postal code without a city is only a
            // warning.
            if (StreetNumber.Length > 0 && StreetName.Length == 0)
                validation.AddMessage("U heeft wel een huisnummer maar geen straat opgegeven.");
            if (PostalCode.Length > 0 && City.Length == 0)
                validation.AddMessage("U heeft wel een postcode maar geen plaats opgegeven.", DataValidationEnumeration.Warning);
            return validation;
        }
    }
}
