using System;
using IxdeRel.Reports;
using Norlania.GUI;
using WPFExtensions.Forms.FlowDocumentGui;

namespace ZenvaVex.Tabs
{
    /// <summary>The cases tab's printouts of the selected cases (cover page, relaas) and its case summary.</summary>
    internal partial class CasesTab
    {
        private DefRenderSummary _caseSummary;
        private ScrollableNorlaniaControlBox _caseSummaryBox;

        /// <summary>Renders the summary of one case into the tab's summary box (made again when the box is).</summary>
        private DefRenderSummary _defRenderSummary
        {
            get
            {
                if (_caseSummary == null || _caseSummaryBox != _summaryGroup)
                {
                    _caseSummaryBox = _summaryGroup;
                    _caseSummary = new DefRenderSummary(_summaryGroup);
                }
                return _caseSummary;
            }
        }

        /// <summary>Opens the cover page of every selected case.</summary>
        private void OnReportDoWork(object sender, EventArgs e) =>
            ShowReports(caseId =>
            {
                var report = new CoverPage();
                report.CaseId.Answer = caseId;
                return report;
            });

        /// <summary>Opens the relaas (parties, time lines, files and memos) of every selected case.</summary>
        private void OnRelaasReportDoWork(object sender, EventArgs e) =>
            ShowReports(caseId =>
            {
                var report = new RelaasReport();
                report.CaseId.Answer = caseId;
                return report;
            });

        private void ShowReports(Func<Guid, BaseReport> createReport)
        {
            MainForm.Instance.SetHourglass();
            try
            {
                foreach (Guid caseId in _newGrid.GetSelectedRowIds())
                    new ViewDocumentWindow(createReport(caseId)).ShowReport();
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }
    }
}
