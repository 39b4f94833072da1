/*
 * Wizard page that exports invoices to AFAS Profit as a text file. Its two factory overrides hand
 * the AFAS invoice and debtor exporters to the ExportAccountingSystem base, and the constructor
 * switches debtor export on.
 */
using ZenvaVex.Forms.ReportGui;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace ZenvaVex.Forms.ReportGui
{
	class ExportAFASProfitInvoices : ExportAccountingSystem
	{
		public ExportAFASProfitInvoices(PathWizardForm wizardForm)
		{
			_wizardForm = wizardForm;
			_filePattern = "Tekstbestand (*.txt)|*.txt|Alle bestanden (*.*)|*.*";
			_exportDebtors = true;
		}

		public override string Caption
		{
			get { return "Exporteren naar AFAS Profit"; }
		}

		protected override ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem()
		{
			return new ExportInvoicesToAFASProfit();
		}

		protected override ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem()
		{
			return new ExportDebtorsToAFASProfit();
		}
	}
}
