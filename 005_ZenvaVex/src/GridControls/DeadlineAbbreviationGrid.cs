/*
 * Lists deadline abbreviations with their description and default type, and lets callers look them
 * up by code or description through IAbbreviationGrid. Requery reloads every row from the database
 * and rebuilds a dictionary keyed by lower-cased code, which both lookup methods read. The
 * constructor runs Requery once, sorts on the abbreviation column, and reruns Requery whenever
 * abbreviations change until the grid is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;

using ZenvaVex.Forms;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;




namespace ZenvaVex.GridControls
{
  internal class DeadlineAbbreviationGrid : UriosGrid, IAbbreviationGrid
  {
    #region constructors

    /// <summary>
    /// Initializes a new instance of <see cref="DeadlineAbbreviationGrid"/>.
    /// </summary>
    public DeadlineAbbreviationGrid()
    {
      base.HeaderBackColor = Global.DeadlineColor;
      this.Name = "DeadlineAbbreviationGrid";

      _columnAbbreviation = base.AddColumn("Afk.");
      _columns[_columnAbbreviation].WidthType = NorlaniaGridColumn.ColumnWidthType.Border;
      _columnDescription = base.AddColumn("Omschrijving");
      _columns[_columnDescription].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;
      var defaultTypeColumn = new NorlaniaGridColumn("Soort", base.DpiAwareX(70));
      _columnDefaultType = base.AddColumn(defaultTypeColumn);

      // The handler is kept in a local so the Disposed lambda removes this same delegate instance;
      // a new anonymous method would not match it.
      DataChangedEventHandler onChanged = delegate(object sender, DataChangedEventArgs e) { Requery(); };
      DataChangedEventListener.Instance.DeadlineAbbreviationChanged += onChanged;
      Disposed += (s, e) => DataChangedEventListener.Instance.DeadlineAbbreviationChanged -= onChanged;

      Requery();

      base.Sort(0, true);
    }

    #endregion

    #region public methods

    public void Requery()
    {
      // The hourglass is released in finally, so a failed read does not leave it showing.
      MainForm.Instance.SetHourglass();
      try
      {
        base.Clear();

        var list = new DeadlineAbbreviationList();
        list.ReadAll();
        if (_dictionary == null)
          _dictionary = new Dictionary<string, IAbbreviation>(list.Count);
        _dictionary.Clear();
        foreach (var abbreviation in list)
        {
          base.AddRow(CreateRow(abbreviation));
          // Every abbreviation gets a row, but only the first with a given code enters the
          // dictionary: codes "AB" and "ab" both map to key "ab", and the later one is skipped
          // rather than throwing.
          if (!_dictionary.ContainsKey(abbreviation.Code.ToLower()))
            _dictionary.Add(abbreviation.Code.ToLower(), abbreviation);
        }
      }
      finally
      {
        MainForm.Instance.ReleaseHourglass();
      }
    }
    #endregion

    #region private methods

    private NorlaniaGridRow CreateRow(IAbbreviation abbreviation)
    {
      var row = base.NewRow();
      row.Id = abbreviation.Id;
      row.SetValue(_columnAbbreviation, abbreviation.Code);
      row.SetValue(_columnDescription, abbreviation.Name);
      // The cast requires each item from DeadlineAbbreviationList to be a DeadlineAbbreviation,
      // whose DefaultType fills the Soort column.
      row.SetValue(_columnDefaultType, DeadlineEnums.DeadlineTypeToString(((DeadlineAbbreviation)abbreviation).DefaultType));

      return row;
    }

    #region IAbbreviationGrid Members

    public IAbbreviation GetAbbreviationObjectByAbbreviation(string abbreviation)
    {
      if (_dictionary == null)
        return null;

      // Lower-casing the argument makes the lookup case-insensitive, matching the keys built in
      // Requery; null comes back before the first Requery or when no code matches.
      var result = _dictionary.TryGetValue(abbreviation.ToLower(), out IAbbreviation abbr);

      if (result)
        return abbr;

      return null;
    }

    public IAbbreviation GetAbbreviationObjectByDescription(string description)
    {
      // Unlike the code lookup, this compares Name exactly, letter case included, and returns the
      // first match or null.
      return _dictionary?.Values.FirstOrDefault(abbr => abbr.Name.Equals(description));
    }

    #endregion

    protected override string GenerateHeadLine(ExportEventArgs e)
    {
      return null;
    }

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
    {
      return null;
    }
    #endregion

    #region private fields

    private readonly int _columnAbbreviation;
    private readonly int _columnDescription;
    private readonly int _columnDefaultType;
    private Dictionary<string, IAbbreviation> _dictionary;
    #endregion
  }
}
