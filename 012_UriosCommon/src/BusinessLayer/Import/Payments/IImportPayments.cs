namespace UriosCommon.BusinessLayer.Import.Payments
{
    /// <summary>Reads the payments in a file exported from a bookkeeping package and books them on their invoices.</summary>
    public interface IImportPayments
    {
        string Filename { get; set; }
        int CountSuccesfulImportedPayments { get; }
        void ImportPayments();
    }
}
