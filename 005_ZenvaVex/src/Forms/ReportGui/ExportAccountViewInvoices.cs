/*
 * Wizard page for exporting invoices to AccountView as COM Talk XML. The ExportAccountingSystem
 * base gets its wizard and file filter from the constructor, and its invoice and debtor exporters
 * from the two factory overrides, with debtor export switched on.
 */
using ZenvaVex.Forms.ReportGui;
using UriosCommon.BusinessLayer.Export.Debtors;
using UriosCommon.BusinessLayer.Export.Invoices;

namespace ZenvaVex.Forms.ReportGui
{
	class ExportAccountViewInvoices : ExportAccountingSystem
	{
		public ExportAccountViewInvoices(PathWizardForm wizardForm)
		{
			_wizardForm = wizardForm;
			_filePattern = "XML (*.xml)|*.xml|Alle bestanden (*.*)|*.*";
			_exportDebtors = true;
		}

		public override string Caption
		{
			get { return "Exporteren naar AccountView (COM Talk XML)"; }
		}

		protected override ExportInvoicesToAccountingSystem NewExportInvoicesToAccountingSystem()
		{
			return new ExportInvoicesToAccountView();
		}

		protected override ExportDebtorsToAccountingSystem NewExportDebtorsToAccountingSystem()
		{
			return new ExportDebtorsToAccountView();
		}
	}
}
