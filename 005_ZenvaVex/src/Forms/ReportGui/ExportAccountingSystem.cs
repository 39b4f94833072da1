/*
 * Gives a derived panel for one accounting package the means to export final invoices.
 * OnCreateControl builds, once, a date range that defaults to the previous calendar month, an
 * invoice grid and an export button. Toon pushes the range into the grid's filter and requeries.
 * Exporteren writes the ticked invoices through the exporter object that the subclass creates.
 * Subclasses supply the file filter, the debtor flag and both factories; the debtor factory is
 * called only when _exportDebtors is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.ReportGui
{
    /// <summary>
    /// Step of the report wizard that exports final invoices to an accounting package: the
    /// invoices of a period are listed, and the ticked ones are written to a file in the
    /// package's format (and their debtors beside it, for packages that take debtors).
    /// </summary>
    internal abstract class ExportAccountingSystem : PathWizardPanel
    {
        protected PathWizardForm _wizardForm;
        /// <summary>File dialog filter of the package's export file.</summary>
        protected string _filePattern;
        /// <summary>Whether the debtors of the invoices are exported too.</summary>
        protected bool _exportDebtors;

        private FlatTextBox _textFrom, _textTo;
        private ExportInvoiceGrid _grid;

        protected abstract ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem();

        /// <summary>Null when the package takes no debtors.</summary>
        protected abstract ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem();

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // The guard keeps the controls from being added a second time if OnCreateControl runs
            // again.
            if (_initialized) return;
            _initialized = true;

            // Example: on 15 March the range becomes 1 February up to the last day of February; in
            // January, AddMonths moves the start back to 1 December of the year before, and
            // AddDays(-1) gives 31 December.
            DateTime firstOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            Controls.Add(GuiMethods.CreateLabel("Declaraties van", 0, _y2));
            _textFrom = GuiMethods.CreateTextBox(_x100, 0, _x100);
            _textFrom.Type = FlatTextBoxType.Date;
            _textFrom.DateValue = firstOfMonth.AddMonths(-1);
            Controls.Add(GuiMethods.CreateLabel("t/m", _x200 + _x10, _y2));
            _textTo = GuiMethods.CreateTextBox(_x200 + _x50, 0, _x100);
            _textTo.Type = FlatTextBoxType.Date;
            _textTo.DateValue = firstOfMonth.AddDays(-1);
            Button buttonShow = GuiMethods.CreateButton("Toon", _x400 - _x25, 0, _x75);
            buttonShow.Height = _textTo.Height;
            buttonShow.Click += (sender, e) => ShowInvoices();
            Controls.AddRange(new Control[] { _textFrom, _textTo, buttonShow });
            _enterKeyList.Add(_textFrom);
            _enterKeyList.Add(_textTo);

            // The grid is created with the same default range as the two date boxes.
            _grid = new ExportInvoiceGrid(_textFrom.DateValue, _textTo.DateValue, Guid.Empty);
            // The grid runs from below the date row to 2 * _y50 above the bottom, which leaves
            // room for the export button.
            _grid.SetBounds(0, _y25 + _y10, ClientSize.Width, ClientSize.Height - 2 * _y50);
            _grid.Anchor = AllAnchorStyles();
            Controls.Add(_grid);

            Button buttonExport = GuiMethods.CreateButton("Exporteren", 0, ClientSize.Height - _y25 - _y5, _x150, Properties.Resources.disk);
            buttonExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonExport.Click += (sender, e) => Export();
            Controls.Add(buttonExport);
            _enterKeyList.Add(buttonExport);
        }

        private void ShowInvoices()
        {
            // Changing the boxes alone does not change the list; the new range takes effect only
            // through Requery.
            _grid.Filter.FromDate = _textFrom.DateValue;
            _grid.Filter.ToDate = _textTo.DateValue;
            _grid.Requery();
        }

        private void Export()
        {
            List<Guid> invoiceIds = _grid.GetCheckedRowIds();
            // With nothing ticked, the user gets a hint and no file dialog is opened.
            if (invoiceIds.Count == 0)
            {
                MessageBox.Show("Vink de declaraties aan die u wilt exporteren.", Caption);
                return;
            }
            var (chosen, fileName) = Tools.GetFileNameFromSaveFileDialog(this, _filePattern);
            // Cancelling the save dialog ends the export without writing anything.
            if (!chosen) return;

            // The hourglass is released in finally, so it clears on success, on a caught error and
            // on any exception that passes through.
            MainForm.Instance.SetHourglass();
            try
            {
                ExportInvoicesToAccountingSystem invoices = NewExportInvoicesToAccountingSystem();
                invoices.Export(invoiceIds, fileName);
                // The message uses the count reported by the exporter, not the number of ticked
                // rows.
                string message = string.Format("{0} declaratie(s) geëxporteerd naar {1}.", invoices.NumberOfExportedInvoices, fileName);

                // The debtors of the same invoice ids go into a file whose name is derived from
                // the invoice file; a null factory result skips this step.
                ExportDebtorsToAccountingSystem debtors = _exportDebtors ? NewExportDebtorsToAccountingSystem() : null;
                if (debtors != null)
                {
                    string debtorsFile = ExportDebtorsToAccountingSystem.FileNameBeside(fileName);
                    debtors.Export(invoiceIds, debtorsFile);
                    message += Environment.NewLine + string.Format("{0} debiteur(en) geëxporteerd naar {1}.", debtors.NumberOfExportedDebtors, debtorsFile);
                }
                MessageBox.Show(message, Caption);
            }
            catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException || exc is UriosException)
            {
                MessageBox.Show("Het exporteren is mislukt: " + ((exc as UriosException)?.UserMessage ?? exc.Message), Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }
    }
}
