/*
 * Shows a caption beside a colour swatch button and keeps the chosen colour only in the swatch's
 * BackColor, so every colour property reads and writes that one value. Clicking the swatch opens a
 * colour dialog and stores the colour the user confirms. SelectedColorString writes eight hex
 * digits, and its setter also accepts six digits or a colour name.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Norlania.GUI;
using ZenvaVex.Forms;

namespace ZenvaVex.Controls
{
    /// <summary>
    /// A caption and a colour swatch; clicking the swatch opens the colour dialog. The colour is
    /// read as Color, as packed ARGB int, or as WPF text "#AARRGGBB".
    /// </summary>
    internal class SelectedColorControl : UriosControl
    {
        private readonly Label _label;
        private readonly Button _swatch;

        public SelectedColorControl(string caption)
        {
            _label = GuiMethods.CreateLabel(caption, 0, _y2);
            _swatch = new Button { FlatStyle = FlatStyle.Flat, Width = _x50, Top = 0, BackColor = Color.Black };
            _swatch.Click += OnSwatchClick;
            Controls.Add(_label);
            Controls.Add(_swatch);
            Width = _x300;
        }

        /// <summary>X position of the swatch, right of the caption.</summary>
        public int LeftTextControl
        {
            get => _swatch.Left;
            set => _swatch.Left = value;
        }

        public Color SelectedColor
        {
            get => _swatch.BackColor;
            set => _swatch.BackColor = value;
        }

        public int GetIntSelectedColor => SelectedColor.ToArgb();

        public string SelectedColorString
        {
            get => "#" + SelectedColor.ToArgb().ToString("X8");
            set
            {
                if (string.IsNullOrWhiteSpace(value)) return;
                string hex = value.Trim().TrimStart('#');
                if (hex.Length == 6) hex = "FF" + hex;
                // For "#336699": the '#' is trimmed and six digits become "FF336699", which
                // HexNumber parses into a negative int with alpha 255. The getter turns that
                // colour back into "#FF336699". Text that is not eight hex digits after padding
                // goes to Color.FromName instead.
                SelectedColor = hex.Length == 8 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int argb)
                    ? Color.FromArgb(argb) : Color.FromName(value.Trim());
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The null check covers a size change raised before _swatch is assigned. The swatch
            // follows the control's height less _y2, but never gets lower than _y20.
            if (_swatch != null) _swatch.Height = Math.Max(_y20, Height - _y2);
        }

        private void OnSwatchClick(object sender, EventArgs e)
        {
            using (var dialog = new ColorDialog { Color = SelectedColor, FullOpen = true })
            {
                // The dialog starts on the current colour, and only OK replaces it; cancelling
                // leaves the swatch as it was.
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    SelectedColor = dialog.Color;
            }
        }
    }
}
