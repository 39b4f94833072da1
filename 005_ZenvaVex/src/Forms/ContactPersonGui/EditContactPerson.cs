/*
 * Opens an edit form for an existing contact person with two tabs: one for personal details and
 * one for contact details. The form is built in the constructor and shown only when Show is
 * called.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.BusinessLogic;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ContactPersonGui
{
    class EditContactPerson
    {
        #region Constructors

        /// <summary>
        /// Loads the person by id and passes it to the other constructor.
        /// </summary>
        public EditContactPerson(Guid id)
            : this(new ContactPerson(id))
        {
        }

        public EditContactPerson(ContactPerson contactPerson)
        {
            _editForm = new EditForm();
            // The form is widened by 130 DPI-scaled pixels to fit the panels.
            _editForm.Width += _editForm.DpiAwareX(130);
            _editForm.Caption = "Contactpersoon bewerken";
            _editForm.CaptionDeleteButton = "Verwijder persoon";
            _editForm.BusinessObject = contactPerson;
            _editForm.AddTab("Contactpersoon", new ContactPersonPanel());
            _editForm.AddTab("Contactgegevens", new ContactPanel());
        }

        #endregion

        #region Methods and properties

        public void Show()
        {
            GuiMethods.ShowForm(_editForm);
        }

        #endregion

        #region Private methods and properties

        /// <summary>
        /// The private parameterless constructor means no instance can be made without a contact
        /// person.
        /// </summary>
        private EditContactPerson()
        {
        }

        private EditForm _editForm;

        #endregion
    }
}
