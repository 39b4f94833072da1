/*
 * Builds a collected-fee report that spreads each invoice payment over the months in which it was
 * paid and over the invoice's employees. FillDictionary reads payments on debit invoices, plus
 * debit invoices with a negative total that are counted in full on their invoice date. It then
 * scales each invoice's fixed-price distributions and invoiced activities by the share paid, and
 * books them into the month totals and, optionally, into per-payment totals. FillSpecification
 * later reads the same payment list and the loaded invoices to print per-employee and overall
 * specification tables, so FillDictionary must have filled them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Helpers;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.DataQueryReaders;
using IxdeRel.WpfDocument;
using I = Internationalization.I;

namespace IxdeRel.Reports
{
    public class TurnoverBasedOnInvoicePaymentDate : TurnoverBasedOnInvoiceAbstract
    {
        /// <summary>
        /// One amount counted on one date against one invoice. This is either a real payment row or
        /// an invoice with a negative total that is treated as settled.
        /// </summary>
        private class InvoicePayment
        {
            public Guid InvoiceId { get; set; }
            public Guid PaymentId { get; set; }
            public decimal AmountPaid { get; set; }
            public DateTime PaymentDate { get; set; }
            /// <summary>
            /// True only for the negative-total invoice entries. For these, PaymentId and InvoiceId
            /// are both the invoice id, and the whole invoice amount is counted instead of a paid
            /// share.
            /// </summary>
            public bool SettledNotReallyPaid { get; set; }
        }

        /// <summary>
        /// Filled by FillDictionary and read again by FillSpecification; it stays null until
        /// FillDictionary has run.
        /// </summary>
        List<InvoicePayment> _payments;

        public TurnoverBasedOnInvoicePaymentDate()
        {
            _title = I.T("Honorarium: Geïncasseerd honorarium op betaaldatum");
            _description = I.T("Dit rapport toont voor de geselecteerde medewerkers en periode het totaal geïncasseerde honorarium onderverdeeld per maand waarin de betaling plaats vond en gesplitst naar honorarium soort, zoals op uurtariefbasis, op vaste-prijs-basis, in insolventiedossiers en in toevoegingsdossiers. Dit rapport is exclusief verschotten en btw.") + Environment.NewLine +
                           I.T("LET OP: Bij gebruik van de optie 'openstaande posten synchroniseren' bij live-koppelingen met de boekhouding is dit rapport niet accuraat omdat alle afboekingen als betalingen in Ixmemex komen te staan.");
        }

        /// <summary>
        /// The payment-type codes the payment query accepts; payments of any other type are left
        /// out of the report.
        /// </summary>
        IEnumerable<int> GetSupportedPaymentTypes()
        {
            yield return 0;
            yield return 1;
            yield return 5;
            yield return 4;
        }

        protected override void FillDictionary()
        {
            var employeeIds = Employees.TypedAnswer.Select(e => e.Id).ToList();

            if (ShowOfficeTurnover.TypedAnswer)
            {
                // Guid.Empty stands for the office itself, matching the "Kantoor" heading in
                // FillSpecification. Adding it lets office-owned distributions and activities pass
                // the employee checks below.
                employeeIds.Add(Guid.Empty);
            }

            _payments = new List<InvoicePayment>();
            using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Payments";
                command.AddField("PaymentsGUID");
                command.AddField("PaymentsInvoiceGUID");
                command.AddField("PaymentsDate");
                command.AddField("PaymentsAmount");
                command.Where.AddWhere("PaymentsIsDeleted", false);
                // Real payments are selected by the date they were paid, not by invoice date, so a
                // payment in the period on an older invoice is still counted.
                command.Where.AddWhereBetween("PaymentsDate", StartDate.TypedAnswer, EndDate.TypedAnswer);
                command.Where.AddWhere("PaymentsType", GetSupportedPaymentTypes());
                // Keeps only payments whose invoice is a final, undeleted debit invoice.
                command.Where.AddWhereIn("PaymentsInvoiceGUID", "Invoices", "InvoicesGUID",
                    new Condition { FieldName = "InvoicesIsDebet", Value = true },
                    new Condition { FieldName = "InvoicesIsConcept", Value = false },
                    new Condition { FieldName = "InvoicesIsDeleted", Value = false });
                command.Execute();

                while (command.Read())
                {
                    _payments.Add(new InvoicePayment
                    {
                        PaymentId = command.GetGuid("PaymentsGUID"),
                        InvoiceId = command.GetGuid("PaymentsInvoiceGUID"),
                        AmountPaid = command.GetDecimal("PaymentsAmount"),
                        PaymentDate = command.GetDateTime("PaymentsDate"),
                    });
                }
            }

            using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Invoices";
                command.AddField("InvoicesGUID");
                command.AddField("InvoicesDate");
                command.AddField("InvoicesTotal");

                // Second source: final debit invoices with a negative total dated in the period.
                // They are added to the same list as pseudo-payments, so their amounts are booked
                // in their invoice month.
                command.Where.AddWhere("InvoicesTotal", 0.0m, DbFieldComparer.Smaller);
                command.Where.AddWhere("InvoicesIsConcept", false);
                command.Where.AddWhere("InvoicesIsDebet", true);
                command.Where.AddWhere("InvoicesIsDeleted", false);
                command.Where.AddWhereBetween("InvoicesDate", StartDate.TypedAnswer, EndDate.TypedAnswer);
                command.Execute();

                while (command.Read())
                {
                    _payments.Add(new InvoicePayment
                    {
                        PaymentId = command.GetGuid("InvoicesGUID"),
                        InvoiceId = command.GetGuid("InvoicesGUID"),
                        AmountPaid = command.GetDecimal("InvoicesTotal"),
                        PaymentDate = command.GetDateTime("InvoicesDate"),
                        SettledNotReallyPaid = true
                    });
                }
            }

            // The invoice ids of both real and pseudo-payments, used to load the invoices with
            // their activities and their fixed-price turnovers.
            var invoiceIds = _payments.Select(payment => payment.InvoiceId).Distinct();
            var filter = new InvoiceFilter
            {
                IsConcept = false,
                IsDebet = Trivalent.True,
                InvoiceIds = invoiceIds
            };

            // Without a sender selection the invoices are not narrowed. Otherwise they are limited
            // to the chosen companies or employees, depending on how the report groups senders.
            if (Senders?.TypedAnswer != null)
            {
                var senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();

                if (IsListOfCompanies)
                {
                    filter.CompanyIds = senderIds;
                }
                else if (IsCompanyPerLawyer)
                {
                    filter.EmployeeIds = senderIds;
                }
            }

            // Invoices excluded by the sender filter are not loaded. Their payments are then
            // skipped in the loop below because no matching invoice is found.
            _invoices = InvoiceWithActivitiesReader.ReadQuery(filter).ToList();

            var fixedTurnovers = FixedTurnoverWithEmployeeIdReader
                .ReadQuery(new FixedTurnoverFilter { InvoiceIds = invoiceIds });

            foreach (var payment in _payments)
            {
                var invoice = _invoices.FirstOrDefault(inv => inv.Id == payment.InvoiceId);
                if (invoice == null)
                {
                    continue;
                }

                // A real payment on an invoice with a zero or negative total has no meaningful
                // share and would divide by zero, so it is skipped. Negative-total pseudo-payments
                // pass through with a share of 1.
                if (invoice.TotalAmount <= 0.0m && !payment.SettledNotReallyPaid)
                {
                    continue;
                }

                // All amounts from this payment go into the month of the payment date, formatted
                // with the base class month format.
                var paymentDate = payment.PaymentDate.ToString(_monthFormat);
                // Example: 250 paid on a 1000 invoice gives 0.25, so an activity of 400
                // contributes 100. Overpaying 1200 gives 1.2, which is clamped to 1, and a
                // negative payment is clamped to 0.
                var percentagePaid =
                    payment.SettledNotReallyPaid ? 1 : payment.AmountPaid / invoice.TotalAmount;
                percentagePaid = percentagePaid.StayWithinRange(0, 1);

                // Fixed-price turnover is split per employee by its distribution, and each
                // employee's part is scaled by the paid share.
                foreach (var fixedTurnover in fixedTurnovers.Where(t =>
                    t.InvoiceId == invoice.Id))
                {
                    foreach (var distribution in fixedTurnover.GetDistribution())
                    {
                        // Distribution parts for employees outside the selection (or for the
                        // office when office turnover is off) are ignored.
                        if (!employeeIds.Contains(distribution.Key))
                        {
                            continue;
                        }

                        // Fixed turnover types with no report equivalent are dropped entirely,
                        // together with their office expenses.
                        var type = ReportTurnoverType.ConvertTurnoverType(fixedTurnover.Type);
                        if (type == null)
                        {
                            continue;
                        }

                        AddAmountToMonthDictionary(paymentDate, distribution.Key, type,
                            distribution.Value * percentagePaid);
                        // Office expenses are an extra amount on top of the fee. Example: part
                        // 500, office percentage 0.05, share 0.25 gives 6.25.
                        if (AddOfficeExpenses.TypedAnswer &&
                            fixedTurnover.OfficeCostsPercentage > 0.0m)
                        {
                            AddAmountToMonthDictionary(paymentDate, distribution.Key,
                                ReportTurnoverType.OfficeExpenses,
                                distribution.Value * fixedTurnover.OfficeCostsPercentage *
                                percentagePaid);
                        }

                        // The specification keys amounts by payment id rather than invoice id, so
                        // two payments on one invoice show as separate rows.
                        if (AddSpecification.TypedAnswer)
                        {
                            AddAmountToInvoiceDictionary(payment.PaymentId, distribution.Key, type,
                                distribution.Value * percentagePaid);
                            if (AddOfficeExpenses.TypedAnswer &&
                                fixedTurnover.OfficeCostsPercentage > 0.0m)
                            {
                                AddAmountToInvoiceDictionary(payment.PaymentId, distribution.Key,
                                    ReportTurnoverType.OfficeExpenses,
                                    distribution.Value * fixedTurnover.OfficeCostsPercentage *
                                    percentagePaid);
                            }
                        }
                    }
                }

                // Invoiced activities always count as hourly-rate fee and belong to the activity's
                // employee.
                foreach (var activity in invoice.InvoicedActivities)
                {
                    var type = ReportTurnoverType.SalaryHourFee;
                    var employeeId = activity.EmployeeId;

                    if (!employeeIds.Contains(employeeId))
                    {
                        continue;
                    }

                    AddAmountToMonthDictionary(paymentDate, employeeId, type,
                        activity.Amount * percentagePaid);
                    if (AddOfficeExpenses.TypedAnswer && activity.OfficeCostsPercentage > 0.0m)
                    {
                        AddAmountToMonthDictionary(paymentDate, employeeId,
                            ReportTurnoverType.OfficeExpenses,
                            activity.Amount * activity.OfficeCostsPercentage * percentagePaid);
                    }

                    if (AddSpecification.TypedAnswer)
                    {
                        AddAmountToInvoiceDictionary(payment.PaymentId, employeeId, type,
                            activity.Amount * percentagePaid);
                        if (AddOfficeExpenses.TypedAnswer && activity.OfficeCostsPercentage > 0.0m)
                        {
                            AddAmountToInvoiceDictionary(payment.PaymentId, employeeId,
                                ReportTurnoverType.OfficeExpenses,
                                activity.Amount * activity.OfficeCostsPercentage *
                                percentagePaid);
                        }
                    }
                }
            }
        }

        protected override void FillSpecification()
        {
            // The employee list comes from the base class and may include Guid.Empty for the
            // office, which gets its own heading.
            var employeeIds = GetEmployeeIds();
            _document.Blocks.Add(ReportParagraphs.H1(I.T("Specificatie")));

            foreach (var employeeId in employeeIds)
            {
                if (employeeId == Guid.Empty)
                {
                    _document.Blocks.Add(ReportParagraphs.H1(I.T("Kantoor")));
                }
                else
                {
                    _document.Blocks.Add(ReportParagraphs.H1(new Employee(employeeId).FullName));
                }

                var table = CreateNewTable(true, null);
                // Only payments that booked something for this employee under their payment id are
                // listed, ordered by date.
                foreach (var payment in _payments.Where(payment => ContainsDataForLawyer(payment.PaymentId.ToString(), employeeId)).OrderBy(payment => payment.PaymentDate))
                {
                    var invoice = _invoices.SingleOrDefault(inv => inv.Id == payment.InvoiceId);
                    // Payments whose invoice was not loaded, for example because of the sender
                    // filter, get no row.
                    if (invoice == null)
                    {
                        continue;
                    }

                    var row = CreateSpecificationRow(payment.PaymentId.ToString(), employeeId, invoice.Number, payment.PaymentDate, invoice.Concerning);
                    table.RowGroups[0].Rows.Add(row);
                }

                // Adds the total rows for this employee's table.
                CreateTotalRows(table, employeeId, false, true);

                _document.Blocks.Add(table);
            }

            // The combined table is only added when more than one employee or office section was
            // printed.
            if (employeeIds.Count > 1)
            {
                _document.Blocks.Add(ReportParagraphs.H1("Totaal"));

                var table = CreateNewTable(true, null);
                // Every payment is listed here, sorted by date and then by invoice number;
                // payments whose invoice is missing sort with a null number and are skipped below.
                foreach (var payment in _payments.OrderBy(payment => payment.PaymentDate).ThenBy(payment => _invoices.SingleOrDefault(invoice => invoice.Id == payment.InvoiceId)?.Number))
                {
                    var invoice = _invoices.SingleOrDefault(inv => inv.Id == payment.InvoiceId);
                    if (invoice == null)
                    {
                        continue;
                    }

                    // Guid.Empty is passed as the employee for every row in this combined table.
                    var row = CreateSpecificationRow(payment.PaymentId.ToString(), Guid.Empty, invoice.Number, payment.PaymentDate, invoice.Concerning);
                    table.RowGroups[0].Rows.Add(row);
                }

                CreateTotalRows(table, Guid.Empty, true, true);

                _document.Blocks.Add(table);
            }
        }
    }
}
