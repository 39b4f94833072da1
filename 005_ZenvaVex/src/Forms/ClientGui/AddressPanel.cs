/*
 * Builds the address step of a client wizard: a billing address group, then any extra addresses
 * and a mailing address, all stacked inside one scrollable panel. ReadProperties must run before
 * the first paint, because it only fills _listExtraAddressGroups and _mailingAddressExists.
 * OnFirstPaint is what lays out those groups and places the two add links after them. Adding,
 * removing and restacking then work directly on the panel's content controls. WriteProperties
 * copies the billing fields onto the client and turns each listed group into an add, update or
 * remove call, so removed groups are only flagged and stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ClientGui
{
    class AddressPanel: ClientWizardPanel
    {
        // Controls
        private ExtraAddressGroup _billingAddressGroup;

        /// <summary>
        /// Both add links sit on one row below the last address group and are moved whenever groups
        /// are added or removed.
        /// </summary>
        private LinkLabel _linkAddNewAddress;
        private LinkLabel _linkAddNewMailingAddress;

        private NorlaniaScrollablePanel _scrollablePanel = new NorlaniaScrollablePanel();

        /// <summary>
        /// Every extra or mailing group created here or loaded from the client, including those
        /// flagged IsDeleted; the billing group is not in it.
        /// </summary>
        private List<ExtraAddressGroup> _listExtraAddressGroups = new List<ExtraAddressGroup>();
        /// <summary>
        /// Ids of stored extra addresses: filled in ReadProperties, extended with ids returned by
        /// AddExtraAddress and shrunk on removal in WriteProperties.
        /// </summary>
        private List<Guid> _extraAddressesId = new List<Guid>();

        /// <summary>
        /// Set by ReadProperties when the client already has a mailing address; OnFirstPaint then
        /// hides the mailing link.
        /// </summary>
        private bool _mailingAddressExists;

        public AddressPanel(Client sessionClient)
            : base()
        {
            // Initialize Controls
            _billingAddressGroup = new ExtraAddressGroup("Factuuradres", null, _lineHeight, sessionClient, null);

            _linkAddNewAddress = new LinkLabel();
            _linkAddNewAddress.AutoSize = true;
            _linkAddNewAddress.Text = "Voeg extra adres toe";
            _linkAddNewAddress.Click += OnLinkAddNewAddressClick;
            _linkAddNewAddress.Width = _x100;

            _linkAddNewMailingAddress = new LinkLabel();
            // Placed 20 scaled units to the right of the add link, on the same row.
            _linkAddNewMailingAddress.Left = _linkAddNewAddress.Right + _x20;
            _linkAddNewMailingAddress.AutoSize = true;
            _linkAddNewMailingAddress.Text = "Voeg correspondentieadres toe";
            // Both links share one click handler, and only this one gets a non-null Tag, which the
            // handler uses to tell a mailing address from an extra one.
            _linkAddNewMailingAddress.Tag = true;
            _linkAddNewMailingAddress.Click += OnLinkAddNewAddressClick;

            // Only the scrollable panel goes on this control; every other control is added to the
            // panel in OnFirstPaint or in the click handlers.
            this.Controls.Add(_scrollablePanel);
        }

        public override void OnFirstPaint(PaintEventArgs e)
        {
            // Scrollable panel
            _scrollablePanel.Top = 0;
            _scrollablePanel.Width = this.ClientSize.Width;
            _scrollablePanel.Height = this.ClientSize.Height;
            _scrollablePanel.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;

            // Buttons to add new extra address or mailing address
            _linkAddNewAddress.Top = _billingAddressGroup.Bottom + _y10;
            _linkAddNewMailingAddress.Top = _billingAddressGroup.Bottom + _y10;

            // Factuuradres
            _billingAddressGroup.Width = _scrollablePanel.Width - _x20;
            _billingAddressGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _scrollablePanel.AddControl(_billingAddressGroup);

            // y is the top of the next group: the previous group's bottom plus a 10-unit gap.
            int y = _billingAddressGroup.Bottom + _y10;

            // Eventueel extra adressen
            foreach (ExtraAddressGroup extraAddressGroup in _listExtraAddressGroups)
            {
                extraAddressGroup.Top = y;
                extraAddressGroup.Width = _scrollablePanel.Width - _x20;
                extraAddressGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                _scrollablePanel.AddControl(extraAddressGroup);

                y = extraAddressGroup.Bottom + _y10;
            }

            // After the loop y is one gap below the last group, so subtracting the gap puts the
            // links at that group's bottom; with no extra groups they sit at the billing group's
            // bottom.
            _linkAddNewAddress.Top = y - _y10;
            _linkAddNewMailingAddress.Top = y - _y10;

            _linkAddNewMailingAddress.Visible = !_mailingAddressExists;

            // Links benaderen zijn altijd aan het einde, na de lijst met extra adressen
            _scrollablePanel.AddControl(_linkAddNewAddress);
            _scrollablePanel.AddControl(_linkAddNewMailingAddress);
        }

        private void OnRemoveAddressClick(object sender, EventArgs e)
        {
            // The remove link carries its own group in Tag, so one handler serves every group.
            ExtraAddressGroup extraAddressGroup = (ExtraAddressGroup)((LinkLabel)sender).Tag;
            // The group is only flagged. It stays in _listExtraAddressGroups so WriteProperties
            // can delete stored addresses, while new, unsaved ones are skipped.
            extraAddressGroup.IsDeleted = true;
            DeleteLinkRemoveAddress(extraAddressGroup);

            _scrollablePanel.RemoveControl(extraAddressGroup);

            // Once the mailing group is gone the link to add one is shown again.
            if (extraAddressGroup.IsMailingAddress)
            {
                _linkAddNewMailingAddress.Visible = true;
            }

            // Re-arange other controls
            ReArangeGroups();
        }

        /// <summary>
        /// Removes from the panel every LinkLabel whose Tag equals the given group, which is how
        /// the group's remove link is found.
        /// </summary>
        private void DeleteLinkRemoveAddress(ExtraAddressGroup extraAddressGroup)
        {
            foreach (Control control in _scrollablePanel.ContentControls)
            {
                if ((control is LinkLabel) && (control.Tag != null) && (control.Tag is ExtraAddressGroup) && extraAddressGroup.Equals((ExtraAddressGroup)control.Tag))
                {
                    _scrollablePanel.RemoveControl(control);
                }
            }
        }

        /// <summary>
        /// Restacks the panel from the top: each ExtraAddressGroup, the billing group included,
        /// goes at y and pushes y down by its height plus a gap; any other control, such as links
        /// or empty labels, moves to the bottom of the latest group before it. ContentHeight ends
        /// one gap past y, e.g. a last bottom of 300 with a gap of 10 gives y 310 and height 320.
        /// </summary>
        private void ReArangeGroups()
        {
            int y = 0;
            int lastAddress = 0;

            foreach (Control control in _scrollablePanel.ContentControls)
            {
                if (control is ExtraAddressGroup)
                {
                    control.Top = y;
                    y = control.Bottom + _y10;
                    lastAddress = control.Bottom;
                }
                else
                {
                    control.Top = lastAddress;
                }
            }

            _linkAddNewAddress.Top = lastAddress;
            _linkAddNewMailingAddress.Top = lastAddress;
            _scrollablePanel.ContentHeight = y + _y10;
        }

        private void OnLinkAddNewAddressClick(object sender, EventArgs e)
        {
            // A non-null Tag marks the mailing link; the plain add link has none.
            bool isMailingAddress = (sender as LinkLabel).Tag != null;

            if (isMailingAddress)
            {
                // The mailing link stays hidden until this group is removed.
                _linkAddNewMailingAddress.Visible = false;
            }

            ExtraAddressGroup extraAddressGroup = new ExtraAddressGroup(isMailingAddress ? "Correspondentieadres" : "Extra adres", _y25, OnRemoveAddressClick);
            extraAddressGroup.IsMailingAddress = isMailingAddress;
            extraAddressGroup.Width = _scrollablePanel.Width - _x20;
            extraAddressGroup.Top = _linkAddNewAddress.Top + _y10;
            extraAddressGroup.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            _listExtraAddressGroups.Add(extraAddressGroup);
            _scrollablePanel.AddControl(extraAddressGroup);

            // Empty label
            _scrollablePanel.AddControl(GuiMethods.CreateLabel(string.Empty, 0, extraAddressGroup.Bottom + _y20));

            // Re-arange other controls
            _linkAddNewAddress.Top = extraAddressGroup.Bottom;
            _linkAddNewMailingAddress.Top = extraAddressGroup.Bottom;
        }

        public void RefreshAddressHead()
        {
            _billingAddressGroup.RefreshAddressHead();
        }

        /// <summary>
        /// Only builds groups and records ids; the groups reach the screen in OnFirstPaint, so this
        /// must run before the first paint.
        /// </summary>
        public override void ReadProperties(Client client)
        {
            _billingAddressGroup.SessionClient = client;

            foreach (Client.ExtraAddress extraAddress in client.GetAllExtraAddress())
            {
                ExtraAddressGroup extraAddressGroup = new ExtraAddressGroup(extraAddress.IsMailingAddress ? "Correspondentieadres" : "Extra adres", extraAddress, _lineHeight, null, OnRemoveAddressClick);
                _listExtraAddressGroups.Add(extraAddressGroup);

                _extraAddressesId.Add(extraAddress.Id);

                if (extraAddress.IsMailingAddress)
                {
                    _mailingAddressExists = true;
                }
            }
        }

        public override void WriteProperties(Client client)
        {
            client.Country = _billingAddressGroup.Country;
            client.AddressHead = _billingAddressGroup.AddressHead;
            client.StreetName = _billingAddressGroup.StreetName;
            client.StreetNumber = _billingAddressGroup.StreetNumber;
            client.PostalCode = _billingAddressGroup.PostalCode;
            client.City = _billingAddressGroup.City;

            foreach (ExtraAddressGroup extraAddressGroup in _listExtraAddressGroups)
            {
                // In de lijst zitten NIET de factuuradressen, die staan rechtstreeks op de client
                if (extraAddressGroup.IsDeleted && extraAddressGroup.ExtraAddressId.Equals(Guid.Empty))
                    continue;
                if (extraAddressGroup.ExtraAddressId.Equals(Guid.Empty))
                {
                    Guid extraAddressIdResult = client.AddExtraAddress(extraAddressGroup.AddressHead, extraAddressGroup.StreetName, extraAddressGroup.StreetNumber, extraAddressGroup.PostalCode, extraAddressGroup.City, extraAddressGroup.Country, extraAddressGroup.IsMailingAddress);
                    _extraAddressesId.Add(extraAddressIdResult);
                }
                else
                    if (extraAddressGroup.IsDeleted)
                    {
                        client.RemoveExtraAddress(extraAddressGroup.ExtraAddressId);
                        _extraAddressesId.Remove(extraAddressGroup.ExtraAddressId);
                    }
                    else
                    {
                        client.UpdateExtraAddress(extraAddressGroup.ExtraAddressId, extraAddressGroup.AddressHead, extraAddressGroup.StreetName, extraAddressGroup.StreetNumber, extraAddressGroup.PostalCode, extraAddressGroup.City, extraAddressGroup.Country, extraAddressGroup.IsMailingAddress);
                    }
            }
        }

        public override DataValidation ValidateUserInput()
        {
            // Only the billing group is validated; extra and mailing groups are not checked here.
            DataValidation validationResult = _billingAddressGroup.ValidateUserInput();

            return validationResult;
        }
    }
}
