/*
 * Builds a per-employee hours report that splits time into five categories for the previous and
 * the current calendar year. ReadData fixes the period and fills four activity collections,
 * filtering three of them on the employees chosen in the Employees question. GenerateDocument then
 * adds one table per chosen employee, with a last-year row and a this-year row that sum durations
 * from those collections, and ends with a legend. Insolvency hours come from a separate grouped
 * query, and each row is marked inside or outside its case budget by adding up billed amounts per
 * case in date order. ReadData must run before GenerateDocument, because the tables read the
 * fields it sets.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
  public class TalretroBonusReport2 : ManagementReportAbstract
  {
    /// <summary>
    /// Set in ReadData to run from 1 January of the previous year up to today. It bounds the three
    /// list reads and is printed in the period paragraph.
    /// </summary>
    private Period _period;
    private ActivityList _activitiesDefaultCases;
    /// <summary>
    /// One grouped insolvency row, cut down to what CreateTableRow filters and sums. InsideBudget
    /// is fixed when the row is read, not when the report is generated.
    /// </summary>
    private class InsolvencyActivity
    {
      public DateTime Date;
      public Guid EmployeeId;
      public Guid CaseId;
      /// <summary>
      /// Summed duration in minutes, since the budget calculation divides it by 60 to get hours.
      /// </summary>
      public int Duration;
      public bool InsideBudget;
    }
    /// <summary>
    /// Holds the insolvency rows of every employee and every date. Filtering by employee and period
    /// happens only in CreateTableRow.
    /// </summary>
    private List<InsolvencyActivity> _activitiesInsolvency;

    private ActivityList _activitiesBestuurswerk;
    private ActivityList _activitiesAcquisitie;

    /// <summary>
    /// The report is offered when the licence name contains "Talretro" or any command-line report
    /// argument does.
    /// </summary>
    public override bool VisibleForThisCustomer(string licensedName)
    {
      return (licensedName.Contains("Talretro") ||
              GlobalVariables.Instance.CommandLineArguments.Reports.Any(report => report.Contains("Talretro")));
    }

    /// <summary>
    /// Its TypedAnswer supplies the employee ids for the list reads and the set of tables that
    /// GenerateDocument produces.
    /// </summary>
    public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>()
    {
      Question = "Medewerker(s)",
      QuestionType = QuestionTypeEnum.SelectEmployees
    };


    #region Construction

    public TalretroBonusReport2()
    {
      _title = "Talretro: Uren per categorie";
      _description = "Dit rapport is op basis van de datum van de tijdregels. Uren zijn verdeeld in vijf categorieën, " +
                     "commercieel, insolventies binnen boedel, insolventies buiten boedel, bestuurswerk en acquisitie. " +
                     "Het toont de totale uren per categorie voor het lopende jaar en het vorige jaar. ";
      _questions = new List<ReportQuestion>() { Employees };
      NeedsModuleManagementReports = false;
    }

    #endregion

    #region Reading

    protected override void ReadData()
    {
      var today = DateTime.Today;
      // If today falls in year Y, the period runs from 1 January of Y−1 to today, so it covers all
      // of last year and this year so far.
      var startDate = new DateTime(today.Year - 1, 1, 1);
      _period = new Period(startDate, today);
      // Each read fills its own field and depends only on _period and the Employees answer, so
      // _period has to be assigned first.
      ReadActivitiesOfDefaultCases();
      ReadActivitiesBestuurswerk();
      ReadActivitiesAcquisitie();
      ReadActivitiesForInsolvencyCases();
    }

    private void ReadActivitiesOfDefaultCases()
    {
      _activitiesDefaultCases = new ActivityList();
      // Commercial hours: activities of default-type cases for the selected employees within the
      // period.
      _activitiesDefaultCases.ReadList(new ActivityFilter()
      {
        EmployeeIds = Employees.TypedAnswer.Select(empl => empl.Id),
        CaseType = CaseType.Default,
        FromDate = _period.StartDate,
        ToDate = _period.EndDate
      });
    }

    private void ReadActivitiesBestuurswerk()
    {
      _activitiesBestuurswerk = new ActivityList();
      _activitiesBestuurswerk.ReadList(new ActivityFilter()
      {
        EmployeeIds = Employees.TypedAnswer.Select(empl => empl.Id),
        CaseId = Guid.Parse("e56ba9eb-9389-4369-a2de-26c0ed177b26"), // Bestuurswerk
        FromDate = _period.StartDate,
        ToDate = _period.EndDate
      });
    }

    private void ReadActivitiesAcquisitie()
    {
      _activitiesAcquisitie = new ActivityList();
      _activitiesAcquisitie.ReadList(new ActivityFilter()
      {
        EmployeeIds = Employees.TypedAnswer.Select(empl => empl.Id),
        CaseId = Guid.Parse("0a167a65-0316-4913-9f32-0345ef637e12"), // Acquisitie
        FromDate = _period.StartDate,
        ToDate = _period.EndDate
      });
    }

    /// <summary>
    /// Reads insolvency activities through a raw select joined to their case, and decides per row
    /// whether its cost still fits within the case's available liquidity.
    /// </summary>
    private void ReadActivitiesForInsolvencyCases()
    {
      _activitiesInsolvency = new List<InsolvencyActivity>();
      using (IDbSelectCommand selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
      {
        selectCommand.TableName = "Activities";
        selectCommand.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID", false);
        selectCommand.AddField("CasesGUID");
        selectCommand.AddField("CasesBeschikbaarBoedelactief");
        selectCommand.AddField("CasesDefaultLawyerGUID");
        selectCommand.AddField("ActivitiesLawyerGUID");
        selectCommand.AddField("ActivitiesDate");
        selectCommand.AddField("ActivitiesInsolvencyStatus");
        // Groups on the fields added above, so each row carries the summed duration of one
        // combination of case, lawyers, date and insolvency status, read back as
        // SumOfActivitiesDuration.
        selectCommand.AddGroupByFields();
        selectCommand.AddSum("ActivitiesDuration");
        // There is no employee or date filter here, so the budget tally includes every earlier
        // activity of a case, including activities by other employees or from before the period.
        selectCommand.Where.AddWhere("CasesType", (int)CaseType.Insolvency);
        selectCommand.Where.AddWhere("CasesIsDeleted", false);
        selectCommand.Where.AddWhere("ActivitiesIsDeleted", false);
        selectCommand.Where.AddWhere("ActivitiesIsCanceled", false);
        // Ordering by case and then by date is what allows the loop below to tally each case's
        // spending chronologically and to reset it when the case changes.
        selectCommand.AddOrderByField("CasesGUID");
        selectCommand.AddOrderByField("ActivitiesDate");
        selectCommand.Execute();

        // Running cost of the current case. caseId starts as Guid.Empty, so the first row always
        // triggers a reset.
        decimal budgetSpent = 0;
        var caseId = Guid.Empty;
        while (selectCommand.Read())
        {
          var theCaseId = selectCommand.GetGuid("CasesGUID");
          var lawyerId = selectCommand.GetGuid("CasesDefaultLawyerGUID");
          var actLawyerId = selectCommand.GetGuid("ActivitiesLawyerGUID");
          var availableCaseLiquidity = selectCommand.GetDecimal("CasesBeschikbaarBoedelactief");
          var date = selectCommand.GetDateTime("ActivitiesDate");
          int duration = selectCommand.GetInteger("SumOfActivitiesDuration");
          int status = selectCommand.GetInteger("ActivitiesInsolvencyStatus");
          // A new case id starts a fresh tally. Because rows arrive sorted, each case is tallied
          // exactly once.
          if (theCaseId != caseId)
          {
            budgetSpent = 0;
            caseId = theCaseId;
          }

          var activity = new InsolvencyActivity()
          {
            Date = date,
            CaseId = theCaseId,
            EmployeeId = actLawyerId,
            Duration = duration
          };

          // Rows with status Case_Available or Budget_Extra skip the tally, so they always count
          // as inside the budget and do not use it up.
          bool dataBasedInsideBudget = true;
          if (status != (int)ActivityInsolvencyStatus.Case_Available &&
              status != (int)ActivityInsolvencyStatus.Budget_Extra)
          {
            var rate = RecofaTools.CalculateHourRate(lawyerId, actLawyerId, date);
            // Example: 90 minutes at a rate of 120 gives 1.5 hours, so 180 is added. With 400
            // already spent and 500 available, the tally reaches 580 and the row falls outside the
            // budget.
            var activityHours = Decimal.Divide(duration, 60);
            var activityAmount = rate * activityHours;
            budgetSpent += activityAmount;
            // The comparison is strict, so a tally exactly equal to the available liquidity
            // already counts as outside. Once a case crosses that limit, its later tallied rows
            // stay outside.
            dataBasedInsideBudget = (budgetSpent < availableCaseLiquidity);
          }

          activity.InsideBudget = dataBasedInsideBudget;
          _activitiesInsolvency.Add(activity);
        }
      }
    }

    #endregion
    #region Generating

    protected override void GenerateDocument()
    {
      _document.Blocks.Add(ReportParagraphs.DocumentTitle("Uren"));
      _document.Blocks.Add(CreatePeriodParagraph(_period));
      // Tables appear in order of each employee's DateFirstOath.
      foreach (var employee in Employees.TypedAnswer.OrderBy(empl => empl.DateFirstOath))
      {
        AddTableForEmployee(employee);
      }
      AddLegenda();
    }

    /// <summary>
    /// Adds a heading with the employee's name, then a table with the header row followed by last
    /// year and this year.
    /// </summary>
    private void AddTableForEmployee(Employee employee)
    {
      _document.Blocks.Add(ReportParagraphs.H1(employee.FullName));
      Table table = CreateNewTable();
      table.RowGroups[0].Rows.Add(CreateTableRow("Vorig jaar", DateTools.GetLastYear(), employee.Id));
      table.RowGroups[0].Rows.Add(CreateTableRow("Dit jaar", DateTools.GetThisYear(), employee.Id));
      table.RowGroups[0].Rows.Last().SetBottomLine();
      _document.Blocks.Add(table);
    }

    /// <summary>
    /// Builds one table row of summed minutes for an employee within the given period. Each of the
    /// five categories filters its own collection the same way, and the row ends with their total
    /// in bold.
    /// </summary>
    private TableRow CreateTableRow(string title, Period period, Guid employeeId)
    {
      Func<Activity, bool> pred = act => act.EmployeeId == employeeId && period.Contains(act.Date);
      var commercialHours = _activitiesDefaultCases.Where(pred).Sum(act => act.Duration);
      // Insolvency rows are divided by the InsideBudget flag set at read time, so the two
      // insolvency columns together hold all of the employee's insolvency minutes in the period.
      var insolvencyInsideBudgetHours = _activitiesInsolvency.Where(
        act => act.EmployeeId == employeeId && period.Contains(act.Date) && act.InsideBudget).Sum(act => act.Duration);
      var insolvencyOutsideBudgetHours = _activitiesInsolvency.Where(
        act => act.EmployeeId == employeeId && period.Contains(act.Date) && !act.InsideBudget).Sum(act => act.Duration);
      var bestuurswerkHours = _activitiesBestuurswerk.Where(pred).Sum(act => act.Duration);
      var acquisitieHours = _activitiesAcquisitie.Where(pred).Sum(act => act.Duration);
      // The total adds the five columns. Because of that, one activity placed in more than one of
      // the collections would be counted more than once.
      var total = commercialHours + insolvencyInsideBudgetHours + insolvencyOutsideBudgetHours + bestuurswerkHours + acquisitieHours;
      // The cell order must match the header order built in CreateNewTable.
      return new TableRow()
      {
        Cells =
        {
          new TableCell(ReportParagraphs.Standard(title)),
          new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(commercialHours))),
          new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(insolvencyInsideBudgetHours))),
          new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(insolvencyOutsideBudgetHours))),
          new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(bestuurswerkHours))),
          new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(acquisitieHours))),
          new TableCell(ReportParagraphs.StandardBoldAlignedRight(GlobalMethods.FormatDuration(total)))
        }
      };
    }

    /// <summary>
    /// Explains the abbreviated column headers used in every employee table.
    /// </summary>
    private void AddLegenda()
    {
      _document.Blocks.Add(ReportParagraphs.H1("Legenda kolommen"));
      Table tableLegenda = CreateLegendaTable(100);
      tableLegenda.RowGroups[0].Rows.Add(CreateLegendaRow("Com.", "Commerciële dossiers. Uren van alle dossiers van type 'standaard'."));
      tableLegenda.RowGroups[0].Rows.Add(CreateLegendaRow("Ins.vold.", "Insolventies voldoende boedel."));
      tableLegenda.RowGroups[0].Rows.Add(CreateLegendaRow("Ins.onv.", "Insolventies onvoldoende boedel."));
      tableLegenda.RowGroups[0].Rows.Add(CreateLegendaRow("Best.", "Bestuurswerk. Uren van intern dossier 3022."));
      tableLegenda.RowGroups[0].Rows.Add(CreateLegendaRow("Acq.", "Acquisitie. Uren van intern dossier 3023."));
      _document.Blocks.Add(tableLegenda);
    }

    /// <summary>
    /// Creates a table with seven columns and a header row already in place: a 100-wide label
    /// column and six 75-wide columns, whose headers appear in the same order as the cells that
    /// CreateTableRow fills.
    /// </summary>
    private Table CreateNewTable()
    {
      Table table = new Table() { CellSpacing = 0 };
      TableRow row = new TableRow();
      table.RowGroups.Add(new TableRowGroup());

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(100) });
      row.Cells.Add(CreateHeaderCell("", false));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(75) });
      row.Cells.Add(CreateHeaderCell("Com.", true));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(75) });
      row.Cells.Add(CreateHeaderCell("Ins.vold.", true));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(75) });
      row.Cells.Add(CreateHeaderCell("Ins.onv.", true));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(75) });
      row.Cells.Add(CreateHeaderCell("Best.", true));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(75) });
      row.Cells.Add(CreateHeaderCell("Acq.", true));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(75) });
      row.Cells.Add(CreateHeaderCell("Totaal", true));

      // The header row is added first, so the rows added later by AddTableForEmployee follow it
      // within the single row group.
      table.RowGroups[0].Rows.Add(row);

      return table;
    }
  }
  #endregion
}
