/*
 * Static command handlers that open deadline and activity forms. Each handler catches
 * UriosException and shows its user message in a message box. EnterDeadlines pre-selects a
 * configured default employee and keeps the main form's hourglass on while the form is built. Edit
 * and delete stop with a message when given an empty Guid. The two handlers that take a Deadline
 * act only on a finished one and only when configuration allows: one offers to record its time as
 * an activity, the other opens a new deadline form for the same case.
 */
using System;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms.DeadlineGui;
using ZenvaVex.Forms.ActivityGui;
using System.Windows.Forms;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Commands
{
    static class DeadlineCommands
    {
        public static void EnterDeadlines()
        {
            try
            {
                UriosCommon.BusinessLayer.Configuration config = UriosCommon.BusinessLayer.Configuration.Instance;
                string key = "DefEmployee";
                // The setting is stored as a string, and its default is the text of Guid.Empty, so
                // a missing setting gives Guid.Empty and no employee is pre-selected.
                Guid employeeId = new Guid(config.GetSettingAsString(key, Guid.Empty.ToString()));
                
                MainForm.Instance.SetHourglass();
                // The finally block releases the hourglass even when building the form throws, and
                // the exception then reaches the outer catch.
                try
                {
                    EnterDeadlines form = new EnterDeadlines();
                    if (employeeId != Guid.Empty)
                    {
                        Employee employee = new Employee(employeeId);
                        form.SetEmployee(employee.Id);
                    }
                    form.Show();
                }
                finally
                {
                    MainForm.Instance.ReleaseHourglass();
                }
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        public static void EditDeadline(Guid id)
        {
            try
            {
                // An empty Guid means nothing is selected, so the form is never constructed.
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen agenda-item geselecteerd.");
                    return;
                }

                EditDeadline form = new EditDeadline(id);
                form.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        internal static void DeleteDeadline(Guid id)
        {
            try
            {
                if (id.Equals(Guid.Empty))
                {
                    MessageBox.Show("U heeft geen agenda-items geselecteerd.");
                    return;
                }

                Deadline deadline = new Deadline(id);
                // Delete runs only when ShowMessages returns true for the delete validation
                // result.
                if (deadline.DeleteValidation().ShowMessages())
                {
                    deadline.Delete();
                }
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

   
   
        public static void AddActivityForDeadline(Deadline deadline)
        {
            try
            {
                // There are three early exits, checked in this order: the deadline is unfinished,
                // the AgendaEnterNewTimeLine setting is false (it defaults to true when absent),
                // or the user answers No.
                if (!deadline.IsFinished) return;
                if(!UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsBoolean("AgendaEnterNewTimeLine", true)) return; 
                if (System.Windows.Forms.MessageBox.Show(String.Format("Wilt u de tijd besteed aan '{0}' opslaan als tijdregel?", deadline.Description), "Tijdregel invoeren?", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                    return;
                Guid defaultEmployeeId = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsGUID("DefEmployee", Guid.Empty);
                EnterActivities form = new EnterActivities();
                form.SetCase(deadline.CaseId);
                form.SetDescription(deadline.Description);
                form.SetDuration(deadline.ExpectedDuration);
                // The employee is picked like this: users who are neither Parttime nor
                // Secretariaat get themselves; otherwise DefEmployee is used when it is set, and
                // the deadline's own employee is the fallback. For example, a Secretariaat user
                // with no DefEmployee gets deadline.EmployeeId.
                if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.Parttime && MainForm.Instance.CurrentUserPermissions != LawyerPermission.Secretariaat)
                {
                    form.SetEmployee(MainForm.Instance.Employee.Id);
                }
                else if (defaultEmployeeId != Guid.Empty)
                {
                    form.SetEmployee(defaultEmployeeId);
                }
                else
                {
                    form.SetEmployee(deadline.EmployeeId);
                }
                form.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        public static void StartFollowUpTaskForFinishedAgendaItem(Deadline deadline)
        {
            try
            {
                // This defaults to false, so the follow-up form opens only when the setting is
                // explicitly enabled.
                bool? followUpTask = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsBoolean("AgendaAutoFollowUpTask", false);
                if(followUpTask == false) return;

                if (!deadline.IsFinished)
                    return;

                Forms.DeadlineGui.EnterDeadlines form = new Forms.DeadlineGui.EnterDeadlines();
                form.SetCase(deadline.CaseId);
                // If the main form has no Employee, Guid.Empty is passed instead.
                form.SetEmployee(MainForm.Instance.Employee?.Id ?? Guid.Empty);
                form.Show();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }

        }
    }
}
