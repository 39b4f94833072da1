/*
 * Opens the screens for a debt collection claim: a repeating input form bound to one case for
 * entering new claims, and an edit form for an existing claim. The edit form's delete button goes
 * through DeleteIncassoClaim, which asks for confirmation first.
 */
using System;
using System.Windows.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms;
using ZenvaVex.Forms.IncassoClaimGui;

namespace ZenvaVex.Commands
{
    /// <summary>Entering, changing and deleting the claims of debt collection cases.</summary>
    static class IncassoClaimCommands
    {
        /// <summary>Claims entered one after another for a case (each save stores a new claim).</summary>
        public static RepetitiveInputForm EnterIncassoClaims(Guid caseId)
        {
            var panel = new IncassoClaimMainPanel { CaseId = caseId };
            // The inner claim panel is bound to the case as well as the main panel.
            panel.IncassoClaimPanel.SetCase(caseId);
            // The form is returned so the caller can keep a reference to the open input screen.
            var form = new RepetitiveInputForm { Panel = panel, Caption = "Vorderingen invoeren", CaptionColor = Global.CaseDarkColor };
            GuiMethods.ShowForm(form);
            return form;
        }

        public static void EditIncassoClaim(Guid id)
        {
            if (id == Guid.Empty)
            {
                MessageBox.Show("U heeft geen vordering geselecteerd.");
                return;
            }
            try
            {
                var form = new EditForm { BusinessObject = new IncassoClaim(id), Caption = "Vordering bewerken", CaptionColor = Global.CaseDarkColor, CaptionDeleteButton = "Verwijder vordering", ShowDeleteButton = true };
                form.AddTab("Vordering", new IncassoClaimPanel());
                // e.IsDeleted gets the result of DeleteIncassoClaim, which is false when the user
                // declined the question.
                form.DeleteButtonClicked += (sender, e) => e.IsDeleted = DeleteIncassoClaim(e.Id);
                GuiMethods.ShowForm(form);
            }
            catch (UriosException urEx)
            {
                MessageBox.Show(urEx.UserMessage);
            }
        }

        public static bool DeleteIncassoClaim(Guid id)
        {
            // Anything but Yes keeps the claim and returns false.
            if (MessageBox.Show("Weet u zeker dat u deze vordering wilt verwijderen?", "Vordering verwijderen", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return false;
            new IncassoClaim(id).Delete();
            return true;
        }
    }
}
