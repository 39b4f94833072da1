using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Answers a report's questions for the report wizard: the choices a question offers, the
    /// default answer of an unanswered question, typed answers from what the user entered, and
    /// validation before the report reads its data.
    /// </summary>
    public static class ReportQuestionAnswers
    {
        /// <summary>The type the question's answer has: T of ReportQuestion&lt;T&gt;, else object.</summary>
        public static Type AnswerType(ReportQuestion question)
        {
            for (var type = question.GetType(); type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ReportQuestion<>))
                    return type.GetGenericArguments()[0];
            }
            return typeof(object);
        }

        /// <summary>The values a pick question offers (employees, senders, phases, categories, extra fields, roles); empty for the others.</summary>
        public static IList GetChoices(ReportQuestion question)
        {
            switch (question.QuestionType)
            {
                case QuestionTypeEnum.SelectEmployees:
                    var employees = new EmployeeList();
                    employees.ReadActiveEmployees();
                    return employees;
                case QuestionTypeEnum.SelectSenders:
                    return GetSenders();
                case QuestionTypeEnum.CasePhase:
                    var phases = new PhaseList();
                    phases.ReadAll();
                    return phases;
                case QuestionTypeEnum.CaseCategory:
                    var categories = new CaseCategoryList();
                    categories.ReadAll();
                    return categories;
                case QuestionTypeEnum.CaseExtraField:
                    var fields = new ExtraFieldList();
                    fields.ReadAll();
                    return fields;
                case QuestionTypeEnum.ClientRole:
                    var roles = new RoleList();
                    roles.ReadAll();
                    return roles;
                default:
                    return new List<object>();
            }
        }

        /// <summary>
        /// Who sends the office's invoices by its structure: the companies of the list, every
        /// active lawyer, or nobody to choose (one office), in which case the question stays unanswered.
        /// </summary>
        public static List<ILetterSender> GetSenders()
        {
            var structure = Configuration.Instance.GetCompanyStructure();
            if (structure == Configuration.CompanyStructure.Companies)
            {
                var companies = new CompanyList();
                companies.ReadAll();
                return companies.Cast<ILetterSender>().ToList();
            }
            if (structure == Configuration.CompanyStructure.OfficePerLawyer)
            {
                var employees = new EmployeeList();
                employees.ReadActiveEmployees();
                return employees.Select(employee => (ILetterSender)new EmployeeSender(employee)).ToList();
            }
            return new List<ILetterSender>();
        }

        /// <summary>
        /// The answer an unanswered question starts with: every choice for a pick question, no for
        /// yes/no, zero for numbers and amounts, today for a date; null where the user must choose
        /// (a case, client or invoice, or senders in a one-office structure).
        /// </summary>
        public static object GetDefaultAnswer(ReportQuestion question)
        {
            var type = AnswerType(question);
            if (IsList(type))
            {
                var choices = GetChoices(question);
                if (choices.Count == 0 && question.QuestionType == QuestionTypeEnum.SelectSenders)
                    return null;
                return ToList(type, choices.Cast<object>());
            }
            switch (question.QuestionType)
            {
                case QuestionTypeEnum.YesNo: return false;
                case QuestionTypeEnum.Integer: return 0;
                case QuestionTypeEnum.Money: return 0m;
                case QuestionTypeEnum.Date: return DateTime.Today;
                default: return null;
            }
        }

        /// <summary>Whether the wizard asks the question: senders only when the office structure has senders to choose from.</summary>
        public static bool IsAsked(ReportQuestion question)
        {
            return question.QuestionType != QuestionTypeEnum.SelectSenders
                || Configuration.Instance.GetCompanyStructure() != Configuration.CompanyStructure.OneCompany;
        }

        /// <summary>Gives every unanswered question of the report its default answer.</summary>
        public static void FillDefaults(IReportWithQuestions report)
        {
            foreach (var question in report.GetQuestions().Where(q => q.Answer == null))
                question.Answer = GetDefaultAnswer(question);
        }

        /// <summary>
        /// Sets the answer from what the user gave: chosen items for a pick question, text or a
        /// value for the others ("12", "1.250,50", "31-12-2024", "ja").
        /// </summary>
        public static void SetAnswer(ReportQuestion question, object value)
        {
            var type = AnswerType(question);
            if (value == null || (value is string text && text.Trim().Length == 0))
                question.Answer = null;
            else if (IsList(type))
                question.Answer = ToList(type, ((IEnumerable)value).Cast<object>());
            else if (value is string s)
                question.Answer = Parse(question.QuestionType, s.Trim());
            else if (type != typeof(object) && !type.IsInstanceOfType(value))
                question.Answer = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            else
                question.Answer = value;
        }

        /// <summary>A required question needs an answer (a chosen item, not an empty id or list); then the question's own check runs.</summary>
        public static DataValidation Validate(ReportQuestion question)
        {
            var validation = new DataValidation();
            var answer = question.Answer;
            bool missing = answer == null || (answer is Guid id && id == Guid.Empty)
                || (answer is ICollection list && list.Count == 0 && question.QuestionType != QuestionTypeEnum.SelectSenders);
            if (missing)
            {
                if (question.IsRequiredParameter)
                    validation.AddMessage("Geef een waarde op voor '" + question.Question + "'.", DataValidationEnumeration.Error);
                return validation;
            }
            if (question.Validate != null)
                validation.AddDataValidation(question.Validate(answer));
            return validation;
        }

        public static DataValidation Validate(IReportWithQuestions report)
        {
            var validation = new DataValidation();
            foreach (var question in report.GetQuestions())
                validation.AddDataValidation(Validate(question));
            return validation;
        }

        private static object Parse(QuestionTypeEnum questionType, string text)
        {
            var dutch = CultureInfo.GetCultureInfo("nl-NL");
            switch (questionType)
            {
                case QuestionTypeEnum.Integer:
                    if (int.TryParse(text, NumberStyles.Integer, dutch, out int number)) return number;
                    break;
                case QuestionTypeEnum.Money:
                    if (decimal.TryParse(text.Replace("€", string.Empty).Trim(), NumberStyles.Number, dutch, out decimal amount)) return amount;
                    break;
                case QuestionTypeEnum.Date:
                    if (DateTime.TryParse(text, dutch, DateTimeStyles.None, out DateTime date)) return date.Date;
                    break;
                case QuestionTypeEnum.YesNo:
                    var lower = text.ToLowerInvariant();
                    if (lower == "ja" || lower == "j" || lower == "true") return true;
                    if (lower == "nee" || lower == "n" || lower == "false") return false;
                    break;
                case QuestionTypeEnum.Case:
                case QuestionTypeEnum.Client:
                case QuestionTypeEnum.Invoice:
                    if (Guid.TryParse(text, out Guid id)) return id;
                    break;
            }
            throw new FormatException("'" + text + "' is geen geldige waarde.");
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        private static object ToList(Type listType, IEnumerable<object> items)
        {
            var list = (IList)Activator.CreateInstance(listType);
            var itemType = listType.GetGenericArguments()[0];
            foreach (var item in items.Where(itemType.IsInstanceOfType))
                list.Add(item);
            return list;
        }

        /// <summary>A lawyer as the sender of his own invoices.</summary>
        private sealed class EmployeeSender : ILetterSender
        {
            private readonly Employee _employee;

            public EmployeeSender(Employee employee)
            {
                _employee = employee;
            }

            public Guid Id => _employee.Id;
            public string FullName => _employee.FullName;
            public string ShortName => _employee.ShortName;
            public string VatNumber => Configuration.Instance.GetSettingAsString("OfficeVatNumber");
            public string TradeRegisterNumber => Configuration.Instance.GetSettingAsString("OfficeTradeRegisterNumber");
            public override string ToString() => FullName;
        }
    }
}
