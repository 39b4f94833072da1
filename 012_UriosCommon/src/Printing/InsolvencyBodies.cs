/*
 * Fills insolvency-case templates by looking up each key in a fixed order. InsolvencyBody resolves
 * office.* keys from the office settings, then case.*, curator.* and letter.date from the Case
 * that each subclass supplies. The two subclasses first answer the keys of their own document,
 * either a report or a salary-advance request, and pass every other key to the base. Their row
 * sets come back as InvoiceBody.FieldsBody rows, so a key that a row does not hold is still
 * answered by the body that made it. Setting RecofaReport or RetainerRequest is what switches a
 * body to another document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.Converters;
using Norlania.Library.Printing;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.Printing
{
    /// <summary>Fields of an insolvency case for its templates: case.*, office.* and curator.*.</summary>
    public abstract class InsolvencyBody : ITemplateBody
    {
        protected abstract Case Case { get; }

        protected static string Money(decimal amount) => TemplateValues.Money(amount);

        protected static string Hours(int minutes) => NorlaniaToStringConverter.MinutesToTwoDecimalClock(minutes);

        public virtual string GetValue(string key)
        {
            // The length check sends a bare "office." on to the case lookup instead of to the
            // settings, where it matches no case and yields null.
            if (key.StartsWith("office.") && key.Length > 7) return TemplateValues.OfficeSetting(key);
            Case c = Case;
            // Without a case, every key below yields null, letter.date included, even though that
            // one does not use the case.
            if (c == null) return null;
            switch (key)
            {
                case "case.number": return c.Number;
                case "case.name": return c.Name;
                case "case.insolvencynumber": return c.InsolvencyNumber;
                case "case.court": return c.Court;
                case "case.rechtercommissaris": return c.RechterCommissaris;
                case "case.verdictdate": return c.DateOfVerdict.DateToString();
                case "case.boedelactief": return Money(c.BoedelActief);
                // Always two decimals in the current culture's number format, e.g. 1.5 prints as
                // "1.50" (or "1,50").
                case "case.boedelfactor": return c.BoedelFactor.ToString("0.00");
                case "curator.name": return c.Employee?.FullName;
                // The day the template is filled, not a date stored with the case;
                // InsolvencyRetainerFeeRequestBody replaces it with the request date.
                case "letter.date": return DateTime.Today.DateToString();
            }
            return null;
        }

        public abstract IEnumerable<ITemplateBody> GetRows(string source);
    }

    /// <summary>
    /// A Recofa report ("TijdregistratiePerTijdschrijfgroep"): report.*, and the rows "report.groups",
    /// the hours per time-writing group in the report's period and up to its end.
    /// </summary>
    public class InsolvencyRecofaReportBody : InsolvencyBody
    {
        private Case _case;
        private RecofaReport _report;
        private List<Activity> _activities;

        public RecofaReport RecofaReport
        {
            get => _report;
            // Clearing the cached activities makes the next read load them for the new report's
            // case and end date.
            set { _report = value; _activities = null; }
        }

        /// <summary>
        /// The cached case is reused only while its Id matches the report's CaseId; after the
        /// report changes to another case, a new Case is built from the id and kept. With no report
        /// there is no case.
        /// </summary>
        protected override Case Case => RecofaReport == null ? null : _case != null && _case.Id == RecofaReport.CaseId ? _case : (_case = new Case(RecofaReport.CaseId));

        /// <summary>
        /// Loads all of the case's activities from DateTime.MinValue up to the report's end date
        /// once, and keeps them until RecofaReport is set again. The callers only reach this once a
        /// report is present.
        /// </summary>
        private List<Activity> ActivitiesUpToEnd => _activities ?? (_activities = RecofaTools.ReadActivities(RecofaReport.CaseId, DateTime.MinValue, RecofaReport.EndDate));

        public override string GetValue(string key)
        {
            if (RecofaReport == null) return base.GetValue(key);
            switch (key)
            {
                case "document.sourceid": return RecofaReport.Id.ToString();
                case "report.number": return RecofaReport.Number.ToString();
                case "report.begindate": return RecofaReport.BeginDate.DateToString();
                case "report.enddate": return RecofaReport.EndDate.DateToString();
                // Period hours filter the cached list from BeginDate, while total hours count
                // everything up to the end. For example, 90 minutes before the begin date and 60
                // minutes after it give report.hours from 60 minutes and report.totalhours from
                // 150.
                case "report.hours": return Hours(ActivitiesUpToEnd.Where(a => a.Date >= RecofaReport.BeginDate).Sum(a => a.Duration));
                case "report.totalhours": return Hours(ActivitiesUpToEnd.Sum(a => a.Duration));
            }
            return base.GetValue(key);
        }

        public override IEnumerable<ITemplateBody> GetRows(string source)
        {
            // Null for any other source, and also when there is no report.
            if (RecofaReport == null || source != "report.groups") return null;
            var groups = new TijdschrijfgroepList();
            groups.ReadAll();
            // One row per time-writing group id found in the activities, matched against the full
            // group list. An id with no match gives an empty abbreviation and the name "Overig".
            // Ordering by abbreviation puts those unmatched groups, whose key is null, first. Each
            // row has period and total hours, split the same way as report.hours.
            return ActivitiesUpToEnd.GroupBy(a => a.TijdschrijfgroepId)
                .Select(g => new { Group = groups.FirstOrDefault(t => t.Id == g.Key), Activities = g.ToList() })
                .OrderBy(g => g.Group?.Abbreviation)
                .Select(g => (ITemplateBody)new InvoiceBody.FieldsBody(this,
                    "group.abbreviation", g.Group?.Abbreviation ?? string.Empty,
                    "group.name", g.Group?.Name ?? "Overig",
                    "group.hours", Hours(g.Activities.Where(a => a.Date >= RecofaReport.BeginDate).Sum(a => a.Duration)),
                    "group.totalhours", Hours(g.Activities.Sum(a => a.Duration))))
                .ToList();
        }
    }

    /// <summary>
    /// A request for an advance on the curator's salary ("VerzoekVoorschotOpSalaris"): request.*, and the
    /// rows "request.groups", the hours and hour rate per employee.
    /// </summary>
    public class InsolvencyRetainerFeeRequestBody : InsolvencyBody
    {
        public RecofaRetainerRequest RetainerRequest { get; set; }

        /// <summary>
        /// The case comes straight from the request, so there is no caching here, unlike the report
        /// body.
        /// </summary>
        protected override Case Case => RetainerRequest?.Case;

        public override string GetValue(string key)
        {
            if (RetainerRequest == null) return base.GetValue(key);
            switch (key)
            {
                case "document.sourceid": return RetainerRequest.Id.ToString();
                // Here letter.date is the request's own date, not today's date as in the base.
                case "letter.date":
                case "request.date": return RetainerRequest.Date.DateToString();
                case "request.firstreport": return RetainerRequest.FirstReportNumber.ToString();
                case "request.lastreport": return RetainerRequest.LastReportNumber.ToString();
                case "request.begindate": return RetainerRequest.BeginDate.DateToString();
                case "request.enddate": return RetainerRequest.EndDate.DateToString();
                case "request.salary": return Money(RetainerRequest.TotalSalary);
                case "request.disbursements": return Money(RetainerRequest.TotalDisbursements);
                case "request.total": return Money(RetainerRequest.TotalAmount);
            }
            return base.GetValue(key);
        }

        public override IEnumerable<ITemplateBody> GetRows(string source)
        {
            if (RetainerRequest == null || source != "request.groups") return null;
            // One row per entry of ListOfGroupTotals, in the order that list gives. The period
            // field is whatever the period's ToString returns.
            return RetainerRequest.ListOfGroupTotals.Select(g => (ITemplateBody)new InvoiceBody.FieldsBody(this,
                "group.employee", g.Employee?.FullName ?? string.Empty,
                "group.period", g.Period.ToString(),
                "group.hours", Hours(g.Duration),
                "group.hourrate", Money(g.HourRate),
                "group.amount", Money(g.Amount))).ToList();
        }
    }
}
