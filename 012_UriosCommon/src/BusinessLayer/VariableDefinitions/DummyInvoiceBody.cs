using UriosCommon.Printing;

namespace UriosCommon.BusinessLayer.VariableDefinitions
{
    /// <summary>The fields of one invoice without a template, for filling in texts shown on screen.</summary>
    public class DummyInvoiceBody : InvoiceBody
    {
    }
}
