/*
 * Builds and runs a modal-style settings window: a left-hand tree groups settings pages, and the
 * pane on the right shows whichever page is selected. Each page is an ISettingPanel object,
 * created when the tree is built and stored in its node's Tag. When the user moves to another
 * page, or closes the form with the save button, Escape or the window's close box, the page
 * currently shown is validated and saved first. If validation fails, the current page stays open
 * and closing is cancelled. Which pages exist depends on whether the current user has full
 * permissions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZenvaVex.Forms.SettingsGui.Activities;
using ZenvaVex.Forms.SettingsGui.APISettings;
using ZenvaVex.Forms.SettingsGui.Advanced;
using ZenvaVex.Forms.SettingsGui.Agenda;
using ZenvaVex.Forms.SettingsGui.Cases;
using ZenvaVex.Forms.SettingsGui.Clients;
using ZenvaVex.Forms.SettingsGui.Disbursements;
using ZenvaVex.Forms.SettingsGui.Documents;
using ZenvaVex.Forms.SettingsGui.Invoices;
using ZenvaVex.Forms.SettingsGui.OfficeSettings;
using ZenvaVex.Forms.SettingsGui.Reminders;
using ZenvaVex.Forms.SettingsGui.Reports;
using ZenvaVex.Forms.SettingsGui.UserSettings;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using Norlania.GUI;
using VS2005ToolBox;

namespace ZenvaVex.Forms.SettingsGui
{
    public class SettingsForm : UriosForm
    {
        #region Fields

        /// <summary>
        /// Tree of groups and pages; only second-level nodes carry a settings page in Tag,
        /// top-level nodes only group them.
        /// </summary>
        private ToolBox _navigationBar;
        private OkButton _buttonSave;
        /// <summary>
        /// The page now shown on the right, or null when none is; it is the only page that
        /// SaveCurrentSettingsPanel validates and saves.
        /// </summary>
        private ISettingPanel _currentSettingsPanel;
        /// <summary>
        /// Read once from MainForm.Instance while the form is being constructed, so
        /// MainForm.Instance must already exist then, and a permission change later has no effect
        /// on an open form.
        /// </summary>
        private bool _hasAllRights = MainForm.Instance.CurrentUserPermissions == LawyerPermission.Full;
        private Panel _panelHead;
        private Label _labelHead;

        #endregion Fields

        /// <summary>
        /// Only sets window properties here; all child controls are built in OnCreateControl.
        /// </summary>
        public SettingsForm()
        {
            // At a scale where DpiAwareX/DpiAwareY return their input, the client area is 1000 by
            // 700, and the layout figures in the comments below assume that.
            ClientSize = new Size(DpiAwareX(1000), DpiAwareY(700));

            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            Name = "SettingsForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Instellingen wijzigen";
            // KeyPreview lets the form see Escape in OnSettingsFormKeyDown even when a child
            // control inside a settings page has focus.
            KeyPreview = true;
            KeyDown += OnSettingsFormKeyDown;
        }

        #region Overridden Form events

        /// <summary>
        /// Builds the tree, header and save button once the form's handle exists, so ClientSize is
        /// the final DPI-scaled size when positions are computed from it.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            UseWaitCursor = true;

            #region Navigation

            // Click opens pages chosen with the mouse; AfterSelect covers selection changes made
            // without a mouse button held, such as the arrow keys.
            _navigationBar = new ToolBox();
            _navigationBar.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            _navigationBar.Click += OnNavigationButtonActivate;
            _navigationBar.AfterSelect += OnNavigationAfterSelect;
            _navigationBar.ItemHeight = DpiAwareY(20);
            _navigationBar.Width = DpiAwareX(180);
            // Node ImageIndex values used below are positions in this list, so changing the order
            // of CreateImageList changes every icon.
            _navigationBar.ImageList = CreateImageList();
            _navigationBar.Dock = DockStyle.Left;
            // Kept in a local so this group can be expanded at the end, after the tree is part of
            // the form.
            CombinedTreeNode officeNode = CreateOfficeNavigationNode();
            _navigationBar.Nodes.Add(officeNode);
            _navigationBar.Nodes.Add(CreateUserInputNavigationNode());

            _navigationBar.Nodes.Add(CreateClientsNavigationNode());
            _navigationBar.Nodes.Add(CreateCasesNavigationNode());
            _navigationBar.Nodes.Add(CreateActivitiesNavigationNode());
            _navigationBar.Nodes.Add(CreateDisbursementsNavigationNode());
            _navigationBar.Nodes.Add(CreateInvoicesNavigationNode());
            _navigationBar.Nodes.Add(CreateReminderNavigationNode());
            _navigationBar.Nodes.Add(CreateAgendaNavigationNode());
            _navigationBar.Nodes.Add(CreateDocumentManagementNode());
            _navigationBar.Nodes.Add(CreateOfficeReportFont());
            _navigationBar.Nodes.Add(CreateApiNode());
            _navigationBar.Nodes.Add(CreateAdvancedNode());
            // The whole tree is expanded and then collapsed, so it starts with every group closed
            // before the office group is opened below.
            _navigationBar.ExpandAll();
            _navigationBar.CollapseAll();
            #endregion Navigation

            _buttonSave = new OkButton();
            _buttonSave.Text = "Opslaan en Sluiten";
            _buttonSave.TextImageRelation = TextImageRelation.ImageBeforeText;
            _buttonSave.TextAlign = ContentAlignment.MiddleCenter;
            _buttonSave.Width = DpiAwareX(200);
            _buttonSave.Click += OnSaveClick;

            _panelHead = new Panel();
            _panelHead.BackColor = Global.NeutralColor;
            // The tree is not yet inside the form, so its Right is its Left of 0 plus its width:
            // 1000 - 180 leaves a header 820 wide, starting at x = 180.
            _panelHead.Width = ClientSize.Width - _navigationBar.Right;
            _panelHead.Left = _navigationBar.Right;
            _panelHead.Height = DpiAwareY(44);  // A more stable value (muliple of 11)
            _panelHead.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            _labelHead = new Label();
            _labelHead.Text = "Instellingen wijzigen";
            _labelHead.Font = MetroFonts.Header;
            _labelHead.Left = DpiAwareX(12);
            _labelHead.Top = DpiAwareY(5);
            _labelHead.AutoSize = true;
            _labelHead.UseMnemonic = false;
            _panelHead.Controls.Add(_labelHead);

            // Placed from the bottom-right corner: top at 700 - 35 = 665, left at 1000 - 200 - 10
            // = 790; the anchor keeps that distance when the window is resized.
            _buttonSave.Top = ClientSize.Height - DpiAwareY(35);
            _buttonSave.Left = ClientSize.Width - _buttonSave.Width - DpiAwareX(10);
            _buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(_navigationBar);
            Controls.Add(_panelHead);
            Controls.Add(_buttonSave);

            // Expanded only after the tree is in Controls, so the office group is the one group
            // open when the window first appears.
            officeNode.Expand();
            UseWaitCursor = false;
        }

        /// <summary>
        /// Control.MouseButtons reports which buttons are held right now, so a selection made by
        /// mouse is not opened twice.
        /// </summary>
        private void OnNavigationAfterSelect(object sender, TreeViewEventArgs e)
        {
            // The toolbox selects a clicked node on mouse down, and Click then opens its page.
            if (Control.MouseButtons == MouseButtons.None)
            {
                OnNavigationButtonActivate(sender, null);
            }
        }

        /// <summary>
        /// A close made by any route passes through here; if the shown page fails validation, the
        /// close is cancelled and the form stays open with that page.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!SaveCurrentSettingsPanel())
            {
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }

        #endregion Overridden Form events

        #region Gui objects

        /// <summary>
        /// Saving is not done here: Close raises OnClosing, which validates and saves the current
        /// page.
        /// </summary>
        private void OnSaveClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Pages inside _hasAllRights blocks exist only for users with full permission; employees
        /// and license appear for every user.
        /// </summary>
        private CombinedTreeNode CreateOfficeNavigationNode()
        {
            CombinedTreeNode officeNode = CreateNode("Kantoor");

            if (_hasAllRights)
            {
                // Every page object is created here, when the tree is built, even if the user
                // never opens it.
                officeNode.Nodes.Add(CreateSubNode("Naam en adres", 0, new OfficeSettings.AddressSettings()));
            }
            officeNode.Nodes.Add(CreateSubNode("Medewerkers", 1, new OfficeSettings.EmployeeSettings()));

            if (_hasAllRights)
            {
                officeNode.Nodes.Add(CreateSubNode("Tariefbeleid", 2, new OfficeSettings.FeePolicySettings()));
                officeNode.Nodes.Add(CreateSubNode("Rechtsvorm", 3, new OfficeSettings.StructureSettings()));
                officeNode.Nodes.Add(CreateSubNode("Nummering", 4, new OfficeSettings.NumberSettings()));
            }

            officeNode.Nodes.Add(CreateSubNode("Licentie", 5, new OfficeSettings.LicenseSettings()));

            if (_hasAllRights)
            {
                // Image index 7 is the eighth entry in CreateImageList; index 6 is skipped in this
                // group.
                officeNode.Nodes.Add(CreateSubNode("Modules", 7, new OfficeSettings.ModulesSettings()));
            }
            return officeNode;
        }

        private CombinedTreeNode CreateOfficeReportFont()
        {
            CombinedTreeNode reportOffice = CreateNode("Managementrapporten");
            reportOffice.Nodes.Add(CreateSubNode("Opmaak", 9, new ReportSettings()));
            return reportOffice;
        }

        /// <summary>
        /// Without full rights this group holds only the print page.
        /// </summary>
        private CombinedTreeNode CreateUserInputNavigationNode()
        {
            CombinedTreeNode userInputNode = CreateNode("Gebruiksinstellingen");
            if (_hasAllRights)
            {
                userInputNode.Nodes.Add(CreateSubNode("Labels", 20, new TagSettings()));
            }
            userInputNode.Nodes.Add(CreateSubNode("Afdrukken", 8, new PrintSettings()));

            return userInputNode;
        }

        /// <summary>
        /// Every page here needs full rights, so for other users this group is added with no pages;
        /// clicking it shows nothing.
        /// </summary>
        private CombinedTreeNode CreateClientsNavigationNode()
        {
            CombinedTreeNode clientsNode = CreateNode("Relaties");
            clientsNode.BackColor = Global.ClientColor;
            if (_hasAllRights)
            {
                clientsNode.Nodes.Add(CreateSubNode("Rollen", 20, new Clients.ClientRoleSettings()));
                clientsNode.Nodes.Add(CreateSubNode("Categorieën", 20, new ClientCategorySettings()));
                clientsNode.Nodes.Add(CreateSubNode("Extra velden", 21, new ClientExtraFieldsSettings()));
            }
            return clientsNode;
        }

        private CombinedTreeNode CreateCasesNavigationNode()
        {
            CombinedTreeNode casesNode = CreateNode("Dossiers");
            casesNode.BackColor = Global.CaseColor;
            if (_hasAllRights)
            {
                casesNode.Nodes.Add(CreateSubNode("Invoeren", 22, new Cases.InputSettings()));
                casesNode.Nodes.Add(CreateSubNode("Categorieën", 20, new CaseCategorySettings()));
                casesNode.Nodes.Add(CreateSubNode("Extra fasen", 20, new CasePhaseSettings()));
                casesNode.Nodes.Add(CreateSubNode("Extra velden", 21, new ExtraFieldsSettings()));
            }
            return casesNode;
        }

        /// <summary>
        /// The abbreviation and stopwatch pages appear for every user; only the time-unit page
        /// needs full rights.
        /// </summary>
        private CombinedTreeNode CreateActivitiesNavigationNode()
        {
            CombinedTreeNode activitiesNode = CreateNode("Tijdregels");
            activitiesNode.BackColor = Global.ActivityColor;
            activitiesNode.Nodes.Add(CreateSubNode("Afkortingen", 6, new ActivityAbbreviationSettings()));
            if (_hasAllRights)
            {
                activitiesNode.Nodes.Add(CreateSubNode("Tijdseenheden", 23, new TimeNotation()));
            }
            activitiesNode.Nodes.Add(CreateSubNode("Stopwatch", 23, new StopwatchSettings()));
            return activitiesNode;
        }

        private CombinedTreeNode CreateDisbursementsNavigationNode()
        {
            CombinedTreeNode disbursementsNode = CreateNode("Verschotten");
            disbursementsNode.BackColor = Global.DisbursementColor;
            disbursementsNode.Nodes.Add(CreateSubNode("Afkortingen", 6,
                new DisbursementAbbreviationSettings()));
            return disbursementsNode;
        }

        private CombinedTreeNode CreateReportTextNode()
        {
            CombinedTreeNode reportNode = CreateNode("Managementrapporten");
            reportNode.Nodes.Add(CreateSubNode("Opmaak", 9, new ReportSettings()));
            return reportNode;
        }

        /// <summary>
        /// The whole group needs full rights; the Ledes page also needs the Ledes module switched
        /// on in Configuration.Instance.
        /// </summary>
        private CombinedTreeNode CreateInvoicesNavigationNode()
        {
            CombinedTreeNode invoicesNode = CreateNode("Declaraties");
            invoicesNode.BackColor = Global.InvoiceColor;
            if (_hasAllRights)
            {
                invoicesNode.Nodes.Add(CreateSubNode("Opmaak", 9, new InvoiceLayoutSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Specificatie", 10,
                    new SpecificationLayoutSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Kopteksten", 24, new InvoiceHeaderSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Standaard teksten", 25,
                    new InvoiceTextSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Btw", 12,
                    new VatSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Insolventies", 22,
                    new InsolvencySettings()));
                invoicesNode.Nodes.Add(CreateSubNode("E-factuur", 26,
                    new ElectronicBillingSettings()));
                if (Configuration.Instance.ModuleLedes)
                {
                    invoicesNode.Nodes.Add(CreateSubNode("Ledes", 26,
                        new LedesSettings()));
                }
            }
            return invoicesNode;
        }

        private CombinedTreeNode CreateReminderNavigationNode()
        {
            CombinedTreeNode reminderNode = CreateNode("Herinnering");
            reminderNode.BackColor = Global.ReminderColor;

            if (_hasAllRights)
            {
                reminderNode.Nodes.Add(CreateSubNode("Opmaak", 9, new ReminderLayoutSettings()));
                reminderNode.Nodes.Add(CreateSubNode("Kopteksten", 24, new ReminderHeaderSettings()));
                reminderNode.Nodes.Add(CreateSubNode("Standaard teksten", 25,
                    new ReminderTextSettings()));
                reminderNode.Nodes.Add(CreateSubNode("Termijnen en kosten", 2, new ReminderCostsSettings()));
                reminderNode.Nodes.Add(CreateSubNode("E-herinnering", 26, new ElectronicReminderSettings()));
            }
            return reminderNode;
        }

        private CombinedTreeNode CreateAgendaNavigationNode()
        {
            CombinedTreeNode systemSettings = CreateNode("Termijnen & Agenda");
            systemSettings.BackColor = Global.DeadlineColor;
            systemSettings.Nodes.Add(CreateSubNode("Afkortingen", 6, new AgendaTasksSettings()));
            // Groups built without a _hasAllRights check show their pages to every user.
            systemSettings.Nodes.Add(CreateSubNode("Urios Vandaag", 37, new TodaySettings()));           
            systemSettings.Nodes.Add(CreateSubNode("Agenda instellingen", 36, new AgendaSettings()));

            return systemSettings;
        }

        /// <summary>
        /// Full rights are needed for every page in this group except the last one.
        /// </summary>
        private CombinedTreeNode CreateDocumentManagementNode()
        {
            CombinedTreeNode invoicesNode = CreateNode("Documentenbeheer");
            if (_hasAllRights)
            {
                invoicesNode.Nodes.Add(CreateSubNode("Dossiermappen", 19,
                    new LetterSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Word-sjablonen", 18,
                    new WordTemplatesSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("E-mailsjablonen", 32,
                    new EmailTemplatesSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Submappen", 34,
                    new SubfoldersSettings()));
                invoicesNode.Nodes.Add(CreateSubNode("Declaraties en herinneringen", 33,
                    new InvoiceAndReminderSettings()));
            }
            invoicesNode.Nodes.Add(CreateSubNode("Outlook Add-In", 35,
                new OutlookAddInSettings()));
            return invoicesNode;
        }

        private CombinedTreeNode CreateAdvancedNode()
        {
            CombinedTreeNode advancedNode = CreateNode("Geavanceerd");

            if (_hasAllRights)
            {
                // The server page is created with ShowServerVersion set, so the Server page in
                // this tree shows the server version.
                advancedNode.Nodes.Add(CreateSubNode("Server", 15, new ServerSettings
                {
                    ShowServerVersion = true
                }));
                advancedNode.Nodes.Add(CreateSubNode("Database", 16,
                    new DatabaseSettings()));
                advancedNode.Nodes.Add(CreateSubNode("E-mail", 26, new EMailSettings()));
                advancedNode.Nodes.Add(CreateSubNode("Overige", 22, new OtherSettings()));
            }
            // The log and version pages are listed for every user, after any pages limited to full
            // rights.
            advancedNode.Nodes.Add(CreateSubNode("Log", 20, new LogSettings()));
            advancedNode.Nodes.Add(CreateSubNode("Versie", 27, new CopyrightNotice()));

            return advancedNode;
        }

        /// <summary>
        /// The accounting, payment and other linking pages need full rights; the VoIP page does
        /// not.
        /// </summary>
        private CombinedTreeNode CreateApiNode()
        {
            CombinedTreeNode apiNode = CreateNode("Koppelingen");

            if (_hasAllRights)
            {
                apiNode.Nodes.Add(CreateSubNode("Boekhouding", 14, new AccountingSettings()));      
            }

            apiNode.Nodes.Add(CreateSubNode("VoIP", 17, new ViaVoipSettings()));

            if (_hasAllRights)
            {
                apiNode.Nodes.Add(CreateSubNode("iDEAL", 28, new IdealSettings()));
                apiNode.Nodes.Add(CreateSubNode("Split-Online Alimentatie", 29, new SplitOnlineSettings()));
                apiNode.Nodes.Add(CreateSubNode("eVerbinding", 26, new EConnectSettings()));
                apiNode.Nodes.Add(CreateSubNode("Yuki", 30, new YukiApiSettings()));
            }

            return apiNode;
        }

        /// <summary>
        /// Turns a page object into a tree node; OnNavigationButtonActivate later finds the page
        /// again through Tag.
        /// </summary>
        private CombinedTreeNode CreateSubNode(string text, int imageIndex, ISettingPanel settingsPanel)
        {
            var node = new CombinedTreeNode();
            node.Text = text;
            node.ImageIndex = imageIndex;
            // Setting the same index for the selected state keeps the icon unchanged when the node
            // is selected.
            node.SelectedImageIndex = imageIndex;
            node.Tag = settingsPanel;
            return node;
        }

        /// <summary>
        /// Group nodes get no Tag and no image index, so selecting one opens no page.
        /// </summary>
        private CombinedTreeNode CreateNode(string text)
        {
            var node = new CombinedTreeNode();
            node.Text = text;
            return node;
        }

        #endregion Gui objects

        #region Events

        /// <summary>
        /// Switches pages in a fixed order: save the old page, hide it, then show the new one; a
        /// failed save stops the switch before anything is hidden.
        /// </summary>
        private void OnNavigationButtonActivate(object sender, EventArgs e)
        {
            try
            {
                // The finally block resets the wait cursor on every exit, including the early
                // returns below.
                UseWaitCursor = true;
                if (_currentSettingsPanel != null)
                {
                    // If validation fails, the old page stays visible and stays current, so the
                    // user can correct it.
                    if (!SaveCurrentSettingsPanel())
                    {
                        return;
                    }
                    // Hidden, not removed: the control stays in Controls, so returning to this
                    // page later keeps its state and skips the layout step.
                    _currentSettingsPanel.Panel.Visible = false;
                    _currentSettingsPanel = null;
                }

                // A group node or an empty selection ends here, leaving no page shown, since the
                // previous page was already hidden above.
                if (_navigationBar.SelectedNode == null || _navigationBar.SelectedNode.Tag == null)
                {
                    return;
                }
                var settings = _navigationBar.SelectedNode.Tag as ISettingPanel;
                if (settings == null)
                {
                    return;
                }

                // Layout and adding to the form happen only on the first visit to a page.
                if (!Controls.Contains(settings.Panel))
                {
                    // With a 44-high header the page starts at y = 44 + 15 = 59 and at x = 180 +
                    // 15 = 195.
                    settings.Panel.Top = _panelHead.Bottom + DpiAwareY(15);
                    settings.Panel.Left = _navigationBar.Right + DpiAwareX(15);
                    settings.Panel.Width = ClientSize.Width - settings.Panel.Left - _x10;
                    // 700 - 44 - 60 = 596 high, so the page ends at y = 655, above the save button
                    // at 665.
                    settings.Panel.Height = ClientSize.Height - _panelHead.Height - DpiAwareY(60);
                    settings.Panel.Anchor =
                        AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    Controls.Add(settings.Panel);
                }

                settings.Panel.Visible = true;
                _currentSettingsPanel = settings;

                // Only nodes with a Tag get this far, and those are second-level nodes, so Parent
                // is their group and the heading reads group > page.
                _labelHead.Text = _navigationBar.SelectedNode.Parent.Text + " > "
                    + _navigationBar.SelectedNode.Text;
                _labelHead.Refresh();
            }
            finally
            {

                UseWaitCursor = false;
            }
        }

        #endregion Events

        #region Other

        /// <summary>
        /// Returns true when there is nothing to save or the page was validated and saved, and
        /// false when the user must stay on the page; both navigation and closing rely on this
        /// result.
        /// </summary>
        private bool SaveCurrentSettingsPanel()
        {
            if (_currentSettingsPanel == null)
            {
                return true;
            }

            UseWaitCursor = true;
            var dv = new DataValidation();
            // The page adds its problems to dv; nothing is written until ShowMessages has been
            // checked.
            _currentSettingsPanel.Validate(dv);
            // The wait cursor is turned off before ShowMessages so any message shown to the user
            // is not under a busy cursor.
            UseWaitCursor = false;
            // A true result from ShowMessages lets the save go ahead; false keeps the current page
            // open without saving.
            if (dv.ShowMessages())
            {
                UseWaitCursor = true;
                _currentSettingsPanel.Save();
                UseWaitCursor = false;
                return true;
            }
            else
            {

                return false;
            }
        }

        /// <summary>
        /// The order of this list is the meaning of every ImageIndex passed to CreateSubNode: index
        /// 0 is building, 1 is user_gray, 20 is tag_blue_edit, 26 is email.
        /// </summary>
        private static ImageList CreateImageList()
        {
            // A new list is made on each call, and the tree built in OnCreateControl keeps the one
            // it receives.
            return new ImageList()
            {
                TransparentColor = Color.Transparent,
                Images =
            {
                Properties.Resources.building,
                Properties.Resources.user_gray,
                Properties.Resources.money,
                Properties.Resources.chart_organisation,
                Properties.Resources.text_list_numbers,
                Properties.Resources.script_key,
                Properties.Resources.keyboard,
                Properties.Resources.bricks,
                Properties.Resources.printer,
                Properties.Resources.page_white_paint,
                Properties.Resources.table,
                Properties.Resources.page_white_edit,
                Properties.Resources.coins,
                Properties.Resources.page_white,
                Properties.Resources.book,
                Properties.Resources.server,
                Properties.Resources.database,
                Properties.Resources.telephone_key,
                Properties.Resources.page_word,
                Properties.Resources.folder_page_white,
                Properties.Resources.tag_blue_edit,
                Properties.Resources.textfield_add,
                Properties.Resources.table_gear,
                Properties.Resources.time,
                Properties.Resources.text_head,
                Properties.Resources.text_signature,
                Properties.Resources.email,
                Properties.Resources.copyright,
                Properties.Resources.ideal,
                Properties.Resources.split_online,
                Properties.Resources.yuki,
                Properties.Resources.ExactOnline,
                Properties.Resources.email_go,
                Properties.Resources.page_white_acrobat,
                Properties.Resources.folder_brick,
                Properties.Resources.email_link,
                Properties.Resources.calendar,
                Properties.Resources.tab_add
            }
            };
        }

        #endregion Other

        #region Key handling

        /// <summary>
        /// Escape goes through Close, so it saves the current page the same way as the save button,
        /// and a failed validation keeps the form open.
        /// </summary>
        private void OnSettingsFormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        #endregion Key handling
    }
}
