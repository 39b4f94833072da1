/*
 * Lists every case with its number, name and documents folder, with path shortening turned on for
 * the folder column. The constructor only builds the columns and sets an ascending sort on the
 * number column. Rows appear once Requery is called, which clears the grid and reloads all cases.
 * Headline and total row are null, so exports and prints carry neither.
 */
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
    /// <summary>
    /// Grid to view Cases by their DocumentsFolder.
    /// </summary>
    public class CaseDocumentFolderGrid :  UriosGrid
    {
        #region constructors

        public CaseDocumentFolderGrid()
        {
            Name = "CaseDocumentFolderGrid";
            HeaderBackColor = Global.CaseDarkColor;
            _columnCaseNumber = AddColumn("Nummer");
            _columns[_columnCaseNumber].WidthType = NorlaniaGridColumn.ColumnWidthType.Short;
            _columnCaseName = AddColumn("Dossiernaam");
            _columns[_columnCaseName].WidthType = NorlaniaGridColumn.ColumnWidthType.Long;
            _columnDocumentsFolder = AddColumn("Map");
            _columns[_columnDocumentsFolder].WidthType = NorlaniaGridColumn.ColumnWidthType.Long;
            // Folder paths in this column are shown shortened by the base grid.
            _columns[_columnDocumentsFolder].PathShortening = true;
            Sort(0, true);
        }

        #endregion
        #region Properties

        private readonly int _columnCaseNumber;
        private readonly int _columnCaseName;
        private readonly int _columnDocumentsFolder;

        #endregion

        public void Requery()
        {
            // Clearing first means each call replaces the rows instead of appending to them.
            Clear();

            CaseList cases = new CaseList();
            cases.ReadAll();

            foreach (Case c in cases)
            {
                AddRow(CreateRow(c));
            }
        }


        private NorlaniaGridRow CreateRow(Case c)
        {
            NorlaniaGridRow row = NewRow();
            // The row Id is the case Id, so a selected row can be traced back to its case.
            row.Id = c.Id;
            row.SetValue(_columnCaseNumber, c.Number);
            row.SetValue(_columnCaseName, c.Name);
            row.SetValue(_columnDocumentsFolder, c.DocumentsFolder);

            return row;
        }

        #region Methods overrides

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
        {
            return null;
        }

        #endregion

    }
}
