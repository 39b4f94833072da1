/*
 * Wraps a MobileDevicePanel in a RepetitiveInputForm for entering mobile devices, shows it, then
 * clears the panel's text boxes.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.MobileDeviceGui
{
    internal class EnterMobileDevice
	{
        /// <summary>
        /// The form to show.
        /// </summary>
        private RepetitiveInputForm _inputForm;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EnterMobileDevice()
		{
            _inputForm = new RepetitiveInputForm();
            // The cast in Show relies on this panel implementing IRepetitiveInputPanel, as
            // MobileDevicePanel does.
            _inputForm.Panel = new MobileDevicePanel();
            _inputForm.Caption = "Mobiele apparaten invoeren";
            _inputForm.CaptionColor = Global.ActivityColor;
		}
		
		/// <summary>
		/// Show the form.
		/// </summary>
		public void Show()
		{
            // Clean empties only the model and OS boxes, leaving the employee box unchanged.
            GuiMethods.ShowForm(_inputForm);
            ((IRepetitiveInputPanel)_inputForm.Panel).Clean();
        }
    }
}
