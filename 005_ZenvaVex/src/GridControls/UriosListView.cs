using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Ixmemex.DataControllers;
using Ixmemex.DataModels;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.Converters;

namespace ZenvaVex.GridControls
{
    /// <summary>
    /// Base of the list grids of the main window's tabs: an ObjectListView whose lines (data
    /// models with an Id) are read by a data controller with the tab's filter. Under the list a
    /// footer shows the totals line of the subclass (of the selection when several lines are
    /// selected). The column layout is kept per grid Name in the local settings; the grid reads
    /// again when the data it shows changes.
    /// </summary>
    public abstract class UriosListView : UriosControl
    {
        private readonly ObjectListView _listView = new ObjectListView { Dock = DockStyle.Fill, GridLines = true };
        private readonly Panel _footer = new Panel { Dock = DockStyle.Bottom };
        private IDataFilter _filter;
        private string _searchString = string.Empty;

        protected ReadDataController _controller;

        /// <summary>Raised once the selection has stopped changing.</summary>
        public event EventHandler DelayedSelectionChanged;

        protected UriosListView()
        {
            _footer.Height = _y20 + _y2;
            _footer.Paint += OnFooterPaint;
            _listView.ItemActivate += (sender, e) => OnListViewItemActivate(sender, e);
            _listView.SelectionChanged += (sender, e) =>
            {
                _footer.Invalidate();
                DelayedSelectionChanged?.Invoke(this, e);
            };
            _listView.ColumnWidthChanged += (sender, e) => _footer.Invalidate();
            Controls.Add(_listView);
            Controls.Add(_footer);
        }

        /// <summary>The colour of the footer and of the grid's accents.</summary>
        public Color ThemeColor
        {
            get => _footer.BackColor;
            set => _footer.BackColor = value;
        }

        public int RowHeight
        {
            get => _listView.RowHeight;
            set => _listView.RowHeight = value;
        }

        public int RowCount => _listView.GetItemCount();

        public bool IsSearchApplied => _searchString.Length > 0;

        public string SearchString => _searchString;

        /// <summary>Shows only the lines whose visible text holds every word of text; empty shows all.</summary>
        public void Search(string text)
        {
            _searchString = (text ?? string.Empty).Trim();
            _listView.ModelFilter = IsSearchApplied ? new TextMatchFilter(_listView, _searchString) : null;
            _footer.Invalidate();
        }

        /// <summary>Reads the lines that pass the filter, keeping the selection where the same lines come back.</summary>
        public void Requery(IDataFilter filter)
        {
            _filter = filter;
            MainForm.Instance.SetHourglass();
            try
            {
                var model = _controller.GetDataModel(filter) as IGridDataModel;
                List<Guid> selected = GetSelectedRowIds();
                List<ILineDataModel> lines = model?.GetAllLines<ILineDataModel>().ToList() ?? new List<ILineDataModel>();
                _listView.SetObjects(lines);
                _listView.SelectObjects(lines.Where(line => selected.Contains(line.Id)).ToList());
                _footer.Invalidate();
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        /// <summary>Reads again with the last filter; the data events may come from any thread.</summary>
        protected void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            if (_filter == null || IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => OnDataChanged(sender, e)));
                return;
            }
            Requery(_filter);
        }

        public Guid GetSelectedRowId() => GetSelectedLines<ILineDataModel>().Select(line => line.Id).FirstOrDefault();

        public List<Guid> GetSelectedRowIds() => GetSelectedLines<ILineDataModel>().Select(line => line.Id).ToList();

        public int SelectedRowCount() => _listView.SelectedItems.Count;

        public List<T> GetSelectedLines<T>() => _listView.SelectedObjects.OfType<T>().ToList();

        /// <summary>The lines shown (after the search), in their order.</summary>
        public List<T> GetVisibleLines<T>() => _listView.FilteredObjects.OfType<T>().ToList();

        /// <summary>The totals of the lines shown, or of the selection; null when the grid has no totals.</summary>
        protected virtual ILineDataModel GetTotalsLine(bool selectionOnly = false) => null;

        /// <summary>Opens the line the user activated (double click or Enter).</summary>
        protected virtual void OnListViewItemActivate(object sender, EventArgs e)
        {
        }

        /// <summary>Takes the grid's handlers off the data events, so a closed grid is not kept alive.</summary>
        protected abstract void UnsubscribeEvents();

        #region Columns

        protected void AddColumn(OLVColumn column)
        {
            _listView.AllColumns.Add(column);
            if (column.IsVisible) _listView.Columns.Add(column);
        }

        protected void AddDateColumn(OLVColumn column, HorizontalAlignment alignment = HorizontalAlignment.Left)
        {
            if (string.IsNullOrEmpty(column.Text) || column.Text == new ColumnHeader().Text) column.Text = "Datum";
            if (column.Width <= 60) column.Width = _x75;
            column.TextAlign = alignment;
            column.AspectToStringConverter = value => value is DateTime date ? date.DateToString() : value?.ToString() ?? string.Empty;
            AddColumn(column);
        }

        protected void AddTimeColumn(OLVColumn column)
        {
            column.AspectToStringConverter = value => value is DateTime time && time != NorlaniaTypeConverter.DateUnknown ? time.ToString("HH:mm") : string.Empty;
            AddColumn(column);
        }

        protected void AddAmountColumn(OLVColumn column)
        {
            column.TextAlign = HorizontalAlignment.Right;
            if (column.Width <= 60) column.Width = _x100;
            column.AspectToStringConverter = value => value is decimal amount ? amount.MoneyToPrintableString() : value?.ToString() ?? string.Empty;
            AddColumn(column);
        }

        /// <summary>An "M" for the lines that have a memo.</summary>
        protected void AddMemoColumn(OLVColumn column)
        {
            column.Text = "M";
            column.ToolTipText = "Memo";
            column.Width = _x20;
            column.AspectGetter = line => line is IHasMemo memo && memo.HasMemo ? "M" : string.Empty;
            AddColumn(column);
        }

        /// <summary>The codes of the labels set on the line.</summary>
        protected void AddLabelsColumn()
        {
            AddColumn(new OLVColumn
            {
                Text = "Labels",
                Width = _x100,
                AspectGetter = line => line is HasLabels labels ? string.Join(", ", labels.Labels) : string.Empty
            });
        }

        /// <summary>A hidden column with the line's value of an extra field, shown as the field's type formats it.</summary>
        protected void AddExtraFieldColumn(ExtraField extraField)
        {
            AddColumn(new OLVColumn
            {
                Text = extraField.Name,
                Width = _x100,
                IsVisible = false,
                AspectGetter = line => line is IHasExtraFields fields
                    ? ExtraFieldConverter.ExtraFieldValueFormatter(extraField, fields.GetExtraFieldValueByName(extraField.Name)?.ToString())
                    : string.Empty
            });
        }

        protected DescribedTaskRenderer CreateRendererWithBoldTitle(string descriptionAspectName) =>
            new DescribedTaskRenderer { TitleFont = _boldFont, DescriptionFont = _defaultFont, DescriptionAspectName = descriptionAspectName };

        protected DescribedTaskRenderer CreateRendererWithDefaultFont(string descriptionAspectName) =>
            new DescribedTaskRenderer { TitleFont = _defaultFont, DescriptionFont = _defaultFont, DescriptionAspectName = descriptionAspectName };

        public void SortColumn(int columnIndex, SortOrder order)
        {
            if (columnIndex >= 0 && columnIndex < _listView.Columns.Count)
                _listView.Sort(_listView.GetColumn(columnIndex), order);
        }

        #endregion

        #region Layout

        private string LayoutSetting => Name + "Layout";

        /// <summary>Restores the columns, widths and sort order saved for this grid; false when none were saved.</summary>
        protected bool RestoreListViewLayout()
        {
            string saved = Configuration.Instance.GetSettingAsString(LayoutSetting);
            if (string.IsNullOrEmpty(saved)) return false;
            try
            {
                return _listView.RestoreState(Convert.FromBase64String(saved));
            }
            catch (FormatException)
            {
                return false;
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (!string.IsNullOrEmpty(Name) && _listView.AllColumns.Count > 0)
                Configuration.Instance.SetLocalSetting(LayoutSetting, Convert.ToBase64String(_listView.SaveState()));
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) UnsubscribeEvents();
            base.Dispose(disposing);
        }

        private void OnFooterPaint(object sender, PaintEventArgs e)
        {
            ILineDataModel totals = GetTotalsLine(SelectedRowCount() > 1);
            if (totals == null) return;
            int left = -_listView.Left, margin = DpiAwareX(2);
            foreach (OLVColumn column in _listView.VisibleColumns)
            {
                var bounds = new Rectangle(left + margin, 0, column.Width - 2 * margin, _footer.Height);
                TextFormatFlags align = column.TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
                TextRenderer.DrawText(e.Graphics, column.GetStringValue(totals), _boldFont, bounds, ForeColor, align | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                left += column.Width;
            }
        }

        #endregion
    }
}
