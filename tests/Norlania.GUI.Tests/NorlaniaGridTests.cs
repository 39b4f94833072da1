/*
 * Tests NorlaniaGrid through a subclass that reaches its protected members: the column list, the
 * shown rows, the layout offsets and GeneratePrintableDocument. The tests cover sorting, selection
 * by pixel height, checks, search, update and delete, painting, the column visibility string and
 * printing. Every test builds its own grid with two columns and adds rows by generated ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.Comparers;
using Norlania.Library.Printing;
using Xunit;

namespace Norlania.GUI.Tests
{
  public class NorlaniaGridTests
  {
    private class TestGrid : NorlaniaGrid
    {
      /// <summary>
      /// Column indexes as returned by AddColumn; they are used with SetValue, the row indexer and
      /// Sort.
      /// </summary>
      public readonly int Name_, Amount;

      public TestGrid()
      {
        GridStyle = NorlaniaGridStyle.CheckColumn;
        Name_ = AddColumn("Naam", 100);
        Amount = AddColumn("Bedrag", 80);
        // Right alignment and the numeric comparer make "1.000,00" sort by value after "300,00"
        // instead of as text.
        _columns[Amount].AlignLeft = false;
        _columns[Amount].Comparer = NumericStringComparer.Instance;
        // A fixed size gives the painting test a known area; pixels at Width - 5 lie past both
        // columns.
        Width = 400;
        Height = 300;
      }

      public Guid Add(string name, string amount)
      {
        NorlaniaGridRow row = NewRow();
        row.Id = Guid.NewGuid();
        row.SetValue(Name_, name);
        row.SetValue(Amount, amount);
        AddRow(row);
        return row.Id;
      }

      /// <summary>
      /// The names in the grid's current shown order, after sorting and search.
      /// </summary>
      public IList<string> Names => _showableRows.Select(row => row[Name_]).ToList();

      /// <summary>
      /// Assumes a layout of a header that is Font.Height + _y10 high and rows that are Font.Height
      /// + _y5 high each; the + 2 lands inside the row. For index 2 the result is Font.Height +
      /// _y10 + 2 * (Font.Height + _y5) + 2.
      /// </summary>
      public int RowY(int index) => Font.Height + _y10 + index * (Font.Height + _y5) + 2;

      public PrintableDocument Print(string[] totals, bool selected) => GeneratePrintableDocument("Kop", totals, selected);
    }

    [Fact]
    public void RowsKeepTheirIdsAndValuesInSortOrder()
    {
      var grid = new TestGrid();
      // The sort is set before any row exists, so each added row must be placed by the active
      // sort.
      grid.Sort(grid.Amount, true);
      Guid big = grid.Add("Bakker", "1.000,00");
      grid.Add("Jansen", "20,00");
      grid.Add("de Vries", "300,00");
      Assert.Equal(new[] { "Jansen", "de Vries", "Bakker" }, grid.Names);
      // SelectRowFromY both selects and returns the row; the third shown row holds the largest
      // amount.
      Assert.Equal(big, grid.SelectRowFromY(grid.RowY(2)).Id);
      grid.Sort(grid.Name_, true);
      // The lowercase "de Vries" sorts between B and J, so the name sort is expected to ignore
      // case.
      Assert.Equal(new[] { "Bakker", "de Vries", "Jansen" }, grid.Names);
      // The selection follows the row id, not the position, through a re-sort.
      Assert.Equal(big, grid.GetSelectedRowId());
      Assert.Equal(3, grid.RowCount);
    }

    [Fact]
    public void SelectionAndChecksGiveRowIds()
    {
      var grid = new TestGrid();
      Guid a = grid.Add("A", "1"), b = grid.Add("B", "2"), c = grid.Add("C", "3");
      Assert.Equal(Guid.Empty, grid.GetSelectedRowId());
      // A height below the last row selects nothing and returns null.
      Assert.Null(grid.SelectRowFromY(grid.RowY(10)));
      grid.SelectRowFromY(grid.RowY(1));
      Assert.Equal(b, grid.GetSelectedRowId());
      Assert.Equal(new[] { b }, grid.GetSelectedRowIds());
      grid.CheckRows(new[] { a, c });
      // Checked ids come back in row order.
      Assert.Equal(new[] { a, c }, grid.GetCheckedRowIds());
      grid.CheckNone();
      Assert.Empty(grid.GetCheckedRowIds());
    }

    [Fact]
    public void SearchHidesRowsButKeepsTheirChecks()
    {
      var grid = new TestGrid();
      Guid a = grid.Add("Jansen", "1");
      grid.Add("Pietersen", "2");
      grid.CheckRows(new[] { a });
      // The search is expected to ignore case and to match part of a name.
      grid.Search("piet");
      Assert.Equal(new[] { "Pietersen" }, grid.Names);
      // Checks survive on rows that the search hides.
      Assert.Equal(new[] { a }, grid.GetCheckedRowIds());
      grid.ClearSearch();
      Assert.Equal(2, grid.RowCount);
    }

    [Fact]
    public void UpdateReplacesTheRowWithTheSameIdAndDeleteRemovesIt()
    {
      var grid = new TestGrid();
      Guid a = grid.Add("Oud", "1");
      grid.CheckRows(new[] { a });
      NorlaniaGridRow row = grid.NewRow();
      row.Id = a;
      row.SetValue(grid.Name_, "Nieuw");
      // UpdateRow finds the row by Id and takes over its check, so the new row object reports
      // Checked.
      grid.UpdateRow(row);
      Assert.Equal(new[] { "Nieuw" }, grid.Names);
      Assert.True(row.Checked);
      bool cleared = false;
      grid.GridCleared += (sender, e) => cleared = true;
      grid.DeleteRow(a);
      Assert.Equal(0, grid.RowCount);
      // Clear on an already empty grid must still raise GridCleared.
      grid.Clear();
      Assert.True(cleared);
    }

    [Fact]
    public void PaintsTheHeaderAndTheSelectedRow()
    {
      var grid = new TestGrid { HeaderBackColor = System.Drawing.Color.DarkBlue };
      grid.Add("Jansen", "20,00");
      grid.SelectRowFromY(grid.RowY(0));
      using (var bitmap = new System.Drawing.Bitmap(grid.Width, grid.Height))
      {
        grid.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, grid.Width, grid.Height));
        // The header fill covers the full width, including the area past the last column.
        Assert.Equal(System.Drawing.Color.DarkBlue.ToArgb(), bitmap.GetPixel(grid.Width - 5, 2).ToArgb());
        // The selected row is painted in SystemColors.Highlight across the full width.
        Assert.Equal(System.Drawing.SystemColors.Highlight.ToArgb(), bitmap.GetPixel(grid.Width - 5, grid.RowY(0)).ToArgb());
      }
    }

    [Fact]
    public void ColumnVisibilityRoundTrips()
    {
      var grid = new TestGrid();
      // One flag per added column, separated by commas; the check column has none. Null resets
      // every column to visible.
      grid.LoadColumnsVisibility("1,0");
      Assert.Equal("1,0", grid.GetColumnsVisibility());
      grid.LoadColumnsVisibility(null);
      Assert.Equal("1,1", grid.GetColumnsVisibility());
    }

    [Fact]
    public void PrintedDocumentHoldsHeadRowsAndTotals()
    {
      var grid = new TestGrid();
      grid.Add("Jansen", "20,00");
      grid.Add("Bakker", "5,00");
      grid.SelectRowFromY(grid.RowY(0));
      // With selected false, every row is printed, and the totals array adds a row of its own.
      string all = grid.Print(new[] { "Totaal", "25,00" }, false).Pages.Single().GetText();
      Assert.Contains("Kop", all);
      Assert.Contains("Bakker", all);
      Assert.Contains("25,00", all);
      // With selected true, only the selected row is printed; null totals are allowed.
      string selected = grid.Print(null, true).Pages.Single().GetText();
      Assert.Contains("Jansen", selected);
      Assert.DoesNotContain("Bakker", selected);
    }
  }
}
