using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A concept of a credit invoice: negative amounts that cancel (part of) earlier final invoices.</summary>
    public class CreditConceptInvoice : ConceptInvoice
    {
        public CreditConceptInvoice()
        {
            IsDebet = false;
        }

        public CreditConceptInvoice(Guid id) : base(id) { }
    }
}
