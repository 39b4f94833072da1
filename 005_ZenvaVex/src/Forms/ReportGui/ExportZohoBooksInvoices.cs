/*
 * Wizard page for exporting invoices to Zoho Books as a semicolon-separated CSV file. The
 * constructor sets the dialog filter and enables debtor export, and the two factory overrides
 * supply the Zoho Books invoice and debtor exporters to the ExportAccountingSystem base.
 */
using ZenvaVex.Forms.ReportGui;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace ZenvaVex.Forms.ReportGui
{
	class ExportZohoBooksInvoices : ExportAccountingSystem
	{
		public ExportZohoBooksInvoices(PathWizardForm wizardForm)
		{
			_wizardForm = wizardForm;
			_filePattern = "Puntkommagescheiden-bestand (*.csv)|*.csv|Alle bestanden (*.*)|*.*";
			_exportDebtors = true;
		}

		public override string Caption
		{
			get { return "Exporteren naar Zoho Books"; }
		}

		protected override ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem()
		{
			return new ExportInvoicesToZohoBooks();
		}

		protected override ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem()
		{
			return new ExportDebtorsToZohoBooks();
		}
	}
}
