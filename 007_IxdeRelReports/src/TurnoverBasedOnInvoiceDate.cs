/*
 * Builds an honorarium report from final invoices whose dates fall in the selected period, summed
 * per month, per employee and per turnover type. FillDictionary reads the invoices and their fixed
 * turnovers inside one transaction. It passes fixed-price shares and hourly activities to the base
 * class's month and invoice accumulators and keeps each invoice in _invoices. FillSpecification
 * then reads _invoices and those accumulated amounts to write one table per employee, plus a
 * combined table. It therefore only shows data after FillDictionary has run.
 */
using System.Windows.Documents;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;
using System;
using System.Collections.Generic;
using System.Linq;
using Internationalization;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataStructure;

namespace IxdeRel.Reports
{
    public class TurnoverBasedOnInvoiceDate : TurnoverBasedOnInvoiceAbstract
    {
        /// <summary>
        /// Only the localized title and description are set here; the selection answers used below
        /// are read when the report is filled.
        /// </summary>
        public TurnoverBasedOnInvoiceDate()
        {
            _title = I.T("Honorarium: Per tijdschrijver op declaratiedatum");
            _description = I.T("Dit rapport toont voor de geselecteerde medewerkers en periode het totaal gedeclareerde honorarium per maand gesplitst naar honorarium op uurtariefbasis, op vaste-prijs-basis, in insolventiedossiers en in toevoegingsdossiers. Dit rapport is exclusief verschotten en btw.");
        }

        protected override void FillDictionary()
        {
            // All reads share one transaction, which is committed only after the whole loop
            // succeeds.
            DataCommandFactory.Instance.BeginTransaction();

            try
            {
                // This list decides which employee amounts are kept; amounts for any other id are
                // skipped in both loops below.
                List<Guid> employeeIds = Employees.TypedAnswer
                    .Select(e => e.Id)
                    .ToList();

                if (ShowOfficeTurnover.TypedAnswer)
                {
                    // Adding Guid.Empty lets amounts booked under that id pass the filter, and
                    // FillSpecification headings that id as the office.
                    employeeIds.Add(Guid.Empty);
                }

                // Concept invoices are excluded, so only final invoices in the period count.
                InvoiceFilter invoiceFilter = new InvoiceFilter
                {
                    IsConcept = false,
                    FromDate = StartDate.TypedAnswer,
                    ToDate = EndDate.TypedAnswer
                };

                // Without a sender selection, invoices are limited only by date and concept
                // status.
                if (Senders?.TypedAnswer != null)
                {
                    var senderIds = Senders.TypedAnswer
                        .Select(sender => sender.Id)
                        .ToList();

                    if (IsListOfCompanies)
                    {
                        invoiceFilter.CompanyIds = senderIds;
                    }
                    else if (IsCompanyPerLawyer)
                    {
                        invoiceFilter.EmployeeIds = senderIds;
                    }
                }

                ICollection<FinalInvoice> invoices = InvoiceWithActivitiesReader.ReadQuery(invoiceFilter);

                // Fixed turnovers for all invoices come from one query and are matched to their
                // invoice in memory by InvoiceId.
                IEnumerable<FixedTurnover> fixedTurnovers = FixedTurnoverWithEmployeeIdReader.ReadQuery(new FixedTurnoverFilter
                {
                    InvoiceIds = invoices
                        .Select(inv => inv.Id)
                });

                foreach (FinalInvoice invoice in invoices)
                {
                    _invoices.Add(invoice);

                    // Every amount from one invoice goes to the month of the invoice date, whoever
                    // did the work.
                    string monthKey = invoice.Date.ToString(_monthFormat);

                    // loop through all fixed turnovers
                    foreach (FixedTurnover fixedTurnover in fixedTurnovers.Where(t => t.InvoiceId == invoice.Id))
                    {
                        // Each pair maps an employee id to that employee's share of the fixed
                        // turnover.
                        foreach (var keyValuePair in fixedTurnover.GetDistribution())
                        {
                            Guid employeeId = keyValuePair.Key;

                            if (!employeeIds.Contains(employeeId))
                            {
                                continue;
                            }

                            // When the turnover type has no report type, the share is dropped, and
                            // so are its office expenses.
                            var type = ReportTurnoverType.ConvertTurnoverType(fixedTurnover.Type);

                            if (type != null)
                            {
                                AddAmountToMonthDictionary(monthKey, employeeId, type, keyValuePair.Value);

                                // Office expenses are the share times the percentage as stored; a
                                // share of 1000 with a percentage value of 0.1 adds 100.
                                if (AddOfficeExpenses.TypedAnswer && fixedTurnover.OfficeCostsPercentage > 0)
                                {
                                    AddAmountToMonthDictionary(monthKey, employeeId, ReportTurnoverType.OfficeExpenses,
                                        keyValuePair.Value * fixedTurnover.OfficeCostsPercentage);
                                }

                                // Per-invoice amounts are only kept when a specification is
                                // requested, because only FillSpecification uses them.
                                if (AddSpecification.TypedAnswer)
                                {
                                    AddAmountToInvoiceDictionary(invoice.Id, employeeId, type, keyValuePair.Value);

                                    if (AddOfficeExpenses.TypedAnswer && fixedTurnover.OfficeCostsPercentage > 0)
                                    {
                                        AddAmountToInvoiceDictionary(invoice.Id, employeeId, ReportTurnoverType.OfficeExpenses, keyValuePair.Value * fixedTurnover.OfficeCostsPercentage);
                                    }
                                }
                            }
                        }
                    }

                    // loop through all hourfee activities
                    foreach (InvoicedActivity activity in invoice.InvoicedActivities)
                    {
                        // Invoiced activities always count as hourly fee, whatever the invoice
                        // type.
                        var type = ReportTurnoverType.SalaryHourFee;
                        var employeeId = activity.EmployeeId;

                        if (!employeeIds.Contains(employeeId))
                        {
                            continue;
                        }

                        AddAmountToMonthDictionary(monthKey, employeeId, type, activity.Amount);

                        if (AddOfficeExpenses.TypedAnswer && activity.OfficeCostsPercentage > 0)
                        {
                            AddAmountToMonthDictionary(monthKey, employeeId, ReportTurnoverType.OfficeExpenses, activity.Amount * activity.OfficeCostsPercentage);
                        }

                        if (AddSpecification.TypedAnswer)
                        {
                            AddAmountToInvoiceDictionary(invoice.Id, employeeId, type, activity.Amount);

                            if (AddOfficeExpenses.TypedAnswer && activity.OfficeCostsPercentage > 0)
                            {
                                AddAmountToInvoiceDictionary(invoice.Id, employeeId, ReportTurnoverType.OfficeExpenses, activity.Amount * activity.OfficeCostsPercentage);
                            }
                        }
                    }
                }

                // After a commit the transaction is closed, so the finally block skips the
                // rollback.
                DataCommandFactory.Instance.CommitTransaction();
            }
            finally
            {
                // The rollback only runs when an exception skipped the commit.
                if (DataCommandFactory.Instance.InTransaction)
                {
                    DataCommandFactory.Instance.RollbackTransaction();
                }
            }
        }

        /// <summary>
        /// Writes one section per employee id and, when there is more than one id, a combined
        /// section.
        /// </summary>
        protected override void FillSpecification()
        {
            Set<Guid> employeeIds = GetEmployeeIds();

            _document.Blocks.Add(ReportParagraphs.H1(I.T("Specificatie")));

            foreach (Guid employeeId in employeeIds)
            {
                if (employeeId == Guid.Empty)
                {
                    _document.Blocks.Add(ReportParagraphs.H1(I.T("Kantoor")));
                }
                else
                {
                    Employee employee = new Employee(employeeId);
                    _document.Blocks.Add(ReportParagraphs.H1(employee.FullName));
                }

                Table dataTable = CreateNewTable(true);

                // Only invoices with amounts for this employee are listed, ordered by date and
                // then by number.
                foreach (var invoice in _invoices
                    .Where(inv => ContainsDataForLawyer(inv.Id.ToString(), employeeId))
                    .OrderBy(inv => inv.Date)
                    .ThenBy(inv => inv.Number))
                {
                    var row = CreateSpecificationRow(invoice.Id.ToString(), employeeId, invoice.Number, invoice.Date, invoice.Concerning);
                    dataTable.RowGroups[0].Rows.Add(row);
                }

                // Totals are added after the invoice rows so they close the table.
                CreateTotalRows(dataTable, employeeId, false, true);
                _document.Blocks.Add(dataTable);
            }

            // With a single id the combined table would repeat that employee's table, so it is
            // left out.
            if (employeeIds.Count > 1)
            {
                _document.Blocks.Add(ReportParagraphs.H1(I.T("Totaal")));

                Table dataTable = CreateNewTable(true);

                foreach (var invoice in _invoices
                    .OrderBy(inv => inv.Date)
                    .ThenBy(inv => inv.Number))
                {
                    // Guid.Empty is passed as the employee here, and CreateTotalRows gets true,
                    // for rows that cover every invoice.
                    var row = CreateSpecificationRow(invoice.Id.ToString(), Guid.Empty, invoice.Number, invoice.Date, invoice.Concerning);
                    dataTable.RowGroups[0].Rows.Add(row);
                }

                CreateTotalRows(dataTable, Guid.Empty, true, true);
                _document.Blocks.Add(dataTable);
            }
        }
    }
}
