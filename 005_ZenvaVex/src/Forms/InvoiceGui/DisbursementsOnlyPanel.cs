/*
 * A wizard panel that collects one choice, whether to settle a retainer, and records it in the
 * shared invoice wizard session under a fixed route. It then tells the wizard to move on.
 * OnCreateControl builds the layout, and OnNextClick writes the route and the retainer value
 * before raising the OK event.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using ZenvaVex.Properties;

namespace ZenvaVex.Forms.InvoiceGui
{
	class DisbursementsOnlyPanel : InvoicePanel
	{
		const uint CreateDisbursementsInvoiceRoute = 53248u;

		SettleRetainerPanel _applyRetainer;

		public override string Caption
		{
			get { return "Alleen verschotten declareren"; }
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			_enterKeyList = new EnterControlList();

			int startPosY = _lineHeight;

			_applyRetainer = new SettleRetainerPanel();
			_applyRetainer.Top = startPosY;
			Controls.Add(_applyRetainer);

			// Puts the button below the retainer panel, leaving a gap of _y5.
			startPosY += _applyRetainer.Height + _y5;

			Button buttonOk = GuiMethods.CreateButton("Volgende", _x200, startPosY, _x200, Resources.arrow_right);
			buttonOk.BackColor = NorlaniaColors.OkGreen;

			Controls.Add(_applyRetainer);
			Controls.Add(buttonOk);

			buttonOk.Click += new EventHandler(OnNextClick);
		}

		/// <summary>
		/// Adds the route before the input stored under it, and raises the OK event only after the
		/// session holds both, so the wizard's next step sees the retainer value.
		/// </summary>
		protected override void OnNextClick(object sender, EventArgs e)
		{
			_session.AddToRoute(CreateDisbursementsInvoiceRoute);
			_session.AddUserInput(CreateDisbursementsInvoiceRoute, InvoiceWizardSession.SessionKeys.ApplyRetainer, _applyRetainer.Value);

			RaiseOkClickedEvent(sender, e);
		}
	}
}
