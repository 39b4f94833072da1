/*
 * Builds the office settings panel for switching program modules on and off, then writes the
 * choices back to the office configuration. The panel is built lazily on its first paint: a notice
 * label is followed by three grouped boxes, each stacked below the previous one using the running
 * top offset that each builder returns. Checkboxes start from the stored configuration values, and
 * some are enabled only when the license grants that module. The checkbox fields stay unset until
 * the first paint, so Save does nothing before then. A button in the second box sets a password on
 * the sales reports, stored as a hash.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.Library;
using Norlania.GUI;
using ZenvaVex.Controls;
using UriosCommon;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
    internal class ModulesSettings : UriosControl, ISettingPanel
    {
        /// <summary>
        /// Vertical distance between checkbox rows. It starts at 25 and is replaced by _y25 during
        /// the first paint, before any box is built, so every row uses that value.
        /// </summary>
        private int _heightStep = 25;

        private CheckBox _checkProDeo;
        private CheckBox _checkInsolvancy;
        private CheckBox _checkDebtorManagement;
        private CheckBox _checkProcuraat;
        private CheckBox _checkLanguages;
        private CheckBox _checkWwft;
        private CheckBox _checkDeadlines;
        private CheckBox _checkDocumentManagement;
        private CheckBox _checkExportToAccountingSoftware;
        private CheckBox _checkElectronicBilling;
        private CheckBox _checkSalesReports;
        private CheckBox _checkDataProtection;
        private CheckBox _checkThirdPartyPaymentAdministration;
        private CheckBox _checkSubscriptionFees;

        /// <summary>
        /// Builds all controls only once the panel is first shown. Layout is suspended while they
        /// are added and resumed in the finally block, and the busy cursor is released there too,
        /// even if a builder throws.
        /// </summary>
        public override void OnFirstPaint(PaintEventArgs e)
        {
            MainForm.Instance.SetHourglass();
            try
            {
                SuspendLayout();

                Label label = new Label { AutoSize = false, Width = Width, Height = DpiAwareY(45), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Text = "Wijzigingen die u hier maakt worden pas van kracht na het herstarten van Urios.", BackColor = SystemColors.Info };
                Controls.Add(label);
                // Running vertical offset. Each builder receives it and returns the offset just
                // below its own box plus a _y5 gap.
                var top = label.Bottom + _y5;

                _heightStep = _y25;

                top = CreateStandaardBox(top);
                top = CreatePlusBox(top);
                top = CreateAdditionalBox(top);

                // Marks the fields as filled, which lets Save run. It is not reached if any
                // builder throws.
                _initialized = true;
            }
            finally
            {
                ResumeLayout();
                MainForm.Instance.ReleaseHourglass();
            }
        }

        /// <summary>
        /// Holds the modules whose checkboxes are each enabled by their own license flag. With _y20
        /// = 20 and a step of 25, y ends at 20 + 2 × 25 = 70, which becomes the box height, and the
        /// method returns top + 70 + _y5.
        /// </summary>
        private int CreateAdditionalBox(int top)
        {
            NorlaniaControlBox group = new NorlaniaControlBox { Caption = "Additionele modules", Top = top, Left = _x5 };
            // Leaves a left margin of _x5 and a matching right margin. The Right anchor then keeps
            // the box stretched when the panel resizes.
            group.Width = ClientSize.Width - 2 * group.Left;
            group.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            var y = _y20;

            _checkThirdPartyPaymentAdministration = AddCheckBox("Derdengeldadministratie", y, group);
            _checkThirdPartyPaymentAdministration.Checked = Configuration.Instance.ModuleThirdPartyPaymentAdministration;
            _checkThirdPartyPaymentAdministration.Enabled = LicenseManager.Instance.ModuleTrustAccountAdministration;
            y += _heightStep;

            _checkSubscriptionFees = AddCheckBox("Abonnementen", y, group);
            _checkSubscriptionFees.Checked = Configuration.Instance.ModuleSubscriptionFees;
            _checkSubscriptionFees.Enabled = LicenseManager.Instance.ModuleSubscriptionFees;
            y += _heightStep;

            group.Height = y;
            Controls.Add(group);

            return top + y + _y5;
        }

        /// <summary>
        /// Holds six modules with no license check: their checkboxes stay enabled and only reflect
        /// the configuration. With _y20 = 20 and a step of 25, the box height is 20 + 6 × 25 = 170.
        /// </summary>
        private int CreateStandaardBox(int top)
        {
            NorlaniaControlBox group = new NorlaniaControlBox { Caption = "Urios Standaard", Top = top, Left = _x5 };
            group.Width = ClientSize.Width - 2 * group.Left;
            group.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            var y = _y20;

            _checkProDeo = AddCheckBox("Toevoegingen - Eigen bijdrage", y, group);
            _checkProDeo.Checked = Configuration.Instance.ModuleProDeo;
            y += _heightStep;

            _checkInsolvancy = AddCheckBox("Insolventies - Recofa richtlijnen", y, group);
            _checkInsolvancy.Checked = Configuration.Instance.ModuleInsolvency;
            y += _heightStep;

            _checkDebtorManagement = AddCheckBox("Debiteurenbeheer - Betalingen, herinneringen, aanmaningen", y, group);
            _checkDebtorManagement.Checked = Configuration.Instance.ModuleDebtorManagement;
            y += _heightStep;

            _checkProcuraat = AddCheckBox("Procuraat", y, group);
            _checkProcuraat.Checked = Configuration.Instance.ModuleTrialLawyer;
            y += _heightStep;

            _checkLanguages = AddCheckBox("Talen - Declaraties en herinneringen uitvoeren in Engels, Duits, Frans, Spaans en Italiaans", y, group);
            _checkLanguages.Checked = Configuration.Instance.ModuleLanguages;
            y += _heightStep;

            _checkWwft = AddCheckBox("Wwft (Wet ter voorkoming van witwassen en financieren van terrorisme)", y, group);
            _checkWwft.Checked = Configuration.Instance.ModuleWwft;
            y += _heightStep;

            group.Height = y;
            Controls.Add(group);

            return top + y + _y5;
        }

        /// <summary>
        /// A checkbox here is enabled when the Plus license is held or that module's own license
        /// is. A disabled box still shows its configured value, and Save still writes it back. The
        /// height adds the password button's height and a _y5 gap after the six checkbox rows.
        /// </summary>
        private int CreatePlusBox(int top)
        {
            NorlaniaControlBox group = new NorlaniaControlBox { Caption = "Urios Plus", Top = top, Left = _x5 };
            group.Width = ClientSize.Width - 2 * group.Left;
            group.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            var y = _y20;
            // Reads the license flags once, because each is used for more than one control below.
            var plus = LicenseManager.Instance.ModulePlus;
            var deadlines = LicenseManager.Instance.ModuleAgenda;
            var salesReports = LicenseManager.Instance.ModuleSalesReports;

            _checkDeadlines = AddCheckBox("Agenda en Termijnen", y, group);
            _checkDeadlines.Enabled = plus | deadlines;
            _checkDeadlines.Checked = Configuration.Instance.ModuleDeadlines;
            y += _heightStep;

            _checkDocumentManagement = AddCheckBox("Documentenbeheer", y, group);
            _checkDocumentManagement.Enabled = plus || LicenseManager.Instance.ModuleDocumentManagement;
            _checkDocumentManagement.Checked = Configuration.Instance.ModuleDocumentManagement;
            y += _heightStep;

            _checkExportToAccountingSoftware = AddCheckBox("Exporteren naar boekhouding", y, group);
            _checkExportToAccountingSoftware.Enabled = plus || LicenseManager.Instance.ModuleAccountingExport;
            _checkExportToAccountingSoftware.Checked = Configuration.Instance.ModuleExportToAccountingSoftware;
            y += _heightStep;

            _checkElectronicBilling = AddCheckBox("Elektronisch factureren", y, group);
            _checkElectronicBilling.Enabled = plus || LicenseManager.Instance.ModuleElectronicBilling;
            _checkElectronicBilling.Checked = Configuration.Instance.ModuleElectronicBilling;
            y += _heightStep;

            _checkDataProtection = AddCheckBox("Gegevensafscherming", y, group);
            _checkDataProtection.Enabled = plus || LicenseManager.Instance.ModuleDataProtection;
            _checkDataProtection.Checked = Configuration.Instance.ModuleDataProtection;
            y += _heightStep;

            _checkSalesReports = AddCheckBox("Managementrapporten", y, group);
            _checkSalesReports.Enabled = plus | salesReports;
            _checkSalesReports.Checked = Configuration.Instance.ModuleSalesReports;
            y += _heightStep;

            // The password button follows the same license rule as the sales reports checkbox.
            var btnSetPassword = GuiMethods.CreateButton("Zet wachtwoord op managementrapporten", DpiAwareX(30), y, DpiAwareX(400));
            btnSetPassword.Enabled = plus | salesReports;
            btnSetPassword.Click += OnButtonSetPasswordClick;
            group.Controls.Add(btnSetPassword);

            y += btnSetPassword.Height + _y5;

            group.Height = y;
            Controls.Add(group);

            return top + y + _y5;
        }
        
        /// <summary>
        /// When no password is stored, the new-password dialog opens at the mouse position without
        /// asking for the old one. Otherwise the entered password is hashed and compared with the
        /// stored hash. Only a match opens the new-password dialog, placed where the verification
        /// dialog was. An empty entry is always rejected.
        /// </summary>
        private void OnButtonSetPasswordClick(object sender, EventArgs e)
        {
            string currentPass = Configuration.Instance.GetSetting("OfficeSalesReportsPassword");
            if (string.IsNullOrEmpty(currentPass))
            {
                ShowAndSaveNewPassword(MousePosition);
                return;
            }

            // first check the current password
            EnterPasswordForm dialog = new EnterPasswordForm();
            if (DialogResult.OK == dialog.ShowDialog())
            {
                string newPass = dialog.Password;
                if (!string.IsNullOrEmpty(newPass) && (currentPass == Tools.Instance.GetHashFromString(newPass)))
                    ShowAndSaveNewPassword(dialog.Location);
                else
                    MessageBox.Show("Fout wachtwoord.", "Wachtwoord", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Stores the hash of the new password. Confirming the dialog with an empty password stores
        /// an empty string, so the next click skips verification. Cancelling changes nothing.
        /// </summary>
        private void ShowAndSaveNewPassword(Point location)
        {
            EnterPasswordForm dialog = new EnterPasswordForm(true) { Location = location };
            if (DialogResult.OK == dialog.ShowDialog())
            {
                string pass = string.IsNullOrEmpty(dialog.Password) ? string.Empty : Tools.Instance.GetHashFromString(dialog.Password);
                Configuration.Instance.SetOfficeSetting("OfficeSalesReportsPassword", pass);
            }
        }
        
        /// <summary>
        /// Places a checkbox at _x10 inside the group, at the given top and _y20 high, stretching
        /// to the group's inner width minus _x5.
        /// </summary>
        private CheckBox AddCheckBox(string caption, int top, NorlaniaControlBox group)
        {
            var item = GuiMethods.CreateCheckBox(caption, _x10, top, group.InnerWidth - _x5, _y20);
            item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            group.Controls.Add(item);
            return item;
        }

        /// <summary>
        /// The early return prevents dereferencing checkbox fields that are created only during the
        /// first paint. A panel that was never shown saves nothing and leaves the stored settings
        /// as they are.
        /// </summary>
        public void Save()
        {
            if (!_initialized) return;

            Configuration.Instance.SetOfficeSetting("ModuleProDeo", _checkProDeo.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleInsolvency", _checkInsolvancy.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleProcuraat", _checkProcuraat.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleDebtorManagement", _checkDebtorManagement.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleLanguages", _checkLanguages.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleDeadlines", _checkDeadlines.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleDocumentManagement", _checkDocumentManagement.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleExportSnelStart", _checkExportToAccountingSoftware.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleWwft", _checkWwft.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleElectronicBilling", _checkElectronicBilling.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleSalesReports", _checkSalesReports.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleDataProtection", _checkDataProtection.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleThirdPartyPaymentAdministration", _checkThirdPartyPaymentAdministration.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleSubscriptionFees", _checkSubscriptionFees.Checked);
            Configuration.Instance.SetOfficeSetting("ModuleIncasso", _checkSubscriptionFees.Checked);
        }

        public void Validate(DataValidation validation)
        {
        }

        /// <summary>
        /// The settings host gets this control itself as the panel to display.
        /// </summary>
        public UriosControl Panel { get { return this; } }
    }
}
