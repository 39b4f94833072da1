/*
 * Shows one day's agenda items in an owner-drawn list box, sized so that every item fits.
 * ShowAgendaItems filters and sorts the items and refills the list, and OnDrawItem paints each
 * item as up to three lines of text. A double click passes the selected data model on as the event
 * sender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixmemex.DataModels.AgendaModels;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Controls
{
    /// <summary>
    /// The agenda items of one day, one under the other in the order of their start time (items
    /// without one first): time, description and case; finished items greyed, deadlines in bold.
    /// Double-clicking an item raises AgendaItemDoubleClicked with the item's data model as sender.
    /// </summary>
    internal class DayCalendarControl : UriosControl
    {
        private readonly ListBox _list;

        public event EventHandler AgendaItemDoubleClicked;

        public DayCalendarControl()
        {
            Width = DpiAwareX(160);
            Height = _y100;
            // Each row is three font lines high (time, description, case) plus a small margin, and
            // IntegralHeight is off so the box can take any height.
            _list = new ListBox
            {
                Dock = DockStyle.Fill,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 3 * Font.Height + _y5,
                IntegralHeight = false,
                BorderStyle = BorderStyle.FixedSingle
            };
            _list.DrawItem += OnDrawItem;
            _list.DoubleClick += (sender, e) =>
            {
                // A double click on empty space with nothing selected raises no event.
                if (_list.SelectedItem != null) AgendaItemDoubleClicked?.Invoke(_list.SelectedItem, EventArgs.Empty);
            };
            Controls.Add(_list);
        }

        /// <summary>Also the finished items (otherwise only the open ones).</summary>
        public bool ShowAllItems { get; set; }

        /// <summary>The items shown now.</summary>
        public IList<AgendaDayControlDataModel> Items => _list.Items.Cast<AgendaDayControlDataModel>().ToList();

        public void ShowAgendaItems(IEnumerable<AgendaDayControlDataModel> items)
        {
            _list.BeginUpdate();
            _list.Items.Clear();
            // Finished items are left out unless ShowAllItems is set; false sorts before true, so
            // items without a start time come first, and the rest follow in start time order.
            foreach (var item in items.Where(item => ShowAllItems || !item.AgendaIsFinished)
                                      .OrderBy(item => item.HasStartTime).ThenBy(item => item.StartDateTime))
                _list.Items.Add(item);
            _list.EndUpdate();
            // The control grows to fit all rows, but is never lower than _y100.
            Height = Math.Max(_y100, _list.Items.Count * _list.ItemHeight + _y5);
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // A negative index comes with an empty list, and then only the background is drawn.
            if (e.Index < 0) return;
            var item = (AgendaDayControlDataModel)_list.Items[e.Index];
            string time = item.HasStartTime ? DateTools.ToTime(item.StartDateTime) : string.Empty;
            // The duration follows the time in parentheses; without a start time only the
            // parenthesised duration is shown.
            if (item.ExpectedDuration > 0) time += (time.Length > 0 ? " " : string.Empty) + "(" + item.ExpectedDuration.FormatDuration() + ")";
            // Empty parts are skipped, so an item without a case takes two lines instead of three.
            string text = string.Join(Environment.NewLine, new[] { time, item.Description, item.CaseNameAndNumber }.Where(s => !string.IsNullOrEmpty(s)));
            // Selected items use the highlight text colour; otherwise finished items are grey and
            // open items use the control's fore colour.
            Color color = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : item.AgendaIsFinished ? Color.Gray : ForeColor;
            // A new font is made and disposed for each item drawn, bold for deadlines.
            using (var font = new Font(e.Font, item.Type == AgendaType.Deadline ? FontStyle.Bold : FontStyle.Regular))
                TextRenderer.DrawText(e.Graphics, text, font, e.Bounds, color, TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
        }
    }
}
