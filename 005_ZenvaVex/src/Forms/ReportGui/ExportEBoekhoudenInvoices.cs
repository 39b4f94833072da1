/*
 * Wizard page for exporting invoices to e-Boekhouden.nl as an Excel .xlsx workbook. The
 * constructor sets the dialog filter and turns on debtor export, and the two factory overrides
 * hand the ExportAccountingSystem base the matching invoice and debtor exporters.
 */
using ZenvaVex.Forms.ReportGui;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace ZenvaVex.Forms.ReportGui
{
	class ExportEBoekhoudenInvoices : ExportAccountingSystem
	{
		public ExportEBoekhoudenInvoices(PathWizardForm wizardForm)
		{
			_wizardForm = wizardForm;
			_filePattern = "Microsoft Excel (*.xlsx)|*.xlsx|Alle bestanden (*.*)|*.*";
			_exportDebtors = true;
		}

		public override string Caption
		{
			get { return "Exporteren naar e-Boekhouden.nl"; }
		}

		protected override ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem()
		{
			return new ExportInvoicesToEBoekhoudenXls();
		}

		protected override ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem()
		{
			return new ExportDebtorsToEBoekhoudenXls();
		}
	}
}
