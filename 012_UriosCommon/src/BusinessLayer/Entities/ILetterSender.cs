using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>Who a letter or invoice is sent by: the office, a company of the office, or a lawyer.</summary>
    public interface ILetterSender
    {
        Guid Id { get; }
        string FullName { get; }
        string ShortName { get; }
        string VatNumber { get; }
        string TradeRegisterNumber { get; }
    }
}
