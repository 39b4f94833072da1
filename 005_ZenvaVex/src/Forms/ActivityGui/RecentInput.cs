using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ActivityGui
{
    /// <summary>
    /// Small window beside the activity input form that shows, while entering, how much time the
    /// employee has written on the chosen date and how much is written on the chosen case.
    /// </summary>
    internal class RecentInput : Form
    {
        private readonly Label _labelEmployee = new Label { AutoSize = true, Location = new Point(8, 8) };
        private readonly Label _labelCase = new Label { AutoSize = true, Location = new Point(8, 32) };

        public RecentInput()
        {
            Text = "Reeds geschreven";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(260, 56);
            Controls.Add(_labelEmployee);
            Controls.Add(_labelCase);
        }

        /// <summary>The input form this window stays beside; it closes with it.</summary>
        public Form InputForm { get; set; }

        protected override bool ShowWithoutActivation => true;

        public void ShowInfoForm()
        {
            if (InputForm == null) return;
            InputForm.FormClosed += (sender, e) => Close();
            InputForm.Move += (sender, e) => PlaceBesideInputForm();
            PlaceBesideInputForm();
            Show(InputForm);
        }

        private void PlaceBesideInputForm()
        {
            Rectangle area = Screen.FromControl(InputForm).WorkingArea;
            int left = InputForm.Right + Width <= area.Right ? InputForm.Right : Math.Max(area.Left, InputForm.Left - Width);
            Location = new Point(left, InputForm.Top);
        }

        /// <summary>Shows the time the employee wrote on the date; an unknown date or no employee clears it.</summary>
        public void SetEmpoyeeHours(DateTime date, Employee employee)
        {
            if (employee == null || employee.Id == Guid.Empty || date == NorlaniaTypeConverter.DateUnknown)
            {
                _labelEmployee.Text = string.Empty;
                return;
            }
            int minutes;
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Activities";
                select.AddSum("ActivitiesDuration");
                select.Where.AddWhere("ActivitiesLawyerGUID", employee.Id);
                select.Where.AddWhere("ActivitiesDate", date.Date);
                select.Where.AddWhere("ActivitiesIsDeleted", false);
                minutes = select.ReadScalarAsInteger();
            }
            _labelEmployee.Text = string.Format("{0} op {1}: {2}", employee.FullName, NorlaniaToStringConverter.DateToString(date), GlobalMethods.FormatDuration(minutes));
        }

        /// <summary>Shows the total time written on the chosen case; -1 (no case) clears it.</summary>
        public void SetCaseHours(int minutes)
        {
            _labelCase.Text = minutes < 0 ? string.Empty : "Totaal op dit dossier: " + GlobalMethods.FormatDuration(minutes);
        }
    }
}
