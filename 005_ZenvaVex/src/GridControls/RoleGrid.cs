/*
 * Fills a grid with one row per role: number, code and name. Like the employee grid, it reads once
 * on construction and again on every role change, clearing all rows each time and showing the wait
 * cursor while reading.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
  /// <summary>
  /// The roles a relation can have in a case, standard ones first (by number), refilled whenever a
  /// role changes.
  /// </summary>
  internal class RoleGrid : UriosGrid
  {
    private readonly int _columnNumber, _columnCode, _columnName;

    public RoleGrid()
    {
      Name = "RoleGrid";
      HeaderBackColor = Global.NeutralColor;
      var number = new NorlaniaGridColumn("Nummer", DpiAwareX(60));
      number.AlignLeft = false;
      // Numbers are stored as strings, so sorting this column relies on this comparer rather than
      // plain text order.
      number.Comparer = Norlania.Library.Comparers.NumericStringComparer.Instance;
      _columnNumber = AddColumn(number);
      _columnCode = AddColumn("Afkorting", DpiAwareX(75));
      _columnName = AddColumn("Naam", DpiAwareX(200));
      _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
      DataChangedEventListener.Instance.RoleChanged += OnRoleChanged;
      // Removes the handler from the shared listener once the grid is disposed, so it stops
      // requerying.
      Disposed += (sender, e) => DataChangedEventListener.Instance.RoleChanged -= OnRoleChanged;
      Requery();
    }

    private void OnRoleChanged(object sender, DataChangedEventArgs e)
    {
      Requery();
    }

    public void Requery()
    {
      MainForm.Instance.SetHourglass();
      try
      {
        Clear();
        var list = new RoleList();
        list.ReadAll();
        // Rows follow the order given by Role's own comparison; the grid adds no sorting of its
        // own.
        list.Sort();
        foreach (Role role in list)
        {
          NorlaniaGridRow row = NewRow();
          row.Id = role.Id;
          row.SetValue(_columnNumber, role.Number.ToString());
          row.SetValue(_columnCode, role.Code);
          row.SetValue(_columnName, role.Name);
          AddRow(row);
        }
      }
      finally
      {
        MainForm.Instance.ReleaseHourglass();
      }
    }

    protected override string GenerateHeadLine(ExportEventArgs e) => null;

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e) => null;
  }
}
