/*
 * Shows a fixed modal dialog that lists the active employees by full name and asks for whom time
 * lines are entered. The combo holds Employee objects, so the OK handler can read the choice
 * straight from SelectedItem. Cancel closes through the button's DialogResult and leaves Employee
 * null.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.ActivityGui
{
    /// <summary>Asks for whom time is written (an active employee); Employee is null when the user cancels.</summary>
    internal class ChooseEmployee : UriosForm
    {
        private readonly ComboBox _comboEmployees;

        public ChooseEmployee()
        {
            Text = "Kies een medewerker";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(_x300, DpiAwareY(110));

            var employees = new EmployeeList();
            employees.ReadActiveEmployees();
            Controls.Add(GuiMethods.CreateLabel("Voor welke medewerker wilt u tijdregels invoeren?", _x10, _y10));
            _comboEmployees = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = _x10, Top = _y10 + _y25, Width = ClientSize.Width - 2 * _x10 };
            _comboEmployees.Items.AddRange(employees.OrderBy(employee => employee.FullName).ToArray<object>());
            // The first employee is preselected; with no active employees nothing is selected, and
            // OK then yields a null Employee.
            if (_comboEmployees.Items.Count > 0) _comboEmployees.SelectedIndex = 0;
            Controls.Add(_comboEmployees);

            Button buttonCancel = GuiMethods.CreateButton("Annuleren", 0, _comboEmployees.Bottom + _y10);
            // Cancel is right-aligned in the client area, and OK sits a _x10 gap to its left.
            buttonCancel.Left = ClientSize.Width - buttonCancel.Width - _x10;
            buttonCancel.DialogResult = DialogResult.Cancel;
            Button buttonOk = GuiMethods.CreateButton("OK", 0, buttonCancel.Top);
            buttonOk.Left = buttonCancel.Left - buttonOk.Width - _x10;
            buttonOk.Click += (sender, e) =>
            {
                // Employee has to be set before DialogResult, because assigning DialogResult ends
                // the modal dialog.
                Employee = _comboEmployees.SelectedItem as Employee;
                DialogResult = DialogResult.OK;
            };
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        /// <summary>The employee chosen; null when none was.</summary>
        public Employee Employee { get; private set; }
    }
}
