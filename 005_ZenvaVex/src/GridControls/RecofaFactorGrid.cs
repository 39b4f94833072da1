/*
 * Shows one employee's factors by start date and factor value. Requery clears the grid and adds a
 * row for each entry of the employee's RecofaFactors; a null employee throws
 * NullReferenceException.
 */
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using Norlania.GUI;
using Norlania.Library;

namespace ZenvaVex.GridControls {
  class RecofaFactorGrid : UriosGrid {
    private readonly int _columnStartDate;
    private readonly int _columnFactor;

    public RecofaFactorGrid()
    {
      Name = "RecofaFactorGrid";
      HeaderBackColor = Global.NeutralColor;
      NorlaniaGridColumn startDate = new NorlaniaGridColumn("Start", DpiAwareX(75));
      startDate.Comparer = Norlania.Library.Comparers.DateStringComparer.Instance;
      _columnStartDate = AddColumn(startDate);
      NorlaniaGridColumn factor = new NorlaniaGridColumn("Factor", DpiAwareX(75));
      factor.AlignLeft = false;
      factor.Comparer = Norlania.Library.Comparers.NumericStringComparer.Instance;
      _columnFactor = AddColumn(factor);
      // Sorts on column 0, the start date column, whose text is compared as dates.
      Sort(0, true);
    }

    public void Requery(Employee employee)
    {
      Clear();
      foreach (RecofaFactor recofaFactor in employee.RecofaFactors)
      {
        AddRow(CreateRow(recofaFactor));
      }
    }

    private NorlaniaGridRow CreateRow(RecofaFactor factor)
    {
      NorlaniaGridRow row = NewRow();
      row.Id = factor.Id;
      row.SetValue(_columnStartDate, NorlaniaToStringConverter.DateToString(factor.StartDate));
      // The factor becomes text here, and NumericStringComparer on this column orders that text by
      // number.
      row.SetValue(_columnFactor, NorlaniaToStringConverter.FactorToString(factor.Factor));
      return row;
    }

    #region Override ExportableGrid methods

    /// <summary>
    /// Neither a headline nor a total row is supplied for this grid.
    /// </summary>
    protected override string GenerateHeadLine(ExportEventArgs e)
    {
      return null;
    }

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
    {
      return null;
    }

    #endregion Override ExportableGrid methods
  }
}
