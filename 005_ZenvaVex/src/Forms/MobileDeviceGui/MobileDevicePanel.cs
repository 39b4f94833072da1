using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.MobileDeviceGui
{
    /// <summary>
    /// This class reads MobileDevice properties into GUI controls and vice versa.
    /// </summary>
    internal class MobileDevicePanel : WizardPanel, IRepetitiveInputPanel
    {
        private Label _labelId;
        private FlatTextBox _textId;
        private FlatTextBox _textModel;
        private FlatTextBox _textOS;
        private FlatTextBox _textEmployee;

        /// <summary>
        /// CoupleData objects, needed to keep track of typeahead comboBoxes.
        /// </summary>
        private CoupleData _searchEmployee;

        /// <summary>
        /// Is set when we repeat something, so the employee can be initialized.
        /// </summary>
        private Guid _repeatEmployee = Guid.Empty;

        /// <summary>
		/// Constructor.
		/// </summary>
        public MobileDevicePanel()
        {
            int x0 = DpiAwareX(120);
            int y = _lineHeight;
            
            // The id control.
            _labelId = GuiMethods.CreateLabel("ID", 0, y);
            _textId = GuiMethods.CreateTextBox(x0, y);
            _textId.ReadOnly = true;
            // The id only becomes visible when an existing device is read; new devices have no id
            // yet.
            _textId.Visible = false;
            _labelId.Visible = false;
            Controls.Add(_labelId);
            Controls.Add(_textId);
            _enterKeyList.Add(_textId);
            y += _lineHeight;

            // The device model.
            Label label = GuiMethods.CreateLabel("Apparaat", 0, y);
            _textModel = GuiMethods.CreateTextBox(x0, y);
            Controls.Add(label);
            Controls.Add(_textModel);
            _enterKeyList.Add(_textModel);
            y += _lineHeight;

            // The operating system.
            Label label2 = GuiMethods.CreateLabel("Besturingssysteem", 0, y);
            _textOS = GuiMethods.CreateTextBox(x0, y);
            Controls.Add(label2);
            Controls.Add(_textOS);
            _enterKeyList.Add(_textOS);
            y += _lineHeight;

            // The employee.
            Label label3 = GuiMethods.CreateLabel("Medewerker", 0, y);
            _textEmployee = GuiMethods.CreateTextBox(x0, y);
            _textEmployee.KeyDown += new KeyEventHandler(OnEmployeeKeyDown);
            Controls.Add(label3);
            Controls.Add(_textEmployee);
        }

        /// <summary>
        /// Prepare the couple data object.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            var form = FindForm() as Form;
            if (_textEmployee != null)
            {
                // Only active employees are offered, so the device cannot be linked to someone who
                // has left.
                EmployeeList employees = new EmployeeList();
                employees.ReadActiveEmployees();
                _searchEmployee = new CoupleData(employees);
                _searchEmployee.InputBox = _textEmployee;
                _searchEmployee.InputForm = form;
                // A previously read employee is preselected; Guid.Empty when nothing was read.
                _searchEmployee.SetId(_repeatEmployee);
            }
        }

        /// <summary>
        /// Read the properties from the object, put them on screen.
        /// </summary>
        /// <param name="obj">The object to read from.</param>
        public override void ReadProperties(IBusinessObject obj)
		{
            var mobile = obj as MobileDevice;
            if (mobile == null)
            {
                return;
            }
            _textId.Visible = true;
            _labelId.Visible = true;
            _textId.Text = mobile.Id.ToString().ToUpper();
            _textModel.Text = mobile.Model;
            _textOS.Text = mobile.OS;
            if ( _textEmployee != null )
            {
                _textEmployee.Tag = mobile.LawyerId;
                // Remembered so the employee can be restored when the lookup is set up or reused.
                _repeatEmployee = mobile.LawyerId;
            }
        }

        /// <summary>
        /// Write the properties of GUI controls to a mobile device object.
        /// </summary>
        /// <param name="obj">The object to write to.</param>
        public override void WriteProperties(IBusinessObject obj)
		{
            var mobile = obj as MobileDevice;
            if (mobile == null)
            {
                return;
            }
            mobile.Model = _textModel.Text;
            mobile.OS = _textOS.Text;
            // Every saved device is marked as linked, whatever its earlier state.
            mobile.State = MobileDeviceState.Linked;
            mobile.LawyerId = (_textEmployee == null || _textEmployee.Tag == null) ? Guid.Empty : ((Guid)_textEmployee.Tag);
        }


        /// <summary>
        /// Validate user input.
        /// </summary>
        /// <returns>The validation object.</returns>
        public override DataValidation ValidateUserInput()
        {
            var v = new DataValidation();
            var notset = Guid.Empty;

            // Check the device.
            if (_textModel.TextLength == 0)
            {
                v.AddMessage("U heeft geen apparaat ingegeven.", DataValidationEnumeration.FatalAll);
            }
            if (_textOS.TextLength == 0)
            {
                v.AddMessage("U heeft geen besturingssysteem ingegeven.", DataValidationEnumeration.FatalAll);
            }
            if (_textEmployee != null)
            {
                // A missing tag and an empty id both count as no employee selected.
                if ((_textEmployee.Tag == null) || (notset.Equals(_textEmployee.Tag)))
                {
                    v.AddMessage("U heeft geen medewerker geselecteerd.", DataValidationEnumeration.FatalAll);
                }
            }
            return v;
        }

        /// <summary>
        /// Clean out all GUI components.
        /// </summary>
        public void Clean()
        {
            // The employee is kept, so a series of devices for the same person needs only one
            // selection.
            _textModel.Text = string.Empty;
            _textOS.Text = string.Empty;
        }

        /// <summary>
        /// The user has finished, now write all data to the object.
        /// </summary>
        public bool Save()
        {
            // Save always creates a new device, as used in repetitive input; editing goes through
            // WriteProperties.
            var mobile = new MobileDevice();
            WriteProperties(mobile);

            if (mobile.Validate().ShowMessages())
            {
                mobile.Save();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Handle all keydown events.
        /// </summary>
        /// <param name="sender">The object that sent this event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnEmployeeKeyDown(object sender, KeyEventArgs e)
        {
            if (!_editMode)
            {
                // Up, or Ctrl+Tab, restores the remembered employee, and only outside edit mode.
                bool tabUp = (e.KeyCode == Keys.Up) ||
                             ((e.KeyCode == Keys.Tab) && e.Control);
                if (tabUp)
                {
                    _searchEmployee.SetId(_repeatEmployee);
                }
            }
        }
    }
}
