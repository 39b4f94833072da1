/*
 * Holds one collection-claim row keyed by IncassoClaimId. The client's display name is read from
 * the attached ClientDto, and the three-valued paid flag is mapped to a translated payment status.
 */
using Norlania.Library.DataTypes;
using Internationalization;
using System;
using UriosCommon.DatabaseLayer.DataGridReaders.Dto;

namespace Ixmemex.DataModels.IncassoClaimModels
{
    public class IncassoClaimDataModel : ILineDataModel
    {
        public Guid Id { get { return IncassoClaimId; } }

        public Guid IncassoClaimId { get; set; }
        public DateTime IncassoClaimDate { get; set; }
        public string IncassoClaimInvoiceNumber { get; set; }
        public string IncassoClaimDescription { get; set; }
        public decimal IncassoClaimAmount { get; set; }
        public Trivalent IncassoClaimIsPaid { get; set; }
        public ClientDto Client { get; set; }
        /// <summary>
        /// The null-conditional access returns null when no client is attached, instead of
        /// throwing.
        /// </summary>
        public string GetClientLastNameFirstName { get { return Client?.GetLastNameFirstName; } }
        public string IncassoClaimIsPaidDisplayValue
        {
            get
            {
                // No maps to the partly settled label and Yes to the settled label. Any other
                // value, including the third Trivalent state, falls to the open label.
                switch (IncassoClaimIsPaid)
                {
                    case Trivalent.No: return I.T("Deels voldaan");
                    case Trivalent.Yes: return I.T("Voldaan");
                    default: return I.T("Open");
                }
            }
        }
    }
}
