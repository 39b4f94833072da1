using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>What activities and disbursements share: a dated, described line of a case that can be cancelled.</summary>
    public interface IActivityOrDisbursement
    {
        Guid Id { get; }
        DateTime Date { get; set; }
        Guid CaseId { get; set; }
        string Description { get; set; }
        bool IsCanceled { get; set; }
    }
}
