/*
 * Shows the invoice ("declaraties") list tab. On first paint it builds the grid, task links,
 * filter links and summary panel. Every filter link writes into one shared InvoiceFilter and
 * requeries the grid with it. A delayed grid selection change relabels and enables the task links.
 * It also rebuilds the summary with grid totals and the selected invoice's lines, turnover
 * distribution, payments, reminders and memo. Everything else depends on OnFirstPaint having run,
 * because it creates the filter, the grid and the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using Ixmemex.DataModels.InvoiceModels;
using ZenvaVex.Commands;
using ZenvaVex.Controls.Filter;
using ZenvaVex.Forms.PaymentGui;
using ZenvaVex.GridControls;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.BusinessLayer.VariableDefinitions;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Tabs
{
	internal class InvoicesTab : MainTab, ITabItem
	{
		/// <summary>
		/// Active employees are read once in OnFirstPaint. They are used only to turn employee ids
		/// in a fixed turnover distribution into names in the summary.
		/// </summary>
		private readonly EmployeeList _employees = new EmployeeList();
		/// <summary>
		/// Joined between a caption and an amount so the amount lands on an indented second line,
		/// for example "Totaal bedrag:" with the money value on the line below it.
		/// </summary>
		private const string _summaryNewIndentedLine = "\n        ";
		/// <summary>
		/// The shared filter is created in OnFirstPaint and changed in place by every filter link
		/// handler. It is passed to Requery and exposed through DataFilter, so it is null until the
		/// first paint.
		/// </summary>
		private InvoiceFilter _filter;
		/// <summary>
		/// Each task field holds -1 until SetTaskBox stores the index AddTask returns.
		/// UpdateTaskBoxes uses these indices to reach the task links.
		/// </summary>
		private int _taskNewInvoice = -1;
		private int _taskShowInvoice = -1;
		private int _taskPrintInvoice = -1;
		private int _taskEnterPayment = -1;
		private int _taskSetInvoiceIsPaid = -1;
		private int _taskDistributeTurnover = -1;
		private int _taskAddMemo = -1;

		/// <summary>
		/// Only sets colours and names; the controls are built later in OnFirstPaint. ObjectName is
		/// the key used to look up the available tags.
		/// </summary>
		public InvoicesTab()
		{
			BackColor = Global.InvoiceColor;
			TabColor = Global.InvoiceDarkColor;
			TabName = "InvoicesTab";
			ObjectName = "FinalInvoice";
		}


		#region ITabItem Members

		string ITabItem.Text
		{
			get { return "Declaraties"; }
		}

		public override void OnFirstPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// The finally block releases the layout suspension and the hourglass even when a setup
			// step throws.
			try
			{
				MainForm.Instance.SetHourglass();
				SuspendLayout();
				_filter = new InvoiceFilter();
				// By default the tab shows unpaid and partly paid invoices. CreateIsPaidFilter
				// copies this value into its link, so it must be set before SetDataSelectionBox
				// runs.
				_filter.IsPaid = NoPartialYes.No | NoPartialYes.Partial;
				// A Student is limited to invoices of their own employee id. SetDataSelectionBox
				// gives them no employee link to change this.
				if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.Student)
				{
					_filter.EmployeeId = MainForm.Instance.Employee.Id;
				}
				_newGrid = new InvoiceGrid("InvoiceGrid");
				// Selection changes arrive after a delay and go to OnSelectionChangedTimerTick,
				// which refreshes the task labels and the summary.
				_newGrid.DelayedSelectionChanged += OnSelectionChangedTimerTick;
				SetGridProperties();
				CreateSearchBox();
				SetTaskBox();
				SetDataSelectionBox();
				CreateSummaryBox();
				SetTimer();
				_employees.ReadActiveEmployees();
				// Must be set before the default filter is loaded, because RefreshSummaryBox
				// returns early while this flag is false.
				_initialized = true;
				OnLoadDefaultClick(null, null);
			}
			finally
			{
				ResumeLayout();
				MainForm.Instance.ReleaseHourglass();
			}
		}

		/// <summary>
		/// Creates the task box and adds the links in display order, keeping each returned index.
		/// The tag task is added only when tags exist for "FinalInvoice".
		/// </summary>
		private void SetTaskBox()
		{
			CreateTaskBox();

			_taskNewInvoice = _taskBox.AddTask("Maak nieuwe declaratie(s)", OnCreateInvoiceClick);
			_taskShowInvoice = _taskBox.AddTask("Toon declaratie", OnShowInvoiceClick);
			_taskPrintInvoice = _taskBox.AddTask("Print declaratie", OnPrintInvoiceClick);
			_taskEnterPayment = _taskBox.AddTask("Betalingen invoeren", OnNewPaymentClick);
			_taskSetInvoiceIsPaid = _taskBox.AddTask("Zet betaling voldaan", OnSetCompletelyPaymentClick);
			_taskDistributeTurnover = _taskBox.AddTask("Verdeel omzet", OnDistributionClick);
			if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
			{
				_taskCreateTag = _taskBox.AddTask("Zet label", (sender, e) => CreateTagContextMenu<FinalInvoice>());
			}
			_taskAddMemo = _taskBox.AddTask("Voeg memo toe", OnAddMemoClick);
		}

		/// <summary>
		/// Does nothing while _refreshGrid is false. After requerying with the shared filter, it
		/// reapplies the search box text to the new rows.
		/// </summary>
		public override void RequeryGrid()
		{
			if (!_refreshGrid) return;
			_newGrid.Requery(_filter);
			_searchGroup.PerformSearch();
		}

		/// <summary>
		/// Runs both box builders again, which replaces the task and filter links and assigns new
		/// task indices.
		/// </summary>
		public void UpdateUserInterface()
		{
			SetTaskBox();
			SetDataSelectionBox();
		}

		/// <summary>
		/// The links appear in the order they are added. The employee link appears only for an
		/// Admin in the Standard structure. The company link appears in the Company structure for
		/// any user. For example, a Student in the Standard structure gets neither.
		/// </summary>
		private void SetDataSelectionBox()
		{
			CreateDataSelectionBox();
			_filterGroup.AddTask(CreateDateFilter());
			_filterGroup.AddTask(CreatePaymentDateFilter());
			_filterGroup.AddTask(CreateClientFilter());
			_filterGroup.AddTask(CreateIsPaidFilter());
			var structure = UriosCommon.BusinessLayer.Configuration.Instance.GetCompanyStructure();
			if (structure == UriosCommon.BusinessLayer.Configuration.CompanyStructure.Standard && MainForm.Instance.CurrentUserPermissions == LawyerPermission.Admin)
			{
				_filterGroup.AddTask(CreateEmployeeFilter());
			}
			else if (structure == UriosCommon.BusinessLayer.Configuration.CompanyStructure.Company)
			{
				_filterGroup.AddTask(CreateCompanyFilter());
			}
			_filterGroup.AddTask(CreateOwnerFilter());
			_filterGroup.AddTask(CreateInvoiceTypeFilter());
			_filterGroup.AddTask(CreateInvoiceDebetFilter());
			if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
			{
				_filterGroup.AddTask(CreateTagFilter(_filter));
			}
			CreateSaveLoadDefaultLabels();
		}

		private System.Windows.Forms.LinkLabel CreateEmployeeFilter()
		{
			var linkEmployeeFilter = new EmployeeFilterLink(null);
			// The selected employee id replaces the filter's EmployeeId, then the grid is
			// requeried.
			linkEmployeeFilter.FilterChanged += (a, c) =>
			{
				_filter.EmployeeId = linkEmployeeFilter.EmployeeId;
				RequeryGrid();
			};
			linkEmployeeFilter.Width = _linkWidth;
			return linkEmployeeFilter;
		}

		private System.Windows.Forms.LinkLabel CreateOwnerFilter()
		{
			var linkOwnerFilter = new EmployeeFilterLink("Dossiereigenaar");
			linkOwnerFilter.FilterChanged += (a, c) =>
			{ 
				// An empty Guid means no owner is chosen, so InvoiceIds is cleared to null.
				// Otherwise InvoiceIds becomes the precomputed id list of that owner's invoices.
				_filter.InvoiceIds = Guid.Empty.Equals(linkOwnerFilter.EmployeeId) ? null : GetOwnerInvoicesIds(linkOwnerFilter.EmployeeId);
				RequeryGrid();
			};
			linkOwnerFilter.Width = _linkWidth;
			return linkOwnerFilter;
		}

		/// <summary>
		/// Collects invoices linked to cases whose default lawyer is the given employee, using
		/// three queries. The first uses the invoice's own case, the second the cases of its
		/// invoiced activities, the third the cases of its fixed turnovers. Each query skips
		/// deleted rows in every joined table, and the result is empty when nothing matches.
		/// </summary>
		private List<Guid> GetOwnerInvoicesIds(Guid idEmployee)
		{
			var result = new List<Guid>();
			using (var caseFilter = new SelectDataCommand())
			{
				caseFilter.TableName = "Invoices";
				caseFilter.AddField("InvoicesGuid");
				caseFilter.AddInnerJoin("Cases", "InvoicesCaseGUID", "CasesGUID", false);
				caseFilter.Where.AddWhere("InvoicesIsDeleted", false);
				caseFilter.Where.AddWhere("CasesIsDeleted", false);
				caseFilter.Where.AddWhere("CasesDefaultLawyerGUID", idEmployee);
				caseFilter.Execute();
				while (caseFilter.Read())
				{
					result.Add(caseFilter.GetGuid("InvoicesGuid"));
				}
			}
			using (var activityFilter = new SelectDataCommand())
			{
				activityFilter.TableName = "Invoices";
				activityFilter.AddField("InvoicesGuid");
				activityFilter.AddInnerJoin("InvoicedActivities", "InvoicesGUID", "InvoicedActivitiesInvoiceGUID", false);
				activityFilter.AddInnerJoin("Cases", "InvoicedActivitiesCaseGUID", "CasesGUID", false);
				activityFilter.Where.AddWhere("InvoicesIsDeleted", false);
				activityFilter.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
				activityFilter.Where.AddWhere("CasesIsDeleted", false);
				activityFilter.Where.AddWhere("CasesDefaultLawyerGUID", idEmployee);
				activityFilter.Execute();
				while (activityFilter.Read())
				{
					result.Add(activityFilter.GetGuid("InvoicesGuid"));
				}
			}
			using (var fixedFilter = new SelectDataCommand())
			{
				fixedFilter.TableName = "Invoices";
				fixedFilter.AddField("InvoicesGuid");
				fixedFilter.AddInnerJoin("FixedTurnover", "InvoicesGUID", "FixedTurnoverInvoiceGUID", false);
				fixedFilter.AddInnerJoin("Cases", "FixedTurnoverCaseGUID", "CasesGUID", false);
				fixedFilter.Where.AddWhere("InvoicesIsDeleted", false);
				fixedFilter.Where.AddWhere("FixedTurnoverIsDeleted", false);
				fixedFilter.Where.AddWhere("CasesIsDeleted", false);
				fixedFilter.Where.AddWhere("CasesDefaultLawyerGUID", idEmployee);
				fixedFilter.Execute();
				while (fixedFilter.Read())
				{
					result.Add(fixedFilter.GetGuid("InvoicesGuid"));
				}
			}
			// The same invoice can come from several queries or several joined rows. For example,
			// an invoice on case A with two activities on case A is read three times, and Distinct
			// leaves one id.
			return result.Distinct().ToList();
		}
		private System.Windows.Forms.LinkLabel CreateInvoiceTypeFilter()
		{
			var linkTypeFilter = new InvoiceTypeFilter();
			linkTypeFilter.FilterChanged += (a, c) =>
			{
				_filter.InvoiceLineType = linkTypeFilter.LineType;
				RequeryGrid();
			};
			linkTypeFilter.Width = _linkWidth;
			return linkTypeFilter;
		}

		private System.Windows.Forms.LinkLabel CreateCompanyFilter()
		{
			var linkCompanyFilter = new CompanyFilterLink();
			linkCompanyFilter.FilterChanged += (a, c) =>
			{
				_filter.CompanyId = linkCompanyFilter.CompanyId;
				RequeryGrid();
			};
			linkCompanyFilter.Width = _linkWidth;
			return linkCompanyFilter;
		}

		private System.Windows.Forms.LinkLabel CreateDateFilter()
		{
			var linkDateFilter = new DateFilterLink("Datum");
			linkDateFilter.FilterChanged += (a, c) =>
			{
				// When the link is inactive, both bounds are reset to DateUnknown so an earlier
				// date range does not keep filtering.
				if (linkDateFilter.Active)
				{
					_filter.FromDate = linkDateFilter.From;
					_filter.ToDate = linkDateFilter.To;
				}
				else
				{
					_filter.FromDate = NorlaniaTypeConverter.DateUnknown;
					_filter.ToDate = NorlaniaTypeConverter.DateUnknown;
				}
				RequeryGrid();
			};
			linkDateFilter.Width = _linkWidth;
			return linkDateFilter;
		}

		private System.Windows.Forms.LinkLabel CreatePaymentDateFilter()
		{
			var linkDateFilter = new DateFilterLink("Betaaldata");
			linkDateFilter.FilterChanged += (a, c) =>
			{
				// Same pattern as the invoice date link, but it sets the payment date bounds
				// instead.
				if (linkDateFilter.Active)
				{
					_filter.FromPaymentDate = linkDateFilter.From;
					_filter.ToPaymentDate = linkDateFilter.To;
				}
				else
				{
					_filter.FromPaymentDate = NorlaniaTypeConverter.DateUnknown;
					_filter.ToPaymentDate = NorlaniaTypeConverter.DateUnknown;
				}
				RequeryGrid();
			};
			linkDateFilter.Width = _linkWidth;
			return linkDateFilter;
		}


		private System.Windows.Forms.LinkLabel CreateClientFilter()
		{
			var linkClientFilter = new ClientFilterLink();
			linkClientFilter.FilterChanged += (a, c) =>
			{
				_filter.ClientId = linkClientFilter.ClientId;
				RequeryGrid();
			};
			linkClientFilter.Width = _linkWidth;
			return linkClientFilter;
		}


		private System.Windows.Forms.LinkLabel CreateIsPaidFilter()
		{
			var result = new IsPaidFilterLink();
			// The link starts from the filter's current IsPaid value, so it shows the
			// unpaid-or-partial default set in OnFirstPaint.
			result.Value = _filter.IsPaid;
			result.FilterChanged += (a, c) =>
			{
				_filter.IsPaid = result.Value;
				RequeryGrid();
			};
			result.Width = _linkWidth;
			return result;
		}



		private System.Windows.Forms.LinkLabel CreateInvoiceDebetFilter()
		{
			var linkDebetFilter = new IsDebetFilterLink();
			// Here the direction is reversed: the link's initial IsDebet is copied into the filter
			// at once, so filter and link agree before any change event.
			_filter.IsDebet = linkDebetFilter.IsDebet;
			linkDebetFilter.FilterChanged += (a, c) =>
			{
				_filter.IsDebet = linkDebetFilter.IsDebet;
				RequeryGrid();
			};
			linkDebetFilter.Width = _linkWidth;
			return linkDebetFilter;
		}

		/// <summary>
		/// Uses only the single selected row id.
		/// </summary>
		private void OnNewPaymentClick(object sender, System.EventArgs e)
		{
			InvoiceCommands.AddPayment(_newGrid.GetSelectedRowId());
		}

		/// <summary>
		/// For each selected invoice with a positive AmountToPay, saves a Regular payment dated
		/// today for that full amount. For example, AmountToPay 300 gives a payment of 300, and
		/// invoices at zero or below are skipped. Confirmation is asked only when more than one
		/// invoice is selected.
		/// </summary>
		private void OnSetCompletelyPaymentClick(object sender, System.EventArgs e)
		{
			var selected = _newGrid.GetSelectedRowIds();
			if(selected.Count == 0)
			{
				return;
			}
			if (selected.Count > 1)
			{
				if (System.Windows.Forms.DialogResult.Yes != System.Windows.Forms.MessageBox.Show("Weet u zeker dat u " + selected.Count + " declaraties op betaald wil zetten.", "Zet betaling voldaan", System.Windows.Forms.MessageBoxButtons.YesNo))
				{
					return;
				}
			}
			var filter = new InvoiceFilter();
			filter.InvoiceIds = selected;
			var invoices = new FinalInvoiceList();
			// The invoices are read again by id, so the amounts come from stored data rather than
			// from the grid rows.
			invoices.ReadList(filter);
			foreach(var inv in invoices)
			{
				if (inv.AmountToPay > 0)
				{
					var p = new Payment();
					p.Date = DateTime.Today;
					p.Amount = inv.AmountToPay;
					p.InvoiceId = inv.Id;
					p.Type = PaymentType.Regular;
					p.Save();
				}
			}
		}

		private void OnPrintInvoiceClick(object sender, System.EventArgs e)
		{
			InvoiceCommands.PrintInvoices(_newGrid.GetSelectedRowIds());
		}

		private void OnCreateInvoiceClick(object sender, System.EventArgs e)
		{
			InvoiceCommands.CreateInvoices();
		}

		private void OnShowInvoiceClick(object sender, System.EventArgs e)
		{
			InvoiceCommands.ShowInvoices(_newGrid.GetSelectedRowIds());
		}

		private void OnDistributionClick(object sender, System.EventArgs e)
		{
			InvoiceCommands.ShowDistribution(_newGrid.GetSelectedRowId());
		}
		protected override void OnSelectionChangedTimerTick(object sender, System.EventArgs e)
		{
			UpdateTaskBoxes();
			RefreshSummaryBox();
		}

		/// <summary>
		/// Sets the task captions to the selection size, then enables or disables the links. Show,
		/// print, mark paid and tag need at least one selected row; distribute and memo need
		/// exactly one.
		/// </summary>
		private void UpdateTaskBoxes()
		{
			// In some cases, this method was called when we are closing the form.
			// This caused an error, therefor we check if the main windows' taskbox is available.
			if (_taskBox == null)
			{
				return;
			}
			if (_newGrid == null)
			{
				return;
			}
			// BeginInvoke queues this same method on the task box's thread and returns at once, so
			// the update runs later on the UI thread.
			if (_taskBox.InvokeRequired)
			{
				_taskBox.BeginInvoke(new System.Windows.Forms.MethodInvoker(UpdateTaskBoxes));
				return;
			}
			int rowCount = _newGrid.SelectedRowCount();
			// With one selected row the caption reads "Print declaratie"; with three it reads
			// "Print 3 declaraties".
			string prefix = rowCount == 1 ? "declaratie" : rowCount + " declaraties";
			_taskBox[_taskPrintInvoice].Text = "Print " + prefix;
			_taskBox[_taskShowInvoice].Text = "Toon " + prefix;
			// Reads "Bewerk memo" only when exactly one row is selected and it has a memo. The
			// rowCount check ensures First has a line to return.
			_taskBox[_taskAddMemo].Text = rowCount == 1 && _newGrid.GetSelectedLines<InvoiceGridLineDataModel>().First().HasMemo ? "Bewerk memo" : "Voeg memo toe";
			bool singleSelect = rowCount == 1;
			bool multiSelect = rowCount >= 1;
			EnableTask(_taskShowInvoice, multiSelect);
			EnableTask(_taskPrintInvoice, multiSelect);
			EnableTask(_taskSetInvoiceIsPaid, multiSelect);
			EnableTask(_taskDistributeTurnover, singleSelect);
			EnableTask(_taskCreateTag, multiSelect);
			EnableTask(_taskAddMemo, singleSelect);
		}

		/// <summary>
		/// Clears and rebuilds the whole summary: grid totals, selection totals, then details of
		/// the selected invoice. The console lines mark entry and exit with the thread id.
		/// </summary>
		private void RefreshSummaryBox()
		{
			Console.WriteLine(Thread.CurrentThread.ManagedThreadId + ": RenderSummary: Enter");
			try
			{
				// In some cases, this method was called when we are closing the form.
				// This caused an error, therefor we check if the main windows' summary box is available.
				if (!_initialized || _summaryGroup == null || _newGrid == null)
				{
					return;
				}
				if (_summaryGroup.InvokeRequired)
				{
					_summaryGroup.BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshSummaryBox));
					return;
				}
				_summaryGroup.Clear();
				SummaryTotal();
				SummarySelectedTotal();
				// An empty id means nothing is selected, so only the totals are shown.
				var invoiceId = _newGrid.GetSelectedRowId();
				if (invoiceId == Guid.Empty)
				{
					return;
				}
				var invoice = new FinalInvoice(invoiceId);
				// The heading is the invoice number when there is one. Otherwise it is the invoice
				// date with the client's company name, or with the last name when the company name
				// is empty.
				if (invoice.Number.Length > 0)
				{
					_summaryGroup.AddBoldLabel(invoice.Number);
					if (invoice.Client.CompanyName.Length > 0)
					{
						_summaryGroup.AddLabel(invoice.Client.CompanyName);
					}
					_summaryGroup.AddLabel(invoice.Client.LastName);
				}
				else if (invoice.Client.CompanyName.Length > 0)
				{
					_summaryGroup.AddBoldLabel(NorlaniaToStringConverter.DateToString(invoice.Date) + " " + invoice.Client.CompanyName);
				}
				else
				{
					_summaryGroup.AddBoldLabel(NorlaniaToStringConverter.DateToString(invoice.Date) + " " + invoice.Client.LastName);
				}
				_summaryGroup.AddUnderlineLabel(Environment.NewLine + "Declaratie");
				var dummyBody = new DummyInvoiceBody();
				dummyBody.Invoice = invoice;
				foreach (var l in invoice.GetAllLines())
				{
					// Lines of type Other always show a fixed caption. Other descriptions have
					// their variables filled in from a DummyInvoiceBody that wraps this invoice.
					string description = l.Type == LineType.Other ? "Kantoorkosten" : l.Description.SubstituteVariables(dummyBody);
					_summaryGroup.AddLabel(description + _summaryNewIndentedLine + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(l.Amount));
				}
				foreach (var fixedTurnover in invoice.GetAllFixedTurnovers())
				{
					if (!string.IsNullOrEmpty(fixedTurnover.Distribution))
					{
						// The heading is added once for each fixed turnover with a non-empty
						// distribution, so several such turnovers give several sections.
						_summaryGroup.AddUnderlineLabel(Environment.NewLine + "Omzet verdeling Honorarium");
						var distribution = fixedTurnover.GetDistribution();
						foreach (var kvp in distribution)
						{
							// Employees with a zero share are left out. A key that matches no
							// active employee read at first paint is shown with its amount only.
							if (kvp.Value == 0)
							{
								continue;
							}
							_summaryGroup.AddLabel(_employees.FirstOrDefault(x => x.Id == kvp.Key)?.FullName 
													+ _summaryNewIndentedLine
													+ kvp.Value.MoneyToPrintableStringWithCurrencySymbol());
						}
					}
				}
				_summaryGroup.AddUnderlineLabel(Environment.NewLine + "Betalingen");
				var filter = new PaymentFilter();
				filter.InvoiceId = invoiceId;
				filter.SortByDate = true;
				var payments = new PaymentList();
				payments.ReadList(filter);
				if (payments.Count == 0)
				{
					_summaryGroup.AddLabel("geen");
				}
				else
				{
					foreach(var p in payments)
					{
						var interactiveLink = new System.Windows.Forms.LinkLabel();
						interactiveLink.Tag = p.Id;
						string paymentDetail = string.Empty;
						// Cash and Regular payments show their date when one is set, since Ticks
						// above 0 means a date is present. Credit payments show the credit
						// invoice's number, or its date when it has no number. The amount is
						// always appended, so other types show only a leading space and the
						// amount.
						if (p.Type == PaymentType.Cash || p.Type == PaymentType.Regular)
						{
							if (p.Date.Ticks > 0)
							{
								paymentDetail += NorlaniaToStringConverter.DateToString(p.Date);
							}
						}
						else if (p.Type == PaymentType.Credit)
						{
							paymentDetail = "creditering ";
							if (p.CreditInvoiceId != Guid.Empty)
							{
								var creditInvoice = new FinalInvoice(p.CreditInvoiceId);
								if (!String.IsNullOrEmpty(creditInvoice.Number))
								{
									paymentDetail += creditInvoice.Number;
								}
								else
								{
									paymentDetail += NorlaniaToStringConverter.DateToString(creditInvoice.Date);
								}
							}
						}
						else if (p.Type == PaymentType.Uncollectible)
						{
							paymentDetail = "oninbaar";
						}
						else if (p.Type == PaymentType.ThirdPartyMonies)
						{
							paymentDetail = "derdengeld";
						}
						paymentDetail = paymentDetail + " " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(p.Amount);
						interactiveLink.Text = paymentDetail;
						// The payment id kept in Tag lets OnPaymentClick open that payment for
						// editing.
						interactiveLink.Click += OnPaymentClick;
						_summaryGroup.AddControl(interactiveLink);
						if (!String.IsNullOrEmpty(p.Memo))
						{
							_summaryGroup.AddLabel(p.Memo);
						}
					}
					// The settled-or-percentage status appears only when at least one payment
					// exists. For example, 250 paid of 1000 gives 0.25, shown as a percentage. A
					// TotalAmount of 0 skips the division.
					if (invoice.IsSettled == Trivalent.True)
					{
						_summaryGroup.AddLabel("voldaan");
					}
					else if (invoice.TotalAmount != 0)
					{
						_summaryGroup.AddLabel((invoice.AmountPaid / invoice.TotalAmount).PercentageToPrintableString() + " voldaan");
						_summaryGroup.AddLabel("Nog te voldoen: " + _summaryNewIndentedLine + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(invoice.AmountToPay));
					}
				}
				SummaryReminders(invoiceId);
				SummaryMemo(invoice);
			}
			catch (InvalidOperationException a)
			{
				// This can happen while the user is clicking.
				Console.WriteLine(a.Message);
				Console.WriteLine(a.StackTrace);
			}
			finally
			{
				Console.WriteLine(Thread.CurrentThread.ManagedThreadId + ": RenderSummary: Exit");
			}
		}

		/// <summary>
		/// Adds nothing when the memo is null, empty or only whitespace. Clicking the memo text
		/// opens the memo for that invoice.
		/// </summary>
		private void SummaryMemo(FinalInvoice invoice)
		{
			if (string.IsNullOrWhiteSpace(invoice?.Memo))
			{
				return;
			}
			_summaryGroup.AddUnderlineLabel(Environment.NewLine + "Memo");
			var interactiveLink = new System.Windows.Forms.LinkLabel();
			interactiveLink.Text = invoice.Memo;
			interactiveLink.Tag = invoice.Id;
			interactiveLink.Click += (sender, e) => InvoiceCommands.ShowInvoiceMemo(invoice.Id);
			_summaryGroup.AddControl(interactiveLink);
		}

		/// <summary>
		/// Counts all grid rows, not just the selection, and uses "regel" for exactly one. The cast
		/// relies on OnFirstPaint having created the grid as an InvoiceGrid.
		/// </summary>
		private void SummaryTotal()
		{
			{
				_summaryGroup.AddBoldLabel("Totalen:");
				if (_newGrid.RowCount == 1)
				{
					_summaryGroup.AddLabel("Aantal: 1 regel");
				}
				else
				{
					_summaryGroup.AddLabel("Aantal: " + _newGrid.RowCount + " regels");
				}
				_summaryGroup.AddLabel("Totaal bedrag:" + _summaryNewIndentedLine + ((InvoiceGrid)_newGrid).TotalAmount.MoneyToPrintableStringWithCurrencySymbol());
				_summaryGroup.AddLabel("Nog te ontvangen:" + _summaryNewIndentedLine + ((InvoiceGrid)_newGrid).TotalToReceive.MoneyToPrintableStringWithCurrencySymbol());
				_summaryGroup.AddEmptyLine();
			}
		}

		/// <summary>
		/// Shown only for two or more selected rows; a single selection is detailed further down
		/// instead.
		/// </summary>
		private void SummarySelectedTotal()
		{
			{
				if (_newGrid.GetSelectedRowIds().Count < 2)
				{
					return;
				}
				_summaryGroup.AddBoldLabel("Selectie:");
				_summaryGroup.AddLabel("Aantal: " + _newGrid.GetSelectedRowIds().Count + " regels");
				_summaryGroup.AddLabel("Totaal bedrag:" + _summaryNewIndentedLine + ((InvoiceGrid)_newGrid).TotalSelectedAmount.MoneyToPrintableStringWithCurrencySymbol());
				_summaryGroup.AddLabel("Nog te ontvangen:" + _summaryNewIndentedLine + ((InvoiceGrid)_newGrid).TotalSelectedToReceive.MoneyToPrintableStringWithCurrencySymbol());
				_summaryGroup.AddEmptyLine();
			}
		}

		/// <summary>
		/// Walks the reminder enumerator, adding one clickable line per reminder in the form "type:
		/// date". It writes "geen" when the enumerator yields nothing.
		/// </summary>
		private void SummaryReminders(Guid invoiceId)
		{
			IEnumerator<Reminder> e = ReminderList.GetRemindersForInvoice(invoiceId);
			_summaryGroup.AddUnderlineLabel(Environment.NewLine + "Herinneringen");
			var results = false;
			while (e.MoveNext())
			{
				var interactiveLink = new System.Windows.Forms.LinkLabel();
				interactiveLink.Text = e.Current.Type.ShortName + ": " + NorlaniaToStringConverter.DateToString(e.Current.Date);
				interactiveLink.Tag = e.Current.Id;
				// The handler reads the id back from Tag, which this link's own Tag set just
				// above.
				interactiveLink.Click += (a, c) => ReminderCommands.ShowReminder((Guid)interactiveLink.Tag);
				_summaryGroup.AddControl(interactiveLink);
				results = true;
			}
			if (!results)
			{
				_summaryGroup.AddLabel("geen");
			}
		}

		/// <summary>
		/// Expects a LinkLabel whose Tag holds a payment id, as built in RefreshSummaryBox; other
		/// senders are ignored.
		/// </summary>
		private void OnPaymentClick(object sender, System.EventArgs e)
		{
			var link = sender as System.Windows.Forms.LinkLabel;
			if(link == null)
			{
				return;
			}
			var ep = new EditPayment((Guid)link.Tag);
			ep.ShowForm();
		}

		/// <summary>
		/// Opens the invoice of the double-clicked row by its data id.
		/// </summary>
		private void OnGridRowDoubleClicked(object sender, GridClickedEventArgs e)
		{
			InvoiceCommands.ShowInvoice(e.DataId);
		}

		private void OnAddMemoClick(object sender, EventArgs e)
		{
			InvoiceCommands.ShowInvoiceMemo(_newGrid.GetSelectedRowId());
		}
		#endregion

		#region MainTab override members

		/// <summary>
		/// Gives the base tab the shared filter, which is null until the first paint.
		/// </summary>
		protected override IDataFilter DataFilter
		{
			get { return _filter; }
		}

		#endregion
	}
}
