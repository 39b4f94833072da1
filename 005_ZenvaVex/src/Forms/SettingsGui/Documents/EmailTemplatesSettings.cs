/*
 * Settings panel for how an e-mail is started: either as a blank message or from a folder of
 * templates, plus a pattern for the default subject line. The controls are built on the first
 * paint as two stacked group boxes, and ReadConfiguration then fills them from the stored
 * settings. Save and Validate do nothing until that has happened, because both check _initialized
 * first. Save stores the trimmed subject and the template folder as office settings, and Validate
 * adds an error or a warning about the folder to the supplied DataValidation.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer;

namespace ZenvaVex.Forms.SettingsGui.Documents
{
    public class EmailTemplatesSettings : UriosControl, ISettingPanel
    {
        private RadioButton _radioWithoutTemplateEmail;
        private RadioButton _radioWithTemplateEmail;
        private FlatTextBox _textSubject;
        private FlatTextBox _textTemplate;
        private Button _buttonSetEmailTemplate;
        /// <summary>
        /// Pixel measures scaled for the screen DPI; _heightLine is the vertical step between rows
        /// in both groups, so every row and gap moves when it changes.
        /// </summary>
        private int _heightLine = GuiMethods.DpiAwareY(25);
        private int _left = GuiMethods.DpiAwareX(10);
        private int _textWidth = GuiMethods.DpiAwareX(600);
        private int _textLeft = GuiMethods.DpiAwareX(100);

        public EmailTemplatesSettings()
        {
        }

        /// <summary>
        /// Controls are built on the first paint, not in the constructor, so Width is known by
        /// then. ReadConfiguration runs only on that first paint, so later paints keep unsaved
        /// edits.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Captured before InitializeControls sets _initialized; checking afterwards would
            // never be true, and the stored settings would never be loaded.
            var firstPaint = !_initialized;
            InitializeControls();
            if (firstPaint)
                ReadConfiguration();
        }

        /// <summary>
        /// Runs at most once. It places the template group at the top, leaves one row of space, and
        /// puts the subject group below it.
        /// </summary>
        private void InitializeControls()
        {
            if (_initialized)
                return;

            var top = 0;

            var templateGroup = CreateTemplateGroup();
            templateGroup.Top = top;
            templateGroup.Left = _left;
            // Fills the panel width minus a margin on each side; for example, at 100% scale an
            // 800-pixel panel gives 800 - 2*10 = 780. The right anchor keeps the group stretching
            // when the panel is resized.
            templateGroup.Width = Width - _left * 2;
            templateGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(templateGroup);

            top = templateGroup.Bottom + _heightLine;

            var subjectGroup = CreateSubjectGroup();
            subjectGroup.Top = top;
            subjectGroup.Left = _left;
            subjectGroup.Width = Width - _left * 2;
            subjectGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(subjectGroup);

            _initialized = true;
        }

        #region ISettingPanel Members

        public UriosControl Panel
        {
            get { return this; }
        }

        public void Save()
        {
            // Calling Save before the first paint leaves the stored settings exactly as they were.
            if (!_initialized)
                return;
            Configuration.Instance.SetOfficeSetting("LetterTemplateMsgSubject", _textSubject.Text.Trim());
            // When "no template" is chosen, an empty folder is stored whatever the text box holds.
            // ReadConfiguration reads that empty value back as the no-template choice.
            Configuration.Instance.SetOfficeSetting("LetterTemplateMsgFile", 
                _radioWithoutTemplateEmail.Checked ? string.Empty : _textTemplate.Text.Trim());
        }

        public void Validate(DataValidation validation)
        {
            if (!_initialized)
                return;
            // This is an error only when the template option is chosen and the box is empty.
            // Whitespace-only text passes this check and is then caught by the Directory.Exists
            // check below.
            if (_radioWithTemplateEmail.Checked && string.IsNullOrEmpty(_textTemplate.Text))
                validation.AddMessage("Geen sjabloon geselecteerd.", DataValidationEnumeration.Error);
            // A folder that does not exist is reported as a warning rather than an error.
            if (_radioWithTemplateEmail.Checked && !string.IsNullOrEmpty(_textTemplate.Text) && !Directory.Exists(_textTemplate.Text))
                validation.AddMessage("Directory '" + _textTemplate.Text + "' bestaat niet.", DataValidationEnumeration.Warning);
        }

        #endregion

        /// <summary>
        /// Rows are added from the top, and each row moves top down by _heightLine. At 25 pixels
        /// the radios sit at 25 and 50 and the folder row at 75, and adding two more rows gives a
        /// group height of 125.
        /// </summary>
        private NorlaniaGroupBox CreateTemplateGroup()
        {
            var group = new NorlaniaGroupBox("Sjablonen")
                            {
                                Width = ClientSize.Width,
                                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
                            };
            var top = _heightLine;

            _radioWithoutTemplateEmail = GuiMethods.CreateRadioButton(
                "geen sjabloon, start e-mailprogramma met nieuwe lege e-mail", _left, top, _x400);
            _radioWithoutTemplateEmail.CheckedChanged += OnRadioCheckedChanged;
            group.Controls.Add(_radioWithoutTemplateEmail);
            top += _heightLine;

            _radioWithTemplateEmail = GuiMethods.CreateRadioButton("map met sjablonen", _left, top);
            _radioWithTemplateEmail.CheckedChanged += OnRadioCheckedChanged;

            group.Controls.Add(_radioWithTemplateEmail);
            top += _heightLine;

            // Indented three margins so the folder box sits under the "map met sjablonen" radio it
            // belongs to.
            _textTemplate = GuiMethods.CreateTextBox(_left * 3, top, _textWidth);
            group.Controls.Add(_textTemplate);

            _buttonSetEmailTemplate = GuiMethods.CreateButton("Bladeren ... ",
                                                              _textTemplate.Right + _left,
                                                              top,
                                                              Resources.folder_explore);
            // The click handler finds its target text box through this Tag, not through the field.
            _buttonSetEmailTemplate.Tag = _textTemplate;
            _buttonSetEmailTemplate.Width = GuiMethods.DpiAwareX(120);
            _buttonSetEmailTemplate.TextAlign = ContentAlignment.MiddleCenter;
            _buttonSetEmailTemplate.Click += OnButtonSetEmailTemplateClick;
            _buttonSetEmailTemplate.Height = _textTemplate.Height;
            _buttonSetEmailTemplate.FlatAppearance.BorderSize = 0;
            group.Controls.Add(_buttonSetEmailTemplate);
            top += _heightLine * 2;

            group.Height = top;
            return group;
        }

        /// <summary>
        /// Both radios share this handler. Only the text box follows the choice; the browse button
        /// stays enabled either way.
        /// </summary>
        private void OnRadioCheckedChanged(object sender, EventArgs e)
        {
            _textTemplate.Enabled = _radioWithTemplateEmail.Checked;
        }

        private void OnButtonSetEmailTemplateClick(object sender, EventArgs e)
        {
            GuiMethods.SelectFolder((sender as Button).Tag as FlatTextBox, FindForm());
        }

        /// <summary>
        /// Width comes from the panel, and the tag label's width depends on it. With _heightLine
        /// 25, the rows are at 25 and 50, the codes label starts at 75 and is 150 tall, and the
        /// height becomes (int)(75 + 150 + 12.5) = 237.
        /// </summary>
        private NorlaniaGroupBox CreateSubjectGroup()
        {
            var top = _heightLine;

            var group = new NorlaniaGroupBox("Onderwerp") { Width = Width - _left * 2 };

            var labelSubject = GuiMethods.CreateLabel("Patroon voor het standaard onderwerp van een e-mail gemaakt met de opdracht \"Stuur e-mail\".", _left, top);
            labelSubject.Width = group.Width - 2*_left;
            top += _heightLine;

            _textSubject = GuiMethods.CreateTextBox(_left, top, _textWidth);

            group.Controls.Add(labelSubject);
            group.Controls.Add(_textSubject);

            top += _heightLine;

            var labelTags = GuiMethods.CreateLabel("Beschikbare codes: "+System.Environment.NewLine+
                                                   "    [DOSSIERNAAM], "+System.Environment.NewLine+
                                                   "    [DOSSIERNUMMER], "+System.Environment.NewLine+
                                                   "    [KENMERK] referentie van de relatie voor het betreffende dossier, "+System.Environment.NewLine+
                                                   "    [SJABLOON] naam van het sjabloonbestand,"+System.Environment.NewLine+
                                                   "    [MSG_ONDERWERP] onderwerp uit het gekozen sjabloon"+System.Environment.NewLine+
                                                   System.Environment.NewLine+
                                                   "Voor Epona DMSforLegal start het patroon met: [MijnKantoor-[DOSSIERNUMMER]] "+System.Environment.NewLine+
                                                   "Waarbij MijnKantoor een door Epona voor u ingestelde code is.",
                                                   _left, top);
            // AutoSize is turned off so the fixed height of six rows holds the multi-line list of
            // codes.
            labelTags.AutoSize = false;
            labelTags.Width = group.Width - 2 * _left;
            labelTags.Height = 6*_heightLine;
            labelTags.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            group.Controls.Add(labelTags);

            // The cast truncates the half row, so 12.5 pixels add only 12 when counted from an
            // integer top.
            top += (int)(labelTags.Height + 0.5*_heightLine);

            group.Height = top;

            return group;
        }

        private void ReadConfiguration()
        {
            _textTemplate.Text = Configuration.Instance.GetSettingAsString("LetterTemplateMsgFile");
            // Setting Checked raises OnRadioCheckedChanged, so the text box's enabled state
            // follows the loaded folder.
            _radioWithoutTemplateEmail.Checked = string.IsNullOrEmpty(_textTemplate.Text);
            _radioWithTemplateEmail.Checked = !_radioWithoutTemplateEmail.Checked;

            var templateSubject = Configuration.Instance.GetSettingAsString("LetterTemplateMsgSubject");
            // An empty or missing stored subject is shown as the built-in default pattern. Save
            // then stores that pattern unless the user changes it.
            _textSubject.Text = string.IsNullOrEmpty(templateSubject)
                               ? "[MSG_ONDERWERP] inzake [DOSSIERNAAM] ([DOSSIERNUMMER])"
                               : templateSubject;
        }
    }
}
