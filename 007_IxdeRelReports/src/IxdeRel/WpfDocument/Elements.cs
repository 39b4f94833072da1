using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using System;
using System.Windows.Shapes;
using Norlania.Library.Converters;
using System.Linq;
using System.Windows;

namespace IxdeRel.WpfDocument {
    /// <summary>
    /// Static helper methods which generate FlowDocument elements
    /// </summary>
    public static partial class Elements {
        /// <summary>
        /// Generates a table element based on the given string array.
        /// Each string array element represents a column.
        /// The first string array represents the table columns.
        /// Remaining string arrays are inserted as rows.
        /// They may have a different amount of elements.
        /// Table column width is equal for every column. The total width of the table is 15cm.
        /// </summary>
        /// <param name="content">The <c>string[]</c> array</param>
        /// <returns>The <Table> element</returns>
        public static Table CreateWpfTable(List<string[]> content) {
            return CreateWpfTable(content, null, null);
        }

        /// <summary>
        /// Generates a table element based on the given string array in which the alignment of every column can be defined in a TextAlignment array
        /// and the column widths can be changed with a cmColWidth.
        /// Each string array element represents a column.
        /// If the alignments array is null, then every column will be LEFT alligned.
        /// The first string array represents the table columns.
        /// Remaining string arrays are inserted as rows.
        /// They may have a different amount of elements.
        /// </summary>
        /// <param name="content">The <c>string[]</c> array</param>
        /// <param name="alignments">A string array represeting the text alignment for each column.</param>
        /// <param name="cmColWidth">String array cointaining the width for each column in cm.</param>
        /// <remarks>The lenght of the width and alignment definddition array must be the same as the number of coumns defined in content.
        /// If cmColWidth is null, the total table width of 15cm is equally distributed over the columns.</remarks>
        /// <returns>A table element</returns>
        public static Table CreateWpfTable(List<string[]> content, TextAlignment[] alignments, double[] cmColWidth) {
            if (content == null) { throw new ArgumentNullException("content"); }
            // An empty list yields a table with no columns and no row group, so callers that index
            // RowGroups[0] will fail on it.
            if (content.Count == 0) { return new Table(); }
            if (content[0] == null) { throw new ArgumentNullException("content[0]"); }

            // The first array fixes the column count, so alignments and widths are checked against
            // it rather than against later rows.
            int AmountOfColumns = content[0].Length;
            if(AmountOfColumns == 0) { throw new ArgumentException("No columns defined. content[0].Length == 0"); }
            if(alignments != null && alignments.Length != AmountOfColumns) { throw new ArgumentException("Alignment definition array is not of the same size as the content array. alignments.Length != content[0].Length"); }
            if(cmColWidth != null && cmColWidth.Length != AmountOfColumns) { throw new ArgumentException("Column width (cmColWidth) definition array is not of the same size as the content array. cmColWidth.Length != content[0].Length"); }

            /* Creating the cmColWidth if not defined */
            if (cmColWidth == null) {
                // Without explicit widths the 15cm total is split evenly; with 4 columns each gets
                // 3.75cm.
                cmColWidth = Enumerable.Repeat(15.0 / AmountOfColumns, AmountOfColumns).ToArray();
            }
                   
            /* Calculations to generate the table
             * The first string[] object represents the column definition. 
             * The next string[] objects represent the table rows.
             * */
            Table t = new Table();
            // All rows go into this single row group; the other helpers here only read
            // RowGroups[0].
            t.RowGroups.Add(new TableRowGroup());

            for(int i = 0; i<AmountOfColumns; i++) {
                TableColumn tc = new TableColumn();
                tc.Width = new System.Windows.GridLength(UnitConverter.FromCmToPixel(cmColWidth[i]));
                t.Columns.Add(tc);
            }

            foreach(string[] SingleRow in content) {
                TableRow tr = new TableRow();
                // Rows may be shorter than the header and get fewer cells; a row longer than the
                // header would index past the alignments array when alignments are given.
                for(int r = 0; r<SingleRow.Length; r++) {
                    TableCell tc = new TableCell();
                    // Null or empty entries still get an empty cell so later values stay in their
                    // columns.
                    if (!string.IsNullOrEmpty(SingleRow[r])) {
                        Paragraph standardPar = ReportParagraphs.Standard(SingleRow[r]);
                        if(alignments == null)
                        {
                            standardPar.TextAlignment = System.Windows.TextAlignment.Left;
                        }
                        else
                        {
                            standardPar.TextAlignment = alignments[r];
                        }
                        tc.Blocks.Add(standardPar);
                    }
                    tr.Cells.Add(tc);
                }
                t.RowGroups[0].Rows.Add(tr);
            }
            return t;
        }

        /// <summary>
        /// Generates a FlowDocument element, which represents a horizontal black (fill) thick line.
        /// </summary>
        /// <param name="width">Width of the paragraph in pixels</param>
        /// <returns>The FlowDocument element</returns>
        public static Paragraph GetThickLine(double width) {
            // Thick and thin lines differ only in rectangle height, 4 against 1 pixel.
            return GetLine(width, 4);
        }

        /// <summary>
        /// Generates a FlowDocument element, which represents a horizontal black (fill) thin line.
        /// </summary>
        /// <param name="width">Width of the paragraph in pixels</param>
        /// <returns>The FlowDocument element</returns>
        public static Paragraph GetThinLine(double width) {
            return GetLine(width, 1);
        }

        private static Paragraph GetLine(double width, double height) {
            Paragraph p = new Paragraph();
            // Fill and stroke are both black so the rectangle draws as a solid bar.
            Rectangle r = new Rectangle() {
                Stroke = Brushes.Black,
                StrokeThickness = 1,
                Width = width,
                Height = height,
                Fill = Brushes.Black
            };
            p.Inlines.Add(r);
            return p;
        }

        /// <summary>
        /// Sets the font of all of the child elements to bold.
        /// </summary>
        /// <param name="tableRow">Each child element must be a Paragraph object</param>
        public static void SetRowFontBold(TableRow tableRow) {
            // Only Paragraph blocks are changed; other block types in a cell are skipped.
            var allParagraphs = tableRow.Cells
                .SelectMany(cell => cell.Blocks);
            foreach(var paragraph in allParagraphs) {
                var par = paragraph as Paragraph;
                if(par != null) {
                    par.FontWeight = FontWeights.Bold;
                }
            }
        }

        public static void SetBottomLine(TableRow tableRow) {
            foreach (var cell in tableRow.Cells) {
                SetBottomLine(cell);
            }
        }
        public static void SetBottomLine(TableCell cell) {
            var th = cell.BorderThickness;
            // Only the bottom edge is set; the other edges keep their earlier thickness so line
            // helpers can be combined.
            cell.BorderThickness = new System.Windows.Thickness(th.Left, th.Top, th.Right, 1);
            // The brush is shared by all edges of the cell, so any line set before also turns
            // gray.
            cell.BorderBrush = Brushes.Gray;
        }

        public static void SetTopLine(TableRow tableRow) {
            foreach (var cell in tableRow.Cells) {
                SetTopLine(cell);
            }
        }
        public static void SetTopLine(TableCell cell) {
            var th = cell.BorderThickness;
            cell.BorderThickness = new System.Windows.Thickness(th.Left, 1, th.Right, th.Bottom);
            cell.BorderBrush = Brushes.Gray;
        }

        public static void SetRightLine(TableCell cell) {
            var th = cell.BorderThickness;
            cell.BorderThickness = new System.Windows.Thickness(th.Left, th.Top, 1, th.Bottom);
            cell.BorderBrush = Brushes.Gray;
        }

        public static void SetRightLine(Table table, int col) {
            if (table == null) { return; }
            if (!table.RowGroups.Any()) { return; }
            if (!table.RowGroups[0].Rows.Any()) { return; }
            // The column count comes from the first row's spans, so a first row that spans fewer
            // columns than the table rejects valid indexes.
            var colcount = table.RowGroups[0].Rows[0].Cells.Sum(cell => cell.ColumnSpan);
            if (col < 0 || col >= colcount) { throw new ArgumentOutOfRangeException("col"); }

            foreach (var row in table.RowGroups[0].Rows) {
                int c = 0;
                foreach (var cell in row.Cells) {
                    // A spanning cell gets the line only when its last covered column is the
                    // requested one; a line inside a span is not drawn.
                    if (col == c + cell.ColumnSpan - 1) {
                        SetRightLine(cell);
                    }
                    c += cell.ColumnSpan;
                }
            }
        }

        public static void RemoveAllLines(TableRow tableRow) {
            foreach (var cell in tableRow.Cells) {
                RemoveAllLines(cell);
            }
        }
        public static void RemoveAllLines(TableCell cell) {
            // All four edges are cleared; the brush is left as it was.
            cell.BorderThickness = new System.Windows.Thickness(0);
        }

        /// <summary>
        /// Adds a label => value row to a Table.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="label"></param>
        /// <param name="value"></param>
        /// <remarks>Value is alligned right if alignValueRight is set. Only for use with tables of 2 columns.</remarks>
        public static void AddNewLabelValueRow(this Table table, string label, string value, bool alignValueRight = false, bool bold = true, bool topLine = false) {
            var tr = new TableRow();
            // The cast unifies both branches as Block so the conditional expression compiles.
            Block lbl = bold ? ReportParagraphs.StandardBold(label) : (Block)ReportParagraphs.Standard(label);
            tr.Cells.Add(new TableCell(lbl));
            Block val = alignValueRight ? ReportParagraphs.StandardAlignedRight(value) : (Block)ReportParagraphs.Standard(value);
            var valueCell = new TableCell(val);
            if (topLine) { SetTopLine(valueCell); }
            tr.Cells.Add(valueCell);
            // Assumes the table already has a row group, as CreateWpfTable provides; a new Table()
            // throws here.
            table.RowGroups[0].Rows.Add(tr);
        }

        /// <summary>
        /// Adds an empty row to the table by spanning a new row over all the columns in the table.
        /// </summary>
        /// <param name="table"></param>
        public static void AddEmptyRow(this Table table) {
            int columnCount = table.Columns.Count;
            var tr = new TableRow();
            // One cell spans every defined column, so with no columns ColumnSpan is 0.
            tr.Cells.Add(new TableCell(ReportParagraphs.Standard(string.Empty)) { ColumnSpan = columnCount});
            table.RowGroups[0].Rows.Add(tr);
        }

        public static void RemoveColumn(this Table table, int index) {
            // Every row must have a cell at this index; rows with spanning or fewer cells shift or
            // throw.
            foreach (var r in table.RowGroups[0].Rows) {
                r.Cells.RemoveAt(index);
            }
            table.Columns.RemoveAt(index);
        }
    }
}
