/*
 * Three radio buttons share this control as their container, so checking one unchecks the others.
 * `Value` maps the checked one to a `RetainerSettlement`, falling back to settle-to-zero.
 * `ValueColumnLeft` lays out the buttons and sizes the control.
 */
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>Asks whether the client's paid retainers are settled on the new invoice, and how.</summary>
    internal class SettleRetainerPanel : UriosControl
    {
        private readonly Label _label;
        private readonly RadioButton _radioNone, _radioToZero, _radioCompletely;

        public SettleRetainerPanel()
        {
            _label = GuiMethods.CreateLabel("Voorschot verrekenen", 0, 0);
            // Settle-to-zero starts checked, and `Value` also returns it when neither of the other
            // two is checked.
            _radioToZero = new RadioButton { Text = "tot het bedrag van de declaratie", Checked = true, AutoSize = true };
            _radioCompletely = new RadioButton { Text = "volledig", AutoSize = true };
            _radioNone = new RadioButton { Text = "niet", AutoSize = true };
            Controls.AddRange(new Control[] { _label, _radioToZero, _radioCompletely, _radioNone });
            // A DPI-scaled 220; the setter places the radios at this left.
            ValueColumnLeft = DpiAwareX(220);
        }

        /// <summary>Left of the choices inside the panel (the labels of the step stand left of it).</summary>
        public int ValueColumnLeft
        {
            // Returns the first radio's left, which is the last value set.
            get => _radioToZero.Left;
            set
            {
                // The radios stack `_y20` apart from top 0. With three rows the height becomes 3 ×
                // `_y20` and the width `value + _x300`.
                int top = 0;
                foreach (RadioButton radio in new[] { _radioToZero, _radioCompletely, _radioNone })
                {
                    radio.Location = new System.Drawing.Point(value, top);
                    top += _y20;
                }
                Width = value + _x300;
                Height = top;
            }
        }

        public RetainerSettlement Value
        {
            // `None` is checked first, then `Completely`; anything else reads as settle-to-zero.
            get => _radioNone.Checked ? RetainerSettlement.None : _radioCompletely.Checked ? RetainerSettlement.SettleCompletely : RetainerSettlement.SettleToZero;
            set
            {
                // Each radio is set explicitly. A value outside these three leaves none checked,
                // and the getter then returns `SettleToZero`.
                _radioNone.Checked = value == RetainerSettlement.None;
                _radioCompletely.Checked = value == RetainerSettlement.SettleCompletely;
                _radioToZero.Checked = value == RetainerSettlement.SettleToZero;
            }
        }
    }
}
