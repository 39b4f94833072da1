using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using ZenvaVex.Controls;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;

namespace ZenvaVex.Tabs
{
    /// <summary>
    /// Base of the main window's list tabs: the grid on the left, and on the right a side panel
    /// with the task box, the data selection (filters, whose state can be saved as the user's
    /// default) and the summary of the selection; it is shown once a box is put in it, so a tab
    /// without boxes (the week agenda) keeps its whole width. A timer delays the work on a selection change.
    /// </summary>
    internal abstract class MainTab : UriosControl
    {
        protected readonly int _panelWidth, _linkWidth;

        private readonly Panel _sidePanel = new Panel { AutoScroll = true, Visible = false };
        private readonly Timer _selectionChangedTimer = new Timer { Interval = 300 };

        protected TaskBox _taskBox;
        protected TaskBox _filterGroup;
        protected ScrollableNorlaniaControlBox _summaryGroup;

        /// <summary>While false, filter changes only update the filter; the grid is not queried.</summary>
        protected bool _refreshGrid = true;

        protected int _taskCreateTag = -1;

        protected MainTab()
        {
            DoubleBuffered = true;
            _panelWidth = DpiAwareX(250);
            _linkWidth = DpiAwareX(210);
            _sidePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(_sidePanel);
            _selectionChangedTimer.Tick += (sender, e) =>
            {
                _selectionChangedTimer.Stop();
                OnSelectionChangedTimerTick(sender, e);
            };
        }

        /// <summary>The colour of the tab itself in the main window.</summary>
        public Color TabColor { get; set; }

        /// <summary>Name under which the tab keeps its settings, such as its default filter.</summary>
        public string TabName { get; set; }

        /// <summary>The kind of data the tab lists, as tags know it (e.g. "Case").</summary>
        protected string ObjectName { get; set; }

        /// <summary>The filter the grid is queried with.</summary>
        protected abstract IDataFilter DataFilter { get; }

        public abstract void RequeryGrid();

        /// <summary>Runs once the selection has stopped changing for a moment.</summary>
        protected virtual void OnSelectionChangedTimerTick(object sender, EventArgs e)
        {
        }

        /// <summary>A box of the side panel that the tab adds to itself (e.g. the task box when its tasks are set) goes back into the side panel.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control == _taskBox || e.Control == _filterGroup || e.Control == _summaryGroup)
            {
                _sidePanel.Controls.Add(e.Control);
                LayoutSidePanel();
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            _sidePanel.SetBounds(ClientSize.Width - _panelWidth, 0, _panelWidth, ClientSize.Height);
            base.OnLayout(e);
        }

        protected void SetTimer()
        {
            _selectionChangedTimer.Stop();
        }

        /// <summary>(Re)starts the delay after which OnSelectionChangedTimerTick runs.</summary>
        protected void StartTimer()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(StartTimer));
                return;
            }
            _selectionChangedTimer.Stop();
            _selectionChangedTimer.Start();
        }

        protected void CreateTaskBox()
        {
            _taskBox = (TaskBox)ReplaceBox(_taskBox, new TaskBox("Taken"));
            LayoutSidePanel();
        }

        protected void CreateDataSelectionBox()
        {
            _filterGroup = (TaskBox)ReplaceBox(_filterGroup, new TaskBox("Selectie"));
            LayoutSidePanel();
        }

        protected void CreateSummaryBox()
        {
            var summary = new ScrollableNorlaniaControlBox { Caption = "Overzicht", Height = DpiAwareY(300) };
            _summaryGroup = (ScrollableNorlaniaControlBox)ReplaceBox(_summaryGroup, summary);
            LayoutSidePanel();
        }

        /// <summary>The links under the filters that save them as the user's default and load that default again.</summary>
        protected void CreateSaveLoadDefaultLabels()
        {
            _filterGroup.AddTask("Opslaan als standaard", OnSaveDefaultClick);
            _filterGroup.AddTask("Standaard laden", OnLoadDefaultClick);
            LayoutSidePanel();
        }

        /// <summary>Enables or disables a task; -1 (a task that was not added) is ignored.</summary>
        protected void EnableTask(int task, bool enabled)
        {
            if (_taskBox == null || task < 0 || task >= _taskBox.Count) return;
            _taskBox[task].Enabled = enabled;
        }

        private string DefaultFilterSetting(int index) => TabName + "DefaultFilter" + index;

        /// <summary>Stores the state of every filter of the data selection as this user's default.</summary>
        protected void OnSaveDefaultClick(object sender, EventArgs e)
        {
            IStateFilter[] filters = StateFilters();
            for (int i = 0; i < filters.Length; i++)
                Configuration.Instance.SetLocalSetting(DefaultFilterSetting(i), filters[i].GetFilterState());
        }

        /// <summary>Gives every filter its saved default state (when there is one), then queries the grid once.</summary>
        protected void OnLoadDefaultClick(object sender, EventArgs e)
        {
            _refreshGrid = false;
            try
            {
                IStateFilter[] filters = StateFilters();
                for (int i = 0; i < filters.Length; i++)
                {
                    string state = Configuration.Instance.GetSettingAsString(DefaultFilterSetting(i));
                    if (!string.IsNullOrEmpty(state))
                        filters[i].SetFilterState(state);
                }
            }
            finally
            {
                _refreshGrid = true;
            }
            RequeryGrid();
        }

        private IStateFilter[] StateFilters() =>
            _filterGroup == null ? new IStateFilter[0] : Enumerable.Range(0, _filterGroup.Count).Select(i => _filterGroup[i]).OfType<IStateFilter>().ToArray();

        private Control ReplaceBox(Control old, Control box)
        {
            int index = old == null ? -1 : _sidePanel.Controls.GetChildIndex(old);
            if (old != null)
            {
                _sidePanel.Controls.Remove(old);
                old.Dispose();
            }
            box.Left = _x5;
            box.Width = _panelWidth - _x10 - SystemInformation.VerticalScrollBarWidth;
            box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _sidePanel.Controls.Add(box);
            _sidePanel.Visible = true;
            if (index >= 0) _sidePanel.Controls.SetChildIndex(box, index);
            box.SizeChanged += (sender, e) => LayoutSidePanel();
            return box;
        }

        /// <summary>The tab's grid, left of the side panel.</summary>
        protected UriosListView _newGrid;

        /// <summary>The search above the grid; searching narrows the grid to the lines that contain the words.</summary>
        protected SearchBox _searchGroup;

        protected CasePhaseFilter _casePhaseFilter;
        protected CaseSortFilter _caseSortFilter;
        protected IsCanceledFilterLink _isCanceledFilterLink;
        protected DateFilterLink _dateFilterLink;
        protected CaseFilterLink _caseFilterLink;
        protected EmployeeFilterLink _employeeFilterLink;
        protected IsBilledFilterLink _isBilledFilterLink;

        /// <summary>Puts the grid beside the side panel, filling the tab as it resizes.</summary>
        protected void SetGridProperties()
        {
            int top = _searchGroup?.Bottom ?? 0;
            _newGrid.SetBounds(0, top, ClientSize.Width - _panelWidth, ClientSize.Height - top);
            _newGrid.Anchor = AllAnchorStyles();
            if (!Controls.Contains(_newGrid)) Controls.Add(_newGrid);
        }

        /// <summary>The search box above the grid (the grid moves down under it).</summary>
        protected void CreateSearchBox()
        {
            _searchGroup = new SearchBox { ButtonsPosition = ButtonsPosition.ButtonsPositionRight, Left = 0, Top = 0 };
            _searchGroup.Width = ClientSize.Width - _panelWidth - _x5;
            _searchGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _searchGroup.Search += (sender, e) => _newGrid?.Search(e.SearchString);
            _searchGroup.Clear += (sender, e) => _newGrid?.Search(string.Empty);
            Controls.Add(_searchGroup);
            if (_newGrid != null)
                _newGrid.SetBounds(0, _searchGroup.Bottom, _newGrid.Width, ClientSize.Height - _searchGroup.Bottom);
        }

        /// <summary>The label filter of the tab's kind of data; it sets TagId of the tab's filter.</summary>
        protected TagFilterLink CreateTagFilter(IDataFilter filter)
        {
            var link = new TagFilterLink(ObjectName) { Width = _linkWidth };
            link.FilterChanged += (sender, e) =>
            {
                ((dynamic)filter).TagId = link.TagId;
                RequeryGrid();
            };
            return link;
        }

        /// <summary>
        /// A menu of the labels of the tab's kind of data at the mouse; choosing one sets it on every
        /// selected line, or removes it when they all have it already.
        /// </summary>
        protected void CreateTagContextMenu<T>() where T : ITaggable
        {
            var ids = _newGrid?.GetSelectedRowIds();
            if (ids == null || ids.Count == 0)
            {
                MessageBox.Show("U heeft niets geselecteerd.");
                return;
            }
            var items = ids.Select(id => (T)Activator.CreateInstance(typeof(T), id)).ToList();
            var menu = new ContextMenu();
            foreach (Tag tag in TagList.GetAvailableTagsForObject(ObjectName))
            {
                bool all = items.All(item => item.GetAllTags().Any(t => t.Id == tag.Id));
                menu.MenuItems.Add(new MenuItem(tag.Code + " - " + tag.Name, (sender, e) =>
                {
                    foreach (T item in items)
                    {
                        if (all) item.RemoveTag(tag);
                        else item.AddTag(tag);
                    }
                }) { Checked = all });
            }
            menu.Show(this, PointToClient(Cursor.Position));
        }

        /// <summary>Stacks the boxes of the side panel: tasks, data selection, summary.</summary>
        private void LayoutSidePanel()
        {
            int top = _y5;
            foreach (Control box in new Control[] { _taskBox, _filterGroup, _summaryGroup })
            {
                if (box == null || box.IsDisposed) continue;
                box.Top = top + _sidePanel.AutoScrollPosition.Y;
                top += box.Height + _y10;
            }
        }
    }
}
