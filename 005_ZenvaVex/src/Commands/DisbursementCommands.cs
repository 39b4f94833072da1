/*
 * Static command handlers that open disbursement forms or delete a disbursement. Each handler
 * turns a UriosException into a message box showing its user message. Edit and delete first reject
 * an empty Guid with a message, and delete goes ahead only when the disbursement's delete
 * validation, shown through ShowMessages, returns true.
 */
using System;
using ZenvaVex.Forms.DisbursementGui;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using System.Windows.Forms;

namespace ZenvaVex.Commands
{
    static class DisbursementCommands
    {
        
        public static void EnterDisbursements()
        {
            // The hourglass is set before the try, so the finally block always releases it,
            // including when the form throws and the catch shows the message.
            MainForm.Instance.SetHourglass();
            try
            {
                EnterDisbursements form = new EnterDisbursements();
                form.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        public static void EditDisbursement(Guid id)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen verschot geselecteerd.");
                    return;
                }

                EditDisbursement form = new EditDisbursement(id);
                form.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        internal static void DeleteDisbursement(Guid id)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen verschot geselecteerd.");
                    return;
                }

                Disbursement disbursement = new Disbursement(id);
                // Validation runs first, and the delete call goes through a cast to
                // ActivityOrDisbursement<DisbursementClient>.
                if (disbursement.DeleteValidation().ShowMessages())
                {
                    ((ActivityOrDisbursement<DisbursementClient>)disbursement).Delete();
                }
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }
    }
}
