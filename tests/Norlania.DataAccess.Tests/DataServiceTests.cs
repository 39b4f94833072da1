/*
 * Checks two services that rest on database tables. InterestCalculator reads the rate table that
 * the constructor fills. DatabaseEncryption keeps its key in the database, so separate instances
 * share it. The Interest helper builds a calculator for one interest kind, method and end date,
 * feeds it dated amounts tied to an invoice and returns the total.
 */
using System;
using Norlania.DataAccess.Crypto;
using Norlania.DataAccess.Database;
using Norlania.DataAccess.DataCommands;
using Norlania.DataAccess.DataServices;
using Xunit;

namespace Norlania.DataAccess.Tests
{
    [Collection("Database")]
    public class DataServiceTests
    {
        private readonly DataCommandFactory _factory;

        public DataServiceTests(DatabaseFixture fixture)
        {
            _factory = fixture.Factory;
            // Empties the rate table with raw SQL before each test, so the shared database holds
            // exactly the two periods below.
            _factory.ExecuteCommand("DELETE FROM InterestRates");
            // Two rate periods a year apart: consumer 10% then 5%, trading 20% in both.
            foreach (var (start, consumer, trading) in new[] { (new DateTime(2021, 1, 1), 10m, 20m), (new DateTime(2022, 1, 1), 5m, 20m) })
            {
                using (var insert = _factory.GetInsertDataCommand())
                {
                    insert.TableName = "InterestRates";
                    insert.AddValue("InterestRatesStartDate", start);
                    insert.AddValue("InterestRatesConsumerPercentage", consumer);
                    insert.AddValue("InterestRatesTradingPercentage", trading);
                    insert.Execute();
                }
            }
        }

        private decimal Interest(ConsumerOrTrading kind, InterestMethod method, DateTime end, params (DateTime date, decimal amount, Guid invoice)[] mutations)
        {
            var calculator = new InterestCalculator(_factory) { ConsumerOrTrading = kind, InterestMethod = method, EndDate = end };
            foreach (var mutation in mutations)
            {
                calculator.AddMutation(mutation.date, mutation.amount, "factuur", mutation.invoice);
            }
            return calculator.Calculate();
        }

        [Fact]
        public void InterestFollowsRatesBalanceAndMethod()
        {
            Guid invoice = Guid.NewGuid(), other = Guid.NewGuid();
            var start = new DateTime(2021, 1, 1);

            // A year at 10%, then a year at 5%.
            Assert.Equal(100m, Interest(ConsumerOrTrading.Consumer, InterestMethod.ActualDays, start.AddYears(1), (start, 1000m, invoice)));
            // 1000 at 10% for the first year gives 100, then at 5% for the second year gives 50,
            // 150 in all.
            Assert.Equal(150m, Interest(ConsumerOrTrading.Consumer, InterestMethod.ActualDays, start.AddYears(2), (start, 1000m, invoice)));
            // The second year the first year's interest bears interest too: 1100 at 5%.
            Assert.Equal(155m, Interest(ConsumerOrTrading.Consumer, InterestMethod.YearlyCompound, start.AddYears(2), (start, 1000m, invoice)));
            // The trading rate of 20% for one year on 1000 gives 200.
            Assert.Equal(200m, Interest(ConsumerOrTrading.Trading, InterestMethod.ActualDays, start.AddYears(1), (start, 1000m, invoice)));
            // Paid off after 73 of 365 days; a payment on another invoice does not lower this one.
            Assert.Equal(20m, Interest(ConsumerOrTrading.Consumer, InterestMethod.ActualDays, start.AddYears(1),
                (start, 1000m, invoice), (start.AddDays(73), -1000m, invoice), (start, -500m, other)));
        }

        [Fact]
        public void EncryptionKeyIsMadeOnceAndSharedThroughTheDatabase()
        {
            var first = new DatabaseEncryption(_factory);
            // Encrypt throws InvalidOperationException until Configure has run.
            Assert.Throws<InvalidOperationException>(() => first.Encrypt("x"));
            first.Configure();
            string secret = first.Encrypt("123456782");
            // Encrypting the same text twice gives two different results.
            Assert.NotEqual(secret, first.Encrypt("123456782"));

            var second = new DatabaseEncryption(_factory);
            // A second instance on the same database decrypts the first one's output, so both use
            // the same key.
            second.Configure();
            Assert.Equal("123456782", second.Decrypt(secret));
        }
    }
}
