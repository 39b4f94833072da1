/*
 * Constant names for the Invoices table and its columns, so that queries share one spelling of
 * each. Every column name starts with the table name, as in InvoicesGUID or InvoicesIsDeleted.
 */
namespace UriosCommon.DatabaseLayer.Tables
{
    /// <summary>Names of the Invoices table and its columns.</summary>
    public static class InvoicesTableConstants
    {
        public const string TableName = "Invoices";
        public const string GUIDColumnName = "InvoicesGUID";
        public const string DateColumnName = "InvoicesDate";
        public const string NumberColumnName = "InvoicesNumber";
        public const string ClientGUIDColumnName = "InvoicesClientGUID";
        public const string CompanyGUIDColumnName = "InvoicesCompanyGUID";
        public const string EmployeeGUIDColumnName = "InvoicesEmployeeGUID";
        public const string TotalColumnName = "InvoicesTotal";
        public const string AmountPaidColumnName = "InvoicesAmountPaid";
        public const string IsConceptColumnName = "InvoicesIsConcept";
        public const string IsDeletedColumnName = "InvoicesIsDeleted";
    }
}
