/*
 * Shows office cost percentages by start date, either the default set or the set of one fee
 * policy. Both public Requery overloads only build an OfficeCostsFilter and pass it to the private
 * Requery, which clears the grid and adds one row per percentage read with that filter.
 */
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using Norlania.GUI;
using Norlania.Library;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.BusinessLayer.Entities.Lists;
using System;

namespace ZenvaVex.GridControls {
  class OfficeCostsGrid : UriosGrid {
    private readonly int _columnStartDate;
    private readonly int _columnPercentage;

    public OfficeCostsGrid()
    {
      HeaderBackColor = Global.NeutralColor;
      NorlaniaGridColumn startDate = new NorlaniaGridColumn("Start");
      startDate.WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSpace;
      startDate.Comparer = Norlania.Library.Comparers.DateStringComparer.Instance;
      _columnStartDate = AddColumn(startDate);
      NorlaniaGridColumn percentage = new NorlaniaGridColumn("Percentage", DpiAwareX(75));
      percentage.AlignLeft = false;
      percentage.Comparer = Norlania.Library.Comparers.NumericStringComparer.Instance;
      _columnPercentage = AddColumn(percentage);
      // Sorts on column 0, the start date column, whose text is compared as dates rather than as
      // plain strings.
      Sort(0, true);
    }

    public void Requery()
    {
      OfficeCostsFilter filter = new OfficeCostsFilter();
      // Only DefaultOnly is set, so no fee policy narrows the read.
      filter.DefaultOnly = true;
      Requery(filter);
    }

    public void Requery(Guid feePolicyId)
    {
      OfficeCostsFilter filter = new OfficeCostsFilter();
      filter.FeePolicyId = feePolicyId;
      Requery(filter);
    }

    private void Requery(OfficeCostsFilter filter)
    {
      // Clearing first makes each call replace the rows rather than add to them.
      Clear();
      OfficeCostsList RecofaFactorList = new OfficeCostsList();
      RecofaFactorList.ReadList(filter);
      foreach (OfficeCostsPercentage officeCosts in RecofaFactorList)
      {
        AddRow(CreateRow(officeCosts));
      }
    }

    private NorlaniaGridRow CreateRow(OfficeCostsPercentage percentage)
    {
      NorlaniaGridRow row = NewRow();
      row.Id = percentage.Id;
      row.SetValue(_columnStartDate, NorlaniaToStringConverter.DateToString(percentage.StartDate));
      // The percentage is stored as printable text, and NumericStringComparer sorts that text by
      // its numeric value.
      row.SetValue(_columnPercentage, NorlaniaToStringConverter.PercentageToPrintableString(percentage.Percentage));
      return row;
    }

    #region Override ExportableGrid methods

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
