/*
 * Provides the input panel for creating or editing one time-registration activity: date, case, an
 * optional employee, description, time-writing group, duration, a billable factor or billable
 * time, destination with distance, and a payers cost distribution. The constructor builds a
 * two-column table whose rows depend on configuration settings and the user's permission.
 * OnCreateControl then binds search helpers and the abbreviation form to the text boxes, because
 * they need the parent form. ReadProperties loads an existing Activity and switches to edit mode,
 * WriteProperties copies the inputs back, and ValidateUserInput collects errors and warnings. In
 * new-entry mode, StoreRepeatableValues keeps the last values, Up or Ctrl+Tab reapplies them field
 * by field, and Clean resets the panel for the next entry.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.ActivityGui
{
    /// <summary>
    /// Selected ids are kept in each text box's Tag, which the search helpers fill and which
    /// ReadProperties, WriteProperties and ValidateUserInput read and cast to Guid.
    /// </summary>
    internal class ActivityPanel : WizardPanel
    {
        #region Contructor and children

        /// <summary>
        /// Column indexes used by AddRowToTableLayout: labels go in column 0, input controls in
        /// column 1.
        /// </summary>
        private const int _colLabels = 0;
        private const int _colInputFields = 1;

        // variables
        private System.Windows.Forms.TableLayoutPanel
            _tableLayoutPanel;
        /// <summary>
        /// Only a default; the constructor replaces it with the "ActivityTimeUnit" setting before
        /// any duration box is created.
        /// </summary>
        private TimeUnit _timeUnit = TimeUnit.Mixed;

        /// <summary>
        /// Decides whether the employee row is built, whether the case list is limited to one
        /// employee, where WriteProperties takes the employee from, and whether the main-employee
        /// warning is given.
        /// </summary>
        private Collaboration _collaboration = Collaboration.Collaborative;
        /// <summary>
        /// Created only in OnCreateControl when not editing, so it stays null in edit mode and
        /// every user checks for null first.
        /// </summary>
        private RecentInput _recentInput = null;
        /// <summary>
        /// Id of the case whose payers were last loaded into the cost panel; ShowClientsControls
        /// skips reloading for the same id, and Clean resets it so the next choice reloads.
        /// </summary>
        private Guid _lastCase = Guid.Empty;

        // repeatable controls
        private Guid
            _repeatCase = Guid.Empty,
            _repeatEmployee = Guid.Empty,
            _repeatTijdschrijfgroep = Guid.Empty;

        /// <summary>
        /// Date that Up or Ctrl+Tab in the date box restores and that Clean puts back.
        /// </summary>
        private DateTime _repeatDate = DateTime.Today;
        /// <summary>
        /// While this is empty, Up or Ctrl+Tab in the description box does nothing.
        /// </summary>
        private string _repeatDescription = string.Empty;
        /// <summary>
        /// Restored by OnFactorKeyDown; in billable-time mode StoreRepeatableValues derives it as
        /// billable minutes divided by duration minutes.
        /// </summary>
        private decimal _repeatFactor = 1.0M;
        /// <summary>
        /// Row indexes recorded while building the table, so ShowInsolvencyControls can hide or
        /// show those rows later; they shift by one depending on whether the employee row was
        /// added.
        /// </summary>
        private int
            _rowDescription,
            _rowTijdschrijfgroep,
            _rowFactorOrBillableTime;

        // controls
        private Norlania.GUI.FlatTextBox
            _textBillableFactor, _textEmployee,
            _textTijdschrijfgroep, _textDescription,
            _textCase, _textDate;
        /// <summary>
        /// Chosen from the "ActivityBillableTimeUnit" setting; in Factor mode only
        /// _textBillableFactor exists, otherwise only _textBillableTime, so code touching either
        /// checks the mode first.
        /// </summary>
        private TimeBillableUnit _timeBillableUnit;
        private DurationTextBox _durationTextBox;
        private DurationTextBox _textBillableTime;
        /// <summary>
        /// Spans both columns in the last table row and is visible only when a case has more than
        /// one payer.
        /// </summary>
        private CostDistributionPanel _panelCostDistribution;

        // search controls
        private CoupleData
            _searchCase, _searchEmployee, _searchTijdschrijfgroep;

        /// <summary>
        /// Case passed to the constructor; SetSearchCaseList preselects it every time it rebuilds
        /// the case search.
        /// </summary>
        private Guid _caseId = Guid.Empty;
        /// <summary>
        /// Null until OnCreateControl runs; OnDescriptionKeyDown uses it without a null check.
        /// </summary>
        private AbbreviationForm<ActivityAbbreviation, ActivityAbbreviationGrid> _abbreviationForm;
        /// <summary>
        /// The activity loaded by ReadProperties, null for a new entry; OnDurationChange and
        /// OnTextCaseBackColorChanged read it.
        /// </summary>
        private Activity _activity;

        private FlatTextBox
            _textDestination,
	        _textDistance;

        /// <summary>
        /// Settings are read before any control is made because they decide which rows and controls
        /// exist; row is incremented only for rows actually added, so later row indexes depend on
        /// earlier choices.
        /// </summary>
        public ActivityPanel(string description = "", Guid caseId = new Guid()) : base()
        {
            int row = 0;
            // Fixed label column width, scaled for the screen DPI.
            int labelWidth = DpiAwareX(110);
            _enterKeyList = new EnterControlList();

            _caseId = caseId;

            // The integer setting is cast straight to the enum, with 1 as the value when the
            // setting is absent.
            _timeUnit = (TimeUnit)Configuration.Instance.GetSettingAsInteger("ActivityTimeUnit", 1);

            _collaboration = (Collaboration)Configuration.Instance.GetSettingAsInteger(
                "Collaboration", (int)Collaboration.Collaborative);

            _timeBillableUnit = (TimeBillableUnit)Configuration.Instance.GetSettingAsInteger(
                "ActivityBillableTimeUnit", (int)TimeBillableUnit.Factor);

            // Paired with ResumeLayout at the end so the many control additions do not each
            // trigger a layout pass.
            SuspendLayout();

            // init table containing all controls
            _tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel()
            {
                ColumnCount = 2,
                RowCount = 9,
                Padding = new Padding(0),
                Left = 0,
                Width = this.ClientSize.Width - _x50,
                Height = this.ClientSize.Height,
                Anchor = UriosControl.AllAnchorStyles()
            };

            // The label column gets an absolute width, while the input column sizes to its
            // contents.
            _tableLayoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle()
                {
                    Width = labelWidth,
                    SizeType = System.Windows.Forms.SizeType.Absolute
                });

            _tableLayoutPanel.ColumnStyles.Add(
                new System.Windows.Forms.ColumnStyle()
                {
                    SizeType = System.Windows.Forms.SizeType.AutoSize
                });

            // Nine AutoSize rows cover the most the panel can use: date, case, employee,
            // description, group, duration, factor or billable time, destination, and the cost
            // panel.
            for (int i = 0; i < _tableLayoutPanel.RowCount; i++)
            {
                _tableLayoutPanel.RowStyles.Add(
                    new System.Windows.Forms.RowStyle()
                    {
                        SizeType = System.Windows.Forms.SizeType.AutoSize
                    });
            }

            // date
            _textDate = GuiMethods.CreateTextBox(0, 0);
            // Date-type box, so DateValue can be read and set on it.
            _textDate.Type = Norlania.GUI.FlatTextBoxType.Date;
            _textDate.KeyDown += new KeyEventHandler(OnDateKeyDown);
            _textDate.Leave += new EventHandler(OnDateOrEmployeeLeave);
            this._enterKeyList.Add(_textDate);

            // Post-increment places the date in row 0 and leaves row at 1 for the case.
            this.AddRowToTableLayout(row++, "Datum", _textDate);

            // case
            _textCase = GuiMethods.CreateTextBox(0, 0);
            _textCase.KeyDown += new KeyEventHandler(OnCaseKeyDown);
            _textCase.Leave += new EventHandler(OnCaseLeave);
            _textCase.Enter += new EventHandler(OnCaseEnter);
            // A colour change of the case box is used as the moment to lock the case for an
            // activity that is already partly billed.
            _textCase.BackColorChanged += new EventHandler(OnTextCaseBackColorChanged);
            _enterKeyList.Add(_textCase);

            this.AddRowToTableLayout(row++, "Dossier", _textCase);

            // employee
            if (_editMode || _collaboration != Collaboration.Solo)
            {
                // The employee row exists only for Regular or Trainee users; otherwise
                // _textEmployee stays null and WriteProperties and ValidateUserInput fall back to
                // other employee sources.
                if ((MainForm.Instance.CurrentUserPermissions == LawyerPermission.Regular)
                || (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Trainee))
                {
                    // The employee box is not added to the enter list, so OnEmployeeKeyDown moves
                    // the focus to the description itself.
                    _textEmployee = GuiMethods.CreateTextBox(0, 0);
                    _textEmployee.KeyDown += new KeyEventHandler(OnEmployeeKeyDown);
                    _textEmployee.Leave += new EventHandler(OnDateOrEmployeeLeave);
                    _textEmployee.Enter += new EventHandler(OnTextBoxEnter);

                    this.AddRowToTableLayout(row++, "Medewerker", _textEmployee);
                }
            }

            // With the employee row present this is row 3, without it row 2.
            _rowDescription = row;
            // description
            _textDescription = GuiMethods.CreateTextBox(0, 0);
            _textDescription.Text = description;
            _textDescription.KeyDown += new KeyEventHandler(OnDescriptionKeyDown);
            _textDescription.Enter += new EventHandler(OnTextBoxEnter);
            // The description grows with its text up to a DPI-scaled 65 pixels.
            _textDescription.AutoGrow = true;
            _textDescription.MaxHeight = DpiAwareY(65);
            _enterKeyList.Add(_textDescription);

            this.AddRowToTableLayout(row++, "Omschrijving", _textDescription);

            // This row is hidden unless the chosen case is an insolvency case.
            _rowTijdschrijfgroep = row;
            // tijdschrijfgroep
            _textTijdschrijfgroep = GuiMethods.CreateTextBox(0, 0);
            _textTijdschrijfgroep.KeyDown += new KeyEventHandler(OnTijdschrijfgroepKeyDown);
            _textTijdschrijfgroep.Enter += new EventHandler(OnTextBoxEnter);
            _enterKeyList.Add(_textTijdschrijfgroep);

            this.AddRowToTableLayout(row++, "Tijdschrijfgroep", _textTijdschrijfgroep);

            _durationTextBox = new DurationTextBox(_timeUnit);
            _durationTextBox.TextDuration.Enter += new EventHandler(OnTextBoxEnter);

            // Only in BilableTimeAndFactor mode does a change of duration flow into the billable
            // time, through OnDurationChange.
            if (_timeBillableUnit == TimeBillableUnit.BilableTimeAndFactor)
            {
                _durationTextBox.TextDuration.ValueChanged += new ValueChangedEventHandler(OnDurationChange);
            }

            // The inner text box, not the composite control, joins the enter list, because that is
            // where typing and focus happen.
            _enterKeyList.Add(_durationTextBox.TextDuration);

            this.AddRowToTableLayout(row++, "Tijdsduur", _durationTextBox);

            _durationTextBox.Dock = DockStyle.Fill;

            // Same row index whichever of the two controls below is created, so the insolvency
            // toggle hides either one.
            _rowFactorOrBillableTime = row;

            // factor or billable time
            if (_timeBillableUnit == TimeBillableUnit.Factor)
            {
                _textBillableFactor = GuiMethods.CreateTextBox(0, 0);
                _textBillableFactor.Type = Norlania.GUI.FlatTextBoxType.NonZeroDecimal;
                _textBillableFactor.KeyDown += new KeyEventHandler(OnFactorKeyDown);
                _textBillableFactor.Enter += new EventHandler(OnTextBoxEnter);
                _enterKeyList.Add(_textBillableFactor);

                this.AddRowToTableLayout(row++, "Factor", _textBillableFactor);

                // Must follow AddRowToTableLayout, which docks non-panel controls to the top;
                // undocking lets the fixed width of _x50 take effect.
                _textBillableFactor.Dock = DockStyle.None;
                _textBillableFactor.Width = _x50;
            }
            else
            {
                _textBillableTime = new DurationTextBox(_timeUnit);
                _textBillableTime.Enter += new EventHandler(OnTextBoxEnter);
                _enterKeyList.Add(_textBillableTime.TextDuration);

                this.AddRowToTableLayout(row++, "Declarabele tijd", _textBillableTime);

                _durationTextBox.Dock = DockStyle.Fill;
            }

			// Creating a panel here to hold a destination and a distance textbox
			Panel panelDestination;
			// A Panel is docked to fill its cell by AddRowToTableLayout, so the destination row
			// stretches with the table.
			panelDestination = new Panel()
			{
				Padding = new Padding(0),
				Height = _lineHeight,
				Width = _x200
			};

			// destination
			_textDestination = GuiMethods.CreateTextBox(0, 0);
			_textDestination.Enter += new EventHandler(OnTextBoxEnter);
			// Leaves _x100 plus _x10 of the panel free for the distance box and the "km" label;
			// anchoring left and right lets it stretch as the panel widens.
			_textDestination.Width = panelDestination.Width - _x100 - _x10;
			_textDestination.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			panelDestination.Controls.Add(_textDestination);

			// distance
			_textDistance = GuiMethods.CreateTextBox(0, 0);
			_textDistance.Type = FlatTextBoxType.Integer;
			_textDistance.Enter += new EventHandler(OnTextBoxEnter);
			_textDistance.Width = _x50;
			// Placed _x5 right of the destination box and anchored right, so it stays at the right
			// edge when the panel resizes.
			_textDistance.Left = _textDestination.Right + _x5;
			_textDistance.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			panelDestination.Controls.Add(_textDistance);

			Label distanceLabel;
			distanceLabel = GuiMethods.CreateLabel("km", 0, 0);
			distanceLabel.Left = _textDistance.Right + _x5;
			// Anchor it to the right, because apparently it cant move down
			distanceLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			panelDestination.Controls.Add(distanceLabel);

			// Add the panel to the tableLayoutPanel
			AddRowToTableLayout(row++, "Bestemming", panelDestination);

			// payers cost distribution
			_panelCostDistribution = new CostDistributionPanel();
            // Stays hidden until SetCostDistribution finds more than one payer.
            _panelCostDistribution.Visible = false;
            _panelCostDistribution.Dock = DockStyle.Fill;

            // Added directly rather than through AddRowToTableLayout because it has no label and
            // spans both columns.
            _tableLayoutPanel.Controls.Add(_panelCostDistribution, 0, row);
            _tableLayoutPanel.SetColumnSpan(_panelCostDistribution, 2);

            // Starts in the non-insolvency layout: group row hidden, factor or billable-time row
            // shown.
            ShowInsolvencyControls(false);

            this.Controls.Add(_tableLayoutPanel);
            this.ResumeLayout();
        }

        /// <summary>
        /// The label gets a DPI-scaled top margin of 5 so its text lines up with the input; panels
        /// fill their cell while other controls dock to the top.
        /// </summary>
        private void AddRowToTableLayout(int row, string labelCaption, Control inputControl)
        {
            Label label = GuiMethods.CreateLabel(labelCaption, 0, 0);
            label.Margin = new Padding(0, this.DpiAwareY(5), 0, 0);

            inputControl.Dock = (inputControl is Panel) ? DockStyle.Fill : DockStyle.Top;

            _tableLayoutPanel.Controls.Add(label, _colLabels, row);
            _tableLayoutPanel.Controls.Add(inputControl, _colInputFields, row);
        }

        /// <summary>
        /// Keeps billable time equal to duration while it has not been set apart: when it is empty,
        /// when no activity was loaded, or when the loaded activity has factor 1; an activity with
        /// factor 1.5 keeps its own billable time.
        /// </summary>
        private void OnDurationChange(object sender, EventArgs e)
        {
            if (_textBillableTime == null)
            {
                return;
            }

            if (_textBillableTime.Empty || (_activity == null) || (_activity?.Factor == 1M))
            {
                _textBillableTime.Minutes = _durationTextBox.Minutes;
            }
        }

        /// <summary>
        /// Stretches the cost panel from its top edge to the bottom of the panel whenever the size
        /// changes.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            _panelCostDistribution.Height = this.ClientSize.Height - _panelCostDistribution.Top;
        }

        /// <summary>
        /// Any billed percentage above zero makes the case box read-only, so the case cannot be
        /// changed for such an activity.
        /// </summary>
        private void OnTextCaseBackColorChanged(object sender, EventArgs e)
        {
            if (_activity != null && _activity.PercentageIsBilled > 0)
            {
                _textCase.ReadOnly = true;
            }
        }

        /// <summary>
        /// Entering any other field refreshes the recent-input hours, the same way leaving the date
        /// or employee box does.
        /// </summary>
        private void OnTextBoxEnter(object sender, EventArgs e)
        {
            this.OnDateOrEmployeeLeave(null, null);
        }

        /// <summary>
        /// Does nothing in edit mode (no recent input) or without an employee search; an empty
        /// employee reports an unknown date and no employee, otherwise the hours for the chosen
        /// date and employee.
        /// </summary>
        private void OnDateOrEmployeeLeave(object sender, EventArgs e)
        {
            if (_recentInput == null)
            {
                return;
            }

            if (_searchEmployee == null)
            {
                return;
            }

            Guid employeeId = _searchEmployee.GetId();

            if (employeeId == Guid.Empty)
            {
                _recentInput.SetEmpoyeeHours(NorlaniaTypeConverter.DateUnknown, null);
                return;
            }

            Employee employee = new Employee(employeeId);

            _recentInput.SetEmpoyeeHours(_textDate.DateValue, employee);
        }

        /// <summary>
        /// In new-entry mode, Up or Ctrl+Tab restores the last group and moves on, but only when a
        /// group was stored.
        /// </summary>
        private void OnTijdschrijfgroepKeyDown(object sender, KeyEventArgs e)
        {
            if (!_editMode)
            {
                if (e.KeyCode == Keys.Up || (e.KeyCode == Keys.Tab && e.Control))
                {
                    if (_repeatTijdschrijfgroep != Guid.Empty)
                    {
                        _searchTijdschrijfgroep.SetId(_repeatTijdschrijfgroep);
                        _enterKeyList.FocusNextControl();
                    }
                }
            }
        }

        /// <summary>
        /// The case search is rebuilt on each entry, so its filter reflects the current repeat
        /// employee and edit mode.
        /// </summary>
        private void OnCaseEnter(object sender, EventArgs e)
        {
            this.OnDateOrEmployeeLeave(null, null);
            this.SetSearchCaseList(this.FindForm());
        }

        /// <summary>
        /// Returns early when no case is chosen, leaving rows and payers as they were; a chosen
        /// case becomes the repeat case and sets the insolvency layout and the payers.
        /// </summary>
        private void OnCaseLeave(object sender, EventArgs e)
        {
            if (_textCase.Tag == null)
            {
                return;
            }

            Guid caseId = (Guid)_textCase.Tag;

            if (caseId == Guid.Empty)
            {
                return;
            }

            Case selectedCase = new Case(caseId);

            _repeatCase = caseId;
            bool isInsolvency = selectedCase.CaseType == CaseType.Insolvency;
            this.ShowInsolvencyControls(isInsolvency);

            this.ShowClientsControls(selectedCase);

            // only if we are creating new objects
            if (!_editMode && _recentInput != null)
            {
                // Total case hours go to the recent-input form only in new-entry mode, where that
                // form exists.
                _recentInput.SetCaseHours(selectedCase.CalculateTotalTime());
            }
        }

        /// <summary>
        /// Exactly one of the two rows is shown: insolvency shows the group row and hides the
        /// factor row, any other case type does the reverse.
        /// </summary>
        private void ShowInsolvencyControls(bool isInsolvency)
        {
            // adding a tijdschrijfgroep and a factor cannot be done for the same activity
            // if it is insolvency
            if (isInsolvency)
            {
                LayoutTools.ShowRow(_tableLayoutPanel, _rowTijdschrijfgroep, _lineHeight);
                LayoutTools.HideRow(_tableLayoutPanel, _rowFactorOrBillableTime);
                return;
            }

            LayoutTools.HideRow(_tableLayoutPanel, _rowTijdschrijfgroep);
            LayoutTools.ShowRow(_tableLayoutPanel, _rowFactorOrBillableTime, _lineHeight);
        }

        /// <summary>
        /// Reloading payers is skipped for the same case, so distribution values typed for that
        /// case are not reinitialised on every leave.
        /// </summary>
        private void ShowClientsControls(Case selectedCase)
        {
            // do not do anything if we have selected a case that already is selected
            if (selectedCase.Id == _lastCase)
            {
                return;
            }

            _lastCase = selectedCase.Id;

            var payableRelationships = selectedCase.GetPayableRelationships();

            this.SetCostDistribution(payableRelationships);
        }

        /// <summary>
        /// Collects each relationship's party into a list; the panel is initialised in both cases
        /// but shown only when the count is above one, so a single payer leaves it hidden.
        /// </summary>
        private void SetCostDistribution(ICollection<IClientRelationship> clientRelationships)
        {
            // Use list so we can count the number of items
            IList<IObjectClient> relationships = new List<IObjectClient>();

            foreach (IClientRelationship clientRelationship in clientRelationships)
            {
                relationships.Add(clientRelationship.Relationship);
            }

            // show only if multiple clients are involved
            _panelCostDistribution.Visible = relationships.Count > 1;
            _panelCostDistribution.Initialize(relationships);
        }

        #endregion

        #region Interface implementation

        /// <summary>
        /// Besides restoring the last description, looks up its abbreviation to restore its default
        /// factor; this only happens in Factor mode, where the factor box exists.
        /// </summary>
        private void OnDescriptionKeyDown(object sender, KeyEventArgs e)
        {
            if (!_editMode)
            {
                if (e.KeyCode == Keys.Up
                    || (e.KeyCode == Keys.Tab && e.Control))
                {
                    if (_repeatDescription.Length > 0)
                    {
                        _textDescription.Text = _repeatDescription;

                        // try to find out how much the repeatable description was worth
                        ActivityAbbreviation abbr = _abbreviationForm
                            .GetAbbreviationByDescription(_repeatDescription);

                        if (abbr != null
                            && _timeBillableUnit == TimeBillableUnit.Factor)
                        {
                            _textBillableFactor.DecimalValue = abbr.DefaultFactor;
                        }

                        _enterKeyList.FocusNextControl();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the stored factor unconditionally, which is 1.0 until StoreRepeatableValues has
        /// run.
        /// </summary>
        private void OnFactorKeyDown(object sender, KeyEventArgs e)
        {
            if (!_editMode)
            {
                if (e.KeyCode == Keys.Up
                || (e.KeyCode == Keys.Tab && e.Control))
                {
                    _textBillableFactor.DecimalValue = _repeatFactor;
                    _enterKeyList.FocusNextControl();
                }
            }
        }

        /// <summary>
        /// Return jumps straight to the description because the employee box is not in the enter
        /// list; in new-entry mode Up or Ctrl+Tab also restores the last employee, even an empty
        /// one.
        /// </summary>
        private void OnEmployeeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                _textDescription.Focus();
                _textDescription.Select();
            }

            if (!_editMode)
            {
                if (e.KeyCode == Keys.Up
                || (e.KeyCode == Keys.Tab && e.Control))
                {
                    _searchEmployee.SetId(_repeatEmployee);

                    _textDescription.Focus();
                    _textDescription.Select();
                }
            }
        }

        /// <summary>
        /// In new-entry mode, Up or Ctrl+Tab selects the last case and moves on, but only when one
        /// is stored.
        /// </summary>
        private void OnCaseKeyDown(object sender, KeyEventArgs e)
        {
            if (!_editMode)
            {
                if (e.KeyCode == Keys.Up
                || (e.KeyCode == Keys.Tab && e.Control))
                {
                    if (_repeatCase != Guid.Empty)
                    {
                        _searchCase.SetId(_repeatCase);
                        _enterKeyList.FocusNextControl();
                    }
                }
            }
        }

        /// <summary>
        /// In new-entry mode, Up or Ctrl+Tab restores the last date and moves on.
        /// </summary>
        private void OnDateKeyDown(object sender, KeyEventArgs e)
        {
            if (!_editMode)
            {
                if (e.KeyCode == Keys.Up
                || (e.KeyCode == Keys.Tab && e.Control))
                {
                    _textDate.DateValue = _repeatDate;
                    _enterKeyList.FocusNextControl();
                }
            }
        }

        /// <summary>
        /// The search helpers need the containing form, which FindForm only returns once the panel
        /// is on a form, so they are built here rather than in the constructor.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            Form parentForm = this.FindForm();

            this.SetSearchCaseList(parentForm);

            // employee search box
            if (_textEmployee != null)
            {
                // The employee list is read with the id already in the box's Tag, which
                // ReadProperties may have set before this runs.
                EmployeeList employeeView = new EmployeeList();
                employeeView.ReadListContainingAtLeast(_textEmployee.Tag);

                _searchEmployee = new CoupleData(employeeView);
                _searchEmployee.InputBox = _textEmployee;
                _searchEmployee.InputForm = parentForm;
                _searchEmployee.SetId(_repeatEmployee);
            }

            // Applying an abbreviation in the description box raises AbbreviationApplied, which
            // can set the factor.
            _abbreviationForm = new AbbreviationForm<ActivityAbbreviation, ActivityAbbreviationGrid>();
            _abbreviationForm.InputBox = _textDescription;
            _abbreviationForm.InputForm = parentForm;
            _abbreviationForm.AbbreviationApplied += OnActivityAbbreviationApplied;

            // Every group is read, with no filter.
            TijdschrijfgroepList tijdschrijfgroepView = new TijdschrijfgroepList();
            tijdschrijfgroepView.ReadAll();

            _searchTijdschrijfgroep = new CoupleData(tijdschrijfgroepView);
            _searchTijdschrijfgroep.InputBox = _textTijdschrijfgroep;
            _searchTijdschrijfgroep.InputForm = parentForm;
            _searchTijdschrijfgroep.SetId(_repeatTijdschrijfgroep);

            // set default values for repeatable fields
            if (!_editMode)
            {
                // factor and date
                _textDate.DateValue = DateTime.Today;

                if (_timeBillableUnit == TimeBillableUnit.Factor)
                {
                    _textBillableFactor.DecimalValue = 1.0M;
                }

                // warning form when we are creating new objects
                _recentInput = new RecentInput();
                _recentInput.InputForm = parentForm;
                _recentInput.ShowInfoForm();
            }
        }

        /// <summary>
        /// In new-entry mode, Solo limits cases to the repeat employee and NotArchivedOrClosed is
        /// set; edit mode uses an unfiltered list, so the case of the loaded activity is in it.
        /// </summary>
        private void SetSearchCaseList(Form parentForm)
        {
            CaseFilter caseFilter = new CaseFilter();

            // do not set the following variables if we are editing
            if (!_editMode)
            {
                // if we are working alone, we only want cases of this employee
                if (_collaboration == Collaboration.Solo)
                {
                    caseFilter.EmployeeId = _repeatEmployee;
                }

                // only response = open and closed are needed
                caseFilter.NotArchivedOrClosed = true;
            }

            // The previous helper is disposed before a new one is bound to the same case box.
            if (_searchCase != null)
            {
                _searchCase.Dispose();
                _searchCase = null;
            }

            CaseList caseView = new CaseList();
            caseView.ReadList(caseFilter);

            _searchCase = new CoupleData(caseView);
            _searchCase.InputBox = _textCase;
            _searchCase.InputForm = parentForm;

            // set a Case is Id is specified
            if (_caseId != Guid.Empty)
            {
                _searchCase.SetId(_caseId);
            }

            // set the last used case if we are editing
            if (_editMode)
            {
                _searchCase.SetId(_repeatCase);
            }
        }

        /// <summary>
        /// Only acts in new-entry mode, in Factor mode and for activity abbreviations; the factor
        /// becomes the abbreviation's default factor.
        /// </summary>
        private void OnActivityAbbreviationApplied(object sender, IAbbreviation abbreviation)
        {
            if (_editMode)
            {
                return;
            }

            if (abbreviation == null)
            {
                return;
            }

            if (_textBillableFactor == null)
            {
                return;
            }

            ActivityAbbreviation actAbbr = abbreviation as ActivityAbbreviation;

            if (actAbbr == null)
            {
                return;
            }

            _textBillableFactor.DecimalValue = actAbbr.DefaultFactor;
        }

        /// <summary>
        /// The id is always stored for repeats, but applied to the box only when the employee
        /// search exists and the box is not locked by ReadProperties.
        /// </summary>
        public void SetEmployee(Guid id)
        {
            _repeatEmployee = id;

            if (_searchEmployee != null && !_textEmployee.ReadOnly)
            {
                _searchEmployee.SetId(id);
            }
        }

        /// <summary>
        /// Stores the case, sets the insolvency layout, rebuilds and selects in the case search,
        /// then runs OnCaseLeave so payers and hours update as if the user had left the box.
        /// </summary>
        public void SetCase(Guid id)
        {
            _repeatCase = id;

            if (!id.Equals(Guid.Empty))
            {
                Case newCase = new Case(id);
                ShowInsolvencyControls(newCase.CaseType == CaseType.Insolvency);
            }

            SetSearchCaseList(this.FindForm());
            _searchCase.SetId(_repeatCase);

            OnCaseLeave(this, new EventArgs());
        }

        public void SetDescription(string description)
        {
            _textDescription.Text = description;
        }

        /// <summary>
        /// Zero or negative minutes are ignored and leave the duration as it was.
        /// </summary>
        public void SetDuration(int minutes)
        {
            if (minutes > 0)
            {
                _durationTextBox.Minutes = minutes;
            }
        }

        /// <summary>
        /// A null object only clears _activity; otherwise edit mode is set first, so the repeat
        /// keys and hours updates are off from then on, and the ids go into the Tags before any
        /// search helper selects them.
        /// </summary>
        public override void ReadProperties(IBusinessObject obj)
        {
            _activity = obj as Activity;

            if (obj == null)
            {
                return;
            }

            _editMode = true;

            _textDate.DateValue = _activity.Date;
            _textCase.Tag = _activity.CaseId;

            if (_textEmployee != null)
            {
                _textEmployee.Tag = _activity.EmployeeId;
            }

            _textDescription.Text = _activity.Description;

            _durationTextBox.Minutes = _activity.Duration;
            if (_timeBillableUnit == TimeBillableUnit.Factor)
            {
                _textBillableFactor.DecimalValue = _activity.Factor;
            }
            else
            {
                _textBillableTime.Minutes = _activity.BillableDuration;
            }

            _repeatCase = _activity.CaseId;
            _repeatEmployee = _activity.EmployeeId;
            _repeatTijdschrijfgroep = _activity.TijdschrijfgroepId;
            _repeatDescription = _activity.Description;

            // A case with a phase other than None is shown by name and locked rather than selected
            // through the search.
            if (_activity.Case.CasePhase != CasePhase.None)
            {
                _textCase.Text = _activity.Case.Name;
                _textCase.ReadOnly = true;
            }
            else if (_searchCase != null)
            {
                _searchCase.SetId(_activity.CaseId);
            }

            this.ShowInsolvencyControls(_activity.Case.CaseType == CaseType.Insolvency);

            if (_textEmployee != null)
            {
                // An inactive employee is shown by name and locked; an active one is selected
                // through the search when it exists.
                if (_activity.Employee?.IsActive == false)
                {
                    _textEmployee.Text = _activity.Employee.FullName;
                    _textEmployee.ReadOnly = true;
                }
                else if (_searchEmployee != null)
                {
                    _searchEmployee.SetId(_activity.EmployeeId);
                }
            }

            if (_searchTijdschrijfgroep != null && _activity.TijdschrijfgroepId != Guid.Empty)
            {
                _searchTijdschrijfgroep.SetId(_activity.TijdschrijfgroepId);
            }

            // The cost panel is filled from all party relationships of the activity, not only the
            // payable ones a case selection loads.
            var clientRelationships = _activity.GetAllPartyRelationships();
            this.SetCostDistribution(clientRelationships);

			_textDestination.Text = _activity.Destination;
			_textDistance.IntegerValue = _activity.Distance;
        }

        /// <summary>
        /// An empty case Tag is written as Guid.Empty; the group is only overwritten when one is
        /// chosen.
        /// </summary>
        public override void WriteProperties(IBusinessObject obj)
        {
            Activity activity = obj as Activity;

            Guid
                caseId = (_textCase.Tag == null)
                    ? Guid.Empty : (Guid)_textCase.Tag;

            activity.Date = _textDate.DateValue;
            activity.Description = _textDescription.Text;
            activity.CaseId = caseId;

            // Solo always writes the repeat employee, Regular and Trainee the chosen one, and any
            // other permission the current user's employee.
            if (_collaboration == Collaboration.Solo)
            {
                activity.EmployeeId = _repeatEmployee;
            }
            else if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Regular
                    || MainForm.Instance.CurrentUserPermissions == LawyerPermission.Trainee)
            {
                activity.EmployeeId = _textEmployee?.Tag.ObjectToGuid() ?? Guid.Empty;
            }
            else
            {
                activity.EmployeeId = MainForm.Instance.Employee.Id;
            }

            if (_textTijdschrijfgroep?.Tag != null)
            {
                activity.TijdschrijfgroepId = (Guid)_textTijdschrijfgroep.Tag;
            }

            activity.Duration = _durationTextBox.Minutes;

            if (_timeBillableUnit == TimeBillableUnit.Factor)
            {
                activity.Factor = _textBillableFactor.DecimalValue;
            }
            else
            {
                // Billable-time mode stores a factor: 60 minutes duration with 90 billable gives
                // 90 / 60 = 1.5; equal minutes or zero duration give 1.0, which also avoids
                // dividing by zero.
                if (_durationTextBox.Minutes > 0
                    && _textBillableTime.Minutes != _durationTextBox.Minutes)
                {
                    activity.Factor = _textBillableTime.Minutes / (decimal)_durationTextBox.Minutes;
                }
                else
                {
                    activity.Factor = 1.0M;
                }
            }

            // Each entry of the cost distribution is applied to the activity by its key.
            foreach (var relationShip in _panelCostDistribution.GetCostDistribution())
            {
                activity.SetClientRelationship(relationShip.Key, relationShip.Value);
            }

			activity.Destination = _textDestination.Text;
			activity.Distance = _textDistance.IntegerValue;
      }

        /// <summary>
        /// Missing employee (only when the box exists) or missing case are errors; the remaining
        /// checks add warnings that still allow saving.
        /// </summary>
        public override DataValidation ValidateUserInput()
        {
            DataValidation validation = new DataValidation();

            Guid employeeId = Guid.Empty, caseId = Guid.Empty;

            if (_textEmployee != null)
            {
                if (_textEmployee.Tag.IsNullOrEmpty())
                {
                    validation.AddMessage("U heeft geen medewerker geselecteerd.",
                        DataValidationEnumeration.Error);
                }
                else
                {
                    employeeId = (Guid)_textEmployee.Tag;
                }
            }
            else if (MainForm.Instance.Employee != null)
            {
                employeeId = MainForm.Instance.Employee.Id;
            }

            if (_textCase.Tag.IsNullOrEmpty())
            {
                validation.AddMessage("U heeft geen dossier geselecteerd.",
                    DataValidationEnumeration.Error);
            }
            else
            {
                caseId = (Guid)_textCase.Tag;
            }

            // The case is loaded only when an id was chosen, so the checks that need it are
            // skipped otherwise.
            Case selectedCase = (caseId != Guid.Empty) ? new Case(caseId) : null;

            // In collaborative mode, a chosen employee other than the case's main employee gives a
            // warning.
            if (selectedCase != null && employeeId != Guid.Empty
                && _collaboration == Collaboration.Collaborative)
            {
                if (selectedCase.EmployeeId != employeeId)
                {
                    validation.AddMessage(
                        "De gekozen medewerker is niet de hoofdmedewerker van dit dossier. " +
                        "Weet u zeker dat u het juiste dossier heeft gekozen?", DataValidationEnumeration.Warning);
                }
            }

            // Sums count as 100% within 0.995 to 1.005: three payers at 0.333 add up to 0.999 and
            // pass, while 0.99 warns; out-of-court cases and an empty panel are skipped.
            if (selectedCase != null
                && selectedCase.CaseType != CaseType.OutOfCourt
                && _panelCostDistribution.Count > 0)
            {
                if (_panelCostDistribution.TotalSum < 0.995M
                    || _panelCostDistribution.TotalSum > 1.005M)
                {
                    validation.AddMessage(
                        "De kostenverdeling over de relaties telt niet op tot 100%.",
                        DataValidationEnumeration.Warning);
                }
            }

            // A report already covering this date and case gives a warning that the report will be
            // updated.
            RecofaReport report = RecofaReport.GetReportByDateAndCase(_textDate.DateValue, caseId);

            if (report != null)
            {
                string message = string.Format(
                    "De datum {0} komt reeds voor op insolventieverslag {1}, {2} t/m {3}. "
                    + "Als u doorgaat met invoeren van deze tijdregel zal het verslag "
                    + "worden bijgewerkt, en de totalen worden herberekend.",
                    _textDate.DateValue.ToShortDate(),
                    report.Number,
                    report.BeginDate.ToShortDate(),
                    report.EndDate.ToShortDate());

                validation.AddMessage(message, DataValidationEnumeration.Warning);
            }

            if (selectedCase != null
                && selectedCase.CaseType == CaseType.Insolvency)
            {
                // Only the date parts are compared, so an entry on the verdict day itself does not
                // warn.
                if (_textDate.DateValue.Date < selectedCase.DateOfVerdict.Date)
                {
                    validation.AddMessage(
                        "De datum " + this._textDate.DateValue.ToShortDate() +
                        " van deze tijdregel ligt voor de datum van de uitspraak "
                        + selectedCase.DateOfVerdict.ToShortDate() + ".",
                        DataValidationEnumeration.Warning);
                }
            }

            return validation;
        }

        /// <summary>
        /// Prepares the next entry: the date goes back to the repeat date rather than today, and
        /// employee and repeat values stay.
        /// </summary>
        public void Clean()
        {
            _textDate.DateValue = _repeatDate;
            _durationTextBox.TextDuration.Text = string.Empty;

            if (_timeBillableUnit == TimeBillableUnit.BilableTimeAndFactor)
            {
                _textBillableTime.TextDuration.Text = string.Empty;
            }
            else
            {
                _textBillableFactor.DecimalValue = 1.0M;
            }

            _textCase.Text = string.Empty;
            _textCase.Tag = null;
            // Resetting the last case makes the next case choice reload its payers, even if it is
            // the same case.
            this._lastCase = Guid.Empty;
            _panelCostDistribution.Clear();

            _textTijdschrijfgroep.Text = string.Empty;
            _textTijdschrijfgroep.Tag = null;
            _textDescription.Text = string.Empty;

            _textDestination.Text = string.Empty;
            _textDistance.Text = string.Empty;
            
            // Case hours are cleared with -1, and employee hours are shown for the repeat date and
            // employee.
            if (_recentInput != null)
            {
                _recentInput.SetCaseHours(-1);
                _recentInput.SetEmpoyeeHours(_repeatDate, new Employee(_repeatEmployee));
            }
        }

        /// <summary>
        /// Captures the current inputs as repeat values, which the Up or Ctrl+Tab handlers and
        /// Clean use.
        /// </summary>
        public void StoreRepeatableValues()
        {
            _repeatCase = _textCase.Tag.ObjectToGuid();

            // In Solo mode the repeat employee is left as SetEmployee set it.
            if (_collaboration != Collaboration.Solo)
            {
                if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Regular
                    || MainForm.Instance.CurrentUserPermissions == LawyerPermission.Trainee)
                {
                    _repeatEmployee = _textEmployee?.Tag.ObjectToGuid() ?? Guid.Empty;
                }
                else
                {
                    _repeatEmployee = MainForm.Instance.Employee.Id;
                }
            }

            _repeatTijdschrijfgroep = _textTijdschrijfgroep?.Tag.ObjectToGuid() ?? Guid.Empty;

            _repeatDate = _textDate.DateValue;
            _repeatDescription = _textDescription.Text;

            if (_timeBillableUnit == TimeBillableUnit.Factor)
            {
                _repeatFactor = _textBillableFactor.DecimalValue;
            }
            else
            {
                // Billable-time mode derives the factor: 45 billable over 30 minutes gives 1.5;
                // zero duration gives 1.0 instead of dividing by zero.
                _repeatFactor = (_durationTextBox.Minutes > 0)
                    ? _textBillableTime.Minutes / (decimal)_durationTextBox.Minutes
                    : 1.0M;
            }
        }

        #endregion

        // The enter key control list of this panel - can be used by containing Forms to manage the focus.
        internal EnterControlList EnterKeyList => _enterKeyList;
    }
}
