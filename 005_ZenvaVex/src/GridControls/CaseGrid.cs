/*
 * Shows cases in an ObjectListView whose columns bind by aspect name to properties of the row
 * objects from CaseGridController, which is configured with the local configuration. The
 * constructor builds the columns and restores the saved layout, or falls back to sorting on the
 * name column. It then subscribes OnDataChanged to six change events of the shared listener, and
 * UnsubscribeEvents removes the same six. Activating a row opens the case editor for the selected
 * case id.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using ZenvaVex.Commands;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Ixmemex.DataControllers.CaseControllers;
using Norlania.DataAccess.AbstractClasses;

namespace ZenvaVex.GridControls
{
    /// <summary>
    /// Grid to show Cases as a list.
    /// </summary>
    public class CaseGrid : UriosListView
    {
        #region Constructors 

        public CaseGrid(string name)
        {
            Name = name;
            ThemeColor = Global.CaseColor;
            _controller = new CaseGridController();
            _controller.Config = LocalConfig.Instance;

            InitializeComponent();

            // With no saved layout, the sort falls back to column 1, the name column, since it is
            // the second column added.
            if (!RestoreListViewLayout())
            {
                SortColumn(1, SortOrder.Ascending);
            }

            DataChangedEventListener.Instance.CaseChanged += OnDataChanged;
            DataChangedEventListener.Instance.TagCaseChanged += OnDataChanged;
            DataChangedEventListener.Instance.ClientChanged += OnDataChanged;
            DataChangedEventListener.Instance.ExtraFieldValueChanged += OnDataChanged;
            DataChangedEventListener.Instance.ThirdPartyPaymentChanged += OnDataChanged;

            DataChangedEventListener.Instance.DeadlineChanged += OnDataChanged;

        }

        #endregion

        /// <summary>
        /// This must mirror the constructor's subscriptions one for one. An event subscribed there
        /// but missing here stays referenced by the singleton listener.
        /// </summary>
        protected override void UnsubscribeEvents()
        {
            DataChangedEventListener.Instance.CaseChanged -= OnDataChanged;
            DataChangedEventListener.Instance.TagCaseChanged -= OnDataChanged;
            DataChangedEventListener.Instance.ClientChanged -= OnDataChanged;
            DataChangedEventListener.Instance.ExtraFieldValueChanged -= OnDataChanged;
            DataChangedEventListener.Instance.ThirdPartyPaymentChanged -= OnDataChanged;
            DataChangedEventListener.Instance.DeadlineChanged -= OnDataChanged;
        }

        #region View methods

        /// <summary>
        /// Row height is 85 scaled for DPI, which leaves room for the two-line task renderers.
        /// Which optional columns appear depends on whether categories exist, whether the deadlines
        /// module is enabled and whether tags exist. Extra-field columns are added in name order.
        /// </summary>
        private void InitializeComponent()
        {
            RowHeight = DpiAwareY(85);
            AddColumn(new OLVColumn
            {
                AspectName = "CaseNumber",
                Renderer = CreateNumbersRenderer(),
                Text = "Nummers",
                Width = DpiAwareX(100),
                WordWrap = true
            });

            AddColumn(new OLVColumn
            {
                AspectName = "CaseName",
                FillsFreeSpace = true,
                Renderer = CreatePartyNamesRenderer(),
                Text = "Naam",
                MinimumWidth = DpiAwareX(250),
                WordWrap = true
            });

            AddMemoColumn(new OLVColumn());

            AddColumn(new OLVColumn
            {
                AspectName = "EmployeeCode",
                Text = "Mw.",
                ToolTipText = "Dossiereigenaar",
                Width = DpiAwareX(50)
            });

            AddColumn(new OLVColumn
            {
                AspectName = "EmployeeFullName",
                Text = "Dossiereigenaar",
                Width = DpiAwareX(150)
            });

            AddColumn(new OLVColumn
            {
                AspectName = "FeePolicyTitle",
                Renderer = CreateFeePolicyRenderer(),
                    Text = "Tariefbeleid",
                Width = DpiAwareX(150),
                WordWrap = true
            });

            AddColumn(new OLVColumn
            {
                AspectName = "LegalAidStatus",
                Renderer = CreateLegalAidRenderer(),
                    Text = "Toevoeging",
                Width = DpiAwareX(150),
                WordWrap = true
            });

            AddAmountColumn(new OLVColumn
            {
                AspectName = "EscrowTotal",
                Text = "Derdengeld",
                ToolTipText = "Saldo derdengeld"
            });

            if (CaseLogic.CategoriesExists)
            {
                AddColumn(new OLVColumn
                {
                    AspectName = "CaseCategoryCode",
                    Text = "Cat.",
                    ToolTipText = "Dossiercategorie",
                    Width = DpiAwareX(50)
                });
            }

            if (Configuration.Instance.ModuleDeadlines)
            {
                AddDateColumn(new OLVColumn
                {
                    AspectName = "DateAndTimeNextAgendaItem",
                    Renderer = CreateNextAgendaItemRenderer(),
                    Text = "Volgende actie",
                    Width = DpiAwareX(150),
                    WordWrap = true
                }, HorizontalAlignment.Left);
            }
            if (CaseLogic.TagsExist)
            {
                AddLabelsColumn();
            }

            foreach (ExtraField extraField in CaseLogic.ExtraFields.OrderBy(f => f.Name))
            {
                AddExtraFieldColumn(extraField);
            }

            // Some unreferenced columns:
            AddColumn(new OLVColumn
            {
                AspectName = "CaseNumber",
                Text = "Dossiernr.",
                Width = DpiAwareX(75),
                IsVisible = false
            });

            AddColumn(new OLVColumn
            {
                AspectName = "ArchiveNumber",
                Text = "Archiefnr.",
                Width = DpiAwareX(75),
                IsVisible = false
            });

            AddColumn(new OLVColumn
            {
                AspectName = "ProsecutionNumber",
                Text = "Parketnr.",
                Width = DpiAwareX(75),
                IsVisible = false
            });

            AddColumn(new OLVColumn
            {
                AspectName = "ProcedureNumber",
                Text = "Rolnr.",
                Width = DpiAwareX(75),
                IsVisible = false
            });

            AddColumn(new OLVColumn
            {
                AspectName = "CasePhaseString",
                Text = "Fase",
                Width = DpiAwareX(75),
                IsVisible = false
            });
        }

        #endregion

        #region Renderer Methods

        /// <summary>
        /// Each renderer draws the column's own aspect with a description read from the named
        /// property. The names and numbers columns use the bold-title helper; the other columns use
        /// the default-font helper.
        /// </summary>
        private DescribedTaskRenderer CreatePartyNamesRenderer()
        {
            return CreateRendererWithBoldTitle("PartyNames");
        }

        private DescribedTaskRenderer CreateNumbersRenderer()
        {
            return CreateRendererWithBoldTitle("OtherNumbers");
        }

        private DescribedTaskRenderer CreateFeePolicyRenderer()
        {
            return CreateRendererWithDefaultFont("FeePolicyDescription");
        }

        private DescribedTaskRenderer CreateLegalAidRenderer()
        {
            return CreateRendererWithDefaultFont("LegalAidDescription");
        }

        private DescribedTaskRenderer CreateNextAgendaItemRenderer()
        {
            return CreateRendererWithDefaultFont("TimeAndDescriptionNextAgendaItem");
        }

        #endregion

        #region EventHandlers

        protected override void OnListViewItemActivate(Object sender, EventArgs e)
        {
            // Guid.Empty means no row is selected, so nothing is opened.
            Guid id = GetSelectedRowId();
            if (id == Guid.Empty)
            {
                return;
            }

            CaseCommands.EditCase(id);
        }

        #endregion
    }
}
