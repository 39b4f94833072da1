using System;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.Modules.Subscriptions
{
    /// <summary>
    /// The periods of a subscription case: runs of the policy's months (1, 3 or 12) counted from
    /// the start date of the subscription; an unknown start date counts from 1 January.
    /// </summary>
    public class SubscriptionsCalculator
    {
        /// <summary>The period the reference date (today when not given) falls in.</summary>
        public Period GetCurrentPeriod(FeePolicyType policyType, DateTime startDateSubscription, DateTime? referenceDate = null)
        {
            int months = Math.Max(1, policyType.NumberOfMonthsInSubscription);
            DateTime date = (referenceDate ?? DateTime.Today).Date;
            DateTime anchor = NorlaniaTypeConverter.IsDateUnknown(startDateSubscription) ? new DateTime(date.Year, 1, 1) : startDateSubscription.Date;

            int monthsSince = (date.Year - anchor.Year) * 12 + date.Month - anchor.Month;
            int periods = (int)Math.Floor(monthsSince / (double)months);
            DateTime start = anchor.AddMonths(periods * months);
            if (start > date)
                start = start.AddMonths(-months);
            else if (start.AddMonths(months) <= date)
                start = start.AddMonths(months);
            return new Period(start, start.AddMonths(months).AddDays(-1));
        }

        /// <summary>The period just before the current one.</summary>
        public Period GetPreviousPeriod(FeePolicyType policyType, DateTime startDateSubscription, DateTime? referenceDate = null)
        {
            Period current = GetCurrentPeriod(policyType, startDateSubscription, referenceDate);
            return GetCurrentPeriod(policyType, startDateSubscription, current.StartDate.AddDays(-1));
        }
    }
}
