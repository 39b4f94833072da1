/*
 * A small tool window that reads the cases of one phase once, when it is built, then narrows a
 * sorted list as the user types and returns the chosen case's id in CaseId. Typing refills the
 * list through FillList, and Up and Down move the selection while the text box has focus. Enter or
 * a double click runs Take, which sets CaseId and DialogResult.OK before closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using ZenvaVex.Forms;

namespace ZenvaVex.Controls
{
    /// <summary>
    /// A small window to pick one case by typing part of its name or number; Enter or a double
    /// click takes the case, Escape closes without one (CaseId stays Guid.Empty).
    /// </summary>
    internal class SelectCaseMiniForm : UriosForm
    {
        private readonly FlatTextBox _textSearch;
        private readonly ListBox _listCases;
        private readonly Dictionary<Guid, string> _cases;

        public SelectCaseMiniForm(CasePhase phase = CasePhase.Any)
        {
            Text = "Kies een dossier";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            // Lets the form see Enter, Escape and the arrow keys before the text box does, so they
            // work while typing.
            KeyPreview = true;
            ClientSize = new Size(_x300, DpiAwareY(200));

            var cases = new CaseList();
            cases.ReadList(new CaseFilter { CasePhase = phase });
            // Read only here; typing filters this dictionary, so cases added while the form is
            // open are not shown.
            _cases = cases.GetCoupleDataDictionary();

            _textSearch = GuiMethods.CreateTextBox(_x5, _y5, ClientSize.Width - _x10);
            _textSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _textSearch.TextChanged += (sender, e) => FillList();
            _listCases = new ListBox
            {
                Left = _x5,
                Top = _textSearch.Bottom + _y5,
                Width = ClientSize.Width - _x10,
                Height = ClientSize.Height - _textSearch.Bottom - _y10,
                Anchor = UriosControl.AllAnchorStyles(),
                DisplayMember = "Value"
            };
            _listCases.DoubleClick += (sender, e) => Take();
            Controls.Add(_textSearch);
            Controls.Add(_listCases);
            FillList();
        }

        /// <summary>The case picked; Guid.Empty when the form was closed without one.</summary>
        public Guid CaseId { get; private set; }

        private void FillList()
        {
            string text = _textSearch.Text.Trim();
            _listCases.BeginUpdate();
            _listCases.Items.Clear();
            // Case-insensitive substring match; an empty text matches every case, since IndexOf of
            // an empty string returns 0.
            foreach (var pair in _cases.Where(c => c.Value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0).OrderBy(c => c.Value))
                _listCases.Items.Add(pair);
            // Selecting the first match lets Enter take it without touching the list.
            if (_listCases.Items.Count > 0) _listCases.SelectedIndex = 0;
            _listCases.EndUpdate();
        }

        private void Take()
        {
            // Does nothing when no item is selected, e.g. when nothing matches.
            if (!(_listCases.SelectedItem is KeyValuePair<Guid, string> pair)) return;
            CaseId = pair.Key;
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Return) Take();
            else if (e.KeyCode == Keys.Escape) Close();
            else if (e.KeyCode == Keys.Down && _listCases.SelectedIndex < _listCases.Items.Count - 1 && _textSearch.Focused) _listCases.SelectedIndex++;
            else if (e.KeyCode == Keys.Up && _listCases.SelectedIndex > 0 && _textSearch.Focused) _listCases.SelectedIndex--;
        }
    }
}
