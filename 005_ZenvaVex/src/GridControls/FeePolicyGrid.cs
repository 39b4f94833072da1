/*
 * Fills a grid with one row per fee policy: its name, the full name of its kind, its default
 * amount as printed money and whether it has its own office costs. Unlike the employee and role
 * grids, the constructor neither reads nor subscribes to change events, so the grid stays empty
 * until its owner calls Requery.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
  /// <summary>The fee policies with their kind, amount and office costs; FeePolicySettings requeries it on changes.</summary>
  internal class FeePolicyGrid : UriosGrid
  {
    private readonly int _columnName, _columnType, _columnAmount, _columnOfficeCosts;

    public FeePolicyGrid()
    {
      Name = "FeePolicyGrid";
      HeaderBackColor = Global.NeutralColor;
      _columnName = AddColumn("Naam", DpiAwareX(150));
      _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
      _columnType = AddColumn("Soort", DpiAwareX(120));
      var amount = new NorlaniaGridColumn("Bedrag", DpiAwareX(75));
      amount.AlignLeft = false;
      // The cells hold printed amount strings, so sorting this column relies on this comparer
      // rather than plain text order.
      amount.Comparer = Norlania.Library.Comparers.NumericStringComparer.Instance;
      _columnAmount = AddColumn(amount);
      _columnOfficeCosts = AddColumn("Kantoorkosten", DpiAwareX(100));
    }

    public void Requery()
    {
      // Every Requery replaces all rows, without showing the wait cursor.
      Clear();
      var list = new FeePolicyList();
      list.ReadAll();
      foreach (FeePolicy policy in list)
      {
        NorlaniaGridRow row = NewRow();
        row.Id = policy.Id;
        row.SetValue(_columnName, policy.Name);
        row.SetValue(_columnType, policy.Type.FullName);
        row.SetValue(_columnAmount, policy.DefaultAmount.MoneyToPrintableString());
        row.SetValue(_columnOfficeCosts, policy.OfficeCosts ? "eigen" : "standaard");
        AddRow(row);
      }
    }

    protected override string GenerateHeadLine(ExportEventArgs e) => null;

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e) => null;
  }
}
