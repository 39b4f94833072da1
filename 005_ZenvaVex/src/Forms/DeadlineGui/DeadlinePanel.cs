/*
 * Provides the form panel for entering or editing one agenda item: date, start time, duration,
 * case, an optional employee, description, a type picked from radio buttons and, when editing, a
 * finished flag. ReadProperties fills the controls from a Deadline and switches the panel into
 * edit mode, WriteProperties copies the controls back, and ValidateUserInput checks the input
 * against the same employee's other items on that day. For repeated entry, Save stores a new item
 * and then remembers its case, employee, date and description, which Up or Ctrl+Tab in the
 * matching field copies back. The case and employee lookups are built in OnCreateControl, once a
 * parent form exists, and the key handlers and setters that use them depend on that.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.GUI;
using Norlania.Library.DataTypes;

using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataFilters;

namespace ZenvaVex.Forms.DeadlineGui {
    internal class DeadlinePanel : WizardPanel {
        private FlatTextBox _textEmployee;
        private FlatTextBox _textDescription;
        private FlatTextBox _textCase;
        private FlatTextBox _textDate;
        private FlatTextBox _textStartTime;
        private DurationTextBox _durationTextBox;
        private CheckBox _checkIsFinished;
        private CoupleData _searchCase;
        private CoupleData _searchEmployee;
        private Collaboration _collaboration = Collaboration.Full;
        private TimeUnit _timeUnit = TimeUnit.Tenth;
        /// <summary>
        /// Holds one button for every AgendaType value but one; button n stands for (AgendaType)n,
        /// and ReadProperties, WriteProperties and OnAbbreviationApplied all rely on that index
        /// mapping.
        /// </summary>
        private readonly RadioButton[] _radioDeadlineType = new RadioButton[Enum.GetValues(typeof(AgendaType)).Length - 1];
        private AbbreviationForm<DeadlineAbbreviation, GridControls.DeadlineAbbreviationGrid> _abbreviationForm;
        private Guid _lastCase = Guid.Empty;
        /// <summary>
        /// Repeat values come from the last save or the loaded item; _repeatEmployee also filters
        /// the case list when collaboration is limited to an employee's own cases.
        /// </summary>
        private Guid _repeatCase = Guid.Empty;
        private Guid _repeatEmployee = Guid.Empty;
        /// <summary>
        /// Id of the loaded item, used to leave it out of its own planned-hours sum and overlap
        /// check; it stays Guid.Empty for new entries.
        /// </summary>
        private Guid _deadLineId = Guid.Empty;
        private DateTime _repeatDate = DateTime.Today;
        private string _repeatDescription = string.Empty;

        public DeadlinePanel() {
            // y is the top of the next row; each row adds _lineHeight, so rows stack in the order
            // they are created.
            var y = _lineHeight;
            _enterKeyList = new EnterControlList();

            // Settings are read as integers and cast to the enums, with Full and Tenth passed as
            // the defaults.
            _collaboration = (Collaboration)Configuration.Instance.GetSettingAsInteger("Collaboration", (int)Collaboration.Full);
            _timeUnit = (TimeUnit)Configuration.Instance.GetSettingAsInteger("ActivityTimeUnit", (int)TimeUnit.Tenth);

            SuspendLayout();

            var labelDate = GuiMethods.CreateLabel("Datum", 0, y);
            _textDate = GuiMethods.CreateTextBox(_x100, y);
            _textDate.Type = FlatTextBoxType.Date;
            _textDate.KeyDown += OnDateKeyDown;
            Controls.Add(labelDate);
            Controls.Add(_textDate);
            _enterKeyList.Add(_textDate);
            y += _lineHeight;

            var labelStartTime = GuiMethods.CreateLabel("Begint om", 0, y);
            _textStartTime = GuiMethods.CreateTextBox(_x100, y);
            _textStartTime.Width = _x50;
            _textStartTime.Type = FlatTextBoxType.Time;
            Controls.Add(labelStartTime);
            Controls.Add(_textStartTime);
            _enterKeyList.Add(_textStartTime);
            y += _lineHeight;

            var labelDuration = GuiMethods.CreateLabel("Tijdsduur", 0, y);
            _durationTextBox = new DurationTextBox(_timeUnit) {
                Left = _x100,
                Top = y
            };
            Controls.Add(labelDuration);
            Controls.Add(_durationTextBox);
            // The inner text box of the duration control, not the control itself, joins the
            // Enter-key chain.
            _enterKeyList.Add(_durationTextBox.TextDuration);
            y += _lineHeight;

            var labelCase = GuiMethods.CreateLabel("Dossier", 0, y);
            _textCase = GuiMethods.CreateTextBox(_x100, y);
            _textCase.KeyDown += OnCaseKeyDown;
            _textCase.Enter += OnCaseEnter;
            Controls.Add(labelCase);
            Controls.Add(_textCase);
            _enterKeyList.Add(_textCase);
            y += _lineHeight;

            // The employee field exists only when editing or when collaboration is not limited to
            // employees' own cases, and never for an Administrator; without it _textEmployee stays
            // null and WriteProperties and ValidateUserInput fall back to _repeatEmployee or the
            // current user.
            if (_editMode || (_collaboration != Collaboration.OnlyDossiersBetweenEmployees)) {
                if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.Administrator) {
                    var labelEmployee = GuiMethods.CreateLabel("Advocaat", 0, y);
                    _textEmployee = GuiMethods.CreateTextBox(_x100, y);
                    _textEmployee.KeyDown += OnEmployeeKeyDown;
                    Controls.Add(labelEmployee);
                    Controls.Add(_textEmployee);
                    _enterKeyList.Add(_textEmployee);
                    y += _lineHeight;
                }
            }

            var labelDescription = GuiMethods.CreateLabel("Omschrijving", 0, y);
            _textDescription = GuiMethods.CreateTextBox(_x100, y);
            _textDescription.KeyDown += OnDescriptionKeyDown;
            Controls.Add(labelDescription);
            Controls.Add(_textDescription);
            _enterKeyList.Add(_textDescription);

            y += _lineHeight;

            var panel = new Panel {
                Top = y,
                Left = 0,
                Width = DpiAwareX(300),
                Height = DpiAwareY(150),
            };
            var y1 = 0;
            // Button labels come from DeadlineTypeToString for each index, stacked one _lineHeight
            // apart inside the sub-panel.
            for (int n = 0; n < _radioDeadlineType.Length; n++) {
                _radioDeadlineType[n] = GuiMethods.CreateRadioButton(
                    DeadlineEnums.DeadlineTypeToString((AgendaType)n), _x100, y1, _x300, _y20);
                panel.Controls.Add(_radioDeadlineType[n]);
                y1 += _lineHeight;
            }
            // The panel height is reset to the rows actually used, so the finished checkbox sits
            // directly below the last button.
            panel.Height = y1;
            Controls.Add(panel);

            y = panel.Bottom;

            _checkIsFinished = GuiMethods.CreateCheckBox("Afgerond", _x100, y);
            // Hidden until ReadProperties shows it; WriteProperties only touches IsFinished while
            // the box is visible.
            _checkIsFinished.Visible = false;
            Controls.Add(_checkIsFinished);

            ResumeLayout();
        }

        /// <summary>
        /// For new entries the case list is rebuilt on every entry into the field, so a changed
        /// _repeatEmployee filter takes effect immediately.
        /// </summary>
        private void OnCaseEnter(object sender, EventArgs e) {
            // In edit mode the list built by OnCreateControl or SetCase is kept.
            if (!_editMode) {
                SetSearchCaseList(FindForm());
            }
        }

        private void OnDescriptionKeyDown(object sender, KeyEventArgs e) {
            if (!_editMode) {
                // Up or Ctrl+Tab repeats the last saved description; with none stored the key does
                // nothing.
                if ((e.KeyCode == Keys.Up) || ((e.KeyCode == Keys.Tab) && e.Control)) {
                    if (_repeatDescription.Length > 0) {
                        _textDescription.Text = _repeatDescription;
                        _enterKeyList.FocusNextControl();
                    }
                }
            }
        }

        private void OnEmployeeKeyDown(object sender, KeyEventArgs e) {
            if (!_editMode) {
                if ((e.KeyCode == Keys.Up) || ((e.KeyCode == Keys.Tab) && e.Control)) {
                    // Unlike the other repeat keys, this one acts and moves focus to the
                    // description even when _repeatEmployee is still empty.
                    _searchEmployee.SetId(_repeatEmployee);
                    _textDescription.Focus();
                    _textDescription.Select();
                }
            }
        }

        private void OnCaseKeyDown(object sender, KeyEventArgs e) {
            if (!_editMode) {
                if ((e.KeyCode == Keys.Up) || ((e.KeyCode == Keys.Tab) && e.Control)) {
                    // The case is only repeated once one has been stored.
                    if (_repeatCase != Guid.Empty) {
                        _searchCase.SetId(_repeatCase);
                        _enterKeyList.FocusNextControl();
                    }
                }
            }
        }

        private void OnDateKeyDown(object sender, KeyEventArgs e) {
            if (!_editMode) {
                if ((e.KeyCode == Keys.Up) || ((e.KeyCode == Keys.Tab) && e.Control)) {
                    // _repeatDate starts as today, so before the first save this key fills in
                    // today's date.
                    _textDate.DateValue = _repeatDate;
                    _enterKeyList.FocusNextControl();
                }
            }
        }

        protected override void OnCreateControl() {
            base.OnCreateControl();

            // The containing form is only known here, not in the constructor, and the lookups use
            // it as their InputForm.
            var parentForm = FindForm();
            SetSearchCaseList(parentForm);

            // Only active employees are listed, which is why ReadProperties shows an inactive
            // employee as read-only text instead.
            if (_textEmployee != null) {
                EmployeeList employees = new EmployeeList();
                employees.ReadActiveEmployees();
                _searchEmployee = new CoupleData(employees);
                _searchEmployee.InputBox = _textEmployee;
                _searchEmployee.InputForm = parentForm;

                _searchEmployee.SetId(_repeatEmployee);
            }

            // Abbreviations expand into the description field; when one is applied,
            // OnAbbreviationApplied picks its default type.
            _abbreviationForm = new AbbreviationForm<DeadlineAbbreviation, GridControls.DeadlineAbbreviationGrid>();
            _abbreviationForm.InputBox = _textDescription;
            _abbreviationForm.InputForm = parentForm;
            _abbreviationForm.AbbreviationApplied += OnAbbreviationApplied;
        }

        private void OnAbbreviationApplied(object sender, IAbbreviation abbreviation) {
            if (abbreviation == null) {
                return;
            }

            var deadlineAbbreviation = abbreviation as IDeadlineAbbreviation;
            if (deadlineAbbreviation == null) {
                return;
            }

            // Example: with four buttons, a default type of 2 checks the third button, while a
            // value outside 0 to 3 leaves the selection as it was.
            var typeIndex = (int)deadlineAbbreviation.DefaultType;
            if (typeIndex >= 0 && typeIndex < _radioDeadlineType.Length) {
                _radioDeadlineType[typeIndex].Checked = true;
            }
        }

        private void SetSearchCaseList(Form parentForm) {
            var filter = new CaseFilter();

            // When entering new items the list covers all phases, and is limited to
            // _repeatEmployee's cases in the own-cases collaboration mode.
            if (!_editMode) {
                if (_collaboration == Collaboration.OnlyDossiersBetweenEmployees) {
                    filter.EmployeeId = _repeatEmployee;
                }

                filter.CasePhase = CasePhase.All;
            }

            // The previous lookup is disposed before a new one is bound to the same text box,
            // since this runs on every entry into the case field.
            if (_searchCase != null) {
                _searchCase.Dispose();
                _searchCase = null;
            }

            var list = new CaseList();
            list.ReadList(filter);
            _searchCase = new CoupleData(list) {
                InputBox = _textCase,
                InputForm = parentForm
            };

            // In edit mode the rebuilt list selects the remembered case.
            if (_editMode) {
                _searchCase.SetId(_repeatCase);
            }
        }

        public void SetEmployee(Guid id) {
            _repeatEmployee = id;

            // A read-only field holds an inactive employee's name set by ReadProperties and is
            // left untouched.
            if (_searchEmployee != null && !_textEmployee.ReadOnly) {
                _searchEmployee.SetId(id);
            }
        }

        /// <summary>
        /// The list is rebuilt before _editMode is set, so it uses the new-entry filter; afterwards
        /// the case field is locked, and OnCaseEnter no longer rebuilds the list.
        /// </summary>
        public void SetCase(Guid id) {
            _repeatCase = id;
            SetSearchCaseList(FindForm());
            _searchCase.SetId(_repeatCase);
            _textCase.Enabled = false;
            _editMode = true;
        }

        // ALGEMEEN
        public override void ReadProperties(IBusinessObject obj) {
            // Anything other than a Deadline is ignored and the panel stays in its current mode.
            if (!(obj is Deadline deadline)) {
                return;
            }

            _editMode = true;

            _textDate.DateValue = deadline.Date;
            _textStartTime.DateValue = deadline.StartTime;
            // The Tag holds the selected id; WriteProperties and ValidateUserInput read ids from
            // Tag, not from the text.
            _textCase.Tag = deadline.CaseId;

            if (_textEmployee != null)
                _textEmployee.Tag = deadline.EmployeeId;

            _textDescription.Text = deadline.Description;

            _repeatCase = deadline.CaseId;
            _repeatEmployee = deadline.EmployeeId;

            // A case whose phase is not All is shown as plain read-only text instead of through
            // the lookup.
            if (deadline.Case != null && deadline.Case.CasePhase != CasePhase.All) {
                _textCase.Text = deadline.Case.Name;
                _textCase.ReadOnly = true;
            } else {
                if (_searchCase != null)
                    _searchCase.SetId(deadline.CaseId);
            }

            if (_textEmployee != null && (!deadline.Employee.IsActive)) {
                _textEmployee.Text = deadline.Employee.FullName;
                _textEmployee.ReadOnly = true;
            } else {
                if (_searchEmployee != null)
                    _searchEmployee.SetId(deadline.EmployeeId);
            }

            var idx = (int)deadline.Type;
            if (idx >= 0 && idx < _radioDeadlineType.Length) {
                _radioDeadlineType[idx].Checked = true;
            }

            // Only loaded items show the finished box, which is what lets WriteProperties detect a
            // change of IsFinished.
            _checkIsFinished.Visible = true;
            _checkIsFinished.Checked = deadline.IsFinished;

            _durationTextBox.Minutes = deadline.ExpectedDuration;

            _deadLineId = deadline.Id;
        }

        // ALGEMEEN
        public override void WriteProperties(IBusinessObject obj) {
            var deadline = obj as Deadline;
            // A case field with nothing selected yields Guid.Empty.
            var caseId = _textCase.Tag == null ? Guid.Empty : (Guid)_textCase.Tag;

            deadline.Date = _textDate.DateValue;
            deadline.StartTime = _textStartTime.DateValue;

            deadline.Description = _textDescription.Text;
            deadline.CaseId = caseId;

            // In the own-cases collaboration mode, the employee is the repeat employee, or, if
            // that is empty, the case's main employee; an Administrator always gets their own id;
            // anyone else gets the id in the employee field's Tag, or Guid.Empty.
            if (_collaboration == Collaboration.OnlyDossiersBetweenEmployees) {
                deadline.EmployeeId = (_repeatEmployee == Guid.Empty)
                    ? deadline.Case.EmployeeId
                    : _repeatEmployee;

            }
            else if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Administrator) {
                deadline.EmployeeId = MainForm.Instance.Employee.Id;
            }
            else {
                deadline.EmployeeId = (_textEmployee == null || _textEmployee.Tag == null)
                    ? Guid.Empty
                    : (Guid)_textEmployee.Tag;
            }

            // Unknown is kept when no button is checked; otherwise the first checked index wins.
            deadline.Type = AgendaType.Unknown;
            for (int n = 0; n < _radioDeadlineType.Length; n++) {
                if (_radioDeadlineType[n].Checked) {
                    deadline.Type = (AgendaType)n;
                    break;
                }
            }

            if (_checkIsFinished.Visible) {
                var addToWorkFlow = false;

                // The old IsFinished is read before it is overwritten, so only a change from
                // unfinished to finished adds the activity and starts the follow-up task; saving
                // an already finished item again does neither.
                if (!deadline.IsFinished && _checkIsFinished.Checked) {
                    addToWorkFlow = true;
                }

                deadline.IsFinished = _checkIsFinished.Checked;

                if (addToWorkFlow) {
                    Commands.DeadlineCommands.AddActivityForDeadline(deadline);
                    Commands.DeadlineCommands.StartFollowUpTaskForFinishedAgendaItem(deadline);
                }
            }

            deadline.ExpectedDuration = _durationTextBox.Minutes;
        }

        public override DataValidation ValidateUserInput() {
            var dataValidation = new DataValidation();

            var employeeId = Guid.Empty;
            var caseId = Guid.Empty;

            // Only one date message is given: an invalid date is an error, a past date a warning,
            // and only a date from today on gets the start-time check.
            if (!DateTools.ValidDate(_textDate.DateValue)) {
                dataValidation.AddMessage("De datum die u heeft ingevuld is ongeldig.", DataValidationEnumeration.Error);

            } else if (_textDate.DateValue < DateTime.Today) {
                dataValidation.AddMessage("De door u ingevulde datum ligt in het verleden.", DataValidationEnumeration.Warning);

            } else {
                var startDateTime = _textDate.DateValue;
                // Example: date today, start 09:15, now 10:00 gives today 09:15, which is earlier
                // than now, so a warning is added.
                startDateTime = startDateTime.AddHours(_textStartTime.DateValue.Hour);
                if (startDateTime.AddMinutes(_textStartTime.DateValue.Minute) < DateTime.Now) {
                    dataValidation.AddMessage("De door u ingevulde start tijd is vandaag reeds gepasseerd.", DataValidationEnumeration.Warning);
                }
            }

            // Without an employee field, the current user's employee is used, and no message is
            // added if there is none.
            if (_textEmployee != null) {
                if ((_textEmployee.Tag == null) || Guid.Empty.Equals(_textEmployee.Tag)) {
                    dataValidation.AddMessage("U heeft geen medewerker geselecteerd.", DataValidationEnumeration.Required);
                    
                } else {
                    employeeId = (Guid)_textEmployee.Tag;
                }
            } else {
                if (MainForm.Instance.Employee != null)
                    employeeId = MainForm.Instance.Employee.Id;
            }

            if (_textCase.Tag != null) {
                if (!Guid.Empty.Equals(_textCase.Tag)) {
                    caseId = (Guid)_textCase.Tag;
                }
            }

            // The case is loaded by id only when both ids are known, to warn if its main employee
            // differs from the chosen one.
            if ((employeeId != Guid.Empty) && (caseId != Guid.Empty) && (_collaboration == Collaboration.OnlyDossiersBetweenEmployees)) {
                var selectedCase = new Case(caseId);
                if (selectedCase.EmployeeId != employeeId) {
                    dataValidation.AddMessage(
                        "De gekozen medewerker is niet de hoofdmedewerker van dit dossier. Weet u zeker dat u het juiste dossier heeft gekozen?",
                        DataValidationEnumeration.Warning);
                }
            }

            var maxPlanned = Configuration.Instance.GetSettingAsInteger("AgendaMaxPlannedTime", 0);
            // With no employee the hours, overlap and type checks are not run.
            if (employeeId == Guid.Empty)
                return dataValidation;

            var deadLines = new DeadlineList();
            deadLines.ReadList(new DeadlineFilter {
                EmployeeId = employeeId,
                FromDate = _textDate.DateValue,
                ToDate = _textDate.DateValue
            });

            // A setting of 0 turns the limit off. Example: limit 8, other items 420 minutes, this
            // one 90 gives 510 minutes, 8.5 hours, and a warning.
            if (maxPlanned > 0) {
                var totalMinutes = deadLines.Where(d => d.Id != _deadLineId).Sum(d => d.ExpectedDuration) + _durationTextBox.Minutes;

                var totalHours = (decimal)totalMinutes / 60;

                if (totalHours > maxPlanned) {
                    dataValidation.AddMessage(
                        $"U plant nu voor dag {_textDate.DateValue.ToShortDutchDate()} {totalHours.ToString("N1")} uur. Dit is meer dan {maxPlanned} uur.",
                        DataValidationEnumeration.Warning);
                }
            }

            var startNewItem = _textStartTime.DateValue;
            var endNewItem = _textStartTime.DateValue.AddMinutes(_durationTextBox.Minutes);

            // Items without a start time or without a duration never count. Example: an existing
            // 10:00 to 11:00 and a new 10:30 for 60 minutes overlap, but a new item starting at
            // 11:00 does not, since the end must be strictly later than the new start.
            var itemOverlaps = deadLines.Where(deadLine => {
                if (deadLine.Id != _deadLineId) {
                    if (deadLine.StartTime.TimeOfDay.Ticks > 0 && deadLine.ExpectedDuration > 0) {
                        if (deadLine.StartTime.TimeOfDay < endNewItem.TimeOfDay && deadLine.EndTime.TimeOfDay > startNewItem.TimeOfDay) {
                            return true;
                        }
                    }
                }

                return false;
            }).ToList();

            if (itemOverlaps.Any()) {
                dataValidation.AddMessage(
                    "Deze afspraak conflicteert mogelijk met een van onderstaande afspraken:" + Environment.NewLine +
                    string.Join(Environment.NewLine, itemOverlaps.Select(deadline => deadline.DateTimeAndDescription)),
                    DataValidationEnumeration.Warning);
            }

            // The missing type is reported as Required, not as a warning.
            if (!_radioDeadlineType.Any(radioButton => radioButton.Checked))
                dataValidation.AddMessage("Is het een termijn, zitting, afspraak? Selecteer het type van dit agenda-item.",
                    DataValidationEnumeration.Required);

            return dataValidation;
        }

        // ALLEEN ENTERINVOER
        public void Clean() {
            _textDate.Text = string.Empty;

            // A case locked by SetCase stays filled, so every item entered keeps that case; the
            // employee field is not cleared either.
            if (_textCase.Enabled) {
                _textCase.Text = string.Empty;
                _textCase.Tag = null;
            }

            _textStartTime.Text = string.Empty;
            _durationTextBox.TextDuration.Text = string.Empty;
            _lastCase = Guid.Empty;

            _textDescription.Text = string.Empty;

            // clear radio buttons
            foreach (var radioButton in _radioDeadlineType) {
                radioButton.Checked = false;
            }
        }

        // ALLEEN ENTERINVOER
        public bool Save() {
            var newDeadline = new Deadline();
            WriteProperties(newDeadline);

            // Save checks the Deadline's own Validate result, not ValidateUserInput; when its
            // messages stop the save, nothing is stored and the repeat values stay unchanged.
            if (!newDeadline.Validate().ShowMessages()) {
                return false;
            }

            newDeadline.Save();

            // The values are only stored after a successful save, so the repeat keys offer the
            // last item actually saved.
            StoreRepeatableValues();
            return true;
        }

        public void StoreRepeatableValues() {
            _repeatCase = _textCase.Tag == null ? Guid.Empty : (Guid)_textCase.Tag;

            // In the own-cases collaboration mode _repeatEmployee is not changed here, so a value
            // from SetEmployee keeps filtering the case list.
            if (_collaboration != Collaboration.OnlyDossiersBetweenEmployees) {
                if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Administrator) {
                    _repeatEmployee = MainForm.Instance.Employee.Id;
                } else {
                    _repeatEmployee = ((_textEmployee == null) || (_textEmployee.Tag == null))
                        ? Guid.Empty
                        : (Guid)_textEmployee.Tag;
                }
            }

            _repeatDate = _textDate.DateValue;
            _repeatDescription = _textDescription.Text;
        }

        /// <summary>
        /// Gives the surrounding panel access to the Enter-key focus chain built in the
        /// constructor.
        /// </summary>
        internal EnterControlList EnterKeyList {
            get { return _enterKeyList; }
        }
    }
}
