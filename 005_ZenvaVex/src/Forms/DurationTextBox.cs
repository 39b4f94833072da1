/*
 * A composite control that pairs an input box with a unit label so a duration can be entered in
 * the configured time unit. The unit decides the box type (integer, or one or two decimals) and
 * the label text, and Minutes converts between the entered quantity and whole minutes in both
 * directions. Keypad plus and minus step the value and clamp it at zero, and leaving the box
 * rounds decimal entries to the unit's step. Changing the unit must go through ResetType so the
 * box type and label stay in step, and the Minutes setter falls back to one-minute units when a
 * value cannot be shown exactly.
 */
using System;
using System.Windows.Forms;

using Norlania.GUI;

using static UriosCommon.BusinessLayer.Configuration;
using static UriosCommon.BusinessLayer.Configuration.TimeUnit;
using static Norlania.GUI.FlatTextBoxType;

namespace ZenvaVex.Forms
{
    public class DurationTextBox : UriosControl
    {
        private FlatTextBox _textDuration;
        private Label _labelDurationQuantity;
        private TimeUnit _timeUnit;
        private int _textBoxWidth;

        public DurationTextBox(TimeUnit timeUnit)
        {
            _timeUnit = timeUnit;
            _textBoxWidth = _x50;
            _textDuration = GuiMethods.CreateTextBox(0, 0, _textBoxWidth);
            _textDuration.KeyDown += OnDurationKeyDown;
            _textDuration.Leave += OnDurationLeave;
            _textDuration.Type = DurationTextBoxType();
            // The control is wide enough for the box plus the label, which sits just to the right
            // of the box.
            Width = _textBoxWidth + _x100;
            Height = _textDuration.Height;

            _labelDurationQuantity = GuiMethods.CreateLabel(string.Empty, _textDuration.Right + _x5, 0);
            _labelDurationQuantity.Text = DurationQuantityText();

            Controls.Add(_textDuration);
            Controls.Add(_labelDurationQuantity);
        }

        private void OnDurationKeyDown(object sender, KeyEventArgs e)
        {
            // Only the numeric keypad plus and minus keys step the value; SuppressKeyPress keeps
            // the sign from being typed into the box.
            if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract)
            {
                e.SuppressKeyPress = true;
                var up = e.KeyCode == Keys.Add;

                if (OneMinute == _timeUnit)
                {
                    // In one-minute units each key press moves six minutes, e.g. 10 becomes 16 or
                    // 4, and anything below zero is clamped to 0.
                    _textDuration.IntegerValue += up ? 6 : -6;
                    if (_textDuration.IntegerValue < 0)
                    {
                        _textDuration.IntegerValue = 0;
                    }
                }
                else if (SixMinutes == _timeUnit || FiveMinutes == _timeUnit)
                {
                    // In five- and six-minute units one press is one block, e.g. 3 × 6 becomes 4 ×
                    // 6 (24 minutes).
                    _textDuration.IntegerValue += up ? 1 : -1;
                    if (_textDuration.IntegerValue < 0)
                    {
                        _textDuration.IntegerValue = 0;
                    }
                }
                else if (QuarterHour == _timeUnit || HalfHour == _timeUnit)
                {
                    // Decimal units step by 0.1, e.g. 1.5 becomes 1.6 or 1.4, clamped at 0.0.
                    _textDuration.DecimalValue += up ? .1m : -.1m;
                    if (_textDuration.DecimalValue < 0.0m)
                    {
                        _textDuration.DecimalValue = 0.0m;
                    }
                }
            }
        }

        private void OnDurationLeave(object sender, EventArgs e)
        {
            // A one-decimal box is rounded to one decimal, midpoints away from zero, e.g. 1.25
            // becomes 1.3.
            if (FlatTextBoxType.Decimal1 == TextDuration.Type)
            {
                TextDuration.DecimalValue = decimal.Round(TextDuration.DecimalValue, 1, MidpointRounding.AwayFromZero);
            }
            else if (FlatTextBoxType.Decimal2 == TextDuration.Type)
            {
                // A two-decimal box is snapped to the nearest 0.05 only when it is off that grid:
                // 1.23 × 20 = 24.6, rounds to 25, × 0.05 = 1.25.
                if (0 < decimal.Remainder(TextDuration.DecimalValue, 0.05m))
                {
                    TextDuration.DecimalValue = decimal.Round(TextDuration.DecimalValue * 20.0m, 0, MidpointRounding.AwayFromZero) * 0.05m;
                }
            }
        }

        /// <summary>
        /// Quarter hours use one decimal and half hours two decimals; every other unit, including
        /// unknown ones, uses an integer box.
        /// </summary>
        public FlatTextBoxType DurationTextBoxType()
        {
            if (_timeUnit == QuarterHour)
            {
                return Decimal1;
            }
            else if (_timeUnit == HalfHour)
            {
                return Decimal2;
            }
            return Integer;
        }

        public string DurationQuantityText()
        {
            switch (_timeUnit)
            {
                case OneMinute:
                    return "minuten";
                case FiveMinutes:
                    return "× 5 minuten";
                case SixMinutes:
                    return "× 6 minuten";
                case QuarterHour:
                    return "uur";
                case HalfHour:
                    return "uur";
                default:
                    return "minuten";
            }
        }

        /// <summary>
        /// Only the unit, box type and label change; the value already in the box is not converted
        /// to the new unit.
        /// </summary>
        public void ResetType(TimeUnit timeUnit)
        {
            _timeUnit = timeUnit;
            _textDuration.Type = DurationTextBoxType();
            _labelDurationQuantity.Text = DurationQuantityText();
        }

        public FlatTextBox TextDuration
        {
            get
            {
                return _textDuration;
            }
        }

        /// <summary>
        /// True only when no text is typed, which a value of zero does not imply.
        /// </summary>
        public bool Empty
        {
            get
            {
                return 0 == _textDuration.TextLength;
            }
        }

        /// <summary>
        /// Converts the box value to minutes, e.g. 4 in six-minute units gives 24 and 1.5 in hour
        /// units gives 90; the int cast truncates, so 1.23 hours gives 73.
        /// </summary>
        public int Minutes
        {
            get
            {
                switch (_timeUnit)
                {
                    case OneMinute:
                        return TextDuration.IntegerValue;
                    case FiveMinutes:
                        return 5 * TextDuration.IntegerValue;
                    case SixMinutes:
                        return 6 * TextDuration.IntegerValue;
                    case QuarterHour:
                    case HalfHour:
                        return (int)(60 * TextDuration.DecimalValue);
                    default:
                        return TextDuration.IntegerValue;
                }
            }
            // A value is stored in the current unit only if it divides evenly: six-minute
            // multiples for quarter hours (one decimal of an hour) and three-minute multiples for
            // half hours (two decimals). For example, 90 in quarter hours shows 1.5, while 45
            // switches the control to minutes. An unknown unit leaves the box unchanged.
            set
            {
                var restartNeeded = false;
                switch (_timeUnit)
                {
                    case OneMinute:
                        TextDuration.IntegerValue = value;
                        break;
                    case FiveMinutes:
                        if (0 == value % 5)
                        {
                            TextDuration.IntegerValue = value / 5;
                        }
                        else
                        {
                            restartNeeded = true;
                        }
                        break;
                    case SixMinutes:
                        if (0 == value % 6)
                        {
                            TextDuration.IntegerValue = value / 6;
                        }
                        else
                        {
                            restartNeeded = true;
                        }
                        break;
                    case QuarterHour:
                        if (0 == value % 6)
                        {
                            TextDuration.DecimalValue = decimal.Divide(value, 60);
                        }
                        else
                        {
                            restartNeeded = true;
                        }
                        break;
                    case HalfHour:
                        if (0 == value % 3)
                        {
                            TextDuration.DecimalValue = decimal.Divide(value, 60);
                        }
                        else
                        {
                            restartNeeded = true;
                        }
                        break;
                }
                // ResetType switches the box to an integer type before the raw minutes are
                // written, so 45 is shown as 45 with the minutes label.
                if (restartNeeded)
                {
                    _timeUnit = OneMinute;
                    ResetType(_timeUnit);
                    TextDuration.IntegerValue = value;
                }
            }
        }
    }
}
