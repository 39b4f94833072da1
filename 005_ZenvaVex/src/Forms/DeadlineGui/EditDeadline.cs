/*
 * Opens an edit form for one existing agenda item, with an agenda-item tab holding a DeadlinePanel
 * and a label tab; the Guid constructor loads the Deadline by id and passes it to the other
 * constructor.
 */
using System;

using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.DeadlineGui {
    internal class EditDeadline {
        private EditForm _editForm;

        private EditDeadline() {
        }

        public EditDeadline(Guid id) : this(new Deadline(id)) {
        }

        public EditDeadline(Deadline deadline) {
            _editForm = new EditForm();
            // The form height grows in two DPI-scaled steps to make room for the tabs.
            _editForm.Height += _editForm.DpiAwareX(10);

            _editForm.Caption = "Agenda-item bewerken";
            _editForm.CaptionColor = Global.DeadlineDarkColor;
            _editForm.CaptionDeleteButton = "Verwijder agenda-item";

            _editForm.BusinessObject = deadline;

            _editForm.AddTab("Agenda-item", new DeadlinePanel());
            _editForm.AddTab("Label", new LabelPanel(DeadlineLogic.DeadlineTags));

            _editForm.Height += _editForm.DpiAwareY(50);
        }

        public void Show() {
            GuiMethods.ShowForm(_editForm);
        }
    }
}
