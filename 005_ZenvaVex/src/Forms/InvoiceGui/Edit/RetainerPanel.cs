/*
 * Shows the retainers an invoice can settle in a checkable grid, and stores the chosen retainers,
 * the settlement mode and the show-settlement flag back on the DebetConceptInvoice. RetainerGrid
 * fills one row per retainer from GetAvailableRetainers, keyed by retainer Id, and reloads itself
 * on the global RetainerChanged event once an invoice has been loaded. RetainerPanel builds its
 * check box and radio buttons in the constructor but creates the grid only in OnCreateControl. So
 * a ReadProperties call before creation skips the grid load, and OnCreateControl repeats it. Both
 * classes unsubscribe from DataChangedEventListener in Dispose.
 */
using System;
using System.Windows.Forms;

using Norlania.GUI;
using Norlania.BusinessLogic;
using Norlania.Library.Comparers;
using Norlania.Library.DataTypes;
using Norlania.Library.Converters;
using ZenvaVex.GridControls;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.InvoiceGui.Edit
{
	/// <summary>
	/// The RetainerGrid implements a two-state grid, the check box
	/// indicates whether a retainer is selected for invoice settlement.
	/// </summary>
	class RetainerGrid : UriosGrid
	{
		/// <summary>
		/// Column indexes returned by AddColumn, which CreateGridRow uses to place each value.
		/// </summary>
		private readonly int _columnDate;
		private readonly int _columnInvoice;
		private readonly int _columnCase;
		private readonly int _columnTotalAmount;
		private readonly int _columnAmountLeft;
		private readonly int _columnVat;
		private readonly int _columnOfficeCosts;
		/// <summary>
		/// Invoice of the last load. It stays null until LoadRetainers has run, and while it is
		/// null OnRetainerChanged does nothing.
		/// </summary>
		private DebetConceptInvoice _invoice;

		public RetainerGrid()
			: base()
		{
			this.GridStyle = NorlaniaGridStyle.Detail;

			var columnDate = new NorlaniaGridColumn("Datum", this._x75);
			columnDate.Comparer = DateStringComparer.Instance;
			columnDate.WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSize;
			this._columnDate = this.AddColumn(columnDate);

			this._columnInvoice = this.AddColumn("Declaratie");
			this._columns[this._columnInvoice].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSize;
			this._columnCase = this.AddColumn("Dossier");
			this._columns[this._columnCase].WidthType = NorlaniaGridColumn.ColumnWidthType.WidestValue;

			var columnAmountTotal = new NorlaniaGridColumn("Totaal", this.DpiAwareX(75));
			// Amount and percentage columns hold formatted strings, so they sort with
			// NumericStringComparer and are right-aligned.
			columnAmountTotal.Comparer = NumericStringComparer.Instance;
			columnAmountTotal.AlignLeft = false;
			this._columnTotalAmount = this.AddColumn(columnAmountTotal);

			var columnAmountLeft = new NorlaniaGridColumn("Restant", this.DpiAwareX(75));
			columnAmountLeft.Comparer = NumericStringComparer.Instance;
			columnAmountLeft.AlignLeft = false;
			this._columnAmountLeft = this.AddColumn(columnAmountLeft);

			var columnVat = new NorlaniaGridColumn("Btw", this.DpiAwareX(40));
			columnVat.Comparer = NumericStringComparer.Instance;
			columnVat.AlignLeft = false;
			this._columnVat = this.AddColumn(columnVat);

			var columnOffice = new NorlaniaGridColumn("Kantoorkosten", this.DpiAwareX(40));
			columnOffice.Comparer = NumericStringComparer.Instance;
			columnOffice.AlignLeft = false;
			this._columnOfficeCosts = this.AddColumn(columnOffice);

			this.MaxTextLinesPerRow = 1;

			// Subscription to a global singleton. Dispose removes it so the listener no longer
			// holds a reference to the grid.
			DataChangedEventListener.Instance.RetainerChanged += this.OnRetainerChanged;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DataChangedEventListener.Instance.RetainerChanged -= this.OnRetainerChanged;
			}
			base.Dispose(disposing);
		}

		private void OnRetainerChanged(object sender, Norlania.DataAccess.AbstractClasses.DataChangedEventArgs e)
		{
			if (this._invoice == null) return;

			this.LoadRetainers(this._invoice);
		}

		/// <summary>
		/// Clears and refills the grid, then remembers the invoice so later RetainerChanged events
		/// reload that same invoice. Check states are set afterwards by the panel.
		/// </summary>
		public void LoadRetainers(DebetConceptInvoice invoice)
		{
			this.Clear();

			foreach (Retainer retainer in invoice.GetAvailableRetainers())
			{
				this.AddRow(this.CreateGridRow(retainer));
			}

			this._invoice = invoice;
		}

		private NorlaniaGridRow CreateGridRow(Retainer retainer)
		{
			NorlaniaGridRow row = this.NewRow();
			// The row Id is the retainer Id; the panel checks rows and reads the checked ones by
			// these ids.
			row.Id = retainer.Id;

			// A retainer without an invoice shows "geen" and leaves the date empty. Otherwise the
			// date and number come from the FinalInvoice with that Id.
			if (retainer.InvoiceId == Guid.Empty)
			{
				row.SetValue(this._columnInvoice, "geen");
			}
			else
			{
				FinalInvoice invoice = new FinalInvoice(retainer.InvoiceId);
				row.SetValue(this._columnDate, NorlaniaToStringConverter.DateToString(invoice.Date));
				row.SetValue(this._columnInvoice, invoice.Number);
			}

			// The case column stays empty when no case is linked.
			if (retainer.CaseId != Guid.Empty)
			{
				Case caseEntity = new Case(retainer.CaseId);
				row.SetValue(this._columnCase, caseEntity.ToString());
			}

			row.SetValue(this._columnTotalAmount, NorlaniaToStringConverter.MoneyToPrintableString(retainer.Amount));
			row.SetValue(this._columnAmountLeft, NorlaniaToStringConverter.MoneyToPrintableString(retainer.AmountLeft));
			row.SetValue(this._columnVat, NorlaniaToStringConverter.PercentageToPrintableString(retainer.VatPercentage));
			row.SetValue(this._columnOfficeCosts, NorlaniaToStringConverter.PercentageToPrintableString(retainer.OfficeCostPercentage));

			return row;
		}

		/// <summary>
		/// Supplies null for both the export headline and the export total row.
		/// </summary>
		protected override string GenerateHeadLine(ExportEventArgs e)
		{
			return null;
		}

		protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
		{
			return null;
		}
	}

	/// <summary>
	/// The RetainerPanel is used to select oustanding retainers
	/// for settlement (verrekening voorschotten) to be added to a
	/// debet invoice.
	/// </summary>
	class RetainerPanel : WizardPanel
	{
		private RetainerGrid		_gridRetainers;
		private DebetConceptInvoice	_invoice;
		private RadioButton			_radioNoSettlement;
		private RadioButton			_radioSettleCompletely;
		private RadioButton			_radioSettleToZero;
		private CheckBox			_checkShowRetainerSettlement;

		public RetainerPanel()
			: base()
		{
			// The check box and radios are created here but added to Controls only in
			// OnCreateControl. Each radio sits one line below the previous one, with an empty line
			// after the check box.
			int top = 0;

			// Radio buttons
			this._checkShowRetainerSettlement = GuiMethods.CreateCheckBox("Toon depotberekening", this._x10, top);
			top += 2 * this._lineHeight;

			this._radioNoSettlement = GuiMethods.CreateRadioButton("Geen voorschot verrekenen", this._x10, top);
			top += this._lineHeight;

			this._radioSettleCompletely = GuiMethods.CreateRadioButton("Voorschot volledig verrekenen", this._x10, top);
			top += this._lineHeight;

			this._radioSettleToZero = GuiMethods.CreateRadioButton("Voorschot verrekenen tot 0", this._x10, top);
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			this.Controls.Add(this._checkShowRetainerSettlement);
			this.Controls.Add(this._radioNoSettlement);
			this.Controls.Add(this._radioSettleCompletely);
			this.Controls.Add(this._radioSettleToZero);

			// The grid fills the space below the last radio and stretches with the panel through
			// its anchors.
			this._gridRetainers = new RetainerGrid();
			this._gridRetainers.Name = "InvoiceSelectRetainersGrid";
			this._gridRetainers.Top = this._radioSettleToZero.Bottom + this._y10;
			this._gridRetainers.Width = this.ClientSize.Width;
			this._gridRetainers.Height = this.ClientSize.Height - this._gridRetainers.Top;
			this._gridRetainers.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
			this.Controls.Add(this._gridRetainers);

			// Loads the grid for an invoice stored by an earlier ReadProperties, whose own grid
			// load was skipped because the grid did not exist yet.
			if (this._invoice != null)
			{
				this.ReadProperties(this._invoice);
			}

			// Subscribes to ReminderChanged; the matching removal is in Dispose.
			DataChangedEventListener.Instance.ReminderChanged += this.OnReminderChanged;
		}

		private void OnReminderChanged(object sender, Norlania.DataAccess.AbstractClasses.DataChangedEventArgs e)
		{
			this.LoadRetainers();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DataChangedEventListener.Instance.ReminderChanged -= this.OnReminderChanged;
			}
			base.Dispose(disposing);
		}

		public override void ReadProperties(IBusinessObject obj)
		{
			// Accepts only a DebetConceptInvoice. Any other object or null throws
			// ArgumentNullException, after _invoice has already been set to null.
			this._invoice = obj as DebetConceptInvoice;
			if (this._invoice == null)
			{
				throw new ArgumentNullException("The object to edit is null or not a Invoice.", "obj");
			}

			this.LoadRetainers();

			this.RetainerSettlement = this._invoice.RetainerSettlement;
			this._checkShowRetainerSettlement.Checked = this._invoice.ShowRetainerSettlement;

		}

		private void LoadRetainers()
		{
			// Does nothing until both the invoice and the grid exist. It reloads the rows, clears
			// all checks, then checks the ids the invoice lists as settleable, so the check state
			// comes from the invoice and not from an earlier selection in the grid.
			if (this._invoice == null || this._gridRetainers == null) return;

			this._gridRetainers.LoadRetainers(this._invoice);
			this._gridRetainers.CheckNone();
			this._gridRetainers.CheckRows(this._invoice.SettleableRetainerIds);
		}

		public override void WriteProperties(IBusinessObject obj)
		{
			// Returns without writing if no invoice was read or the grid does not exist. Otherwise
			// it requires the same instance and copies the checked row ids, the radio choice and
			// the check box onto the invoice.
			if (this._invoice == null) return;

			if (this._gridRetainers == null) return;

			if (obj != this._invoice)
			{
				throw new ArgumentException("The object to write to is not the same" +
											" object we read from.", "obj");
			}

			this._invoice.SetSettleableRetainers(this._gridRetainers.GetCheckedRowIds());
			this._invoice.RetainerSettlement = this.RetainerSettlement;
			this._invoice.ShowRetainerSettlement = this._checkShowRetainerSettlement.Checked;
		}

		public UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement RetainerSettlement
		{
			get
			{
				// Checked radios are tested in the order None, SettleToZero, SettleCompletely;
				// when none is checked, the result is None.
				if (this._radioNoSettlement.Checked)
					return UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.None;
				else if (this._radioSettleToZero.Checked)
					return UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.SettleToZero;
				else if (this._radioSettleCompletely.Checked)
					return UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.SettleCompletely;
				else
					return UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.None;
			}
			set
			{
				switch (value)
				{
					case UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.None:
						this._radioNoSettlement.Checked = true;
						break;
					case UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.SettleToZero:
						this._radioSettleToZero.Checked = true;
						break;
					case UriosCommon.DatabaseLayer.Enumerations.RetainerSettlement.SettleCompletely:
						this._radioSettleCompletely.Checked = true;
						break;
					// Any value outside the three known members selects the no-settlement radio.
					default:
						this._radioNoSettlement.Checked = true;
						break;
				}
			}
		}
	}
}
