using System;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using System.Windows.Forms;
using Norlania.BusinessLogic;

namespace ZenvaVex.Forms.ContactPersonGui
{
    /// <summary>
    /// Base for the contact person panels: routes the generic business object calls to the typed
    /// overloads.
    /// </summary>
    abstract class ContactPersonWizardPanel : WizardPanel
    {
        /// <summary>
        /// Writes data from GUI controls to a given contact person object.
        /// </summary>
        /// <param name="client">Contact person object.</param>
        public abstract void WriteProperties(ContactPerson client);

        /// <summary>
        /// Reads data from a contact person object and displays it on the GUI controls.
        /// </summary>
        /// <param name="client">Contact person object.</param>
        public abstract void ReadProperties(ContactPerson client);

        public override void WriteProperties(IBusinessObject obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            // Exact type match, so a subclass of ContactPerson is rejected with ArgumentException
            // rather than cast.
            if (obj.GetType().Equals(typeof(ContactPerson)))
            {
                this.WriteProperties((ContactPerson)obj);
            }
            else
            {
                throw new ArgumentException("Object of wrong type.", "obj");
            }
        }

        public override void ReadProperties(IBusinessObject obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            if (obj.GetType().Equals(typeof(ContactPerson)))
            {
                ReadProperties((ContactPerson)obj);
            }
            else
            {
                throw new ArgumentException("Object of wrong type.", "obj");
            }
        }
    }
}
