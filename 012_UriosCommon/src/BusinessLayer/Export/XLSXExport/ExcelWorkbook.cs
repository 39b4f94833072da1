using System;
using System.IO;
using ClosedXML.Excel;

namespace UriosCommon.BusinessLayer.Export.XLSXExport
{
    /// <summary>
    /// One worksheet written cell by cell and saved as an .xlsx file. Rows and columns count from 0;
    /// text stays text (also "00123"), numbers and dates are written as such.
    /// </summary>
    public class ExcelWorkbook
    {
        public const string DateFormat = "dd-mm-yyyy";

        private readonly XLWorkbook _workbook = new XLWorkbook();
        private readonly IXLWorksheet _sheet;

        public ExcelWorkbook(string sheetName = "Blad1")
        {
            _sheet = _workbook.Worksheets.Add(sheetName);
        }

        public IXLCell Cell(int row, int column) => _sheet.Cell(row + 1, column + 1);

        public IXLColumn Column(int column) => _sheet.Column(column + 1);

        public void WriteCell(int row, int column, string value)
        {
            Cell(row, column).SetValue(value ?? string.Empty);
        }

        public void WriteCell(int row, int column, double value)
        {
            Cell(row, column).SetValue(value);
        }

        public void WriteCell(int row, int column, decimal value)
        {
            Cell(row, column).SetValue(value);
        }

        public void WriteCell(int row, int column, DateTime value)
        {
            IXLCell cell = Cell(row, column);
            cell.SetValue(value);
            cell.Style.DateFormat.Format = DateFormat;
        }

        public void AdjustColumnWidthsToContent()
        {
            _sheet.ColumnsUsed().AdjustToContents();
        }

        public void Save(string fileName, bool fileNameUpdate)
        {
            Save(ref fileName, fileNameUpdate);
        }

        /// <summary>Writes the file; with fileNameUpdate a name without the .xlsx extension gets it, and fileName tells the name used.</summary>
        public void Save(ref string fileName, bool fileNameUpdate)
        {
            if (fileNameUpdate && !string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
                fileName += ".xlsx";
            _workbook.SaveAs(fileName);
        }
    }
}
