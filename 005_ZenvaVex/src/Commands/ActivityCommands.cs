/*
 * Provides the UI commands for activities (time entries): entering new ones, editing or deleting
 * one, opening a case form, and listing the invoices an activity is on. The form-opening and
 * delete commands catch UriosException and show its UserMessage in a message box. One permission
 * rule applies throughout: users who are neither Administrator nor Supervisor may only act on
 * activities whose employee id equals MainForm.Instance.Employee.Id. A single activity is checked
 * against its loaded Activity entity, and a set of ids is checked with one count query on the
 * Activities table. Edit and delete load the Activity before the check, because the check reads
 * its EmployeeId.
 */
using System;
using ZenvaVex.Forms.ActivityGui;
using ZenvaVex.Forms.CaseGui;
using System.Windows.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using System.Collections.Generic;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.DataAccess.DataCommands;

namespace ZenvaVex.Commands
{
    internal static class ActivityCommands
    {
        /// <summary>
        /// Picks the employee for the new-entry form in a fixed priority. Restricted users always
        /// get themselves. Administrators and supervisors get the DefEmployee setting when it is
        /// non-empty, and otherwise pick someone in a chooser dialog. A null idCase leaves the case
        /// unset.
        /// </summary>
        public static void EnterActivities(Guid? idCase = null)
        {
            try
            {
                Configuration config = Configuration.Instance;
                // The fallback is the empty Guid's string, so a missing setting parses to
                // Guid.Empty, which the branch below treats as having no default employee.
                Guid employeeId = new Guid(config.GetSettingAsString("DefEmployee", Guid.Empty.ToString()));

                EnterActivities enterActivities = new EnterActivities();

                // Restricted users skip both the configured default and the chooser, so they
                // cannot enter activities for anyone else.
                if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.Administrator && MainForm.Instance.CurrentUserPermissions != LawyerPermission.Supervisor)
                {
                    enterActivities.SetEmployee(MainForm.Instance.Employee.Id);
                }
                else if (employeeId != Guid.Empty)
                {
                    enterActivities.SetEmployee(employeeId);
                }
                else
                {
                    ChooseEmployee chooseEmployee = new ChooseEmployee();
                    chooseEmployee.ShowDialog();
                    // If the chooser closes without a choice, Employee stays null and the method
                    // returns without showing the entry form.
                    if (chooseEmployee.Employee == null)
                        return;
                    enterActivities.SetEmployee(chooseEmployee.Employee.Id);
                }

                if (idCase != null)
                    enterActivities.SetCase((Guid)idCase);

                // Show is modeless, so this method returns while the form stays open.
                enterActivities.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <summary>
        /// Returns after a message when id is empty. Otherwise it loads the activity and builds the
        /// form, shows the form only if the permission check passes, and optionally switches to the
        /// memo tab first.
        /// </summary>
        public static void EditActivity(Guid id, bool setMemoTab)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen tijdregel geselecteerd.");
                    return;
                }

                Activity activity = new Activity(id);
                EditActivity activityFrm = new EditActivity(activity);

                // The check compares activity.EmployeeId with the current employee, so it needs
                // the Activity loaded above. On refusal the check has already shown its own
                // message.
                if (!CurrentUserMayEditActivity(activity))
                {
                    return;
                }

                if (setMemoTab)
                    activityFrm.SetMemoTab();

                activityFrm.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <summary>
        /// Same as the two-argument overload, with the memo tab left unselected.
        /// </summary>
        public static void EditActivity(Guid id)
        {
            EditActivity(id, false);
        }

        /// <summary>
        /// Unlike the activity commands, this does no permission check. When both flags are true,
        /// SetMemoTab runs before SetThirdPartyTab.
        /// </summary>
        public static void EditCase(Guid id, bool setMemoTab, bool setThirdPartyTab = false)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen dossiers geselecteerd.");
                    return;
                }

                EditCase caseForm = new EditCase(id);
                if (setMemoTab)
                    caseForm.SetMemoTab();

                if (setThirdPartyTab)
                    caseForm.SetThirdPartyTab();
                caseForm.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        public static void EditCase(Guid id)
        {
            EditCase(id, false, false);
        }

        /// <summary>
        /// Deletes only after three gates in order: a non-empty id, the ownership check, and the
        /// delete validation.
        /// </summary>
        internal static void DeleteActivity(Guid id)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen tijdregel geselecteerd.");
                    return;
                }

                Activity activity = new Activity(id);

                if (!CurrentUserMayEditActivity(activity)) { return; }

                var validationResults = activity.DeleteValidation();
                // Delete runs only when ShowMessages on the validation results returns true.
                // Otherwise the activity is kept.
                if (validationResults.ShowMessages())
                {
                    activity.Delete();
                }
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <summary>
        /// Administrators and supervisors pass without the activity being inspected. Anyone else
        /// passes only for their own activity, and on a mismatch sees the message and gets false,
        /// so callers can simply return.
        /// </summary>
        public static bool CurrentUserMayEditActivity(Activity activity)
        {
            if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.Administrator && MainForm.Instance.CurrentUserPermissions != LawyerPermission.Supervisor)
            {
                if (MainForm.Instance.Employee.Id != activity.EmployeeId)
                {
                    MessageBox.Show("Het rechtenniveau voor u is zodanig ingesteld dat u alleen uw eigen tijdregels mag bewerken.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts, in one query, the selected activities whose lawyer column differs from the
        /// current employee. For example, if 5 ids are selected and 2 belong to colleagues, the
        /// count is 2, the method returns false, and the message reports 2.
        /// </summary>
        public static bool CurrentUserMayEditActivity(ICollection<Guid> activitiesIds)
        {
            int count = 0;

            if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.Administrator && MainForm.Instance.CurrentUserPermissions != LawyerPermission.Supervisor)
            {
                using (IDbSelectCommand selectActivity = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    selectActivity.TableName = "Activities";
                    selectActivity.AddCount("ActivitiesGUID");
                    selectActivity.Where.AddWhere("ActivitiesGUID", activitiesIds);
                    selectActivity.Where.AddWhere("ActivitiesLawyerGUID", MainForm.Instance.Employee.Id, DbFieldComparer.NotEqual);
                    count = selectActivity.ReadScalarAsInteger();
                    // A zero count means every selected activity is the user's own. Returning
                    // inside the using block still disposes the command.
                    if (count == 0) { return true; }
                }

                MessageBox.Show("Het rechtenniveau voor u is zodanig ingesteld dat u alleen uw eigen tijdregels mag bewerken." + Environment.NewLine + $"U heeft {count} tijdregels geselecteerd die niet op uw naam staan.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins Invoices to InvoicedActivities on the invoice id and keeps the rows for this
        /// activity. Concept invoices and deleted invoices or link rows are left out. Each
        /// remaining row becomes an (invoice id, invoice number) pair, in read order, so an
        /// activity on two final invoices yields two pairs, and an uninvoiced one yields an empty
        /// list.
        /// </summary>
        public static List<Tuple<Guid, string>> InvoicesNumberForActivity(Guid id)
        {
            List<Tuple<Guid, string>> result = new List<Tuple<Guid, string>>();

            using (IDbSelectCommand selectInvoiceNumber = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                selectInvoiceNumber.TableName = "Invoices";
                selectInvoiceNumber.AddField("InvoicesNumber");
                selectInvoiceNumber.AddField("InvoicesGUID");
                selectInvoiceNumber.AddInnerJoin("InvoicedActivities",
                    "InvoicesGUID", "InvoicedActivitiesInvoiceGUID", false);
                selectInvoiceNumber.Where.AddWhere("InvoicedActivitiesActivityGUID", id);
                selectInvoiceNumber.Where.AddWhere("InvoicesIsConcept", false);
                selectInvoiceNumber.Where.AddWhere("InvoicesIsDeleted", false);
                selectInvoiceNumber.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
                selectInvoiceNumber.Execute();
                while (selectInvoiceNumber.Read())
                {
                    result.Add(new Tuple<Guid, string>(selectInvoiceNumber.GetGuid("InvoicesGUID"),
                        selectInvoiceNumber.GetString("InvoicesNumber")));
                }
            }

            return result;
        }
    }
}
