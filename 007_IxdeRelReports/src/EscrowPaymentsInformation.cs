/*
 * Holds one escrow account entry for a case together with its sender, and splits the signed amount
 * into incoming and outgoing parts with display strings.
 */
using System;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using IxdeRel.WpfDocument;
using UriosCommon.BusinessLayer.Entities;
using static UriosCommon.BusinessLayer.Configuration;

namespace IxdeRel.Reports
{
    internal class EscrowPaymentsInformation
    {
        public Guid SenderId { get; set; }
        public DateTime EscrowAccountDate { get; set; }
        public string CasesNumber { get; set; }
        public string CasesName { get; set; }
        public string EscrowAccountDescription { get; set; }
        public decimal EscrowAccountAmount { get; set; }
        public string SenderName { get; set; }
        /// <summary>
        /// Positive amounts count as incoming and negative ones as outgoing, made positive: 250
        /// gives incoming 250 and outgoing 0, while -80 gives 0 and 80. The formatted variants
        /// return an empty string for 0, so a zero amount shows in neither.
        /// </summary>
        public decimal IncommingAmount { get { return EscrowAccountAmount > 0 ? EscrowAccountAmount : 0; } }
        public string FormattedIncommingAmount { get { return IncommingAmount > 0 ? NorlaniaToStringConverter.MoneyToPrintableString(IncommingAmount) : string.Empty; } }
        public decimal OutgoingAmount { get { return EscrowAccountAmount < 0 ? decimal.Negate(EscrowAccountAmount) : 0; } }
        public string FormattedOutgoingAmount { get { return OutgoingAmount > 0 ? NorlaniaToStringConverter.MoneyToPrintableString(OutgoingAmount) : string.Empty; } }
    }
}
