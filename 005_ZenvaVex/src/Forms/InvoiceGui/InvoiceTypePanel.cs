/*
 * Shows one button for each invoice type that fits the client and case stored in the wizard
 * session. The client-and-case pair comes from the session under ClientWithCase. A missing case
 * gives a plain fee button. For a case, the case type picks the button, and for standard cases the
 * client's pro deo flag and the fee policy also matter. Advance and expenses-only buttons are
 * always added. A click reads the route value back from the clicked button's Tag, appends it to
 * the session route and raises the OK event.
 */
using System;
using System.Windows.Forms;

using ZenvaVex.Forms.InvoiceGui;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    internal class InvoiceTypePanel : InvoicePanel
    {
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // An earlier step must have stored a ClientBillingInformation under ClientWithCase; if
            // the value is null, reading .Client below throws.
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);

            var eh = new EventHandler(OnNextClick);
            var client = clientWithCase.Client;
            var dossier = clientWithCase.Case;

            // Each AddMultipleChoiceButton call returns the next vertical position, so the buttons
            // stack downward from _y5.
            var y = _y5;

            if (dossier == null)
            {
                y = this.AddMultipleChoiceButton("Honorarium declareren", 0x100000u, eh, y);
            }
            else
            {
                // Case types not listed here get no case-specific button, only the two added after
                // the switch.
                switch (dossier.CaseType)
                {
                    case CaseType.Standard:
                    case CaseType.MfaPro:
                        // Pro deo takes precedence over the fee policy, so a pro deo client on a
                        // fixed-price case is offered "Toevoeging declareren".
                        if (CaseClient.GetCaseClient(dossier.Id, client.Id).IsProDeo == Norlania.Library.DataTypes.Trivalent.True)
                        {
                            y = this.AddMultipleChoiceButton("Toevoeging declareren", 0x300000u, eh, y);
                        }
                        else if (dossier.FeePolicy.Type == FeePolicyType.FixedPrice)
                        {
                            y = this.AddMultipleChoiceButton("Vaste prijs declareren", 0x200000u, eh, y);
                        }
                        else
                        {
                            y = this.AddMultipleChoiceButton("Honorarium declareren", 0x100000u, eh, y);
                        }

                        break;
                    case CaseType.Criminal:
                        y = this.AddMultipleChoiceButton("Honorarium procesadvocaat declareren", 0x400000u, eh, y);
                        break;
                    case CaseType.Succession:
                        y = this.AddMultipleChoiceButton("Aan boedel declareren", 0x500000u, eh, y);
                        break;
                }
            }

            // in all cases handle this
            y = this.AddMultipleChoiceButton("Voorschot declareren", 0x600000u, eh, y);
            y = this.AddMultipleChoiceButton("Alleen verschotten declareren", 0x700000u, eh, y);
        }

        protected override void OnNextClick(object sender, EventArgs e)
        {
            // The cast needs sender to be a Button whose Tag is a boxed uint; any other sender or
            // Tag type throws InvalidCastException.
            var route = (uint)((Button)sender).Tag;
            // The route is appended before the OK event is raised, so whatever handles that event
            // already sees the chosen route.
            _session.AddToRoute(route);
            this.RaiseOkClickedEvent(sender, e);
        }
    }
}
