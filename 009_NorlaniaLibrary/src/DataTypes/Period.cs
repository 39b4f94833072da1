/*
 * Holds a range of whole days with both ends included; the constructor rejects an end that lies
 * before the start and then drops the time of day, so Contains and ToString deal in dates only.
 */
using System;

namespace Norlania.Library.DataTypes
{
    /// <summary>A range of whole days; both StartDate and EndDate belong to it.</summary>
    public class Period
    {
        public Period(DateTime startDate, DateTime endDate)
        {
            if (endDate < startDate) throw new ArgumentException("De einddatum ligt voor de begindatum.", nameof(endDate));
            StartDate = startDate.Date;
            EndDate = endDate.Date;
        }

        public DateTime StartDate { get; }
        public DateTime EndDate { get; }

        public bool Contains(DateTime date)
        {
            return date.Date >= StartDate && date.Date <= EndDate;
        }

        public override string ToString()
        {
            return StartDate.ToShortDutchDate() + " t/m " + EndDate.ToShortDutchDate();
        }
    }
}
