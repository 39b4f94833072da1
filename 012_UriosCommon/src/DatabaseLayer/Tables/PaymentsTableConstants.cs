/*
 * Constant names for the Payments table and the columns used with it. A payment points to its
 * invoice through PaymentsInvoiceGUID, and every name starts with the table prefix.
 */
namespace UriosCommon.DatabaseLayer.Tables
{
    /// <summary>Names of the Payments table and its columns.</summary>
    public static class PaymentsTableConstants
    {
        public const string TableName = "Payments";
        public const string InvoiceGUIDColumnName = "PaymentsInvoiceGUID";
        public const string AmountColumnName = "PaymentsAmount";
        public const string TypeColumnName = "PaymentsType";
        public const string MemoColumnName = "PaymentsMemo";
        public const string IsDeletedColumnName = "PaymentsIsDeleted";
    }
}
