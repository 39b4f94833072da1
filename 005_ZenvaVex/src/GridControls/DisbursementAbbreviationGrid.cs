/*
 * Lists disbursement abbreviations as code and description rows, and reloads the list when built
 * and whenever the shared change listener reports a change to them. Each reload also rebuilds a
 * dictionary keyed by the lowercased code. The two lookup methods answer from that dictionary
 * rather than from the grid rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
    internal class DisbursementAbbreviationGrid : UriosGrid, IAbbreviationGrid
    {
        private readonly int _columnAbbreviation;
        private readonly int _columnDescription;
        /// <summary>
        /// Keyed by lowercased code so lookups ignore case; rebuilt on every Requery.
        /// </summary>
        private Dictionary<string, DisbursementAbbreviation> _dictionary;

        public DisbursementAbbreviationGrid()
        {
            HeaderBackColor = Global.DisbursementColor;
            Name = "DisbursementAbbreviationGrid";
            _columnAbbreviation = AddColumn("Afk.", DpiAwareX(50));
            _columns[_columnAbbreviation].WidthType = NorlaniaGridColumn.ColumnWidthType.Fitted;
            _columnDescription = AddColumn("Omschrijving", DpiAwareX(150));
            _columns[_columnDescription].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
            // The handler is kept in a variable so the same delegate can be removed on Disposed;
            // otherwise the singleton listener would keep a reference to the disposed grid and
            // keep requerying it.
            DataChangedEventHandler onChanged = (sender, e) => Requery();
            DataChangedEventListener.Instance.DisbursementAbbreviationChanged += onChanged;
            Disposed += (s, e) => DataChangedEventListener.Instance.DisbursementAbbreviationChanged -= onChanged;
            Requery();
        }

        /// <summary>
        /// Rows and dictionary are cleared and refilled from a full read; the hourglass is released
        /// in finally even if the read throws.
        /// </summary>
        public void Requery()
        {
            MainForm.Instance.SetHourglass();
            try
            {
                Clear();
                DisbursementAbbreviationList disbursements = new DisbursementAbbreviationList();
                disbursements.ReadAll();
                if (_dictionary == null)
                {
                    // Sized to the first result count; later reloads reuse and clear the same
                    // instance.
                    _dictionary = new Dictionary<string, DisbursementAbbreviation>(disbursements.Count);
                }
                _dictionary.Clear();
                foreach (DisbursementAbbreviation dA in disbursements)
                {
                    AddRow(CreateRow(dA));
                    // Codes that differ only in case all get rows, but only the first one is kept
                    // in the dictionary.
                    if (!_dictionary.ContainsKey(dA.Code.ToLower()))
                    {
                        _dictionary.Add(dA.Code.ToLower(), dA);
                    }
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }

        private NorlaniaGridRow CreateRow(DisbursementAbbreviation abbreviation)
        {
            NorlaniaGridRow row = NewRow();
            row.Id = abbreviation.Id;
            row.SetValue(_columnAbbreviation, abbreviation.Code);
            row.SetValue(_columnDescription, abbreviation.Name);
            return row;
        }

        /// <summary>
        /// Matches the code case-insensitively by lowercasing the input, and returns null when
        /// nothing matches.
        /// </summary>
        public IAbbreviation GetAbbreviationObjectByAbbreviation(string abbreviation)
        {
            if (_dictionary == null)
            {
                return null;
            }
            if (_dictionary.TryGetValue(abbreviation.ToLower(), out DisbursementAbbreviation disbursementAbbreviation))
            {
                return disbursementAbbreviation;
            }
            return null;
        }

        public IAbbreviation GetAbbreviationObjectByDescription(string description)
        {
            if (_dictionary == null)
            {
                return null;
            }
            // A linear, case-sensitive exact match on the name over dictionary values, so a
            // duplicate code dropped from the dictionary is never found here.
            return _dictionary.Values.FirstOrDefault(abbr => abbr.Name.Equals(description));
        }

        /// <summary>
        /// This grid has no export headline and no totals row.
        /// </summary>
        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }
    }
}
