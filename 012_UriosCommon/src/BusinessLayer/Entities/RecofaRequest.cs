using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.Library.DataTypes;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>The salary a Recofa request asks for its time: totals per employee over the spans with one hour rate.</summary>
    public static class RecofaRequest
    {
        /// <summary>An employee's time at one hour rate; the spans of one employee do not overlap.</summary>
        public class GroupTotals
        {
            public Employee Employee { get; set; }
            public Period Period { get; set; }
            public decimal HourRate { get; set; }
            public int Duration { get; set; }
            public decimal Amount => Math.Round(HourRate * Duration / 60m, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Groups the time by employee and by what sets its rate: the year (basic hour rate), the
        /// experience factor in force and the boedelfactor's last day; each group spans its first to last date.
        /// </summary>
        public static List<GroupTotals> CalculateGroupTotals(Case c, IEnumerable<Activity> activities)
        {
            return activities
                .GroupBy(a => new
                {
                    a.EmployeeId,
                    a.Date.Year,
                    Factor = RecofaTools.ExperienceFactor(c.EmployeeId, a.EmployeeId, a.Date),
                    Boedel = a.Date.Date <= RecofaTools.LastBoedelfactorDate,
                })
                .Select(g => new GroupTotals
                {
                    Employee = g.First().Employee,
                    Period = new Period(g.Min(a => a.Date), g.Max(a => a.Date)),
                    HourRate = RecofaTools.CalculateHourRate(c, g.Key.EmployeeId, g.First().Date),
                    Duration = g.Sum(a => a.Duration),
                })
                .OrderBy(g => g.Employee?.FullName).ThenBy(g => g.Period.StartDate)
                .ToList();
        }
    }
}
