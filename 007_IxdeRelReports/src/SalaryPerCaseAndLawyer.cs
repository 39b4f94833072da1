/*
 * Builds a management report of invoiced turnover, split by case owner, by case and by the
 * employee who earned it. ReadData first collects amounts from two sources, both limited to the
 * chosen period and case owners. The first is summed invoiced activities, read only when the
 * salary option is on. The second is the per-employee distribution of fixed turnover on final
 * invoices. ReadData then loads every lawyer for names and column order. GenerateDocument reads
 * the lists ReadData fills, so it relies on ReadData having run first, and writes one table per
 * case owner with a row per case and a column per employee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.DataCommands;
using Norlania.Library;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Report questions are public fields, and their TypedAnswer values drive both the database
    /// filters and the introductory text of the document.
    /// </summary>
    public class SalaryPerCaseAndLawyer : ManagementReportAbstract
    {
        /// <summary>
        /// The default answer is 1 January of the year in which the report object is created; in
        /// the direct queries it is compared inclusively against InvoicesDate.
        /// </summary>
        public ReportQuestion<DateTime> StartDate = new ReportQuestion<DateTime>
        {
            Question = "Vanaf",
            Answer = new DateTime(DateTime.Today.Year, 1, 1),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// The default answer is 31 December of the creation year, compared inclusively against
        /// InvoicesDate, so the default period covers the whole calendar year.
        /// </summary>
        public ReportQuestion<DateTime> EndDate = new ReportQuestion<DateTime>
        {
            Question = "Tot en met",
            Answer = new DateTime(DateTime.Today.Year, 12, 31),
            QuestionType = QuestionTypeEnum.Date
        };

        /// <summary>
        /// The four YesNo questions all default to true; when all four stay true,
        /// GetSelectedTurnoverTypes passes null instead of a list.
        /// </summary>
        public ReportQuestion<bool> IncludeInsolvency = new ReportQuestion<bool>
        {
            Question = "insolventies",
            Answer = true,
            QuestionType = QuestionTypeEnum.YesNo
        };

        public ReportQuestion<bool> IncludeSalary = new ReportQuestion<bool>
        {
            Question = "betalend",
            Answer = true,
            QuestionType = QuestionTypeEnum.YesNo
        };

        public ReportQuestion<bool> IncludeProDeo = new ReportQuestion<bool>
        {
            Question = "toevoeging",
            Answer = true,
            QuestionType = QuestionTypeEnum.YesNo
        };

        public ReportQuestion<bool> IncludeRetainer = new ReportQuestion<bool>
        {
            Question = "voorschot",
            Answer = true,
            QuestionType = QuestionTypeEnum.YesNo
        };
        /// <summary>
        /// Has no default answer; both read methods take the employee ids from its TypedAnswer, and
        /// only cases whose owner is in this list contribute amounts.
        /// </summary>
        public ReportQuestion<List<Employee>> CaseOwners = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// One entry per employee amount in a case, from either source; the same case and employee
        /// can occur several times and are summed when the table is built.
        /// </summary>
        private List<AmountByCaseAndLawyer> _amountByCaseAndLawyer;
        /// <summary>
        /// Every row of the Lawyers table, unfiltered; used for owner headings, column order and
        /// the first-column width calculation.
        /// </summary>
        private List<LawyerIdAndName> _lawyers;

        /// <summary>
        /// Width in device-independent pixels of each lawyer column and of the total column.
        /// </summary>
        private const double _pxAmountColumnWidth = 100;
        /// <summary>
        /// Lower bound for the case column, applied when the page is too narrow for all lawyer
        /// columns.
        /// </summary>
        private const double _pxMinimumWidthFirstColumn = 150;

        public SalaryPerCaseAndLawyer()
        {
            _title = "Honorarium: Per dossier en medewerker";
            _description = "Dit rapport geeft inzicht in hoeveel omzet medewerkers in elkaars dossiers realiseren. " +
                           "Toont per dossiereigenaar een lijst van alle dossiers waarin in de opgegeven periode is gedeclareerd. " +
                           "Per dossier wordt inzichtelijk hoeveel directe omzet er per medewerker is gedeclareerd. " +
                           "Dit rapport bevat omzet uit honorarium, insolventies, toevoegingen en voorschotten. " +
                           "Omzet uit kantoorkosten en verschotten zijn NIET opgenomen in dit rapport.";
            // Holds the same question objects as the public fields, so answers given through this
            // list are what the read methods see.
            _questions = new List<ReportQuestion>
            {
                StartDate,
                EndDate,
                IncludeSalary,
                IncludeProDeo,
                IncludeInsolvency,
                IncludeRetainer,
                CaseOwners
            };
        }

        /// <summary>
        /// Both lists are recreated here so that running the report again starts from empty data
        /// instead of appending to a previous run.
        /// </summary>
        protected override void ReadData()
        {
            _amountByCaseAndLawyer = new List<AmountByCaseAndLawyer>();
            _lawyers = new List<LawyerIdAndName>();

            ReadInvoicedActivities();
            ReadFixedTurnover();
            ReadLawyers();
        }

        /// <summary>
        /// True only when all four turnover options are on.
        /// </summary>
        private bool UserSelectedAllTurnoverTypes
            =>  IncludeSalary.TypedAnswer && IncludeProDeo.TypedAnswer &&
                IncludeInsolvency.TypedAnswer && IncludeRetainer.TypedAnswer;

        /// <summary>
        /// Returns null when all four options are on. Otherwise it returns the union of the type
        /// lists of the chosen options, which is an empty list when none are chosen.
        /// </summary>
        private IEnumerable<TurnoverType> GetSelectedTurnoverTypes()
        {
            if (UserSelectedAllTurnoverTypes)
            {
                return null;
            }

            var result = new List<TurnoverType>();
            if (IncludeSalary.TypedAnswer)
            {
                result.AddRange(InvoiceEnums.GetSalaryTurnoverTypes());
            }
            if (IncludeProDeo.TypedAnswer)
            {
                result.AddRange(InvoiceEnums.GetProDeoTurnoverTypes());
            }
            if (IncludeInsolvency.TypedAnswer)
            {
                result.AddRange(InvoiceEnums.GetInsolvencyTurnoverTypes());
            }
            if (IncludeRetainer.TypedAnswer)
            {
                result.AddRange(InvoiceEnums.GetRetainerTurnoverTypes());
            }

            return result;
        }

        private void ReadFixedTurnover()
        {
            // Lookup from case id to case details, seeded with an entry for Guid.Empty and filled
            // with cases that have fixed turnover in the period.
            var caseNameAndNumberByCaseId = GetCaseNameAndNumberByCaseId();
            var turnovers = FixedTurnoverWithEmployeeIdReader.ReadQuery(new FixedTurnoverFilter
            {
                InvoicedFromDate = StartDate.TypedAnswer,
                InvoicedToDate = EndDate.TypedAnswer,
                InvoiceIsFinal = true,
                TurnoverType = GetSelectedTurnoverTypes()
            });

            // Every turnover gets an entry here, either from its case or, when it has no case,
            // from its invoice, so the indexer below finds each turnover id.
            var caseNameAndNumberByTurnoverId = GetCaseNameAndNumberByTurnoverId(turnovers, caseNameAndNumberByCaseId);

            foreach (var turnover in turnovers)
            {
                var distribution = turnover.GetDistribution();
                var caseNamberAndOwner = caseNameAndNumberByTurnoverId[turnover.Id];

                // Skips turnovers whose resolved owner is not among the selected employees; this
                // includes invoice-level owners reset to Guid.Empty by an ambiguous invoice.
                if (!CaseOwners.TypedAnswer.Select(lawyer => lawyer.Id).Contains(caseNamberAndOwner.CaseOwnerId))
                {
                    continue;
                }

                // Each distribution entry becomes a separate amount, keyed by the employee id,
                // with zero shares dropped so that they add no columns; the case details come from
                // the resolved owner entry rather than from the turnover.
                _amountByCaseAndLawyer.AddRange(distribution
                    .Where(item => item.Value != decimal.Zero)
                    .Select(item => new AmountByCaseAndLawyer
                    {
                        Amount = item.Value,
                        LawyerId = item.Key,
                        CaseId = turnover.CaseId,
                        CaseName = caseNamberAndOwner.CaseName,
                        CaseNumber = caseNamberAndOwner.CaseNumber,
                        CaseOwnerId = caseNamberAndOwner.CaseOwnerId
                    }));
            }
        }

        /// <summary>
        /// Resolves case details and owner for each turnover. A turnover with a case id takes the
        /// entry from the case lookup, and that id must be present or the indexer throws. A
        /// turnover without a case is resolved through its invoice: the invoice's case-number and
        /// concerning texts, and an owner derived from the cases reached via the invoiced
        /// activities.
        /// </summary>
        private Dictionary<Guid, CaseNameNumberAndOwner> GetCaseNameAndNumberByTurnoverId(
            IEnumerable<FixedTurnover> turnovers,
            Dictionary<Guid, CaseNameNumberAndOwner> caseNameAndNumberByCaseId
        ) {
            var results = new Dictionary<Guid, CaseNameNumberAndOwner>();
            var caseNameAndNumberByInvoiceId = new Dictionary<Guid, CaseNameNumberAndOwner>();
            // Turnovers linked to a case need no database access.
            foreach (FixedTurnover turnover in turnovers.Where(turnover => turnover.CaseId != Guid.Empty))
            {
                results.Add(turnover.Id, caseNameAndNumberByCaseId[turnover.CaseId]);
            }

            // Invoice ids of turnovers without a case; only these invoices are queried below.
            var invoicesWithoutCaseId = turnovers.Where(turnover => turnover.CaseId == Guid.Empty)
                .Select(turnover => turnover.InvoiceId);

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Invoices";
                select.Distinct = true;
                select.AddField("InvoicesGUID");
                select.AddField("InvoicesCaseNumbers");
                select.AddField("InvoicesConcerning");
                select.AddField("InvoicesEmployeeGUID");
                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("CasesGUID");
                select.Where.AddWhere("InvoicesGUID", invoicesWithoutCaseId);
                // The left joins keep invoices without activities or cases, which then return
                // Guid.Empty for CasesGUID and CasesDefaultLawyerGUID. An invoice spanning several
                // cases returns several distinct rows.
                select.AddLeftJoin("InvoicedActivities", "InvoicedActivitiesInvoiceGUID", "InvoicesGUID");
                select.AddLeftJoin("Cases", "CasesGUID", "InvoicedActivitiesCaseGUID");
                select.Execute();
                while (select.Read())
                {
                    var invoiceId = select.GetGuid("InvoicesGUID");
                    var invoiceOwnerId = select.GetGuid("InvoicesEmployeeGUID");
                    var caseOwnerId = select.GetGuid("CasesDefaultLawyerGUID");
                    var caseId = select.GetGuid("CasesGUID");
                    var invoiceCaseNumber = select.GetString("InvoicesCaseNumbers");
                    var invoiceConcerning = select.GetString("InvoicesConcerning");
                    // Prefers the case's default lawyer and falls back to the invoice employee
                    // when the row has no case owner.
                    var fallbackCaseOwner = caseOwnerId != Guid.Empty ? caseOwnerId : invoiceOwnerId;

                    var invoiceCaseNumberAndNameAndOwner = new CaseNameNumberAndOwner
                    {
                        CaseId = caseId,
                        CaseName = invoiceConcerning,
                        CaseNumber = invoiceCaseNumber,
                        CaseOwnerId = fallbackCaseOwner
                    };
                    // Later rows of the same invoice only compare against the first row's entry.
                    // Example: rows for case A owned by X and case B owned by Y set both CaseId
                    // and CaseOwnerId to Guid.Empty. If both cases belong to X, the owner stays X
                    // and only CaseId becomes empty. Once a value is Guid.Empty, any later
                    // differing row keeps it empty.
                    if (caseNameAndNumberByInvoiceId.ContainsKey(invoiceId))
                    {
                        if (caseNameAndNumberByInvoiceId[invoiceId].CaseId != caseId)
                        {
                            caseNameAndNumberByInvoiceId[invoiceId].CaseId = Guid.Empty;
                        }
                        if (caseNameAndNumberByInvoiceId[invoiceId].CaseOwnerId != fallbackCaseOwner)
                        {
                            caseNameAndNumberByInvoiceId[invoiceId].CaseOwnerId = Guid.Empty;
                        }
                    }
                    else
                    {
                        caseNameAndNumberByInvoiceId.Add(invoiceId, invoiceCaseNumberAndNameAndOwner);
                    }
                }
            }

            // Each turnover without a case takes its invoice's merged entry, so its invoice id
            // must have been returned by the query above.
            foreach (var turnover in turnovers.Where(turnover => turnover.CaseId == Guid.Empty))
            {
                var caseNameAndNumber = turnover.CaseId != Guid.Empty
                    ? caseNameAndNumberByCaseId[turnover.CaseId]
                    : caseNameAndNumberByInvoiceId[turnover.InvoiceId];
                results.Add(turnover.Id, caseNameAndNumber);
            }

            return results;
        }

        /// <summary>
        /// Builds the case lookup from cases that have fixed turnover on non-concept, non-deleted
        /// invoices dated inside the period. The Guid.Empty entry with a placeholder name lets
        /// turnovers without a case, or an ambiguous invoice, still resolve.
        /// </summary>
        private Dictionary<Guid, CaseNameNumberAndOwner> GetCaseNameAndNumberByCaseId()
        {
            var result = new Dictionary<Guid, CaseNameNumberAndOwner>();
            result.Add(Guid.Empty, new CaseNameNumberAndOwner
            {
                CaseId = Guid.Empty,
                CaseName = "(onbekend)",
                CaseNumber = "",
                CaseOwnerId = Guid.Empty
            });

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // The tables are joined through the two equality conditions below; Distinct
                // collapses the repeats that several turnovers or invoices for one case would
                // otherwise produce.
                select.TableName = "Invoices,FixedTurnover,Cases";
                select.Distinct = true;
                select.AddField("CasesGUID");
                select.AddField("CasesNumber");
                select.AddField("CasesName");
                select.AddField("CasesDefaultLawyerGUID");
                select.Where.AddWhere("FixedTurnoverInvoiceGUID=InvoicesGUID");
                select.Where.AddWhere("FixedTurnoverCaseGUID=CasesGUID");
                select.Where.AddWhere("InvoicesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
                select.Where.AddWhere("InvoicesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
                select.Where.AddWhere("InvoicesIsConcept", false);
                select.Where.AddWhere("InvoicesIsDeleted", false);
                select.Execute();
                while (select.Read())
                {
                    var caseNumberAndName = new CaseNameNumberAndOwner
                    {
                        CaseId = select.GetGuid("CasesGUID"),
                        CaseNumber = select.GetString("CasesNumber"),
                        CaseName = select.GetString("CasesName"),
                        CaseOwnerId = select.GetGuid("CasesDefaultLawyerGUID")
                    };
                    // Add throws on a duplicate key, so this relies on Distinct yielding a single
                    // row per case id.
                    result.Add(caseNumberAndName.CaseId, caseNumberAndName);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads billed hourly activities, summed per case and per employee, and only when the
        /// salary option is on, since the other turnover types come solely from fixed turnover.
        /// </summary>
        private void ReadInvoicedActivities()
        {
            if (!IncludeSalary.TypedAnswer)
            {
                return;
            }

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Invoices,InvoicedActivities,Cases";
                select.AddField("CasesGUID");
                select.AddField("CasesNumber");
                select.AddField("CasesName");
                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("InvoicedActivitiesEmployeeGUID");
                // Groups by all fields added so far and sums the activity amounts, so each row is
                // one case and employee pair; the sum is read back below as
                // SumOfInvoicedActivitiesAmount.
                select.AddGroupByFields();
                select.AddSum("InvoicedActivitiesAmount");
                select.Where.AddWhere("InvoicedActivitiesInvoiceGUID=InvoicesGUID");
                select.Where.AddWhere("InvoicedActivitiesCaseGUID=CasesGUID");
                select.Where.AddWhere("InvoicesDate", StartDate.TypedAnswer, DbFieldComparer.GreaterThanOrEqual);
                select.Where.AddWhere("InvoicesDate", EndDate.TypedAnswer, DbFieldComparer.LessThanOrEqual);
                select.Where.AddWhere("InvoicesIsConcept", false);
                select.Where.AddWhere("InvoicesIsDeleted", false);
                // Restricts by the case's default lawyer being one of the selected owners, so the
                // owner filter is applied in SQL here, whereas ReadFixedTurnover applies it in
                // memory.
                select.Where.AddWhere("CasesDefaultLawyerGUID", CaseOwners.TypedAnswer.Select(lawyer => lawyer.Id));
                select.Execute();

                while (select.Read())
                {
                    var amountByCaseAndLawyer = new AmountByCaseAndLawyer
                    {
                        LawyerId = select.GetGuid("InvoicedActivitiesEmployeeGUID"),
                        CaseOwnerId = select.GetGuid("CasesDefaultLawyerGUID"),
                        CaseId = select.GetGuid("CasesGUID"),
                        CaseName = select.GetString("CasesName"),
                        CaseNumber = select.GetString("CasesNumber"),
                        Amount = select.GetDecimal("SumOfInvoicedActivitiesAmount")
                    };
                    _amountByCaseAndLawyer.Add(amountByCaseAndLawyer);
                }
            }
        }

        /// <summary>
        /// Loads all lawyers without any filter; the list count also decides landscape orientation
        /// and the first-column width.
        /// </summary>
        private void ReadLawyers()
        {
            _lawyers = new List<LawyerIdAndName>();

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Lawyers";
                select.AddField("LawyersCode");
                select.AddField("LawyersName");
                select.AddField("LawyersGUID");
                select.Execute();
                while (select.Read())
                {
                    _lawyers.Add(new LawyerIdAndName
                    {
                        Id = select.GetGuid("LawyersGUID"),
                        Name = select.GetString("LawyersName"),
                        Code = select.GetString("LawyersCode")
                    });
                }
            }
        }

        /// <summary>
        /// Maps an option flag to a check mark or a cross for the introduction lines.
        /// </summary>
        private string FromBoolToCheckOrCross(bool b)
        {
            return !b ? "❌" : "✔";
        }

        /// <summary>
        /// Lists the turnover types the report includes and then those it leaves out. The last two
        /// entries are fixed at false, so they always appear under the excluded heading.
        /// </summary>
        private void AddIntroduction()
        {
            var options = new List<(bool, string)>()
            {
                (IncludeSalary.TypedAnswer, "honorarium uit betalende zaken, uit uurtarieven, vaste-prijs-nota's en abonnementen"),
                (IncludeInsolvency.TypedAnswer, "insolventies, omzet op aan-boedel-nota's, omvat ook de forfaitaire kosten / ongespecificeerde verschotten (4% recofa regeling)"),
                (IncludeProDeo.TypedAnswer, "toevoegingen, omvat eigen bijdrage, vergoeding RvR, opvolgingsvergoeding en proceskostenveroordeling"),
                (IncludeRetainer.TypedAnswer, "voorschotten, zowel positief bij in rekening brengen als negatief bij verrekening"),
                (false, "verschotten, gespecificeerde verschotten zoals ingevoerd"),
                (false, "kantoorkosten, in betalende zaken"),
            };

            _document.Blocks.Add(ReportParagraphs.Standard("Dit rapport bevat omzet uit:"));
            // Included lines keep the order of the options list, and so do the excluded lines
            // further down.
            foreach (var item in options.Where(item => item.Item1))
            {
                _document.Blocks.Add(ReportParagraphs.Standard(FromBoolToCheckOrCross(item.Item1) + " " + item.Item2));
            }
            _document.Blocks.Add(ReportParagraphs.Standard("Niet opgenomen:"));
            foreach (var item in options.Where(item => !item.Item1))
            {
                _document.Blocks.Add(ReportParagraphs.Standard(FromBoolToCheckOrCross(item.Item1) + " " + item.Item2));
            }
        }

        protected override void GenerateDocument()
        {
            // Counts every lawyer, not only those with amounts, so a firm with seven or more
            // lawyers always gets a landscape page.
            if (_lawyers.Count > 6)
            {
                SetA4Landscape(_document);
            }
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));
            _document.Blocks.Add(CreatePeriodParagraph(StartDate.TypedAnswer, EndDate.TypedAnswer));
            AddIntroduction();

            // Sorting by case name before grouping keeps each owner's cases alphabetical; GroupBy
            // keeps that order inside groups and orders the groups by their first case name.
            foreach (var caseOwnerGroup in _amountByCaseAndLawyer.OrderBy(data => data.CaseName).GroupBy(data => data.CaseOwnerId))
            {
                // The owner's name is looked up in the lawyer list. For Guid.Empty or an id that
                // is not a lawyer the lookup returns null, and the heading ends after the colon.
                _document.Blocks.Add(ReportParagraphs.H2(
                    "Dossiereigenaar: " +
                    SortedLawyers.FirstOrDefault(lawyer => lawyer.Id == caseOwnerGroup.Key)?.Name
                ));
                // Columns are only the lawyers with at least one amount under this owner, in
                // CodeOrName order. The query runs again each time it is enumerated, so every row
                // sees the same order.
                var lawyersInvolvedToCases = SortedLawyers.Where(
                    lawyer => caseOwnerGroup.Select(c => c.LawyerId).Contains(lawyer.Id)
                );
                var table = CreateNewTable(lawyersInvolvedToCases);
                // Rows group on the displayed name with number, so distinct cases with identical
                // text, such as the placeholder for unknown cases, share one row.
                foreach (var caseGroup in caseOwnerGroup.GroupBy(data => data.CaseNameWithNumber))
                {
                    var row = new TableRow();
                    row.Cells.Add(new TableCell(ReportParagraphs.Standard(caseGroup.Key)));
                    // The row total adds only the shown lawyer columns; amounts of an employee id
                    // missing from the lawyer list appear in no column and no total.
                    decimal caseTotal = 0.00M;
                    foreach (var lawyer in lawyersInvolvedToCases)
                    {
                        var caseAmount = caseGroup.Where(data => data.LawyerId == lawyer.Id).Sum(data => data.Amount);
                        caseTotal += caseAmount;
                        row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatAmount(caseAmount))));
                    }
                    row.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatAmount(caseTotal))));
                    table.RowGroups[0].Rows.Add(row);
                }

                // The footer repeats the column captions above the totals, with a line on top, so
                // the totals can be read without scrolling back to the header.
                var footerRow = CreateFooterRow(lawyersInvolvedToCases);
                table.RowGroups[0].Rows.Add(footerRow);

                var totalRow = CreateTotalRow(lawyersInvolvedToCases, caseOwnerGroup);
                table.RowGroups[0].Rows.Add(totalRow);

                _document.Blocks.Add(table);
            }
        }

        /// <summary>
        /// Builds the last row of an owner table: one sum per shown lawyer over all of this owner's
        /// cases, plus their grand total, which equals the sum of the row totals above.
        /// </summary>
        private TableRow CreateTotalRow(IEnumerable<LawyerIdAndName> lawyersInvolvedToCases, IGrouping<Guid, AmountByCaseAndLawyer> caseOwnerGroup)
        {
            var result = new TableRow();
            result.Cells.Add(new TableCell(ReportParagraphs.StandardBold("Totaal")));
            decimal total = 0.00M;
            foreach (var lawyer in lawyersInvolvedToCases)
            {
                var lawyerTotal = caseOwnerGroup.Where(data => data.LawyerId == lawyer.Id).Sum(data => data.Amount);
                total += lawyerTotal;
                result.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatAmount(lawyerTotal))));
            }

            result.Cells.Add(new TableCell(ReportParagraphs.StandardAlignedRight(FormatAmount(total))));
            return result;
        }

        /// <summary>
        /// Lawyers ordered by code, or by name when the code is blank; this order is used for
        /// columns and for headings.
        /// </summary>
        private IEnumerable<LawyerIdAndName> SortedLawyers
            => _lawyers.OrderBy(lawyer => lawyer.CodeOrName);

        /// <summary>
        /// The empty first cell keeps the captions aligned with the lawyer columns under the case
        /// column.
        /// </summary>
        private TableRow CreateFooterRow(IEnumerable<LawyerIdAndName> lawyersInvolvedToCases)
        {
            var row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(string.Empty)));
            foreach (var lawyer in lawyersInvolvedToCases)
            {
                row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight(lawyer.CodeOrName)));
            }

            row.Cells.Add(new TableCell(ReportParagraphs.StandardBoldAlignedRight("Totaal")));
            Elements.SetTopLine(row);
            return row;
        }

        /// <summary>
        /// Creates a table with a header row of case caption, one column per given lawyer and a
        /// total column.
        /// </summary>
        private Table CreateNewTable(IEnumerable<LawyerIdAndName> lawyers)
        {
            var pxAmountColumnWidth = new GridLength(_pxAmountColumnWidth);
            // Reserves 200 units of margin plus one amount column per lawyer in the whole list and
            // one for the total. Example: a page width of 800 with 4 lawyers gives 800 - 200 - 5 *
            // 100 = 100, which is raised to the 150 minimum.
            double pxFirstColumnWidth = _document.PageWidth - 200.00 - ((_lawyers.Count + 1) * _pxAmountColumnWidth);

            if (pxFirstColumnWidth < _pxMinimumWidthFirstColumn)
            {
                pxFirstColumnWidth = _pxMinimumWidthFirstColumn;
            }

            var pxColumnWidthFirstColumn = new GridLength(pxFirstColumnWidth);
            var newTable = new Table
            {
                CellSpacing = 0
            };
            var headerRow = new TableRow();
            newTable.RowGroups.Add(new TableRowGroup());
            newTable.Columns.Add(new TableColumn { Width = pxColumnWidthFirstColumn });
            headerRow.Cells.Add(CreateHeaderCell("Dossier"));
            foreach (var lawyer in lawyers)
            {
                newTable.Columns.Add(new TableColumn { Width = pxAmountColumnWidth });
                headerRow.Cells.Add(CreateHeaderCell(lawyer.CodeOrName, true));
            }
            newTable.Columns.Add(new TableColumn { Width = pxAmountColumnWidth });
            headerRow.Cells.Add(CreateHeaderCell("Totaal", true));
            newTable.RowGroups[0].Rows.Add(headerRow);
            newTable.CellSpacing = 0;
            return newTable;
        }

        /// <summary>
        /// One amount for a case and employee pair, carrying the case owner used to group tables.
        /// </summary>
        private class AmountByCaseAndLawyer
        {
            public Guid LawyerId { get; set; }
            public Guid CaseOwnerId { get; set; }
            public Guid CaseId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
            public decimal Amount { get; set; }

            /// <summary>
            /// Example: name "Smit" with number "2023-1" gives "Smit (2023-1)"; a null or empty
            /// number gives just the name.
            /// </summary>
            public string CaseNameWithNumber =>
                string.IsNullOrEmpty(CaseNumber) ? CaseName : $"{CaseName} ({CaseNumber})";
        }

        /// <summary>
        /// Case details and resolved owner; for a case-less invoice CaseId and CaseOwnerId may be
        /// Guid.Empty when its activities span different cases or owners.
        /// </summary>
        private class CaseNameNumberAndOwner
        {
            public Guid CaseOwnerId { get; set; }
            public Guid CaseId { get; set; }
            public string CaseName { get; set; }
            public string CaseNumber { get; set; }
        }

        /// <summary>
        /// A lawyer row as read from the Lawyers table; its fields are filled by ReadLawyers.
        /// </summary>
        private class LawyerIdAndName
        {
            public Guid Id;
            public string Name;
            public string Code;

            /// <summary>
            /// Falls back to the name when the code is null, empty or whitespace; both columns and
            /// ordering use this value.
            /// </summary>
            public string CodeOrName
            {
                get {
                    if (!string.IsNullOrWhiteSpace(Code))
                    {
                        return Code;
                    }

                    return Name;
                }
            }
        }
    }
}
