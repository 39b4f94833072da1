using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Norlania.Library;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Ixmemex.DataModels;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer;
using UriosCommon.DatabaseLayer.DataFilters;
using VS2005ToolBox;

namespace ZenvaVex.GridControls
{
  /// <summary>
  /// Een grid waarin een lijst van Invoices wordt getoond.<br></br>
  /// </summary>
  public class ExportInvoiceGrid : UriosGrid
  {
    #region Private members

    /// <summary>
    /// Column indexes are fixed once in the constructor and used by CreateRow and the event
    /// handler, so they must not change afterwards.
    /// </summary>
    private readonly int _columnDate;
    private readonly int _columnNumber;
    private readonly int _columnClient;
    private readonly int _columnCase;
    private readonly int _columnAmount;
    private InvoiceFilter _filter; // De filter die de facturenlijst beperkt tot het werkelijk te tonen aantal.

    #endregion Private members

    /// <summary>
    /// Constructor die tevens de grid initieel vult met data.
    /// </summary>
    public ExportInvoiceGrid(DateTime fromDate, DateTime toDate, Guid employeeId)
    {
      Name = "ExportInvoiceGrid";
      HeaderBackColor = Global.InvoiceDarkColor;
      GridStyle = NorlaniaGridStyle.SortableWithRowSelect;

      // Dates are shown as strings, so the date comparer is needed to sort them by date rather
      // than alphabetically.
      _columnDate = AddColumn("Datum", _x75);
      _columns[_columnDate].Comparer = DateStringComparer.Instance;
      // Verder wordt gesorteerd op Number

      _columnNumber = AddColumn("Declaratie");
      _columns[_columnNumber].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSpace;
      _columns[_columnNumber].MaxWidth = _x200;

      _columnClient = AddColumn("Relatie");
      _columns[_columnClient].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFill;

      _columnCase = AddColumn("Dossier");
      _columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSpace;
      _columns[_columnCase].MaxWidth = _x100;

      NorlaniaGridColumn egColumn = new NorlaniaGridColumn();
      egColumn.AlignLeft = false;
      egColumn.Name = "Bedrag";
      egColumn.Comparer = NumericStringComparer.Instance;
      _columnAmount = AddColumn(egColumn);
      _columns[_columnAmount].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSpace;

      MaxTextLinesPerRow = 1;

      // The grid subscribes to invoice changes so rows stay current, until it is disposed.
      DataChangedEventListener.Instance.InvoiceChanged += OnInvoiceChanged;
      Disposed += (s, e) => DataChangedEventListener.Instance.InvoiceChanged -= OnInvoiceChanged;

      _filter = new InvoiceFilter();
      _filter.FromDate = fromDate;
      _filter.ToDate = toDate;
      _filter.EmployeeId = employeeId;
      _filter.SortByDate = true;
      _filter.SortByNumber = true;
      // Concept invoices are excluded here, and OnInvoiceChanged ignores them as well, so both
      // paths show final invoices only.
      _filter.IsConcept = false;

      Requery();
    }

    /// <summary>
    /// Haalt de lijst met facturen uit de database, en dient uitsluitend ter display van... de facturen.
    /// </summary>
    public void Requery()
    {
      MainForm.Instance.SetHourglass();
      try
      {
        // Clearing first keeps a repeated Requery from duplicating rows.
        Clear();

        FinalInvoiceList finalInvoiceList = new FinalInvoiceList();
        finalInvoiceList.ReadList(_filter);
        foreach (FinalInvoice finalInvoice in finalInvoiceList)
        {
          AddRow(CreateRow(finalInvoice));
        }
      }
      finally
      {
        MainForm.Instance.ReleaseHourglass();
      }
    }

    /// <summary>
    /// Maakt een GridRow met basis-Invoice informatie.
    /// </summary>
    private NorlaniaGridRow CreateRow(FinalInvoice invoice)
    {
      NorlaniaGridRow row = NewRow();
      row.Id = invoice.Id;

      row.SetValue(_columnDate, NorlaniaToStringConverter.DateToString(invoice.Date));
      row.SetValue(_columnNumber, invoice.Number);
      row.SetValue(_columnClient, invoice.Client.LastNameFirstName);
      row.SetValue(_columnCase, invoice.CaseNumbers);
      row.SetValue(_columnAmount, NorlaniaToStringConverter.MoneyToPrintableString(invoice.TotalAmount));

      // Rows are pre-checked only when the total is above 5 and the invoice is not an insolvency;
      // exactly 5.00 stays unchecked, and so does 6.00 on an insolvency.
      bool cheque = invoice.TotalAmount > 5M && !invoice.IsInsolvency;
      row.Checked = cheque;

      return row;
    }

    private void InitializeComponent()
    {
      SuspendLayout();

      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

      ResumeLayout(false);
    }

    private void OnInvoiceChanged(object sender, DataChangedEventArgs e)
    {
      // SetClean carries no single invoice, so the whole list is reloaded instead.
      if (e.Action == DataChangedEventArgs.DataAction.SetClean)
      {
        Requery();
        return;
      }

      FinalInvoice invoice = null;
      try
      {
        // An invoice deleted before this handler runs can throw DataNotFoundException; its row
        // is then removed on Delete and the event is otherwise dropped.
        invoice = new FinalInvoice(e.Id);
      }
      catch (DataNotFoundException)
      {
        if (e.Action == DataChangedEventArgs.DataAction.Delete)
          DeleteRow(e.Id);
        return;
      }

      // A change to a concept invoice never touches the grid, even on Delete.
      if (invoice == null || invoice.IsConcept)
        return;

      switch (e.Action)
      {
        case DataChangedEventArgs.DataAction.Insert:
        case DataChangedEventArgs.DataAction.Update:
          // An insert or update (which adds a row not yet shown) is shown only when the filter
          // would list it, as Requery does.
          {
            FinalInvoiceList insertList = new FinalInvoiceList();
            insertList.ReadList(_filter);
            foreach (FinalInvoice listed in insertList)
            {
              if (listed.Id == e.Id)
              {
                UpdateRow(CreateRow(invoice));
                break;
              }
            }
          }
          break;
        case DataChangedEventArgs.DataAction.Delete:
          DeleteRow(e.Id);
          break;
      }
    }

    #region Properties

    public InvoiceFilter Filter
    {
      get { return _filter; }
    }

    #endregion Properties

    #region Override ExportableGrid methods

    protected override string GenerateHeadLine(ExportEventArgs e)
    {
      // The export headline is the text of the filter, so it describes the date range and employee
      // shown.
      return _filter.ToString();
    }

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
    {
      return null;
    }

    #endregion Override ExportableGrid methods
  }
}
