using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataCommands.WhereClause;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>
    /// Selects invoices. Only columns of Invoices are named; conditions on payments, lines and
    /// labels go through sub-selects, so the grid can apply the filter to each of its joined reads.
    /// IsPaid: No is every invoice not paid in full (partly paid included), Partial those partly
    /// paid, Yes those paid in full. Empty ids, unknown dates, null and Unknown leave a condition out.
    /// </summary>
    public class InvoiceFilter : IDataFilter
    {
        public InvoiceFilter()
        {
            Reset();
        }

        public Guid InvoiceId { get; set; }
        public IEnumerable<Guid> InvoiceIds { get; set; }
        public Guid ClientId { get; set; }
        public Guid CompanyId { get; set; }
        public IEnumerable<Guid> CompanyIds { get; set; }
        public Guid EmployeeId { get; set; }
        public IEnumerable<Guid> EmployeeIds { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        /// <summary>Invoices with a payment from this date on.</summary>
        public DateTime FromPaymentDate { get; set; }
        public DateTime ToPaymentDate { get; set; }
        /// <summary>Invoices with a line of this type.</summary>
        public LineType? InvoiceLineType { get; set; }
        /// <summary>Invoices without a line of this type.</summary>
        public LineType? NotInvoiceLineType { get; set; }
        public bool? IsConcept { get; set; }
        public Trivalent IsDebet { get; set; }
        public NoPartialYes IsPaid { get; set; }
        /// <summary>Only invoices sent to eConnect (they have an eConnect id).</summary>
        public bool IsSentToEConnect { get; set; }
        public Guid TagId { get; set; }
        /// <summary>The order lists read the invoices in: by date, or by number.</summary>
        public bool SortByDate { get; set; }
        public bool SortByNumber { get; set; }

        public void Reset()
        {
            InvoiceId = Guid.Empty;
            InvoiceIds = null;
            ClientId = Guid.Empty;
            CompanyId = Guid.Empty;
            CompanyIds = null;
            EmployeeId = Guid.Empty;
            EmployeeIds = null;
            FromDate = NorlaniaTypeConverter.DateUnknown;
            ToDate = NorlaniaTypeConverter.DateUnknown;
            FromPaymentDate = NorlaniaTypeConverter.DateUnknown;
            ToPaymentDate = NorlaniaTypeConverter.DateUnknown;
            InvoiceLineType = null;
            NotInvoiceLineType = null;
            IsConcept = null;
            IsDebet = Trivalent.Unknown;
            IsPaid = NoPartialYes.Undefined;
            IsSentToEConnect = false;
            TagId = Guid.Empty;
            SortByDate = false;
            SortByNumber = false;
        }

        public string GetWhereString() => WhereText.Of(this);

        public override string ToString() => GetWhereString();

        public void SetWhereClauses(IDbWhereClause command)
        {
            WhereConditions where = command.Where;
            if (InvoiceId != Guid.Empty) where.AddWhere("InvoicesGUID", InvoiceId);
            if (InvoiceIds != null) where.AddWhere("InvoicesGUID", InvoiceIds.ToList());
            if (ClientId != Guid.Empty) where.AddWhere("InvoicesClientGUID", ClientId);
            if (CompanyId != Guid.Empty) where.AddWhere("InvoicesCompanyGUID", CompanyId);
            if (CompanyIds != null) where.AddWhere("InvoicesCompanyGUID", CompanyIds.ToList());
            if (EmployeeId != Guid.Empty) where.AddWhere("InvoicesEmployeeGUID", EmployeeId);
            if (EmployeeIds != null) where.AddWhere("InvoicesEmployeeGUID", EmployeeIds.ToList());
            WhereText.AddPeriod(where, "InvoicesDate", FromDate, ToDate);
            if (IsConcept.HasValue) where.AddWhere("InvoicesIsConcept", IsConcept.Value);
            if (IsDebet != Trivalent.Unknown) where.AddWhere("InvoicesIsDebet", IsDebet == Trivalent.True);
            if (IsSentToEConnect) where.AddWhereIsNotNullOrEmpty("InvoicesEConnectExternalId");

            var paid = new List<string>();
            if ((IsPaid & NoPartialYes.No) != 0) paid.Add("InvoicesIsPaid=0");
            else if ((IsPaid & NoPartialYes.Partial) != 0) paid.Add("InvoicesIsPaid=0 AND InvoicesAmountPaid<>0");
            if ((IsPaid & NoPartialYes.Yes) != 0) paid.Add("InvoicesIsPaid=1");
            if (paid.Count > 0 && IsPaid != NoPartialYes.All) where.AddWhereOr(paid.ToArray());

            var paymentConditions = new List<Condition>(WhereText.Period("PaymentsDate", FromPaymentDate, ToPaymentDate));
            if (paymentConditions.Count > 0)
            {
                paymentConditions.Insert(0, new Condition { FieldName = "PaymentsIsDeleted", Value = false });
                where.AddWhereIn("InvoicesGUID", "Payments", "PaymentsInvoiceGUID", paymentConditions.ToArray());
            }
            if (InvoiceLineType.HasValue)
                where.AddWhereIn("InvoicesGUID", "InvoiceLines", "InvoiceLinesInvoiceGUID",
                    new Condition { FieldName = "InvoiceLinesType", Value = (int)InvoiceLineType.Value },
                    new Condition { FieldName = "InvoiceLinesIsDeleted", Value = false });
            if (NotInvoiceLineType.HasValue)
                where.AddWhere("InvoicesGUID NOT IN (SELECT InvoiceLinesInvoiceGUID FROM InvoiceLines WHERE InvoiceLinesIsDeleted=0 AND InvoiceLinesType="
                    + (int)NotInvoiceLineType.Value + ")");
            WhereText.AddTag(where, "InvoicesGUID", "InvoiceTags", TagId);
        }
    }
}
