/*
 * Builds a question form for one report and writes the answers back into it. OnCreateControl fills
 * in the report's default answers and adds the optional description. For each asked question it
 * adds a label and an input that fits the question's type, records the question in _asked and adds
 * a function that reads the control to _readers. The two lists grow together, so index i of one
 * matches index i of the other. OnMakeReportClick relies on this to set each answer, then
 * validates the whole report and, if the messages allow it, opens the report window and closes the
 * form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxdeRel.Reports;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using WPFExtensions.Forms.FlowDocumentGui;

namespace ZenvaVex.Forms.ReportGui
{
    /// <summary>
    /// The questions of one report, each with its default answer; "Rapport maken" takes the answers,
    /// checks them and shows the report in the report window (print, save, copy).
    /// </summary>
    internal class ReportQuestionsPanel : PathWizardPanel
    {
        private readonly IReportWithQuestions _report;
        private readonly List<Func<object>> _readers = new List<Func<object>>();
        private readonly List<ReportQuestion> _asked = new List<ReportQuestion>();

        public ReportQuestionsPanel(IReportWithQuestions report)
        {
            _report = report;
        }

        public override string Caption => _report.Title;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Defaults are filled in before building, so each input starts from the default
            // answer, and questions that are not asked keep theirs.
            ReportQuestionAnswers.FillDefaults(_report);
            int y = 0;
            if (!string.IsNullOrEmpty(_report.Description))
            {
                Label description = GuiMethods.CreateLabel(_report.Description, 0, y);
                description.AutoSize = false;
                description.Width = _x600;
                // The description gets a fixed block of three lines, _x600 wide.
                description.Height = 3 * _lineHeight;
                Controls.Add(description);
                y += 3 * _lineHeight;
            }
            foreach (ReportQuestion question in _report.GetQuestions().Where(ReportQuestionAnswers.IsAsked))
            {
                Controls.Add(GuiMethods.CreateLabel(question.Question, 0, y));
                y = AddInput(question, y);
                _asked.Add(question);
            }
            Button ok = GuiMethods.CreateButton("Rapport maken", _x200, y + _y10, _x200, Properties.Resources.arrow_right);
            ok.BackColor = NorlaniaColors.OkGreen;
            ok.Click += OnMakeReportClick;
            Controls.Add(ok);
            _enterKeyList.Add(ok);
        }

        /// <summary>The input of one question at the right of its label; returns the top of the next one.</summary>
        private int AddInput(ReportQuestion question, int y)
        {
            switch (question.QuestionType)
            {
                case QuestionTypeEnum.YesNo:
                    CheckBox check = GuiMethods.CreateCheckBox("ja", _x200, y);
                    // Ticked only when the answer is a boxed true; null or any other type leaves
                    // it unticked.
                    check.Checked = question.Answer is bool yes && yes;
                    Controls.Add(check);
                    _readers.Add(() => check.Checked);
                    return y + _lineHeight;
                case QuestionTypeEnum.Date:
                case QuestionTypeEnum.Integer:
                case QuestionTypeEnum.Money:
                    FlatTextBox box = GuiMethods.CreateTextBox(_x200, y, _x150);
                    box.Type = question.QuestionType == QuestionTypeEnum.Date ? FlatTextBoxType.Date : question.QuestionType == QuestionTypeEnum.Integer ? FlatTextBoxType.Integer : FlatTextBoxType.Money;
                    // Only an answer whose runtime type matches is shown; any other answer leaves
                    // the box unset.
                    if (question.Answer is DateTime date) box.DateValue = date;
                    else if (question.Answer is int number) box.IntegerValue = number;
                    else if (question.Answer is decimal amount) box.DecimalValue = amount;
                    Controls.Add(box);
                    _enterKeyList.Add(box);
                    // The reader picks the box's date, integer or decimal value by the question
                    // type at the time it is called.
                    _readers.Add(() => question.QuestionType == QuestionTypeEnum.Date ? box.DateValue : question.QuestionType == QuestionTypeEnum.Integer ? (object)box.IntegerValue : box.DecimalValue);
                    return y + _lineHeight;
                case QuestionTypeEnum.Case:
                case QuestionTypeEnum.Client:
                case QuestionTypeEnum.Invoice:
                    FlatTextBox search = GuiMethods.CreateTextBox(_x200, y, _x400);
                    Controls.Add(search);
                    _enterKeyList.Add(search);
                    var couple = new CoupleData(SearchList(question.QuestionType)) { InputBox = search, InputForm = FindForm() };
                    // A stored non-empty id is preselected in the search box.
                    if (question.Answer is Guid id && id != Guid.Empty) couple.SetId(id);
                    // Returns the Guid kept in the box's Tag, or Guid.Empty when nothing was
                    // chosen.
                    _readers.Add(() => search.Tag is Guid chosen ? chosen : Guid.Empty);
                    return y + _lineHeight;
                default:
                    // Every other question type becomes a multi-choice list five lines high.
                    var list = new CheckedListBox { Left = _x200, Top = y, Width = _x400, Height = 5 * _lineHeight, CheckOnClick = true };
                    var chosenItems = question.Answer as IEnumerable;
                    // A null or non-enumerable answer gives an empty set, so nothing starts
                    // ticked.
                    var chosenSet = new HashSet<object>(chosenItems?.Cast<object>() ?? Enumerable.Empty<object>());
                    foreach (object item in ReportQuestionAnswers.GetChoices(question))
                        list.Items.Add(item, chosenSet.Contains(item) || chosenSet.Any(c => SameId(c, item)));
                    Controls.Add(list);
                    _readers.Add(() => list.CheckedItems.Cast<object>().ToList());
                    // This input is taller, so the next row starts five lines plus _y5 lower.
                    return y + 5 * _lineHeight + _y5;
            }
        }

        /// <summary>
        /// An empty id never matches; for example, two separate client objects with the same Id
        /// count as the same.
        /// </summary>
        private static bool SameId(object a, object b) => IdOf(a) != Guid.Empty && IdOf(a) == IdOf(b);

        /// <summary>
        /// Only business objects and letter senders have an id here; anything else gives
        /// Guid.Empty.
        /// </summary>
        private static Guid IdOf(object item) => item is BusinessObject entity ? entity.Id : item is ILetterSender sender ? sender.Id : Guid.Empty;

        /// <summary>
        /// Cases and clients are read with empty filters; any type other than Case or Client, which
        /// here can only be Invoice, reads all final invoices.
        /// </summary>
        private static ICoupleDataList SearchList(QuestionTypeEnum type)
        {
            switch (type)
            {
                case QuestionTypeEnum.Case:
                    var cases = new CaseList();
                    cases.ReadList(new CaseFilter());
                    return cases;
                case QuestionTypeEnum.Client:
                    var clients = new ClientList();
                    clients.ReadList(new ClientFilter());
                    return clients;
                default:
                    var invoices = new FinalInvoiceList();
                    invoices.ReadAll();
                    return invoices;
            }
        }

        private void OnMakeReportClick(object sender, EventArgs e)
        {
            var validation = new DataValidation();
            for (int i = 0; i < _asked.Count; i++)
            {
                try
                {
                    // A FormatException from reading or setting an answer becomes an error message
                    // for that question instead of stopping the loop.
                    ReportQuestionAnswers.SetAnswer(_asked[i], _readers[i]());
                }
                catch (FormatException ex)
                {
                    validation.AddMessage(_asked[i].Question + ": " + ex.Message, DataValidationEnumeration.Error);
                }
            }
            // Per-question errors and the report's own validation are combined, so all of them are
            // shown together.
            validation.AddDataValidation(ReportQuestionAnswers.Validate(_report));
            // When ShowMessages returns false, the form stays open for correction.
            if (!validation.ShowMessages()) return;
            new ViewDocumentWindow((BaseReport)_report).ShowReport();
            FindForm()?.Close();
        }
    }
}
