using System;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.MobileDeviceGui
{
    /// <summary>
    /// This class implements all Forms that are needed to administrate
    /// mobile devices.
    /// </summary>
    internal class EditMobileDevice
	{
        #region Init

        /// <summary>
        /// The form to show.
        /// </summary>
        private EditForm _editForm;

        /// <summary>
        /// Hide the default constructor.
        /// </summary>
        private EditMobileDevice()
        {
        }

        /// <summary>
        /// Constructor. Work with an existing mobile device.
        /// </summary>
        /// <param name="id">The ID of the device to edit.</param>
        public EditMobileDevice(Guid id) : this(new MobileDevice(id)) { }

        /// <summary>
        /// Constructor. Work with an existing mobile device.
        /// </summary>
        /// <param name="mobile">The mobile device to edit.</param>
		public EditMobileDevice(MobileDevice mobile)
		{
            _editForm = new EditForm();
            _editForm.Caption = "Mobiele apparaten bewerken";
            _editForm.CaptionColor = Global.ActivityColor;
            _editForm.CaptionDeleteButton = "Verwijder mobiele apparate";
            _editForm.BusinessObject = mobile;
            // The same panel is used for entering devices, so the edit and enter forms stay in
            // line.
            _editForm.AddTab("Afkorting", new MobileDevicePanel());
        }

        #endregion Init


        /// <summary>
        /// Show the form.
        /// </summary>
        public void Show()
		{
            GuiMethods.ShowForm(_editForm);
        }
    }
}
