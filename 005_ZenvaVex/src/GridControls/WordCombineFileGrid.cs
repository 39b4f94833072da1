/*
 * Lists the Word documents in one directory as checkable rows and returns the checked ones as
 * FileInfo objects. Files have no database id, so CreateRow gives each row a new Guid and records
 * it in _dictionary; GetSelectedFiles maps the checked row ids back through that dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Norlania.GUI;

using Norlania.Library.DataTypes;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;




namespace ZenvaVex.GridControls
{
  internal class WordCombineFileGrid : UriosGrid
  {
    #region constants and fields

    private const string DOCX = ".docx";
    private const string TMP_FILE_PREFIX = "~$";

    private readonly int _columnName;

    private readonly string _combineDirectory;

    private Dictionary<Guid, FileInfo> _dictionary;

    #endregion

    #region constructors

    public WordCombineFileGrid(string combineDirectory)
    {
      _combineDirectory = combineDirectory;
      _dictionary = new Dictionary<Guid, FileInfo>();

      base.HeaderBackColor = Global.NeutralColor;
      base.GridStyle = NorlaniaGridStyle.CheckBoxs;

      _columnName = base.AddColumn("Naam", base.DpiAwareX(200));
      _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;

      Requery();
    }

    #endregion

    #region public methods

    public void Requery()
    {
      MainForm.Instance.SetHourglass();
      try
      {
        base.Clear();

        var dirInfo = new DirectoryInfo(_combineDirectory);
        // GetFiles throws if the directory does not exist; the finally block still releases the
        // hourglass.
        foreach (var file in dirInfo.GetFiles())
        {
          // Only .docx files count, in any letter case; names starting with ~$ are skipped, such
          // as the owner files Word creates beside open documents.
          if (file.Extension.Equals(DOCX, StringComparison.OrdinalIgnoreCase) && !file.Name.StartsWith(TMP_FILE_PREFIX, StringComparison.OrdinalIgnoreCase))
          {
            base.AddRow(CreateRow(file));
          }
        }
      }
      finally
      {
        MainForm.Instance.ReleaseHourglass();
      }
    }

    #endregion

    #region private methods

    private NorlaniaGridRow CreateRow(FileInfo file)
    {
      var row = base.NewRow();
      // Guid.NewGuid gives every row its own id, so the dictionary Add below does not collide.
      row.Id = Guid.NewGuid();
      row.SetValue(_columnName, file.Name);
      _dictionary.Add(row.Id, file);

      return row;
    }

    public List<FileInfo> GetSelectedFiles()
    {
      var listOfFiles = new List<FileInfo>();
      var checkedRowIds = base.GetCheckedRowIds();
      foreach (var checkedRowId in checkedRowIds)
        if (_dictionary.TryGetValue(checkedRowId, out FileInfo fileInfo))
          listOfFiles.Add(fileInfo);

      // The result is ordered by file name, not by grid order, e.g. checking b.docx and then
      // a.docx returns a.docx first.
      return listOfFiles.OrderBy(order => order.Name).ToList();
    }

    protected override string GenerateHeadLine(ExportEventArgs e)
    {
      return null;
    }

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
    {
      return null;
    }
    #endregion
  }
}
