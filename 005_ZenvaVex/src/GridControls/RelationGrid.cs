/*
 * Lists relations in a list view fed by a RelationGridController. Several columns use two-line
 * renderers that draw a title aspect with a second description aspect under it. The column set
 * comes from ClientLogic when the grid is constructed: a labels column if tags exist, then one
 * column per extra field in name order, then a hidden gender column. Client, tag and extra-field
 * changes refresh the grid, and activating a row opens that client for editing.
 */
using System.Linq;
using System.Windows.Forms;

using BrightIdeasSoftware;

using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;

using Ixmemex.DataControllers.RelationControllers;
using Ixmemex.DataModels;

using ZenvaVex.Commands;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.GridControls
{
    public class RelationGrid : UriosListView
    {
        public RelationGrid(string name)
        {
            Name = name;
            ThemeColor = Global.ClientColor;

            _controller = new RelationGridController { Config = UriosCommon.LocalConfig.Instance };

            InitializeComponent();

            if (!RestoreListViewLayout())
            {
                // Column 1 is the name column, so without a saved layout the list sorts by name
                // ascending.
                SortColumn(1, SortOrder.Ascending);
            }

            DataChangedEventListener.Instance.ClientChanged += OnDataChanged;
            DataChangedEventListener.Instance.TagClientChanged += OnDataChanged;
            DataChangedEventListener.Instance.ExtraFieldValueChanged += OnDataChanged;
        }

        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.ClientChanged -= OnDataChanged;
            DataChangedEventListener.Instance.TagClientChanged -= OnDataChanged;
            DataChangedEventListener.Instance.ExtraFieldValueChanged -= OnDataChanged;
        }

        void InitializeComponent()
        {
            RowHeight = DpiAwareY(85);
            AddColumn(new OLVColumn
            {
                AspectName = "DebtorNumber",
                Renderer = CreateNumbersRenderer(),
                Text = "Nummers",
                Width = DpiAwareX(100),
                WordWrap = true
            });
            AddColumn(new OLVColumn
            {
                AspectName = "Name",
                FillsFreeSpace = true,
                Renderer = CreateNamesRenderer(),
                Text = "Naam",
                MinimumWidth = DpiAwareX(250),
                WordWrap = true
            });
            AddColumn(new OLVColumn
            {
                AspectName = "BillingAddress",
                Renderer = CreateAddressRenderer(),
                Text = "Adres",
                Width = DpiAwareX(300),
                WordWrap = true
            });
            AddMemoColumn(new OLVColumn());
            AddColumn(new OLVColumn
            {
                AspectName = "PhoneNumbersString",
                Text = "Telefoon",
                Width = DpiAwareX(150),
                WordWrap = true
            });
            AddColumn(new OLVColumn
            {
                AspectName = "EmailAddressesString",
                Text = "E-mail",
                Width = DpiAwareX(200),
                WordWrap = true
            });
            AddColumn(new OLVColumn
            {
                AspectName = "InvoiceMethod",
                Renderer = CreateBillingMethodRenderer(),
                Text = "Facturatiemethode",
                Width = DpiAwareX(200),
                WordWrap = true
            });
            if (ClientLogic.TagsExist)
            {
                AddLabelsColumn();
            }
            foreach (ExtraField field in from f in ClientLogic.ExtraFields
                                         orderby f.Name
                                         select f) 
            {
                AddExtraFieldColumn(field);
            }
            AddColumn(new OLVColumn
            {
                AspectName = "ClientsGender",
                Text = "Geslacht",
                Width = DpiAwareX(75),
                IsVisible = false
            });
        }
        
        /// <summary>
        /// In ObjectListView's DescribedTaskRenderer, the column aspect is drawn as the title and
        /// DescriptionAspectName supplies the smaller second line.
        /// </summary>
        private DescribedTaskRenderer CreateNumbersRenderer()
        {
            return new DescribedTaskRenderer
            {
                TitleFont = UriosControl._boldFont,
                DescriptionFont = UriosControl._defaultFont,
                DescriptionAspectName = "OtherNumbers"
            };
        }

        private DescribedTaskRenderer CreateNamesRenderer()
        {
            return new DescribedTaskRenderer
            {
                TitleFont = UriosControl._boldFont,
                DescriptionFont = UriosControl._defaultFont,
                DescriptionAspectName = "ContactPersonNames"
            };
        }

        private DescribedTaskRenderer CreateAddressRenderer()
        {
            return new DescribedTaskRenderer
            {
                TitleFont = UriosControl._defaultFont,
                DescriptionFont = UriosControl._defaultFont,
                DescriptionAspectName = "ExtraAddressesString"
            };
        }

        private DescribedTaskRenderer CreateBillingMethodRenderer()
        {
            return new DescribedTaskRenderer
            {
                TitleFont = UriosControl._defaultFont,
                DescriptionFont = UriosControl._defaultFont,
                DescriptionAspectName = "InvoiceMethodDetails"
            };
        }

        protected override void OnListViewItemActivate(object sender, System.EventArgs e)
        {
            var id = GetSelectedRowId();
            // Guid.Empty means no row is selected, so no editor opens.
            if (id == System.Guid.Empty) return;
            ClientCommands.EditClient(id);
        }
    }
}
