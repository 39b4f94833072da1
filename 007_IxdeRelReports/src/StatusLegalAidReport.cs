/*
 * Lists legal aid applications of cases that are neither archived nor deleted, filtered by case
 * owner and by the decisions the user leaves checked, with one heading and table per decision. The
 * constructor turns each decision other than Undefined into a yes/no question whose Tag holds that
 * decision's base value. ReadData turns the checked answers into a filter and fills _resultList,
 * ordered by decision and then case number. GenerateDocument groups that list and builds each
 * table through CreateLegalAidTable, CreateNewTable and CreateNewRow, where the decision of a
 * group decides which optional columns appear.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class StatusLegalAidReport : ManagementReportAbstract
    {
        public StatusLegalAidReport()
        {
            // One question per decision, all answered yes by default, so an unchanged report
            // includes every decision.
            foreach (var status in LegalAidDecision.GetAll())
            {
                if (status == LegalAidDecision.Undefined) continue;

                LegalAidStatus.Add(new ReportQuestion<bool>
                {
                    Question = StringTools.CapitalizeFirstLetter(status.Name),
                    QuestionType = QuestionTypeEnum.YesNo,
                    Answer = true,
                    Tag = status.GetBaseValue()
                });
            }

            _title = "Toevoeging: Status aanvragen";
            _description = "Toont een lijst van alle niet gearchiveerde dossiers waarin een toevoegingsaanvraag (toevoegingsnummer of datum aanvraag) is ingevuld.";
            _questions = new List<ReportQuestion>();
            _questions.AddRange(LegalAidStatus);
            _questions.Add(CaseOwners);

            NeedsModuleManagementReports = false;
        }

        public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// Field initializers run before the constructor body, so this list already exists when the
        /// constructor adds the decision questions.
        /// </summary>
        public List<ReportQuestion<bool>> LegalAidStatus = new List<ReportQuestion<bool>>();

        /// <summary>
        /// Filled by ReadData and read by GenerateDocument, so ReadData must run first.
        /// </summary>
        List<LegalAidInformation> _resultList;

        protected override void ReadData()
        {
            _resultList = new List<LegalAidInformation>();

            // CaseOwners must have an answer here, since Select on a null list throws.
            var caseOwnerIds = CaseOwners.TypedAnswer.Select(e => e.Id);
            // Only the checked decisions pass; the Tag set in the constructor is cast to int to
            // match the integer LegalAidDecision column.
            var legalAidStatussen = LegalAidStatus.Where(status => status.TypedAnswer).Select(status => (int)status.Tag);

            using (var selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The cross join is narrowed by CasesGUID=LegalAidCaseGUID below, so a case
                // appears once for each legal aid record it has.
                selectCommand.TableName = "Cases, LegalAid";
                selectCommand.AddField("CasesNumber");
                selectCommand.AddField("CasesName");
                selectCommand.AddField("LegalAidNumber");
                selectCommand.AddField("LegalAidLawArea");
                selectCommand.AddField("LegalAidApplicationDate");
                selectCommand.AddField("LegalAidDecisionsDate");
                selectCommand.AddField("LegalAidInvoiceDate");
                selectCommand.AddField("LegalAidClientsContribution");
                selectCommand.AddField("LegalAidTotalFee");
                selectCommand.AddField("LegalAidDecision");


                selectCommand.Where.AddWhere("CasesGUID=LegalAidCaseGUID");
                selectCommand.Where.AddWhere("CasesDefaultLawyerGUID", caseOwnerIds);
                // Archived cases are left out by their phase; deleted cases and deleted records
                // are left out by their flags.
                selectCommand.Where.AddWhere("CasesPhase", CasePhase.Archived, DbFieldComparer.NotEqual);
                selectCommand.Where.AddWhere("CasesIsDeleted=0");
                selectCommand.Where.AddWhere("LegalAidIsDeleted=0");
                selectCommand.Where.AddWhere("LegalAidDecision", legalAidStatussen);

                // Ordering by decision first makes GroupBy in GenerateDocument yield the groups in
                // decision order, since GroupBy keeps the order in which keys first appear. Within
                // a group the rows follow case number.
                selectCommand.AddOrderByField("LegalAidDecision");
                selectCommand.AddOrderByField("CasesNumber");
                selectCommand.Execute();

                while (selectCommand.Read())
                {
                    // Law area and decision are stored as integers and mapped back with
                    // GetByDbValue; only the law area's name is kept.
                    var legalAidInformation = new LegalAidInformation
                    {
                        CaseNumber = selectCommand.GetString("CasesNumber"),
                        CaseName = selectCommand.GetString("CasesName"),
                        LegalAidNumber = selectCommand.GetString("LegalAidNumber"),
                        LegalAidLawArea = LegalAidLawArea.GetByDbValue(selectCommand.GetInteger("LegalAidLawArea")).Name,
                        LegalAidApplicationDate = selectCommand.GetDateTime("LegalAidApplicationDate"),
                        LegalAidDecisionDate = selectCommand.GetDateTime("LegalAidDecisionsDate"),
                        LegalAidClientsContribution = selectCommand.GetDecimal("LegalAidClientsContribution"),
                        LegalAidTotalFee = selectCommand.GetDecimal("LegalAidTotalFee"),
                        LegalAidDecision = LegalAidDecision.GetByDbValue(selectCommand.GetInteger("LegalAidDecision")),
                    };
                    _resultList.Add(legalAidInformation);
                }
            }
        }

        protected override void GenerateDocument()
        {
            BaseReport.SetA4Landscape(_document, 1);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));

            // Every group holds at least one row, which CreateLegalAidTable relies on. With no
            // rows, only the title is printed.
            var resultGroups = _resultList.GroupBy(legalAidInformation => legalAidInformation.LegalAidDecision)
                                          .ToList();

            foreach (IGrouping<LegalAidDecision, LegalAidInformation> group in resultGroups)
            {
                _document.Blocks.Add(ReportParagraphs.H1(StringTools.CapitalizeFirstLetter(group.Key.Name)));
                _document.Blocks.Add(CreateLegalAidTable(group));
            }
        }

        /// <summary>
        /// The column set is taken from the first row. That fits every row only because all rows in
        /// a group share one decision, so the optional cells added by CreateNewRow line up with the
        /// header columns.
        /// </summary>
        Table CreateLegalAidTable(IEnumerable<LegalAidInformation> legalAidGroup)
        {
            var legalAidTable = CreateNewTable(legalAidGroup.First());

            foreach (var legalAidInformation in legalAidGroup)
            {
                var tableRow = CreateNewRow(legalAidInformation);
                legalAidTable.RowGroups[0].Rows.Add(tableRow);
            }
            // The last row gets a bottom line; the header row is always present, so the table is
            // never empty here.
            Elements.SetBottomLine(legalAidTable.RowGroups[0].Rows.Last());

            return legalAidTable;
        }

        /// <summary>
        /// Five fixed columns, then the decision date unless the decision is NoDecision, then
        /// contribution and total fee only for Given. Widths are in device-independent pixels. The
        /// second header argument is true only for the two money columns.
        /// </summary>
        Table CreateNewTable(LegalAidInformation legalAidInformation)
        {
            var legalAidTable = new Table() { CellSpacing = 0 };
            var headerRow = new TableRow();
            legalAidTable.RowGroups.Add(new TableRowGroup());

            legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(100) });
            headerRow.Cells.Add(CreateHeaderCell("Dossiernr", false));

            legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(200) });
            headerRow.Cells.Add(CreateHeaderCell("Dossier", false));

            legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(90) });
            headerRow.Cells.Add(CreateHeaderCell("Toev.nr.", false));

            legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(100) });
            headerRow.Cells.Add(CreateHeaderCell("Rechtsgebied", false));

            legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(90) });
            headerRow.Cells.Add(CreateHeaderCell("Datum aanvraag", false));

            if (legalAidInformation.ShowDecisionDate)
            {
                legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(90) });
                headerRow.Cells.Add(CreateHeaderCell("Datum besluit", false));
            }

            if (legalAidInformation.ShowInvoiceInformation)
            {
                legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(90) });
                headerRow.Cells.Add(CreateHeaderCell("Eigen bijdrage", true));

                legalAidTable.Columns.Add(new TableColumn { Width = new GridLength(90) });
                headerRow.Cells.Add(CreateHeaderCell("Totale vergoeding", true));
            }

            legalAidTable.RowGroups[0].Rows.Add(headerRow);
            legalAidTable.CellSpacing = 0;

            return legalAidTable;
        }

        /// <summary>
        /// Cells must be added in the same order and under the same conditions as the header cells
        /// in CreateNewTable, or values end up under the wrong heading. Money values are
        /// right-aligned.
        /// </summary>
        TableRow CreateNewRow(LegalAidInformation legalAidInformation)
        {
            var legalAidRow = new TableRow();
            legalAidRow.Cells.Add(new TableCell(ReportParagraphs.Standard(legalAidInformation.CaseNumber)));
            legalAidRow.Cells.Add(new TableCell(ReportParagraphs.Standard(legalAidInformation.CaseName)));
            legalAidRow.Cells.Add(new TableCell(ReportParagraphs.Standard(legalAidInformation.LegalAidNumber)));
            legalAidRow.Cells.Add(new TableCell(ReportParagraphs.Standard(legalAidInformation.LegalAidLawArea)));
            legalAidRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(legalAidInformation.LegalAidApplicationDate))));

            if (legalAidInformation.ShowDecisionDate)
                legalAidRow.Cells.Add(new TableCell(ReportParagraphs.Standard(NorlaniaToStringConverter.DateToString(legalAidInformation.LegalAidDecisionDate))));

            if (legalAidInformation.ShowInvoiceInformation)
            {
                legalAidRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(legalAidInformation.LegalAidClientsContribution))));
                legalAidRow.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(legalAidInformation.LegalAidTotalFee))));
            }

            return legalAidRow;
        }

        /// <summary>
        /// One legal aid record as shown in the report.
        /// </summary>
        class LegalAidInformation
        {
            public string CaseNumber { get; set; }
            public string CaseName { get; set; }
            public string LegalAidNumber { get; set; }
            public string LegalAidLawArea { get; set; }
            public DateTime LegalAidApplicationDate { get; set; }
            public DateTime LegalAidDecisionDate { get; set; }
            public decimal LegalAidClientsContribution { get; set; }
            public decimal LegalAidTotalFee { get; set; }
            public LegalAidDecision LegalAidDecision { get; set; }
            /// <summary>
            /// These two flags choose the optional columns. A Given decision shows the decision
            /// date and both amounts, while NoDecision shows neither.
            /// </summary>
            public bool ShowDecisionDate => LegalAidDecision != LegalAidDecision.NoDecision;
            public bool ShowInvoiceInformation => LegalAidDecision == LegalAidDecision.Given;
        }
    }
}
