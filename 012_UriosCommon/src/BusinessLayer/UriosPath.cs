namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Routes of the report wizard that panels put on their choice buttons: the first level's code
    /// (top nibble) together with the second's, as ReportWizardSession combines them.
    /// </summary>
    public static class UriosPath
    {
        public const uint ImportPaymentsFromSnelStart = 0x97000000;
        public const uint ImportPaymentsFromAuditfile = 0x98000000;
        public const uint ImportPaymentsFromExactOnline = 0x99000000;
        public const uint ImportPaymentsFromXmlAuditfile = 0x9A000000;
        public const uint EscrowAccountReportCase = 0xA6000000;
        public const uint EscrowAccountReportTransactions = 0xA7000000;
        public const uint EscrowAccountReportTransactionsOnCase = 0xA8000000;
    }
}
