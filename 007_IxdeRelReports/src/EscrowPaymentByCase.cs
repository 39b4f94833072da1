/*
 * Produces a ledger of escrow account movements for one case, with totals and a closing balance.
 * ReadData requires a case id, then selects the case's non-deleted escrow rows ordered by date and
 * stores each one in a list. GenerateDocument adds a title and one table built from that list: a
 * header row, one row per movement sorted by date, then a total row and a balance row. Every row
 * carries five cells to match the five columns, the fourth being a narrow empty spacer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;
using UriosCommon.BusinessLayer.Entities;

namespace IxdeRel.Reports
{
    public class EscrowPaymentByCase : ManagementReportAbstract
    {
        private Case _case;
        private CompanyStructure _companyStructure;
        /// <summary>
        /// Filled by ReadData and read back by GenerateDocument; it is recreated empty on each
        /// ReadData call, and an empty list yields a table with only the header and zero totals.
        /// </summary>
        private List<EscrowPaymentsInformation> _escrowPaymentsList;

        public ReportQuestion<Guid> CaseId = new ReportQuestion<Guid> { Question = "Dossier", QuestionType = QuestionTypeEnum.Case };

        public EscrowPaymentByCase()
        {
            NeedsModuleManagementReports = false;

            _title = "Derdengeld: Mutaties voor één dossier";
            _description = "Toont alle ontvangen en doorbetaalde derdengelden van het gekozen dossier.";
            _questions = new List<ReportQuestion>
            {
                CaseId
            };
        }


        protected override void ReadData()
        {
            // An empty GUID means no case was chosen; the report stops here rather than querying.
            if ( Guid.Empty.Equals( CaseId.TypedAnswer ) )
            {
                throw new InvalidOperationException( "CaseId is not set" );
            }
            _case = new Case( CaseId.TypedAnswer );



            _escrowPaymentsList= new List<EscrowPaymentsInformation>();
            _companyStructure = Configuration.Instance.GetCompanyStructure();


            // The using block disposes the select command once the reader loop has finished.
            using ( IDbSelectCommand dbSelect = DataCommandFactory.Instance.GetSelectDataCommand() )
            {
                dbSelect.TableName = "EscrowAccount";
                dbSelect.AddField( "EscrowAccountDate" );
                dbSelect.AddField( "EscrowAccountAmount" );
                dbSelect.AddField( "EscrowAccountDescription" );
                dbSelect.Where.AddWhere( "EscrowAccountCaseGUID", CaseId.Answer );
                // Rows flagged as deleted are excluded, so they affect neither the lines nor the
                // totals.
                dbSelect.Where.AddWhere( "EscrowAccountIsDeleted=0" );
                dbSelect.AddOrderByField( "EscrowAccountDate" );
                dbSelect.Execute();
                while ( dbSelect.Read() )
                {

                    // Only date, amount and description are read; the other values shown in the
                    // rows come from EscrowPaymentsInformation's own members.
                    var escrowPaymentsInformation = new EscrowPaymentsInformation
                    {
                        EscrowAccountDate = dbSelect.GetDateTime("EscrowAccountDate"),
                        EscrowAccountAmount = dbSelect.GetDecimal("EscrowAccountAmount"),
                        EscrowAccountDescription = dbSelect.GetString("EscrowAccountDescription"),
                      

                    };
                    _escrowPaymentsList.Add( escrowPaymentsInformation );

                }

              
            }
       



        }

        protected override void GenerateDocument()
        {
            _document.Blocks.Add( ReportParagraphs.DocumentTitle( "Derdengeldmutaties in dossier " + _case.NameAndNumber ) );

            _document.Blocks.Add( CreateAccountTable( _escrowPaymentsList ) );
        }
    

    
       


        private Table CreateAccountTable(IEnumerable<EscrowPaymentsInformation> escrowPaymentsInformation )
        {
            Table table = CreateNewTable();

            // Rows on the same date are ordered by IncommingAmount and then OutgoingAmount, each
            // descending.
            foreach ( var escrowPaymentsInformationRecord in escrowPaymentsInformation.OrderBy( record => record.EscrowAccountDate ).ThenByDescending( record => record.IncommingAmount ).ThenByDescending( record => record.OutgoingAmount ))
            {
                TableRow row = CreateNewRow( escrowPaymentsInformationRecord );
                table.RowGroups[0].Rows.Add( row );
            }

            // The total and balance rows are appended after all movement rows in the same single
            // row group.
            foreach ( var row in CreateTotalRow( escrowPaymentsInformation ) )
            {
                table.RowGroups[0].Rows.Add( row );
            }

            return table;
        }

   


     

        /// <summary>
        /// Builds the table with one row group, five fixed-width columns and a header row with a
        /// bottom line; rows added later must follow the same five-cell order.
        /// </summary>
        private Table CreateNewTable()
        {
            var table = new Table { CellSpacing = 0 };
            var tableRow = new TableRow();

            table.RowGroups.Add( new TableRowGroup() );

            table.Columns.Add( new TableColumn { Width = new GridLength( 100  ) } );
            tableRow.Cells.Add( CreateHeaderCell( "Datum", false ) );

            table.Columns.Add( new TableColumn { Width = new GridLength( 100 ) } );
            tableRow.Cells.Add( CreateHeaderCell( "Bij", true ) );

            table.Columns.Add( new TableColumn { Width = new GridLength( 100 ) } );
            tableRow.Cells.Add( CreateHeaderCell( "Af", true ) );

            // Narrow empty column separating the amounts from the memo text.
            table.Columns.Add( new TableColumn { Width = new GridLength( 5 ) } );
            tableRow.Cells.Add( new TableCell() );

            table.Columns.Add( new TableColumn { Width = new GridLength( 300 ) } );
            tableRow.Cells.Add( CreateHeaderCell( "Memo", false ) );




            Elements.SetBottomLine( tableRow );
            table.RowGroups[0].Rows.Add( tableRow );

            table.CellSpacing = 0;




            return table;
        }

        private TableRow CreateNewRow( EscrowPaymentsInformation escrowPaymentsInformation )
        {
            var dateString = NorlaniaToStringConverter.DateToString( escrowPaymentsInformation.EscrowAccountDate);


            var tableRow = new TableRow
            {
                Cells =
                {
                    new TableCell(ReportParagraphs.Standard(dateString)),
                    new TableCell(ReportParagraphs.StandardAlignedRight(escrowPaymentsInformation.FormattedIncommingAmount)),
                    new TableCell(ReportParagraphs.StandardAlignedRight(escrowPaymentsInformation.FormattedOutgoingAmount)),
                    new TableCell(),
                    new TableCell(ReportParagraphs.Standard(escrowPaymentsInformation.EscrowAccountDescription)),


                }
            };



            return tableRow;
        }

        /// <summary>
        /// Splits amounts by sign: positive amounts add to the incoming total, and negative ones,
        /// made positive, add to the outgoing total, while zero amounts count in neither. For
        /// amounts 100, -30 and 50 this gives 150 in and 30 out.
        /// </summary>
        private List<TableRow> CreateTotalRow(IEnumerable<EscrowPaymentsInformation> escrowPaymentsInformation )
        {
            var tableRows = new List<TableRow>();
            var totalIncomming = escrowPaymentsInformation.Where( escrowPayments => escrowPayments.EscrowAccountAmount > 0 ).Sum( escrowPayments => escrowPayments.EscrowAccountAmount );
            var totalOutgoingl = escrowPaymentsInformation.Where( escrowPayments => escrowPayments.EscrowAccountAmount < 0 ).Sum( escrowPayments => Math.Abs(escrowPayments.EscrowAccountAmount ));
            var totalRow = new TableRow();
            totalRow.Cells.Add( new TableCell( ReportParagraphs.StandardBold("Totaal") ));
            totalRow.Cells.Add( new TableCell( ReportParagraphs.StandardBoldAlignedRight( NorlaniaToStringConverter.MoneyToPrintableString( totalIncomming ) ) ) );
            totalRow.Cells.Add( new TableCell( ReportParagraphs.StandardBoldAlignedRight( NorlaniaToStringConverter.MoneyToPrintableString( totalOutgoingl ) ) ) );
            totalRow.Cells.Add( new TableCell() );
            totalRow.Cells.Add( new TableCell() );


            // The top line separates the totals from the movement rows above.
            Elements.SetTopLine(totalRow);
            tableRows.Add( totalRow);

            // The balance is incoming minus outgoing and sits in the incoming column; with the
            // totals above it shows 120, and it turns negative when more was paid out than
            // received.
            var saldoRow = new TableRow();
            saldoRow.Cells.Add( new TableCell( ReportParagraphs.StandardBold("Saldo") ));
            saldoRow.Cells.Add( new TableCell( ReportParagraphs.StandardBoldAlignedRight( NorlaniaToStringConverter.MoneyToPrintableString( totalIncomming - totalOutgoingl) ) ) );
            saldoRow.Cells.Add( new TableCell() );
            saldoRow.Cells.Add( new TableCell() );
            saldoRow.Cells.Add( new TableCell() );
            tableRows.Add( saldoRow);


            return tableRows;
        }

      

    }
}
