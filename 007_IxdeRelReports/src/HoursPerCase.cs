/*
 * Builds a time sheet for one case. ReadData loads that case's non-deleted activities in the
 * chosen date range into _activities. GenerateDocument then writes a title, an optional legal aid
 * line, and a table of activities whose description lacks the travel marker. When ShowTravel is
 * answered yes, it also adds a travel-time table and a distance table. GenerateDocument reads
 * _activities, so ReadData has to fill it first. The three table helpers share the isDistanceTable
 * flag so that header, data and total rows line up in the same four columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
  public class HoursPerCase : ManagementReportAbstract
  {
    #region Internal Class ActivityByCase
    /// <summary>
    /// One result row of the activity query, keeping both the lawyer's code and name alongside the
    /// activity's date, texts, duration and distance.
    /// </summary>
    private class ActivityByCase
    {
      public string LawyerCode { get; set; }
      public string LawyerName { get; set; }
      public DateTime Date { get; set; }
      public string Description { get; set; }
      public string Destination { get; set; }
      public int Duration { get; set; }
      public int Distance { get; set; }
      /// <summary>
      /// Falls back to the name when the code is null, empty or whitespace, e.g. code "  " with
      /// name "Jansen" yields "Jansen"; otherwise the code is returned even if the name is set.
      /// </summary>
      public string LawyerCodeOrName
      {
        get
        {
          if (String.IsNullOrWhiteSpace(this.LawyerCode))
          {
            return this.LawyerName;
          }
          return this.LawyerCode;
        }
      }
    }
    #endregion

    #region Questions

    /// <summary>
    /// The answer is used twice: as the CasesGUID filter in ReadData and to load the Case whose
    /// name, number and legal aid number head the document.
    /// </summary>
    public ReportQuestion<Guid> CaseId;

    public ReportQuestion<DateTime> StartDate;

    public ReportQuestion<DateTime> EndDate;

    public ReportQuestion<bool> ShowTravel;

    #endregion Questions

    /// <summary>
    /// Kept lower case because descriptions are lowercased before Contains, so "Reistijd naar
    /// rechtbank" and "REISTIJD" both count as travel.
    /// </summary>
    private const string _travelTime = "reistijd";
    /// <summary>
    /// Filled by ReadData in query order and filtered three separate times by GenerateDocument.
    /// </summary>
    private List<ActivityByCase> _activities;

    /// <summary>
    /// Constructor
    /// </summary>
    public HoursPerCase()
    {
      // Initialize questions
      this.CaseId = new ReportQuestion<Guid>()
      {
        Question = @"Dossier",
        QuestionType = QuestionTypeEnum.Case
      };

      // With no start chosen, the report covers every activity dated from 1 January 2000 onward.
      this.StartDate = new ReportQuestion<DateTime>()
      {
        Question = "Vanaf",
        // Default to start
        Answer = new DateTime(2000, 1, 1),
        QuestionType = QuestionTypeEnum.Date
      };

      // Built from year, month and day only, so the default end carries no time of day; ReadData
      // compares it with less-than-or-equal.
      this.EndDate = new ReportQuestion<DateTime>()
      {
        Question = "Tot en met",
        // default to Today
        Answer = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day),
        QuestionType = QuestionTypeEnum.Date
      };

      this.ShowTravel = new ReportQuestion<bool>()
      {
        Question = "Print reistijd en -afstanden",
        QuestionType = QuestionTypeEnum.YesNo
      };

      this._title = "Uren: Urenstaat";
      this._description = "";
      this._questions = new List<ReportQuestion>()
      {
        CaseId,
        StartDate,
        EndDate,
        ShowTravel
      };
      this.NeedsModuleManagementReports = false;
    }

    /// <summary>
    /// Read the necessary data from the source and put it in a class property collection
    /// </summary>
    protected override void ReadData()
    {
      // A fresh list on each call, so running ReadData again replaces the earlier rows instead of
      // appending to them.
      _activities = new List<ActivityByCase>();
      using (IDbSelectCommand selectActivities = DataCommandFactory.Instance.GetSelectDataCommand())
      {
        // Three tables are listed; the two equality conditions added below join them, so an
        // activity without a matching case or lawyer row is not returned.
        selectActivities.TableName = "Activities,Cases,Lawyers";
        selectActivities.AddField("CasesNumber");
        selectActivities.AddField("CasesName");
        selectActivities.AddField("LawyersCode");
        selectActivities.AddField("LawyersName");
        selectActivities.AddField("ActivitiesDate");
        selectActivities.AddField("ActivitiesDuration");
        selectActivities.AddField("ActivitiesDescription");
        selectActivities.AddField("ActivitiesDistance");
        selectActivities.AddField("ActivitiesDestination");

        selectActivities.Where.AddWhere("CasesGUID", CaseId.TypedAnswer);
        selectActivities.Where.AddWhere("ActivitiesCaseGUID=CasesGUID");
        selectActivities.Where.AddWhere("ActivitiesLawyerGUID=LawyersGUID");
        // Both date bounds are inclusive, so an activity dated exactly on StartDate or EndDate is
        // included.
        selectActivities.Where.AddWhere("ActivitiesDate", StartDate.TypedAnswer, DbFieldComparer.IsGreaterThanOrEqualTo);
        selectActivities.Where.AddWhere("ActivitiesDate", EndDate.TypedAnswer, DbFieldComparer.IsLessThanOrEqualTo);
        selectActivities.Where.AddWhere("ActivitiesIsDeleted", false);

        // Sorting by date and then day order fixes the row order; the Where filters in
        // GenerateDocument keep this order in every table.
        selectActivities.AddOrderByField("ActivitiesDate");
        selectActivities.AddOrderByField("ActivitiesDayOrder");

        selectActivities.Execute();

        while (selectActivities.Read())
        {
          ActivityByCase activityByCase = new ActivityByCase() { LawyerCode = selectActivities.GetString("LawyersCode"),
                                                                   LawyerName = selectActivities.GetString("LawyersName"),
                                                                   Date = selectActivities.GetDateTime("ActivitiesDate"),
                                                                   Description = selectActivities.GetString("ActivitiesDescription"),
                                                                   Destination = selectActivities.GetString("ActivitiesDestination"),
                                                                   Duration = selectActivities.GetInteger("ActivitiesDuration"),
                                                                   Distance = selectActivities.GetInteger("ActivitiesDistance")};
          _activities.Add(activityByCase);
        }


      }
    }

    /// <summary>
    /// Build the output file
    /// </summary>
    protected override void GenerateDocument()
    {
      // Loaded separately from the same answer as the query, so the title still appears when the
      // case has no activities in range.
      Case thisCase = new Case(CaseId.TypedAnswer);

      _document.Blocks.Add(ReportParagraphs.DocumentTitle($"Urenstaat {thisCase.NameAndNumber}"));
      if (!String.IsNullOrEmpty(thisCase.LegalAidNumber))
      {
        _document.Blocks.Add(ReportParagraphs.StandardBold($"Toevoegingsnummer {thisCase.LegalAidNumber}"));
      }

      // Do the activities
      IEnumerable<ActivityByCase> activities = _activities.Where(activity => !activity.Description.ToLower().Contains(_travelTime));
      // The filter is deferred, so Any and the foreach each run it over _activities; an empty
      // selection adds no table, not even a header row.
      if (activities.Any())
      {
        Table table = CreateNewTable(false);
        // Sums the raw durations and formats only the total, e.g. 30 and 45 give 75, which is
        // passed once to FormatDuration.
        int total = 0;
        foreach (ActivityByCase activity in activities)
        {
          TableRow row = CreateNewRow(activity, false);
          table.RowGroups[0].Rows.Add(row);
          total += activity.Duration;
        }
        TableRow totalRow = CreateTotalRow(total, false);
        table.RowGroups[0].Rows.Add(totalRow);
        _document.Blocks.Add(table);
      }

      // Do the travel
      if (ShowTravel.TypedAnswer)
      {
        // This filter is the exact complement of the first one, so every activity lands in exactly
        // one of the two time tables.
        activities = _activities.Where(activity => activity.Description.ToLower().Contains(_travelTime));
        if (activities.Any())
        {
          Table table = CreateNewTable(false);
          int total = 0;
          foreach (ActivityByCase activity in activities)
          {
            TableRow row = CreateNewRow(activity, false);
            table.RowGroups[0].Rows.Add(row);
            total += activity.Duration;
          }
          TableRow totalRow = CreateTotalRow(total, false);
          table.RowGroups[0].Rows.Add(totalRow);
          _document.Blocks.Add(table);
        }

        // Do the distance
        activities = _activities.Where(activity => activity.Distance > 0);
        // Selects by positive distance alone, whatever the description says, so an activity can
        // appear in a time table and here as well; zero or negative distances are left out.
        if (activities.Any())
        {
          Table table = CreateNewTable(true);
          int total = 0;
          foreach (ActivityByCase activity in activities)
          {
            TableRow row = CreateNewRow(activity, true);
            table.RowGroups[0].Rows.Add(row);
            // Distances are summed as plain integers, e.g. 12 and 30 print as 42 in the Km column.
            total += activity.Distance;
          }
          TableRow totalRow = CreateTotalRow(total, true);
          table.RowGroups[0].Rows.Add(totalRow);
          _document.Blocks.Add(table);
        }
      }
    }

    /// <summary>
    /// Create a new table for the report
    /// </summary>
    private Table CreateNewTable(bool isDistanceTable)
    {
      // Creates the single row group that all later rows are appended to through RowGroups[0], and
      // puts the header row into it first. Column widths are 100, 200, 300 and 50; only the
      // headers of the last two columns depend on the flag.
      Table table = new Table() { CellSpacing = 0 };
      TableRow tableRow = new TableRow();
      table.RowGroups.Add(new TableRowGroup());

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(100) });
      tableRow.Cells.Add(CreateHeaderCell("Datum", false));

      table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(200) });
      tableRow.Cells.Add(CreateHeaderCell("Medewerker", false));

      if (isDistanceTable)
      {
        table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(300) });
        tableRow.Cells.Add(CreateHeaderCell("Bestemming", false));

        table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(50) });
        tableRow.Cells.Add(CreateHeaderCell("Km", true));
      }
      else
      {
        table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(300) });
        tableRow.Cells.Add(CreateHeaderCell("Omschrijving", false));

        table.Columns.Add(new TableColumn() { Width = new System.Windows.GridLength(50) });
        tableRow.Cells.Add(CreateHeaderCell("Tijd", true));
      }

      table.RowGroups[0].Rows.Add(tableRow);
      table.CellSpacing = 0;
      return table;
    }

    /// <summary>
    /// Add one row of activity data to the table
    /// </summary>
    private TableRow CreateNewRow(ActivityByCase activity, bool isDistanceTable)
    {
      // Cells are added in the same column order as CreateNewTable, so callers must pass the same
      // flag to both. The second cell shows LawyerName, not LawyerCodeOrName.
      TableRow row = new TableRow();
      row.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(activity.Date))));
      row.Cells.Add(new TableCell(ReportParagraphs.Standard(activity.LawyerName)));
      if (isDistanceTable)
      {
        row.Cells.Add(new TableCell(ReportParagraphs.Standard(activity.Destination)));
        row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(activity.Distance.ToString())));
      }
      else
      {
        row.Cells.Add(new TableCell(ReportParagraphs.Standard(activity.Description)));
        row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(activity.Duration))));
      }
      return row;
    }

    /// <summary>
    /// Pads columns two and three with empty cells so the total sits under the Tijd or Km header,
    /// formatted the same way as that table's data cells.
    /// </summary>
    private TableRow CreateTotalRow(int total, bool isDistanceTable)
    {
      TableRow row = new TableRow();
      row.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
      row.Cells.Add(new TableCell());
      row.Cells.Add(new TableCell());
      if (isDistanceTable)
      {
        row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(total.ToString())));
      }
      else
      {
        row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(GlobalMethods.FormatDuration(total))));
      }
      Elements.SetTopLine(row);
      return row;
    }
  }
}
