/*
 * First step of an invoice for one relation. `OnCreateControl` builds the date box, the relation
 * search and, unless the office is one company, a sender drop-down. Each relation choice rebuilds
 * the kind buttons without a case. A kind button's click stores its route, a
 * `ClientBillingInformation` without a case, the date, and the sender as company id or lawyer id
 * depending on the company structure.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>
    /// First step of an invoice for one relation: the send date, the relation and the sender, then
    /// the buttons of the invoice kinds; the cases not billed separately are billed together.
    /// </summary>
    internal class OneClientPanel : InvoicePanel
    {
        /// <summary>
        /// The relation chosen in advance, or `Guid.Empty` for none.
        /// </summary>
        private readonly Guid _clientId;
        /// <summary>
        /// Read once per panel. It decides whether the sender drop-down exists and which id the
        /// sender fills.
        /// </summary>
        private readonly Configuration.CompanyStructure _structure = Configuration.Instance.GetCompanyStructure();
        private FlatTextBox _textInvoiceDate, _textClientSearch;
        private CoupleData _searchClient;
        private ComboBox _comboSender;

        public OneClientPanel(Guid clientId)
        {
            _clientId = clientId;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _enterKeyList = new EnterControlList();
            int y = _lineHeight;
            _textInvoiceDate = GuiMethods.CreateTextBox(_x100, y, _x300);
            _textInvoiceDate.Type = FlatTextBoxType.Date;
            _textInvoiceDate.DateValue = DateTime.Today;
            Controls.Add(GuiMethods.CreateLabel("Verzenddatum", 0, y));
            Controls.Add(_textInvoiceDate);
            _enterKeyList.Add(_textInvoiceDate);
            y += _lineHeight;

            _textClientSearch = GuiMethods.CreateTextBox(_x100, y, _x300);
            var clients = new ClientList();
            clients.ReadList(new ClientFilter());
            _searchClient = new CoupleData(clients) { InputBox = _textClientSearch, InputForm = FindForm() };
            _searchClient.SelectionChanged += (sender, e) => OnClientChanged();
            _textClientSearch.Leave += (sender, e) => OnClientChanged();
            Controls.Add(GuiMethods.CreateLabel("Relatie", 0, y));
            Controls.Add(_textClientSearch);
            _enterKeyList.Add(_textClientSearch);
            y += 2 * _lineHeight;

            // With `OneCompany`, `_comboSender` stays null; `OnNextClick` copes with that through
            // `?.`.
            if (_structure != Configuration.CompanyStructure.OneCompany)
            {
                _comboSender = new ComboBox { Left = _x100, Top = y, Width = _x300, DropDownStyle = ComboBoxStyle.DropDownList };
                foreach (ILetterSender sender in MainForm.Instance.GetInvoiceSenders())
                    _comboSender.Items.Add(sender);
                if (_comboSender.Items.Count > 0)
                    _comboSender.SelectedIndex = 0;
                Controls.Add(GuiMethods.CreateLabel("Afzender", 0, y));
                Controls.Add(_comboSender);
            }

            // `OnClientChanged` is called directly so a preselected relation shows its kind
            // buttons without user action.
            if (_clientId != Guid.Empty)
            {
                _searchClient.SetId(_clientId);
                OnClientChanged();
            }
        }

        /// <summary>
        /// Builds a new `Client` from the search's id on every read, or returns null when none is
        /// chosen.
        /// </summary>
        private Client SelectedClient => _searchClient.GetId() == Guid.Empty ? null : new Client(_searchClient.GetId());

        private void OnClientChanged()
        {
            Client client = SelectedClient;
            // With no relation chosen, the previous buttons stay as they are.
            if (client != null)
                CreateInvoiceTypeButtons(null, client);
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            Client client = SelectedClient;
            if (client == null)
            {
                MessageBox.Show("U heeft geen relatie geselecteerd.");
                return;
            }
            // A date of zero ticks (`DateTime.MinValue`) is replaced by today before it goes into
            // the session.
            if (_textInvoiceDate.DateValue.Ticks == 0)
                _textInvoiceDate.DateValue = DateTime.Today;
            // With no drop-down or no selection, the sender id is `Guid.Empty`.
            Guid senderId = (_comboSender?.SelectedItem as ILetterSender)?.Id ?? Guid.Empty;
            // The sender fills at most one id. With `Companies` it becomes the company id; with
            // `OfficePerLawyer` it becomes the lawyer id; any other structure leaves both empty.
            Guid companyId = _structure == Configuration.CompanyStructure.Companies ? senderId : Guid.Empty;
            Guid lawyerId = _structure == Configuration.CompanyStructure.OfficePerLawyer ? senderId : Guid.Empty;
            // `sender` is the clicked kind button; `CreateInvoiceTypeButtons` put its level-3
            // route id in the Tag.
            uint route = (uint)((Button)sender).Tag;
            _session.AddToRoute(route);
            _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.ClientWithCase, new ClientBillingInformation(client, null, lawyerId, companyId));
            _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.InvoiceDate, _textInvoiceDate.DateValue);
            // The ids are stored only when set, so later steps find no `CompanyId` or `LawyerId`
            // entry for an empty one.
            if (companyId != Guid.Empty)
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.CompanyId, companyId);
            if (lawyerId != Guid.Empty)
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.LawyerId, lawyerId);
            RaiseOkClickedEvent(sender, e);
        }
    }
}
