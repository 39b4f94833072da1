/*
 * Shows disbursement lines in a list view fed by a DisbursementGridController, with columns built
 * once in InitializeComponent. The grid reacts to disbursement, tag, case and invoice changes
 * through subscriptions made in the constructor, and UnsubscribeEvents removes the same four.
 * Totals are summed over the visible lines or over the selected lines, and GetTotalsLine packs
 * them into a model line.
 */
using System.Linq;
using System.Windows.Forms;

using Norlania.DataAccess.AbstractClasses;
using Ixmemex.DataControllers.DisbursementControllers;

using BrightIdeasSoftware;

using Norlania.Library.Converters;
using Norlania.Library.DataTypes;

using Ixmemex.DataModels;
using Ixmemex.DataModels.DisbursementModels;

using ZenvaVex.Commands;

using UriosCommon.BusinessLayer;

namespace ZenvaVex.GridControls
{
    public class DisbursementGrid : UriosListView
    {
        public DisbursementGrid(string name)
        {
            Name = name;
            ThemeColor = Global.DisbursementColor;

            _controller = new DisbursementGridController { Config = UriosCommon.LocalConfig.Instance };

            InitializeComponent();

            // With no saved layout, the first column (the date column) is sorted descending so the
            // newest disbursements come first.
            if (!RestoreListViewLayout())
            {
                SortColumn(0, SortOrder.Descending);
            }

            DataChangedEventListener.Instance.DisbursementChanged += OnDataChanged;
            DataChangedEventListener.Instance.TagDisbursementChanged += OnDataChanged;
            DataChangedEventListener.Instance.CaseChanged += OnDataChanged;
            DataChangedEventListener.Instance.InvoiceChanged += OnDataChanged;
        }

        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.DisbursementChanged -= OnDataChanged;
            DataChangedEventListener.Instance.TagDisbursementChanged -= OnDataChanged;
            DataChangedEventListener.Instance.CaseChanged -= OnDataChanged;
            DataChangedEventListener.Instance.InvoiceChanged -= OnDataChanged;
        }

        /// <summary>
        /// Column order matters: the date column must stay first for the default sort. The
        /// case-number column exists only when case numbering is configured, so later column
        /// positions shift with that setting. Dates group by the first day of their month and
        /// descriptions by initial letter.
        /// </summary>
        void InitializeComponent()
        {
            AddDateColumn(
                new OLVColumn
                {
                    AspectName = nameof(DisbursementGridLineDataModel.DisbursementDate),
                    GroupKeyGetter = lineModel => DateTools.GetFirstDayOfMonth(((DisbursementGridLineDataModel) lineModel).DisbursementDate),
                }, HorizontalAlignment.Right);

            if (Configuration.Instance.CaseNumberMethod != Configuration.NumberMethod.None)
            {
                AddColumn(new OLVColumn
                {
                    AspectName = nameof(DisbursementGridLineDataModel.CaseNumber),
                    Text = "Dossiernr.",
                    Width = DpiAwareX(100)
                });
            }
            AddColumn(new OLVColumn
            {
                AspectName = nameof(DisbursementGridLineDataModel.CaseName),
                Text = "Dossiernaam",
                Width = DpiAwareX(150)
            });
            AddColumn(new OLVColumn
            {
                AspectName = nameof(DisbursementGridLineDataModel.DisbursementDescription),
                FillsFreeSpace = true,
                MinimumWidth = DpiAwareX(200),
                Text = "Omschrijving",
                UseInitialLetterForGroup = true
            });

            OLVColumn amountExclVatColumn = new OLVColumn
            {
                AspectName = nameof(DisbursementGridLineDataModel.DisbursementAmountExclVat),
                Text = "Bedrag\nexcl. btw"
            };
            AddAmountColumn(amountExclVatColumn);

            OLVColumn vatPerc = new OLVColumn
            {
                AspectName = nameof(DisbursementGridLineDataModel.DisbursementVatPercentage),
                AspectToStringConverter = vat => vat != null ? NorlaniaToStringConverter.PercentageToPrintableString((decimal)vat) : string.Empty,
                Text = "Btw",
                TextAlign = HorizontalAlignment.Right,
                Width = DpiAwareX(75)
            };
            AddColumn(vatPerc);

            OLVColumn amountInclVatColumn = new OLVColumn
            {
                AspectName = nameof(DisbursementGridLineDataModel.DisbursementAmountInclVat),
                Text = "Bedrag\nincl. btw"
            };
            AddAmountColumn(amountInclVatColumn);

            AddColumn(new OLVColumn
            {
                AspectName = nameof(DisbursementGridLineDataModel.BilledString),
                Text = "Gedeclareerd",
                Width = DpiAwareX(75)
            });
            AddLabelsColumn();
        }

        public decimal TotalAmountExclVat
        {
            // Sums only the lines currently visible, e.g. after a search or filter narrows the
            // list.
            get { return GetVisibleLines<DisbursementGridLineDataModel>().Sum(disbursement => disbursement.DisbursementAmountExclVat); }
        }

        public decimal TotalSelectedAmountExclVat
        {
            get { return GetSelectedLines<DisbursementGridLineDataModel>().Sum(disbursement => disbursement.DisbursementAmountExclVat); }
        }

        public decimal TotalAmountInclVat
        {
            // Lines without an incl.-VAT amount count as zero in this total.
            get { return GetVisibleLines<DisbursementGridLineDataModel>().Sum(disbursement => disbursement.DisbursementAmountInclVat ?? decimal.Zero); }
        }

        public decimal TotalSelectedAmountInclVat
        {
            get { return GetSelectedLines<DisbursementGridLineDataModel>().Sum(disbursement => disbursement.DisbursementAmountInclVat ?? decimal.Zero); }
        }

        protected override void OnListViewItemActivate(object sender, System.EventArgs e)
        {
            var id = GetSelectedRowId();
            // Guid.Empty means no row is selected, so nothing is opened.
            if (id == System.Guid.Empty) return;
            DisbursementCommands.EditDisbursement(id);
        }

        /// <summary>
        /// Fills only the excl.-VAT amount; the incl.-VAT total is not set on this line. When a
        /// search is active, the description shows the search text.
        /// </summary>
        protected override ILineDataModel GetTotalsLine(bool selectionOnly = false)
        {
            var totalsLine = new DisbursementGridLineDataModel();

            if (selectionOnly)
            {
                totalsLine.DisbursementAmountExclVat = TotalSelectedAmountExclVat;
            }
            else
            {
                totalsLine.DisbursementAmountExclVat = TotalAmountExclVat;
            }

            if (IsSearchApplied)
            {
                totalsLine.DisbursementDescription = "Gezocht op: " + SearchString;
            }

            return totalsLine;
        }
    }
}
