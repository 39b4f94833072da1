/*
 * Opens an edit form for one role, given the record or its Id, with a single RolePanel tab and the
 * neutral caption colour; Show displays it.
 */
using System;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.RoleGui
{
	/// <summary>
	/// Edit role form.
	/// </summary>
	internal class EditRole
	{
		#region Private fields
		EditForm _editForm;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Private, so an instance always has a role to edit.
		/// </summary>
		private EditRole()
		{
		}
		
		public EditRole(Guid id) : this(new Role(id))
		{
		}
		
		public EditRole(Role role)
		{
			this._editForm = new EditForm();
			this._editForm.Caption = "Rol bewerken";
			this._editForm.CaptionColor = Global.NeutralColor;
			this._editForm.CaptionDeleteButton = "Verwijder rol";
			this._editForm.BusinessObject = role;
			this._editForm.AddTab("Rol", new RolePanel());
		}
		#endregion
		
		#region Public methods
		public void Show()
		{
			GuiMethods.ShowForm(this._editForm);
		}
		#endregion
	}
}
