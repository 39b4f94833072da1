/*
 * Flattens every page of the given documents into one list of (document, page) pairs, so paging
 * runs across document boundaries, and draws the selected page scaled to the height of a gray
 * panel. The constructor builds a top-down toolbar and loads the pages. ShowPage is the one place
 * that moves and clamps the page index. Every action button only raises an event; the code that
 * opened the form does the printing, making final, editing and deleting. After that code swaps the
 * documents with SetPrintableDocuments, it must call RefreshPreview so the index fits the new page
 * count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library.Printing;

namespace ZenvaVex.Forms.PrintPreviewGui
{
    /// <summary>
    /// Shows printable documents (invoices, specifications, reminders, reports) page by page, with
    /// the memo of the shown invoice, and offers printing, making final, editing and deleting as
    /// events for the code that opened it. Both print buttons raise their event with the button as
    /// sender; its Tag tells making final (true) from printing as it is (false).
    /// </summary>
    internal class PrintPreviewForm : UriosForm
    {
        private IList<PrintableDocument> _documents = new List<PrintableDocument>();
        /// <summary>
        /// Documents appear in list order, and each document's pages follow in that document's own
        /// order; _pageIndex indexes into this list, not into _documents.
        /// </summary>
        private readonly List<(PrintableDocument Document, PrintablePage Page)> _pages = new List<(PrintableDocument, PrintablePage)>();
        /// <summary>
        /// ShowPage keeps this between 0 and _pages.Count - 1, or 0 when there are no pages;
        /// SetPrintableDocuments does not reset it.
        /// </summary>
        private int _pageIndex;
        private readonly Panel _panelPage = new DoubleBufferedPanel { Dock = DockStyle.Fill, BackColor = Color.Gray, AutoScroll = true };
        /// <summary>
        /// Top-down with no wrapping: the toolbar shows controls in the order they are added below.
        /// </summary>
        private readonly FlowLayoutPanel _panelTools = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, WrapContents = false };
        private readonly Label _labelPage = new Label { AutoSize = true };
        private readonly Button _buttonFinal, _buttonPrint, _buttonEdit, _buttonDelete, _buttonSaveConcept, _buttonMemos, _buttonInvoiceNumber;
        private readonly CheckBox _checkSpecification = new CheckBox { Text = "Specificatie tonen", AutoSize = true, Checked = true };
        /// <summary>
        /// Stays hidden until the owner sets IsDoNotRemindCheckVisible.
        /// </summary>
        private readonly CheckBox _checkDoNotRemind = new CheckBox { Text = "Niet herinneren", AutoSize = true, Visible = false };
        private readonly TextBox _textMemo = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private bool _previewOnly;

        public event EventHandler PageChanged, PrintFinalVersionClicked, PrintClicked, EditDocumentClicked, DeleteDocumentClicked,
            SaveAsConceptClicked, ShowMemosClicked, SpecificationCheckedChanged, InvoiceNumberClicked;

        public PrintPreviewForm(IList<PrintableDocument> documents)
        {
            Text = "Afdrukvoorbeeld";
            Name = "PrintPreviewForm";
            Icon = Properties.Resources.zenvavex;
            ClientSize = new Size(DpiAwareX(900), DpiAwareY(800));
            StartPosition = FormStartPosition.CenterScreen;
            _panelTools.Width = _x200 + _x20;
            _panelTools.Padding = new Padding(_x5);

            // No bounds check is needed here, because ShowPage clamps: on page 0, ShowPage(-1)
            // gives Max(0, Min(-1, n - 1)) = 0.
            AddButton("<< Vorige", (sender, e) => ShowPage(_pageIndex - 1));
            AddButton("Volgende >>", (sender, e) => ShowPage(_pageIndex + 1));
            _panelTools.Controls.Add(_labelPage);
            _buttonFinal = AddButton("Definitief maken", (sender, e) => PrintFinalVersionClicked?.Invoke(sender, e));
            // OnPrintClicked-style handlers read this Tag from the sender to tell making final
            // from a plain print.
            _buttonFinal.Tag = true;
            _buttonFinal.BackColor = NorlaniaColors.OkGreen;
            _buttonPrint = AddButton("Afdrukken", (sender, e) => PrintClicked?.Invoke(sender, e));
            _buttonPrint.Tag = false;
            _buttonEdit = AddButton("Bewerken", (sender, e) => EditDocumentClicked?.Invoke(sender, e));
            _buttonDelete = AddButton("Verwijderen", (sender, e) => DeleteDocumentClicked?.Invoke(sender, e));
            _buttonSaveConcept = AddButton("Opslaan als concept", (sender, e) => SaveAsConceptClicked?.Invoke(sender, e));
            _buttonMemos = AddButton("Memo's tonen", (sender, e) => ShowMemosClicked?.Invoke(sender, e));
            _buttonInvoiceNumber = AddButton("Declaratienummer", (sender, e) => InvoiceNumberClicked?.Invoke(sender, e));
            _checkSpecification.CheckedChanged += (sender, e) => SpecificationCheckedChanged?.Invoke(sender, e);
            _textMemo.Size = new Size(_x200, _y100 + _y50);
            _panelTools.Controls.AddRange(new Control[] { _checkSpecification, _checkDoNotRemind, _textMemo });
            // Escape closes the preview.
            CancelButton = AddButton("Sluiten", (sender, e) => Close());

            _panelPage.Paint += OnPagePaint;
            // The drawing scale depends on the panel's height, so every resize must repaint.
            _panelPage.Resize += (sender, e) => _panelPage.Invalidate();
            Controls.Add(_panelPage);
            Controls.Add(_panelTools);
            // The form sees PageUp/PageDown before the focused control, so paging by keyboard
            // works whatever has focus.
            KeyPreview = true;
            KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.PageDown) ShowPage(_pageIndex + 1);
                else if (e.KeyCode == Keys.PageUp) ShowPage(_pageIndex - 1);
            };
            // The list constructor always loads pages and shows page 0; OnLoad shows page 0 again
            // after the owner has had a chance to supply documents.
            SetPrintableDocuments(documents);
            ShowPage(0);
        }

        public PrintPreviewForm(PrintableDocument document) : this(new List<PrintableDocument> { document })
        {
        }

        /// <summary>
        /// Opened without documents (the new-invoice wizard), the form asks its owner for them as for
        /// a change of the specification choice, so they are made with or without specification.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_pages.Count == 0)
                SpecificationCheckedChanged?.Invoke(_checkSpecification, EventArgs.Empty);
            ShowPage(0);
        }

        private Button AddButton(string text, EventHandler handler)
        {
            // The position given here is ignored, because the flow panel places the button; only
            // the width _x200 matters.
            Button button = GuiMethods.CreateButton(text, 0, 0, _x200);
            button.Click += handler;
            _panelTools.Controls.Add(button);
            return button;
        }

        /// <summary>Only looking and printing as it is: no making final, editing, deleting or saving.</summary>
        public bool PreviewOnly
        {
            get => _previewOnly;
            set
            {
                _previewOnly = value;
                // Preview-only hides making final, editing and saving as concept; plain printing
                // stays available.
                _buttonFinal.Visible = _buttonEdit.Visible = _buttonSaveConcept.Visible = !value;
                // Turning preview-only on hides Delete, but turning it off never makes Delete
                // visible; only IsDeleteDocumentVisible can do that.
                _buttonDelete.Visible = !value && _buttonDelete.Visible;
            }
        }

        public bool IsDeleteDocumentVisible { get => _buttonDelete.Visible; set => _buttonDelete.Visible = value; }
        public bool IsShowMemoButtonVisible { get => _buttonMemos.Visible; set => _buttonMemos.Visible = value; }
        public bool IsSpecificationCheckVisible { get => _checkSpecification.Visible; set => _checkSpecification.Visible = value; }
        public bool IsSpecificationChecked { get => _checkSpecification.Checked; set => _checkSpecification.Checked = value; }
        public bool IsDoNotRemindCheckVisible { get => _checkDoNotRemind.Visible; set => _checkDoNotRemind.Visible = value; }
        public bool IsDoNotRemindChecked { get => _checkDoNotRemind.Checked; set => _checkDoNotRemind.Checked = value; }
        public bool IsInvoiceNumberVisible { get => _buttonInvoiceNumber.Visible; set => _buttonInvoiceNumber.Visible = value; }

        /// <summary>The number the first invoice will get when made final.</summary>
        public string InvoiceNumber
        {
            // The number is kept in the button's Tag; this returns null until it has been set.
            get => (string)_buttonInvoiceNumber.Tag;
            set
            {
                _buttonInvoiceNumber.Tag = value;
                _buttonInvoiceNumber.Text = "Declaratienummer: " + value;
            }
        }

        /// <summary>The id of the invoice or reminder of the page shown (Guid.Empty when none).</summary>
        public Guid CurrentSourceId => _pages.Count == 0 ? Guid.Empty : _pages[_pageIndex].Document?.SourceId ?? Guid.Empty;

        public void SetPrintableDocuments(IList<PrintableDocument> documents)
        {
            // Null becomes an empty list, so the preview then shows "Geen pagina's" instead of
            // failing.
            _documents = documents ?? new List<PrintableDocument>();
            _pages.Clear();
            // Null documents are skipped, and each page is paired with its own document so
            // painting can use that document's page size.
            foreach (PrintableDocument document in _documents.Where(document => document != null))
                _pages.AddRange(document.Pages.Select(page => (document, page)));
        }

        /// <summary>
        /// Keeps the current page when possible. If page 5 of 5 was showing (index 4) and only 3
        /// pages remain, this gives Min(4, Max(0, 2)) = 2, so "Pagina 3 van 3" is shown; with no
        /// pages it falls into ShowPage's empty case.
        /// </summary>
        public void RefreshPreview() => ShowPage(Math.Min(_pageIndex, Math.Max(0, _pages.Count - 1)));

        public void SetMemoText(string clientMemo, string invoiceMemo)
        {
            // Blank memos are dropped: two memos are separated by one empty line, one memo is
            // shown alone, and none leaves the box empty.
            _textMemo.Text = string.Join(Environment.NewLine + Environment.NewLine,
                new[] { clientMemo, invoiceMemo }.Where(memo => !string.IsNullOrWhiteSpace(memo)));
        }

        private void ShowPage(int index)
        {
            // With no pages, PageChanged is not raised; the panel is repainted and OnPagePaint
            // draws nothing on the gray background.
            if (_pages.Count == 0)
            {
                _pageIndex = 0;
                _labelPage.Text = "Geen pagina's";
                _panelPage.Invalidate();
                return;
            }
            _pageIndex = Math.Max(0, Math.Min(index, _pages.Count - 1));
            _labelPage.Text = "Pagina " + (_pageIndex + 1) + " van " + _pages.Count;
            _panelPage.Invalidate();
            // This is raised on every call that has pages, even when clamping left the page
            // unchanged, such as "Volgende" on the last page.
            PageChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPagePaint(object sender, PaintEventArgs e)
        {
            if (_pages.Count == 0) return;
            var (document, page) = _pages[_pageIndex];
            // The page (in millimetres) is scaled to fit the panel's height.
            float scale = (_panelPage.ClientSize.Height - 20) / document.PageHeight;
            float width = document.PageWidth * scale, height = document.PageHeight * scale;
            // The page is centred horizontally, but when the panel is narrower than the page it
            // starts at a 10-pixel margin.
            float left = Math.Max(10, (_panelPage.ClientSize.Width - width) / 2);
            e.Graphics.FillRectangle(Brushes.White, left, 10, width, height);
            // The saved state is restored after drawing, so these transforms never carry over into
            // later painting on the same Graphics.
            var state = e.Graphics.Save();
            // DrawPage works in millimetres, so the shift and scale are given in millimetres too.
            float pixelsPerMm = e.Graphics.DpiY / 25.4f;
            e.Graphics.TranslateTransform(left / pixelsPerMm, 10 / pixelsPerMm);
            // Together with DrawPage working in millimetres, one page millimetre then spans scale
            // pixels, which matches the white rectangle drawn above.
            e.Graphics.ScaleTransform(scale / pixelsPerMm, scale / pixelsPerMm);
            DocumentPrinter.DrawPage(e.Graphics, page);
            e.Graphics.Restore(state);
        }

        /// <summary>
        /// DoubleBuffered is a protected property, so setting it needs a subclass; it stops the
        /// page from flickering while it is repainted.
        /// </summary>
        private class DoubleBufferedPanel : Panel
        {
            public DoubleBufferedPanel() { DoubleBuffered = true; }
        }
    }
}
