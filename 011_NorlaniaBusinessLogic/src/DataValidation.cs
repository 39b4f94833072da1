using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.BusinessLogic
{
    /// <summary>
    /// The weight of a validation message, lowest first. The callers use several names for each
    /// weight: informations are shown and let the user go on, warnings and questions ask whether
    /// to go on, errors stop.
    /// </summary>
    public enum DataValidationEnumeration
    {
        Valid = 0,

        Information = 10,
        Info = Information,
        Information_90 = Information,

        Warning = 20,
        WARNING = Warning,
        warning = Warning,
        WarningAll = Warning,
        Suspicious = Warning,
        Question = Warning,
        Yes = Warning,
        YesNoAndCancelAreAlowedAnswers = Warning,

        Error = 30,
        ERROR = Error,
        Invalid = Error,
        Required = Error,
        Id = Error,
        AnyError = Error,
        Stop = Error,
        Cancel = Error,
        MessageOnlyCancel = Error,
        Fatal = Error,
        FatalAll = Error,
        UnhandledException = Error
    }

    /// <summary>Collects the messages of a validation and shows them to the user.</summary>
    public class DataValidation
    {
        private readonly List<KeyValuePair<string, DataValidationEnumeration>> _messages = new List<KeyValuePair<string, DataValidationEnumeration>>();

        /// <summary>When true, warnings end with the question whether to go on; set it to false when the message asks itself.</summary>
        public bool ShowDoYouWantToContinueQuestion { get; set; } = true;

        public int MessageCount => _messages.Count;

        /// <summary>The heaviest weight among the messages; Valid without messages.</summary>
        public DataValidationEnumeration Validation => _messages.Count == 0 ? DataValidationEnumeration.Valid : _messages.Max(message => message.Value);

        public void AddMessage(string message, DataValidationEnumeration validation = DataValidationEnumeration.Error)
        {
            _messages.Add(new KeyValuePair<string, DataValidationEnumeration>(message, validation));
        }

        /// <summary>Takes over the messages of another validation.</summary>
        public void AddDataValidation(DataValidation other)
        {
            _messages.AddRange(other._messages);
        }

        /// <summary>
        /// Shows the messages, errors first. Returns true when there is nothing to show, after
        /// informations only, or when the user chooses to go on after warnings; false after errors.
        /// </summary>
        public bool ShowMessages()
        {
            if (_messages.Count == 0)
            {
                return true;
            }
            string text = string.Join(Environment.NewLine + Environment.NewLine,
                _messages.OrderByDescending(message => message.Value).Select(message => message.Key));
            switch (Validation)
            {
                case DataValidationEnumeration.Error:
                    MessageBox.Show(text, "Controle", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                case DataValidationEnumeration.Warning:
                    if (ShowDoYouWantToContinueQuestion)
                    {
                        text += Environment.NewLine + Environment.NewLine + "Wilt u doorgaan?";
                    }
                    return MessageBox.Show(text, "Waarschuwing", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
                default:
                    MessageBox.Show(text, "Informatie", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
            }
        }
    }
}
