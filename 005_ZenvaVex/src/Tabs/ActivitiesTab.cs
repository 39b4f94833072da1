/*
 * Shows time entries in a grid tab, with a side panel of tasks, filter links and a summary of the
 * rows shown and selected. One shared ActivityFilter holds every filter setting: each filter link
 * copies its value into it on change and calls RequeryGrid, which hands it to the grid. The panel
 * is built once on first paint, after which the grid's delayed selection event refreshes task
 * labels, task enabling and the summary. Bulk edits take the selected row ids, check the current
 * user's edit rights, ask for a value or a confirmation, and then write one column for all rows at
 * once.
 */
using Norlania.BusinessLogic;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.GUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.Library;
using Norlania.Library.DataTypes;
using ZenvaVex.Commands;
using ZenvaVex.Controls;
using ZenvaVex.Controls.ContextMenus;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections;
using Norlania.Library.Converters;
using UriosCommon.DatabaseLayer;
using Ixmemex.DataModels.ActivityModels;
using Dt = Ixmemex.DataModels.ActivityModels.ActivityGridLineDataModel;

namespace ZenvaVex.Tabs
{
	internal class ActivitiesTab : MainTab, ITabItem
	{
		#region private fields
		/// <summary>
		/// Created in InitializeComponent, so it stays null until the tab is first painted; every
		/// filter link and RequeryGrid read and write this one instance.
		/// </summary>
		private ActivityFilter _activityFilter = null;

		/// <summary>
		/// Task indices returned by _taskBox.AddTask in SetTaskBox; -1 until then, and
		/// UpdateTaskBoxes uses them to relabel and enable the matching tasks.
		/// </summary>
		int _taskEdit = -1;
		int _taskDelete = -1;
		int _taskCancel = -1;
		int _taskActivate = -1;

		/// <summary>
		/// Popup of bulk-edit actions, rebuilt on every SetTaskBox call and shown by
		/// OnEditActivityClick only when more than one row is selected.
		/// </summary>
		ContextMenu _menuMultiEdit;

		/// <summary>
		/// Read once in the constructor; SetDataSelectionBox adds the company filter only when this
		/// equals CompanyStructure.Client.
		/// </summary>
		CompanyStructure _companyStructure;

		/// <summary>
		/// Each of these links is created only when its condition in SetDataSelectionBox holds
		/// (role, module, company structure, categories, tags), so it may stay null;
		/// SetLawyerAndDateFilterState reaches them through ?. for that reason.
		/// </summary>
		EmployeeFilterLink _caseEmployeeFilterLink;
		TijdschrijfgroepFilterLink _tijdschrijfgroepFilterLink;
		RateTypeFilterLink _rateTypeFilterLink;
		FeePolicyFilterLink _feePolicyFilterLink;
		CompanyFilterLink _companyFilterLink;
		CaseCategoryFilterLink _categoryFilterLink;
		TagFilterLink _tagFilterLink;

		/// <summary>
		/// Kept as a field so the "wijzig dossier" item stays reachable after the menu is built;
		/// SetCaseClick handles it.
		/// </summary>
		MenuItem _menuSetCase;
		#endregion

		#region Constructor
		/// <summary>
		/// Sets colours and identifiers only; the grid and panels are built later, on first paint.
		/// </summary>
		public ActivitiesTab()
		{
			BackColor = Global.ActivityColor;
			TabColor = Global.ActivityDarkColor;

			_companyStructure = Configuration.Instance.GetCompanyStructure();

			TabName = "ActivitiesTab";
			// ObjectName is the key for TagList.GetAvailableTagsForObject, so it decides whether
			// the tag task and the tag filter appear.
			ObjectName = "Activity";
		}
		#endregion

		#region ITabItem Members
		/// <summary>
		/// Explicit interface member: the caption is only reachable through an ITabItem reference.
		/// </summary>
		string ITabItem.Text
		{
			get
			{
				return "Tijdregels";
			}
		}
		#endregion

		#region Form related procedures
		/// <summary>
		/// Builds the contents lazily on paint; the _initialized guard in InitializeComponent keeps
		/// later repaints from rebuilding them.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			InitializeComponent();
		}

		/// <summary>
		/// Filter defaults are set before the grid and filter links exist, because the
		/// Create*Filter methods read their starting values from _activityFilter. Users whose role
		/// is not UserOnly, Lawyer or LawyerAssistant get EmployeeId fixed to their own id, and for
		/// those same users SetDataSelectionBox adds no employee filter links, so they cannot widen
		/// it. _initialized is set before OnLoadDefaultClick so the saved default loads into a
		/// finished tab, and the case link's phase is then synced with whatever phase that default
		/// produced.
		/// </summary>
		private void InitializeComponent()
		{
			if (_initialized) return;

			MainForm.Instance.SetHourglass();

			_activityFilter = new ActivityFilter()
			{
				IsBilled = NoPartialYes.Partial,
				CasePhase = CasePhase.Any
			};

			if (MainForm.Instance.CurrentUserPermissions != LawyerPermission.UserOnly &&
				MainForm.Instance.CurrentUserPermissions != LawyerPermission.Lawyer &&
				MainForm.Instance.CurrentUserPermissions != LawyerPermission.LawyerAssistant)
			{
				_activityFilter.EmployeeId = MainForm.Instance.Employee.Id;
			}

			SuspendLayout();
			CreateGrid();
			CreateSearchBox();
			SetTaskBox();
			SetDataSelectionBox();
			CreateSummaryBox();
			SetTimer();
			ResumeLayout();

			_initialized = true;

			MainForm.Instance.ReleaseHourglass();

			OnLoadDefaultClick(null, null);

			_caseFilterLink.CasePhase = _casePhaseFilter.CasePhase;
		}

		/// <summary>
		/// Left empty because selection work happens in OnGridDelayedSelectionChanged, which the
		/// grid raises itself.
		/// </summary>
		protected override void OnSelectionChangedTimerTick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Task state and summary both depend on the selection, so both are refreshed on every
		/// delayed selection change.
		/// </summary>
		private void OnGridDelayedSelectionChanged(object sender, EventArgs e)
		{
			UpdateTaskBoxes();
			RenderSummary();
		}

		/// <summary>
		/// Marshals itself to the UI thread with BeginInvoke when called from another thread.
		/// Labels depend on the count: 1 row gives "Tijdregel bewerken", 3 rows give "3 tijdregels
		/// bewerken". Each task is then enabled from the same selected lines, and labelling applies
		/// only when at least one line is selected.
		/// </summary>
		private void UpdateTaskBoxes()
		{
			if (_taskBox == null) return;
			if (_newGrid == null) return;

			if (_taskBox.InvokeRequired)
			{
				// Returns right after queuing, so the body below only ever runs on the thread that
				// owns the task box.
				_taskBox.BeginInvoke(new MethodInvoker(UpdateTaskBoxes));
				return;
			}

			int count = _newGrid.SelectedRowCount();

			string activityString = count == 1 ? "Tijdregel" : $"{count} tijdregels";

			_taskBox[_taskEdit].Text = activityString + " bewerken";
			_taskBox[_taskDelete].Text = activityString + " verwijderen";
			_taskBox[_taskCancel].Text = activityString + " annuleren";
			_taskBox[_taskActivate].Text = activityString + " activeren";

			var activities = _newGrid.GetSelectedLines<ActivityGridLineDataModel>();

			EnableTask(_taskActivate, EnableActivateTask(activities));
			EnableTask(_taskCancel, EnableCancelTask(activities));
			EnableTask(_taskEdit, EnableEditTask(activities));
			EnableTask(_taskDelete, EnableDeleteTask(activities));

			EnableTask(_taskCreateTag, activities.Any());
		}

		/// <summary>
		/// Cancel needs a non-empty selection in which no line is a disbursement, billed, already
		/// cancelled, or an insolvency line past Registered; one such line disables the task for
		/// the whole selection.
		/// </summary>
		private bool EnableCancelTask(IEnumerable<ActivityGridLineDataModel> selectedActivities)
		{
			if (!selectedActivities.Any())
				return false;
			if (selectedActivities.Any(a => a.CaseType == CaseType.Disbursement))
				return false;
			// ActivityIsBilled is a decimal, and anything above 0.005 counts as billed: 0.004
			// passes as unbilled, 0.01 blocks. The same threshold is used by the delete and edit
			// checks and by SummarySelectedTotal.
			if (selectedActivities.Any(a => a.ActivityIsBilled > 0.005M))
				return false;
			if (selectedActivities.Any(a => a.ActivityIsCancelled))
				return false;
			if (selectedActivities.Any(a => a.CaseType == CaseType.Insolvency && a.ActivityInsolvencyStatus > InsolvencyStatus.Registered))
				return false;

			return true;
		}


		/// <summary>
		/// Activate is only offered when every selected line is cancelled; a mix of cancelled and
		/// active lines disables it.
		/// </summary>
		private bool EnableActivateTask(IEnumerable<ActivityGridLineDataModel> selectedActivities)
		{
			if (!selectedActivities.Any())
				return false;
			return selectedActivities.All(a => a.ActivityIsCancelled);
		}

		/// <summary>
		/// Like the cancel rule, but disbursement and already-cancelled lines may be deleted.
		/// </summary>
		private bool EnableDeleteTask(IEnumerable<ActivityGridLineDataModel> selectedActivities)
		{
			if (!selectedActivities.Any())
				return false;
			if (selectedActivities.Any(a => a.ActivityIsBilled > 0.005M))
				return false;
			if (selectedActivities.Any(a => a.CaseType == CaseType.Insolvency && a.ActivityInsolvencyStatus > InsolvencyStatus.Registered))
				return false;
			return true;
		}

		/// <summary>
		/// A single selected line can always be opened for editing, even when billed; only bulk
		/// edits of two or more lines are blocked by billed lines or insolvency lines past
		/// Registered.
		/// </summary>
		private bool EnableEditTask(IEnumerable<ActivityGridLineDataModel> selectedActivities)
		{
			if (!selectedActivities.Any())
				return false;
			if (selectedActivities.Count() == 1)
				return true;
			if (selectedActivities.Any(a => a.ActivityIsBilled > 0.005M))
				return false;
			if (selectedActivities.Any(a => a.CaseType == CaseType.Insolvency && a.ActivityInsolvencyStatus > InsolvencyStatus.Registered))
				return false;
			return true;
		}

		/// <summary>
		/// _refreshGrid lets the base class hold back requeries; the cast holds because CreateGrid
		/// always builds an ActivityGrid.
		/// </summary>
		public override void RequeryGrid()
		{
			if (!_refreshGrid) return;

			((ActivityGrid)_newGrid).Requery(_activityFilter);
		}
		#endregion

		#region Called on UserInterface change
		/// <summary>
		/// Rebuilds both the task box and the filter box, so labels, menu contents and conditional
		/// filters follow the current configuration.
		/// </summary>
		public void UpdateUserInterface()
		{
			SetTaskBox();
			SetDataSelectionBox();
		}
		#endregion

		#region Summary procedures
		/// <summary>
		/// Lists totals for all rows in the grid, then appends the selection section from
		/// SummarySelectedTotal. The "Declarabel" line is shown only when it differs from the total
		/// duration, and the other duration lines only when positive; kilometers are shown when
		/// non-zero, so negative totals also appear.
		/// </summary>
		private void RenderSummary()
		{
			try
			{
				if (!_initialized || _summaryGroup == null || _newGrid == null) return;

				// Marshals to the UI thread, as UpdateTaskBoxes does.
				if (_summaryGroup.InvokeRequired)
				{
					_summaryGroup.BeginInvoke(new MethodInvoker(RenderSummary));
					return;
				}

				// The group is cleared first because it is rebuilt in full on every call, not
				// patched.
				_summaryGroup.Clear();
				_summaryGroup.AddBoldLabel("Totalen:");
				if (_newGrid.RowCount == 1)
					_summaryGroup.AddLabel("Aantal: 1 regel");
				else
					_summaryGroup.AddLabel("Aantal: " + _newGrid.RowCount + " regels");

				int duration = ((ActivityGrid)_newGrid).TotalDuration;
				int billableDuration = ((ActivityGrid)_newGrid).TotalBillableDuration;
				int nonBillableDuration = ((ActivityGrid)_newGrid).TotalNonBillableDuration;
				int internalDuration = ((ActivityGrid)_newGrid).TotalInternalDuration;
				int cancelledDuration = ((ActivityGrid)_newGrid).TotalCancelledDuration;
				int kilometers = ((ActivityGrid)_newGrid).TotalKilometers;

				_summaryGroup.AddLabel("Tijdsduur: " + GlobalMethods.FormatDuration(duration));
				if (duration != billableDuration) _summaryGroup.AddLabel("Declarabel: " + GlobalMethods.FormatDuration(billableDuration));
				if (nonBillableDuration > 0) _summaryGroup.AddLabel("Niet-declarabel: " + GlobalMethods.FormatDuration(nonBillableDuration));
				if (internalDuration > 0) _summaryGroup.AddLabel("Waarvan intern: " + GlobalMethods.FormatDuration(internalDuration));
				if (cancelledDuration > 0) _summaryGroup.AddLabel("Waarvan geannuleerd: " + GlobalMethods.FormatDuration(cancelledDuration));
				if (kilometers != 0) _summaryGroup.AddLabel($"Kilometers: {kilometers} km");

				SummarySelectedTotal();

				_summaryGroup.Refresh();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Adds nothing when no row is selected. With two or more rows it repeats the totals for
		/// the selection and lists memo links, newest first; with exactly one row it shows a link
		/// to its case, the invoices for billed lines and its memo.
		/// </summary>
		private void SummarySelectedTotal()
		{
			if (_newGrid == null || _summaryGroup == null) return;

			int selectedActivityCount = _newGrid.GetSelectedRowIds().Count;
			if (selectedActivityCount < 1) return;

			_summaryGroup.AddEmptyLine();

			if (selectedActivityCount > 1)
			{
				int duration = ((ActivityGrid)_newGrid).TotalSelectedDuration;
				int billableDuration = ((ActivityGrid)_newGrid).TotalSelectedBillableDuration;
				int nonBillableDuration = ((ActivityGrid)_newGrid).TotalSelectedNonBillableDuration;
				int internalDuration = ((ActivityGrid)_newGrid).TotalSelectedInternalDuration;
				int cancelledDuration = ((ActivityGrid)_newGrid).TotalSelectedCancelledDuration;
				int kilometers = ((ActivityGrid)_newGrid).TotalSelectedKilometers;

				_summaryGroup.AddBoldLabel("Selectie:");
				_summaryGroup.AddLabel("Aantal: " + selectedActivityCount.ToString() + " regels");
				_summaryGroup.AddLabel("Tijdsduur: " + GlobalMethods.FormatDuration(duration));
				if (duration != billableDuration) _summaryGroup.AddLabel("Declarabel: " + GlobalMethods.FormatDuration(billableDuration));
				if (nonBillableDuration > 0) _summaryGroup.AddLabel("Niet-declarabel: " + GlobalMethods.FormatDuration(nonBillableDuration));
				if (internalDuration > 0) _summaryGroup.AddLabel("Waarvan intern: " + GlobalMethods.FormatDuration(internalDuration));
				if (cancelledDuration > 0) _summaryGroup.AddLabel("Waarvan geannuleerd: " + GlobalMethods.FormatDuration(cancelledDuration));
				if (kilometers != 0) _summaryGroup.AddLabel($"Kilometers: {kilometers} km");
				_summaryGroup.AddEmptyLine();

				// Only lines with a memo are listed, and the heading appears only when there is at
				// least one.
				var memoActivities = _newGrid.GetSelectedLines<ActivityGridLineDataModel>().Where(a => a.HasMemo);
				if (memoActivities.Any())
					_summaryGroup.AddBoldLabel("Memo's:");

				foreach (Dt activity in memoActivities.OrderByDescending(a => a.ActivityDate))
				{
					LinkLabel link = new LinkLabel();
					link.Text = activity.ActivityDate.ToLongDateString();
					// The activity id is stored in Tag and read back as a Guid by
					// OnShowActivityClick.
					link.Tag = activity.Id;
					link.Click += OnShowActivityClick;
					_summaryGroup.AddControl(link);
					_summaryGroup.AddLabel(activity.CaseName);
					_summaryGroup.AddLabel(activity.Memo);
					_summaryGroup.AddEmptyLine();
				}
			}
			else
			{
				// Safe to take First here because selectedActivityCount is exactly 1 in this
				// branch.
				Dt activity = _newGrid.GetSelectedLines<ActivityGridLineDataModel>().First();

				LinkLabel link = new LinkLabel();
				// JoinSkipEmpty drops a missing case number or name, so the link never shows blank
				// lines.
				link.Text = StringTools.JoinSkipEmpty(Environment.NewLine, "Open dossier:", activity.CaseNumber, activity.CaseName);
				link.Tag = activity.CaseId;
				link.Click += EditCaseClick;
				_summaryGroup.AddControl(link);

				if (activity.ActivityIsBilled > 0.005M)
				{
					// Each result pairs an invoice id (Item1, used as the link Tag and cast to
					// Guid in ShowInvoiceClick) with the text to show (Item2).
					var invoices = ActivityCommands.InvoicesNumberForActivity(activity.Id);
					_summaryGroup.AddEmptyLine();
					_summaryGroup.AddUnderlineLabel("Op declaratie(s):");

					foreach (var invoice in invoices)
					{
						LinkLabel lb = new LinkLabel();
						lb.Text = invoice.Item2;
						lb.Tag = invoice.Item1;
						lb.Click += ShowInvoiceClick;
						_summaryGroup.AddControl(lb);
					}
				}

				if (activity.HasMemo)
				{
					_summaryGroup.AddEmptyLine();
					_summaryGroup.AddUnderlineLabel("Memo:");
					_summaryGroup.AddLabel(activity.Memo);
				}
			}
		}
		#endregion

		#region Setting the taskbox
		/// <summary>
		/// Task order sets the indices stored in the _task fields, so anything added before the
		/// edit task shifts them. The tag task is added only when tags exist for "Activity". The
		/// bulk-edit popup is then built; the employee submenu is added only when it has more than
		/// one item, and the tijdschrijfgroep submenu only with the insolvency module.
		/// </summary>
		private void SetTaskBox()
		{
			CreateTaskBox();

			// The discard lambda ignores sender and args; entering activities does not depend on
			// the selection.
			_taskBox.AddTask("Tijdregels invoeren", (a, c) => ActivityCommands.EnterActivities());

			_taskEdit = _taskBox.AddTask("Tijdregel bewerken", OnEditActivityClick);
			_taskDelete = _taskBox.AddTask("Tijdregel verwijderen", OnDeleteActivityClick);
			if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
			{
				_taskCreateTag = _taskBox.AddTask("Zet label", (sender, e) => CreateTagContextMenu<Activity>());
			}
			_taskCancel = _taskBox.AddTask("Tijdregel annuleren", OnCancelActivityClick);
			_taskActivate = _taskBox.AddTask("Tijdregel activeren", OnActivateActivityClick);
			// Width is 10 pixels less than the side panel so the box fits inside it.
			_taskBox.Width = _panelWidth - 10;
			Controls.Add(_taskBox);

			_menuMultiEdit = new ContextMenu();

			MenuItem menuItem = new MenuItem("wijzig datum");
			menuItem.Click += SetDateClick;
			_menuMultiEdit.MenuItems.Add(menuItem);

			_menuSetCase = new MenuItem("wijzig dossier");
			_menuSetCase.Click += SetCaseClick;
			_menuMultiEdit.MenuItems.Add(_menuSetCase);

			MenuItem menuLawyer = new MenuItem("wijzig medewerker");
			EmployeeMenu employeeMenu = new EmployeeMenu();
			employeeMenu.MenuItemClicked += OnSetEmployeesClick;
			menuLawyer.MenuItems.AddRange(employeeMenu.GetMenuItems());
			if (menuLawyer.MenuItems.Count > 1)
				_menuMultiEdit.MenuItems.Add(menuLawyer);

			MenuItem menuFactor = new MenuItem("wijzig factor");
			menuFactor.Click += SetFactorClick;
			_menuMultiEdit.MenuItems.Add(menuFactor);

			MenuItem menuDescription = new MenuItem("wijzig omschrijving");
			menuDescription.Click += SetDescriptionClick;
			_menuMultiEdit.MenuItems.Add(menuDescription);

			if (Configuration.Instance.ModuleInsolvency)
			{
				MenuItem menuGroup = new MenuItem("wijzig tijdschrijfgroep");
				TijdschrijfgroepMenu group = new TijdschrijfgroepMenu();
				group.MenuItemClicked += SetGroupClick;
				menuGroup.MenuItems.AddRange(group.GetMenuItems());
				_menuMultiEdit.MenuItems.Add(menuGroup);
			}
		}

		// Set multiple activities (date)
		private void SetDateClick(object sender, EventArgs e)
		{
			// Every bulk-edit handler follows the same order: reject an empty selection, check
			// edit rights for all ids, ask for the value, and then write a single column of the
			// Activities table for all ids.
			var selectedRowIds = _newGrid.GetSelectedRowIds();

			if (selectedRowIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}

			if (!ActivityCommands.CurrentUserMayEditActivity(selectedRowIds)) return;

			var input = new InputBox();
			input.ValueType = FlatTextBoxType.Date;
			input.Question = $"Wijzig de datum van de {selectedRowIds.Count} geselecteerde tijdregels.";
			if (input.ShowDialog() == DialogResult.Cancel) return;
			// The cast holds because ValueType was set to Date; the Cancel check above keeps a
			// dismissed dialog from reaching it.
			var date = (DateTime)input.Value;

			CommonCommands.MultiRecordUpdate("Activities", "Date", date, selectedRowIds);
		}

		// Set multiple activities (case)
		void SetCaseClick(object sender, EventArgs e)
		{
			var selectedRowIds = _newGrid.GetSelectedRowIds();
			if (selectedRowIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}
			if (!ActivityCommands.CurrentUserMayEditActivity(selectedRowIds)) return;

			var form = new SelectCaseMiniForm();
			form.StartPosition = FormStartPosition.Manual;
			// The picker opens at the mouse pointer; a CaseId of Guid.Empty after it closes means
			// no case was chosen.
			form.Location = Cursor.Position;
			form.ShowDialog();
			if (form.CaseId.Equals(Guid.Empty)) return;

			string message;

			// Moving goes through ActivityLogic rather than a plain column update; on refusal its
			// message explains why and no rows move.
			if (!ActivityLogic.MoveActivitiesToCase(selectedRowIds, form.CaseId, out message))
				MessageBox.Show(message);
		}

		// Set multiple activities (factor)
		void SetFactorClick(object sender, EventArgs e)
		{
			var selectedRowIds = _newGrid.GetSelectedRowIds();
			if (selectedRowIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}
			if (!ActivityCommands.CurrentUserMayEditActivity(selectedRowIds)) return;

			var form = new InputBox();
			form.ValueType = FlatTextBoxType.Factor;
			form.Question = $"Wijzig de factor van de {selectedRowIds.Count} geselecteerde tijdregels.";

			if (form.ShowDialog() == DialogResult.Cancel)
				return;
			// The value is unboxed as decimal because ValueType is Factor; it is written to the
			// RateFactor column.
			var factor = (decimal)form.Value;

			CommonCommands.MultiRecordUpdate("Activities", "RateFactor", factor, selectedRowIds);
		}

		// Set multiple activities (description)
		void SetDescriptionClick(object sender, EventArgs e)
		{
			var selectedRowIds = _newGrid.GetSelectedRowIds();
			if (selectedRowIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}
			if (!ActivityCommands.CurrentUserMayEditActivity(selectedRowIds)) return;

			var form = new InputBox();
			form.ValueType = FlatTextBoxType.String;
			form.Question = $"Wijzig de omschrijving van de {selectedRowIds.Count} geselecteerde tijdregels.";

			if (form.ShowDialog() == DialogResult.Cancel)
				return;
			var description = (string)form.Value;

			CommonCommands.MultiRecordUpdate("Activities", "Description", description, selectedRowIds);
		}

		// Set multiple activities (group)
		void SetGroupClick(object sender, EventArgs e)
		{
			// The chosen group's id travels in the menu item's Tag; items without a Tag are
			// ignored.
			var menuItem = sender as MenuItem;
			if (menuItem == null || menuItem.Tag == null)
				return;

			var selectedRowIds = _newGrid.GetSelectedRowIds();
			if (selectedRowIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}
			if (!ActivityCommands.CurrentUserMayEditActivity(selectedRowIds)) return;

			var result = MessageBox.Show($"Weet u zeker dat u de {selectedRowIds.Count} geselecteerde tijdregels op naam van {menuItem.Text} wilt zetten?",
				"Wijzig tijdschrijfgroep", MessageBoxButtons.YesNo);

			// Only an explicit No cancels; with YesNo buttons the other answer is Yes.
			if (result == DialogResult.No)
				return;

			MainForm.Instance.SetHourglass();
			CommonCommands.MultiRecordUpdate("Activities", "TijdschrijfgroepGUID", (Guid)menuItem.Tag, selectedRowIds);
			MainForm.Instance.ReleaseHourglass();
		}

		void OnActivateActivityClick(object sender, EventArgs e)
		{
			SetIsCancel(false);
		}


		void OnCancelActivityClick(object sender, EventArgs e)
		{
			SetIsCancel(true);
		}

		/// <summary>
		/// Shared by the cancel and activate tasks: true writes IsCanceled for cancel, false for
		/// activate. The text grows with the count: 3 rows for cancel ask "…de 3 geselecteerde
		/// tijdregels wilt annuleren?" plus an explanatory line, under the caption "3 tijdregels
		/// annuleren?", while 1 row uses the singular form.
		/// </summary>
		private void SetIsCancel(bool value)
		{
			var listOfActivityIds = _newGrid.GetSelectedRowIds();

			if (listOfActivityIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}

			if (!ActivityCommands.CurrentUserMayEditActivity(listOfActivityIds)) return;

			string question = "Weet u zeker dat u de ";
			string caption;

			if (listOfActivityIds.Count > 1)
			{
				question += $"{listOfActivityIds.Count} geselecteerde tijdregels wilt ";
				caption = $"{listOfActivityIds.Count} tijdregels ";
			}
			else
			{
				question += "geselecteerde tijdregel wilt ";
				caption = "Tijdregel ";
			}

			if (value)
			{
				question += $"annuleren?{Environment.NewLine}";
				question += "Annuleren houdt in dat u deze tijdregels niet meer wenst te declareren.";
				caption += "annuleren?";
			}
			else
			{
				question += "activeren?";
				caption += "activeren?";
			}

			var result = MessageBox.Show(question, caption, MessageBoxButtons.YesNo);

			// Any answer other than Yes, including closing the box, leaves the rows unchanged.
			if (result != DialogResult.Yes) return;
				CommonCommands.MultiRecordUpdate("Activities", "IsCanceled", value, listOfActivityIds);
		}

		/// <summary>
		/// One selected row opens the normal edit dialog. With several rows the user's rights for
		/// all of them are checked first, and then the bulk-edit popup opens.
		/// </summary>
		void OnEditActivityClick(object sender, EventArgs e)
		{
			var listOfActivityIds = _newGrid.GetSelectedRowIds();

			if (listOfActivityIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}

			if (listOfActivityIds.Count == 1)
			{
				ActivityCommands.EditActivity(_newGrid.GetSelectedRowId());
				return;
			}

			if (!ActivityCommands.CurrentUserMayEditActivity(listOfActivityIds)) return;

			// Shifts the popup up by 8 pixels per item relative to the clicked control, so 5 items
			// give an offset of -40; the sender must be a Control for the cast below.
			int hoogte = _menuMultiEdit.MenuItems.Count * -8;
			_menuMultiEdit.Show((Control)sender, new Point(0, hoogte));
		}

		/// <summary>
		/// The three link handlers read back the Guid that SummarySelectedTotal stored in the
		/// LinkLabel Tag.
		/// </summary>
		void EditCaseClick(object sender, EventArgs e)
		{
			var link = sender as LinkLabel;
			if (link == null) return;

			CaseCommands.EditCase((Guid)link.Tag);
		}

		void ShowInvoiceClick(object sender, EventArgs e)
		{
			var link = sender as LinkLabel;
			if (link == null) return;

			InvoiceCommands.ShowInvoice((Guid)link.Tag);
		}

		void OnShowActivityClick(object sender, EventArgs e)
		{
			var link = sender as LinkLabel;
			if (link == null) return;

			// Passes true along with the id, unlike the plain edit call in OnEditActivityClick.
			ActivityCommands.EditActivity((Guid)link.Tag, true);
		}

		/// <summary>
		/// One row is checked against the loaded entity and deleted only when ShowMessages on its
		/// validation returns true; several rows need the rights check on all ids and one
		/// confirmation.
		/// </summary>
		void OnDeleteActivityClick(object sender, EventArgs e)
		{
			var listOfActivityIds = _newGrid.GetSelectedRowIds();

			if (listOfActivityIds.Count == 0)
			{
				MessageBox.Show("U heeft geen tijdregels geselecteerd.");
				return;
			}

			if (listOfActivityIds.Count == 1)
			{

				var activity = new Activity(_newGrid.GetSelectedRowId());

				if (!ActivityCommands.CurrentUserMayEditActivity(activity)) return;

				var val = activity.DeleteValidation();
				if (val.ShowMessages())
				{
					activity.Delete();
					return;
				}
			}
			else
			{
				if (!ActivityCommands.CurrentUserMayEditActivity(listOfActivityIds)) return;

				var result = MessageBox.Show($"Weet u zeker dat u de {listOfActivityIds.Count} geselecteerde tijdregels wilt verwijderen?",
					$"{listOfActivityIds.Count} tijdregels verwijderen?", MessageBoxButtons.YesNo);

				if (result != DialogResult.Yes) return;

				// Bulk delete deletes by id, one row at a time, after a single confirmation; a line
				// the single delete's validation refuses (a billed one) is shown and kept.
				foreach (var id in listOfActivityIds)
				{
					var activity = new Activity(id);
					var validation = activity.DeleteValidation();
					if (validation.Validation == Norlania.BusinessLogic.DataValidationEnumeration.Error)
						validation.ShowMessages();
					else
						activity.Delete();
				}
			}
		}

		// Set multiple activities (lawyer)
		void OnSetEmployeesClick(object sender, EventArgs e)
		{
			// The employee id comes from the submenu item's Tag, as filled by EmployeeMenu; items
			// without a Tag are ignored.
			var menuItem = sender as MenuItem;
			if (menuItem == null || menuItem.Tag == null)
				return;

			var selectedRowIds = _newGrid.GetSelectedRowIds();
			if (!ActivityCommands.CurrentUserMayEditActivity(selectedRowIds)) return;

			var result = MessageBox.Show($"Weet u zeker dat u de {selectedRowIds.Count} geselecteerde tijdregels op naam van {menuItem.Text} wilt zetten?",
				"Wijzig medewerker", MessageBoxButtons.YesNo);

			if (result == DialogResult.No)
				return;

			// The hourglass wraps only the bulk update, after the dialog has closed.
			MainForm.Instance.SetHourglass();
			CommonCommands.MultiRecordUpdate("Activities", "LawyerGUID", (Guid)menuItem.Tag, selectedRowIds);
			MainForm.Instance.ReleaseHourglass();
		}
		#endregion

		#region Setting the datafilters
		/// <summary>
		/// The order of AddTask calls is the order of the links in the panel. Case-owner and
		/// employee links appear only for the UserOnly, Lawyer and LawyerAssistant roles, the other
		/// roles being fixed to their own employee in InitializeComponent. Other links depend on
		/// the insolvency module, a Client company structure, existing case categories and
		/// available tags.
		/// </summary>
		private void SetDataSelectionBox()
		{
			CreateDataSelectionBox();

			// Filters that other code reaches later, such as _casePhaseFilter and _caseFilterLink,
			// are kept in base-class fields.
			_casePhaseFilter = CreatePhaseFilter();
			_filterGroup.AddTask(_casePhaseFilter);

			_caseSortFilter = CreateTypeFilter();
			_filterGroup.AddTask(_caseSortFilter);

			_isCanceledFilterLink = CreateIsCanceledFilter();

			_filterGroup.AddTask(_isCanceledFilterLink);


			_dateFilterLink = CreateDateFilter();
			_filterGroup.AddTask(_dateFilterLink);

			_caseFilterLink = CreateCaseFilter();
			_filterGroup.AddTask(_caseFilterLink);

			if (MainForm.Instance.CurrentUserPermissions == LawyerPermission.UserOnly ||
				MainForm.Instance.CurrentUserPermissions == LawyerPermission.Lawyer ||
				MainForm.Instance.CurrentUserPermissions == LawyerPermission.LawyerAssistant)
			{
				_caseEmployeeFilterLink = CreateCaseEmployeeFilter();
				_filterGroup.AddTask(_caseEmployeeFilterLink);

				_employeeFilterLink = CreateEmployeeFilter();
				_filterGroup.AddTask(_employeeFilterLink);
			}

			_isBilledFilterLink = CreateIsBilledFilter();
			_filterGroup.AddTask(_isBilledFilterLink);

			if (Configuration.Instance.ModuleInsolvency)
			{
				_tijdschrijfgroepFilterLink = CreateTijdschrijfgroepFilter();
				_filterGroup.AddTask(_tijdschrijfgroepFilterLink);
			}

			_rateTypeFilterLink = CreateRateTypeFilter();
			_filterGroup.AddTask(_rateTypeFilterLink);

			_feePolicyFilterLink = CreateFeePolicyFilter();
			_filterGroup.AddTask(_feePolicyFilterLink);

			if (_companyStructure == CompanyStructure.Client)
			{
				_companyFilterLink = CreateCompanyFilter();
				_filterGroup.AddTask(_companyFilterLink);
			}

			if (CaseLogic.CategoriesExists)
			{
				_categoryFilterLink = CreateCategoryFilter();
				_filterGroup.AddTask(_categoryFilterLink);
			}

			if (TagList.GetAvailableTagsForObject(ObjectName).Count > 0)
			{
				_tagFilterLink = CreateTagFilter(_activityFilter);
				_filterGroup.AddTask(_tagFilterLink);
			}

			CreateSaveLoadDefaultLabels();
		}

		/// <summary>
		/// Starts from the phase already in _activityFilter. On change it also pushes the phase
		/// into the case link; that link is created later in SetDataSelectionBox, but the handler
		/// only runs after setup.
		/// </summary>
		private Controls.Filter.CasePhaseFilter CreatePhaseFilter()
		{
			var linkPhaseFilter = new Controls.Filter.CasePhaseFilter()
			{
				CasePhase = _activityFilter.CasePhase
			};
			linkPhaseFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.CasePhase = linkPhaseFilter.CasePhase;
				_caseFilterLink.CasePhase = _casePhaseFilter.CasePhase;
				RequeryGrid();
			};
			linkPhaseFilter.Width = _linkWidth;
			return linkPhaseFilter;
		}

		/// <summary>
		/// The case type and the ProDeo value are copied together, so the filter never pairs a new
		/// type with an old ProDeo setting.
		/// </summary>
		private Controls.Filter.CaseSortFilter CreateTypeFilter()
		{
			var linkSortFilter = new Controls.Filter.CaseSortFilter()
			{
				CaseType = _activityFilter.CaseType,
				ProDeoExactValue = _activityFilter.ProDeoExactValue
			};
			linkSortFilter.Width = _linkWidth;
			linkSortFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.CaseType = linkSortFilter.CaseType;
				_activityFilter.ProDeoExactValue = linkSortFilter.ProDeoExactValue;
				RequeryGrid();
			};
			return linkSortFilter;
		}

		private IsCanceledFilterLink CreateIsCanceledFilter()
		{
			var linkCanceledFilter = new IsCanceledFilterLink()
			{
				IsCanceled = _activityFilter.IsCanceled
			};
			linkCanceledFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.IsCanceled = linkCanceledFilter.IsCanceled;
				RequeryGrid();
			};
			linkCanceledFilter.Width = _linkWidth;
			return linkCanceledFilter;
		}

		/// <summary>
		/// An inactive date link clears both ends to NorlaniaTypeConverter.DateUnknown instead of
		/// leaving the last range in the filter.
		/// </summary>
		private DateFilterLink CreateDateFilter()
		{
			var linkDateFilter = new DateFilterLink("Datum");
			linkDateFilter.FilterChanged += (a, c) =>
			{
				if (linkDateFilter.Active)
				{
					_activityFilter.FromDate = linkDateFilter.From;
					_activityFilter.ToDate = linkDateFilter.To;
				}
				else
				{
					_activityFilter.FromDate = NorlaniaTypeConverter.DateUnknown;
					_activityFilter.ToDate = NorlaniaTypeConverter.DateUnknown;
				}
				RequeryGrid();
			};
			linkDateFilter.Width = _linkWidth;
			return linkDateFilter;
		}

		private CaseFilterLink CreateCaseFilter()
		{
			var linkCaseFilter = new CaseFilterLink();
			linkCaseFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.CaseId = linkCaseFilter.CaseId;
				RequeryGrid();
			};
			linkCaseFilter.Width = _linkWidth;
			return linkCaseFilter;
		}

		/// <summary>
		/// Fills CaseEmployeeId, the case owner, while CreateEmployeeFilter fills EmployeeId on the
		/// same filter; both may be set at once.
		/// </summary>
		private EmployeeFilterLink CreateCaseEmployeeFilter()
		{
			var linkEmployeeFilter = new EmployeeFilterLink("Dossiereigenaar");
			linkEmployeeFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.CaseEmployeeId = linkEmployeeFilter.EmployeeId;
				RequeryGrid();
			};
			linkEmployeeFilter.Width = _linkWidth;
			return linkEmployeeFilter;
		}

		private EmployeeFilterLink CreateEmployeeFilter()
		{
			var linkEmployeeFilter = new EmployeeFilterLink(null);
			linkEmployeeFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.EmployeeId = linkEmployeeFilter.EmployeeId;
				RequeryGrid();
			};
			linkEmployeeFilter.Width = _linkWidth;
			return linkEmployeeFilter;
		}

		/// <summary>
		/// Starts at the default IsBilled value, NoPartialYes.Partial.
		/// </summary>
		private IsBilledFilterLink CreateIsBilledFilter()
		{
			var linkIsBilledFilter = new IsBilledFilterLink()
			{
				Value = _activityFilter.IsBilled
			};
			linkIsBilledFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.IsBilled = linkIsBilledFilter.Value;
				RequeryGrid();
			};
			linkIsBilledFilter.Width = _linkWidth;
			return linkIsBilledFilter;
		}

		/// <summary>
		/// Built only with the insolvency module; its id goes to TijdschrijfgroepId.
		/// </summary>
		private TijdschrijfgroepFilterLink CreateTijdschrijfgroepFilter()
		{
			var groupFilter = new TijdschrijfgroepFilterLink();
			groupFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.TijdschrijfgroepId = groupFilter.TijdschrijfgroepId;
				RequeryGrid();
			};
			groupFilter.Width = _linkWidth;
			return groupFilter;
		}

		private RateTypeFilterLink CreateRateTypeFilter()
		{
			var linkRateTypeFilter = new RateTypeFilterLink();
			linkRateTypeFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.RateType = linkRateTypeFilter.RateType;
				RequeryGrid();
			};
			linkRateTypeFilter.Width = _linkWidth;
			return linkRateTypeFilter;
		}

		private FeePolicyFilterLink CreateFeePolicyFilter()
		{
			var linkFeePolicyFilter = new FeePolicyFilterLink();
			linkFeePolicyFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.FeePolicyId = linkFeePolicyFilter.FeePolicyId;
				RequeryGrid();
			};
			linkFeePolicyFilter.Width = _linkWidth;
			return linkFeePolicyFilter;
		}

		private CaseCategoryFilterLink CreateCategoryFilter()
		{
			var linkCategoryFilter = new CaseCategoryFilterLink();
			linkCategoryFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.CaseCategoryId = linkCategoryFilter.CategoryId;
				RequeryGrid();
			};
			linkCategoryFilter.Width = _linkWidth;
			return linkCategoryFilter;
		}

		private CompanyFilterLink CreateCompanyFilter()
		{
			var linkCompanyFilter = new CompanyFilterLink();
			linkCompanyFilter.FilterChanged += (a, c) =>
			{
				_activityFilter.CompanyId = linkCompanyFilter.CompanyId;
				RequeryGrid();
			};
			linkCompanyFilter.Width = _linkWidth;
			return linkCompanyFilter;
		}
		#endregion

		/// <summary>
		/// Points the tab at one case, with the given billed state, by setting each link's state
		/// string. The remaining links go back to their default state, and the cancelled link is
		/// set to Yes only when IsBilled is Partial. _caseFilterLink is null until the filter box
		/// exists, so nothing happens before that.
		/// </summary>
		public void SetCaseFilterState(CaseGuidAndIsBilled caseGuidAndIsBilled)
		{
			if (_caseFilterLink != null)
			{
				_caseFilterLink.SetFilterState(caseGuidAndIsBilled.CaseGuid.ToString());
				_isBilledFilterLink.SetFilterState(((int)caseGuidAndIsBilled.IsBilled).ToString());
				_casePhaseFilter.SetFilterState(CasePhaseFilter.DEFAULT_STATE);
				_caseSortFilter.SetFilterState(CaseSortFilter.DEFAULT_STATE);
				if (caseGuidAndIsBilled.IsBilled == NoPartialYes.Partial)
				{
					_isCanceledFilterLink.SetFilterState(((int)Trivalent.Yes).ToString());
				}
				else
				{
					_isCanceledFilterLink.SetFilterState(IsCanceledFilterLink.DEFAULT_STATE);
				}
				_dateFilterLink.SetFilterState(DateFilterLink.DEFAULT_STATE);
				// The employee link exists only for the roles that get one, hence the ?.
				_employeeFilterLink?.SetFilterState(EmployeeFilterLink.DEFAULT_STATE);
			}
		}

		/// <summary>
		/// Shows one employee's time for a date or date range, clearing every other restriction.
		/// Each setting is written both to its link and directly to _activityFilter so the two
		/// agree, and a single RequeryGrid runs at the end.
		/// </summary>
		public void SetLawyerAndDateFilterState(LawyerAndDate lawyerAndDate)
		{
			if (_caseFilterLink == null) return;

			// Dossier
			_caseFilterLink.CaseId = Guid.Empty;
			// The -1 cast is applied to the case link, the phase link and the filter together so
			// none keeps an older phase.
			_caseFilterLink.CasePhase = (CasePhase)(-1);
			_activityFilter.CaseId = Guid.Empty;

			// Gefactureerd
			_isBilledFilterLink.SetFilterValue(NoPartialYes.Any);
			_activityFilter.IsBilled = _isBilledFilterLink.Value;

			// Fase
			_casePhaseFilter.CasePhase = (CasePhase)(-1);
			_activityFilter.CasePhase = (CasePhase)(-1);
			_caseFilterLink.CasePhase = (CasePhase)(-1);

			// Soort
			_caseSortFilter.CaseType = (CaseType)(-1);
			_activityFilter.CaseType = (CaseType)(-1);
			_activityFilter.ProDeoExactValue = _caseSortFilter.ProDeoExactValue;
			_caseSortFilter.Text = "Soort: (alle)";

			// Geannuleerd
			_isCanceledFilterLink.IsCanceled = Trivalent.Both;
			_activityFilter.IsCanceled = Trivalent.Both;

			// Registratiedatum
			var toDate = lawyerAndDate.ToDate == default(DateTime) ? lawyerAndDate.FromDate : lawyerAndDate.ToDate;
			var text = Norlania.Library.DataTypes.DateTools.ToShortDutchDate(lawyerAndDate.FromDate) + ((lawyerAndDate.ToDate != default(DateTime)) ? " - " + DateTools.ToShortDutchDate(lawyerAndDate.ToDate) : "");
			_dateFilterLink.SetFilterValue(lawyerAndDate.FromDate, toDate);
			_dateFilterLink.Text = text;
			_activityFilter.FromDate = lawyerAndDate.FromDate;
			_activityFilter.ToDate = toDate;

			// Medewerker
			_employeeFilterLink?.SetFilterValue(lawyerAndDate.LawyerId);
			_activityFilter.EmployeeId = lawyerAndDate.LawyerId;

			// Tijdschrijfgroep
			_tijdschrijfgroepFilterLink?.SetFilterValues(ActivityFilter.AllTijdschrijfgroepenFilterId);
			// Uses ActivityFilter.AllTijdschrijfgroepenFilterId and not Guid.Empty as the "no
			// group restriction" value.
			_activityFilter.TijdschrijfgroepId = ActivityFilter.AllTijdschrijfgroepenFilterId;

			// Geen vaste groep uit taken
			_feePolicyFilterLink?.SetFilterValues(Guid.Empty);
			_activityFilter.FeePolicyId = Guid.Empty;

			// Geen bedrijf uit taken
			_companyFilterLink?.SetFilterValues(Guid.Empty);
			_activityFilter.CompanyId = Guid.Empty;

			// Geen categorie uit taken
			_categoryFilterLink?.SetFilterValues(Guid.Empty);
			_activityFilter.CaseCategoryId = Guid.Empty;

			// Geen label uit taken
			_tagFilterLink?.SetFilterValues(Guid.Empty);
			_activityFilter.TagId = Guid.Empty;

			RequeryGrid();
		}

		/// <summary>
		/// The grid fills the tab minus the side panel, is anchored on all sides so it resizes with
		/// the tab, and its delayed selection event drives task and summary updates.
		/// </summary>
		private void CreateGrid()
		{
			_newGrid = new ActivityGrid("ActivityGrid");
			_newGrid.Width = this.Width - _panelWidth;
			_newGrid.Height = this.ClientSize.Height;
			_newGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_newGrid.DelayedSelectionChanged += OnGridDelayedSelectionChanged;
			Controls.Add(_newGrid);
		}

		/// <summary>
		/// The base class gets the same instance that the filter links change.
		/// </summary>
		protected override IDataFilter DataFilter
		{
			get { return _activityFilter; }
		}
	}
}
