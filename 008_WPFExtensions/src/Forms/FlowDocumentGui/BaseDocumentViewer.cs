/*
 * Hosts a report's flow document in a scrolling reader with its own context menu and Ctrl+P
 * handling, and exports or prints it. OpenReport must run first: XPS, XLSX and printing read the
 * stored report's document, while XAML and RTF export read the displayed Document. Both printing
 * and XPS export go through FlowDocumentToXPS, which lays out embedded UI blocks in a temporary
 * window and then paginates the document into an in-memory XPS package. SaveAsPdf sets a flag so
 * the inherited print path sends the job to the PDF printer queue with no dialog, instead of
 * showing the print dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Export.XLSXExport;
using IxdeRel.Reports;
using WPFExtensions.Extensions;
using Separator = System.Windows.Controls.Separator;

namespace WPFExtensions.Forms.FlowDocumentGui;

public class BaseDocumentViewer : FlowDocumentReader
{
    public enum EnumFormatFile
    {
        Rtf,
        Xaml,
        Xps,
        Pdf,
        Xlsx
    }

    public delegate void OnSaveEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// The Guid makes the URI unique to each viewer, so two viewers printing at the same time do
    /// not collide in PackageStore.
    /// </summary>
    private readonly Uri _packageUri = new("memorystream://inMemory" + Guid.NewGuid() + ".xps");
    /// <summary>
    /// Set by OpenReport; it stays null until then, and the XPS, XLSX and print paths need it.
    /// </summary>
    private BaseReport _report;
    private string _reportTitle;
    /// <summary>
    /// True only while SaveAsPdf runs, so that OnPrintCommand picks the PDF route.
    /// </summary>
    private bool _usePdfPrintCommand;
    public event OnSaveEventHandler OnSave;

    public BaseDocumentViewer()
    {
        IsPrintEnabled = true;
        ViewingMode = FlowDocumentReaderViewingMode.Scroll;

        // Register events
        ContextMenuOpening += OnViewerContextMenuOpening;
        PreviewKeyDown += KeyDownProcessing;
    }

    /// <summary>
    /// The title becomes the print job description; with the parameterless constructor it stays
    /// null.
    /// </summary>
    public BaseDocumentViewer(string title) : this()
    {
        // Save data
        _reportTitle = title;
    }


    public void OpenReport(BaseReport report)
    {
        _report = report;
        Document = report.Document;

        // Focus keeps the viewer on the keyboard route, so its PreviewKeyDown handler receives
        // Ctrl+P.
        UpdateLayout();
        Focus();
    }


    /// <summary>
    /// Shows the document in a throwaway window and scrolls to each BlockUIContainer so that
    /// embedded controls, for example charts, are measured and rendered before serialization.
    /// </summary>
    protected void UpdateChartsInDocument(FlowDocument flowDocument)
    {
        var window = new Window();
        var reader = new FlowDocumentReader();
        reader.Document = flowDocument;
        window.Content = reader;
        window.Show();
        foreach (var b in flowDocument.Blocks)
        {
            if (b is BlockUIContainer)
            {
                b.BringIntoView();
                // Invoking an empty delegate at ContextIdle blocks until pending layout and render
                // work on the dispatcher queue is done.
                Dispatcher.Invoke(delegate { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                var uiElement = ((BlockUIContainer)b).Child;
                uiElement.Focus();
                uiElement.UpdateLayout();
                reader.UpdateLayout();
                window.UpdateLayout();
                Thread.Sleep(100);
                Dispatcher.Invoke(delegate { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        Thread.Sleep(100);
        Dispatcher.Invoke(delegate { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        window.Close();
    }

    /// <summary>
    /// Returns a stream positioned at 0 that holds the whole XPS package; the caller owns and
    /// disposes it.
    /// </summary>
    public MemoryStream FlowDocumentToXPS(FlowDocument flowDocument)
    {
        UpdateChartsInDocument(flowDocument);
        var xpsStream = new MemoryStream();

        using (var package = Package.Open(xpsStream, FileMode.Create, FileAccess.ReadWrite))
        {
            using (var document = new XpsDocument(package, CompressionOption.Maximum))
            {
                var rsm = new XpsSerializationManager(new XpsPackagingPolicy(document), false);
                var paginatorSource = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
                // Each page gets the document's own page size; without this the paginator keeps
                // its default size.
                paginatorSource.PageSize = new Size(flowDocument.PageWidth, flowDocument.PageHeight);
                rsm.SaveAsXaml(paginatorSource);
                rsm.Commit();
            }
        }

        // Rewinds the stream so that callers read the package from the start.
        xpsStream.Position = 0;
        return xpsStream;
    }


    public void SaveFile(string filePath, EnumFormatFile format)
    {
        // The comparison ignores case: "report.PDF" with Pdf is kept, and "report.txt" with Pdf
        // becomes "report.pdf".
        if (!Path.GetExtension(filePath).ToLower().Equals("." + format.ToString().ToLower()))
        {
            filePath = Path.ChangeExtension(filePath, format.ToString().ToLower());
        }

        try
        {
            switch (format)
            {
                case EnumFormatFile.Xaml:

                    SaveAsXaml(filePath);
                    break;

                case EnumFormatFile.Rtf:

                    SaveAsRtf(filePath);
                    break;

                case EnumFormatFile.Xps:

                    SaveAsXps(filePath);
                    break;

                case EnumFormatFile.Pdf:

                    SaveAsPdf(filePath);
                    break;

                case EnumFormatFile.Xlsx:

                    SaveAsXlsx(filePath);
                    break;
            }
        }
        catch (IOException)
        {
            // Only IOException, such as a target file locked by another program, is caught; other
            // exceptions reach the caller.
            MessageBox.Show(
                "Het bestand dat u heeft geselecteerd is geopend in een ander programma. Sluit het andere programma of kies een andere bestandsnaam.",
                "Ixmemex", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// The XAML saved from a TextRange is only a content fragment, so it is wrapped in a
    /// FlowDocument element with landscape page settings.
    /// </summary>
    private void SaveAsXaml(string filePath)
    {
        using (var xaml = new MemoryStream())
        {
            // First save to the stream
            var range = new TextRange(Document.ContentStart, Document.ContentEnd);
            range.Save(xaml, DataFormats.Xaml);

            //And then move that stream to an xaml file
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(fs))
            {
                // ColumnWidth equals PageWidth minus the left and right padding: 1122.52 − 96 − 48
                // = 978.52.
                writer.WriteLine(
                    "<FlowDocument ColumnWidth=\"978.51968503937\" PageWidth=\"1122.51968503937\" PageHeight=\"793.700787401575\" PagePadding=\"96,48,48,48\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">");
                // The writer is flushed before the raw bytes are copied, so the opening tag lands
                // ahead of the content in the file.
                writer.Flush();
                xaml.Position = 0;
                xaml.CopyTo(fs);
                writer.WriteLine("</FlowDocument>");
                writer.Flush();
            }
        }
    }

    /// <summary>
    /// Requires OpenReport first, because it serializes the report's document through
    /// FlowDocumentToXPS.
    /// </summary>
    private void SaveAsXps(string filePath)
    {
        using (var xpsStream = FlowDocumentToXPS(_report.Document))
        {
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                xpsStream.WriteTo(stream);
            }
        }
    }

    /// <summary>
    /// Passes Print to the facade as its callback; the flag set around the call means that any
    /// Print call made inside takes the PDF branch.
    /// </summary>
    public void SaveAsPdf(string filePath)
    {
        var pdfFacade = new PdfFacade();
        pdfFacade.OutputFolder = Path.GetDirectoryName(filePath);
        pdfFacade.FileName = Path.GetFileName(filePath);
        pdfFacade.UsePdfBackground = false;
        _usePdfPrintCommand = true;
        try
        {
            pdfFacade.WpfReportToPdf(Print);
        }
        finally
        {
            // Resetting the flag in finally means a later Ctrl+P shows the normal print dialog
            // even if the PDF export failed.
            _usePdfPrintCommand = false;
        }
    }

    /// <summary>
    /// Paragraphs become one cell in column 0 and each table row becomes one sheet row, all stacked
    /// downward in block order. A paragraph followed by a three-row table fills rows 0 to 3. Other
    /// block types are skipped and use no rows.
    /// </summary>
    private void SaveAsXlsx(string filePath)
    {
        var workbook = new ExcelWorkbook();
        var rowCount = 0;
        foreach (var block in _report.Document.Blocks)
        {
            if (block is Paragraph paragraph)
            {
                var text = paragraph.Inlines.GetTextElementContents();
                workbook.WriteCell(rowCount, 0, text);
                rowCount++;
            }
            else if (block is Table table)
            {
                // Only the table's first row group is exported; any further row groups are
                // ignored.
                var group = table.RowGroups[0];
                var nlCulture = new System.Globalization.CultureInfo("nl-NL");
                foreach (TableRow row in group.Rows)
                {
                    var columCount = 0;
                    foreach (TableCell cell in row.Cells)
                    {
                        var text = cell.Blocks.GetTextElementContents();
                        workbook.Cell(rowCount, columCount);
                        // The order matters: a Dutch decimal is tried first, then a dd-MM-yyyy
                        // date, and only then is the cell written as text.
                        if (StringTools.TryDecimalParseDutchString(text, out var number, out var errorMessage))
                        {
                            workbook.WriteCell(rowCount, columCount, number);
                        }
                        else if (DateTime.TryParseExact(text, "dd-MM-yyyy", nlCulture,
                                     System.Globalization.DateTimeStyles.None, out var date))
                        {
                            workbook.WriteCell(rowCount, columCount, date);
                        }
                        else
                        {
                            workbook.WriteCell(rowCount, columCount, text);
                        }

                        columCount++;
                    }

                    rowCount++;
                }
            }
        }


        // Column 0 holds whole paragraph texts and gets its own adjustment with the bounds 0 and
        // 100.
        workbook.AdjustColumnWidthsToContent();
        workbook.Column(0).AdjustToContents(0d, 100d);
        workbook.Save(ref filePath, false);
    }

    /// <summary>
    /// Nothing is written when the range cannot be saved as RTF, so no file is created in that
    /// case.
    /// </summary>
    private void SaveAsRtf(string filePath)
    {
        var replaced = false;
        var existingString = "\\htmautsp";
        // Adds RTF control words for paper width and height, a landscape section and 720-twip
        // margins on each side.
        var newString = "\\htmautsp\\gutter0\\paperw16839\\paperh11907\\ltrsect\\lndscpsxn\\margl720\\margr720\\margt720\\margb720";
        var range = new TextRange(Document.ContentStart, Document.ContentEnd);
        if (range.CanSave(DataFormats.Rtf))
        {
            using (var rtf = new MemoryStream())
            {
                range.Save(rtf, DataFormats.Rtf, true);
                rtf.Position = 0;
                using (var writer = new StreamWriter(filePath))
                {
                    using (TextReader tr = new StreamReader(rtf))
                    {
                        var line = tr.ReadLine();
                        while (line != null)
                        {
                            // Only the first line that contains the token is changed; if the token
                            // never appears, the RTF is written unchanged.
                            if (replaced == false && line.Contains(existingString))
                            {
                                line = line.Replace(existingString, newString);
                                replaced = true;
                            }

                            writer.WriteLine(line);
                            line = tr.ReadLine();
                        }

                        tr.Close();
                    }

                    writer.Close();
                }

                rtf.Close();
            }
        }
    }


    private void RegularPrintCommand()
    {
        var dialog = new PrintDialog();
        // With no printers installed, the dialog opens with its own defaults and no orientation
        // preset.
        if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count > 0)
        {
            dialog.PrintQueue = System.Printing.LocalPrintServer.GetDefaultPrintQueue();
            dialog.PrintTicket = dialog.PrintQueue.DefaultPrintTicket;

            // Set Landscape or Portrait
            dialog.PrintTicket.PageOrientation = GetPageOrientation(Document);
        }

        // The document is printed only when the user confirms the dialog.
        if (dialog.ShowDialog() == true) PrintFlowDocument(dialog);
    }

    /// <summary>
    /// Prints directly to the PDF printer queue on the local print server, without showing the
    /// dialog.
    /// </summary>
    private void PdfPrintCommand()
    {
        var dialog = new PrintDialog();
        dialog.PrintQueue = new System.Printing.PrintQueue(new System.Printing.LocalPrintServer(), PdfFacade.PrinterName);
        dialog.PrintTicket = dialog.PrintQueue.DefaultPrintTicket;

        // Set Landscape or Portrait
        dialog.PrintTicket.PageOrientation = GetPageOrientation(Document);
        PrintFlowDocument(dialog);
    }

    /// <summary>
    /// Every Print call, from the menu, from Ctrl+P or from the PDF facade, arrives here and is
    /// routed by the flag.
    /// </summary>
    protected override void OnPrintCommand()
    {
        if (_usePdfPrintCommand)
        {
            PdfPrintCommand();
        }
        else
        {
            RegularPrintCommand();
        }
    }

    private void PrintFlowDocument(PrintDialog dialog)
    {
        // The wait cursor is restored in finally, so it also resets when printing fails.
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        try
        {
            using (var xpsStream = FlowDocumentToXPS(_report.Document))
            {
                var package = Package.Open(xpsStream);
                // Registering the package lets XpsDocument open it by URI. AddPackage fails if the
                // URI is already registered, so the removal in finally is what allows the next
                // print.
                PackageStore.AddPackage(_packageUri, package);
                try
                {
                    using (var document = new XpsDocument(package, CompressionOption.SuperFast, _packageUri.AbsoluteUri))
                    {
                        var flowSequence = document.GetFixedDocumentSequence();
                        dialog.PrintDocument(flowSequence.DocumentPaginator, _reportTitle);
                    }
                }
                finally
                {
                    PackageStore.RemovePackage(_packageUri);
                    package.Close();
                }
            }
        }
        finally
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
    }

    /// <summary>
    /// Marking the event handled suppresses the reader's default menu and shows this one instead.
    /// </summary>
    private void ChangecontextMenu(ContextMenuEventArgs e)
    {
        // Mark event as handled  
        e.Handled = true;

        // Create new menu  
        var menu = new ContextMenu();

        // Create the menu items.
        var mnuCopy = new MenuItem();
        // Copy and Select All use the commands' own text as headers and act on the displayed
        // document.
        mnuCopy.Command = ApplicationCommands.Copy;
        mnuCopy.CommandTarget = Document;
        var mnuSelectAll = new MenuItem();
        mnuSelectAll.Command = ApplicationCommands.SelectAll;
        mnuSelectAll.CommandTarget = Document;
        var mnuSaveAs = new MenuItem();
        mnuSaveAs.Header = "Opslaan als ...";
        mnuSaveAs.Click += OnSaveAsMenuItemClick;
        var mnuPrint = new MenuItem();
        mnuPrint.Header = "Afdrukken ...";
        // The gesture text is only a label; Ctrl+P itself is handled in KeyDownProcessing.
        mnuPrint.InputGestureText = "Ctrl+P";
        mnuPrint.Click += OnPrintMenuItemClick;

        //  Add the menu items
        menu.Items.Add(mnuCopy);
        menu.Items.Add(mnuSelectAll);
        menu.Items.Add(new Separator());
        menu.Items.Add(mnuPrint);
        menu.Items.Add(mnuSaveAs);

        // Set the position and show the new context menu
        menu.Placement = PlacementMode.MousePoint;
        // With MousePoint placement and an empty rectangle, the menu opens at the cursor.
        menu.PlacementRectangle = new Rect(0, 0, 0, 0);
        menu.IsOpen = true;
    }

    /// <summary>
    /// The viewer does not save anything itself; OnSave subscribers decide what happens, and here
    /// they receive null event args.
    /// </summary>
    public void SaveAs()
    {
        if (OnSave != null) OnSave(this, null);
    }

    #region Event handlers

    /// <summary>
    /// The sender passed on is the menu item, not the viewer.
    /// </summary>
    private void OnSaveAsMenuItemClick(object sender, RoutedEventArgs e)
    {
        // Raise OnSave event
        if (OnSave != null) OnSave(sender, e);
    }

    private void OnPrintMenuItemClick(object sender, RoutedEventArgs e)
    {
        // Start printing
        Print();
    }

    private void OnViewerContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        ChangecontextMenu(e);
    }

    /// <summary>
    /// Sends a Ctrl+A keystroke to whichever control has focus, so it only selects the text when
    /// the viewer is focused.
    /// </summary>
    public void SelectAll()
    {
        System.Windows.Forms.SendKeys.SendWait("^a");
    }

    /// <summary>
    /// Modifiers must be exactly Control, so Ctrl+Shift+P is not caught; PreviewKeyDown sees the
    /// key before child elements do.
    /// </summary>
    private void KeyDownProcessing(object sender, KeyEventArgs e)
    {
        // Print if Ctrl+P is detected
        if (e.Key == Key.P && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
        {
            Print();
            e.Handled = true;
        }
    }

    #endregion

    #region Generic Methods

    /// <summary>
    /// Landscape only when BaseReport.IsA4Landscape returns true for the document; otherwise
    /// portrait.
    /// </summary>
    private static System.Printing.PageOrientation GetPageOrientation(FlowDocument doc)
    {
        if (BaseReport.IsA4Landscape(doc))
            return System.Printing.PageOrientation.Landscape;
        return System.Printing.PageOrientation.Portrait;
    }

    #endregion
}
