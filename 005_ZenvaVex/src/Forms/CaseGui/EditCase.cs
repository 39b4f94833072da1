/*
 * Builds the EditForm for one case and adds tabs depending on the case type, the enabled modules
 * and whether extra fields or tags exist. Because of that, tab positions vary from case to case,
 * so SelectTab looks a tab up by its caption. The delete button is never shown here.
 */
using System;
using System.Linq;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.CaseGui
{
    /// <summary>The screen of one case: its data, parties, documents, escrow, memos and extra fields.</summary>
    internal class EditCase
    {
        /// <summary>
        /// These captions are used both to add the tabs and to find them again. If the two ever
        /// differ, the lookup finds nothing and SelectTab silently does nothing.
        /// </summary>
        private const string MemoTab = "Memo's", ThirdPartyTab = "Derdengelden";
        private readonly EditForm _editForm;

        public EditCase(Guid id)
        {
            var c = new Case(id);
            _editForm = new EditForm { BusinessObject = c, Caption = "Dossier bewerken: " + c.NameAndNumber, CaptionColor = Global.CaseDarkColor, CaptionDeleteButton = "Verwijder dossier", ShowDeleteButton = false };
            _editForm.Width += _editForm.DpiAwareX(250);
            _editForm.Height += _editForm.DpiAwareY(200);
            _editForm.AddTab("Dossier", new EditCasePanel());
            // The Insolvency and Incasso tabs exist only for cases of that type, and the Documents
            // and Derdengelden tabs only when their module is enabled.
            if (c.CaseType == CaseType.Insolvency)
                _editForm.AddTab("Insolventie", new InsolvencyPanel());
            _editForm.AddTab("Relaties", new MultipleClientsPanel());
            if (Configuration.Instance.ModuleDocumentManagement)
                _editForm.AddTab("Documenten", new DocumentsPanel());
            if (Configuration.Instance.ModuleThirdPartyPaymentAdministration)
                _editForm.AddTab(ThirdPartyTab, new ThirdPartyPaymentPanel());
            _editForm.AddTab(MemoTab, new ActivityMemosPanel());
            if (c.CaseType == CaseType.Incasso)
                _editForm.AddTab("Vorderingen", new IncassoClaimGui.IncassoClaimsCasePanel());
            if (CaseLogic.ExtraFieldsExist || CaseLogic.TagsExist)
                _editForm.AddTab("Extra velden", new CaseExtraFieldsAndLabels(c));
        }

        public EditForm Form => _editForm;

        public void SetMemoTab() => SelectTab(MemoTab);

        public void SetThirdPartyTab() => SelectTab(ThirdPartyTab);

        private void SelectTab(string caption)
        {
            // FindIndex returns -1 when the tab is absent, as for Derdengelden with that module
            // off; the check below then leaves the selection unchanged.
            int index = _editForm.Tab.ToList().FindIndex(tab => tab.Text == caption);
            if (index >= 0) _editForm.Tab.SelectTab(index);
        }

        public void Show()
        {
            GuiMethods.ShowForm(_editForm);
        }
    }

    /// <summary>The extra fields (those of the case's category) and labels of a case.</summary>
    internal class CaseExtraFieldsAndLabels : ExtraFieldsAndLabels
    {
        public CaseExtraFieldsAndLabels(Case c)
            : base(CaseLogic.ExtraFields, UriosCommon.BusinessLayer.Entities.Lists.TagList.GetAvailableTagsForObject("Case"))
        {
            // Only the extra fields that belong to this case's category are shown.
            ShowExtraFieldsBasedOnCategory(c);
        }
    }
}
