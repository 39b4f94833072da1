/*
 * Opens a repetitive input form for entering several agenda items in a row, built on a
 * DeadlineMainPanel; SetEmployee and SetCase pass preset values to the DeadlinePanel inside it.
 */
using System;
using ZenvaVex.Forms;

namespace ZenvaVex.Forms.DeadlineGui {
    internal class EnterDeadlines {
        private RepetitiveInputForm _inputForm;

        public EnterDeadlines() {
            _inputForm = new RepetitiveInputForm();
            _inputForm.Height += _inputForm.DpiAwareY(60);
            _inputForm.Panel = new DeadlineMainPanel();
            _inputForm.Caption = "Agenda-items invoeren";
            _inputForm.CaptionColor = Global.DeadlineDarkColor;
        }

        /// <summary>
        /// The cast relies on the panel set in the constructor still being a DeadlineMainPanel.
        /// </summary>
        public void SetEmployee(Guid id) {
            ((DeadlineMainPanel)_inputForm.Panel).DeadlinePanel.SetEmployee(id);
        }

        public void SetCase(Guid id) {
            ((DeadlineMainPanel)_inputForm.Panel).DeadlinePanel.SetCase(id);
        }

        public void Show() {
            GuiMethods.ShowForm(_inputForm);
        }
    }
}
