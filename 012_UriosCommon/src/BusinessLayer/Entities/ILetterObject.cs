using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A letter that can be printed, saved as PDF or sent: an invoice or a reminder.</summary>
    public interface ILetterObject
    {
        Guid Id { get; }
        DateTime Date { get; }
        string Concerning { get; }
        ILetterSender Sender { get; }
    }
}
