/*
 * Holds the static invoicing queries and writes of the business layer, all going to the database
 * through DataCommandFactory select and update commands. Billable items and amounts to bill are
 * read per client share of an activity or disbursement, and ReadActivityShares prices activities
 * at the case's fee policy. Concepts are priced by ComposeInvoicedActivities and
 * ComposeInvoicedDisbursements. WriteFinalInvoice stores a final invoice in one transaction with
 * the shares' billed flags, retainer changes and credit payments, and then calls
 * UpdatePaymentState. Visible payments are cached in a static dictionary that UpdatePaymentState
 * and InitializeVisiblePaymentsByInvoiceIdCache clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Printing;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Invoicing rules: what is billable for a client, the amounts of the activities and
    /// disbursements on an invoice, making an invoice final and the paid state of invoices.
    /// </summary>
    public static partial class InvoiceLogic
    {
        /// <summary>
        /// The lower bound that stands for "from the beginning" wherever a period has no start: the
        /// date-less disbursement overload, GetAmountsToBillForClient, CalculateNetSalaryToBill and
        /// NonBilled.
        /// </summary>
        private static readonly DateTime NoStart = new DateTime(1900, 1, 1);
        /// <summary>
        /// Visible payments per invoice id, filled lazily by GetVisibleOnInvoicePayments. Null
        /// means nothing is cached; UpdatePaymentState and
        /// InitializeVisiblePaymentsByInvoiceIdCache reset it so that changed payments are read
        /// again.
        /// </summary>
        private static Dictionary<Guid, List<Payment>> _visiblePaymentsByInvoiceId;

        #region Texts

        /// <summary>Fills in the [%...%] fields of a text with the values of the invoice.</summary>
        public static string SubstituteVariables(Invoice invoice, string text)
        {
            // Templates are filled from a final invoice. A concept is first converted with
            // Invoice.CreateFinalInvoice, and an invoice of any other type leaves the body's
            // invoice null.
            FinalInvoice final = invoice as FinalInvoice ?? (invoice is ConceptInvoice concept ? Invoice.CreateFinalInvoice(concept) : null);
            var body = InvoiceBody.GetBody();
            body.Invoice = final;
            return VariableDefinitions.TemplateVariables.SubstituteVariables(text, body);
        }

        /// <summary>
        /// The payment term in the closing sentence ("binnen 14 dagen", "within 30 days"); without one
        /// the office's term (setting InvoicePayWithinDays, 14 days).
        /// </summary>
        public static int GetDaysFromClosingSentence(string closingSentence, Guid clientId)
        {
            // Takes the first run of one to three digits that is followed, after optional
            // whitespace, by a word for day or days in one of the listed languages, ignoring case.
            // Example: "Te voldoen binnen 30 dagen." gives 30; "Pay upon receipt" has no match.
            Match match = Regex.Match(closingSentence ?? string.Empty, @"(\d{1,3})\s*(dagen|dag|days|day|tagen|tage|jours|días|dias|giorni)", RegexOptions.IgnoreCase);
            // The group holds at most three digits, so int.Parse cannot overflow here. Without a
            // match the setting InvoicePayWithinDays is used, with 14 as its default.
            return match.Success ? int.Parse(match.Groups[1].Value) : Configuration.Instance.GetSettingAsInteger("InvoicePayWithinDays", 14);
        }

        /// <summary>
        /// Several legal-aid turnover types share the CouncilOfLegalAidPart line, both
        /// own-contribution types give ClientContribution, and every type not listed falls back to
        /// Fee.
        /// </summary>
        internal static LineType GetLineType(TurnoverType type)
        {
            switch (type)
            {
                case TurnoverType.SalaryTrialSolicitor: return LineType.SalaryTrialLawyer;
                case TurnoverType.SuccessionFee: return LineType.SuccessionFee;
                case TurnoverType.ApplyClientOwnContribution:
                case TurnoverType.OwnContribution: return LineType.ClientContribution;
                case TurnoverType.CouncilLegalAidContribution:
                case TurnoverType.BasisBedrag:
                case TurnoverType.TravelTimeAllowance:
                case TurnoverType.FixedExpenseAllowance:
                case TurnoverType.TravelAllowance: return LineType.CouncilOfLegalAidPart;
                case TurnoverType.Retainer: return LineType.Retainer;
                default: return LineType.Fee;
            }
        }

        #endregion

        #region Billable items

        /// <summary>
        /// The client's activities in the period whose share for the client is not billed yet: of the
        /// case, or of all the client's cases that are billed by the hour and not on an invoice of
        /// their own; narrowed to the company or lawyer when given. billableCases gets their cases.
        /// </summary>
        public static ICollection<Guid> GetBillableActivities(Client client, Case useCase, Guid companyId, Guid lawyerId, DateTime startDate, DateTime endDate, out Set<Guid> billableCases)
        {
            // The share table and item name build the join column ActivityForClientActivityGUID. A
            // null case becomes Guid.Empty, which means all of the client's cases.
            return GetBillableItems("Activities", "ActivityForClient", "Activity", client.Id, useCase?.Id ?? Guid.Empty, companyId, lawyerId, startDate, endDate, out billableCases);
        }

        /// <summary>
        /// Runs the same query on Disbursements and DisbursementForClient. The fee-policy filter of
        /// GetBillableItems applies only to activities, so when no case is given every case
        /// qualifies except internal and separately billed ones.
        /// </summary>
        public static ICollection<Guid> GetBillableDisbursements(Client client, Case useCase, Guid companyId, Guid lawyerId, DateTime startDate, DateTime endDate, out Set<Guid> billableCases)
        {
            return GetBillableItems("Disbursements", "DisbursementForClient", "Disbursement", client.Id, useCase?.Id ?? Guid.Empty, companyId, lawyerId, startDate, endDate, out billableCases);
        }

        /// <summary>
        /// Same as above, without the cases found.
        /// </summary>
        public static ICollection<Guid> GetBillableDisbursements(Client client, Case useCase, Guid companyId, Guid lawyerId, DateTime startDate, DateTime endDate)
        {
            return GetBillableDisbursements(client, useCase, companyId, lawyerId, startDate, endDate, out Set<Guid> _);
        }

        /// <summary>
        /// Everything from NoStart up to and including today.
        /// </summary>
        public static ICollection<Guid> GetBillableDisbursements(Client client, Case useCase, Guid companyId, Guid lawyerId)
        {
            return GetBillableDisbursements(client, useCase, companyId, lawyerId, NoStart, DateTime.Today, out Set<Guid> _);
        }

        /// <summary>
        /// Builds one query whose column names are the table or share-table name plus a suffix, so
        /// table, shareTable and item must follow that naming. allCases drops the case filters that
        /// apply when no case is given; NonBilled sets it.
        /// </summary>
        private static ICollection<Guid> GetBillableItems(string table, string shareTable, string item, Guid clientId, Guid caseId, Guid companyId, Guid lawyerId,
            DateTime startDate, DateTime endDate, out Set<Guid> billableCases, bool allCases = false)
        {
            var ids = new List<Guid>();
            billableCases = new Set<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                cmd.AddField(table + "GUID");
                cmd.AddField(table + "CaseGUID");
                cmd.AddInnerJoin(shareTable, shareTable + item + "GUID", table + "GUID");
                cmd.AddInnerJoin("Cases", "CasesGUID", table + "CaseGUID");
                cmd.Where.AddWhere(shareTable + "ClientGUID", clientId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Where.AddWhere(shareTable + "IsBilled", false);
                cmd.Where.AddWhere(table + "IsDeleted", false);
                cmd.Where.AddWhere(table + "IsCanceled", false);
                cmd.Where.AddWhere("CasesIsDeleted", false);
                // The period covers whole days: the end bound is the day after endDate and is
                // exclusive. Example: endDate 31 March at 15:00 gives Date < 1 April 00:00, so
                // every item of 31 March counts.
                cmd.Where.AddWhere(table + "Date", startDate.Date, DbFieldComparer.GreaterThanOrEqual);
                cmd.Where.AddWhere(table + "Date", endDate.Date.AddDays(1), DbFieldComparer.LessThan);
                // For one given case all its items qualify, even when the case is billed
                // separately, is internal or has another fee policy.
                if (caseId != Guid.Empty)
                {
                    cmd.Where.AddWhere(table + "CaseGUID", caseId);
                }
                else if (!allCases)
                {
                    // Across all cases, cases billed on their own invoice and internal cases are
                    // left out.
                    cmd.Where.AddWhere("CasesBillSeparately", false);
                    cmd.Where.AddWhere("CasesType", (int)CaseType.Internal, DbFieldComparer.NotEqual);
                    // Activities of cases whose fee policy has a type other than OneHourFee or
                    // CompletePolicy are left out; cases without a fee policy stay in.
                    if (table == "Activities")
                        cmd.Where.AddWhere("(CasesFeePolicyGUID IS NULL OR CasesFeePolicyGUID NOT IN (SELECT FeePoliciesGUID FROM FeePolicies WHERE FeePoliciesType NOT IN ("
                            + FeePolicyType.OneHourFee.IntegerValue + "," + FeePolicyType.CompletePolicy.IntegerValue + ")))");
                }
                // Lawyer narrowing uses the case's default lawyer, not the employee of the item.
                if (companyId != Guid.Empty) cmd.Where.AddWhere("CasesCompanyGUID", companyId);
                if (lawyerId != Guid.Empty) cmd.Where.AddWhere("CasesDefaultLawyerGUID", lawyerId);
                // Ordered by date, so the ids come back in date order.
                cmd.AddOrderByField(table + "Date");
                cmd.Execute();
                while (cmd.Read())
                {
                    Guid id = cmd.GetGuid(table + "GUID");
                    // A repeated row for the same item is added once and keeps its first position;
                    // billableCases is a set, so repeated cases collapse too.
                    if (!ids.Contains(id)) ids.Add(id);
                    billableCases.Add(cmd.GetGuid(table + "CaseGUID"));
                }
            }
            return ids;
        }

        #endregion

        #region Amounts to bill

        /// <summary>An activity's share of one client with its amount at the hour fee.</summary>
        private sealed class ActivityShare
        {
            /// <summary>
            /// LawyerId is the case's default lawyer, used for narrowing. The lawyer whose hour fee
            /// prices the activity is read separately and is not kept.
            /// </summary>
            public Guid ActivityId, ClientId, CaseId, LawyerId, CompanyId;
            public bool BillSeparately;
            /// <summary>
            /// The client's part at the hour fee, rounded to cents.
            /// </summary>
            public decimal Amount;
        }

        /// <summary>
        /// The clients' shares of activities (not cancelled; not billed for that client unless
        /// asked) with their amounts at the hour fee of the case's policy, times the share when asked.
        /// </summary>
        private static List<ActivityShare> ReadActivityShares(Action<WhereConditions> narrow, bool includeBilled, bool applyShare = true)
        {
            // The base filters come first, and narrow then adds the caller's conditions to the
            // same where clause before the query runs, so callers can only narrow the result,
            // never widen it.
            var result = new List<ActivityShare>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Activities";
                // The inner joins give one row per client share. An activity shared by two clients
                // yields two ActivityShare items, and an activity without share rows yields none.
                cmd.AddInnerJoin("ActivityForClient", "ActivityForClientActivityGUID", "ActivitiesGUID");
                cmd.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");
                foreach (string field in new[] { "ActivitiesGUID", "ActivitiesCaseGUID", "ActivitiesLawyerGUID", "ActivitiesDate", "ActivitiesDuration", "ActivitiesRateFactor",
                    "ActivityForClientClientGUID", "ActivityForClientPercentage", "CasesFeePolicyGUID", "CasesDefaultLawyerGUID", "CasesCompanyGUID", "CasesBillSeparately" })
                    cmd.AddField(field);
                cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                cmd.Where.AddWhere("ActivitiesIsCanceled", false);
                cmd.Where.AddWhere("ActivityForClientIsDeleted", false);
                cmd.Where.AddWhere("CasesIsDeleted", false);
                if (!includeBilled) cmd.Where.AddWhere("ActivityForClientIsBilled", false);
                narrow(cmd.Where);
                cmd.Execute();
                while (cmd.Read())
                {
                    // With applyShare false, each share row carries the whole activity amount.
                    decimal share = applyShare ? cmd.GetDecimal("ActivityForClientPercentage") : 1M;
                    // The fee policy cache prices the activity from the case's policy and the
                    // activity's own lawyer, date, duration and rate factor.
                    decimal amount = FeePolicyCache.Instance.CalculateBillableAmount(cmd.GetGuid("CasesFeePolicyGUID"), cmd.GetGuid("ActivitiesLawyerGUID"),
                        cmd.GetDateTime("ActivitiesDate"), cmd.GetInteger("ActivitiesDuration"), cmd.GetDecimal("ActivitiesRateFactor"));
                    result.Add(new ActivityShare
                    {
                        ActivityId = cmd.GetGuid("ActivitiesGUID"), ClientId = cmd.GetGuid("ActivityForClientClientGUID"), CaseId = cmd.GetGuid("ActivitiesCaseGUID"),
                        LawyerId = cmd.GetGuid("CasesDefaultLawyerGUID"), CompanyId = cmd.GetGuid("CasesCompanyGUID"), BillSeparately = cmd.GetBoolean("CasesBillSeparately"),
                        Amount = Math.Round(amount * (share > 0 ? share : 1M), 2, MidpointRounding.AwayFromZero),
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The same whole-day range as in GetBillableItems, on ActivitiesDate.
        /// </summary>
        private static void NarrowPeriod(WhereConditions where, DateTime startDate, DateTime endDate)
        {
            where.AddWhere("ActivitiesDate", startDate.Date, DbFieldComparer.GreaterThanOrEqual);
            where.AddWhere("ActivitiesDate", endDate.Date.AddDays(1), DbFieldComparer.LessThan);
        }

        /// <summary>
        /// The amounts to bill for the period per client (per case for cases billed on their own
        /// invoice): the unbilled hour fees, plus the unbilled disbursements when asked, less the
        /// retainers left (excluding VAT) when asked; for one lawyer, company or client when given.
        /// </summary>
        public static IDictionary<ClientBillingInformation, decimal> CalculateAmountsToBill(DateTime startDate, DateTime endDate, Guid lawyerId, Guid companyId,
            bool disbursements, bool retainers, Guid clientId)
        {
            // The key is the client plus the case for separately billed cases, or plus Guid.Empty
            // for everything billed on the client's general invoice.
            var sums = new Dictionary<Tuple<Guid, Guid>, decimal>();
            // Shared narrowing for activities and disbursements; only the client column differs
            // between the two share tables.
            void Narrow(WhereConditions where, string clientColumn)
            {
                if (lawyerId != Guid.Empty) where.AddWhere("CasesDefaultLawyerGUID", lawyerId);
                if (companyId != Guid.Empty) where.AddWhere("CasesCompanyGUID", companyId);
                if (clientId != Guid.Empty) where.AddWhere(clientColumn, clientId);
            }
            foreach (ActivityShare share in ReadActivityShares(where => { NarrowPeriod(where, startDate, endDate); Narrow(where, "ActivityForClientClientGUID"); }, false))
                sums.AddToSum(Tuple.Create(share.ClientId, share.BillSeparately ? share.CaseId : Guid.Empty), share.Amount);
            if (disbursements)
            {
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "Disbursements";
                    cmd.AddInnerJoin("DisbursementForClient", "DisbursementForClientDisbursementGUID", "DisbursementsGUID");
                    cmd.AddInnerJoin("Cases", "CasesGUID", "DisbursementsCaseGUID");
                    cmd.AddField("DisbursementForClientClientGUID");
                    cmd.AddField("DisbursementsCaseGUID");
                    cmd.AddField("CasesBillSeparately");
                    // The client's part is computed in SQL by the same rule as for activities: a
                    // share of 0 or less counts as the whole amount.
                    cmd.AddFieldAs("DisbursementsAmount * (CASE WHEN DisbursementForClientPercentage > 0 THEN DisbursementForClientPercentage ELSE 1 END)", "BillableAmount");
                    cmd.Where.AddWhere("DisbursementsIsDeleted", false);
                    cmd.Where.AddWhere("DisbursementsIsCanceled", false);
                    cmd.Where.AddWhere("DisbursementForClientIsDeleted", false);
                    cmd.Where.AddWhere("DisbursementForClientIsBilled", false);
                    cmd.Where.AddWhere("CasesIsDeleted", false);
                    // Disbursements have only an end bound: every unbilled disbursement up to the
                    // end of endDate counts, whatever startDate is.
                    cmd.Where.AddWhere("DisbursementsDate", endDate.Date.AddDays(1), DbFieldComparer.LessThan);
                    Narrow(cmd.Where, "DisbursementForClientClientGUID");
                    cmd.Execute();
                    while (cmd.Read())
                        sums.AddToSum(Tuple.Create(cmd.GetGuid("DisbursementForClientClientGUID"), cmd.GetBoolean("CasesBillSeparately") ? cmd.GetGuid("DisbursementsCaseGUID") : Guid.Empty),
                            Math.Round(cmd.GetDecimal("BillableAmount"), 2, MidpointRounding.AwayFromZero));
                }
            }
            if (retainers)
            {
                // Retainers with something left, for the client when one is given; they are not
                // narrowed by lawyer or company.
                foreach (Retainer retainer in EntityRows.Read<Retainer>("Retainers", cmd =>
                {
                    cmd.Where.AddWhere("RetainersIsDeleted", false);
                    cmd.Where.AddWhere("RetainersAmountLeft", 0M, DbFieldComparer.GreaterThan);
                    if (clientId != Guid.Empty) cmd.Where.AddWhere("RetainersClientGUID", clientId);
                }))
                {
                    // Picks the first existing sum of the client whose case is the retainer's case
                    // or the general key. A retainer whose client has nothing to bill is ignored,
                    // and each matching retainer is subtracted in turn.
                    var key = sums.Keys.FirstOrDefault(k => k.Item1 == retainer.ClientId && (k.Item2 == retainer.CaseId || k.Item2 == Guid.Empty));
                    if (key != null)
                        sums[key] -= Math.Round(retainer.AmountLeft / (1 + retainer.VatPercentage), 2, MidpointRounding.AwayFromZero);
                }
            }
            var result = new Dictionary<ClientBillingInformation, decimal>();
            foreach (var pair in sums)
            {
                Client client;
                // Sums of clients that can no longer be read are dropped.
                try { client = new Client(pair.Key.Item1); }
                catch (Norlania.DataAccess.DataNotFoundException) { continue; }
                // The general key gives no case, while a separate key loads its Case. The lawyer
                // and company filters are passed on with each entry.
                result[new ClientBillingInformation(client, pair.Key.Item2 == Guid.Empty ? null : new Case(pair.Key.Item2), lawyerId, companyId)] = pair.Value;
            }
            return result;
        }

        /// <summary>The amounts to bill to the client until today, for one case owner when given.</summary>
        public static IDictionary<ClientBillingInformation, decimal> GetAmountsToBillForClient(Guid clientId, Guid lawyerId)
        {
            // From NoStart through today, with disbursements but without subtracting retainers,
            // for any company.
            return CalculateAmountsToBill(NoStart, DateTime.Today, lawyerId, Guid.Empty, true, false, clientId);
        }

        /// <summary>
        /// Per client and case (key1) and activity (key2) the amount of the activity's share at the
        /// hour fee, for the activities meeting the raw condition (on Activities and Cases).
        /// </summary>
        public static IMatrixDictionary<KeyValuePair<Guid, Guid>, Guid, decimal> CalculateAmountsActivitiesToBill(string whereClause, bool includeBilled, bool applyClientShare)
        {
            var result = new MatrixDictionary<KeyValuePair<Guid, Guid>, Guid, decimal>();
            // The raw clause is added only when it is not blank. It is SQL on the joined
            // Activities, ActivityForClient and Cases tables.
            foreach (ActivityShare share in ReadActivityShares(where => { if (!string.IsNullOrWhiteSpace(whereClause)) where.AddWhere(whereClause); }, includeBilled, applyClientShare))
                result.Put(new KeyValuePair<Guid, Guid>(share.ClientId, share.CaseId), share.ActivityId, share.Amount);
            return result;
        }

        /// <summary>The sum of the amounts of one client and case.</summary>
        public static decimal GetSumByCaseAndClientId(this IMatrixDictionary<KeyValuePair<Guid, Guid>, Guid, decimal> amounts, Guid caseId, Guid clientId)
        {
            // The first key is ordered client then case, the reverse of this method's parameters.
            return amounts.ValuesByKey1(new KeyValuePair<Guid, Guid>(clientId, caseId)).Sum();
        }

        /// <summary>
        /// The hour fees of the client's activities in the period (of the case when given, of the
        /// lawyer or company when given), unbilled only unless includeBilled.
        /// </summary>
        public static decimal CalculateNetSalary(DateTime startDate, DateTime endDate, Guid lawyerId, Guid companyId, Guid clientId, Guid caseId, bool includeBilled)
        {
            // Sums the shares of every client. With the default applyShare, when no client is
            // given, shares of 0.6 and 0.4 together make up the whole activity, apart from
            // rounding.
            return ReadActivityShares(where =>
            {
                NarrowPeriod(where, startDate, endDate);
                if (lawyerId != Guid.Empty) where.AddWhere("CasesDefaultLawyerGUID", lawyerId);
                if (companyId != Guid.Empty) where.AddWhere("CasesCompanyGUID", companyId);
                if (clientId != Guid.Empty) where.AddWhere("ActivityForClientClientGUID", clientId);
                // The case filter is on the activity's case, while the lawyer and company filters
                // are on the case itself.
                if (caseId != Guid.Empty) where.AddWhere("ActivitiesCaseGUID", caseId);
            }, includeBilled).Sum(share => share.Amount);
        }

        /// <summary>The unbilled hour fees of the client (and case) up to the period end.</summary>
        public static decimal CalculateNetSalaryToBill(DateTime periodEnd, Guid lawyerId, Guid companyId, Guid clientId, Guid caseId)
        {
            // Unbilled shares only, from NoStart through periodEnd.
            return CalculateNetSalary(NoStart, periodEnd, lawyerId, companyId, clientId, caseId, false);
        }

        /// <summary>The office-cost percentage of one of the concept's activities (that of its case's fee policy).</summary>
        public static decimal GetOfficeCostsOfRandomActivity(ConceptInvoice invoice)
        {
            // The first id stands for all of the concept's activities. For a debit concept the ids
            // are activities and for a credit concept they are invoiced activities, which is why
            // the case is read from different entities.
            Guid activityId = invoice.ActivityIds.FirstOrDefault();
            // A concept without activities uses the office's percentage for its date, without a
            // policy.
            if (activityId == Guid.Empty) return OfficeCosts.Instance.GetPercentage(invoice.Date, Guid.Empty);
            Guid caseId = invoice.IsDebet ? new Activity(activityId).CaseId : new InvoicedActivity(activityId).CaseId;
            FeePolicy policy = FeePolicyCache.Instance.GetFeePolicyByCaseId(caseId);
            return OfficeCosts.Instance.GetPercentage(invoice.Date, policy?.Id ?? Guid.Empty);
        }

        #endregion

        #region Checks before period billing

        /// <summary>
        /// Companies narrows to cases of the given companies and OfficePerLawyer to cases of the
        /// given default lawyers; any other structure leaves the query as it is.
        /// </summary>
        private static void NarrowSenders(WhereConditions where, Configuration.CompanyStructure structure, ICollection<Guid> senderIds)
        {
            if (structure == Configuration.CompanyStructure.Companies) where.AddWhere("CasesCompanyGUID", senderIds.ToList());
            else if (structure == Configuration.CompanyStructure.OfficePerLawyer) where.AddWhere("CasesDefaultLawyerGUID", senderIds.ToList());
        }

        /// <summary>The number of relations in open cases of the senders for which it is not known whether they pay or get legal aid.</summary>
        public static int GetCountOfClientsUnknownPayingOrProDeo(Configuration.CompanyStructure structure, ICollection<Guid> senderIds)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "CaseForClient";
                cmd.Distinct = true;
                cmd.AddField("CaseForClientClientGUID");
                cmd.AddInnerJoin("Cases", "CasesGUID", "CaseForClientCaseGUID");
                cmd.Where.AddWhere("CaseForClientIsDeleted", false);
                cmd.Where.AddWhere("CasesIsDeleted", false);
                cmd.Where.AddWhere("CasesPhase", (int)CasePhase.Active);
                cmd.Where.AddWhere("CaseForClientPercentage", 0M, DbFieldComparer.GreaterThan);
                // Only clients with a positive share in an active case whose legal-aid state is
                // Unknown are counted.
                cmd.Where.AddWhere("CaseForClientProDeo", (int)Trivalent.Unknown);
                NarrowSenders(cmd.Where, structure, senderIds);
                cmd.Execute();
                // The distinct rows, one per client, are counted by reading them.
                int count = 0;
                while (cmd.Read()) count++;
                return count;
            }
        }

        /// <summary>The number of open cases without a company of the office.</summary>
        public static int GetCountOfCasesWithUnknownCompanies()
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Cases";
                cmd.AddCount("CasesGUID");
                cmd.Where.AddWhere("CasesIsDeleted", false);
                cmd.Where.AddWhere("CasesPhase", (int)CasePhase.Active);
                cmd.Where.AddWhere(GuidValue.IsEmpty("CasesCompanyGUID"));
                cmd.Execute();
                return cmd.ReadScalarAsInteger();
            }
        }

        /// <summary>
        /// A warning naming the employees with unbilled activities in the period on hour-fee cases
        /// for which no hour fee is known; null when every activity has one.
        /// </summary>
        public static string GetMessageForMissingHourFees(Configuration.CompanyStructure structure, ICollection<Guid> senderIds, DateTime startDate, DateTime endDate)
        {
            // A sorted set, so each employee is named once and in alphabetical order.
            var missing = new SortedSet<string>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Activities";
                cmd.Distinct = true;
                cmd.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");
                cmd.AddInnerJoin("Lawyers", "LawyersGUID", "ActivitiesLawyerGUID");
                cmd.AddField("ActivitiesLawyerGUID");
                cmd.AddField("ActivitiesDate");
                cmd.AddField("CasesFeePolicyGUID");
                cmd.AddField("LawyersName");
                cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                cmd.Where.AddWhere("ActivitiesIsCanceled", false);
                // ActivitiesIsBilled holds the billed fraction written by SetShareBilled, and
                // anything under 0.995 counts as not fully billed. Example: an activity split
                // 50/50 with one share billed has 0.5 and is checked.
                cmd.Where.AddWhere("ActivitiesIsBilled", 0.995M, DbFieldComparer.LessThan);
                cmd.Where.AddWhere("CasesIsDeleted", false);
                NarrowPeriod(cmd.Where, startDate, endDate);
                NarrowSenders(cmd.Where, structure, senderIds);
                cmd.Execute();
                while (cmd.Read())
                {
                    FeePolicy policy = FeePolicyCache.Instance.GetFeePolicyById(cmd.GetGuid("CasesFeePolicyGUID"));
                    // Only cases on a policy that bills hours are checked, and an hour fee of 0
                    // for the activity's lawyer on its date counts as missing. Cases without a
                    // policy are not reported.
                    if (policy != null && policy.BillsHours && policy.GetHourFee(cmd.GetGuid("ActivitiesLawyerGUID"), cmd.GetDateTime("ActivitiesDate")) == 0M)
                        missing.Add(cmd.GetString("LawyersName"));
                }
            }
            // The names are joined with commas into a Dutch message; null when no one is missing a
            // fee.
            return missing.Count == 0 ? null : "Voor " + string.Join(", ", missing) + " is in deze periode geen uurtarief bekend.";
        }

        #endregion

        #region Lists for editing concepts

        /// <summary>The client's activities whose share for the client is not billed, of the company or the lawyer's cases when given.</summary>
        public static ICollection<Guid> GetNonBilledActivityIdsForClient(Guid clientId) => NonBilled("Activities", "ActivityForClient", "Activity", clientId, null, Guid.Empty);
        /// <summary>
        /// These overloads go through GetBillableItems with allCases and over all dates, so
        /// separately billed, internal and non-hour cases are included.
        /// </summary>
        public static ICollection<Guid> GetNonBilledActivityIdsForClientAndCompany(Guid clientId, Guid companyId) => NonBilled("Activities", "ActivityForClient", "Activity", clientId, "CasesCompanyGUID", companyId);
        public static ICollection<Guid> GetNonBilledActivityIdsForClientAndLawyer(Guid clientId, Guid lawyerId) => NonBilled("Activities", "ActivityForClient", "Activity", clientId, "CasesDefaultLawyerGUID", lawyerId);

        /// <summary>The activities on final debit invoices of the client that are not credited, of the company or lawyer when given.</summary>
        public static ICollection<Guid> GetNonCreditedInvoicedActivityIdsForClient(Guid clientId) => NonCredited("InvoicedActivities", clientId, null, Guid.Empty);
        /// <summary>
        /// Company narrowing uses the invoice's company and lawyer narrowing uses the invoice's
        /// employee, not the case.
        /// </summary>
        public static ICollection<Guid> GetNonCreditedInvoicedActivityIdsForClientAndCompany(Guid clientId, Guid companyId) => NonCredited("InvoicedActivities", clientId, "InvoicesCompanyGUID", companyId);
        public static ICollection<Guid> GetNonCreditedInvoicedActivityIdsForClientAndLawyer(Guid clientId, Guid lawyerId) => NonCredited("InvoicedActivities", clientId, "InvoicesEmployeeGUID", lawyerId);
        public static ICollection<Guid> GetNonCreditedInvoicedDisbursementIdsForClient(Guid clientId) => NonCredited("InvoicedDisbursements", clientId, null, Guid.Empty);
        public static ICollection<Guid> GetNonCreditedInvoicedDisbursementIdsForClientAndCompany(Guid clientId, Guid companyId) => NonCredited("InvoicedDisbursements", clientId, "InvoicesCompanyGUID", companyId);
        public static ICollection<Guid> GetNonCreditedInvoicedDisbursementIdsForClientAndLawyer(Guid clientId, Guid lawyerId) => NonCredited("InvoicedDisbursements", clientId, "InvoicesEmployeeGUID", lawyerId);

        /// <summary>
        /// Maps the column name to the company or lawyer argument; any other column, or null,
        /// narrows nothing. The end date lies a century ahead so that future-dated items are
        /// included too.
        /// </summary>
        private static ICollection<Guid> NonBilled(string table, string shareTable, string item, Guid clientId, string column, Guid id)
        {
            return GetBillableItems(table, shareTable, item, clientId, Guid.Empty, column == "CasesCompanyGUID" ? id : Guid.Empty,
                column == "CasesDefaultLawyerGUID" ? id : Guid.Empty, NoStart, DateTime.Today.AddYears(100), out Set<Guid> _, true);
        }

        /// <summary>
        /// table also serves as the column prefix, so it must have InvoiceGUID, Date, IsDeleted and
        /// IsCredited columns. Items count only on final, undeleted debit invoices of the client,
        /// and the extra condition applies only when both column and id are given.
        /// </summary>
        private static ICollection<Guid> NonCredited(string table, Guid clientId, string column, Guid id)
        {
            var ids = new List<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                cmd.AddField(table + "GUID");
                cmd.AddInnerJoin("Invoices", "InvoicesGUID", table + "InvoiceGUID");
                cmd.Where.AddWhere("InvoicesClientGUID", clientId);
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                cmd.Where.AddWhere("InvoicesIsDebet", true);
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Where.AddWhere(table + "IsDeleted", false);
                cmd.Where.AddWhere(table + "IsCredited", false);
                if (column != null && id != Guid.Empty) cmd.Where.AddWhere(column, id);
                cmd.AddOrderByField(table + "Date");
                cmd.Execute();
                while (cmd.Read()) ids.Add(cmd.GetGuid(table + "GUID"));
            }
            return ids;
        }

        #endregion

        #region Invoices of cases and owners

        /// <summary>The final debit invoices for the case that are not paid in full.</summary>
        public static IEnumerator<FinalInvoice> GetListOfNonPaidInvoicesByCase(Guid caseId)
        {
            // Invoices linked to the case through any of the four sources.
            var ids = new HashSet<Guid>(InvoiceIdsOfCases(new[] { caseId }));
            var list = new FinalInvoiceList();
            // When no invoices are linked, no list is read and the enumerator is empty.
            if (ids.Count > 0)
                list.ReadList(new DatabaseLayer.DataFilters.InvoiceFilter { InvoiceIds = ids, IsDebet = Trivalent.True, IsPaid = NoPartialYes.No });
            return list.GetEnumerator();
        }

        /// <summary>
        /// Collects invoice ids from the invoice header's case and from the cases of invoiced
        /// activities, invoiced disbursements and fixed turnovers, skipping deleted item rows. The
        /// set removes ids that are found in more than one source.
        /// </summary>
        private static List<Guid> InvoiceIdsOfCases(ICollection<Guid> caseIds)
        {
            var ids = new HashSet<Guid>();
            foreach (var source in new[] { Tuple.Create("Invoices", "InvoicesGUID", "InvoicesCaseGUID"),
                Tuple.Create("InvoicedActivities", "InvoicedActivitiesInvoiceGUID", "InvoicedActivitiesCaseGUID"),
                Tuple.Create("InvoicedDisbursements", "InvoicedDisbursementsInvoiceGUID", "InvoicedDisbursementsCaseGUID"),
                Tuple.Create("FixedTurnover", "FixedTurnoverInvoiceGUID", "FixedTurnoverCaseGUID") })
            {
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = source.Item1;
                    cmd.Distinct = true;
                    cmd.AddField(source.Item2);
                    cmd.Where.AddWhere(source.Item3, caseIds.ToList());
                    cmd.Where.AddWhere(source.Item1 + "IsDeleted", false);
                    cmd.Execute();
                    while (cmd.Read()) ids.Add(cmd.GetGuid(source.Item2));
                }
            }
            return ids.ToList();
        }

        #endregion

        #region Composing a final invoice

        /// <summary>The client's share of a case item; 1 when the item has no share rows for the client.</summary>
        private static decimal ReadClientFactor(string shareTable, string item, Guid itemId, Guid clientId)
        {
            // Only the first matching share row is read. No row, or a percentage of 0 or less,
            // gives 1, the whole item.
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = shareTable;
                cmd.AddField(shareTable + "Percentage");
                cmd.Where.AddWhere(shareTable + item + "GUID", itemId);
                cmd.Where.AddWhere(shareTable + "ClientGUID", clientId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Execute();
                if (!cmd.Read()) return 1M;
                decimal percentage = cmd.GetDecimal(shareTable + "Percentage");
                return percentage > 0 ? percentage : 1M;
            }
        }

        /// <summary>
        /// The activities of a concept as billed: hours at the case's hour fee, times the rate factor
        /// and the client's share, at the VAT of the activity date. A credit concept credits invoiced
        /// activities with the opposite amounts.
        /// </summary>
        internal static List<InvoicedActivity> ComposeInvoicedActivities(ConceptInvoice concept)
        {
            var result = new List<InvoicedActivity>();
            // For a credit concept the ids are those of invoiced activities. Each is copied with
            // the opposite amount and distance and keeps the rates, VAT and office costs of the
            // debit invoice.
            if (!concept.IsDebet)
            {
                foreach (Guid id in concept.ActivityIds)
                {
                    var original = new InvoicedActivity(id);
                    // CreditedId points back to the invoiced activity being credited;
                    // WriteFinalInvoice marks that activity credited and makes the activity's
                    // share unbilled again.
                    result.Add(new InvoicedActivity
                    {
                        InvoiceId = concept.Id, ActivityId = original.ActivityId, CreditedId = original.Id, CaseId = original.CaseId,
                        EmployeeId = original.EmployeeId, Date = original.Date, DayOrder = original.DayOrder, Description = original.Description,
                        Duration = original.Duration, HourFee = original.HourFee, RateFactor = original.RateFactor, ClientFactor = original.ClientFactor,
                        Amount = -original.Amount, VatPercentage = original.VatPercentage, OfficeCostsPercentage = original.OfficeCostsPercentage,
                        Distance = -original.Distance, TravelingCostPerKm = original.TravelingCostPerKm, IsCredited = true,
                    });
                }
                return result;
            }
            // The per-kilometre travelling cost from setting OfficeTravelingCost, 0.19 by default,
            // read once for all activities.
            decimal travelingCost = Configuration.Instance.GetSettingAsDecimal("OfficeTravelingCost", 0.19M);
            foreach (Guid id in concept.ActivityIds)
            {
                var activity = new Activity(id);
                // The case's fee policy sets the hour fee and the office costs; without a policy,
                // the office's percentage for the concept date is used.
                FeePolicy policy = FeePolicyCache.Instance.GetFeePolicyByCaseId(activity.CaseId);
                decimal clientFactor = ReadClientFactor("ActivityForClient", "Activity", id, concept.ClientId);
                // Without a policy, or on a policy that does not bill hours, the hour fee and so
                // the amount are 0.
                decimal hourFee = policy != null && policy.BillsHours ? policy.GetHourFee(activity.EmployeeId, activity.Date) : 0M;
                // Duration is in minutes. Example: hour fee 200, 90 minutes, rate factor 1 and
                // client factor 0.5 give 200 × 90 / 60 × 1 × 0.5 = 150.00, rounded away from zero
                // to cents. VAT is 0 on a no-VAT concept and otherwise the default rate on the
                // activity date; a cost per km is set only when there is a distance.
                result.Add(new InvoicedActivity
                {
                    InvoiceId = concept.Id, ActivityId = id, CaseId = activity.CaseId, EmployeeId = activity.EmployeeId,
                    Date = activity.Date, DayOrder = activity.DayOrder, Description = activity.Description, Duration = activity.Duration,
                    HourFee = hourFee, RateFactor = activity.Factor, ClientFactor = clientFactor,
                    Amount = Math.Round(hourFee * activity.Duration / 60M * activity.Factor * clientFactor, 2, MidpointRounding.AwayFromZero),
                    VatPercentage = concept.NoVat ? 0M : Vat.GetDefaultRate(activity.Date),
                    OfficeCostsPercentage = policy == null ? OfficeCosts.Instance.GetPercentage(concept.Date, Guid.Empty) : policy.GetOfficeCosts(concept.Date),
                    Distance = activity.Distance, TravelingCostPerKm = activity.Distance > 0 ? travelingCost : 0M,
                });
            }
            return result;
        }

        /// <summary>The disbursements of a concept as billed: the client's share, at the disbursement's VAT.</summary>
        internal static List<InvoicedDisbursement> ComposeInvoicedDisbursements(ConceptInvoice concept)
        {
            var result = new List<InvoicedDisbursement>();
            foreach (Guid id in concept.DisbursementIds)
            {
                // For a credit concept the ids are invoiced disbursements. Their amounts are
                // negated, and DebetInvoiceId keeps the debit invoice that WriteCreditPayments
                // pays back.
                if (!concept.IsDebet)
                {
                    var original = new InvoicedDisbursement(id);
                    result.Add(new InvoicedDisbursement
                    {
                        InvoiceId = concept.Id, DisbursementId = original.DisbursementId, CreditedId = original.Id, DebetInvoiceId = original.InvoiceId,
                        CaseId = original.CaseId, Date = original.Date, Description = original.Description, Amount = -original.Amount,
                        ClientFactor = original.ClientFactor, AmountInvoiced = -original.AmountInvoiced, VatPercentage = original.VatPercentage, IsCredited = true,
                    });
                    continue;
                }
                // A debit item keeps the full Amount and bills AmountInvoiced, the client's share
                // rounded to cents. Its DebetInvoiceId is the concept itself, and its VAT is 0 on
                // a no-VAT concept.
                var disbursement = new Disbursement(id);
                decimal clientFactor = ReadClientFactor("DisbursementForClient", "Disbursement", id, concept.ClientId);
                result.Add(new InvoicedDisbursement
                {
                    InvoiceId = concept.Id, DisbursementId = id, DebetInvoiceId = concept.Id, CaseId = disbursement.CaseId, Date = disbursement.Date,
                    Description = disbursement.Description, Amount = disbursement.Amount, ClientFactor = clientFactor,
                    AmountInvoiced = Math.Round(disbursement.Amount * clientFactor, 2, MidpointRounding.AwayFromZero),
                    VatPercentage = concept.NoVat ? 0M : disbursement.VatPercentage,
                });
            }
            return result;
        }

        /// <summary>
        /// Writes a final invoice made of a concept, in one transaction: header and totals, lines,
        /// billed activities and disbursements (their shares marked billed, or unbilled again when
        /// credited), settled retainers and retainers it bills, and the credit payments of a credit invoice.
        /// </summary>
        internal static void WriteFinalInvoice(FinalInvoice invoice, IList<Retainer> settledRetainers)
        {
            // Everything below runs inside Transactions.Run: the number claim, header, items,
            // retainers and payments.
            Transactions.Run(() =>
            {
                // An existing number is kept. Otherwise one is generated and claimed, and it stays
                // empty for non-automatic numbering.
                if (string.IsNullOrEmpty(invoice.Number))
                    invoice.Number = GenerateAndClaimNumber(invoice);
                invoice.SaveHeader();
                // Clears the items stored under the invoice id before the current lines and billed
                // items are saved.
                ConceptInvoice.DeleteItems(invoice.Id);
                foreach (InvoiceLine line in invoice.GetAllLines())
                {
                    line.InvoiceId = invoice.Id;
                    line.Save();
                }
                foreach (InvoicedActivity activity in invoice.InvoicedActivities)
                {
                    activity.InvoiceId = invoice.Id;
                    activity.Save();
                    // A credit item marks the invoiced item it credits, which drops that item from
                    // the NonCredited lists.
                    if (activity.CreditedId != Guid.Empty)
                        SetColumn("InvoicedActivities", activity.CreditedId, "IsCredited", true);
                    // A debit item marks the client's share billed; a credit item makes the share
                    // unbilled again so that it can be billed anew.
                    SetShareBilled("Activities", "ActivityForClient", "Activity", activity.ActivityId, invoice.ClientId, activity.CreditedId == Guid.Empty);
                }
                foreach (InvoicedDisbursement disbursement in invoice.InvoicedDisbursements)
                {
                    disbursement.InvoiceId = invoice.Id;
                    disbursement.Save();
                    if (disbursement.CreditedId != Guid.Empty)
                        SetColumn("InvoicedDisbursements", disbursement.CreditedId, "IsCredited", true);
                    SetShareBilled("Disbursements", "DisbursementForClient", "Disbursement", disbursement.DisbursementId, invoice.ClientId, disbursement.CreditedId == Guid.Empty);
                }
                // Each line that settles a retainer lowers what is left of it, never below 0. With
                // 500 left, a line of -200 leaves 300 and a line of -600 leaves 0. First throws
                // when the retainer is not among settledRetainers.
                foreach (InvoiceLine line in invoice.GetAllLines().Where(l => l.RetainerId != Guid.Empty))
                {
                    Retainer retainer = settledRetainers.First(r => r.Id == line.RetainerId);
                    retainer.AmountLeft = Math.Max(0M, retainer.AmountLeft + line.AmountInclVat);
                    retainer.Save();
                }
                if (invoice.IsDebet)
                {
                    // A debit invoice creates a new retainer for each positive retainer turnover,
                    // with office costs and VAT included. Example: 1000 plus 50 office costs at
                    // 0.21 is 1050 + 220.50 = 1270.50, all of it still left.
                    foreach (FixedTurnover fixedTurnover in invoice.GetAllFixedTurnovers().Where(ft => ft.Type == TurnoverType.Retainer && ft.Amount > 0))
                    {
                        decimal exclVat = fixedTurnover.Amount + fixedTurnover.OfficeCostsAmount;
                        decimal amount = exclVat + Math.Round(exclVat * fixedTurnover.VatPercentage, 2, MidpointRounding.AwayFromZero);
                        new Retainer
                        {
                            ClientId = invoice.ClientId, CaseId = fixedTurnover.CaseId, CompanyId = invoice.CompanyId, EmployeeId = invoice.EmployeeId,
                            InvoiceId = invoice.Id, Date = invoice.Date, Amount = amount, AmountLeft = amount,
                            VatPercentage = fixedTurnover.VatPercentage, OfficeCostPercentage = fixedTurnover.OfficeCostsPercentage,
                        }.Save();
                    }
                }
                else
                {
                    // A credit invoice instead pays the invoices it credits.
                    WriteCreditPayments(invoice);
                }
                // Runs last, inside the transaction, so the credit payments just written count
                // towards the credit invoice's paid state.
                UpdatePaymentState(invoice.Id);
            });
        }

        /// <summary>
        /// Pays each credited invoice with the part of the credit invoice that credits it (VAT
        /// included), and the credit invoice with the same amounts back, so both end up settled.
        /// </summary>
        private static void WriteCreditPayments(FinalInvoice credit)
        {
            // Maps each credited debit invoice to the amount paid on it, VAT included.
            var credited = new Dictionary<Guid, decimal>();
            if (credit.CreditedInvoiceId != Guid.Empty)
            {
                // Crediting a whole invoice pays it the credit's total with the sign turned: a
                // credit total of -242.00 pays 242.00.
                credited[credit.CreditedInvoiceId] = -credit.TotalAmount;
            }
            else
            {
                // Otherwise each credited item pays the debit invoice it came from, summed per
                // invoice with VAT rounded per item. Activities find that invoice through the
                // invoiced activity they credit.
                foreach (FixedTurnover fixedTurnover in credit.GetAllFixedTurnovers().Where(ft => ft.DebetInvoiceId != Guid.Empty))
                    credited.AddToSum(fixedTurnover.DebetInvoiceId, -WithVat(fixedTurnover.Amount + fixedTurnover.OfficeCostsAmount, fixedTurnover.VatPercentage));
                foreach (InvoicedActivity activity in credit.InvoicedActivities.Where(a => a.CreditedId != Guid.Empty))
                    credited.AddToSum(new InvoicedActivity(activity.CreditedId).InvoiceId, -WithVat(activity.Amount + activity.OfficeCostsAmount + activity.TravelingCosts, activity.VatPercentage));
                foreach (InvoicedDisbursement disbursement in credit.InvoicedDisbursements.Where(d => d.DebetInvoiceId != Guid.Empty))
                    credited.AddToSum(disbursement.DebetInvoiceId, -WithVat(disbursement.AmountInvoiced, disbursement.VatPercentage));
            }
            // Invoices whose credited parts add up to 0 get no payments.
            foreach (var pair in credited.Where(p => p.Value != 0))
            {
                // Each amount is written twice with type Credit: once on the credited invoice, and
                // once with the opposite sign on the credit invoice. Each payment points at the
                // other invoice through CreditInvoiceId.
                new Payment { InvoiceId = pair.Key, Date = credit.Date, Amount = pair.Value, Type = PaymentType.Credit, CreditInvoiceId = credit.Id }.Save();
                new Payment { InvoiceId = credit.Id, Date = credit.Date, Amount = -pair.Value, Type = PaymentType.Credit, CreditInvoiceId = pair.Key }.Save();
            }
        }

        /// <summary>
        /// VAT is rounded to cents, away from zero, before it is added: 10.05 at 0.21 is 10.05 +
        /// 2.11 = 12.16.
        /// </summary>
        private static decimal WithVat(decimal amount, decimal vat) => amount + Math.Round(amount * vat, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Field names are prefixed with the table name, and the row's LastModifiedTime is updated
        /// along with the field.
        /// </summary>
        private static void SetColumn(string table, Guid id, string field, object value)
        {
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = table;
                cmd.AddValue(table + field, value);
                cmd.AddValue(table + "LastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere(table + "GUID", id);
                cmd.Execute();
            }
        }

        /// <summary>Marks the client's share of an activity or disbursement billed (or not), and the item's billed fraction.</summary>
        private static void SetShareBilled(string table, string shareTable, string item, Guid itemId, Guid clientId, bool billed)
        {
            // Items not linked to an activity or disbursement have nothing to mark.
            if (itemId == Guid.Empty) return;
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = shareTable;
                cmd.AddValue(shareTable + "IsBilled", billed);
                cmd.Where.AddWhere(shareTable + item + "GUID", itemId);
                cmd.Where.AddWhere(shareTable + "ClientGUID", clientId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Execute();
            }
            decimal fraction;
            // After the update, the item's billed fraction is recomputed from all of its client
            // shares.
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = shareTable;
                cmd.AddField(shareTable + "Percentage");
                cmd.AddField(shareTable + "IsBilled");
                cmd.Where.AddWhere(shareTable + item + "GUID", itemId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Execute();
                decimal total = 0M, billedPart = 0M;
                int rows = 0;
                while (cmd.Read())
                {
                    rows++;
                    decimal percentage = cmd.GetDecimal(shareTable + "Percentage");
                    total += percentage;
                    if (cmd.GetBoolean(shareTable + "IsBilled")) billedPart += percentage;
                }
                // Without share rows the fraction follows billed (1 or 0). If every percentage is
                // 0, it is the number of billed rows over all rows; otherwise it is the billed
                // percentage over the total, capped at 1. Example: shares of 0.6 and 0.4 with the
                // 0.6 billed give 0.6.
                fraction = rows == 0 ? (billed ? 1M : 0M) : total == 0 ? billedPart / rows : Math.Min(1M, billedPart / total);
            }
            // Stored in the item's IsBilled column, which GetMessageForMissingHourFees compares
            // with 0.995.
            SetColumn(table, itemId, "IsBilled", fraction);
        }

        #endregion

        #region Payments

        /// <summary>
        /// The sum of the invoice's payments that are not deleted.
        /// </summary>
        internal static decimal GetPaymentsTotal(Guid invoiceId)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Payments";
                cmd.AddSum("PaymentsAmount");
                cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                cmd.Where.AddWhere("PaymentsIsDeleted", false);
                cmd.Execute();
                return cmd.ReadScalarAsDecimal();
            }
        }

        /// <summary>
        /// Stores what is paid on the invoice from its payments: the amount, the date of the last
        /// payment, paid in full (within half a cent), written off, credited.
        /// </summary>
        public static void UpdatePaymentState(Guid invoiceId)
        {
            // An empty id has no invoice to update.
            if (invoiceId == Guid.Empty) return;
            List<Payment> payments = EntityRows.Read<Payment>("Payments", cmd =>
            {
                cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                cmd.Where.AddWhere("PaymentsIsDeleted", false);
            });
            decimal total;
            bool isDebet;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesTotal");
                cmd.AddField("InvoicesIsDebet");
                cmd.Where.AddWhere("InvoicesGUID", invoiceId);
                cmd.Execute();
                // An invoice that cannot be read is left untouched.
                if (!cmd.Read()) return;
                total = cmd.GetDecimal("InvoicesTotal");
                isDebet = cmd.GetBoolean("InvoicesIsDebet");
            }
            // Every payment type counts towards the paid amount, credit and uncollectible payments
            // included.
            decimal paid = payments.Sum(p => p.Amount);
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddValue("InvoicesAmountPaid", paid);
                // The invoice is paid in full when the paid amount is within half a cent of the
                // total: against 121.00, a payment of 120.996 counts as paid and 120.99 does not.
                cmd.AddValue("InvoicesIsPaid", Math.Abs(total - paid) < 0.005M ? 1 : 0);
                // Without payments, no last payment date is stored.
                cmd.AddValue("InvoicesLastPaymentDate", payments.Count == 0 ? (object)null : payments.Max(p => p.Date));
                cmd.AddValue("InvoicesIsUncollectable", payments.Any(p => p.Type == PaymentType.Uncollectible));
                // Only a debit invoice with a Credit payment counts as credited; the credit
                // invoice gets such payments too but is never marked.
                cmd.AddValue("InvoicesIsCredited", isDebet && payments.Any(p => p.Type == PaymentType.Credit));
                cmd.AddValue("InvoicesLastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere("InvoicesGUID", invoiceId);
                cmd.Execute();
            }
            // The payments have changed, so the cached visible payments are dropped and the change
            // listeners of Invoices are notified.
            _visiblePaymentsByInvoiceId = null;
            DataChangedEventListener.Instance.Raise("Invoices", Norlania.DataAccess.AbstractClasses.DataChangedEventArgs.DataAction.Edit, invoiceId);
        }

        /// <summary>Forgets the payments shown on invoices, so they are read again.</summary>
        public static void InitializeVisiblePaymentsByInvoiceIdCache()
        {
            _visiblePaymentsByInvoiceId = null;
        }

        /// <summary>The payments of the type entered with the invoice to be shown on it as already received.</summary>
        public static IList<Payment> GetVisibleOnInvoicePayments(Guid invoiceId, PaymentType paymentType)
        {
            // All visible payments of the invoice are read once, ordered by date, and cached; each
            // call then filters them by type.
            var cache = _visiblePaymentsByInvoiceId ?? new Dictionary<Guid, List<Payment>>();
            if (!cache.TryGetValue(invoiceId, out List<Payment> payments))
            {
                payments = EntityRows.Read<Payment>("Payments", cmd =>
                {
                    cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                    cmd.Where.AddWhere("PaymentsIsVisibleOnInvoice", true);
                    cmd.Where.AddWhere("PaymentsIsDeleted", false);
                    cmd.AddOrderByField("PaymentsDate");
                });
                cache[invoiceId] = payments;
            }
            // The cache is stored back only here, so a newly created dictionary is kept for later
            // calls.
            _visiblePaymentsByInvoiceId = cache;
            return payments.Where(p => p.Type == paymentType).ToList();
        }

        #endregion

        /// <summary>
        /// A new number for an invoice made final without one, when numbers are given
        /// automatically (monthly or not); empty for other numbering methods.
        /// </summary>
        private static string GenerateAndClaimNumber(FinalInvoice invoice)
        {
            // Only Automatic and MonthlyIncreaseNumbering produce numbers here.
            Configuration.NumberMethod method = Configuration.Instance.InvoiceNumberMethod;
            if (method != Configuration.NumberMethod.Automatic && method != Configuration.NumberMethod.MonthlyIncreaseNumbering)
                return string.Empty;
            // Generating and claiming a number is retried up to ten times while the claim fails;
            // after that an exception is thrown.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                string number = NumberGenerator.Instance.GenerateNewInvoiceNumber(invoice.Date, invoice.EmployeeId, invoice.CompanyId);
                if (NumberGenerator.Instance.ClaimInvoiceNumber(number, invoice.Id))
                    return number;
            }
            throw new UriosException("No invoice number could be claimed.", "Er kon geen declaratienummer worden vastgelegd.");
        }

        /// <summary>Releases the invoice number claimed for an invoice that did not become final.</summary>
        public static void RemoveClaimedNumber(Guid invoiceId) => NumberGenerator.Instance.ReleaseInvoiceNumber(invoiceId);
    }
}
