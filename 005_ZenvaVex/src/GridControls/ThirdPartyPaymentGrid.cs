/*
 * Lists escrow payment lines in an object list view, with date, an optional case number, case
 * name, separate in and out amount columns, and a description. Layout is restored from saved
 * settings when possible, and totals over the visible or selected lines are exposed as properties.
 * The view subscribes to payment and case change events in the constructor and removes both
 * handlers in UnsubscribeEvents, so the two sets of handlers must be kept in step.
 */
using BrightIdeasSoftware;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.Library.DataTypes;
using Ixmemex.DataModels.EscrowPaymentModels;
using ZenvaVex.Commands;
using UriosCommon;
using UriosCommon.BusinessLayer;
using Ixmemex.DataControllers.EscrowPaymentControllers;
using System.Linq;
using System.Windows.Forms;
using System;

namespace ZenvaVex.GridControls
{
    internal class ThirdPartyPaymentGrid : UriosListView
    {
        #region Public Constructor

        public ThirdPartyPaymentGrid()
        {
            Name = "ThirdPartyPaymentGrid";
            ThemeColor = Global.ThirdPartyPaymentColor;
            _controller = new EscrowPaymentGridController();
            _controller.Config = LocalConfig.Instance;
            InitializeComponent();

            // With no saved layout to restore, the first column (payment date) is sorted newest
            // first.
            if (!RestoreListViewLayout())
            {
                SortColumn(0, SortOrder.Descending);
            }

            DataChangedEventListener.Instance.ThirdPartyPaymentChanged += OnDataChanged;
            DataChangedEventListener.Instance.CaseChanged += OnDataChanged;
        }

        #endregion Public Constructor

        #region Protected Methods

        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.ThirdPartyPaymentChanged -= OnDataChanged;
            DataChangedEventListener.Instance.CaseChanged -= OnDataChanged;
        }

        #endregion Protected Methods

        #region Private Methods

        #region InitializeComponent

        /// <summary>
        /// Date lines are grouped by the first day of their payment month, and the case number
        /// column exists only when a case numbering method is configured. Both amount columns use a
        /// format whose negative and zero sections are empty. "Bij" shows Amount only when it is
        /// positive, and "Af" shows the negated Amount, so a line of -25.50 shows nothing under
        /// "Bij" and 25.50 under "Af". A zero line shows nothing in either column.
        /// </summary>
        private void InitializeComponent()
        {
            // ============================================================================================================
            // Datum
            // ============================================================================================================

            AddDateColumn(new OLVColumn
            {
                AspectName = "PaymentDate",
                 GroupKeyGetter = delegate (object lineModel) { return DateTools.GetFirstDayOfMonth(((EscrowPaymentGridLineDataModel)lineModel).PaymentDate); }
            }
             ,HorizontalAlignment.Right
            );

            // ============================================================================================================
            // Dossiernummer
            // ============================================================================================================

            if (Configuration.Instance.CaseNumberMethod != Configuration.NumberMethod.None)
            {
                AddColumn(new OLVColumn
                {
                    AspectName = "CaseNumber",
                    Text = "Dossiernr.",
                    Width = DpiAwareX(100)
                });
            }

            // ============================================================================================================
            // Dossiernaam
            // ============================================================================================================

            AddColumn(new OLVColumn
            {
                AspectName = "CaseName",
                Text = "Dossiernaam",
                Width = DpiAwareX(150)
            });

            // ============================================================================================================
            // Bij
            // ============================================================================================================

            OLVColumn columnAdd = new OLVColumn
            {
                AspectName = "Amount",
                Text = "Bij",
            };

            AddAmountColumn(columnAdd);
            columnAdd.AspectToStringFormat = "{0:#,##0.00;\"\";\"\"}";

            // ============================================================================================================
            // Af
            // ============================================================================================================

            OLVColumn columnSubtract = new OLVColumn
            {
                AspectGetter = delegate (object lineModel) { return -1 * ((EscrowPaymentGridLineDataModel)lineModel).Amount; },
                Text = "Af",
            };

            AddAmountColumn(columnSubtract);
            columnSubtract.AspectToStringFormat = "{0:#,##0.00;\"\";\"\"}";

            // ============================================================================================================
            // Omschrijving
            // ============================================================================================================
            AddColumn(new OLVColumn
            {
                AspectName = "PaymentDescription",
                FillsFreeSpace = true,
                MinimumWidth = DpiAwareX(200),
                Text = "Omschrijving",
                UseInitialLetterForGroup = true
            });
        }

        #endregion InitializeComponent

        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Sums over the lines currently visible, so filtering changes the total; with no visible
        /// lines the sum is zero.
        /// </summary>
        public decimal TotalAmount
        {
            get
            {
                return this.GetVisibleLines<EscrowPaymentGridLineDataModel>().Sum<EscrowPaymentGridLineDataModel>(payment => payment.Amount);
            }
        }

        public decimal TotalAdded
        {
            get
            {
                return this.GetVisibleLines<EscrowPaymentGridLineDataModel>().Sum<EscrowPaymentGridLineDataModel>(payment => payment.AmountAdded);
            }
        }

        public decimal TotalSubtracted
        {
            get
            {
                return this.GetVisibleLines<EscrowPaymentGridLineDataModel>().Sum<EscrowPaymentGridLineDataModel>(payment => payment.AmountSubtracted);
            }
        }

        /// <summary>
        /// The same sums as above, restricted to the selected lines.
        /// </summary>
        public decimal SelectedTotalAmount
        {
            get
            {
                return this.GetSelectedLines<EscrowPaymentGridLineDataModel>().Sum<EscrowPaymentGridLineDataModel>(payment => payment.Amount);
            }            
        }

        public decimal SelectedTotalAdded
        {
            get
            {
                return this.GetSelectedLines<EscrowPaymentGridLineDataModel>().Sum<EscrowPaymentGridLineDataModel>(payment => payment.AmountAdded);
            }
        }

        public decimal SelectedTotalSubtracted
        {
            get
            {
                return this.GetSelectedLines<EscrowPaymentGridLineDataModel>().Sum<EscrowPaymentGridLineDataModel>(payment => payment.AmountSubtracted);
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void OnListViewItemActivate(object sender, EventArgs e)
        {
            var id = GetSelectedRowId();

            // Guid.Empty means no row is selected, so activation does nothing; otherwise the
            // payment opens through the edit command.
            if (id == Guid.Empty)
                return;
            
            ThirdPartyPaymentCommands.Edit(id);
        }

        #endregion Protected Methods        
    }
}
