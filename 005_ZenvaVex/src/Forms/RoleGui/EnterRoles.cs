/*
 * Sets up a repeated-entry form for roles around one RolePanel; after ShowForm returns, Show
 * empties the panel's name and code boxes.
 */
namespace ZenvaVex.Forms.RoleGui
{
	/// <summary>
	/// Enter roles form.
	/// </summary>
	internal class EnterRoles
	{
		#region Private fields
		private RepetitiveInputForm _inputForm;
		#endregion
		
		#region Constructors
		public EnterRoles()
		{
			this._inputForm = new RepetitiveInputForm();
			this._inputForm.Panel = new RolePanel();
			this._inputForm.Caption = "Rollen invoeren";
			this._inputForm.CaptionColor = Global.NeutralColor;
		}
		#endregion
		
		#region Public methods
		public void Show()
		{
			GuiMethods.ShowForm(this._inputForm);
			((IRepetitiveInputPanel)this._inputForm.Panel).Clean();
		}
		#endregion
	}
}
