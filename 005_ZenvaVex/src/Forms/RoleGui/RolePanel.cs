/*
 * Edits a role's name and code in a wizard panel that also serves repeated entry. Validation and
 * writing both clean the code through GetCleanCodeFromUserInput, so the duplicate check tests the
 * value that is stored. ValidateUserInput looks up roles with that code and warns on a clash, but
 * the role remembered by ReadProperties never clashes with itself. WriteProperties also gives a
 * role without a positive number one based on Role.LastNumber. Save writes the boxes into a new
 * Role before validating and storing it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.GUI;

namespace ZenvaVex.Forms.RoleGui
{
    internal class RolePanel : WizardPanel, IRepetitiveInputPanel
    {
        #region Private controls
        private Norlania.GUI.FlatTextBox _textName;
        private Norlania.GUI.FlatTextBox _textCode;
        /// <summary>
        /// Role last read by ReadProperties, and null until then, which ValidateUserInput treats as
        /// entering a new role. Clean and Save leave it unchanged.
        /// </summary>
        private Role _role;
        #endregion

        #region Constructors / destructors
        public RolePanel()
        {
            // Starting vertical position of this wizard panel.
            int y = 2 * this._lineHeight;

            // Initialize the enter key list
            _enterKeyList = new Norlania.GUI.EnterControlList();

            // Create child controls
            Label labelName = GuiMethods.CreateLabel("Naam", 0, y);
            this._textName = GuiMethods.CreateTextBox(this._x100, y, this._x300);
            this.Controls.Add(labelName);
            this.Controls.Add(this._textName);
            this._enterKeyList.Add(this._textName);
            y += this._lineHeight;

            Label labelCode = GuiMethods.CreateLabel("Code", 0, y);
            this._textCode = GuiMethods.CreateTextBox(this._x100, y, this._x150);
            this.Controls.Add(labelCode);
            this.Controls.Add(this._textCode);
            this._enterKeyList.Add(this._textCode);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reads all properties from the business object into the user interface.
        /// </summary>
        /// <param name="obj">The business object to read the properties from.</param>
        public override void ReadProperties(Norlania.BusinessLogic.IBusinessObject obj)
        {
            // A non-Role object sets _role to null and leaves the boxes as they were.
            this._role = obj as Role;
            if (this._role == null)
                return;

            this._textName.Text = this._role.Name;
            this._textCode.Text = this._role.Code;
        }

        /// <summary>
        /// Writes all properties from the user interface to the business object.
        /// </summary>
        public override void WriteProperties(Norlania.BusinessLogic.IBusinessObject obj)
        {
            Role role = obj as Role;
            if (role == null)
                return;

            // The name is trimmed here, while validation only checks that it is not blank.
            role.Name = this._textName.Text.Trim();
            role.Code = GetCleanCodeFromUserInput();
            // Runs after the code is set; only a role without a positive number gets one.
            this.SetRoleNumber(role);
        }
        #endregion

        public override Norlania.BusinessLogic.DataValidation ValidateUserInput()
        {
            Norlania.BusinessLogic.DataValidation validation = new Norlania.BusinessLogic.DataValidation();

            if (string.IsNullOrWhiteSpace(this._textName.Text))
                validation.AddMessage("U heeft geen naam ingegeven.", Norlania.BusinessLogic.DataValidationEnumeration.Error);

            // Uses the same cleaned code that WriteProperties stores, not the raw box text.
            string code = GetCleanCodeFromUserInput();
            // A code that cleans down to empty skips the duplicate lookup and is accepted.
            if (!string.IsNullOrEmpty(code))
            {
                var roles = new RoleList();
                roles.ReadList(new RoleFilter { Code = code });
                // With no role read, any role that already has the code is a clash. When editing,
                // only a match with a different Id is one, so keeping the role's own code passes.
                // Both cases give a warning, not an error.
                if (this._role == null && roles.Count > 0)
                {
                    validation.AddMessage("Rol met een code " + code + " bestaat al.", Norlania.BusinessLogic.DataValidationEnumeration.Warning);
                }
                else if (this._role != null && roles.Any(role => role.Id != this._role.Id))
                {
                    validation.AddMessage("Rol met een code " + code + " bestaat al.", Norlania.BusinessLogic.DataValidationEnumeration.Warning);
                }
            }

            return validation;
        }

        #region IRepetitiveInputPanel interface
        public void Clean()
        {
            this._textName.Text = String.Empty;
            this._textCode.Text = String.Empty;
        }
        #endregion

        #region IRepetitiveInputPanel interface
        /// <summary>
        /// Saves this record to database.
        /// </summary>
        /// <returns>True if saving succeeds, false otherwise.</returns>
        public bool Save()
        {
            // A new Role is filled each time, so _role from ReadProperties plays no part here. The
            // role is saved, and true returned, only when Validate().ShowMessages() returns true.
            var role = new Role();
            this.WriteProperties(role);

            if (role.Validate().ShowMessages())
            {
                role.Save();
                return true;
            }

            return false;
        }
        #endregion

        private void SetRoleNumber(Role role)
        {
            if (role.Number <= 0)
            {
                var lastNumber = Role.LastNumber;
                // Numbers start at 100: with LastNumber 57 the role gets 100, and with 120 it gets
                // 121.
                role.Number = Math.Max(100, lastNumber + 1);
            }
        }

        private string GetCleanCodeFromUserInput()
        {
            // The text is trimmed and lower-cased before the strip call, so '  Admin ' reaches it
            // as 'admin'.
            return Norlania.Library.DataTypes.StringTools.StripAllNonAlphChars(this._textCode.Text.Trim().ToLower());
        }
    }
}
