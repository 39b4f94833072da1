/*
 * A search field with two buttons that turns Enter, "Zoeken" and "Wissen" into two events: Search
 * with the trimmed text, or Clear when that text is empty. All three paths end in PerformSearch.
 * LayoutControls places the field and buttons in one row or with the buttons below, and it
 * recomputes the control's own Height each time it runs.
 */
using System;
using System.Windows.Forms;
using Norlania.GUI;
using ZenvaVex.Forms;

namespace ZenvaVex.Controls
{
    /// <summary>A search text with "Zoeken" and "Wissen": Enter or Zoeken raises Search, Wissen (or searching on nothing) raises Clear.</summary>
    internal class SearchBox : UriosControl
    {
        public class SearchEventArgs : EventArgs
        {
            public SearchEventArgs(string searchString) { SearchString = searchString; }

            public string SearchString { get; }
        }

        private readonly FlatTextBox _textSearch;
        private readonly Button _buttonSearch, _buttonClear;
        private ButtonsPosition _buttonsPosition = ButtonsPosition.ButtonsPositionRight;

        public event EventHandler<SearchEventArgs> Search;
        public event EventHandler Clear;

        public SearchBox()
        {
            _textSearch = GuiMethods.CreateTextBox(0, 0);
            _textSearch.KeyDown += (sender, e) =>
            {
                if (e.KeyCode != Keys.Return) return;
                // Suppressing the key press keeps the Return from reaching the text box after the
                // search has run.
                e.SuppressKeyPress = true;
                PerformSearch();
            };
            _buttonSearch = GuiMethods.CreateButton("Zoeken", 0, 0, _x75);
            _buttonSearch.Click += (sender, e) => PerformSearch();
            _buttonClear = GuiMethods.CreateButton("Wissen", 0, 0, _x75);
            _buttonClear.Click += (sender, e) =>
            {
                // Emptying the text first makes PerformSearch raise Clear rather than Search.
                _textSearch.Text = string.Empty;
                PerformSearch();
            };
            Controls.AddRange(new Control[] { _textSearch, _buttonSearch, _buttonClear });
            Height = _textSearch.Height + _y5;
            LayoutControls();
        }

        public ButtonsPosition ButtonsPosition
        {
            get => _buttonsPosition;
            set
            {
                _buttonsPosition = value;
                LayoutControls();
            }
        }

        public string SearchString
        {
            // Trimmed, so text of only spaces counts as empty.
            get => _textSearch.Text.Trim();
            set => _textSearch.Text = value ?? string.Empty;
        }

        /// <summary>Searches on the text as it is now (e.g. again after the list was read anew).</summary>
        public void PerformSearch()
        {
            // e.g. "   " raises Clear, while " abc " raises Search with "abc".
            if (SearchString.Length == 0)
                Clear?.Invoke(this, EventArgs.Empty);
            else
                Search?.Invoke(this, new SearchEventArgs(SearchString));
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutControls();
        }

        private void LayoutControls()
        {
            // Skips calls that come before the constructor has created the buttons.
            if (_buttonClear == null) return;
            if (_buttonsPosition == ButtonsPosition.ButtonsPositionRight)
            {
                // The buttons are placed from the right edge inward, and the field takes what
                // remains but is never less than _x50 wide.
                _buttonClear.SetBounds(ClientSize.Width - _buttonClear.Width, 0, _buttonClear.Width, _textSearch.Height);
                _buttonSearch.SetBounds(_buttonClear.Left - _buttonSearch.Width - _x5, 0, _buttonSearch.Width, _textSearch.Height);
                _textSearch.SetBounds(0, 0, Math.Max(_x50, _buttonSearch.Left - _x5), _textSearch.Height);
                // Setting Height can raise Resize and run this again; the second pass sets the
                // same height, so it stops there.
                Height = _textSearch.Height + _y5;
            }
            else
            {
                // Any other position puts the field at full width with both buttons on a row below
                // it, and Height grows to fit them.
                _textSearch.SetBounds(0, 0, ClientSize.Width, _textSearch.Height);
                _buttonSearch.SetBounds(0, _textSearch.Bottom + _y5, _buttonSearch.Width, _buttonSearch.Height);
                _buttonClear.SetBounds(_buttonSearch.Right + _x5, _buttonSearch.Top, _buttonClear.Width, _buttonClear.Height);
                Height = _buttonSearch.Bottom + _y5;
            }
        }
    }
}
