/*
 * Wizard page for exporting invoices to Yuki as XML; only an invoice exporter is supplied to the
 * ExportAccountingSystem base.
 */
using ZenvaVex.Forms.ReportGui;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace ZenvaVex.Forms.ReportGui
{
	class ExportYukiInvoices : ExportAccountingSystem
	{
		public ExportYukiInvoices(PathWizardForm wizardForm)
		{
			_wizardForm = wizardForm;
			_filePattern = "XML (*.xml)|*.xml|Alle bestanden (*.*)|*.*";
		}

		public override string Caption
		{
			get { return "Exporteren naar Yuki"; }
		}

		protected override ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem()
		{
			return new ExportInvoicesToYuki();
		}

		protected override ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem()
		{
			// Yuki gets no debtor exporter, and the constructor does not set _exportDebtors.
			return null;
		}
	}
}
