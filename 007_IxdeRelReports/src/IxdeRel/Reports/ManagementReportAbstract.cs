/*
 * Gives the wizard reports a common base: the members the wizard reads (description, questions,
 * visibility, module need) and helpers that build FlowDocument content into the inherited
 * _document. The questions live in _questions and reach the wizard through GetQuestions, where
 * ReportQuestionAnswers fills defaults, parses and validates answers on those same objects;
 * WriteAnswersToOfficeConfiguration can store them afterwards. Cell, legend and period helpers
 * build on ReportParagraphs, and AddTableToDocument splits a table too wide for one page into
 * narrower copies. Chart helpers wrap series in a Chart sized to the document's column width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Documents;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// Base of every report offered in the report wizard: a title, a description and the questions
    /// the user answers before the data is read, plus the table, legend and chart parts the reports share.
    /// </summary>
    public abstract class ManagementReportAbstract : BaseReport, IReportWithQuestions
    {
        protected string _description;
        /// <summary>
        /// Subclasses add their questions here; GetQuestions hands out this same list, so answers
        /// set by the wizard land on these objects and are read back by the report.
        /// </summary>
        protected List<ReportQuestion> _questions = new List<ReportQuestion>();

        /// <summary>The invoice senders to report on: companies, lawyers or the office, by the office structure.</summary>
        public ReportQuestion<List<ILetterSender>> Senders = new ReportQuestion<List<ILetterSender>>
        {
            Question = "Afzender(s)",
            QuestionType = QuestionTypeEnum.SelectSenders,
            IsRequiredParameter = false
        };

        public string Description { get { return _description; } }

        /// <summary>
        /// True unless a subclass clears it through the protected setter.
        /// </summary>
        public bool NeedsModuleManagementReports { get; protected set; } = true;

        /// <summary>Senders are the companies of the list (setting OfficeStructure).</summary>
        protected bool IsListOfCompanies => Configuration.Instance.GetCompanyStructure() == Configuration.CompanyStructure.Companies;

        /// <summary>Every lawyer sends his own invoices (setting OfficeStructure).</summary>
        protected bool IsCompanyPerLawyer => Configuration.Instance.GetCompanyStructure() == Configuration.CompanyStructure.OfficePerLawyer;

        public virtual ICollection<ReportQuestion> GetQuestions()
        {
            // The live list rather than a copy, so ReportQuestionAnswers.FillDefaults and
            // SetAnswer change the report's own questions.
            return _questions;
        }

        /// <summary>A fresh instance with the report's own default answers.</summary>
        public virtual IReportWithQuestions Clone()
        {
            // Needs a public parameterless constructor on the concrete type, else Activator
            // throws; nothing of this instance's answers is carried over.
            return (IReportWithQuestions)Activator.CreateInstance(GetType());
        }

        public virtual bool VisibleForThisCustomer(string licensedName)
        {
            // By default every licensed name sees the report; subclasses override this to hide it.
            return true;
        }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>Stores the answers of the questions that have a ConfigurationKey, so the next run offers them again.</summary>
        protected void WriteAnswersToOfficeConfiguration()
        {
            // Questions without a key or without an answer are skipped, so an unanswered question
            // leaves the stored setting as it was.
            foreach (var question in _questions.Where(q => !string.IsNullOrEmpty(q.ConfigurationKey) && q.Answer != null))
            {
                Configuration.Instance.SetOfficeSetting(question.ConfigurationKey, question.Answer);
            }
        }

        protected void AddH1(string title)
        {
            _document.Blocks.Add(ReportParagraphs.H1(title));
        }

        /// <summary>"Periode: 1 januari 2024 t/m 31 december 2024".</summary>
        protected Paragraph CreatePeriodParagraph(DateTime startDate, DateTime endDate)
        {
            return ReportParagraphs.Standard("Periode: " + startDate.ToLongDutchDate() + " t/m " + endDate.ToLongDutchDate());
        }

        protected Paragraph CreatePeriodParagraph(Period period)
        {
            // Takes both ends from the Period, so both end dates show on the paragraph.
            return CreatePeriodParagraph(period.StartDate, period.EndDate);
        }

        protected TableCell CreateHeaderCell(string title, bool alignRight = false)
        {
            // false gives TextAlignment.Left, the usual alignment for text columns.
            return CreateHeaderCell(title, alignRight ? TextAlignment.Right : TextAlignment.Left);
        }

        protected TableCell CreateHeaderCell(string title, TextAlignment alignment)
        {
            var paragraph = ReportParagraphs.StandardBold(title);
            paragraph.TextAlignment = alignment;
            var cell = new TableCell(paragraph);
            // The bottom line separates the header from the data rows.
            Elements.SetBottomLine(cell);
            return cell;
        }

        protected TableCell CreateDataCell(string text, bool alignRight = false)
        {
            return CreateDataCell(text, alignRight ? TextAlignment.Right : TextAlignment.Left);
        }

        protected TableCell CreateDataCell(string text, TextAlignment alignment)
        {
            var paragraph = ReportParagraphs.Standard(text);
            paragraph.TextAlignment = alignment;
            return new TableCell(paragraph);
        }

        /// <summary>A two-column table for column explanations: the name column is labelWidth wide, the text fills the page.</summary>
        protected Table CreateLegendaTable(double labelWidth = 150)
        {
            // CellSpacing 0 removes the gaps between cells.
            var table = new Table { CellSpacing = 0 };
            // AddLegendaRow always writes to RowGroups[0], so this table needs exactly this one
            // group.
            table.RowGroups.Add(new TableRowGroup());
            table.Columns.Add(new TableColumn { Width = new GridLength(labelWidth) });
            // One star unit takes whatever width the label column leaves.
            table.Columns.Add(new TableColumn { Width = new GridLength(1, GridUnitType.Star) });
            return table;
        }

        protected TableRow CreateLegendaRow(string label, string explanation)
        {
            var row = new TableRow();
            row.Cells.Add(new TableCell(ReportParagraphs.StandardBold(label)));
            row.Cells.Add(new TableCell(ReportParagraphs.Standard(explanation)));
            return row;
        }

        protected void AddLegendaRow(Table table, string label, string explanation)
        {
            table.RowGroups[0].Rows.Add(CreateLegendaRow(label, explanation));
        }

        /// <summary>
        /// Adds a wide table, split into page-wide parts of countColumns columns after the first
        /// (caption) column, which every part repeats; each part after the first starts a page.
        /// </summary>
        protected void AddTableToDocument(Table table, int countColumns)
        {
            // Column 0 is the caption column, so only the rest count towards countColumns.
            int dataColumns = table.Columns.Count - 1;
            if (dataColumns <= countColumns)
            {
                _document.Blocks.Add(table);
                return;
            }

            // Example: 1 caption and 10 data columns with countColumns 4 give parts 1–4, 5–8 and
            // 9–10 (Min(12, 10) = 10); parts 1 and 2 start a new page.
            for (int first = 1, part = 0; first <= dataColumns; first += countColumns, part++)
            {
                int last = Math.Min(first + countColumns - 1, dataColumns);
                var partTable = new Table { CellSpacing = table.CellSpacing, BreakPageBefore = part > 0 };
                // Each part repeats the caption column's width so the row captions line up the
                // same on every page.
                partTable.Columns.Add(new TableColumn { Width = table.Columns[0].Width });
                for (int i = first; i <= last; i++)
                {
                    partTable.Columns.Add(new TableColumn { Width = table.Columns[i].Width });
                }
                foreach (var group in table.RowGroups)
                {
                    var partGroup = new TableRowGroup();
                    foreach (var row in group.Rows)
                    {
                        // Row weight is copied so bold total rows stay bold in each part.
                        var partRow = new TableRow { FontWeight = row.FontWeight };
                        for (int i = 0; i < row.Cells.Count; i++)
                        {
                            // Cells are picked by their position in the row: cell 0 plus the cells
                            // whose index falls in this part's range.
                            if (i == 0 || (i >= first && i <= last))
                            {
                                // A copy is needed for every part because a cell taken from the
                                // source table cannot be placed in another table.
                                partRow.Cells.Add(CopyCell(row.Cells[i]));
                            }
                        }
                        partGroup.Rows.Add(partRow);
                    }
                    partTable.RowGroups.Add(partGroup);
                }
                _document.Blocks.Add(partTable);
            }
        }

        /// <summary>A cell with the same text, alignment, weight and lines; a block can live in one table only.</summary>
        private static TableCell CopyCell(TableCell source)
        {
            var cell = new TableCell
            {
                BorderBrush = source.BorderBrush,
                BorderThickness = source.BorderThickness,
                ColumnSpan = source.ColumnSpan,
                FontWeight = source.FontWeight,
            };
            foreach (var paragraph in source.Blocks.OfType<Paragraph>())
            {
                // Only the plain text is kept; inline formatting within the paragraph is lost,
                // while paragraph alignment and weight are set again below.
                var text = new TextRange(paragraph.ContentStart, paragraph.ContentEnd).Text;
                // Non-paragraph blocks of the source cell are not copied.
                var copy = paragraph.FontWeight == FontWeights.Bold ? ReportParagraphs.StandardBold(text) : ReportParagraphs.Standard(text);
                copy.TextAlignment = paragraph.TextAlignment;
                // Set again after choosing StandardBold or Standard, so any other weight than bold
                // also carries over.
                copy.FontWeight = paragraph.FontWeight;
                cell.Blocks.Add(copy);
            }
            return cell;
        }

        /// <summary>Minutes as hours: "1,50" with a comma separator, else "1:30".</summary>
        protected string FormatDuration(int minutes, bool useCommaSeparator)
        {
            // Negative minutes keep their sign: -5 gives "-0:05", or "-0,08" with the comma
            // separator.
            return useCommaSeparator ? NorlaniaToStringConverter.MinutesToTwoDecimalClock(minutes) : NorlaniaToStringConverter.MinutesToDigitalClock(minutes);
        }

        /// <summary>An amount in Dutch notation with two decimals, zero included: "1.234,50".</summary>
        protected string FormatAmount(decimal amount)
        {
            // The "#,##0.00" pattern puts the minus in front of negative amounts: -1234.5 gives
            // "-1.234,50".
            return NorlaniaToStringConverter.MoneyToPrintableString(amount);
        }

        protected Chart CreateStackedColumnChart(params SeriesDefinition[] series)
        {
            // All definitions go into one StackedColumnSeries, so their values for a category are
            // stacked on one column.
            var stacked = new StackedColumnSeries();
            foreach (var definition in series)
            {
                stacked.SeriesDefinitions.Add(definition);
            }
            var chart = CreateChart();
            chart.Series.Add(stacked);
            return chart;
        }

        /// <summary>The series stand side by side per category.</summary>
        protected Chart CreateGroupedColumnChart(params SeriesDefinition[] series)
        {
            var chart = CreateChart();
            foreach (var definition in series)
            {
                // Each definition is copied into its own ColumnSeries with the same source and
                // bindings; separate series are drawn next to each other instead of stacked.
                chart.Series.Add(new ColumnSeries
                {
                    Title = definition.Title,
                    ItemsSource = definition.ItemsSource,
                    IndependentValueBinding = definition.IndependentValueBinding,
                    DependentValueBinding = definition.DependentValueBinding,
                    IndependentValuePath = definition.IndependentValuePath,
                    DependentValuePath = definition.DependentValuePath,
                });
            }
            return chart;
        }

        protected Chart CreatePieChart(IEnumerable<KeyValuePair<string, decimal>> data)
        {
            var chart = CreateChart();
            chart.Series.Add(new PieSeries
            {
                ItemsSource = data.ToList(),
                IndependentValuePath = "Key",
                DependentValuePath = "Value",
            });
            return chart;
        }

        protected void HideChartLegend(Chart chart)
        {
            var style = new Style(typeof(Control));
            // The legend is collapsed through a style rather than removed, so the chart keeps its
            // series titles.
            style.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            chart.LegendStyle = style;
        }

        /// <summary>A chart as wide as the printable A4 portrait width.</summary>
        private Chart CreateChart()
        {
            // A FlowDocument's ColumnWidth is NaN while it is automatic; then the chart uses
            // _A4width minus 1 cm on each side.
            double width = _document != null && !double.IsNaN(_document.ColumnWidth) ? _document.ColumnWidth : _A4width - 2 * UnitConverter.FromCmToPixel(1);
            // The height is fixed at 300, whatever the width.
            return new Chart { Width = width, Height = 300 };
        }
    }
}
