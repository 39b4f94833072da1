using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ReportGui;
using ZenvaVex.Tabs;

namespace ZenvaVex
{
    /// <summary>
    /// The main window: a menu, one tab per part of the program (the cockpit first) and a status
    /// line with the employee and the database. One instance per run.
    /// </summary>
    internal class MainForm : UriosForm
    {
        private static MainForm _instance;

        private readonly MenuStrip _menu = new MenuStrip();
        private readonly TabControl _tabs = new TabControl();
        private readonly ToolStripStatusLabel _statusEmployee = new ToolStripStatusLabel();
        private Employee _employee;
        private int _hourglassCount;

        public static MainForm Instance => _instance == null || _instance.IsDisposed ? (_instance = new MainForm()) : _instance;

        private MainForm()
        {
            Text = "Urios";
            Icon = Properties.Resources.zenvavex;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(DpiAwareX(1200), DpiAwareY(760));
            MinimumSize = new Size(DpiAwareX(800), DpiAwareY(500));

            _tabs.Dock = DockStyle.Fill;
            _tabs.DrawMode = TabDrawMode.OwnerDrawFixed;
            _tabs.SizeMode = TabSizeMode.Fixed;
            _tabs.ItemSize = new Size(_x100 + _x25, _y25);
            _tabs.DrawItem += OnTabsDrawItem;

            var status = new StatusStrip();
            status.Items.Add(_statusEmployee);
            status.Items.Add(new ToolStripStatusLabel(LocalConfig.Instance.Database) { Spring = true, TextAlign = ContentAlignment.MiddleRight });

            CreateMenu();

            Controls.Add(_tabs);
            Controls.Add(status);
            Controls.Add(_menu);
            MainMenuStrip = _menu;
        }

        /// <summary>The tabs are made when the window is first shown, after the database and the employee are known.</summary>
        protected override void OnLoad(EventArgs e)
        {
            if (_employee == null)
                Employee = DefaultEmployee();
            if (_tabs.TabCount == 0)
                CreateTabs();
            base.OnLoad(e);
        }

        /// <summary>
        /// The logged-in (or default) employee; setting it also sets the user's rights. Without a login
        /// or a default employee ("(geen)", or a fresh start) it is the one DefaultEmployee gives, looked
        /// for again while the office has no employee stored.
        /// </summary>
        public Employee Employee
        {
            get => _employee == null || _employee.IsNew ? (Employee = DefaultEmployee()) : _employee;
            set
            {
                _employee = value;
                CurrentUserPermissions = value?.UserRights ?? LawyerPermission.AllRights;
                _statusEmployee.Text = value == null ? string.Empty : "Medewerker: " + value.FullName;
            }
        }

        /// <summary>
        /// The employee the program goes by when nobody logged in: the default employee of the settings,
        /// else the office's first active employee; on a fresh database, which has none, an employee named
        /// after the user that is not stored (employees are entered in the settings, under the licence's
        /// number of employees).
        /// </summary>
        private static Employee DefaultEmployee()
        {
            Guid id = Configuration.Instance.GetSettingAsGUID("DefEmployee", Guid.Empty);
            if (id != Guid.Empty)
                return new Employee(id);
            var employees = new EmployeeList();
            employees.ReadActiveEmployees();
            return employees.OrderBy(e => e.FullName).FirstOrDefault() ?? new Employee { FullName = Environment.UserName };
        }

        public LawyerPermission CurrentUserPermissions { get; private set; } = LawyerPermission.AllRights;

        /// <summary>Users with rights on their own invoices and reminders only see their own financial figures.</summary>
        public bool OnlyOwnFinancialInformation => CurrentUserPermissions == LawyerPermission.AllPermissionOwnInvoicesReminders;

        /// <summary>
        /// Who may send invoices, by the office structure: every company, every active lawyer
        /// (only the user himself when he sees only his own financial figures), or the office.
        /// </summary>
        public List<ILetterSender> GetInvoiceSenders()
        {
            switch (Configuration.Instance.GetCompanyStructure())
            {
                case Configuration.CompanyStructure.Companies:
                    var companies = new CompanyList();
                    companies.ReadAll();
                    return companies.Cast<ILetterSender>().ToList();
                case Configuration.CompanyStructure.OfficePerLawyer:
                    var employees = new EmployeeList();
                    employees.ReadActiveEmployees();
                    return employees.Where(employee => !OnlyOwnFinancialInformation || employee.Id == Employee?.Id)
                                    .Select(employee => LetterSender.For(Guid.Empty, employee.Id)).ToList();
                default:
                    return new List<ILetterSender> { LetterSender.Office };
            }
        }

        /// <summary>Set at start when the licence has expired: nothing new may be entered.</summary>
        public bool ReadOnlyMode { get; set; }

        /// <summary>The tabs of the window and their captions, in their order.</summary>
        public IEnumerable<Control> TabItems => _tabs.TabPages.Cast<TabPage>().Select(page => page.Controls[0]);

        public IEnumerable<string> TabCaptions => _tabs.TabPages.Cast<TabPage>().Select(page => page.Text);

        /// <summary>Shows the wait cursor until every SetHourglass has had its ReleaseHourglass; callable from any thread.</summary>
        public void SetHourglass()
        {
            if (Interlocked.Increment(ref _hourglassCount) == 1)
                SetWaitCursor(true);
        }

        public void ReleaseHourglass()
        {
            int count = Interlocked.Decrement(ref _hourglassCount);
            if (count < 0)
                Interlocked.Exchange(ref _hourglassCount, 0);
            if (count <= 0)
                SetWaitCursor(false);
        }

        private void SetWaitCursor(bool wait)
        {
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke(new Action(() => SetWaitCursor(wait)));
                return;
            }
            UseWaitCursor = wait;
            Cursor.Current = wait ? Cursors.WaitCursor : Cursors.Default;
        }

        private void AddTab(string text, Control tab)
        {
            var page = new TabPage(text) { BackColor = tab.BackColor };
            tab.Dock = DockStyle.Fill;
            page.Controls.Add(tab);
            _tabs.TabPages.Add(page);
        }

        private void AddTab(ITabItem tab) => AddTab(tab.Text, (Control)tab);

        /// <summary>Selects the tab of the given type and returns it; null when the window has none.</summary>
        private T SelectTab<T>() where T : Control
        {
            foreach (TabPage page in _tabs.TabPages)
            {
                if (page.Controls.Count > 0 && page.Controls[0] is T tab)
                {
                    _tabs.SelectedTab = page;
                    // A tab builds its controls on its first paint; painting now lets the caller set its filters at once.
                    tab.Refresh();
                    return tab;
                }
            }
            return null;
        }

        /// <summary>Shows the activities of a case (billed or not) on their tab.</summary>
        public void SelectActivitiesTab(CaseGuidAndIsBilled caseAndBilled) => SelectTab<ActivitiesTab>()?.SetCaseFilterState(caseAndBilled);

        /// <summary>Shows the disbursements of a case (billed or not) on their tab.</summary>
        public void SelectDisbursementsTab(CaseGuidAndIsBilled caseAndBilled) => SelectTab<DisbursementsTab>()?.SetCaseFilterState(caseAndBilled);

        /// <summary>Shows the cases of a relation on their tab.</summary>
        public void SelectCasesTab(Guid clientId) => SelectTab<CasesTab>()?.SetCaseFilterState(clientId);

        private void CreateTabs()
        {
            AddTab("Cockpit", CreateCockpit());
            AddTab(new ClientsTab());
            AddTab(new CasesTab());
            AddTab(new AgendaTab());
            AddTab(new WeekAgendaTab());
            AddTab(new ActivitiesTab());
            AddTab(new DisbursementsTab());
            AddTab(new InvoicesTab());
        }

        /// <summary>The cockpit: today's open balance and invoices to remind, per invoice sender.</summary>
        private CockpitTab CreateCockpit()
        {
            var cockpit = new CockpitTab { BackColor = Global.NeutralColor };
            var senders = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            foreach (ILetterSender sender in GetInvoiceSenders())
                senders.Controls.Add(new TodayContainers.OpenInvoices(sender) { Width = DpiAwareX(650) });
            cockpit.Controls.Add(senders);
            return cockpit;
        }

        private void CreateMenu()
        {
            var file = new ToolStripMenuItem("&Bestand");
            file.DropDownItems.Add(new ToolStripMenuItem("&Afsluiten", null, (sender, e) => Close()));
            _menu.Items.Add(file);

            var extra = new ToolStripMenuItem("&Extra");
            extra.DropDownItems.Add(new ToolStripMenuItem("&Rapportages, exporteren en importeren...", Properties.Resources.table, (sender, e) => new ReportWizard().StartWizard()));
            extra.DropDownItems.Add(new ToolStripMenuItem("&Instellingen...", Properties.Resources.table_gear, (sender, e) => { using (var settings = new Forms.SettingsGui.SettingsForm()) settings.ShowDialog(this); }));
            extra.DropDownItems.Add(new ToolStripMenuItem("&Herinneringen maken...", null, (sender, e) => Commands.ReminderCommands.CreateReminders()));
            extra.DropDownItems.Add(new ToolStripMenuItem("&Derdengelden invoeren...", null, (sender, e) => new Forms.ThirdPartyPaymentGui.EnterThirdPartyPayment().Show()));
            _menu.Items.Add(extra);
        }

        /// <summary>Draws each tab in the colour of its part of the program, the selected one in bold.</summary>
        private void OnTabsDrawItem(object sender, DrawItemEventArgs e)
        {
            TabPage page = _tabs.TabPages[e.Index];
            Color color = (page.Controls.Count > 0 ? page.Controls[0] as MainTab : null)?.TabColor ?? Global.NeutralColor;
            using (var brush = new SolidBrush(color))
                e.Graphics.FillRectangle(brush, e.Bounds);
            bool selected = e.Index == _tabs.SelectedIndex;
            TextRenderer.DrawText(e.Graphics, page.Text, selected ? UriosControl._boldFont : UriosControl._defaultFont, e.Bounds, Color.Black,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
