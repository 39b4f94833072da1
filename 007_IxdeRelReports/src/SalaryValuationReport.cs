/*
 * Builds monthly totals of minutes and euro values for a salary valuation report, keyed by case
 * owner and worker, from several groups of activities read from the database. ReadAllDataBlocks
 * first loads the pro deo flags per case and client. It then runs one reader per group of hours,
 * and each reader sends its rows through AddToAllDataBlocks, which finds or creates the block for
 * the row's year, month, case owner and worker and adds to one bucket of it. Every reader filters
 * on _period, so it must hold the report period before ReadAllDataBlocks runs. Derived reports
 * total the buckets over any set of blocks with GetDurationAndValueSumFromBlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using CaseType = UriosCommon.DatabaseLayer.Enumerations.CaseType;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Abstract base that gathers the raw hour data; derived reports pick and total blocks from
    /// AllDataBlocks.
    /// </summary>
    public abstract class SalaryValuationReport : ManagementReportAbstract
    {
        /// <summary>
        /// Optional money question giving the hourly rate that AddFixedFeeActivities uses to value
        /// fixed-price and subscription hours, which carry no billed amount of their own.
        /// </summary>
        public ReportQuestion<decimal> FixedFeeRate = new ReportQuestion<decimal>
        {
            Question = "Indicatief uurtarief vaste prijs en abonnementen",
            QuestionType = QuestionTypeEnum.Money,
            IsRequiredParameter = false
        };

        /// <summary>
        /// Optional money question giving the hourly rate that AddBillableActivities uses for
        /// unbilled hours whose case and client pair is flagged pro deo.
        /// </summary>
        public ReportQuestion<decimal> ProDeoRate = new ReportQuestion<decimal>
        {
            Question = "Indicatief uurtarief voor toevoegingen",
            QuestionType = QuestionTypeEnum.Money,
            IsRequiredParameter = false
        };

        protected Period _period;

        /// <summary>
        /// Filled by ReadIsProDeoByCaseAndClientIdDictionary and looked up by case id first, then
        /// client id.
        /// </summary>
        protected MatrixDictionary<Guid, Guid, Trivalent> _isProDeoByCaseAndClientId;

        /// <summary>
        /// Holds at most one block per year, month, case owner and worker, because
        /// AddToAllDataBlocks reuses a matching block before creating a new one.
        /// </summary>
        protected List<DataBlock> AllDataBlocks = new List<DataBlock>();

        /// <summary>
        /// Accumulator for one month, one case owner and one worker, with one DurationAndValue
        /// bucket per kind of hour.
        /// </summary>
        protected class DataBlock
        {
            /// <summary>
            /// Selects a bucket in GetDurationAndValueByType; Total is not stored but is computed
            /// from the eight real buckets.
            /// </summary>
            public enum HourType
            {
                Total,
                PerHourBilled,
                PerHourBillable,
                FixedFeeHours,
                InsolvencyBillable,
                InsolvencyNotBillable,
                InternalCases,
                CancelledHours,
                ProDeo,
            }

            public Guid CaseOwnerEmployeeId;
            public Guid WorkerEmployeeId;
            public int Year;
            public int Month;
            /// <summary>
            /// Recomputed on every read by summing the eight buckets, so it always reflects later
            /// Add calls.
            /// </summary>
            public int TotalDurationInMinutes => GetAllDurationAndValue().Sum(data => data.DurationInMinutes);
            public decimal TotalValueInEuros => GetAllDurationAndValue().Sum(data => data.ValueInEuros);

            public DurationAndValue PerHourBilled = new DurationAndValue();
            public DurationAndValue PerHourBillable = new DurationAndValue();
            public DurationAndValue FixedFeeHours = new DurationAndValue();
            public DurationAndValue InsolvencyBillable = new DurationAndValue();
            public DurationAndValue InsolvencyNotBillable = new DurationAndValue();
            public DurationAndValue InternalCases = new DurationAndValue();
            public DurationAndValue CancelledHours = new DurationAndValue();
            public DurationAndValue ProDeoHours = new DurationAndValue();

            /// <summary>
            /// Returns the live bucket object for the stored types, so calling Add on the result
            /// changes this block. For Total it returns a new object, so adding to that result
            /// leaves the block unchanged.
            /// </summary>
            public DurationAndValue GetDurationAndValueByType(HourType type)
            {
                switch(type)
                {
                    case HourType.PerHourBilled: return PerHourBilled;
                    case HourType.PerHourBillable: return PerHourBillable;
                    case HourType.FixedFeeHours: return FixedFeeHours;
                    case HourType.InsolvencyBillable: return InsolvencyBillable;
                    case HourType.InsolvencyNotBillable: return InsolvencyNotBillable;
                    case HourType.InternalCases: return InternalCases;
                    case HourType.CancelledHours: return CancelledHours;
                    case HourType.ProDeo: return ProDeoHours;
                    case HourType.Total: return new DurationAndValue { DurationInMinutes = TotalDurationInMinutes, ValueInEuros = TotalValueInEuros}; 
                    // Reached only for an integer cast to HourType that matches no listed value.
                    default: throw new ArgumentException();
                }
            }

            /// <summary>
            /// Lists the eight stored buckets that feed both totals; a new bucket must be added
            /// here as well as in the switch to be counted in Total.
            /// </summary>
            private IEnumerable<DurationAndValue> GetAllDurationAndValue()
            {
                yield return PerHourBilled;
                yield return PerHourBillable;
                yield return FixedFeeHours;
                yield return InsolvencyBillable;
                yield return InsolvencyNotBillable;
                yield return InternalCases;
                yield return CancelledHours;
                yield return ProDeoHours;
            }
        }

        /// <summary>
        /// Mutable pair of minutes and euros that the readers accumulate into.
        /// </summary>
        protected class DurationAndValue
        {
            public int DurationInMinutes { get; set; }
            public decimal ValueInEuros { get; set; }

            /// <summary>
            /// Decimal division keeps fractions, so 90 minutes gives 1.5 hours rather than 1.
            /// </summary>
            public decimal DurationInHours => DurationInMinutes / 60m;

            /// <summary>
            /// Adds in place and returns this, which lets GetDurationAndValueSumFromBlocks fold
            /// buckets into a single result.
            /// </summary>
            public DurationAndValue Add(DurationAndValue durationAndValue)
            {
                Add(durationAndValue.DurationInMinutes, durationAndValue.ValueInEuros);

                return this;
            }

            public DurationAndValue Add(int minutes, decimal euros)
            {
                DurationInMinutes += minutes;
                ValueInEuros += euros;

                return this;
            }
        }

        /// <summary>
        /// Routes one row into the block for its month and employees. The search is linear over
        /// AllDataBlocks, and a new block is created on a miss. For example, two rows dated in the
        /// same month for the same case owner and worker land in one block and their minutes add
        /// up.
        /// </summary>
        private void AddToAllDataBlocks(DataBlock.HourType hourType, DateTime date, Guid caseEmployeeId, Guid activityEmployeeId, int duration, decimal amount)
        {
            var b = AllDataBlocks.FirstOrDefault(block => block.Year == date.Year && 
                                                          block.Month == date.Month && 
                                                          block.CaseOwnerEmployeeId == caseEmployeeId && 
                                                          block.WorkerEmployeeId == activityEmployeeId);
            if (b == null)
            {
                b = new DataBlock
                {
                    Year = date.Year,
                    Month = date.Month,
                    CaseOwnerEmployeeId = caseEmployeeId,
                    WorkerEmployeeId = activityEmployeeId
                };

                AllDataBlocks.Add(b);
            }

            // GetDurationAndValueByType returns the stored bucket itself here, so the Add changes
            // the block in AllDataBlocks.
            b.GetDurationAndValueByType(hourType).Add(duration, amount);
        }

        /// <summary>
        /// The pro deo lookup must be loaded first because AddBillableActivities reads it for each
        /// row. The order of the other readers only decides the order in which new blocks are
        /// appended. Calling this twice adds everything again to the existing blocks.
        /// </summary>
        protected void ReadAllDataBlocks()
        {
            ReadIsProDeoByCaseAndClientIdDictionary();
            
            AddRequestedInsolvencyActivities();
            AddPerHourBilledActivities();
            AddBillableActivities();
            AddOpenInsolvencyActivities();
            AddFixedFeeActivities();
            AddCancelledActivities();
            AddInternalCaseActivities();
        }

        private void ReadIsProDeoByCaseAndClientIdDictionary()
        {
            // Starts a fresh lookup on each call, so flags from an earlier run do not carry over.
            _isProDeoByCaseAndClientId = new MatrixDictionary<Guid, Guid, Trivalent>();

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "CaseForClient";

                select.AddField("CaseForClientClientGUID");
                select.AddField("CaseForClientCaseGUID");
                select.AddField("CaseForClientPercentage");
                select.AddField("CaseForClientProDeo");
                
                select.Where.AddWhere("CaseForClientIsDeleted", false);

                select.Execute();

                while (select.Read())
                {
                    var caseId = select.GetGuid("CaseForClientCaseGUID");
                    var clientId = select.GetGuid("CaseForClientClientGUID");
                    var proDeo = select.GetTrivalent("CaseForClientProDeo");
                    
                    _isProDeoByCaseAndClientId.Put(caseId, clientId, proDeo);
                }
            }
        }

        /// <summary>
        /// Counts hours on retainer requests that overlap the period as billable insolvency hours,
        /// valued at the hourly rate found in the request's group totals. Only activities dated
        /// inside the period are taken.
        /// </summary>
        private void AddRequestedInsolvencyActivities()
        {
            // An activity reached through more than one overlapping request is counted only once,
            // at its first occurrence.
            var addedActivityIds = new HashSet<Guid>();

            var retainerRequests = new RecofaRetainerRequestList();
            retainerRequests.ReadList(new RecofaRetainerRequestFilter
            {
                OverlapsWithPeriod = _period
            });

            foreach (RecofaRetainerRequest retainerRequest in retainerRequests)
            {
                foreach (var activity in retainerRequest.Activities.Where(act => _period.Contains(act.Date)))
                {
                    if(!addedActivityIds.Contains(activity.Id))
                    {
                        addedActivityIds.Add(activity.Id);

                        // Single throws unless exactly one group total matches the activity's
                        // employee and date, so an activity must fall in exactly one group period
                        // for its employee.
                        RecofaRequest.GroupTotals totals =
                            retainerRequest.ListOfGroupTotals.Where(group => group.Employee.Id == activity.EmployeeId && group.Period.Contains(activity.Date)).Single();

                        var caseEmployeeId = retainerRequest.Case.EmployeeId;
                        var activityEmployeeId = activity.EmployeeId;
                        // Rate times hours; for example a rate of 120 and 45 minutes gives 120 ×
                        // 45 / 60 = 90 euros.
                        var amount = totals.HourRate * activity.Duration / 60m;
                        var duration = activity.Duration;
                        var date = activity.Date;

                        AddToAllDataBlocks(DataBlock.HourType.InsolvencyBillable, date, caseEmployeeId, activityEmployeeId, duration, amount);
                    }
                }
            }
        }

        /// <summary>
        /// Values open insolvency hours against the estate amount available per case. Each case's
        /// amounts are summed in date order, and once the running total passes the available
        /// amount, later rows are counted as not billable with zero value. Rows dated before the
        /// period only use up the budget and are not added.
        /// </summary>
        private void AddOpenInsolvencyActivities()
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");

                select.AddField("CasesGUID");
                select.AddField("CasesBeschikbaarBoedelactief");
                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("ActivitiesLawyerGUID");
                select.AddField("ActivitiesDate");

                // Grouping on the selected fields gives one row per case, available amount,
                // lawyers and date, with the minutes summed.
                select.AddGroupByFields();
                select.AddSum("ActivitiesDuration");

                select.Where.AddWhere("CasesType", (int)CaseType.Insolvency);
                select.Where.AddWhere("CasesIsDeleted", false);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("ActivitiesIsCanceled", false);
                select.Where.AddWhere("ActivitiesInsolvencyStatus", new List<int> {
                    (int)InsolvencyStatus.ToBeBilledFromEstate,
                    (int)InsolvencyStatus.ToBeBilledProDeo
                });
                // There is no lower date bound, so earlier activities are read and count toward
                // the running total for the case.
                select.Where.AddWhere("ActivitiesDate", _period.EndDate, DbFieldComparer.SmallerThanEqualTo);

                // The ordering by case and then date is needed for the running total: the loop
                // resets it only when the case id changes.
                select.AddOrderByField("CasesGUID");
                select.AddOrderByField("ActivitiesDate");

                select.Execute();

                decimal totalAmountForCase = 0;
                Guid currentCaseId = Guid.Empty;

                while (select.Read())
                {
                    var caseId = select.GetGuid("CasesGUID");
                    var caseEmployeeId = select.GetGuid("CasesDefaultLawyerGUID");
                    var activityEmployeeId = select.GetGuid("ActivitiesLawyerGUID");
                    var casesBeschikbaarBoedelactief = select.GetDecimal("CasesBeschikbaarBoedelactief");
                    var activitiesDate = select.GetDateTime("ActivitiesDate");
                    var duration = select.GetInteger("SumOfActivitiesDuration");

                    // Starts a new running total whenever the case changes; this relies on the
                    // rows of one case arriving together.
                    if (caseId != currentCaseId)
                    {
                        totalAmountForCase = 0;
                        currentCaseId = caseId;
                    }

                    // Worked example: with 1000 available and row amounts 600, 300 and 200, the
                    // running totals are 600, 900 and 1100, so the first two rows are billable and
                    // the third is not billable.
                    decimal amount = RecofaTools.CalculateHourRate(caseEmployeeId, activityEmployeeId, activitiesDate) * decimal.Divide(duration, 60);
                    totalAmountForCase += amount;

                    // Rows before the period start have already been added to totalAmountForCase
                    // above, so they reduce what remains for rows inside the period.
                    if(activitiesDate >= _period.StartDate)
                    {
                        // The comparison is strict, so a running total exactly equal to the
                        // available amount still counts as billable.
                        if(totalAmountForCase > casesBeschikbaarBoedelactief)
                        {
                            AddToAllDataBlocks(DataBlock.HourType.InsolvencyNotBillable,
                                activitiesDate, caseEmployeeId, activityEmployeeId, duration, 0);
                        }
                        else
                        {
                            AddToAllDataBlocks(DataBlock.HourType.InsolvencyBillable,
                                activitiesDate, caseEmployeeId, activityEmployeeId, duration, amount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts invoiced hours with a positive hourly rate on final, non-deleted debit invoices,
        /// using the summed invoiced amount as the value.
        /// </summary>
        private void AddPerHourBilledActivities()
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "InvoicedActivities";
                select.AddInnerJoin("Invoices", "InvoicedActivitiesInvoiceGUID", "InvoicesGUID");
                select.AddInnerJoin("Cases", "InvoicedActivitiesCaseGUID", "CasesGUID");

                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("InvoicedActivitiesEmployeeGUID");
                select.AddField("InvoicedActivitiesDate");
                select.AddField("InvoicedActivitiesClientFactor");

                select.AddGroupByFields();
                select.AddSum("InvoicedActivitiesAmount");
                select.AddSum("InvoicedActivitiesDuration");

                select.Where.AddWhereWithinPeriod("InvoicedActivitiesDate", _period);
                select.Where.AddWhere("InvoicedActivitiesHourlyRate", 0.0m, DbFieldComparer.GreaterThan);
                select.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
                select.Where.AddWhere("InvoicedActivitiesIsCredited", false);
                select.Where.AddWhere("InvoicesIsDebet", true);
                select.Where.AddWhere("InvoicesIsConcept", false);
                select.Where.AddWhere("InvoicesIsDeleted", false);

                select.Execute();

                while (select.Read())
                {
                    var caseEmployeeId = select.GetGuid("CasesDefaultLawyerGUID");
                    var activityEmployeeId = select.GetGuid("InvoicedActivitiesEmployeeGUID");
                    var date = select.GetDateTime("InvoicedActivitiesDate");
                    var clientFactor = select.GetDecimal("InvoicedActivitiesClientFactor");
                    var duration = select.GetInteger("SumOfInvoicedActivitiesDuration");
                    var amount = select.GetDecimal("SumOfInvoicedActivitiesAmount");

                    // Scales the minutes by the client's share and truncates toward zero; for
                    // example a factor of 0.5 on 75 minutes gives 37. The amount is already a
                    // summed invoiced figure and is not scaled.
                    duration = (int)(clientFactor * duration);

                    AddToAllDataBlocks(DataBlock.HourType.PerHourBilled, date, caseEmployeeId, activityEmployeeId, duration, amount);
                }
            }
        }

        /// <summary>
        /// Counts unbilled hours on normal cases. Pro deo client shares are valued at ProDeoRate,
        /// and other shares are valued through the case fee policy when it is hour based.
        /// </summary>
        private void AddBillableActivities()
        {
            var feePolicyCache = FeePolicyCache.Instance;

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");
                // The join yields one row per activity and client share, so an activity split
                // between clients gives several rows, each scaled by its own percentage.
                select.AddInnerJoin("ActivityForClient", "ActivityForClientActivityGUID", "ActivitiesGUID");
                
                select.AddField("CasesFeePolicyGUID");
                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("ActivitiesLawyerGUID");
                select.AddField("ActivitiesCaseGUID");
                select.AddField("ActivitiesDate");
                select.AddField("ActivitiesDuration");
                select.AddField("ActivitiesRateFactor");
                select.AddField("ActivityForClientPercentage");
                select.AddField("ActivityForClientClientGUID");
                
                select.Where.AddWhereWithinPeriod("ActivitiesDate", _period);
                
                select.Where.AddWhere("CasesType", CaseType.Normal);
                select.Where.AddWhere("ActivityForClientIsBilled", false);
                select.Where.AddWhere("ActivitiesIsCanceled", false);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("CasesIsDeleted", false);
                select.Where.AddWhere("ActivityForClientPercentage", 0.0m, DbFieldComparer.GreaterThan);

                select.Execute();

                while (select.Read())
                {
                    var caseId = select.GetGuid("ActivitiesCaseGUID");
                    var clientId = select.GetGuid("ActivityForClientClientGUID");
                    var caseEmployeeId = select.GetGuid("CasesDefaultLawyerGUID");
                    var activityEmployeeId = select.GetGuid("ActivitiesLawyerGUID");
                    var feePolicyId = select.GetGuid("CasesFeePolicyGUID");
                    var date = select.GetDateTime("ActivitiesDate");
                    var duration = select.GetInteger("ActivitiesDuration");
                    var rateFactor = select.GetDecimal("ActivitiesRateFactor");
                    var clientFactor = select.GetDecimal("ActivityForClientPercentage");
                    // Looks up the flag for this case and client pair loaded by
                    // ReadIsProDeoByCaseAndClientIdDictionary.
                    var isProDeo = _isProDeoByCaseAndClientId.Get(caseId, clientId);

                    // Truncating cast; for example a 0.5 share of 75 minutes gives 37 minutes.
                    duration = (int)(clientFactor * duration);

                    // Only Trivalent.True takes the pro deo route; every other value falls through
                    // to the fee policy check.
                    if (isProDeo == Trivalent.True)
                    {
                        // Decimal rate times minutes divided by 60; for example a rate of 80 and
                        // 30 minutes gives 40 euros.
                        decimal amount = ProDeoRate.TypedAnswer * duration / 60;

                        AddToAllDataBlocks(DataBlock.HourType.ProDeo, date, caseEmployeeId, activityEmployeeId, duration, amount);
                    }
                    else
                    {
                        // Rows whose case fee policy is not hour based add nothing here.
                        if (feePolicyCache.GetFeePolicyById(feePolicyId).Type.IsHourFeeBased)
                        {
                            decimal amount = feePolicyCache.CalculateBillableAmount(
                                feePolicyId, activityEmployeeId, date, duration, rateFactor, true);

                            AddToAllDataBlocks(DataBlock.HourType.PerHourBillable, date, caseEmployeeId, activityEmployeeId, duration, amount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts hours on normal cases whose fee policy is fixed price or one of the subscription
        /// types, valued at FixedFeeRate per hour.
        /// </summary>
        private void AddFixedFeeActivities()
        {
            // Builds the set of policy type integers passed to the FeePoliciesType filter: fixed
            // price plus each subscription type.
            var feePolicyTypes = new List<int>();
            feePolicyTypes.Add(FeePolicyType.FixedPrice.IntegerValue);
            feePolicyTypes.AddRange(FeePolicyType.Subscriptions.Select(policy => policy.IntegerValue));

            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");
                select.AddInnerJoin("FeePolicies", "FeePoliciesGUID", "CasesFeePolicyGUID");

                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("FeePoliciesType");
                select.AddField("ActivitiesLawyerGUID");
                select.AddField("ActivitiesDate");

                select.AddGroupByFields();
                select.AddSum("ActivitiesDuration");

                select.Where.AddWhereWithinPeriod("ActivitiesDate", _period);
                select.Where.AddWhere("CasesType", CaseType.Normal);
                select.Where.AddWhere("FeePoliciesType", feePolicyTypes);
                select.Where.AddWhere("ActivitiesIsCanceled", false);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("CasesIsDeleted", false);

                select.Execute();

                while (select.Read())
                {
                    var caseEmployeeId = select.GetGuid("CasesDefaultLawyerGUID");
                    var activityEmployeeId = select.GetGuid("ActivitiesLawyerGUID");
                    var feePolicyType = select.GetInteger("FeePoliciesType");
                    var date = select.GetDateTime("ActivitiesDate");
                    var duration = select.GetInteger("SumOfActivitiesDuration");

                    // For example, a rate of 90 and 20 summed minutes gives 90 × 20 / 60 = 30
                    // euros.
                    decimal amount = FixedFeeRate.TypedAnswer * duration / 60;

                    AddToAllDataBlocks(DataBlock.HourType.FixedFeeHours, date, caseEmployeeId, activityEmployeeId, duration, amount);
                }
            }
        }

        /// <summary>
        /// Counts hours on internal cases at zero value. Cancellation is not filtered here, and
        /// AddCancelledActivities leaves out internal cases, so cancelled internal activities are
        /// counted here as internal hours rather than as cancelled hours.
        /// </summary>
        private void AddInternalCaseActivities()
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");

                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("ActivitiesLawyerGUID");
                select.AddField("ActivitiesDate");

                select.AddGroupByFields();
                select.AddSum("ActivitiesDuration");

                select.Where.AddWhereWithinPeriod("ActivitiesDate", _period);
                select.Where.AddWhere("CasesType", CaseType.Internal);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("CasesIsDeleted", false);
                
                select.Execute();

                while (select.Read())
                {
                    var caseEmployeeId = select.GetGuid("CasesDefaultLawyerGUID");
                    var activityEmployeeId = select.GetGuid("ActivitiesLawyerGUID");
                    var date = select.GetDateTime("ActivitiesDate");
                    var duration = select.GetInteger("SumOfActivitiesDuration");

                    AddToAllDataBlocks(DataBlock.HourType.InternalCases, date, caseEmployeeId, activityEmployeeId, duration, 0);
                }
            }
        }

        /// <summary>
        /// Counts cancelled hours on every case type except internal, at zero value, grouped per
        /// case owner, worker and date.
        /// </summary>
        private void AddCancelledActivities()
        {
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.AddInnerJoin("Cases", "CasesGUID", "ActivitiesCaseGUID");

                select.AddField("CasesDefaultLawyerGUID");
                select.AddField("ActivitiesLawyerGUID");
                select.AddField("ActivitiesDate");

                select.AddGroupByFields();
                select.AddSum("ActivitiesDuration");

                select.Where.AddWhereWithinPeriod("ActivitiesDate", _period);
                select.Where.AddWhere("ActivitiesIsCanceled", true);
                select.Where.AddWhere("CasesType", CaseType.Internal, DbFieldComparer.NotEqual);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                select.Where.AddWhere("CasesIsDeleted", false);

                select.Execute();

                while (select.Read())
                {
                    var caseEmployeeId = select.GetGuid("CasesDefaultLawyerGUID");
                    var activityEmployeeId = select.GetGuid("ActivitiesLawyerGUID");
                    var date = select.GetDateTime("ActivitiesDate");
                    var duration = select.GetInteger("SumOfActivitiesDuration");

                    AddToAllDataBlocks(DataBlock.HourType.CancelledHours, date, caseEmployeeId, activityEmployeeId, duration, 0);
                }
            }
        }

        /// <summary>
        /// Folds one bucket type over the given blocks into a new object, so the blocks are not
        /// changed. Total works here too because each block computes it fresh, and empty input
        /// gives zero minutes and zero euros.
        /// </summary>
        protected DurationAndValue GetDurationAndValueSumFromBlocks(IEnumerable<DataBlock> blocks, DataBlock.HourType blockType)
        {
            var result = new DurationAndValue();

            foreach (var block in blocks)
            {
                result.Add(block.GetDurationAndValueByType(blockType));
            }

            return result;
        }
    }
}
