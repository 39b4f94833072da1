/*
 * Shows time-registration activities as a list with one column per activity field, and keeps the
 * list current by reloading when activities, activity tags, cases or invoices change. The
 * constructor adds the columns, then restores a saved layout or falls back to a default sort, and
 * then subscribes to four change events that UnsubscribeEvents later removes. The Total*
 * properties add up one field over the visible or the selected lines. GetTotalsLine puts some of
 * those sums into one synthetic line. Activating a row opens that activity for editing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Norlania.Library.Converters;
using ZenvaVex.Commands;
using Ixmemex.DataControllers.ActivityControllers;
using Ixmemex.DataModels;
using Ixmemex.DataModels.ActivityModels;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.DataAccess.AbstractClasses;

namespace ZenvaVex.GridControls
{
    internal class ActivityGrid : UriosListView
    {
        /// <summary>
        /// The columns must exist before RestoreListViewLayout runs. When no layout is restored,
        /// the list sorts on column 0, the date column that InitializeComponent adds first, with
        /// the newest dates on top.
        /// </summary>
        public ActivityGrid(string name)
        {
            Name = name;

            ThemeColor = Global.ActivityColor;
            // The controller is given the LocalConfig singleton as its configuration when the grid
            // is built.
            _controller = new ActivityGridController() {Config = LocalConfig.Instance};

            InitializeComponent();

            if (!RestoreListViewLayout())
            {
                SortColumn(0, SortOrder.Descending);
            }

            // All four events go to the same OnDataChanged handler. UnsubscribeEvents detaches
            // exactly these four, so a new subscription here needs a matching removal there.
            DataChangedEventListener.Instance.ActivityChanged += OnDataChanged;
            DataChangedEventListener.Instance.TagActivityChanged += OnDataChanged;
            DataChangedEventListener.Instance.CaseChanged += OnDataChanged;
            DataChangedEventListener.Instance.InvoiceChanged += OnDataChanged;
        }

        /// <summary>
        /// Columns are added in display order. The case-number column only exists when a case
        /// numbering method is configured, which moves every later column up one position. Columns
        /// with IsVisible false are created but hidden. The kilometre format has sections for
        /// positive, negative and zero values: 12 shows as "12 km", -3 as "- 3 km" and 0 as an
        /// empty cell.
        /// </summary>
        private void InitializeComponent()
        {
            var column = new OLVColumn { AspectName = "ActivityDateWithOrder" };
            AddDateColumn(column, HorizontalAlignment.Right);           

            if (Configuration.Instance.CaseNumberMethod != Configuration.NumberMethod.None)
            {
                column = new OLVColumn
                             {
                                 AspectName = "CaseNumber",
                                 Text = "Dossiernr.",
                                 Width = DpiAwareX(100)
                             };
                AddColumn(column);
            }

            column = new OLVColumn
                         {
                             AspectName = "CaseName",
                             Text = "Dossiernaam",
                             Width = DpiAwareX(150)
                         };
            AddColumn(column);

            column = new OLVColumn
                         {
                             AspectName = "EmployeeCode",
                             Text = "Mw.",
                             ToolTipText = "Medewerker",
                             Width = DpiAwareX(50)
                         };
            AddColumn(column);

            column = new OLVColumn
            {
                AspectName = "EmployeeFullName",
                Text = "Medewerker",
                Width = DpiAwareX(150)
            };
            AddColumn(column);

            column = new OLVColumn
                         {
                             AspectName = "ActivityDescription",
                             FillsFreeSpace = true,
                             MinimumWidth = DpiAwareX(200),
                             Text = "Omschrijving",
                             UseInitialLetterForGroup = true
                         };
            AddColumn(column);

            column = new OLVColumn();
            AddMemoColumn(column);

            column = new OLVColumn
            {
                AspectName = "ActivityDurationString",
                Text = "Tijdsduur",
                TextAlign = HorizontalAlignment.Right,
                Width = DpiAwareX(75)
            };
            AddColumn(column);

            var factorColumn = new OLVColumn
            {
                AspectName = "FactorString",
                Text = "Factor",
                TextAlign = HorizontalAlignment.Right,
                Width = DpiAwareX(75)
            };
            AddColumn(factorColumn);

            var declareableColumn = new OLVColumn
                         {
                             AspectName = "BillableDurationString",
                             Text = "Decl.tijd",
                             TextAlign = HorizontalAlignment.Right,
                             Width = DpiAwareX(75),
                             IsVisible = false
                         };
            AddColumn(declareableColumn);

            var nonDeclareableColumn = new OLVColumn
                         {
                             AspectName = "NonBillableDurationString",
                             Text = "Niet decl.",
                             TextAlign = HorizontalAlignment.Right,
                             Width = DpiAwareX(75),
                             IsVisible = false
                         };
            AddColumn(nonDeclareableColumn);

            column = new OLVColumn
                         {
                             AspectName = "BilledString",
                             Text = "Gedeclareerd",
                             Width = DpiAwareX(75)
                         };
            AddColumn(column);

            column = new OLVColumn
                         {
                             AspectName = "ActivityKilometers",
                             AspectToStringFormat = "{0:0 km;- 0 km;''}",
                             Text = "Kilometers",
                             TextAlign = HorizontalAlignment.Right,
                             Width = DpiAwareX(75)
                         };
            AddColumn(column);

            column = new OLVColumn
                         {
                             AspectName = "ActivityDestination",
                             Text = "Bestemming",
                             Width = DpiAwareX(75),
                             UseInitialLetterForGroup = true,
                             IsVisible = false
                         };
            AddColumn(column);

            column = new OLVColumn
                         {
                             AspectName = "TijdschrijfgroepenAbbreviation",
                             Text = "Tijdschrijfgroep",
                             Width = DpiAwareX(75),
                             IsVisible = false
                         };
            AddColumn(column);

            AddLabelsColumn();
        }
        #region Properties

        #region Totals

        /// <summary>
        /// Berekent het gezamenlijke aantal minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalDuration
        {
            get
            {
                // Only the lines the list currently shows are counted, not the full loaded set. An
                // empty list gives 0.
                return GetVisibleLines<ActivityGridLineDataModel>().Sum(activity => activity.ActivityDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal niet declareerbare minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalNonBillableDuration
        {
            get
            {
                return GetVisibleLines<ActivityGridLineDataModel>().Sum(activity => activity.NonBillableDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal declareerbare minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalBillableDuration
        {
            get
            {
                return GetVisibleLines<ActivityGridLineDataModel>().Sum(activity => activity.BillableDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal interne minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalInternalDuration
        {
            get
            {
                return GetVisibleLines<ActivityGridLineDataModel>().Sum(activity => activity.InternalDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal geschrapte minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalCancelledDuration
        {
            get
            {
                return GetVisibleLines<ActivityGridLineDataModel>().Sum(activity => activity.CancelledDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal geselecteerde minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalSelectedDuration
        {
            get
            {
                // Selected-line totals follow the current selection. For example, two selected
                // lines of 30 and 45 minutes give 75.
                return GetSelectedLines<ActivityGridLineDataModel>().Sum(activity => activity.ActivityDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal geselecteerde niet declareerbare minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalSelectedNonBillableDuration
        {
            get
            {
                return GetSelectedLines<ActivityGridLineDataModel>().Sum(activity => activity.NonBillableDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal geselecteerde declareerbare minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalSelectedBillableDuration
        {
            get
            {
                return GetSelectedLines<ActivityGridLineDataModel>().Sum(activity => activity.BillableDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal geselecteerde interne minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalSelectedInternalDuration
        {
            get
            {
                return GetSelectedLines<ActivityGridLineDataModel>().Sum(activity => activity.InternalDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal geselecteerde geschrapte minuten dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalSelectedCancelledDuration
        {
            get
            {
                return GetSelectedLines<ActivityGridLineDataModel>().Sum(activity => activity.CancelledDuration);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal kilometers dat de huidige urenlijst beslaat.
        /// </summary>
        public int TotalKilometers
        {
            get
            {
                return GetVisibleLines<ActivityGridLineDataModel>().Sum(activity => activity.ActivityKilometers);
            }
        }

        /// <summary>
        /// Berekent het gezamenlijke aantal kilometers dat geselecteerd is in de huidige urenlijst.
        /// </summary>
        public int TotalSelectedKilometers
        {
            get
            {
                return GetSelectedLines<ActivityGridLineDataModel>().Sum(activity => activity.ActivityKilometers);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The synthetic line only gets duration, kilometres, billable and internal totals; its
        /// other fields keep the defaults of a new ActivityGridLineDataModel. With selectionOnly it
        /// sums the selected lines, otherwise the visible ones.
        /// </summary>
        protected override ILineDataModel GetTotalsLine(bool selectionOnly = false)
        {
            var result = new ActivityGridLineDataModel();

            if (selectionOnly)
            {
                result.ActivityDuration = TotalSelectedDuration;
                result.ActivityKilometers = TotalSelectedKilometers;
                result.BillableDuration = TotalSelectedBillableDuration;
                result.InternalDuration = TotalSelectedInternalDuration;
            }
            else
            {
                result.ActivityDuration = TotalDuration;
                result.ActivityKilometers = TotalKilometers;
                result.BillableDuration = TotalBillableDuration;
                result.InternalDuration = TotalInternalDuration;
            }

            // When a search is active, the totals line carries the search text in the description
            // column, so the totals can be read as search results.
            if (IsSearchApplied)
            {
                result.ActivityDescription = "Gezocht op: " + SearchString;
            }

            return result;
        }

        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.ActivityChanged -= OnDataChanged;
            DataChangedEventListener.Instance.TagActivityChanged -= OnDataChanged;
            DataChangedEventListener.Instance.CaseChanged -= OnDataChanged;
            DataChangedEventListener.Instance.InvoiceChanged -= OnDataChanged;
        }

        /// <summary>
        /// Guid.Empty means no row is selected, and then nothing opens. Otherwise the selected
        /// activity goes to the edit command.
        /// </summary>
        protected override void OnListViewItemActivate(object sender, EventArgs e)
        {
            var id = GetSelectedRowId();
            if (id == Guid.Empty)
            {
                return;
            }

            ActivityCommands.EditActivity(id);
        }
    }
}
