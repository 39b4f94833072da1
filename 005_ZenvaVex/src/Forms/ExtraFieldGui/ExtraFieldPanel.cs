/*
 * Edits one extra field definition: its name, template code, default value, field type and, for
 * most types, a list of preset values. Choosing a type through the radio buttons changes the
 * default-value box's type and decides whether the default value and preset list are shown, and
 * that visibility in turn controls which parts IsValidOption, CheckOptions and WriteProperties
 * use. ReadProperties remembers the edited field so ValidateUserInput can skip it when checking
 * names and codes for duplicates among all stored fields for the same target table. Preset values
 * are stored as a JSON string array and shown one per line.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Newtonsoft.Json;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
namespace ZenvaVex.Forms.ExtraFieldGui
{
    /// <summary>
    /// A panel for editing an extra field.
    /// </summary>
    internal class ExtraFieldPanel : WizardPanel, IRepetitiveInputPanel
    {
        private FlatTextBox _textCode;
        private FlatTextBox _textName;
        private FlatTextBox _textDefaultValue;
        private FlatTextBox _textCustomOptions;
        private Label _labelDefaultValue;
        private Label _labelCustomOptions;
        private Label _labelCustomOptionsText;
        /// <summary>
        /// Holds one radio button per selectable type, each tagged with its FlatTextBoxType; that
        /// tag is read back in OnFieldTypeChanged, ReadProperties and Clean.
        /// </summary>
        private RadioButtonList _radioList = new RadioButtonList();
        /// <summary>
        /// Chooses the table name written to AvailableFor and used to scope the duplicate checks.
        /// </summary>
        private ExtraFieldFor _extraFieldFor;
        /// <summary>
        /// The field last passed to ReadProperties, or null; ValidateUserInput uses its Id so an
        /// edited field is not reported as a duplicate of itself.
        /// </summary>
        private ExtraField _extraField;
        /// <summary>
        /// Caret position waiting to be restored after TextCodeOnTextChanged strips characters; 0
        /// means nothing is pending.
        /// </summary>
        private int _selectionStart;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ExtraFieldPanel(ExtraFieldFor extraFieldFor)
        {
            _extraFieldFor = extraFieldFor;
            int y = _lineHeight;
            _enterKeyList = new EnterControlList();

            Label labelText = GuiMethods.CreateLabel("Naam", 0, y);
            _textName = GuiMethods.CreateTextBox(_x130, y, _x300);
            Controls.Add(labelText);
            Controls.Add(_textName);
            _enterKeyList.Add(_textName);
            y += _lineHeight;

            Label labelAgreementTypeDate = GuiMethods.CreateLabel("Sjablooncode", 0, y);
            _textCode = GuiMethods.CreateTextBox(_x130, y, _x300);
            // Every edit to the code box is cleaned as it is typed; see TextCodeOnTextChanged.
            _textCode.TextChanged += TextCodeOnTextChanged;
            Controls.Add(labelAgreementTypeDate);
            Controls.Add(_textCode);
            _enterKeyList.Add(_textCode);
            y += _lineHeight;

            _labelDefaultValue = GuiMethods.CreateLabel("Standaardwaarde", 0, y);
            _textDefaultValue = GuiMethods.CreateTextBox(_x130, y, _x300);
            Controls.Add(_labelDefaultValue);
            Controls.Add(_textDefaultValue);
            _enterKeyList.Add(_textDefaultValue);
            y += _lineHeight;

            Label labelType = GuiMethods.CreateLabel("Soort", 0, y);
            Controls.Add(labelType);
            
            _radioList = new RadioButtonList
            {
                Left = _x130,
                AutoHeight = true,
                Width = _x400,
                Top = y
            };
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.Text), FlatTextBoxType.Text);
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.CheckBox), FlatTextBoxType.CheckBox);
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.Integer), FlatTextBoxType.Integer);
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.TwoDecimals), FlatTextBoxType.TwoDecimals);
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.HourDecimals), FlatTextBoxType.HourDecimals);
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.Percentage), FlatTextBoxType.Percentage);
            _radioList.Add(FlatTextBox.TypeToString(FlatTextBoxType.SelectionList), FlatTextBoxType.SelectionList);
            // CheckedChanged fires on the button being unchecked as well as the one being checked;
            // the handler only acts on the checked one.
            _radioList.RadioButtons.ToList().ForEach(radio => radio.CheckedChanged += OnFieldTypeChanged);
            // Height is set from ClientSize after all buttons are added, so y below lands beneath
            // the last button.
            _radioList.Height = _radioList.ClientSize.Height;
            _enterKeyList.Add(_radioList);
            Controls.Add(_radioList);
            y = _radioList.Bottom;

            _labelCustomOptions = GuiMethods.CreateLabel("Vaste waarden", 0, y);
            Controls.Add(_labelCustomOptions);
            _labelCustomOptionsText = GuiMethods.CreateLabel("Voor versnelde of consistente invoer kan het handig zijn een\r\nlijstje voorgedefinieerde waardes te bepalen.Voer hieronder\r\ndeze waardes in, elke waarde op een nieuwe regel.", _x130, y);
            Controls.Add(_labelCustomOptionsText);
            y = _labelCustomOptionsText.Bottom;
            _textCustomOptions = GuiMethods.CreateTextBox(_x130, y, _x300);
            _textCustomOptions.MultiLine = true;
            _textCustomOptions.Height = _lineHeight * 3;
            Controls.Add(_textCustomOptions);
        }

        /// <summary>
        /// Returns an empty string when the preset list is hidden, otherwise one line per invalid
        /// entry. Lines are split on Environment.NewLine, empty lines are dropped and each
        /// remaining line is trimmed before IsValidOption judges it against the default-value box's
        /// current type.
        /// </summary>
        private string CheckOptions()
        {
            string result = string.Empty;
            if (!_textCustomOptions.Visible) 
                return result;
            foreach (string val in _textCustomOptions.Text.Split(new[]{Environment.NewLine}, 
                         StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(option => !IsValidOption(option)))
            {
                result += $"Waarde \"{val}\" is geen {FlatTextBox.TypeToString(_textDefaultValue.Type)}." + Environment.NewLine;
            }
            return result;
        }

        /// <summary>
        /// Text accepts anything; Money and Integer use TryParse; the rest use patterns. Worked
        /// examples: Percentage takes "12,5" but not "12,55"; TwoDecimals takes "12,50";
        /// HourDecimals takes "8,5" but not "123". Any type without a case returns false.
        /// </summary>
        private bool IsValidOption(string option)
        {
            switch (_textDefaultValue.Type)
            {
                case FlatTextBoxType.Text:
                    return true;
                case FlatTextBoxType.Money:
                    decimal moneyResult;
                    return decimal.TryParse(option, out moneyResult);
                case FlatTextBoxType.Integer:
                    int intResult;
                    return int.TryParse(option, out intResult);                  
                case FlatTextBoxType.Percentage:
                    return Regex.IsMatch(option, @"^\d{1,10}([.,]\d{0,1})*$");
                case FlatTextBoxType.TwoDecimals:
                    return Regex.IsMatch(option, @"^\d{1,10}([.,]\d{1,2})*$");
                case FlatTextBoxType.HourDecimals:
                    return Regex.IsMatch(option, @"^\d{1,2}([.,]\d{1,2})*$");
            }
            return false;
        }

        private void TextCodeOnTextChanged(object sender, EventArgs eventArgs)
        {
            if(string.IsNullOrEmpty(_textCode.Text))
                return;
            // Lowercases the text and drops every character the pattern rejects, so "Ab C" becomes
            // "abc".
            string fixedCode = Regex.Replace(_textCode.Text, "[^a-zA-Z0-9-_]", string.Empty).ToLower();
            if (fixedCode.Length != _textCode.Text.Length)
            {
                // Moves the caret back by the number of removed characters, clamped at 0. Example:
                // "ab c" with the caret at 4 becomes "abc" with a target position of 3.
                int selecteStartNew = _textCode.SelectionStart - (_textCode.Text.Length - fixedCode.Length);
                _selectionStart = Math.Max(selecteStartNew, 0);
                _textCode.Text = fixedCode;
            }
            // The position is kept in a field, so a nested TextChanged from the assignment above
            // can still restore it. It is applied once, then cleared; a target of 0 leaves the
            // caret where it is.
            if (_selectionStart == 0)
                return;
            _textCode.SelectionStart = _selectionStart;
            _selectionStart = 0;
        }

        private void OnFieldTypeChanged(object sender, EventArgs e)
        {
            if (sender is RadioButton radio && radio.Checked)
            {
                // Assigning the current text back after the type change passes the existing value
                // through the box again under the new type.
                _textDefaultValue.Type = (FlatTextBoxType)radio.Tag;
                _textDefaultValue.Text = _textDefaultValue.Text;
                // CheckBox fields have no default value; CheckBox and SelectionList fields have no
                // preset list, which also makes CheckOptions skip validation for them.
                _labelDefaultValue.Visible = _textDefaultValue.Visible = _textDefaultValue.Type != FlatTextBoxType.CheckBox;
                _labelCustomOptions.Visible = _labelCustomOptionsText.Visible = _textCustomOptions.Visible = _textDefaultValue.Type != FlatTextBoxType.CheckBox && _textDefaultValue.Type != FlatTextBoxType.SelectionList;
            }
        }

        public override void ReadProperties(IBusinessObject obj)
        {
            var extraField = obj as ExtraField;
            // Stored before the type check, so a null or non-ExtraField argument also clears the
            // remembered field used by the duplicate checks.
            _extraField = extraField;
            if (extraField == null)
                return;
            _textName.Text = extraField.Name;
            _textCode.Text = extraField.Code;
            _textDefaultValue.Type = (FlatTextBoxType)extraField.Type;
            _textDefaultValue.Text = extraField.DefaultStringValue;
            foreach (RadioButton radio in _radioList.RadioButtons)
            {
                // Checks only the radio button whose tag matches the stored type and unchecks the
                // rest, which also runs OnFieldTypeChanged for the new type.
                if ((FlatTextBoxType)radio.Tag == (FlatTextBoxType)extraField.Type)
                    radio.Checked = true;
                else
                    radio.Checked = false;
            }

            if (string.IsNullOrEmpty(extraField.Options))
            {
                _textCustomOptions.Text = string.Empty;
            }
            else
            {
                // Options holds a JSON string array; its entries are shown one per line, separated
                // by CRLF.
                string[] options = JsonConvert.DeserializeObject<string[]>(extraField.Options);
                _textCustomOptions.Text = string.Join("\r\n", options);
            }
        }

        public override void WriteProperties(IBusinessObject obj)
        {
            if (!(obj is ExtraField extraField))
                return;
            extraField.Name = _textName.Text;
            // The code is lowercased here as well, so it is stored the same way ValidateUserInput
            // compares it.
            extraField.Code = _textCode.Text.ToLower();
            // A CheckBox field always stores an empty default value, whatever text the hidden box
            // still holds.
            extraField.DefaultValue = _textDefaultValue.Type == FlatTextBoxType.CheckBox ? string.Empty : _textDefaultValue.Text;
            extraField.Type = (int)(FlatTextBoxType) _radioList.SelectedItem;

            // Any other ExtraFieldFor value leaves AvailableFor as it was.
            switch (_extraFieldFor)
            {
                case ExtraFieldFor.Client:
                    extraField.AvailableFor = Client.TableName;
                    break;
                case ExtraFieldFor.Case:
                    extraField.AvailableFor = Case.TableName;
                    break;
            }

            // When the preset list is hidden, Options is left unchanged.
            if (_textCustomOptions.Visible)
            {
                if (string.IsNullOrEmpty(_textCustomOptions.Text))
                {
                    extraField.Options = string.Empty;
                    return;
                }
                else
                {
                    // Text presets keep their spaces; for every other type all spaces are removed
                    // before the lines are split and serialized, so "1 000" is stored as "1000".
                    if (_textDefaultValue.Type == FlatTextBoxType.Text)
                        extraField.Options = JsonConvert.SerializeObject(_textCustomOptions.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                    else
                        extraField.Options = JsonConvert.SerializeObject(_textCustomOptions.Text.Replace(" ", "").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }

        /// <summary>
        /// Validates the user input, returns a message if invalid.
        /// </summary>
        public override DataValidation ValidateUserInput()
        {
            var messages = new DataValidation();
            if (_textName.TextLength == 0)
            {
                // A missing name is an error, while invalid preset values below only produce a
                // warning.
                messages.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Error);
            }

            var optionMessage = CheckOptions();
            if (!string.IsNullOrEmpty(optionMessage))
            {
                messages.AddMessage(optionMessage, DataValidationEnumeration.Warning);
            }

            var availableFor = string.Empty;
            switch (_extraFieldFor)
            {
                case ExtraFieldFor.Client:
                    availableFor = Client.TableName;
                    break;
                case ExtraFieldFor.Case:
                    availableFor = Case.TableName;
                    break;
            }
            var list = new ExtraFieldList();
            // Loads every stored extra field on each validation; both duplicate checks only look
            // at fields for the same table and skip the field being edited.
            list.ReadAll();
            var name = _textName.Text.ToLower();
            // The name is compared ignoring case in the current culture.
            if (list.Any(field => string.Equals(field.Name, name, StringComparison.CurrentCultureIgnoreCase) && field.AvailableFor == availableFor && (_extraField == null || field.Id != _extraField.Id)))
            {
                messages.AddMessage("Naam " + name + " bestaat al.", DataValidationEnumeration.Error);
            }

            var code = _textCode.Text.ToLower();
            // A blank code skips the check. Otherwise the lowercased code must match a stored code
            // exactly, so stored codes are expected to be lowercase as well.
            if (!string.IsNullOrWhiteSpace(code) && list.Any(field => field.Code == code && field.AvailableFor == availableFor && (_extraField == null || field.Id != _extraField.Id)))
            {
                messages.AddMessage("Sjablooncode " + code + " bestaat al.", DataValidationEnumeration.Error);
            }
            return messages;
        }

        /// <summary>
        /// Cleans all input controls.
        /// </summary>
        public void Clean()
        {
            _textName.Text = string.Empty;
            _textCode.Text = string.Empty;
            _textDefaultValue.Text = string.Empty;
            // Resets the type to Text; through OnFieldTypeChanged this shows the default value and
            // the preset list again.
            foreach (RadioButton radio in _radioList.RadioButtons)
            {
                if ((FlatTextBoxType)radio.Tag == FlatTextBoxType.Text)
                    radio.Checked = true;
                else
                    radio.Checked = false;
            }
        }

        /// <summary>
        /// Save all objects and catch any errors (shows popup).
        /// </summary>
        public bool Save()
        {
            // Builds a new ExtraField from the panel's current values, runs the entity's own
            // Validate, and saves only when ShowMessages returns true. The return value tells the
            // caller whether a save happened.
            var agreementType = new ExtraField();
            WriteProperties(agreementType);

            var messages = agreementType.Validate();

            if (messages.ShowMessages())
            {
                agreementType.Save();
                return true;
            }
            return false;
        }
    }
}
