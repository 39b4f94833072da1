/*
 * Lists draft invoices with date, client, case numbers and subject, limited to the current
 * employee when the user only has rights to their own lines. One InvoiceFilter, built in the
 * constructor, drives the initial load, every full Requery and the export headline. Invoice change
 * events either reload the grid, remove a row, or reload the single changed invoice and add,
 * update or remove its row. That depends on the action and on whether the invoice still passes the
 * filter.
 */
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer;
using Enumerations = UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.GridControls
{
	public class ConceptInvoiceGrid : UriosGrid
	{
		private readonly int _columnDate;
		private readonly int _columnClient;
		private readonly int _columnCase;
		private readonly int _columnConcerning;

		/// <summary>
		/// Built once in the constructor and never replaced. IsConcept is always true, and
		/// EmployeeId is set only for Ownlines users, otherwise it stays Guid.Empty, which
		/// OnInvoiceChanged treats as no employee restriction.
		/// </summary>
		private InvoiceFilter _filter;

		public ConceptInvoiceGrid()
		{
			Name = "ConceptInvoiceGrid";

			HeaderBackColor = Global.InvoiceDarkColor;
			GridStyle = NorlaniaGrid.NorlaniaGridStyle.Memo;

			_columnDate = AddColumn("Datum", _x75);
			_columns[_columnDate].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;
			// Dates are stored as display strings, so this column needs a date-aware comparer to
			// sort in date order rather than text order.
			_columns[_columnDate].Comparer = DateStringComparer.Instance;

			_columnClient = AddColumn("Relatie");
			_columns[_columnClient].WidthType = NorlaniaGridColumn.ColumnWidthType.Variable;

			_columnCase = AddColumn("Dossier");
			_columns[_columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;
			_columns[_columnCase].MaxWidth = _x100;

			_columnConcerning = AddColumn("Inzake");
			_columns[_columnConcerning].WidthType = NorlaniaGridColumn.ColumnWidthType.Fixed;

			MaxTextLinesPerRow = 1;

			DataChangedEventListener.Instance.InvoiceChanged += OnInvoiceChanged;
			Disposed += (s, e) => DataChangedEventListener.Instance.InvoiceChanged -= OnInvoiceChanged;

            _filter = new InvoiceFilter {IsConcept = true};
            // Ownlines users only see drafts of their own employee id.
            if (MainForm.Instance.CurrentUserPermissions == Enumerations.LawyerPermission.Ownlines)
            {
                _filter.EmployeeId = MainForm.Instance.Employee.Id;
            }
            
			Requery();
		}

	    public void Requery()
		{
			MainForm.Instance.SetHourglass();

			try
			{
				Clear();

		        var invoiceList = new ConceptInvoiceList();
		        // The list is read with the shared filter, so a full reload applies the same
		        // restrictions as single-row updates.
		        invoiceList.ReadList(_filter);

		        foreach (var invoice in invoiceList)
		        {
		            AddRow(CreateRow(invoice));
		        }
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}

		private NorlaniaGridRow CreateRow(Invoice invoice)
		{
			var result = NewRow();

			result.Id = invoice.Id;
			result.SetValue(_columnDate, NorlaniaToStringConverter.DateToString(invoice.Date));
			result.SetValue(_columnClient, invoice.Client.LastNameFirstName);
			result.SetValue(_columnCase, invoice.CaseNumbers);
			result.SetValue(_columnConcerning, invoice.Concerning);

			return result;
		}

		private void InitializeComponent()
		{
            this.SuspendLayout();

            //
            // ConceptInvoiceGrid
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ResumeLayout(false);
        }

		/// <summary>
		/// Refresh reloads everything. Delete removes the row without loading the invoice. Every
		/// other action loads the invoice by id first.
		/// </summary>
		private void OnInvoiceChanged(object sender, DataChangedEventArgs e)
		{
			if (e.Action == DataChangedEventArgs.DataAction.Refresh)
			{
				Requery();
				return;
			}

			if (e.Action == DataChangedEventArgs.DataAction.Delete)
			{
				DeleteRow(e.Id);
				return;
			}

			ConceptInvoice invoice = null;
		    try
		    {
		        // An invoice that no longer exists gives DataNotFoundException, and the grid is
		        // then left unchanged.
		        invoice = new ConceptInvoice(e.Id);
		    }
		    catch (DataNotFoundException)
		    {
		        return;
		    }

		    // Invoices that are no longer drafts, or are of another employee than the filter's, are
		    // not added or updated here; an edited one is removed.
		    if (invoice == null || !invoice.IsConcept || (_filter.EmployeeId != System.Guid.Empty && invoice.EmployeeId != _filter.EmployeeId))
		    {
		        if (e.Action == DataChangedEventArgs.DataAction.Edit)
		        {
		            DeleteRow(e.Id);
		        }
                return;
		    }

		    // A New action for an invoice that passes the checks adds a row, and an Edit replaces
		    // the row that has the same id.
		    switch (e.Action)
			{
				case DataChangedEventArgs.DataAction.New:
					AddRow(CreateRow(invoice));
					break;
				case DataChangedEventArgs.DataAction.Edit:
					UpdateRow(CreateRow(invoice));
					break;
				case DataChangedEventArgs.DataAction.Delete:
					DeleteRow(e.Id);
					break;
			}
		}

        /// <summary>
        /// Geeft het filter van het overzicht van conceptfacturen.
        /// </summary>
        public InvoiceFilter Filter
        {
            get { return _filter; }
        }

        protected override string GenerateHeadLine(NorlaniaGrid.ExportEventArgs e)
		{
			// The export headline is the text of the filter, so it states which drafts the export
			// holds.
			return _filter.ToString();
		}

		protected override NorlaniaGridRow GenerateTotalRow(NorlaniaGrid.ExportEventArgs e)
		{
			return null;
		}
	}
}
