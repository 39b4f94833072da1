/*
 * Runs a wizard that builds one Case object in memory, starting with the case panel and an
 * insolvency panel for insolvency cases. It then shows one AddClientToCasePanel per party and,
 * when there is more than one party, a last step for the cost split. ShowStep is the single place
 * that sets which buttons and links are available for the current panel. Save validates every step
 * first, then writes the parties into the case and saves their relations. Only after that does it
 * number the case when needed, optionally create its folder, and validate and save the case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.CaseGui
{
    /// <summary>
    /// A new case: first the case data, then one step per party (a new or existing relation and
    /// its role; "Relatie toevoegen" adds a step), and with several parties a last step that
    /// divides the costs. Saving stores the new relations, the case and its parties.
    /// </summary>
    internal class NewCaseWizard : Wizard
    {
        /// <summary>
        /// This case lives in memory and is filled step by step; it is written to the database only
        /// in Save.
        /// </summary>
        private readonly Case _case = new Case();
        private readonly EditCasePanel _casePanel = new EditCasePanel();
        /// <summary>
        /// The panels are kept in step order, and a panel's position in this list is its party
        /// number minus one.
        /// </summary>
        private readonly List<AddClientToCasePanel> _clientPanels = new List<AddClientToCasePanel>();
        private readonly CaseLastStepPanel _lastStepPanel = new CaseLastStepPanel();
        private readonly InsolvencyPanel _insolvencyPanel = new InsolvencyPanel();
        /// <summary>
        /// Both links are on the wizard form rather than in a panel, and ShowStep places them under
        /// the current panel.
        /// </summary>
        private readonly LinkLabel _linkAddClient, _linkCaseType;

        public NewCaseWizard()
        {
            _wizardForm.Width = _wizardForm.DpiAwareX(760);
            _wizardForm.Height = _wizardForm.DpiAwareY(800);
            _linkAddClient = new LinkLabel { Text = "Relatie toevoegen", AutoSize = true, Visible = false, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            _linkAddClient.Click += (sender, e) => AddClientStep();
            _wizardForm.Controls.Add(_linkAddClient);
            _linkCaseType = new LinkLabel { Text = "Soort dossier wijzigen", AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            // The menu is rebuilt on every click, so the check mark follows the current case type.
            _linkCaseType.Click += (sender, e) => CaseTypeMenu().Show(_linkCaseType, new System.Drawing.Point(0, _linkCaseType.Height));
            _wizardForm.Controls.Add(_linkCaseType);
            // The case panel's own conversion link works on the case of an edit form only; here the wizard's link converts.
            foreach (LinkLabel link in _casePanel.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).OfType<LinkLabel>().Where(l => l.Text == "Omzetten"))
                link.Visible = false;
        }

        private ContextMenu CaseTypeMenu()
        {
            var menu = new ContextMenu();
            // A type whose module is off gets no menu item at all.
            void Add(string caption, CaseType type, bool offered)
            {
                if (offered) menu.MenuItems.Add(new MenuItem(caption, (sender, e) => SetCaseType(type)) { Checked = _case.CaseType == type });
            }
            Add("Standaard", CaseType.Standard, true);
            Add("Insolventie", CaseType.Insolvency, Configuration.Instance.ModuleInsolvency);
            Add("Procesadvocaat", CaseType.Procuratie, Configuration.Instance.ModuleTrialLawyer);
            Add("Intern", CaseType.Internal, true);
            Add("Incasso", CaseType.Incasso, Configuration.Instance.ModuleIncasso);
            return menu;
        }

        /// <summary>Converts the case being entered to another kind; an insolvency gets its own step and no legal aid for its parties.</summary>
        public void SetCaseType(CaseType type)
        {
            // The panel's edits are written to the case first, so they survive the type change;
            // reading back refreshes the panel for the new type.
            _casePanel.WriteProperties(_case);
            _case.CaseType = type;
            _casePanel.ReadProperties(_case);
            foreach (AddClientToCasePanel panel in _clientPanels)
                panel.IsInsolventie = type == CaseType.Insolvency;
        }

        /// <summary>The case being entered.</summary>
        public Case Case => _case;

        public override void StartWizard()
        {
            // These defaults are set before the case panel first reads the case, so the panel
            // opens with them: a standard active case, the current employee if one is known, and
            // the office's default fee policy or Guid.Empty.
            _case.CaseType = CaseType.Standard;
            _case.CasePhase = (int)CasePhase.Active;
            if (MainForm.Instance?.Employee != null)
                _case.EmployeeId = MainForm.Instance.Employee.Id;
            _case.FeePolicyId = Configuration.Instance.GetSettingAsGUID("OfficeDefaultFeePolicy", Guid.Empty);
            _wizardForm.Caption = "Nieuw dossier invoeren";
            _wizardForm.CaptionColor = Global.CaseDarkColor;
            _casePanel.ReadProperties(_case);
            _wizardForm.CurrentPanel = _casePanel;
            _wizardForm.NextButtonEnabled = true;
            GuiMethods.ShowForm(_wizardForm);
        }

        /// <summary>
        /// This is -1 when the current panel is not a party step.
        /// </summary>
        private int CurrentClientStep => _clientPanels.IndexOf(_wizardForm.CurrentPanel as AddClientToCasePanel);

        private void ShowStep(WizardPanel panel)
        {
            _wizardForm.CurrentPanel = panel;
            bool clientStep = panel is AddClientToCasePanel;
            _wizardForm.PreviousButtonEnabled = panel != _casePanel;
            _wizardForm.SaveButtonEnabled = panel != _casePanel && panel != _insolvencyPanel;
            // On a party step, Next is enabled only with two or more parties, leading to the
            // cost-split step; with one party the user can only save or add a party.
            _wizardForm.NextButtonEnabled = panel == _casePanel || panel == _insolvencyPanel || clientStep && _clientPanels.Count > 1;
            _linkAddClient.Visible = clientStep;
            _linkAddClient.Left = _wizardForm.DpiAwareX(20);
            _linkAddClient.Top = panel.Bottom + _wizardForm.DpiAwareY(2);
            _linkAddClient.BringToFront();
            _linkCaseType.Visible = panel == _casePanel;
            _linkCaseType.Left = _wizardForm.DpiAwareX(20);
            _linkCaseType.Top = panel.Bottom + _wizardForm.DpiAwareY(2);
            _linkCaseType.BringToFront();
        }

        /// <summary>A step for one more party.</summary>
        public AddClientToCasePanel AddClientStep()
        {
            // A new panel is numbered Count + 1, so the third party step gets 3, and it follows
            // the case's current insolvency setting.
            var panel = new AddClientToCasePanel(_wizardForm, _clientPanels.Count + 1) { IsInsolventie = _case.CaseType == CaseType.Insolvency };
            _clientPanels.Add(panel);
            // Every party panel gets the same new array of all panels, and each added step hands
            // out a new one.
            AddClientToCasePanel[] all = _clientPanels.ToArray();
            foreach (AddClientToCasePanel clientPanel in _clientPanels)
                clientPanel.AddClientToCasePanels = all;
            ShowStep(panel);
            return panel;
        }

        protected override void OnWizardNextClicked(object sender, EventArgs args)
        {
            if (!_wizardForm.CurrentPanel.ValidateUserInput().ShowMessages()) return;
            // An insolvency case passes through the insolvency panel before the first party. The
            // case data is written first so that panel reads the current case.
            if (_wizardForm.CurrentPanel == _casePanel && _case.CaseType == CaseType.Insolvency)
            {
                _casePanel.WriteProperties(_case);
                _insolvencyPanel.ReadProperties(_case);
                ShowStep(_insolvencyPanel);
            }
            else if (_wizardForm.CurrentPanel == _casePanel || _wizardForm.CurrentPanel == _insolvencyPanel)
            {
                _wizardForm.CurrentPanel.WriteProperties(_case);
                // The first time Next is pressed, the first party step is created; after that it
                // is reused.
                if (_clientPanels.Count == 0) AddClientStep();
                else ShowStep(_clientPanels[0]);
            }
            else if (_clientPanels.Count > 1)
            {
                // The cost-split step gets the current list of parties each time it is shown.
                _lastStepPanel.SecondStepPanels = _clientPanels.ToArray();
                ShowStep(_lastStepPanel);
            }
        }

        protected override void OnWizardPreviousClicked(object sender, EventArgs args)
        {
            // Back from the cost split goes to the last party, and back from a later party goes to
            // the one before it. From the first party it goes to the insolvency panel when the
            // case is one. Every other case, including the insolvency panel itself
            // (CurrentClientStep -1), goes back to the case panel.
            if (_wizardForm.CurrentPanel == _lastStepPanel)
                ShowStep(_clientPanels.Last());
            else if (CurrentClientStep > 0)
                ShowStep(_clientPanels[CurrentClientStep - 1]);
            else if (CurrentClientStep == 0 && _case.CaseType == CaseType.Insolvency)
                ShowStep(_insolvencyPanel);
            else
                ShowStep(_casePanel);
        }

        protected override void OnWizardSaveClicked(object sender, EventArgs e)
        {
            if (Save()) _wizardForm.Close();
        }

        /// <summary>Checks every step, then saves the new relations, the case with its parties (and its folder); false when a step needs the user first.</summary>
        public bool Save()
        {
            // All checks run before anything is saved: the current panel, then each party (showing
            // the first failing one), then the cost split when there are several parties, and
            // finally the need for at least one party.
            if (!_wizardForm.CurrentPanel.ValidateUserInput().ShowMessages()) return false;
            foreach (AddClientToCasePanel panel in _clientPanels)
            {
                if (!panel.ValidateUserInput().ShowMessages())
                {
                    ShowStep(panel);
                    return false;
                }
            }
            if (_clientPanels.Count > 1 && !_lastStepPanel.ValidateUserInput().ShowMessages()) return false;
            if (_clientPanels.Count == 0)
            {
                MessageBox.Show("Een dossier heeft ten minste één relatie.");
                return false;
            }
            foreach (AddClientToCasePanel panel in _clientPanels)
            {
                // Each panel writes its party into the case and saves its relation in turn. A
                // false from SaveClient stops the loop at that panel.
                panel.WriteProperties(_case);
                if (!panel.SaveClient()) return false;
            }
            // A number is generated only when the user left it empty and the configuration numbers
            // cases automatically.
            if (string.IsNullOrWhiteSpace(_case.Number) && Configuration.Instance.CaseNumberMethod == Configuration.NumberMethod.Automatic)
                _case.Number = NextCaseNumber();
            // The folder is created before the case is validated and saved.
            if (Configuration.Instance.GetSettingAsBoolean("LetterCreateNewCaseFolderOnEnteringNewCase", false))
                CaseLogic.CreateNewCaseFolder(_case);
            if (!_case.Validate().ShowMessages()) return false;
            _case.Save();
            return true;
        }

        /// <summary>The year followed by the case's sequence number in that year, e.g. 20260007.</summary>
        internal static string NextCaseNumber()
        {
            // Numbers that start with the current year are scanned. The part after the year is
            // read as a sequence, and the highest value is kept.
            string year = DateTime.Today.Year.ToString();
            int last = 0;
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "Cases";
                select.AddField("CasesNumber");
                select.Where.AddWhereStartsWith("CasesNumber", year);
                select.Execute();
                while (select.Read())
                {
                    string number = select.GetString("CasesNumber");
                    // A number equal to the bare year, or one whose rest is not an integer, is
                    // skipped. For rests 0003, 0007 and "ab", last becomes 7.
                    if (number.Length > year.Length && int.TryParse(number.Substring(year.Length), out int sequence))
                        last = Math.Max(last, sequence);
                }
            }
            // The next sequence is padded to four digits, so 7 gives the year followed by 0008.
            // Sequences past 9999 just get longer.
            return year + (last + 1).ToString("0000");
        }
    }
}
