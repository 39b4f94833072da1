/*
 * Assigns each activity's hours to one report column. Each column is a static instance holding a
 * title, a description and a predicate over the activity, its case and that case's fee policy.
 * GetActivityType tests the predicates in GetAll order and returns the first match, so that order
 * sets priority, and Other is the fallback.
 */
using System;
using System.Collections.Generic;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace IxdeRel.Reports
{
    internal class ReportActivityType
    {
        public string ColumnTitle { get; protected set; }
        public string ColumnDescription { get; protected set; }
        /// <summary>
        /// The fee policy argument can be null, so every predicate reads it through ?. and a null
        /// policy never matches a policy-based column.
        /// </summary>
        public Func<Activity, Case, FeePolicy, bool> Match { get; protected set; }

        /// <summary>
        /// With a protected constructor, the set of columns is the static fields below plus any
        /// subclass.
        /// </summary>
        protected ReportActivityType() { } // prevent external instantiation

        public override string ToString() => ColumnTitle;

        /// <summary>
        /// A new list is built on every call. Its order is the matching priority, and Other sits
        /// last with a predicate that never matches.
        /// </summary>
        public static IEnumerable<ReportActivityType> GetAll() => new List<ReportActivityType>
        {
            PaidPerHour,
            PaidFixedFee,
            ProDeoMixedOrUnknown,
            ProDeo,
            Internal,
            Insolvency,
            Procuraat,
            NotBillable,
            Subscription,
            Other
        };

        public static ReportActivityType GetActivityType(Activity activity)
        {
            // An activity that has a CaseId but no loaded Case is also reported as Other, so the
            // predicates never get a null case.
            if (activity.CaseId == Guid.Empty || activity.Case == null)
            {
                return Other;
            }

            Case activityCase = activity.Case;
            FeePolicy activityFeePolicy = activity.Case.FeePolicy;

            foreach (ReportActivityType type in GetAll())
            {
                if (type.Match(activity, activityCase, activityFeePolicy))
                {
                    return type;
                }
            }

            // Reached when no predicate matches. One example is a Regular, non-pro-deo case whose
            // fee policy is null or of a type none of the columns test.
            return Other;
        }

        public static readonly ReportActivityType PaidPerHour = new ReportActivityType
        {
            ColumnTitle = "Per uur",
            ColumnDescription = "Uren die horen bij dossiers die op basis van uurtarief worden gefactureerd.",
            Match = (act, c, policy) =>
            {
                if (c.CaseType == CaseType.Regular && c.IsProDeo == Trivalent.False)
                {
                    if (policy?.Type == FeePolicyType.CompletePolicy || policy?.Type == FeePolicyType.OneHourFee)
                    {
                        // PaidPerHour and NotBillable check the same case and policy conditions
                        // and split only on the activity. For example, a cancelled hour on a
                        // Regular, non-pro-deo OneHourFee case fails here, fails every column up
                        // to Procuraat, and lands in NotBillable. NotBillable is read when the
                        // lambda runs, not when this field is created, so field order does not
                        // matter here.
                        return !NotBillable.Match(act, c, policy);
                    }
                }
                return false;
            }
        };

        public static readonly ReportActivityType PaidFixedFee = new ReportActivityType
        {
            ColumnTitle = "Vaste prijs",
            ColumnDescription = "Uren die horen bij dossiers die op basis van vaste prijs worden gefactureerd.",
            Match = (act, c, policy) =>
                c.CaseType == CaseType.Regular
                && c.IsProDeo == Trivalent.False
                && policy?.Type == FeePolicyType.FixedPrice
        };

        public static readonly ReportActivityType ProDeoMixedOrUnknown = new ReportActivityType
        {
            ColumnTitle = "Bet./Toev.",
            ColumnDescription = "Uren die horen bij dossiers waarvan de toevoegingsstatus nog onbekend is, of waar de ene cliënt een toevoeging heeft en de ander niet.",
            Match = (act, c, policy) => c.CaseType == CaseType.Regular && c.IsProDeo == Trivalent.Indeterminate
        };

        public static readonly ReportActivityType ProDeo = new ReportActivityType
        {
            ColumnTitle = "Toevoeging",
            ColumnDescription = "Uren die horen bij een toevoegingsdossier.",
            Match = (act, c, policy) => c.CaseType == CaseType.Regular && c.IsProDeo == Trivalent.True
        };

        public static readonly ReportActivityType Internal = new ReportActivityType
        {
            ColumnTitle = "Intern",
            ColumnDescription = "Uren die horen bij een intern dossier. Deze uren zijn niet declarabel.",
            Match = (act, c, policy) => c.CaseType == CaseType.Internal
        };

        public static readonly ReportActivityType Insolvency = new ReportActivityType
        {
            ColumnTitle = "Insolventie",
            ColumnDescription = "Uren die horen bij een insolventiedossier.",
            Match = (act, c, policy) => c.CaseType == CaseType.Insolvency
        };

        public static readonly ReportActivityType Procuraat = new ReportActivityType
        {
            ColumnTitle = "Procureur",
            ColumnDescription = "Uren die horen bij een procureursdossier.",
            Match = (act, c, policy) => c.CaseType == CaseType.Procuraat
        };

        public static readonly ReportActivityType NotBillable = new ReportActivityType
        {
            ColumnTitle = "Niet decl.",
            ColumnDescription = "Geannuleerde uren en uren met factor 0 behorend bij een dossier die op basis van uurtarief worden gefactureerd.",
            Match = (act, c, policy) =>
            {
                if (c.CaseType == CaseType.Regular && c.IsProDeo == Trivalent.False)
                {
                    if (policy?.Type == FeePolicyType.CompletePolicy || policy?.Type == FeePolicyType.OneHourFee)
                    {
                        // The factor check is an exact equality with zero.
                        return act.IsCanceled || act.Factor == 0;
                    }
                }
                return false;
            }
        };

        public static readonly ReportActivityType Subscription = new ReportActivityType
        {
            ColumnTitle = "Abonnement",
            ColumnDescription = "Uren die horen bij een abonnementsdossier.",
            Match = (act, c, policy) => policy?.Type.IsSubscription ?? false
        };

        public static readonly ReportActivityType Other = new ReportActivityType
        {
            ColumnTitle = "Overig",
            ColumnDescription = "Uren die niet vallen onder een van de andere categorieën.",
            Match = (act, c, policy) => false
        };
    }
}
