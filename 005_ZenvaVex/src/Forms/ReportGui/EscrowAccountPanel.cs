/*
 * Offers three escrow-account report choices as stacked buttons in a path wizard. When one is
 * clicked, it appends that button's route value to the session and signals the wizard to continue,
 * the same way for each button.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.ReportGui
{
	class EscrowAccountPanel : PathWizardPanel
	{
		public override string Caption
		{
			get { return "Rapporten derdengeld"; }
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			EventHandler handler = new EventHandler(OnButtonClick);
			int y = 0;

			_enterKeyList = new EnterControlList();

			y += _lineHeight;
			y = AddMultipleChoiceButton("Dossiers met openstaand saldo", UriosPath.EscrowAccountReportCase, handler, y, this);
			y = AddMultipleChoiceButton("Mutaties/betalingen in alle dossiers", UriosPath.EscrowAccountReportTransactions, handler, y, this);
			y = AddMultipleChoiceButton("Mutaties/betalingen in één dossier", UriosPath.EscrowAccountReportTransactionsOnCase, handler, y, this);
		}

		protected void OnButtonClick(object sender, EventArgs e)
		{
			var button = sender as Button;
			// The unboxing cast needs Tag to hold a boxed uint; any other type throws
			// InvalidCastException, and a non-Button sender gives a null reference.
			_session.AddToRoute((uint) button.Tag);
			RaiseOkClickedEvent(sender, e);
		}
	}
}
