/*
 * Edits and deletes invoice payments and keeps the linked third-party (escrow) payments consistent
 * on deletion. Delete loads the selected payments and queries EscrowAccount for rows that point at
 * them. It then shows a task dialog whose buttons depend on whether any link exists. The chosen
 * button sets the order of changes: either the linked third-party payments are deleted first and
 * then the payments, or the payments are deleted and each link's InvoicePaymentId is cleared and
 * saved. The single-id Delete wraps its id in a list and follows the same path.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Ookii.Dialogs.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenvaVex.Forms.PaymentGui;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Commands
{
    internal static class InvoicePaymentCommands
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

                EditPayment editPayment = new EditPayment(id);
                editPayment.ShowForm();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <param name="id">De id van de betaling.</param>
        public static bool Delete(Guid id)
        {
            if (id.Equals(Guid.Empty))
            {
                MessageBox.Show("U heeft geen betaling geselecteerd.");
                return false;
            }

            return Delete(new List<Guid>() { id });
        }

        /// <summary>
        /// Returns false for null or empty input and for the cancel button, and true on every other
        /// path.
        /// </summary>
        public static bool Delete(ICollection<Guid> invoicePaymentIds)
        {
            if (invoicePaymentIds == null || invoicePaymentIds.Count == 0)
            {
                MessageBox.Show("U heeft geen betaling geselecteerd.");
                return false;
            }

            // Zoek de betalingen op de database op basis van de id's.
            PaymentList paymentList = new PaymentList();
            // The payments are loaded once, before the dialog, and this same list is deleted by
            // whichever delete button is chosen.
            paymentList.ReadList(new PaymentFilter { PaymentIds = invoicePaymentIds });

            using (TaskDialog taskDialog = new TaskDialog())
            {
                TaskDialogButton cancelButton = new TaskDialogButton("Nee, betaling niet verwijderen");
                // The label uses the number of ids given. For example, 3 ids read "Ja, 3
                // betalingen verwijderen", and one id reads "Ja, deze betaling verwijderen".
                TaskDialogButton deleteInvoicePaymentsButton = new TaskDialogButton(
                    "Ja, " + (invoicePaymentIds.Count > 1 ? $"{invoicePaymentIds.Count} betalingen" : "deze betaling") + " verwijderen");
                TaskDialogButton deleteInvoicePaymentsAndThirdPartyPaymentsButton = new TaskDialogButton("Ja, verwijder ook uit de derdengeldadministratie");
                TaskDialogButton deleteOnlyInvoicePaymentButton = new TaskDialogButton("Ja, verwijder alleen de verrekening/betaling");
                taskDialog.ButtonStyle = TaskDialogButtonStyle.CommandLinks;

                // The link lookup runs before the dialog because it decides which buttons are
                // offered. Its ids are then reused by both third-party branches below.
                var thirdPartyPaymentIds = GetLinkedThirdPartyPayments(invoicePaymentIds);

                bool anyLinkedThirdPartyPaymentExists = thirdPartyPaymentIds.Any();
                bool invoicePaymentsMultiple = invoicePaymentIds.Count > 1;
                string message;
                // With any link, the user gets three choices: cancel, delete the escrow rows too,
                // or delete only the payments. Without links only cancel and the plain delete
                // button are added, so the two link branches below cannot be chosen.
                if (anyLinkedThirdPartyPaymentExists)
                {
                    if (invoicePaymentsMultiple)
                    {
                        message =
                            $"Eén of meer van de geselecteerde betalingen is ook opgenomen in de derdengeldadministratie.{Environment.NewLine}" +
                            $"Weet u heel zeker dat u de {invoicePaymentIds.Count} geselecteerde betalingen wilt verwijderen?";
                    }
                    else
                    {
                        message =
                            $"De geselecteerde betaling is ook opgenomen in de derdengeldadministratie.{Environment.NewLine}" +
                            $"Weet u heel zeker dat u de geselecteerde betaling wilt verwijderen?";
                    }

                    taskDialog.Buttons.Add(cancelButton);
                    taskDialog.Buttons.Add(deleteInvoicePaymentsAndThirdPartyPaymentsButton);
                    taskDialog.Buttons.Add(deleteOnlyInvoicePaymentButton);
                }
                else
                {
                    if (invoicePaymentsMultiple)
                    {
                        message =
                            $"Weet u zeker dat u de {invoicePaymentIds.Count} geselecteerde betalingen wilt verwijderen?";
                    }
                    else
                    {
                        message = "Weet u zeker dat u de geselecteerde betaling wilt verwijderen?";
                    }

                    taskDialog.Buttons.Add(cancelButton);
                    taskDialog.Buttons.Add(deleteInvoicePaymentsButton);
                }

                taskDialog.WindowTitle = "Urios";
                // The heading becomes "Betalingen" when more than one id was given, and "Betaling"
                // otherwise.
                taskDialog.MainInstruction = "Betaling" + (invoicePaymentsMultiple ? "en" : "") + " verwijderen?";
                taskDialog.Content = message;

                var result = taskDialog.ShowDialog();

                // Results are compared by reference against the button objects created above.
                if (result == cancelButton)
                {
                    return false;
                }

                // The linked third-party payments are reloaded by id and deleted before the
                // invoice payments.
                if (result == deleteInvoicePaymentsAndThirdPartyPaymentsButton)
                {
                    // Eerst verwijderen we de gekoppelde derdengeldmutaties.
                    ThirdPartyPaymentList thirdPartyPaymentList = new ThirdPartyPaymentList();
                    thirdPartyPaymentList.ReadList(new ThirdPartyPaymentFilter() { ThirdPartyPaymentIds = thirdPartyPaymentIds });

                    foreach (UriosCommon.BusinessLayer.Entities.ThirdPartyPayment thirdPartyPayment in thirdPartyPaymentList)
                    {
                        thirdPartyPayment.Delete();
                    }
                }

                // All three delete buttons share this loop. Only the handling of the linked escrow
                // rows differs between them.
                if (result == deleteInvoicePaymentsButton || result == deleteOnlyInvoicePaymentButton || result == deleteInvoicePaymentsAndThirdPartyPaymentsButton)
                {
                    // Nu kunnen de verrekeningen/facturen verwijderd worden.
                    foreach (UriosCommon.BusinessLayer.Entities.Payment payment in paymentList)
                    {
                        payment.Delete();
                    }

                    // Werden de derdengeldbetalingen niet verwijderd, dan maken we bij de gekoppelde derdengeldmutaties
                    // het id van de verrekening leeg.
                    if (result == deleteOnlyInvoicePaymentButton)
                    {
                        ThirdPartyPaymentList thirdPartyPaymentList = new ThirdPartyPaymentList();
                        thirdPartyPaymentList.ReadList(new ThirdPartyPaymentFilter() { ThirdPartyPaymentIds = thirdPartyPaymentIds });

                        foreach (UriosCommon.BusinessLayer.Entities.ThirdPartyPayment thirdPartyPayment in thirdPartyPaymentList)
                        {
                            thirdPartyPayment.InvoicePaymentId = Guid.Empty;
                            thirdPartyPayment.Save();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deze methode bepaalt de derdengeldmutaties die gekoppeld zijn aan de meegegeven regels uit een schuldenlijst.
        /// </summary>
        /// <param name="invoicePaymentIds">De te controleren regels uit een schuldenlijst.</param>
        private static IEnumerable<Guid> GetLinkedThirdPartyPayments(IEnumerable<Guid> invoicePaymentIds)
        {
            List<Guid> thirdPartyPaymentIds = new List<Guid>();

            using (IDbSelectCommand selectThirdPartyPaymentCommand = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                selectThirdPartyPaymentCommand.TableName = "EscrowAccount";
                selectThirdPartyPaymentCommand.AddField("EscrowAccountGUID");
                selectThirdPartyPaymentCommand.Where.AddWhere("EscrowAccountPaymentGUID", invoicePaymentIds);
                selectThirdPartyPaymentCommand.Where.AddWhere("EscrowAccountIsDeleted", false);
                selectThirdPartyPaymentCommand.Execute();

                while (selectThirdPartyPaymentCommand.Read())
                {
                    thirdPartyPaymentIds.Add(selectThirdPartyPaymentCommand.GetGuid("EscrowAccountGUID"));
                }
            }

            return thirdPartyPaymentIds;
        }
    }
}
