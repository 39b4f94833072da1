/*
 * Lets the user import payments from one of four bookkeeping sources, each offered as a button
 * whose Tag carries a route value. The click handler maps that value to a file filter and an
 * importer object. ImportPayments then asks for a file, runs the import behind a progress window
 * and reports how many payments were read.
 */
using UriosCommon.BusinessLayer.Import.Payments;
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.ReportGui
{
    class ImportPanel : PathWizardPanel
    {
        protected override void OnCreateControl()
        {
	        base.OnCreateControl();

	        EventHandler handler = new EventHandler(OnButtonClick);
			int y = 0;

			_enterKeyList = new EnterControlList();

			y += _lineHeight;
			y = AddMultipleChoiceButton("Exact Online: bankboek", UriosPath.ImportPaymentsFromExactOnline, handler, y, this);
			y = AddMultipleChoiceButton("SnelStart: debiteurenboek", UriosPath.ImportPaymentsFromSnelStart, handler, y, this);
			y = AddMultipleChoiceButton("ADF Auditfile", UriosPath.ImportPaymentsFromAuditfile, handler, y, this);
			y = AddMultipleChoiceButton("ADF XML Auditfile", UriosPath.ImportPaymentsFromXmlAuditfile, handler, y, this);
        }

        public override string Caption
        {
            get { return "Gegevens importeren"; }
        }

        protected void OnButtonClick(object sender, EventArgs e)
        {
	        // The unboxing cast needs each button's Tag to hold a boxed uint, otherwise it throws
	        // InvalidCastException.
	        var uriosPath = (uint) (sender as Button).Tag;

	        switch (uriosPath)
	        {
				case UriosPath.ImportPaymentsFromSnelStart:
					ImportPayments("csv-bestand (*.csv)|*.csv", new ImportPaymentsFromSnelStart());
					break;
				case UriosPath.ImportPaymentsFromAuditfile:
					ImportPayments("ADF Auditfile (*.adf)|*.adf", new ImportPaymentsFromAuditfile());
					break;
				case UriosPath.ImportPaymentsFromXmlAuditfile:
					ImportPayments("ADF XML Auditfile (*.xaf,*.xml)|*.xaf;*.xml", new ImportPaymentsFromXmlAuditfile());
					break;
				case UriosPath.ImportPaymentsFromExactOnline:
					ImportPayments("Exact Online (*.xml)|*.xml", new ImportPaymentsFromExactOnline());
					break;
				default:
					_session.AddToRoute(uriosPath);
					RaiseOkClickedEvent(sender, e);
					break;
	        }
        }

		private void ImportPayments(string fileFilter, IImportPayments importPayments)
		{
			var fileDialog = new OpenFileDialog();

			(var result, var filename) = UriosCommon.Tools.GetFileNameFromFileDialog(this, fileFilter, fileDialog);
			var ok = result;
			// A cancelled dialog returns here, before any progress window is created or the cursor
			// is changed.
			if (!ok) return;

			var progress = new OnTopProgressMessage();
			Form form = this.FindForm();
			try
			{
			  form.Cursor = Cursors.WaitCursor;

				progress.Text = "Bezig met inlezen van betalingen . . .";
				progress.Show();
				// DoEvents lets the progress window paint before the import runs synchronously on
				// the UI thread.
				Application.DoEvents();
				
				importPayments.Filename = filename;
				importPayments.ImportPayments();
				
				MessageBox.Show(String.Format("{0} betalingen ingelezen.", importPayments.CountSuccesfulImportedPayments));
			}
			finally
			{
				// This runs even when the import throws, so the progress window is closed and the
				// cursor restored; the exception still propagates because there is no catch.
				progress.Hide();
				progress.Close();
				progress.Dispose();

				form.Cursor = Cursors.Default;
			}
		}
    }
}
