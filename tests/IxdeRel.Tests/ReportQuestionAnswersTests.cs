/*
 * Tests ReportQuestionAnswers, which fills in default answers by question type, builds default
 * lists from the database, parses answers given as Dutch-formatted text, stores chosen items and
 * validates questions one by one or for a whole report. The nested Report class wraps a list of
 * questions for the calls that take a whole report. The sender test changes a global office
 * setting and puts it back in finally, so later tests see the same value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdeRel.Reports;
using IxdeRel.Utilities;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Tests;
using Xunit;

namespace IxdeRel.Tests
{
    /// <summary>
    /// Being in the "Database" collection, this class is not run in parallel with the other classes
    /// in that collection and shares their database fixture.
    /// </summary>
    [Collection("Database")]
    public class ReportQuestionAnswersTests
    {
        public ReportQuestionAnswersTests(DatabaseFixture db) { }

        /// <summary>
        /// Employees are active by default; passing false saves one that the default employee list
        /// must leave out.
        /// </summary>
        private static Employee NewEmployee(string name, string code, bool active = true)
        {
            var employee = new Employee { FullName = name, ShortName = code, IsActive = active, UserRights = LawyerPermission.OnlyActivities };
            employee.Save();
            return employee;
        }

        /// <summary>
        /// GetQuestions returns the live Questions list, so FillDefaults and Validate work on the
        /// same question objects the test holds and asserts on.
        /// </summary>
        private class Report : IReportWithQuestions
        {
            public List<ReportQuestion> Questions = new List<ReportQuestion>();
            public string Title => "Test";
            public string Description => string.Empty;
            public bool NeedsModuleManagementReports => false;
            public ICollection<ReportQuestion> GetQuestions() => Questions;
            public IReportWithQuestions Clone() => new Report();
            public bool VisibleForThisCustomer(string licensedName) => true;
        }

        [Fact]
        public void UnansweredQuestionsGetTheirTypesDefault()
        {
            var yesNo = new ReportQuestion<bool> { Question = "Toon memo's", QuestionType = QuestionTypeEnum.YesNo };
            var days = new ReportQuestion<int> { Question = "Aantal dagen", QuestionType = QuestionTypeEnum.Integer };
            var rate = new ReportQuestion<decimal> { Question = "Tarief", QuestionType = QuestionTypeEnum.Money };
            var date = new ReportQuestion<DateTime> { Question = "Datum", QuestionType = QuestionTypeEnum.Date };
            // This question already has an answer, so FillDefaults is expected to keep 1 Jan 2000
            // instead of putting in today.
            var start = new ReportQuestion<DateTime> { Question = "Vanaf", QuestionType = QuestionTypeEnum.Date, Answer = new DateTime(2000, 1, 1) };
            var caseId = new ReportQuestion<Guid> { Question = "Dossier", QuestionType = QuestionTypeEnum.Case };
            var report = new Report { Questions = { yesNo, days, rate, date, start, caseId } };

            ReportQuestionAnswers.FillDefaults(report);

            // Expected defaults by type: false for yes/no, 0 for integers and money, today for
            // dates.
            Assert.False(yesNo.TypedAnswer);
            Assert.Equal(0, days.TypedAnswer);
            Assert.Equal(0m, rate.TypedAnswer);
            Assert.Equal(DateTime.Today, date.TypedAnswer);
            Assert.Equal(new DateTime(2000, 1, 1), start.TypedAnswer);
            // Answer is checked rather than TypedAnswer: a case question is expected to stay
            // unanswered, not to be set to Guid.Empty.
            Assert.Null(caseId.Answer);
        }

        [Fact]
        public void EmployeeQuestionDefaultsToEveryActiveEmployee()
        {
            var active = NewEmployee("mr. R. Rapport", "RR1");
            var inactive = NewEmployee("mr. O. Oud", "OO1", false);
            var employees = new ReportQuestion<List<Employee>> { Question = "Tijdschrijver(s)", QuestionType = QuestionTypeEnum.SelectEmployees };

            employees.Answer = ReportQuestionAnswers.GetDefaultAnswer(employees);

            // Employees are matched by Id, and the one saved with IsActive false must be missing.
            Assert.Contains(employees.TypedAnswer, e => e.Id == active.Id);
            Assert.DoesNotContain(employees.TypedAnswer, e => e.Id == inactive.Id);
        }

        [Fact]
        public void SendersFollowTheOfficeStructure()
        {
            var lawyer = NewEmployee("mr. S. Sender", "SS1");
            var company = new Company { ShortName = "ADV", FullName = "Advocaten B.V." };
            company.Save();
            var senders = new ReportQuestion<List<ILetterSender>> { Question = "Afzender(s)", QuestionType = QuestionTypeEnum.SelectSenders };
            try
            {
                // The setting is stored as the byte value of the enum; with one company, senders
                // get no default and the question is not asked.
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OneCompany);
                Assert.Null(ReportQuestionAnswers.GetDefaultAnswer(senders));
                Assert.False(ReportQuestionAnswers.IsAsked(senders));

                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OfficePerLawyer);
                // Per lawyer, the lawyers themselves become senders and keep their full names.
                var perLawyer = (List<ILetterSender>)ReportQuestionAnswers.GetDefaultAnswer(senders);
                Assert.Contains(perLawyer, s => s.Id == lawyer.Id && s.FullName == "mr. S. Sender");
                Assert.True(ReportQuestionAnswers.IsAsked(senders));

                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.Companies);
                var companies = (List<ILetterSender>)ReportQuestionAnswers.GetDefaultAnswer(senders);
                // Comparing with a one-item array means the Companies structure is expected to
                // list just the saved company.
                Assert.Equal(new[] { company.Id }, companies.Select(s => s.Id));
            }
            finally
            {
                // This resets to OneCompany whatever the setting was before the test.
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OneCompany);
            }
        }

        [Fact]
        public void PhaseQuestionDefaultsToEveryPhase()
        {
            var phase = new Phase { Name = "Rapportfase", Number = 77 };
            phase.Save();
            var phases = new ReportQuestion<List<Phase>> { Question = "Fase", QuestionType = QuestionTypeEnum.CasePhase };

            // The default answer is read as a list and is expected to contain the newly saved
            // phase, matched by Id.
            Assert.Contains(((List<Phase>)ReportQuestionAnswers.GetDefaultAnswer(phases)), p => p.Id == phase.Id);
        }

        [Fact]
        public void TypedAnswersAreReadFromDutchText()
        {
            var amount = new ReportQuestion<decimal> { QuestionType = QuestionTypeEnum.Money };
            var date = new ReportQuestion<DateTime> { QuestionType = QuestionTypeEnum.Date };
            var yesNo = new ReportQuestion<bool> { QuestionType = QuestionTypeEnum.YesNo };
            var year = new ReportQuestion<int> { QuestionType = QuestionTypeEnum.Integer };

            // Dutch money text uses a dot between thousands and a comma before cents, so "€
            // 1.250,50" should give 1250.50.
            ReportQuestionAnswers.SetAnswer(amount, "€ 1.250,50");
            // Dates are read as day-month-year, and "ja" as true.
            ReportQuestionAnswers.SetAnswer(date, "31-12-2024");
            ReportQuestionAnswers.SetAnswer(yesNo, "ja");
            ReportQuestionAnswers.SetAnswer(year, "2024");

            Assert.Equal(1250.50m, amount.TypedAnswer);
            Assert.Equal(new DateTime(2024, 12, 31), date.TypedAnswer);
            Assert.True(yesNo.TypedAnswer);
            Assert.Equal(2024, year.TypedAnswer);
            // Text that is not a number gives a FormatException for an integer question.
            Assert.Throws<FormatException>(() => ReportQuestionAnswers.SetAnswer(year, "twee"));
        }

        [Fact]
        public void ChosenItemsBecomeTheQuestionsList()
        {
            var a = new Employee { FullName = "A" };
            var employees = new ReportQuestion<List<Employee>> { QuestionType = QuestionTypeEnum.SelectEmployees };

            // The chosen items come in as an object array and must end up as a list of employees
            // holding the same Employee.
            ReportQuestionAnswers.SetAnswer(employees, new object[] { a });

            Assert.Equal(new[] { a }, employees.TypedAnswer);
        }

        [Fact]
        public void RequiredQuestionsNeedAnAnswerAndTheirOwnCheckPasses()
        {
            var caseId = new ReportQuestion<Guid> { Question = "Dossier", QuestionType = QuestionTypeEnum.Case, Answer = Guid.Empty };
            var optional = new ReportQuestion<decimal> { Question = "Tarief", QuestionType = QuestionTypeEnum.Money, IsRequiredParameter = false };
            var year = new ReportQuestion<int> { Question = "Jaar", QuestionType = QuestionTypeEnum.Integer, Validate = ReportValidation.ValidateYear, Answer = 1800 };

            // A case question answered with Guid.Empty counts as unanswered, so it gives Error.
            Assert.Equal(DataValidationEnumeration.Error, ReportQuestionAnswers.Validate(caseId).Validation);
            // An optional question passes although it has no answer.
            Assert.Equal(DataValidationEnumeration.Valid, ReportQuestionAnswers.Validate(optional).Validation);
            // The year 1800 is an answer but fails the question's own ValidateYear check, so it
            // also gives Error.
            Assert.Equal(DataValidationEnumeration.Error, ReportQuestionAnswers.Validate(year).Validation);
            year.Answer = 2024;
            caseId.Answer = Guid.NewGuid();
            // With every question fixed, validating the whole report gives Valid.
            Assert.Equal(DataValidationEnumeration.Valid, ReportQuestionAnswers.Validate(new Report { Questions = { caseId, optional, year } }).Validation);
        }
    }
}
