/*
 * Keeps every row in _allRows and derives _showableRows from it: the rows that pass the search,
 * kept in the current sort order. Painting, hit-testing, selection, keyboard focus, the scroll bar
 * and printing all work on _showableRows. Their indexes (focus, anchor, scroll value) point into
 * that list and are reset whenever it is rebuilt. Selection and check state live on the rows
 * themselves. Most changes end in Relayout, which sizes the scroll bar and the columns and then
 * repaints. Subclasses hook in through SaveSortOrder, SetColumnsVisibility, SaveColumnsVisibility
 * and GetHeadText, and build print output with GeneratePrintableDocument.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.Printing;

namespace Norlania.GUI
{
  /// <summary>
  /// Owner-drawn grid of rows with ids. Clicking a header sorts on that column; rows are selected
  /// with the mouse and keyboard (Ctrl and Shift extend the selection); grids with a style show a
  /// check box per row. A search hides the rows without the search text. The context menu prints
  /// or exports all or the selected rows through the Print and Export events.
  /// </summary>
  public class NorlaniaGrid : UriosControl
  {
    /// <summary>
    /// Within this class only Plain, Memo and SortableWithRowSelect get their own handling; every
    /// style other than Plain adds the check column through HasCheckColumn.
    /// </summary>
    public enum NorlaniaGridStyle
    {
      /// <summary>Rows can only be selected; no check boxes.</summary>
      Plain,
      ApplicationStyle,
      CheckBoxs,
      CheckColumn,
      Detail,
      /// <summary>Rows show two lines of text, within MaxTextLinesPerRow.</summary>
      Memo,
      OutlookWithTotals,
      SortableGrid,
      /// <summary>Clicking a row also toggles its check box.</summary>
      SortableWithRowSelect,
    }

    /// <summary>
    /// Tells a Print or Export handler whether the user chose a "selection" menu item; the handler
    /// can pass the flag on to GeneratePrintableDocument.
    /// </summary>
    public class ExportEventArgs : EventArgs
    {
      public ExportEventArgs(bool selectedRowsOnly)
      {
        SelectedRowsOnly = selectedRowsOnly;
      }

      public bool SelectedRowsOnly { get; }
    }

    /// <summary>Sort order "column,ascending,field" used while none has been saved.</summary>
    protected const string DEF_SORT_ORDER = "0,True,0";

    /// <summary>
    /// A column's index here is also the index of its cell in every row, and hidden columns keep
    /// their index.
    /// </summary>
    protected List<NorlaniaGridColumn> _columns = new List<NorlaniaGridColumn>();
    /// <summary>
    /// Holds every row whatever the search, in the order added; UpdateRow puts a replaced row at
    /// the end.
    /// </summary>
    protected List<NorlaniaGridRow> _allRows = new List<NorlaniaGridRow>();
    /// <summary>Rows passing the search, in display (sorted) order.</summary>
    protected List<NorlaniaGridRow> _showableRows = new List<NorlaniaGridRow>();
    /// <summary>
    /// -1 means unsorted; Sort and SortedIndex treat any index outside _columns the same way, so
    /// AddRow then appends.
    /// </summary>
    protected int _sortedColumn = -1;
    protected bool _sortAscending = true;
    /// <summary>
    /// Only matters for multi-value columns, where it picks which tab-separated part SortText
    /// returns.
    /// </summary>
    protected int _sortedField;
    /// <summary>Width of a column that only holds an icon; also the width of the check column.</summary>
    protected int _iconColumnWidth;

    /// <summary>
    /// Its Value is the index in _showableRows of the top row drawn; it is shown only when the rows
    /// do not fit.
    /// </summary>
    private readonly VScrollBar _scrollBar = new VScrollBar();
    private NorlaniaGridStyle _gridStyle = NorlaniaGridStyle.Plain;
    private Color _headerBackColor = SystemColors.ControlDark;
    private int _maxTextLinesPerRow = 1;
    /// <summary>
    /// RowHeight uses the smaller of this and _maxTextLinesPerRow, so Memo's 2 lines still give
    /// one-line rows while the maximum is 1.
    /// </summary>
    private int _textLinesPerRow = 1;
    private string _searchText;
    /// <summary>
    /// Focus and anchor are indexes into _showableRows, -1 for none; the anchor is the fixed end of
    /// a Shift range.
    /// </summary>
    private int _focusIndex = -1;
    private int _anchorIndex = -1;

    public event GridClickedEventHandler RowDoubleClicked;
    public event EventHandler GridCleared;
    public event EventHandler SelectionChanged;
    public event EventHandler<ExportEventArgs> PrintClicked;
    public event EventHandler<ExportEventArgs> ExportToPdfClicked;
    public event EventHandler<ExportEventArgs> ExportToExcelClicked;

    /// <summary>
    /// UserPaint with double buffering because OnPaint draws the whole grid; Selectable lets it
    /// take focus so OnKeyDown receives keys.
    /// </summary>
    public NorlaniaGrid()
    {
      Name = "NorlaniaGrid";
      _iconColumnWidth = _x20;
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
               | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
      BackColor = SystemColors.Window;
      _scrollBar.Dock = DockStyle.Right;
      _scrollBar.Visible = false;
      // Painting reads the scroll value through FirstRow, so a repaint is all a scroll needs.
      _scrollBar.ValueChanged += (sender, e) => Invalidate();
      Controls.Add(_scrollBar);
    }

    #region Properties

    public NorlaniaGridStyle GridStyle
    {
      get => _gridStyle;
      set
      {
        _gridStyle = value;
        // Switching away from Memo later keeps TextLinesPerRow at its current value.
        if (value == NorlaniaGridStyle.Memo)
        {
          _textLinesPerRow = 2;
        }
        // The check column appears or disappears with the style, which changes the width left for
        // the other columns.
        Relayout();
      }
    }

    public Color HeaderBackColor
    {
      get => _headerBackColor;
      set
      {
        _headerBackColor = value;
        Invalidate();
      }
    }

    public int MaxTextLinesPerRow
    {
      get => _maxTextLinesPerRow;
      set
      {
        // Values below 1 become 1.
        _maxTextLinesPerRow = Math.Max(1, value);
        Relayout();
      }
    }

    /// <summary>Lines of text each row shows, at most MaxTextLinesPerRow.</summary>
    public int TextLinesPerRow
    {
      get => _textLinesPerRow;
      set
      {
        _textLinesPerRow = Math.Max(1, value);
        // Relayout touches the scroll bar, so a call from another thread is marshalled to the UI
        // thread; the field is set at once either way.
        if (InvokeRequired) BeginInvoke((MethodInvoker)Relayout);
        else Relayout();
      }
    }

    public int RowCount => _showableRows.Count;

    public bool IsSearchApplied => !string.IsNullOrEmpty(_searchText);

    public string SearchString => _searchText ?? string.Empty;

    protected bool HasCheckColumn => _gridStyle != NorlaniaGridStyle.Plain;

    private int HeaderHeight => Font.Height + _y10;

    /// <summary>
    /// E.g. TextLinesPerRow 2, MaxTextLinesPerRow 3 and a Font.Height of 13 give 26 plus _y5.
    /// </summary>
    private int RowHeight => Math.Min(_textLinesPerRow, _maxTextLinesPerRow) * Font.Height + _y5;

    private int ContentWidth => ClientSize.Width - (_scrollBar.Visible ? _scrollBar.Width : 0);

    /// <summary>
    /// Counts only full rows, and is at least 1 so paging and scroll arithmetic never use 0; e.g.
    /// height 200, header 23, row 18 gives 177 / 18 = 9.
    /// </summary>
    private int VisibleRowCount => Math.Max(1, (ClientSize.Height - HeaderHeight) / RowHeight);

    private int FirstRow => _scrollBar.Visible ? _scrollBar.Value : 0;

    #endregion

    #region Columns and rows

    public int AddColumn(string name) => AddColumn(new NorlaniaGridColumn(name));

    public int AddColumn(string name, int width) => AddColumn(new NorlaniaGridColumn(name, width));

    /// <summary>Adds a column at the right and returns its index.</summary>
    public int AddColumn(NorlaniaGridColumn column)
    {
      _columns.Add(column);
      // Pads existing rows so row[i] is valid for the new column when painting and sorting.
      _allRows.ForEach(row => row.EnsureColumns(_columns.Count));
      Relayout();
      return _columns.Count - 1;
    }

    /// <summary>A new, empty row with a cell for every column; AddRow shows it.</summary>
    public NorlaniaGridRow NewRow()
    {
      return new NorlaniaGridRow(_columns.Count);
    }

    /// <summary>Adds a row at its place in the current sort order.</summary>
    public void AddRow(NorlaniaGridRow row)
    {
      // A row built before more columns were added gets the missing cells here.
      row.EnsureColumns(_columns.Count);
      _allRows.Add(row);
      // A row hidden by the search goes only into _allRows; a later Search brings it in.
      if (MatchesSearch(row))
      {
        // Binary insertion keeps _showableRows sorted without sorting it again.
        _showableRows.Insert(SortedIndex(row), row);
      }
      Relayout();
    }

    /// <summary>
    /// Replaces the row with the same id, keeping its check and selection, and moves it to its
    /// sorted place; a row with a new id is added.
    /// </summary>
    public void UpdateRow(NorlaniaGridRow row)
    {
      // Matches on Id and takes only the first match.
      NorlaniaGridRow old = _allRows.FirstOrDefault(r => r.Id == row.Id);
      if (old != null)
      {
        // Copies the state before the old row is dropped, so callers can pass a freshly built row.
        row.Checked = old.Checked;
        row.Selected = old.Selected;
        _allRows.Remove(old);
        _showableRows.Remove(old);
      }
      // If the new contents no longer match the search, the row stays hidden.
      AddRow(row);
    }

    public void DeleteRow(Guid id)
    {
      _allRows.RemoveAll(row => row.Id == id);
      // The selection event is raised only when a shown row disappeared.
      if (_showableRows.RemoveAll(row => row.Id == id) > 0)
      {
        // Keeps focus on the new last row when it pointed past the end; an emptied list gives -1.
        _focusIndex = Math.Min(_focusIndex, _showableRows.Count - 1);
        OnSelectionChanged();
      }
      Relayout();
    }

    public void Clear()
    {
      _allRows.Clear();
      _showableRows.Clear();
      _focusIndex = _anchorIndex = -1;
      // Reset before Relayout, which then hides the scroll bar.
      _scrollBar.Value = 0;
      Relayout();
      GridCleared?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Sorting and searching

    /// <summary>Sorts the rows on the current sort column, direction and field.</summary>
    public virtual void Sort()
    {
      // With no valid sort column the rows keep their insertion or filter order.
      if (_sortedColumn < 0 || _sortedColumn >= _columns.Count)
      {
        return;
      }
      // OrderBy is stable, so rows with equal keys keep their current relative order.
      List<NorlaniaGridRow> sorted = _showableRows.OrderBy(row => row, Comparer<NorlaniaGridRow>.Create(CompareRows)).ToList();
      _showableRows.Clear();
      _showableRows.AddRange(sorted);
      Invalidate();
    }

    /// <summary>
    /// Neither checks the column nor resets _sortedField, and it does not call SaveSortOrder; only
    /// header clicks do.
    /// </summary>
    public void Sort(int column, bool ascending)
    {
      _sortedColumn = column;
      _sortAscending = ascending;
      Sort();
    }

    /// <summary>Called after the user chose a sort order, so a subclass can keep it.</summary>
    protected virtual void SaveSortOrder(int column, bool ascending, int field)
    {
    }

    /// <summary>Shows only the rows with text in any cell that contains text, ignoring case.</summary>
    public void Search(string text)
    {
      // Blank or whitespace-only text removes the search; other text is trimmed, so "  abc "
      // searches for "abc".
      _searchText = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
      _showableRows.Clear();
      _showableRows.AddRange(_allRows.Where(MatchesSearch));
      // Rows that become hidden lose their selection, so they do not come back selected when the
      // search changes; their checks remain.
      _allRows.Where(row => !MatchesSearch(row)).ToList().ForEach(row => row.Selected = false);
      // The rebuilt list follows _allRows order, so it has to be sorted again.
      Sort();
      _focusIndex = _anchorIndex = -1;
      _scrollBar.Value = 0;
      Relayout();
      OnSelectionChanged();
    }

    public void ClearSearch()
    {
      Search(null);
    }

    private bool MatchesSearch(NorlaniaGridRow row)
    {
      // With no search every row matches; otherwise a value must contain the text as a substring,
      // compared with the current culture and ignoring case.
      return _searchText == null || row.GetAllValues().Any(value => value.IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
    }

    private int CompareRows(NorlaniaGridRow x, NorlaniaGridRow y)
    {
      NorlaniaGridColumn column = _columns[_sortedColumn];
      // Compares SortText values with the column's own Comparer, so a multi-value column sorts on
      // the chosen field.
      int result = column.Comparer.Compare(column.SortText(x[_sortedColumn], _sortedField), column.SortText(y[_sortedColumn], _sortedField));
      return _sortAscending ? result : -result;
    }

    /// <summary>
    /// Upper-bound binary search: returns the place after the last row that compares less than or
    /// equal to the new one. E.g. with keys a, b, b, c, a new "b" goes to index 3.
    /// </summary>
    private int SortedIndex(NorlaniaGridRow row)
    {
      if (_sortedColumn < 0 || _sortedColumn >= _columns.Count)
      {
        return _showableRows.Count;
      }
      int low = 0, high = _showableRows.Count;
      while (low < high)
      {
        int middle = (low + high) / 2;
        if (CompareRows(_showableRows[middle], row) <= 0) low = middle + 1;
        else high = middle;
      }
      return low;
    }

    #endregion

    #region Selection and checks

    /// <summary>
    /// Only shown rows, in display order.
    /// </summary>
    public List<NorlaniaGridRow> GetSelectedRows()
    {
      return _showableRows.Where(row => row.Selected).ToList();
    }

    public List<Guid> GetSelectedRowIds()
    {
      return GetSelectedRows().Select(row => row.Id).ToList();
    }

    /// <summary>Id of the row with the keyboard focus, else of the first selected row, else Guid.Empty.</summary>
    public Guid GetSelectedRowId()
    {
      // The focused row wins only while it is still selected; after a Ctrl-click deselects it, the
      // first selected row is used.
      if (_focusIndex >= 0 && _focusIndex < _showableRows.Count && _showableRows[_focusIndex].Selected)
      {
        return _showableRows[_focusIndex].Id;
      }
      // FirstOrDefault on Guid yields Guid.Empty when nothing is selected.
      return GetSelectedRows().Select(row => row.Id).FirstOrDefault();
    }

    /// <summary>Ids of all checked rows, also those a search hides.</summary>
    public List<Guid> GetCheckedRowIds()
    {
      return _allRows.Where(row => row.Checked).Select(row => row.Id).ToList();
    }

    /// <summary>Checks exactly the rows whose id is in ids.</summary>
    public void CheckRows(IEnumerable<Guid> ids)
    {
      // Null ids uncheck every row.
      var set = new HashSet<Guid>(ids ?? Enumerable.Empty<Guid>());
      _allRows.ForEach(row => row.Checked = set.Contains(row.Id));
      Invalidate();
    }

    public void CheckAll()
    {
      // Only shown rows are checked; rows hidden by the search keep their state, while CheckNone
      // clears all rows.
      _showableRows.ForEach(row => row.Checked = true);
      Invalidate();
    }

    public void CheckNone()
    {
      _allRows.ForEach(row => row.Checked = false);
      Invalidate();
    }

    /// <summary>Selects only the row at height y (client coordinates) and returns it; null below the rows.</summary>
    public NorlaniaGridRow SelectRowFromY(int y)
    {
      int index = RowIndexFromY(y);
      if (index < 0)
      {
        return null;
      }
      SelectOnly(index);
      return _showableRows[index];
    }

    private int RowIndexFromY(int y)
    {
      if (y < HeaderHeight)
      {
        return -1;
      }
      // E.g. with FirstRow 10, a y two and a half rows below the header gives index 12; a point
      // below the last row gives -1.
      int index = FirstRow + (y - HeaderHeight) / RowHeight;
      return index < _showableRows.Count ? index : -1;
    }

    private void SelectOnly(int index)
    {
      // Clears only shown rows, which after Search are the only selected ones.
      _showableRows.ForEach(row => row.Selected = false);
      _showableRows[index].Selected = true;
      // Moves the anchor too, so a following Shift move starts a range here.
      _focusIndex = _anchorIndex = index;
      ScrollIntoView(index);
      OnSelectionChanged();
    }

    private void SelectRange(int from, int to)
    {
      _showableRows.ForEach(row => row.Selected = false);
      // The order of from and to does not matter; e.g. anchor 5 with to 2 selects rows 2 to 5 and
      // puts focus on 2.
      for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
      {
        _showableRows[i].Selected = true;
      }
      // The anchor is left alone, so repeated Shift moves stretch from the same row.
      _focusIndex = to;
      ScrollIntoView(to);
      OnSelectionChanged();
    }

    private void OnSelectionChanged()
    {
      Invalidate();
      SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ScrollIntoView(int index)
    {
      if (!_scrollBar.Visible) return;
      // A row above the view goes to the top; one below goes to the bottom. E.g. Value 0, 9
      // visible rows and index 12 give Value 4.
      if (index < _scrollBar.Value) _scrollBar.Value = index;
      else if (index >= _scrollBar.Value + VisibleRowCount) _scrollBar.Value = Math.Min(MaxFirstRow(), index - VisibleRowCount + 1);
    }

    /// <summary>
    /// Top row index that still fills the view; e.g. 30 rows and 9 visible give 21.
    /// </summary>
    private int MaxFirstRow() => Math.Max(0, _showableRows.Count - VisibleRowCount);

    #endregion

    #region Column visibility

    /// <summary>Visibility of the columns as "1" and "0" joined by commas, e.g. "1,0,1".</summary>
    public string GetColumnsVisibility()
    {
      // Lists every column, hidden ones included, in index order.
      return string.Join(",", _columns.Select(column => column.Visible ? "1" : "0"));
    }

    /// <summary>Applies a GetColumnsVisibility string; columns it does not mention stay visible.</summary>
    public void LoadColumnsVisibility(string visibility)
    {
      // Empty entries are dropped before indexing, so "1,,0" hides the second column; null or
      // empty text shows all columns.
      string[] parts = (visibility ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < _columns.Count; i++)
      {
        // Any part other than "0" means visible.
        _columns[i].Visible = i >= parts.Length || parts[i].Trim() != "0";
      }
      Relayout();
    }

    /// <summary>Called after the user showed or hid a column; the grid is laid out again.</summary>
    public virtual void SaveColumnsVisibility()
    {
      // An override that does not call this leaves the column widths from before the change.
      Relayout();
    }

    /// <summary>Called when the control is created, so a subclass can restore saved visibility.</summary>
    protected virtual void SetColumnsVisibility()
    {
    }

    protected override void OnCreateControl()
    {
      base.OnCreateControl();
      // Runs once, when the handle is created, after the base class has finished.
      SetColumnsVisibility();
    }

    #endregion

    #region Printing

    /// <summary>Text above a printed or exported grid: when it was made and the search applied.</summary>
    protected virtual string GetHeadText()
    {
      string text = "Afgedrukt op " + DateTime.Now.ToString("dd-MM-yyyy HH:mm");
      // The second line is added only while a search is applied.
      return IsSearchApplied ? text + Environment.NewLine + "Zoekterm: " + _searchText : text;
    }

    /// <summary>
    /// The visible columns of all or the selected rows as a landscape A4 table under headText,
    /// followed by a bold totals line when totals is given (one text per column).
    /// </summary>
    protected PrintableDocument GeneratePrintableDocument(string headText, string[] totals, bool selectedRowsOnly)
    {
      // Sizes are in the same units as document.PageWidth.
      const float margin = 10f, lineHeight = 5f, fontSize = 8f;
      var document = new PrintableDocument { Title = Name, Landscape = true };
      List<int> visible = Enumerable.Range(0, _columns.Count).Where(i => _columns[i].Visible).ToList();
      // Uses the on-screen widths scaled to the page; a width of 0 still counts as 1 so each
      // column gets a slot. E.g. widths 100 and 300 with 270 between the margins give a scale of
      // 0.675, so 67.5 and 202.5.
      float totalWidth = visible.Sum(i => (float)Math.Max(_columns[i].ActualWidth, 1));
      // The total is 0 only when no column is visible.
      float scale = totalWidth > 0 ? (document.PageWidth - 2 * margin) / totalWidth : 0f;
      List<NorlaniaGridRow> rows = selectedRowsOnly ? GetSelectedRows() : _showableRows;

      PrintablePage page = null;
      float y = 0f;
      // Writes one line across the visible columns at y and moves y down; values missing at the
      // end leave blank cells.
      void Line(string[] values, bool bold)
      {
        float x = margin;
        foreach (int i in visible)
        {
          float width = Math.Max(_columns[i].ActualWidth, 1) * scale;
          // Multi-line display text is joined with spaces so it fits the single print line.
          string text = i < values.Length ? _columns[i].DisplayText(values[i]).Replace(Environment.NewLine, " ") : string.Empty;
          page.AddText(text, x, y, width - 1f, lineHeight, fontSize: fontSize, bold: bold,
            alignment: _columns[i].AlignLeft ? HorizontalAlignment.Left : HorizontalAlignment.Right);
          x += width;
        }
        y += lineHeight;
      }
      // Every page repeats the head text, the bold column names and a rule under them; head lines
      // are split on "\r\n" or "\n", and blank ones are dropped.
      void NewPage()
      {
        page = document.AddPage();
        y = margin;
        foreach (string text in (headText ?? string.Empty).Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
          page.AddText(text, margin, y, document.PageWidth - 2 * margin, 6f, fontSize: 10f, bold: true);
          y += 6f;
        }
        Line(_columns.Select(column => column.Name).ToArray(), true);
        page.AddLine(margin, y, document.PageWidth - margin, y);
      }

      // There is always at least one page, so an empty row list still prints the header.
      NewPage();
      foreach (NorlaniaGridRow row in rows)
      {
        // Breaks before a line that would cross the bottom margin.
        if (y + lineHeight > document.PageHeight - margin) NewPage();
        Line(row.GetAllValues(), false);
      }
      if (totals != null)
      {
        // Needs room for two lines, so the rule and the totals stay on the same page.
        if (y + 2 * lineHeight > document.PageHeight - margin) NewPage();
        page.AddLine(margin, y, document.PageWidth - margin, y);
        Line(totals, true);
      }
      return document;
    }

    #endregion

    #region Layout and painting

    /// <summary>
    /// Returns once the control is disposed, for example when a call queued by TextLinesPerRow runs
    /// late.
    /// </summary>
    private void Relayout()
    {
      if (IsDisposed) return;
      int visibleRows = VisibleRowCount;
      bool needScroll = _showableRows.Count > visibleRows;
      _scrollBar.Visible = needScroll;
      if (needScroll)
      {
        _scrollBar.Minimum = 0;
        _scrollBar.LargeChange = visibleRows;
        _scrollBar.SmallChange = 1;
        // With Maximum = Count - 1 and LargeChange equal to the visible rows, the largest value
        // the WinForms scroll bar lets the user reach equals MaxFirstRow.
        _scrollBar.Maximum = _showableRows.Count - 1;
        // Pulls the view back when rows were removed; when the bar is hidden its value stays, but
        // FirstRow then gives 0.
        _scrollBar.Value = Math.Min(_scrollBar.Value, MaxFirstRow());
      }
      LayoutColumns();
      Invalidate();
    }

    private void LayoutColumns()
    {
      // Starts from the width beside the scroll bar and check column; fixed, header and content
      // columns take their width first, and fill columns share what is left.
      int available = ContentWidth - (HasCheckColumn ? _iconColumnWidth : 0);
      var fill = new List<NorlaniaGridColumn>();
      foreach (NorlaniaGridColumn column in _columns.Where(c => c.Visible))
      {
        // The caption is measured in the bold header font plus _x10, so it sets a lower bound for
        // fill columns.
        int header = TextRenderer.MeasureText(column.Name ?? string.Empty, _boldFont).Width + _x10;
        int width;
        if (column.IsFill)
        {
          fill.Add(column);
          width = header;
        }
        else if (column.FitsHeader) width = header;
        else if (column.FitsContent) width = Math.Max(header, WidestText(column));
        else width = column.Width;
        column.ActualWidth = Cap(column, width);
        available -= column.IsFill ? 0 : column.ActualWidth;
      }
      // E.g. two Proportional columns with Width 200 and 100 and 300 left over get 200 and 100;
      // other fill kinds each weigh _x100, so they split evenly.
      float weights = fill.Sum(c => (float)Weight(c));
      foreach (NorlaniaGridColumn column in fill)
      {
        // A negative remainder counts as 0, so fill columns keep their caption width; int
        // truncation can leave a few pixels unused.
        int share = weights > 0 ? (int)(Math.Max(available, 0) * Weight(column) / weights) : 0;
        column.ActualWidth = Cap(column, Math.Max(column.ActualWidth, share));
      }
    }

    private int Weight(NorlaniaGridColumn column)
    {
      return column.WidthType == NorlaniaGridColumn.ColumnWidthType.Proportional ? Math.Max(column.Width, column.ActualWidth) : _x100;
    }

    private static int Cap(NorlaniaGridColumn column, int width)
    {
      return column.MaxWidth > 0 ? Math.Min(width, column.MaxWidth) : width;
    }

    private int WidestText(NorlaniaGridColumn column)
    {
      int index = _columns.IndexOf(column);
      int widest = 0;
      // Measures at most the first 500 shown rows to limit the cost of measuring text.
      foreach (NorlaniaGridRow row in _showableRows.Take(500))
      {
        widest = Math.Max(widest, TextRenderer.MeasureText(column.DisplayText(row[index]), Font).Width);
      }
      return widest + _x10;
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      Relayout();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      Graphics g = e.Graphics;
      int width = ContentWidth;
      // Headers darker than half brightness get white text.
      bool darkHeader = _headerBackColor.GetBrightness() < 0.5f;
      using (var headerBrush = new SolidBrush(_headerBackColor))
        g.FillRectangle(headerBrush, 0, 0, width, HeaderHeight);
      int x = HasCheckColumn ? _iconColumnWidth : 0;
      for (int i = 0; i < _columns.Count; i++)
      {
        if (!_columns[i].Visible) continue;
        string caption = _columns[i].Name + (i == _sortedColumn ? (_sortAscending ? " ▲" : " ▼") : string.Empty);
        var cell = new Rectangle(x, 0, _columns[i].ActualWidth, HeaderHeight);
        TextRenderer.DrawText(g, caption, _boldFont, cell, darkHeader ? Color.White : Color.Black, Flags(_columns[i], 1));
        x += _columns[i].ActualWidth;
      }

      int rowHeight = RowHeight;
      int lines = Math.Min(_textLinesPerRow, _maxTextLinesPerRow);
      // Draws from FirstRow down until rows run out or the client area ends, so a partly visible
      // last row is drawn too.
      for (int index = FirstRow, y = HeaderHeight; index < _showableRows.Count && y < ClientSize.Height; index++, y += rowHeight)
      {
        NorlaniaGridRow row = _showableRows[index];
        // Stripes follow the index in _showableRows, so they stay with their rows while scrolling.
        Color back = row.Selected ? SystemColors.Highlight : (index % 2 == 0 ? SystemColors.Window : Color.FromArgb(245, 245, 245));
        using (var brush = new SolidBrush(back))
          g.FillRectangle(brush, 0, y, width, rowHeight);
        x = 0;
        if (HasCheckColumn)
        {
          // The box is at most one font height, 2 smaller, and centred in the check column.
          int box = Math.Min(_iconColumnWidth, Font.Height) - 2;
          ControlPaint.DrawCheckBox(g, (x + _iconColumnWidth - box) / 2, y + (rowHeight - box) / 2, box, box,
            ButtonState.Flat | (row.Checked ? ButtonState.Checked : ButtonState.Normal));
          x = _iconColumnWidth;
        }
        for (int i = 0; i < _columns.Count; i++)
        {
          if (!_columns[i].Visible) continue;
          // A row color of Color.Empty means the control's ForeColor; selected rows always use
          // HighlightText.
          Color fore = row.Selected ? SystemColors.HighlightText : (row.GetColor(i).IsEmpty ? ForeColor : row.GetColor(i));
          var cell = new Rectangle(x + 2, y, _columns[i].ActualWidth - 4, rowHeight);
          string text = _columns[i].DisplayText(row[i]);
          // One-line rows join the lines with two spaces, so multi-value cells still show every
          // field.
          if (lines == 1) text = text.Replace(Environment.NewLine, "  ");
          TextRenderer.DrawText(g, text, Font, cell, fore, Flags(_columns[i], lines));
          x += _columns[i].ActualWidth;
        }
      }
    }

    private static TextFormatFlags Flags(NorlaniaGridColumn column, int lines)
    {
      TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis
                              | (column.AlignLeft ? TextFormatFlags.Left : TextFormatFlags.Right)
                              | (lines > 1 ? TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl : TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
      return column.PathShortening ? flags | TextFormatFlags.PathEllipsis : flags;
    }

    #endregion

    #region Mouse and keyboard

    /// <summary>
    /// Takes focus so the arrow and paging keys reach OnKeyDown.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      Focus();
      if (e.Y < HeaderHeight)
      {
        if (e.Button == MouseButtons.Left) SortOnHeader(e.X);
        return;
      }
      int index = RowIndexFromY(e.Y);
      if (index < 0) return;
      NorlaniaGridRow row = _showableRows[index];
      // The check flips before the selection step; each left-click path then ends in
      // OnSelectionChanged, which also repaints the check.
      if (e.Button == MouseButtons.Left && HasCheckColumn && (e.X < _iconColumnWidth || _gridStyle == NorlaniaGridStyle.SortableWithRowSelect))
      {
        row.Checked = !row.Checked;
      }
      // A right-click on a selected row keeps a multi-selection, so the menu's selection items act
      // on it.
      if (e.Button == MouseButtons.Right && row.Selected) return;
      if ((ModifierKeys & Keys.Control) == Keys.Control)
      {
        // Ctrl flips only this row and moves focus and anchor to it.
        row.Selected = !row.Selected;
        _focusIndex = _anchorIndex = index;
        OnSelectionChanged();
      }
      else if ((ModifierKeys & Keys.Shift) == Keys.Shift && _anchorIndex >= 0) SelectRange(_anchorIndex, index);
      else SelectOnly(index);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // The menu opens on release of the right button anywhere, the header included.
      if (e.Button == MouseButtons.Right) ShowMenu(e.Location);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
      base.OnMouseDoubleClick(e);
      // Double-clicks on the header or in the check column are ignored; the two clicks already
      // toggled the check in OnMouseDown.
      if (e.Y >= HeaderHeight && e.X >= (HasCheckColumn ? _iconColumnWidth : 0))
      {
        OnContentMouseDoubleClick(this, e);
      }
    }

    /// <summary>Double click below the header: selects the row there and raises RowDoubleClicked.</summary>
    protected virtual void OnContentMouseDoubleClick(object sender, MouseEventArgs e)
    {
      NorlaniaGridRow row = SelectRowFromY(e.Y);
      if (row != null)
      {
        RowDoubleClicked?.Invoke(this, new GridClickedEventArgs(row.Id));
      }
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
      base.OnMouseWheel(e);
      if (_scrollBar.Visible)
      {
        // A standard wheel notch of 120 moves 3 rows; the result stays between 0 and MaxFirstRow.
        _scrollBar.Value = Math.Max(0, Math.Min(MaxFirstRow(), _scrollBar.Value - e.Delta / 40));
      }
    }

    /// <summary>
    /// Without this, WinForms would use these keys to move focus to another control.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
    {
      switch (keyData & Keys.KeyCode)
      {
        case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
          return true;
      }
      return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (e.Handled || _showableRows.Count == 0) return;
      int last = _showableRows.Count - 1;
      int target;
      switch (e.KeyCode)
      {
        case Keys.Up: target = _focusIndex - 1; break;
        case Keys.Down: target = _focusIndex + 1; break;
        // Page keys move by one view of rows.
        case Keys.PageUp: target = _focusIndex - VisibleRowCount; break;
        case Keys.PageDown: target = _focusIndex + VisibleRowCount; break;
        case Keys.Home: target = 0; break;
        case Keys.End: target = last; break;
        case Keys.Space:
          // Each selected row flips on its own, so a mixed set stays mixed.
          if (HasCheckColumn) GetSelectedRows().ForEach(row => row.Checked = !row.Checked);
          Invalidate();
          e.Handled = true;
          return;
        case Keys.Return:
          Guid id = GetSelectedRowId();
          // Sends the focused row's id, or the first selected one.
          if (GetSelectedRows().Count > 0) RowDoubleClicked?.Invoke(this, new GridClickedEventArgs(id));
          e.Handled = true;
          return;
        // Selects all shown rows but leaves focus and anchor where they are.
        case Keys.A when e.Control:
          _showableRows.ForEach(row => row.Selected = true);
          OnSelectionChanged();
          e.Handled = true;
          return;
        default:
          return;
      }
      // Clamps into range; e.g. with focus -1, Up and Down both give row 0.
      target = Math.Max(0, Math.Min(last, target));
      // Shift without an anchor falls back to a single selection.
      if (e.Shift && _anchorIndex >= 0) SelectRange(_anchorIndex, target);
      else SelectOnly(target);
      e.Handled = true;
    }

    /// <summary>
    /// Hit-tests the visible columns the same way OnPaint places them. A new column sorts ascending
    /// on field 0; the same column flips direction. On a multi-value column a click while
    /// descending moves to the next field, ascending. With 3 fields the cycle is f0 up, f0 down, f1
    /// up, f1 down, f2 up, f2 down and back to f0.
    /// </summary>
    private void SortOnHeader(int mouseX)
    {
      int x = HasCheckColumn ? _iconColumnWidth : 0;
      for (int i = 0; i < _columns.Count; i++)
      {
        if (!_columns[i].Visible) continue;
        if (mouseX >= x && mouseX < x + _columns[i].ActualWidth)
        {
          if (i == _sortedColumn && _columns[i] is NorlaniaGridMultiValueColumn multi && !_sortAscending)
          {
            _sortedField = (_sortedField + 1) % Math.Max(1, multi.FieldNames.Length);
            _sortAscending = true;
          }
          else
          {
            _sortAscending = i != _sortedColumn || !_sortAscending;
            if (i != _sortedColumn) _sortedField = 0;
          }
          _sortedColumn = i;
          Sort();
          SaveSortOrder(_sortedColumn, _sortAscending, _sortedField);
          return;
        }
        x += _columns[i].ActualWidth;
      }
    }

    private void ShowMenu(Point location)
    {
      // A new menu is built on each right-click, so it reflects the current handlers, selection
      // and columns.
      var menu = new ContextMenuStrip();
      void Add(string text, EventHandler<ExportEventArgs> handler, bool selected)
      {
        // An event with no subscribers adds no item.
        if (handler == null) return;
        ToolStripItem item = menu.Items.Add(text);
        // Selection items are disabled while no shown row is selected.
        item.Enabled = !selected || GetSelectedRows().Count > 0;
        item.Click += (sender, e) => handler(this, new ExportEventArgs(selected));
      }
      Add("Afdrukken", PrintClicked, false);
      Add("Selectie afdrukken", PrintClicked, true);
      Add("Exporteren naar pdf", ExportToPdfClicked, false);
      Add("Selectie exporteren naar pdf", ExportToPdfClicked, true);
      Add("Exporteren naar Excel", ExportToExcelClicked, false);
      Add("Selectie exporteren naar Excel", ExportToExcelClicked, true);
      // The separator is added only when there are print or export items above it.
      if (menu.Items.Count > 0) menu.Items.Add(new ToolStripSeparator());
      var columns = new ToolStripMenuItem("Kolommen");
      // Columns without a name cannot be shown or hidden from this menu.
      foreach (NorlaniaGridColumn column in _columns.Where(c => !string.IsNullOrEmpty(c.Name)))
      {
        var item = new ToolStripMenuItem(column.Name) { Checked = column.Visible, CheckOnClick = true };
        item.CheckedChanged += (sender, e) =>
        {
          column.Visible = item.Checked;
          SaveColumnsVisibility();
        };
        columns.DropDownItems.Add(item);
      }
      menu.Items.Add(columns);
      menu.Show(this, location);
    }

    #endregion
  }
}
