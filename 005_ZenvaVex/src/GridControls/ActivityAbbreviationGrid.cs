/*
 * Shows every activity abbreviation in a grid with code, description and default factor columns,
 * and keeps a dictionary keyed by lowercased code so callers can map typed text back to the
 * entity. The constructor builds the columns, subscribes to the shared data-change listener so any
 * activity abbreviation change reruns Requery, and removes that handler on Dispose. It then loads
 * and sorts. Requery rebuilds the rows and the dictionary together from one full read, so both
 * lookup methods answer from the most recent load and return null while no dictionary exists.
 */
using System.Collections.Generic;
using System.Linq;
using Norlania.GUI;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
    public class ActivityAbbreviationGrid : UriosGrid, IAbbreviationGrid
    {
        #region constructors

        public ActivityAbbreviationGrid()
        {
            HeaderBackColor = Global.ActivityColor;
            Name = "ActivityAbbreviationGrid";
            _columnAbbreviation = AddColumn("Afk.");
            _columns[_columnAbbreviation].WidthType = NorlaniaGridColumn.ColumnWidthType.Short;
            _columnDescription = AddColumn("Omschrijving");
            _columns[_columnDescription].WidthType = NorlaniaGridColumn.ColumnWidthType.Long;

            // The factor column is built by hand so it can be right aligned and use the numeric
            // string comparer, which makes factor text sort by value; UriosGrid's Excel export
            // also writes cells of such columns as numbers.
            var defaultFactorColumnSettings = new NorlaniaGridColumn("Factor", _x50);
            defaultFactorColumnSettings.AlignLeft = false;
            defaultFactorColumnSettings.Comparer = NumericStringComparer.Instance;
            _columnDefaultFactor = AddColumn(defaultFactorColumnSettings);

            UriosCommon.BusinessLayer.DataChangedEventListener.Instance.ActivityAbbreviationChanged += OnActivityAbbreviationChanged;
            // Removing the handler on Dispose stops the singleton listener from keeping this grid
            // referenced and calling Requery on a disposed control.
            Disposed += (s, e) => UriosCommon.BusinessLayer.DataChangedEventListener.Instance.ActivityAbbreviationChanged -= OnActivityAbbreviationChanged;

            Requery();
            // Column 0 is the abbreviation column, so the initial order is by code, ascending.
            Sort(0, true);
        }

        #endregion
        #region Properties

        private readonly int _columnAbbreviation;
        private readonly int _columnDescription;
        private readonly int _columnDefaultFactor;
        private Dictionary<string, ActivityAbbreviation> _dictionary;

        #endregion

        private void OnActivityAbbreviationChanged(object sender, object e)
        {
            Requery();
        }

        public void Requery()
        {

            // The hourglass is released in the finally block, so a failing read does not leave the
            // cursor busy.
            MainForm.Instance.SetHourglass();
            try
            {
                Clear();

                ActivityAbbreviationList abbreviations = new ActivityAbbreviationList();
                abbreviations.ReadAll();

                // The dictionary is created once, sized from the first read, and is only cleared
                // and refilled on later calls.
                if (_dictionary == null)
                {
                    _dictionary = new Dictionary<string, ActivityAbbreviation>(abbreviations.Count);
                }

                _dictionary.Clear();

                foreach (ActivityAbbreviation kostensoort in abbreviations)
                {
                    AddRow(CreateRow(kostensoort));

                    // Keys are lowercased codes. If two abbreviations differ only in case, such as
                    // "Ab" and "AB", both get a row, but only the first one read is kept for
                    // lookup.
                    if (!_dictionary.ContainsKey(kostensoort.Code.ToLower()))
                    {
                        _dictionary.Add(kostensoort.Code.ToLower(), kostensoort);
                    }
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        /// <summary>
        /// Maakt een rij.
        /// </summary>
        /// <param name="abbreviation">Het object waaruit moet worden geladen.</param>
        /// <returns>De aangemaakte rij.</returns>
        private NorlaniaGridRow CreateRow(ActivityAbbreviation abbreviation)
        {
            NorlaniaGridRow row = NewRow();
            row.Id = abbreviation.Id;
            row.SetValue(_columnAbbreviation, abbreviation.Code);
            row.SetValue(_columnDescription, abbreviation.Name);
            row.SetValue(_columnDefaultFactor, NorlaniaToStringConverter.FactorToString(abbreviation.DefaultFactor));

            return row;
        }

        public IAbbreviation GetAbbreviationObjectByAbbreviation(string abbreviation)
        {
            if (_dictionary == null)
            {
                return null;
            }

            // The argument is lowercased before lookup, so "AB" finds the entry stored under "ab".
            // A null argument throws here.
            if (_dictionary.TryGetValue(abbreviation.ToLower(), out ActivityAbbreviation activity))
            {
                return activity;
            }
            return null;
        }

        /// <summary>
        /// Scans the dictionary values in order and returns the first one whose name matches
        /// exactly. Entries that were skipped as duplicate codes are never found here.
        /// </summary>
        public IAbbreviation GetAbbreviationObjectByDescription(string description)
        {
            if (_dictionary == null)
            {
                return null;
            }

            // omschrijving hoofdlettergevoelig.
            return _dictionary.Values.FirstOrDefault(abbr => abbr.Name.Equals(description));
        }

        /// <summary>
        /// Returning null means exports and prints of this grid get no extra headline.
        /// </summary>
        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Returning null means exports and prints of this grid get no total row.
        /// </summary>
        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }
    }
}
