/*
 * Provides the insolvency branch of the report wizard. A choice panel adds the chosen sub-route
 * and moves on. Two panels built on a shared base then ask for an insolvency case and make a
 * document. The base builds the case search box and calls the subclass's OnCaseChosen when a case
 * is picked or the box is left, so defaults can be filled in. On the OK button it checks that a
 * case was chosen, calls Make and closes the form. Subclasses call AddBox after
 * base.OnCreateControl, because _y holds the next free row.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Commands;
using S = ZenvaVex.Forms.ReportGui.ReportWizardSession;

namespace ZenvaVex.Forms.ReportGui
{
    /// <summary>The Recofa documents of an insolvency case.</summary>
    internal class InsolvencyChoicePanel : PathWizardPanel
    {
        public override string Caption => "Insolventies - Recofa";

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            int y = _lineHeight;
            // Each call returns the top of the next button, so y moves down from one button to the
            // next.
            y = AddMultipleChoiceButton("Verslag (tijdregistratie per tijdschrijfgroep)", S.CHOICE2_RECOFA_REPORT, OnChoice, y);
            AddMultipleChoiceButton("Verzoek voorschot op salaris", S.CHOICE2_RECOFA_RETAINER_REQUEST, OnChoice, y);
        }

        private void OnChoice(object sender, EventArgs e)
        {
            // The button's Tag holds the route code; adding it before raising OK lets the wizard
            // build the next level's panel.
            _session.AddToRoute((uint)((Button)sender).Tag);
            RaiseOkClickedEvent(sender, e);
        }
    }

    /// <summary>Base of the Recofa steps: the insolvency case is chosen first.</summary>
    internal abstract class RecofaCasePanel : PathWizardPanel
    {
        protected FlatTextBox _textCase;
        protected int _y;

        /// <summary>
        /// The case box's Tag holds the chosen case id; a non-Guid or empty Tag yields null, and
        /// every read constructs a new Case.
        /// </summary>
        protected Case ChosenCase => _textCase.Tag is Guid id && id != Guid.Empty ? new Case(id) : null;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _y = 0;
            Controls.Add(GuiMethods.CreateLabel("Dossier", 0, _y));
            _textCase = GuiMethods.CreateTextBox(_x200, _y, _x400);
            Controls.Add(_textCase);
            _enterKeyList.Add(_textCase);
            var cases = new CaseList();
            // Only cases of the insolvency type are offered.
            cases.ReadList(new CaseFilter { CaseType = CaseType.Insolvency });
            var couple = new CoupleData(cases) { InputBox = _textCase, InputForm = FindForm() };
            couple.SelectionChanged += (sender, e) => OnCaseChosen();
            // OnCaseChosen runs on selection and again whenever the box is left, so each run
            // refills the subclass's boxes from the case.
            _textCase.Leave += (sender, e) => OnCaseChosen();
            _y += _lineHeight;
        }

        /// <summary>
        /// Puts a label at the left and a box at _x200 on the current row, then moves _y down one
        /// line.
        /// </summary>
        protected FlatTextBox AddBox(string label, FlatTextBoxType type)
        {
            Controls.Add(GuiMethods.CreateLabel(label, 0, _y));
            FlatTextBox box = GuiMethods.CreateTextBox(_x200, _y, _x150);
            box.Type = type;
            Controls.Add(box);
            _enterKeyList.Add(box);
            _y += _lineHeight;
            return box;
        }

        protected void AddOkButton(string text)
        {
            // The button goes just below the current _y, so it must be added after the last
            // AddBox.
            Button ok = GuiMethods.CreateButton(text, _x200, _y + _y10, _x200, Properties.Resources.arrow_right);
            ok.BackColor = NorlaniaColors.OkGreen;
            ok.Click += OnOkClick;
            Controls.Add(ok);
            _enterKeyList.Add(ok);
        }

        protected abstract void OnCaseChosen();

        private void OnOkClick(object sender, EventArgs e)
        {
            Case c = ChosenCase;
            if (c == null)
            {
                MessageBox.Show("Kies een dossier.");
                return;
            }
            try
            {
                // The form closes only when Make succeeds; an application exception shows its
                // message and leaves the form open, while other exceptions propagate.
                Make(c);
                FindForm()?.Close();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        protected abstract void Make(Case c);
    }

    /// <summary>A new report of the case: its number and period, then the report shown (printable, deletable).</summary>
    internal class RecofaReportPanel : RecofaCasePanel
    {
        private FlatTextBox _textNumber, _textBegin, _textEnd;

        public override string Caption => "Verslag";

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _textNumber = AddBox("Verslagnummer", FlatTextBoxType.Integer);
            _textBegin = AddBox("Periode van", FlatTextBoxType.Date);
            _textEnd = AddBox("t/m", FlatTextBoxType.Date);
            AddOkButton("Verslag maken");
        }

        protected override void OnCaseChosen()
        {
            Case c = ChosenCase;
            if (c == null) return;
            // The new report proposed for the case supplies the suggested number and period.
            RecofaReport report = RecofaTools.NewReport(c);
            _textNumber.IntegerValue = report.Number;
            _textBegin.DateValue = report.BeginDate;
            _textEnd.DateValue = report.EndDate;
        }

        protected override void Make(Case c)
        {
            // The values come from the boxes as the user left them, and the report is saved before
            // it is shown.
            var report = new RecofaReport { CaseId = c.Id, Number = _textNumber.IntegerValue, BeginDate = _textBegin.DateValue, EndDate = _textEnd.DateValue };
            RecofaTools.SaveReport(report);
            RecofaReportCommands.ShowReport(report);
        }
    }

    /// <summary>
    /// A request for an advance on the salary over reports of the case: the realised assets and
    /// boedelfactor (through 2018) are kept on the case, the basic hour rate of the year as the
    /// office's setting; then the request is made and shown.
    /// </summary>
    internal class RecofaRetainerRequestPanel : RecofaCasePanel
    {
        private FlatTextBox _textFirst, _textLast, _textActief, _textBoedelfactor, _textBasicRate;

        public override string Caption => "Verzoek voorschot op salaris";

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            _textFirst = AddBox("Van verslag", FlatTextBoxType.Integer);
            _textLast = AddBox("t/m verslag", FlatTextBoxType.Integer);
            _textActief = AddBox("Gerealiseerd actief", FlatTextBoxType.Money);
            // Leaving the assets box recomputes the factor from the entered amount and the last
            // factor date, overwriting whatever was typed in the factor box.
            _textActief.Leave += (sender, e) => _textBoedelfactor.DecimalValue = RecofaTools.Boedelfactor(RecofaTools.LastBoedelfactorDate, _textActief.DecimalValue);
            _textBoedelfactor = AddBox("Boedelfactor (t/m 2018)", FlatTextBoxType.Decimal2);
            // Starts at 1 until a case supplies its stored factor.
            _textBoedelfactor.DecimalValue = 1m;
            _textBasicRate = AddBox("Basisuurtarief " + DateTime.Today.Year, FlatTextBoxType.Money);
            _textBasicRate.DecimalValue = RecofaTools.GetEnteredBasicHourRate(DateTime.Today.Year);
            AddOkButton("Voorschotverzoek maken");
        }

        protected override void OnCaseChosen()
        {
            Case c = ChosenCase;
            if (c == null) return;
            var reports = RecofaTools.ReadReports(c.Id);
            RecofaRetainerRequest last = c.GetLastRecofaRetainerRequest();
            // Continues after the last request. For example, if that request ended at report 3,
            // the first is 4; with no earlier request, the first is 1.
            _textFirst.IntegerValue = last == null ? 1 : last.LastReportNumber + 1;
            // The last number is the highest report number of the case, or equal to the first
            // number when the case has no reports.
            _textLast.IntegerValue = reports.Count == 0 ? _textFirst.IntegerValue : reports.Max(r => r.Number);
            _textActief.DecimalValue = c.BoedelActief;
            _textBoedelfactor.DecimalValue = c.BoedelFactor;
        }

        protected override void Make(Case c)
        {
            // The year's rate is written only when the entered value differs from the stored one.
            if (_textBasicRate.DecimalValue != RecofaTools.GetEnteredBasicHourRate(DateTime.Today.Year))
                RecofaTools.SetBasicHourRate(DateTime.Today.Year, _textBasicRate.DecimalValue);
            // The assets and factor are saved on the case before the request is created from it.
            c.BoedelActief = _textActief.DecimalValue;
            c.BoedelFactor = _textBoedelfactor.DecimalValue;
            c.Save();
            RecofaReportCommands.ShowRetainerRequest(RecofaTools.CreateRetainerRequest(c, _textFirst.IntegerValue, _textLast.IntegerValue));
        }
    }
}
