/*
 * Holds one activity row for a grid and derives its display strings and duration breakdowns from
 * the raw fields. The billed status and factor texts are picked by a fixed order of checks on Id,
 * case type, cancellation, insolvency status, case phase and the billed fraction, and the first
 * match wins. Billable and internal durations are computed from duration, factor, case type and
 * cancellation unless a value has been assigned, which then overrides the rule.
 * NonBillableDuration is built on BillableDuration, so an override there changes it too, and each
 * duration string is formatted by GlobalMethods.FormatDuration.
 */
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Internationalization;
using UriosCommon;
using System;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataModels.ActivityModels
{
    public class ActivityGridLineDataModel : HasLabels, IHasMemo, ILineDataModel
    {
        /// <summary>
        /// Id is read-only and always equals ActivityId, so grid lines are keyed by the activity.
        /// </summary>
        public Guid Id { get { return ActivityId; } }

        public Guid ActivityId { get; set; }
        public DateTime ActivityDate { get; set; }
        public Guid CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string CaseName { get; set; }
        public CaseType CaseType { get; set; }
        public CasePhase CasePhase { get; set; }
        public string EmployeeFullName { get; set; }
        public string EmployeeCode { get; set; }
        public string ActivityDescription { get; set; }
        public int ActivityDuration { get; set; }
        public decimal ActivityFactor { get; set; }
        public bool ActivityIsCancelled { get; set; }
        /// <summary>
        /// Although named like a flag, this is a decimal that BilledString compares against 0.995
        /// and 0.005 and prints as a percentage, so it is read as a billed fraction.
        /// </summary>
        public decimal ActivityIsBilled { get; set; }
        public string ActivityDestination { get; set; }
        public int ActivityKilometers { get; set; }
        public bool HasMemo { get; set; }
        public string Memo { get; set; }
        public ActivityInsolvencyStatus ActivityInsolvencyStatus { get; set; }
        public string TijdschrijfgroepenAbbreviation { get; set; }
        public int ActivityDayOrder { get; set; }

        public string BilledString
        {
            get
            {
                // A line with an empty Id shows no billed status at all.
                if (Id == Guid.Empty)
                {
                    return String.Empty;
                }

                // Procurement and internal cases are tested first, so cancellation, insolvency
                // status and billing are never shown for them.
                if (CaseType == CaseType.Procurement || CaseType == CaseType.Internal)
                {
                    return I.T("");
                }

                if (ActivityIsCancelled)
                {
                    return I.T("geannuleerd");
                }

                if (CaseType == CaseType.Insolvency)
                {
                    return ActivityInsolvencyStatus.ActivityInsolvencyStatusToString();
                }

                // The tolerances around 1 and 0 absorb rounding. 0.996 shows as billed even in a
                // finished phase, because this test comes before the phase test. 0.5 shows the
                // archived text in a finished phase and a percentage otherwise. 0.003 falls
                // through to the not-billed text.
                if (ActivityIsBilled > 0.995M)
                {
                    return I.T("ja");
                }

                if (CasePhase == CasePhase.Finished)
                {
                    return I.T("gearchiveerd");
                }

                if (ActivityIsBilled > 0.005M)
                {
                    return NorlaniaToStringConverter.PercentageToPrintableString(ActivityIsBilled);
                }

                return I.T("nee");
            }
        }

        public string ActivityDurationString
        {
            get
            {
                return (GlobalMethods.FormatDuration(ActivityDuration));
            }
        }

        public string FactorString
        {
            get
            {
                if (Id == Guid.Empty)
                {
                    return String.Empty;
                }

                if (CaseType == CaseType.Insolvency)
                {
                    return I.T("insolventie");
                }

                if (CaseType == CaseType.Internal)
                {
                    return I.T("intern");
                }

                if (CaseType == CaseType.Procurement)
                {
                    return I.T("procuraat");
                }

                return NorlaniaToStringConverter.FormatFactor(ActivityFactor);
            }
        }

        /// <summary>
        /// Holds an assigned billable duration. Once set, it replaces the computed value for good,
        /// since the setter takes a plain int and can never store null again.
        /// </summary>
        private int? _tempBillableDuration;

        /// <summary>
        /// Cancelled and internal activities count zero, but insolvency and procurement ones are
        /// not excluded here. Otherwise duration times factor is rounded with Math.Round's default
        /// to-even rule: 90 × 0.5 gives 45, 45 × 1.5 = 67.5 gives 68, and 37 × 1.5 = 55.5 gives 56.
        /// </summary>
        public int BillableDuration
        {
            get
            {
                if (_tempBillableDuration != null)
                {
                    return _tempBillableDuration.Value;
                }

                if (CaseType == CaseType.Internal)
                {
                    return 0;
                }

                if (ActivityIsCancelled)
                {
                    return 0;
                }

                return (int)Math.Round(ActivityDuration * ActivityFactor);
            }
            set
            {
                _tempBillableDuration = value;
            }
        }

        public string BillableDurationString
        {
            get
            {
                return (GlobalMethods.FormatDuration(BillableDuration));
            }
        }

        private int? _tempInternalDuration;

        /// <summary>
        /// Only internal cases count their full duration as internal. Every other type counts zero
        /// unless a value has been assigned.
        /// </summary>
        public int InternalDuration
        {
            get
            {
                if (_tempInternalDuration != null)
                {
                    return _tempInternalDuration.Value;
                }

                if (CaseType != CaseType.Internal)
                {
                    return 0;
                }

                return ActivityDuration;
            }
            set
            {
                _tempInternalDuration = value;
            }
        }

        public string InternalDurationString
        {
            get
            {
                return (GlobalMethods.FormatDuration(InternalDuration));
            }
        }

        /// <summary>
        /// Cancellation alone decides this, whatever the case type, so a cancelled internal
        /// activity appears here and may also appear in InternalDuration.
        /// </summary>
        public int CancelledDuration
        {
            get
            {
                if (ActivityIsCancelled)
                {
                    return ActivityDuration;
                }

                return 0;
            }
        }

        public string CancelledDurationString
        {
            get
            {
                return (GlobalMethods.FormatDuration(CancelledDuration));
            }
        }

        /// <summary>
        /// The difference is clamped at zero. A factor above 1 can push billable past the actual
        /// time: 60 with factor 1.5 gives billable 90 and non-billable 0 rather than -30. A
        /// cancelled or internal 60 gives 60.
        /// </summary>
        public int NonBillableDuration
        {
            get
            {
                return (Math.Max(0, ActivityDuration - BillableDuration));
            }
        }

        public string NonBillableDurationString
        {
            get
            {
                return (GlobalMethods.FormatDuration(NonBillableDuration));
            }
        }

        /// <summary>
        /// Adds ActivityDayOrder as milliseconds so that activities on the same date sort by their
        /// day order. Order 3 gives the date plus 3 ms.
        /// </summary>
        public DateTime ActivityDateWithOrder { get { return ActivityDate.AddMilliseconds(ActivityDayOrder); } }
    }
}
