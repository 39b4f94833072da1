/*
 * Shows cases in a grid, with a task box of actions on the selected cases, a multi-edit context
 * menu, filter links and a summary panel. All of these are built once, on the first paint. Each
 * filter link writes its value into the shared _filter and calls RequeryGrid, which reloads the
 * grid with that filter and reruns the search. The grid's delayed selection event drives
 * UpdateTaskBoxes and RenderSummary, and each of these reposts itself to the UI thread when
 * needed. Task handlers read the current selection from the grid and pass the work to command
 * classes, then requery after phase changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.GUI;
using Ixmemex.DataModels.CaseModels;

namespace ZenvaVex.Tabs
{
    internal partial class CasesTab : MainTab, ITabItem
    {
        /// <summary>
        /// Index of each task link as returned by AddTask, used later to relabel a link, enable it
        /// or anchor a menu to it; -1 means the task was never added, which happens for the
        /// permission and module dependent tasks.
        /// </summary>
        private int _taskEditCase = -1;
        private int _taskCloseCase = -1;
        private int _taskArchiveCase = -1;
        private int _taskReopenCase = -1;
        private int _taskCreateLetter = -1;
        private int _taskPrintCoverPage = -1;
        private int _taskCreateInvoice = -1;
        private int _taskPrintRelaas = -1;
        private int _taskOpenFolder = -1;
        private int _taskSendEmail = -1;
        private int _taskCreateActivity = -1;
        /// <summary>
        /// Shown by CallCaseAction when the grid returns an empty selected row id.
        /// </summary>
        private const string _exactOneSelectionNeeded = "Deze functie werkt alleen als u één regel heeft geselecteerd.";

        /// <summary>
        /// Shown instead of the edit dialog when more than one case is selected; its items are
        /// built in SetTaskBox.
        /// </summary>
        private ContextMenu _menuMultiEdit;
        /// <summary>
        /// Read once in the constructor; it decides whether the company submenu and the company
        /// filter are created.
        /// </summary>
        private readonly CompanyStructure _companyStructure;
        /// <summary>
        /// Case the letter or e-mail menu was built for; the menu click handlers read it later, so
        /// it is set before the menu is shown.
        /// </summary>
        private Case _selectedCase;
        /// <summary>
        /// Together with _lastSummaryUpdate, lets RenderSummary skip rendering the same case again
        /// within two seconds.
        /// </summary>
        private Guid _lastSelectedCaseId = Guid.Empty;
        private DateTime _lastSummaryUpdate = DateTime.Today;
        private ClientFilterLink _linkClientFilter;
        private FeePolicyFilterLink _linkFeePolicyFilter;
        /// <summary>
        /// Shared query state: created in InitializeComponent, updated by every filter link, passed
        /// to the grid by RequeryGrid and exposed through DataFilter.
        /// </summary>
        private CaseFilter _filter;


        /// <summary>
        /// Only sets colours, names and the company structure; controls are built later, in
        /// InitializeComponent, at first paint.
        /// </summary>
        public CasesTab()
        {
            BackColor = Global.CaseColor;
            TabColor = Global.CaseDarkColor;
            _companyStructure = Configuration.Instance.GetCompanyStructure();

            TabName = "CasesTab";
            ObjectName = "Case";
        }

        string ITabItem.Text
        {
            get { return "Dossiers"; }
        }

        /// <summary>
        /// Every paint calls InitializeComponent, but its _initialized guard makes the build run
        /// only once, on the first paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            InitializeComponent();
        }

        /// <summary>
        /// Builds the grid, search box, task box, filter box, summary box and timer under an
        /// hourglass and with layout suspended. _filter must exist before SetDataSelectionBox,
        /// because the phase and type links copy their starting values from it. _initialized is set
        /// before the default-load handler runs, so RenderSummary, which returns early while the
        /// flag is false, can already work during that load.
        /// </summary>
        private void InitializeComponent()
        {
            if (_initialized) return;
            MainForm.Instance.SetHourglass();

            _filter = new CaseFilter { CasePhase = CasePhase.Active };

            SuspendLayout();

            _newGrid = new CaseGrid("CaseGrid");
            _newGrid.DelayedSelectionChanged += OnGridDelayedSelectionChanged;
            SetGridProperties();            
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
        /// Adds the task links and builds the multi-edit menu. Invoice and time entry tasks are
        /// added only for Edit or CRUD permission, the document and folder tasks only with the
        /// document management module, and the tag task only when tags exist for ObjectName.
        /// </summary>
        private void SetTaskBox()
        {            
            CreateTaskBox();
            _taskBox.AddTask("Nieuw dossier", OnLinkNewCaseClick);
            _taskEditCase = _taskBox.AddTask("Dossier bewerken", OnLinkEditCaseClick);
            _taskCloseCase = _taskBox.AddTask("Dossier sluiten", OnLinkCloseCaseClick);
            _taskArchiveCase = _taskBox.AddTask("Dossier archiveren", OnLinkArchiveCaseClick);
            _taskReopenCase = _taskBox.AddTask("Dossier herleven", OnLinkReopenCaseClick);

            if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
                _taskCreateTag = _taskBox.AddTask("Zet label", (sender, e) => CreateTagContextMenu<Case>());
            _taskPrintCoverPage = _taskBox.AddTask("Open voorblad", OnReportDoWork);
            _taskPrintRelaas = _taskBox.AddTask("Open relaas", OnRelaasReportDoWork);

            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Edit ||
                MainForm.Instance.CurrentUserPermissions == LawyerPermission.CRUD)
            {
                _taskCreateActivity = _taskBox.AddTask("Tijdregel invoeren", OnCreateActivity);
                // Nothing happens when the grid returns an empty row id. With CRUD permission the
                // invoice is refused unless the selected case's employee is the current employee;
                // with Edit permission this check is skipped.
                _taskCreateInvoice = _taskBox.AddTask("Maak declaratie", (a, c) =>
                       {
                           Guid rowId = _newGrid.GetSelectedRowId();
                           if (rowId == Guid.Empty) return;
                           
                           if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.CRUD)
                           {
                               var c1 = new Case(rowId);
                               if (c1.EmployeeId != MainForm.Instance.Employee.Id)
                               {
                                   MessageBox.Show("Het rechtenniveau voor u is zodanig ingesteld dat u alleen in uw eigen dossiers mag declareren.");
                                   return;
                               }
                           }

                           InvoiceCommands.CreateInvoice(InvoiceType.Normal, _newGrid.GetSelectedRowId());
                       });
            }

            if (Configuration.Instance.ModuleDocumentManagement)
                _taskCreateLetter = _taskBox.AddTask("Maak document", OnLinkCreateLetterClick);

            _taskSendEmail = _taskBox.AddTask("Stuur e-mail", (sender,e) => SendEmailClick(sender, e));

            if (Configuration.Instance.ModuleDocumentManagement)
                _taskOpenFolder = _taskBox.AddTask("Open dossiermap in Verkenner", OnLinkOpenFolderClick);

            // Each leaf of this menu writes one column of all selected cases through
            // MultiRecordUpdate.
            _menuMultiEdit = new ContextMenu();
            var meniBillSeparately = new MenuItem("wijzig declareer separaat");
            var mniEditDeclareSeparaatYes = new MenuItem("ja");
            mniEditDeclareSeparaatYes.Click += OnEdiBillSeparatelyYesClick;
            var mmiDeclareTimeSeparatly = new MenuItem("nee");
            mmiDeclareTimeSeparatly.Click += OnEdiBillSeparatelyNoClick;
            meniBillSeparately.MenuItems.Add(mniEditDeclareSeparaatYes);
            meniBillSeparately.MenuItems.Add(mmiDeclareTimeSeparatly);
            _menuMultiEdit.MenuItems.Add(meniBillSeparately);

            var menuEmployees = new MenuItem("wijzig medewerker");
            var employeeMenu = new Controls.ContextMenus.EmployeeMenu();
            employeeMenu.MenuItemClicked += OnEmployeeMenuClicked;
            menuEmployees.MenuItems.AddRange(employeeMenu.GetMenuItems());

            // Each optional submenu is attached only when its menu source returned more than one
            // item.
            if (menuEmployees.MenuItems.Count > 1)
                _menuMultiEdit.MenuItems.Add(menuEmployees);

            var menuFeePolicies = new MenuItem("wijzig tariefbeleid");
            var feeMenu = new Controls.ContextMenus.FeePolicyMenu();
            feeMenu.MenuItemClicked += OnFeePolicyMenuClicked;
            menuFeePolicies.MenuItems.AddRange(feeMenu.GetMenuItems());

            if (menuFeePolicies.MenuItems.Count > 1)
                _menuMultiEdit.MenuItems.Add(menuFeePolicies);

            if (_companyStructure == CompanyStructure.MultiCompany)
            {
                var menuCompanies = new MenuItem("wijzig onderneming");
                var companyMenu = new Controls.ContextMenus.CompanyMenu();
                companyMenu.MenuItemClicked += OnCompanyMenuClicked;
                menuCompanies.MenuItems.AddRange(companyMenu.GetMenuItems());

                if (menuCompanies.MenuItems.Count > 1)
                    _menuMultiEdit.MenuItems.Add(menuCompanies);
            }

            if (CaseLogic.CategoriesExists)
            {
                var menuCategies = new MenuItem("wijzig categorie");
                var categoryMenu = new Controls.ContextMenus.CaseCategoryMenu();
                categoryMenu.MenuItemClicked += OnCategoryMenuClicked;
                menuCategies.MenuItems.AddRange(categoryMenu.GetMenuItems());

                if (menuCategies.MenuItems.Count > 1)
                    _menuMultiEdit.MenuItems.Add(menuCategies);
            }
        }

        private void OnEdiBillSeparatelyYesClick(object sender, EventArgs e)
        {
            SetBillSeparately(true);
        }

        private void OnEdiBillSeparatelyNoClick(object sender, EventArgs e)
        {
            SetBillSeparately(false);
        }

        /// <summary>
        /// Writes the chosen flag to the BillSeparately column of every selected case in one call,
        /// with no confirmation prompt, unlike the other multi-edit handlers.
        /// </summary>
        private void SetBillSeparately(bool billSeparately)
        {
            var rowIds = _newGrid.GetSelectedRowIds();
            CommonCommands.MultiRecordUpdate("Cases", "BillSeparately", billSeparately, rowIds);
        }

        /// <summary>
        /// Without a message template setting, the address picker in CallCaseAction is used
        /// instead. Otherwise a menu of the case's relations is built: with none a message is
        /// shown, with several the menu opens at the e-mail task link, and with exactly one the
        /// e-mail starts at once for that client.
        /// </summary>
        private void SendEmailClick(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Configuration.Instance.GetSettingAsString("LetterTemplateMsgFile")))
            {
                CallCaseAction(sender);
                return;
            }

            var sendMail = new SendMailOrCallFromTab();
            _selectedCase = new Case(_newGrid.GetSelectedRowId());

            var menu = CaseCommands.PrepareMenuCreateLetter(_selectedCase, OnCreateEmailMenuClick, false);
            if (menu.MenuItems.Count == 0)
            {
                MessageBox.Show("Dit dossier heeft geen relaties. U kunt alleen e-mails maken voor dossiers met relaties.");
                return;
            }

            if (menu.MenuItems.Count > 1)
            {
                menu.Show(_taskBox[_taskSendEmail], new System.Drawing.Point(0, 0));
                return;
            }
            else
                sendMail.StartCreateEmail(string.Empty, _selectedCase, (Client)menu.MenuItems[0].Tag);
        }



        /// <summary>
        /// Uses the client stored in the clicked item's Tag and the case that SendEmailClick saved
        /// in _selectedCase; an empty address is passed.
        /// </summary>
        private void OnCreateEmailMenuClick(object sender, EventArgs e)
        {
            var sendMail = new SendMailOrCallFromTab();
            var item = sender as MenuItem;
            sendMail.StartCreateEmail(string.Empty, _selectedCase, (Client)item.Tag);
        }
        
        /// <summary>
        /// Collects (client, address with display name) pairs for every party related to the
        /// selected case, walking the relations in order of client name. No address shows a
        /// message, one address starts the e-mail directly, and more build a menu grouped by
        /// client.
        /// </summary>
        private void CallCaseAction(object sender)
        {
            if (_newGrid == null) return;
            var rowId = _newGrid.GetSelectedRowId();
            if (rowId == Guid.Empty)
            {
                MessageBox.Show(_exactOneSelectionNeeded);
                return;
            }

            var myCase = new Case(rowId);
            var relationList = myCase.GetAllPartyRelationships().OrderBy(x => x.Client.FullName);
            var entityEmails = new List<Tuple<Client, ContactInformationWithContactPerson>>();
            foreach(var relation in relationList)
            {
                // For a company, the addresses of the relationship's contact person are taken
                // first, then the company's own addresses; both steps skip addresses already
                // collected.
                if (relation.Client.IsCompany)
                {
                    if (relation.Relationship.ContactPerson != null)
                    {
                         foreach (var email in relation.Relationship.ContactPerson.GetAllEmailAddresses())
                         {
                            // Compares on the address string, so an address shared by two
                            // relations is listed once, under the first relation met.
                            if (!entityEmails.Select(x => x.Item2.ContactInformation).Contains(email))
                            {
                                var contact = new ContactInformationWithContactPerson(email, relation.Relationship.ContactPerson.FullNameWithoutBusinessUnit);
                                entityEmails.Add(new Tuple<Client, ContactInformationWithContactPerson>(relation.Client, contact));
                            }
                         }
                    }

                    foreach (var email in relation.Client.GetAllEmailAddressesWithContactPerson())
                    {
                        bool duplicate = entityEmails.Select(x => x.Item2.ContactInformation).Contains(email.ContactInformation);
                        // Addresses tied to a contact person are skipped here; only the company's
                        // own addresses are added, labelled with the client's full name.
                        bool clientEmail = string.IsNullOrEmpty(email.ContactPersonName);

                        if (!duplicate && clientEmail)
                            entityEmails.Add(new Tuple<Client, ContactInformationWithContactPerson>(relation.Client, new ContactInformationWithContactPerson(email.ContactInformation, relation.Client.FullName)));
                    }
                }
                else
                {
                    // For a person every address is added with no duplicate check.
                    foreach (var email in relation.Client.GetEmailAddresses())
                    {
                        var contactPerson = new ContactInformationWithContactPerson(email, relation.Client.FullName);
                        entityEmails.Add(new Tuple<Client, ContactInformationWithContactPerson>(relation.Client, contactPerson));
                    }
                }
               
            }
            

            if (entityEmails.Count == 0)
            {
                MessageBox.Show("Geen e-mailadres ingevoerd.");
                return;
            }

            // Ordering by display name is lazy; it is evaluated when the menu is built below,
            // after the list is complete.
            var entityEmailsOrderded = entityEmails.OrderBy(x => x.Item2.ContactPersonName);
            var sendMail = new SendMailOrCallFromTab();

            if (entityEmails.Count == 1)
            {
                sendMail.StartCreateEmail(entityEmails.First().Item2.ContactInformation, myCase, entityEmails.First().Item1);
                return;
            }

            var subMenu = new ContextMenu();

            // For each distinct client, sorted by name, adds one disabled header and then that
            // client's addresses. Each item's Tag carries the address and the client for
            // SendEmailMenuClick.
            foreach (var client in entityEmailsOrderded.Select(x => x.Item1).Distinct().OrderBy(x => x.FullName).ToList())
            {
                var mpHeader = new MenuItem();
                mpHeader.Text = client.Type == ClientType.Person ? client.FullName : client.CompanyFullName;
                mpHeader.Enabled = false;
                subMenu.MenuItems.Add(mpHeader);

                foreach (var contactInformation in entityEmailsOrderded.Where(x => x.Item1 == client).Select(x => x.Item2).Distinct().ToList())
                {
                    var miEmailAddress = new MenuItem();
                    miEmailAddress.Text = contactInformation.ContactInformation;
                    // Company entries show the contact person's name in brackets after the
                    // address; person entries show the address alone.
                    if (client.IsCompany && !string.IsNullOrEmpty(contactInformation.ContactPersonName))
                        miEmailAddress.Text += "(" + contactInformation.ContactPersonName + ")";

                    miEmailAddress.Tag = new Tuple<string, Client>(contactInformation.ContactInformation, client);
                    miEmailAddress.Click += SendEmailMenuClick;
                    subMenu.MenuItems.Add(miEmailAddress);
                }
            }
            // Moves the menu up 8 pixels per item so it opens above the sender; for example, 6
            // items give an offset of -48.
            int yAxis = subMenu.MenuItems.Count * -8;
            subMenu.Show((Control) sender, new System.Drawing.Point(0, yAxis));
        }

        /// <summary>
        /// Loads the case again from the current grid selection rather than using _selectedCase,
        /// then starts the e-mail to the address and client held in the item's Tag.
        /// </summary>
        private void SendEmailMenuClick(object sender, EventArgs e)
        {
            var item = sender as MenuItem;
            if (item == null) return;

            var selecteditem = item.Tag as Tuple<string, Client>;
            var currentCase = new Case(_newGrid.GetSelectedRowId());
            var sendMail = new SendMailOrCallFromTab();

            sendMail.StartCreateEmail(selecteditem.Item1, currentCase, selecteditem.Item2);
        }

        /// <summary>
        /// Items without a Tag are ignored. After a yes/no prompt that names the count and the
        /// employee, the employee id from the Tag is written to DefaultLawyerGUID for all selected
        /// cases under an hourglass.
        /// </summary>
        private void OnEmployeeMenuClicked(object sender, EventArgs e)
        {
            var item = sender as MenuItem;
            if (item == null || item.Tag == null) return;

            var rowIds = _newGrid.GetSelectedRowIds();
            if (MessageBox.Show("Weet u zeker dat u de " + rowIds.Count + " geselecteerde dossiers op naam van " + item.Text + " wilt zetten?"
                , "Wijzig medewerker", MessageBoxButtons.YesNo) == DialogResult.No)
                return;

            MainForm.Instance.SetHourglass();
            CommonCommands.MultiRecordUpdate("Cases", "DefaultLawyerGUID", (Guid) item.Tag, rowIds);
            MainForm.Instance.ReleaseHourglass();
        }

        /// <summary>
        /// Same pattern as the employee handler: it confirms, then writes the fee policy id from
        /// the Tag to FeePolicyGUID.
        /// </summary>
        private void OnFeePolicyMenuClicked(object sender, EventArgs e)
        {
            var subMenuItem = sender as MenuItem;
            if (subMenuItem == null || subMenuItem.Tag == null) return;

            var rowIds = _newGrid.GetSelectedRowIds();
            if (MessageBox.Show("Weet u zeker dat u tariefbeleid '" + subMenuItem.Text + "' op de " + rowIds.Count + " geselecteerde dossiers wilt toepassen?"
                , "Wijzig tariefbeleid", MessageBoxButtons.YesNo) == DialogResult.No)
                return;

            MainForm.Instance.SetHourglass();
            CommonCommands.MultiRecordUpdate("Cases", "FeePolicyGUID", (Guid) subMenuItem.Tag, rowIds);
            MainForm.Instance.ReleaseHourglass();
        }

        /// <summary>
        /// Same confirm-then-update pattern for the company id. It can only be reached in a
        /// multi-company structure, the only case in which the company submenu is built.
        /// </summary>
        private void OnCompanyMenuClicked(object sender, EventArgs e)
        {
            var subMenuItem = sender as MenuItem;
            if (subMenuItem == null || subMenuItem.Tag == null) return;

            var rowIds = _newGrid.GetSelectedRowIds();
            if (MessageBox.Show("Weet u zeker dat u " + rowIds.Count + " geselecteerde dossiers wilt overhevelen naar een andere onderneming?"
                , "Wijzig onderneming", MessageBoxButtons.YesNo)
                == DialogResult.No)
                return;

            MainForm.Instance.SetHourglass();
            CommonCommands.MultiRecordUpdate("Cases", "CompanyGUID", (Guid) subMenuItem.Tag, rowIds);
            MainForm.Instance.ReleaseHourglass();
        }

        /// <summary>
        /// Same confirm-then-update pattern for the category submenu, which exists only when case
        /// categories exist.
        /// </summary>
        private void OnCategoryMenuClicked(object sender, EventArgs e)
        {
            var subMenuItem = sender as MenuItem;
            if (subMenuItem == null || subMenuItem.Tag == null) return;

            var rowIds = _newGrid.GetSelectedRowIds();
            if (MessageBox.Show("Weet u zeker dat u " + rowIds.Count +
                " geselecteerde dossiers wilt overhevelen naar een andere categorie?"
                , "Wijzig categorie", MessageBoxButtons.YesNo)
                == DialogResult.No)
                return;

            MainForm.Instance.SetHourglass();
            CommonCommands.MultiRecordUpdate("Cases", "CategaryGUID", (Guid)subMenuItem.Tag, rowIds);
            MainForm.Instance.ReleaseHourglass();
        }

        /// <summary>
        /// Moves the selected cases to OnHold, then reloads the grid so it shows the new phase
        /// under the current filter.
        /// </summary>
        private void OnLinkCloseCaseClick(object sender, EventArgs e)
        {
            CaseCommands.SetCasePhases(_newGrid.GetSelectedRowIds(), CasePhase.OnHold);
            RequeryGrid();
        }

        /// <summary>
        /// After archiving, each selected case is loaded again, and those now in the Archived phase
        /// are listed with archive number, name and number. For example, if three are selected and
        /// two end up archived, the message reports 2 cases on two lines; if none did, no message
        /// appears.
        /// </summary>
        private void OnLinkArchiveCaseClick(object sender, EventArgs e)
        {
            List<Guid> rowIds = _newGrid.GetSelectedRowIds();
            CaseCommands.SetCasePhases(_newGrid.GetSelectedRowIds(), CasePhase.Archived);
            string s = string.Empty;
            int totalAppended = 0;
            foreach (Guid caseGuid in rowIds)
            {
                Case myCase = new Case(caseGuid);
                if (myCase.CasePhase == (int) CasePhase.Archived)
                {
                    s += myCase.ArchiveNumber + " voor " + myCase.Name + " (" + myCase.Number + ")\r\n";
                    ++totalAppended;
                }
            }
            if (s.Length > 0)
            {
                MessageBox.Show(
                    string.Format(
                        "U heeft zojuist {0} dossier(s) gearchiveerd.\r\nDeze dossiers hebben de volgende archiefnummers gekregen: \r\n{1}",
                        totalAppended,
                        s), "Dossier(s) gearchiveerd", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            RequeryGrid();
        }

        private void OnLinkReopenCaseClick(object sender, EventArgs e)
        {
            CaseCommands.SetCasePhases(_newGrid.GetSelectedRowIds(), CasePhase.Active);
            RequeryGrid();
        }

        /// <summary>
        /// Works like SendEmailClick, but for documents: with no relations a message is shown, with
        /// several the menu opens at the document task link, and with one the letter is created at
        /// once for that client.
        /// </summary>
        private void OnLinkCreateLetterClick(object sender, EventArgs e)
        {
            _selectedCase = new Case(_newGrid.GetSelectedRowId());

            var menu = CaseCommands.PrepareMenuCreateLetter(_selectedCase, OnCreateLetterMenuClick, true);
            if (menu.MenuItems.Count == 0)
            {
                MessageBox.Show("Dit dossier heeft geen relaties. U kunt alleen documenten maken voor dossiers met relaties.");
                return;
            }

            if (menu.MenuItems.Count > 1)
            {
                menu.Show(_taskBox[_taskCreateLetter], new System.Drawing.Point(0, 0));
                return;
            }

            ClientCommands.CreateLetter((Client)menu.MenuItems[0].Tag, _selectedCase);
        }

        /// <summary>
        /// Opens the folder of each selected case, refusing an empty selection or more than 10
        /// cases; for example, with 11 selected none is opened.
        /// </summary>
        private void OnLinkOpenFolderClick(object sender, EventArgs e)
        {
            List<Guid> caseids = _newGrid.GetSelectedRowIds();

            if (!caseids.Any())
            {
                MessageBox.Show("Er is geen dossier geselecteerd.");
                return;
            }

            if (caseids.Count > 10)
            {
                MessageBox.Show("Er zijn meer dan 10 dossiers geselecteerd.");
                return;
            }

            foreach (Guid caseid in caseids)
            {
                Case myCase = new Case(caseid);
                CaseCommands.OpenCaseFolderInExplorer(myCase);
            }
        }

        /// <summary>
        /// When the grid returns an empty id, time entry starts without a case; otherwise it opens
        /// for the selected case.
        /// </summary>
        private void OnCreateActivity(object sender, EventArgs e)
        {
            var caseId = _newGrid.GetSelectedRowId();
            if(caseId == Guid.Empty)            
                ActivityCommands.EnterActivities(null);                        
            else
                ActivityCommands.EnterActivities(caseId);
            
        }

        private void OnCreateLetterMenuClick(object sender, EventArgs e)
        {
            ClientCommands.CreateLetter((Client) (sender as MenuItem).Tag, _selectedCase);
        }

        /// <summary>
        /// With several cases selected, the multi-edit menu opens above the link, 8 pixels higher
        /// per item; otherwise the single selected case is edited.
        /// </summary>
        private void OnLinkEditCaseClick(object sender, EventArgs e)
        {
            if (_newGrid.GetSelectedRowIds().Count > 1)
            {
                var yAxis = _menuMultiEdit.MenuItems.Count * -8;
                _menuMultiEdit.Show((Control)sender, new System.Drawing.Point(0, yAxis));
            }
            else
                CaseCommands.EditCase(_newGrid.GetSelectedRowId());
        }

        private void OnLinkNewCaseClick(object sender, EventArgs e)
        {
            CaseCommands.AddCase();
        }

        /// <summary>
        /// Does nothing while _refreshGrid is false; otherwise reloads the grid with _filter and
        /// reruns the search box query.
        /// </summary>
        public override void RequeryGrid()
        {
            if (!_refreshGrid) return;
            _newGrid.Requery(_filter);
            _searchGroup.PerformSearch();
        }

        /// <summary>
        /// Runs the task box and filter box builders again, so their permission, module, tag and
        /// structure checks are evaluated anew.
        /// </summary>
        public void UpdateUserInterface()
        {            
            SetTaskBox();
            SetDataSelectionBox();
        }

        /// <summary>
        /// Always adds the phase, type, employee, client and fee policy links; the company,
        /// category and tag links are added only when the structure, categories or tags allow. Only
        /// the five fixed links are kept in fields, which lets SetCaseFilterState reset them.
        /// </summary>
        private void SetDataSelectionBox()
        {
            CreateDataSelectionBox();
            
            _casePhaseFilter = CreatePhaseFilter();
            _filterGroup.AddTask(_casePhaseFilter);

            _caseSortFilter = CreateTypeFilter();
            _filterGroup.AddTask(_caseSortFilter);

            _employeeFilterLink = CreateEmployeeFilter();
            _filterGroup.AddTask(_employeeFilterLink);

            _linkClientFilter = CreateClientFilter();
            _filterGroup.AddTask(_linkClientFilter);

            _linkFeePolicyFilter = CreateFeePolicyFilter();
            _filterGroup.AddTask(_linkFeePolicyFilter);
                        
            if (_companyStructure == CompanyStructure.MultiCompany)
            {
                _filterGroup.AddTask(CreateCompanyFilter());
            }

            if (CaseLogic.CategoriesExists)
            {
                _filterGroup.AddTask(CreateCategoryFilter());
            }            

            if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
                _filterGroup.AddTask(CreateTagFilter(_filter));

            CreateSaveLoadDefaultLabels();
        }

        /// <summary>
        /// Every Create…Filter method follows one pattern: build the link at _linkWidth, and on
        /// FilterChanged copy its value into _filter and call RequeryGrid.
        /// </summary>
        private ClientFilterLink CreateClientFilter()
        {
            var linkClientFilter = new ClientFilterLink { CheckFilterState = true };
            linkClientFilter.FilterChanged += (a, c) =>
            {
                _filter.ClientId = linkClientFilter.ClientId;
                RequeryGrid();
            };
            linkClientFilter.Width = _linkWidth;
            return linkClientFilter;
        }

        private CaseSortFilter CreateTypeFilter()
        {
            // Starts from the type and pro deo values already in _filter and writes both back on
            // each change.
            CaseSortFilter linkSortFilter = new CaseSortFilter()
                {
                    CaseType = _filter.CaseType,
                    ProDeoExactValue = _filter.ProDeoExactValue,
                    Width = _linkWidth
                };
            linkSortFilter.FilterChanged += (a, c) =>
            {
                _filter.CaseType = linkSortFilter.CaseType;
                _filter.ProDeoExactValue = linkSortFilter.ProDeoExactValue;
                RequeryGrid();
            };
            return linkSortFilter;
        }

        private Controls.Filter.CasePhaseFilter CreatePhaseFilter()
        {
            // Starts from _filter.CasePhase, which InitializeComponent sets to Active.
            Controls.Filter.CasePhaseFilter linkPhaseFilter = new Controls.Filter.CasePhaseFilter()
                {
                    CasePhase = _filter.CasePhase,
                    Width = _linkWidth
                };

            linkPhaseFilter.FilterChanged += (a, c) =>
            {
                _filter.CasePhase = linkPhaseFilter.CasePhase;
                RequeryGrid();
            };
            return linkPhaseFilter;
        }

        private EmployeeFilterLink CreateEmployeeFilter()
        {
            // On change, the chosen employee id goes into _filter.EmployeeId.
            var linkEmployeeFilter = new EmployeeFilterLink(null);
            linkEmployeeFilter.FilterChanged += (a, c) =>
            {
                _filter.EmployeeId = linkEmployeeFilter.EmployeeId;
                RequeryGrid();
            };
            linkEmployeeFilter.Width = _linkWidth;
            return linkEmployeeFilter;
        }

        private Controls.Filter.CompanyFilterLink CreateCompanyFilter()
        {
            var linkCompanyFilter = new Controls.Filter.CompanyFilterLink();
            linkCompanyFilter.FilterChanged += (a, c) =>
            {
                _filter.CompanyId = linkCompanyFilter.CompanyId;
                RequeryGrid();
            };
            linkCompanyFilter.Width = _linkWidth;
            return linkCompanyFilter;
        }

        private Controls.Filter.CaseCategoryFilterLink CreateCategoryFilter()
        {
            var linkCategoryFilter = new Controls.Filter.CaseCategoryFilterLink();
            linkCategoryFilter.FilterChanged += (a, c) =>
            {
                _filter.CategoryId = linkCategoryFilter.CategoryId;
                RequeryGrid();
            };
            linkCategoryFilter.Width = _linkWidth;
            return linkCategoryFilter;
        }

        private Controls.Filter.FeePolicyFilterLink CreateFeePolicyFilter()
        {
            var linkFeePolicyFilter = new Controls.Filter.FeePolicyFilterLink();
            linkFeePolicyFilter.FilterChanged += (a, c) =>
            {
                _filter.FeePolicyId = linkFeePolicyFilter.FeePolicyId;
                RequeryGrid();
            };
            linkFeePolicyFilter.Width = _linkWidth;
            return linkFeePolicyFilter;
        }        

        private void OnGridRowDoubleClicked(object sender, GridClickedEventArgs e)
        {
            CaseCommands.EditCase(e.DataId);
        }

        /// <summary>
        /// Has an empty body, so this tab does nothing on that tick; selection updates arrive
        /// through OnGridDelayedSelectionChanged instead.
        /// </summary>
        protected override void OnSelectionChangedTimerTick(object sender, EventArgs e)
        {

        }
        
        /// <summary>
        /// Subscribed to the grid's delayed selection event in InitializeComponent; both methods it
        /// calls move to the UI thread themselves.
        /// </summary>
        private void OnGridDelayedSelectionChanged(object sender, EventArgs e)
        {
            UpdateTaskBoxes();
            RenderSummary();
        }

        /// <summary>
        /// Relabels and enables the tasks to match the current selection, reposting itself with
        /// BeginInvoke when called off the UI thread.
        /// </summary>
        private void UpdateTaskBoxes()
        {
            if (_taskBox == null) return;
            if (_newGrid == null) return;

            if (_taskBox.InvokeRequired)
            {
                _taskBox.BeginInvoke((MethodInvoker)UpdateTaskBoxes);
                return;
            }

            int rowCount = _newGrid.SelectedRowCount();
            // The labels follow the count; for example, 3 selected rows give "3 dossiers bewerken"
            // and 1 gives "Dossier bewerken".
            string onSelectionCaseWord = rowCount == 1 ? "Dossier" : string.Format("{0} dossiers", rowCount);

            _taskBox[_taskEditCase].Text = onSelectionCaseWord + " bewerken";
            _taskBox[_taskPrintCoverPage].Text = rowCount == 1 ? "Open voorblad" : "Open " + rowCount + " voorbladen";
            _taskBox[_taskCloseCase].Text = onSelectionCaseWord + " sluiten";
            _taskBox[_taskArchiveCase].Text = onSelectionCaseWord + " archiveren";
            _taskBox[_taskReopenCase].Text = onSelectionCaseWord + " herleven";

            bool singleCaseSelected = (rowCount == 1);
            bool caseSelected = (rowCount >= 1);

            EnableTask(_taskEditCase, caseSelected);
            EnableTask(_taskCreateLetter, singleCaseSelected);
            EnableTask(_taskPrintCoverPage, caseSelected);
            EnableTask(_taskPrintRelaas, caseSelected);

            EnableTask(_taskCreateTag, caseSelected);
            EnableTask(_taskOpenFolder, caseSelected);
            EnableTask(_taskSendEmail, singleCaseSelected);

            // The phases of the selected lines decide the phase tasks: close needs no OnHold and
            // no Archived case, archive needs no Archived case, and reopen needs no Active case.
            // For one Active and one OnHold case, close and reopen are disabled and archive stays
            // enabled.
            var caseIds = from c in _newGrid.GetSelectedLines<CaseGridLineDataModel>()
                          select c.CasePhase;

            var uniqueIds = caseIds.Distinct();

            EnableTask(_taskCloseCase, caseSelected && 
                                                    !uniqueIds.Contains((int)CasePhase.OnHold) &&
                                                    !uniqueIds.Contains((int)CasePhase.Archived));
            EnableTask(_taskArchiveCase, caseSelected && !uniqueIds.Contains((int)CasePhase.Archived));
            EnableTask(_taskReopenCase, caseSelected && !uniqueIds.Contains((int)CasePhase.Active));

            // Invoice and time entry both need exactly one selected case that is not Archived.
            EnableTask(_taskCreateInvoice, singleCaseSelected && !uniqueIds.Contains((int)CasePhase.Archived));
            EnableTask(_taskCreateActivity, singleCaseSelected && !uniqueIds.Contains((int)CasePhase.Archived));
        }

        /// <summary>
        /// Redraws the summary for the selected case. It returns early before setup, while hidden
        /// or when a part is missing, and posts itself to the UI thread if needed.
        /// </summary>
        private void RenderSummary()
        {
            try
            {
                if (!_initialized || _summaryGroup == null || _newGrid == null || !Visible) return;

                if (_summaryGroup.InvokeRequired)
                {
                    _summaryGroup.BeginInvoke((MethodInvoker)RenderSummary);
                    return;
                }

                var caseId = _newGrid.GetSelectedRowId();
                // Skips a repeat for the same id within two seconds. For example, if case A
                // renders at 10:00:00, a new event for A at 10:00:01 is skipped, and one at
                // 10:00:03 renders again.
                if (caseId == _lastSelectedCaseId && DateTime.Now.Subtract(_lastSummaryUpdate).TotalSeconds < 2)
                    return;

                _lastSummaryUpdate = DateTime.Now;
                _lastSelectedCaseId = caseId;

                _summaryGroup.Clear();
                // An empty id covers both no selection and several selected rows; the row count
                // decides which message is shown.
                if (caseId == Guid.Empty)
                {
                    var rowCount = _newGrid.GetSelectedRowIds().Count();
                    if (rowCount > 1)
                        _summaryGroup.AddBoldLabel(string.Format("{0} dossiers geselecteerd.", rowCount));
                    else
                        _summaryGroup.AddBoldLabel("Geen dossier geselecteerd.");

                    return;
                }

                // For a single case, the id is handed to _defRenderSummary, which renders the
                // summary.
                _defRenderSummary.CaseId = caseId;
                _defRenderSummary.RenderSummary();         
            }
            catch (System.InvalidOperationException ex)
            {
                // An InvalidOperationException is only written to the console, so the summary can
                // be left cleared.
                System.Console.WriteLine(ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                // Logs the thread id on every exit, early returns included.
                System.Console.WriteLine(Thread.CurrentThread.ManagedThreadId + ": RenderSummary: Exit");
            }
        }        

        /// <summary>
        /// Exposes the shared _filter to the base tab.
        /// </summary>
        protected override Norlania.DataAccess.AbstractClasses.IDataFilter DataFilter
        {
            get { return _filter; }
        }
    
        /// <summary>
        /// Points the client filter at the given client and resets the employee, phase, type and
        /// fee policy links to their default state; the company, category and tag filters keep
        /// their values. Does nothing before the filter box is built at first paint.
        /// </summary>
        public void SetCaseFilterState(Guid clientId)
        {
            if (_linkClientFilter == null) return;
            _linkClientFilter.SetFilterState(clientId.ToString());
            _employeeFilterLink?.SetFilterState(EmployeeFilterLink.DEFAULT_STATE);
            _casePhaseFilter?.SetFilterState(CasePhaseFilter.DEFAULT_STATE);
            _caseSortFilter?.SetFilterState(CaseSortFilter.DEFAULT_STATE);
            _linkFeePolicyFilter?.SetFilterState(FeePolicyFilterLink.DEFAULT_STATE);
        }
    }
}
