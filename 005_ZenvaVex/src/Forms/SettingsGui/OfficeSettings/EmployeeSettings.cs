/*
 * Settings panel for choosing the default employee, which is kept in local configuration. Only
 * UberAdmin users can also enter, edit and delete employees through a grid. Controls are built on
 * the first paint, and _initialized guards Validate and Save, so both do nothing until the panel
 * has been shown. Save writes the selected employee's id, or an empty Guid for none. Validate only
 * warns when active employees' short names differ in length.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using ZenvaVex.Forms.EmployeeGui;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Properties;
using Norlania.GUI;
using UriosCommon;
using ZenvaVex.GridControls;

namespace ZenvaVex.Forms.SettingsGui.OfficeSettings
{
    class EmployeeSettings : Norlania.GUI.UriosControl, ISettingPanel
    {
        #region Fields

        /// <summary>
        /// Employee grid whose selected row ids drive the edit and delete handlers.
        /// </summary>
        EmployeeGrid _gridLawyers;
        /// <summary>
        /// Holds the "(geen)" string first, then Employee objects. Save relies on that string
        /// failing the Employee cast.
        /// </summary>
        ComboBox _comboActiveEmployees;

        #endregion

        #region Events and Handlers

        /// <summary>
        /// Painting triggers control creation. InitializeControls returns at once after its first
        /// full run, so later paints add nothing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            InitializeControls();
        }

        protected void InitializeControls()
        {
            if (_initialized)
            {
                return;
            }

            var labelActiveEmployee = GuiMethods.CreateLabel("Standaard medewerker:", _x5, _y2);
            Controls.Add(labelActiveEmployee);

            _comboActiveEmployees = new System.Windows.Forms.ComboBox();
            _comboActiveEmployees.Left = labelActiveEmployee.Right + _x10;
            _comboActiveEmployees.Top = 0;
            _comboActiveEmployees.Width = _x300;
            Controls.Add(_comboActiveEmployees);

            // Any permission other than UberAdmin gets a read-only view: no double-click editing
            // and no enter, edit or delete buttons.
            var readOnly = MainForm.Instance.CurrentUserPermissions != LawyerPermission.UberAdmin;

            _gridLawyers = new EmployeeGrid();
            _gridLawyers.Name = "EmployeeGrid";
            _gridLawyers.Top = _comboActiveEmployees.Bottom;
            _gridLawyers.Left = _x5;
            _gridLawyers.Width = ClientSize.Width - _x10;
            if (!readOnly)
            {
                _gridLawyers.RowDoubleClicked += OnRowDoubleClicked;
            }
            _gridLawyers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            if (!readOnly)
            {
                var buttonEnterEmployee = GuiMethods.CreateButton("Invoeren", _x5, _y25, Resources.add);
                buttonEnterEmployee.Click += OnEnterEmployeeClick;
                var buttonEditEmployee = GuiMethods.CreateButton("Bewerken", _x5 + _x100, _y25, Resources.pencil);
                buttonEditEmployee.Click += OnEditEmployeeClick;
                var buttonDeleteEmployee = GuiMethods.CreateButton("Verwijderen", _x5 + _x200, _y25, DpiAwareX(120), Resources.delete);
                buttonDeleteEmployee.Click += OnDeleteEmployeeClick;
                Controls.Add(buttonEnterEmployee);
                Controls.Add(buttonEditEmployee);
                Controls.Add(buttonDeleteEmployee);

                // When the buttons exist, the grid starts below them; otherwise it stays directly
                // under the combo.
                _gridLawyers.Top = buttonDeleteEmployee.Bottom;
            }

            _gridLawyers.Height = ClientSize.Height - _gridLawyers.Top;
            Controls.Add(_gridLawyers);

            var activeEmployees = new EmployeeList();
            activeEmployees.ReadActiveEmployees();
            // The placeholder goes first, ahead of the active employees, to stand for no default
            // employee.
            _comboActiveEmployees.Items.Add("(geen)");
            foreach (var employee in activeEmployees)
            {
                _comboActiveEmployees.Items.Add(employee);
            }

            var configuration = Configuration.Instance;
            // The setting defaults to the empty Guid's text. The Guid constructor throws if the
            // stored text is not a valid Guid.
            var currentEmployeeId = new Guid(configuration.GetSettingAsString("DefEmployee", Guid.Empty.ToString()));
            if (currentEmployeeId != Guid.Empty)
            {
                var activeCurrentEmployee = new Employee(currentEmployeeId);
                if (activeCurrentEmployee.IsActive)
                {
                    // Setting Text selects the item whose display text matches, if there is one.
                    // If nothing matches, SelectedItem stays null and Save would store an empty
                    // Guid.
                    _comboActiveEmployees.Text = activeCurrentEmployee.ToString();
                }
                else
                {
                    // A stored default that is no longer active is cleared from local settings
                    // right away, without waiting for Save.
                    Configuration.Instance.SetLocalSetting("DefEmployee", Guid.Empty.ToString());
                    _comboActiveEmployees.Text = "(geen)";
                }
            }
            else
            {
                _comboActiveEmployees.Text = "(geen)";
            }

            _initialized = true;
        }

        /// <summary>
        /// Compares each later active employee's short-name length with the first one's and adds at
        /// most one warning. For example, lengths 2, 2, 3 warn at the third. With zero or one
        /// active employee, nothing is compared.
        /// </summary>
        public void Validate(DataValidation validation)
        {
            if (!_initialized)
            {
                return;
            }

            var employeeLists = new EmployeeList();
            employeeLists.ReadActiveEmployees();
            var employeeEnum = employeeLists.GetEnumerator();

            if (employeeEnum.MoveNext())
            {
                var previousLength = employeeEnum.Current.ShortName.Length;
                while (employeeEnum.MoveNext())
                {
                    if (previousLength != employeeEnum.Current.ShortName.Length)
                    {
                        validation.AddMessage(
                            "Niet alle afkorting van de medewerkers hebben dezelfde lengte. " +
                            "Dit is noodzakelijk als de afkorting wordt gebruikt in enige nummering.",
                            DataValidationEnumeration.Warning);
                        break;
                    }
                }
            }
        }

        public void Save()
        {
            if (!_initialized)
            {
                return;
            }

            // Choosing "(geen)" gives a string, so the as-cast yields null and the empty Guid is
            // stored.
            var currentEmployee = _comboActiveEmployees.SelectedItem as Employee;
            if (currentEmployee != null)
            {
                Configuration.Instance.SetLocalSetting("DefEmployee", currentEmployee.Id.ToString());
            }
            else
            {
                Configuration.Instance.SetLocalSetting("DefEmployee", Guid.Empty.ToString());
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Opens the entry form non-modally; nothing here refreshes the grid afterwards.
        /// </summary>
        void OnEnterEmployeeClick(object sender, EventArgs e)
        {
            new EnterEmployees().Show();
        }

        void OnRowDoubleClicked(object sender, GridClickedEventArgs e)
        {
            EditEmployee(e.DataId);
        }

        void OnEditEmployeeClick(object sender, EventArgs e)
        {
            EditEmployee(_gridLawyers.GetSelectedRowId());
        }

        /// <summary>
        /// Shared by double-click and the edit button. An empty Guid means no row was selected.
        /// </summary>
        static void EditEmployee(Guid employeeId)
        {
            if (employeeId == Guid.Empty)
            {
                MessageBox.Show("U heeft geen advocaat geselecteerd.");
                return;
            }

            var editForm = new EditEmployee(employeeId);
            editForm.Show();
        }

        /// <summary>
        /// Several selected rows need a Yes confirmation first; a single row goes straight to the
        /// per-employee check. Each employee is deleted only when ShowMessages on its delete
        /// validation returns true. A failed check therefore skips that employee but not the
        /// others.
        /// </summary>
        void OnDeleteEmployeeClick(object sender, EventArgs e)
        {
            var ids = _gridLawyers.GetSelectedRowIds();
            if (ids.Count == 0)
            {
                MessageBox.Show("U heeft geen advocaat geselecteerd.");
                return;
            }
            if (ids.Count > 1)
            {
                if (MessageBox.Show("Weet u heel zeker dat u de " + ids.Count +
                    " geselecteerde advocaten wilt verwijderen?",
                    "Advocaat verwijderen", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
            }

            foreach (var id in ids)
            {
                var employee = new Employee(id);
                if (employee.DeleteValidation().ShowMessages())
                {
                    employee.Delete();
                }
            }
        }

        #endregion

        #region Properties

        public Norlania.GUI.UriosControl Panel
        {
            // The panel shown by the settings host is this control itself.
            get { return this; }
        }

        #endregion

    }
}
