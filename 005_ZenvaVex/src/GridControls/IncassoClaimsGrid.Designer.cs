using System;
using System.Windows.Forms;
using System.ComponentModel;
using Norlania.GUI;
using ZenvaVex.GridControls;
using UriosCommon.BusinessLayer;
using ZenvaVex.Commands;
using Ixmemex.DataControllers.IncassoClaimControllers;
using UriosCommon;

namespace ZenvaVex.GridControls
{
    internal class IncassoClaimsGrid : UriosListView
    {
        public IncassoClaimsGrid(string name)
        {
            this.Name = name;

            _controller = new IncassoClaimGridController();
            _controller.Config = LocalConfig.Instance;

            this.InitializeComponent();

            if (!RestoreListViewLayout())
            {
                this.SortColumn(0, SortOrder.Descending); 
            }

            DataChangedEventListener.Instance.IncassoClaimChanged += OnDataChanged;
        }

        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.IncassoClaimChanged -= OnDataChanged;
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AddDateColumn(new BrightIdeasSoftware.OLVColumn() {
                AspectName = "IncassoClaimDate"
            }, HorizontalAlignment.Right);

            this.AddColumn(new BrightIdeasSoftware.OLVColumn() {
                AspectName = "IncassoClaimInvoiceNumber",
                Text = "Nummer",
                Width = DpiAwareX(150)
            });

            this.AddAmountColumn(new BrightIdeasSoftware.OLVColumn() {
                AspectName = "IncassoClaimAmount",
                Text = "Bedrag",
                Width = DpiAwareX(150)
            });
            
            this.AddColumn(new BrightIdeasSoftware.OLVColumn() {
                AspectName = "IncassoClaimDescription",
                Text = "Omschrijving",
                MinimumWidth = DpiAwareX(200),
                FillsFreeSpace = true,
                UseInitialLetterForGroup = true
            });
            
            this.AddColumn(new BrightIdeasSoftware.OLVColumn() {
                AspectName = "IncassoClaimIsPaidDisplayValue",
                Text = "Is betaald",
                MinimumWidth = DpiAwareX(150)
            });

            this.AddColumn(new BrightIdeasSoftware.OLVColumn() {
                AspectName = "GetClientLastNameFirstName",
                Text = "Cliënt",
                MinimumWidth = DpiAwareX(150)
            });
        }
        #endregion

        protected override void OnListViewItemActivate(object sender, System.EventArgs e)
        {
            var rowId = GetSelectedRowId();
            if (rowId == Guid.Empty) 
                return;

            IncassoClaimCommands.EditIncassoClaim(rowId);
         }
    }
}
