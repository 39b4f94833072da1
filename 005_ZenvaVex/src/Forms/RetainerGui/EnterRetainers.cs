/*
 * Sets up a repeated-entry form for entering retainers of one client.
 */
using System;

namespace ZenvaVex.Forms.RetainerGui
{
	/// <summary>
	/// Enter retainers form.
	/// </summary>
	internal class EnterRetainers
	{
		#region Private fields
		private RepetitiveInputForm _inputForm;
		#endregion
		
		#region Constructors
		public EnterRetainers(Guid clientId)
		{
			this._inputForm = new RepetitiveInputForm();
			RetainerPanel panel = new RetainerPanel();
			// The client Id is handed to the panel before the panel is placed on the form.
			panel.SetClientId(clientId);
			this._inputForm.Panel = panel;
			this._inputForm.Caption = "Voorschot invoeren";
			this._inputForm.CaptionColor = Global.InvoiceColor;
		}
		#endregion
		
		#region Public methods
		public void Show()
		{
			GuiMethods.ShowForm(this._inputForm);
		}
		#endregion
	}
}
