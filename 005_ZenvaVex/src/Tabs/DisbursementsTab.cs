/*
 * Shows disbursements ("Verschotten") in a grid, with a task box to enter, edit, delete, cancel
 * and activate them, a data selection box of filter links, and a summary box of totals. The
 * controls are built lazily on the first paint, once the `_initialized` flag is checked. Each
 * filter link copies its value into the shared `_filter` and calls `RequeryGrid`, which reloads
 * the grid with that filter and reruns the search. The grid's delayed selection event relabels and
 * enables the tasks and redraws the summary, posting itself to the UI thread when called from
 * another thread. Bulk changes to many selected rows go through a context menu whose items each
 * write one column for every selected id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Ixmemex.DataModels.DisbursementModels;

namespace ZenvaVex.Tabs
{
	/// <summary>
	/// Samenvatting description for DisbursementsTab.
	/// </summary>
	internal class DisbursementsTab : MainTab, ITabItem
	{
		#region Members

		/// <summary>
		/// Shared filter state: created in InitializeComponent with IsBilled No and CasePhase Open,
		/// changed in place by every filter link handler, passed to the grid's Requery and exposed
		/// through DataFilter.
		/// </summary>
		private DisbursementFilter _filter;
		/// <summary>
		/// Task indices stay -1 until SetTaskBox stores the index AddTask returns; UpdateTaskBoxes
		/// uses them to index `_taskBox` for relabelling and enabling.
		/// </summary>
		private int _taskEdit = -1;
		private int _taskDelete = -1;
		private int _taskCancel = -1;
		private int _taskActivate = -1;
		/// <summary>
		/// Shown only by OnEditDisbursement when two or more rows are selected; its items set date,
		/// case, VAT or description for the whole selection.
		/// </summary>
		private ContextMenu _menuMultiEdit;
		private MenuItem _menuSetCase;
		#endregion
		#region Constructor and destructor
		/// <summary>
		/// Only sets colours and names; no controls exist until the first paint. ObjectName is the
		/// key used with TagList to decide whether tag tasks and filters appear.
		/// </summary>
		public DisbursementsTab()
		{
			BackColor = Global.DisbursementColor;
			TabColor = Global.DisbursementDarkColor;
			TabName = "DisbursementsTab";
			ObjectName = "Disbursement";
		}

		#endregion

		#region ITabItem Members
		string ITabItem.Text
		{
			get { return @"Verschotten"; }
		}
		#endregion

		#region Rendering of the Disbursements tab

		/// <summary>
		/// Runs on every paint, but InitializeComponent returns at once after the first successful
		/// build because of the `_initialized` guard.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeComponent();
		}
		/// <summary>
		/// Render all Controls of the page
		/// </summary>
		private void InitializeComponent()
		{
			if (_initialized)
				return;
			MainForm.Instance.SetHourglass();
			try
			{
				// ----- Dataset en Adapters ---------------------------
				_filter = new DisbursementFilter {IsBilled = NoPartialYes.No, CasePhase = CasePhase.Open};

				SuspendLayout();
				CreateGrid();
				CreateSearchBox();
				SetTaskBox();
				SetDataSelectionBox();
				CreateSummaryBox();
				RenderSummary();
				SetTimer();
				ResumeLayout();
				_initialized = true;
				
				OnLoadDefaultClick(null, null);
				_caseFilterLink.CasePhase = _casePhaseFilter.CasePhase;
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}
		/// <summary>
		/// Set task box on the page.
		/// </summary>
		private void SetTaskBox()
		{
			// The order of the AddTask calls fixes the indices kept in the task fields, which
			// UpdateTaskBoxes later relies on.
			CreateTaskBox();
			_taskBox.AddTask(@"Verschotten invoeren", delegate {DisbursementCommands.EnterDisbursements();});
			_taskEdit = _taskBox.AddTask(@"Verschot bewerken", OnEditDisbursement);
			_taskDelete = _taskBox.AddTask(@"Verschot verwijderen", OnDeleteDisbursement);
			// The tag task is added only when at least one tag exists for the "Disbursement"
			// object type, so `_taskCreateTag` is set here only in that case.
			if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
				_taskCreateTag = _taskBox.AddTask(@"Zet label",(sender, e) => CreateTagContextMenu<Disbursement>());
			_taskCancel = _taskBox.AddTask(@"Verschot annuleren", OnCancelDisbursement);
			_taskActivate = _taskBox.AddTask(@"Verschot activeren", OnActivateDisbursement);
			_taskBox.Width = _panelWidth - 10;
			Controls.Add(_taskBox);
			// The multi-edit menu is rebuilt on each call, so UpdateUserInterface also replaces
			// it.
			_menuMultiEdit = new ContextMenu();
			MenuItem date = new MenuItem("wijzig datum");
			date.Click += SetDateClick;
			_menuMultiEdit.MenuItems.Add(date);
			_menuSetCase = new MenuItem("wijzig dossier");
			_menuSetCase.Click += SetCaseClick;
			_menuMultiEdit.MenuItems.Add(_menuSetCase);
			MenuItem vat = new MenuItem("wijzig btw");
			vat.Click += SetVatClick;
			_menuMultiEdit.MenuItems.Add(vat);
			MenuItem description = new MenuItem("wijzig omschrijving");
			description.Click += SetDescriptionClick;
			_menuMultiEdit.MenuItems.Add(description);

		}
		/// <summary>
		/// When `_refreshGrid` is false, filter changes are still stored in `_filter` but the grid
		/// is not reloaded; after a reload, PerformSearch applies the search box text again.
		/// </summary>
		public override void RequeryGrid()
		{
			if (!_refreshGrid) return;
			((DisbursementGrid)_newGrid).Requery(_filter);
			_searchGroup.PerformSearch();
		}
		/// <summary>
		/// Rebuilds the task and data selection boxes, for example so tag tasks and tag filters
		/// follow the current tag list.
		/// </summary>
		public void UpdateUserInterface()
		{
			SetTaskBox();
			SetDataSelectionBox();
		}
		/// <summary>
		/// Returns early before initialization or while the summary group or grid is missing. Off
		/// the UI thread it posts itself with BeginInvoke and returns, so the actual drawing
		/// happens on the UI thread. An InvalidOperationException is only written to the console,
		/// as are enter and exit lines carrying the thread id.
		/// </summary>
		private void RenderSummary()
		{
			Console.WriteLine($"{Thread.CurrentThread.ManagedThreadId}: RenderSummary: Enter");
			try
			{
				if (!_initialized || _summaryGroup == null || _newGrid == null)
					return;
				if (_summaryGroup.InvokeRequired)
				{
					_summaryGroup.BeginInvoke(new MethodInvoker(RenderSummary));
					return;
				}
				// Rebuilds the summary from scratch: 1 row gives "Aantal: 1 regel", 3 rows give
				// "Aantal: 3 regels", followed by the grid totals excluding and including VAT.
				_summaryGroup.Clear();
				_summaryGroup.AddBoldLabel(@"Totalen:");
				if (_newGrid.RowCount == 1)
					_summaryGroup.AddLabel(@"Aantal: 1 regel");
				else
					_summaryGroup.AddLabel(@"Aantal: " + _newGrid.RowCount + @" regels");
				_summaryGroup.AddLabel(((DisbursementGrid)_newGrid).TotalAmountExclVat.MoneyToPrintableStringWithCurrencySymbol() + @" excl. btw");
				_summaryGroup.AddLabel(((DisbursementGrid)_newGrid).TotalAmountInclVat.MoneyToPrintableStringWithCurrencySymbol() + @" incl. btw");

				// The selection block is appended after the grid totals and before Refresh, so it
				// appears below them.
				SummarySelectedTotal();

				_summaryGroup.Refresh();
			}
			catch (InvalidOperationException ex)
			{
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
			}
			finally
			{
				Console.WriteLine($"{Thread.CurrentThread.ManagedThreadId}: RenderSummary: Exit");
			}
		}


		/// <summary>
		/// Adds nothing when no row is selected. With exactly one row it adds a link to that row's
		/// case: the text joins "Open dossier:", case number and case name on separate lines,
		/// skipping empty parts, and the Tag holds the CaseId. With two or more rows it adds the
		/// selected count and the selected totals excluding and including VAT.
		/// </summary>
		private void SummarySelectedTotal()
		{

			int selectedRows = _newGrid.GetSelectedRowIds().Count;
			if (selectedRows < 1) return;
			if (selectedRows == 1)
			{
				DisbursementGridLineDataModel row = _newGrid.GetSelectedLines<DisbursementGridLineDataModel>().First();
				string title = StringTools.JoinSkipEmpty(Environment.NewLine, new[] { @"Open dossier:", row.CaseNumber, row.CaseName});
				LinkLabel caseLink = new LinkLabel {Text = title, Tag = row.CaseId};
				caseLink.Click += EditCaseClick;
				_summaryGroup.AddEmptyLine();
				_summaryGroup.AddControl(caseLink);
				_summaryGroup.AddEmptyLine();
				return;
			}
			_summaryGroup.AddEmptyLine();
			_summaryGroup.AddBoldLabel(@"Selectie:");
			_summaryGroup.AddLabel($"Aantal: {_newGrid.SelectedRowCount()} regels");
			_summaryGroup.AddLabel(((DisbursementGrid)_newGrid).TotalSelectedAmountExclVat.MoneyToPrintableStringWithCurrencySymbol() + @" excl. btw");
			_summaryGroup.AddLabel(((DisbursementGrid)_newGrid).TotalSelectedAmountInclVat.MoneyToPrintableStringWithCurrencySymbol() + @" incl. btw");
			_summaryGroup.AddEmptyLine();
		}
		/// <summary>
		/// Ignores senders that are not LinkLabels; the Tag must hold a Guid, as set in
		/// SummarySelectedTotal.
		/// </summary>
		private void EditCaseClick(object sender, EventArgs e)
		{
			if (!(sender is LinkLabel link)) return;
			CaseCommands.EditCase((Guid)link.Tag);
		}
		/// <summary>
		/// No selection shows a message, and one row opens the single edit. Two or more open the
		/// multi-edit menu above the clicked control, raised 8 pixels per item: four items give a y
		/// offset of -32.
		/// </summary>
		private void OnEditDisbursement(object sender, EventArgs e)
		{
			ICollection<Guid> selectedRows = _newGrid.GetSelectedRowIds();
			if (selectedRows.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschot geselecteerd.");
				return;
			}
			if (selectedRows.Count == 1)
			{
				DisbursementCommands.EditDisbursement(_newGrid.GetSelectedRowId());
				return;
			}
			int offset = _menuMultiEdit.MenuItems.Count * -8;
			_menuMultiEdit.Show((Control)sender, new System.Drawing.Point(0, offset));
			
		}

		/// <summary>
		/// For a single row, ShowMessages returns whether deletion may go ahead. For several rows,
		/// a Yes/No question is asked first, then each row is handled separately.
		/// </summary>
		private void OnDeleteDisbursement(object sender, EventArgs e)
		{
			ICollection<Guid> selectedRows = _newGrid.GetSelectedRowIds();
			if (selectedRows.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschotten geselecteerd.");
				return;
			}
			if (selectedRows.Count == 1)
			{
				Disbursement disbursment = new Disbursement(_newGrid.GetSelectedRowId());
				if (disbursment.DeleteValidation().ShowMessages())
					disbursment.Delete();
			}
			else
			{
				if (MessageBox.Show(@"Weet u zeker dat u de " + selectedRows.Count + @" geselecteerde verschotten wilt verwijderen?", selectedRows.Count + @" verschotten verwijderen?", MessageBoxButtons.YesNo) != DialogResult.Yes)
					return;
				// Bulk delete is confirmed once for the whole set and then deletes each id by
				// itself; a line the single delete's validation refuses (a billed one) is shown and kept.
				foreach (Guid row in selectedRows)
				{
					Disbursement disbursment = new Disbursement(row);
					var validation = disbursment.DeleteValidation();
					// In the bulk path only an Error result blocks the row and shows its messages;
					// any other result deletes the row without showing anything.
					if (validation.Validation == Norlania.BusinessLogic.DataValidationEnumeration.Error)
						validation.ShowMessages();
					else
						disbursment.Delete();
				}
			}
		}

		/// <summary>
		/// Set all data selection filters in the tasks box
		/// </summary>
		private void SetDataSelectionBox()
		{
			// Each filter link is kept in a field so that SetCaseFilterState and the phase handler
			// can reach it later. The tag filter is added only when tags exist for this object
			// type.
			CreateDataSelectionBox();
			_casePhaseFilter = CreatePhaseFilter();
			_filterGroup.AddTask(_casePhaseFilter);
			_isCanceledFilterLink = CreateIsCanceledFilter();
			_filterGroup.AddTask(_isCanceledFilterLink);
			_dateFilterLink = CreateDateFilter();
			_filterGroup.AddTask(_dateFilterLink);
			_caseFilterLink = CreateCaseFilter();
			_filterGroup.AddTask(_caseFilterLink);
			_employeeFilterLink = CreateEmployeeFilter();
			_filterGroup.AddTask(_employeeFilterLink);
			_isBilledFilterLink = CreateIsBilledFilter();
			_filterGroup.AddTask(_isBilledFilterLink);
			if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
				_filterGroup.AddTask(CreateTagFilter(_filter));
			CreateSaveLoadDefaultLabels();
		}

		/// <summary>
		/// Starts from `_filter.CasePhase`. On change it copies the phase into `_filter` and also
		/// pushes it to the case filter link (through the `_casePhaseFilter` field this method's
		/// result is stored in) before requerying.
		/// </summary>
		private CasePhaseFilter CreatePhaseFilter()
		{
			CasePhaseFilter linkPhaseFilter = new CasePhaseFilter {CasePhase = _filter.CasePhase};
			linkPhaseFilter.FilterChanged += (s, a) =>
			{
				_filter.CasePhase = linkPhaseFilter.CasePhase;
				_caseFilterLink.CasePhase = _casePhaseFilter.CasePhase;
				RequeryGrid();
			};
			linkPhaseFilter.Width = _linkWidth;
			return linkPhaseFilter;
		}

		/// <summary>
		/// Set the value of isCanceled in link and grid filter
		/// </summary>
		/// <returns></returns>
		private IsCanceledFilterLink CreateIsCanceledFilter()
		{
			// The start value comes from `_filter`; each change is written back to `_filter` and
			// triggers a requery.
			IsCanceledFilterLink linkCanceledFilter = new IsCanceledFilterLink {IsCanceled = _filter.IsCanceled};
			linkCanceledFilter.FilterChanged += (s, a) =>
			{
				_filter.IsCanceled = linkCanceledFilter.IsCanceled;
				RequeryGrid();
			};
			linkCanceledFilter.Width = _linkWidth;
			return linkCanceledFilter;
		}

		/// <summary>
		/// When the date filter is inactive, both bounds are reset to DateUnknown rather than left
		/// at their old values.
		/// </summary>
		private DateFilterLink CreateDateFilter()
		{
			DateFilterLink linkDateFilter = new DateFilterLink(@"Datum");
			linkDateFilter.FilterChanged += (s, a) =>
			{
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

		private EmployeeFilterLink CreateEmployeeFilter()
		{
			// Built with a null argument; the chosen employee id is copied into `_filter` on each
			// change.
			EmployeeFilterLink linkEmployeeFilter = new EmployeeFilterLink(null);
			linkEmployeeFilter.FilterChanged += (s, a) =>
			{
				_filter.EmployeeId = linkEmployeeFilter.EmployeeId;
				RequeryGrid();
			};
			linkEmployeeFilter.Width = _linkWidth;
			return linkEmployeeFilter;
		}
		/// <summary>
		/// The case id is copied into `_filter` on each change; its CasePhase is set elsewhere, by
		/// the phase filter and InitializeComponent.
		/// </summary>
		private CaseFilterLink CreateCaseFilter()
		{
			CaseFilterLink linkCaseFilter = new CaseFilterLink();
			linkCaseFilter.FilterChanged += (s, a) =>
			{
				_filter.CaseId = linkCaseFilter.CaseId;
				RequeryGrid();
			};
			linkCaseFilter.Width = _linkWidth;
			return linkCaseFilter;
		}
		private IsBilledFilterLink CreateIsBilledFilter()
		{
			// Starts from `_filter.IsBilled` (No by default) and writes the chosen value back on
			// change.
			IsBilledFilterLink linkIsBilledFilter = new IsBilledFilterLink {Value = _filter.IsBilled};
			linkIsBilledFilter.FilterChanged += (s, a) =>
			{
				_filter.IsBilled = linkIsBilledFilter.Value;
				RequeryGrid();
			};
			linkIsBilledFilter.Width = _linkWidth;
			return linkIsBilledFilter;
		}

		/// <summary>
		/// Narrows the tab to one case: the case link gets the Guid as a string, the billed link
		/// gets the IsBilled enum as its integer string, and all other filters return to their
		/// default states. This does nothing until the filters exist, which is after the first
		/// paint.
		/// </summary>
		public void SetCaseFilterState(CaseGuidAndIsBilled caseGuidAndIsBilled)
		{
			if (_caseFilterLink != null)
			{
				_caseFilterLink.SetFilterState(caseGuidAndIsBilled.CaseGuid.ToString());
				_isBilledFilterLink.SetFilterState(((int)caseGuidAndIsBilled.IsBilled).ToString());
				_casePhaseFilter.SetFilterState(CasePhaseFilter.DEFAULT_STATE);
				_isCanceledFilterLink.SetFilterState(IsCanceledFilterLink.DEFAULT_STATE);
				_dateFilterLink.SetFilterState(DateFilterLink.DEFAULT_STATE);
				_employeeFilterLink.SetFilterState(EmployeeFilterLink.DEFAULT_STATE);
			}
		}
		#endregion

		#region Eventhandlers

		/// <summary>
		/// Create and setup the grid
		/// </summary>
		private void CreateGrid()
		{
			// DelayedSelectionChanged is what drives task relabelling and the summary refresh.
			_newGrid = new DisbursementGrid("DisbursementGrid");
			SetGridProperties();
			_newGrid.DelayedSelectionChanged += OnGridDelayedSelectionChanged;
		}
		/// <summary>
		/// The chosen date is written to the "Date" column of table "Disbursements" for every
		/// selected id; Cancel leaves everything unchanged.
		/// </summary>
		private void SetDateClick(object sender, EventArgs e)
		{
			ICollection<Guid> records = _newGrid.GetSelectedRowIds();
			if (records.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschotten geselecteerd.");
				return;
			}
			// Select a date
			InputBox box = new InputBox
			{
				ValueType = FlatTextBoxType.Date,
				Question = @"Wijzig de datum van de " + records.Count + @" geselecteerde verschotten."
			};
			if (box.ShowDialog() == DialogResult.Cancel)
				return;
			DateTime date = (DateTime)box.Value;
			CommonCommands.MultiRecordUpdate("Disbursements", "Date", date, records);
		}
		private void SetCaseClick(object sender, EventArgs e)
		{
			ICollection<Guid> records = _newGrid.GetSelectedRowIds();
			if (records.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschotten geselecteerd.");
				return;
			}
			// The picker opens at the mouse position. Guid.Empty means no case was chosen. When
			// the move fails, the error text returned through the out parameter is shown.
			SelectCaseMiniForm form = new SelectCaseMiniForm { StartPosition = FormStartPosition.Manual, Location = MousePosition };
			form.ShowDialog();
			if (Guid.Empty.Equals(form.CaseId)) return;
			if (!DisbursementLogic.MoveDisbursementsToCase(records, form.CaseId, out string errorMessage))
				MessageBox.Show(errorMessage);
		}
		private void SetVatClick(object sender, EventArgs e)
		{
			ICollection<Guid> records = _newGrid.GetSelectedRowIds();
			if (records.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschotten geselecteerd.");
				return;
			}
			// The decimal entered is stored as VatPercentage for every selected row; 0 marks
			// untaxed disbursements.
			InputBox box = new InputBox
			{
				ValueType = FlatTextBoxType.Decimal,
				Question = @"Wijzig het btw-percentage van de " + records.Count + @" geselecteerde verschotten. Vul 0 in voor onbelaste verschotten."
			};
			if (box.ShowDialog() == DialogResult.Cancel)
				return;
			decimal vat = (decimal)box.Value;
			CommonCommands.MultiRecordUpdate("Disbursements", "VatPercentage", vat, records);
		}
		private void SetDescriptionClick(object sender, EventArgs e)
		{
			ICollection<Guid> records = _newGrid.GetSelectedRowIds();
			if (records.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschotten geselecteerd.");
				return;
			}
			// The string entered replaces the Description of every selected row.
			InputBox box = new InputBox
			{
				ValueType = FlatTextBoxType.String,
				Question = @"Wijzig de omschrijving van de " + records.Count + @" geselecteerde verschotten."
			};
			if (box.ShowDialog() == DialogResult.Cancel)
				return;
			string description = (string)box.Value;
			CommonCommands.MultiRecordUpdate("Disbursements", "Description", description, records);
		}
		private void OnActivateDisbursement(object sender, EventArgs e)
		{
			SetIsCancel(false);
		}

		private void OnCancelDisbursement(object sender, EventArgs e)
		{
			SetIsCancel(true);
		}

		/// <summary>
		/// Shared by cancel (true) and activate (false). The question and title follow the count: 3
		/// rows to cancel give the title "3 verschotten annuleren?", and one row gives "Verschot
		/// annuleren?". Only a Yes answer writes IsCanceled for all selected ids.
		/// </summary>
		private void SetIsCancel(bool value)
		{
			ICollection<Guid> records = _newGrid.GetSelectedRowIds();
			if (records.Count == 0)
			{
				MessageBox.Show(@"U heeft geen verschotten geselecteerd.");
				return;
			}
			// Set up the question
			string question = @"Weet u zeker dat u de ";
			string title;
			if (records.Count > 1)
			{
				question += records.Count + @" geselecteerde verschotten wilt ";
				title = records.Count + @" verschotten ";
			}
			else
			{
				question += @"geselecteerde verschot wilt ";
				title = @"Verschot ";
			}
			if (value)
			{
				question += @"annuleren?" + Environment.NewLine;
				question += @"Annuleren houdt in dat u deze verschotten niet meer wenst te declareren.";
				title += @"annuleren?";
			}
			else
			{
				question += @"activeren?";
				title += @"activeren?";
			}
			if (MessageBox.Show(question, title, MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;
			CommonCommands.MultiRecordUpdate("Disbursements", "IsCanceled", value, records);
		}

		/// <summary>
		/// Event raised by the selectionchange timer.
		/// This indicates there is no new selection since some amount of time.
		/// </summary>
		protected override void OnSelectionChangedTimerTick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Called after the grid's selection has settled; it relabels and enables the tasks and
		/// then redraws the summary.
		/// </summary>
		private void OnGridDelayedSelectionChanged(object sender, EventArgs e)
		{
			// Update UI
			UpdateTaskBoxes();
			RenderSummary();
		}

		/// <summary>
		/// Skips when the task box or grid is missing, and posts itself to the UI thread when
		/// needed. Labels follow the count: 1 gives "Verschot bewerken", 5 give "5 verschotten
		/// bewerken", and 0 gives "0 verschotten bewerken". The tag task is enabled whenever any
		/// row is selected.
		/// </summary>
		private void UpdateTaskBoxes()
		{
			if (_taskBox == null)
				return;
			if (_newGrid == null)
				return;
			// Check for invokeRequired
			if (_taskBox.InvokeRequired)
				_taskBox.BeginInvoke(new MethodInvoker(UpdateTaskBoxes));
			else
			{
				// first edit all tasks
				int selectedRows = _newGrid.SelectedRowCount();
				string word = selectedRows == 1 ? "Verschot" : $"{selectedRows} verschotten";
				_taskBox[_taskEdit].Text =  word + @" bewerken";
				_taskBox[_taskDelete].Text = word + @" verwijderen";
				_taskBox[_taskCancel].Text = word + @" annuleren";
				_taskBox[_taskActivate].Text = word + @" activeren";
				IEnumerable<DisbursementGridLineDataModel> selectedDisbursements = _newGrid.GetSelectedLines<DisbursementGridLineDataModel>();
				EnableTask(_taskEdit, EnableEditTask(selectedDisbursements));
				EnableTask(_taskDelete, EnableDeleteTask(selectedDisbursements));
				EnableTask(_taskCancel, EnableCancelTask(selectedDisbursements));
				EnableTask(_taskActivate, EnableActivateTask(selectedDisbursements));
				EnableTask(_taskCreateTag, selectedDisbursements.Any());
			}
		}

		/// <summary>
		/// Cancelling needs a selection in which every row is outside a Fixed case type, not
		/// already cancelled, and has DisbursementIsBilled below 0.5.
		/// </summary>
		private bool EnableCancelTask(IEnumerable<DisbursementGridLineDataModel> selectedDisbursements)
		{
			if (false == selectedDisbursements.Any())
				return false;
			return
				selectedDisbursements.All(d => d.CaseType != CaseType.Fixed && !d.DisbursementIsCancelled && d.DisbursementIsBilled < 0.5m);
		}

		/// <summary>
		/// Activation is enabled only when every selected row is cancelled.
		/// </summary>
		private bool EnableActivateTask(IEnumerable<DisbursementGridLineDataModel> selectedDisbursements)
		{
			if (false == selectedDisbursements.Any())
				return false;
			return selectedDisbursements.All(d => d.DisbursementIsCancelled);
		}

		/// <summary>
		/// With several rows selected, one row with DisbursementIsBilled below 0.5 is enough; a
		/// single row is always editable.
		/// </summary>
		private bool EnableEditTask(IEnumerable<DisbursementGridLineDataModel> selectedDisbursements)
		{
			if (false == selectedDisbursements.Any())
				return false;
			// alleen bewerken als dit het enige geselecteerde urenregel betreft
			if (selectedDisbursements.Count() == 1)
				return true;
			// multi-select bewerken is alleen mogelijk als tarief < 100% & if there's at least one non-fully-billed row.
			return selectedDisbursements.Any(d => d.DisbursementIsBilled < 0.5m);
		}

		/// <summary>
		/// Deletion is enabled when at least one selected row has DisbursementIsBilled below 0.5;
		/// rows the validation refuses are handled in OnDeleteDisbursement.
		/// </summary>
		private bool EnableDeleteTask(IEnumerable<DisbursementGridLineDataModel> selectedDisbursements)
		{
			if (false == selectedDisbursements.Any())
				return false;
			return selectedDisbursements.Any(d => d.DisbursementIsBilled < 0.5m);
		}
		#endregion

		/// <summary>
		/// Gives the base tab the same filter object that the filter links change.
		/// </summary>
		protected override IDataFilter DataFilter => _filter;

	}
}
