/*
 * Narrows WizardPanel's IBusinessObject read and write to FinalInvoice. Each override rejects
 * null, then forwards to an abstract FinalInvoice overload that subclasses implement.
 */
using System;

using Norlania.BusinessLogic;

using UriosCommon.BusinessLayer.Entities;
using Norlania.GUI;

namespace ZenvaVex.Forms.InvoiceGui
{
    internal abstract class InvoiceWizardPanel : WizardPanel
    {
        public override void WriteProperties(IBusinessObject obj)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }
            // The exact runtime type is compared, so a subclass of FinalInvoice is rejected with
            // ArgumentException rather than forwarded.
            if (obj.GetType().Equals(typeof(FinalInvoice)))
            {
                this.WriteProperties((FinalInvoice)obj);
            }
            else
            {
                throw new ArgumentException("Object of wrong type.", "obj");
            }
        }

        public abstract void WriteProperties(FinalInvoice invoice);

        public override void ReadProperties(IBusinessObject obj)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }
            if (obj.GetType().Equals(typeof(FinalInvoice)))
            {
                this.ReadProperties((FinalInvoice)obj);
            }
            else
            {
                throw new ArgumentException("Object of wrong type.", "obj");
            }
        }

        public abstract void ReadProperties(FinalInvoice invoice);
    }
}
