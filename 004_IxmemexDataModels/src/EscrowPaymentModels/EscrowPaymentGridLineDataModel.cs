/*
 * Holds one escrow payment row. The signed Amount is split into two non-negative columns, and the
 * description is flattened to a single trimmed line when it is assigned.
 */
using Norlania.Library.DataTypes;
using System;

namespace Ixmemex.DataModels.EscrowPaymentModels
{
    public class EscrowPaymentGridLineDataModel : HasLabels, ILineDataModel
    {
        public Guid Id { get { return EscrowPaymentId; } }

        public Guid EscrowPaymentId { get; set; }
        public DateTime PaymentDate { get; set; }
        public string CaseNumber { get; set; }
        public string CaseName { get; set; }
        public string PaymentDescription
        {
            get { return _description; }
            // Newlines become spaces and the ends are trimmed at assignment, so the getter returns
            // the already normalised text.
            set { _description = value.ReplaceNewLines(" ").Trim(); }
        }
        public decimal Amount { get; set; }

        /// <summary>
        /// A positive Amount lands only in AmountAdded and a negative one only in AmountSubtracted:
        /// -25 gives 0 and 25, and 40 gives 40 and 0.
        /// </summary>
        public decimal AmountAdded { get { return Math.Max(Amount, 0.0M); } }
        public decimal AmountSubtracted { get { return Math.Max(-1.0M * Amount, 0.0M); } }

        private string _description;
    }
}
