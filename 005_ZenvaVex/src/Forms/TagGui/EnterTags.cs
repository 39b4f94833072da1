/*
 * Sets up a repeated-entry form for new tags around a TagPanel; Show displays it, then clears the
 * panel so the next Show starts empty.
 */
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.TagGui
{
	internal class EnterTags
	{
		#region Fields (1)

		private RepetitiveInputForm _inputForm;
		#endregion

		#region Constructors (1)

		public EnterTags() {
			_inputForm = new RepetitiveInputForm();
			_inputForm.Panel = new TagPanel();
			_inputForm.Caption = "Labels invoeren";
			_inputForm.CaptionColor = Global.NeutralColor;
		}
		#endregion

		#region Methods (1)

		// Public Methods (1) 

		public void Show() {
			GuiMethods.ShowForm(_inputForm);
			((IRepetitiveInputPanel)_inputForm.Panel).Clean();
		}
		#endregion
	}
}
