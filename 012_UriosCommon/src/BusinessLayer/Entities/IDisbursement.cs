using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A disbursement as grids show it, open or already invoiced; Amount excludes VAT.</summary>
    public interface IDisbursement
    {
        Guid Id { get; }
        DateTime Date { get; }
        Guid CaseId { get; }
        Case Case { get; }
        string Description { get; }
        decimal VatPercentage { get; }
        decimal Amount { get; }
    }
}
