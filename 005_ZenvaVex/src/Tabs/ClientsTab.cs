/*
 * Shows the relations (clients) list as a tab. It also provides filter links, a task box with
 * client actions, and a summary panel for the selected row. The first paint builds the grid,
 * search box, task box, filter box, summary box and timer once, then loads the default filter.
 * Each filter link writes one property of the shared `_filter` and requeries the grid. When the
 * grid's selection settles, the tab re-enables tasks for the new selection count and rebuilds the
 * summary. The summary data is loaded on a `BackgroundWorker` with four parallel loaders, and the
 * labels are built in its completion handler. The call, e-mail, letter and vCard tasks open
 * context menus when more than one contact, case or contact person applies, and act directly
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Ixmemex.DataModels.RelationModels;
using ZenvaVex.Commands;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer.Export.XLSXExport;
using UriosCommon.Converters;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using DateTools = Norlania.Library.DataTypes.DateTools;

namespace ZenvaVex.Tabs
{
    /// <summary>
    /// Tab for relations. The grid, task box, filter group, summary group and the `_initialized`
    /// and `_refreshGrid` flags it uses are inherited from `MainTab`, because this class declares
    /// none of them.
    /// </summary>
    internal class ClientsTab : MainTab, ITabItem
    {
        /// <summary>
        /// Message shown by several handlers when `GetSelectedRowId` returns `Guid.Empty`, meaning
        /// no single relation can be acted on.
        /// </summary>
        private const String _exactOneSelectionNeeded = "Deze functie werkt alleen als u één regel heeft geselecteerd.";

        /// <summary>
        /// Shared query state for the grid. Each filter link's `FilterChanged` handler copies one
        /// value into it, `RequeryGrid` passes it to the grid, and `DataFilter` exposes it to the
        /// base class.
        /// </summary>
        private ClientFilter _filter = new ClientFilter();

        #region Constructor and tab members

        /// <summary>
        /// Sets the colours and names of the tab. `ObjectName` "Client" is also the key used to
        /// look up available tags in `SetDataSelectionBox` and `SetTaskBox`.
        /// </summary>
        public ClientsTab()
        {
            BackColor = Global.ClientColor;
            TabColor = Global.ClientDarkColor;
            TabName = "ClientsTab";
            ObjectName = "Client";
        }

        /// <summary>
        /// Explicit interface implementation, so this caption is only reachable through an
        /// `ITabItem` reference.
        /// </summary>
        string ITabItem.Text
        {
            get { return "Relaties"; }
        }

        /// <summary>
        /// Hands the tab's own `ClientFilter` to the base class, so base code works on the same
        /// filter object the filter links modify.
        /// </summary>
        protected override IDataFilter DataFilter
        {
            get { return _filter; }
        }

        #endregion Constructor and tab members

        #region Generic Methods

        /// <summary>Rendering tab contents when when tab is
        /// selected for the first time.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The base painting runs first, so the tab background is drawn before any controls are
            // built.
            base.OnPaint(e);
            // Called on every paint, but `InitializeComponent` returns at once after the first
            // complete run, so the controls are built only when the tab is first shown.
            InitializeComponent();
        }

        /// <summary>
        /// Builds all controls in one layout pass between `SuspendLayout` and `ResumeLayout`, with
        /// the hourglass shown. `_initialized` is set before `OnLoadDefaultClick` runs, so any
        /// repaint that loading the default filter causes returns at the guard instead of building
        /// the controls a second time.
        /// </summary>
        private void InitializeComponent()
        {
            if (_initialized)
            {
                return;
            }

            MainForm.Instance.SetHourglass();

            SuspendLayout();
            DoubleBuffered = true;

            SetGrid();
            CreateSearchBox();
            SetTaskBox();
            SetDataSelectionBox();
            CreateSummaryBox();
            SetTimer();

            ResumeLayout();

            _initialized = true;
            MainForm.Instance.ReleaseHourglass();

            OnLoadDefaultClick(null, null);
        }

        /// <summary>
        /// Creates the relation grid and subscribes its delayed selection event, which drives task
        /// enabling and the summary panel.
        /// </summary>
        private void SetGrid()
        {
            // The grid is stored in the inherited `_newGrid` field that every task handler and
            // summary step reads the selection from.
            _newGrid = new RelationGrid("RelationGrid");
            // The delayed event, not `OnSelectionChangedTimerTick` (left empty here), is what
            // triggers `UpdateTaskBoxes` and `RenderSummary`.
            _newGrid.DelayedSelectionChanged += OnGridDelayedSelectionChanged;
            SetGridProperties();
            Controls.Add(_newGrid);
        }

        /// <summary>
        /// Reloads the grid with the current `_filter` and then reapplies the search box text to
        /// the new rows. It does nothing while `_refreshGrid` is false.
        /// </summary>
        public override void RequeryGrid()
        {
            if (!_refreshGrid)
            {
                // With refreshing switched off, filter changes still update `_filter`, but the
                // grid keeps its current rows until a later requery.
                return;
            }

            // The grid query runs before the search so that the search filters the freshly loaded
            // rows.
            _newGrid.Requery(_filter);
            _searchGroup.PerformSearch();
        }

        /// <summary>
        /// Rebuilds both the task box and the filter box. The task index fields are reassigned by
        /// `SetTaskBox`, so `UpdateTaskBoxes` keeps addressing the new box.
        /// </summary>
        public void UpdateUserInterface()
        {
            SetTaskBox();
            SetDataSelectionBox();
        }

        #endregion Generic Methods

        #region Tab-specific Methods

        /// <summary>
        /// Indexes returned by `_taskBox.AddTask`, used by `UpdateTaskBoxes` and for anchoring
        /// menus. A task added only under a condition keeps -1 when its condition is false, and
        /// `EnableTask` then receives -1.
        /// </summary>
        private int _taskNewRelation = -1;
        private int _taskEditRelation = -1;
        private int _taskMergeRelations = -1;
        private int _taskDeleteRelation = -1;
        private int _taskCreateLetter = -1;
        private int _taskCreateInvoice = -1;
        private int _taskExportToVCard = -1;
        private int _taskSendEmail = -1;
        private int _taskCallRelation = -1;
        private int _taskCopyAddress = -1;
        private int _taskOpenMap = -1;
        private int _taskPlanRoute = -1;

        /// <summary>
        /// Fills a new filter group. The phase, employee, role, organisation type and billing
        /// method links are always added. The category link is added only when client categories
        /// exist, and the tag link only when tags are available for "Client".
        /// </summary>
        private void SetDataSelectionBox()
        {
            CreateDataSelectionBox();

            _filterGroup.AddTask(CreatePhaseFilter());
            _filterGroup.AddTask(CreateEmployeeFilter());
            _filterGroup.AddTask(CreateRoleFilter());
            // Skips the category filter when no categories exist, so `_filter.CategoryId` is then
            // never set from this tab.
            if (ClientLogic.CategoriesExists)
            {
                _filterGroup.AddTask(CreateClientCategoryFilter());
            }

            // The same tag-availability test is used in `SetTaskBox`, so the tag filter and the
            // tag task appear together.
            if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
            {
                _filterGroup.AddTask(CreateTagFilter(_filter));
            }
            _filterGroup.AddTask(CreateTypeOrganizationFilter());
            _filterGroup.AddTask(CreateBillingMethodFilter());
            // Added after all filter links, so the save/load default labels follow the filters in
            // the group.
            CreateSaveLoadDefaultLabels();
        }

        /// <summary>
        /// Creates a new task box and stores each task's index for later enabling. The tag,
        /// invoice, document and VoIP tasks are added only under their own conditions, so their
        /// index fields stay -1 otherwise.
        /// </summary>
        private void SetTaskBox()
        {
            CreateTaskBox();

            // Adding a relation needs no selection, so this index is never passed to `EnableTask`
            // and the task stays available.
            _taskNewRelation = _taskBox.AddTask("Nieuwe relatie", 
                (a, c) =>
                {
	                ClientCommands.AddClient();
                });
            _taskEditRelation = _taskBox.AddTask("Relatie bewerken",
                (a, c) =>
                {
	                // `GetSelectedRowId` is read when the task is clicked, not when it is added,
	                // so it reflects the selection at click time.
	                ClientCommands.EditClient(_newGrid.GetSelectedRowId());
                });
            // `UpdateTaskBoxes` enables this task only when two or three rows are selected,
            // matching the list of ids passed here.
            _taskMergeRelations = _taskBox.AddTask("Relaties samenvoegen",
                (a, c) =>
                {
	                ClientCommands.MergeClients(_newGrid.GetSelectedRowIds());
                });
            _taskDeleteRelation = _taskBox.AddTask("Relatie verwijderen",
                (a, c) =>
                {
	                ClientCommands.RemoveClient(_newGrid.GetSelectedRowId());
                });

            if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
            {
                // `_taskCreateTag` is not declared in this class. It is enabled in
                // `UpdateTaskBoxes` whenever at least one row is selected.
                _taskCreateTag = _taskBox.AddTask("Zet label",
                    (sender, e) => CreateTagContextMenu<Client>());
            }
            // The index is kept so the contact-person menu in `OnLinkExportToVCard` can be shown
            // under this task's link.
            _taskExportToVCard = _taskBox.AddTask("Exporteer als vCard", OnLinkExportToVCard);
            // No index is stored, so this export task is never disabled by `UpdateTaskBoxes`.
            _taskBox.AddTask("Exporteer voor mailing", OnLinkExportToXLSX);
            // Invoicing is offered only to users with the `LimitedInsight` or `AllCases`
            // permission. The summary uses the same two-value test for amounts and invoices.
            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.LimitedInsight ||
                MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases)
            {
                _taskCreateInvoice = _taskBox.AddTask("Maak declaratie", CreateInvoiceClick);
            }
            // The document task exists only when document management is configured, and
            // `OnLinkCreateLetterClick` anchors its case menu to this task's link.
            if (Configuration.Instance.ModuleDocumentManagement)
            {
                _taskCreateLetter = _taskBox.AddTask("Maak document", OnLinkCreateLetterClick);
            }
            _taskSendEmail = _taskBox.AddTask("Stuur e-mail", (sender, e) => SendEmailClick(sender, e));
			// The VoIP task is added only when a VoIP system is configured. Otherwise
			// `_taskCallRelation` stays -1.
			if (Configuration.Instance.VoipSystemIsSet)
            {
                _taskCallRelation = _taskBox.AddTask("Bellen met VoIP", (sender, e) => CallWithViaVoIPClick(sender, e));
            }
            _taskCopyAddress = _taskBox.AddTask("Kopieer adres",
                (a, c) =>
                {
	                ClientCommands.CopyAddressToClipboard(_newGrid.GetSelectedRowId());
                });
            _taskOpenMap = _taskBox.AddTask("Plattegrond",
                (a, c) =>
                {
	                ClientCommands.ShowMap(_newGrid.GetSelectedRowId());
                });
            _taskPlanRoute = _taskBox.AddTask("Routeplanner",
                (a, c) =>
                {
	                ClientCommands.ShowRoute(_newGrid.GetSelectedRowId());
                });

            // Added to the tab's controls after all tasks exist.
            Controls.Add(_taskBox);
        }

        /// <summary>
        /// Creates an invoice for the selected relation after three checks: one relation selected,
        /// at least one linked case, and not every case archived. For example, a relation with one
        /// archived and one open case passes and reaches `CreateInvoice`.
        /// </summary>
        private void CreateInvoiceClick(object sender, EventArgs e)
        {
            var clientId = _newGrid.GetSelectedRowId();

            if (clientId == Guid.Empty)
            {
                MessageBox.Show(_exactOneSelectionNeeded);
                return;
            }

            var caseList = new CaseList();
            // Loads the cases of the selected relation through a filter on `ClientId`.
            caseList.ReadList(new CaseFilter {ClientId = clientId});

            if (!caseList.Any())
            {
                MessageBox.Show("Deze relatie is niet aan een dossier gekoppeld. U kunt derhalve niet declareren aan deze relatie.");
                return;
            }

            // `All` is true only if every case is archived. The empty case was already rejected
            // above, where `All` would also have been true.
            if (caseList.All(c => c.CasePhase == CasePhase.Archived))
            {
                MessageBox.Show("Alle dossiers voor deze relatie zijn gearchiveerd. U kunt derhalve niet declareren aan deze relatie.");
                return;
            }

            // Bills only work not yet billed for this relation.
            InvoiceCommands.CreateInvoice(InvoiceBills.NotAlreadyBilled, clientId);
        }

        /// <summary>
        /// Phase filter link. It starts from the current `_filter.CasePhase`, and on change writes
        /// the new phase back and requeries. The other filter builders follow the same pattern.
        /// </summary>
        private LinkLabel CreatePhaseFilter()
        {
            var linkPhaseFilter = new CasePhaseFilter {CasePhase = _filter.CasePhase};

            linkPhaseFilter.FilterChanged +=
                (a, c) =>
                {
                    _filter.CasePhase = linkPhaseFilter.CasePhase;
                    RequeryGrid();
                };
            linkPhaseFilter.Width = _linkWidth;
            return linkPhaseFilter;
        }

        private LinkLabel CreateTypeOrganizationFilter()
        {
            // Starts from the current filter value, so a rebuilt filter box shows the organisation
            // type already in effect.
            var linkTypeOrganizationFilter = new TypeOfOrganizationFilterLink {TypeOrganization = _filter.TypeOrganization};

            linkTypeOrganizationFilter.FilterChanged +=
                (a, c) =>
                {
                    _filter.TypeOrganization = linkTypeOrganizationFilter.TypeOrganization;
                    RequeryGrid();
                };
            linkTypeOrganizationFilter.Width = _linkWidth;
            return linkTypeOrganizationFilter;
        }

        private LinkLabel CreateRoleFilter()
        {
            // Starts from the current role number in `_filter`, so a rebuild keeps showing the
            // active role.
            var linkRoleFilter = new RoleFilterLink {RoleNumber = _filter.RoleNumber};

            linkRoleFilter.FilterChanged +=
                (a, c) =>
                {
                    _filter.RoleNumber = linkRoleFilter.RoleNumber;
                    RequeryGrid();
                };
            linkRoleFilter.Width = _linkWidth;
            return linkRoleFilter;
        }

        private LinkLabel CreateEmployeeFilter()
        {
            // Unlike the phase, role and type links, this link is not given the current
            // `_filter.EmployeeId` when it is built.
            var linkEmployeeFilter = new EmployeeFilterLink(null);

            linkEmployeeFilter.FilterChanged +=
                (a, c) =>
                {
                    _filter.EmployeeId = linkEmployeeFilter.EmployeeId;
                    RequeryGrid();
                };
            linkEmployeeFilter.Width = _linkWidth;
            return linkEmployeeFilter;
        }

        private LinkLabel CreateClientCategoryFilter()
        {
            // Built without the current `_filter.CategoryId`. It only writes the value back when
            // the user changes it.
            var linkCategoryFilter = new ClientCategoryFilterLink();

            linkCategoryFilter.FilterChanged +=
                (a, c) =>
                {
                    _filter.CategoryId = linkCategoryFilter.CategoryId;
                    RequeryGrid();
                };
            linkCategoryFilter.Width = _linkWidth;
            return linkCategoryFilter;
        }

        private LinkLabel CreateBillingMethodFilter()
        {
            // Built without the current `_filter.BillingMethod`. It only writes the value back
            // when the user changes it.
            var billingMethodFilter = new BillingMethodFilter();

            billingMethodFilter.FilterChanged +=
                (a, c) =>
                {
                    _filter.BillingMethod = billingMethodFilter.BillingMethod;
                    RequeryGrid();
                };
            billingMethodFilter.Width = _linkWidth;
            return billingMethodFilter;
        }

        /// <summary>
        /// When the "LetterTemplateMsgFile" setting is empty or absent, e-mail goes through
        /// `CallClientAction`, which can offer a menu of addresses per contact person and case.
        /// Otherwise the relation must be linked to at least one case, and a mail to its first
        /// e-mail address is started with no case chosen.
        /// </summary>
        private void SendEmailClick(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(Configuration.Instance.GetSettingAsString("LetterTemplateMsgFile")))
            {
                // `sender` is passed on so that a menu, if needed, opens relative to the clicked
                // task link.
                CallClientAction(sender, ClientAction.Email);
                return;
            }
            if (_newGrid == null)
            {
                return;
            }
            var id = _newGrid.GetSelectedRowId();

            if (id == Guid.Empty)
            {
                MessageBox.Show(_exactOneSelectionNeeded);
                return;
            }
            var client = new Client(id);
            // `Count()` enumerates all case relationships only to test for none.
            if (client.GetAllCaseRelationships().Count() == 0)
            {
                MessageBox.Show("Deze relaties is niet aan een dossier gekoppeld. U kunt deze functie alleen gebruiken voor relaties die bij een dossier horen.");
                return;
            }
            var sendMailOrCall = new SendMailOrCallFromTab();
            // A null case is passed, so the template-based mail is not tied to a specific case
            // here.
            sendMailOrCall.StartCreateEmail(client.GetFirstEmailAddress(), null, client);
        }

        /// <summary>
        /// Click handler for the e-mail menu items built in `CallClientAction`. The tag holds the
        /// address as `Item1` and the case, possibly null, as `Item2`. The relation is reloaded
        /// from the grid's current selection.
        /// </summary>
        private void SendEmailMenuClick(object sender, EventArgs e)
        {
            if (!(sender is MenuItem item))
            {
                return;
            }
            var menuItemTag = item.Tag as Tuple<string, Case>;
            var sendMailOrCall = new SendMailOrCallFromTab();
            var client = new Client(_newGrid.GetSelectedRowId());
            sendMailOrCall.StartCreateEmail(menuItemTag.Item1, menuItemTag.Item2, client);
        }

        /// <summary>
        /// VoIP task handler. It uses the same contact selection as e-mail, with phone numbers
        /// instead of addresses.
        /// </summary>
        private void CallWithViaVoIPClick(object sender, EventArgs e)
        {
		    CallClientAction(sender, ClientAction.Call);
        }
		
        /// <summary>
        /// Gathers the relation's phone numbers or e-mail addresses with their contact persons,
        /// plus its cases. With one contact and at most one case it acts directly. Otherwise it
        /// shows a menu: for at most one case, one item per contact carrying that case or null; for
        /// several cases, a disabled header per case followed by every contact. For example, 2
        /// contacts and 3 cases give 3 headers plus 6 items.
        /// </summary>
        private void CallClientAction(object sender, ClientAction action)
        {
            if (_newGrid == null)
            {
                return;
            }
            var id = _newGrid.GetSelectedRowId();

            if (id == Guid.Empty)
            {
                MessageBox.Show(_exactOneSelectionNeeded);
                return;
            }

            var relation = new Client(id);
            // `ToList` fixes the contacts once, so the count checks and the enumerations below all
            // see the same items.
            var contactWithContactPersonList = (action == ClientAction.Call)
                                                   ? relation.GetAllTelephoneNumbersWithContactPerson().ToList()
                                                   : relation.GetAllEmailAddressesWithContactPerson().ToList();
            if (contactWithContactPersonList.Count == 0)
            {
                MessageBox.Show(
                    action == ClientAction.Call ? "Geen telefoonnummer ingevoerd." : "Geen e-mailadres ingevoerd.");
                return;
            }
            // This unsorted enumerator is only used in the single-contact branches, where order
            // does not matter.
            var contactInformationEnumerator = contactWithContactPersonList.GetEnumerator();
            // A deferred LINQ query. It re-sorts the contacts by contact person name each time it
            // is enumerated, once per case header in the several-cases loop.
            var contactWithContactPersonNames =
                from x in contactWithContactPersonList
                orderby x.ContactPersonName
                select x;

            var getRelationCasesList = new CaseList();
            getRelationCasesList.ReadList(new CaseFilter {ClientId = id});
            // One enumerator over the cases serves the direct branches, the single-case menu and
            // the several-cases loop.
            var caseWithClientsEnumerator = getRelationCasesList.GetEnumerator();
            caseWithClientsEnumerator.Reset();

            var sendMailOrCall = new SendMailOrCallFromTab();

            // One contact and no case: the direct call or mail gets a null case.
            if (contactWithContactPersonList.Count == 1 && getRelationCasesList.Count == 0)
            {
                contactInformationEnumerator.MoveNext();

                if (action == ClientAction.Call)
                {
                    sendMailOrCall.CallByVoip(contactInformationEnumerator.Current.ContactInformation, null, relation);
                }
                else
                {
                    sendMailOrCall.StartCreateEmail(contactInformationEnumerator.Current.ContactInformation, null, relation);
                }
                return;
            }

            // One contact and one case: both enumerators are advanced once, so `Current` holds the
            // only contact and the only case.
            if (contactWithContactPersonList.Count == 1 && getRelationCasesList.Count == 1)
            {
                contactInformationEnumerator.MoveNext();
                caseWithClientsEnumerator.MoveNext();

                if (action == ClientAction.Call)
                {

                    sendMailOrCall.CallByVoip(contactInformationEnumerator.Current.ContactInformation, caseWithClientsEnumerator.Current, relation);
                }
                else
                {
                    sendMailOrCall.StartCreateEmail(contactInformationEnumerator.Current.ContactInformation, caseWithClientsEnumerator.Current, relation);
                }
                return;
            }


            var menu = new ContextMenu();

            // With at most one case every menu item carries that case, or no case; with several
            // cases each case gets a disabled header followed by all contacts again.
            if (getRelationCasesList.Count <= 1)
            {
                // Reached with two or more contacts. With zero cases `MoveNext` is false and every
                // item carries a null case; with one case every item carries it.
                var singleCase = caseWithClientsEnumerator.MoveNext() ? caseWithClientsEnumerator.Current : null;

                foreach (var contactInformationWithContactPerson in contactWithContactPersonNames)
                {
                    var itemToCall = new MenuItem();

                    itemToCall.Text = contactInformationWithContactPerson.ToString();
                    itemToCall.Tag =
                        new Tuple
                            <string, Case>(contactInformationWithContactPerson.ContactInformation, singleCase);
                    if (action == ClientAction.Call)
                    {
	                    itemToCall.Click += OnCallByVoipMenuClick;
                    }
                    else
                    {
                        itemToCall.Click += SendEmailMenuClick;
                    }
                    menu.MenuItems.Add(itemToCall);
                }
            }
            else if (getRelationCasesList.Count > 1)
            {
                while (caseWithClientsEnumerator.MoveNext())
                {
                    var caseNameHeader = new MenuItem();

                    caseNameHeader.Text = $"inzake {caseWithClientsEnumerator.Current.NameAndNumber}";
                    // The header is disabled, so clicking it does nothing. It only labels the
                    // contact items that follow for that case.
                    caseNameHeader.Enabled = false;
                    menu.MenuItems.Add(caseNameHeader);

                    foreach (var contactInformationWithContactPerson in contactWithContactPersonNames)
                    {
                        var itemToCall = new MenuItem();

                        itemToCall.Text = contactInformationWithContactPerson.ToString();
                        itemToCall.Tag =
                            new Tuple
                                <string, Case>(contactInformationWithContactPerson.ContactInformation,
                                               caseWithClientsEnumerator.Current);
                        if (action == ClientAction.Call)
                        {
	                        itemToCall.Click += OnCallByVoipMenuClick;
                        }
                        else
                        {
                            itemToCall.Click += SendEmailMenuClick;
                        }
                        menu.MenuItems.Add(itemToCall);
                    }
                }
            }
            // Moves the menu up by 8 pixels per item relative to the clicked control, for example
            // -72 for 9 items, so a long menu opens further up.
            var menuItemCount = menu.MenuItems.Count;
            int offSet = menuItemCount * -8;
            // `sender` is the clicked task link. If it is not a `Control`, the `as` cast gives
            // null.
            menu.Show(sender as Control, new Point(0, offSet));
        }

        /// <summary>
        /// Handles VoIP menu items from `CallClientAction`. It reads the number and the optional
        /// case from the tag tuple and calls only when the tag is the expected tuple.
        /// </summary>
        private void OnCallByVoipMenuClick(object sender, EventArgs e)
        {
            if (!(sender is MenuItem item))
            {
                return;
            }
            var menuItemTag = item.Tag as Tuple<string, Case>;
            var sendMailOrCall = new SendMailOrCallFromTab();
            var relation = new Client(_newGrid.GetSelectedRowId());

			if (menuItemTag != null)
			{
                sendMailOrCall.CallByVoip(menuItemTag.Item1, menuItemTag.Item2, relation);
            }
        }

        /// <summary>
        /// Left empty because selection changes are handled by the grid's `DelayedSelectionChanged`
        /// subscription instead of the base timer.
        /// </summary>
        protected override void OnSelectionChangedTimerTick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after the grid selection settles. It refreshes task availability first and then the
        /// summary panel.
        /// </summary>
        private void OnGridDelayedSelectionChanged(object sender, EventArgs e)
        {
            UpdateTaskBoxes();
            RenderSummary();
        }

        /// <summary>
        /// Enables each task for the current selection count. The e-mail task also needs at least
        /// one e-mail address on the single selected relation. If called off the UI thread, it
        /// re-posts itself with `BeginInvoke` and returns.
        /// </summary>
        private void UpdateTaskBoxes()
        {
            if (_taskBox == null)
            {
                return;
            }
            if (_newGrid == null)
            {
                return;
            }
            if (_taskBox.InvokeRequired)
            {
                // `BeginInvoke` queues the same method on the task box's thread, where
                // `InvokeRequired` is false and the body runs.
                _taskBox.BeginInvoke(new MethodInvoker(UpdateTaskBoxes));
                return;
            }

            var selectedRowCount = _newGrid.SelectedRowCount();
            var exactOneSelected = selectedRowCount == 1;

            // Starts true, so with zero or several rows it does not matter. `exactOneSelected` is
            // then false and disables the e-mail task anyway.
            var emailAddressPresent = true;

            if (exactOneSelected)
            {
                var id = _newGrid.GetSelectedRowId();

                if (id == Guid.Empty)
                {
                    // A single selected row without a usable id leaves every task in its previous
                    // enabled state.
                    return;
                }

                var client = new Client(id);
                // Loads the relation and counts its addresses only to tell whether there is any.
                emailAddressPresent = client.GetAllEmailAddresses().Count() > 0;
            }

            EnableTask(_taskEditRelation, exactOneSelected);
            // Merging allows two or three relations. For example, 4 selected rows disable it.
            EnableTask(_taskMergeRelations, selectedRowCount >= 2 && selectedRowCount <= 3);
            EnableTask(_taskDeleteRelation, exactOneSelected);
            // Labels can be set on any non-empty selection. All other selection-bound tasks need
            // exactly one row.
            EnableTask(_taskCreateTag, selectedRowCount >= 1); 
            EnableTask(_taskCreateInvoice, exactOneSelected);
            EnableTask(_taskCreateLetter, exactOneSelected);
            EnableTask(_taskExportToVCard, exactOneSelected);
            // Non-short-circuit `&` on two booleans that are already computed, so it behaves like
            // `&&` here.
            EnableTask(_taskSendEmail, exactOneSelected & emailAddressPresent);
            EnableTask(_taskCallRelation, exactOneSelected);
            EnableTask(_taskCopyAddress, exactOneSelected);
            EnableTask(_taskOpenMap, exactOneSelected);
            EnableTask(_taskPlanRoute, exactOneSelected);
        }

        /// <summary>
        /// Shows a loading label, captures the selected id and loads the summary on a
        /// `BackgroundWorker`. The completion handler then clears the group and adds labels and
        /// links. It re-posts itself to the UI thread when needed and does nothing before
        /// initialization or while the summary group or grid is missing.
        /// </summary>
        private void RenderSummary()
        {
            if (!_initialized || _summaryGroup == null || _newGrid == null)
            {
                return;
            }
            if (_summaryGroup.InvokeRequired)
            {
                _summaryGroup.BeginInvoke(new MethodInvoker(RenderSummary));
                return;
            }

            _summaryGroup.Clear();
            _summaryGroup.AddBoldLabel("Bezig met laden . . .");
            // Captured on the UI thread before the worker starts, so `DoWork` and the completion
            // handler both use this id even if the selection changes meanwhile.
            var relationId = _newGrid.GetSelectedRowId();
            var worker = new BackgroundWorker();
            worker.DoWork +=
                (sender, e) =>
                {
                    var summaryData = new ClientSummaryData();
                    // With no single selection, `DoWork` ends without setting `e.Result`, and the
                    // completion handler reports the selection count instead.
                    if (relationId == Guid.Empty)
                    {
                        return;
                    }

                    summaryData.ClientId = relationId;
                    // One `Client` instance is shared by all four parallel loaders below. Each
                    // loader writes different properties of `summaryData`.
                    var client = new Client(relationId);
                    summaryData.AddressHead = client.AddressHead;
                    summaryData.Memo = client.Memo;

                    // Runs amounts to bill, case details, open invoices and extra fields
                    // concurrently, and returns only after all four actions finish.
                    Parallel.Invoke(
                        () =>
                        {
                            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.LimitedInsight ||
                                MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases)
                            {
                                // For `AllCases` users the amounts are requested with the current
                                // employee's id. For `LimitedInsight` users `Guid.Empty` is passed
                                // instead.
                                var withPersonalOnly =
                                    MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases
                                        ? MainForm.Instance.Employee.Id
                                        : Guid.Empty;
                                summaryData.AmountsToBill = InvoiceLogic.GetAmountsToBillForClient(client.Id, withPersonalOnly);
                            }
                        },
                        () =>
                        {
	                        var caseCount = 0;

	                        // Counts the non-deleted cases linked to the relation through the join
	                        // from `Cases.CasesGUID` to `CaseForClient.CaseForClientCaseGUID`.
	                        using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
	                        {
		                        selectCommand.TableName = "Cases";
		                        selectCommand.AddCount("CasesGUID");

		                        selectCommand.AddInnerJoin("CaseForClient", "CasesGUID", "CaseForClientCaseGUID", false);
		                        selectCommand.Where.AddWhere("CaseForClientClientGUID", relationId);
		                        selectCommand.Where.AddWhere("CasesIsDeleted", false);
		                        selectCommand.Execute();
		                        caseCount = selectCommand.ReadScalarAsInteger();
	                        }

	                        summaryData.HasCases = caseCount > 0;
                            // Above five cases only the count is shown, as a link. For example, 6
                            // cases skip the detail query below completely.
                            summaryData.HasMoreThanFiveCases = caseCount > 5;
                            summaryData.NumberOfCases = caseCount;

                            // Details are read only for one to five cases.
                            if (summaryData.HasCases && !summaryData.HasMoreThanFiveCases)
                            {
                                var cases = new List<ClientSummaryData.CaseSummary>();
                                // Same join and conditions as the count query, but reads each
                                // case's id, number, name, phase and the relation's paying
                                // percentage.
                                using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
                                {
	                                selectCommand.TableName = "Cases";

	                                selectCommand.AddField("CasesGUID");
	                                selectCommand.AddField("CasesNumber");
	                                selectCommand.AddField("CasesName");
	                                selectCommand.AddField("CasesPhase");
	                                selectCommand.AddField("CaseForClientPercentage");

	                                selectCommand.AddInnerJoin("CaseForClient", "CasesGUID", "CaseForClientCaseGUID", false);
	                                selectCommand.Where.AddWhere("CaseForClientClientGUID", relationId);
	                                selectCommand.Where.AddWhere("CasesIsDeleted", false);
	                                selectCommand.Execute();

	                                while (selectCommand.Read())
	                                {
		                                cases.Add(new ClientSummaryData.CaseSummary
		                                {
			                                CaseId = selectCommand.GetGuid("CasesGUID"),
			                                CaseName = selectCommand.GetString("CasesName"),
			                                CaseNumber = selectCommand.GetString("CasesNumber"),
			                                PayingPercentage =
				                                selectCommand.GetDecimal("CaseForClientPercentage"),
			                                CasePhase = selectCommand.GetInteger("CasesPhase")
		                                });
	                                }
                                }

                                // Lees meteen alle fases in één keer
                                PhaseList phases = null;
                                // The `PhaseList` is read at most once, and only when some case
                                // has a phase number above 2.
                                if (cases.Any(p => p.CasePhase > 2))
                                {
                                    phases = new PhaseList();
                                    phases.ReadAllIncludingDeletedRecords();
                                }

                                foreach (var caseSummary in cases)
                                {
                                    // Time totals are computed only for cases the relation pays
                                    // part of. For other cases they stay 0, and the UI shows no
                                    // time links for them either.
                                    if (caseSummary.PayingPercentage > 0)
                                    {
                                        caseSummary.TotalTime = SumQueries.CalculateTotalTimeOfCase(caseSummary.CaseId);
                                        caseSummary.NonBilledTime =
                                            SumQueries.SumNonBilledActivities(client.Id, caseSummary.CaseId);
                                    }

                                    // Phase numbers above `Archived` get their name from the
                                    // `PhaseList`, and `?.Name` yields null when no phase number
                                    // matches. Lower numbers are converted through the `CasePhase`
                                    // enum.
                                    if (caseSummary.CasePhase > (int) CasePhase.Archived)
                                    {
                                        caseSummary.PhaseName =
                                            phases.FirstOrDefault(phase => phase.Number == caseSummary.CasePhase)
                                                ?.Name;
                                    }
                                    else
                                    {
                                        caseSummary.PhaseName = CaseEnums.CasePhaseToString((CasePhase) caseSummary.CasePhase);
                                    }
                                }
                                // `Cases` stays null unless this branch runs. The UI reads it only
                                // when `HasCases` is true and there are at most five cases.
                                summaryData.Cases = cases;
                            }
                        },
                        () =>
                        {
	                        // Set to false before the permission check, so users without invoice
	                        // rights never see the open-invoices section.
	                        summaryData.ShowOpenInvoices = false;
	                        if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.LimitedInsight ||
	                            MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases)
	                        {
		                        // Selects final (non-concept) invoices of this relation that are
		                        // not paid, sorted by date.
		                        var invoiceFilter = new InvoiceFilter
		                        {
			                        ClientId = client.Id,
			                        IsConcept = false,
			                        IsPaid = NoPartialYes.No,
			                        SortByDate = true
		                        };

		                        // `AllCases` users additionally filter on their own employee id.
		                        // `LimitedInsight` users see every matching invoice of the
		                        // relation.
		                        if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases)
		                        {
			                        invoiceFilter.EmployeeId = MainForm.Instance.Employee.Id;
		                        }

		                        var invoices = new FinalInvoiceList();
		                        invoices.ReadList(invoiceFilter);
		                        var openInvoices = new List<FinalInvoice>();
		                        // Copies the read list into a new `List`, and the section is shown
		                        // only if it has any invoice.
		                        openInvoices.AddRange(invoices);
		                        summaryData.OpenInvoices = openInvoices;

		                        summaryData.ShowOpenInvoices = openInvoices.Any();
	                        }
                        },
                        () =>
                        {
                            // Extra field values are loaded whether or not extra fields exist. The
                            // UI checks `HasExtraFields` before using them.
                            summaryData.HasExtraFields = ClientLogic.ExtraFieldsExists;
                            summaryData.ExtraFields = client.ExtraFieldValues;
                        });

                    // The result is only set when a relation id was present. The completion
                    // handler reads it through `e.Result`.
                    e.Result = summaryData;
                };
            // Runs after `DoWork`. It clears the loading label, then handles the empty selection,
            // error and missing-result cases before adding the sections: address, amounts to bill,
            // cases, open invoices, memo and extra fields.
            worker.RunWorkerCompleted +=
                (sender, e) =>
                {
                    if (_summaryGroup == null)
                    {
                        return;
                    }
                    _summaryGroup.Clear();
                    // Checked before `e.Error`, so an empty selection always shows a selection
                    // message rather than an error.
                    if (relationId.Equals(Guid.Empty))
                    {
                        // Reads the grid's current selection, which may differ from the moment the
                        // worker started.
                        var numberOfSelectedRelations = _newGrid.GetSelectedRowIds().Count();
                        if (numberOfSelectedRelations > 1)
                        {
                            _summaryGroup.AddBoldLabel(String.Format("{0} relaties geselecteerd.",
                                                                     numberOfSelectedRelations));
                            return;
                        }

                        _summaryGroup.AddBoldLabel("Geen relatie geselecteerd.");
                        return;
                    }

                    // Any exception from a loader surfaces here through `e.Error`, and the user
                    // only sees a short no-data label.
                    if (e.Error != null)
                    {
                        _summaryGroup.AddBoldLabel("Geen data ontvangen.");
                        return;
                    }

                    var summaryData = e.Result as ClientSummaryData;

                    if (summaryData == null)
                    {
                        _summaryGroup.AddBoldLabel("Geen data ontvangen.");
                        return;
                    }
                    // The `@` prefix is only a verbatim identifier marker and does not change the
                    // value.
                    _summaryGroup.AddBoldLabel(@summaryData.AddressHead);

                    if (summaryData.AmountsToBill != null && summaryData.AmountsToBill.Any())
                    {
                        if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.LimitedInsight ||
                            MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases)
                        {
                            _summaryGroup.AddUnderlineLabel(Environment.NewLine + "Te declareren");
                            // Sums every amount to bill and adds a total line only when there is
                            // more than one entry. For example, entries of 100 and 50 print two
                            // lines plus a total of 150.
                            var totalAmount = 0.00M;
                            foreach (var amount in summaryData.AmountsToBill)
                            {
                                totalAmount += amount.Value;
	                            // Entries flagged `UseSeparateCase` are labelled with their case
	                            // name. Others share a generic label.
	                            var caseName = amount.Key.UseSeparateCase ? amount.Key.Case.Name : "Div. dossiers";
                                _summaryGroup.AddLabel(caseName + " " +
                                                       amount.Value.MoneyToPrintableStringWithCurrencySymbol());
                            }

                            if (summaryData.AmountsToBill.Count > 1)
                            {
                                _summaryGroup.AddLabel("Totaal " + totalAmount.MoneyToPrintableStringWithCurrencySymbol());
                            }
                        }
                    }

                    if (summaryData.HasCases)
                    {
                        if (summaryData.HasMoreThanFiveCases)
                        {
                            // This link carries the client id, and `OnShowCasesClick` opens the
                            // cases tab for this relation.
                            var summaryCaseLink = new LinkLabel();
                            summaryCaseLink.Text = Environment.NewLine + summaryData.NumberOfCases + " dossiers";
                            summaryCaseLink.Tag = summaryData.ClientId;
                            summaryCaseLink.Click += OnShowCasesClick;
                            _summaryGroup.AddControl(summaryCaseLink);
                        }
                        else
                        {
                            // Cases are sorted by phase number before grouping by phase name.
                            // `GroupBy` keeps the order of first appearance, so groups are listed
                            // from the lowest phase number up.
                            foreach (var caseGroup in
                                summaryData.Cases.OrderBy(c => c.CasePhase).GroupBy(c => c.PhaseName))
                            {
                                _summaryGroup.AddUnderlineLabel(Environment.NewLine + caseGroup.Key.CapitalizeFirstLetter());
                                foreach (var caseSummary in
                                    caseGroup.OrderByDescending(c => c.CaseNumber).ThenBy(c => c.CaseName))
                                {
                                    var caseNameText = String.Empty;
                                    // The number line is added only when a number is present, so
                                    // cases without a number show just their name.
                                    if (!String.IsNullOrWhiteSpace(caseSummary.CaseNumber))
                                    {
                                        caseNameText = caseSummary.CaseNumber + Environment.NewLine;
                                    }

                                    caseNameText += caseSummary.CaseName;

                                    var caseNameLink = new LinkLabel();
                                    caseNameLink.Text = caseNameText;
                                    caseNameLink.Tag = caseSummary.CaseId;
                                    caseNameLink.Click += EditCaseClick;
                                    _summaryGroup.AddControl(caseNameLink);

                                    // Time links need a paying percentage above zero and one of
                                    // the two invoice permissions. Archived cases get only the
                                    // total-time link.
                                    if (caseSummary.PayingPercentage > 0)
                                    {
                                        if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.LimitedInsight ||
                                            MainForm.Instance.CurrentUserPermissions == LawyerPermission.AllCases)
                                        {
                                        	var totalTimeText = "Totaal tijd: " + GlobalMethods.FormatDuration(caseSummary.TotalTime) + " uur";
                                            var summaryCaseTimeSheetLink = new LinkLabel();
                                            summaryCaseTimeSheetLink.Text = totalTimeText;
                                            // `Indifferent` shows all activities of the case,
                                            // while the `No` tag below shows only activities not
                                            // yet billed.
                                            summaryCaseTimeSheetLink.Tag = new CaseGuidAndIsBilled(caseSummary.CaseId, NoPartialYes.Indifferent);
                                            summaryCaseTimeSheetLink.Click += OnShowActivitiesClick;
                                            _summaryGroup.AddControl(summaryCaseTimeSheetLink);
                                            if (caseSummary.CasePhase != (int) CasePhase.Archived)
                                            {
                                            	var nonBilledTimeText = "Te declareren tijd: " + GlobalMethods.FormatDuration(caseSummary.NonBilledTime) + " uur";
                                                var summaryCaseTimeSheetNotBilledLink = new LinkLabel();
                                                summaryCaseTimeSheetNotBilledLink.Text = nonBilledTimeText;
                                                summaryCaseTimeSheetNotBilledLink.Tag =
                                                    new CaseGuidAndIsBilled(caseSummary.CaseId, NoPartialYes.No);
                                                summaryCaseTimeSheetNotBilledLink.Click += OnShowActivitiesClick;
                                                _summaryGroup.AddControl(summaryCaseTimeSheetNotBilledLink);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (summaryData.ShowOpenInvoices)
                    {
                        _summaryGroup.AddUnderlineLabel(Environment.NewLine + "Openstaande declaraties");
                        // Toevoegen openstaande declaraties.
                        var totalAmount = 0.00M;
                        foreach (var invoice in summaryData.OpenInvoices)
                        {
                            // Datum
                            var invoiceOpenLink = new LinkLabel();
                            invoiceOpenLink.Text = invoice.Date.DateToString();
                            invoiceOpenLink.Text += "  " + invoice.Number;
                            invoiceOpenLink.Tag = invoice.Id;
                            invoiceOpenLink.Click += InvoiceLinkClick;
                            _summaryGroup.AddControl(invoiceOpenLink);

                            // Shows the invoice age as weeks and days from the invoice date to
                            // today.
                            _summaryGroup.AddLabel(DateTools.WeeksAndDaysString(DateTime.Today.Subtract(invoice.Date)));

                            // Laatste betaling
                            if (invoice.LastPaymentDate.Ticks > 0)
                            {
                                _summaryGroup.AddLabel("Laatste betaling: " + invoice.LastPaymentDate.DateToString());
                            }

                            // Laatste herinering
                            if (invoice.LastReminderDate.Ticks > 0)
                            {
                                _summaryGroup.AddLabel("Laatste herinnering: " + invoice.LastReminderDate.DateToString());
                            }

                            // An invoice without any payment shows its total amount. A partly paid
                            // one shows the amount still to pay.
                            if (invoice.AmountPaid == 0M)
                            {
                                _summaryGroup.AddLabel("Totaal bedrag: " + invoice.TotalAmount.MoneyToPrintableString());
                                totalAmount += invoice.TotalAmount;
                            }
                            else
                            {
                                _summaryGroup.AddLabel("Nog te betalen: " + invoice.AmountToPay.MoneyToPrintableString());
                                totalAmount += invoice.AmountToPay;
                            }

                            // Memo
                            if (!String.IsNullOrWhiteSpace(invoice.Memo))
                            {
                                _summaryGroup.AddLabel(invoice.Memo);
                            }
                        }

                        // The bold total is added only for more than one open invoice. With one
                        // invoice its own amount line already shows it.
                        if (summaryData.OpenInvoices.Count() > 1)
                        {
                            _summaryGroup.AddBoldLabel("Totaal nog te betalen: " + totalAmount.MoneyToPrintableString());
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(summaryData.Memo))
                    {
                        _summaryGroup.AddUnderlineLabel(Environment.NewLine + "Memo");

                        // A fixed-height, non-autosized label, so long memos are cut at 500 pixels
                        // instead of growing the label.
                        var memo = new Label();
                        memo.AutoSize = false;
                        memo.Height = 500; // should always be sufficient vertical space for all future memos
                        memo.Text = @summaryData.Memo;
                        _summaryGroup.AddControl(memo);
                    }

                    if (summaryData.HasExtraFields)
                    {
                        // The relation is loaded again here on the UI thread only to read its
                        // `CategoryId`.
                        var client = new Client(relationId);
                        _summaryGroup.AddUnderlineLabel(Environment.NewLine + "Extra velden");
                        // Fields with blank `Categories` are shown for every relation. Otherwise
                        // the category text must contain the relation's category id as a string.
                        // Results are ordered by field name.
                        foreach (var extraField in summaryData.ExtraFields.Where(
                                @field => String.IsNullOrWhiteSpace(@field.Key.Categories)
                                          || @field.Key.Categories.Contains(client.CategoryId.ToString()))
                                                    .OrderBy(extraField => extraField.Key.Name))
                        {
                            var extraValue = ExtraFieldConverter.ExtraFieldValueFormatter(extraField.Key,
                                                                                          extraField.Value);
                            // Values that format to blank text are shown with a "(leeg)" marker.
                            if (String.IsNullOrWhiteSpace(extraValue))
                            {
                                _summaryGroup.AddLabel(extraField.Key.Name + ": (leeg)");
                            }
                            else
                            {
                                _summaryGroup.AddLabel(extraField.Key.Name + ": " + extraValue);
                            }
                        }
                    }
                };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Opens the invoice whose id is stored in the clicked link's `Tag`. Links without a tag
        /// are ignored.
        /// </summary>
        private void InvoiceLinkClick(object sender, EventArgs e)
        {
            if (!(sender is Control label))
            {
                return;
            }
            if (label.Tag == null)
            {
                return;
            }
            InvoiceCommands.ShowInvoice((Guid) label.Tag);
        }

        /// <summary>
        /// The case id set as the `Tag` by the summary links opens the case editor.
        /// </summary>
        private void EditCaseClick(object sender, EventArgs e)
        {
            if (!(sender is LinkLabel link))
            {
                return;
            }
            CaseCommands.EditCase((Guid) link.Tag);
        }

        /// <summary>
        /// Opens the relation editor for the row id carried in the grid click arguments.
        /// </summary>
        private void GridRowDoubleClicked(object sender, GridClickedEventArgs e)
        {
            ClientCommands.EditClient(e.DataId);
        }

        /// <summary>
        /// The tag is the `CaseGuidAndIsBilled` pair from the summary, which selects the case and
        /// the billed filter in the activities tab.
        /// </summary>
        private void OnShowActivitiesClick(object sender, EventArgs e)
        {
            if (!(sender is LinkLabel link))
            {
                return;
            }
            MainForm.Instance.SelectActivitiesTab((CaseGuidAndIsBilled)link.Tag);
        }

        /// <summary>
        /// The tag holds the client id set on the case-count link in the summary.
        /// </summary>
        private void OnShowCasesClick(object sender, EventArgs e)
        {
            if (!(sender is LinkLabel link))
            {
                return;
            }
            MainForm.Instance.SelectCasesTab((Guid)link.Tag);
        }

        /// <summary>
        /// Lists the relation's cases in a menu. With no case it shows a message, with one case it
        /// creates the letter directly, and with several it shows the menu under the document task
        /// link.
        /// </summary>
        private void OnLinkCreateLetterClick(object sender, EventArgs e)
        {
            var clientId = _newGrid.GetSelectedRowId();

            if (clientId == Guid.Empty)
            {
                MessageBox.Show(_exactOneSelectionNeeded);
                return;
            }
            var client = new Client(clientId);
            var allCaseRelationships = client.GetAllCaseRelationships();

            var menu = new ContextMenu();
            foreach (var caseRelationship in allCaseRelationships)
            {
                var itemToCall = new MenuItem(caseRelationship.Case.Name);

                itemToCall.Tag = caseRelationship.Case;
                itemToCall.Click += OnCreateLetterMenuClick;
                menu.MenuItems.Add(itemToCall);
            }

            if (menu.MenuItems.Count == 0)
            {
                MessageBox.Show(
                    "Deze relatie is niet aan een dossier gekoppeld. U kunt deze functie alleen gebruiken voor relaties die bij een dossier horen.");
                return;
            }

            if (menu.MenuItems.Count > 1)
            {
                // Anchored to the document task link through its stored index. The clicked menu
                // item goes to `OnCreateLetterMenuClick`.
                menu.Show(_taskBox[_taskCreateLetter], new Point(0, 0));
            }
            else
            {
                // The only menu item is never shown. Its `Tag` supplies the case for a direct
                // letter.
                var caseLink = menu.MenuItems[0].Tag as Case;
                ClientCommands.CreateLetter(client, caseLink);
            }
        }

        /// <summary>
        /// Offers two export choices at the mouse position: all rows the grid shows, or only the
        /// selected rows.
        /// </summary>
        private void OnLinkExportToXLSX(object sender, EventArgs e)
        {
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            contextMenuStrip.Items.Add("Alle regels exporteren").Click +=
	            (_, __) => { ExportToXlsxForMailMerge(); };
            contextMenuStrip.Items.Add("Geselecteerde regels exporteren").Click +=
	            (_, __) => { ExportToXlsxForMailMerge(true); };
            contextMenuStrip.Visible = true;
            contextMenuStrip.Show(Cursor.Position);
        }

		/// <summary>
		/// Export alle contactpersonen van klanten die geselecteerd zijn volgens het filter naar een
		/// Excel bestand met label informatie die gebruikt kan worden voor mailing.
		/// </summary>
		private void ExportToXlsxForMailMerge(bool onlySelected = false)
		{
			// The tuple returns whether a file was chosen and the chosen path. Cancelling ends the
			// export before anything is written.
			var (actionSucceeded, filename) = this.GetFileNameFromSaveFileDialog("Microsoft Excel (*.xlsx) | *.xlsx");
			if (actionSucceeded == false)
			{
				return;
			}

            // Stops when the name is invalid or the file is in use, before the progress message
            // appears.
            if (!PathTools.ValidFileNameAndFileNotInUse(filename))
			{
				return;
			}

            // Header texts of the nine columns. Each array position becomes the column key in
            // `values`, and the loop below fills the columns in the same order.
            string[] requiredColumnNames =
            {
                "Bedrijfsnaam", "Aanhef", "MwDhr", "Naam", "Straat", "Nummer",
                "Postcode", "Plaats", "Land"
            };

			// The form gets the wait cursor, and the `finally` block resets it to the default.
			var form = FindForm();

			// Geef aan dat programma bezig is.
			form.Cursor = Cursors.WaitCursor;
			var of = new OnTopProgressMessage();
			of.Text = "Bezig met genereren van Excel-bestand . . .";
			of.Show();
			// Lets the progress message paint before the export blocks the UI thread.
			Application.DoEvents();

			var hasToOpenFile = false;

            try
		    {
		        var workbook = new ExcelWorkbook();
		        // Maps column index to that column's cells. Each list starts with its header, so
		        // list position 0 is the header row.
		        var values = new Dictionary<int, List<string>>();

		        for (var i = 0; i < requiredColumnNames.Length; i++)
		        {
		            values.Add(i, new List<string> { requiredColumnNames[i] });
                }

		        // Exports either the selected row ids or the ids of all rows currently visible in
		        // the grid, so grid filtering and search also limit the export.
		        var clientFilter = new ClientFilter
		        {
		            ClientIds = onlySelected ? _newGrid.GetSelectedRowIds() : _newGrid.GetVisibleLines<RelationGridLineDataModel>().Select(r => r.Id)
                };
		        var relationWithContactInformationList = ClientWithContactInformationReader.ReadQuery(clientFilter);

		        // `PerContactPerson` can yield several rows per relation, so the sheet has one
		        // line per contact person.
		        foreach (var client in relationWithContactInformationList.SelectMany(relation => relation.PerContactPerson()))
		        {
		            values[0].Add(client.CompanyFullName);
		            values[1].Add(client.SalutationFemaleMale);
		            values[2].Add(client.Gender.DhrMw.CapitalizeFirstLetter());
		            values[3].Add(client.FormalName);

                    // Each contact's mailing address fills the five address columns of the same
                    // line.
                    var clientMailingAddress = client.GetMailingAddress();
		            values[4].Add(clientMailingAddress.Street);
		            values[5].Add(clientMailingAddress.HouseNumber);
		            values[6].Add(clientMailingAddress.PostalCode);
		            values[7].Add(clientMailingAddress.City);
		            values[8].Add(clientMailingAddress.Country);
		        }

                // Writes each column list with the list position as the first argument and the
                // column key as the second. For example, `values[3][0]`, the header "Naam", goes
                // to cell (0, 3).
                for (var i = 0; i < values.Count; i++)
		        {
		            for (var j = 0; j < values[i].Count; j++)
		            {
		                var cellValue = values[i][j];
		                workbook.WriteCell(j, i, cellValue);
		            }
		        }
                workbook.Save(filename, true);

		        if (MessageBox.Show("Het bestand " + filename + " is gegenereerd. Wilt u het bestand nu openen?", "",
		            MessageBoxButtons.YesNo) == DialogResult.Yes)
		        {
		            hasToOpenFile = true;
		        }
		    }
		    catch (Exception ex)
		    {
                // Walks to the innermost exception, so the message box shows the root error text.
                while (ex.InnerException != null)
                {
                	ex = ex.InnerException;
                }
		        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		    finally
			{
				of.Hide();
				of.Close();
				of.Dispose();
				form.Cursor = Cursors.Default;
			}

			// The file is opened only after the progress message is closed, and only when the user
			// chose Yes.
			if (hasToOpenFile)
			{
			    // Starts the file with the application registered for its extension.
			    System.Diagnostics.Process.Start(filename);
			}
		}

	    /// <summary>
	    /// For organisations it lists contact persons: none means nothing happens, one is exported
	    /// directly, and several give a menu under the vCard task link. Other relation types are
	    /// exported with a null contact person.
	    /// </summary>
	    private void OnLinkExportToVCard(object sender, EventArgs e)
        {
            if (_newGrid.GetSelectedRowId().Equals(Guid.Empty))
            {
                MessageBox.Show("U heeft geen relatie geselecteerd.");
                return;
            }
            var clientToCreateVcardFrom = new Client(_newGrid.GetSelectedRowId());

            // Only organisations go through contact person selection. Any other type exports the
            // relation itself.
            if (clientToCreateVcardFrom.Type == ClientType.Organization)
            {
                // Select user to create vCard with
                var menu = new ContextMenu();

                foreach (var contactPerson in clientToCreateVcardFrom.ContactPersons)
                {
                    var itemToVCard = new MenuItem(contactPerson.FullName);
                    itemToVCard.Tag =
                        new Tuple<Client, ContactPerson>(clientToCreateVcardFrom, contactPerson);
                    itemToVCard.Click += OnExportContactPersonToVCard;
                    menu.MenuItems.Add(itemToVCard);
                }

                // An organisation without contact persons returns silently, without a message.
                if (menu.MenuItems.Count == 0)
                {
                    return;
                }

                if (menu.MenuItems.Count > 1)
                {
                    menu.Show(_taskBox[_taskExportToVCard], new Point(0, 0));
                }
                else
                {
                    var itemTag = menu.MenuItems[0].Tag as Tuple<Client, ContactPerson>;
                    ClientCommands.ExportClientToVCard(itemTag.Item1, itemTag.Item2);
                }
            }
            else
            {
	            ClientCommands.ExportClientToVCard(clientToCreateVcardFrom, null);
            }
        }

        /// <summary>
        /// Exports the relation and contact person stored together in the clicked item's tuple tag,
        /// and does nothing when the tag is not that tuple.
        /// </summary>
        private void OnExportContactPersonToVCard(object sender, EventArgs e)
        {
            var itemTag =
                (sender as MenuItem).Tag as Tuple<Client, ContactPerson>;

	        if (itemTag != null)
	        {
		        ClientCommands.ExportClientToVCard(itemTag.Item1, itemTag.Item2);
	        }
        }

        /// <summary>
        /// The menu item's tag holds the case, and the relation is reloaded from the grid's current
        /// selection.
        /// </summary>
        private void OnCreateLetterMenuClick(object sender, EventArgs e)
        {
            var caseLink = (sender as MenuItem).Tag as Case;
            ClientCommands.CreateLetter(new Client(_newGrid.GetSelectedRowId()), caseLink);
        }

        #endregion Tab-specific Methods

        /// <summary>
        /// Holds everything the summary worker loads, carried from `DoWork` to the completion
        /// handler through `e.Result`. The four parallel loaders each set their own properties.
        /// </summary>
        private class ClientSummaryData
        {
            public Guid ClientId { get; set; }

            public string AddressHead { get; set; }

            public IDictionary<ClientBillingInformation, decimal> AmountsToBill { get; set; }

            public bool HasCases { get; set; }

            public bool HasMoreThanFiveCases { get; set; }

            public int NumberOfCases { get; set; }

            public IEnumerable<CaseSummary> Cases { get; set; }

            public bool ShowOpenInvoices { get; set; }

            public IEnumerable<FinalInvoice> OpenInvoices { get; set; }

            public string Memo { get; set; }

            public bool HasExtraFields { get; set; }

            /// <summary>
            /// Starts as an empty dictionary and is replaced by the relation's extra field values
            /// in the worker.
            /// </summary>
            public IDictionary<ExtraField, string> ExtraFields = new Dictionary<ExtraField, string>();

            /// <summary>
            /// Per-case summary row. `CasePhase` is the raw phase number. `TotalTime` and
            /// `NonBilledTime` are formatted by `FormatDuration` and stay 0 unless
            /// `PayingPercentage` is above zero.
            /// </summary>
            public class CaseSummary
            {
                public Guid CaseId;
                public string CaseNumber;
                public string CaseName;
                public decimal PayingPercentage;
                public int CasePhase;
                public string PhaseName;
                public int TotalTime;
                public int NonBilledTime;
            }
        }
    }
}
