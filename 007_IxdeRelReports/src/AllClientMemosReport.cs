/*
 * Builds a report of every memo kept for one chosen client: the client's own memo, the memos of
 * the client's cases with the dated memos of their activities, and the memos of the client's
 * non-concept invoices. ReadData must run before GenerateDocument, because it loads the client,
 * the invoices and a flat list of case and activity rows that GenerateDocument then groups back
 * into cases.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;
using System.Windows.Documents;
using System.Linq;

namespace IxdeRel.Reports
{
  public class AllClientMemosReport : ManagementReportAbstract
  {
    /// <summary>
    /// This is the only question, and its Guid answer is the client that every query below filters
    /// on.
    /// </summary>
    public ReportQuestion<Guid> RelationId = new ReportQuestion<Guid>() { Question = "Relatie", QuestionType = QuestionTypeEnum.Client };

    private Client _client;
    private FinalInvoiceList _invoices;

    private List<CaseWithActivityMemo> _casesWithActivities = new List<CaseWithActivityMemo>();

    public AllClientMemosReport()
    {
      _title = "Memo: Alle memo's van één relatie";
      _description = "";

      _questions = new List<ReportQuestion>()
      {
        RelationId
      };
    }

    protected override void ReadData()
    {
      DataCommandFactory.Instance.BeginTransaction();
      try
      {
        // A Guid.Empty answer is rejected before any query runs; the finally block still commits
        // the transaction.
        Guid noGuid = Guid.Empty;
        if ( noGuid.Equals( RelationId.TypedAnswer ) )
        {
          throw new InvalidOperationException( "RelationId is not set" );
        }

        _client = new Client( RelationId.TypedAnswer );

        InvoiceFilter invoiceFilter = new InvoiceFilter();
        invoiceFilter.IsConcept = false;
        invoiceFilter.ClientId = _client.Id;
        _invoices = new FinalInvoiceList();
        _invoices.ReadList( invoiceFilter );

        // Cases are reached through CaseForClient, and the left join adds only non-deleted
        // activities. A case with an empty memo is dropped entirely, so its activity memos are not
        // listed either.
        using ( IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand() )
        {
          command.TableName = "CaseForClient, Cases LEFT JOIN Activities ON ActivitiesCaseGUID=CasesGUID AND ActivitiesIsDeleted=0";
          command.AddField( "CasesNumber" );
          command.AddField( "CasesName" );
          command.AddField( "CasesMemo" );
          command.AddField( "ActivitiesMemo" );
          command.AddField( "ActivitiesDate" );
          command.AddField( "ActivitiesDescription" );

          command.Where.AddWhere( "CasesIsDeleted", false );
          command.Where.AddWhereIsNotNullOrStringEmpty( "CasesMemo" );
          // This condition is the join between CaseForClient and Cases listed in TableName;
          // without it the two tables would cross-join.
          command.Where.AddWhere( "CasesGUID=CaseForClientCaseGUID" );
          command.Where.AddWhere( "CaseForClientClientGUID", RelationId.TypedAnswer );

          command.Execute();

          while ( command.Read() )
          {
            CaseWithActivityMemo caseWithActivityMemo = new CaseWithActivityMemo()
            {
              CaseName = command.GetString( "CasesName" ),
              CaseNumber = command.GetString( "CasesNumber" ),
              CaseMemo = command.GetString( "CasesMemo" ),
              ActivityDate = command.GetDateTime( "ActivitiesDate" ),
              ActivityDescription = command.GetString( "ActivitiesDescription" ),
              ActivityMemo = command.GetString( "ActivitiesMemo" )
            };
            _casesWithActivities.Add( caseWithActivityMemo );
          }
        }
      }
      finally
      {
        DataCommandFactory.Instance.CommitTransaction();
      }
    }

    protected override void GenerateDocument()
    {
      _document.Blocks.Add( ReportParagraphs.DocumentTitle( $"{_title}" ) );
      _document.Blocks.Add( ReportParagraphs.H1( $"{_client.FullName}" ) );
      _document.Blocks.Add( ReportParagraphs.Standard( _client.Memo ) );

      // Rows of one case share name, number and memo, so grouping on all three rebuilds one group
      // per case, in the order each case first came back from the unsorted query.
      var groups = _casesWithActivities.GroupBy( caseWithActivity => new {
        caseWithActivity.CaseName,
        caseWithActivity.CaseNumber,
        caseWithActivity.CaseMemo
      } );
      foreach ( var group in groups )
      {
        _document.Blocks.Add( ReportParagraphs.H2( $"{group.Key.CaseName} {group.Key.CaseNumber}" ) );
        _document.Blocks.Add( ReportParagraphs.Standard( $"{group.Key.CaseMemo}" ) );
        // Activities without a memo are skipped, but the case heading and case memo are still
        // written.
        foreach ( CaseWithActivityMemo activity in group.Where( activity => !String.IsNullOrEmpty( activity.ActivityMemo ) ) )
        {
          _document.Blocks.Add( ReportParagraphs.StandardBold( $"{DateTools.ToShortDutchDate( activity.ActivityDate )} {activity.ActivityDescription}" ) );
          _document.Blocks.Add( ReportParagraphs.Standard( $"{activity.ActivityMemo}" ) );
        }
      }

      // Invoice memos follow all cases, each headed by its invoice number.
      foreach ( FinalInvoice invoice in _invoices.Where( invoice => !String.IsNullOrEmpty( invoice.Memo ) ) )
      {
        _document.Blocks.Add( ReportParagraphs.H2( $"{invoice.Number}" ) );
        _document.Blocks.Add( ReportParagraphs.Standard( invoice.Memo ) );
      }
    }

    private class CaseWithActivityMemo
    {
      public string CaseNumber { get; set; }
      public string CaseName { get; set; }
      public string CaseMemo { get; set; }
      public DateTime ActivityDate { get; set; }
      public string ActivityDescription { get; set; }
      public string ActivityMemo { get; set; }
    }
  }
}
