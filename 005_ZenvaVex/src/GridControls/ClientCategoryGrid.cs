/*
 * Lists the client categories, with code and name, and rebuilds the list whenever a client
 * category changes. Each Requery fills the grid and a code-keyed dictionary together.
 * GetAbbreviationObjectByAbbreviation and GetAbbreviationObjectByDescription look up categories in
 * that dictionary. The change subscription ends when the control is disposed. Exports add no
 * headline and no totals row.
 */
using System.Collections.Generic;
using System.Linq;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using Norlania.DataAccess.AbstractClasses;

namespace ZenvaVex.GridControls
{
    internal class ClientCategoryGrid : UriosGrid, IAbbreviationGrid
    {
        /// <summary>
        /// This is null until Requery first runs, and both lookups return null while it is.
        /// </summary>
        private Dictionary<string, ClientCategory> _dictionary;

        private readonly int _columnAbbreviation;
        private readonly int _columnCategoryName;

        public ClientCategoryGrid()
        {
            Name = "ClientCategoryGrid";

            HeaderBackColor = Global.NeutralColor;

            _columnAbbreviation = AddColumn("Afkorting", DpiAwareX(100));
            _columns[_columnAbbreviation].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

            _columnCategoryName = AddColumn("Categorienaam", DpiAwareX(150));
            _columns[_columnCategoryName].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;

            // The handler reloads everything rather than updating a single row. The Disposed
            // lambda undoes the subscription.
            DataChangedEventListener.Instance.ClientCategoryChanged += OnClientCategoryChanged;
            Disposed += (s, e) => DataChangedEventListener.Instance.ClientCategoryChanged -= OnClientCategoryChanged;

            Requery();
        }

        private void OnClientCategoryChanged(object sender, DataChangedEventArgs e)
        {
            Requery();
        }

        #region IAbbreviationGrid Members

        public void Requery()
        {
            // The finally block releases the hourglass even when reading
            // ClientLogic.ClientCategories throws.
            MainForm.Instance.SetHourglass();

            try
            {
                Clear();
                if (_dictionary == null)
                {
                    _dictionary = new Dictionary<string, ClientCategory>();
                }
                _dictionary.Clear();

                foreach (var category in ClientLogic.ClientCategories)
                {
                    AddRow(CreateRow(category));
                    // Rows are added for every category, but for a duplicate code only the first
                    // category goes into the dictionary.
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

        private NorlaniaGridRow CreateRow(ClientCategory category)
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

            ClientCategory structure;
            // A code that is not in the dictionary gives null rather than an exception.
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

            // A category matches only when its Name equals the description exactly, including
            // case. The first match is returned.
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
