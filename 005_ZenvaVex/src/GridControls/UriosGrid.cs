/*
 * Abstract base for the application's grids. It stores sort order and column visibility in
 * Configuration under keys built from the control Name, and wires print, PDF and Excel export to
 * the base grid's events. Subclasses must set a distinct Name before those keys are read, and they
 * implement GenerateHeadLine and GenerateTotalRow, which every export and print consults; null
 * means none. AddExtraFieldColumn records extra-field column indexes in order, and
 * AddExtraFieldToRow fills them by position, so both must receive the extra fields in the same
 * sequence. IsUpdateRun compares a filter's where string with the one from the previous call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using ZenvaVex.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Export.XLSXExport;
using UriosCommon.Converters;

namespace ZenvaVex.GridControls
{
    public abstract class UriosGrid : NorlaniaGrid
    {
        #region constructors

        public UriosGrid()
        {
            _columnList = new List<int>();

            PrintClicked += OnPrintClicked;
            ExportToPdfClicked += OnExportToPdfClicked;
            ExportToExcelClicked += OnExportToExcelClicked;
        }
        #endregion

        #region Properties

        // Laatste keer dat de grid is geïnitialiseerd.
        protected DateTime _lastQueryTime = new DateTime(0);
        /// <summary>
        /// Indexes of the extra-field columns in the order they were added. AddExtraFieldToRow
        /// pairs them by position with the extra fields it is given.
        /// </summary>
        private List<int> _columnList;
        /// <summary>
        /// Null until IsUpdateRun first runs. After that it holds the previous filter's where
        /// string, or an empty string when the previous call had no filter.
        /// </summary>
        private string _lastWhereClause;

        /// <summary>
        /// Naam van de ticket gebruikt voor de configuratie opslag.
        /// </summary>
        public string ConfigurationSortingKey
        {
            // Throws while Name is empty or one of the two generic class names, so that different
            // grids cannot share one stored setting. For example, Name "CaseDocumentFolderGrid"
            // gives "CaseDocumentFolderGridSortOrder".
            get
            {
                if (string.IsNullOrEmpty(Name) || Name.Equals("NorlaniaGrid") || Name.Equals("UriosGrid"))
                {
                    throw new InvalidOperationException("Name should have been set.");
                }

                return Name + "SortOrder";
            }
        }

        /// <summary>
        /// Naam van de ticket gebruikt voor de configuratie opslag.
        /// </summary>
        public string ConfigurationVisibilityKey
        {
            // The same Name rule as the sorting key, with the suffix "VisibleColumns".
            get
            {
                if (string.IsNullOrEmpty(Name) || Name.Equals("NorlaniaGrid") || Name.Equals("UriosGrid"))
                {
                    throw new InvalidOperationException("Name should have been set.");
                }

                return Name + "VisibleColumns";
            }
        }
        #endregion 

        /// <summary>
        /// Returning null leaves the total row out of the Excel, PDF and print output.
        /// </summary>
        protected abstract NorlaniaGridRow GenerateTotalRow(ExportEventArgs e);

        protected abstract string GenerateHeadLine(ExportEventArgs e);

        /// <summary>
        /// Reads the stored "column,ascending[,field]" text. For example, "2,False,1" sorts column
        /// 2 descending on field 1; a two-part value leaves _sortedField unchanged. Any parse
        /// error, and the Name exception from the key, is swallowed before base.Sort runs, so the
        /// grid is left as it was.
        /// </summary>
        public override void Sort()
        {
            try
            {
                // Sorting uit opgeslagen configuratie ophalen...
                string sortOrder = Configuration.Instance.GetSettingAsString(ConfigurationSortingKey, DEF_SORT_ORDER);
                string[] parts = sortOrder.Split(',');
                _sortedColumn = Int32.Parse(parts[0]);
                _sortAscending = Boolean.Parse(parts[1]);

                if (parts.Length > 2)
                {
                    _sortedField = Int32.Parse(parts[2]);
                }

                // .... en sorteren
                base.Sort();
            }
            catch
            {
                // trap any converting errors
            }
        }

        /// <summary>
        /// Writes the same three-part, comma-separated format that Sort parses back.
        /// </summary>
        protected override void SaveSortOrder(int column, bool ascending, int field)
        {
            // Sorting opslaan...
            string sortOrder = string.Format("{0},{1},{2}", column, ascending, field);
            Configuration.Instance.SetLocalSetting(ConfigurationSortingKey, sortOrder);
        }

        public override void SaveColumnsVisibility()
        {
            Configuration.Instance.SetLocalSetting(ConfigurationVisibilityKey, GetColumnsVisibility());
            base.SaveColumnsVisibility();
        }

        /// <summary>
        /// When nothing is stored, an empty string is passed on, and LoadColumnsVisibility decides
        /// what that means.
        /// </summary>
        protected override void SetColumnsVisibility()
        {
            string columnsVisibility = Configuration.Instance.GetSettingAsString(ConfigurationVisibilityKey, String.Empty);
            LoadColumnsVisibility(columnsVisibility);
        }

        #region EventHandlers

        /// <summary>
        /// Returns early when there are no showable rows, when the dialog is cancelled, or when the
        /// file name is invalid or the file is in use. Only visible columns are written: headers go
        /// in row 0, data starts at row 1, and the optional total row goes directly below the data.
        /// </summary>
        private void OnExportToExcelClicked(object sender, ExportEventArgs e)
        {
            if (_showableRows.Count == 0)
            {
                return;
            }

            List<NorlaniaGridRow> rowsToExport;
            if (e.SelectedRowsOnly)
            {
                rowsToExport = GetSelectedRows();
            }
            else
            {
                rowsToExport = _showableRows;
            }

            var (result, fileName) = Tools.GetFileNameFromSaveFileDialog(this, "Microsoft Excel (*.xlsx) | *.xlsx");
            if (!result)
            {
                return;
            }

            if (!PathTools.ValidFileNameAndFileNotInUse(fileName))
            {
                return;
            }

            // The wait cursor and the progress window are both undone in the finally block, even
            // when writing fails.
            Form form = FindForm();
            form.Cursor = Cursors.WaitCursor;

            OnTopProgressMessage progressMessage = new OnTopProgressMessage() { Text = "Bezig met genereren van Excel-bestand . . ." };
            progressMessage.Show();
            // DoEvents lets the progress window paint before the blocking workbook work starts.
            Application.DoEvents();
            bool openFile = false;
            try
            {
                ExcelWorkbook workbook = new ExcelWorkbook();
                int column = 0;
                Dictionary<int, List<string>> maxWidthColumnFields = new Dictionary<int, List<string>>();
                for (int i = 0; i < _columns.Count; i++)
                {
                    maxWidthColumnFields.Add(i, new List<string>() { _columns[i].Name });
                }

                foreach (NorlaniaGridRow row in rowsToExport)
                {
                    int rowIndex = 0;
                    foreach (string val in row.GetAllValues())
                    {
                        maxWidthColumnFields[rowIndex].Add(val);
                        rowIndex++;
                    }
                }

                // The separate column counter advances only for visible columns, so the Excel
                // columns stay contiguous when grid columns are hidden.
                for (int i = 0; i < _columns.Count; i++)
                {
                    if (_columns[i].Visible)
                    {
                        string name = _columns[i].Name;
                        workbook.WriteCell(0, column, name);
                        column++;
                    }
                }

                for (int row = 0; row < rowsToExport.Count; row++)
                {
                    int rowIndex = row + 1;
                    column = 0;
                    for (int i = 0; i < rowsToExport[row].GetAllValues().Length; i++)
                    {
                        if (_columns[i].Visible)
                        {
                            string value = rowsToExport[row].GetAllValues()[i];

                            // Numeric-comparer columns are parsed with Dutch culture after
                            // whitespace is stripped. For example, "1.234,50" becomes 1234.5 and
                            // is written as a number; text that does not parse is written
                            // unchanged.
                            if (_columns[i].Comparer == NumericStringComparer.Instance)
                            {
                                if (Double.TryParse(StringTools.StripWhitespaces(value), System.Globalization.NumberStyles.Number, LanguageTools.Instance.GetCulture(Language.Dutch), out double doubleVal))
                                {
                                    workbook.WriteCell(rowIndex, column, doubleVal);
                                }
                                else
                                {
                                    workbook.WriteCell(rowIndex, column, value);
                                }
                            }
                            else if (_columns[i].Comparer == DateStringComparer.Instance)
                            {
                                // Date-comparer columns accept dd-MM-yyyy first and then dd-MM-yy.
                                // "05-03-2024" is written as a date value, and anything else stays
                                // text.
                                if (DateTime.TryParseExact(value, "dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dateTime) ||
                                    DateTime.TryParseExact(value, "dd-MM-yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime))
                                {
                                    workbook.WriteCell(rowIndex, column, dateTime);
                                }
                                else
                                {
                                    workbook.WriteCell(rowIndex, column, value);
                                }
                            }
                            else
                            {
                                workbook.WriteCell(rowIndex, column, value);
                            }

                            column++;
                        }
                    }
                }

                // A null total row from the subclass skips this block. Otherwise it lands at index
                // rowsToExport.Count + 1, right after the last data row.
                string[] totalRow = GenerateTotalRow(e)?.GetAllValues();

                if (totalRow != null)
                {
                    column = 0;

                    for (int i = 0; i < totalRow.Length; i++)
                    {
                        if (_columns[i].Visible)
                        {
                            string value = totalRow[i];
                            workbook.WriteCell(rowsToExport.Count + 1, column, value);
                            column++;
                        }
                    }
                }

                workbook.Save(fileName, fileNameUpdate: true);

                if (MessageBox.Show("Het bestand " + fileName + " is gegenereerd. Wilt u het bestand nu openen?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    openFile = true;
                }
            }
            catch (Exception ex)
            {
                // Only the innermost exception's message is shown.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                progressMessage.Hide();
                progressMessage.Close();
                progressMessage.Dispose();
                form.Cursor = Cursors.Default;
            }


            // The file is opened after the finally block, so the progress window is already gone
            // when the viewer starts.
            if (openFile)
            {
                System.Diagnostics.Process.Start(fileName);
            }
        }

        /// <summary>
        /// Returns early under the same conditions as the Excel export. The document is built by
        /// GeneratePrintableDocument, which receives SelectedRowsOnly from the event arguments.
        /// </summary>
        private void OnExportToPdfClicked(object sender, ExportEventArgs e)
        {
            if (_showableRows.Count == 0)
            {
                return;
            }

            List<NorlaniaGridRow> rowsToExport;
            if (e.SelectedRowsOnly)
            {
                rowsToExport = GetSelectedRows();
            }
            else
            {
                rowsToExport = _showableRows;
            }

            var (result, fileName) = Tools.GetFileNameFromSaveFileDialog(this, "Pdf-bestand (*.pdf) | *.pdf");
            // Reapplies the current sort column and direction before the document is generated.
            Sort(_sortedColumn, _sortAscending);
            if (!result)
            {
                return;
            }

            if (!PathTools.ValidFileNameAndFileNotInUse(fileName))
            {
                return;
            }

            List<PrintableDocument> printableDocuments = new List<PrintableDocument>() { GeneratePrintableDocument(e) };
            try
            {
                var documentLetterObjects = new List<KeyValuePair<ILetterObject, List<PrintableDocument>>>();
                documentLetterObjects.Add(new KeyValuePair<ILetterObject, List<PrintableDocument>>(null, printableDocuments));

                PdfFacade pdfFacade = new PdfFacade();
                pdfFacade.FileName = fileName;
                pdfFacade.PrintableDocuments = printableDocuments;
                pdfFacade.UsePdfBackground = false;
                // Pages are landscape with no PDF background.
                pdfFacade.Landscape = true;
                OnTopProgressMessage onTopPb = new OnTopProgressMessage();
                onTopPb.Show();
                onTopPb.Text = "Bezig met genereren van pdf-bestand . . .";
                onTopPb.Refresh();
                Application.DoEvents();
                // The progress window is handed to the facade while the file is created.
                pdfFacade.CreatePdfFile(onTopPb);

                onTopPb.Close();

                // The user is offered the file only if it actually exists after generation.
                if (File.Exists(fileName))
                {
                    if (MessageBox.Show("Het bestand " + fileName + " is gegenereerd. Wilt u het bestand nu openen?", "Pdf-bestand openen?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        System.Diagnostics.Process.Start(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message joins the messages of every exception level from outer to inner,
                // followed by the outermost stack trace.
                string message = "Fout tijdens exporteren van tabel";
                string stackTrace = ex.StackTrace;
                while (ex != null)
                {
                    message += Environment.NewLine + ex.Message;
                    ex = ex.InnerException;
                }

                message = message + Environment.NewLine + Environment.NewLine + stackTrace;
                MessageBox.Show(message, "Urios - Fout tijdens exporteren van tabel", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Cancelling the printer dialog prints nothing. Only UriosException is caught and shown
        /// through its user message; other exceptions propagate to the caller.
        /// </summary>
        private void OnPrintClicked(object sender, ExportEventArgs e)
        {
            try
            {
                if (!GuiMethods.ShowPrinterDialog(out System.Drawing.Printing.PrinterSettings printerSettings))
                {
                    return;
                }

                var printableDocuments = new List<PrintableDocument>(1);

                PrintableDocument pd = GeneratePrintableDocument(e);

                printableDocuments.Add(pd);

                DocumentPrinter printer = new DocumentPrinter();
                printer.Landscape = true;
                printer.Documents = printableDocuments;
                printer.Print(printerSettings);
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
                return;
            }
        }

        #endregion

        #region Methods

        protected PrintableDocument GeneratePrintableDocument(ExportEventArgs e)
        {
            // Empty parts are skipped, so a null headline from the subclass adds no blank line
            // under the head text.
            string headText = StringTools.JoinSkipEmpty(Environment.NewLine, new string[]
            {
            GetHeadText(),
            GenerateHeadLine(e),
            });

            return GeneratePrintableDocument(
                headText,
                GenerateTotalRow(e)?.GetAllValues(),
                e.SelectedRowsOnly);
        }

        /// <summary>
        /// Adds a short column capped at _x200 wide and records its index for AddExtraFieldToRow.
        /// Numeric field types get right alignment and the numeric comparer, and DateTime fields
        /// get the date comparer; the Excel export relies on both comparers to choose number or
        /// date cells.
        /// </summary>
        protected void AddExtraFieldColumn(ExtraField extraField)
        {
            int columnIndex = AddColumn(extraField.Name);
            _columns[columnIndex].WidthType = NorlaniaGridColumn.ColumnWidthType.Short;
            _columns[columnIndex].MaxWidth = _x200;
            _columnList.Add(columnIndex);

            byte fieldType = (byte)extraField.Type;
            // The field type is cast through byte to FlatTextBoxType to reuse its numeric check.
            if (((FlatTextBoxType)fieldType).IsNumeric())
            {
                _columns[columnIndex].AlignLeft = false;
                _columns[columnIndex].Comparer = NumericStringComparer.Instance;
            }

            // Datum onaangepast om "norlania grid" datums te kunnen sorteren.
            if (fieldType == (byte)FlatTextBoxType.DateTime)
            {
                _columns[columnIndex].Comparer = DateStringComparer.Instance;
            }
        }

        /// <summary>
        /// Walks extraFields and the recorded column indexes in step and stops when the columns run
        /// out. A field with no entry for its Id, or whose formatted value is blank or whitespace,
        /// shows its formatted default instead. For example, a stored "" becomes the default value.
        /// </summary>
        protected void AddExtraFieldToRow(
               NorlaniaGridRow row,
               IDictionary<Guid, string> extraFieldsValues,
               IEnumerable<ExtraField> extraFields)
        {
            IEnumerator<int> columnIndex = _columnList.GetEnumerator();

            // alle uitgebreide velden
            foreach (ExtraField extraField in extraFields)
            {

                // Index van de kolom ophalen
                if (!columnIndex.MoveNext())
                {
                    return;
                }

                string defaultValue = ExtraFieldConverter.ExtraFieldValueFormatter(extraField.Type, extraField.DefaultStringValue);

                if (!extraFieldsValues.ContainsKey(extraField.Id))
                {
                    // Als het idd niet in de lijst van velden zit zetten
                    // we de waarde gelijk aan de standaard waarde
                    // en gaan door met het volgende veld ...
                    row.SetValue(columnIndex.Current, defaultValue);
                    continue;
                }

                string fieldValue = extraFieldsValues[extraField.Id];
                string valueToSet = ExtraFieldConverter.ExtraFieldValueFormatter(extraField.Type, fieldValue);

                // Als het uitgebreide veld geen waarde bevat ...
                if (string.IsNullOrWhiteSpace(valueToSet))
                {
                    // ... en ber de standaard waarde in het rooster te zetten
                    row.SetValue(columnIndex.Current, defaultValue);
                    continue;
                }

                row.SetValue(columnIndex.Current, valueToSet);
            }
        }

        /// <summary>
        /// Returns true when this call's where string equals the previous call's: a first call
        /// gives false, two null filters in a row give true, and filter X followed by no filter
        /// gives false. The finally block records the current where string even after a return, so
        /// every call updates the comparison for the next one.
        /// </summary>
        protected bool IsUpdateRun(IDataFilter filter)
        {
            try
            {
                // Eerste keer !
                if (_lastWhereClause == null)
                {
                    return false;
                }

                // Behandeling filterloosselectie ...
                if (filter == null && _lastWhereClause == string.Empty)
                {
                    return true;
                }

                return _lastWhereClause.Equals(filter?.GetWhereString());
            }
            finally
            {
                _lastWhereClause = filter?.GetWhereString() ?? string.Empty;
            }
        }

        #endregion
    }
}
