namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Default billing of a relation's cases (setting CasesBillMethod, default 1).
        /// </summary>
        public enum CaseBillMethod
        {
            BillDifferentCasesOfClientOnOneInvoice = 0,
            BillOnDedicatedInvoice = 1,
        }
    }
}
