/*
 * Panel in the concept invoice editor, giving its caption, button caption and control, with init
 * and save steps and a shared wizard session.
 */
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.InvoiceGui.Edit
{
    internal interface IEditInvoicePanel
    {
        string ButtonCaption { get; }
        string Caption { get; }
        UriosControl Panel { get; }
        ConceptInvoice Invoice { get; set; }

        void Init();
        void Save();
        IPathWizardSession Session { get; set; }
    }
}
