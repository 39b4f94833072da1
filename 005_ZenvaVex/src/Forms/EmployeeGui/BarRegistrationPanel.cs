/*
 * Edits an employee's two bar registration codes in a wizard page: the constructor builds a
 * full-width explanatory label and two upper-case text boxes, ReadProperties copies the codes from
 * an Employee into the boxes, and WriteProperties copies the trimmed text back. ValidateUserInput
 * checks the trimmed text of the two boxes against a fixed format and reports only warnings. Empty
 * codes are accepted.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Norlania.BusinessLogic;
using Norlania.GUI;

using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.EmployeeGui
{

    /// <summary>
    /// User control for editing the bar registration numbers.
    /// </summary>
    internal class BarRegistrationPanel : WizardPanel
    {

        private FlatTextBox _textPractitionerReference;
        private FlatTextBox _textProviderReference;

        public BarRegistrationPanel()
        {
            InitializeControls();
        }

        /// <summary>
        /// Lays out the controls top to bottom by advancing currentY. The _initialized guard makes
        /// a repeated call a no-op, so controls are never added twice.
        /// </summary>
        private void InitializeControls()
        {
            if (_initialized)
                return;


            _enterKeyList = new EnterControlList();
            int currentY = 0;
            int labelSeperator = _y25;
            // The explanation label is fixed at three rows high and anchored left and right, so it
            // keeps the panel's width when the panel is resized.
            var labelBarInfo = GuiMethods.CreateLabel("Op dit tabblad kunt u uw inschrijfnummers van de Orde invullen. Deze nummers worden gebruikt in de module Documentenbeheer voor o.a. de toevoegingsaanvragen.", 0, currentY);
            labelBarInfo.AutoSize = false;
            labelBarInfo.Width = Width;
            labelBarInfo.Height = 3 * _y25;
            labelBarInfo.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(labelBarInfo);
            currentY += labelBarInfo.Height + _y5;

            var labelPractitionerReference = GuiMethods.CreateLabel("BARnummer (A-code)", 0, currentY);
            _textPractitionerReference = GuiMethods.CreateTextBox(_x200, currentY, _x200);
            _textPractitionerReference.UpperCaseOnly = true;
            Controls.Add(labelPractitionerReference);
            Controls.Add(_textPractitionerReference);
            // Controls are added to _enterKeyList in visual order, A-code box then K-code box.
            _enterKeyList.Add(_textPractitionerReference);
            currentY += labelSeperator;

            var labelProviderReference = GuiMethods.CreateLabel("BARkantoornummer (K-code)", 0, currentY);
            _textProviderReference = GuiMethods.CreateTextBox(_x200, currentY, _x200);
            _textProviderReference.UpperCaseOnly = true;
            Controls.Add(labelProviderReference);
            Controls.Add(_textProviderReference);
            _enterKeyList.Add(_textProviderReference);            

            _initialized = true;
        }

        /// <summary>
        /// Read the business object's properties and fill the user interface.
        /// </summary>
        /// <param name="obj">The object that must be read.</param>
        public override void ReadProperties(IBusinessObject obj)
        {
            // Any object that is not an Employee, including null, is ignored and the boxes keep
            // their current text.
            var employee = obj as Employee;
            if (employee == null)
                return;

            _textPractitionerReference.Text = employee.ACode;
            _textProviderReference.Text = employee.KCode;
        }

        /// <summary>
        /// Write the values of the user interface to the business object's properties
        /// </summary>
        /// <param name="obj">The object to write the properties to</param>
        public override void WriteProperties(IBusinessObject obj)
        {
            var employee = obj as Employee;
            if (employee == null)
                return;

            // Both codes are trimmed before storing, matching the trimming done in
            // ValidateUserInput.
            employee.ACode = _textPractitionerReference.Text.Trim();
            employee.KCode = _textProviderReference.Text.Trim();
        }


        /// <summary>
        /// Validates the user input, returns a message if invalid.
        /// </summary>
        public override DataValidation ValidateUserInput()
        {
            var messages = new DataValidation();

            // Er mag maar 1 A en 1 K worden ingevoerd
            Regex rgxAcode = new Regex(@"^A[0-9]{5,5}$");
            // Each pattern accepts exactly the letter followed by five digits, case-sensitive, so
            // "A12345" passes while "A1234", "A123456" and "a12345" do not.
            Regex rgxKcode = new Regex(@"^K[0-9]{5,5}$");
            string aCode = _textPractitionerReference.Text.Trim();
            string kCode = _textProviderReference.Text.Trim();

            // An empty code is allowed; only a non-empty value that fails the pattern adds a
            // warning, never an error.
            if (!string.IsNullOrEmpty(aCode) && !rgxAcode.IsMatch(aCode))
            {
                messages.AddMessage("Het door u ingevulde BARnummer is niet geldig. Het nummer begint met een A gevolgd door 5 cijfers zonder enige spaties of andere tekens.", DataValidationEnumeration.Warning);
            }

            if (!string.IsNullOrEmpty(kCode) && !rgxKcode.IsMatch(kCode))
            {
                messages.AddMessage("Het door u ingevulde BARkantoornummer is niet geldig. Het nummer begint met een K gevolgd door 5 cijfers zonder enige spaties of andere tekens.", DataValidationEnumeration.Warning);
            }
            
            return messages;
        }        
    }
}
