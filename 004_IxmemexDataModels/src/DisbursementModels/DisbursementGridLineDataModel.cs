/*
 * Grid line for one disbursement, with Id taken from DisbursementId. DisbursementAmountInclVat
 * derives the gross amount from the net amount and the VAT fraction, and BilledString turns the
 * billed share into display text.
 */
using System;
using Internationalization;
using Norlania.Library.Converters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataModels.DisbursementModels
{
    /// <summary>One disbursement in the disbursements grid; amounts without VAT, the VAT rate as a fraction.</summary>
    public class DisbursementGridLineDataModel : HasLabels, ILineDataModel
    {
        public Guid Id { get { return DisbursementId; } }

        public Guid DisbursementId { get; set; }
        public DateTime DisbursementDate { get; set; }
        public Guid CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string CaseName { get; set; }
        public CaseType CaseType { get; set; }
        public string DisbursementDescription { get; set; }
        public decimal DisbursementAmountExclVat { get; set; }
        /// <summary>Null on a totals line, which has no rate.</summary>
        public decimal? DisbursementVatPercentage { get; set; }
        public bool DisbursementIsCancelled { get; set; }
        /// <summary>
        /// Read by BilledString as a billed fraction between 0 and 1, not as a flag.
        /// </summary>
        public decimal DisbursementIsBilled { get; set; }

        public decimal? DisbursementAmountInclVat
        {
            get
            {
                if (DisbursementVatPercentage == null) return null;
                // Rounded to cents with halves away from zero: 2.50 at a rate of 0.21 is 3.025,
                // giving 3.03.
                return Math.Round(DisbursementAmountExclVat * (1 + DisbursementVatPercentage.Value), 2, MidpointRounding.AwayFromZero);
            }
        }

        public string BilledString
        {
            get
            {
                // A line with an empty Id shows no text.
                if (Id == Guid.Empty) return String.Empty;
                // The cancelled check comes first, so a cancelled line shows this text whatever
                // its billed share.
                if (DisbursementIsCancelled) return I.T("geannuleerd");
                // Thresholds with a 0.005 margin: 0.998 counts as fully billed, 0.003 as not
                // billed, and 0.4 goes to the percentage text.
                if (DisbursementIsBilled > 0.995M) return I.T("ja");
                if (DisbursementIsBilled > 0.005M) return NorlaniaToStringConverter.PercentageToPrintableString(DisbursementIsBilled);
                return I.T("nee");
            }
        }
    }
}
