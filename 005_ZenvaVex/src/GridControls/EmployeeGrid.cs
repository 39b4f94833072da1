/*
 * Fills a grid with one row per employee: short name, full name, phone, e-mail, rights as text and
 * whether the employee is active. The constructor lays out the columns, hooks Requery to the
 * shared listener's employee-changed event and reads once, so the grid is filled as soon as it
 * exists. Each Requery clears all rows and reads every employee again, with the main window's wait
 * cursor shown meanwhile.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.GridControls
{
  /// <summary>
  /// The office's lawyers and employees (active ones first), refilled whenever an employee changes.
  /// </summary>
  internal class EmployeeGrid : UriosGrid
  {
    /// <summary>
    /// Column indexes returned by AddColumn in the order the columns are added; SetValue needs them
    /// to place each value.
    /// </summary>
    private readonly int _columnShortName, _columnName, _columnPhone, _columnEmail, _columnRights, _columnActive;

    public EmployeeGrid()
    {
      Name = "EmployeeGrid";
      HeaderBackColor = Global.NeutralColor;
      _columnShortName = AddColumn("Afkorting", DpiAwareX(75));
      _columnName = AddColumn("Naam", DpiAwareX(200));
      // Only the name column takes the width left over by the fixed-width columns.
      _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
      _columnPhone = AddColumn("Telefoon", DpiAwareX(100));
      _columnEmail = AddColumn("E-mail", DpiAwareX(150));
      _columnRights = AddColumn("Rechten", DpiAwareX(150));
      _columnActive = AddColumn("Actief", DpiAwareX(50));
      DataChangedEventListener.Instance.EmployeeChanged += OnEmployeeChanged;
      // The listener is a single shared instance, so without this its event would keep a disposed
      // grid reachable and still requery it.
      Disposed += (sender, e) => DataChangedEventListener.Instance.EmployeeChanged -= OnEmployeeChanged;
      Requery();
    }

    private void OnEmployeeChanged(object sender, DataChangedEventArgs e)
    {
      Requery();
    }

    public void Requery()
    {
      // The main window counts these calls and restores the cursor only when every set has been
      // released; the finally releases it even when reading fails.
      MainForm.Instance.SetHourglass();
      try
      {
        Clear();
        var list = new EmployeeList();
        list.ReadAll();
        foreach (Employee employee in list)
        {
          NorlaniaGridRow row = NewRow();
          // The row keeps the employee's Id so a selected row leads back to its record.
          row.Id = employee.Id;
          row.SetValue(_columnShortName, employee.ShortName);
          row.SetValue(_columnName, employee.FullName);
          row.SetValue(_columnPhone, employee.PhoneNumber);
          row.SetValue(_columnEmail, employee.Email);
          row.SetValue(_columnRights, RightsText(employee.UserRights));
          row.SetValue(_columnActive, employee.IsActive ? "ja" : "nee");
          AddRow(row);
        }
      }
      finally
      {
        MainForm.Instance.ReleaseHourglass();
      }
    }

    /// <summary>The rights as the user rights tab names them.</summary>
    internal static string RightsText(LawyerPermission rights)
    {
      switch (rights)
      {
        case LawyerPermission.OnlyActivities: return "Alleen tijdschrijven";
        case LawyerPermission.ActivitiesDisbursementsAndFullAgenda: return "Tijdschrijven, verschotten en agenda (I)";
        case LawyerPermission.ActivitiesDisbursementsAndFullAgendaAndViewAllHours: return "Tijdschrijven, verschotten en agenda (II)";
        case LawyerPermission.AllPermissionOwnInvoicesReminders: return "Alleen eigen omzet";
        // Every value not listed above, AllRights among them, shows as full rights.
        default: return "Alle rechten";
      }
    }

    protected override string GenerateHeadLine(ExportEventArgs e) => null;

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e) => null;
  }
}
