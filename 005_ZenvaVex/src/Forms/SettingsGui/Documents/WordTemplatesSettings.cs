/*
 * Shows a settings panel for how letters are made in Word: either one template file chosen from
 * the letter template directory, or a folder of templates, plus the pattern used to name new
 * letter files. The controls are built on first paint and filled from configuration. Validate
 * checks that the chosen file or folder exists. Save writes all four settings, and it also runs on
 * every change of the template text once the panel is initialized.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.Library;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.Documents
{
    /// <summary>
    /// Settings panel for Word letter templates, exposed to the host through ISettingPanel.
    /// </summary>
    class WordTemplatesSettings : Norlania.GUI.UriosControl, ISettingPanel
    {
        /// <summary>
        /// Base directory for template names; relative names in the combo box are resolved against
        /// it in Validate, and the combo box is filled from it.
        /// </summary>
        readonly string _letterTemplateDirectory;
        private ComboBox _comboLetterTemplate;
        private Norlania.GUI.FlatTextBox _textBaseWordFolder;
        private RadioButton _radioOnePredefinedTemplate;
        private RadioButton _radioSharedFolder;
        private Norlania.GUI.ChoiceTextBox _textPatternFileName;

        public WordTemplatesSettings()
        {
            _letterTemplateDirectory = Global.LetterTemplatePath;
        }

        public Norlania.GUI.UriosControl Panel { get { return this; } }

        /// <summary>
        /// Controls are built on the first paint; InitializeControls ignores later calls.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            InitializeControls();
        }

        void InitializeControls()
        {
            if (_initialized)
                return;

            var groupLayout = this.CreateLetterLayoutGroup();
            Controls.Add(groupLayout);

            var groupFilePattern = this.CreateFilePatternGroup();
            // Stacks the file pattern group below the layout group with a gap.
            groupFilePattern.Top = groupLayout.Height + _x20;
            Controls.Add(groupFilePattern);

            // Runs before _initialized is set, so the TextChanged events it causes on the combo
            // box reach Save and return without writing.
            ReadConfiguration();
            _initialized = true;
        }

        void ReadConfiguration()
        {
            // Filling only an empty list keeps repeated calls from adding duplicate file names.
            if (_comboLetterTemplate.Items.Count == 0)
                GuiMethods.FillComboBoxWithFiles(_comboLetterTemplate, _letterTemplateDirectory, "*.docx");

            string templateName = Configuration.Instance.GetSettingAsString("LetterTemplateFile");
            templateName = PathTools.GetPresentableFileName(templateName, _letterTemplateDirectory);
            // An empty stored or presentable name falls back to the template named Arial.docx.
            if (string.IsNullOrEmpty(templateName))
                templateName = "Arial.docx";
            _comboLetterTemplate.Text = templateName;

            _textBaseWordFolder.Text = Configuration.Instance.GetSettingAsString("LetterWordBaseFolder");

            // A missing setting defaults to true, which selects the single template. Setting
            // Checked raises OnRadioCheckedChanged, which enables the matching input.
            if (Configuration.Instance.GetSettingAsBoolean("LetterTemplateMethod", true))
                _radioOnePredefinedTemplate.Checked = true;
            else
                _radioSharedFolder.Checked = true;

            // The default pattern is template, relation and timestamp separated by spaces, which
            // is the same as the first choice in the pattern box.
            _textPatternFileName.Text = Configuration.Instance.GetSettingAsString("LetterFilePattern",
                CaseLogic.PATTERN_TEMPLATE + " " + CaseLogic.PATTERN_RELATION + " " + CaseLogic.PATTERN_TIMESTAMP);
        }

        /// <summary>
        /// Builds two radio options, each with its input below it: the sorted template combo box,
        /// and the folder text box with a browse button. The group is anchored so it stretches with
        /// the panel's width.
        /// </summary>
        Norlania.GUI.NorlaniaGroupBox CreateLetterLayoutGroup()
        {
            var group = new Norlania.GUI.NorlaniaGroupBox("Opmaak") { Width = ClientSize.Width, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };

            int top = _y25;
            _radioOnePredefinedTemplate = GuiMethods.CreateRadioButton("één sjabloon", _x10, top);
            _radioOnePredefinedTemplate.CheckedChanged += OnRadioCheckedChanged;
            group.Controls.Add(_radioOnePredefinedTemplate);

            top += _y20;
            _comboLetterTemplate = new ComboBox();
            _comboLetterTemplate.Left = _x15;
            _comboLetterTemplate.Top = top;
            _comboLetterTemplate.Width = _x300;
            _comboLetterTemplate.Sorted = true;
            _comboLetterTemplate.TextChanged += OnLetterTemplateTextChanged;
            group.Controls.Add(_comboLetterTemplate);

            top += _y25;
            _radioSharedFolder = GuiMethods.CreateRadioButton("map met sjablonen", _x10, top);
            _radioSharedFolder.CheckedChanged += OnRadioCheckedChanged;
            group.Controls.Add(_radioSharedFolder);

            top += _y20;
            _textBaseWordFolder = GuiMethods.CreateTextBox(_x15, top, _x300, DpiAwareY(22));
            group.Controls.Add(_textBaseWordFolder);

            var selectFolderButton = GuiMethods.CreateButton("Bladeren ...", _textBaseWordFolder.Right + 10, top, DpiAwareX(120), Resources.folder_explore);
            // The browse button carries its target text box in Tag, and OnSelectFolderClick reads
            // it back from there.
            selectFolderButton.Tag = _textBaseWordFolder;
            selectFolderButton.Click += OnSelectFolderClick;
            selectFolderButton.Height = _textBaseWordFolder.Height;
            selectFolderButton.FlatAppearance.BorderSize = 0;
            group.Controls.Add(selectFolderButton);

            // The group height ends just under the browse button, the lowest control.
            group.Height = selectFolderButton.Bottom + 10;

            return group;
        }

        /// <summary>
        /// Builds the file name pattern box with five preset choices, plus a label listing every
        /// code CaseLogic offers.
        /// </summary>
        Norlania.GUI.NorlaniaGroupBox CreateFilePatternGroup()
        {
            var group = new Norlania.GUI.NorlaniaGroupBox("Bestandsnaam");
            group.Width = ClientSize.Width;
            group.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            int top = _y25;
            var labelPattern = GuiMethods.CreateLabel("Patroon van nieuw bestandsnaam", _x10, top);
            group.Controls.Add(labelPattern);

            top += _y20;
            _textPatternFileName = GuiMethods.CreateChoiceBox(_x15, top, DpiAwareX(315));
            _textPatternFileName.AddChoice(string.Format("{0} {1} {2}", CaseLogic.PATTERN_TEMPLATE, CaseLogic.PATTERN_RELATION, CaseLogic.PATTERN_TIMESTAMP));
            _textPatternFileName.AddChoice(CaseLogic.PATTERN_TEMPLATE);
            _textPatternFileName.AddChoice(string.Format("{0}{1}{2} {3} {4}", CaseLogic.PATTERN_YEAR_2_DIGITS, CaseLogic.PATTERN_MONTH_2_DIGITS, CaseLogic.PATTERN_DAY_2_DIGITS, CaseLogic.PATTERN_NUMBER, CaseLogic.PATTERN_RELATION));
            _textPatternFileName.AddChoice(string.Format("{0}{1}{2} {3}", CaseLogic.PATTERN_YEAR_2_DIGITS, CaseLogic.PATTERN_MONTH_2_DIGITS, CaseLogic.PATTERN_DAY_2_DIGITS, CaseLogic.PATTERN_RELATION));
            _textPatternFileName.AddChoice(string.Format("{0} {1}-{2}-{3}", CaseLogic.PATTERN_RELATION, CaseLogic.PATTERN_DAY_2_DIGITS, CaseLogic.PATTERN_MONTH_2_DIGITS, CaseLogic.PATTERN_YEAR_4_DIGITS));
            group.Controls.Add(_textPatternFileName);

            top += DpiAwareY(30);
            // The list of codes comes from CaseLogic at build time, so it shows whatever codes
            // that class returns.
            var labelDescription = GuiMethods.CreateLabel("Beschikbare codes: " + string.Join(", ", CaseLogic.GetPatternList()), _x10, top);
            group.Controls.Add(labelDescription);

            top += _y20;
            // Height ends one line below the description label.
            group.Height = top;

            return group;
        }

        /// <summary>
        /// Shared by both radio buttons: only the input belonging to the checked option is enabled.
        /// </summary>
        void OnRadioCheckedChanged(object sender, EventArgs e)
        {
            _comboLetterTemplate.Enabled = _radioOnePredefinedTemplate.Checked;
            _textBaseWordFolder.Enabled = _radioSharedFolder.Checked;
        }

        /// <summary>
        /// Relies on the sender being a Button whose Tag holds the FlatTextBox set in
        /// CreateLetterLayoutGroup.
        /// </summary>
        void OnSelectFolderClick(object sender, EventArgs e)
        {
            GuiMethods.SelectFolder((sender as Button).Tag as Norlania.GUI.FlatTextBox, FindForm());
        }

        /// <summary>
        /// Every edit or selection in the template box is saved at once, and all four settings are
        /// saved with it.
        /// </summary>
        void OnLetterTemplateTextChanged(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Adds Stop messages when the selected template file or template folder is unusable;
        /// before the first paint it adds nothing.
        /// </summary>
        public void Validate(DataValidation validation)
        {
            if (!_initialized)
                return;

            //check if template file exists
            if (_radioOnePredefinedTemplate.Checked)
            {
                string fullName;
                // A rooted path is checked as typed; otherwise the name is joined to the template
                // directory. For example, "Arial.docx" becomes the template directory plus
                // "\Arial.docx".
                if (Path.IsPathRooted(_comboLetterTemplate.Text))
                {
                    fullName = _comboLetterTemplate.Text;
                }
                else
                {
                    fullName = Path.Combine(_letterTemplateDirectory, _comboLetterTemplate.Text);
                }

                if (!File.Exists(fullName))
                {
                    validation.AddMessage("Briefsjabloon '" + fullName + "' bestaat niet.", DataValidationEnumeration.Stop);
                }
            }

            //check if the letter map is specified
            if (_radioSharedFolder.Checked)
            {
                // Trimmed the same way Save stores it, so the folder checked is the one that will
                // be saved.
                string folder = _textBaseWordFolder.Text.Trim();
                if (!string.IsNullOrEmpty(folder))
                {
                    if (!Directory.Exists(folder))
                    {
                        validation.AddMessage("De map die u heeft opgegeven bestaat niet.", DataValidationEnumeration.Stop);
                        return;
                    }
                    // Only the folder itself is searched, not subfolders, so templates kept only
                    // in subfolders trigger this message.
                    if (Directory.GetFiles(folder, "*.docx").Length == 0)
                    {
                        validation.AddMessage("De door u geselecteerde map bevat geen Word (*.docx) bestanden." + Environment.NewLine + "Weet u zeker dat u deze map wilt gebruiken?", DataValidationEnumeration.Stop);
                        return;
                    }
                }
                else
                    validation.AddMessage("U heeft geen map/directory opgegeven waar de Word-sjablonen staan.", DataValidationEnumeration.Stop);
            }
        }

        /// <summary>
        /// Writes all four letter settings; before initialization it returns, so controls that do
        /// not yet exist are never read.
        /// </summary>
        public void Save()
        {
            if (!_initialized)
                return;

            //save everything for word integration
            Configuration.Instance.SetOfficeSetting("LetterTemplateFile", _comboLetterTemplate.Text);
            // The folder and pattern are trimmed, while the template file name is stored exactly
            // as shown.
            Configuration.Instance.SetOfficeSetting("LetterWordBaseFolder", _textBaseWordFolder.Text.Trim());
            // Stored as a boolean: true means one template and false means a shared folder,
            // matching the default of true used when it is read.
            Configuration.Instance.SetOfficeSetting("LetterTemplateMethod", _radioOnePredefinedTemplate.Checked);
            Configuration.Instance.SetOfficeSetting("LetterFilePattern", _textPatternFileName.Text.Trim());
        }
    }
}
