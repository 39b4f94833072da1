/*
 * Produces a landscape report that, for each selected case owner, compares what was declared in
 * legal-aid (pro deo) cases with a reference income of hours times a reference hourly rate.
 * ReadData fills one CaseProDeoData per qualifying case in three steps that must run in order:
 * ReadCasesAndClients creates the records, ReadDurationAndPeriod adds time, period and pro deo
 * share, and ReadProDeoTurnover adds the declared amounts by turnover type. The later steps only
 * update records that already exist, so rows they read for other cases are dropped.
 * GenerateDocument then writes one table per selected owner and a legend explaining the columns.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
  public class ProDeoYield : ManagementReportAbstract
  {
    /// <summary>
    /// The default is January 1 of the year five years before today. A case is kept when its last
    /// time entry falls on or after this date, even if most of its hours lie before it.
    /// </summary>
    public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>()
    {
      Question = "Dossiers lopend op en na",
      QuestionType = QuestionTypeEnum.Date,
      Answer = new DateTime( DateTime.Today.Year - 5, 1, 1 )
    };

    /// <summary>
    /// This is a rate per hour. CalculateReferenceIncome divides the minutes by 60 before applying
    /// it.
    /// </summary>
    public ReportQuestion<decimal> ReferenceHourRate = new ReportQuestion<decimal>()
    {
      Question = "Referentie uurtarief",
      QuestionType = QuestionTypeEnum.Money,
      Answer = 120.2
    };

    /// <summary>
    /// Whole hours. The queries compare this against summed minutes after multiplying by 60, so the
    /// default 5 means 300 minutes.
    /// </summary>
    public ReportQuestion<int> MinimumWorkedHours = new ReportQuestion<int>()
    {
      Question = "Minimaal aantal uren",
      QuestionType = QuestionTypeEnum.Integer,
      Answer = 5
    };

    /// <summary>
    /// Only cases whose default lawyer is one of these employees appear. Every selected employee
    /// gets a section, even when no case matches.
    /// </summary>
    public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>>()
    {
      Question = "Dossiereigenaar",
      QuestionType = QuestionTypeEnum.SelectEmployees
    };

    /// <summary>
    /// Holds one record per qualifying case, looked up by CaseId. The three read steps fill it and
    /// GenerateDocument reads it.
    /// </summary>
    private List<CaseProDeoData> _data = new List<CaseProDeoData>();

    public ProDeoYield() : base()
    {
      _title = "Toevoeging: Opbrengst en rendement";
      _description = "Dit rapport geeft inzage in het rendement, gemiddeld uurtarief en opbrengsten in toevoegingszaken. Bij '" + StartDate.Question + "' vult u een datum in. Deze datum bepaalt welke dossiers worden meegenomen in het rapport. Alle dossiers die tijdregels hebben op of na deze datum worden meegenomen in het rapport. Ook als de meeste uren voor deze datum liggen. Van elk dossier worden alle tijdregels meegenomen in de analyse.";
      _questions = new List<ReportQuestion>() { StartDate, ReferenceHourRate, MinimumWorkedHours, CaseOwners };
    }

    protected override void ReadData()
    {
      // Een toevoegingsdossier voldoet aan de volgende kenmerken:
      // - het is niet verwijderd
      // - het is verbonden met tenminste 1 cliënten, waarvan er 1 een toevoeging heeft
      // - er zijn minimaal 'MinimumWorkedHours' uren op het dossier geschreven
      ReadCasesAndClients();

      // Het totaal aantal uren per dossier kan verkregen worden uit de activiteiten van die dossiers.
      // Ook kan uit de activiteiten de periode worden afgeleid waarin uren zijn geschreven.
      ReadDurationAndPeriod();

      // De totale geldstroom kan afgeleid worden uit de FixedTurnover. 
      // De totale gedeclareerde geldstroom wordt bepaald door het samentellen van de volgende bedragen daaruit:
      // - DeclarableTurnoverClientContribution
      // - DeclarableTurnoverCouncilSalary
      // - DeclarableTurnoverProcesKosten
      // - DeclarableTurnoverOpvolgingsvergoeding 
      ReadProDeoTurnover();
    }

    /// <summary>
    /// Creates the records for non-deleted cases that have at least one client link marked pro deo
    /// with a percentage above zero. Their activities must reach the minimum minutes, and their
    /// last activity must fall on or after the start date.
    /// </summary>
    private void ReadCasesAndClients()
    {
      using ( IDbSelectCommand casesCommand = DataCommandFactory.Instance.GetSelectDataCommand() )
      {
        casesCommand.TableName = "Cases";
        // The inner join can give one row per pro deo client. Distinct over fields that all come
        // from Cases collapses them to one row per case. The SingleOrDefault lookups later depend
        // on this, since they throw on duplicates.
        casesCommand.Distinct = true;

        casesCommand.Where.AddWhere( "CasesIsDeleted", false );
        // Join CaseForClient
        casesCommand.AddInnerJoin( "CaseForClient", "CaseForClientCaseGUID", "CasesGUID", false );
        casesCommand.Where.AddWhere( "CaseForClientProDeo", Trivalent.True); 
        casesCommand.Where.AddWhere( "CaseForClientPercentage", 0, DbFieldComparer.GreaterThan );

        // Do not include cases with few hours worked
        casesCommand.Where.AddWhereIn( "CasesGUID",
          "SELECT ActivitiesCaseGUID FROM Activities GROUP BY ActivitiesCaseGUID " +
          $"HAVING SUM(ActivitiesDuration)>={MinimumWorkedHours.TypedAnswer * 60} " +
          $"AND MAX(ActivitiesDate)>={DataCommandFactory.Instance.ConvertToSqlValue( StartDate.TypedAnswer, true )}" );


        casesCommand.AddField( "CasesGUID" );
        casesCommand.AddField( "CasesNumber" );
        casesCommand.AddField( "CasesName" );
        casesCommand.AddField( "CasesDefaultLawyerGUID" );

        casesCommand.Execute();
        while ( casesCommand.Read() )
        {
          CaseProDeoData caseWithClient = new CaseProDeoData()
          {
            CaseId = casesCommand.GetGuid( "CasesGUID" ),
            CaseNumber = casesCommand.GetString( "CasesNumber" ),
            CaseName = casesCommand.GetString( "CasesName" ),
            CaseOwnerId = casesCommand.GetGuid( "CasesDefaultLawyerGUID" ),
          };
          _data.Add( caseWithClient );
        }
      }
    }

    /// <summary>
    /// Computes, per case, the minutes written on pro deo clients, the first and last such entry,
    /// and the share of that time that belongs to pro deo clients.
    /// </summary>
    private void ReadDurationAndPeriod()
    {
      using ( IDbSelectCommand durationCommand = DataCommandFactory.Instance.GetSelectDataCommand() )
      using ( IDbSelectCommand proDeoActivitiesCommand = DataCommandFactory.Instance.GetSelectDataCommand() )
      {
        // The inner query gives one row per activity, grouped on its four selected fields. It
        // carries the summed ActivityForClientPercentage of those client links whose client is a
        // pro deo client on the same case, and that sum is the activity's pro deo share.
        proDeoActivitiesCommand.TableName = "Activities, ActivityForClient, CaseForClient";

        proDeoActivitiesCommand.Where.AddWhere( "ActivityForClientActivityGUID=ActivitiesGUID" );
        proDeoActivitiesCommand.Where.AddWhere( "CaseForClientClientGUID=ActivityForClientClientGUID" );
        proDeoActivitiesCommand.Where.AddWhere( "CaseForClientCaseGUID=ActivitiesCaseGUID" );
        proDeoActivitiesCommand.Where.AddWhere( "ActivitiesIsDeleted", false );
        proDeoActivitiesCommand.Where.AddWhere( "ActivityForClientIsDeleted", false );
        proDeoActivitiesCommand.Where.AddWhere( "CaseForClientIsDeleted", false );
        proDeoActivitiesCommand.Where.AddWhere( "CaseForClientProDeo", Trivalent.True );
        proDeoActivitiesCommand.Where.AddWhere( "CaseForClientPercentage", 0, DbFieldComparer.GreaterThan );

        proDeoActivitiesCommand.AddField( "ActivitiesGUID" );
        proDeoActivitiesCommand.AddField( "ActivitiesCaseGUID" );
        proDeoActivitiesCommand.AddField( "ActivitiesDate" );
        proDeoActivitiesCommand.AddField( "ActivitiesDuration" );
        proDeoActivitiesCommand.AddGroupByFields();
        proDeoActivitiesCommand.AddSum( "ActivityForClientPercentage" );

        // The outer query groups the inner rows by case and by share. A case therefore yields one
        // row per distinct share value, each with its own summed minutes and date range, and the
        // loop below merges them.
        durationCommand.TableName = "(" + proDeoActivitiesCommand.CommandText + ") AS proDeoActivities";

        durationCommand.AddField( "ActivitiesCaseGUID" );
        durationCommand.AddFieldAs( "SumOfActivityForClientPercentage", "ProDeoPercentage" );
        durationCommand.AddGroupByField( "ActivitiesCaseGUID" );
        durationCommand.AddGroupByField( "SumOfActivityForClientPercentage" );
        durationCommand.AddSum( "ActivitiesDuration" );
        durationCommand.AddMin( "ActivitiesDate" );
        durationCommand.AddMax( "ActivitiesDate" );

        // The hours filter sums the legal-aid time of the whole case, so a group below the
        // minimum is kept when the case as a whole reaches it.
        durationCommand.Having.AddWhere( $"(SELECT SUM(caseActivities.ActivitiesDuration) FROM ({proDeoActivitiesCommand.CommandText}) AS caseActivities WHERE caseActivities.ActivitiesCaseGUID=proDeoActivities.ActivitiesCaseGUID) >= {MinimumWorkedHours.TypedAnswer * 60}" );
        // The date filter likewise takes the last legal-aid entry of the whole case, so a group whose
        // entries all lie before the start date is kept when the case runs on after it.
        durationCommand.Having.AddWhere( $"(SELECT MAX(caseActivities.ActivitiesDate) FROM ({proDeoActivitiesCommand.CommandText}) AS caseActivities WHERE caseActivities.ActivitiesCaseGUID=proDeoActivities.ActivitiesCaseGUID)>=" + DataCommandFactory.Instance.ConvertToSqlValue( StartDate.TypedAnswer, true ) );

        durationCommand.Execute();
        while ( durationCommand.Read() )
        {
          Guid caseId = durationCommand.GetGuid( "ActivitiesCaseGUID" );
          float percentage = durationCommand.GetFloat( "ProDeoPercentage" );
          int duration = durationCommand.GetInteger( "SumOfActivitiesDuration" );
          DateTime firstEntry = durationCommand.GetDateTime( "MinOfActivitiesDate" );
          DateTime lastEntry = durationCommand.GetDateTime( "MaxOfActivitiesDate" );

          // Zero-minute groups are skipped so they never enter the weighted average. Groups for
          // cases that ReadCasesAndClients did not create are ignored.
          if ( duration != 0 )
          {
            CaseProDeoData caseWithClient = _data.SingleOrDefault( record => record.CaseId == caseId );
            if ( caseWithClient != null )
            {
              // A zero total marks the first group seen for this case.
              if ( caseWithClient.TotalDurationInMinutes == 0 )
              {
                caseWithClient.TotalDurationInMinutes = duration;
                caseWithClient.ProDeoPercentage = percentage;
                caseWithClient.FirstTimeEntry = firstEntry;
                caseWithClient.LastTimeEntry = lastEntry;
              }
              else
              {
                // Later groups are folded in by a duration-weighted share, computed before the
                // total grows because the old total is its weight. For example, 600 minutes at 50
                // and then 300 minutes at 100 give (50*600+100*300)/900 = 66.67 over 900 minutes.
                // The period also widens to the earliest and latest entry.
                float weightedAveragePercentage = CalculateWeightedAveragePercentage(
                  caseWithClient.TotalDurationInMinutes, caseWithClient.ProDeoPercentage,
                  duration, percentage );
                caseWithClient.TotalDurationInMinutes += duration;
                caseWithClient.ProDeoPercentage = weightedAveragePercentage;

                if ( firstEntry < caseWithClient.FirstTimeEntry )
                  caseWithClient.FirstTimeEntry = firstEntry;

                if ( lastEntry > caseWithClient.LastTimeEntry )
                  caseWithClient.LastTimeEntry = lastEntry;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds declared amounts from FixedTurnover rows of non-deleted, non-concept invoices whose
    /// type is one of the pro deo turnover types. Each row goes to its case's bucket through
    /// AddToTotal, and rows for cases without a record are dropped.
    /// </summary>
    private void ReadProDeoTurnover()
    {
      using ( IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand() )
      {
        command.TableName = "FixedTurnover";
        command.AddInnerJoin( "Invoices", "InvoicesGUID", "FixedTurnoverInvoiceGUID", false );
        command.Where.AddWhere( "InvoicesIsDeleted", false );
        command.Where.AddWhere( "InvoicesIsConcept", false );
        command.Where.AddWhere( "FixedTurnoverIsDeleted", false );
        command.Where.AddWhere( "FixedTurnoverType", InvoiceEnums.GetProDeoTurnoverTypes() );
        command.AddField( "FixedTurnoverCaseGUID" );
        command.AddField( "FixedTurnoverType" );
        command.AddField( "FixedTurnoverAmount" );
        command.Execute();
        while ( command.Read() )
        {
          Guid caseId = command.GetGuid( "FixedTurnoverCaseGUID" );
          TurnoverType type = (TurnoverType)command.GetInteger( "FixedTurnoverType" );
          decimal totalAmount = command.GetDecimal( "FixedTurnoverAmount" );

          CaseProDeoData caseWithClient = _data.SingleOrDefault( record => record.CaseId == caseId );
          if ( caseWithClient != null )
          {
            caseWithClient.AddToTotal( type, totalAmount );
          }
        }
      }
    }

    /// <summary>
    /// Takes the mean of two shares weighted by their minutes. The only caller passes a nonzero
    /// existing total and a nonzero new duration.
    /// </summary>
    private float CalculateWeightedAveragePercentage(int duration1, float percentage1, int duration2, float percentage2)
    {
      return ( percentage1 * duration1 + percentage2 * duration2 ) / ( duration1 + duration2 );
    }

    /// <summary>
    /// Sections follow the order of the selected owners, and the legend always comes last.
    /// </summary>
    protected override void GenerateDocument()
    {
      BaseReport.SetA4Landscape( _document, 1.0d );

      _document.Blocks.Add( ReportParagraphs.DocumentTitle( _title ) );
      _document.Blocks.Add( ReportParagraphs.Standard( DateTools.ToLongDutchDate( DateTime.Today, false ) ) );

      foreach ( Employee caseOwner in this.CaseOwners.TypedAnswer )
      {
        AddCaseOwnerSection( caseOwner );
      }

      AddLegenda();
    }

    private void AddCaseOwnerSection(Employee caseOwner)
    {
      _document.Blocks.Add( ReportParagraphs.H1( $"Dossiereigenaar: {caseOwner.FullName}" ) );

      Table table = CreateTableWithHeaders();

      // CaseNumber is sorted as a string, so for example "100" comes before "20".
      var caseData = _data
        .Where( d => d.CaseOwnerId == caseOwner.Id )
        .OrderBy( d => d.CaseNumber );
      foreach ( CaseProDeoData c in caseData )
      {
        TableRow dataRow = CreateDataRow( c );
        table.RowGroups[ 0 ].Rows.Add( dataRow );
      }

      // When the owner has no cases, Last() is the header row, so the line is drawn under the
      // headers.
      Elements.SetBottomLine( table.RowGroups[ 0 ].Rows.Last() );
      _document.Blocks.Add( table );
    }

    /// <summary>
    /// Creates ten columns in one row group, which later also holds the data rows. The column order
    /// here must match the cell order in CreateDataRow, and the widths add up to 1010.
    /// </summary>
    private Table CreateTableWithHeaders()
    {
      Table table = new Table() { CellSpacing = 0 };
      TableRow headerRow = new TableRow();

      table.RowGroups.Add( new TableRowGroup() );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 100 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Dossiernr", false ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 250 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Dossiernaam", false ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 80 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Eerste tijdr.", false ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 80 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Laatste tijdr.", false ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 50 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Uren", true ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 50 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Deel (%)", true ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 100 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Gedeclareerd", true ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 100 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Referentie", true ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 100 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Meer/minder opbrengst", true ) );

      table.Columns.Add( new TableColumn() { Width = new GridLength( 100 ) } );
      headerRow.Cells.Add( CreateHeaderCell( "Gemiddeld uurtarief", true ) );

      table.RowGroups[ 0 ].Rows.Add( headerRow );

      return table;
    }

    /// <summary>
    /// Builds the ten cells: seven from the record, then Reference, the difference and the average
    /// hourly rate.
    /// </summary>
    private TableRow CreateDataRow(CaseProDeoData data)
    {
      TableRow dataRow = new TableRow()
      {
        Cells = {
          CreateDataCell( data.CaseNumber ),
          CreateDataCell( data.CaseName ),
          CreateDataCell( DateTools.ToShortDutchDate( data.FirstTimeEntry ) ),
          CreateDataCell( DateTools.ToShortDutchDate( data.LastTimeEntry ) ),
          CreateDataCell( GlobalMethods.FormatDuration( data.TotalDurationInMinutes ), true ),
          CreateDataCell( NorlaniaToStringConverter.PercentageToPrintableString( data.ProDeoPercentage ), true ),
          CreateDataCell( NorlaniaToStringConverter.MoneyToPrintableString( data.TotalAmount ), true ),
        }
      };

      decimal reference = CalculateReferenceIncome( data );
      dataRow.Cells.Add( CreateDataCell( NorlaniaToStringConverter.MoneyToPrintableString( reference ), true ) );
      string differenceAmount = "";
      // When nothing was declared, the difference cell stays empty. Otherwise it shows declared
      // minus reference, followed by the trend symbol from YieldSymbol.
      if ( data.TotalAmount > 0M )
      {
        differenceAmount = NorlaniaToStringConverter.MoneyToPrintableString( data.TotalAmount - reference);
        differenceAmount += $" {YieldSymbol( data.TotalAmount, reference )}";
      }
      dataRow.Cells.Add( CreateDataCell( differenceAmount, true ) );

      decimal averageHourRate = CalculateAverageHourRate( data );
      dataRow.Cells.Add( CreateDataCell( NorlaniaToStringConverter.MoneyToPrintableString( averageHourRate ), true ) );

      return dataRow;
    }

    /// <summary>
    /// Multiplies minutes by the pro deo share and the hourly rate, then divides by 60 to turn
    /// minutes into hours. For example, 600 minutes with ProDeoPercentage 0.5 and rate 120 give
    /// 600*0.5*120/60 = 600.
    /// </summary>
    private decimal CalculateReferenceIncome(CaseProDeoData data)
    {
      return data.TotalDurationInMinutes * (decimal)data.ProDeoPercentage * ReferenceHourRate.TypedAnswer / 60;
    }

    /// <summary>
    /// Gives the declared amount per hour of pro deo time, and the guards return 0 instead of
    /// dividing by zero. For example, 1500 declared over 600 minutes with share 0.5 gives
    /// 1500*60/(0.5*600) = 300 per hour.
    /// </summary>
    private decimal CalculateAverageHourRate(CaseProDeoData data)
    {
      if ( data.TotalDurationInMinutes <= 0 )
        return 0.0M;
      if ( data.ProDeoPercentage <= 0 )
        return 0.0M;
      return data.TotalAmount * 60 / ( (decimal)data.ProDeoPercentage * (decimal)data.TotalDurationInMinutes );
    }

    /// <summary>
    /// Compares declared with reference using a 5% band. With reference 1000, anything below 950
    /// gives ▼, above 1050 gives ▲, and in between gives ≈. A non-positive declared amount gives no
    /// symbol.
    /// </summary>
    private string YieldSymbol(decimal billed, decimal reference)
    {
      decimal delta = new decimal( 0.05 );
      if ( billed <= 0 )
        return "";
      bool isLower = billed < ( 1M - delta ) * reference;
      bool isHigher = billed > ( 1M + delta ) * reference;
      return isLower ? "▼" : isHigher ? "▲" : "≈";
    }

    /// <summary>
    /// The legend explains the columns from the third onward, and the Reference text includes the
    /// current reference rate.
    /// </summary>
    private void AddLegenda()
    {
      _document.Blocks.Add( ReportParagraphs.H1( "Legenda kolommen" ) );
      Table legendaTable = CreateLegendaTable(200);
      
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Eerste tijdr.", "Datum van eerste tijdregel van het dossier." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Laatste tijdr.", "Datum van laatste tijdregel van het dossier." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Uren", "Totaal uren van het dossier geschreven op een cliënt met toevoeging." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Deel (%)", "Deel van tijd dat geschreven is op een cliënt met toevoeging." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Gedeclaraeerd", "Optelling van gedeclareerde eigen bijdrage, vergoeding RvR, opvolgingsvergoeding en/of proceskosten." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Referentie", "Uren vermenigvuldigd met het referentie-uurtarief " + NorlaniaToStringConverter.MoneyToPrintableString(ReferenceHourRate.TypedAnswer) + ", gecorrigeerd met Deel (%)." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Meer/minder opbrengst", "Verschil tussen Gedeclareerd en Referentie. Een positief bedrag betekent meer gedeclareerd dan het referentie-tarief." ) );
      legendaTable.RowGroups[ 0 ].Rows.Add( CreateLegendaRow( "Gemiddeld uurtarief", "Gemiddeld gerealiseerd uurtarief. Dit is Gedeclareerd gedeeld door Uren, gecorrigeerd voor deel dat toekomst aan toevoeging." ) );

      _document.Blocks.Add( legendaTable );
    }

    /// <summary>
    /// Per-case accumulator. The four totals are kept apart by turnover type, and TotalAmount adds
    /// them for the declared column.
    /// </summary>
    private class CaseProDeoData
    {
      public Guid   CaseId;
      public Guid   CaseOwnerId;
      public string CaseNumber;
      public string CaseName;
      /// <summary>
      /// Stays zero until ReadDurationAndPeriod finds time, and that method uses zero to spot the
      /// first group of a case.
      /// </summary>
      public int    TotalDurationInMinutes;
      public DateTime FirstTimeEntry;
      public DateTime LastTimeEntry;
      /// <summary>
      /// Stays 0 for cases without pro deo time, which makes both the reference and the average
      /// rate 0.
      /// </summary>
      public float ProDeoPercentage;

      public decimal TotalClientContribution; // Eigen Bijdrage
      public decimal TotalCouncilSalary;      // RvR
      public decimal TotalProceskostenveroordeling;
      public decimal TotalOpvolgingsvergoeding;

      public decimal TotalAmount
      {
        get
        {
          return TotalClientContribution + TotalCouncilSalary + TotalProceskostenveroordeling + TotalOpvolgingsvergoeding;
        }
      }

      /// <summary>
      /// Routes an amount to one bucket by turnover type. Several partial pro deo types all go to
      /// TotalCouncilSalary, and any type not listed is ignored.
      /// </summary>
      public void AddToTotal( TurnoverType turnoverType, decimal amount )
      {
        switch ( turnoverType )
        {
          case TurnoverType.DeclareNotGetting:
            TotalClientContribution += amount;
            break;
          case TurnoverType.DeclareGette:
          case TurnoverType.PartialPro_Deo_cessation_in_principal_case:
          case TurnoverType.PartialPro_Deo_Partial_Postprocess:
          case TurnoverType.PartialPro_Deo_End_post_processing:
          case TurnoverType.PartialPro_Deo_Successor_principal_case:
          case TurnoverType.PartialPro_Deo_Successor_postprocess:
          case TurnoverType.PartialPro_Deo_Second_salary_other_way_of_cessation_in_parent_case:
            TotalCouncilSalary += amount;
            break;
          case TurnoverType.ProcesKostenveroordeling:
            TotalProceskostenveroordeling += amount;
            break;
          case TurnoverType.OpvolgingsvergoedingDeclaration:
            TotalOpvolgingsvergoeding += amount;
            break;
          default:
            break;
         }
      }
    }
  }
}
