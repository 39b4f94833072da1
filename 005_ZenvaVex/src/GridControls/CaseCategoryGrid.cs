/*
 * Lists the case categories, one row per category with code and name, and reloads the whole list
 * when a case category changes. Requery fills the grid and a code-to-category dictionary in one
 * pass. The two lookup methods answer from that dictionary by code or by name. The subscription to
 * the change event is removed when the control is disposed. An export gets neither a headline nor
 * a totals row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.Converters;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.DataAccess.AbstractClasses;

namespace ZenvaVex.GridControls
{
    internal class CaseCategoryGrid : UriosGrid, IAbbreviationGrid
    {
        /// <summary>
        /// Maps each category code to its category. It stays null until the first Requery, so both
        /// lookups return null before that.
        /// </summary>
        private Dictionary<string, CaseCategory> _dictionary;

        private readonly int _columnAbbreviation;
        private readonly int _columnCategoryName;
        
        public CaseCategoryGrid()
        {
            Name = "CaseCategoryGrid";

            HeaderBackColor = Global.NeutralColor;
            
            // The code column keeps a fixed width, and the name column takes the variable width.
            _columnAbbreviation = AddColumn("Afkorting", DpiAwareX(100));
            _columns[_columnAbbreviation].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnCategoryName = AddColumn("Categorienaam", DpiAwareX(150));
            _columns[_columnCategoryName].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;

            DataChangedEventListener.Instance.CaseCategoryChanged += OnCaseCategoryChanged;
            // Detaching on Dispose stops the listener singleton from keeping a disposed grid alive
            // and calling Requery on it.
            Disposed += (s, e) => DataChangedEventListener.Instance.CaseCategoryChanged -= OnCaseCategoryChanged;

            Requery();
        }

        private void OnCaseCategoryChanged(object sender, DataChangedEventArgs e)
        {
            Requery();
        }

        #region IAbbreviationGrid Members

        public void Requery()
        {
            // The hourglass is released in finally, so an exception while loading does not leave
            // the cursor busy.
            MainForm.Instance.SetHourglass();

            try
            {
                Clear();
                if (_dictionary == null)
                {
                    _dictionary = new Dictionary<string, CaseCategory>();
                }
                _dictionary.Clear();

                foreach (var category in CaseLogic.CaseCategories)
                {
                    AddRow(CreateRow(category));
                    // Every category gets a row. When two share a code, the dictionary keeps the
                    // first one, so lookups by code return that one.
                    if (!_dictionary.ContainsKey(category.Code))
                    {
                        _dictionary.Add(category.Code, category);
                    }
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        private NorlaniaGridRow CreateRow(CaseCategory category)
        {
            var result = NewRow();

            result.Id = category.Id;
            result.SetValue(_columnAbbreviation, category.Code);
            result.SetValue(_columnCategoryName, category.Name);

            return result;
        }

        public IAbbreviation GetAbbreviationObjectByAbbreviation(string category)
        {
            if (_dictionary == null)
            {
                return null;
            }

            CaseCategory structure;
            // Lookup is by exact dictionary key. A code that is not found returns null.
            if (_dictionary.TryGetValue(category, out structure))
            {
                return structure;
            }

            return null;
        }

        public IAbbreviation GetAbbreviationObjectByDescription(string description)
        {
            if (_dictionary == null)
            {
                return null;
            }

            // Names are compared with case-sensitive Equals, and the first match in dictionary
            // order wins.
            return _dictionary.Values.FirstOrDefault(abbr => abbr.Name.Equals(description));
        }

        #endregion

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }
    }
}
