using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// The Recofa guidelines for curators' fees: hour rate = the office's basic hour rate of the year
    /// times the employee's experience factor (times the case's boedelfactor through 2018).
    /// </summary>
    public static class RecofaTools
    {
        /// <summary>Office setting of a year's basic hour rate: key + year ("RecofaBasicHourRate2024"), entered by the office.</summary>
        public const string BasicHourRateKey = "RecofaBasicHourRate";

        /// <summary>Office setting of the boedelfactor by realised assets through 2018: "amount:factor" pairs, invariant, split by ';'.</summary>
        public const string BoedelfactorsKey = "RecofaBoedelfactors";

        /// <summary>The last day the boedelfactor applies to (the case screen's "t/m 2018").</summary>
        public static readonly DateTime LastBoedelfactorDate = new DateTime(2018, 12, 31);

        private const int FirstYear = 2002;

        private static readonly Dictionary<Guid, Employee> Employees = new Dictionary<Guid, Employee>();

        static RecofaTools()
        {
            DataChangedEventListener.Instance.RecofaFactorsChanged += (sender, e) => { lock (Employees) Employees.Clear(); };
        }

        /// <summary>The basic hour rate of a year; a year the office entered none for takes the latest earlier year's.</summary>
        public static decimal GetBasicHourRate(int year)
        {
            for (int y = year; y >= FirstYear; y--)
            {
                decimal rate = Configuration.Instance.GetSettingAsDecimal(BasicHourRateKey + y);
                if (rate > 0) return rate;
            }
            throw new UriosException("No Recofa basic hour rate up to " + year + ".",
                "Er is geen Recofa-basisuurtarief voor " + year + " ingevoerd. Vul het in bij het maken van een voorschotverzoek.");
        }

        /// <summary>The basic hour rate the office entered for exactly this year; 0 without one.</summary>
        public static decimal GetEnteredBasicHourRate(int year) => Configuration.Instance.GetSettingAsDecimal(BasicHourRateKey + year);

        public static void SetBasicHourRate(int year, decimal rate)
        {
            if (rate <= 0) throw new UriosException("Het basisuurtarief moet groter dan 0 zijn.");
            Configuration.Instance.SetOfficeSetting(BasicHourRateKey + year, rate);
        }

        /// <summary>
        /// The boedelfactor by the realised assets on a date: after 2018 always 1; before, the factor of
        /// the highest amount in the office's table not above the assets, 1 below every amount or without a table.
        /// </summary>
        public static decimal Boedelfactor(DateTime date, decimal gerealiseerdActief)
        {
            if (date.Date > LastBoedelfactorDate) return 1m;
            decimal factor = 1m, from = decimal.MinValue;
            foreach (string pair in Configuration.Instance.GetSettingAsString(BoedelfactorsKey).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(':');
                if (parts.Length == 2
                    && decimal.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount)
                    && decimal.TryParse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value)
                    && amount <= gerealiseerdActief && amount > from)
                {
                    from = amount;
                    factor = value;
                }
            }
            return factor;
        }

        /// <summary>
        /// The experience factor on a date of the employee who wrote the time; one without factors of
        /// his own works under the factor of the case's lawyer (the curator).
        /// </summary>
        public static decimal ExperienceFactor(Guid caseEmployeeId, Guid activityEmployeeId, DateTime date)
        {
            Employee worker = GetEmployee(activityEmployeeId);
            if (worker != null && worker.RecofaFactors.Count > 0) return worker.CalculateExperienceFactor(date);
            Employee curator = GetEmployee(caseEmployeeId);
            return curator?.CalculateExperienceFactor(date) ?? 1m;
        }

        /// <summary>Hour rate of time written on a date: basic hour rate of its year times the experience factor, in cents.</summary>
        public static decimal CalculateHourRate(Guid caseEmployeeId, Guid activityEmployeeId, DateTime date)
        {
            return Math.Round(GetBasicHourRate(date.Year) * ExperienceFactor(caseEmployeeId, activityEmployeeId, date), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>Hour rate in a request for the case: the hour rate times the case's boedelfactor through 2018.</summary>
        public static decimal CalculateHourRate(Case c, Guid activityEmployeeId, DateTime date)
        {
            decimal boedelfactor = date.Date <= LastBoedelfactorDate ? c.BoedelFactor : 1m;
            return Math.Round(CalculateHourRate(c.EmployeeId, activityEmployeeId, date) * boedelfactor, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>The next report number of a case and the day its period starts (after the last report, else the verdict date).</summary>
        public static RecofaReport NewReport(Case c)
        {
            RecofaReport last = ReadReports(c.Id).LastOrDefault();
            return new RecofaReport
            {
                CaseId = c.Id,
                Number = last == null ? 1 : last.Number + 1,
                BeginDate = last != null ? last.EndDate.AddDays(1) : NorlaniaTypeConverter.IsDateUnknown(c.DateOfVerdict) ? DateTime.Today : c.DateOfVerdict.Date,
                EndDate = DateTime.Today,
            };
        }

        /// <summary>Saves the report; open time of the case in its period becomes "op verslag".</summary>
        public static void SaveReport(RecofaReport report)
        {
            if (report.EndDate < report.BeginDate) throw new UriosException("De einddatum ligt voor de begindatum.");
            if (ReadReports(report.CaseId).Any(r => r.Id != report.Id && r.Number == report.Number))
                throw new UriosException("Er is al een verslag met nummer " + report.Number + ".");
            report.Save();
            foreach (Activity activity in ReadActivities(report.CaseId, report.BeginDate, report.EndDate).Where(a => a.InsolvencyStatus == ActivityInsolvencyStatus.None))
            {
                activity.InsolvencyStatus = ActivityInsolvencyStatus.ReflectionDrafted;
                activity.Save();
            }
        }

        /// <summary>
        /// Makes and saves the advance request over reports first to last of a case: their period, the
        /// salary of its time at the Recofa hour rates and 4% unspecified disbursements (setting
        /// OfficeDisbursementsCompensationMethod); that time becomes "verzocht".
        /// </summary>
        public static RecofaRetainerRequest CreateRetainerRequest(Case c, int firstReportNumber, int lastReportNumber)
        {
            List<RecofaReport> reports = ReadReports(c.Id).Where(r => r.Number >= firstReportNumber && r.Number <= lastReportNumber).ToList();
            if (reports.Count == 0) throw new UriosException("Er zijn geen verslagen met nummer " + firstReportNumber + " t/m " + lastReportNumber + ".");
            var request = new RecofaRetainerRequest
            {
                CaseId = c.Id,
                FirstReportNumber = firstReportNumber,
                LastReportNumber = lastReportNumber,
                BeginDate = reports.Min(r => r.BeginDate),
                EndDate = reports.Max(r => r.EndDate),
            };
            List<RecofaRequest.GroupTotals> groups = request.ListOfGroupTotals;
            request.TotalSalary = groups.Sum(g => g.Amount);
            decimal basis = Configuration.Instance.GetDisbursementsCompensationMethod == Configuration.DisbursementsCompensationMethod.RequestedSalaryWithProductivityAndClientsCirculation
                ? request.TotalSalary
                : groups.Sum(g => GetBasicHourRate(g.Period.StartDate.Year) * g.Duration / 60m);
            request.TotalDisbursements = Math.Round(basis * .04m, 2, MidpointRounding.AwayFromZero);
            request.Save();
            foreach (Activity activity in request.Activities.Where(a => a.InsolvencyStatus == ActivityInsolvencyStatus.None || a.InsolvencyStatus == ActivityInsolvencyStatus.ReflectionDrafted))
            {
                activity.InsolvencyStatus = ActivityInsolvencyStatus.Requested;
                activity.Save();
            }
            return request;
        }

        /// <summary>The case's reports by number.</summary>
        public static List<RecofaReport> ReadReports(Guid caseId)
        {
            return Entities.Lists.EntityRows.Read<RecofaReport>("RecofaReports", cmd =>
            {
                cmd.Where.AddWhere("RecofaReportsCaseGUID", caseId);
                cmd.Where.AddWhere("RecofaReportsIsDeleted", false);
                cmd.AddOrderByField("RecofaReportsNumber");
            });
        }

        /// <summary>The case's time in a period that counts for Recofa: not cancelled, not pro deo.</summary>
        internal static List<Activity> ReadActivities(Guid caseId, DateTime begin, DateTime end)
        {
            return Entities.Lists.EntityRows.Read<Activity>("Activities", cmd =>
            {
                cmd.Where.AddWhere("ActivitiesCaseGUID", caseId);
                cmd.Where.AddWhere("ActivitiesIsDeleted", false);
                cmd.Where.AddWhere("ActivitiesIsCanceled", false);
                cmd.Where.AddWhere("ActivitiesInsolvencyStatus", (int)ActivityInsolvencyStatus.Budget_Extra, DbFieldComparer.NotEqual);
                cmd.Where.AddWhere("ActivitiesDate", begin.Date, DbFieldComparer.GreaterThanOrEqual);
                cmd.Where.AddWhere("ActivitiesDate", end.Date, DbFieldComparer.LessThanOrEqual);
                cmd.AddOrderByField("ActivitiesDate");
            });
        }

        private static Employee GetEmployee(Guid id)
        {
            if (id == Guid.Empty) return null;
            lock (Employees)
            {
                if (!Employees.TryGetValue(id, out Employee employee))
                    Employees[id] = employee = new Employee(id);
                return employee;
            }
        }
    }
}
