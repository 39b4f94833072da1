/*
 * Builds a scrollable panel for entering a case's details and copies those details between its
 * controls and a Case object. The constructor lays out labelled rows from top to bottom and leaves
 * out any row the configuration turns off. OnCreateControl then attaches lookup helpers to the
 * employee, fee policy, company and category boxes, using any id already stored in each box's Tag.
 * ReadProperties fills the controls and shows or hides the fee inputs by case type, and
 * ProcessFeePolicySelection fits the fixed fee and billing check boxes to the chosen policy.
 * WriteProperties copies the inputs back; when the phase changed, it waits for the next
 * case-changed event and then sets the phase through CaseCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.DataTypes;
using Norlania.BusinessLogic;
using Norlania.GUI;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.DataAccess.AbstractClasses;

namespace ZenvaVex.Forms.CaseGui
{
	/// <summary>
	/// Creates the input controls to create or modify a case.
	/// </summary>
	class EditCasePanel : CaseWizardPanel
	{
	    /// <summary>
	    /// Horizontal offset of the input column: every input box and check box starts here, while
	    /// the row labels sit at x 0. It is set once, to _x130, in the constructor.
	    /// </summary>
	    private readonly int _leftMargin;
		
		/// <summary>
		/// The company, category, case number, archive, prosecution and procedure boxes stay null
		/// when the configuration leaves their row out, so every member checks them for null before
		/// use.
		/// </summary>
		private FlatTextBox				_textCaseName;
		private FlatTextBox				_textCaseNumber;
		private FlatTextBox				_textEmployee;
        private FlatTextBox             _textFeePolicy;
        private FlatTextBox             _textCompany;
	    private FlatTextBox             _textArchiveNumber;
	    private FlatTextBox             _textCategory;
	    private FlatTextBox             _textProsecutionNumber;
        private FlatTextBox             _textProcedureNumber;
        private FlatTextBox             _textFixedFee;
        /// <summary>
        /// Its Value is compared with the case's phase in WriteProperties to decide whether a phase
        /// change is pending.
        /// </summary>
        private CasePhaseChoice         _phaseChoice;

        private CheckBox                _checkBillSeparately;
        private CheckBox                _checkShowForPeriodBilling;
        /// <summary>
        /// Created only when ModuleWwft is on; otherwise it stays null and the Wwft flag is neither
        /// read nor written.
        /// </summary>
        private CheckBox                _checkWwft;
        
        private Label                   _labelCaseType;
        private Label                   _labelEmployee;
        private Label                   _labelFeePolicy;
        private Label                   _labelCasePhase;
        private Label                   _labelFixedFee;
        
        /// <summary>
        /// Lookup helpers that tie a text box to a list. They are created in OnCreateControl, not
        /// in the constructor, so until then ReadProperties can only set the box's Tag.
        /// </summary>
        private CoupleData              _searchEmployee;
		private CoupleData              _searchFeePolicy;
        private CoupleData              _searchCompany;
	    private CoupleData              _searchCategory;

        /// <summary>
        /// These mirror the visibility set by ShowFeePolicyInput and ShowFixedFeeInput.
        /// WriteProperties and ValidateUserInput read these flags rather than the controls.
        /// </summary>
        private bool                    _feePolicyApplicable;
        private bool                    _fixedFeeApplicable;

        /// <summary>
        /// A pending phase change, set by WriteProperties when the phase differs and consumed by
        /// OnCaseChanged together with _currentEditedCase.
        /// </summary>
        private bool                    _needChangePhase;
        private Guid                    _currentEditedCase = Guid.Empty;
        private LinkLabel               _changeCaseTypeLabel;
	    private NorlaniaScrollablePanel    _scrollablePanel;
        
        /// <summary>
        /// The fee policies behind the fee policy lookup. ProcessFeePolicySelection loads it on
        /// first use and replaces it when the selected policy is not in it.
        /// </summary>
        private FeePolicyList           _policyList;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditCasePanel"/> class.
		/// </summary>
        public EditCasePanel()
        {
            // All rows go into this panel. It is sized to the client area and anchored on every
            // side so it stretches with this panel, and it is added to Controls only after all
            // rows exist.
            _scrollablePanel = new NorlaniaScrollablePanel();
            _scrollablePanel.Top = 0;
            _scrollablePanel.Width = this.ClientSize.Width;
            _scrollablePanel.Height = this.ClientSize.Height;
            _scrollablePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            int				y;

	        // y is the top of the current row. Each shown row adds _lineHeight, so a row the
	        // configuration leaves out leaves no gap.
	        y = 0;
            _leftMargin = _x130;
			
            // Inputs are added here in on-screen order; the fixed fee box and the check boxes are
            // not added.
            _enterKeyList = new EnterControlList();

            var caseNumberMethod = Configuration.Instance.CaseNumberMethod; ;
            var archiveNumberMethod = Configuration.Instance.ArchiveNumberMethod;

            // The company row appears only when the company structure is Company; otherwise
            // _textCompany stays null and no company id is written.
            if (Configuration.Instance.GetCompanyStructure() == Configuration.CompanyStructure.Company)
            {
                var labelCompany = GuiMethods.CreateLabel("Onderneming", 0, y);
                _textCompany = GuiMethods.CreateTextBox(_leftMargin, y, _x200);

                _scrollablePanel.AddControl(labelCompany);
                _scrollablePanel.AddControl(_textCompany);

                _enterKeyList.Add(_textCompany);
                y += _lineHeight;
            }

            _labelEmployee = GuiMethods.CreateLabel("Advocaat", 0, y);
            _textEmployee = GuiMethods.CreateTextBox(_leftMargin, y, _x200);
            _textEmployee.Name = "_textEmployee";
            _scrollablePanel.AddControl(_labelEmployee);
            _scrollablePanel.AddControl(_textEmployee);

            _enterKeyList.Add(_textEmployee);
            y += _lineHeight;

            // The category row appears only when case categories exist; _searchCategory uses the
            // same CaseLogic source.
            if (CaseLogic.CategoriesExists)
            {
                var labelCategory = GuiMethods.CreateLabel("Dossiercategorie", 0, y);
                _textCategory = GuiMethods.CreateTextBox(_leftMargin, y, _x200);

                _scrollablePanel.AddControl(labelCategory);
                _scrollablePanel.AddControl(_textCategory);

                _enterKeyList.Add(_textCategory);
                y += _lineHeight;
            }

            // A case number box appears only when case numbers are not assigned automatically; the
            // archive number row below follows the same rule.
            if (caseNumberMethod != Configuration.NumberMethod.Automatic)
            {
                Label kop = GuiMethods.CreateLabel("Dossiernummer", 0, y);
                _textCaseNumber = GuiMethods.CreateTextBox(_leftMargin, y, _x200);

                _enterKeyList.Add(_textCaseNumber);

                _scrollablePanel.AddControl(kop);
                _scrollablePanel.AddControl(_textCaseNumber);

                y += _lineHeight;
            }

            if (archiveNumberMethod != Configuration.NumberMethod.Automatic)
            {
                Label labelNumber = GuiMethods.CreateLabel("Archiefnummer", 0, y);
                _textArchiveNumber = GuiMethods.CreateTextBox(_leftMargin, y, _x200);

                _enterKeyList.Add(_textArchiveNumber);

                _scrollablePanel.AddControl(labelNumber);
                _scrollablePanel.AddControl(_textArchiveNumber);

                y += _lineHeight;
            }

            var nameLabel = GuiMethods.CreateLabel("Dossiernaam", 0, y);
            _textCaseName = GuiMethods.CreateTextBox(_leftMargin, y, _x200);

            _enterKeyList.Add(_textCaseName);

            _scrollablePanel.AddControl(nameLabel);
            _scrollablePanel.AddControl(_textCaseName);

            // These two optional rows advance y before placing themselves, because the case name
            // row does not advance y after itself. Example: if the name is at 4 line heights, the
            // prosecution row goes to 5 and the procedure row to 6.
            if (Configuration.Instance.GetSettingAsBoolean("CasesProsecutionNumber"))
            {
                y += _lineHeight;
                var prosecutionNumberLabel = GuiMethods.CreateLabel("Parketnummer", 0, y);
                _textProsecutionNumber = GuiMethods.CreateTextBox(_leftMargin, y, _x200);
                _enterKeyList.Add(_textProsecutionNumber);
                _scrollablePanel.AddControl(prosecutionNumberLabel);
                _scrollablePanel.AddControl(_textProsecutionNumber);
            }

            if (Configuration.Instance.GetSettingAsBoolean("CasesProcedureNumber"))
            {
                y += _lineHeight;
                var procedureNumberLabel = GuiMethods.CreateLabel("Rolnummer", 0, y);
                _textProcedureNumber = GuiMethods.CreateTextBox(_leftMargin, y, _x200);
                _enterKeyList.Add(_textProcedureNumber);
                _scrollablePanel.AddControl(procedureNumberLabel);
                _scrollablePanel.AddControl(_textProcedureNumber);
            }

            // Adding two line heights leaves one blank row between the identifying fields and the
            // type section.
            y += 2 * _lineHeight;
            var caseTypeLabel = GuiMethods.CreateLabel("Soort", 0, y);
            // "SOORT" is only shown until ReadProperties replaces it with the case type.
            _labelCaseType = GuiMethods.CreateLabel("SOORT", _leftMargin, y);

            _scrollablePanel.AddControl(caseTypeLabel);
            _scrollablePanel.AddControl(_labelCaseType);

	        // The "Omzetten" link sits on the same row as the type label.
	        _changeCaseTypeLabel = CreateChangeCaseTypeLabel(y);
	        _scrollablePanel.AddControl(_changeCaseTypeLabel);

            y += _lineHeight;

            _labelCasePhase = GuiMethods.CreateLabel("Fase", 0, y);
            _phaseChoice = new CasePhaseChoice();
            _phaseChoice.Top = y;
            _phaseChoice.Left = _leftMargin;
            _phaseChoice.Width = DpiAwareX(200);
            _enterKeyList.Add(_phaseChoice);

            _scrollablePanel.AddControl(_labelCasePhase);
            _scrollablePanel.AddControl(_phaseChoice);

            y += _lineHeight;

            // Tariefgroep
            _labelFeePolicy = GuiMethods.CreateLabel("Tariefgroep", 0, y);
            _textFeePolicy = GuiMethods.CreateTextBox(_leftMargin, y, _x200);
            _textFeePolicy.Name = "_textFeePolicy";
            _scrollablePanel.AddControl(_labelFeePolicy);
            _scrollablePanel.AddControl(_textFeePolicy);
            // The fee policy row starts hidden; ReadProperties shows it only for Standard and
            // Incasso cases.
            ShowFeePolicyInput(false);

            _enterKeyList.Add(_textFeePolicy);

            y += _lineHeight;

            // Vaste prijs
            _labelFixedFee = GuiMethods.CreateLabel("Vaste prijs", 0, y);
            // An amount-type box built directly rather than through GuiMethods. It starts at 0 and
            // stays hidden until a fixed price or subscription policy is selected.
            _textFixedFee = new FlatTextBox { Type = FlatTextBoxType.Amount };
            _textFixedFee.Top = y;
            _textFixedFee.Left = _leftMargin;
            _textFixedFee.Width = _x200;
            _textFixedFee.DecimalValue = 0;
            _scrollablePanel.AddControl(_labelFixedFee);
            _scrollablePanel.AddControl(_textFixedFee);
            ShowFixedFeeInput(false);

            y += _lineHeight;

            // This sits two rows below the fee policy. ProcessFeePolicySelection hides it unless
            // the policy is a fixed price.
            _checkShowForPeriodBilling = GuiMethods.CreateCheckBox("tonen bij periode declareren", _leftMargin, y, _x300, _y20);
            _scrollablePanel.AddControl(_checkShowForPeriodBilling);
            
            y += _lineHeight;
            
            // Its position here is only the starting one: ProcessFeePolicySelection moves this box
            // depending on the selected policy.
            _checkBillSeparately = GuiMethods.CreateCheckBox("dit dossier separaat declareren", _leftMargin, y, _x300, _y20);

            _scrollablePanel.AddControl(_checkBillSeparately);

            // The Wwft row adds two line heights, which leaves a blank row above it.
            if (Configuration.Instance.ModuleWwft)
            {
                y += _lineHeight;
                
                y += _lineHeight;

                var wwftLabel = GuiMethods.CreateLabel("Wwft",0, y);
                _checkWwft = GuiMethods.CreateCheckBox("valt onder de Wwft", _leftMargin, y, _x300, _y20);
            
                _scrollablePanel.AddControl(wwftLabel);
                _scrollablePanel.AddControl(_checkWwft);
            }
            
            Controls.Add(_scrollablePanel);
        }

        /// <summary>
        /// The lookups are built here, where FindForm can reach the hosting form. Each null check
        /// makes a block run once and skips boxes the constructor left out, and a Tag set by an
        /// earlier ReadProperties is passed to SetId so the stored selection shows.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if ((_searchEmployee == null) && (_textEmployee != null))
            {
                var employeeList = new EmployeeList();
                // The read is given the current Tag, so the list contains at least the employee
                // already assigned, if any.
                employeeList.ReadListContainingAtLeast(_textEmployee.Tag);

                _searchEmployee = new CoupleData(employeeList);
                _searchEmployee.InputForm = FindForm();
                _searchEmployee.InputBox = _textEmployee;
                if (!GuidTools.IsNullOrEmpty(_textEmployee.Tag))
                    _searchEmployee.SetId((Guid)_textEmployee.Tag);
            }

            if ((_searchFeePolicy == null) && (_textFeePolicy != null))
            {
                // This must run before the CoupleData is built, because it fills _policyList,
                // which the lookup is built on.
                ProcessFeePolicySelection();
                _searchFeePolicy = new CoupleData(_policyList);
                _searchFeePolicy.InputForm = FindForm();
                _searchFeePolicy.InputBox = _textFeePolicy;

                if (!GuidTools.IsNullOrEmpty(_textFeePolicy.Tag))
                    _searchFeePolicy.SetId((Guid)_textFeePolicy.Tag);

                // Every later selection change reruns ProcessFeePolicySelection, so the fixed fee
                // and billing inputs follow the chosen policy.
                _searchFeePolicy.SelectionChanged += OnSearchFeePolicySelectionChanged;
            }

            if ((_searchCompany == null) && (_textCompany != null))
            {
                var companyList = new CompanyList();
                // The company lookup offers every company read by ReadAll.
                companyList.ReadAll();
                _searchCompany = new CoupleData(companyList);
                _searchCompany.InputForm = FindForm();
                _searchCompany.InputBox = _textCompany;

                if (!GuidTools.IsNullOrEmpty(_textCompany.Tag))
                    _searchCompany.SetId((Guid)_textCompany.Tag);
            }

            if ((_searchCategory == null) && (_textCategory != null))
            {
                _searchCategory = new CoupleData(CaseLogic.CaseCategories);
                _searchCategory.InputForm = FindForm();
                _searchCategory.InputBox = _textCategory;

                if (!GuidTools.IsNullOrEmpty(_textCategory.Tag))
                    _searchCategory.SetId((Guid)_textCategory.Tag);
            }
        }

	    private void OnSearchFeePolicySelectionChanged(object sender, EventArgs e)
	    {
	        ProcessFeePolicySelection();
	    }

        private void ProcessFeePolicySelection()
        {
            // Resets to the layout for a case with no policy: fixed fee and period billing hidden,
            // and bill separately enabled and moved up to the row just below the fee policy. A
            // previous fixed price choice therefore leaves nothing behind.
            ShowFixedFeeInput(false);
            _checkShowForPeriodBilling.Visible = false;
            _checkBillSeparately.Enabled = true;
            _checkBillSeparately.Top = _textFeePolicy.Top + _lineHeight;

            // The selection is read from the box's Tag; null means no policy.
            var feePolicySelected = _textFeePolicy.Tag != null;                                                 
            var idSelectedPolicy = feePolicySelected ? (Guid) _textFeePolicy.Tag : Guid.Empty;                              
            
            // Reloads when there is no list yet, or when the selected id is not in the current
            // list, so the lookup below can find the selected policy.
            if (_policyList == null || (feePolicySelected && !_policyList.Any(policy => policy.Id == idSelectedPolicy)))
            {
                _policyList = new FeePolicyList();
                _policyList.ReadListContainingAtLeast(_textFeePolicy.Tag);
            }

            // Without a selection, the reset layout stays.
            if (!feePolicySelected )
            {
                return;
            }
            var feePolicy = _policyList.FirstOrDefault(policy => policy.Id == idSelectedPolicy);
            if (feePolicy == null)
            {
                return;
            }

            // For a fixed price, the amount is shown with the type's label and defaults to the
            // policy price. Period billing becomes visible, and bill separately is forced checked,
            // disabled and pushed below it: with the fee policy at y, fixed fee is at y+L, period
            // billing at y+2L and bill separately at y+3L.
            if (feePolicy.Type == FeePolicyType.FixedPrice)
            {
                ShowFixedFeeInput(true);
                _labelFixedFee.Text = feePolicy.Type.AmountLabel;
                _checkShowForPeriodBilling.Visible = true;
                _textFixedFee.DefaultValue = feePolicy.FixedPrice;
                _checkBillSeparately.Enabled = false;
                _checkBillSeparately.Checked = true;
                _checkBillSeparately.Top = _checkShowForPeriodBilling.Top + _lineHeight;
            }

            // Subscription types show the amount and default it to the policy price. They do not
            // show period billing and do not lock bill separately.
            if (feePolicy.Type.IsSubscription)
            {
                ShowFixedFeeInput(true);
                _labelFixedFee.Text = feePolicy.Type.AmountLabel;
                _textFixedFee.DefaultValue = feePolicy.FixedPrice;
            }
        }

        /// <summary>
        /// Sets both Visible and Enabled of the box and its label, and records the state so
        /// WriteProperties knows whether to write the fee policy.
        /// </summary>
        private void ShowFeePolicyInput(bool visible)
        {
            _feePolicyApplicable = visible;
            _textFeePolicy.Visible = visible;
            _labelFeePolicy.Visible = visible;
            _textFeePolicy.Enabled = visible;
            _labelFeePolicy.Enabled = visible;
        }

        /// <summary>
        /// Same as ShowFeePolicyInput for the fixed fee. _fixedFeeApplicable decides whether the
        /// entered amount is stored and whether validation requires a fee policy.
        /// </summary>
        private void ShowFixedFeeInput(bool visible)
        {
            _fixedFeeApplicable = visible;
            _textFixedFee.Visible = visible;
            _labelFixedFee.Visible = visible;
            _textFixedFee.Enabled = visible;
            _labelFixedFee.Enabled = visible;
        }

        private void OnCaseChanged(object sender, DataChangedEventArgs e)
        {
            // A one-shot handler that unsubscribes on the first event it receives. It clears its
            // state every time, so an event for another case also ends the wait without a phase
            // change.
            DataChangedEventListener.Instance.CaseChanged -= OnCaseChanged;
            if (_needChangePhase && _currentEditedCase == e.Id)
            {
                // Only the Open and Closed phases are passed to SetCasePhases, and only for the
                // case id recorded by WriteProperties.
                if (_phaseChoice.Value == (int)CasePhase.Open || _phaseChoice.Value == (int)CasePhase.Closed)
                {
                    CaseCommands.SetCasePhases(new List<Guid> { e.Id }, _phaseChoice.Value);
                }
            }
            _currentEditedCase = Guid.Empty;
            _needChangePhase = false;
        }

        /// <summary>
        /// Copies the inputs into the case. Properties whose row was left out are not touched, and
        /// a lookup box with no Tag writes Guid.Empty.
        /// </summary>
        public override void WriteProperties(Case c)
        {
            c.Name = _textCaseName.Text;
            if (_textProsecutionNumber != null)
                c.ProsecutionNumber = _textProsecutionNumber.Text;
            if (_textProcedureNumber != null)
                c.ProcedureNumber = _textProcedureNumber.Text;
            if (_textArchiveNumber != null)
                c.ArchiveNumber = _textArchiveNumber.Text;
            if (_textCaseNumber != null)
                c.Number = _textCaseNumber.Text;
            c.EmployeeId = (_textEmployee.Tag == null) ? Guid.Empty : (Guid)_textEmployee.Tag;

            c.BillSeparately = _checkBillSeparately.Checked;
            c.ShowForPeriodBilling = _checkShowForPeriodBilling.Checked;

            if (_checkWwft != null)
                c.Wwft = _checkWwft.Checked;

            if (_textCompany != null)
                c.CompanyId = (_textCompany.Tag == null) ? Guid.Empty : (Guid)_textCompany.Tag;

            if (_textCategory != null)
                c.CategoryId = (_textCategory.Tag == null) ? Guid.Empty : (Guid)_textCategory.Tag;

            // The fee policy and fixed fee are written only while the fee policy row is shown,
            // which ReadProperties does for Standard and Incasso; other types keep their stored
            // values.
            if (_feePolicyApplicable)
            {
                c.FeePolicyId = (_textFeePolicy.Tag == null) ? Guid.Empty : (Guid)_textFeePolicy.Tag;

                // The stored fee is 0 when no fixed fee input is shown or the box reports
                // IsDefaultValue, whose default was set to the policy price; any other entered
                // amount is stored as is.
                if (!_fixedFeeApplicable || _textFixedFee.IsDefaultValue)
                    c.FixedFee = 0;
                else
                    c.FixedFee = _textFixedFee.DecimalValue;
            }

            // The new phase is assigned here, and the flag makes OnCaseChanged also apply it
            // through CaseCommands once the case-changed event for this case arrives.
            if (c.CasePhase != _phaseChoice.Value)
            {
                _needChangePhase = true;
                c.CasePhase = _phaseChoice.Value;
            }

            // Records the case id and subscribes the one-shot handler. Every call subscribes,
            // including the call made by OnMenuTypeClick.
            _currentEditedCase = c.Id;
            DataChangedEventListener.Instance.CaseChanged += OnCaseChanged;
        }

        /// <summary>
        /// Fills the controls from the case. Each lookup box gets its id in Tag so OnCreateControl
        /// can use it later, and lookups that already exist get SetId at once.
        /// </summary>
        public override void ReadProperties(Case c)
        {
            _textCaseName.Text = c.Name;
            if (_textProcedureNumber != null)
                _textProcedureNumber.Text = c.ProcedureNumber;
            if (_textProsecutionNumber != null)
                _textProsecutionNumber.Text = c.ProsecutionNumber;
            if (_textArchiveNumber != null)
                _textArchiveNumber.Text = c.ArchiveNumber;
            if (_textCaseNumber != null)
                _textCaseNumber.Text = c.Number;

            _textEmployee.Tag = c.EmployeeId;

            if (_checkBillSeparately != null)
                _checkBillSeparately.Checked = c.BillSeparately;

            _checkShowForPeriodBilling.Checked = c.ShowForPeriodBilling;

            if (_checkWwft != null)
                _checkWwft.Checked = c.Wwft;

            if (_searchEmployee != null)
                _searchEmployee.SetId(c.EmployeeId);

            if (_textCompany != null)
            {
                _textCompany.Tag = c.CompanyId;
                if (_searchCompany != null)
                    _searchCompany.SetId(c.CompanyId);
            }

            if (_textCategory != null)
            {
                _textCategory.Tag = c.CategoryId;
                if (_searchCategory != null)
                    _searchCategory.SetId(c.CategoryId);
            }

            // The case type decides the fee inputs. Standard and Incasso show the fee policy and
            // let the policy decide the fixed fee; Proefprocuratie, Surseance and Intern hide
            // both; an unknown type only changes the label and leaves visibility as it was.
            switch (c.CaseType)
            {
                case CaseType.Standard:
                case CaseType.Incasso:
                    _labelCaseType.Text = (c.CaseType == CaseType.Standard) ? "STANDAARD" : "INCASSO";
                    ShowFeePolicyInput(true);
                    _textFeePolicy.Tag = c.FeePolicyId;
                    if (_searchFeePolicy != null)
                        _searchFeePolicy.SetId(c.FeePolicyId);
                    // Runs after the Tag is set so the layout matches the case's policy. The box
                    // then gets the case's billable fixed fee instead of the policy's default.
                    ProcessFeePolicySelection();
                    if (_fixedFeeApplicable)
                        _textFixedFee.DecimalValue = c.GetBillableFixedFee();
                    break;
                case CaseType.Proefprocuratie:
                    _labelCaseType.Text = "PROCURAAT";
                    _labelEmployee.Text = "Procesadvocaat";
                    ShowFeePolicyInput(false);
                    ShowFixedFeeInput(false);
                    break;
                case CaseType.Surseance:
                    _labelCaseType.Text = "INSOLVENTIE";
                    _labelEmployee.Text = "Curator";
                    ShowFeePolicyInput(false);
                    ShowFixedFeeInput(false);
                    break;
                case CaseType.Intern:
                    _labelCaseType.Text = "INTERN";
                    ShowFeePolicyInput(false);
                    ShowFixedFeeInput(false);
                    break;
                default:
                    _labelCaseType.Text = "ONBEKEND";
                    break;
            }
            // The phase is set last and for every case type.
            _phaseChoice.Value = c.CasePhase;
        }

        public override DataValidation ValidateUserInput()
        {
            // Collects one message per failed check; when every check passes, none is added.
            var validation = new DataValidation();

            if (_textCaseName.TextLength == 0)
                validation.AddMessage("Geen dossiernaam.");
                        
            // The employee is checked only once its lookup exists. Text that matches no employee,
            // so the id is Guid.Empty, also fails.
            if (_searchEmployee != null)
            {
                if (_textEmployee.TextLength == 0 || _searchEmployee.GetId().Equals(Guid.Empty))
                    validation.AddMessage("Geen advocaat.");
            }

            // A fee policy is required only while a fixed fee input is shown and the lookup
            // exists.
            if (_fixedFeeApplicable && _searchFeePolicy != null)
            {
                if (_textFeePolicy.TextLength == 0 || _searchFeePolicy.GetId().Equals(Guid.Empty))
                    validation.AddMessage("Geen tarief gekozen.");
            }

            return validation;
        }

        private LinkLabel CreateChangeCaseTypeLabel(int y)
        {
            // The context menu opens at the link's top-left corner when the link is clicked. Each
            // item's Tag holds the CaseType that OnMenuTypeClick reads.
            ContextMenu menu = new ContextMenu();

            var result = new LinkLabel();
            result.Text = "Omzetten";
            result.Left = DpiAwareX(230); // so the kop is out of the way of the long label text
            result.Top = y;
            result.Click += delegate { menu.Show(result, new System.Drawing.Point(0, 0)); };
                        
            // Standaard and Intern are always offered; Insolventie, Procesadvocaat and Incasso
            // depend on their modules, in the order Standaard, Insolventie, Procesadvocaat,
            // Intern, Incasso.
            MenuItem item0 = new MenuItem("Standaard");
            item0.Tag = CaseType.Standard;
            item0.Click += OnMenuTypeClick;

            menu.MenuItems.Add(item0);
            
            if (Configuration.Instance.ModuleInsolvency)
			{
                var item1 = new MenuItem("Insolventie");
                item1.Tag = CaseType.Surseance;
                item1.Click += OnMenuTypeClick;
            
                menu.MenuItems.Add(item1);
            }
            if (Configuration.Instance.ModuleTrialLawyer)
            {
                var item2 = new MenuItem("Procesadvocaat");
                item2.Tag = CaseType.Proefprocuratie;
                item2.Click += OnMenuTypeClick;
        
                menu.MenuItems.Add(item2);
            }
            var item3 = new MenuItem("Intern");
            item3.Tag = CaseType.Intern;
            item3.Click += OnMenuTypeClick;

            menu.MenuItems.Add(item3);
            
            if (Configuration.Instance.ModuleIncasso)
            {
                var item4 = new MenuItem("Incasso");
                item4.Tag = CaseType.Incasso;
                item4.Click += OnMenuTypeClick;
            
                menu.MenuItems.Add(item4);
            }
            return result;
        }

        private void OnMenuTypeClick(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            // Requires this panel's grandparent to be an EditForm whose BusinessObject is a Case;
            // the casts throw otherwise.
            Case c = (Case)((EditForm)Parent.Parent).BusinessObject;
            // The current input is written first so it survives when ReadProperties refills the
            // controls for the new type. This call also subscribes OnCaseChanged and may mark a
            // phase change.
            WriteProperties(c);
            c.CaseType = (CaseType) menuItem.Tag;
            ReadProperties(c);
        }
		
	}
}
