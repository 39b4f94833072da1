/*
 * Collects dated amounts per invoice and computes interest over them day by day up to EndDate.
 * Calculate reads the rate table once, ordered by start date. For each invoice it walks every day
 * from its earliest mutation up to, but not including, EndDate. On each day it applies the
 * mutations dated on or before that day, adds the interest accrued so far to the principal on each
 * anniversary when compounding, and accrues one day of interest on a positive balance. The
 * invoices' totals are summed and rounded once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.Database;
using Norlania.DataAccess.DataCommands;

namespace Norlania.DataAccess.DataServices
{
    /// <summary>
    /// Calculates statutory interest over amounts owed, per invoice, up to EndDate. The rates come
    /// from the table InterestRates: each row holds the consumer and trade percentages per year
    /// that apply from its start date on.
    /// </summary>
    public class InterestCalculator
    {
        public class Mutation
        {
            public DateTime Date { get; set; }
            public decimal Amount { get; set; }
            public string Description { get; set; }
            public Guid InvoiceId { get; set; }
        }

        private readonly DataCommandFactoryBase _factory;
        /// <summary>
        /// Mutations may be added in any order; Calculate groups them by invoice and sorts each
        /// group by date.
        /// </summary>
        private readonly List<Mutation> _mutations = new List<Mutation>();

        public InterestCalculator() : this(DataCommandFactory.Instance) { }

        public InterestCalculator(DataCommandFactoryBase factory)
        {
            _factory = factory;
        }

        public ConsumerOrTrading ConsumerOrTrading { get; set; }
        public InterestMethod InterestMethod { get; set; }
        public DateTime EndDate { get; set; }
        public IReadOnlyList<Mutation> Mutations => _mutations;

        /// <summary>From this date on the amount is owed (positive) or paid off (negative) on the invoice.</summary>
        public void AddMutation(DateTime date, decimal amount, string description, Guid invoiceId)
        {
            // The time of day is dropped, so a mutation counts from the start of its day.
            _mutations.Add(new Mutation { Date = date.Date, Amount = amount, Description = description, InvoiceId = invoiceId });
        }

        /// <summary>The interest in euros, rounded to cents. Interest only runs on a positive balance.</summary>
        public decimal Calculate()
        {
            List<KeyValuePair<DateTime, decimal>> rates = ReadRates();
            decimal total = 0m;
            foreach (IGrouping<Guid, Mutation> invoice in _mutations.GroupBy(mutation => mutation.InvoiceId))
            {
                // The sort keeps the order of mutations on the same date, and all of them are
                // applied before that day's interest.
                List<Mutation> mutations = invoice.OrderBy(mutation => mutation.Date).ToList();
                DateTime start = mutations[0].Date;
                decimal balance = 0m, accrued = 0m;
                int next = 0;
                // EndDate itself earns no interest. For example, a start on 1 January with EndDate
                // 11 January gives 10 days; an EndDate on or before the start gives none.
                for (DateTime day = start; day < EndDate.Date; day = day.AddDays(1))
                {
                    for (; next < mutations.Count && mutations[next].Date <= day; next++)
                    {
                        balance += mutations[next].Amount;
                    }
                    // On each later day with the start's month and day, the accrued interest is
                    // added to the balance and to the total. A start on 29 February matches only
                    // in leap years.
                    if (InterestMethod == InterestMethod.YearlyCompound && day > start && day.Month == start.Month && day.Day == start.Day)
                    {
                        balance += accrued;
                        total += accrued;
                        accrued = 0m;
                    }
                    if (balance > 0m)
                    {
                        // Each day divides by the length of its own year. For example, a balance
                        // of 1000 at 8% in a non-leap year accrues 1000 × 8 / 100 / 365 ≈ 0.2192 a
                        // day, about 2.19 over 10 days.
                        accrued += balance * RateOn(rates, day) / 100m / (DateTime.IsLeapYear(day.Year) ? 366 : 365);
                    }
                }
                total += accrued;
            }
            // Rounding happens once, on the grand total, with midpoints away from zero, so 2.185
            // gives 2.19.
            return Math.Round(total, 2, MidpointRounding.AwayFromZero);
        }

        private static decimal RateOn(List<KeyValuePair<DateTime, decimal>> rates, DateTime day)
        {
            decimal rate = 0m;
            foreach (KeyValuePair<DateTime, decimal> entry in rates)
            {
                // Relies on the ascending order from ReadRates: the last rate starting on or
                // before the day applies, and a day before the first rate gets 0.
                if (entry.Key > day) break;
                rate = entry.Value;
            }
            return rate;
        }

        private List<KeyValuePair<DateTime, decimal>> ReadRates()
        {
            // Trading selects the trading column; any other value selects the consumer column.
            string rateField = ConsumerOrTrading == ConsumerOrTrading.Trading ? "InterestRatesTradingPercentage" : "InterestRatesConsumerPercentage";
            var rates = new List<KeyValuePair<DateTime, decimal>>();
            using (IDbSelectCommand select = _factory.GetSelectDataCommand())
            {
                select.TableName = "InterestRates";
                select.AddField("InterestRatesStartDate");
                select.AddField(rateField);
                select.Where.AddWhere("InterestRatesIsDeleted", false);
                // The ascending order is what lets RateOn stop at the first later start date.
                select.AddOrderByField("InterestRatesStartDate");
                select.Execute();
                while (select.Read())
                {
                    // The time part is dropped, so a rate applies from the start of its start
                    // date.
                    rates.Add(new KeyValuePair<DateTime, decimal>(select.GetDateTime("InterestRatesStartDate").Date, select.GetDecimal(rateField)));
                }
            }
            return rates;
        }
    }
}
