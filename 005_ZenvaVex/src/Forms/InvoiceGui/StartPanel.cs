/*
 * Shows the first wizard step as a column of choice buttons, each built with its own route code
 * and OnNextClick as the handler. OnNextClick appends the clicked button's code to the session
 * route and raises the OK event.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.InvoiceGui
{
    class StartPanel : InvoicePanel
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            EventHandler okEvent = OnNextClick;
            _enterKeyList = new EnterControlList();
            var top = 0;
            top += _lineHeight;
            top = AddMultipleChoiceButton("1 relatie", 268435456u, okEvent, top, this);
            top = AddMultipleChoiceButton("1 dossier", 1610612736u, okEvent, top, this);
            top = AddMultipleChoiceButton("Periode / meerdere relaties", 536870912u, okEvent, top, this);
            // The subscriptions choice passes two extra arguments, the second being the
            // ModuleSubscriptionFees configuration value.
            top = AddMultipleChoiceButton("Abonnementen", 1879048192u, okEvent, top, this, 0, Configuration.Instance.ModuleSubscriptionFees);
            top = AddMultipleChoiceButton("Concept openen / beheren", 805306368u, okEvent, top, this);
            top = AddMultipleChoiceButton("Declaratie(s) crediteren", 1073741824u, okEvent, top, this);
            top = AddMultipleChoiceButton("Bedrag crediteren", 1342177280u, okEvent, top, this);
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            // Tag must hold a boxed uint, because this unboxing cast throws for any other type.
            _session.AddToRoute((uint) ((Button) sender).Tag);
            RaiseOkClickedEvent(sender, e);
        }
    }
}
