// Stand-in for ObjectListView (BrightIdeasSoftware): a WinForms ListView that shows model objects through its OLVColumns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// Each row is one model object; each cell is what the row's OLVColumn reads from it. Rows are
    /// filtered by ModelFilter, sorted on PrimarySortColumn and, with ShowGroups, grouped on that
    /// column's group key.
    /// </summary>
    public class ObjectListView : ListView
    {
        private static readonly IRenderer DefaultRenderer = new BaseRenderer();
        private List<object> _objects = new List<object>();
        private List<object> _filteredObjects = new List<object>();
        private IModelFilter _modelFilter;
        private int _rowHeight = -1;
        private bool _selectionChangePending;
        private bool _resizingColumns;

        public ObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            AllowColumnReorder = true;
            OwnerDraw = true;
        }

        /// <summary>Raised once after a batch of selection changes.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Every column, visible or not, in its defined order.</summary>
        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

        /// <summary>The columns now shown, in display order.</summary>
        public IEnumerable<OLVColumn> VisibleColumns => Columns.OfType<OLVColumn>().OrderBy(c => c.DisplayIndex);

        public OLVColumn PrimarySortColumn { get; private set; }

        public SortOrder PrimarySortOrder { get; private set; } = SortOrder.None;

        public IEnumerable Objects
        {
            get => _objects;
            set => SetObjects(value);
        }

        /// <summary>The objects that pass the filter, in the order shown.</summary>
        public IEnumerable FilteredObjects => _filteredObjects;

        /// <summary>
        /// The filter is applied whenever it is set. In the library, ModelFilter only takes effect
        /// while UseFiltering is true.
        /// </summary>
        public IModelFilter ModelFilter
        {
            get => _modelFilter;
            set
            {
                _modelFilter = value;
                BuildList(true);
            }
        }

        public new bool ShowGroups
        {
            get => base.ShowGroups;
            set
            {
                base.ShowGroups = value;
                BuildList(true);
            }
        }

        /// <summary>Height of every row in pixels; -1 leaves the font's height.</summary>
        public int RowHeight
        {
            get => _rowHeight;
            set
            {
                _rowHeight = value;
                SmallImageList = value <= 0 ? null : new ImageList { ImageSize = new Size(1, Math.Min(value, 256)) };
            }
        }

        /// <summary>The model of the only selected row; null when none or several are selected.</summary>
        public object SelectedObject
        {
            get => SelectedItems.Count == 1 ? SelectedItems[0].Tag : null;
            set => SelectObjects(value == null ? new object[0] : new[] { value });
        }

        public IList SelectedObjects
        {
            get => new ArrayList(SelectedItems.Cast<ListViewItem>().OrderBy(i => i.Index).Select(i => i.Tag).ToList());
            set => SelectObjects(value);
        }

        public void SetObjects(IEnumerable objects) => SetObjects(objects, false);

        /// <summary>Replaces the shown objects; with preserveState the same models stay selected.</summary>
        public void SetObjects(IEnumerable objects, bool preserveState)
        {
            _objects = objects == null ? new List<object>() : objects.Cast<object>().ToList();
            BuildList(preserveState);
        }

        public void ClearObjects() => SetObjects(null);

        public int GetItemCount() => Items.Count;

        public object GetModelObject(int index) => index >= 0 && index < Items.Count ? Items[index].Tag : null;

        public OLVColumn GetColumn(int index) => (OLVColumn)Columns[index];

        public void SelectObject(object modelObject) => SelectObjects(modelObject == null ? new object[0] : new[] { modelObject });

        public void SelectObjects(IList modelObjects)
        {
            var wanted = new HashSet<object>((modelObjects ?? new object[0]).Cast<object>().Where(o => o != null));
            BeginUpdate();
            try
            {
                foreach (ListViewItem item in Items)
                {
                    item.Selected = wanted.Contains(item.Tag);
                }
                ListViewItem first = Items.Cast<ListViewItem>().FirstOrDefault(i => i.Selected);
                if (first != null)
                {
                    first.Focused = true;
                    first.EnsureVisible();
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        public void Sort(OLVColumn column, SortOrder order)
        {
            PrimarySortColumn = column;
            PrimarySortOrder = column == null ? SortOrder.None : order;
            BuildList(true);
        }

        /// <summary>Puts the visible columns of AllColumns into the list again and refills it.</summary>
        public void RebuildColumns()
        {
            if (AllColumns.Count == 0)
            {
                AllColumns.AddRange(Columns.OfType<OLVColumn>());
            }
            BeginUpdate();
            try
            {
                Columns.Clear();
                foreach (OLVColumn column in AllColumns.Where(c => c.IsVisible))
                {
                    Columns.Add(column);
                }
                BuildList(true);
            }
            finally
            {
                EndUpdate();
            }
            ResizeFreeSpaceFillingColumns();
        }

        public void BuildList() => BuildList(true);

        /// <summary>Filters, sorts and groups the objects and fills the rows again.</summary>
        public void BuildList(bool preserveState)
        {
            var selected = preserveState ? new HashSet<object>(SelectedItems.Cast<ListViewItem>().Select(i => i.Tag)) : new HashSet<object>();
            _filteredObjects = SortObjects(_objects.Where(o => _modelFilter == null || _modelFilter.Filter(o))).ToList();
            var columns = Columns.Cast<ColumnHeader>().ToList();

            BeginUpdate();
            try
            {
                Items.Clear();
                Groups.Clear();
                var items = _filteredObjects.Select(model => CreateItem(model, columns, selected.Contains(model))).ToArray();
                if (ShowGroups && PrimarySortColumn != null && View == View.Details)
                {
                    AssignGroups(items);
                }
                Items.AddRange(items);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>Column widths, order and visibility and the sort, to give back to RestoreState later.</summary>
        public byte[] SaveState()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(AllColumns.Count);
                writer.Write(PrimarySortColumn == null ? -1 : AllColumns.IndexOf(PrimarySortColumn));
                writer.Write((int)PrimarySortOrder);
                foreach (OLVColumn column in AllColumns)
                {
                    writer.Write(column.IsVisible);
                    writer.Write(column.Width);
                    writer.Write(column.ListView == this ? column.DisplayIndex : -1);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Applies a SaveState result; false when it is unreadable or made for other columns.</summary>
        public bool RestoreState(byte[] state)
        {
            if (state == null || state.Length == 0) return false;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(state)))
                {
                    if (reader.ReadInt32() != AllColumns.Count) return false;
                    int sortIndex = reader.ReadInt32();
                    var sortOrder = (SortOrder)reader.ReadInt32();
                    var displayIndexes = new Dictionary<OLVColumn, int>();
                    var settings = AllColumns.Select(c => (Visible: reader.ReadBoolean(), Width: reader.ReadInt32(), DisplayIndex: reader.ReadInt32())).ToList();
                    if (sortIndex >= AllColumns.Count) return false;
                    for (int i = 0; i < AllColumns.Count; i++)
                    {
                        AllColumns[i].IsVisible = settings[i].Visible;
                        AllColumns[i].Width = settings[i].Width;
                    }
                    RebuildColumns();
                    foreach (var pair in AllColumns.Select((c, i) => (Column: c, settings[i].DisplayIndex))
                                                   .Where(p => p.Column.ListView == this && p.DisplayIndex >= 0 && p.DisplayIndex < Columns.Count)
                                                   .OrderBy(p => p.DisplayIndex))
                    {
                        pair.Column.DisplayIndex = pair.DisplayIndex;
                    }
                    Sort(sortIndex < 0 ? null : AllColumns[sortIndex], sortOrder);
                    return true;
                }
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rows are ordered on the primary column alone, and equal values keep their insertion
        /// order. The library can also break ties on a secondary sort column.
        /// </summary>
        private IEnumerable<object> SortObjects(IEnumerable<object> objects)
        {
            if (PrimarySortColumn == null || PrimarySortOrder == SortOrder.None) return objects;
            var comparer = Comparer<object>.Create(CompareValues);
            return PrimarySortOrder == SortOrder.Ascending
                ? objects.OrderBy(o => PrimarySortColumn.GetValue(o), comparer)
                : objects.OrderByDescending(o => PrimarySortColumn.GetValue(o), comparer);
        }

        private static int CompareValues(object x, object y)
        {
            if (x == null || x == DBNull.Value) return y == null || y == DBNull.Value ? 0 : -1;
            if (y == null || y == DBNull.Value) return 1;
            if (x.GetType() == y.GetType() && x is IComparable comparable) return comparable.CompareTo(y);
            return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }

        private void AssignGroups(ListViewItem[] items)
        {
            var keys = items.Select(i => PrimarySortColumn.GetGroupKey(i.Tag)).ToArray();
            var ordered = keys.Distinct().OrderBy(k => k, Comparer<object>.Create(CompareValues)).ToList();
            if (PrimarySortOrder == SortOrder.Descending) ordered.Reverse();
            var groups = ordered.ToDictionary(k => k ?? DBNull.Value, k => new ListViewGroup(PrimarySortColumn.ConvertGroupKeyToTitle(k)));
            Groups.AddRange(groups.Values.ToArray());
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Group = groups[keys[i] ?? DBNull.Value];
            }
        }

        private static ListViewItem CreateItem(object model, List<ColumnHeader> columns, bool selected)
        {
            var texts = columns.Select(c => c is OLVColumn olv ? olv.GetStringValue(model) : string.Empty).ToList();
            var item = new ListViewItem(texts.Count > 0 ? texts[0] : model?.ToString() ?? string.Empty) { Tag = model, Selected = selected };
            for (int i = 1; i < texts.Count; i++)
            {
                item.SubItems.Add(texts[i]);
            }
            return item;
        }

        private void ResizeFreeSpaceFillingColumns()
        {
            var filling = Columns.OfType<OLVColumn>().Where(c => c.FillsFreeSpace).ToList();
            if (_resizingColumns || filling.Count == 0 || ClientSize.Width <= 0) return;
            _resizingColumns = true;
            try
            {
                int fixedWidth = Columns.Cast<ColumnHeader>().Except(filling).Sum(c => c.Width);
                int share = (ClientSize.Width - fixedWidth) / filling.Count;
                foreach (OLVColumn column in filling)
                {
                    int width = Math.Max(share, column.MinimumWidth);
                    column.Width = column.MaximumWidth > 0 ? Math.Min(width, column.MaximumWidth) : width;
                }
            }
            finally
            {
                _resizingColumns = false;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeFreeSpaceFillingColumns();
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            ResizeFreeSpaceFillingColumns();
        }

        /// <summary>A header click sorts on that column, ascending first and reversed on a second click.</summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!(Columns[e.Column] is OLVColumn column) || !column.Sortable) return;
            Sort(column, column == PrimarySortColumn && PrimarySortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_selectionChangePending) return;
            if (!IsHandleCreated)
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            _selectionChangePending = true;
            BeginInvoke((MethodInvoker)delegate
            {
                _selectionChangePending = false;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            });
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // In details view the cells are drawn one by one in OnDrawSubItem.
            e.DrawDefault = View != View.Details;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            base.OnDrawSubItem(e);
            bool selected = e.Item.Selected;
            using (var background = new SolidBrush(selected ? SystemColors.Highlight : e.Item.BackColor))
            {
                e.Graphics.FillRectangle(background, e.Bounds);
            }
            if (Columns[e.ColumnIndex] is OLVColumn column)
            {
                (column.Renderer ?? DefaultRenderer).Render(e.Graphics, e.Bounds, column, e.Item.Tag, selected, Font);
            }
            else
            {
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, e.Bounds, selected ? SystemColors.HighlightText : ForeColor,
                    TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
