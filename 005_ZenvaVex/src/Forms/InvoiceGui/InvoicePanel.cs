/*
 * Base of the invoice wizard steps. `CreateInvoiceTypeButtons` chooses which invoice kinds to
 * offer from the case type, the relation's pro deo status in that case, and the fee policy. It
 * stacks one button per kind top-down in a panel pinned to the bottom. Every button click goes to
 * `OnNextClick`, which subclasses override to read the route from the button's Tag.
 * `CheckClientCaseRelationship` rebuilds those buttons whenever it rejects a choice.
 */
using System;
using System.Windows.Forms;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>
    /// A step of the new-invoice wizard. Steps that pick a client (and case) show the invoice kinds
    /// that fit it as buttons in PanelButtons; each button's Tag holds its level-3 route id.
    /// </summary>
    internal abstract class InvoicePanel : PathWizardPanel
    {
        protected int _leftMargin;

        protected InvoicePanel()
        {
            _leftMargin = 0;
        }

        public override string Caption => "Soort declaratie kiezen";

        public Panel PanelButtons { get; private set; }

        /// <summary>
        /// The default only raises the OK event; overrides store session input first, then call
        /// `RaiseOkClickedEvent` themselves.
        /// </summary>
        protected virtual void OnNextClick(object sender, EventArgs e)
        {
            RaiseOkClickedEvent(sender, e);
        }

        /// <summary>(Re)builds, at the bottom of the step, the buttons of the invoice kinds that fit case (may be null) and client.</summary>
        protected void CreateInvoiceTypeButtons(Case aCase, Client client)
        {
            // The old panel is removed and disposed, so repeated relation changes do not stack
            // button panels.
            if (PanelButtons != null)
            {
                Controls.Remove(PanelButtons);
                PanelButtons.Dispose();
            }
            PanelButtons = new Panel { Left = 0, Width = ClientSize.Width, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom };
            EventHandler handler = OnNextClick;
            // `y` accumulates: each `AddMultipleChoiceButton` returns the next free y, and the
            // final value becomes the panel height.
            int y = 0;
            // Without a case, only hour fee is offered, plus the two general kinds added after the
            // switch.
            if (aCase == null)
                y = AddMultipleChoiceButton("Honorarium declareren", (uint)InvoiceWizardSession.Choice3.HourFee, handler, y, PanelButtons, _x100);
            else
            {
                switch (aCase.CaseType)
                {
                    case CaseType.Insolvency:
                        y = AddMultipleChoiceButton("Aan boedel declareren", (uint)InvoiceWizardSession.Choice3.InsolvencyPanel, handler, y, PanelButtons, _x100);
                        break;
                    case CaseType.Procuratie:
                        y = AddMultipleChoiceButton("Honorarium procesadvocaat declareren", (uint)InvoiceWizardSession.Choice3.FixedPriceInterim, handler, y, PanelButtons, _x100);
                        break;
                    default:
                        // The two pro deo buttons appear only when a client is given and its
                        // relation in this case has `IsProDeo` True. They come before the fee
                        // button.
                        if (client != null && CaseClient.GetCaseClient(aCase.Id, client.Id).IsProDeo == Trivalent.True)
                        {
                            y = AddMultipleChoiceButton("Toevoeging declareren", (uint)InvoiceWizardSession.Choice3.ProDeoCase, handler, y, PanelButtons, _x100);
                            y = AddMultipleChoiceButton("Opvolgingsvergoeding declareren", (uint)InvoiceWizardSession.Choice3.SuccessionFee, handler, y, PanelButtons, _x100);
                        }
                        // Cases other than insolvency and procuratie get either fixed price or
                        // hour fee, depending on the fee policy type.
                        if (aCase.FeePolicy.Type == FeePolicyType.FixedPrice)
                            y = AddMultipleChoiceButton("Vaste prijs declareren", (uint)InvoiceWizardSession.Choice3.FixedPriceFirst, handler, y, PanelButtons, _x100);
                        else
                            y = AddMultipleChoiceButton("Honorarium declareren", (uint)InvoiceWizardSession.Choice3.HourFee, handler, y, PanelButtons, _x100);
                        break;
                }
            }
            // Retainer and disbursements-only are added after every branch, so they are always
            // offered.
            y = AddMultipleChoiceButton("Voorschot declareren", (uint)InvoiceWizardSession.Choice3.Retainer, handler, y, PanelButtons, _x100);
            y = AddMultipleChoiceButton("Alleen verschotten declareren", (uint)InvoiceWizardSession.Choice3.DisbursementsOnly, handler, y, PanelButtons, _x100);
            PanelButtons.Height = y;
            // Setting the top to the client height minus `y` puts the panel flush with the bottom.
            // For example, `y` 90 in a 400-high step gives top 310.
            PanelButtons.Top = ClientSize.Height - y;
            Controls.Add(PanelButtons);
        }

        /// <summary>
        /// Checks whether client and case can be billed on route; when not, tells why and returns
        /// true, so the step stays open.
        /// </summary>
        protected bool CheckClientCaseRelationship(Client client, Case aCase, uint route)
        {
            // The conditions are checked in order and the first one that fails gives the message.
            // An archived case on the pro deo route reports only the archive.
            string message = null;
            if (client == null || aCase == null)
                message = "Kies een dossier en een relatie.";
            else if (aCase.CasePhase == CasePhase.Archived)
                message = "Het dossier " + aCase + " is gearchiveerd en kan niet meer gedeclareerd worden.";
            else if (route == (uint)InvoiceWizardSession.Choice3.ProDeoCase
                     && CaseClient.GetCaseClient(aCase.Id, client.Id).IsProDeo != Trivalent.True)
                message = "De relatie " + client + " heeft in dit dossier geen toevoeging.";
            if (message == null)
                return false;
            MessageBox.Show(message);
            // The buttons are rebuilt so the user can pick another kind. Returning true tells the
            // caller to stop.
            CreateInvoiceTypeButtons(aCase, client);
            return true;
        }
    }
}
