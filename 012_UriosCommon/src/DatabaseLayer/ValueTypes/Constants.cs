namespace UriosCommon.DatabaseLayer.ValueTypes
{
    public static class Constants
    {
        public const string ReminderLegalInterestDays = "ReminderLegalInterestDays";
        public const string ReminderLegalInterestMethod = "ReminderLegalInterestMethod";

        /// <summary>Sentence placeholder for a payment line in the interest calculation.</summary>
        public const string InterestPaidOnInvoiceSentenceId = "[%t.+interestpaidoninvoice%]";
    }
}
