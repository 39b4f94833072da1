using System;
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
        public override void StartWizard()
        {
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
            if (_panel != null) _panel.OkClicked -= _okClickedHandler;
            _wizardForm.PreviousButtonEnabled = _session.Level1 != 0;
            switch (_session.Level1)
            {
                case S.CHOICE1_REPORT_EXPORT:
                    _panel = _session.Level2 == 0 ? new ExportChoicePanel() : NewExportPanel(_session.Level2);
                    break;
                case S.CHOICE1_REPORT_IMPORT:
                    _panel = new ImportPanel();
                    break;
                default:
                    _panel = new StartPanel();
                    break;
            }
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
                default: throw new UriosCommon.UriosException("Unknown export choice " + choice.ToString("X8") + ".", "Onbekende keuze in de rapportagewizard.");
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
                y = AddMultipleChoiceButton("Declaraties exporteren naar boekhouding", S.CHOICE1_REPORT_EXPORT, OnChoice, y, this, 0, Configuration.Instance.ModuleExportToAccountingSoftware);
                AddMultipleChoiceButton("Betalingen importeren", S.CHOICE1_REPORT_IMPORT, OnChoice, y);
            }

            private void OnChoice(object sender, EventArgs e)
            {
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
    }
}
