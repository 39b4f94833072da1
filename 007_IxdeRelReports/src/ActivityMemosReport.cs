/*
 * Builds a report for a single case that shows the case memo followed by every activity memo in
 * date order. ReadData puts the case and its activities that have a memo into private fields. It
 * takes them from a Case object assigned beforehand or, if none is set, from the CaseId and
 * StartDate answers. GenerateDocument then turns those fields into paragraphs, so it needs
 * ReadData to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class ActivityMemosReport : ManagementReportAbstract
    {
        public ReportQuestion<Guid> CaseId = new ReportQuestion<Guid> { Question = "Dossier", QuestionType = QuestionTypeEnum.Case };
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime> { Question = "Vanaf", QuestionType = QuestionTypeEnum.Date, Answer = new DateTime( 2000, 1, 1 ) };
        /// <summary>
        /// When this is set before the data is read, this case is used directly and both answers
        /// are ignored, so the start date filter is not applied.
        /// </summary>
        public Case Case;

        private Case _case;
        /// <summary>
        /// Ordered lazily: the filter and sort run each time this is enumerated, and
        /// GenerateDocument enumerates it twice, once for Any and once for the loop.
        /// </summary>
        private IOrderedEnumerable<Activity> _activitiesWithMemo;

        public ActivityMemosReport()
        {
            _title = "Memo: Tijdregelmemo's voor één dossier";
            _description = "Dit rapport toont de dossiermemo en tijdregelmemo's voor een gekozen dossier.";
            _questions = new List<ReportQuestion>
            {
                CaseId,
                StartDate
            };
            NeedsModuleManagementReports = false;
        }

        protected override void ReadData()
        {
            if ( Case != null )
            {
                _case = Case;
                _activitiesWithMemo = _case.Activities.Where( activity => !string.IsNullOrWhiteSpace( activity.Memo ) ).OrderBy( activity => activity.Date );
                return;
            }

            // Without a preset case both answers are required; an empty GUID or a cleared date
            // fails here before any query is made.
            if ( Guid.Empty.Equals( CaseId.TypedAnswer ) )
            {
                throw new InvalidOperationException( "CaseId is not set" );
            }
            if ( StartDate.Answer == null )
            {
                throw new InvalidOperationException( "Start Date is not set" );
            }

            var caseList = new ActivityList();
            var filter = new ActivityFilter
            {
                FromDate = StartDate.TypedAnswer,
                CaseId = CaseId.TypedAnswer,
                HasMemo = Trivalent.Yes,
            };
            caseList.ReadList( filter );
            _activitiesWithMemo = caseList.OrderBy( activity => activity.Date );

            _case = new Case( CaseId.TypedAnswer );
        }



        protected override void GenerateDocument()
        {
            var caseName = _case.NameAndNumber.Trim();
            _document.Blocks.Add( ReportParagraphs.DocumentTitle( caseName ) );
            // The case memo paragraph and the heading below are each left out when there is
            // nothing to show, so a case without memos yields only its title.
            if ( !string.IsNullOrEmpty( _case.Memo ) )
            {
                _document.Blocks.Add( ReportParagraphs.Standard( _case.Memo ) );
            }

            if ( _activitiesWithMemo.Any() )
            {
                _document.Blocks.Add( ReportParagraphs.H1( "Tijdregelmemo's" ) );

                foreach ( var activity in _activitiesWithMemo )
                {
                    _document.Blocks.Add( ReportParagraphs.H2( activity.Date.ToShortDutchDate() + " " + activity.Description ) );
                    _document.Blocks.Add( ReportParagraphs.Standard( activity.Memo ) );
                }
            }
        }
    }
}
