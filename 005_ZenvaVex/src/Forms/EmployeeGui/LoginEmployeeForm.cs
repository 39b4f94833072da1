/*
 * Login dialog that fills a drop-down with the active employees and asks for a password. The OK
 * button, which is also the Enter key, calls TryLogin. On success, TryLogin sets Employee and
 * DialogResult OK. On failure, it writes the reason in a red label and OnOkClick selects the
 * password for retyping. Cancel ends the dialog with DialogResult.Cancel, and Employee stays null.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.EmployeeGui
{
    /// <summary>
    /// Login at start when the data protection module is on: an active employee and his password.
    /// OK only closes the form when the password is right; Employee is then the logged-in employee.
    /// </summary>
    internal class LoginEmployeeForm : UriosForm
    {
        private readonly ComboBox _comboEmployee;
        private readonly FlatTextBox _textPassword;
        private readonly Label _labelError;

        public LoginEmployeeForm()
        {
            Text = "Inloggen";
            Icon = Properties.Resources.zenvavex;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(_x400, _y100 + _y50);

            Controls.Add(GuiMethods.CreateLabel("Medewerker", _x10, _y10 + _y2));
            // DropDownList allows only employees from the list, never typed text.
            _comboEmployee = new ComboBox { Left = _x100 + _x10, Top = _y10, Width = _x200 + _x75, DropDownStyle = ComboBoxStyle.DropDownList };
            var employees = new EmployeeList();
            employees.ReadActiveEmployees();
            _comboEmployee.Items.AddRange(employees.ToArray<object>());
            // With no active employees nothing is selected, and TryLogin then asks the user to
            // choose an employee.
            if (_comboEmployee.Items.Count > 0) _comboEmployee.SelectedIndex = 0;

            Controls.Add(GuiMethods.CreateLabel("Wachtwoord", _x10, _y10 + _y25 + _y5 + _y2));
            _textPassword = GuiMethods.CreateTextBox(_comboEmployee.Left, _y10 + _y25 + _y5, _comboEmployee.Width);
            // The password is masked with asterisks.
            _textPassword.PasswordChar = '*';

            // The label starts empty; each failed attempt replaces its text.
            _labelError = new Label { Left = _x10, Top = _y10 + _y50 + _y10, AutoSize = true, ForeColor = Color.DarkRed };

            // The two buttons sit side by side at the bottom right, each one column wide.
            Button buttonOk = GuiMethods.CreateButton("Inloggen", ClientSize.Width - 2 * (_x100 + _x10), ClientSize.Height - _y25 - _y10);
            Button buttonCancel = GuiMethods.CreateButton("Annuleren", ClientSize.Width - (_x100 + _x10), buttonOk.Top);
            buttonOk.Click += OnOkClick;
            buttonCancel.DialogResult = DialogResult.Cancel;
            // Pressing Enter anywhere on the form runs OnOkClick.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { _comboEmployee, _textPassword, _labelError, buttonOk, buttonCancel });
        }

        /// <summary>
        /// Null until a login succeeds.
        /// </summary>
        public Employee Employee { get; private set; }

        private void OnOkClick(object sender, EventArgs e)
        {
            // On success nothing more is done here, since the result is already set.
            if (TryLogin(_comboEmployee.SelectedItem as Employee, _textPassword.Text))
                return;
            // Selecting the whole password lets the next attempt overwrite it at once.
            _textPassword.SelectAll();
            _textPassword.Focus();
        }

        /// <summary>Logs the employee in when the password is right; otherwise the form shows why not.</summary>
        internal bool TryLogin(Employee employee, string password)
        {
            // A missing selection is reported before any password check.
            if (employee == null)
            {
                _labelError.Text = "Kies een medewerker.";
                return false;
            }
            if (!employee.ValidatePassword(password))
            {
                _labelError.Text = "Het wachtwoord is onjuist.";
                return false;
            }
            // Employee is set only after the password check passes. Setting DialogResult closes
            // the form when it is shown as a dialog.
            Employee = employee;
            DialogResult = DialogResult.OK;
            return true;
        }
    }
}
