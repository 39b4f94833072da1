/*
 * Builds a landscape A4 report of retainers that are not settled, grouped per sender and then per
 * client. ReadData runs one select over clients and retainers, left-joined to cases and invoices.
 * It fills _openRetainers, _companyStructure and _senderIds, so GenerateDocument must run after
 * it. Amounts are read net; RetainerDto turns them into gross amounts and spreads the paid share
 * of an invoice over its retainer. Each sender group becomes one table with a header row, a
 * heading row per client, one row per retainer and a bold totals row at the end.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    public class RetainerReport : ManagementReportAbstract
    {
        public RetainerReport()
        {
            _title = "Debiteuren: Openstaande voorschotten";
            _description = "Dit rapport toont alle relaties aan wie een voorschotnota is verstuurd en waarvan het voorschot nog niet, of nog niet volledig is gebruikt. Alle bedragen zijn inclusief btw en eventuele kantoorkosten. ";
            // Senders is the only question; its answer limits the query to the chosen senders and
            // also supplies the sender names used as group headings.
            _questions = new List<ReportQuestion>()
            {
                Senders
            };
        }

        /// <summary>
        /// Set in ReadData and read again in GenerateDocument to decide whether sender headings are
        /// printed.
        /// </summary>
        CompanyStructure _companyStructure;

        /// <summary>
        /// Sender ids to filter on; null when there is no sender answer or the structure is Single.
        /// </summary>
        List<Guid> _senderIds;

        /// <summary>
        /// Replaced with a new list on each ReadData call, holding one entry per row returned.
        /// </summary>
        List<RetainerDto> _openRetainers;

        protected override void ReadData()
        {
            _openRetainers = new List<RetainerDto>();
            _companyStructure = Configuration.Instance.GetCompanyStructure();

            if (Senders.TypedAnswer != null && _companyStructure != CompanyStructure.Single)
            {
                _senderIds = Senders.TypedAnswer.Select(sender => sender.Id).ToList();
                // Guid.Empty is added so that retainers without a sender still pass the filter;
                // GenerateDocument prints them under their own heading.
                _senderIds.Add(Guid.Empty);
            }
            else
            {
                _senderIds = null;
            }

            using (var selectCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // Listing two tables makes a cross join, which the RetainersClientGUID=ClientsGUID
                // condition below narrows to each retainer paired with its own client.
                selectCommand.TableName = "Clients, Retainers";
                // Left joins keep retainers that have no case or no invoice. Their case and
                // invoice fields then come back empty, and an empty invoice id is what makes the
                // paid cells print as '*' later.
                selectCommand.AddLeftJoin("Cases", "RetainersCaseGUID", "CasesGUID");
                selectCommand.AddLeftJoin("Invoices", "RetainersInvoiceGUID", "InvoicesGUID");
                selectCommand.AddField("ClientsCompanyName");
                selectCommand.AddField("ClientsFirstName");
                selectCommand.AddField("ClientsLastname");
                selectCommand.AddField("CasesNumber");
                selectCommand.AddField("CasesName");
                selectCommand.AddField("RetainersCaseGUID");
                selectCommand.AddField("RetainersClientGUID");
                selectCommand.AddField("RetainersAmount");
                selectCommand.AddField("RetainersAmountLeft");
                selectCommand.AddField("RetainersOfficeCosts");
                selectCommand.AddField("RetainersVat");
                selectCommand.AddField("RetainersInvoiceGUID");
                selectCommand.AddField("InvoicesNumber");
                selectCommand.AddField("InvoicesTotal");
                selectCommand.AddField("InvoicesAmountPaid");


                selectCommand.Where.AddWhere("RetainersClientGUID=ClientsGUID");

                // The sender column depends on the structure: the company for Firm and the
                // employee for SelfEmployed. In both cases it is aliased as SenderGUID, so reading
                // the rows needs no branch.
                if (_companyStructure == CompanyStructure.Firm)
                {
                    selectCommand.Where.AddWhere("RetainersCompanyGUID", _senderIds);
                    selectCommand.AddFieldAs("RetainersCompanyGUID", "SenderGUID");
                }
                else if (_companyStructure == CompanyStructure.SelfEmployed)
                {
                    selectCommand.Where.AddWhere("RetainersEmployeeGUID", _senderIds);
                    selectCommand.AddFieldAs("RetainersEmployeeGUID", "SenderGUID");
                }
                else
                {
                    // No sender filter here; every row gets Guid.Empty as SenderGUID, so all
                    // retainers fall into a single group.
                    selectCommand.AddFieldAs(DataCommandFactory.Instance.ConvertToSqlValue(Guid.Empty), "SenderGUID");
                }
                selectCommand.Where.AddWhere("RetainersIsDeleted", false);
                selectCommand.Where.AddWhere("ClientsIsDeleted", false);

                // Only retainers that are not yet settled are listed.
                selectCommand.Where.AddWhere("RetainersIsSettled", false);

                selectCommand.Execute();

                while (selectCommand.Read())
                {
                    // The client name is the company name when there is one. Otherwise it is the
                    // last name, a space and the first name.
                    var retainerDto = new RetainerDto
                    {
                        SenderId = selectCommand.GetGuid("SenderGUID"),
                        CaseId = selectCommand.GetGuid("RetainersCaseGUID"),
                        ClientId = selectCommand.GetGuid("RetainersClientGUID"),
                        ClientName = string.IsNullOrEmpty(selectCommand.GetString("ClientsCompanyName")) ? selectCommand.GetString("ClientsLastname") + " " + selectCommand.GetString("ClientsFirstName")
                                                                                                   : selectCommand.GetString("ClientsCompanyName"),
                        CaseNumber = selectCommand.GetString("CasesNumber"),
                        CaseName = selectCommand.GetString("CasesName"),
                        NetRetainerAmount = selectCommand.GetDecimal("RetainersAmount"),
                        NetAmountLeft = selectCommand.GetDecimal("RetainersAmountLeft"),
                        OfficeCostsPercentage = selectCommand.GetDecimal("RetainersOfficeCosts"),
                        VatPercentage = selectCommand.GetDecimal("RetainersVat"),

                        InvoiceId = selectCommand.GetGuid("RetainersInvoiceGUID"),
                        InvoiceNumber = selectCommand.GetString("InvoicesNumber"),
                        InvoiceTotalAmount = selectCommand.GetDecimal("InvoicesTotal"),
                        InvoiceAmountPaid = selectCommand.GetDecimal("InvoicesAmountPaid"),
                    };
                    _openRetainers.Add(retainerDto);
                }
            }
        }

        /// <summary>
        /// Holds one retainer row. The Net fields hold amounts without office costs and VAT, and
        /// every printed amount is derived from them through FromNetToGross.
        /// </summary>
        private class RetainerDto
        {
            public Guid SenderId;
            public string ClientName;
            public Guid ClientId;
            public string CaseNumber;
            public string CaseName;
            public Guid CaseId;
            public decimal NetRetainerAmount;
            public decimal NetAmountLeft;
            public decimal OfficeCostsPercentage;
            public decimal VatPercentage;

            public Guid InvoiceId;
            public string InvoiceNumber;
            public decimal InvoiceTotalAmount;
            public decimal InvoiceAmountPaid;

            public decimal GrossRetainerAmount
            {
                get
                {
                    return FromNetToGross(NetRetainerAmount);
                }
            }

            public decimal GrossAmountLeft
            {
                get
                {
                    return FromNetToGross(NetAmountLeft);
                }
            }

            /// <summary>
            /// The share of the gross retainer covered by payments on its invoice, in proportion to
            /// the part of the invoice that is paid. Example: invoice total 2000, paid 500 and
            /// gross retainer 1282.60 give 500 / 2000 * 1282.60 = 320.65. Nothing paid, or a total
            /// of zero or less, gives 0, which also keeps the division from running on zero.
            /// </summary>
            public decimal RetainerAmountPaid
            {
                get
                {
                    if (InvoiceAmountPaid <= 0) return 0;
                    if (InvoiceTotalAmount <= 0) return 0;

                    return InvoiceAmountPaid / InvoiceTotalAmount * GrossRetainerAmount;
                }
            }

            /// <summary>
            /// The percentages are fractions applied one after the other. Example: net 1000 with
            /// office costs 0.06 and VAT 0.21 gives 1000 * 1.06 * 1.21 = 1282.60.
            /// </summary>
            public Decimal FromNetToGross(Decimal netAmount)
            {
                return netAmount * (1 + OfficeCostsPercentage) * (1 + VatPercentage);
            }
        }

        protected override void GenerateDocument()
        {
            BaseReport.SetA4Landscape(_document, 1);
            // The title carries today's date in long Dutch form.
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(string.Format("{0} {1}", _title, DateTools.ToLongDutchDate(DateTime.Today, false))));
            _document.Blocks.Add(ReportParagraphs.Standard(_description));

            // OrderBy on a bool puts false first, so the Guid.Empty group of unlinked retainers
            // comes last. The other groups sort by the sender's full name from the answer; that
            // name is null when the id is not among the answered senders.
            foreach (var senderGroup in _openRetainers
                                            .GroupBy(tableItem => tableItem.SenderId)
                                            .OrderBy(senderGroup => senderGroup.Key == Guid.Empty)
                                            .ThenBy(senderGroup => Senders.TypedAnswer?.FirstOrDefault(sender => sender.Id == senderGroup.Key)?.FullName))
            {
                // Under Single no sender heading is printed.
                if (_companyStructure != CompanyStructure.Single)
                {
                    if (senderGroup.Key == Guid.Empty)
                    {
                        _document.Blocks.Add(ReportParagraphs.H1("Niet gerelateerde voorschotten"));
                        _document.Blocks.Add(ReportParagraphs.Standard("Deze voorschotten zijn niet gerelateerd aan een advocaat of eigen onderneming. Zorg ervoor dat deze voorschotten gekoppeld worden om ze te kunnen verrekenen op een declaratie."));
                    }
                    else
                    {
                        // A sender id not among the answered senders, or no sender answer at all,
                        // gives an empty heading.
                        _document.Blocks.Add(ReportParagraphs.H1(Senders.TypedAnswer?.FirstOrDefault(sender => sender.Id == senderGroup.Key)?.FullName ?? string.Empty));
                    }
                }

                // Six columns: a description followed by five right-aligned amounts.
                var alignmentOverview = new TextAlignment[] { TextAlignment.Left, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right, TextAlignment.Right };
                var widthOverview = new double[] { 10, 2.5, 2.5, 2.5, 2.5, 2.5 };

                // The first row is the header; after the table is built it is made bold and given
                // a bottom line.
                var overviewContents = new List<string[]>()
                {
                    new string[]{ "", "Totaal", "Betaald", "Nog te betalen", "Verrekend", "Nog te verrekenen" }
                };

                var clientGroups = senderGroup.GroupBy(retainer => retainer.ClientName);
                foreach (var clientGroup in clientGroups)
                {
                    // A row holding only the client name heads that client's retainers.
                    overviewContents.Add(new string[]
                    {
                        clientGroup.Key, string.Empty, string.Empty, string.Empty, string.Empty
                    });

                    foreach (var retainer in clientGroup)
                    {
                        // The description joins invoice number, case number and case name, leaving
                        // out the empty ones. Without an invoice, paid and still-to-pay cannot be
                        // known and print as '*'. The settled amount is gross minus gross left.
                        overviewContents.Add(new string[]
                        {
                            StringTools.JoinSkipEmpty(", ", retainer.InvoiceNumber, retainer.CaseNumber, retainer.CaseName),
                            NorlaniaToStringConverter.MoneyToPrintableString(retainer.GrossRetainerAmount),
                            retainer.InvoiceId == Guid.Empty ? "*" : NorlaniaToStringConverter.MoneyToPrintableString(retainer.RetainerAmountPaid),
                            retainer.InvoiceId == Guid.Empty ? "*" : NorlaniaToStringConverter.MoneyToPrintableString(retainer.GrossRetainerAmount - retainer.RetainerAmountPaid),
                            NorlaniaToStringConverter.MoneyToPrintableString(retainer.GrossRetainerAmount - retainer.GrossAmountLeft),
                            NorlaniaToStringConverter.MoneyToPrintableString(retainer.GrossAmountLeft),
                        });
                    }
                }

                // Totals cover every retainer in this sender group. The paid and still-to-pay sums
                // leave out retainers without an invoice, matching their '*' cells, so those two
                // totals need not add up to the grand total.
                var allRetainers = clientGroups.SelectMany(retainer => retainer);
                overviewContents.Add(new string[]
                {
                    "Totaal",
                    NorlaniaToStringConverter.MoneyToPrintableString(allRetainers.Sum(retainer => retainer.GrossRetainerAmount)),
                    NorlaniaToStringConverter.MoneyToPrintableString(allRetainers.Where(retainer => retainer.InvoiceId != Guid.Empty).Sum(retainer => retainer.RetainerAmountPaid)),
                    NorlaniaToStringConverter.MoneyToPrintableString(allRetainers.Where(retainer => retainer.InvoiceId != Guid.Empty).Sum(retainer => retainer.GrossRetainerAmount - retainer.RetainerAmountPaid)),
                    NorlaniaToStringConverter.MoneyToPrintableString(allRetainers.Sum(retainer => retainer.GrossRetainerAmount - retainer.GrossAmountLeft)),
                    NorlaniaToStringConverter.MoneyToPrintableString(allRetainers.Sum(retainer => retainer.GrossAmountLeft)),
                });
                var totalTable = Elements.CreateWpfTable(overviewContents, alignmentOverview, widthOverview);
                // The header was added first and the totals last, so they are the first and last
                // rows of the table.
                Elements.SetRowFontBold(totalTable.RowGroups[0].Rows.First());
                Elements.SetBottomLine(totalTable.RowGroups[0].Rows.First());
                Elements.SetRowFontBold(totalTable.RowGroups[0].Rows.Last());
                Elements.SetTopLine(totalTable.RowGroups[0].Rows.Last());
                _document.Blocks.Add(totalTable);

                // The footnote explains the '*' cells and appears only when this group has at
                // least one retainer without an invoice.
                if (allRetainers.Any(retainer => retainer.InvoiceId == Guid.Empty))
                {
                    _document.Blocks.Add(ReportParagraphs.Standard("(*) Status van betaling kan niet worden bepaald. Dit voorschot is niet gedeclareerd vanuit Urios."));
                }
            }
        }
    }
}
