/*
 * Wizard step where the user picks a send date, a case and one of the case's parties to invoice.
 * Searching for a case runs over non-archived, non-internal cases, and only the user's own cases
 * when they have Employee permission. The chosen case id is kept in the search box's Tag. Leaving
 * the box, pressing Enter or changing the selection rebuilds the client radio list, unless the
 * case is unchanged. Choosing a client creates the invoice type buttons. Next validates the input,
 * then stores the client, case, date and a company or lawyer id in the session under the clicked
 * button's route, and raises OK.
 */
using System;
using System.Windows.Forms;

using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using uri = UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
namespace ZenvaVex.Forms.InvoiceGui
{
    internal class OneCasePanel : InvoicePanel
    {
        private FlatTextBox _textInvoiceDate;
        private FlatTextBox _textCaseSearch;
        private CoupleData _searchCase;
        private RadioButtonList _listClients;
        /// <summary>
        /// One delegate is kept so the same handler serves both the search box's Leave event and
        /// the search's SelectionChanged event.
        /// </summary>
        private EventHandler _caseLeaveOrSelectionChangedHandler;
        /// <summary>
        /// Read once in the constructor; it decides whether Next stores the case's company id or
        /// its employee id.
        /// </summary>
        private Configuration.CompanyStructure _structure;
        /// <summary>
        /// The case whose parties currently fill the client list, used to skip needless rebuilds.
        /// </summary>
        private Guid _lastSelectedCaseId = Guid.Empty;
        /// <summary>
        /// The case to preselect when the panel is created; Guid.Empty means none.
        /// </summary>
        private Guid _caseId = Guid.Empty;

        public OneCasePanel(Guid caseId)
        {
            _structure = Configuration.Instance.GetCompanyStructure();
            _caseId = caseId;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            int y = _lineHeight;
            _enterKeyList = new EnterControlList();

            // Invoice date.
            Label labelInvoiceDate = GuiMethods.CreateLabel("Verzenddatum", 0, y);
            _textInvoiceDate = GuiMethods.CreateTextBox(_x100, y, _x300);
            _textInvoiceDate.Type = FlatTextBoxType.Date;
            // Defaults to today, so the date field is filled even if the user skips it.
            _textInvoiceDate.DateValue = DateTime.Today;
            Controls.Add(labelInvoiceDate);
            Controls.Add(_textInvoiceDate);
            _enterKeyList.Add(_textInvoiceDate);
            y += _lineHeight;

            // Case search.
            Label labelCaseSearch = GuiMethods.CreateLabel("Dossier", 0, y);
            _textCaseSearch = GuiMethods.CreateTextBox(_x100, y, _x300);
            // Bind default list to search box and form.
            CaseList allCases = new CaseList();
            CaseFilter filter = new CaseFilter { NotArchived = true, NoInternal = true };
            // Employees only see cases assigned to them; other permission levels get every case
            // that passes the filter.
            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Employee)
                filter.EmployeeId = MainForm.Instance.Employee.Id;
            allCases.ReadList(filter);
            _searchCase = new CoupleData(allCases);
            _searchCase.InputBox = _textCaseSearch;
            _searchCase.InputForm = this.FindForm();
            // Register for events.
            Controls.Add(labelCaseSearch);
            Controls.Add(_textCaseSearch);
            _enterKeyList.Add(_textCaseSearch);
            _caseLeaveOrSelectionChangedHandler = new EventHandler(this.OnCaseSearchLeaveOrSelectionChanged);
            // Leave and SelectionChanged both route to the same rebuild, which does nothing when
            // the case hasn't changed.
            _textCaseSearch.Leave += _caseLeaveOrSelectionChangedHandler;
            _textCaseSearch.KeyDown += OnCaseSearchKeyDown;
            _searchCase.SelectionChanged += _caseLeaveOrSelectionChangedHandler;
            // Two line heights leave space under the search box before the client list.
            y += (2 * _lineHeight);

            // List with clients.
            Label labelListClients = GuiMethods.CreateLabel("Relaties:", 0, y);
            _listClients = new RadioButtonList();
            _listClients.TabStop = false;
            _listClients.Top = y;
            _listClients.Left = _x100;
            _listClients.Width = ClientSize.Width - DpiAwareX(115);
            // The list stretches from below the search box to 40 scaled pixels above the panel's
            // bottom, and its anchors keep it sized as the panel resizes.
            _listClients.Height = ClientSize.Height - _textCaseSearch.Bottom - DpiAwareX(40);
            _listClients.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(labelListClients);
            Controls.Add(_listClients);

            // Initialize Gui if a Case was passed.
            if (_caseId != Guid.Empty)
            {
                // For a preselected case, Text and Tag are set directly, as a search selection
                // would set them. The handler is then called with nulls to fill the client list; a
                // case with a single party gets that party checked at once.
                uri.Case c = new uri.Case(_caseId);
                _textCaseSearch.Text = c.ToString();
                _textCaseSearch.Tag = _caseId;
                this.OnCaseSearchLeaveOrSelectionChanged(null, null);
            }
        }

        private void OnCaseSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Enter rebuilds the list and then sends Tab to move focus on. The Leave that
                // follows triggers another rebuild, which returns early because the case is
                // unchanged.
                this.ResetIsolatedClientList(true);
                SendKeys.Send("{TAB}");
            }
        }

        private void OnCaseSearchLeaveOrSelectionChanged(object sender, EventArgs e)
        {
            this.ResetIsolatedClientList(true);
        }

        private void OnListClientsClick(object sender, EventArgs e)
        {
            // With no case selected, clicking a client does nothing.
            if (_textCaseSearch.Tag == null ||
                Guid.Empty.Equals(_textCaseSearch.Tag))
                return;
            Case aCase = new Case((Guid)_textCaseSearch.Tag);
            Client selectedClient = _listClients.SelectedItem as Client;
            CreateInvoiceTypeButtons(aCase, selectedClient);
            // The button panel is moved to the bottom and the client list is shortened so the two
            // don't overlap.
            PanelButtons.Top = this.ClientSize.Height - PanelButtons.Height;
            _listClients.Height = this.ClientSize.Height - _textCaseSearch.Bottom - PanelButtons.Height - this.DpiAwareX(40);
        }

        /// <summary>
        /// When preventResetting is true and the case equals _lastSelectedCaseId, the current list
        /// is kept. Every caller here passes true.
        /// </summary>
        private void ResetIsolatedClientList(bool preventResetting)
        {
            if (_textCaseSearch.Tag == null ||
                Guid.Empty.Equals(_textCaseSearch.Tag))
            {
                _listClients.Clear();
                return;
            }
            Guid caseId = (Guid)_textCaseSearch.Tag;
            if (caseId.Equals(_lastSelectedCaseId) && preventResetting) return;
            _listClients.Clear();
            _lastSelectedCaseId = caseId;
            Case currentCase = new Case(caseId);
            foreach (IClientRelationship rel in currentCase.GetAllPartyRelationships())
            {
                // Parties with a zero percentage share are left out of the list.
                if (rel.Relationship.Percentage == 0) continue;
                string s;
                // Companies show the company name, plus ", contact person" when one is set;
                // persons show last name first.
                if (rel.Client.Type == ClientType.Company)
                {
                    s = rel.Client.CompanyFullName;
                    if (rel.Relationship.ContactPerson != null)
                        s += ", " + rel.Relationship.ContactPerson.FullName;
                }
                else
                    s = rel.Client.LastNameFirstName;
                // The Client object is stored with each entry, so SelectedItem returns it later.
                _listClients.Add(s, rel.Client);
            }
            foreach (RadioButton button in _listClients.RadioButtons)
            {
                // A single party is checked and its invoice buttons shown straight away. With
                // several parties, a handler is attached that shows the buttons when the user
                // picks one.
                if (_listClients.RadioButtons.Count == 1)
                {
                    button.Checked = true;
                    this.OnListClientsClick(null, null);
                }
                else
                {
                    button.CheckedChanged += this.OnListClientsClick;
                }
            }
        }

        /// <summary>
        /// Errors of Id level return at once, so later checks are skipped. Question-level messages
        /// accumulate. OnNextClick goes on only when ShowMessages returns true.
        /// </summary>
        private Norlania.BusinessLogic.DataValidation ValidateUserInput()
        {
            Norlania.BusinessLogic.DataValidation result = new Norlania.BusinessLogic.DataValidation();
            if (_textCaseSearch.Tag == null ||
                Guid.Empty.Equals(_textCaseSearch.Tag))
            {
                result.AddMessage("U heeft geen dossier geselecteerd.", Norlania.BusinessLogic.DataValidationEnumeration.Id);
                return result;
            }
            // Zero ticks (DateTime.MinValue) counts as an empty date; it is replaced by today and
            // the user is told.
            if (_textInvoiceDate.DateValue.Ticks == 0)
            {
                result.AddMessage("U heeft geen verzenddatum ingevuld. De datum van vandaag zal worden gebruikt.", Norlania.BusinessLogic.DataValidationEnumeration.Question);
                _textInvoiceDate.DateValue = DateTime.Today;
            }
            if (!_listClients.IsChecked)
            {
                result.AddMessage("U heeft geen relatie geselecteerd.", Norlania.BusinessLogic.DataValidationEnumeration.Id);
                return result;
            }
            // Check of er een concept op deze client gebaseerd open staat.
            InvoiceFilter conceptFilter = new InvoiceFilter { IsConcept = true, ClientId = ((Client)_listClients.SelectedItem).Id };
            ConceptInvoiceList conceptList = new ConceptInvoiceList();
            conceptList.ReadList(conceptFilter);
            if (conceptList.Count > 0)
            {
                result.AddMessage("Er staan nog reeds concept-declaraties voor de geselecteerde relatie open. Weet u zeker dat u een nieuwe declaratie wilt maken?", Norlania.BusinessLogic.DataValidationEnumeration.Question);
            }

            return result;
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            if (!this.ValidateUserInput().ShowMessages())
                return;

            uri.Case aCase = new uri.Case((Guid)_textCaseSearch.Tag);
            Client selectedClient = _listClients.SelectedItem as Client;
            // The route value travels in the clicked button's Tag.
            uint route = (uint)((Button)sender).Tag;

            ClientBillingInformation clientWithCase = new ClientBillingInformation(selectedClient, aCase, aCase.EmployeeId, aCase.CompanyId);

            // When this check returns true the step does not advance; only the client list's
            // height is adjusted.
            if (this.CheckClientCaseRelationship(selectedClient, aCase, route))
            {
                _listClients.Height = this.ClientSize.Height - _textCaseSearch.Bottom - PanelButtons.Height - 40;
            }
            else if (_structure == Configuration.CompanyStructure.CompanyOffice && aCase.CompanyId == Guid.Empty)
            {
                MessageBox.Show("Het door u geselecteerde dossier is niet gekoppeld aan een eigen onderneming zoals ingesteld in het instellingenscherm " +
                    "Kantoor > Rechtsvorm. Ga naar het tabblad Dossiers, open dit dossier en selecteer een eigen onderneming bij het veld Onderneming.");
            }
            else
            {
                // The route is added first, and the inputs are then keyed by that same route.
                _session.AddToRoute(route);
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.ClientWithCase, clientWithCase);
                _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.InvoiceDate, _textInvoiceDate.DateValue);
                // Company-office structure stores the case's company id and partnership stores its
                // employee as LawyerId; any other structure stores neither.
                if (_structure == Configuration.CompanyStructure.CompanyOffice)
                    _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.CompanyId, aCase.CompanyId);
                else if (_structure == Configuration.CompanyStructure.Partnership)
                    _session.AddUserInput(route, InvoiceWizardSession.SessionKeys.LawyerId, aCase.EmployeeId);
                this.RaiseOkClickedEvent(sender, e);
            }
        }
    }
}
