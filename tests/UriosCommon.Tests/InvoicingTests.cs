using System;
using System.Linq;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;
using Xunit;
using static UriosCommon.Tests.TestRows;

namespace UriosCommon.Tests
{
    [Collection("Database")]
    public class InvoicingTests
    {
        private static readonly DateTime March = new DateTime(2024, 3, 1);
        private readonly Guid _lawyer = Insert("Lawyers", ("Name", "mr. A. Jansen"), ("Code", "AJ"));
        private readonly Guid _assistant = Insert("Lawyers", ("Name", "B. de Vries"), ("Code", "BV"));
        private readonly Client _client = NewClient();

        public InvoicingTests(DatabaseFixture db) { }

        [Fact]
        public void HourFeeInvoiceTotalsItsActivitiesAtTheRatesWithVat()
        {
            Case c = NewCase(NewFeePolicy(FeePolicyType.CompletePolicy, 200M, (_lawyer, 250M)));
            NewActivity(c.Id, _lawyer, 90, 1M, March.AddDays(-10));
            NewActivity(c.Id, _assistant, 30, 0.5M, March.AddDays(-5));
            NewActivity(c.Id, _lawyer, 60, 1M, March.AddDays(40));

            FinalInvoice invoice = MakeFinal(HourFeeConcept(c));

            // 1,5 h at the lawyer's 250 and 0,5 h at half the policy's 200; the activity after the period is left out.
            Assert.Equal(2, invoice.InvoicedActivities.Count);
            Assert.Equal(425M, invoice.TotalExclVat);
            Assert.Equal(89.25M, invoice.TotalVatAmount);
            Assert.Equal(514.25M, invoice.TotalAmount);
            var stored = new FinalInvoice(invoice.Id);
            Assert.Equal(514.25M, stored.TotalAmount);
            Assert.Equal(new[] { LineType.Fee }, stored.GetAllLines().Select(l => l.Type).ToArray());
            Assert.Empty(InvoiceLogic.GetBillableActivities(_client, c, Guid.Empty, Guid.Empty, March.AddMonths(-1), March, out Set<Guid> _));
        }

        [Fact]
        public void CreditInvoiceSettlesTheInvoiceItCreditsAndFreesItsActivities()
        {
            Case c = NewCase(NewFeePolicy(FeePolicyType.OneHourFee, 100M));
            NewActivity(c.Id, _lawyer, 120, 1M, March.AddDays(-3));
            FinalInvoice debit = MakeFinal(HourFeeConcept(c));
            Assert.Equal(242M, debit.TotalAmount);

            FinalInvoice credit = MakeFinal(new FinalInvoice(debit.Id).CreateCreditConceptInvoice());

            Assert.False(credit.IsDebet);
            Assert.Equal(-242M, credit.TotalAmount);
            var credited = new FinalInvoice(debit.Id);
            Assert.Equal(0M, credited.AmountToPay);
            Assert.True(credited.IsCredited);
            Assert.Equal(Trivalent.True, new FinalInvoice(credit.Id).IsSettled);
            Assert.Single(InvoiceLogic.GetBillableActivities(_client, c, Guid.Empty, Guid.Empty, March.AddMonths(-1), March, out Set<Guid> _));
        }

        [Fact]
        public void RetainerIsSettledOnAnInvoiceUpToItsTotal()
        {
            Case c = NewCase(NewFeePolicy(FeePolicyType.FixedPrice, 0M));
            var retainer = new Retainer { ClientId = _client.Id, Amount = 121M, AmountLeft = 121M, VatPercentage = 0.21M, Date = March.AddMonths(-1) };
            retainer.Save();
            var concept = new DebetConceptInvoice { ClientId = _client.Id, CaseId = c.Id, Date = March, RetainerSettlement = RetainerSettlement.SettleToZero };
            concept.AddFixedAmount(c.Id, TurnoverType.FixedAmount, "[%t.+salary%]", 200M, 0.21M, 0M);
            concept.SetDefaultSettleableRetainers();

            FinalInvoice invoice = MakeFinal(concept);

            InvoiceLine deduction = invoice.GetAllLines().Single(l => l.Type == LineType.DeductRetainer);
            Assert.Equal(-100M, deduction.Amount);
            Assert.Equal(121M, invoice.TotalAmount);
            var settled = new Retainer(retainer.Id);
            Assert.Equal(0M, settled.AmountLeft);
            Assert.True(settled.IsSettled);
        }

        [Fact]
        public void PartialPaymentLeavesTheRestOpen()
        {
            FinalInvoice invoice = MakeFinal(FixedConcept(100M));
            new Payment { InvoiceId = invoice.Id, Amount = 50M, Date = March.AddDays(5) }.Save();

            var partly = new FinalInvoice(invoice.Id);
            Assert.Equal(71M, partly.AmountToPay);
            Assert.Equal(Trivalent.Unknown, partly.IsSettled);
            Assert.Contains(invoice.Id, ReadIds(new InvoiceFilter { ClientId = _client.Id, IsPaid = NoPartialYes.Partial }));
            Assert.DoesNotContain(invoice.Id, ReadIds(new InvoiceFilter { ClientId = _client.Id, IsPaid = NoPartialYes.Yes }));

            new Payment { InvoiceId = invoice.Id, Amount = 71M, Date = March.AddDays(9) }.Save();
            var paid = new FinalInvoice(invoice.Id);
            Assert.Equal(Trivalent.True, paid.IsSettled);
            Assert.Equal(March.AddDays(9), paid.LastPaymentDate);
            Assert.Contains(invoice.Id, ReadIds(new InvoiceFilter { ClientId = _client.Id, IsPaid = NoPartialYes.Yes }));
        }

        [Fact]
        public void OverdueInvoicesAreDueForTheNextReminderLevel()
        {
            DateTime today = DateTime.Today;
            FinalInvoice overdue = MakeFinal(FixedConcept(100M, today.AddDays(-60)));
            FinalInvoice recent = MakeFinal(FixedConcept(100M, today.AddDays(-10)));
            FinalInvoice reminded = MakeFinal(FixedConcept(100M, today.AddDays(-90)));
            var first = new Reminder { ClientId = _client.Id, Date = today.AddDays(-20), Type = ReminderType.FirstReminder, IsConcept = false };
            first.AddInvoice(reminded.Id);
            first.Save();

            var logic = new ReminderLogic(null, today);
            var firstDue = logic.GetSummaryForFirstReminder().InvoiceIds;
            var secondDue = logic.GetSummaryForSecondReminder().InvoiceIds;

            Assert.Contains(overdue.Id, firstDue);
            Assert.DoesNotContain(recent.Id, firstDue);
            Assert.DoesNotContain(reminded.Id, firstDue);
            Assert.Contains(reminded.Id, secondDue);
            Assert.Equal(ReminderType.FirstReminder, new FinalInvoice(reminded.Id).LastReminderType);

            Reminder.Delete(first.Id);
            Reminder.ResetPaymentsAndReminders(first.Id);
            Assert.Equal(ReminderType.None, new FinalInvoice(reminded.Id).LastReminderType);
        }

        [Fact]
        public void FinalInvoicesAreNumberedInSequenceAndANumberIsClaimedOnce()
        {
            Configuration.Instance.SetOfficeSetting("InvoicesNumberPattern", "N{YYYY}-{NNN}");
            try
            {
                FinalInvoice first = MakeFinal(FixedConcept(10M, new DateTime(2019, 5, 1)));
                FinalInvoice second = MakeFinal(FixedConcept(10M, new DateTime(2019, 6, 1)));

                Assert.Equal("N2019-001", first.Number);
                Assert.Equal("N2019-002", new FinalInvoice(second.Id).Number);
                Guid other = Guid.NewGuid();
                Assert.False(NumberGenerator.Instance.ClaimInvoiceNumber("N2019-002", other));
                Assert.True(NumberGenerator.Instance.ClaimInvoiceNumber("N2019-003", other));
                InvoiceLogic.RemoveClaimedNumber(other);
                Assert.True(NumberGenerator.Instance.ClaimInvoiceNumber("N2019-003", Guid.NewGuid()));
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("InvoicesNumberPattern", string.Empty);
            }
        }

        private DebetConceptInvoice HourFeeConcept(Case c)
        {
            var concept = new DebetConceptInvoice { ClientId = _client.Id, CaseId = c.Id, Date = March };
            concept.AddActivities(InvoiceLogic.GetBillableActivities(_client, c, Guid.Empty, Guid.Empty, March.AddMonths(-1), March, out Set<Guid> _));
            return concept;
        }

        private DebetConceptInvoice FixedConcept(decimal amount, DateTime? date = null)
        {
            var concept = new DebetConceptInvoice { ClientId = _client.Id, Date = date ?? March, PayWithinDays = 14 };
            concept.AddFixedAmount(Guid.Empty, TurnoverType.FixedAmount, "[%t.+salary%]", amount, 0.21M, 0M);
            return concept;
        }

        private static FinalInvoice MakeFinal(ConceptInvoice concept)
        {
            concept.Save();
            FinalInvoice invoice = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
            invoice.IsConcept = false;
            invoice.Save();
            return invoice;
        }

        private Guid[] ReadIds(InvoiceFilter filter)
        {
            var list = new FinalInvoiceList();
            list.ReadList(filter);
            return list.Select(i => i.Id).ToArray();
        }

        private static Client NewClient()
        {
            var client = new Client { Surname = "Klant", Language = Language.Dutch };
            client.Save();
            return client;
        }

        private Case NewCase(FeePolicy policy)
        {
            var c = new Case { Name = "Zaak", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _lawyer, FeePolicyId = policy.Id };
            c.Save();
            new CaseClient { CaseId = c.Id, ClientId = _client.Id, Percentage = 1M }.Save();
            return c;
        }

        private static FeePolicy NewFeePolicy(FeePolicyType type, decimal amount, params (Guid Employee, decimal Fee)[] rates)
        {
            var policy = new FeePolicy { Name = type.FullName, Type = type, DefaultAmount = amount };
            policy.Save();
            foreach (var rate in rates)
                new HourRate { FeePolicyId = policy.Id, EmployeeId = rate.Employee, StartDate = new DateTime(2020, 1, 1), HourFee = rate.Fee }.Save();
            return policy;
        }

        private static void NewActivity(Guid caseId, Guid employeeId, int minutes, decimal factor, DateTime date)
        {
            new Activity { CaseId = caseId, EmployeeId = employeeId, Duration = minutes, Factor = factor, Date = date, Description = "werk" }.Save();
        }
    }
}
