/*
 * Lets the user pick a relation through a search box and shows that relation's address. The
 * CoupleData search is built on first use of Search from a list of all relations and is bound to
 * the text box. Both its selection changes and SetClientId go through ShowAddress, which updates
 * the label and raises ClientChanged.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.ClientGui
{
    /// <summary>Finds an existing relation by (part of) its name; the chosen relation's address is shown below.</summary>
    internal class SearchClientPanel : UriosControl
    {
        private readonly FlatTextBox _textClient;
        private readonly Label _labelAddress;
        private CoupleData _searchClient;

        public SearchClientPanel()
        {
            Controls.Add(GuiMethods.CreateLabel("Relatie", 0, 0));
            _textClient = GuiMethods.CreateTextBox(DpiAwareX(90), 0, _x300);
            Controls.Add(_textClient);
            _labelAddress = GuiMethods.CreateLabel(string.Empty, DpiAwareX(90), _y25);
            _labelAddress.AutoSize = true;
            Controls.Add(_labelAddress);
        }

        public event EventHandler ClientChanged;

        /// <summary>The chosen relation; Guid.Empty while none is chosen.</summary>
        public Guid ClientId => Search.GetId();

        /// <summary>Chooses a relation as if it had been picked from the search list.</summary>
        public void SetClientId(Guid clientId)
        {
            Search.SetId(clientId);
            ShowAddress();
        }

        private CoupleData Search
        {
            get
            {
                // All relations are read only when the search is first needed; later calls reuse
                // the same instance.
                if (_searchClient == null)
                {
                    var clients = new ClientList();
                    clients.ReadAll();
                    _searchClient = new CoupleData(clients) { InputBox = _textClient };
                    _searchClient.SelectionChanged += (sender, e) => ShowAddress();
                }
                return _searchClient;
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _searchClient = _searchClient ?? Search;
            // The search is given the hosting form, which FindForm can supply once the control has
            // been created on it.
            _searchClient.InputForm = FindForm();
        }

        private void ShowAddress()
        {
            Guid id = ClientId;
            // A Client is built from the id on each change to read FullAddress, while Guid.Empty
            // clears the label; ClientChanged fires in both cases.
            _labelAddress.Text = id == Guid.Empty ? string.Empty : new Client(id).FullAddress;
            ClientChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
