using System;
using System.Collections.Generic;
using System.Globalization;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Invoice numbers, registered with kind "Invoice".</summary>
    public sealed partial class NumberGenerator
    {
        public const string KindInvoice = "Invoice";

        /// <summary>Default pattern of invoice numbers: year and a four-digit counter; monthly numbering adds the month and counts per month.</summary>
        public const string DefaultInvoiceNumberPattern = "{YYYY}{NNNN}";
        public const string DefaultMonthlyInvoiceNumberPattern = "{YYYY}{MM}{NNN}";

        partial void AddNumberSources(List<NumberSource> sources)
        {
            sources.Add(new NumberSource { Kind = KindInvoice, Table = "Invoices", NumberField = "Number" });
        }

        /// <summary>
        /// The next invoice number by the InvoicesNumberPattern setting (tokens as for archive
        /// numbers), counting on from the highest number registered with the same other parts.
        /// </summary>
        public string GenerateNewInvoiceNumber(DateTime date, Guid employeeId, Guid companyId)
        {
            bool monthly = Configuration.Instance.InvoiceNumberMethod == Configuration.NumberMethod.MonthlyIncreaseNumbering;
            string pattern = Configuration.Instance.GetSettingAsString("InvoicesNumberPattern", string.Empty);
            if (string.IsNullOrWhiteSpace(pattern))
                pattern = monthly ? DefaultMonthlyInvoiceNumberPattern : DefaultInvoiceNumberPattern;
            string filled = pattern
                .Replace("{YYYY}", date.Year.ToString("0000", CultureInfo.InvariantCulture))
                .Replace("{YY}", (date.Year % 100).ToString("00", CultureInfo.InvariantCulture))
                .Replace("{MM}", date.Month.ToString("00", CultureInfo.InvariantCulture))
                .Replace("{EMPLOYEE}", employeeId == Guid.Empty ? string.Empty : new Employee(employeeId).ShortName)
                .Replace("{COMPANY}", companyId == Guid.Empty ? string.Empty : new Company(companyId).ShortName);
            return NextNumber(KindInvoice, filled);
        }

        /// <summary>Registers the number for the invoice; false when another invoice holds it.</summary>
        public bool ClaimInvoiceNumber(string invoiceNumber, Guid invoiceId)
        {
            return Claim(KindInvoice, invoiceNumber, invoiceId);
        }

        /// <summary>Gives free the number claimed for an invoice that is not final.</summary>
        public void ReleaseInvoiceNumber(Guid invoiceId)
        {
            using (IDbDeleteCommand cmd = DataCommandFactory.Instance.GetDeleteDataCommand())
            {
                cmd.TableName = "RegisteredNumbers";
                cmd.Where.AddWhere("RegisteredNumbersKind", KindInvoice);
                cmd.Where.AddWhere("RegisteredNumbersEntityGUID", invoiceId);
                cmd.Where.AddWhere("RegisteredNumbersEntityGUID NOT IN (SELECT InvoicesGUID FROM Invoices WHERE InvoicesIsConcept=0 AND InvoicesIsDeleted=0)");
                cmd.Execute();
            }
        }
    }
}
