using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A concept of an invoice that charges the client.</summary>
    public class DebetConceptInvoice : ConceptInvoice
    {
        public DebetConceptInvoice()
        {
            IsDebet = true;
        }

        public DebetConceptInvoice(Guid id) : base(id) { }
    }
}
