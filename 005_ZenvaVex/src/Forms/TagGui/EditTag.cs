/*
 * Wraps an EditForm for one Tag, loaded by id or passed in, with a single TagPanel tab; Show
 * displays it.
 */
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.TagGui
{
	internal class EditTag
	{
		#region Fields (1)

		private EditForm _editForm;
		#endregion

		#region Constructors (2)

		/// <summary>
		/// Private, so every instance is built around a tag.
		/// </summary>
		private EditTag() { }

		public EditTag(System.Guid id) : this(new Tag(id)) { }

		public EditTag(Tag role) {
			_editForm = new EditForm();
			_editForm.Caption = "Label bewerken";
			_editForm.CaptionColor = Global.NeutralColor;
			_editForm.CaptionDeleteButton = "Verwijder label";
			_editForm.BusinessObject = role;
			// create a tab for the basic data
		    _editForm.AddTab("Label", new TagPanel());
        }
		#endregion

		#region Methods (1)

		// Public Methods (1) 

		public void Show() {
			GuiMethods.ShowForm(_editForm);
		}
		#endregion
	}
}
