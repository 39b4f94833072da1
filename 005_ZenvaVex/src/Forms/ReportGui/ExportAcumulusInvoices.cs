/*
 * Wizard page for exporting invoices to Acumulus as a semicolon-separated CSV file; only an
 * invoice exporter is supplied to the ExportAccountingSystem base.
 */
using ZenvaVex.Forms.ReportGui;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace ZenvaVex.Forms.ReportGui
{
	class ExportAcumulusInvoices : ExportAccountingSystem
	{
		public ExportAcumulusInvoices(PathWizardForm wizardForm)
		{
			_wizardForm = wizardForm;
			_filePattern = "Puntkommagescheiden-bestand (*.csv)|*.csv|Alle bestanden (*.*)|*.*";
		}

		public override string Caption
		{
			get { return "Exporteren naar Acumulus"; }
		}

		protected override ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem()
		{
			return new ExportInvoicesToAcumulus();
		}

		protected override ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem()
		{
			// No debtor exporter is supplied for this target, and the constructor does not set
			// _exportDebtors.
			return null;
		}
	}
}
