/*
 * Drives the report wizard by rebuilding the current panel from the session's route. StartWizard
 * creates the session if needed, sets the title and colour, wires Previous to step back one level,
 * then shows the first panel and the form. SetNextPanel reads Level1 and Level2 to choose the
 * panel, passes it the session and hooks the OK handler. The choice panels add their code to the
 * route before raising OK, so the next call lands one level deeper. The offered reports are built
 * once, on first use, and the report-choice route stores a 1-based index into them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxdeRel.Reports;
using UriosCommon;
using UriosCommon.BusinessLayer;
using ZenvaVex.Forms;
using S = ZenvaVex.Forms.ReportGui.ReportWizardSession;

namespace ZenvaVex.Forms.ReportGui
{
    /// <summary>
    /// The report wizard of the main menu: first the kind of report, then its own steps. The route
    /// codes are those of ReportWizardSession (one hex digit per level).
    /// </summary>
    internal class ReportWizard : PathWizard
    {
        /// <summary>
        /// Stays null until Reports is first read, then holds the filtered, sorted list.
        /// </summary>
        private List<IReportWithQuestions> _reports;

        /// <summary>The reports of AllReports this office is offered: by licence name, and the management reports only with that module.</summary>
        private List<IReportWithQuestions> Reports => _reports ?? (_reports = OfferedReports());

        private static List<IReportWithQuestions> OfferedReports()
        {
            // The office names of all valid licences are joined with spaces into one string, which
            // each report checks in VisibleForThisCustomer.
            string licensedName = string.Join(" ", LicenseManager.Instance.GetAllValidLicenses().Select(license => license.OfficeName));
            // Sorting by title fixes the order that ReportChoicePanel shows and that the stored
            // route index points into.
            return AllReports.GetAllReports()
                .Where(report => report.VisibleForThisCustomer(licensedName) && (!report.NeedsModuleManagementReports || Configuration.Instance.ModuleSalesReports))
                .OrderBy(report => report.Title).ToList();
        }

        public override void StartWizard()
        {
            // A session that was already set is kept and not replaced.
            if (_session == null) _session = new S();
            _wizardForm.Caption = "Rapportages";
            _wizardForm.CaptionColor = Global.NeutralColor;
            _wizardForm.PreviousClicked += (sender, e) =>
            {
                _session.WithdrawOneStep();
                SetNextPanel();
            };
            SetNextPanel();
            GuiMethods.ShowForm(_wizardForm);
        }

        protected override void SetNextPanel()
        {
            // Unhooks the outgoing panel so it can no longer fire the wizard's OK handler.
            if (_panel != null) _panel.OkClicked -= _okClickedHandler;
            // Previous is disabled only on the start panel, where Level1 is 0.
            _wizardForm.PreviousButtonEnabled = _session.Level1 != 0;
            switch (_session.Level1)
            {
                case S.CHOICE1_REPORT_EXPORT:
                    _panel = _session.Level2 == 0 ? new ExportChoicePanel() : NewExportPanel(_session.Level2);
                    break;
                case S.CHOICE1_REPORT_IMPORT:
                    _panel = new ImportPanel();
                    break;
                case S.CHOICE1_REPORT_OTHER:
                    // Level2 holds the list index plus one, so 0 means no choice yet; for example,
                    // route value 3 selects Reports[2], and the panel gets a Clone of that entry.
                    _panel = _session.Level2 == 0 ? new ReportChoicePanel(Reports) : (PathWizardPanel)new ReportQuestionsPanel(Reports[(int)_session.Level2 - 1].Clone());
                    break;
                case S.CHOICE1_INSOLVENCY:
                    // Any nonzero Level2 other than the report code opens the retainer-request
                    // panel.
                    _panel = _session.Level2 == 0 ? new InsolvencyChoicePanel()
                        : _session.Level2 == S.CHOICE2_RECOFA_REPORT ? new RecofaReportPanel() : (PathWizardPanel)new RecofaRetainerRequestPanel();
                    break;
                case S.CHOICE1_ESCROW_ACCOUNT:
                    _panel = _session.Level2 == 0 ? new EscrowAccountPanel() : (PathWizardPanel)new ReportQuestionsPanel(NewEscrowReport(_session.Level2));
                    break;
                default:
                    // Level1 0 and any unknown code both fall back to the start panel.
                    _panel = new StartPanel();
                    break;
            }
            // The panel gets the session before it is shown, so its choice handlers can add to the
            // route.
            _panel.Session = _session;
            _wizardForm.CurrentPanel = _panel;
            _panel.OkClicked += _okClickedHandler;
        }

        private PathWizardPanel NewExportPanel(uint choice)
        {
            switch (choice)
            {
                case S.CHOICE2_EXPORT_AFASPROFIT_INVOICES: return new ExportAFASProfitInvoices(_wizardForm);
                case S.CHOICE2_EXPORT_ACCOUNT_VIEW_DECLARATIES: return new ExportAccountViewInvoices(_wizardForm);
                case S.CHOICE2_EXPORT_ACUMULUS_INVOICES: return new ExportAcumulusInvoices(_wizardForm);
                case S.CHOICE2_EXPORT_EBOEKHOUDEN_INVOICES: return new ExportEBoekhoudenInvoices(_wizardForm);
                case S.CHOICE2_EXPORT_IMUIS_INVOICES: return new ExportImuisInvoices(_wizardForm);
                case S.CHOICE2_EXPORT_YUKI_INVOICES: return new ExportYukiInvoices(_wizardForm);
                case S.CHOICE2_EXPORT_ZOHO_BOOKS_INVOICES: return new ExportZohoBooksInvoices(_wizardForm);
                // An unknown code throws, with the code in eight hex digits in the technical text
                // and a Dutch message for the user.
                default: throw new UriosCommon.UriosException("Unknown export choice " + choice.ToString("X8") + ".", "Onbekende keuze in de rapportagewizard.");
            }
        }

        private static IReportWithQuestions NewEscrowReport(uint choice)
        {
            switch (choice)
            {
                case UriosPath.EscrowAccountReportCase: return new EscrowAccountSaldoNotZeroReport();
                case UriosPath.EscrowAccountReportTransactions: return new EscrowPaymentsReport();
                case UriosPath.EscrowAccountReportTransactionsOnCase: return new EscrowPaymentByCase();
                default: throw new UriosException("Unknown escrow report choice " + choice.ToString("X8") + ".", "Onbekende keuze in de rapportagewizard.");
            }
        }

        /// <summary>The kinds of report.</summary>
        private class StartPanel : PathWizardPanel
        {
            public override string Caption => "Kies een soort rapportage";

            protected override void OnCreateControl()
            {
                base.OnCreateControl();
                int y = _lineHeight;
                y = AddMultipleChoiceButton("Managementrapportages", S.CHOICE1_REPORT_OTHER, OnChoice, y);
                // The insolvency, escrow and export choices each pass their module setting from
                // Configuration; management reports and payment import are added without one.
                y = AddMultipleChoiceButton("Insolventies - Recofa", S.CHOICE1_INSOLVENCY, OnChoice, y, this, 0, Configuration.Instance.ModuleInsolvency);
                y = AddMultipleChoiceButton("Derdengelden", S.CHOICE1_ESCROW_ACCOUNT, OnChoice, y, this, 0, Configuration.Instance.ModuleThirdPartyPaymentAdministration);
                y = AddMultipleChoiceButton("Declaraties exporteren naar boekhouding", S.CHOICE1_REPORT_EXPORT, OnChoice, y, this, 0, Configuration.Instance.ModuleExportToAccountingSoftware);
                AddMultipleChoiceButton("Betalingen importeren", S.CHOICE1_REPORT_IMPORT, OnChoice, y);
            }

            private void OnChoice(object sender, EventArgs e)
            {
                // The button's Tag holds the route code for this choice.
                _session.AddToRoute((uint)((System.Windows.Forms.Button)sender).Tag);
                RaiseOkClickedEvent(sender, e);
            }
        }

        /// <summary>The accounting packages that invoices can be exported to.</summary>
        private class ExportChoicePanel : PathWizardPanel
        {
            public override string Caption => "Declaraties exporteren naar";

            protected override void OnCreateControl()
            {
                base.OnCreateControl();
                int y = _lineHeight;
                y = AddMultipleChoiceButton("AccountView", S.CHOICE2_EXPORT_ACCOUNT_VIEW_DECLARATIES, OnChoice, y);
                y = AddMultipleChoiceButton("AFAS Profit", S.CHOICE2_EXPORT_AFASPROFIT_INVOICES, OnChoice, y);
                y = AddMultipleChoiceButton("Acumulus", S.CHOICE2_EXPORT_ACUMULUS_INVOICES, OnChoice, y);
                y = AddMultipleChoiceButton("e-Boekhouden.nl", S.CHOICE2_EXPORT_EBOEKHOUDEN_INVOICES, OnChoice, y);
                y = AddMultipleChoiceButton("iMUIS", S.CHOICE2_EXPORT_IMUIS_INVOICES, OnChoice, y);
                y = AddMultipleChoiceButton("Yuki", S.CHOICE2_EXPORT_YUKI_INVOICES, OnChoice, y);
                AddMultipleChoiceButton("Zoho Books", S.CHOICE2_EXPORT_ZOHO_BOOKS_INVOICES, OnChoice, y);
            }

            private void OnChoice(object sender, EventArgs e)
            {
                _session.AddToRoute((uint)((System.Windows.Forms.Button)sender).Tag);
                RaiseOkClickedEvent(sender, e);
            }
        }

        /// <summary>Every offered report by title, its description beside the list.</summary>
        private class ReportChoicePanel : PathWizardPanel
        {
            private readonly List<IReportWithQuestions> _reports;

            public ReportChoicePanel(List<IReportWithQuestions> reports)
            {
                _reports = reports;
            }

            public override string Caption => "Kies een rapportage";

            protected override void OnCreateControl()
            {
                base.OnCreateControl();
                var list = new ListBox { Left = 0, Top = 0, Width = _x300, Height = 12 * _lineHeight };
                list.Items.AddRange(_reports.Cast<object>().ToArray());
                var description = new Label { Left = _x300 + _x10, Top = 0, Width = _x300, Height = 12 * _lineHeight };
                // The label beside the list shows the selected report's description.
                list.SelectedIndexChanged += (sender, e) => description.Text = (list.SelectedItem as IReportWithQuestions)?.Description;
                list.DoubleClick += OnChoice;
                var next = GuiMethods.CreateButton("Volgende", _x300 + _x10, list.Bottom + _y10, _x200, Properties.Resources.arrow_right);
                next.Click += OnChoice;
                Controls.Add(list);
                Controls.Add(description);
                Controls.Add(next);
                _enterKeyList.Add(list);
                _enterKeyList.Add(next);
                // The first report is preselected so Volgende works at once; an empty list leaves
                // the index at -1.
                if (_reports.Count > 0) list.SelectedIndex = 0;
            }

            private void OnChoice(object sender, EventArgs e)
            {
                // The index is read from the first ListBox among the controls; -1 means nothing is
                // selected, and the step does nothing.
                int index = Controls.OfType<ListBox>().First().SelectedIndex;
                if (index < 0) return;
                // Stored plus one, so a route value of 0 still means nothing chosen.
                _session.AddToRoute((uint)index + 1);
                RaiseOkClickedEvent(sender, e);
            }
        }
    }
}
