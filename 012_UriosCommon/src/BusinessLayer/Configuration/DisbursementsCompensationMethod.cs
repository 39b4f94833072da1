namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Base of the unspecified disbursements of a curator (setting
        /// OfficeDisbursementsCompensationMethod).
        /// </summary>
        public enum DisbursementsCompensationMethod
        {
            BasicSalaryWithoutProductivityAndClientsCirculation = 0,
            RequestedSalaryWithProductivityAndClientsCirculation = 1,

            PerHour = BasicSalaryWithoutProductivityAndClientsCirculation,
        }
    }
}
