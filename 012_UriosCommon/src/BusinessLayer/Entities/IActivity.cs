using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An activity as grids show it, open or already invoiced.</summary>
    public interface IActivity
    {
        Guid Id { get; }
        DateTime Date { get; }
        Guid CaseId { get; }
        Case Case { get; }
        string Description { get; }
        Guid EmployeeId { get; }
        Employee Employee { get; }
        decimal Factor { get; }
        int Duration { get; }
    }
}
