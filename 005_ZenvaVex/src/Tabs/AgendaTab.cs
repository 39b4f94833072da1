/*
 * Shows deadline items in an agenda grid with a task box for creating, editing, deleting and
 * finishing them, a set of filter links, and a summary panel. Setup is lazy: the first paint
 * builds everything once, guarded by `_initialized`. Every filter link writes into the one shared
 * `_filter` and then calls `RequeryGrid`, which passes that filter to the grid and reruns the
 * search box. The grid's delayed selection event refreshes the task labels and the summary, and
 * both of those re-post themselves to the UI thread when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Timer = System.Windows.Forms.Timer;

namespace ZenvaVex.Tabs
{
    internal class AgendaTab : MainTab, ITabItem
    {
        /// <summary>
        /// Indexes returned by `_taskBox.AddTask` in `SetTaskBox`; they stay -1 until then, and
        /// `UpdateTaskBoxes` returns early while `_taskBox` is still null.
        /// </summary>
        private int _taskEdit = -1;
        private int _taskDelete = -1;
        private int _taskFinish = -1;

        /// <summary>
        /// Shared by all filter links, `RequeryGrid` and `DataFilter`; it is created in
        /// `InitializeComponent`, so it is null until the first paint.
        /// </summary>
        private DeadlineFilter _filter;

        public AgendaTab()
        {
            BackColor = Global.DeadlineColor;
            TabColor = Global.DeadlineDarkColor;
            TabName = "AgendaTab";
            ObjectName = "Deadline";
        }

        string ITabItem.Text => "Agenda";

        /// <summary>
        /// Building the tab is deferred to the first paint; later paints return at once because
        /// `InitializeComponent` checks `_initialized`.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            InitializeComponent();
        }

        /// <summary>
        /// `_filter` is built before the grid and the filter links because `CreateTypeFilter` and
        /// `CreateIsFinishedFilter` copy its current values. An Advocaat user gets their own
        /// employee id preset here and gets no employee filter link, so that restriction stays in
        /// place. `_initialized` is set before `OnLoadDefaultClick`, so the defaults load into a
        /// finished tab. A later `DeadlineChanged` event only starts the timer and does not requery
        /// directly.
        /// </summary>
        private void InitializeComponent()
        {
            if (_initialized)
            {
                return;
            }

            MainForm.Instance.SetHourglass();

            SuspendLayout();

            _filter = new DeadlineFilter();
            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Advocaat)
            {
                _filter.EmployeeId = MainForm.Instance.Employee.Id;
            }

            _newGrid = new AgendaGrid("AgendaGrid", EnumAgendaGridView.ShowFullAgendaView);
            _newGrid.DelayedSelectionChanged += OnSelectionChangedTimerTick;
            SetGridProperties();

            CreateSearchBox();

            SetTaskBox();
            SetDataSelectionBox();
            CreateSummaryBox();
            SetTimer();

            _initialized = true;

            ResumeLayout();

            MainForm.Instance.ReleaseHourglass();

            OnLoadDefaultClick(null, null);

            DataChangedEventListener.Instance.DeadlineChanged += (a, c) => StartTimer();
        }


        /// <summary>
        /// Raised by the grid's `DelayedSelectionChanged`; it updates the task texts first and then
        /// rebuilds the summary.
        /// </summary>
        protected override void OnSelectionChangedTimerTick(object sender, EventArgs e)
        {
            UpdateTaskBoxes();
            RenderSummary();
        }

        /// <summary>
        /// Relabels and enables the three selection tasks. For example, 1 selected row gives
        /// "Agenda-item bewerken"; 3 rows give "3 agenda-items bewerken"; 0 rows give "0
        /// agenda-items bewerken" with the task disabled.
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
                _taskBox.BeginInvoke(new MethodInvoker(UpdateTaskBoxes));
                return;
            }

            var rows = _newGrid.SelectedRowCount();

            var taskText = rows == 1 ? "Agenda-item" : $"{rows} agenda-items";

            _taskBox[_taskEdit].Text = $"{taskText} bewerken";
            _taskBox[_taskDelete].Text = $"{taskText} verwijderen";
            _taskBox[_taskFinish].Text = $"{taskText} afgerond";

            EnableTask(_taskEdit, rows > 0);
            EnableTask(_taskDelete, rows > 0);
            // Finishing is enabled only when at least one row is selected and the check below
            // finds an unfinished line.
            EnableTask(_taskFinish, rows > 0 && AllSelectedAgendaItemsAreNotFinished());
        }

        /// <summary>
        /// Returns true as soon as any selected line has `AgendaIsFinish` false, and false for an
        /// empty selection.
        /// </summary>
        private bool AllSelectedAgendaItemsAreNotFinished() => _newGrid.GetSelectedLines<Ixmemex.DataModels.AgendaModels.AgendaGridLineDataModel>().Any(a => a.AgendaIsFinish == false);

        /// <summary>
        /// Bulk-change menu, which the edit task shows only when more than one row is selected.
        /// </summary>
        private ContextMenu _menuMultiEdit;

        /// <summary>
        /// Does nothing while `_refreshGrid` is false. Otherwise it requeries with the shared
        /// filter and then reapplies the search box to the new rows.
        /// </summary>
        public override void RequeryGrid()
        {
            if (_refreshGrid == false)
            {
                return;
            }

            ((AgendaGrid)_newGrid).Requery(_filter);

            _searchGroup.PerformSearch();
        }

        /// <summary>
        /// Only the edit, delete and finish indexes are kept, because `UpdateTaskBoxes` changes
        /// only those three tasks; the create task keeps its fixed text.
        /// </summary>
        private void SetTaskBox()
        {
            CreateTaskBox();

            _taskBox.AddTask("Agenda-item invoeren", OnTaskCreateNewDeadline);

            _taskEdit = _taskBox.AddTask("Agenda-item bewerken", OnTaskEditDeadlineClick);
            _taskDelete = _taskBox.AddTask("Agenda-item verwijderen", OnTaskDeleteDeadline);
            _taskFinish = _taskBox.AddTask("Agenda-item is afgerond", OnTaskFinishDeadline);

            _menuMultiEdit = new ContextMenu();

            var mi = new MenuItem("wijzig datum");
            mi.Click += SetDateClick;
            _menuMultiEdit.MenuItems.Add(mi);

            mi = new MenuItem("wijzig dossier");
            mi.Click += SetCaseClick;
            _menuMultiEdit.MenuItems.Add(mi);

            mi = new MenuItem("wijzig medewerker");
            var empMenu = new Controls.ContextMenus.EmployeeMenu();
            empMenu.MenuItemClicked += OnSetEmployeesClick;
            mi.MenuItems.AddRange(empMenu.GetMenuItems());

            // The employee submenu is added only when the employee menu supplied more than one
            // item.
            if (mi.MenuItems.Count > 1)
            {
                _menuMultiEdit.MenuItems.Add(mi);
            }

            // The tag task appears only when tags exist for the "Deadline" object.
            if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
            {
                _taskCreateTag = _taskBox.AddTask("Zet label", (sender, e) => CreateTagContextMenu<Deadline>());
            }
        }

        /// <summary>
        /// Asks for one date and writes it to the Date column of every selected deadline in a
        /// single `MultiRecordUpdate`; a cancelled dialog changes nothing.
        /// </summary>
        private void SetDateClick(object sender, EventArgs e)
        {
            var selectedIds = _newGrid.GetSelectedRowIds();
            if (selectedIds.Count == 0)
            {
                MessageBox.Show("U heeft geen agenda-items geselecteerd.");
                return;
            }

            var ib = new InputBox
            {
                ValueType = FlatTextBoxType.Date,
                Question = $"Wijzig de datum van de {selectedIds.Count} geselecteerde agenda-items."
            };

            if (ib.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }

            var newDate = (DateTime)ib.Value;

            CommonCommands.MultiRecordUpdate("Deadlines", "Date", newDate, selectedIds);
        }

        /// <summary>
        /// The case picker opens at the mouse. `Guid.Empty` in `form.CaseId` means no case was
        /// chosen, and the update is skipped.
        /// </summary>
        private void SetCaseClick(object sender, EventArgs e)
        {
            var selectedIds = _newGrid.GetSelectedRowIds();
            if (selectedIds.Count == 0)
            {
                MessageBox.Show("U heeft geen agenda-items geselecteerd.");
                return;
            }
            var form = new SelectCaseMiniForm
            {
                StartPosition = FormStartPosition.Manual,
                Location = MousePosition
            };
            form.ShowDialog();

            var newCaseId = Guid.Empty;
            if (newCaseId.Equals(form.CaseId))
            {
                return;
            }

            CommonCommands.MultiRecordUpdate("Deadlines", "CaseGUID", form.CaseId, selectedIds);
        }

        /// <summary>
        /// Each employee menu item carries the employee Guid in `Tag`; items without a Tag are
        /// ignored. Answering No leaves the records unchanged.
        /// </summary>
        private void OnSetEmployeesClick(object sender, EventArgs e)
        {
            var menu = sender as MenuItem;
            if (menu?.Tag == null)
            {
                return;
            }

            var aantal = _newGrid.GetSelectedRowIds();
            if (MessageBox.Show($"Weet u zeker dat u de {aantal.Count} geselecteerde agenda-items op naam van {menu.Text} wilt zetten?",
                                "Wijzig medewerker",
                                MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }

            MainForm.Instance.SetHourglass();
            CommonCommands.MultiRecordUpdate("Deadlines", "EmployeeGUID", (Guid)menu.Tag, aantal);
            MainForm.Instance.ReleaseHourglass();
        }

        /// <summary>
        /// The employee filter link is offered only to the four listed permission levels. Other
        /// users, including Advocaat, keep whatever `EmployeeId` `InitializeComponent` set.
        /// </summary>
        private void SetDataSelectionBox()
        {
            CreateDataSelectionBox();

            _filterGroup.AddTask(CreateDateFilter());
            _filterGroup.AddTask(CreateTypeFilter());
            _filterGroup.AddTask(CreateCaseFilter());

            if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Beheerder || 
                MainForm.Instance.CurrentUserPermissions == LawyerPermission.Artsrechtsjurist ||
                MainForm.Instance.CurrentUserPermissions == LawyerPermission.Fysiotherapeut ||
                MainForm.Instance.CurrentUserPermissions == LawyerPermission.MiddelbareManagement)
            {
                _filterGroup.AddTask(CreateEmployeeFilter());
            }
            
            _filterGroup.AddTask(CreateIsFinishedFilter());

            if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
            {
                _tagFilterLink = CreateTagFilter(_filter);
                _filterGroup.AddTask(_tagFilterLink);
            }

            CreateSaveLoadDefaultLabels();
        }

        private void OnTaskCreateNewDeadline(object sender, EventArgs e)
        {
            DeadlineCommands.EnterDeadlines();
        }

        /// <summary>
        /// 0 rows shows a message, 1 row opens the single edit dialog, and more rows open the
        /// bulk-change menu.
        /// </summary>
        private void OnTaskEditDeadlineClick(object sender, EventArgs e)
        {
            var ids = _newGrid.GetSelectedRowIds();
            if (ids.Count == 0)
            {
                MessageBox.Show("U heeft geen agenda-items geselecteerd.");
            }
            else if (ids.Count == 1)
            {
                DeadlineCommands.EditDeadline(_newGrid.GetSelectedRowId());
            }
            else
            {
                // Shifts the menu upward by 8 pixels per item, so 3 items open it at y = -24
                // relative to the clicked task.
                int positionUpwards = _menuMultiEdit.MenuItems.Count * -8;
                _menuMultiEdit.Show((Control)sender, new Point(0, positionUpwards));
            }
        }

        /// <summary>
        /// A single row goes through `DeadlineCommands.DeleteDeadline`; several rows need a Yes
        /// confirmation and are then deleted one id at a time.
        /// </summary>
        private void OnTaskDeleteDeadline(object sender, EventArgs e)
        {
            var dataGridSelectedRowIds = _newGrid.GetSelectedRowIds();
            if (dataGridSelectedRowIds.Count == 0)
            {
                MessageBox.Show("U heeft geen agenda-items geselecteerd.");
            }
            else if (dataGridSelectedRowIds.Count == 1)
            {
                DeadlineCommands.DeleteDeadline(_newGrid.GetSelectedRowId());
            }
            else 
            {
                if (MessageBox.Show(string.Format("Weet u zeker dat u de {0} geselecteerde agenda-items wilt verwijderen?", dataGridSelectedRowIds.Count),
                                    string.Format("{0} agenda-items verwijderen?", dataGridSelectedRowIds.Count),
                                    MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                foreach (var id in dataGridSelectedRowIds)
                {
                    Deadline.Delete(id);
                }
            }
        }

        /// <summary>
        /// A single row is loaded by id, marked finished, saved, logged as an activity and given a
        /// follow-up task. Several rows need a Yes confirmation and are then set finished in one
        /// bulk update that makes neither of those two extra calls.
        /// </summary>
        private void OnTaskFinishDeadline(object sender, EventArgs e)
        {
            var dataGridSelectedRowIds = _newGrid.GetSelectedRowIds();
            if (dataGridSelectedRowIds.Count == 0)
            {
                MessageBox.Show("U heeft geen agenda-items geselecteerd.");
            }
            else if (dataGridSelectedRowIds.Count == 1)
            {
                var deadline = new Deadline(_newGrid.GetSelectedRowId()) {IsFinished = true};
                deadline.Save();
                DeadlineCommands.AddActivityForDeadline(deadline);
                DeadlineCommands.StartFollowUpTaskForFinishedAgendaItem(deadline);
            }
            else
            {
                if (MessageBox.Show(string.Format("Weet u zeker dat u de {0} geselecteerde agenda-items op afgerond wilt zetten?", dataGridSelectedRowIds.Count),
                                    string.Format("{0} agenda-items afgerond?", dataGridSelectedRowIds.Count),
                                    MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                CommonCommands.MultiRecordUpdate("Deadlines", "IsFinished", true, dataGridSelectedRowIds);
            }
        }

        /// <summary>
        /// When the date link is inactive, both bounds are reset to `DateUnknown` instead of
        /// keeping the last range.
        /// </summary>
        private LinkLabel CreateDateFilter()
        {
            var linkDateFilter = new DateFilterLink("Datum");
            linkDateFilter.FilterChanged +=
                delegate
                {
                    if (linkDateFilter.Active)
                    {
                        _filter.FromDate = linkDateFilter.From;
                        _filter.ToDate = linkDateFilter.To;
                    }
                    else
                    {
                        _filter.FromDate = Norlania.Library.Converters.NorlaniaTypeConverter.DateUnknown;
                        _filter.ToDate = Norlania.Library.Converters.NorlaniaTypeConverter.DateUnknown;
                    }
                   
                    RequeryGrid();
                };

            linkDateFilter.Width = _linkWidth;

            return linkDateFilter;
        }

        private LinkLabel CreateTypeFilter()
        {
            // Seeded from the current `_filter.Type`, so the link starts in step with the filter.
            var linkSortFilter = new DeadlineSortFilter {DeadlineType = _filter.Type, Width = _linkWidth};
            linkSortFilter.FilterChanged +=
                delegate
                {
                    _filter.Type = linkSortFilter.DeadlineType;
                    RequeryGrid();
                };

            return linkSortFilter;
        }

        private LinkLabel CreateCaseFilter()
        {
            var linkCaseFilter = new CaseFilterLink();
            linkCaseFilter.FilterChanged +=
                delegate
                {
                    _filter.CaseId = linkCaseFilter.CaseId;
                    RequeryGrid();
                };
            linkCaseFilter.Width = _linkWidth;

            return linkCaseFilter;
        }

        private LinkLabel CreateEmployeeFilter()
        {
            var linkEmployeeFilter = new EmployeeFilterLink(null);
            linkEmployeeFilter.FilterChanged +=
                delegate
                {
                    _filter.EmployeeId = linkEmployeeFilter.EmployeeId;
                    RequeryGrid();
                };
            linkEmployeeFilter.Width = _linkWidth;

            return linkEmployeeFilter;
        }

        private LinkLabel CreateIsFinishedFilter()
        {
            var linkFinishedFilter = new IsFinishedFilterLink();
            // Seeded from `_filter.IsFinished` so the link shows the filter's starting state.
            linkFinishedFilter.IsFinished = _filter.IsFinished;
            linkFinishedFilter.FilterChanged +=
                delegate
                {
                    _filter.IsFinished = linkFinishedFilter.IsFinished;
                    RequeryGrid();
                };
            linkFinishedFilter.Width = _linkWidth;

            return linkFinishedFilter;
        }

        /// <summary>
        /// Rebuilds the whole summary on each call: it clears the panel, then adds totals, the
        /// selection count and the today and late lists. It returns before setup and re-posts
        /// itself off the UI thread. An `InvalidOperationException` is written to the console
        /// instead of propagating, and the `finally` block logs Exit even after an early return.
        /// </summary>
        private void RenderSummary()
        {
            Console.WriteLine($"{System.Threading.Thread.CurrentThread.ManagedThreadId}: RenderSummary: Enter");

            try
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
                _summaryGroup.AddBoldLabel("Totalen:");

                // Singular wording for exactly one row; 0 and 2 or more rows read "regels".
                if (_newGrid.RowCount == 1)
                {
                    _summaryGroup.AddLabel("Aantal: 1 regel");
                }
                else
                {
                    _summaryGroup.AddLabel("Aantal: " + _newGrid.RowCount + " regels");
                }

                SummarySelectedTotal();
                SummaryTooLateAndTodayTasks();

                _summaryGroup.Refresh();
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                Console.WriteLine($"{System.Threading.Thread.CurrentThread.ManagedThreadId}: RenderSummary: Exit");
            }
        }

        /// <summary>
        /// The selection block appears only for 2 or more selected rows, since one row adds nothing
        /// to the totals.
        /// </summary>
        private void SummarySelectedTotal()
        {
            if (_newGrid.GetSelectedRowIds().Count < 2)
            {
                return;
            }

            _summaryGroup.AddBoldLabel(Environment.NewLine + "Selectie:");
            _summaryGroup.AddLabel("Aantal: " + _newGrid.GetSelectedRowIds().Count + " regels");
        }

        private void SummaryTooLateAndTodayTasks()
        {
            var grid = (AgendaGrid)_newGrid;
            AddListDeadlineLabels(grid.GetToday(), "Vandaag");
            AddListDeadlineLabels(grid.GetTooLate(), "Te laat");
        }

        /// <summary>
        /// The heading with the count appears only when the list is non-empty. Above 20 items, a
        /// "laatste 20" note is added and only the 20 with the latest `AgendaDate` are linked. For
        /// example, 35 late items give "Te laat (35):", the note and 20 links.
        /// </summary>
        private void AddListDeadlineLabels(IEnumerable<Ixmemex.DataModels.AgendaModels.AgendaGridLineDataModel> listDeadline, string caption)
        {
            if (listDeadline.Any())
            {
                _summaryGroup.AddBoldLabel(Environment.NewLine + $"{caption} ({listDeadline.Count()}):");
            }

            if (listDeadline.Count() > 20)
            {
                _summaryGroup.AddLabel($"laatste {20}:");
            }

            var lastNListDeadlines = listDeadline
                                     .OrderByDescending(agendaItem => agendaItem.AgendaDate)
                                     .Take(20);

            foreach (var deadline in lastNListDeadlines)
            {
                var link = new LinkLabel
                {
                    Text = deadline.AgendaDescription,
                    Tag = deadline.Id
                };
                link.Click += OnLinkLabelClick;
                _summaryGroup.AddControl(link);
            }
        }

        private void OnLinkLabelClick(object sender, EventArgs e)
        {
            if (!(sender is LinkLabel llbl))
            {
                return;
            }

            // Tag always holds the deadline Guid set in `AddListDeadlineLabels`.
            DeadlineCommands.EditDeadline((Guid)llbl.Tag);
        }


        private TagFilterLink _tagFilterLink;
        /// <summary>
        /// Gives the base class the same filter instance that the links change.
        /// </summary>
        protected override IDataFilter DataFilter => _filter;
    }
}
