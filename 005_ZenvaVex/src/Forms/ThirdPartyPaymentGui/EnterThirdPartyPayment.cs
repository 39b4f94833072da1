/*
 * Sets up a repeated-entry form for third-party payments, incoming by default, whose caption and
 * panel direction follow isIncoming; Show clears the panel once ShowForm returns.
 */
using System;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ThirdPartyPaymentGui
{
	internal class EnterThirdPartyPayment
	{
		#region Fields (1)
		private RepetitiveInputForm _inputForm;
		#endregion

		#region Constructors (1)
		public EnterThirdPartyPayment() : this(true) { }
		public EnterThirdPartyPayment(bool isIncoming) {
			_inputForm = new RepetitiveInputForm();
			_inputForm.Panel = new ThirdPartyPaymentPanel(isIncoming);
			_inputForm.Caption = isIncoming ? "Nieuwe betaling derdengelden" : "Nieuwe uitgaande betaling";
			_inputForm.CaptionColor = Global.ThirdPartyPaymentDarkColor;
		}
		#endregion

		#region Methods (2)

		// Public Methods (2) 

		public void Show() {
			GuiMethods.ShowForm(_inputForm);
			((IRepetitiveInputPanel)_inputForm.Panel).Clean();
		}
		
		/// <summary>
		/// Presets the case; without it the user must pick one, since WriteProperties throws when
		/// no case id is set.
		/// </summary>
		public void SetCaseId(Guid caseId) {
			((ThirdPartyPaymentPanel)_inputForm.Panel).CaseId = caseId;
		}
		#endregion
	}
}
