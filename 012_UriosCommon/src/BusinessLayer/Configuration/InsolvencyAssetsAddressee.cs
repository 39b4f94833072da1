namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// To whom an invoice charged to an insolvent estate is addressed (setting
        /// InsolvencyAssetsAddressee).
        /// </summary>
        public enum InsolvencyAssetsAddressee
        {
            Court = 0,
            CuratorQq = 1,
            Client = 2,

            CourtOfSector = Court,
            Office = CuratorQq,
        }
    }
}
