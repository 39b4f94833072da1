/*
 * Lists all tags with their code, name, a colour label and an X for each kind of record the tag is
 * available for, and also serves as an IAbbreviationGrid lookup for tags. Requery rebuilds the
 * rows and, in the same pass, a dictionary keyed on lower-cased tag name that the two lookup
 * methods read. The grid reloads itself when the shared listener raises TagChanged and drops that
 * handler when disposed, so the lookup dictionary follows the stored tags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
    class TagGrid : UriosGrid, IAbbreviationGrid
    {
        #region Public Constructors

        public TagGrid()
        {
            Name = "TagGrid";
            HeaderBackColor = Global.NeutralColor;
            // One DPI-scaled width is shared by the colour column and the first five availability
            // columns; the reminder and deadline columns use _x50 instead.
            var columnColorWidth = DpiAwareX(40);

            _columnCode = AddColumn("Code");
            _columns[_columnCode].WidthType = NorlaniaGridColumn.ColumnWidthType.Proportional;

            _columnName = AddColumn("Naam", _x200);
            _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Stretched;

            _columnColor = AddColumn("Kleur", columnColorWidth);
            _columns[_columnColor].WidthType = NorlaniaGridColumn.ColumnWidthType.Stretched;

            _columnRelation = AddColumn("Rel.", columnColorWidth);
            _columns[_columnRelation].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnCase = AddColumn("Dos.", columnColorWidth);
            _columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnActivity = AddColumn("Tijd", columnColorWidth);
            _columns[_columnActivity].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnDisbursement = AddColumn("Ver.", columnColorWidth);
            _columns[_columnDisbursement].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnInvoice = AddColumn("Decl.", columnColorWidth);
            _columns[_columnInvoice].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnReminder = AddColumn("Her.", _x50);
            _columns[_columnReminder].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnDeadline = AddColumn("Ag.", _x50);
            _columns[_columnDeadline].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            DataChangedEventListener.Instance.TagChanged += OnTagChanged;
            Disposed += (sender, e) => DataChangedEventListener.Instance.TagChanged -= OnTagChanged;

            Requery();
        }

        #endregion Public Constructors

        #region Public Methods

        public void Requery()
        {
            MainForm.Instance.SetHourglass();
            try
            {
                Clear();
                TagList lst = new TagList();
                lst.ReadAll();
                // The dictionary is created once, sized to the tag count of the first read, and
                // cleared on every later call, so lookups see only tags from the latest read.
                if (_dictionary == null) _dictionary = new Dictionary<string, Tag>(lst.Count);
                _dictionary.Clear();
                foreach (Tag tag in lst)
                {
                    AddRow(CreateRow(tag));
                    // Keys are lower-cased, so "Urgent" and "urgent" collide: both get a row, but
                    // only the first one read enters the dictionary.
                    if (!_dictionary.ContainsKey(tag.Name.ToLower()))
                    {
                        _dictionary.Add(tag.Name.ToLower(), tag); // case insensitive
                    }
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void OnTagChanged(object sender, EventArgs e)
        {
            Requery();
        }

        private NorlaniaGridRow CreateRow(Tag tag)
        {
            var row = NewRow();

            row.Id = tag.Id;

            row.SetValue(_columnCode, tag.Code);

            row.SetValue(_columnName, tag.Name);

            row.SetValue(_columnColor, GetColorName(tag.Color), Color.FromArgb(tag.Color));

            row.SetValue(_columnRelation, tag.AvailableForRelations ? IS_AVAILABLE : string.Empty);

            row.SetValue(_columnCase, tag.AvailableForCases ? IS_AVAILABLE : string.Empty);

            row.SetValue(_columnActivity, tag.AvailableForActivities ? IS_AVAILABLE : string.Empty);

            row.SetValue(_columnDisbursement, tag.AvailableForDisbursements ? IS_AVAILABLE : string.Empty);

            row.SetValue(_columnInvoice, tag.AvailableForInvoices ? IS_AVAILABLE : string.Empty);

            row.SetValue(_columnReminder, tag.AvailableForReminders ? IS_AVAILABLE : string.Empty);

            row.SetValue(_columnDeadline, tag.AvailableForDeadlines ? IS_AVAILABLE : string.Empty);

            return row;
        }

        /// <summary>
        /// Turns a stored ARGB value into label text. Opaque black and the value 0 both read "
        /// (geen kleur)". Otherwise, the first KnownColor in enum order with the same ARGB value
        /// supplies its name, which can be a system colour name. Any other value becomes "#" plus
        /// alpha, red, green and blue as two hex digits each, so 0xFF336699 gives "#FF336699".
        /// Named and hex results are prefixed with the character for code point 9608.
        /// </summary>
        private string GetColorName(int colorABG)
        {
            Color c = Color.FromArgb(colorABG);
            int argb = c.ToArgb();
            if (argb == Color.Black.ToArgb() || c.ToArgb() == 0)
            {
                return "  (geen kleur)";
            }

            foreach (KnownColor kc in Enum.GetValues(typeof(KnownColor)))
            {
                Color c2 = Color.FromKnownColor(kc);
                if (c.ToArgb() == c2.ToArgb())
                {
                    return char.ConvertFromUtf32(9608) + c2.Name;
                }
            }
            return char.ConvertFromUtf32(9608) + "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        #region IAbbreviationGrid Implementation

        /// <summary>
        /// Matches the given text against tag names without regard to case, by lower-casing it the
        /// same way the keys were. Returns null before the dictionary exists or when nothing
        /// matches, and a null name throws on ToLower.
        /// </summary>
        public IAbbreviation GetAbbreviationObjectByAbbreviation(string name)
        {
            if (_dictionary == null)
            {
                return null;
            }

            Tag entityFound;
            if (_dictionary.TryGetValue(name.ToLower(), out entityFound))
            {
                return entityFound;
            }

            return null;
        }

        /// <summary>
        /// Unlike the lookup above, this compares the description to tag names exactly and
        /// case-sensitively, scanning the dictionary values. A tag left out of the dictionary as a
        /// case duplicate is never found here.
        /// </summary>
        public IAbbreviation GetAbbreviationObjectByDescription(string description)
        {
            if (_dictionary == null)
            {
                return null;
            }

            return _dictionary.Values.FirstOrDefault(abbr => abbr.Name.Equals(description));
        }
        #endregion  IAbbreviationGrid Implementation

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        #endregion Private Methods

        #region Private Data Members
        /// <summary>
        /// Marker text written into each availability column whose flag is set; a cleared flag
        /// leaves the cell empty.
        /// </summary>
        private const string IS_AVAILABLE = "X";

        private readonly int _columnCode;
        private readonly int _columnName;
        private readonly int _columnColor;
        private readonly int _columnRelation;
        private readonly int _columnCase;
        private readonly int _columnActivity;
        private readonly int _columnDisbursement;
        private readonly int _columnInvoice;
        private readonly int _columnReminder;
        private readonly int _columnDeadline;

        /// <summary>
        /// Built by Requery and keyed on lower-cased tag name; null only until the first Requery
        /// gets past reading the tags.
        /// </summary>
        private Dictionary<string, Tag> _dictionary;

        #endregion Private Data Members
    }
}
