/*
 * Edits and deletes third-party (escrow) payments, mirroring the invoice payment commands from the
 * other side. A link to an invoice payment is found from each loaded entry's InvoicePaymentId, not
 * by a separate query. The delete dialog offers extra choices only when some entry is linked.
 * Choosing to delete the linked invoice payments removes them before the third-party payments.
 * Choosing to delete only the mutation leaves the invoice payments untouched.
 */
using Norlania.BusinessLogic;
using Ookii.Dialogs.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenvaVex.Forms.ThirdPartyPaymentGui;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Commands
{
    internal static class ThirdPartyPaymentCommands
    {
        /// <param name="id">De id van de betaling.</param>
        public static void Edit(Guid id)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen betaling geselecteerd.");
                    return;
                }

                EditThirdPartyPayment editPayment = new EditThirdPartyPayment(id);
                editPayment.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <param name="id">De id van de betaling.</param>
        public static void Delete(Guid id)
        {
            if (id.Equals(Guid.Empty))
            {
                MessageBox.Show("U heeft geen betaling geselecteerd.");
                return;
            }

            Delete(new List<Guid>() { id });
        }

        /// <summary>
        /// Returns nothing, so callers cannot tell whether anything was deleted. Null or empty
        /// input only shows a message.
        /// </summary>
        public static void Delete(ICollection<Guid> thirdPartyPaymentIds)
        {
            if (thirdPartyPaymentIds == null || thirdPartyPaymentIds.Count == 0)
            {
                MessageBox.Show("U heeft geen betaling geselecteerd.");
                return;
            }

            // Zoek de derdengeldbetalingen op de database op basis van de id's.
            ThirdPartyPaymentList paymentList = new ThirdPartyPaymentList();
            // The loaded list drives the button label, the link detection and both delete loops
            // below.
            paymentList.ReadList(new ThirdPartyPaymentFilter { ThirdPartyPaymentIds = thirdPartyPaymentIds });

            using (TaskDialog taskDialog = new TaskDialog())
            {
                TaskDialogButton cancelButton = new TaskDialogButton("Nee");
                // The button label counts the loaded payments, while the message and heading count
                // the ids passed in.
                TaskDialogButton deleteThirdPartyPaymentsButton = new TaskDialogButton(
                    "Ja, " + (paymentList.Count > 1 ? $"{paymentList.Count} mutaties" : "deze mutatie") + " verwijderen");
                TaskDialogButton deleteThirdPartyPaymentAndInvoicePaymentButton = new TaskDialogButton("Ja, verwijder ook de verrekening met de declaratie");
                TaskDialogButton deleteOnlyThirdPartyPaymentButton = new TaskDialogButton("Ja, verwijder alleen de derdengeldmutatie");
                taskDialog.ButtonStyle = TaskDialogButtonStyle.CommandLinks;

                // A single linked entry among many is enough to switch the dialog to the
                // three-choice form.
                bool anyInvoiceLinked = paymentList.Any(thirdPartyPayment => thirdPartyPayment.InvoicePaymentId != Guid.Empty);
                bool thirdPartyPaymentsMultiple = thirdPartyPaymentIds.Count > 1;
                string message;
                if (anyInvoiceLinked)
                {
                    if (thirdPartyPaymentsMultiple)
                    {
                        message =
                            $"Eén of meer van de geselecteerde derdengeldmutaties is verrekend met een declaratie.{Environment.NewLine}" +
                            $"Weet u heel zeker dat u de {thirdPartyPaymentIds.Count} geselecteerde mutaties uit de derdengeldadministratie wilt verwijderen?";
                    }
                    else
                    {
                        message =
                            $"De geselecteerde derdengeldmutatie is verrekend met een declaratie.{Environment.NewLine}" +
                            $"Weet u heel zeker dat u de geselecteerde mutatie uit de derdengeldadministratie wilt verwijderen?";
                    }

                    taskDialog.Buttons.Add(cancelButton);
                    taskDialog.Buttons.Add(deleteThirdPartyPaymentAndInvoicePaymentButton);
                    taskDialog.Buttons.Add(deleteOnlyThirdPartyPaymentButton);
                }
                else
                {
                    if (thirdPartyPaymentsMultiple)
                    {
                        message = $"Weet u zeker dat u de {thirdPartyPaymentIds.Count} geselecteerde betalingen uit de derdengeldadministratie wilt verwijderen?";
                    }
                    else
                    {
                        message = $"Weet u zeker dat u de geselecteerde betaling uit de derdengeldadministratie wilt verwijderen?";
                    }

                    taskDialog.Buttons.Add(cancelButton);
                    taskDialog.Buttons.Add(deleteThirdPartyPaymentsButton);
                }

                taskDialog.WindowTitle = "Urios";
                // The heading becomes "Mutaties" when more than one id was given, and "Mutatie"
                // otherwise.
                taskDialog.MainInstruction = "Mutatie" + (thirdPartyPaymentsMultiple ? "s" : "") + " uit derdengeldadministratie verwijderen?";
                taskDialog.Content = message;

                var result = taskDialog.ShowDialog();

                // Collects the InvoicePaymentId of every loaded third-party payment, then loads
                // and deletes those invoice payments before the mutations themselves.
                if (result == deleteThirdPartyPaymentAndInvoicePaymentButton)
                {
                    // Eerst verwijderen we de gekoppelde verrekeningen/facturen.
                    PaymentList invoicePaymentList = new PaymentList();
                    invoicePaymentList.ReadList(new PaymentFilter()
                    {
                        PaymentIds = paymentList.Select(p => p.InvoicePaymentId)
                    });

                    foreach (UriosCommon.BusinessLayer.Entities.Payment invoicePayment in invoicePaymentList)
                    {
                        invoicePayment.Delete();
                    }
                }

                // All three delete buttons remove every loaded mutation. After the delete-only
                // choice, the linked invoice payments stay in place and are not changed here.
                if (result == deleteThirdPartyPaymentsButton || result == deleteOnlyThirdPartyPaymentButton || result == deleteThirdPartyPaymentAndInvoicePaymentButton)
                {
                    // Nu kunnen de derdengeldmutaties verwijderd worden.
                    foreach (UriosCommon.BusinessLayer.Entities.ThirdPartyPayment thirdPartyPayment in paymentList)
                    {
                        thirdPartyPayment.Delete();
                    }

                    // Cancel, or any other result, leaves the using block without deleting
                    // anything.
                    return;
                }
            }
        }
    }
}
